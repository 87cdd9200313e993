/*
 * View model for a leader's menu page. On each arrival at the page, if the device and the app's
 * URL are both reachable, it loads the logged-in user's request routes from the web API. It
 * selects the first route, looks up the name of the organization responsible for it, and sets
 * HasNew if any route's organization has something new for the leader. Two commands then navigate
 * to other pages, passing the selected route or a team built from it. NotificationSend uses
 * TeamName and the selected route, so it has nothing to send until OnNavigatedTo has loaded them.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices.ComTypes;
using Acr.UserDialogs;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;

namespace BraneNix.MobileApp.ViewModels
{
    public class LeaderMenuViewModel : ViewModelBase, IInitialize
    {
        // nabigation
        readonly INavigationService Nav;
        readonly IPageDialogService Dialog;

        /// <summary>
        /// Read once from the local database at construction; OnNavigatedTo reads the user again on
        /// every visit.
        /// </summary>
        readonly Guid CurrentUserId;
        readonly IUserDialogs AcrDialog;
        public static readonly string OrganizaListParameter = "OrganizaListParameter";


        /// <summary>
        /// Shared by both commands, so a second tap on either is ignored while a navigation is
        /// still awaited.
        /// </summary>
        volatile bool isExec = false;

        public LeaderMenuViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog) : base(navigationService)
        {
            Nav = navigationService;

            Dialog = dialogService;

            AcrDialog = acrDialog;

            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            CurrentUserId = dataUtil.CurrentLoggedInInfo.UserId;
        }

        /// <summary>
        /// A new FontSizeModel is built for the current platform on every read.
        /// </summary>
        public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());

        RequestRouteModel _SelectedRequestRoute;
        public RequestRouteModel SelectedRequestRoute
        {
            get => _SelectedRequestRoute;
            set => SetProperty(ref _SelectedRequestRoute, value);
        }

        /// <summary>
        /// Null until OnNavigatedTo finds an organization whose id matches the selected route's
        /// responsible organization.
        /// </summary>
        string TeamName;

        bool _HasNew = false;
        public bool HasNew
        {
            get => _HasNew;
            set => SetProperty(ref _HasNew, value);
        }

        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        DelegateCommand _NotificationSend;
        public DelegateCommand NotificationSend =>
            _NotificationSend ?? (_NotificationSend = new DelegateCommand(async () =>
            {
                // Null before any route has loaded, or when the user has no routes.
                if (_SelectedRequestRoute == null)
                {
                    return;
                }

                if (isExec)
                {
                    return;
                }
                isExec = true;

                var param = new NavigationParameters();
                // The notice goes to the route's responsible organization, handed on as the team.
                param.Add("TeamParam", new TeamModel { TeamId = _SelectedRequestRoute.ResponsibleOrganization, TeamName = TeamName });
                await Nav.NavigateAsync(nameof(NotificationSend), param);

                isExec = false;
                return;
            }));


        DelegateCommand _RequestList;
        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        public DelegateCommand RequestList =>
            _RequestList ?? (_RequestList = new DelegateCommand(async () =>
            {

                if (isExec)
                {
                    return;
                }
                isExec = true;

                var param = new NavigationParameters();
                // Sends the selected route object itself under the same "TeamParam" key that
                // NotificationSend uses for a TeamModel.
                param.Add("TeamParam", _SelectedRequestRoute);
                await Nav.NavigateAsync(nameof(RequestList), param);

                isExec = false;
                return;
            }));


        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            var mode = parameters.GetNavigationMode();

            // Reset on every visit, so an earlier true does not stay when the device is offline,
            // there are no routes, or loading fails.
            HasNew = false;

            if (DeviceUtil.IsConnectingNetwork && App.IsConnectingUrl)
            {
                try
                {
                    var dataUtil = new DataUtil(Config.DatabaseFilePath);
                    var CurrentUserId = dataUtil.CurrentLoggedInInfo.UserId;
                    RequestApi requestApi = new RequestApi(Config.WebApiBaseUrl, Config.ApiKey);

                    var requestList = await requestApi.GetRequestRoutes(CurrentUserId);

                    if (requestList.Any())
                    {
                        SelectedRequestRoute = requestList.First();
                        // Takes a second round trip for the organization list; the ?. leaves
                        // TeamName null when no organization matches.
                        TeamName = (await new OrganizationApi(Config.WebApiBaseUrl, Config.ApiKey).LoadOrganizationList(CurrentUserId))
                            .FirstOrDefault(o => o.OrganizationId == SelectedRequestRoute.ResponsibleOrganization)?.Name;
                        // Checks every route, and one true result is enough to set HasNew.
                        foreach (var it in requestList)
                        {
                            if (await requestApi.HasNewForLeader(CurrentUserId, it.ResponsibleOrganization))
                            {
                                HasNew = true;
                            }
                        }
                    }
                }
                catch (HttpRequestException ex)
                {
                    // Only HTTP failures are caught; HasNew stays false and any route already
                    // selected is kept.
                    Trace.TraceError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Prism calls this before OnNavigatedTo, and the data loading is done there.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            var mode = parameters.GetNavigationMode();

        }
    }
}
