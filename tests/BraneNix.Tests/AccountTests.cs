using System;
using System.Linq;
using BraneNix.MobileApp;
using BraneNix.MobileApp.ViewModels;
using BraneNix.MobileApp.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace BraneNix.Tests
{
    /// <summary>Steps of the account jobs the tests share: reaching Login, logging in, the Master menu.</summary>
    static class AccountSteps
    {
        public static void ToLogin(AppHarness h)
        {
            h.StartApp();
            h.Tap(h.ViewModel<AgreeCheckViewModel>().OKTap);
            Assert.IsType<Login>(h.Page);
        }

        public static void LogIn(AppHarness h, string Email, string Password)
        {
            var login = h.ViewModel<LoginViewModel>();
            h.OnMain(() => { login.Form.Email = Email; login.Form.Password = Password; });
            h.Tap(login.Login);
        }

        public static MasterViewModel Menu(AppHarness h) => MainLoop.Invoke(() =>
        {
            var master = (MasterDetailPage)Application.Current.MainPage;
            return (master.BindingContext ?? master.Master.BindingContext) as MasterViewModel;
        });
    }

    /// <summary>Jobs "Log in and log out", "Register a user", "Password reminder and reset", "Account settings".</summary>
    [Collection("Device")]
    public class AccountTests
    {
        [Fact]
        public void LogInThenLogOut()
        {
            using var h = AppHarness.StartServer();
            var account = h.ServerAccount("hunter@example.com", "Passw0rd!", OnThisDevice: false);
            account.DeviceId = null;
            AccountSteps.ToLogin(h);

            AccountSteps.LogIn(h, "hunter@example.com", "Passw0rd!");
            Assert.IsType<DiaryList>(h.Page);
            Assert.IsType<Master>(MainLoop.Invoke(() => Application.Current.MainPage));
            Assert.Equal(account.UserId, h.Local.CurrentLoggedInInfo.UserId);
            Assert.True(h.Local.CurrentUserInInfo.LoginStatus);
            Assert.Equal(h.DeviceId, account.DeviceId);

            h.Answer("OK");
            h.Tap(AccountSteps.Menu(h).MenuLogout);
            Assert.IsType<Login>(h.Page);
            Assert.Null(h.Local.CurrentLoggedInInfo);
            Assert.False(h.Local.CurrentUserInInfo.LoginStatus);
            Assert.Null(account.DeviceId);
        }

        [Fact]
        public void WrongPasswordAndSecondDeviceAreRefused()
        {
            using var h = AppHarness.StartServer();
            var account = h.ServerAccount("hunter@example.com", "Passw0rd!", OnThisDevice: false);
            AccountSteps.ToLogin(h);
            h.Tap(h.ViewModel<LoginViewModel>().Manual);
            Assert.Contains("[Browser] https://app.example/manual.html", h.Log.ToString());
            h.Tap(h.ViewModel<LoginViewModel>().Inquiry);
            Assert.Contains("mailto:info@app.example", h.Log.ToString());

            AccountSteps.LogIn(h, "hunter@example.com", "Wrong0rd!");
            Assert.Contains("[Toast] ログインID 又は パスワードが間違っています", h.Log.ToString());
            Assert.IsType<Login>(h.Page);
            Assert.Null(h.Local.CurrentLoggedInInfo);

            h.Answer("OK", "OK");
            AccountSteps.LogIn(h, "hunter@example.com", "Passw0rd!");
            Assert.Contains("このユーザーIDは他の端末で使用されています。", h.Log.ToString());
            Assert.IsType<Login>(h.Page);
            Assert.Null(h.Local.CurrentLoggedInInfo);
            Assert.Equal("another-device", account.DeviceId);
        }

        [Fact]
        public void RegisterThroughTheMailedLinkToTheDiaryList()
        {
            using var h = AppHarness.StartServer();
            AccountSteps.ToLogin(h);
            h.Tap(h.ViewModel<LoginViewModel>().RegUser);
            var register = h.ViewModel<RegisterUserViewModel>();
            h.OnMain(() => { register.Form.Nickname = "newhunter"; register.Form.Email = "new@example.com"; });
            h.Answer("OK", "OK");
            h.Tap(register.Post);
            Assert.IsType<Login>(h.Page);
            var mail = h.Store.Mails.Single(m => m.To == "new@example.com");
            Assert.StartsWith("branenix://reguser/key=", mail.Link);

            h.OpenLink(mail.Link.Substring("branenix:/".Length));
            Assert.IsType<ConfirmNewUserPassword>(h.Page);
            var confirm = h.ViewModel<ConfirmNewUserPasswordViewModel>();
            Assert.Equal("new@example.com", confirm.Form.Email);
            // Backing out at the prompt of 登録処理を取り消します keeps the registration.
            h.Answer("キャンセル");
            h.Tap(confirm.unPost);
            Assert.IsType<ConfirmNewUserPassword>(h.Page);
            Assert.NotNull(h.Local.NewUserInInfo);
            h.OnMain(() => { confirm.Form.Password = "N3w-hunter"; confirm.Form.PasswordConfirm = "N3w-hunter"; });
            h.Answer("OK");
            h.Tap(confirm.Post);

            Assert.IsType<DiaryList>(h.Page);
            var account = h.Store.Accounts.Single(a => a.Email == "new@example.com");
            Assert.Equal("newhunter", account.Nickname);
            Assert.Equal(h.DeviceId, account.DeviceId);
            Assert.Empty(h.Store.Registrations);
            Assert.Equal(account.UserId, h.Local.CurrentLoggedInInfo.UserId);
            Assert.True(h.Local.CurrentUserInInfo.LoginStatus);
            Assert.Null(h.Local.NewUserInInfo);
        }

        [Fact]
        public void ResetThroughTheMailedLinkThenLogInWithTheNewPassword()
        {
            using var h = AppHarness.StartServer();
            var account = h.ServerAccount("hunter@example.com", "Passw0rd!", OnThisDevice: false);
            AccountSteps.ToLogin(h);
            h.Tap(h.ViewModel<LoginViewModel>().PasswordReminder);
            var reminder = h.ViewModel<PasswordReminderViewModel>();
            h.OnMain(() => reminder.Form.Email = "hunter@example.com");
            h.Answer("OK");
            h.Tap(reminder.Post);
            Assert.IsType<Login>(h.Page);
            var mail = h.Store.Mails.Single(m => m.To == "hunter@example.com");
            Assert.StartsWith("branenix://pwdreset/key=", mail.Link);

            h.OpenLink(mail.Link.Substring("branenix:/".Length));
            Assert.IsType<PasswordReminderRenew>(h.Page);
            var renew = h.ViewModel<PasswordReminderRenewViewModel>();
            h.OnMain(() => { renew.Form.Password = "N3w-passw0rd"; renew.Form.PasswordConfirm = "N3w-passw0rd"; });
            h.Answer("OK", "OK");
            h.Tap(renew.Post, null);

            // Login takes the new password over and logs in with it.
            Assert.Contains("[Page] Login", h.Log.ToString().Substring(h.Log.ToString().IndexOf("パスワードの再設定を")));
            Assert.IsType<DiaryList>(h.Page);
            Assert.Equal(h.DeviceId, account.DeviceId);
            Assert.Equal(account.UserId, h.Local.CurrentLoggedInInfo.UserId);
            Assert.Null(h.Local.PasswordReminderInfo);

            h.Answer("OK");
            h.Tap(AccountSteps.Menu(h).MenuLogout);
            AccountSteps.LogIn(h, "hunter@example.com", "Passw0rd!");
            Assert.IsType<Login>(h.Page);
            Assert.EndsWith("[Toast] ログインID 又は パスワードが間違っています (5s, Bottom)", h.Log.ToString().TrimEnd());
            AccountSteps.LogIn(h, "hunter@example.com", "N3w-passw0rd");
            Assert.IsType<DiaryList>(h.Page);
        }
    
        static BraneNixServer.Account LoggedInAccount(AppHarness h)
        {
            var account = h.ServerAccount("hunter@example.com", "Passw0rd!", OnThisDevice: false);
            account.DeviceId = null;
            AccountSteps.ToLogin(h);
            AccountSteps.LogIn(h, "hunter@example.com", "Passw0rd!");
            Assert.IsType<DiaryList>(h.Page);
            return account;
        }

        [Fact]
        public void ChangeProfilePasswordAndEmailThenLogInAnew()
        {
            using var h = AppHarness.StartServer();
            var account = LoggedInAccount(h);
            // The profile opens from the team menu.
            Assert.True(h.Navigate("/Master/NavigationPage/TeamMenu"));
            h.Tap(h.ViewModel<TeamMenuViewModel>().Profile);
            var profile = h.ViewModel<SettProfileViewModel>();
            Assert.Equal("hunter", profile.Form.Nickname);
            h.OnMain(() => { profile.Form.Nickname = "yamaneko"; profile.Form.Realname = "山田 花子"; });
            h.Answer("OK", "OK");
            h.Tap(profile.Post);
            Assert.Equal(("yamaneko", "山田 花子"), (account.Nickname, account.RealName));
            Assert.Equal(("yamaneko", "山田 花子"), (h.Local.CurrentLoggedInInfo.Nickname, h.Local.CurrentLoggedInInfo.Realname));

            h.Tap(AccountSteps.Menu(h).MenuSett);
            Assert.IsType<Sett>(h.Page);
            h.Tap(h.ViewModel<SettViewModel>().Password);
            var password = h.ViewModel<SettPasswordViewModel>();
            h.OnMain(() => { password.Form.OldPassword = "Wrong0rd!"; password.Form.Password = "N3w-passw0rd"; password.Form.PasswordConfirm = "N3w-passw0rd"; });
            h.Answer("OK", "OK");
            h.Tap(password.Post);
            Assert.Contains("現在のパスワードが間違っています。", h.Log.ToString());
            Assert.True(BraneNixServer.ServerStore.CheckPassword(account, "Passw0rd!"));
            h.OnMain(() => { password.Form.OldPassword = "Passw0rd!"; password.Form.Password = "N3w-passw0rd"; password.Form.PasswordConfirm = "N3w-passw0rd"; });
            h.Answer("OK", "OK");
            h.Tap(password.Post);
            Assert.Contains("パスワードの変更を", h.Log.ToString());
            Assert.True(BraneNixServer.ServerStore.CheckPassword(account, "N3w-passw0rd"));
            // After a logout, Login offers the new password and logs in with it untouched.
            h.Answer("OK");
            h.Tap(AccountSteps.Menu(h).MenuLogout);
            var login = h.ViewModel<LoginViewModel>();
            Assert.Equal("N3w-passw0rd", login.Form.Password);
            h.Tap(login.Login);
            Assert.IsType<DiaryList>(h.Page);

            h.Tap(AccountSteps.Menu(h).MenuSett);
            h.Tap(h.ViewModel<SettViewModel>().Email);
            var email = h.ViewModel<SettEmailViewModel>();
            Assert.Equal("hunter@example.com", email.Form.OldEmail);
            h.OnMain(() => email.Form.Email = "yamaneko@example.com");
            h.Answer("OK", "OK");
            h.Tap(email.Post);
            Assert.IsType<Sett>(h.Page);
            var mail = h.Store.Mails.Single(m => m.To == "yamaneko@example.com");
            Assert.StartsWith("branenix://changeemail/key=", mail.Link);

            h.Answer("OK");
            h.OpenLink(mail.Link.Substring("branenix:/".Length));
            Assert.Contains("[Page] ConfirmEmail", h.Log.ToString());
            Assert.IsType<Login>(h.Page);
            Assert.Equal("yamaneko@example.com", account.Email);
            Assert.Null(account.DeviceId);
            Assert.Null(h.Local.CurrentLoggedInInfo);
            Assert.Equal("yamaneko@example.com", h.Local.CurrentUserInInfo.Email);
            Assert.Null(h.Local.ChangeEmailInfo);

            AccountSteps.LogIn(h, "hunter@example.com", "N3w-passw0rd");
            Assert.IsType<Login>(h.Page);
            AccountSteps.LogIn(h, "yamaneko@example.com", "Passw0rd!");
            Assert.IsType<Login>(h.Page);
            AccountSteps.LogIn(h, "yamaneko@example.com", "N3w-passw0rd");
            Assert.IsType<DiaryList>(h.Page);
            Assert.Equal("yamaneko", h.Local.CurrentLoggedInInfo.Nickname);
        }

        [Fact]
        public void WithdrawalRemovesTheAccountAndItsLogin()
        {
            using var h = AppHarness.StartServer();
            var account = LoggedInAccount(h);
            h.Tap(AccountSteps.Menu(h).MenuSett);
            h.Tap(h.ViewModel<SettViewModel>().Withdrew);
            var withdrew = h.ViewModel<WithdrewViewModel>();
            Assert.Equal("hunter@example.com", withdrew.Form.OldEmail);
            h.Answer("OK", "OK");
            h.Tap(withdrew.Post);

            Assert.IsType<Login>(h.Page);
            Assert.DoesNotContain(account, h.Store.Accounts);
            Assert.Null(h.Local.CurrentLoggedInInfo);
            AccountSteps.LogIn(h, "hunter@example.com", "Passw0rd!");
            Assert.IsType<Login>(h.Page);
            Assert.EndsWith("[Toast] ログインID 又は パスワードが間違っています (5s, Bottom)", h.Log.ToString().TrimEnd());
        }

        [Fact]
        public void LinksOpenInTheBrowserAndDebugMenuOpensItsScreens()
        {
            using var h = AppHarness.StartServer();
            LoggedInAccount(h);
            h.Tap(AccountSteps.Menu(h).MenuLink);
            Assert.IsType<VariousLinks>(h.Page);
            var links = h.ViewModel<VariousLinksViewModel>();
            h.Tap(links.LinkUrl1);
            Assert.Contains("[Browser] " + new Uri(links.AgreeInfoData.LatestURL[0]).AbsoluteUri, h.Log.ToString());

            h.Tap(AccountSteps.Menu(h).MenuDebug);
            Assert.IsType<DebugMenu>(h.Page);
            h.Tap(h.ViewModel<DebugMenuViewModel>().MenuPhotoPick);
            Assert.IsType<PhotoPick>(h.Page);

            h.Tap(AccountSteps.Menu(h).MenuSett);
            MainLoop.Invoke(() => h.ViewModel<SettViewModel>().GoBackDiary());
            h.Idle();
            Assert.IsType<DiaryList>(h.Page);
            Assert.DoesNotContain("[Error]", h.Log.ToString());
        }
    }
}
