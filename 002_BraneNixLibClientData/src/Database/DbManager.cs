/*
 * Manages one SQLite database file whose path is given to the constructor and turned into a "Data
 * Source=" connection string. CreateDb builds the schema from the EF Core model, sets the journal
 * mode and then adds timestamp-propagation triggers. AlterDb upgrades an existing file in place
 * with ALTER TABLE and CREATE TABLE statements, each tolerating failure so it can be rerun.
 * ImportDb merges rows from a source database into a target in a fixed sequence of steps, using
 * the connection strings it is passed rather than the stored path. RemoveDb and ExistsDb work on
 * the file path directly.
 */
using BraneNix.Lib.Client.Data.Entity;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;

namespace BraneNix.Lib.Client.Data.Database
{
    public partial class DbManager
    {
        /// <summary>
        /// Set once by the constructor and never changed; both the connection string and the file
        /// checks in ExistsDb and RemoveDb read it, so they always refer to the same file.
        /// </summary>
        private string _DatabaseFilePath { get; set; }
        public string ConnectionString
        {
            get
            {
                // The path is inserted verbatim, with no quoting, so a path of C:\data\hg.db
                // yields "Data Source=C:\data\hg.db".
                return $"Data Source={_DatabaseFilePath}";
            }
        }

        /// <summary>
        /// The path is not checked here; a null path only fails later, for example when ExistsDb
        /// builds a FileInfo, which throws ArgumentNullException.
        /// </summary>
        public DbManager(string DatabaseFilePath)
        {
            _DatabaseFilePath = DatabaseFilePath;
        }

        public bool ExistsDb()
        {
            // This tests only that a file exists, not that it holds a valid schema; an empty file
            // or an unrelated file still gives true, and a directory at that path gives false.
            var exists = new FileInfo(_DatabaseFilePath).Exists;
            return exists;
        }

        public void CreateDb()
        {
            using (var entity = new HgContext(ConnectionString))
            {
                entity.Database.EnsureCreated();
                // EF Core 8 leaves a database it creates in WAL mode, where written pages stay in
                // the -wal file; the rollback journal keeps them in the one file the sync uploads.
                entity.Database.ExecuteSqlRaw("PRAGMA journal_mode=DELETE;");
                // The triggers must come after EnsureCreated because every trigger names tables
                // the model creates; they would fail on an empty database.
                CreateTriggers(entity);
            }
        }

        public void RemoveDb()
        {
            using (var entity = new HgContext(ConnectionString))
            {
                // EnsureDeleted removes the database through the provider; the file check that
                // follows deletes the file directly if it is still present once that call returns.
                entity.Database.EnsureDeleted();
            }
            var fileinfo = new FileInfo(_DatabaseFilePath);
            if (fileinfo.Exists)
            {
                fileinfo.Delete();
            }
        }

        public void AlterDb()
        {
            // Every statement below sits in its own try block, so a statement that fails, for
            // instance adding a column that already exists (SQLite rejects a duplicate column
            // name), is skipped and the rest still run. Rerunning AlterDb on an upgraded file
            // therefore leaves it unchanged. Every added column is nullable, which SQLite requires
            // for ADD COLUMN on a table that already has rows unless a default is given.
            var connectionString = ConnectionString;
            using (var entity = new HgContext(connectionString))
            {
                // Opening the connection explicitly keeps one connection for the whole group of
                // statements instead of EF opening and closing one for each ExecuteSqlRaw call.
                entity.Database.OpenConnection();
                try
                {
                    var sql = "alter table MST_USER add column Realname TEXT null;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                entity.Database.CloseConnection();
            }

            // The columns are grouped by table, each group with a fresh context, so the statements
            // for one table run together on one connection.
            using (var entity = new HgContext(connectionString))
            {
                entity.Database.OpenConnection();
                try
                {
                    var sql = "alter table TBL_DIARY add column  AnimalTypeEnum int null;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                try
                {
                    var sql = "alter table TBL_DIARY add column  AnimalTypeDescription TEXT null;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                try
                {
                    var sql = "alter table TBL_DIARY add column WeatherTypeEnum int null;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                try
                {
                    var sql = "alter table TBL_DIARY add column LatOriginal double null;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                try
                {
                    var sql = "alter table TBL_DIARY add column LngOriginal double null;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                entity.Database.CloseConnection();
            }

            using (var entity = new HgContext(connectionString))
            {
                entity.Database.OpenConnection();
                try
                {
                    var sql = "alter table TBL_DIARY_CATCH add column QRCode TEXT null;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                try
                {
                    var sql = "alter table TBL_DIARY_CATCH add column CatchDisposalEnum int null;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                try
                {
                    var sql = "alter table TBL_DIARY_CATCH add column IndividualNumber TEXT null;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                try
                {
                    var sql = "alter table TBL_DIARY_CATCH add column Serial TEXT null;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                entity.Database.CloseConnection();
            }

            using (var entity = new HgContext(connectionString))
            {
                entity.Database.OpenConnection();
                try
                {
                    var sql = "alter table MST_TRAP add column SenserId TEXT null;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                entity.Database.OpenConnection();
                try
                {
                    var sql = "alter table TBL_TRAP_HISTORY add column SenserId TEXT null;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                entity.Database.CloseConnection();
            }

            // This context opens no connection explicitly, so EF opens and closes the connection
            // around each statement in this block.
            using (var entity = new HgContext(connectionString))
            {
                try
                {
                    // This definition already contains every column that the alters below add to
                    // TBL_DIARY_SETTRAP, so on a freshly created table each of those alters fails
                    // as a duplicate and is skipped; they only add columns to a table that exists
                    // without them.
                    var sql = "CREATE TABLE IF NOT EXISTS TBL_DIARY_SETTRAP ( UserId TEXT NOT NULL, DiaryId TEXT NOT NULL, IsRemoved INTEGER NOT NULL, IsLink INTEGER NULL, EntryDate TEXT NOT NULL, ReMoveDate TEXT NULL, PhotoIdList TEXT NOT NULL, Lat REAL NOT NULL, Lng REAL NOT NULL, LatOriginal REAL NULL, LngOriginal REAL NULL, SetupLocationName TEXT NULL, OwnerName TEXT NULL, TrapType INTEGER NULL, WeatherType INTEGER NULL, TrapId TEXT NULL, SenserId Text NULL, SenserTime TEXT NULL, SenserStatus INTEGER NULL,AnimalType INTEGER NULL, AnimalTypeDescription TEXT NULL, Memo TEXT NULL, Json TEXT NULL, CreatedTime TEXT NOT NULL, LastUpdatedTime TEXT NOT NULL, DeletedTime TEXT NULL, DataTimestamp TEXT NOT NULL, PRIMARY KEY (UserId, DiaryId));";
                    entity.Database.ExecuteSqlRaw(sql);
                    // TransferDb runs whenever the CREATE statement does not throw, including when
                    // the table already existed, because IF NOT EXISTS turns that case into a
                    // no-op. If TransferDb throws, the catch below takes it and the following
                    // alters still run.
                    TransferDb(connectionString);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                try
                {
                    var sql = "alter table TBL_DIARY_SETTRAP add column IsLink INTEGER null;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                try
                {
                    var sql = "alter table TBL_DIARY_SETTRAP add column ReMoveDate TEXT null;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                try
                {
                    var sql = "alter table TBL_DIARY_SETTRAP add column SenserId TEXT null;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                try
                {
                    var sql = "alter table TBL_DIARY_SETTRAP add column SenserTime TEXT null;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                try
                {
                    var sql = "alter table TBL_DIARY_SETTRAP add column AnimalType INTEGER null;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                try
                {
                    var sql = "alter table TBL_DIARY_SETTRAP add column AnimalTypeDescription TEXT null;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                try
                {
                    // Unlike TBL_DIARY_SETTRAP, this definition lacks SetupLocationName,
                    // TrapOwnerName and TrapType, so on a fresh table the three alters that follow
                    // do succeed: the table starts with 20 columns and ends with 23.
                    var sql = "CREATE TABLE IF NOT EXISTS TBL_TRAP_WORKDIARY ( DiaryId TEXT NOT NULL, WorkDiaryId TEXT NOT NULL, UserId TEXT NOT NULL, EntryDate TEXT NOT NULL, PhotoIdList TEXT NOT NULL, Lat REAL NOT NULL, Lng REAL NOT NULL, LatOriginal REAL NULL, LngOriginal REAL NULL, TrapStatus INTEGER NULL, AnimalType INTEGER NULL, AnimalTypeDescription TEXT NULL, WeatherType INTEGER NULL, CreaterName TEXT NULL, Memo TEXT NULL, Json TEXT NULL, CreatedTime TEXT NOT NULL, LastUpdatedTime TEXT NOT NULL, DeletedTime TEXT NULL, DataTimestamp TEXT NOT NULL, PRIMARY KEY (DiaryId, UserId, WorkDiaryId));";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                try
                {
                    var sql = "alter table TBL_TRAP_WORKDIARY add column SetupLocationName TEXT null;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                try
                {
                    var sql = "alter table TBL_TRAP_WORKDIARY add column TrapOwnerName TEXT null;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                try
                {
                    var sql = "alter table TBL_TRAP_WORKDIARY add column TrapType INTEGER null;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                try
                {
                    // VACUUM rebuilds the whole file and drops free pages; SQLite refuses to run
                    // it inside an open transaction, so it has to stay outside any
                    // BeginTransaction.
                    var sql = "vacuum;";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                try
                {
                    // This form declares a foreign key from (UserId, DiaryId) to TBL_DIARY with
                    // cascading delete, whereas ReSetTBL_REQUESTSERIAL recreates the table without
                    // that key. Because of IF NOT EXISTS, this statement does nothing when the
                    // table is already present in either form.
                    var sql = "CREATE TABLE IF NOT EXISTS TBL_REQUESTSERIAL (UserId TEXT NOT NULL, DiaryId TEXT NOT NULL, Serial TEXT NULL, DataTimestamp TEXT NULL, CONSTRAINT PK_TBL_DIARY_CATCH PRIMARY KEY (UserId, DiaryId), CONSTRAINT FK_TBL_DIARY_CATCH_TBL_DIARY_UserId_DiaryId FOREIGN KEY (UserId, DiaryId) REFERENCES TBL_DIARY (UserId, DiaryId) ON DELETE CASCADE);";
                    entity.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                entity.Database.CloseConnection();
            }
        }
        /// <summary>
        /// The merge runs in a fixed order, 0 through 10, each step with fresh contexts and its own
        /// catch. A failing step is skipped and the later steps still run, and the first error is
        /// then rethrown to the caller. The order likely matters because later tables refer to
        /// rows the earlier steps insert.
        /// </summary>
        public void ImportDb(Guid UserId, string ImportTargetConnectionString, string ImportSrcConnectionString, string DatabaseFilePath)
        {
            // Only the first failure is kept: if steps 2 and 5 both throw, the exception from step
            // 2 is rethrown after the last step and the one from step 5 is lost.
            Exception firstError = null;
            try
            {
                using (var TargetContext = new HgContext(ImportTargetConnectionString))
                using (var SrcContext = new HgContext(ImportSrcConnectionString))
                {
                    insertData0(UserId, TargetContext, SrcContext);
                }
            }
            catch (Exception e)
            {
                // The null-coalescing assignment leaves firstError unchanged once it is set, so
                // later failures never overwrite the earliest one.
                firstError = firstError ?? e;
            }
            try
            {
                using (var TargetContext = new HgContext(ImportTargetConnectionString))
                using (var SrcContext = new HgContext(ImportSrcConnectionString))
                {
                    insertData1(UserId, TargetContext, SrcContext);
                }
            }
            catch (Exception e)
            {
                firstError = firstError ?? e;
            }
            try
            {
                using (var TargetContext = new HgContext(ImportTargetConnectionString))
                using (var SrcContext = new HgContext(ImportSrcConnectionString))
                {
                    insertData2(UserId, TargetContext, SrcContext);
                }
            }
            catch (Exception e)
            {
                firstError = firstError ?? e;
            }
            try
            {
                using (var TargetContext = new HgContext(ImportTargetConnectionString))
                using (var SrcContext = new HgContext(ImportSrcConnectionString))
                {
                    insertData3(UserId, TargetContext, SrcContext);
                }
            }
            catch (Exception e)
            {
                firstError = firstError ?? e;
            }
            try
            {
                using (var TargetContext = new HgContext(ImportTargetConnectionString))
                using (var SrcContext = new HgContext(ImportSrcConnectionString))
                {
                    insertData4(UserId, TargetContext, SrcContext);
                }
            }
            catch (Exception e)
            {
                firstError = firstError ?? e;
            }
            try
            {
                using (var TargetContext = new HgContext(ImportTargetConnectionString))
                using (var SrcContext = new HgContext(ImportSrcConnectionString))
                {
                    insertData5(UserId, TargetContext, SrcContext);
                }
            }
            catch (Exception e)
            {
                firstError = firstError ?? e;
            }
            try
            {
                using (var TargetContext = new HgContext(ImportTargetConnectionString))
                using (var SrcContext = new HgContext(ImportSrcConnectionString))
                {
                    insertData6(UserId, TargetContext, SrcContext);
                }
            }
            catch (Exception e)
            {
                firstError = firstError ?? e;
            }
            try
            {
                using (var TargetContext = new HgContext(ImportTargetConnectionString))
                using (var SrcContext = new HgContext(ImportSrcConnectionString))
                {
                    insertData7(UserId, TargetContext, SrcContext);
                }
            }
            catch (Exception e)
            {
                firstError = firstError ?? e;
            }
            try
            {
                using (var TargetContext = new HgContext(ImportTargetConnectionString))
                using (var SrcContext = new HgContext(ImportSrcConnectionString))
                {
                    insertData8(UserId, TargetContext, SrcContext);
                }
            }
            catch (Exception e)
            {
                firstError = firstError ?? e;
            }
            try
            {
                using (var TargetContext = new HgContext(ImportTargetConnectionString))
                using (var SrcContext = new HgContext(ImportSrcConnectionString))
                {
                    insertData9(UserId, TargetContext, SrcContext);
                }
            }
            catch (Exception e)
            {
                firstError = firstError ?? e;
            }
            try
            {
                using (var TargetContext = new HgContext(ImportTargetConnectionString))
                using (var SrcContext = new HgContext(ImportSrcConnectionString))
                {
                    // Resetting the table and inserting into it share one try block: if the reset
                    // throws, insertData10 is skipped. The reset runs on its own context pair, and
                    // its transaction is committed and disposed before the insert opens new
                    // contexts.
                    ReSetTBL_REQUESTSERIAL(TargetContext);
                }
                using (var TargetContext = new HgContext(ImportTargetConnectionString))
                using (var SrcContext = new HgContext(ImportSrcConnectionString))
                {
                    insertData10(UserId, TargetContext, SrcContext);
                }
            }
            catch (Exception e)
            {
                firstError = firstError ?? e;
            }
            if (firstError != null)
            {
                // ExceptionDispatchInfo rethrows the captured exception with its original stack
                // trace. "throw firstError" would restart the trace here, losing where the failing
                // step threw.
                ExceptionDispatchInfo.Capture(firstError).Throw();
            }
        }
        public bool CheckClearData(string ImportTargetConnectionString)
        {
            var checkflg = true;
            try
            {
                using (var TargetContext = new HgContext(ImportTargetConnectionString))
                {
                    // Beginning a transaction and committing it without any statement makes the
                    // provider open the database file and start a transaction; any exception is
                    // caught below.
                    using (var transaction = TargetContext.Database.BeginTransaction())
                    {
                        transaction.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                var s = e.Message;
            }

            return checkflg;
        }
        private void ReSetTBL_REQUESTSERIAL(HgContext TargetContext)
        {
            // The drop and the create run inside one transaction and become visible together at
            // the commit. If the table does not exist, the DROP fails and is skipped, and the
            // CREATE still builds it, this time without the foreign key to TBL_DIARY.
            using (var tran = TargetContext.Database.BeginTransaction())
            {
                try
                {
                    var sql = "DROP TABLE TBL_REQUESTSERIAL;";
                    TargetContext.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                try
                {
                    var sql = "CREATE TABLE IF NOT EXISTS TBL_REQUESTSERIAL ( UserId TEXT NOT NULL, DiaryId TEXT NOT NULL, Serial TEXT NULL, DataTimestamp TEXT NULL, PRIMARY KEY (UserId, DiaryId));";
                    TargetContext.Database.ExecuteSqlRaw(sql);
                }
                catch (Exception e)
                {
                    var s = e.Message;
                }
                tran.Commit();
            }
        }
        /// <summary>
        /// The triggers form a chain that copies a child row's DataTimestamp up to its parent,
        /// ending at MST_USER. SQLite fires triggers nested inside other triggers, so inserting a
        /// TBL_DIARY_CATCH row with DataTimestamp T sets the matching TBL_DIARY row to T. That
        /// update fires triDiaryUpdated, which sets the user's MST_USER row to T. The parent always
        /// takes the new value, even when it is older than the one already stored.
        /// </summary>
        private void CreateTriggers(HgContext Context)
        {
            var list = new List<string>();

            // Each trigger pair covers both INSERT and an UPDATE of DataTimestamp only, so updates
            // to other columns of the child row leave the parent's timestamp unchanged.
            list.Add("CREATE TRIGGER triTrapInserted AFTER INSERT on MST_TRAP begin Update MST_USER set DataTimestamp = NEW.DataTimestamp where UserId=NEW.UserId; end");
            list.Add("CREATE TRIGGER triTrapUpdated AFTER UPDATE OF DataTimestamp on MST_TRAP begin Update MST_USER set DataTimestamp = NEW.DataTimestamp where UserId=NEW.UserId; end");

            // The trap history triggers update MST_TRAP, and that update fires triTrapUpdated, so
            // a history row's timestamp reaches MST_USER in two steps.
            list.Add("CREATE TRIGGER triTrapHistoryInserted AFTER INSERT on TBL_TRAP_HISTORY begin Update MST_TRAP set DataTimestamp = NEW.DataTimestamp where UserId=NEW.UserId and TrapId=NEW.TrapId; end");
            list.Add("CREATE TRIGGER triTrapHistoryUpdated AFTER UPDATE OF DataTimestamp on TBL_TRAP_HISTORY begin Update MST_TRAP set DataTimestamp = NEW.DataTimestamp where UserId=NEW.UserId and TrapId=NEW.TrapId; end");

            list.Add("CREATE TRIGGER triDiaryCatchInserted AFTER INSERT on TBL_DIARY_CATCH begin Update TBL_DIARY set DataTimestamp = NEW.DataTimestamp where UserId=NEW.UserId and DiaryId=NEW.DiaryId; end");
            list.Add("CREATE TRIGGER triDiaryCatchUpdated AFTER UPDATE OF DataTimestamp on TBL_DIARY_CATCH begin Update TBL_DIARY set DataTimestamp = NEW.DataTimestamp where UserId=NEW.UserId and DiaryId=NEW.DiaryId; end");

            list.Add("CREATE TRIGGER triDiaryHistoryInserted AFTER INSERT on TBL_DIARY_HISTORY begin Update TBL_DIARY set DataTimestamp = NEW.DataTimestamp where UserId=NEW.UserId and DiaryId=NEW.DiaryId; end");
            list.Add("CREATE TRIGGER triDiaryHistoryUpdated AFTER UPDATE OF DataTimestamp on TBL_DIARY_HISTORY begin Update TBL_DIARY set DataTimestamp = NEW.DataTimestamp where UserId=NEW.UserId and DiaryId=NEW.DiaryId; end");

            list.Add("CREATE TRIGGER triDiaryInserted AFTER INSERT on TBL_DIARY begin Update MST_USER set DataTimestamp = NEW.DataTimestamp where UserId=NEW.UserId; end");
            list.Add("CREATE TRIGGER triDiaryUpdated AFTER UPDATE OF DataTimestamp on TBL_DIARY begin Update MST_USER set DataTimestamp = NEW.DataTimestamp where UserId=NEW.UserId; end");

            list.Add("CREATE TRIGGER triPhotoInserted AFTER INSERT on TBL_PHOTO begin Update MST_USER set DataTimestamp = NEW.DataTimestamp where UserId=NEW.UserId; end");
            list.Add("CREATE TRIGGER triPhotoUpdated AFTER UPDATE OF DataTimestamp on TBL_PHOTO begin Update MST_USER set DataTimestamp = NEW.DataTimestamp where UserId=NEW.UserId; end");

            list.Add("CREATE TRIGGER triDiaryTrapInserted AFTER INSERT on TBL_DIARY_TRAP begin Update TBL_DIARY set DataTimestamp = NEW.DataTimestamp where UserId=NEW.UserId and DiaryId=NEW.DiaryId; end");
            list.Add("CREATE TRIGGER triDiaryTrapUpdated AFTER UPDATE OF DataTimestamp on TBL_DIARY_TRAP begin Update TBL_DIARY set DataTimestamp = NEW.DataTimestamp where UserId=NEW.UserId and DiaryId=NEW.DiaryId; end");

            // None of the statements uses IF NOT EXISTS, so this expects a database that has none
            // of these triggers yet. If any trigger already exists, its statement throws, the
            // remaining triggers are not created, and the exception leaves CreateDb.
            Context.Database.OpenConnection();
            list.ForEach(item => Context.Database.ExecuteSqlRaw(item));
            Context.Database.CloseConnection();
        }
    }
}
