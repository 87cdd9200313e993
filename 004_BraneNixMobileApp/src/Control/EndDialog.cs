using System.Threading.Tasks;
using Xamarin.Forms;

namespace BraneNix.MobileApp.Control
{
    /// <summary>
    /// 利用できませんダイアログ: tells the user the app can't be used without agreeing to the
    /// terms, then closes the app.
    /// </summary>
    public class EndDialog
    {
        public async Task Show()
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                await Application.Current.MainPage.DisplayAlert("確認", "利用規約に同意いただけない場合、本アプリはご利用いただけません。", "OK");
                Application.Current.Quit();
            });
        }
    }
}
