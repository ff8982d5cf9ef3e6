// Stand-in for Prism's module contracts (Prism.Modularity): called members only.
using System;

namespace Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    /// <summary>
    /// Prism's ModuleAttribute also has OnDemand, which this stub lacks.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(string moduleName)
        {
            ModuleName = moduleName;
        }

        public string ModuleName { get; }
    }
}
