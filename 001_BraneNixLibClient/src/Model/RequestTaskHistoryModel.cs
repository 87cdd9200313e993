/*
 * Records one history entry for a request task. It holds the request, route step (order and
 * branch) and updater, separate flags for approval, specimen check, payment, cancellation and
 * return, the message, coping date and label, responsible organization, reapply flag, version and
 * task type. RequestTask can carry the related task model.
 */
using System;

namespace BraneNix.Lib.Client.Model
{
    /// <summary>
    /// The state flags are independent bools, not one status value, so more than one can be true in
    /// a single entry. UpdateUserId is nullable, but ResponsibleOrganization is not, so an unset
    /// organization reads as Guid.Empty.
    /// </summary>
    public class RequestTaskHistoryModel
    {
        public RequestTaskHistoryModel()
        {

        }
        /// <summary>更新日時</summary>
        public DateTime HistoryTimestamp { get; set; }
        /// <summary>申請ID</summary>
        public Guid RequestId { get; set; }
        /// <summary>経路ID</summary>
        public Guid RoutePatternId { get; set; }
        /// <summary>タスク順番</summary>
        public int TaskOrder { get; set; }
        /// <summary>タスク枝番</summary>
        public int TaskBranchNo { get; set; }
        /// <summary>更新ユーザーID</summary>
        public Guid? UpdateUserId { get; set; }
        /// <summary>更新ユーザー名</summary>
        public string UpdateUserName { get; set; }
        /// <summary>承認状態</summary>
        public bool IsApprove { get; set; }
        /// <summary>検体確認結果</summary>
        public bool IsSpecimenCheck { get; set; }
        /// <summary>支払い完了状態</summary>
        public bool IsPayment { get; set; }
        /// <summary>キャンセル状態</summary>
        public bool IsCancel { get; set; }
        /// <summary>差し戻し状態</summary>
        public bool IsReturn { get; set; }
        /// <summary>申請時メッセージ</summary>
        public string Message { get; set; }
        /// <summary>対処日</summary>
        public DateTime? CopingDate { get; set; }
        /// <summary>対処内容ラベル</summary>
        public string CopingLabel { get; set; }
        /// <summary>実団体ID = 実施団体</summary>
        public Guid ResponsibleOrganization { get; set; }
        /// <summary>実団体名 = 実施団体名</summary>
        public string ResponsibleOrganizationName { get; set; }
        /// <summary>再申請FL</summary>
        public bool ReapplyState { get; set; }
        /// <summary>申請履歴バージョン</summary>
        public int Version { get; set; }
        /// <summary>タスクタイプ</summary>
        public int TaskType { get; set; }
        /// <summary>申請タスクモデル</summary>
        public RequestTaskModel RequestTask { get; set; }


    }
}
