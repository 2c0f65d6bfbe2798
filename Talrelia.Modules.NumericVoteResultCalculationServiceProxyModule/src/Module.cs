/*
 * When the module initialises, it registers the proxy module as the numeric vote result
 * calculation service.
 */
using Talrelia.Services;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Unity;

namespace Talrelia.Modules
{
	public class Module : IModule
    {
    	private readonly IUnityContainer container;

        public Module(IUnityContainer container)
        {
        	this.container = container;
        }

        public void Initialize()
        {
			// ContainerControlledLifetimeManager gives every resolve one shared instance, so a
			// single proxy follows endpoint changes.
			container.RegisterType<INumericVoteResultCalculationService, NumericVoteResultCalculationServiceProxyModule>(new ContainerControlledLifetimeManager());
        }
    }
}
