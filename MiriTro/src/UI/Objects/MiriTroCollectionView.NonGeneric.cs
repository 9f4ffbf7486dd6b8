/*
 * Abstract Grid base that only subclasses can instantiate.
 */
using Xamarin.Forms;

namespace MiriTro.UI.Objects
{
    public abstract class MiriTroCollectionView : Grid
    {
        protected MiriTroCollectionView()
        {
        }
    }
}
