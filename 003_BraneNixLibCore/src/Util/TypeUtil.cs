using Newtonsoft.Json;

namespace BraneNix.Lib.Core.Util
{
    public static class TypeUtil
    {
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
