using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Input;
using BraneNix.Lib.Client.Data;
using BraneNix.MobileApp;
using BraneNix.MobileApp.Droid;
using BraneNixServer;
using Microsoft.AspNetCore.Builder;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace BraneNix.Tests
{
    /// <summary>
    /// The phone's user answering on standard input: lines are handed over as the test gives them.
    /// </summary>
    public sealed class ScriptedInput : TextReader
    {
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        public void Add(string Line) => lines.Add(Line);
        public void End() => lines.CompleteAdding();
        public override string ReadLine() => lines.TryTake(out var line, Timeout.Infinite) ? line : null;
    }

    /// <summary>
    /// What the console shows, kept for the test to read (alerts, pages, mails).
    /// </summary>
    public sealed class ConsoleLog : TextWriter
    {
        readonly StringBuilder text = new StringBuilder();
        public override Encoding Encoding => Encoding.UTF8;
        public override void Write(char value) { lock (text) text.Append(value); }
        public override void Write(string value) { lock (text) text.Append(value); }
        public override string ToString() { lock (text) return text.ToString(); }
    }

    /// <summary>
    /// The backend started in-process on a free loopback port, and the app started through
    /// MainActivity on the Android stand-in as AndroidHost does, with a data folder of its own.
    /// </summary>
    public sealed class AppHarness : IDisposable
    {
        public WebApplication Server { get; private set; }
        public ServerStore Store { get; private set; }
        public string DataFolder { get; private set; }
        public ScriptedInput Input { get; } = new ScriptedInput();
        public ConsoleLog Log { get; } = new ConsoleLog();
        public MainActivity Activity { get; private set; }
        readonly TextWriter originalOut = Console.Out;

        public static AppHarness StartServer()
        {
            var harness = new AppHarness();
            // Many servers start in one test process: they don't watch their settings files.
            Environment.SetEnvironmentVariable("DOTNET_hostBuilder__reloadConfigOnChange", "false");
            harness.Server = Program.Start("http://127.0.0.1:0");
            harness.Store = Program.StoreOf(harness.Server);
            Environment.SetEnvironmentVariable("BRANENIX_WEBAPI", harness.Server.Urls.First());
            // The first calls of a process are slow (the code is compiled as it runs); the app's
            // device check allows three seconds, as on a phone, so the server is warmed up first.
            new BraneNix.Lib.Client.WebApi.AccountApi(Config.WebApiBaseUrl, Config.ApiKey).LoadInfoList().Wait();
            using (var client = new System.Net.Http.HttpClient())
            {
                client.PostAsync(Config.WebApiBaseUrl + "/Auth/DeviceUsageConfirm", new System.Net.Http.StringContent("{}")).Wait();
            }
            harness.NewDevice();
            return harness;
        }

        /// <summary>A phone of its own: a new data folder (database, photos, settings, device id).</summary>
        public void NewDevice()
        {
            DataFolder = TestFolder.New();
            Environment.SetEnvironmentVariable("BRANENIX_DEVICE_ID", null);
            Environment.SetEnvironmentVariable("BRANENIX_GPS", "35.3606,138.7274");
            Directory.CreateDirectory(Path.Combine(DataFolder, "BraneNix"));
            File.WriteAllText(Path.Combine(DataFolder, "BraneNix", "device-id"), Guid.NewGuid().ToString("N").Substring(0, 16));
        }

        /// <summary>The Android id of the present device.</summary>
        public string DeviceId => File.ReadAllText(Path.Combine(DataFolder, "BraneNix", "device-id")).Trim();

        /// <summary>An account kept by the server, registered to this device unless told otherwise.</summary>
        public Account ServerAccount(string Email, string Password, bool OnThisDevice = true)
        {
            var account = new Account { UserId = Guid.NewGuid(), Email = Email, Nickname = Email.Split('@')[0], RealName = "猟師 太郎", CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
            ServerStore.SetPassword(account, Password);
            account.DeviceId = OnThisDevice ? DeviceId : "another-device";
            lock (Store.Gate) Store.Accounts.Add(account);
            return account;
        }

        /// <summary>The state a login leaves on the device: the local user, the login and the agreement.</summary>
        public void LoggedInLocally(Account Account)
        {
            var manager = new BraneNix.Lib.Client.Data.Database.DbManager(Config.DatabaseFilePath);
            manager.CreateDb();
            manager.AlterDb();
            var local = Local;
            local.InsertOrUpdate(new BraneNix.Lib.Client.Auth.LoginSettings { UserId = Account.UserId, Email = Account.Email, Nickname = Account.Nickname, Realname = Account.RealName }).Wait();
            local.CurrentUserInInfo = new BraneNix.Lib.Client.Auth.UserSettings { UserId = Account.UserId, Email = Account.Email, LoginStatus = true, AgreeDateTime = DateTime.Now, AppVersion = DeviceUtil.GetAppVersion(), DeviceID = DeviceId };
            local.CurrentLoggedInInfo = new BraneNix.Lib.Client.Auth.LoginSettings { UserId = Account.UserId, Email = Account.Email, Nickname = Account.Nickname, Realname = Account.RealName };
            local.CurrentUserRoleInInfo = new BraneNix.Lib.Client.Auth.UserRoleInfo();
            local.CurrentUserDefault = new BraneNix.Lib.Client.Auth.UserDefault();
        }

        /// <summary>
        /// Navigates as the app does, through its own navigation service. A page still waiting
        /// for the user (an alert) counts as opened.
        /// </summary>
        public bool Navigate(string Uri, Prism.Navigation.NavigationParameters Parameters = null)
        {
            System.Threading.Tasks.Task<Prism.Navigation.INavigationResult> task = null;
            MainLoop.Invoke(() =>
            {
                var nav = (Prism.Navigation.INavigationService)typeof(Prism.PrismApplicationBase)
                    .GetProperty("NavigationService", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .GetValue(Application.Current);
                task = nav.NavigateAsync(Uri, Parameters ?? new Prism.Navigation.NavigationParameters());
            });
            Idle();
            if (task.IsCompleted && !task.Result.Success)
            {
                Console.Error.WriteLine(Uri + ": " + task.Result.Exception);
                return false;
            }
            return !task.IsFaulted;
        }

        public DataUtil Local => new DataUtil(Config.DatabaseFilePath);

        /// <summary>Starts the app, with a link when given (e.g. "/reguser/key=...").</summary>
        public void StartApp(string Data = null)
        {
            // Set once: the app's reader of the first start goes on reading it.
            if (Activity == null) Console.SetIn(Input);
            Console.SetOut(TextWriter.Synchronized(new TeeWriter(Log, originalOut)));
            App.reDirectFlg = false;
            Activity = AndroidHostRunner.Start(() => new MainActivity(), Data);
            Idle();
        }

        /// <summary>A link reaching the running app: its Intent gets the extra, then it resumes.</summary>
        public void OpenLink(string Data)
        {
            MainLoop.Invoke(() =>
            {
                Activity.Intent.PutExtra("data", Data);
                new Android.App.Instrumentation().CallActivityOnResume(Activity);
            });
            Idle();
        }

        public void Idle() => MainLoop.WaitIdle(30000);

        public Page Page
        {
            get
            {
                return MainLoop.Invoke(() =>
                {
                    var app = Application.Current;
                    if (app.MainPage.Navigation.ModalStack.Count > 0)
                    {
                        return Innermost(app.MainPage.Navigation.ModalStack.Last());
                    }
                    return Innermost(app.MainPage);
                });
            }
        }

        static Page Innermost(Page page)
        {
            while (true)
            {
                if (page is MasterDetailPage master) page = master.Detail;
                else if (page is NavigationPage nav) page = nav.CurrentPage;
                else return page;
            }
        }

        public T ViewModel<T>() where T : class => Page.BindingContext as T;

        /// <summary>Runs a bound command (or any action) on the main loop as a tap would.</summary>
        public void Tap(ICommand Command, object Parameter = null)
        {
            MainLoop.Invoke(() => Command.Execute(Parameter));
            Idle();
        }

        public void OnMain(Action Action)
        {
            MainLoop.Invoke(Action);
            Idle();
        }

        public void Answer(params string[] Lines)
        {
            foreach (var line in Lines) Input.Add(line);
        }

        public void Dispose()
        {
            Input.End();
            Console.SetOut(originalOut);
            Server?.StopAsync().Wait();
            Server?.DisposeAsync().AsTask().Wait();
            Environment.SetEnvironmentVariable("BRANENIX_WEBAPI", null);
            Environment.SetEnvironmentVariable("BRANENIX_GPS", null);
        }

        sealed class TeeWriter : TextWriter
        {
            readonly TextWriter a, b;
            public TeeWriter(TextWriter A, TextWriter B) { a = A; b = B; }
            public override Encoding Encoding => Encoding.UTF8;
            public override void Write(char value) { a.Write(value); b.Write(value); }
            public override void Write(string value) { a.Write(value); b.Write(value); }
        }
    }
}
