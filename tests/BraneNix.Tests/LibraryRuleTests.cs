using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Database;
using BraneNix.Lib.Client.Data.Entity;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace BraneNix.Tests
{
    /// <summary>
    /// Rules of the local database and login state, each on a database file of its own.
    /// </summary>
    [Collection("Device")]
    public class LibraryRuleTests
    {
        static string NewDatabase()
        {
            var dir = TestFolder.New();
            return Path.Combine(dir, "test.db3");
        }

        static List<string> Columns(string DbPath, string Table)
        {
            using var context = new HgContext("Data Source=" + DbPath);
            var conn = context.Database.GetDbConnection();
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "pragma table_info(" + Table + ")";
            var result = new List<string>();
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                result.Add(reader.GetString(1));
            }
            return result;
        }

        [Fact]
        public void CreateThenAlterKeepsRowsAndCanRunTwice()
        {
            var path = NewDatabase();
            var manager = new DbManager(path);
            Assert.False(manager.ExistsDb());
            manager.CreateDb();
            manager.AlterDb();
            Assert.True(manager.ExistsDb());
            Assert.Contains("AnimalTypeDescription", Columns(path, "TBL_DIARY"));

            // An older file: the column AlterDb adds is dropped, a row is kept.
            var util = new DataUtil(path);
            var userId = Guid.NewGuid();
            util.InsertOrUpdate(new LoginSettings { UserId = userId, Email = "a@example.com", Nickname = "a" }).Wait();
            using (var context = new HgContext(manager.ConnectionString))
            {
                context.Database.ExecuteSqlRaw("alter table MST_USER drop column Realname;");
            }
            Assert.DoesNotContain("Realname", Columns(path, "MST_USER"));

            manager.AlterDb();
            manager.AlterDb();
            Assert.Contains("Realname", Columns(path, "MST_USER"));
            using (var context = new HgContext(manager.ConnectionString))
            {
                Assert.Equal("a@example.com", context.MstUser.Single(_ => _.UserId == userId).Email);
            }
        }

        [Fact]
        public void LoginStateIsKeptAndLoggedOutClearsIt()
        {
            var path = NewDatabase();
            new DbManager(path).CreateDb();
            var util = new DataUtil(path);
            var userId = Guid.NewGuid();
            util.CurrentUserInInfo = new UserSettings { UserId = userId, Email = "b@example.com", LoginStatus = true };
            util.CurrentLoggedInInfo = new LoginSettings { UserId = userId, Email = "b@example.com" };

            var again = new DataUtil(path);
            Assert.Equal(userId, again.CurrentLoggedInInfo.UserId);
            Assert.True(again.CurrentUserInInfo.LoginStatus);

            again.LoggedOut(userId);
            Assert.Null(util.CurrentLoggedInInfo);
            Assert.Null(util.CurrentAccessToken);
            Assert.False(util.CurrentUserInInfo.LoginStatus);
            Assert.Equal("b@example.com", util.CurrentUserInInfo.Email);
        }

        [Fact]
        public void DiaryWithPhotosGoesToTheDatabaseAndBack()
        {
            var path = NewDatabase();
            new DbManager(path).CreateDb();
            var util = new DataUtil(path);
            var userId = Guid.NewGuid();
            util.InsertOrUpdate(new LoginSettings { UserId = userId, Email = "c@example.com", Nickname = "c" }).Wait();

            var photos = new List<Guid> { Guid.NewGuid(), Guid.NewGuid() };
            var diary = new DiaryModel
            {
                UserId = userId,
                DiaryId = Guid.NewGuid(),
                ActionTypeEnum = ActionType.Catch,
                EntryDate = new DateTime(2026, 5, 1, 9, 30, 0),
                Lat = 35.5,
                Lng = 138.7,
                Memo = "memo",
                PhotoIdList = photos,
                Catch = new DiaryCatchModel { UserId = userId, AnimalType = AnimalType.Other, AnimalTypeDescription = "fox", QRCode = "QR-1", CatchIntent = CatchIntent.Hunt, ToolType = ToolType.Trap }
            };
            diary.Catch.DiaryId = diary.DiaryId;
            diary.AddOrUpdate(TimeUtil.JstNow(), util.ConnectionString);

            var read = new DiaryModel().GetId(userId, diary.DiaryId, util.ConnectionString, "/photos").Result;
            Assert.Equal(ActionType.Catch, read.ActionTypeEnum);
            Assert.Equal(photos, read.PhotoIdList.ToList());
            Assert.Equal("QR-1", read.Catch.QRCode);
            Assert.Equal("fox", read.Catch.AnimalTypeDescription);
            Assert.Equal(Path.Combine("/photos", photos[0].ToString() + ".jpg"), read.Files.First(f => f.PhotoSize == PhotoSize.Raw).FileName);
            Assert.Single(read.HistoryList);

            diary.Memo = "changed";
            diary.AddOrUpdate(TimeUtil.JstNow().AddSeconds(1), util.ConnectionString);
            read = new DiaryModel().GetId(userId, diary.DiaryId, util.ConnectionString, "/photos").Result;
            Assert.Equal("changed", read.Memo);
            Assert.Equal(1, read.HistoryList.Count(h => h.IsLatest));
        }
    }
}
