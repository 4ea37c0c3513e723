using Nornevik.Util;
using Unity;
using Unity.Lifetime;

namespace Nornevik.IXRIRA.ProVpn.UI.Navigation
{
    /// <summary>
    /// Registers a container's views in the Unity container under their view names, one instance a
    /// name, so that navigating to a name later resolves the very view the container holds.
    /// </summary>
    public class ViewRegistrar : IViewRegistrar
    {
        private readonly IUnityContainer _unityContainer;

        public ViewRegistrar(IUnityContainer unityContainer)
        {
            Validator.AssertNotNull(unityContainer, "unityContainer");

            _unityContainer = unityContainer;
        }

        public IView Register<T>(string viewName) where T : IView
        {
            Validator.AssertNotNull(viewName, "viewName");

            _unityContainer.RegisterType<IView, T>(viewName, new ContainerControlledLifetimeManager());
            return _unityContainer.Resolve<IView>(viewName);
        }
    }
}
