// Stand-in for Prism's page dialog service (Prism.Forms): alerts go through the shown page's DisplayAlert.
using System.Threading.Tasks;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
    }

    internal class PageDialogService : IPageDialogService
    {
        private readonly Application _app;

        public PageDialogService(Application app)
        {
            _app = app;
        }

        public Task DisplayAlertAsync(string title, string message, string cancelButton)
        {
            return PageNavigationService.CurrentPage(_app).DisplayAlert(title, message, cancelButton);
        }

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
        {
            return PageNavigationService.CurrentPage(_app).DisplayAlert(title, message, acceptButton, cancelButton);
        }
    }
}
