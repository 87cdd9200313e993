// Stand-in for the AiForms CollectionView library (AiForms.Renderers): the cell that item templates of its collection views return; a Forms ViewCell holding one view.
using Xamarin.Forms;

namespace AiForms.Renderers
{
    public class ContentCell : ViewCell
    {
    }
}
