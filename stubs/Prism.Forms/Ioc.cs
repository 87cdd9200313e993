// Stand-in for Prism's container contracts (Prism.Forms): registration and resolution over a real container, and page registration for navigation.
using System;
using System.Collections.Generic;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry RegisterInstance(Type type, object instance);
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);

        /// <summary>Resolves the type, using the given instances for dependencies of the given types.</summary>
        object Resolve(Type type, params (Type Type, object Instance)[] overrides);
    }

    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
    }

    public static class ContainerRegistryExtensions
    {
        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.Register(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry Register<T>(this IContainerRegistry registry)
            => registry.Register(typeof(T), typeof(T));

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry)
            => registry.RegisterSingleton(typeof(T), typeof(T));

        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance)
            => registry.RegisterInstance(typeof(T), instance);

        /// <summary>Makes the page reachable by name (its class name unless given) in the app being set up.</summary>
        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null)
        {
            PrismApplicationBase.Instance.Registry.Pages[name ?? typeof(TView).Name] = typeof(TView);
            return registry;
        }

        /// <summary>As above, and the page's view model is TViewModel instead of the one found by name.</summary>
        public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name = null)
        {
            PrismApplicationBase.Instance.Registry.ViewModels[typeof(TView)] = typeof(TViewModel);
            return registry.RegisterForNavigation<TView>(name);
        }
    }

    public static class ContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider container) => (T)container.Resolve(typeof(T));
    }

    /// <summary>An app's pages registered for navigation by name, and view models registered for pages.</summary>
    internal class PageRegistry
    {
        public readonly Dictionary<string, Type> Pages = new Dictionary<string, Type>();
        public readonly Dictionary<Type, Type> ViewModels = new Dictionary<Type, Type>();
    }
}
