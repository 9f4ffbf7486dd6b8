/*
 * Adds one view, several views or an enumerable of views; each overload returns the collection so
 * calls can chain.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace MiriTro.UI.Navigation
{
    public interface IViewOrderCollection
    {
        ViewOrderCollection Add(View view);
        ViewOrderCollection Add(params View[] collection);
        ViewOrderCollection Add(IEnumerable<View> collection);
    }
}
