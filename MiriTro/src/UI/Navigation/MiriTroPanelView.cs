/*
 * Builds the view for one panel of a form from the panel definition at the given index in the
 * form's data, laying its objects out in a stack layout. The constructor picks a default focus
 * text box: the first text box whose members have SetFocus set. Activate registers the barcode
 * scanner for the form again and, when the setting allows, focuses that text box once. Scanned
 * barcodes are written into that text box and completed. GetVariables goes through the WHERE, FROM
 * and SQL properties of the panel definition to collect placeholder variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Context = MiriTro.Utilities.Context;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.ServerModels;
using MiriTro.Utilities;
using Newtonsoft.Json.Linq;
using MiriTro.UI.Objects;


namespace MiriTro.UI.Navigation
{
    public class MiriTroPanelView : ContentView, IMiriTroPanel
    {
        public IMiriTroForm MiriTroForm => _miriTroForm;
        public IMiriTroPanel MiriTroPanel => this;
        public IMiriTroObject MiriTroObject => null;
        public MiriTroPanelMembers MiriTroPanelMembers => _miriTroPanelMembers;
        public IEnumerable<MiriTroContextMenuItem> ContextMenuItems => _contextMenuItems;
        /// <summary>
        /// Set from a payload's RowCount in ConsumeData and reset to null at the start of each
        /// call.
        /// </summary>
        public int? RowCount { get; set; }
        public IMiriTroTextBox DefaultFocusTextBox { get; private set; }
        public int PanelIndex => _panelIndex;
        public bool RequireLoading { get; set; } = true;

        private IMiriTroForm _miriTroForm;
        private MiriTroPanelMembers _miriTroPanelMembers;
        private MiriTroStackLayout _layout;
        private List<MiriTroContextMenuItem> _contextMenuItems;
        /// <summary>
        /// Set when the queued focus action starts running; later activations then skip auto-focus.
        /// </summary>
        private bool _autoFocused;
        private readonly int _panelIndex;

        private readonly Disposer _disposer = new Disposer();

        /// <summary>
        /// panelIndex selects the panel definition from the form data, and the same definition
        /// feeds both the members object and the layout.
        /// </summary>
        public MiriTroPanelView(IMiriTroForm miriTroForm, int panelIndex)
        {
            var panel = miriTroForm.MiriTroFormMembers.FormData.Forms.Panels[panelIndex];

            _panelIndex = panelIndex;
            _miriTroForm = miriTroForm;
            _miriTroPanelMembers = new MiriTroPanelMembers(panel);
            _layout = new MiriTroStackLayout(this, panel.Objects);
            Content = _layout;

            // Runs after the layout is built because the search goes through the layout's objects.
            DefaultFocusTextBox = GetCurrentTabDefaultFocusTextBox();
        }

        public IMiriTroObject FindObject(string name)
        {
            return _layout?.FindObject(name);
        }

        public IEnumerable<IMiriTroObject> FindObjects()
        {
            // Never null: without a layout the result is an empty sequence.
            return _layout?.FindObjects() ?? Enumerable.Empty<IMiriTroObject>();
        }

        public View ToView()
        {
            return this;
        }

        public bool ContainsScrollableView()
        {
            return FindObjects()?.OfType<IMiriTroScrollableView>().Any() == true;
        }

        /// <summary>
        /// The list is created on the first add, so ContextMenuItems stays null until then.
        /// </summary>
        public void AddContextMenu(MiriTroContextMenuItem contextMenuItem)
        {
            if (_contextMenuItems == null)
            {
                _contextMenuItems = new List<MiriTroContextMenuItem>();
            }

            _contextMenuItems.Add(contextMenuItem);
        }

        /// <summary>
        /// RowCount is cleared first so a payload without it leaves null and not an old count.
        /// Example: a payload with RowCount 12 sets 12, while an empty or null payload leaves null.
        /// </summary>
        public void ConsumeData(Context context, JToken payloadData)
        {
            RowCount = default;

            if (payloadData == null) return;

            if (payloadData["RowCount"] != null)
            {
                RowCount = payloadData.Value<int>("RowCount");
            }
        }

        /// <summary>
        /// Returns the first text box, in the order FindObjects gives, whose SetFocus flag is true,
        /// or null if there is none.
        /// </summary>
        private IMiriTroTextBox GetCurrentTabDefaultFocusTextBox()
        {
            var miriTroObjects = FindObjects();

            if (miriTroObjects != null)
            {
                foreach (var miriTroObject in miriTroObjects)
                {
                    if (miriTroObject is IMiriTroTextBox)
                    {
                        if (miriTroObject.MiriTroObjectMembers?.SetFocus == true)
                        {
                            return miriTroObject as IMiriTroTextBox;
                        }
                    }
                }
            }

            return null;
        }

        public void Activate()
        {
            InitBarcode();
            InitAutoFocus();
        }

        /// <summary>
        /// The form's earlier registration is removed first, and a new one is made only when there
        /// is a default text box to receive scans.
        /// </summary>
        private void InitBarcode()
        {
            var barcodeScannerService = DependencyService.Get<IBarcodeScannerService>();
            if(barcodeScannerService == null) return;

            barcodeScannerService.Deactivate(MiriTroForm);

            if(DefaultFocusTextBox == null) return;

            barcodeScannerService?.Activate(MiriTroForm, OnBarcodeScanned);
        }

        private void InitAutoFocus()
        {
            if(!SettingsManager.AutoFocus.Value) return;
            if (_autoFocused) return;
            if(DefaultFocusTextBox == null) return;

            // The focus call runs on the main thread after a 100 ms delay.
            Helpers.SafeBeginInvokeOnMainThread(async () =>
            {
                _autoFocused = true;
                await Task.Delay(100);

                DefaultFocusTextBox.SetFocus();
            });
        }

        /// <summary>
        /// Fills the default text box and raises its completed event, as if the code had been typed
        /// and confirmed.
        /// </summary>
        private void OnBarcodeScanned(string barcode)
        {
            if(DefaultFocusTextBox == null) return;

            DefaultFocusTextBox.Text = barcode;
            DefaultFocusTextBox.RaiseCompleted();
        }

        /// <summary>
        /// Only WHERE, FROM and SQL property values are passed to PlaceholderManager.Extract, all
        /// with one shared context; the string variables of that context are returned.
        /// </summary>
        public Dictionary<string, string> GetVariables(Context context)
        {
            var extractContext = new ExtractVariableContext(this, context);
            var panel = MiriTroPanelMembers.Panel;

            foreach (var panelObject in panel.Objects)
            {
                foreach (var prop in panelObject.Object_Properties)
                {
                    // Property_Type_ID is cast straight to the enum; any other value falls to
                    // default and is skipped.
                    var propType = (ObjectPropertyTypes) prop.Property_Type_ID;
                    switch (propType)
                    {
                        case ObjectPropertyTypes.WHERE:
                        case ObjectPropertyTypes.FROM:
                        case ObjectPropertyTypes.SQL:
                            PlaceholderManager.Extract(this, extractContext, prop.Property_Value);
                            break;

                        default:
                            continue;
                    }
                }
            }

            return extractContext.GetStringVariables();
        }

        public void Dispose()
        {
            if (!_disposer.Dispose(this)) return;

            Helpers.Release(ref _miriTroForm);
            Helpers.Release(ref _miriTroPanelMembers);
            Helpers.Release(ref _layout);
            Helpers.ReleaseAll(ref _contextMenuItems);
        }
    }
}
