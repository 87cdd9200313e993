using System;

namespace BraneNix.MobileApp
{
    /// <summary>
    /// The terms, privacy notice and other documents the user is asked to agree to, by index
    /// (0 terms of service, 1 privacy notice, further indexes for the other links): the newest
    /// text of each, and whether it is flagged for agreement.
    /// </summary>
    public class AgreeInfoModel
    {
        const int Count = 7;

        public string Title { get; set; }
        public string FirstMessage { get; set; }
        public string UpdateMessage { get; set; }
        public string FirstLinkMessage { get; set; }
        public bool FirstAgreeFlg { get; set; }

        public string[] LatestVersion { get; set; } = new string[Count];
        public string[] LatestMessage { get; set; } = new string[Count];
        public string[] LatestLinkMessage { get; set; } = new string[Count];
        public DateTime[] LatestInfoDateTime { get; set; } = new DateTime[Count];
        public string[] LatestURL { get; set; } = new string[Count];

        public string[] InformationVersion { get; set; } = new string[Count];
        public string[] InformationLinkMessage { get; set; } = new string[Count];
        public DateTime[] InformationDateTime { get; set; } = new DateTime[Count];
        public bool[] AgreeFlg { get; set; } = new bool[Count];
    }
}
