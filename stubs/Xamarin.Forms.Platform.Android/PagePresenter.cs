// Stand-in for Xamarin.Forms.Platform.Android's page renderers: which pages are on screen, their Appearing and Disappearing, printed as they appear.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Shows the application's pages as the platform would: every page set, pushed or popped is
    /// made platform-enabled (so its alerts are sent) and the pages on screen get Appearing,
    /// those leaving it Disappearing. The page in front is printed as [Page] Type "Title".
    /// </summary>
    internal sealed class PagePresenter
    {
        private readonly Application application;
        private readonly HashSet<Page> hooked = new HashSet<Page>();
        private List<Page> shown = new List<Page>();
        private Page front;

        public PagePresenter(Application application)
        {
            this.application = application;
        }

        public void Attach()
        {
            application.PropertyChanged += OnApplicationPropertyChanged;
            application.ModalPushed += OnModalChanged;
            application.ModalPopped += OnModalChanged;
            Refresh();
        }

        public void Detach()
        {
            application.PropertyChanged -= OnApplicationPropertyChanged;
            application.ModalPushed -= OnModalChanged;
            application.ModalPopped -= OnModalChanged;
            foreach (Page page in hooked)
            {
                page.PropertyChanged -= OnPagePropertyChanged;
                if (page is NavigationPage navigationPage)
                {
                    navigationPage.Pushed -= OnNavigation;
                    navigationPage.Popped -= OnNavigation;
                    navigationPage.PoppedToRoot -= OnNavigation;
                }
            }
            hooked.Clear();
        }

        private void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
            {
                Changed();
            }
        }

        private void OnModalChanged(object sender, EventArgs e) => Changed();

        private void OnNavigation(object sender, EventArgs e) => Changed();

        private void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FlyoutPage.Detail) || e.PropertyName == nameof(FlyoutPage.Flyout)
                || e.PropertyName == nameof(MultiPage<Page>.CurrentPage))
            {
                Changed();
            }
        }

        private void Changed()
        {
            if (MainLoop.IsMainThread)
            {
                Refresh();
            }
            else
            {
                MainLoop.Post(Refresh);
            }
        }

        /// <summary>Brings the pages on screen up to date with the application's pages.</summary>
        private void Refresh()
        {
            var now = new List<Page>();
            Page root = application.MainPage;
            if (root != null)
            {
                Hook(root);
                var modals = root.Navigation.ModalStack;
                foreach (Page modal in modals)
                {
                    Hook(modal);
                }
                OnScreen(modals.Count > 0 ? modals[modals.Count - 1] : root, now);
            }

            // Leaving pages first, innermost first; then the new ones, outermost first.
            foreach (Page page in Enumerable.Reverse(shown).Where(p => !now.Contains(p)))
            {
                page.SendDisappearing();
            }
            Page newFront = now.LastOrDefault(p => !IsFlyoutMenu(p));
            if (newFront != null && newFront != front)
            {
                Console.Out.WriteLine($"[Page] {newFront.GetType().Name} \"{newFront.Title}\"");
                Console.Out.Flush();
            }
            foreach (Page page in now.Where(p => !shown.Contains(p)))
            {
                page.SendAppearing();
            }
            shown = now;
            front = newFront;
        }

        /// <summary>The page and the pages it shows, outermost first; the page in front comes last.</summary>
        private static void OnScreen(Page page, List<Page> pages)
        {
            if (page == null)
            {
                return;
            }
            pages.Add(page);
            switch (page)
            {
                case NavigationPage navigationPage:
                    OnScreen(navigationPage.CurrentPage, pages);
                    break;
                case FlyoutPage flyoutPage:
                    OnScreen(flyoutPage.Flyout, pages);
                    OnScreen(flyoutPage.Detail, pages);
                    break;
                case MultiPage<Page> multiPage:
                    OnScreen(multiPage.CurrentPage, pages);
                    break;
            }
        }

        private static bool IsFlyoutMenu(Page page) => page.Parent is FlyoutPage flyout && flyout.Flyout == page;

        /// <summary>Makes the page and the pages in it platform-enabled and follows their navigation.</summary>
        private void Hook(Page page)
        {
            if (page == null)
            {
                return;
            }
            page.IsPlatformEnabled = true;
            bool first = hooked.Add(page);
            switch (page)
            {
                case NavigationPage navigationPage:
                    if (first)
                    {
                        navigationPage.Pushed += OnNavigation;
                        navigationPage.Popped += OnNavigation;
                        navigationPage.PoppedToRoot += OnNavigation;
                    }
                    foreach (Page child in navigationPage.Navigation.NavigationStack)
                    {
                        Hook(child);
                    }
                    break;
                case FlyoutPage flyoutPage:
                    if (first)
                    {
                        flyoutPage.PropertyChanged += OnPagePropertyChanged;
                    }
                    Hook(flyoutPage.Flyout);
                    Hook(flyoutPage.Detail);
                    break;
                case MultiPage<Page> multiPage:
                    if (first)
                    {
                        multiPage.PropertyChanged += OnPagePropertyChanged;
                    }
                    foreach (Page child in multiPage.Children)
                    {
                        Hook(child);
                    }
                    break;
            }
        }
    }
}
