/*
 * Wires the meeting-management screens into the console. It maps the view and view-model
 * interfaces in the Unity container, makes one instance of each view model and of the loading
 * panel, and registers their views with the console's regions. The view models and the loading
 * panel are container-controlled singletons, so every later Resolve gets the instances created
 * here, including the Resolve calls made by the view models themselves. The constructor registers
 * the backup service's known types before any service call can start.
 */
using Talrelia.LiveDatabaseBackup.ServiceContract;
using Talrelia.Modules.Properties;
using Talrelia.Xaml;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;
using System.Windows.Controls;

namespace Talrelia.Modules
{
    public class Module : IModule
    {
        #region Constructor and Initialise

        // ReSharper disable MemberHidesStaticFromOuterClass
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;
        // ReSharper restore MemberHidesStaticFromOuterClass

        public Module(IUnityContainer container, IRegionManager regionManager)
        {
            // Done in the constructor, so it has run before Initialize or any view model can talk
            // to the backup service.
            LiveDatabaseBackupTypes.RegisterKnownTypes();
            _container = container;
            _regionManager = regionManager;

        }

        public void Initialize()
        {
            // The view models and the loading panel use ContainerControlledLifetimeManager, so
            // each Resolve returns one shared instance. Views and MeetingInfo have no lifetime
            // manager, so every Resolve builds a new one. For example, the summary view model gets
            // a fresh IMeetingSummaryView injected into its constructor.
            _container.
                RegisterType<IMeetingManagerView, MeetingManagerView>().
                RegisterType<IMeetingMessageView, MeetingMessageView>().
                RegisterType<IMeetingListView, MeetingListView>().
                RegisterType<IMeetingEditView, MeetingEditView>().
                RegisterType<IMeetingSummaryView, MeetingSummaryView>().
                RegisterType<IMeetingManagerViewModel, MeetingManagerViewModel>(new ContainerControlledLifetimeManager()).
                RegisterType<IMeetingMessageViewModel, MeetingMessageViewModel>(new ContainerControlledLifetimeManager()).
                RegisterType<IMeetingListViewModel, MeetingListViewModel>(new ContainerControlledLifetimeManager()).
                RegisterType<IMeetingEditViewModel, MeetingEditViewModel>(new ContainerControlledLifetimeManager()).
                RegisterType<IMeetingSummaryViewModel, MeetingSummaryViewModel>(new ContainerControlledLifetimeManager()).
                RegisterType<LoadingPanel, LoadingPanel>(new ContainerControlledLifetimeManager()).
                RegisterType<MeetingInfo, MeetingInfo>();

            // Resolving here builds each singleton now, so its constructor has already run before
            // any region lambda below asks for its View.
            var messageVM = _container.Resolve<IMeetingMessageViewModel>();
            var managerVM = _container.Resolve<IMeetingManagerViewModel>();
            var listVM = _container.Resolve<IMeetingListViewModel>();
            var editVM = _container.Resolve<IMeetingEditViewModel>();
            var summaryVM = _container.Resolve<IMeetingSummaryViewModel>();
            var loadingPanel = _container.Resolve<LoadingPanel>();
            // No mapping for this interface is added in this method, so Resolve needs it to be in
            // the container already.
            var menuBehaviour = _container.Resolve<IMeetingManagerBehaviourModifier>();

            //FRAMEWORK-1050: Requirement: Put screen in greyed out background because edit functionality is not yet available to operator
            //Warning - do not set to greyed out when IsEnabled == false, because on Delaying and Complete screens do not want the 
            //Start Meeting button to be grey, just on the states prior to this.
            loadingPanel.Opacity = 0.9;

            //Add the menu buttons into the console chrome
            _regionManager.RegisterViewWithRegion(menuBehaviour.MenuRegion, () => managerVM.MenuItems);
            // All six views share one region name. Each lambda returns the instance resolved
            // above, so the region manager never creates a second view model.
            _regionManager.RegisterViewWithRegion("MeetingManagerRegion", () => managerVM.View);
            _regionManager.RegisterViewWithRegion("MeetingManagerRegion", () => listVM.View);
            _regionManager.RegisterViewWithRegion("MeetingManagerRegion", () => editVM.View);
            _regionManager.RegisterViewWithRegion("MeetingManagerRegion", () => messageVM.View);
            _regionManager.RegisterViewWithRegion("MeetingManagerRegion", () => summaryVM.View);
            _regionManager.RegisterViewWithRegion("MeetingManagerRegion", () => loadingPanel);

            // Starts the connection to the last meeting host (and the first wizard page).
            managerVM.Initialise();
        }

        #endregion

    }
}
