using System;

namespace BraneNix.Lib.Client.Model
{
    /// <summary>
    /// Notice shown to the user; InfoType is a string code, "0" for forced update and "1" for
    /// information.
    /// </summary>
    public class InfoModel
    {
        /// <summary>
        /// フォースアップデート：0  インフォメーション:1
        /// </summary>
        public string InfoType { get; set; }
               
        /// <summary>
        /// バージョン
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// URL
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// メッセージ内容
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// リンクメッセージ
        /// </summary>
        public string LinkMessage { get; set; }

        /// <summary>
        ///フラグ　既読、未読管理
        /// </summary>
        public bool InformationFlg { get; set; }

        /// <summary>
        /// 日時
        /// </summary>
        public DateTime InfoDateTime { get; set; }

    }
}
