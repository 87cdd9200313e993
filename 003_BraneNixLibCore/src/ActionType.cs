namespace BraneNix.Lib.Core
{
    /// <summary>
    /// The kind of a diary entry, stored as its number. The code names several kinds in more than
    /// one way; each alias has the value of the kind it names.
    /// </summary>
    public enum ActionType
    {
        Unknown = 0,
        None = Unknown,

        ActionType1_Patrol = 1,
        Patrol = ActionType1_Patrol,
        Walk = ActionType1_Patrol,

        ActionType2_Catch = 2,
        Catch = ActionType2_Catch,
        Get = ActionType2_Catch,
        CateringRecord = ActionType2_Catch,

        ActionType3_Discover = 3,
        Discover = ActionType3_Discover,
        Kill = ActionType3_Discover,

        ActionType4_TrapRemove = 4,
        MstTrap = ActionType4_TrapRemove,
        DownTrap = ActionType4_TrapRemove,
        Watash = ActionType4_TrapRemove,

        ActionType5_TrapCreate = 5,
        SetTrap = ActionType5_TrapCreate,
        TrapSetting = ActionType5_TrapCreate,
        Trap = ActionType5_TrapCreate,
        Setofb = ActionType5_TrapCreate,
        Add = ActionType5_TrapCreate,
        作業日誌 = ActionType5_TrapCreate,

        ActionType6_WorkDiary = 6,
        WorkDiary = ActionType6_WorkDiary,
        TrapWork = ActionType6_WorkDiary,
        Fix = ActionType6_WorkDiary,
        Move = ActionType6_WorkDiary,
        巡回日誌 = ActionType6_WorkDiary,
    }

    /// <summary>
    /// The animal of a catch or sighting; 1000 means the user described it in words.
    /// </summary>
    public enum AnimalType
    {
        Unknown = 0,
        UnKnown = Unknown,
        Unanswered = Unknown,
        Other = 1000,
        AnimalTypeSelf = Other,
    }
}
