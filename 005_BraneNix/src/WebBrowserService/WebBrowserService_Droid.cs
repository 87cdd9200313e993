/*
 * Opens a URI in whichever app handles Android's view action, registered as the Forms dependency
 * for IWebBrowserService.
 */
using System;
using WebBrowserService;

[assembly: Xamarin.Forms.Dependency(typeof(WebBrowserService.WebBrowserService_Droid))]

namespace WebBrowserService
{
    public class WebBrowserService_Droid:IWebBrowserService
    {
        [Obsolete]
        public void Open(Uri uri)
        {
            // AbsoluteUri throws for a relative Uri, so callers must pass an absolute one.
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(uri.AbsoluteUri));
            Xamarin.Forms.Forms.Context.StartActivity(intent);
        }
    }
}
