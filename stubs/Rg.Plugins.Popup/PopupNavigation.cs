// Stand-in for the Rg.Plugins.Popup library: a real stack of popup pages; pushing and popping runs the pages' hooks.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();
    }

    internal class PopupNavigationImpl : IPopupNavigation
    {
        private readonly List<PopupPage> stack = new List<PopupPage>();

        // The pages shown now, the top one last.
        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (stack)
                {
                    return stack.ToArray();
                }
            }
        }

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (stack)
            {
                if (stack.Contains(page))
                {
                    throw new InvalidOperationException("The page is already shown as a popup.");
                }
                stack.Add(page);
            }
            Console.Out.WriteLine($"[Popup] {Describe(page)}");
            Console.Out.Flush();
            await page.AppearAsync(animate);
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage top;
            lock (stack)
            {
                if (stack.Count == 0)
                {
                    throw new InvalidOperationException("No popup page to pop.");
                }
                top = stack[stack.Count - 1];
            }
            return RemovePageAsync(top, animate);
        }

        internal async Task RemovePageAsync(PopupPage page, bool animate)
        {
            lock (stack)
            {
                if (!stack.Remove(page))
                {
                    throw new InvalidOperationException("The page is not shown as a popup.");
                }
            }
            await page.DisappearAsync(animate);
            Console.Out.WriteLine($"[Popup] {Describe(page)} closed");
            Console.Out.Flush();
        }

        private static string Describe(Page page) =>
            string.IsNullOrEmpty(page.Title) ? page.GetType().Name : $"{page.GetType().Name} \"{page.Title}\"";
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true) =>
            PopupNavigation.Instance.PushAsync(page, animate);
    }
}
