// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init: sets up Xamarin.Forms on the host (platform services, device, system resources, dependencies, dialogs).
using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>The activity given to Init.</summary>
        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static global::Android.Content.Context Context { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
#pragma warning disable CS0618
            Context = activity;
#pragma warning restore CS0618
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();

            // Renderers, effects and the [assembly: Dependency] implementations of the loaded
            // assemblies (DependencyService scans them once), then those of the activity's
            // assembly and of Forms' XAML assembly (its resource loader) in case the scan ran
            // before they were loaded.
            Registrar.RegisterAll(Type.EmptyTypes);
            MethodInfo register = typeof(DependencyService).GetMethods()
                .Single(m => m.Name == nameof(DependencyService.Register) && m.GetGenericArguments().Length == 1);
            foreach (CustomAttributeData dependency in new[] { activity.GetType().Assembly, typeof(Xamarin.Forms.Xaml.Extensions).Assembly }
                .SelectMany(a => a.GetCustomAttributesData())
                .Where(a => a.AttributeType == typeof(DependencyAttribute)))
            {
                register.MakeGenericMethod((Type)dependency.ConstructorArguments[0].Value).Invoke(null, null);
            }

            Dialogs.Subscribe();
            IsInitialized = true;
        }
    }
}
