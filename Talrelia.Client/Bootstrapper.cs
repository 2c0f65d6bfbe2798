/*
 * Starts the composite client with Unity. It registers the meeting manager's behaviour settings,
 * maps Menu controls to MenuRegionAdapter, lists the modules with their dependencies, and creates
 * and shows the Shell. UnityBootstrapper's Run calls these overrides.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.UnityExtensions;
using Microsoft.Practices.Unity;
using Talrelia.CALExtensions;
using Talrelia.Modules;
using Talrelia.Modules.Meeting;

namespace Talrelia.Client
{
    internal class Bootstrapper : UnityBootstrapper
    {
        protected override void ConfigureContainer()
        {
            // The meeting manager module resolves its behaviour from the host; its menu goes into the shell's MenuRegion.
            Container.RegisterInstance<IMeetingManagerBehaviourModifier>(new MeetingManagerBehaviour(MeetingManagerMode.FullyFunctional,
                MeetingManagerStartupModeEnum.AttemptConnection, MeetingManagerStartupPromptModeEnum.PromptIfNotConnected, SpinnerStyleEnum.FullScreen, "MenuRegion"));
            // The behaviour instance is registered before the base call adds the library's default
            // services.
            base.ConfigureContainer();
        }

        protected override RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            RegionAdapterMappings mappings = base.ConfigureRegionAdapterMappings();
            // Resolving the adapter through the container lets Unity construct it. Every Menu
            // marked as a region is then adapted by MenuRegionAdapter.
            mappings.RegisterMapping(typeof(Menu), Container.Resolve<MenuRegionAdapter>());
            return mappings;
        }

        // Every module after those it depends on; the meeting manager last, as it connects to the meeting host.
        protected override IModuleCatalog GetModuleCatalog()
        {
            // A third ModuleInfo argument names a dependency. PersonRegistrationModule needs
            // PersonRegistrationServiceProxyModule, and MeetingManager needs
            // DatabaseManagerServiceProxyModule; the others declare none. Type names are "Type,
            // Assembly", so modules that share the type name Talrelia.Modules.Module are told
            // apart by their assembly.
            return new ModuleCatalog()
                .AddModule(new ModuleInfo("DatabaseManagerServiceProxyModule", "Talrelia.Modules.DatabaseManagerServiceProxyModule.Module, Talrelia.Modules.DatabaseManagerServiceProxyModule"))
                .AddModule(new ModuleInfo("MailboxServiceProxyModule", "Talrelia.Modules.Module, Talrelia.Modules.MailboxServiceProxyModule"))
                .AddModule(new ModuleInfo("AgendaServiceProxyModule", "Talrelia.Modules.Module, Talrelia.Modules.AgendaServiceProxyModule"))
                .AddModule(new ModuleInfo("FundraiserActionServiceProxyModule", "Talrelia.Modules.Module, Talrelia.Modules.FundraiserActionServiceProxyModule"))
                .AddModule(new ModuleInfo("FundraiserCatalogManagerServiceProxyModule", "Talrelia.Modules.Module, Talrelia.Modules.FundraiserCatalogManagerServiceProxyModule"))
                .AddModule(new ModuleInfo("IdentifiedVoteServiceProxyModule", "Talrelia.Modules.Module, Talrelia.Modules.IdentifiedVoteServiceProxyModule"))
                .AddModule(new ModuleInfo("MultipleChoiceVoteActionServiceProxyModule", "Talrelia.Modules.Module, Talrelia.Modules.MultipleChoiceVoteActionServiceProxyModule"))
                .AddModule(new ModuleInfo("NumericVoteResultCalculationServiceProxyModule", "Talrelia.Modules.Module, Talrelia.Modules.NumericVoteResultCalculationServiceProxyModule"))
                .AddModule(new ModuleInfo("PersonRegistrationServiceProxyModule", "Talrelia.Modules.Module, Talrelia.Modules.PersonRegistrationServiceProxyModule"))
                .AddModule(new ModuleInfo("PersonRegistrationModule", "Talrelia.Modules.PersonRegistrationModule.Module, Talrelia.Modules.PersonRegistrationModule", "PersonRegistrationServiceProxyModule"))
                .AddModule(new ModuleInfo("MeetingManager", "Talrelia.Modules.Module, Talrelia.Modules.MeetingManager", "DatabaseManagerServiceProxyModule"));
        }

        protected override DependencyObject CreateShell()
        {
            // Resolving the shell lets Unity supply its IEventAggregator. The shell is returned so
            // the base can attach the region manager to it.
            var shell = Container.Resolve<Shell>();
            shell.Show();
            return shell;
        }
    }
}
