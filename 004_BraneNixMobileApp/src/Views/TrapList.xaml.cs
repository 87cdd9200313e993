/*
 * Keeps the map's pins in step with the view model's pin list and hands the back button to the
 * view model.
 */
using System.Linq;
using Xamarin.Forms;
using BraneNix.MobileApp.ViewModels;

namespace BraneNix.MobileApp.Views
{
    /// <summary>
    /// わな設置状況画面
    /// </summary>
    public partial class TrapList : ContentPage
    {
        // コンストラクタ
        public TrapList()
        {
            InitializeComponent();
            // ViewModels
            var data = this.BindingContext as TrapListViewModel;

            data.PinChanged += (sender, e) => {
                // Clearing first stops pins from stacking up on each PinChanged.
                gmap.Pins.Clear();
                data.PinList.ToList().ForEach(item => gmap.Pins.Add(item));
            };
        }

        // バックボタン押下処理
        protected override bool OnBackButtonPressed()
        {
            // ViewModels
            var data = this.BindingContext as TrapListViewModel;

            data.GoBackDiary();

            // Returning true marks the press as handled, so default back navigation is skipped.
            return true;
        }
    }
}
