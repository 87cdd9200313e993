using System;

namespace BraneNix.Lib.Client.Model
{
    /// <summary>
    /// 申請モデルクラス
    /// </summary>
    public class RequestModel
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RequestModel()
        {

        }



        // 共通プロパティ
        /// <summary>申請ID</summary>
        public Guid RequestId { get; set; }
        /// <summary>申請元団体　Nullable</summary>
        public Guid RequestFrom { get; set; }
        /// <summary>申請先団体(制度団体)</summary>
        public int RequestTo { get; set; }
        /// <summary>日誌ID</summary>
        public Guid DiaryId { get; set; }
        /// <summary>申請状態(Draft = 0, Pending = 1, Completed = 2, Canceled = 3)</summary>
        public int Status { get; set; }
        /// <summary>更新者ユーザーID</summary>
        public Guid UpdateUserId { get; set; }
        /// <summary>申請時メッセージ</summary>
        public string Message { get; set; }
        /// <summary>作成日時</summary>
        public DateTime CreatedTime { get; set; }
        /// <summary>最終更新日時</summary>
        public DateTime LastUpdatedTime { get; set; }
        /// <summary>削除日時</summary>
        public DateTime? DeletedTime { get; set; }
        /// <summary>更新日時</summary>
        public DateTime DataTimestamp { get; set; }
        /// <summary>管理ID　同じオーダーでユニークな値</summary>
        public string Serial { get; set; }
        /// <summary>検体確認日時</summary>
        public DateTime? SampleCheckedDate { get; set; }
        /// <summary>地域団体名</summary>
        public string AutonomyName { get; set; }
        /// <summary>経路ID</summary>
        public Guid RoutePatternId { get; set; }
        /// <summary>親団体ID</summary>
        public Guid RootOrganization { get; set; }
        /// <summary>実団体ID = 実施団体</summary>
        public Guid ResponsibleOrganization { get; set; }
        /// <summary>団体名</summary>
        public string OrganizationName { get; set; }
        /// <summary>経路名</summary>
        public string RequestRouteName { get; set; }
        /// <summary>タスク順番</summary>
        public int TaskOrder { get; set; }
        /// <summary>タスク枝番</summary>
        public int TaskBranchNo { get; set; }
        /// <summary>新規か否か</summary>
        public bool IsNew { get; set; }
        /// <summary>DiaryModel</summary>
        public DiaryModel Diary { get; set; }
        /// <summary>申請者情報</summary>
        public UserModel RequestUser { get; set; }


        /// <summary>フロントで作成する 遡及申請識別子</summary>
        public string QRCode { get; set; }
        /// <summary>遡及申請のみ使用する性別</summary>
        public string GenderCorrected { get; set; }
    }
}
