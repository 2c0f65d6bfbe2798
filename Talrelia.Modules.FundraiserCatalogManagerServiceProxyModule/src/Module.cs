/*
 * On module initialisation, registers the proxy module as a container-held singleton for
 * IFundraiserCatalogManagerService. Every resolver therefore shares one instance, one dispatcher
 * and one proxy.
 */
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Unity;
using Talrelia.Services;

namespace Talrelia.Modules
{
    public class Module : IModule
    {
        private readonly IUnityContainer _container;

        public Module(IUnityContainer container)
        {
            _container = container;
        }

        public void Initialize()
        {
            _container.RegisterType<IFundraiserCatalogManagerService, FundraiserCatalogManagerServiceProxyModule>(new ContainerControlledLifetimeManager());
        }
    }
}
