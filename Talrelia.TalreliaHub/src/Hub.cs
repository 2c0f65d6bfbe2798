/*
 * Builds the hub's controllers and exposes each through a WCF service on net.tcp. The constructor
 * registers known types, starts the ClickController on a dedicated background thread that keeps a
 * dispatcher frame running, wires the mode controller, device and handset monitors and the router,
 * and opens seven service hosts under the base address through one PortSharing object. The Unity
 * container registers the satellite connection manager under "SAT"; the Satellites property
 * resolves it, and the container is also handed to the connection managers factory the router
 * uses. Dispose aborts the hosts first, then disposes the port sharing, router, container and
 * click controller, and finally releases the click thread's frame.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using System.Windows.Threading;
using APIInterfaces;
using APIInterfaces.Display;
using APIInterfaces.MultiChoiceVoting;
using APIInterfaces.NumericVoting;
using APIInterfaces.Registration;
using BasestationRouterInterface;
using ClickController;
using ClickManagementAPI;
using ConnectorScreenManagementAPI;
using DisplayAPI;
using Microsoft.Practices.Unity;
using SatelliteConnectionManager;

namespace Talrelia.TalreliaHub
{
    /// <summary>
    /// Creates the hub's controllers and hosts their services at the base address.
    /// </summary>
    public class Hub : IDisposable
    {
        /// <summary>
        /// Every host opened by Host, kept so Dispose can abort each one.
        /// </summary>
        private readonly List<ServiceHost> _hosts = new List<ServiceHost>();
        private readonly IUnityContainer _container = new UnityContainer();
        private readonly ClickController.ClickController _clickController;
        /// <summary>
        /// Pushed on the click thread; Dispose sets Continue to false so PushFrame returns and that
        /// thread can end.
        /// </summary>
        private readonly DispatcherFrame _clickLoop = new DispatcherFrame();
        private readonly Router _router;
        private readonly PortSharing _portSharing;

        public Hub(string baseAddress, string baseStationAddress)
        {
            // Under Mono every net.tcp listener and channel holds a pool thread while it waits
            ThreadPool.SetMinThreads(64, 64);
            // Known types are all registered before any service host below is created.
            KnownTypesRegistration.RegisterTypes();
            ClickManagementService.RegisterKnownTypes();
            ConnectorScreenManagementTypes.RegisterKnownTypes();
            TALRELIAConnectorSatellite.SatelliteInformationSubscriptionServiceProxy.RegisterKnownTypes();
            IHubUID uid = new HubUID();

            // ClickController's timers run on the Dispatcher of the thread that creates it
            ClickController.ClickController clickController = null;
            // The constructor blocks until the click thread has created and initialised the
            // controller, so _clickController is set before any service receives it.
            var started = new ManualResetEvent(false);
            // A background thread, so it does not keep the process alive after the foreground
            // threads end.
            new Thread(() =>
            {
                clickController = new ClickController.ClickController { BaseStationAddress = baseStationAddress };
                clickController.Initialise();
                started.Set();
                Dispatcher.PushFrame(_clickLoop); // Mono's Dispatcher.Run loops share one frame: InvokeShutdown would end every hub's loop
            }) { IsBackground = true, Name = "ClickController" }.Start();
            started.WaitOne();
            _clickController = clickController;

            var modeController = new ModeController();
            var deviceMonitor = new DeviceMonitor(_clickController, uid);

            // ContainerControlledLifetimeManager makes "SAT" a single instance per container, so
            // Satellites returns the same SatelliteConnections object each time.
            _container.RegisterType<IConnectionManager, SatelliteConnections>("SAT", new ContainerControlledLifetimeManager());
            var connectionManagers = new UnityConnectionManagersFactory(_container);
            _router = new Router(connectionManagers);
            var handsetMonitor = new HandsetStatusMonitor(_router, connectionManagers);

            // Every Host call registers its address here, so all services listen on the base
            // address's port.
            _portSharing = new PortSharing(new Uri(baseAddress));
            // One binding with SecurityMode.None is shared by every endpoint.
            var binding = new NetTcpBinding(SecurityMode.None);
            // Paths are appended with no separator, so baseAddress must end with one: "B/" +
            // "display" gives "B/display", but "B" gives "Bdisplay".
            Host(new APIInterfaceInformationService(uid), typeof(IAPIInterfaceInformation), baseAddress + "apiInformation", binding);
            Host(new ClickManagementService(uid, _clickController, modeController), typeof(IClickManagementSubscriptionService), baseAddress + "clickmanagement", binding);
            Host(new MultiChoiceVotingService(new MultiChoiceVotingController(uid, modeController, _clickController), deviceMonitor, uid), typeof(IMultiChoiceVotingSubscriptionService), baseAddress + "multichoicevoting", binding);
            Host(new NumericVotingService(new NumericVotingController(uid, modeController, _clickController), deviceMonitor, uid), typeof(INumericVotingSubscriptionService), baseAddress + "numericvoting", binding);
            Host(new RegistrationAPI.RegistrationService(new RegistrationService.RegistrationController(uid), uid), typeof(IRegistrationSubscriptionService), baseAddress + "registration", binding);
            Host(new DisplayAPIService(new DisplayController.DisplayController(_router, handsetMonitor, uid), deviceMonitor, uid), typeof(IDisplaySubscriptionService), baseAddress + "display", binding);
            Host(new ConnectorScreenManagementService(uid, _router, handsetMonitor), typeof(IConnectorScreenManagementAPISubscriptionService), baseAddress + "screenmanagement", binding);
        }

        /// <summary>The satellites the hub relays its Connector radio traffic through</summary>
        public ISatelliteEndpointConfiguration Satellites
        {
            // Casts the "SAT" instance; an InvalidCastException follows if it does not implement
            // ISatelliteEndpointConfiguration.
            get { return (ISatelliteEndpointConfiguration)_container.Resolve<IConnectionManager>("SAT"); }
        }

        /// <summary>Hosts a service at an address below the hub's base address, on the hub's port</summary>
        public void Host(object service, Type contract, string address, NetTcpBinding binding)
        {
            // ServiceHost built from an object serves every call with that one instance.
            var host = new ServiceHost(service);
            // The fourth argument is the listen URI: clients address the endpoint by the given
            // address while the host listens where PortSharing.Add says.
            host.AddServiceEndpoint(contract, binding, new Uri(address), _portSharing.Add(new Uri(address)));
            host.Open();
            _hosts.Add(host);
        }

        /// <summary>
        /// Hosts go first so no further calls reach the router or controllers while those are
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            foreach (ServiceHost host in _hosts)
            {
                // Abort stops the host at once without waiting for calls in progress, unlike
                // Close.
                host.Abort();
            }
            _portSharing.Dispose();
            _router.Dispose();
            _container.Dispose();
            _clickController.Dispose();
            // Done last: it ends the dispatcher frame, letting the click thread return after its
            // controller is disposed.
            _clickLoop.Continue = false;
        }
    }
}
