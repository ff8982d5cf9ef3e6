/*
 * Prism module whose Initialize registers CommunicationHub in the Unity container as the
 * implementation of ICommunicationHub.
 */
using Prism.Modularity;
using Unity;
using Unity.Lifetime;

namespace Common
{
    /// <summary>Registers the one communication hub in the container.</summary>
    [Module(ModuleName = "CommonModule")]
    public class CommonModule : IModule
    {
        private readonly IUnityContainer container;

        public CommonModule(IUnityContainer container)
        {
            this.container = container;
        }

        public void Initialize()
        {
            // ContainerControlledLifetimeManager gives every resolver of ICommunicationHub the
            // same hub, so all of them share its ports and devices.
            container.RegisterType<ICommunicationHub, CommunicationHub>(new ContainerControlledLifetimeManager());
        }
    }
}
