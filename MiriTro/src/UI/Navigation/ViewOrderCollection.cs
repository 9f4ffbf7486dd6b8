/*
 * Collects views into a pending reading order. On Commit, it writes a copy of that list to
 * SemanticOrderView.ViewOrderProperty on the element given to the constructor. Add calls chain.
 * Commit replaces the whole order and leaves an empty pending list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiriTro.Utilities;
using MiriTro.XCT;
using Xamarin.Forms;

namespace MiriTro.UI.Navigation
{
    public class ViewOrderCollection : IViewOrderCollection, IDisposable
    {
        private readonly Disposer _disposer = new Disposer();

        private VisualElement _orderView;
        private List<View> _views = new List<View>();

        public ViewOrderCollection(VisualElement orderView)
        {
            _orderView = orderView;
        }

        public ViewOrderCollection Add(View view)
        {
            if (_orderView == null)
            {
                return this;
            }

            if (view == null)
            {
                return this;
            }

            // Skips the order view itself. Visibility is checked when Add is called, not at
            // Commit, and duplicates are kept.
            if (view == _orderView)
            {
                return this;
            }

            if (!view.IsVisible)
            {
                return this;
            }

            _views.Add(view);
            return this;
        }

        public ViewOrderCollection Add(params View[] collection)
        {
            // The cast selects the IEnumerable overload; a plain View[] argument would bind to
            // this params overload again.
            return Add((IEnumerable<View>)collection);
        }

        public ViewOrderCollection Add(IEnumerable<View> collection)
        {
            if (_orderView == null)
            {
                return this;
            }

            if (collection != null && collection.Any())
            {
                foreach (View item in collection)
                {
                    Add(item);
                }
            }

            return this;
        }

        public void Commit()
        {
            if (_orderView == null)
            {
                return;
            }

            // Copies the pending list so that clearing _views below does not empty the list now
            // stored on the order view.
            List<View> views = new List<View>();
            views.AddRange(_views);
            _orderView.SetValue(SemanticOrderView.ViewOrderProperty, views);
            _views.Clear();
        }

        public void Dispose()
        {
            if (!_disposer.Dispose(this))
            {
                return;
            }

            if (_views != null)
            {
                _views.Clear();
                _views = null;
            }

            if (_orderView != null)
            {
                // Resets the order view to an empty order before dropping the reference.
                _orderView.SetValue(SemanticOrderView.ViewOrderProperty, new View[0]);
                _orderView = null;
            }
        }
    }
}
