/*
 * Shows the notifications from one sender, taken from a full notification list that the previous
 * page passes in. OnNavigatedTo reads the chosen sender entry under "selectFrom" and the whole
 * list under "NotificationList". It keeps only items with the same MessageFrom, puts the newest
 * first, and copies them into FromNotifiList. GalleryTap opens the preview page for a tapped item.
 * It passes along the same sender entry and the same list object, so read-state changes made there
 * land on these same items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using static BraneNix.Lib.Client.WebApi.OrganizationNotificationApi;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Acr.UserDialogs;
using AiForms.Dialogs;
using AiForms.Dialogs.Abstractions;

namespace BraneNix.MobileApp.ViewModels
{
    public class NotifiIndividualListViewModel : ViewModelBase
    {
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;
        private readonly ILoading Loading;
        private Guid BKGuid = Guid.Empty;
        public NotifiIndividualListViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog, ILoading loading) : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
            Loading = loading;

            // This writes the static AiForms loading configuration. Every AiForms loading dialog
            // created after this constructor runs gets a white indicator on a black overlay at 0.4
            // opacity, not only the dialogs on this page.
            Configurations.LoadingConfig = new LoadingConfig
            {
                // Pass a color.
                IndicatorColor = Color.White,
                OverlayColor = Color.Black,

                // 0 ~ 1
                Opacity = 0.4,
                DefaultMessage = "Loading...",
            };
        }
        #region User Defined Properties
        /// <summary>
        /// A new FontSizeModel is built from the current platform on every read, so bindings get a
        /// fresh instance each time.
        /// </summary>
        public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());
        #endregion
        #region 初期ロード済みかどうか
        private bool _InitLoaded = false;
        /// <summary>
        /// This is set to true only at the end of OnNavigatedTo, after FromNotifiList has been
        /// filled. Bindings can use it to tell "not loaded yet" apart from "loaded but empty".
        /// </summary>
        public bool InitLoaded
        {
            get => _InitLoaded;
            set => SetProperty(ref _InitLoaded, value);
        }
        #endregion
        #region タイトルバーに表示する
        private string _FromName = "";
        public string FromName
        {
            get => _FromName;
            set => SetProperty(ref _FromName, value);
        }
        #endregion
        #region 選択したアイテム格納する
        private OrganizationNotification? _SelectedNotification;
        public OrganizationNotification? SelectedNotification
        {
            get => _SelectedNotification;
            set => SetProperty(ref _SelectedNotification, value);
        }
        #endregion
        #region List
        private ObservableCollection<OrganizationNotification>? _NotificationList;
        public ObservableCollection<OrganizationNotification> NotificationList
        {
            // The getter never returns null. If the setter stores null, the next read creates and
            // keeps a new empty collection.
            get => _NotificationList ?? (_NotificationList = new ObservableCollection<OrganizationNotification>());
            set => SetProperty(ref _NotificationList, value);
        }
        private ObservableCollection<OrganizationNotification>? _FromNotifiList;
        public ObservableCollection<OrganizationNotification> FromNotifiList
        {
            get => _FromNotifiList ?? (_FromNotifiList = new ObservableCollection<OrganizationNotification>());
            set => SetProperty(ref _FromNotifiList, value);
        }
        #endregion
        #region 1件のお知らせ情報
        private OrganizationNotification? _FromNotifi;
        public OrganizationNotification FromNotifi
        {
            get => _FromNotifi ?? (_FromNotifi = new OrganizationNotification());
            set => SetProperty(ref _FromNotifi, value);
        }
        #endregion
        #region アイテムをタップ
        private DelegateCommand<OrganizationNotification>? _GalleryTap;
        /// <summary>
        /// The tapped item goes under the preview's NotificationParameter key. The sender entry and
        /// the full list are passed by reference, so the preview can clear IsNew on the very
        /// objects this page holds.
        /// </summary>
        public DelegateCommand<OrganizationNotification> GalleryTap
            => _GalleryTap ?? (_GalleryTap = new DelegateCommand<OrganizationNotification>(async (data) =>
            {
                var navigationParameters = new NavigationParameters();
                navigationParameters.Add(NotifiIndividualPreviewViewModel.NotificationParameter, data);
                navigationParameters.Add("selectFrom", FromNotifi);
                navigationParameters.Add("NotificationList", NotificationList);
                await Nav.NavigateAsync("NotifiIndividualPreview",navigationParameters);
            }));
        #endregion

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // The "準備中..." overlay stays up while the parameters are read and the list is rebuilt.
            // Disposing it at the end of the using block closes it before base.OnNavigatedTo runs
            // and before InitLoaded is set.
            using (AcrDialog.Loading("準備中...", null, null, true, MaskType.Black))
            { 
                // If "selectFrom" is missing, FromNotifi stays as the lazily created empty
                // notification. The filter below then compares against that object's default
                // MessageFrom, and FromName keeps its earlier value.
                if (parameters.ContainsKey("selectFrom"))
                {
                    FromNotifi = (OrganizationNotification)parameters["selectFrom"];
                    FromName = FromNotifi.MessageFromName;
                }
                if (parameters.ContainsKey("NotificationList"))
                {
                    NotificationList = (ObservableCollection<OrganizationNotification>)parameters["NotificationList"];
                }

                // Example: three items from the same MessageFrom, last updated at 09:00, 11:00 and
                // 10:00, come out in the order 11:00, 10:00, 09:00. Items from other senders are
                // dropped.
                var OrderNotif = NotificationList.ToList().Where(d => d.MessageFrom == FromNotifi.MessageFrom).ToList().OrderByDescending(d => d.LastUpdatedTime);



                // The list is cleared first, so a later navigation back to this page does not add
                // the same items twice.
                FromNotifiList.Clear();
                foreach (var i in OrderNotif)
                {
                    FromNotifiList.Add(i);
                }
            }
            base.OnNavigatedTo(parameters);
            InitLoaded = true;
        }
    }
}
