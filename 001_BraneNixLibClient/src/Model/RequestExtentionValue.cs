/*
 * Holds one user's answers to a request form. It is keyed by diary, then by user and route
 * pattern, and carries a SectionAnswer list that repeats each section's labels, flags, parent id
 * and type and adds the answer as text. The static import of the scheme class lets MetaInnerLabels
 * reuse the scheme's InnerLabel type.
 */
using System;
using System.Collections.Generic;
using static BraneNix.Lib.Client.Model.RequestExtentionScheme;

namespace BraneNix.Lib.Client.Model
{
	public class RequestExtentionValue
	{
        // Table 系 標準プロパティ
        /// <summary>PartitionKey</summary>
		public string PartitionKey { get; set; }
        /// <summary>RowKey</summary>
        public string RowKey { get; set; }
        /// <summary>Timestamp</summary>
        public DateTimeOffset? Timestamp { get; set; }

		/// <summary>MetaLabel</summary>
		public string MetaLabel { get; set; }
		/// <summary>MetaSubLabel</summary>
		public string MetaSubLabel { get; set; }
		/// <summary>MetaInnerLabels</summary>
		public List<InnerLabel> MetaInnerLabels { get; set; }
		/// <summary>InputValue</summary>
		public string InputValue { get; set; }
        /// <summary>SectionList</summary>
        public List<SectionAnswer> SectionList { get; set; }
        /// <summary>CreatedDate</summary>
        public DateTime CreatedDate { get; set; }
		/// <summary>LastUpdatedTime</summary>
		public DateTime LastUpdatedTime { get; set; }

		/// <summary>
		/// 回答として保存するスキーマオブジェクト
		/// </summary>
		public RequestExtentionValue()
		{
		}

		/// <summary>
		/// PartitionKey is the diary GUID; RowKey joins the user GUID and the route GUID with an
		/// underscore, for example "u1" and "r1" would give "u1_r1". The pair therefore names one
		/// row per user and route within a diary.
		/// </summary>
		public RequestExtentionValue(Guid DiaryId, Guid UserId, Guid RoutePatternId)
		{
			// 必須
			this.PartitionKey = DiaryId.ToString().ToLower();
			this.RowKey = UserId.ToString().ToLower() + "_" + RoutePatternId.ToString().ToLower();
			// The dates match the scheme's fixed starting date. SectionList starts empty,
			// MetaInnerLabels stays null, and the parameterless constructor leaves all of them
			// unset.
			this.CreatedDate = new DateTime(1901, 1, 1);
			this.LastUpdatedTime = new DateTime(1901, 1, 1);
            this.SectionList = new List<SectionAnswer>();
		}

		public class SectionAnswer
		{
            /// <summary>SectionAnswer</summary>
            public SectionAnswer()
            {
                // Strings start empty rather than null. AnswerValue holds every answer as a
                // string, whatever the section's Type.
                Label = string.Empty;
                SubLabel = string.Empty;
                NoticeLabel = string.Empty;
                AnswerValue = string.Empty;
            }

            /// <summary>Id</summary>
			public int Id { get; set; }
			/// <summary>Label</summary>
			public string Label { get; set; }
			/// <summary>SubLabel</summary>
			public string SubLabel { get; set; }
			/// <summary>NoticeLabel</summary>
			public string NoticeLabel { get; set; }
			/// <summary>Required</summary>
			public bool Required { get; set; }
			/// <summary>Disabled</summary>
			public bool Disabled { get; set; }
			/// <summary>ParentId</summary>
			public int ParentId { get; set; }
			/// <summary>AnswerValue</summary>
			public string AnswerValue { get; set; }
			/// <summary>Type</summary>
			public int Type { get; set; }
		}
	}
}
