using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BraneNix.Lib.Client.Data.Entity;
using BraneNix.MobileApp;
using BraneNix.MobileApp.ViewModels;
using BraneNix.MobileApp.Views;
using Microsoft.EntityFrameworkCore;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace BraneNix.Tests
{
    /// <summary>
    /// Jobs "Start" and "Terms agreement on first run", and every page opening.
    /// </summary>
    [Collection("Device")]
    public class StartTests
    {
        [Fact]
        public void NewDeviceLandsOnTheTermsWithTheDatabaseCreated()
        {
            using var h = AppHarness.StartServer();
            h.StartApp();

            Assert.Contains("[Page] AgreeLoading", h.Log.ToString());
            Assert.IsType<AgreeCheck>(h.Page);
            Assert.True(File.Exists(Config.DatabaseFilePath));
            using var db = new HgContext(Config.ConnectionString);
            var conn = db.Database.GetDbConnection();
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "select count(*) from sqlite_master where type='table' and name in ('MST_USER','MST_TRAP','TBL_DIARY','TBL_DIARY_SETTRAP','TBL_TRAP_WORKDIARY','TBL_PHOTO')";
            Assert.Equal(6L, (long)cmd.ExecuteScalar());
        }

        [Fact]
        public void DeviceTheServerAcceptsTakesTheOkRoute()
        {
            using var h = AppHarness.StartServer();
            var account = h.ServerAccount("hunter@example.com", "Passw0rd!");
            h.LoggedInLocally(account);
            h.StartApp();

            Assert.Contains("[Page] AgreeLoading", h.Log.ToString());
            Assert.Equal(account.UserId, h.Local.CurrentLoggedInInfo.UserId);
        }

        [Fact]
        public void DeviceTheServerRefusesLandsOnLoginLoggedOut()
        {
            using var h = AppHarness.StartServer();
            var account = h.ServerAccount("hunter@example.com", "Passw0rd!", OnThisDevice: false);
            h.LoggedInLocally(account);
            h.StartApp();

            Assert.IsType<Login>(h.Page);
            Assert.Null(h.Local.CurrentLoggedInInfo);
            Assert.False(h.Local.CurrentUserInInfo.LoginStatus);
        }

        [Fact]
        public void AgreeingToTheTermsStoresItAndOpensLogin()
        {
            using var h = AppHarness.StartServer();
            h.StartApp();
            var terms = h.ViewModel<AgreeCheckViewModel>();
            Assert.False(string.IsNullOrEmpty(terms.AgreeInfoData.LatestMessage[0]));
            Assert.Equal(new[] { "利用規約", "個人情報保護方針" }, terms.LinkMessage);

            h.Tap(terms.LinkUrl1);
            Assert.Contains(terms.AgreeInfoData.LatestURL[0], h.Log.ToString());

            h.Tap(terms.OKTap);
            Assert.IsType<Login>(h.Page);
            Assert.Equal(terms.AgreeInfoData.LatestInfoDateTime.Max(), h.Local.CurrentUserInInfo.AgreeDateTime);
        }

        [Fact]
        public void RefusingTheTermsTellsTheAppCantBeUsed()
        {
            using var h = AppHarness.StartServer();
            h.StartApp();
            h.Tap(h.ViewModel<AgreeCheckViewModel>().NGTap);

            var dialog = PopupNavigation.Instance.PopupStack.OfType<BraneNix.MobileApp.Control.EndDialog>().Single();
            h.Tap(((BraneNix.MobileApp.Control.CommonDialog)dialog).OKTap);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.IsType<AgreeCheck>(h.Page);
            Assert.Equal(new DateTime(2000, 1, 1), h.Local.CurrentUserInInfo.AgreeDateTime);
        }

        public static IEnumerable<object[]> Pages() => typeof(App).Assembly.GetTypes()
            .Where(t => t.Namespace == "BraneNix.MobileApp.Views" && typeof(Page).IsAssignableFrom(t) && !t.IsAbstract)
            .Select(t => new object[] { t.Name });

        [Theory]
        [MemberData(nameof(Pages))]
        public void EveryPageOpensWithItsViewModel(string Name)
        {
            using var h = AppHarness.StartServer();
            var account = h.ServerAccount("hunter@example.com", "Passw0rd!");
            h.LoggedInLocally(account);
            h.StartApp();

            var parameters = new Prism.Navigation.NavigationParameters();
            if (Name == "NotificationSend") parameters.Add("TeamParam", new BraneNix.Lib.Client.Model.TeamModel());
            if (Name == "PhotoPick") parameters.Add(PhotoPickViewModel.InParamName, new PhotoPickViewModel.Param { SelectedPhotoIdList = new List<Guid>() });
            if (Name == "DiaryEdit") parameters.Add("DiaryModel", Diaries.Catch(account.UserId));
            if (Name == "WorkDiaryList")
            {
                var setTrap = Diaries.SetTrap(account.UserId);
                parameters.Add("SetTrapGalleryModel", new BraneNix.Lib.Client.Model.SetTrapGalleryModel { UserId = account.UserId, DiaryId = setTrap.DiaryId });
                parameters.Add("GoBackForm", "DiarySetTrapList");
            }
            Assert.True(h.Navigate(Name == "Master" ? "/Master/NavigationPage/DiaryList" : "/NavigationPage/" + Name, parameters), Name);
            if (Name == "Master")
            {
                Assert.IsType<Master>(MainLoop.Invoke(() => Application.Current.MainPage));
                return;
            }
            // Pages that move on by themselves (AgreeLoading, the link pages without their key)
            // were shown on the way.
            Assert.Contains("[Page] " + Name + " ", h.Log.ToString());
            var page = h.Page;
            if (page.GetType().Name == Name && Name != "AutonomyReg" && Name != "ConfirmNewUser")
            {
                Assert.Equal(Name + "ViewModel", page.BindingContext?.GetType().Name);
            }
        }
    }
}
