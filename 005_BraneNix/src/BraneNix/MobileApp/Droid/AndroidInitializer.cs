using Prism;
using Prism.Ioc;

namespace BraneNix.MobileApp.Droid
{
    /// <summary>
    /// Platform init is moving to Android only and called in MainActivity, as we can't inherit from MainActivity as Prims abstract.
    /// </summary>
    public class AndroidInitializer : IPlatformInitializer
    {
        /// <summary>
        /// No Android-only types are registered; shared registrations live in App.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }

}
