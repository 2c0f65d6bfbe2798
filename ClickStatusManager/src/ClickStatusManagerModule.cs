/*
 * Creates the receiver status view with its view model and puts it into the Click add-in's
 * "ClickStatusRegion".
 */
namespace ClickStatusManager
{
  using Microsoft.Practices.Composite.Modularity;
  using Microsoft.Practices.Composite.Regions;
  using Microsoft.Practices.Unity;

  public class ClickStatusManagerModule : IModule
  {
    private readonly IUnityContainer _container;
    private readonly IRegionManager _regionManager;

    public ClickStatusManagerModule(IUnityContainer container, IRegionManager regionManager)
    {
      _container = container;
      _regionManager = regionManager;
    }

    public void Initialize()
    {
      // Registration comes first because the resolves below depend on it.
      _container.RegisterType<IClickStatusManagerView, ClickStatusManagerView>();
      // One shared instance, so every resolve of the view model returns the same object.
      _container.RegisterType<ClickStatusManagerViewModel>(new ContainerControlledLifetimeManager());
      IClickStatusManagerView view = _container.Resolve<IClickStatusManagerView>();
      view.ViewModel = _container.Resolve<ClickStatusManagerViewModel>();
      // The region's factory returns the view built above, so the region shows that view with its
      // view model already set.
      _regionManager.RegisterViewWithRegion("ClickStatusRegion", () => view);
    }
  }
}
