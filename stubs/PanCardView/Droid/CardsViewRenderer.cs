// Stand-in for the PanCardView Android renderer: only the start-up call the Android head makes.
namespace PanCardView.Droid
{
    public static class CardsViewRenderer
    {
        public static void Preserve()
        {
        }
    }
}
