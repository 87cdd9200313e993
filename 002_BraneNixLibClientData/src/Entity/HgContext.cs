/*
 * Maps a local SQLite database onto entity classes with Entity Framework Core: users, photos,
 * diary entries with their catch, trap binding, serial, set-trap and work records, traps, and
 * history rows for diaries and traps. A constructor stores the connection string, and
 * OnConfiguring passes it to the SQLite provider when the context is first used. OnModelCreating
 * runs one private helper per entity. Each helper sets the table name and the primary key, which
 * is mostly composite and always led by UserId, marks columns required or optional, and attaches
 * value converters. Guid keys are stored as text, and several enum columns go through int
 * converters built by the expression-bodied properties at the end. Cascading relationships place
 * photos, diaries and traps under a user, several diary tables under a diary, and trap history
 * under a trap.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using System.Linq.Expressions;
using System.ComponentModel;
using BraneNix.Lib.Core;

namespace BraneNix.Lib.Client.Data.Entity
{
    /// <summary>
    /// The context configures its own provider in OnConfiguring, so both constructors call the
    /// parameterless base constructor without DbContextOptions.
    /// </summary>
    public class HgContext : DbContext
    {
        /// <summary>
        /// Set once by one of the constructors and read by OnConfiguring. EF Core calls
        /// OnConfiguring when the instance is first used, not inside the base constructor, so the
        /// field already holds its value by then.
        /// </summary>
        public readonly string ConnectionString;
        //C# 8.0規則：DbSet != null 這是正確的宣告
        public virtual DbSet<MstUser> MstUser { get; set; } = default!;
        /// <summary>
        /// Each set reads and writes the table named by its matching helper below, for example
        /// TblPhoto with TBL_PHOTO and MstTrap with MST_TRAP.
        /// </summary>
        public virtual DbSet<TblPhoto> TblPhoto { get; set; } = default!;
        public virtual DbSet<TblDiary> TblDiary { get; set; } = default!;
        public virtual DbSet<TblRequestserial> TblRequestserial { get; set; } = default!;
        public virtual DbSet<MstTrap> MstTrap { get; set; } = default!;
        public virtual DbSet<TblDiaryCatch> TblDiaryCatch { get; set; } = default!;
        public virtual DbSet<TblDiaryTrap> TblDiaryTrap { get; set; } = default!;
        public virtual DbSet<TblDiaryHistory> TblDiaryHistory { get; set; } = default!;
        public virtual DbSet<TblDiarySetTrap> TblDiarySetTrap { get; set; } = default!;
        public virtual DbSet<TblTrapWorkDiary> TblTrapWorkDiary { get; set; } = default!;
        public virtual DbSet<TblTrapHistory> TblTrapHistory { get; set; } = default!;

        /// <summary>
        /// Any call to this constructor compiles with an obsolete warning. It ignores the caller
        /// and always points the context at one fixed relative SQLite file.
        /// </summary>
        [Obsolete]
        public HgContext() : base()
        {
            // A relative Data Source is resolved from the process's working directory, so the file
            // actually opened depends on where the program is started.
            ConnectionString = "Data Source=./mig.db3";
        }
        /// <summary>
        /// The string is stored as given and not checked here. An empty or malformed value only
        /// causes trouble once the context is used.
        /// </summary>
        public HgContext(string ConnectionString) : base()
        {
            // The parameter has the same name as the field, so the this. prefix is required.
            // Without it the parameter would be assigned to itself and the readonly field would
            // stay null.
            this.ConnectionString = ConnectionString;
        }
        /// <summary>
        /// Entity模型設定
        /// </summary>
        /// <param name="modelBuilder"></param>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // By default EF Core runs this method once per context type and caches the resulting
            // model, so it does not run again for each instance or connection string. Each helper
            // only adds configuration to the shared ModelBuilder, and a later call that configures
            // the same property overrides the earlier setting for it.
            try
            {
                // MstUser is configured first. It is the principal that photos, diaries and traps
                // point to through UserId.
                UserCreating(modelBuilder);
                PhotoCreating(modelBuilder);
                // TblDiary is the principal for the history, catch, trap binding and request
                // serial tables configured by the following calls.
                DiaryCreating(modelBuilder);
                DiaryHistoryCreating(modelBuilder);
                DiaryCatchCreating(modelBuilder);
                DiaryTrapCreating(modelBuilder);
                DiaryRequestserialCreating(modelBuilder);
                DiarySetTrapCreating(modelBuilder);
                // Neither this helper nor DiarySetTrapCreating declares a relationship, so these
                // two tables get keys and columns only.
                TrapWorkDiaryCreating(modelBuilder);
                // MstTrap is set up before TblTrapHistory, whose composite foreign key refers to
                // MstTrap's (UserId, TrapId) key.
                TrapCreating(modelBuilder);
                TrapHistoryCreating(modelBuilder);
            }
            catch (Exception ex)
            {
                string _ = ex.Message;
                // The bare throw rethrows the same exception with its stack trace intact, so the
                // failing configuration call can still be found from the trace.
                throw;
            }

            // The base call runs after the entity setup has completed without error.
            base.OnModelCreating(modelBuilder);
        }
        /// <summary>
        /// 資料表結構 - 使用者
        /// </summary>
        private void UserCreating(ModelBuilder modelBuilder)
        {
            // ToTable fixes the SQLite table name, so renaming the class or the DbSet does not
            // change which table is used.
            modelBuilder.Entity<MstUser>().ToTable("MST_USER");
            // UserId alone is the key here. The key of every other table in this context starts
            // with UserId, so every other row is identified within a single user.
            modelBuilder.Entity<MstUser>().HasKey(_ => _.UserId);
            // GuidConverter writes Guid.ToString(), which is 36 characters (32 hex digits and 4
            // hyphens), and reads the value back with Guid.Parse, which throws on text that is not
            // a GUID. ValueGeneratedNever stops EF from generating the id, so the caller must set
            // it before adding the entity.
            modelBuilder.Entity<MstUser>().Property(_ => _.UserId).HasConversion(GuidConverter).ValueGeneratedNever();
            // IsRequired() makes the column NOT NULL. IsRequired(false) on the lines below allows
            // NULL, so a user row can be saved without Realname, Email or LastLoginTime.
            modelBuilder.Entity<MstUser>().Property(_ => _.Nickname).IsRequired();
            modelBuilder.Entity<MstUser>().Property(_ => _.Realname).IsRequired(false);
            modelBuilder.Entity<MstUser>().Property(_ => _.Email).IsRequired(false);
            modelBuilder.Entity<MstUser>().Property(_ => _.LoginId).IsRequired();
            modelBuilder.Entity<MstUser>().Property(_ => _.LoginMethod).IsRequired();
            modelBuilder.Entity<MstUser>().Property(_ => _.LoginInfo).IsRequired();
            modelBuilder.Entity<MstUser>().Property(_ => _.CreatedTime).IsRequired();
            modelBuilder.Entity<MstUser>().Property(_ => _.LastUpdatedTime).IsRequired();
            modelBuilder.Entity<MstUser>().Property(_ => _.LastLoginTime).IsRequired(false);
            modelBuilder.Entity<MstUser>().Property(_ => _.DataTimestamp).IsRequired();
            modelBuilder.Entity<MstUser>().Property(_ => _.IsSystemAdmin).IsRequired();
            modelBuilder.Entity<MstUser>().Property(_ => _.EmailConfirmed).IsRequired();
        }
        /// <summary>
        /// 資料表結構 - 紀錄照片
        /// </summary>
        private void PhotoCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<TblPhoto>().ToTable("TBL_PHOTO");
            // The composite key lets the same PhotoId appear under two different users. A second
            // photo with the same UserId and PhotoId is rejected as a duplicate key.
            modelBuilder.Entity<TblPhoto>().HasKey(_ => new { _.UserId, _.PhotoId });
            modelBuilder.Entity<TblPhoto>().Property(_ => _.UserId).HasConversion(GuidConverter).ValueGeneratedNever();
            modelBuilder.Entity<TblPhoto>().Property(_ => _.PhotoId).HasConversion(GuidConverter).ValueGeneratedNever();
            modelBuilder.Entity<TblPhoto>().Property(_ => _.Timestamp).IsRequired();
            modelBuilder.Entity<TblPhoto>().Property(_ => _.Lat).IsRequired();
            modelBuilder.Entity<TblPhoto>().Property(_ => _.Lng).IsRequired();
            modelBuilder.Entity<TblPhoto>().Property(_ => _.FileName).IsRequired();
            modelBuilder.Entity<TblPhoto>().Property(_ => _.IsAssigned).IsRequired();
            modelBuilder.Entity<TblPhoto>().Property(_ => _.CreatedTime).IsRequired();
            modelBuilder.Entity<TblPhoto>().Property(_ => _.LastUpdatedTime).IsRequired();
            modelBuilder.Entity<TblPhoto>().Property(_ => _.DeletedTime).IsRequired(false);
            modelBuilder.Entity<TblPhoto>().Property(_ => _.DataTimestamp).IsRequired();
            // This relationship is required: each photo's UserId must match an existing MstUser,
            // and deleting that user deletes the user's photos through the cascade.
            modelBuilder.Entity<TblPhoto>().HasOne(_ => _.User).WithMany(_ => _.TblPhoto).HasForeignKey(_ => new { _.UserId }).OnDelete(DeleteBehavior.Cascade).IsRequired();
        }

        /// <summary>
        /// 資料表結構 - 取得ogn序號資料
        /// </summary>
        private void DiaryRequestserialCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<TblRequestserial>().ToTable("TBL_REQUESTSERIAL");
            // The key is the same (UserId, DiaryId) pair that serves as the foreign key below.
            // Although the relationship is declared one-to-many, each diary can therefore have at
            // most one request serial row.
            modelBuilder.Entity<TblRequestserial>().HasKey(_ => new { _.UserId, _.DiaryId });
            modelBuilder.Entity<TblRequestserial>().Property(_ => _.UserId).HasConversion(GuidConverter).ValueGeneratedNever();
            modelBuilder.Entity<TblRequestserial>().Property(_ => _.DiaryId).HasConversion(GuidConverter).ValueGeneratedNever();            
            // Serial may be NULL, so a row can exist for a diary before it holds a serial value.
            modelBuilder.Entity<TblRequestserial>().Property(_ => _.Serial).IsRequired(false);
            modelBuilder.Entity<TblRequestserial>().Property(_ => _.DataTimestamp).IsRequired();
            modelBuilder.Entity<TblRequestserial>().HasOne(_ => _.TblDiary).WithMany(_ => _.TblRequestserial).HasForeignKey(_ => new { _.UserId, _.DiaryId }).OnDelete(DeleteBehavior.Cascade);
        }
        /// <summary>
        /// 資料表結構 - 紀錄簿
        /// </summary>
        private void DiaryCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<TblDiary>().ToTable("TBL_DIARY");
            // This (UserId, DiaryId) key is the principal key that the history, catch, trap
            // binding and request serial rows reference through their own (UserId, DiaryId)
            // columns.
            modelBuilder.Entity<TblDiary>().HasKey(_ => new { _.UserId, _.DiaryId });
            modelBuilder.Entity<TblDiary>().Property(_ => _.UserId).HasConversion(GuidConverter).ValueGeneratedNever();
            modelBuilder.Entity<TblDiary>().Property(_ => _.DiaryId).HasConversion(GuidConverter).ValueGeneratedNever();
            // ActionTypeEnum goes through ActionTypeConverter and is NOT NULL. ValueGeneratedNever
            // means EF writes whatever value the entity holds, including the type's default.
            modelBuilder.Entity<TblDiary>().Property(_ => _.ActionTypeEnum).HasConversion(ActionTypeConverter).ValueGeneratedNever().IsRequired();
            modelBuilder.Entity<TblDiary>().Property(_ => _.PhotoIdList).IsRequired();
            modelBuilder.Entity<TblDiary>().Property(_ => _.Lat).IsRequired();
            modelBuilder.Entity<TblDiary>().Property(_ => _.Lng).IsRequired();
            // Lat and Lng are required, but the Original coordinate pair may be NULL.
            modelBuilder.Entity<TblDiary>().Property(_ => _.LatOriginal).IsRequired(false);
            modelBuilder.Entity<TblDiary>().Property(_ => _.LngOriginal).IsRequired(false);
            modelBuilder.Entity<TblDiary>().Property(_ => _.EntryDate).IsRequired();
            modelBuilder.Entity<TblDiary>().Property(_ => _.Memo).IsRequired(false);
            // On this table WeatherTypeEnum and AnimalTypeEnum are optional and have no converter,
            // unlike AnimalTypeEnum on TblDiaryCatch.
            modelBuilder.Entity<TblDiary>().Property(_ => _.WeatherTypeEnum).IsRequired(false);
            modelBuilder.Entity<TblDiary>().Property(_ => _.AnimalTypeEnum).IsRequired(false);
            modelBuilder.Entity<TblDiary>().Property(_ => _.AnimalTypeDescription).IsRequired(false);
            modelBuilder.Entity<TblDiary>().Property(_ => _.CreatedTime).IsRequired();
            modelBuilder.Entity<TblDiary>().Property(_ => _.LastUpdatedTime).IsRequired();
            modelBuilder.Entity<TblDiary>().Property(_ => _.DeletedTime).IsRequired(false);
            modelBuilder.Entity<TblDiary>().Property(_ => _.DataTimestamp).IsRequired();
            
            // Deleting one MstUser is configured to cascade through several levels. It removes the
            // user's TBL_PHOTO, TBL_DIARY and MST_TRAP rows, then the history, catch, trap binding
            // and request serial rows of those diaries, and the TBL_TRAP_HISTORY rows of those
            // traps.
            modelBuilder.Entity<TblDiary>().HasOne(_ => _.User).WithMany(_ => _.TblDiary).HasForeignKey(_ => new { _.UserId }).OnDelete(DeleteBehavior.Cascade); ;
        }
        /// <summary>
        /// 資料表結構 - 設置陷阱
        /// </summary>
        private void DiarySetTrapCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<TblDiarySetTrap>().ToTable("TBL_DIARY_SETTRAP");
            // This method declares no HasOne, so no cascade from a user or a diary is configured
            // for these rows here.
            modelBuilder.Entity<TblDiarySetTrap>().HasKey(_ => new { _.UserId, _.DiaryId });
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.UserId).HasConversion(GuidConverter).ValueGeneratedNever();
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.DiaryId).HasConversion(GuidConverter).ValueGeneratedNever();
            // IsRemoved must always have a value, while ReMoveDate may be NULL.
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.IsRemoved).IsRequired();
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.IsLink).IsRequired(false);
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.EntryDate).IsRequired();
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.ReMoveDate).IsRequired(false);
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.PhotoIdList).IsRequired();
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.Lat).IsRequired();
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.Lng).IsRequired();
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.LatOriginal).IsRequired(false);
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.LngOriginal).IsRequired(false);
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.SetupLocationName).IsRequired(false);
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.OwnerName).IsRequired(false);

            // TrapType is optional and has no converter, unlike TrapEnum on MstTrap. The sensor
            // columns below are all optional as well.
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.TrapType).IsRequired(false);
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.SenserId).IsRequired(false);
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.SenserTime).IsRequired(false);
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.SenserStatus).IsRequired(false);

            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.WeatherType).IsRequired(false);
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.AnimalType).IsRequired(false);
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.AnimalTypeDescription).IsRequired(false);
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.Memo).IsRequired(false);
            // Json may be NULL, and the model puts no constraint on its content.
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.Json).IsRequired(false);
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.CreatedTime).IsRequired();
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.LastUpdatedTime).IsRequired();
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.DeletedTime).IsRequired(false);
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.DataTimestamp).IsRequired();
        }

        /// <summary>
        /// 資料表結構 - 陷阱作業簿
        /// </summary>
        private void TrapWorkDiaryCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<TblTrapWorkDiary>().ToTable("TBL_TRAP_WORKDIARY");
            // The three-part key lets one (UserId, DiaryId) pair hold many work diary rows, each
            // with a different WorkDiaryId.
            modelBuilder.Entity<TblTrapWorkDiary>().HasKey(_ => new { _.UserId, _.DiaryId , _.WorkDiaryId });
            modelBuilder.Entity<TblTrapWorkDiary>().Property(_ => _.UserId).HasConversion(GuidConverter).ValueGeneratedNever();
            modelBuilder.Entity<TblTrapWorkDiary>().Property(_ => _.DiaryId).HasConversion(GuidConverter).ValueGeneratedNever();
            modelBuilder.Entity<TblTrapWorkDiary>().Property(_ => _.WorkDiaryId).HasConversion(GuidConverter).ValueGeneratedNever();
            modelBuilder.Entity<TblTrapWorkDiary>().Property(_ => _.EntryDate).IsRequired();
            modelBuilder.Entity<TblTrapWorkDiary>().Property(_ => _.PhotoIdList).IsRequired();
            modelBuilder.Entity<TblTrapWorkDiary>().Property(_ => _.Lat).IsRequired();
            modelBuilder.Entity<TblTrapWorkDiary>().Property(_ => _.Lng).IsRequired();
            modelBuilder.Entity<TblTrapWorkDiary>().Property(_ => _.LatOriginal).IsRequired(false);
            modelBuilder.Entity<TblTrapWorkDiary>().Property(_ => _.LngOriginal).IsRequired(false);
            // TrapStatus, the animal fields, CreaterName, WeatherType, Memo and Json may all be
            // NULL. EntryDate, PhotoIdList, Lat and Lng are required.
            modelBuilder.Entity<TblTrapWorkDiary>().Property(_ => _.TrapStatus).IsRequired(false);
            modelBuilder.Entity<TblTrapWorkDiary>().Property(_ => _.AnimalTypeDescription).IsRequired(false);
            modelBuilder.Entity<TblTrapWorkDiary>().Property(_ => _.AnimalType).IsRequired(false);
            modelBuilder.Entity<TblTrapWorkDiary>().Property(_ => _.CreaterName).IsRequired(false);
            modelBuilder.Entity<TblTrapWorkDiary>().Property(_ => _.WeatherType).IsRequired(false);
            modelBuilder.Entity<TblTrapWorkDiary>().Property(_ => _.Memo).IsRequired(false);
            modelBuilder.Entity<TblTrapWorkDiary>().Property(_ => _.Json).IsRequired(false);
            modelBuilder.Entity<TblDiarySetTrap>().Property(_ => _.SetupLocationName).IsRequired(false);
            modelBuilder.Entity<TblTrapWorkDiary>().Property(_ => _.CreatedTime).IsRequired();
            modelBuilder.Entity<TblTrapWorkDiary>().Property(_ => _.LastUpdatedTime).IsRequired();
            modelBuilder.Entity<TblTrapWorkDiary>().Property(_ => _.DeletedTime).IsRequired(false);
            modelBuilder.Entity<TblTrapWorkDiary>().Property(_ => _.DataTimestamp).IsRequired();
        }
        /// <summary>
        /// 資料表結構 - 紀錄簿修改記錄
        /// </summary>
        private void DiaryHistoryCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<TblDiaryHistory>().ToTable("TBL_DIARY_HISTORY");
            // Timestamp is part of the key, so each recorded change to a diary is a separate row.
            // Two rows for the same diary with equal Timestamp values are rejected as duplicates.
            modelBuilder.Entity<TblDiaryHistory>().HasKey(_ => new { _.UserId, _.DiaryId, _.Timestamp });
            modelBuilder.Entity<TblDiaryHistory>().Property(_ => _.UserId).HasConversion(GuidConverter).ValueGeneratedNever();
            modelBuilder.Entity<TblDiaryHistory>().Property(_ => _.DiaryId).HasConversion(GuidConverter).ValueGeneratedNever();
            modelBuilder.Entity<TblDiaryHistory>().Property(_ => _.Timestamp).IsRequired();
            modelBuilder.Entity<TblDiaryHistory>().Property(_ => _.Log).IsRequired();
            // IsLatest must have a value. The model does not decide which row carries it; that is
            // left to the code that writes history.
            modelBuilder.Entity<TblDiaryHistory>().Property(_ => _.IsLatest).IsRequired();
            modelBuilder.Entity<TblDiaryHistory>().Property(_ => _.CreatedTime).IsRequired();
            modelBuilder.Entity<TblDiaryHistory>().Property(_ => _.LastUpdatedTime).IsRequired();
            modelBuilder.Entity<TblDiaryHistory>().Property(_ => _.DeletedTime).IsRequired(false);
            modelBuilder.Entity<TblDiaryHistory>().Property(_ => _.DataTimestamp).IsRequired();
            
            // A diary can have many history rows, and all of them are deleted with the diary.
            modelBuilder.Entity<TblDiaryHistory>().HasOne(_ => _.TblDiary).WithMany(_ => _.TblDiaryHistory).HasForeignKey(_ => new { _.UserId, _.DiaryId }).OnDelete(DeleteBehavior.Cascade); ;
        }
        /// <summary>
        /// 資料表結構 - 綁定陷阱資料
        /// </summary>
        private void DiaryTrapCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<TblDiaryTrap>().ToTable("TBL_DIARY_TRAP");
            // As with the catch table, the key equals the foreign key declared below, which makes
            // this a one-to-one child of TblDiary.
            modelBuilder.Entity<TblDiaryTrap>().HasKey(_ => new { _.UserId, _.DiaryId });
            modelBuilder.Entity<TblDiaryTrap>().Property(_ => _.UserId).HasConversion(GuidConverter).ValueGeneratedNever();
            modelBuilder.Entity<TblDiaryTrap>().Property(_ => _.DiaryId).HasConversion(GuidConverter).ValueGeneratedNever();
            // TrapId may be NULL, and this method declares no relationship from it to MstTrap.
            modelBuilder.Entity<TblDiaryTrap>().Property(_ => _.TrapId).IsRequired(false);
            modelBuilder.Entity<TblDiaryTrap>().Property(_ => _.CreatedTime).IsRequired();
            modelBuilder.Entity<TblDiaryTrap>().Property(_ => _.LastUpdatedTime).IsRequired();
            modelBuilder.Entity<TblDiaryTrap>().Property(_ => _.DeletedTime).IsRequired(false);
            modelBuilder.Entity<TblDiaryTrap>().Property(_ => _.DataTimestamp).IsRequired();
            // The generic HasForeignKey<TblDiaryTrap> makes TblDiaryTrap the dependent side. A
            // one-to-one relationship does not otherwise show which end holds the foreign key.
            modelBuilder.Entity<TblDiaryTrap>().HasOne(_ => _.TblDiary).WithOne(_ => _.TblDiaryTrap).HasForeignKey<TblDiaryTrap>(_ => new { _.UserId, _.DiaryId }).OnDelete(DeleteBehavior.Cascade);
        }
        /// <summary>
        /// 資料表結構 - 紀錄簿捕獲資料
        /// </summary>
        private void DiaryCatchCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<TblDiaryCatch>().ToTable("TBL_DIARY_CATCH");
            modelBuilder.Entity<TblDiaryCatch>().HasKey(_ => new { _.UserId, _.DiaryId });
            modelBuilder.Entity<TblDiaryCatch>().Property(_ => _.UserId).HasConversion(GuidConverter).ValueGeneratedNever();
            modelBuilder.Entity<TblDiaryCatch>().Property(_ => _.DiaryId).HasConversion(GuidConverter).ValueGeneratedNever();
            // CatchIntentEnum and ToolTypeEnum each go through their own int converter and are NOT
            // NULL.
            modelBuilder.Entity<TblDiaryCatch>().Property(_ => _.CatchIntentEnum).HasConversion(CatchIntentConverter).ValueGeneratedNever().IsRequired();
            modelBuilder.Entity<TblDiaryCatch>().Property(_ => _.ToolTypeEnum).HasConversion(ToolTypeConverter).ValueGeneratedNever().IsRequired();
            modelBuilder.Entity<TblDiaryCatch>().Property(_ => _.TrapId).IsRequired(false);
            // TrapId and TrapTimestamp may both be NULL, so a catch record need not name a trap.
            modelBuilder.Entity<TblDiaryCatch>().Property(_ => _.TrapTimestamp).IsRequired(false);
            // Here AnimalTypeEnum is required and converted, while TblDiary leaves its
            // AnimalTypeEnum optional.
            modelBuilder.Entity<TblDiaryCatch>().Property(_ => _.AnimalTypeEnum).HasConversion(AnimalTypeConverter).ValueGeneratedNever().IsRequired();
            // Child, gender, pregnancy and size data are all optional.
            modelBuilder.Entity<TblDiaryCatch>().Property(_ => _.IsChild).IsRequired(false);
            modelBuilder.Entity<TblDiaryCatch>().Property(_ => _.Gender).IsRequired(false);
            modelBuilder.Entity<TblDiaryCatch>().Property(_ => _.HasBaby).IsRequired(false);
            modelBuilder.Entity<TblDiaryCatch>().Property(_ => _.Height).IsRequired(false);
            modelBuilder.Entity<TblDiaryCatch>().Property(_ => _.Weight).IsRequired(false);
            modelBuilder.Entity<TblDiaryCatch>().Property(_ => _.CreatedTime).IsRequired();
            modelBuilder.Entity<TblDiaryCatch>().Property(_ => _.LastUpdatedTime).IsRequired();
            modelBuilder.Entity<TblDiaryCatch>().Property(_ => _.DeletedTime).IsRequired(false);
            modelBuilder.Entity<TblDiaryCatch>().Property(_ => _.DataTimestamp).IsRequired();
            // This is a one-to-one relationship with TblDiary, using the same (UserId, DiaryId)
            // pair as key and foreign key, and the catch row is deleted together with its diary.
            modelBuilder.Entity<TblDiaryCatch>().HasOne(_ => _.TblDiary).WithOne(_ => _.TblDiaryCatch).HasForeignKey<TblDiaryCatch>(_ => new { _.UserId, _.DiaryId }).OnDelete(DeleteBehavior.Cascade);
        }
        /// <summary>
        /// 資料表結構 - 陷阱表
        /// </summary>
        private void TrapCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<MstTrap>().ToTable("MST_TRAP");
            // TrapId is only unique within one user, because the key is the (UserId, TrapId) pair.
            modelBuilder.Entity<MstTrap>().HasKey(_ => new { _.UserId, _.TrapId });
            modelBuilder.Entity<MstTrap>().Property(_ => _.UserId).HasConversion(GuidConverter).ValueGeneratedNever().IsRequired();
            modelBuilder.Entity<MstTrap>().Property(_ => _.TrapId).HasConversion(GuidConverter).ValueGeneratedNever().IsRequired();
            modelBuilder.Entity<MstTrap>().Property(_ => _.TrapName).IsRequired();
            modelBuilder.Entity<MstTrap>().Property(_ => _.Memo).IsRequired(false);
            modelBuilder.Entity<MstTrap>().Property(_ => _.PhotoIdList).IsRequired();
            modelBuilder.Entity<MstTrap>().Property(_ => _.TrapName).IsRequired();
            // TrapEnum may be NULL and goes through TrapTypeConverter. The order of these chained
            // calls does not change the result.
            modelBuilder.Entity<MstTrap>().Property(_ => _.TrapEnum).IsRequired(false).HasConversion(TrapTypeConverter);
            modelBuilder.Entity<MstTrap>().Property(_ => _.SerialNo).IsRequired(false);
            modelBuilder.Entity<MstTrap>().Property(_ => _.Memo).IsRequired(false);
            // IsVisibled must always have a value.
            modelBuilder.Entity<MstTrap>().Property(_ => _.IsVisibled).IsRequired();
            modelBuilder.Entity<MstTrap>().Property(_ => _.CreatedTime).IsRequired();
            modelBuilder.Entity<MstTrap>().Property(_ => _.LastUpdatedTime).IsRequired();
            modelBuilder.Entity<MstTrap>().Property(_ => _.DeletedTime).IsRequired(false);
            modelBuilder.Entity<MstTrap>().Property(_ => _.DataTimestamp).IsRequired();
            modelBuilder.Entity<MstTrap>().Property(_ => _.SenserId).IsRequired(false);
            // Deleting a user deletes that user's traps, and through TrapHistoryCreating the
            // traps' history rows as well.
            modelBuilder.Entity<MstTrap>().HasOne(_ => _.User).WithMany(_ => _.MstTrap).HasForeignKey(_ => new { _.UserId }).OnDelete(DeleteBehavior.Cascade);
        }
        
        /// <summary>
        /// 資料表結構 - 陷阱表歷史
        /// </summary>
        private void TrapHistoryCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<TblTrapHistory>().ToTable("TBL_TRAP_HISTORY");
            // As in the diary history, Timestamp in the key makes each snapshot of a trap a
            // separate row. Two rows for one trap with equal Timestamp values are duplicates.
            modelBuilder.Entity<TblTrapHistory>().HasKey(_ => new { _.UserId, _.TrapId , _.Timestamp });
            modelBuilder.Entity<TblTrapHistory>().Property(_ => _.UserId).HasConversion(GuidConverter).ValueGeneratedNever().IsRequired();
            modelBuilder.Entity<TblTrapHistory>().Property(_ => _.TrapId).HasConversion(GuidConverter).ValueGeneratedNever().IsRequired();
            modelBuilder.Entity<TblTrapHistory>().Property(_ => _.Timestamp).IsRequired();
            modelBuilder.Entity<TblTrapHistory>().Property(_ => _.TrapName).IsRequired();
            modelBuilder.Entity<TblTrapHistory>().Property(_ => _.Memo).IsRequired(false);
            modelBuilder.Entity<TblTrapHistory>().Property(_ => _.TrapEnum).IsRequired(false).HasConversion(TrapTypeConverter);
            modelBuilder.Entity<TblTrapHistory>().Property(_ => _.SerialNo).IsRequired(false);
            modelBuilder.Entity<TblTrapHistory>().Property(_ => _.IsVisibled).IsRequired();
            modelBuilder.Entity<TblTrapHistory>().Property(_ => _.PhotoIdList).IsRequired();
            // The history rows require Lat, Lng and IsRemoved. TrapCreating configures none of
            // these three columns.
            modelBuilder.Entity<TblTrapHistory>().Property(_ => _.Lat).IsRequired();
            modelBuilder.Entity<TblTrapHistory>().Property(_ => _.Lng).IsRequired();
            modelBuilder.Entity<TblTrapHistory>().Property(_ => _.IsRemoved).IsRequired();
            modelBuilder.Entity<TblTrapHistory>().Property(_ => _.IsLatest).IsRequired();
            modelBuilder.Entity<TblTrapHistory>().Property(_ => _.CreatedTime).IsRequired();
            modelBuilder.Entity<TblTrapHistory>().Property(_ => _.LastUpdatedTime).IsRequired();
            modelBuilder.Entity<TblTrapHistory>().Property(_ => _.DeletedTime).IsRequired(false);
            modelBuilder.Entity<TblTrapHistory>().Property(_ => _.DataTimestamp).IsRequired();
            modelBuilder.Entity<TblTrapHistory>().Property(_ => _.SenserId).IsRequired(false);
            // The foreign key (UserId, TrapId) lists its parts in the same order as MstTrap's key,
            // and the two must match part for part.
            modelBuilder.Entity<TblTrapHistory>().HasOne(_ => _.MstTrap).WithMany(_ => _.TblTrapHistory).HasForeignKey(_ => new { _.UserId,_.TrapId }).OnDelete(DeleteBehavior.Cascade);
        }
        /// <summary>
        /// 使用DB
        /// </summary>
        /// <param name="optionsBuilder"></param>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Each instance uses the connection string it was constructed with, even though the
            // model itself is shared across instances.
            optionsBuilder.UseSqlite(this.ConnectionString);
            // Sensitive data logging puts parameter and key values into EF Core log messages and
            // exception text.
            optionsBuilder.EnableSensitiveDataLogging(true);
            base.OnConfiguring(optionsBuilder);
        }


        //可以共用的轉換
        private ValueConverter<Guid, string> GuidConverter => new ValueConverter<Guid, string>(_ => _.ToString(), str => Guid.Parse(str));

        /// <summary>
        /// Each enum converter works the same way: the first lambda maps an int to the enum with
        /// Enum.ToObject, which accepts any int even if no member has that value, and the second
        /// casts back. For example, 3 becomes (TrapType)3 and then 3 again. Each property read
        /// builds a new converter instance.
        /// </summary>
        private ValueConverter<int, TrapType> TrapTypeConverter => new ValueConverter<int, TrapType>(_ => (TrapType)Enum.ToObject(typeof(TrapType), _), _ => (int)_);
        private ValueConverter<int, CatchIntent> CatchIntentConverter => new ValueConverter<int, CatchIntent>(_ => (CatchIntent)Enum.ToObject(typeof(CatchIntent), _), _ => (int)_);
        private ValueConverter<int, ToolType> ToolTypeConverter => new ValueConverter<int, ToolType>(_ => (ToolType)Enum.ToObject(typeof(ToolType), _), _ => (int)_);
        private ValueConverter<int, AnimalType> AnimalTypeConverter => new ValueConverter<int, AnimalType>(_ => (AnimalType)Enum.ToObject(typeof(AnimalType), _), _ => (int)_);

        /// <summary>
        /// ActionTypeConverter is used only for TblDiary.ActionTypeEnum. Likewise CatchIntent,
        /// ToolType and AnimalType each serve one TblDiaryCatch column, and TrapType serves MstTrap
        /// and TblTrapHistory.
        /// </summary>
        private ValueConverter<int, ActionType> ActionTypeConverter => new ValueConverter<int, ActionType>(_ => (ActionType)Enum.ToObject(typeof(ActionType), _), _ => (int)_);
    }
}
