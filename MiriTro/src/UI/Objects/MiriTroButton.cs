/*
 * Builds a themed button from a Grid that layers five rectangles, an image and a label, and sends
 * each tap through one click pipeline. A tap reaches OnTapped, which ignores disabled buttons and
 * then runs PerformClick. PerformClick compares the Handler string to open the barcode scanner,
 * open the camera, or invoke the configured click handler and event, after which Clicked is
 * raised. Setting MiriTroObjectMembers resets text, image, visibility and enabled state, and text
 * or tooltip changes refresh image alignment and the accessible name. Enabling is vetoed while the
 * object is permission read-only, and disabling dims the content and shows the disabled overlay.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.Managers;
using MiriTro.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using ZXing;
using Rectangle = Xamarin.Forms.Shapes.Rectangle;

namespace MiriTro.UI.Objects
{
    /// <summary>
    /// A themed push button drawn from stacked rectangles with an optional image and a label. A tap
    /// runs the handler configured in MiriTroObjectMembers, or opens the camera or barcode scanner
    /// when the handler names one of those.
    /// </summary>
    public class MiriTroButton : MiriTroGesturesContentView, IMiriTroViewObject, IMiriTroObject, IMiriTroEntity
    {

        /// <summary>
        /// Optional owning panel; MiriTroForm is read through it, and it is cleared on dispose.
        /// </summary>
        private IMiriTroPanel _miriTroPanel;
        private MiriTroObjectMembers _miriTroObjectMembers;

        private Label _label;
        private Image _image;

        private Grid _content;

        /// <summary>
        /// Every tap's click work runs through this synchronizer's Execute; it is released on
        /// dispose.
        /// </summary>
        private TaskSynchronizer _tappedSynchronizer = new TaskSynchronizer();
        /// <summary>
        /// Kept here because the label holds only Text; when it is non-blank it takes priority over
        /// Text as the accessible name.
        /// </summary>
        private string _toolTipText;

        public IMiriTroForm MiriTroForm => MiriTroPanel?.MiriTroForm;
        public IMiriTroPanel MiriTroPanel => _miriTroPanel;
        public IMiriTroObject MiriTroObject => this;
        /// <summary>
        /// Buttons carry no save state, so this is always null.
        /// </summary>
        public IMiriTroObjectSaveStatus SaveStatus => null;
        public MiriTroObjectMembers MiriTroObjectMembers
        {
            get
            {
                return _miriTroObjectMembers;
            }
            set
            {
                // Assigning members does more than store them: Init also resets Text to empty,
                // shows the button, clears the image and restores the default enabled value.
                Init(value);
            }
        }

        public ImageSource ImageSource
        {
            get
            {
                return this._image.Source;
            }
            set
            {
                this._image.Source = value;
            }
        }

        public string Text
        {
            get
            {
                return _label.Text;
            }
            set
            {
                // Routed through SetText so the image alignment and the accessible name follow the
                // new text.
                SetText(value);
            }
        }

        public string ToolTipText
        {
            get
            {
                return _toolTipText;
            }
            set
            {
                SetToolTipText(value);
            }
        }

        /// <summary>
        /// The top edge is inset 3 units at the bottom and the bottom edge 3 units at the top, both
        /// rounded, and the unrounded middle is inset 3 units at top and bottom, so together they
        /// draw a face with rounded corners and a top strip in the theme's top-edge color.
        /// </summary>
        private Rectangle _backgroundTopEdge;
        private Rectangle _backgroundBottomEdge;
        private Rectangle _backgroundMiddle;
        /// <summary>
        /// Full-size overlay in the disabled text-box color, hidden while enabled and shown by
        /// OnPropertyChanged when IsEnabled turns false.
        /// </summary>
        private Rectangle _backgroundDisabled;


        public event EventHandler Clicked;

        /// <summary>
        /// The panel may be null, in which case MiriTroForm is null too and click actions receive a
        /// null page.
        /// </summary>
        public MiriTroButton(IMiriTroPanel miriTroPanel = null)
        {
            this._miriTroPanel = miriTroPanel;
            this.SetSinglePressed(new Action<object>(this.OnTapped));
            this._content = new Xamarin.Forms.Grid();
            MiriTroButton miriTroButton1 = this;
            Rectangle rectangle1 = new Rectangle();
            rectangle1.HorizontalOptions = LayoutOptions.FillAndExpand;
            rectangle1.VerticalOptions = LayoutOptions.FillAndExpand;
            rectangle1.Fill = (Brush)ThemeManager.Current.ButtonBackgroundTopEdgeColor;
            rectangle1.RadiusX = 3.0;
            rectangle1.RadiusY = 3.0;
            rectangle1.Margin = new Xamarin.Forms.Thickness(0.0, 0.0, 0.0, 3.0);
            miriTroButton1._backgroundTopEdge = rectangle1;
            MiriTroButton miriTroButton2 = this;
            Rectangle rectangle2 = new Rectangle();
            rectangle2.HorizontalOptions = LayoutOptions.FillAndExpand;
            rectangle2.VerticalOptions = LayoutOptions.FillAndExpand;
            rectangle2.Fill = (Brush)ThemeManager.Current.ButtonBackgroundColor;
            rectangle2.RadiusX = 3.0;
            rectangle2.RadiusY = 3.0;
            rectangle2.Margin = new Xamarin.Forms.Thickness(0.0, 3.0, 0.0, 0.0);
            miriTroButton2._backgroundBottomEdge = rectangle2;
            MiriTroButton miriTroButton3 = this;
            Rectangle rectangle3 = new Rectangle();
            rectangle3.HorizontalOptions = LayoutOptions.FillAndExpand;
            rectangle3.VerticalOptions = LayoutOptions.FillAndExpand;
            rectangle3.Fill = (Brush)ThemeManager.Current.ButtonBackgroundColor;
            rectangle3.Margin = new Xamarin.Forms.Thickness(0.0, 3.0);
            miriTroButton3._backgroundMiddle = rectangle3;
            MiriTroButton miriTroButton4 = this;
            Rectangle rectangle4 = new Rectangle();
            rectangle4.HorizontalOptions = LayoutOptions.FillAndExpand;
            rectangle4.VerticalOptions = LayoutOptions.FillAndExpand;
            rectangle4.Fill = (Brush)ThemeManager.Current.TextBoxDisabledBackgroundColor;
            rectangle4.RadiusX = 3.0;
            rectangle4.RadiusY = 3.0;
            rectangle4.Margin = new Xamarin.Forms.Thickness(0.0);
            rectangle4.IsVisible = false;
            miriTroButton4._backgroundDisabled = rectangle4;
            // Border layer with a 1.5 stroke and no fill set, so the fills beneath stay visible.
            Rectangle rectangle5 = new Rectangle();
            rectangle5.HorizontalOptions = LayoutOptions.FillAndExpand;
            rectangle5.VerticalOptions = LayoutOptions.FillAndExpand;
            rectangle5.Stroke = (Brush)ThemeManager.Current.ButtonBorderColor;
            rectangle5.StrokeThickness = 1.5;
            rectangle5.RadiusX = 3.0;
            rectangle5.RadiusY = 3.0;
            rectangle5.Margin = new Xamarin.Forms.Thickness(0.0);
            Rectangle rectangle6 = rectangle5;
            this._label = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 14.0,
                FontAttributes = FontAttributes.Bold,
                TextColor = ThemeManager.Current.ButtonTextColor,
                Margin = new Xamarin.Forms.Thickness(12.0, 8.0)
            };
            // Starts left-aligned; UpdateImagePlacement centers it whenever there is no text.
            this._image = new Image()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Xamarin.Forms.Thickness(8.0, 8.0)
            };
            this.Content = this._content;
            // Grid children without a row or column overlap, so the add order is the drawing
            // order: edges, middle, disabled overlay, border, then image and label on top.
            this._content.Children.Add(this._backgroundTopEdge);
            this._content.Children.Add(this._backgroundBottomEdge);
            this._content.Children.Add(this._backgroundMiddle);
            this._content.Children.Add(this._backgroundDisabled);
            this._content.Children.Add(rectangle6);
            this._content.Children.Add(this._image);
            this._content.Children.Add(this._label);
            AccessibilityManager.Accessibility(this)?.Set()?.ControlType(AccessibleControlTypes.Button);
            // The label text is still null here, so this first call centers the image.
            this.UpdateImagePlacement();
            this.UpdateAccessibility();
        }
        /// <summary>
        /// Returns without doing anything when the object, its members or the sender is null. The
        /// scanner check runs before the camera check; any other handler invokes the handler and
        /// Click event with the sender as source, inside InvokeUIAction on the sender's form.
        /// </summary>
        public static async Task PerformClick(IMiriTroObject miriTroObject, IMiriTroEntity sender)
        {
            if (miriTroObject == null || miriTroObject.MiriTroObjectMembers == null || sender == null)
                return;
            if (MiriTroButton.IsCameraBarcodeScanner(miriTroObject))
                await MiriTroButton.PerformCameraBarcodeScanner(miriTroObject);
            else
            {
                if (MiriTroButton.IsCamera(miriTroObject))
                    await MiriTroButton.PerformCamera(miriTroObject);
                else
                    await Helpers.InvokeUIAction(sender.MiriTroForm, async () =>
                    {
                        await miriTroObject.MiriTroObjectMembers.InvokeHandlerAndEvent(sender, EventTypes.Click);
                    }, ProgressTypes.Delayed, false, false);
            }
        }

        private async void OnTapped(object sender)
        {
            // Disabled buttons ignore taps even when the gesture still fires.
            if (IsEnabled == false) return;
            await _tappedSynchronizer.Execute(async () =>
            {
                try
                {
                    // Clicked is raised only after the whole click pipeline finishes; if
                    // PerformClick throws, the catch swallows the exception and Clicked is not
                    // raised.
                    await PerformClick(this, this);
                    Clicked?.Invoke(this, EventArgs.Empty);
                }
                catch
                {
                }

            });
        }

        [Obsolete]
        private static bool IsCameraBarcodeScanner(IMiriTroObject sender)
        {
            // Null members or a null Handler become an empty string, so the comparison cannot
            // throw; matching ignores case under the current culture.
            return (sender?.MiriTroObjectMembers?.Handler ?? "")
                .Equals("Open Camera Barcode Scanner", StringComparison.CurrentCultureIgnoreCase);
        }

        [Obsolete]
        private static async Task PerformCameraBarcodeScanner(IMiriTroObject sender)
        {

            await Helpers.InvokeUIAction(sender.MiriTroForm, async () =>
            {
                var barcodeScanner = DependencyService.Get<ICameraBarcodeScannerService>();
                var result = await barcodeScanner.Scan();
                if (result != null)
                {
                    ProcessScannedBarcode(sender, result.Text);
                }
            }, ProgressTypes.Delayed, false, false);

        }


        [Obsolete]
        private static void ProcessScannedBarcode(IMiriTroObject sender, string barcode)
        {
            // The barcode is stored as the context's result, and the ValueChanged event is queued
            // on the main thread rather than awaited.
            using (var context = new EventContext(sender))
            {
                context.Result.Set(barcode);
                Helpers.SafeBeginInvokeOnMainThread(async () =>
                {
                    await Helpers.InvokeUIAction(sender.MiriTroForm, async () =>
                    {
                        await sender.MiriTroObjectMembers.InvokeEvent(sender, context, EventTypes.ValueChanged);

                    }, ProgressTypes.Delayed, true, false);

                }, "Failed to process barcode");
            }
        }




        [Obsolete]
        private static bool IsCamera(IMiriTroObject sender)
        {
            return (sender?.MiriTroObjectMembers?.Handler ?? "")
                .Equals("Open Camera", StringComparison.CurrentCultureIgnoreCase);
        }

        [Obsolete]
        private static async Task PerformCamera(IMiriTroObject sender)
        {
            await Helpers.InvokeUIAction(sender.MiriTroForm, async () =>
            {
                // A null camera result skips ProcessPicture, so no ValueChanged event is raised.
                var cameraResult = await CameraManager.Instance.TakePictureAsync(sender, true, true);
                if (cameraResult != null)
                {
                    await ProcessPicture(sender, cameraResult);
                }
            }, ProgressTypes.Delayed, false, false);

        }


        [Obsolete]
        private static Task ProcessPicture(IMiriTroObject sender, CameraManager.Result cameraResult)
        {
            // Here the main-thread work is awaited, and the context is created, filled and
            // disposed inside it.
            return Helpers.InvokeOnMainThread(async () =>
            {
                await Helpers.InvokeUIAction(sender.MiriTroForm, async () =>
                {
                    using var context = new EventContext(sender);
                    context.Result.Set(cameraResult);
                    await sender.MiriTroObjectMembers.InvokeEvent(sender, context, EventTypes.ValueChanged);

                }, ProgressTypes.Delayed, true, false);

            });
        }


        private void SetText(string value)
        {
            _label.Text = value;
            UpdateImagePlacement();
            UpdateAccessibility();
        }

        private void UpdateImagePlacement()
        {
            // Example: Text "Save" keeps the image at Start beside the label; empty or whitespace
            // text centers it.
            _image.HorizontalOptions = !string.IsNullOrWhiteSpace(this.Text) ? LayoutOptions.Start : LayoutOptions.CenterAndExpand;
        }

        private void Init(MiriTroObjectMembers value)
        {
            this._miriTroObjectMembers = value;
            // Uses the Text setter so image placement and accessibility refresh as well.
            this.Text = "";
            this.IsVisible = true;
            this.ImageSource = null;
            this.IsEnabled = Helpers.DefaultEnabledValue;
        }

        /// <summary>
        /// Each case casts value straight to the expected type, so a value of another type throws;
        /// property types not listed are ignored. Invisible is inverted: true hides the button.
        /// </summary>
        public void SetUIProperty(ObjectPropertyTypes objectPropertyType, object value)
        {
            switch (objectPropertyType)
            {
                case ObjectPropertyTypes.DisplayText:
                    this.Text = (string)value;
                    break;
                case ObjectPropertyTypes.Invisible:
                    this.IsVisible = !(bool)value;
                    break;
                case ObjectPropertyTypes.Image:
                    this.ImageSource = (ImageSource)value;
                    break;
                case ObjectPropertyTypes.Enabled:
                    this.IsEnabled = (bool)value;
                    break;
                case ObjectPropertyTypes.ToolTipText:
                    this.ToolTipText = (string)value;
                    this.UpdateAccessibility();
                    break;
            }
        }


        public void ConsumeData(ConsumeDataContext context, JToken payloadData)
        {
        }

        public JObject GeneratePayloadData()
        {
            return null;
        }

        public void AddChildObject(IMiriTroObject childObject)
        {
        }

        public int? CalcDefaultHeight()
        {
            return new int?(40);
        }

        public void SetFocus()
        {
        }

        public void OnPanelCreationFinished()
        {
        }

        private void SetToolTipText(string value)
        {
            this._toolTipText = value;
            this.UpdateAccessibility();
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(this.IsEnabled))
            {
                // Setting IsEnabled back to false re-enters this method, which then applies the
                // disabled visuals; the early return keeps the enabled visuals from being applied
                // first.
                if (this.IsEnabled && this.IsPermissionReadOnly())
                {
                    this.IsEnabled = false;
                    return;
                }

                if (this._label != null)
                {
                    // Disabled content is dimmed to 25% opacity.
                    this._label.Opacity = this.IsEnabled ? 1.0 : 0.25;
                }

                if (this._image != null)
                {
                    this._image.Opacity = this.IsEnabled ? 1.0 : 0.25;
                }

                this._backgroundDisabled.IsVisible = !this.IsEnabled;
            }
        }


        string IMiriTroObject.PreProcessPropertyValue(ObjectPropertyTypes objectPropertyType, string value)
        {
            return value;
        }

        void IMiriTroObject.OnPropertyChanged(ObjectPropertyTypes objectPropertyType)
        {
        }

        private void UpdateAccessibility()
        {
            // The tooltip wins over Text, and with neither the name is an empty string. Example:
            // tooltip "Send order" and text "Send" give "Send order".
            var name = "";
            if (!string.IsNullOrWhiteSpace(_toolTipText))
            {
                name = _toolTipText;
            }
            else if (!string.IsNullOrWhiteSpace(Text))
            {
                name = Text;
            }
            AccessibilityManager.Accessibility(this)?.Set()?.Name(name);
        }

        /// <summary>
        /// Drops the panel and releases members, visuals and the synchronizer before the base
        /// cleanup runs.
        /// </summary>
        protected override void OnDisposed()
        {
            this._miriTroPanel = null;
            Helpers.Release<MiriTroObjectMembers>(ref this._miriTroObjectMembers);
            Helpers.Release<Label>(ref this._label);
            Helpers.Release<Grid>(ref this._content);
            Helpers.Release<Rectangle>(ref this._backgroundTopEdge);
            Helpers.Release<Rectangle>(ref this._backgroundBottomEdge);
            Helpers.Release<Rectangle>(ref this._backgroundMiddle);
            Helpers.Release<Rectangle>(ref this._backgroundDisabled);
            Helpers.Release<TaskSynchronizer>(ref this._tappedSynchronizer);
            Helpers.Release<Image>(ref this._image);
            base.OnDisposed();


        }

        /// <summary>
        /// Explicit implementation that exposes the view's IsEnabled through IMiriTroObject.
        /// </summary>
        bool IMiriTroObject.IsEnabled => IsEnabled;
    }

}
