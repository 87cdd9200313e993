// Stand-in for Prism's ViewModelLocator (Prism.Forms): AutowireViewModel sets a page's BindingContext to its view model from the container.
using System;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool), typeof(ViewModelLocator), false,
                propertyChanged: OnAutowireViewModelChanged);

        public static bool GetAutowireViewModel(BindableObject bindable) => (bool)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool value) => bindable.SetValue(AutowireViewModelProperty, value);

        private static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var app = PrismApplicationBase.Instance;
            if ((bool)newValue && bindable is Page page && app != null)
            {
                Autowire(app, page);
            }
        }

        /// <summary>
        /// Gives the page its view model: the one registered with RegisterForNavigation, else
        /// Views.X -> ViewModels.XViewModel in the page's assembly. The view model gets an
        /// INavigationService that navigates from this page. Returns false when there is none.
        /// </summary>
        internal static bool Autowire(PrismApplicationBase app, Page page)
        {
            Type viewType = page.GetType();
            if (!app.Registry.ViewModels.TryGetValue(viewType, out Type viewModelType))
            {
                string name = viewType.FullName.Replace(".Views.", ".ViewModels.") + "ViewModel";
                viewModelType = viewType.Assembly.GetType(name);
            }
            if (viewModelType == null)
            {
                return false;
            }

            var navigation = new PageNavigationService(app, page);
            page.BindingContext = app.Container.Resolve(viewModelType, (typeof(INavigationService), navigation));
            return true;
        }
    }
}
