/*
 * Android entry activity that starts every platform plugin and then hands the shared Forms App to
 * LoadApplication. OnCreate caches that App in AppCache and copies the ContentResolver into a
 * static that DeviceInfoDic_Droid reads. It also gives the content view a bottom padding equal to
 * the system bar inset. OnRequestPermissionsResult passes permission answers to three plugin
 * handlers before the base class. OnResume reads a "data" Intent extra as a slash-separated deep
 * link and, while App.reDirectFlg is set, hands it to AppCache.DirectView.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.Graphics;
using AndroidX.Core.View;
using FFImageLoading.Forms.Platform;
using PanCardView.Droid;
using Plugin.CurrentActivity;
using Plugin.Iconize;
using Plugin.InputKit.Platforms.Droid;
using Rg.Plugins.Popup;
using ScreenSize;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps.Android;
using Xamarin.Forms.GoogleMaps.Android.Factories;
using Xamarin.Forms.Platform.Android;

namespace BraneNix.MobileApp.Droid
{
    [Activity(Label = "ハンターゴー", Icon = "@mipmap/ic_launcher",
        Theme = "@style/MainTheme",
        MainLauncher = false,
        NoHistory = false,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Created in OnCreate and given to LoadApplication; OnResume later calls DirectView on the
        /// same instance, so it is null until OnCreate has run.
        /// </summary>
        private App AppCache;

        /// <summary>
        /// Stays null until OnCreate has run, and DeviceInfoDic_Droid passes it to Settings.Secure
        /// to look up the Android ID.
        /// </summary>
        public static ContentResolver myContentResolver;

        protected override void OnCreate(Bundle bundle)
        {
            // These two layout ids are set before base.OnCreate, as the Forms AppCompat template
            // does, and Iconize.Init below reads the same two static values.
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;

            // The current-activity plugin is initialised before base.OnCreate, so plugins that ask
            // for the current activity during start-up already get this one.
            CrossCurrentActivity.Current.Init(this, bundle);
            base.OnCreate(bundle);

            Xamarin.Essentials.Platform.Init(this,bundle);
            Xamarin.Forms.Forms.Init(this, bundle);

            AiForms.Dialogs.Dialogs.Init(this);
            Acr.UserDialogs.UserDialogs.Init(this);
            Rg.Plugins.Popup.Popup.Init(this);
          

            // The caching descriptor factory is passed to the Google Maps init below through this
            // config, so marker bitmaps are built through it.
            var config = new PlatformConfig()
            {
                BitmapDescriptorFactory = new CachingNativeBitmapDescriptorFactory()
            };

            Xamarin.FormsGoogleMaps.Init(this, bundle, config); // initialize for Xamarin.Forms.GoogleMaps
            Xamarin.FormsGoogleMapsBindings.Init(); // initialize Bindings for Xamarin.Forms.GoogleMaps


            Iconize.Init(FormsAppCompatActivity.ToolbarResource, FormsAppCompatActivity.TabLayoutResource);

            //For Xamarin.Forms.Grid
            Plugin.InputKit.Platforms.Droid.Config.Init(this, bundle);

            //For cache the caching
            CachedImageRenderer.Init(true);
            CachedImageRenderer.InitImageViewHandler();

            CardsViewRenderer.Preserve();


            AppCache = new BraneNix.MobileApp.App(new AndroidInitializer());


            int width = (int)(this.Resources.DisplayMetrics.WidthPixels / this.Resources.DisplayMetrics.Density);
            // 端末の縦幅をDPI値に変換して取得(ステータスバー/ナビゲーションバーのサイズ情報は含まない)=>this.Resources.DisplayMetrics.HeightPixels

            int height = (int)(this.Resources.DisplayMetrics.HeightPixels / this.Resources.DisplayMetrics.Density);

            ZXing.Net.Mobile.Forms.Android.Platform.Init();


            // Runs after every plugin Init above, so the App and its pages start with the platform
            // services already set up.
            LoadApplication(AppCache);

            myContentResolver = ContentResolver;

            // The listener goes on the standard content view, and InsetsListener turns the system
            // bar's bottom inset into bottom padding.
            Window.SetDecorFitsSystemWindows(true);
            ViewCompat.SetOnApplyWindowInsetsListener(Window.DecorView.FindViewById(Android.Resource.Id.Content), new InsetsListener());
        }

        /// <summary>
        /// Each plugin that asked for a permission gets the result before the base class.
        /// CurrentActivity is then set back to this activity.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            CrossCurrentActivity.Current.Activity = this;
        }

        /// <summary>
        /// A deep link is read from the "data" string extra. A missing extra, an empty bundle or a
        /// null value ends the method.
        /// </summary>
        protected async override void OnResume()
        {
            base.OnResume();
            Intent intent = this.Intent; //get the Intent of current activity

            if (intent.Extras != null && !intent.Extras.IsEmpty)//Get Intent Parameter
            {
                string param;

                param = intent.Extras.GetString("data");
                if (param == null)
                {
                    return;
                }
                // Only one leading slash is removed, and only when text follows it:
                // "/reguser/token=abc" becomes "reguser/token=abc" and splits into ["reguser",
                // "token=abc"], while a lone "/" is left as it is.
                if (param.StartsWith("/") && param.Length >= 2)
                {
                    param = param.Substring(1);
                }
                var directViewParams = param.Split("/").ToList();

                // Each handled case sets the flag back to false after its DirectView call
                // finishes. A later resume with the same Intent then does nothing, and an unknown
                // first segment leaves the flag set.
                if (App.reDirectFlg)
                {
                    if (directViewParams.Count < 2 || !directViewParams[1].Contains("="))
                    {
                        return;
                    }
                    // The action name is matched in lower case, so "RegUser" and "reguser" are
                    // treated the same.
                    switch (directViewParams.First().ToLower())
                    {
                        case "reguser":
                            // Needs a second segment holding "name=value"; links without one are
                            // ignored above. Only the first pair is passed on.
                            var param1 = directViewParams[1].Split("=");
                            // "token=abc" splits into key "token" and value "abc". With more than
                            // one "=", for example "token=a=b", only the first two pieces "token"
                            // and "a" are used.
                            await AppCache.DirectView(new DirectViewRequest
                            {
                                Action = DirectViewRequest.RequestAction.ConfirmNewUser,
                                ParamList = new Dictionary<string, string>() { { param1[0], param1[1] } }
                            });
                            App.reDirectFlg = false;
                            break;
                        // Password reset link, handled like reguser but sent with the
                        // ResetPassword action.
                        case "pwdreset":
                            var param2 = directViewParams[1].Split("=");
                            await AppCache.DirectView(new DirectViewRequest
                            {
                                Action = DirectViewRequest.RequestAction.ResetPassword,
                                ParamList = new Dictionary<string, string>() { { param2[0], param2[1] } }
                            });
                            App.reDirectFlg = false;
                            break;
                        // E-mail change link, handled like reguser but sent with the ConfirmEmail
                        // action.
                        case "changeemail":
                            var param3 = directViewParams[1].Split("=");
                            await AppCache.DirectView(new DirectViewRequest
                            {
                                Action = DirectViewRequest.RequestAction.ConfirmEmail,
                                ParamList = new Dictionary<string, string>() { { param3[0], param3[1] } }
                            });
                            App.reDirectFlg = false;
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the view's left, top and right padding and sets its bottom padding to the system
        /// bars' bottom inset. The insets are returned unchanged, so they are not consumed.
        /// </summary>
        private class InsetsListener : Java.Lang.Object, IOnApplyWindowInsetsListener
        {
            public WindowInsetsCompat OnApplyWindowInsets(Android.Views.View v, WindowInsetsCompat insets)
            {
                var systemBarInsets = insets.GetInsets(WindowInsetsCompat.Type.SystemBars());
                v.SetPadding(v.PaddingLeft, v.PaddingTop, v.PaddingRight, systemBarInsets.Bottom);
                return insets;
            }
        }
    }
}
