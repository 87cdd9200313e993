// Stand-in for the FFImageLoading.Forms platform renderer: only the start-up calls the Android head makes.
namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        // Nothing to set up: no native image views are made here.
        public static void Init(bool? enableFastRenderer)
        {
        }

        public static void InitImageViewHandler()
        {
        }
    }
}
