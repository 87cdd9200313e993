/*
 * Starts the Prism/Xamarin.Forms app. It registers shared dialog, loading and image services and
 * every navigable page with the container. It then prepares the local database and chooses the
 * first page to show. OnInitialized fills in missing stored user records and creates or alters the
 * database, depending on whether the file exists and whether the stored app version matches the
 * running one. It then navigates according to the redirect flag, network connectivity, whether the
 * database was just created, the stored user id and login record, and the device usage status.
 * OnStart and OnResume run an upload sync for the logged-in user, the static properties hold flags
 * shared with other parts of the app, and DirectView navigates to a path picked by a request's
 * action.
 */
using Prism;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Unity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Iconize;
using Plugin.Iconize.Fonts;
using BraneNix.Lib.Client.Data;
using Unity;
using System;
using System.Threading.Tasks;
using BraneNix.Lib.Client.Auth;
using System.Linq;
using System.Collections.Generic;
using BraneNix.Lib.Client.Data.Database;
using BraneNix.Lib.Client.Model;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace BraneNix.MobileApp
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// The parameterless constructor passes a null platform initializer to the other overload,
        /// so no platform-specific registrations come in through this path.
        /// </summary>
        public App() : this(null) { }
        /// <summary>
        /// Prism's base constructor goes on to call RegisterTypes and then OnInitialized, so the
        /// container is filled before any navigation below.
        /// </summary>
        public App(IPlatformInitializer initializer) : base(initializer) { }

        public const string Header = "BRANENIX-ACCESS-KEY";

        /// <summary>
        /// Data初期表示の時に使用する情報リスト
        /// </summary>
        public static IEnumerable<InfoModel> InfoList { get; set; }

        /// <summary>
        /// 新規データベースの場合Trueにする
        /// </summary>
        public static bool IsCreateDB { get; set; } = false;

        /// <summary>
        /// インターネットへの接続
        /// Noの場合はTrueにする
        /// </summary>
        public static bool IsConnectingUrl { get; set; } = false;

        /// <summary>
        /// HttpClient的に通信を実行できるかを判定するフラグ
        /// </summary>
        public static bool HttpClientFlg { get; set; } = true;

        /// <summary>
        /// HttpClientのDevice情報をキャンセル、もしくは通信が失敗した場合はFalse
        /// </summary>
        public static bool HttpDeviceFlg { get; set; } = true;

        /// <summary>
        /// ログイン画面に遷移しURLをリセットする場合はTrue
        /// </summary>
        public static bool reDirectFlg { get; set; } = false;

        /// <summary>
        /// OnStart時にコールされるかを判定
        /// </summary>
        public static bool StartFlg { get; set; } = false;

        /// <summary>
        /// 各デバイスの登録状態を判定するフラグ
        /// OK:登録OK、NG:登録数不足、CA:デバイス解除
        /// </summary>
        public static string IsDeviceUsageConfirm { get; set; } = "";

        /// <summary>
        /// リマインダーメールの送信用Emailアドレス
        /// </summary>
        public static string ReminderEmail { get; set; } = "";

        /// <summary>
        /// Prism does not await this async void override. Every branch ends with a single
        /// NavigateAsync followed by return, so exactly one start page is chosen per run unless an
        /// exception reaches the catch.
        /// </summary>
        protected override async void OnInitialized()
        {
            try
            {
                // Icon font modules are registered before InitializeComponent loads the
                // application's XAML resources.
                Iconize.With(new FontAwesomeProLightModule())
                    .With(new FontAwesomeProBrandsModule())
                    .With(new FontAwesomeProRegularModule())
                    .With(new FontAwesomeProSolidModule());
                InitializeComponent();

                // firstFlg is local and records only whether this run created the database.
                // IsCreateDB is the static copy of the same fact, reset here so a value left from
                // an earlier call does not carry over.
                bool firstFlg = false;
                IsCreateDB = false;

                // DbManager and DataUtil open the same file path. DbManager checks for, creates
                // and alters the database, while DataUtil reads and writes the stored user
                // records.
                DbManager dbmanager = new DbManager(Config.DatabaseFilePath);

                // The running app version is compared below with the version saved in the user
                // settings to decide whether AlterDb runs.
                string nowVer = DeviceUtil.GetAppVersion();

                DataUtil db = new DataUtil(Config.DatabaseFilePath);

                #region ローカルDBからの情報のnull判定
                // Each of the four stored records is replaced with a new empty instance when it is
                // missing, so the reads further down always have an object to work on.
                if (db.CurrentUserInInfo == null)
                {
                    db.CurrentUserInInfo = new UserSettings();

                }

                if (db.CurrentUserRoleInInfo == null)
                {
                    db.CurrentUserRoleInInfo = new UserRoleInfo();

                }

                if (db.CurrentUserDefault == null)
                {
                    db.CurrentUserDefault = new UserDefault();

                }

                if (db.UserDefaultData == null)
                {
                    db.UserDefaultData = new UserDefaultSettings();

                }
                #endregion

                UserSettings model = db.CurrentUserInInfo;
                // A null AppVersion becomes an empty string so the ToLower call below cannot fail
                // on null. An empty stored version differs from any non-empty running version and
                // so triggers AlterDb.
                model.AppVersion = model.AppVersion ?? "";

                if (dbmanager.ExistsDb())
                {
                    // The comparison ignores case. For example, a stored "1.2.0" against a running
                    // "1.3.0" alters the schema once, and because the version is overwritten
                    // below, the next launch of the same build skips it.
                    if (db.CurrentUserInInfo.AppVersion.ToLower() != nowVer.ToLower())
                    {
                        dbmanager.AlterDb();
                    }

                    firstFlg = false;
                    IsCreateDB = false;
                }
                else
                {
                    // A missing database is created and then altered in the same run, so a new
                    // install goes through the same alteration step as an upgrade.
                    dbmanager.CreateDb();
                    dbmanager.AlterDb();
                    firstFlg = true;
                    IsCreateDB = true;
                }

                // The current version is written back after either branch, so the next launch's
                // comparison matches unless the app has been updated.
                model.AppVersion = nowVer;
                db.CurrentUserInInfo = model;

                // StartFlg is set before any navigation, marking that this initialization ran.
                StartFlg = true;
                #region URLの初期化
                //URLの初期化
                if (reDirectFlg)
                {
                    // When reDirectFlg is set, every other check is skipped and the login page
                    // opens with a ResetLogin parameter.
                    var ParamResetLogin = new NavigationParameters
                    {
                        { "ResetLogin", "ResetLogin" }
                    };

                    await NavigationService.NavigateAsync("/NavigationPage/Login", ParamResetLogin);
                    return;
                }
                #endregion

                #region ネットワークに接続完了

                // The online branch checks in this order: a new database goes to AgreeLoading, a
                // stored user id without a logged-in record goes to Login, status "OK" goes to
                // AgreeLoading, and "CA" goes to Login with NG flags. Any other status falls
                // through to DiaryList under Master.
                if (DeviceUtil.IsConnectingNetwork)
                {
                    #region 新規データベースの場合

                    //新規データベースの場合はログイン画面に遷移する
                    if (IsCreateDB)
                    {
                        // A freshly created database holds only the empty records filled in above,
                        // so the start page is shown whatever else is stored.
                        await NavigationService.NavigateAsync("/NavigationPage/AgreeLoading");
                        return;

                    }
                    #endregion

                    //ローカルDBにログイン情報
                    if (db.CurrentUserInInfo.UserId != Guid.Empty)
                    {
                        // A stored user id with no logged-in record sends the user back to the
                        // login page.
                        if (db.CurrentLoggedInInfo == null)
                        {
                            await NavigationService.NavigateAsync("/NavigationPage/Login");
                            return;
                        }

                        NavigationParameters param = new NavigationParameters();

                        // DeviceUsageCheck returns a status string that is compared only with "OK"
                        // and "CA". Any other result, such as "NG" or an empty string, reaches the
                        // DiaryList navigation.
                        var status = DeviceUtil.DeviceUsageCheck();
                        if (status == "OK")
                        {
                            await NavigationService.NavigateAsync("/NavigationPage/AgreeLoading");
                            return;
                        }

                        if (status == "CA")
                        {
                            // A CA status is passed to Login as DeviceUsageCheck "NG", together
                            // with an "async" key.
                            param.Add("async", "async");
                            param.Add("DeviceUsageCheck", "NG");
                            await NavigationService.NavigateAsync("/NavigationPage/Login", param);
                            return;
                        }

                        // param is still empty here. The leading slash makes this an absolute
                        // path, so Prism replaces the navigation stack with Master holding
                        // DiaryList inside a NavigationPage.
                        await NavigationService.NavigateAsync("/Master/NavigationPage/DiaryList", param);
                        return;

                    }
                    else
                    {
                        //認証なしの場合は初回ページの遷移を行う
                        await NavigationService.NavigateAsync("/NavigationPage/AgreeLoading");
                        return;
                    }
                }
                #endregion

                #region インターネット未接続

                else
                {
                    //ネットワーク未接続でDBの作成に成功した場合
                    if (firstFlg)
                    {
                        // Offline with a newly created database, the app goes to the same start
                        // page as the online new-database case.
                        await NavigationService.NavigateAsync("/NavigationPage/AgreeLoading");
                        return;

                    }
                    //既存DBを使用する場合
                    else
                    {
                        //ローカルDBにログイン情報
                        if (db.CurrentUserInInfo.UserId != Guid.Empty)
                        {
                            // This offline path mirrors the online one but has no "OK" case: an OK
                            // status reaches DiaryList rather than AgreeLoading, and only "CA" is
                            // diverted to Login.
                            if (db.CurrentLoggedInInfo == null)
                            {
                                await NavigationService.NavigateAsync("/NavigationPage/Login");
                                return;
                            }
                            NavigationParameters param = new NavigationParameters();

                            // DeviceUsageCheck is called even without a network, and its result is
                            // compared only against "CA".
                            if (DeviceUtil.DeviceUsageCheck() == "CA")
                            {
                                param.Add("async", "async");
                                param.Add("DeviceUsageCheck", "NG");

                                await NavigationService.NavigateAsync("/NavigationPage/Login", param);

                                return;
                            }

                            await NavigationService.NavigateAsync("/Master/NavigationPage/DiaryList", param);
                            return;

                        }
                        else
                        {
                            //認証なしの場合は初回ページの遷移を行う
                            await NavigationService.NavigateAsync("/NavigationPage/AgreeLoading");
                            return;
                        }
                    }

                }

                #endregion

            }
            catch (Exception ex)
            {
                // The exception message is copied into a local variable and nothing more happens,
                // so no page is navigated to from this handler.
                var t = ex.Message;

            }
        }

        /// <summary>
        /// アプリケーション起動時にデータ連携が実行される
        /// </summary>
        protected override void OnStart()
        {
            // The upload sync runs only when the database file already exists.
            DataUtil db = new DataUtil(Config.DatabaseFilePath);
            DbManager dbmanager = new DbManager(Config.DatabaseFilePath);
            if (dbmanager.ExistsDb())
            {
                // Any exception from reading the logged-in record or from the upload is caught and
                // ignored, so startup carries on.
                try
                {
                    // The sync is called directly with the logged-in user's id, and no result is
                    // read here.
                    DataSyncUtil.SyncDataUploadNoRes(db.CurrentLoggedInInfo.UserId);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Nothing is done on going to the background; syncing happens on start and resume instead.
        /// </summary>
        protected override void OnSleep()
        {
        }

        /// <summary>
        /// On resume, the connectivity check runs first, only when the stored login status is true.
        /// The upload sync then runs whatever the login status.
        /// </summary>
        protected override void OnResume()
        {

            DataUtil db = new DataUtil(Config.DatabaseFilePath);

            //ログイン判定
            if (db.CurrentUserInInfo.LoginStatus)
            {
                // The connectivity check receives the stored user id.
                DeviceUtil.CheckConnectingNetwork(db.CurrentUserInInfo.UserId);

            }
            try
            {
                // As in OnStart, any exception from the sync or from reading the logged-in record
                // is ignored.
                DataSyncUtil.SyncDataUploadNoRes(db.CurrentLoggedInInfo.UserId);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Prism calls this before OnInitialized.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Four existing singletons are registered as instances, so view models that ask for
            // these interfaces receive the same dialog, loading and image services.
            containerRegistry.RegisterInstance<Acr.UserDialogs.IUserDialogs>(Acr.UserDialogs.UserDialogs.Instance);
            containerRegistry.RegisterInstance<AiForms.Dialogs.Abstractions.IDialog>(AiForms.Dialogs.Dialog.Instance);
            containerRegistry.RegisterInstance<AiForms.Dialogs.Abstractions.ILoading>(AiForms.Dialogs.Loading.Instance);
            containerRegistry.RegisterInstance<FFImageLoading.IImageService>(FFImageLoading.ImageService.Instance);

            // Each page is registered under its class name, which is the segment used in
            // navigation paths such as "/NavigationPage/Login" or
            // "/Master/NavigationPage/DiaryList". A page missing from this list cannot be reached
            // by name.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<Views.AgreeCheck>();
            containerRegistry.RegisterForNavigation<Views.AgreeLoading>();
            containerRegistry.RegisterForNavigation<Views.AgreeOrganizCheck>();
            containerRegistry.RegisterForNavigation<Views.AutonomyReg>();
            containerRegistry.RegisterForNavigation<Views.ConfirmEmail>();
            containerRegistry.RegisterForNavigation<Views.ConfirmNewUser>();
            containerRegistry.RegisterForNavigation<Views.ConfirmNewUserPassword>();
            containerRegistry.RegisterForNavigation<Views.DebugMenu>();
            containerRegistry.RegisterForNavigation<Views.DiaryCreate>();
            containerRegistry.RegisterForNavigation<Views.DiaryEdit>();
            containerRegistry.RegisterForNavigation<Views.DiaryList>();
            containerRegistry.RegisterForNavigation<Views.DiaryMap>();
            containerRegistry.RegisterForNavigation<Views.DiaryPick>();
            containerRegistry.RegisterForNavigation<Views.DiaryPreview>();
            containerRegistry.RegisterForNavigation<Views.DiarySetTrapList>();
            containerRegistry.RegisterForNavigation<Views.DiarySetTrapSelect>();
            containerRegistry.RegisterForNavigation<Views.Dummy>();
            containerRegistry.RegisterForNavigation<Views.LeaderMenu>();
            containerRegistry.RegisterForNavigation<Views.Login>();
            containerRegistry.RegisterForNavigation<Views.Master>();
            containerRegistry.RegisterForNavigation<Views.MyRequestEdit>();
            containerRegistry.RegisterForNavigation<Views.MyRequestList>();
            containerRegistry.RegisterForNavigation<Views.MyRequestPreview>();
            containerRegistry.RegisterForNavigation<Views.NotifiIndividualPreview>();
            containerRegistry.RegisterForNavigation<Views.NotifiWhithAdminList>();
            containerRegistry.RegisterForNavigation<Views.NotificationList>();
            containerRegistry.RegisterForNavigation<Views.NotificationPreview>();
            containerRegistry.RegisterForNavigation<Views.NotificationSend>();
            containerRegistry.RegisterForNavigation<Views.PassChange>();
            containerRegistry.RegisterForNavigation<Views.PasswordReminder>();
            containerRegistry.RegisterForNavigation<Views.PasswordReminderRenew>();
            containerRegistry.RegisterForNavigation<Views.PhotoPick>();
            containerRegistry.RegisterForNavigation<Views.QRScanPage>();
            containerRegistry.RegisterForNavigation<Views.RegisterUser>();
            containerRegistry.RegisterForNavigation<Views.RequestEnquete>();
            containerRegistry.RegisterForNavigation<Views.RequestList>();
            containerRegistry.RegisterForNavigation<Views.RequestMenu>();
            containerRegistry.RegisterForNavigation<Views.RequestPreview>();
            containerRegistry.RegisterForNavigation<Views.RequestReject>();
            containerRegistry.RegisterForNavigation<Views.SetTrapPreview>();
            containerRegistry.RegisterForNavigation<Views.Sett>();
            containerRegistry.RegisterForNavigation<Views.SettAutonomyRegist>();
            containerRegistry.RegisterForNavigation<Views.SettEmail>();
            containerRegistry.RegisterForNavigation<Views.SettPassword>();
            containerRegistry.RegisterForNavigation<Views.SettProfile>();
            containerRegistry.RegisterForNavigation<Views.TeamMemberList>();
            containerRegistry.RegisterForNavigation<Views.TeamMenu>();
            containerRegistry.RegisterForNavigation<Views.TrapEdit>();
            containerRegistry.RegisterForNavigation<Views.TrapList>();
            containerRegistry.RegisterForNavigation<Views.TrapPreview>();
            containerRegistry.RegisterForNavigation<Views.VariousLinks>();
            containerRegistry.RegisterForNavigation<Views.Withdrew>();
            containerRegistry.RegisterForNavigation<Views.WorkDiaryList>();
        }

        /// <summary>
        /// The target path is looked up in Request.NavigationPath using Request.Action as the
        /// index. A null request throws ArgumentNullException before any navigation.
        /// </summary>
        public async Task DirectView(DirectViewRequest Request)
        {
            if (Request == null)
            {
                throw new ArgumentNullException(nameof(Request));
            }

            // Parameters are built only when ParamList is non-null and has at least one entry.
            if (Request.ParamList != null && Request.ParamList.Any())
            {
                var arguments = new NavigationParameters();

                // Each key/value pair of ParamList is copied into the Prism parameters in
                // enumeration order.
                Request.ParamList.ToList().ForEach(item => arguments.Add(item.Key, item.Value));

                await NavigationService.NavigateAsync(Request.NavigationPath[Request.Action], arguments);
                return;
            }

            // This is reached when ParamList is null or empty, so navigation goes ahead with no
            // parameters.
            await NavigationService.NavigateAsync(Request.NavigationPath[Request.Action]);
        }

    }

}
