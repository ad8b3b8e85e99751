// Stands in for Prism v2's module catalog (Microsoft.Practices.Composite.Modularity: IModule, IModuleCatalog,
// ModuleCatalog, ModuleInfo): the modules an application loads, in the order they were added.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Composite.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    public class ModuleInfo
    {
        public ModuleInfo(string name, string type)
        {
            ModuleName = name;
            ModuleType = type;
        }

        public string ModuleName { get; set; }

        /// <summary>Assembly-qualified name of the module class.</summary>
        public string ModuleType { get; set; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }

        void AddModule(ModuleInfo moduleInfo);
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> modules = new List<ModuleInfo>();

        public IEnumerable<ModuleInfo> Modules
        {
            get { return modules; }
        }

        public void AddModule(ModuleInfo moduleInfo)
        {
            if (modules.Exists(m => m.ModuleName == moduleInfo.ModuleName))
            {
                throw new InvalidOperationException("A module named " + moduleInfo.ModuleName + " is already in the catalog.");
            }
            modules.Add(moduleInfo);
        }

        public ModuleCatalog AddModule(Type moduleType)
        {
            AddModule(new ModuleInfo(moduleType.Name, moduleType.AssemblyQualifiedName));
            return this;
        }
    }
}
