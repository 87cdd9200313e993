using BraneNix.Lib.Core;
using Newtonsoft.Json;

namespace BraneNix.Lib.Core.Util
{
    public static class TypeUtil
    {
        /// <summary>
        /// The label of a request's stage; an unknown value gives an empty string.
        /// </summary>
        public static string ParseRequestStatusLabel(BonusRequestStatus Status)
        {
            switch (Status)
            {
                case BonusRequestStatus.FirstWaiting: return "一次承認待ち";
                case BonusRequestStatus.FirstPassed: return "一次承認済み";
                case BonusRequestStatus.FinelWating: return "承認待ち";
                case BonusRequestStatus.FinalPassed: return "承認済み";
                case BonusRequestStatus.PaidUp: return "支払い済";
                case BonusRequestStatus.Return: return "差し戻し";
                case BonusRequestStatus.Cancel: return "棄却";
                default: return "";
            }
        }

        /// <summary>
        /// A separate copy made through JSON, so changing the copy leaves the source as it was.
        /// </summary>
        public static T DeepCopy<T>(T Src)
        {
            if (Src == null)
            {
                return default;
            }
            var settings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(Src, settings), settings);
        }
    }
}
