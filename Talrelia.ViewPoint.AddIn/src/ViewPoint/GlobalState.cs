using System;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Unity;
using Talrelia.Diagnostics;
using Talrelia.Modules;
using Talrelia.Services;
using Talrelia.ViewPoint.Data;
using Talrelia.ViewPoint.DataServiceInterface;
using Talrelia.ViewPoint.Properties;

namespace Talrelia.ViewPoint
{
    /// <summary>
    /// The start of the ViewPoint add-in, which its host (PowerPoint) creates when it loads the add-in: the preferences,
    /// the log, the container with the proxy modules, the status monitor, the adapters and the vote controller.
    /// It touches no WPF: SlideShowVoting, its WPF part, creates the vote controller and handles the slide shows.
    /// </summary>
    public class GlobalState : IDisposable
    {
        private readonly string _serverName;

        public IUnityContainer Container { get; private set; }
        public ServiceStatusMonitor StatusMonitor { get; private set; }
        public LiveServiceDataAdapter LiveAdapter { get; private set; }

        /// <param name="serverName">the host of the Talrelia services: their addresses are net.tcp://serverName/NameService</param>
        public GlobalState(string serverName)
        {
            _serverName = serverName;
            PreferenceOptions.Instance = Settings.Default.ApplicationCurrentSettings ?? new PreferenceOptions();
            Log.InitialiseLogFile(Resources.Viewpoint);

            Container = new UnityContainer();
            Container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            // resolved by VoteController and by LiveServiceDataAdapter: one of each
            Container.RegisterType<ServiceStatusMonitor>(new ContainerControlledLifetimeManager());
            Container.RegisterType<LiveServiceDataAdapter>(new ContainerControlledLifetimeManager());
            foreach (string module in new[] { "Talrelia.Modules.Module, Talrelia.Modules.MultipleChoiceVoteActionServiceProxyModule",
                "Talrelia.Modules.Module, Talrelia.Modules.NumericVoteActionServiceProxyModule", "Talrelia.Modules.Module, Talrelia.Modules.TextVoteActionServiceProxyModule",
                "Talrelia.Modules.Module, Talrelia.Modules.AgendaServiceProxyModule" })
            {
                ((IModule)Container.Resolve(Type.GetType(module, true))).Initialize();
            }
            // the services no module registers
            string services = "net.tcp://" + serverName;
            Container.RegisterInstance<IAudienceDisplayService>(new AudienceDisplayServiceSendOnlyProxy("AudienceDisplayServiceClient", services));
            Container.RegisterInstance<ISessionManagerService>(new SessionManagerServiceSendOnlyProxy("SessionManagerServiceClient", services));
            Container.RegisterInstance<IWorkflowManagerService>(new WorkflowManagerSendOnlyProxy("WorkflowManagerServiceClient", services));

            StatusMonitor = Container.Resolve<ServiceStatusMonitor>();
            LiveAdapter = Container.Resolve<LiveServiceDataAdapter>();
        }

        /// <summary>Points the proxy modules at the services and tells the status monitor that the meeting is connected.</summary>
        public void Connect()
        {
            var events = Container.Resolve<IEventAggregator>();
            events.GetEvent<EndpointAddressChangedEvent>().Publish(_serverName);
            events.GetEvent<MeetingConnectedEvent>().Publish(new MeetingConnectedData { ServerName = _serverName });
        }

        /// <summary>The host unloads the add-in: the preferences are saved.</summary>
        public void Dispose()
        {
            Settings.Default.ApplicationCurrentSettings = PreferenceOptions.Instance;
            Settings.Default.Save();
        }
    }
}
