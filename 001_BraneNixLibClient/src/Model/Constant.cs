using System.Collections.Generic;

namespace BraneNix.Lib.Client.Model
{
    /// <summary>
    /// The labels the screens show for each coded value, keyed by the value's number. Where a
    /// picker skips the first entry, that entry is the "not set" one.
    /// </summary>
    public static class Constant
    {
        public static readonly Dictionary<int, string> ActionTypeLabel = new Dictionary<int, string>
        {
            { 0, "未設定" }, { 1, "巡回" }, { 2, "捕獲" }, { 3, "目撃" }, { 4, "わな登録" }, { 5, "わな設置" }, { 6, "わな見回り" },
        };

        public static readonly Dictionary<int, string> AnimalTypeLabel = new Dictionary<int, string>
        {
            { 0, "不明" }, { 1, "イノシシ" }, { 2, "ニホンジカ" }, { 3, "ツキノワグマ" }, { 4, "ヒグマ" }, { 5, "ニホンザル" },
            { 6, "タヌキ" }, { 7, "キツネ" }, { 8, "アライグマ" }, { 9, "ハクビシン" }, { 10, "アナグマ" }, { 11, "カラス" }, { 1000, "その他" },
        };

        public static readonly Dictionary<int, string> CatchDisposalLabel = new Dictionary<int, string>
        {
            { 0, "不明" }, { 1, "埋設" }, { 2, "焼却" }, { 4, "自家消費" }, { 8, "食肉処理加工施設" }, { 999, "その他" }, { 2000, "未設定" },
        };

        /// <summary>
        /// CatchIntent is a set of flags; the pickers take an entry by its index, so every number
        /// up to the largest flag has its entry.
        /// </summary>
        public static readonly Dictionary<int, string> CatchIntentLabel = new Dictionary<int, string>
        {
            { 0, "未設定" }, { 1, "狩猟" }, { 2, "有害鳥獣捕獲" }, { 3, "狩猟・有害鳥獣捕獲" }, { 4, "個体数調整" },
        };

        public static readonly Dictionary<int, string> GunTypeLabel = new Dictionary<int, string>
        {
            { 1, "銃" },
        };

        public static readonly Dictionary<int, string> TrapTypeLabel = new Dictionary<int, string>
        {
            { 0, "未設定" }, { 2000, "わな" }, { 1, "くくりわな" }, { 2, "箱わな" }, { 3, "箱落としわな" }, { 4, "囲いわな" }, { 9, "その他のわな" },
        };

        public static readonly Dictionary<int, string> TrapStatusTypeLabel = new Dictionary<int, string>
        {
            { 2000, "未設定" }, { 1, "異常なし" }, { 2, "痕跡あり" }, { 3, "空はじき" }, { 4, "餌なし" }, { 5, "捕獲" }, { 6, "その他" },
        };

        /// <summary>
        /// Whether a trap is still set (TrapStatus), as the trap lists filter it.
        /// </summary>
        public static readonly Dictionary<int, string> TrapStatusLabel = new Dictionary<int, string>
        {
            { 0, "未設定" }, { 1, "設置中" }, { 2, "撤去済み" },
        };

        public static readonly Dictionary<int, string> WeatherLabel = new Dictionary<int, string>
        {
            { 1, "晴れ" }, { 2, "曇り" }, { 4, "霧" }, { 8, "雨" }, { 16, "雪" }, { 16384, "その他" },
        };

        public static readonly Dictionary<int, string> RequestStatusLabel = new Dictionary<int, string>
        {
            { 0, "すべて" }, { 1, "一次承認待ち" }, { 2, "一次承認済み" }, { 4, "承認待ち" }, { 8, "承認済み" }, { 16, "支払い済" }, { 64, "差し戻し" }, { 128, "棄却" },
        };

        /// <summary>
        /// How the diary list groups its entries: by day, month or year.
        /// </summary>
        public static readonly Dictionary<int, string> TimeSplitSpanLabel = new Dictionary<int, string>
        {
            { 1, "日" }, { 2, "月" }, { 3, "年" },
        };
    }
}
