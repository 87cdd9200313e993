/*
 * View model for a page that holds only a font-size setting, built from the current platform each
 * time it is read, plus the navigation service passed to its base.
 */
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using Prism.Navigation;
using System.ComponentModel.DataAnnotations;

namespace BraneNix.MobileApp.ViewModels
{
    public class DummyViewModel : ViewModelBase
    {
        // nabigation
        readonly INavigationService Nav;

        public DummyViewModel(INavigationService navigationService) : base(navigationService)
        {
            Nav = navigationService;            
        }

        public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());
    }
}
