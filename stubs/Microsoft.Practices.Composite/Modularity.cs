// Stand-in for Prism v2 CAL (Composite Application Library): modules and the module catalog.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Practices.Composite.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> _modules = new List<ModuleInfo>();

        public IEnumerable<ModuleInfo> Modules
        {
            get { return _modules; }
        }

        public ModuleCatalog AddModule(ModuleInfo moduleInfo)
        {
            _modules.Add(moduleInfo);
            return this;
        }
    }

    public class ModuleInfo
    {
        public ModuleInfo(string name, string type, params string[] dependsOn)
        {
            ModuleName = name;
            ModuleType = type;
            DependsOn = new Collection<string>(new List<string>(dependsOn));
        }

        public string ModuleName { get; private set; }

        // Assembly-qualified type name of the IModule.
        public string ModuleType { get; private set; }

        public Collection<string> DependsOn { get; private set; }

        // File URI of the module's assembly, if it is loaded from a file.
        public string Ref { get; set; }
    }
}

namespace Microsoft.Practices.Composite.Logging
{
    // Stand-in: modules import this namespace; nothing of it is called.
    public interface ILoggerFacade
    {
    }
}
