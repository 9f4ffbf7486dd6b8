// Stand-in for the renderer bases of Xamarin.Forms.Platform.Android: a renderer is a plain native
// view group bound to its element; it gets OnElementChanged when bound, OnElementPropertyChanged on
// every property change and OnLayout when the host lays the screen out. Images are loaded into their
// native view by the image handler registered for their source. A renderer attaches the element's
// effects, the platform effects exported for them getting its view as container and its native
// control as control, and detaches them when it is disposed.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Image), typeof(Xamarin.Forms.Platform.Android.ImageRenderer))]
[assembly: Xamarin.Forms.ExportCell(typeof(Xamarin.Forms.Cell), typeof(Xamarin.Forms.Platform.Android.CellRenderer))]
[assembly: Xamarin.Forms.ExportImageSourceHandler(typeof(Xamarin.Forms.StreamImageSource), typeof(Xamarin.Forms.Platform.Android.StreamImagesourceHandler))]

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Binds each Forms element to a native view group. SetElement moves the PropertyChanged and
    /// focus handlers from the old element to the new one and records the renderer on the element,
    /// which turns IsPlatformEnabled on. It then raises OnElementChanged, and only after that makes
    /// the renderer the element's effect control provider, so the native control made in
    /// OnElementChanged already exists when effects get it. The image and picker renderers create
    /// their native control on first binding and refresh it from the element on later property
    /// changes. Cells reach a native view through the cell renderer the registrar finds for them,
    /// and a view cell reuses its view's renderer. Platform.Focused is shared by all renderers; a
    /// new focus request first unfocuses the element that held it.
    /// </summary>
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        AView View { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public static class Platform
    {
        /// <summary>The renderer of an element; having one is what enables the element's platform.</summary>
        public static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (bindable is VisualElement view)
                    view.IsPlatformEnabled = newValue != null;
            });

        internal static readonly BindablePropertyKey IsFocusedPropertyKey = (BindablePropertyKey)typeof(VisualElement)
            .GetField("IsFocusedPropertyKey", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);

        /// <summary>The element whose native view has the input focus.</summary>
        public static VisualElement Focused { get; internal set; }

        public static IVisualElementRenderer GetRenderer(VisualElement element) => (IVisualElementRenderer)element?.GetValue(RendererProperty);

        public static void SetRenderer(VisualElement element, IVisualElementRenderer renderer) => element.SetValue(RendererProperty, renderer);

        /// <summary>The renderer registered for the element's type, or the default one, bound to it.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context) ?? new DefaultRenderer(context);
            renderer.SetElement(element);
            return renderer;
        }
    }

    /// <summary>An effect of the Android platform: the renderer's view is its container, the native control its control.</summary>
    public abstract class PlatformEffect : PlatformEffect<ViewGroup, AView>
    {
    }

    public class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context) : base(context)
        {
        }
    }

    public static class VisualElementExtensions
    {
        public static IVisualElementRenderer GetRenderer(this VisualElement self) => Platform.GetRenderer(self);
    }

    public abstract class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer, IEffectControlProvider where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= ElementPropertyChanged;
                oldElement.FocusChangeRequested -= OnFocusChangeRequested;
                ((IElementController)oldElement).EffectControlProvider = null;
            }
            Element = element;
            if (element != null)
            {
                Platform.SetRenderer(element, this);
                element.PropertyChanged += ElementPropertyChanged;
                element.FocusChangeRequested += OnFocusChangeRequested;
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
            if (element != null)
                ((IElementController)element).EffectControlProvider = this;
        }

        /// <summary>The native control that the renderer wraps, if any.</summary>
        protected virtual AView NativeControl => null;

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(this);
                platformEffect.SetControl(NativeControl);
            }
        }

        private void ElementPropertyChanged(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

        /// <summary>The native view takes or gives up the focus; one view has it at a time.</summary>
        private void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            if (e.Focus && Platform.Focused != Element)
                Platform.Focused?.Unfocus();
            ((IVisualElementController)Element).SetValueFromRenderer(Platform.IsFocusedPropertyKey, e.Focus);
            Platform.Focused = e.Focus ? Element : Platform.Focused == Element ? null : Platform.Focused;
            e.Result = true;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= ElementPropertyChanged;
                Element.FocusChangeRequested -= OnFocusChangeRequested;
                ((IElementController)Element).EffectControlProvider = null;
                Platform.SetRenderer(Element, null);
            }
            base.Dispose(disposing);
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected override AView NativeControl => Control;

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }
    }

    public class ViewRenderer : ViewRenderer<View, AView>
    {
        public ViewRenderer(Context context) : base(context)
        {
        }
    }

    public class ImageRenderer : ViewRenderer<Image, ImageView>
    {
        public ImageRenderer(Context context) : base(context)
        {
        }

        protected override async void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
                SetNativeControl(new ImageView(Context));
            await LoadAsync();
        }

        protected override async void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Image.SourceProperty.PropertyName)
                await LoadAsync();
        }

        private System.Threading.Tasks.Task LoadAsync()
        {
            Control.SetImageDrawable(null);
            var source = Element?.Source;
            var handler = source == null ? null : Registrar.Registered.GetHandlerForObject<IImageViewHandler>(source);
            return handler?.LoadImageAsync(source, Control) ?? System.Threading.Tasks.Task.CompletedTask;
        }
    }

    /// <summary>A picture from a stream is decoded into the image view.</summary>
    public sealed class StreamImagesourceHandler : IImageViewHandler
    {
        public async System.Threading.Tasks.Task LoadImageAsync(ImageSource imagesource, ImageView imageView, System.Threading.CancellationToken cancelationToken = default)
        {
            using var stream = await ((IStreamImageSource)imagesource).GetStreamAsync(cancelationToken);
            using var data = new System.IO.MemoryStream();
            await stream.CopyToAsync(data, cancelationToken);
            if (await global::Android.Graphics.BitmapFactory.DecodeByteArrayAsync(data.ToArray(), 0, (int)data.Length) is { } bitmap)
                imageView.SetImageDrawable(new global::Android.Graphics.Drawables.BitmapDrawable(imageView.Resources, bitmap));
        }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context) : base(context)
        {
        }
    }

    /// <summary>A picker shows its value as the text of a native edit field.</summary>
    public abstract class PickerRendererBase<TElement> : ViewRenderer<TElement, EditText> where TElement : View
    {
        protected PickerRendererBase(Context context) : base(context)
        {
        }

        protected abstract string Text { get; }

        protected override void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(new EditText(Context));
            // Only the text is kept in step with the element; unlike Forms, whose date and time
            // picker renderers open a picker dialog when the field is tapped, no click handling is
            // added here.
            Control.Text = Text;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control != null)
                Control.Text = Text;
        }
    }

    public class DatePickerRenderer : PickerRendererBase<DatePicker>
    {
        public DatePickerRenderer(Context context) : base(context)
        {
        }

        protected override string Text => Element.Date.ToString(Element.Format);
    }

    public class TimePickerRenderer : PickerRendererBase<TimePicker>
    {
        public TimePickerRenderer(Context context) : base(context)
        {
        }

        protected override string Text => DateTime.Today.Add(Element.Time).ToString(Element.Format);
    }

    public class CellRenderer : IRegisterable
    {
        public AView GetCell(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            item.PropertyChanged += OnCellPropertyChanged;
            return GetCellCore(item, convertView, parent, context);
        }

        protected virtual AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context) => convertView ?? new ViewGroup(context);

        protected virtual void OnCellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    /// <summary>A view cell's native view is the one of its view's renderer.</summary>
    public class ViewCellRenderer : CellRenderer
    {
        protected override AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            var view = ((ViewCell)item).View;
            return (Platform.GetRenderer(view) ?? Platform.CreateRendererWithContext(view, context)).View;
        }
    }

    /// <summary>Makes the native view of a list's cell through the cell renderer registered for it.</summary>
    public static class CellFactory
    {
        public static AView GetCell(Cell item, AView convertView, ViewGroup parent, Context context, View view) =>
            Registrar.Registered.GetHandlerForObject<CellRenderer>(item).GetCell(item, convertView, parent, context);
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>
    /// Shows the navigation page's current page under the activity's toolbar, inflated from
    /// FormsAppCompatActivity.ToolbarResource, with the page title in a text view of its own and
    /// the up arrow on pages above the root.
    /// </summary>
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>, AView.IOnClickListener
    {
        private readonly AndroidX.AppCompat.Widget.Toolbar _toolbar;
        private readonly TextView _title;

        public NavigationPageRenderer(Context context) : base(context)
        {
            _toolbar = (AndroidX.AppCompat.Widget.Toolbar)LayoutInflater.Inflate(context, FormsAppCompatActivity.ToolbarResource);
            _title = new TextView(context);
            _toolbar.AddView(_title);
            _toolbar.SetNavigationOnClickListener(this);
            // Only the toolbar is added as a child, and the current page's renderer view is never
            // added, unlike Forms, which hosts each pushed page in a fragment under the toolbar.
            AddView(_toolbar);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                ((INavigationPageController)e.OldElement).PopRequested -= OnPopRequested;
                ((INavigationPageController)e.OldElement).PopToRootRequested -= OnPopRequested;
            }
            if (e.NewElement != null)
            {
                ((INavigationPageController)e.NewElement).PopRequested += OnPopRequested;
                ((INavigationPageController)e.NewElement).PopToRootRequested += OnPopRequested;
            }
            UpdateToolbar();
        }

        /// <summary>The page that leaves the screen disappears before the pop completes.</summary>
        private void OnPopRequested(object sender, Xamarin.Forms.Internals.NavigationRequestedEventArgs e)
        {
            Element.CurrentPage?.SendDisappearing();
            // The pop completes at once with true, whereas Forms' renderer completes this task
            // only after its fragment transition.
            e.Task = System.Threading.Tasks.Task.FromResult(true);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == NavigationPage.CurrentPageProperty.PropertyName)
                UpdateToolbar();
        }

        private void UpdateToolbar() => _title.Text = Element?.CurrentPage?.Title;

        /// <summary>The up arrow pops the current page, as Forms' own renderer does.</summary>
        public async void OnClick(AView v)
        {
            if (Element?.Navigation.NavigationStack.Count > 1)
                await Element.PopAsync();
        }
    }
}
