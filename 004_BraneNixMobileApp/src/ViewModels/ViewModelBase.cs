/*
 * Base class for the page view models, giving each of them BindableBase property-change support
 * and the Prism navigation and teardown hooks as empty virtual methods. Subclasses override only
 * the hooks they need. The navigation service is stored by the constructor for derived classes.
 */
using Prism.Mvvm;
using Prism.Navigation;

namespace BraneNix.MobileApp.ViewModels
{
    public class ViewModelBase :
        BindableBase,
        INavigationAware,
        INavigatedAware,
        IDestructible
    {
        /// <summary>
        /// The private setter means only the constructor assigns this.
        /// </summary>
        protected INavigationService NavigationService { get; private set; }

        private string _title;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public ViewModelBase(INavigationService navigationService)
        {
            NavigationService = navigationService;
        }

        #region [Implementation of INavigatedAware]

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        #endregion
        #region [Implementation of INavigationAware]

        /// <summary>
        /// Prism calls this before the navigation completes; it is empty here.
        /// </summary>
        public virtual void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        #endregion
        #region [Implementation of IDestructible]

        public virtual void Destroy()
        {
        }

        #endregion

    }
}
