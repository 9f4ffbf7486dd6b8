/*
 * Describes one grid column built from a server object. The constructor wraps that object in
 * members and applies its properties, and SetUIProperty fills in the title, text style, spans,
 * merges, format and column type from them. Setting the column type also recomputes the .NET type
 * that cell values are converted to. A grid template later attaches the column to a grid, and
 * GeneratePayloadData then reads the selected row's matching cell to report this column's value.
 * Row layout reads MaxLines and DisableWordWrap, which depend on a server feature flag.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using System.Diagnostics;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.Utilities;
using MiriTro.Managers;

namespace MiriTro.UI.Objects
{
    [DebuggerDisplay("{MiriTroObjectMembers.Name, nq}")]
    public class MiriTroGridColumn : IMiriTroObject, IMiriTroEntity, IMiriTroGridHorizontalDimension
    {
        /// <summary>
        /// This style is handed to each cell's formatting base, so style changes made here are what
        /// the cells of this column are built with.
        /// </summary>
        private TextStyle _textStyle = new TextStyle();
        bool _disableWordWrap;
        ColumnObjectTypes _columnObjectType;
        /// <summary>
        /// Cached result of Accessible; null until the first read.
        /// </summary>
        bool? _accessible;
        /// <summary>
        /// Set from the MaxLength property; MaxLines uses it only when it is positive.
        /// </summary>
        int? _maxLines;
        private readonly Disposer _disposer = new Disposer();
        private static readonly Random _random = new Random();

        public string Title { get; private set; } = "";
        public bool IsVisible { get; set; } = true;
        public int ColSpan { get; set; } = 1;
        public int RowSpan { get; set; } = 1;
        public bool IsEnabled { get; private set; } = true;
        public IMiriTroForm MiriTroForm => MiriTroPanel?.MiriTroForm;

        private IMiriTroPanel _miriTroPanel;
        public IMiriTroPanel MiriTroPanel => _miriTroPanel;

        public IMiriTroObject MiriTroObject => this;

        private MiriTroObjectMembers _miriTroObjectMembers;
        public MiriTroObjectMembers MiriTroObjectMembers { get => _miriTroObjectMembers; set => _miriTroObjectMembers = value; }

        public string Format { get; set; }
        public string ToolTipText { get; private set; }
        public int ColumnDefinitionIndex { get; set; }

        private MiriTroGrid _grid;
        public MiriTroGrid Grid
        {
            get => _grid;
            set => _grid = value;
        }

        public bool IsDataOnly => MiriTroObjectMembers.IsDataOnly;

        public int RowSkip { get; set; }
        public int ColMerge { get; set; }
        public int RowMerge { get; set; }
        public bool IsReadOnly { get; set; }
        public TextStyle Style => _textStyle;
        public IMiriTroObjectSaveStatus SaveStatus => null;
        /// <summary>
        /// When the server does not support GRID_FEATURES_2, word wrap counts as disabled whatever
        /// the property said.
        /// </summary>
        public bool DisableWordWrap => ServerFeaturesManager.GRID_FEATURES_2.Supports() == false ? true : _disableWordWrap;

        /// <summary>
        /// Returns -1 when wrapping is off, the MaxLength value when it is positive, otherwise 20
        /// if the template sets a MaxRowHeight and -1 if not. For example, no MaxLength and
        /// MaxRowHeight 60 gives 20, MaxLength 3 gives 3 whatever the template says, and MaxLength
        /// 0 falls through to the template check.
        /// </summary>
        public int MaxLines(MiriTroGridTemplate template)
        {
            if (DisableWordWrap)
            {
                return -1;
            }

            if (_maxLines > 0)
            {
                return _maxLines.Value;
            }

            return template.MaxRowHeight > 0 ? 20 : -1;
        }

        /// <summary>
        /// Computed once and cached: true unless the Accessible tag, lowercased, equals exclude,
        /// and a missing tag gives true.
        /// </summary>
        public bool Accessible => _accessible ?? (_accessible = MiriTroObjectMembers.GetTagValue("Accessible")?.ToLower() != "exclude").Value;
        /// <summary>
        /// The setter always recomputes ColumnConvertType, so any assignment, even of the same
        /// type, keeps the conversion type in step.
        /// </summary>
        public ColumnObjectTypes ColumnObjectType { get => _columnObjectType; set { _columnObjectType = value; ColumnObjectTypeChanged(); } }
        public Type ColumnConvertType { get; private set; }
        public bool DisplayPlaceholder { get; set; }

        int IMiriTroGridHorizontalDimension.Width => MiriTroObjectMembers.Width;
        HorizontalSizings IMiriTroGridHorizontalDimension.HorizontalSizing => MiriTroObjectMembers.HorizontalSizing;

        public MiriTroGridColumn(IMiriTroPanel miriTroPanel, ServerModels.Objects obj)
        {
            _miriTroPanel = miriTroPanel;

            // In developer mode with grid-cell display on, each column gets a random background at
            // 75% opacity. This runs before server properties are applied, so a server
            // BackgroundColor is then skipped because the style already has one.
            if (SettingsManager.IsDeveloperMode.Value && SettingsManager.DeveloperShowGridCells.Value)
            {
                Style.BackColor = Color.FromRgba(_random.NextDouble(), _random.NextDouble(), _random.NextDouble(), 0.75);
            }

            // Members are built first because IsDataOnly, Accessible and the debugger display all
            // read through them.
            _miriTroObjectMembers = new MiriTroObjectMembers(obj);
            (this as IMiriTroObject).SetObjectProperties(obj.Object_Properties);
        }

        public void ConsumeData(ConsumeDataContext context, JToken payloadData) { }

        /// <summary>
        /// Returns null when the column has no grid or no row is selected. It searches the selected
        /// row's data-only or visible cells, matching this column's own kind. The first cell whose
        /// column has the same object ID supplies Data, while ID and ObjectTypeId come from this
        /// column; no match also gives null.
        /// </summary>
        public JObject GeneratePayloadData()
        {
            if (Grid == null || Grid.SelectedItem == null) return null;
            System.Collections.Generic.IReadOnlyList<MiriTroGridCellData> cells = IsDataOnly ? Grid.SelectedItem.DataOnlyCells : Grid.SelectedItem.Cells;
            for (var i = 0; i < cells.Count; i++)
            {
                if (cells[i].GridColumn.MiriTroObjectMembers.ObjectId == MiriTroObjectMembers.ObjectId)
                {
                    return new JObject { ["Data"] = new JValue(cells[i].Value), ["ID"] = MiriTroObjectMembers.ObjectId, ["ObjectTypeId"] = MiriTroObjectMembers.ObjectTypeId };
                }
            }
            return null;
        }

        public Alignments Alignments => Style.Alignments;

        public void SetUIProperty(ObjectPropertyTypes objectPropertyType, object value)
        {
            switch (objectPropertyType)
            {
                case ObjectPropertyTypes.DisplayText:
                    SetTitle((string)value);
                    break;
                case ObjectPropertyTypes.MaxLength:
                    _maxLines = (int)value;
                    break;
                case ObjectPropertyTypes.ReadOnly:
                    IsReadOnly = (bool)value;
                    break;
                // Style values from server properties only fill gaps, so a value set earlier, for
                // example by formatting tags in the title, is kept.
                case ObjectPropertyTypes.TextAlignment:
                    if (Style.AlignmentsHasValue() == false)
                    {
                        Style.Alignments = (Alignments)value;
                    }
                    break;
                case ObjectPropertyTypes.ForegroundColor:
                    if (Style.ForeColorHasValue() == false)
                    {
                        Style.ForeColor = (Color)value;
                    }
                    break;
                case ObjectPropertyTypes.BackgroundColor:
                    if (Style.BackColorHasValue() == false)
                    {
                        Style.BackColor = (Color)value;
                    }
                    break;
                // Font applies only when the value is a FontInfo; attributes and size are filled
                // in separately, each only if still unset.
                case ObjectPropertyTypes.Font:
                    if (value is FontInfo fontInfo)
                    {
                        if (Style.FontAttributesHasValue() == false)
                        {
                            Style.FontAttributes = fontInfo.Attributes;
                        }

                        if (Style.FontSizeHasValue() == false)
                        {
                            Style.FontSize = fontInfo.Size;
                        }
                    }
                    break;
                case ObjectPropertyTypes.Format:
                    Format = (string)value;
                    break;
                case ObjectPropertyTypes.ToolTipText:
                    ToolTipText = (string)value;
                    break;
                case ObjectPropertyTypes.Tag:
                    break;
                case ObjectPropertyTypes.RowSpan:
                    RowSpan = (int)value;
                    break;
                case ObjectPropertyTypes.ColSpan:
                    ColSpan = (int)value;
                    break;
                case ObjectPropertyTypes.RowSkip:
                    RowSkip = (int)value;
                    break;
                // Disabled hides the column by clearing IsVisible, so a template drops it when the
                // column is added.
                case ObjectPropertyTypes.Disabled:
                    IsVisible = !(bool)value;
                    break;
                // The column type arrives as text and is parsed into the enum, and that assignment
                // also updates the conversion type.
                case ObjectPropertyTypes.ColumnObjectType:
                    ParseColumnObjectType((string)value);
                    break;
                case ObjectPropertyTypes.DisableWordWrap:
                    _disableWordWrap = (bool)value;
                    break;
                case ObjectPropertyTypes.ColMerge:
                    ColMerge = (int)value;
                    break;
                case ObjectPropertyTypes.RowMerge:
                    RowMerge = (int)value;
                    break;
                case ObjectPropertyTypes.DisplayPlaceholder:
                    DisplayPlaceholder = (bool)value;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Stores the raw title. When the title contains a &lt;% formatting tag, it is parsed with
        /// ExtendedFormat, and any padding, font size, font attributes or back colour found there
        /// is copied onto the column style, overwriting values already set.
        /// </summary>
        void SetTitle(string title)
        {
            Title = title;

            if (title?.Contains("<%") == true && title?.Contains("<%") == true)
            {
                var tagFormat = new ExtendedFormat(title);

                if (tagFormat.Style.Padding.HasValue)
                {
                    Style.Padding = tagFormat.Style.Padding;
                }

                if (tagFormat.Style.FontSizeHasValue())
                {
                    Style.FontSize = tagFormat.Style.FontSize;
                }

                if (tagFormat.Style.FontAttributesHasValue())
                {
                    Style.FontAttributes = tagFormat.Style.FontAttributes;
                }

                if (tagFormat.Style.BackColorHasValue())
                {
                    Style.BackColor = tagFormat.Style.BackColor;
                }
            }
        }

        /// <summary>
        /// Maps the column type to the type cell values are converted to: decimal, TimeSpan,
        /// DateTime, double, int, long, short or string. Any other type, including button, check
        /// box and combo box, leaves it null.
        /// </summary>
        void ColumnObjectTypeChanged()
        {
            Type type = null;
            switch (ColumnObjectType)
            {
                case ColumnObjectTypes.Currency:
                case ColumnObjectTypes.Decimal:
                case ColumnObjectTypes.DecimalReadOnly:
                    type = typeof(decimal);
                    break;

                case ColumnObjectTypes.Time:
                    type = typeof(TimeSpan);
                    break;

                case ColumnObjectTypes.DateTime:
                    type = typeof(DateTime);
                    break;

                case ColumnObjectTypes.Double:
                case ColumnObjectTypes.DoubleReadOnly:
                case ColumnObjectTypes.NumericDouble:
                    type = typeof(double);
                    break;

                case ColumnObjectTypes.Integer:
                case ColumnObjectTypes.IntegerReadOnly:
                case ColumnObjectTypes.NumericInteger:
                    type = typeof(int);
                    break;

                case ColumnObjectTypes.Long:
                case ColumnObjectTypes.LongReadOnly:
                    type = typeof(long);
                    break;

                case ColumnObjectTypes.Short:
                case ColumnObjectTypes.ShortReadOnly:
                    type = typeof(short);
                    break;

                case ColumnObjectTypes.MultiLineText:
                case ColumnObjectTypes.String:
                case ColumnObjectTypes.StringReadOnly:
                case ColumnObjectTypes.Text:
                    type = typeof(string);
                    break;

                case ColumnObjectTypes.None:
                case ColumnObjectTypes.Auto:
                case ColumnObjectTypes.Button:
                case ColumnObjectTypes.CheckBox:
                case ColumnObjectTypes.ComboBox:
                default:
                    break;
            }

            ColumnConvertType = type;
        }

        /// <summary>
        /// A failed parse leaves newValue at the enum's zero value, which is still assigned. The
        /// parse is case-sensitive and also accepts numeric text.
        /// </summary>
        void ParseColumnObjectType(string value)
        {
            Enum.TryParse(value, out ColumnObjectTypes newValue);
            ColumnObjectType = newValue;
        }

        int? IMiriTroObject.CalcDefaultHeight() => CalcDefaultHeight();
        /// <summary>
        /// Default height is the style's label height plus 6.
        /// </summary>
        public int CalcDefaultHeight() => Style.CalcLabelHeight() + 6;
        public void OnPanelCreationFinished() { }

        string IMiriTroObject.PreProcessPropertyValue(ObjectPropertyTypes objectPropertyType, string value) => value;
        void IMiriTroObject.OnPropertyChanged(ObjectPropertyTypes objectPropertyType) { }

        public void Dispose()
        {
            if (_disposer.Dispose(this))
            {
                return;
            }

            _miriTroPanel = null;
            Helpers.Release(ref _miriTroObjectMembers);
            Helpers.Release(ref _grid);
            Helpers.Release(ref _textStyle);
        }
    }
}
