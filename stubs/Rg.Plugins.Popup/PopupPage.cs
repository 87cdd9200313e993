// Stand-in for the Rg.Plugins.Popup library: a page shown above the others, with its appearing/disappearing hooks.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(ScaleAnimation), typeof(PopupPage), null);

        public ScaleAnimation Animation
        {
            get => (ScaleAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        // A tap on the dimmed background: closes the popup when OnBackgroundClicked says so.
        public async Task SendBackgroundClick()
        {
            if (OnBackgroundClicked())
            {
                await ((PopupNavigationImpl)PopupNavigation.Instance).RemovePageAsync(this, true);
            }
        }

        protected virtual bool OnBackgroundClicked() => true;

        protected virtual void OnAppearingAnimationBegin() { }

        protected virtual void OnAppearingAnimationEnd() { }

        protected virtual void OnDisappearingAnimationBegin() { }

        protected virtual void OnDisappearingAnimationEnd() { }

        protected virtual Task OnAppearingAnimationBeginAsync() => Task.CompletedTask;

        protected virtual Task OnAppearingAnimationEndAsync() => Task.CompletedTask;

        protected virtual Task OnDisappearingAnimationBeginAsync() => Task.CompletedTask;

        protected virtual Task OnDisappearingAnimationEndAsync() => Task.CompletedTask;

        // Run by PopupNavigation around showing and hiding the page.
        internal async Task AppearAsync(bool animate)
        {
            SendAppearing();
            if (animate && Animation != null)
            {
                OnAppearingAnimationBegin();
                await OnAppearingAnimationBeginAsync();
                OnAppearingAnimationEnd();
                await OnAppearingAnimationEndAsync();
            }
        }

        internal async Task DisappearAsync(bool animate)
        {
            if (animate && Animation != null)
            {
                OnDisappearingAnimationBegin();
                await OnDisappearingAnimationBeginAsync();
                OnDisappearingAnimationEnd();
                await OnDisappearingAnimationEndAsync();
            }
            SendDisappearing();
        }
    }
}
