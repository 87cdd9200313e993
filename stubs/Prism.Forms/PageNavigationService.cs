// Stand-in for Prism's page navigation service (Prism.Forms): URI navigation over Xamarin.Forms pages, with the view model callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// Navigates from one page (or from the app itself when the page is null).
    /// "/A/B" (or "scheme:///A/B") replaces MainPage; "A/B" goes on from the page: pushed on its
    /// NavigationPage, set as (or pushed in) the Detail of a MasterDetailPage, or shown modally.
    /// In a path, a NavigationPage takes the next page as its root, a MasterDetailPage as its
    /// Detail, and any other page is followed by pushes on its NavigationPage.
    /// </summary>
    internal class PageNavigationService : INavigationService
    {
        private readonly PrismApplicationBase _app;
        private readonly Page _page;

        public PageNavigationService(PrismApplicationBase app, Page page)
        {
            _app = app;
            _page = page;
        }

        public Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            return NavigateAsync(uri.OriginalString, parameters, useModalNavigation, animated);
        }

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            try
            {
                string path = name;
                int scheme = path.IndexOf("://", StringComparison.Ordinal);
                if (scheme >= 0)
                {
                    path = "/" + path.Substring(scheme + 3).TrimStart('/');
                }
                string[] segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
                if (segments.Length == 0)
                {
                    throw new ArgumentException("Nothing to navigate to: '" + name + "'");
                }

                Page from = CurrentPage(_app);
                var created = new List<(Page Page, NavigationParameters Parameters)>();
                var removed = new List<Page>();

                if (path.StartsWith("/") || _page == null)
                {
                    Page oldRoot = _app.MainPage;
                    if (oldRoot != null)
                    {
                        removed.AddRange(oldRoot.Navigation.ModalStack);
                        while (oldRoot.Navigation.ModalStack.Count > 0)
                        {
                            await oldRoot.Navigation.PopModalAsync(false);
                        }
                        removed.Add(oldRoot);
                    }
                    _app.MainPage = await BuildAsync(null, segments, parameters, created, animated);
                }
                else
                {
                    bool toNavigationPage = typeof(NavigationPage).IsAssignableFrom(PageType(segments[0]));
                    Page attachTo = null;
                    if (useModalNavigation != true)
                    {
                        if (_page is FlyoutPage flyout)
                        {
                            attachTo = flyout.Detail is NavigationPage detail && !toNavigationPage ? detail : flyout;
                        }
                        else if (_page.Parent is NavigationPage navigationPage && !toNavigationPage)
                        {
                            attachTo = navigationPage;
                        }
                    }

                    if (attachTo is FlyoutPage replaced && replaced.Detail != null)
                    {
                        removed.Add(replaced.Detail);
                    }
                    Page first = await BuildAsync(attachTo, segments, parameters, created, animated);
                    if (attachTo == null)
                    {
                        await _app.MainPage.Navigation.PushModalAsync(first, animated);
                    }
                    if (_page is FlyoutPage menu)
                    {
                        menu.IsPresented = false;
                    }
                }

                if (from != null)
                {
                    Notify<INavigatedAware>(from, aware => aware.OnNavigatedFrom(Copy(parameters, NavigationMode.New)));
                }
                foreach (var (page, pageParameters) in created)
                {
                    Notify<INavigatedAware>(page, aware => aware.OnNavigatedTo(pageParameters));
                }
                removed.ForEach(Destroy);
                return new NavigationResult(true, null);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Navigation to '{name}' failed: {ex}");
                return new NavigationResult(false, ex);
            }
        }

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            try
            {
                Page page = _page ?? CurrentPage(_app);
                var navigationPage = page?.Parent as NavigationPage;
                Page removed;
                if (useModalNavigation != true && navigationPage != null && navigationPage.Navigation.NavigationStack.Count > 1)
                {
                    removed = await navigationPage.PopAsync(animated);
                }
                else if (_app.MainPage.Navigation.ModalStack.Contains(navigationPage ?? page))
                {
                    removed = await _app.MainPage.Navigation.PopModalAsync(animated);
                }
                else
                {
                    throw new InvalidOperationException("There is no page to go back to.");
                }

                Notify<INavigatedAware>(Leaf(removed), aware => aware.OnNavigatedFrom(Copy(parameters, NavigationMode.Back)));
                Notify<INavigatedAware>(CurrentPage(_app), aware => aware.OnNavigatedTo(Copy(parameters, NavigationMode.Back)));
                Destroy(removed);
                return new NavigationResult(true, null);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Going back failed: {ex}");
                return new NavigationResult(false, ex);
            }
        }

        /// <summary>Names of the pages from the root to this page, e.g. "/Master/NavigationPage/DiaryList/DiaryPreview".</summary>
        public string GetUriPath() => _page == null ? "/" : PathOf(_page);

        /// <summary>The page the user sees: the innermost page of the top modal page, or of MainPage.</summary>
        internal static Page CurrentPage(Application app)
        {
            Page top = app.MainPage;
            if (top == null)
            {
                return null;
            }
            var modals = top.Navigation.ModalStack;
            return Leaf(modals.Count > 0 ? modals[modals.Count - 1] : top);
        }

        private static Page Leaf(Page page)
        {
            if (page is NavigationPage navigationPage && navigationPage.CurrentPage != null)
            {
                return Leaf(navigationPage.CurrentPage);
            }
            if (page is FlyoutPage flyout && flyout.Detail != null)
            {
                return Leaf(flyout.Detail);
            }
            return page;
        }

        /// <summary>Creates the pages of the segments; the first is attached to attachTo (when given) and returned.</summary>
        private async Task<Page> BuildAsync(Page attachTo, string[] segments, INavigationParameters parameters,
            List<(Page, NavigationParameters)> created, bool animated)
        {
            Page first = null;
            Page previous = attachTo;
            foreach (string segment in segments)
            {
                Page page = CreatePage(segment, parameters, created);
                if (previous != null)
                {
                    await AttachAsync(previous, page, animated);
                }
                first = first ?? page;
                previous = page;
            }
            return first;
        }

        private static async Task AttachAsync(Page previous, Page page, bool animated)
        {
            if (previous is NavigationPage navigationPage)
            {
                await navigationPage.PushAsync(page, animated);
            }
            else if (previous is FlyoutPage flyout)
            {
                flyout.Detail = page;
            }
            else if (previous.Parent is NavigationPage parent)
            {
                await parent.PushAsync(page, animated);
            }
            else
            {
                throw new InvalidOperationException($"{page.GetType().Name} cannot follow {previous.GetType().Name}: no NavigationPage to push it on.");
            }
        }

        /// <summary>Creates the page registered under the segment's name, gives it its view model and sends Initialize and OnNavigatingTo.</summary>
        private Page CreatePage(string segment, INavigationParameters parameters, List<(Page, NavigationParameters)> created)
        {
            string[] nameAndQuery = segment.Split('?', 2);
            var pageParameters = Copy(parameters, NavigationMode.New);
            if (nameAndQuery.Length > 1)
            {
                foreach (string pair in nameAndQuery[1].Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] keyValue = pair.Split('=', 2);
                    pageParameters[Uri.UnescapeDataString(keyValue[0])] = keyValue.Length > 1 ? Uri.UnescapeDataString(keyValue[1]) : "";
                }
            }

            Type type = PageType(nameAndQuery[0]);
            Page page;
            PrismApplicationBase.Instance = _app;
            try
            {
                // Pages are made with their parameterless constructor when they have one, so that
                // the container does not pick NavigationPage(Page root) and the like.
                page = type.GetConstructor(Type.EmptyTypes) != null
                    ? (Page)Activator.CreateInstance(type)
                    : (Page)_app.Container.Resolve(type);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
            if (page.BindingContext == null)
            {
                ViewModelLocator.Autowire(_app, page);
            }

            Notify<IInitialize>(page, aware => aware.Initialize(pageParameters));
            Notify<INavigationAware>(page, aware => aware.OnNavigatingTo(pageParameters));
            created.Add((page, pageParameters));
            return page;
        }

        private Type PageType(string segment)
        {
            string name = segment.Split('?')[0];
            if (!_app.Registry.Pages.TryGetValue(name, out Type type))
            {
                throw new InvalidOperationException($"No page is registered for navigation as '{name}'.");
            }
            return type;
        }

        private static NavigationParameters Copy(INavigationParameters parameters, NavigationMode mode)
        {
            var copy = new NavigationParameters { Mode = mode };
            if (parameters != null)
            {
                foreach (var entry in parameters)
                {
                    copy.Add(entry.Key, entry.Value);
                }
            }
            return copy;
        }

        /// <summary>Calls the page and its own view model (not one it inherits from its parent) when they implement T.</summary>
        private static void Notify<T>(Page page, Action<T> action) where T : class
        {
            if (page == null)
            {
                return;
            }
            if (page is T pageAware)
            {
                action(pageAware);
            }
            object viewModel = page.BindingContext;
            bool inherited = page.Parent is Page parent && ReferenceEquals(parent.BindingContext, viewModel);
            if (viewModel is T viewModelAware && !ReferenceEquals(viewModel, page) && !inherited)
            {
                action(viewModelAware);
            }
        }

        /// <summary>Sends Destroy to the pages inside the page, then to the page.</summary>
        private static void Destroy(Page page)
        {
            if (page is NavigationPage navigationPage)
            {
                navigationPage.Navigation.NavigationStack.Reverse().ToList().ForEach(Destroy);
            }
            else if (page is FlyoutPage flyout)
            {
                Destroy(flyout.Detail);
                Destroy(flyout.Flyout);
            }
            if (page != null)
            {
                Notify<IDestructible>(page, aware => aware.Destroy());
            }
        }

        private string PathOf(Page page)
        {
            var names = new List<string>();
            Page current = page;
            while (true)
            {
                if (current.Parent is NavigationPage navigationPage)
                {
                    var stack = navigationPage.Navigation.NavigationStack;
                    for (int i = stack.ToList().IndexOf(current); i >= 0; i--)
                    {
                        names.Insert(0, NameOf(stack[i]));
                    }
                    current = navigationPage;
                }
                else
                {
                    names.Insert(0, NameOf(current));
                    if (!(current.Parent is Page parent))
                    {
                        break;
                    }
                    current = parent;
                }
            }

            // A modal page's path goes on from the page it was shown over.
            string path = "/" + string.Join("/", names);
            var modals = _app.MainPage?.Navigation.ModalStack.ToList() ?? new List<Page>();
            int modalIndex = modals.IndexOf(current);
            if (modalIndex >= 0)
            {
                Page below = Leaf(modalIndex == 0 ? _app.MainPage : modals[modalIndex - 1]);
                path = PathOf(below) + path;
            }
            return path;
        }

        private string NameOf(Page page)
        {
            foreach (var entry in _app.Registry.Pages)
            {
                if (entry.Value == page.GetType())
                {
                    return entry.Key;
                }
            }
            return page.GetType().Name;
        }
    }

    internal class NavigationResult : INavigationResult
    {
        public NavigationResult(bool success, Exception exception)
        {
            Success = success;
            Exception = exception;
        }

        public bool Success { get; }
        public Exception Exception { get; }
    }
}
