/*
 * Source and Aspect are bindable; OnPropertyChanged copies their values into private fields and
 * calls SyncProperties, which also runs on IsVisible changes. SyncProperties picks the child for
 * the current source through GetImageControl, creating it if needed, pushes visibility, source and
 * aspect to it, and hides the other child through GetOtherImageControl, which never creates one.
 * Dispose releases the source and both children after OnDisposed.
 */
using FFImageLoading.Forms;
using System;
using System.Runtime.CompilerServices;
using MiriTro.Managers;
using MiriTro.UI;
using MiriTro.Utilities;
using Xamarin.Forms;

namespace MiriTro
{
    /// <summary>
    /// Grid hosting two child images: a Xamarin image for MiriTroImageSource and an FFImageLoading
    /// cached image for any other source. Each child is created on first need and kept; only the
    /// one matching the current source stays visible.
    /// </summary>
    public class Image : Grid, IDisposable
    {
        #region IImageControl

        /// <summary>
        /// Lets SyncProperties treat both child views alike; each class forwards explicitly to its
        /// base class's own Source and Aspect.
        /// </summary>
        private interface IImageControl
        {
            ImageSource Source { get; set; }
            Aspect Aspect { get; set; }
            bool IsVisible { get; set; }
        }

        #endregion


        #region XamarinImage

        private class XamarinImage : Xamarin.Forms.Image, IImageControl
        {
            ImageSource IImageControl.Source
            {
                get => this.Source;
                set => this.Source = value;
            }

            Aspect IImageControl.Aspect
            {
                get => this.Aspect;
                set => this.Aspect = value;
            }
        }

        #endregion


        #region FFImageCachedImage

        private class FFCachedImage : CachedImage, IImageControl
        {
            ImageSource IImageControl.Source
            {
                get => Source;
                set => Source = value;
            }

            Aspect IImageControl.Aspect
            {
                get => Aspect;
                set => Aspect = value;
            }
        }

        #endregion


        #region Constructors

        public Image()
        {
        }

        #endregion


        #region Bindable properties

        public static readonly BindableProperty SourceProperty = BindableProperty.Create(
            nameof(Source),
            typeof(ImageSource),
            typeof(Image),
            defaultValue: Xamarin.Forms.Image.SourceProperty.DefaultValue,
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty AspectProperty = BindableProperty.Create(
            nameof(Aspect),
            typeof(Aspect),
            typeof(Image),
            defaultValue: Xamarin.Forms.Image.AspectProperty.DefaultValue,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// The getter reads the field set in OnPropertyChanged, not GetValue, so it reflects the
        /// last synchronized value.
        /// </summary>
        public Aspect Aspect
        {
            get => _aspect;
            set => SetValue(AspectProperty, value);
        }

        public ImageSource Source
        {
            get => _source;
            set => SetValue(SourceProperty, value);
        }

        private ImageSource _source;
        private Aspect _aspect;

        #endregion


        #region ImageControls

        private XamarinImage _xamarinImage;
        private FFCachedImage _ffCachedImage;

        /// <summary>
        /// Source and Aspect update their fields before SyncProperties so it sees the new value; an
        /// IsVisible change only resyncs.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
            case nameof(Source):        _source = (ImageSource)GetValue(SourceProperty); SyncProperties(); break;
            case nameof(Aspect):        _aspect = (Aspect)GetValue(AspectProperty);      SyncProperties(); break;
            case nameof(IsVisible):     SyncProperties(); break;
            }
        }

        private void SyncProperties()
        {
            // May add a child to the grid when the control needed for this source does not exist
            // yet.
            IImageControl imageControl = this.GetImageControl();
            IImageControl otherImageControl = this.GetOtherImageControl();

            if (imageControl != null)
            {
                if (imageControl.IsVisible != this.IsVisible)
                {
                    imageControl.IsVisible = this.IsVisible;
                }

                // A hidden control is not updated; its source and aspect catch up on the sync that
                // runs when IsVisible turns true.
                if (imageControl.IsVisible)
                {
                    if (imageControl.Source != _source)
                    {
                        imageControl.Source = _source;
                    }
                    if (imageControl.Aspect != _aspect)
                    {
                        imageControl.Aspect = _aspect;
                    }
                }
            }

            // Example: switching from a MiriTroImageSource to a URI source creates the cached
            // image if needed, shows it, and hides the Xamarin image, which keeps its old source.
            if (otherImageControl != null && otherImageControl.IsVisible)
            {
                otherImageControl.IsVisible = false;
            }
        }

        private IImageControl GetImageControl()
        {
            switch (_source)
            {
            // With a null source neither control is returned, so existing children keep their
            // visibility and source unchanged.
            case null:
                return null;
            case MiriTroImageSource _:
                return this.GetXamarinImageControl(create: true);
            default:
                return this.GetFFImageCachedImageControl(create: true);
            }
        }

        private IImageControl GetOtherImageControl()
        {
            switch (_source)
            {
            case null:
                return null;
            case MiriTroImageSource _:
                return this.GetFFImageCachedImageControl(create: false);
            default:
                return this.GetXamarinImageControl(create: false);
            }
        }

        private IImageControl GetXamarinImageControl(bool create)
        {
            if (_xamarinImage == null && create)
            {
                _xamarinImage = this.CreateImageControl<XamarinImage>();
            }

            return _xamarinImage;
        }

        private IImageControl GetFFImageCachedImageControl(bool create)
        {
            if (_ffCachedImage == null && create)
            {
                _ffCachedImage = this.CreateImageControl<FFCachedImage>();
            }

            return _ffCachedImage;
        }

        private T CreateImageControl<T>() where T : View, IImageControl, new()
        {
            T result = new T();
            // Each child is excluded from accessibility and added to the grid once, when first
            // created.
            AccessibilityManager.Accessibility(result).Exclude();

            this.Children.Add(result);

            return result;
        }

        #endregion


        #region Disposing

        private readonly Disposer _disposer = new Disposer();

        public void Dispose()
        {
            if (!_disposer.Dispose(this))
            {
                return;
            }

            // OnDisposed runs before the fields are released, so overrides can still reach the
            // source and children.
            this.OnDisposed();
            
            Helpers.Release(ref _source);
            Helpers.Release(ref _xamarinImage);
            Helpers.Release(ref _ffCachedImage);
        }

        protected virtual void OnDisposed() { }

        #endregion
    }
}
