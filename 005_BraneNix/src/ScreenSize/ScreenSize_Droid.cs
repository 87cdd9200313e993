/*
 * Returns the screen size in density-independent units, with the status bar height taken off the
 * height. If the status_bar_height dimension is not found, the method returns 0 by 0.
 */
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(ScreenSize.ScreenSize_Droid))]


namespace ScreenSize
{
    /// <summary>
    /// 現在の端末画面サイズを計算するクラス
    /// </summary>
    public class ScreenSize_Droid : IScreenSize
    {
        /// <summary>
        /// 端末画面のサイズを取得します
        /// </summary>
        /// <returns></returns>
        public Size GetScreenSize()
        {
            double barHeight = 0;
            double screenHeight = 0;
            double screenWidth = 0;

            var res = Android.App.Application.Context.Resources;
            var metrics = res.DisplayMetrics;
            var resourceId = res.GetIdentifier("status_bar_height", "dimen", "android");
            if (resourceId > 0)
            {
                // Pixels are divided by density: a 1080×2340 px screen at density 3.0 with a 72 px
                // status bar gives bar 24, height 780 - 24 = 756 and width 360.
                barHeight = res.GetDimensionPixelSize(resourceId) / metrics.Density;

                screenHeight = (metrics.HeightPixels / metrics.Density) - barHeight;

                screenWidth = metrics.WidthPixels / metrics.Density;
            }
            return new Size(screenWidth, screenHeight);
        }
    }
}
