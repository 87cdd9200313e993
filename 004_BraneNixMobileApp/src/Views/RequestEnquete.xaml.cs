/*
 * Shows the questionnaire for a request and responds to events raised by its view model by
 * building, checking and collecting answer controls. When the picker selection changes,
 * EnqueteCreate rebuilds EnqList and one horizontal layout of EnqueteItem controls from the view
 * model's section list. For a request with a non-empty RequestId, the sections come from
 * ResendSectionList instead and the picker is locked. Each item's property changes drive a
 * required-answer check that shows either the error label or the OK button. On totalling, the
 * answers are copied back into their sections and handed to the view model as EnqueteAnsList.
 */
using BraneNix.Lib.Client.Model;
using BraneNix.MobileApp.Control;
using BraneNix.MobileApp.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestEnquete : ContentPage
    {
       
        /// <summary>
        /// アンケート中のアイテムリスト
        /// </summary>
        public List<EnqueteItem> EnqList = new List<EnqueteItem>();
        /// <summary>
        /// BindingContext must already be a RequestEnqueteViewModel once InitializeComponent
        /// returns, because vm is used without a null check. The three subscriptions pass the view
        /// model's events to the page handlers below. OK starts hidden until a questionnaire load
        /// decides whether it may show.
        /// </summary>
        public RequestEnquete()
        {
            InitializeComponent();
            // プラットフォーム判定＆ボタンの位置調整
            if (DeviceUtil.GetPlatform().ToLower()=="ios")
            {
                // iOS gets 20 units of bottom padding and other platforms get 5.
                var bottombutton = BottomButton.Padding = new Thickness(0, 0, 0, 20);
            } else
            {
                var bottombutton = BottomButton.Padding = new Thickness(0, 0, 0, 5);
            }
            var vm = this.BindingContext as RequestEnqueteViewModel;

            vm.PickerChanged += (sender, e) =>
            {
                Picker_SelectedIndexChanged(sender,e);
            };

            vm.AnserTotalling += (sender, e) =>
            {
                Enquete_AnserTotalling(sender,e);
            };
            vm.NoEnquete += (sender, e) =>
            {
                NoEnqueteExec(sender, e);
            };
            btnCloseOK.IsVisible = false;
        }
        /// <summary>
        /// Each item's AnsText is written into its own InputSection.AnswerInput, so the sections
        /// handed to the view model carry their answers in EnqList order. An empty EnqList yields
        /// an empty list. Required answers are not checked here.
        /// </summary>
        private void Enquete_AnserTotalling(object sender, EventArgs e)
        {
            // 回答集計処理（全部入力されていれば保存出来る）
            var SectionList = new List<BraneNix.Lib.Client.Model.RequestExtentionScheme.Section>();
            EnqList.ForEach((item) =>
            {
                item.InputSection.AnswerInput = item.AnsText;
                
                SectionList.Add(item.InputSection);
            });

            (this.BindingContext as RequestEnqueteViewModel).EnqueteAnsList = SectionList;

        }
        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var ViewModel = this.BindingContext as RequestEnqueteViewModel;
            line1.IsVisible = true;
            EnqueteLabel2.IsVisible = true;
            // An empty RequestId means a new request, so the route comes from the picker.
            // Otherwise both ids are passed as Guid.Empty and EnqueteCreate takes its sections
            // from ResendSectionList.
            if (ViewModel.RequestId == System.Guid.Empty)
            {
                var id = Picker1.SelectedIndex;
                // SelectedIndex is -1 when nothing is chosen, and then nothing is rebuilt.
                if (id >= 0)
                {
                    var SelectRequestRoute = (RequestRouteModel)Picker1.ItemsSource[id];
                    // A null RootOrganization becomes Guid.Empty.
                    var OrganizationId = SelectRequestRoute.RootOrganization ?? Guid.Empty;
                    var RoutePatternId = SelectRequestRoute.RoutePatternId;
                    EnqueteCreate(OrganizationId, RoutePatternId);
                }
            }
            else
            {
                var OrganizationId = System.Guid.Empty;
                var RoutePatternId = System.Guid.Empty;
                EnqueteCreate(OrganizationId, RoutePatternId);
            }             
        }

        /// <summary>
        /// Puts the page in its no-questionnaire state: a prompt to press the apply button, the
        /// questionnaire and error hidden, OK shown and the view model's LoadingFlg cleared.
        /// </summary>
        private void NoEnqueteExec(object sender, EventArgs e)
        {
            var ViewModel = this.BindingContext as RequestEnqueteViewModel;

            EnqueteLabelStack.IsVisible = true;
            EnqueteLabel1.Text = "申請ボタンを押して下さい";
            line1.IsVisible = false;
            EnqueteLabel2.IsVisible = false;
            EnqueteLabel2.Text = "";
            EnqueteStack.IsVisible = false;
            ErrLabel.IsVisible = false;
            btnCloseOK.IsVisible = true;

            ViewModel.LoadingFlg = false;
        }

        /// <summary>
        /// EnqList is emptied and replaced before any item is added, so the handlers only see the
        /// sections of the current build. The inner catch shows a communication-error message and
        /// hides OK. The outer catch discards any exception and leaves the page as it stood.
        /// </summary>
        private void EnqueteCreate(Guid OrganizationId, Guid RoutePatternId)
        {
            var ViewModel = this.BindingContext as RequestEnqueteViewModel;
            EnqList.Clear();
            EnqList = new List<EnqueteItem>();
            StackLayout staticItem = new StackLayout();
            try
            {                
                if(ViewModel.RequestId != Guid.Empty)
                {
                    // For a resend, a missing enqueteData or SectionList falls back to an empty
                    // scheme or list, which leads to the no-sections branch below. Disabling the
                    // picker keeps the route fixed.
                    ViewModel.EnqueteData = ViewModel.ResendSectionList.enqueteData == null ? new RequestExtentionScheme() : ViewModel.ResendSectionList.enqueteData;
                    ViewModel.SectionList = ViewModel.EnqueteData.SectionList == null ? new List<RequestExtentionScheme.Section>() : ViewModel.EnqueteData.SectionList;
                    Picker1.IsEnabled = false;
                }

                //SectionList
                try
                {

                    if (ViewModel.EnqueteData == null)
                    {
                        ViewModel.EnqueteData = new RequestExtentionScheme();
                    }
                    if (ViewModel.SectionList == null)
                    {
                        ViewModel.SectionList = new List<RequestExtentionScheme.Section>();
                    }
                    EnqueteLabel1.Text = ViewModel.EnqueteData.MetaLabel;
                    EnqueteLabel2.Text = ViewModel.EnqueteData.MetaSubLabel;
                    if (ViewModel.SectionList.Count>0)
                    {
                        bool VFlg = false;

                        ViewModel.SectionList.ForEach((item) =>
                        {
                            // These settings are the same on every pass; they describe the single
                            // container that holds all the items.
                            staticItem.Orientation = StackOrientation.Horizontal;
                            staticItem.VerticalOptions = LayoutOptions.FillAndExpand;
                            staticItem.HorizontalOptions = LayoutOptions.FillAndExpand;
                            staticItem.Margin = new Thickness(0, 0, 0, 0);                            
                            // A required section counts as unanswered when its stored AnswerInput
                            // is null, empty or whitespace and the section is not disabled. For
                            // example, a required section with AnswerInput "  " sets VFlg, which
                            // shows the error label and hides OK. This test also covers sections
                            // of type 9999.
                            if (item.Required)
                            {
                                if (string.IsNullOrEmpty((item.AnswerInput ?? "").Trim()) && (item.Disabled == false))
                                {
                                    VFlg = true;
                                }
                            }
                            // Sections of type 9999 get no control and no EnqList entry, so they
                            // are neither shown nor written back by Enquete_AnserTotalling.
                            if (item.Type != 9999)
                            {
                                var itemList = new EnqueteItem();
                                itemList.InputSection = item;
                                // Lets each item report InputSelect and RequiredCheck changes to
                                // Enquete_PropertyChanging.
                                itemList.PropertyChanging += Enquete_PropertyChanging;
                                EnqList.Add(itemList);
                                staticItem.Children.Add(itemList);
                            }
                        });

                        ErrLabel.IsVisible = VFlg;
                        btnCloseOK.IsVisible = !VFlg;
                        line1.IsVisible = true;
                        EnqueteLabel2.IsVisible = true;
                        EnqueteStack.IsVisible = true;
                        EnqueteLabelStack.IsVisible = true;
                        EnqueteStack.Children.Add(staticItem);
                    }
                    else
                    {
                        EnqueteLabelStack.IsVisible = true;
                        EnqueteLabel1.Text = "申請ボタンを押して下さい";                        
                        EnqueteLabel2.Text = "";
                        EnqueteStack.IsVisible = false;
                        line1.IsVisible = false;
                        EnqueteLabel2.IsVisible = false;
                        ErrLabel.IsVisible = false;
                        // With no sections, OK is offered unless the view model has set CatchErr.
                        btnCloseOK.IsVisible = !ViewModel.CatchErr;
                    }
                }
                catch (Exception ex)
                {
                    var sdfsdf = ex.Message;

                    EnqueteLabelStack.IsVisible = true;
                    EnqueteLabel1.Text = "サーバーとの通信が出来ませんでした\r\n戻るボタンでやり直して下さい";
                    EnqueteLabel2.Text = "";
                    EnqueteStack.IsVisible = false;
                    btnCloseOK.IsVisible = false;
                }

            }
            catch (Exception ex) { }

        }

        /// <summary>
        /// Runs on property changes of any EnqueteItem created in EnqueteCreate.
        /// </summary>
        private void Enquete_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if (e.PropertyName == "InputSelect")
            {
                // When one item reports InputSelect, every item, the sender included, gets
                // UnfocusCom set to true.
                EnqList.ForEach((item) =>
                {
                    item.UnfocusCom = true;
                });
            }

            // 入力チェック
            if (e.PropertyName == "RequiredCheck")
            {
                // Unlike the load-time check, this one reads the live AnsText of each control
                // rather than the section's stored AnswerInput.
                bool Flg = false;
                EnqList.ForEach((item) =>
                {
                    // On edits an answer counts as missing when AnsText is null, empty or
                    // whitespace only, unless the section is disabled.
                    if ((string.IsNullOrEmpty((item.AnsText ?? "").Trim()) && (item.InputSection.Required == true) && (item.InputSection.Disabled == false)))
                    {
                        Flg = true;
                    }
                });

                // A single missing required answer shows the error and hides OK. For example, two
                // required items with one left blank give Flg true.
                ErrLabel.IsVisible = Flg;
                btnCloseOK.IsVisible = !Flg;
            }


        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so Xamarin.Forms does not pop
        /// the page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            //前に戻れないように潰しています
            return true;
        }

        /// <summary>
        /// When the picker loses focus, the page shows a loading message, drops the previous
        /// questionnaire controls and records the current route in SelectedRequestRouteEX with
        /// PickerSetFlg cleared.
        /// </summary>
        private void Picker1_Unfocused(object sender, FocusEventArgs e)
        {
            EnqueteLabel1.Text = "データ取得中..." ;
            EnqueteLabel2.Text = " ";

            // Removal runs from the end toward index 1 so that earlier indices do not shift. With
            // 3 children it removes index 2 and then index 1, keeping only the first child;
            // EnqueteCreate adds the next layout after it.
            for (int i = EnqueteStack.Children.Count; i > 1; i--)
            {
                EnqueteStack.Children.RemoveAt(i - 1);
            }

            var TargerViewModel = this.BindingContext as RequestEnqueteViewModel;
            TargerViewModel.SelectedRequestRouteEX = TargerViewModel.SelectedRequestRoute;
            TargerViewModel.PickerSetFlg = false;
        }

        private void Picker1_Focused(object sender, FocusEventArgs e)
        {
        }
    }
}
