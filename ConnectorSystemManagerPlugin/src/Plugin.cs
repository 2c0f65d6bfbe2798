/*
 * Wraps the connector management UI as a System Manager add-in. Initialize registers known types
 * for several APIs and then runs a bootstrapper, whose container and shell the other methods use.
 * Initialize must run first, because SetEndpointAddress, GetAddInUI and Dispose all read the
 * bootstrapper it creates.
 */
using System;
using System.AddIn;
using System.Windows;
using APIInterfaces;
using AudioAPI;
using ConnectorManagementAPI;
using ConnectorScreenManagementAPI;
using HubConnectionManager;
using Microsoft.Practices.Unity;
using SystemManager.AddIn.AddInViews;

namespace ConnectorSystemManagerPlugin
{
    [AddIn("Connectors", Version = "1.0.0.0")]
    public class Plugin : ISystemManagerAddInView, IDisposable
    {
        private Bootstrapper _bootstrapper;

        public void Initialize()
        {
            KnownTypesRegistration.RegisterTypes();

            ConnectorManagementService.RegisterKnownTypes();
            AudioService.RegisterKnownTypes();
            ConnectorScreenManagementTypes.RegisterKnownTypes();

            _bootstrapper = new Bootstrapper();
            _bootstrapper.Run();
        }

        public void SetEndpointAddress(string address)
        {
            // Hands connecting to the HubConnection held in the container; the plugin keeps no
            // connection state of its own.
            _bootstrapper.Container.Resolve<HubConnection>().AttemptToConnect(address);
        }

        public void GetSizeHint(out double width, out double height, out bool controlResizes)
        {
            // Asks for an 800 by 600 area and says the control can be resized.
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
