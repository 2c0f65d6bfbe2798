using System.AddIn.Contract;
using System.AddIn.Pipeline;

namespace SystemManager.AddIn.Contracts
{
    /// <summary>
    /// Contract between the System Manager and its add-ins.
    /// </summary>
    [AddInContract]
    public interface ISystemManagerAddInContract : IContract
    {
        void Initialize();
        void SetEndpointAddress(string address);
        void GetSizeHint(out double width, out double height, out bool controlResizes);
        INativeHandleContract GetAddInUI();
        void Dispose();
    }
}
