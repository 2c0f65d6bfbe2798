/*
 * Exposes an add-in view to the host through the add-in contract, so calls can cross the isolation
 * boundary. Each contract method forwards to the matching view method, and the view's UI element
 * is turned into a native handle contract the host can display.
 */
using System;
using System.AddIn;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using SystemManager.AddIn.AddInViews;
using SystemManager.AddIn.Contracts;

namespace SystemManager.AddIn.AddInSideAdapters
{
    #region contract adapter

    [AddInAdapter]
    public class SystemManagerAddInSideAdapter : ContractBase, ISystemManagerAddInContract, IDisposable
    {

        #region Constructor

        public SystemManagerAddInSideAdapter(ISystemManagerAddInView view)
        {
            this._view = view;
        }

        #endregion

        #region Methods implementation

        public virtual void Initialize()
        {
            _view.Initialize();
        }

        public virtual void SetEndpointAddress(string address)
        {
            _view.SetEndpointAddress(address);
        }

        public virtual void GetSizeHint(out double width, out double height, out bool controlResizes)
        {
            _view.GetSizeHint(out width, out height, out controlResizes);
        }
        public INativeHandleContract GetAddInUI()
        {
            // Converts the view's WPF element into a native handle contract so the host side can
            // show it.
            return FrameworkElementAdapters.ViewToContractAdapter(_view.GetAddInUI());
        }
        #endregion

        #region View Object

        /// <summary>
        /// Set only by the constructor; every contract call and Dispose go through it.
        /// </summary>
        private ISystemManagerAddInView _view;

        #endregion

        /// <summary>
        /// The view must implement IDisposable, or this cast throws InvalidCastException.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)_view).Dispose();
        }
    }

    #endregion
}
