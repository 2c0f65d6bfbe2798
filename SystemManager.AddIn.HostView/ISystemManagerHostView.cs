using System.Windows;

namespace SystemManager.AddIn.HostView
{
    /// <summary>
    /// The System Manager's view of an add-in.
    /// </summary>
    public interface ISystemManagerHostView
    {
        void Initialize();
        void SetEndpointAddress(string address);
        void GetSizeHint(out double width, out double height, out bool controlResizes);
        FrameworkElement GetAddInUI();
    }
}
