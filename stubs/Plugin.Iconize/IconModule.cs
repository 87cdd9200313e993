// Stand-in for the Plugin.Iconize library: an icon font module (font file and the key prefix of its icons).
namespace Plugin.Iconize
{
    public interface IIconModule
    {
        string FontFamily { get; }

        string Prefix { get; }
    }

    public class IconModule : IIconModule
    {
        public IconModule(string fontFamily, string prefix)
        {
            FontFamily = fontFamily;
            Prefix = prefix;
        }

        public string FontFamily { get; }

        public string Prefix { get; }
    }
}
