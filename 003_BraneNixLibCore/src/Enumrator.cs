using System;
#pragma warning disable IDE1006
namespace BraneNix.Lib.Core
{
    public enum ToolType
    {
        Gun = 1,
        Trap = 2,
        Unknown = 2000,

        // The screens name the same tools in other words; there is one kind of gun.
        ToolTypeGun = Gun,
        ToolTypeShortGun = Gun,
        ToolTypeUnKnown = Unknown,
        UnKnown = Unknown,
        Other = Unknown,
    }
    /// <summary>
    /// Values are powers of two, so positions can be combined as flags.
    /// </summary>
    public enum UserPositionType
    {
        None = 1,
        TeamMember = 2,
        TeamLeader = 4,
        Autonomy = 8,
        SystemAdmin = 16,
    }
    /// <summary>
    /// Powers of two allow mixed weather, e.g. Cloudy | Rain = 10.
    /// </summary>
    public enum WeatherType
    {
        Sunny = 1,
        Cloudy = 2,
        Fog = 4,
        Rain = 8,
        Snow = 16,
        Other = 16384,
    }
    public enum MemberRoleType
    {
        Wating = 1,
        Cansel = 2,
        Assign = 4,
        Leader = 8,
        System = 16
    }
    public enum OrganizationType
    {
        JA = 1,
        地区猟友会 = 2,
        猟友会支部 = 3,
        猟友会 = 4,
        捕獲隊 = 5,
        公営検体管理施設 = 6,
        公営食肉加工施設 = 7,
        都道府県猟友会 = 8,
        市町村支所 = 9,
        市町村自治体 = 10,
        都道府県自治体 = 11,
        検体施設 = 12,
        NPO法人 = 13,
        システム管理 = 999,
        その他 = 1000,
    }


    /// <summary>
    /// Labal and InnerLabal sit far above the input kinds, which start at 0.
    /// </summary>
    public enum InputTypeEnum
    {
        ShortString = 0,
        LongString = 1,
        TextBox = 2,
        Number = 3,
        DateTime = 4,
        Date = 5,
        Radio = 6,
        Dropdown = 7,
        CheckBox = 8,
        /// <summary>
        /// Time was added after Dropdown and CheckBox, so the values are not in display order.
        /// </summary>
        Time = 9,
        Labal=9999,
        InnerLabal=9998,
    }
    public enum TrapType
    {
        SnareTrap = 1,
        BoxTrap = 2,
        BoxKillTrap = 3,
        CorralTrap = 4,
        OtherTrap = 9,
        Unknown = 2000,

        // The screens name the same types in other words. A trap with no type is shown as the
        // other trap; a failed type conversion falls back to the snare (Nawa, rope).
        Other = OtherTrap,
        TrapTypeOther = OtherTrap,
        TrapTypeRectangularB = OtherTrap,
        Nawa = SnareTrap,
        TrapTypeUnknown = Unknown,
        UnKnown = Unknown,
    }
    /// <summary>
    /// Stages are powers of two, so a set of stages can be tested with one mask; 32 is not used.
    /// </summary>
    public enum BonusRequestStatus
    {
        FirstWaiting = 1,
        FirstPassed = 2,
        FinelWating = 4,
        FinalPassed = 8,
        PaidUp = 16,
        Return = 64,
        Cancel = 128,

        // The screens name the same stages in other words.
        FirstPhaseRequested = FirstWaiting,
        Approvaled = FirstPassed,
        Requested = FinelWating,
        AllApproved = FinalPassed,
        Paid = PaidUp,
        Returned = Return,
        差戻申請 = Return,
        Rejected = Cancel,
        申請棄却 = Cancel,
    }
    /// <summary>
    /// 不明 is 0, so an unset field reads as 不明, not as 未設定.
    /// </summary>
    public enum CatchDisposal
    {
        不明 = 0,
        埋設 = 1,
        焼却 = 2,
        自家消費 = 4,
        食肉処理加工施設 = 8,
        その他 = 999,
        未設定 = 2000,
    }
    public enum CatchIntent
    {
        Hunt = 1,
        RidVermin = 2,
        AdjustPopulation = 4,

        // No intent recorded; the preview shows it with the vermin (Trm) label.
        CatchIntentNot = 0,
        CatchIntentTrm = RidVermin,
    }
    public enum CatchMotive
    {
        未設定 = 0,
        自発 = 1,
        依頼 = 2,
        その他 = 999
    }
    public enum PhotoSize
    {
        Raw = 0,
        L = 1,
        M = 2,
        S = 3,
        Reload = 4,
    }
    public enum RequestTaskType
    {
        確認のみ = 1,
        単純承認 = 2,
        検体確認 = 4,
        決済 = 8
    }
    public enum SenserStatusType
    {
        StandBy = 0,
        Worked = 1,
        Error = 2,
        Others = 6
    }
    public enum TrapOwnerType
    {
        MyTrap = 1,
        OthersTrap = 2,
        LinkTrap = 4
    }
    public enum TrapStatusType
    {
        Normal = 1,
        Trace = 2,
        /// <summary>
        /// Values 1 to 6 run in sequence and are not flags, unlike several enums above.
        /// </summary>
        Flick = 3,
        NoFood = 4,
        Capture = 5,
        Others = 6,
        Unknown = 2000,

        // The screens name the same states in other words; a patrol that found a catch is Capture.
        Other = Others,
        Dangrous = Capture,
    }

    /// <summary>
    /// Whether a trap is still set or has been removed, as the trap list filters it (see
    /// TrapGalleryExtentions.SearchRecord, where 2 selects removed traps).
    /// </summary>
    public enum TrapStatus
    {
        Setting = 1,
        DeRemoving = 2,
    }


    public enum Gender
    {
        Male = 1,
        Female = 2,
        Unknown = 0
    }
    /// <summary>
    /// Values are indexes into user defaults, not flags.
    /// </summary>
    public enum UserDefaultNo
    {
        SetTrap_TrapType = 0,
        DataEditFlg = 1,
    }
}
