/*
 * Registers one shared ServiceDataAdapter in the Unity container and exposes it as the
 * IPersonRegistration implementation. It also exposes the same adapter as the identity visibility
 * changer, unless another module has already registered one.
 */
using Talrelia.Diagnostics;
using Talrelia.Modules.PersonRegistrationModule;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Composite.UnityExtensions;
using Microsoft.Practices.Unity;

namespace Talrelia.Modules
{
    public class Module : IModule
    {
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;

        public Module(IUnityContainer container, IRegionManager regionManager)
        {
            _container = container;
            _regionManager = regionManager;
        }

		public void Initialize()
		{
			// The container-controlled lifetime makes the adapter a singleton, so the Resolve
			// below and any later resolution return the same object, whose constructor subscribes
			// to endpoint and meeting events.
			_container.RegisterType<global::Talrelia.Modules.PersonRegistrationModule.ServiceDataAdapter>(new ContainerControlledLifetimeManager());
			ServiceDataAdapter adapter = _container.Resolve<global::Talrelia.Modules.PersonRegistrationModule.ServiceDataAdapter>();
			_container.RegisterInstance(typeof(global::Talrelia.Modules.PersonRegistrationModule.IPersonRegistration), adapter);

            // allow override by other modules. 
            if (!_container.IsTypeRegistered(typeof(global::Talrelia.Modules.PersonRegistrationModule.IPersonRegistrationIdentityVisibilityChanger)))
            {
				// Only reached when nothing is registered yet, so a module that registered its own
				// changer first keeps it.
				_container.RegisterInstance(typeof(global::Talrelia.Modules.PersonRegistrationModule.IPersonRegistrationIdentityVisibilityChanger), adapter);
            }
		}
    }
}
