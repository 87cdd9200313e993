/*
 * Code-behind for a request preview page that shows a photo card view, a map of pins and a
 * questionnaire section. The constructor reads the view model from BindingContext, so the XAML
 * must set it during InitializeComponent; otherwise vm is null and subscribing throws. The view
 * model then drives the page through two events: PinChanged rebuilds the map pins and
 * EnqueteInsert rebuilds the questionnaire controls.
 */
using BraneNix.MobileApp.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Plugin.Iconize;
using Xamarin.Forms.Xaml;
using BraneNix.MobileApp.Control;
using PanCardView;
using BraneNix.Lib.Client.Data;
using ExifLib;
using Plugin.Media.Abstractions;
using Plugin.Media;
using System.Net.Http;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyRequestPreview : ContentPage
    {
        public MyRequestPreview()
        {
            InitializeComponent();
            // The template gets this page as its root.
            cv.ItemTemplate = new DataTemplate(new PhotoCardTemplate { root = this }.LoadDataTemplate);
            // The platform name is compared in lower case, giving iOS a 20-unit bottom padding and
            // other platforms 5.
            if(DeviceUtil.GetPlatform().ToLower() == "ios"){
                this.BottomButton.Padding = new Thickness(0, 0, 0, 20);
            }
            else{
                this.BottomButton.Padding = new Thickness(0, 0, 0, 5);
            }
            
            var vm = BindingContext as MyRequestPreviewViewModel;
            //アンケート作成（追加イベント）
            vm.EnqueteInsert += (sender, e) => EnqueteInserting(sender, e);
            //マップ描画
            vm.PinChanged += (sender, e) =>
            {
                // The pins are cleared and then re-added so the map matches PinList exactly.
                MRMap.Pins.Clear();
                vm.PinList.ToList().ForEach(item => { MRMap.Pins.Add(item);});
            };
        }
        
        //アンケート生成（値あり）
        private async void EnqueteInserting(object sender, EventArgs e)
        {
            var vm = BindingContext as MyRequestPreviewViewModel;
            // The controls are built only when the request has a non-empty id.
            if (vm.MyRequestData.RequestId != Guid.Empty)
            {
                
                EnqueteCreate();
                
            }
            
        }

        //アンケート項目生成
        private void EnqueteCreate()
        {
            var vm = BindingContext as MyRequestPreviewViewModel;
            //一度クリア
            for (int i = EnqueteIsnItem.Children.Count; i>1;i--)
            {
                // Children are removed from the end down to index 1, so the first child stays;
                // with 4 children, indices 3, 2 and 1 go.
                EnqueteIsnItem.Children.RemoveAt(i - 1);
            }
            try
            {
                // A null section list becomes empty, so Count works. Zero sections leave
                // EnqueteBase's visibility unchanged.
                vm.EnqueteAnserList.enqueteData.SectionList ??= new List<Lib.Client.Model.RequestExtentionScheme.Section>();
                if (vm.EnqueteAnserList.enqueteData.SectionList.Count() > 0)
                {
                    EnqueteBase.IsVisible = true;
                    // A non-numeric FontSize.Medium throws, which is caught and ignored and keeps
                    // any controls already added.
                    var title = new Label()
                    {
                        Text = vm.EnqueteAnserList.enqueteData.MetaLabel,
                        FontSize = double.Parse(vm.FontSize.Medium),
                        Margin = new Thickness(5, 20, 0, 0),
                        FontAttributes = FontAttributes.Bold
                    };
                    EnqueteIsnItem.Children.Add(title);
                    
                    //ヘッダーを指定してコントロールを生成して追加する
                    vm.EnqueteAnserList.enqueteData.SectionList.ForEach(item =>
                    {
                        // One answer control is added per section, in list order, below the title.
                        var AnsItem = new EnqueteAnsItem();
                        EnqueteIsnItem.Children.Add(AnsItem);
                        AnsItem.InputSection = item;
                    });
                }
                
            }
            catch (Exception e)
            {

            }
           
        }

        private void OnImageTaped(object sender, EventArgs e)
        {
            try
            {
                var vm = BindingContext as MyRequestPreviewViewModel;
                // Exceptions from the preview are swallowed.
                vm.ImagePreview();
            }
            catch
            {

            }
        }
    }

}
