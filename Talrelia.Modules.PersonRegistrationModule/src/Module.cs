/*
 * Registers the person editor, attribute settings, person registration and smartcard message types
 * in the Unity container, then attaches the registration screen to the UI. It resolves the
 * registration view model once and binds its menu items and view into two named regions. All registrations
 * come first because the resolves that follow depend on them.
 */
using System;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;

namespace Talrelia.Modules.PersonRegistrationModule
{
    public class Module : IModule, IDisposable
    {
        #region Private Fields

        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;

        #endregion

        #region Constructors

        public Module(IUnityContainer container, IRegionManager regionManager)
        {
            _container = container;
            _regionManager = regionManager;
        }

        #endregion

        #region Public Methods

        public void Initialize()
        {
            // Person Editor
            _container.RegisterType<IPersonEditorView, PersonEditorView>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IPersonEditorViewModel, PersonEditorViewModel>();

            // Attirubte Settings
            _container.RegisterType<ViewModels.IAttributeSettingsViewModel, ViewModels.AttributeSettingsViewModel>();

            // Person Registration
            _container.RegisterType<IPersonRegistrationView, PersonRegistrationView>();
            // A ContainerControlledLifetimeManager makes this view model a single instance per
            // container, so every later resolve returns the instance obtained below.
            _container.RegisterType<IPersonRegistrationViewModel, PersonRegistrationViewModel>(new ContainerControlledLifetimeManager());


            // Smartcard message
            _container.RegisterType<ISmartcardMessageView, SmartcardMessageView>();
            _container.RegisterType<ISmartcardMessageViewModel, SmartcardMessageViewModel>();

            // Smartcard readers
            _container.RegisterType<Talrelia.SmartCard.IReaders, Talrelia.SmartCard.Readers>(new ContainerControlledLifetimeManager());

            // The lambdas below capture this one instance, so both regions read from the same view
            // model.
            var vm = _container.Resolve<IPersonRegistrationViewModel>();

            // The delegate delays reading MenuItems until the region asks for its content.
            _regionManager.RegisterViewWithRegion("PersonRegistrationMenuRegion", () => vm.MenuItems);
            _regionManager.RegisterViewWithRegion("PersonRegistrationRegion", () => vm.View);


            // PersonRegistrationView has no lifetime manager, so each resolve creates a new view;
            // this one is given the shared view model.
            var view = _container.Resolve<IPersonRegistrationView>();
            view.ViewModel = vm;

            // The smartcard message is shown inside the registration view, bound to the view model's
            // SmartcardMessageBeingDisplayed.
        }

        public void Dispose()
        {
        }

        #endregion

    }
}
