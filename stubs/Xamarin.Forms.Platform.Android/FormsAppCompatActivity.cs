// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: loads the Forms application and sends it start and resume as the activity lives.
using System;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application application;
        private PagePresenter presenter;
        private int resumes;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>Makes the application current, shows its pages and sends it start.</summary>
        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            presenter?.Detach();
            presenter = new PagePresenter(application);
            presenter.Attach();
            application.SendStart();
        }

        /// <summary>The first resume follows the start; each later one (back from the background) sends resume.</summary>
        protected override void OnResume()
        {
            base.OnResume();
            resumes++;
            if (application != null && resumes > 1)
            {
                application.SendResume();
            }
        }
    }
}
