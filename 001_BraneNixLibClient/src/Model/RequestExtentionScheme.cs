/*
 * Describes the form a request carries: a keyed record with meta labels, optional inner labels and
 * a SectionList of Section entries. Each Section sets one input's text labels, int Type, choice
 * values, length and value limits, date bounds, date and time defaults, unit, required and
 * disabled flags, parent id and initial answer text. The keyed constructor derives PartitionKey
 * from an organization GUID and RowKey from a route pattern GUID, or All when none is given. The
 * nested DefaultDate, DefaultTime, LimitDate and InnerLabel types hold the pieces a Section or the
 * scheme points to.
 */
using System;
using System.Collections.Generic;

namespace BraneNix.Lib.Client.Model
{
    /// <summary>
    /// The parameterless constructor sets nothing, so SectionList and MetaInnerLabels are null on
    /// an instance built that way and must be assigned before items are added.
    /// </summary>
    public class RequestExtentionScheme
    {
        /// <summary>
        /// enum limitType
        /// </summary>
        public enum LimitTypeEnum
        {
            /// <summary>Y</summary>
            Y = 0,

            /// <summary>M</summary>
            M = 1,

            /// <summary>D</summary>
            D = 2,
        }

        /// <summary>
        /// 申請の内容として保存するスキーマオブジェクト
        /// </summary>
        public RequestExtentionScheme()
        {

        }
		public RequestExtentionScheme(Guid OrganizationId, Guid? RoutePatternId)
        {
			// 必須
			this.PartitionKey = OrganizationId.ToString().ToLower();
            // A null RoutePatternId gives the fixed RowKey All, so every route-less scheme of one
            // organization has the same key pair; otherwise the key is the route GUID as lowercase
            // text.
            this.RowKey = RoutePatternId.HasValue ? RoutePatternId.Value.ToString().ToLower() : "All";
			// Both dates start at a fixed early date from the code, not the current time.
			this.CreatedDate = new DateTime(1901, 1, 1);
			this.LastUpdatedTime = new DateTime(1901, 1, 1);
            // Only SectionList gets an empty list here; MetaInnerLabels stays null in both
            // constructors.
            this.SectionList = new List<Section>();
        }

		// Table 系 標準プロパティ
        /// <summary>PartitionKey</summary>
		public string PartitionKey { get; set; }
        /// <summary>RowKey</summary>
        public string RowKey { get; set; }
        /// <summary>Timestamp</summary>
        public DateTimeOffset? Timestamp { get; set; }

		/// <summary>Scheme</summary>
		public string Scheme { get; set; }
        /// <summary>MetaLabel</summary>
		public string MetaLabel { get; set; }
        /// <summary>MetaSubLabel</summary>
		public string MetaSubLabel { get; set; }
        /// <summary>MetaInnerLabels</summary>
        public List<InnerLabel> MetaInnerLabels { get; set; }
        /// <summary>日付</summary>
        public DateTime CreatedDate { get; set; }
        /// <summary>LastUpdatedTime</summary>
		public DateTime LastUpdatedTime { get; set; }
        /// <summary>SectionList</summary>
        public List<Section> SectionList { get; set; }
        

		/// <summary>
		/// Type and every numeric limit are plain ints with no marker for unset, so a limit that is
		/// never assigned reads as 0.
		/// </summary>
		public class Section
        {
            /// <summary>Section</summary>
            public Section()
            {
                // Every string starts empty and SelectValue starts as an empty list, so none of
                // these is null after construction; MaxDate, MinDate, DefaultDate and DefaultTime
                // are not created and stay null until assigned.
                SelectValue = new List<string>();
                Label = string.Empty;
                SubLabel = string.Empty;
                NoticeLabel = string.Empty;
                AnswerInput = string.Empty;
                Unit = string.Empty;
            }

			/// <summary>Id</summary>
            public int Id { get; set; }
			/// <summary>Label</summary>
			public string Label { get; set; }
			/// <summary>SubLabel</summary>
			public string SubLabel { get; set; }
			/// <summary>NoticeLabel</summary>
			public string NoticeLabel { get; set; }
			/// <summary>Type</summary>
			public int Type { get; set; }
			/// <summary>SelectValue</summary>
			public List<string> SelectValue { get; set; }
			/// <summary>MaxLength</summary>
			public int MaxLength { get; set; }
			/// <summary>MinLength</summary>
			public int MinLength { get; set; }
			/// <summary>MaxValue</summary>
			public int MaxValue { get; set; }
			/// <summary>MinValue</summary>
			public int MinValue { get; set; }
			/// <summary>MaxDate</summary>
			public LimitDate MaxDate { get; set; }
			/// <summary>MinDate</summary>
			public LimitDate MinDate { get; set; }
			/// <summary>DefaultDate</summary>
			public DefaultDate DefaultDate { get; set; }
			/// <summary>DefaultTime</summary>
			public DefaultTime DefaultTime { get; set; }
			/// <summary>Unit</summary>
			public string Unit { get; set; }
			/// <summary>Required</summary>
			public bool Required { get; set; }
			/// <summary>Disabled</summary>
			public bool Disabled { get; set; }
			/// <summary>ParentId</summary>
			public int ParentId { get; set; }
			/// <summary>回答欄初期値</summary>
			public string AnswerInput { get; set; }
			/// <summary>TempId</summary>
			public int TempId { get; set; }
        }

		/// <summary>
		/// Year, Month and Day are separate ints; the Add and Before offsets all start at 0.
		/// </summary>
		public class DefaultDate
		{
            /// <summary>
            /// コンストラクタ
            /// </summary>
			public DefaultDate()
            {
                // The date is read once from the local clock when the object is built, so an
                // instance built on the 5th of a month has Day 5 until a later assignment replaces
                // it.
                var date = DateTime.Now;
                Year = date.Year;
                Month = date.Month;
				Day = date.Day;
            }
			/// <summary>Year</summary>
			public int Year { get; set; }
			/// <summary>Month</summary>
			public int Month { get; set; }
			/// <summary>Day</summary>
			public int Day { get; set; }
			/// <summary>AddYears</summary>
			public int AddYears { get; set; }
			/// <summary>AddMonths</summary>
			public int AddMonths { get; set; }
			/// <summary>AddDays</summary>
			public int AddDays { get; set; }
			/// <summary>BeforeYears</summary>
			public int BeforeYears { get; set; }
			/// <summary>BeforeMonth</summary>
			public int BeforeMonth { get; set; }
			/// <summary>BeforeDay</summary>
			public int BeforeDay { get; set; }
		}

		public class DefaultTime
		{
            /// <summary>
            /// コンストラクタ
            /// </summary>
			public DefaultTime()
            {
				// A new instance holds midnight, Hour 0 and Minute 0.
				Hour = 0;
				Minute = 0;
            }
			/// <summary>Hour</summary>
			public int Hour { get; set; }
			/// <summary>Minute</summary>
			public int Minute { get; set; }
		}

        /// <summary>
        /// Has no constructor, so Target starts null and LimitValue 0.
        /// </summary>
        public class LimitDate
        {
            /// <summary>Target</summary>
            public string Target { get; set; }
            /// <summary>LimitValue</summary>
            public int LimitValue { get; set; }
        }
        

		public class InnerLabel
		{
			public InnerLabel()
            {
                // InnerText starts empty rather than null; TargetId starts at 0.
                InnerText = string.Empty;
            }
			/// <summary>TargetId</summary>
			public int TargetId { get; set; }
			/// <summary>InnerText</summary>
			public string InnerText { get; set; }
		}
	}
}
