using System.AddIn.Pipeline;
using System.Windows;

namespace SystemManager.AddIn.AddInViews
{
    /// <summary>
    /// An add-in's view of the System Manager contract: what a System Manager add-in implements.
    /// </summary>
    [AddInBase]
    public interface ISystemManagerAddInView
    {
        void Initialize();
        void SetEndpointAddress(string address);
        void GetSizeHint(out double width, out double height, out bool controlResizes);
        FrameworkElement GetAddInUI();
    }
}
