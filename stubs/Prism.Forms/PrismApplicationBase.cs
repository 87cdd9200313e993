// Stand-in for Prism's application base (Prism.Forms): builds the container, lets the app register its types and start navigating.
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public abstract class PrismApplicationBase : Application
    {
        /// <summary>
        /// The app being set up or creating a page: RegisterForNavigation registers into it, and
        /// pages autowired from XAML take their view models from its container.
        /// </summary>
        internal static PrismApplicationBase Instance { get; set; }

        internal PageRegistry Registry { get; } = new PageRegistry();

        public IContainerProvider Container { get; }

        /// <summary>Navigates from the app itself: used for absolute addresses such as "/NavigationPage/Login".</summary>
        protected INavigationService NavigationService { get; set; }

        protected PrismApplicationBase(IPlatformInitializer platformInitializer)
        {
            Instance = this;

            var container = CreateContainerExtension();
            Container = container;
            NavigationService = new PageNavigationService(this, null);
            container.RegisterInstance(typeof(IContainerProvider), container);
            container.RegisterInstance(typeof(INavigationService), NavigationService);
            container.RegisterInstance(typeof(IPageDialogService), new PageDialogService(this));

            platformInitializer?.RegisterTypes(container);
            RegisterTypes(container);
            OnInitialized();
        }

        protected abstract IContainerExtension CreateContainerExtension();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}
