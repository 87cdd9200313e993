// Stand-in for the Plugin.Iconize library: keeps the registered icon font modules and the platform resource ids.
using System.Collections.Generic;

namespace Plugin.Iconize
{
    public static class Iconize
    {
        public static readonly List<IIconModule> Modules = new List<IIconModule>();

        public static int ToolbarResourceId { get; private set; }

        public static int TabLayoutResourceId { get; private set; }

        public static IconizeBuilder With(IIconModule module) => new IconizeBuilder().With(module);

        // Called by the Android head with its toolbar and tab layout resources.
        public static void Init(int toolbarResourceId, int tabLayoutResourceId)
        {
            ToolbarResourceId = toolbarResourceId;
            TabLayoutResourceId = tabLayoutResourceId;
        }
    }

    // Returned by Iconize.With so that registrations can be chained.
    public sealed class IconizeBuilder
    {
        public IconizeBuilder With(IIconModule module)
        {
            if (!Iconize.Modules.Contains(module))
                Iconize.Modules.Add(module);
            return this;
        }
    }
}
