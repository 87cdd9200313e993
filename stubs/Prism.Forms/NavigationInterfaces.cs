// Stand-in for Prism's navigation contracts (Prism.Forms): the service, its result and the page callbacks.
using System;
using System.Threading.Tasks;

namespace Prism.Navigation
{
    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
        Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
    }

    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware
    {
        void OnNavigatingTo(INavigationParameters parameters);
    }

    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public static class NavigationServiceExtensions
    {
        /// <summary>The registered names of the pages from the app's root to this service's page, e.g. "/Master/NavigationPage/DiaryList/DiaryPreview".</summary>
        public static string GetNavigationUriPath(this INavigationService navigationService)
        {
            return (navigationService as PageNavigationService)?.GetUriPath() ?? "/";
        }
    }
}
