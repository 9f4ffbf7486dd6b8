/*
 * Wraps a new layout of type T in a transparent, zero-padding SemanticOrderView and makes that
 * view this ContentView's content. Children placed in ContentLayout can then be given an explicit
 * accessibility reading order. ViewOrder is bound to the same SemanticOrderView, and views added
 * to it apply when it is committed.
 */
using System;
using MiriTro.Utilities;
using MiriTro.XCT;
using Xamarin.Forms;

namespace MiriTro.UI.Navigation
{
    public class AccessibilityContainer<T> : ContentView, IDisposable where T : Layout, new()
    {
        private T _contentLayout;
        private SemanticOrderView _semanticOrderView;
        private ViewOrderCollection _viewOrderCollection;

        private readonly Disposer _disposer = new Disposer();

        public T ContentLayout => _contentLayout;

        public ViewOrderCollection ViewOrder => _viewOrderCollection;
        protected bool IsDisposed => _disposer.IsDisposed;

        public AccessibilityContainer()
        {
            _contentLayout = new T();
            _semanticOrderView = new SemanticOrderView
            {
                Content = ContentLayout,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent
            };
            _viewOrderCollection = new ViewOrderCollection(_semanticOrderView);
            Padding = new Thickness(0);
            Margin = new Thickness(0);
            BackgroundColor = Color.Transparent;
            base.Content = _semanticOrderView;
        }

        /// <summary>
        /// Hides the settable ContentView.Content with a read-only property, so code using this
        /// type cannot replace the SemanticOrderView wrapper; add children to ContentLayout
        /// instead.
        /// </summary>
        public new View Content => base.Content;

        public void Dispose()
        {
            if (!_disposer.Dispose(this))
            {
                return;
            }

            // The hook runs before the fields are released, so overrides can still reach
            // ContentLayout and ViewOrder.
            OnDisposed();

            Helpers.Release(ref _contentLayout);
            Helpers.Release(ref _semanticOrderView);
            Helpers.Release(ref _viewOrderCollection);
        }

        protected virtual void OnDisposed()
        {
        }
    }
}
