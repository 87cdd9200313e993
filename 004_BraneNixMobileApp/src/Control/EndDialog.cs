using System.Collections.Generic;

namespace BraneNix.MobileApp.Control
{
    /// <summary>
    /// Told to a user who declines the terms: the app cannot be used without agreeing. A
    /// CommonDialog with one OK button and no links; Show completes when it is closed, and the user
    /// stays on the terms page.
    /// </summary>
    public class EndDialog : CommonDialog
    {
        public EndDialog()
            : base("ご利用できません",
                   new List<string> { "利用規約及び個人情報保護方針に同意いただけない場合、", "本アプリはご利用いただけません。", "" },
                   new List<string> { "", "" },
                   "OK")
        {
        }
    }
}
