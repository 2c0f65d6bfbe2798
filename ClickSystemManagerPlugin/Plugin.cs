/*
 * Add-in entry point: Initialize registers the data contract known types and then runs the
 * bootstrapper. SetEndpointAddress, GetAddInUI and Dispose all use that bootstrapper, so
 * Initialize must come first.
 */
using System;
using System.AddIn;
using System.Windows;
using APIInterfaces;
using ClickManagementAPI;
using HubConnectionManager;
using Microsoft.Practices.Unity;
using SubscriptionServices;
using SystemManager.AddIn.AddInViews;

namespace ClickSystemManagerPlugin
{
    // The Click receiver's System Manager screens (licensed receivers, receiver status), started as the Connectors add-in is.
    [AddIn("Click", Version = "1.0.0.0")]
    public class Plugin : ISystemManagerAddInView, IDisposable
    {
        private Bootstrapper _bootstrapper;

        public void Initialize()
        {
            // Types are registered before Run, so they are in place before any module is created.
            KnownTypesRegistration.RegisterTypes();

            // The events of <hub>clickmanagement (the hub registers the same in its ClickManagementService)
            KnownTypesProvider.RegisterKnownType(typeof(KeypadData));
            KnownTypesProvider.RegisterKnownType(typeof(ReceiverData));
            KnownTypesProvider.RegisterKnownType(typeof(VoteMode));
            KnownTypesProvider.RegisterKnownType(typeof(ReceiverFileLicenseDataEvent));
            KnownTypesProvider.RegisterKnownType(typeof(ReceiverFileLicenseData));

            _bootstrapper = new Bootstrapper();
            _bootstrapper.Run();
        }

        public void SetEndpointAddress(string address)
        {
            // Hands the address to a HubConnection resolved from the container to start
            // connecting.
            _bootstrapper.Container.Resolve<HubConnection>().AttemptToConnect(address);
        }

        public void GetSizeHint(out double width, out double height, out bool controlResizes)
        {
            // A fixed 800 by 600 size hint, with the add-in resizing its own control.
            controlResizes = true;
            width = 800;
            height = 600;
        }

        public FrameworkElement GetAddInUI()
        {
            return _bootstrapper.Shell;
        }

        public void Dispose()
        {
            _bootstrapper.Dispose();
        }
    }
}
