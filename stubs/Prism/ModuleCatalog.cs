// Stand-in for Prism's module catalog (Prism.Modularity.ModuleCatalog, ModuleInfo): called members only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Prism.Modularity
{
    public class ModuleInfo
    {
        public string ModuleName { get; set; }
        public Type ModuleType { get; set; }
        public List<string> DependsOn { get; } = new List<string>();
    }

    public interface IModuleCatalog
    {
        /// <summary>The modules, each after the modules it depends on.</summary>
        IEnumerable<ModuleInfo> Modules { get; }
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> items = new List<ModuleInfo>();

        /// <summary>Adds a module; its name and dependencies come from [Module] and [ModuleDependency].</summary>
        public ModuleCatalog AddModule(Type moduleType)
        {
            var info = new ModuleInfo
            {
                ModuleName = moduleType.GetCustomAttribute<ModuleAttribute>()?.ModuleName ?? moduleType.Name,
                ModuleType = moduleType
            };
            info.DependsOn.AddRange(moduleType.GetCustomAttributes<ModuleDependencyAttribute>().Select(d => d.ModuleName));
            items.Add(info);
            return this;
        }

        public IEnumerable<ModuleInfo> Modules
        {
            get
            {
                // Depth first: a module goes in once every module it names is in; an unknown name throws.
                var byName = items.ToDictionary(m => m.ModuleName);
                var ordered = new List<ModuleInfo>();
                void Visit(ModuleInfo m)
                {
                    if (ordered.Contains(m))
                        return;
                    foreach (string dependency in m.DependsOn)
                        Visit(byName[dependency]);
                    ordered.Add(m);
                }
                items.ForEach(Visit);
                return ordered;
            }
        }
    }
}
