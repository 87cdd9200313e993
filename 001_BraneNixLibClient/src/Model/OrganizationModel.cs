using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BraneNix.Lib.Client.Model
{
    /// <summary>
    /// Organization record with helpers for converting to and from JSON through Newtonsoft.Json.
    /// </summary>
    public class OrganizationModel
    {
        /// <summary>
        /// 組織ID
        /// </summary>
        public Guid OrganizationId { get; set; }

        /// <summary>
        /// 自立ロール設定
        /// </summary>
        public bool AutonomyRole { get; set; }

        /// <summary>
        /// 組織名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 管理者互換コード
        /// </summary>
        public string ManageCode { get; set; }

        /// <summary>
        /// 組織長設定フラグ
        /// </summary>
        public bool HasLeader { get; set; }

        /// <summary>
        /// 作成日時
        /// </summary>
        public DateTime CreatedTime { get; set; }

        /// <summary>
        /// 最終更新日時
        /// </summary>
        public DateTime LastUpdatedTime { get; set; }

        /// <summary>
        /// 削除日時
        /// </summary>
        public DateTime? DeletedTime { get; set; }

        /// <summary>
        /// データ最終更新日時
        /// </summary>
        public DateTime DataTimestamp { get; set; }

        /// <summary>
        /// 無効フラグ
        /// </summary>
        public bool IsDisabled { get; set; }

        /// <summary>
        /// 最大メンバー数
        /// </summary>
        public int MaxMemberCount { get; set; }

        /// <summary>
        /// Serialize
        /// </summary>
        /// <param name="Src"></param>
        /// <returns></returns>
        public static string Serialize(OrganizationModel Src)
        {
            // Uses default serializer settings, so property names in the JSON match the C# names
            // exactly.
            return JsonConvert.SerializeObject(Src);
        }

        /// <summary>
        /// DeSerialize
        /// </summary>
        /// <param name="Src"></param>
        /// <returns></returns>
        public static OrganizationModel Deserialize(string Src)
        {
            // Returns null for the JSON literal null; malformed JSON throws a JsonException
            // instead of returning null.
            return JsonConvert.DeserializeObject<OrganizationModel>(Src);
        }

        /// <summary>
        /// DeserializeList
        /// </summary>
        /// <param name="Src"></param>
        /// <returns></returns>
        public static IEnumerable<OrganizationModel> DeserializeList(string Src)
        {
            // Newtonsoft fills an IEnumerable target with a List, so callers can enumerate the
            // result more than once.
            return JsonConvert.DeserializeObject<IEnumerable<OrganizationModel>>(Src);
        }

    }
}
