// Stand-in for the Plugin.Iconize FontAwesome Pro font modules registered by the app (keys "fal-", "fab-", "far-", "fas-").
namespace Plugin.Iconize.Fonts
{
    public class FontAwesomeProLightModule : IconModule
    {
        public FontAwesomeProLightModule() : base("FontAwesome5ProLight", "fal") { }
    }

    public class FontAwesomeProBrandsModule : IconModule
    {
        public FontAwesomeProBrandsModule() : base("FontAwesome5Brands", "fab") { }
    }

    public class FontAwesomeProRegularModule : IconModule
    {
        public FontAwesomeProRegularModule() : base("FontAwesome5ProRegular", "far") { }
    }

    public class FontAwesomeProSolidModule : IconModule
    {
        public FontAwesomeProSolidModule() : base("FontAwesome5ProSolid", "fas") { }
    }
}
