/*
 * Lets the host use an add-in contract through its own view interface by forwarding each call to
 * the contract. Creating the adapter ties the contract's lifetime to it, and Dispose releases that
 * lifetime.
 */
using System;
using System.AddIn.Pipeline;
using System.Windows;
using SystemManager.AddIn.HostView;
using SystemManager.AddIn.Contracts;

namespace SystemManager.AddIn.HostSideAdapters
{
    /// <summary>
    /// Host-side adapter: Contract ISystemManagerAddInContract → HostView ISystemManagerHostView.
    /// </summary>
    [HostAdapter]
    public class SystemManagerAddInToViewHostSideAdapter : ISystemManagerHostView, IDisposable
    {
        private ISystemManagerAddInContract _contract;
        /// <summary>
        /// Holds a lifetime token on the contract, so the add-in side keeps the contract alive
        /// while this adapter exists.
        /// </summary>
        private ContractHandle _handle;

        public SystemManagerAddInToViewHostSideAdapter(ISystemManagerAddInContract contract)
        {
            _contract = contract;
            _handle = new ContractHandle(contract);
        }

        public void Initialize() { _contract.Initialize(); }
        public void SetEndpointAddress(string address) { _contract.SetEndpointAddress(address); }
        public void GetSizeHint(out double width, out double height, out bool controlResizes) { _contract.GetSizeHint(out width, out height, out controlResizes); }
        /// <summary>
        /// Converts the UI contract returned by the add-in into a WPF element the host can place in
        /// its visual tree.
        /// </summary>
        public FrameworkElement GetAddInUI() { return FrameworkElementAdapters.ContractToViewAdapter(_contract.GetAddInUI()); }
        /// <summary>
        /// Nulling the handle makes a repeated Dispose skip releasing it again.
        /// </summary>
        public void Dispose() { _contract?.Dispose(); _handle?.Dispose(); _handle = null; }
    }
}
