/*
 * Shows a single notification and marks it as read. Initialize runs only on a New navigation. It
 * takes the item, the sender entry and the shared list from the navigation parameters. When the
 * network is up, it calls the NotificationApi MarkRead for the current user and the item's
 * organization and timestamp. After that call succeeds, it sets IsNew to false on the matching
 * items in the shared list, which are the same objects the list page shows. Inquiry opens a mail
 * link addressed to the sender.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using static BraneNix.Lib.Client.WebApi.NotificationApi;
using static BraneNix.Lib.Client.WebApi.OrganizationNotificationApi;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Acr.UserDialogs;
using AiForms.Dialogs;

namespace BraneNix.MobileApp.ViewModels
{
    public class NotifiIndividualPreviewViewModel : ViewModelBase, IInitialize
    {
        /// <summary>
        /// The value is "NotifiIndividual", the same literal checked at 214. That check and the one
        /// at 227 test the same parameter.
        /// </summary>
        public static readonly string NotificationParameter = "NotifiIndividual";
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;
        public NotifiIndividualPreviewViewModel(INavigationService navigationService,IPageDialogService dialogService, IUserDialogs acrDialog) : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
        }

        public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());

        private bool isNotOperation;

        #region 確認するお知らせ
        private OrganizationNotification? _Form;
        /// <summary>
        /// If the `as` cast at 230 yields null, the setter stores null. The next read then builds
        /// an empty notification, so Form.Timestamp can still be read.
        /// </summary>
        public OrganizationNotification Form
        {
            get => _Form ?? (_Form = new OrganizationNotification());
            set => SetProperty(ref _Form, value);
        }
        #endregion
        #region NotificationList
        private ObservableCollection<OrganizationNotification>? _NotificationList;
        public ObservableCollection<OrganizationNotification> NotificationList
        {
            get => _NotificationList ?? (_NotificationList = new ObservableCollection<OrganizationNotification>());
            set => SetProperty(ref _NotificationList, value);
        }
        #endregion
        #region FromNotifi
        private OrganizationNotification? _FromNotifi;
        public OrganizationNotification FromNotifi
        {
            get => _FromNotifi ?? (_FromNotifi = new OrganizationNotification());
            set => SetProperty(ref _FromNotifi, value);
        }
        #endregion
        #region NotifiIndividual
        private OrganizationNotification? _NotifiIndividual;
        public OrganizationNotification NotifiIndividual
        {
            get => _NotifiIndividual ?? (_NotifiIndividual = new OrganizationNotification());
            set => SetProperty(ref _NotifiIndividual, value);
        }
        #endregion


        //開くたびに実行される
        public async void Initialize(INavigationParameters parameters)
        {
            // On any navigation mode other than New, such as a back navigation, nothing here runs
            // again. MarkRead is therefore sent once per opening.
            var mode = parameters.GetNavigationMode();
            if (mode == NavigationMode.New)
            {
                if (parameters.ContainsKey("NotifiIndividual"))
                {
                    NotifiIndividual = (OrganizationNotification)parameters["NotifiIndividual"];
                }
                if (parameters.ContainsKey("selectFrom"))
                {
                    FromNotifi = (OrganizationNotification)parameters["selectFrom"];
                }
                if (parameters.ContainsKey("NotificationList"))
                {
                    NotificationList = (ObservableCollection<OrganizationNotification>)parameters["NotificationList"];
                }

                if (parameters.ContainsKey(NotificationParameter))
                {
                    // The logged-in user's UserId for MarkRead is read from the local database
                    // file.
                    var setting = new DataUtil(Config.DatabaseFilePath).CurrentLoggedInInfo;
                    Form = parameters[NotificationParameter] as OrganizationNotification;

                    // When offline or when App.IsConnectingUrl is false, no server call is made
                    // and the items keep their IsNew value.
                    if (DeviceUtil.IsConnectingNetwork && App.IsConnectingUrl)
                    {
                        try
                        {
                            using (AcrDialog.Loading("通信中...", null, null, true, MaskType.Black))
                            { 
                                var api = new NotificationApi(Config.WebApiBaseUrl, Config.ApiKey);

                                // This keeps the tick count and only changes the kind to UTC. For
                                // example, a Timestamp of 10:00 with Local kind becomes 10:00 UTC,
                                // not a converted time.
                                DateTime date = new DateTime(Form.Timestamp.Ticks, DateTimeKind.Utc);
                                await api.MarkRead(setting.UserId, Form.OrganizationId, date);

                                // IsNew is only cleared after MarkRead returns. If the call
                                // throws, the shared items stay marked as new.
                                var GetNotifi = NotificationList.ToList().Where(e => e.Timestamp == date && e.Timestamp == date);
                                GetNotifi.ToList().ForEach(item =>
                                {
                                    item.IsNew = false;
                                });
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception message is traced and then swallowed, so the page
                            // stays open without any message to the user.
                            Trace.TraceError(ex.Message);
                        }
                    }
                }
                else
                {
                    // A New navigation that lacks the "NotifiIndividual" parameter ends here with
                    // an exception.
                    throw new NotSupportedException();
                }
            }
        }
        private DelegateCommand? _Inquiry;
        public DelegateCommand Inquiry
            => _Inquiry ?? (_Inquiry = new DelegateCommand(() =>
            {
                // Example: a Title of "Meeting" gives the subject "BRANENIX!お知らせの返信(Meeting)",
                // sent to Form.MessageFromEmail.
                DeviceUtil.OpenUrl("mailto:" + Form.MessageFromEmail + "?subject=BRANENIX!お知らせの返信" + "(" + Form.Title + ")");
            }));
    }
}
