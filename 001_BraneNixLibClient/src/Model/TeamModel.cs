/*
 * Describes a team within an organization and converts it to and from JSON through Newtonsoft.Json
 * with default settings, for one team or a list of teams.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;

namespace BraneNix.Lib.Client.Model
{
    /// <summary>
    /// チームモデルクラス
    /// </summary>
    public class TeamModel
    {
        /// <summary>チームID</summary>
        public Guid TeamId { get; set; }
        /// <summary>団体/市町村ID</summary>
        public Guid AutonomyId { get; set; }
        /// <summary>地域団体名</summary>
        public string AutonomyName { get; set; }
        /// <summary>チーム番号</summary>
        public string TeamNumber { get; set; }
        /// <summary>チーム名</summary>
        public string TeamName { get; set; }
        /// <summary>リーダー設定の有無 (リーダと一般を分ける運用仕様があるか)</summary>
        public bool HasLeader { get; set; }
        /// <summary>作成日時</summary>
        public DateTime CreatedTime { get; set; }
        /// <summary>最終更新日時</summary>
        public DateTime LastUpdatedTime { get; set; }
        /// <summary>削除日時</summary>
        public DateTime? DeletedTime { get; set; }
        /// <summary>更新日時</summary>
        public DateTime DataTimestamp { get; set; }
        /// <summary>チームの無効化（退職・脱退者）</summary>
        public bool IsDisabled { get; set; }
        /// <summary>チームメンバー最大数</summary>
        public int MaxMemberCount { get; set; }


        /// <summary>
        /// チームモデルクラスをシリアライズ
        /// </summary>
        /// <param name="Src">チームモデル</param>
        /// <returns></returns>
        public static string Serialize(TeamModel Src)
        {
            // Default settings write the property names as declared; a null Src gives the JSON
            // text null.
            return JsonConvert.SerializeObject(Src);
        }
        /// <summary>
        /// チームモデルクラスをデシリアライズ
        /// </summary>
        /// <param name="Src">jsonリクエスト</param>
        /// <returns></returns>
        public static TeamModel Deserialize(string Src)
        {
            // Properties missing from the JSON keep their defaults, for example MaxMemberCount 0
            // and DeletedTime null. The JSON text null gives a null model.
            return JsonConvert.DeserializeObject<TeamModel>(Src);
        }
        /// <summary>
        /// チームモデルクラスのリストをデシリアライズ
        /// </summary>
        /// <param name="Src">jsonリクエスト</param>
        /// <returns></returns>
        public static IEnumerable<TeamModel> DeserializeList(string Src)
        {
            // Expects a JSON array at the top level, for example an array of two objects gives two
            // models. A single object in place of the array is not read as a one-item list.
            return JsonConvert.DeserializeObject<IEnumerable<TeamModel>>(Src);
        }
    }

}
