/*
 * Holds the row layout of a grid: displayed columns, data-only columns, column definitions, an
 * optional row-format column and context menu items, plus row height and text settings from server
 * properties. Columns are fed in through AddGridColumn, where each header column opens a new
 * column definition that the columns after it point to, so the order of calls decides the layout.
 * Auto row height and group footer display are worked out on first read from feature flags,
 * properties and tags, then cached. Subclasses override TableName and IDColumn to read rows from
 * another table.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.ServerModels;
using MiriTro.Utilities;

namespace MiriTro.UI.Objects
{
    public class MiriTroGridTemplate : IMiriTroObject, IMiriTroEntity
    {
        private List<MiriTroGridColumnDefinition> _columnDefinitions = new List<MiriTroGridColumnDefinition>();
        private List<MiriTroGridColumn> _columns = new List<MiriTroGridColumn>();
        private List<MiriTroGridColumn> _dataOnlyColumns = new List<MiriTroGridColumn>();
        /// <summary>
        /// Index of the most recent header column definition; -1 until a header has been added.
        /// </summary>
        private int _lastColumnDefinition = -1;
        private MiriTroContextMenuItemCollection _contextMenuItems = new MiriTroContextMenuItemCollection();
        /// <summary>
        /// Caches for IsAutoRowHeight and ShowGroupFooter; null means not computed yet.
        /// </summary>
        private bool? _isAutoRowHeight;
        private bool? _showGroupFooter;
        public bool IsEnabled { get; private set; } = true;
        public IMiriTroForm MiriTroForm => MiriTroPanel?.MiriTroForm;
        public IMiriTroPanel MiriTroPanel => Grid?.MiriTroPanel;
        public IMiriTroObject MiriTroObject => this;

        private MiriTroGrid _grid;
        public MiriTroGrid Grid => _grid;
        public MiriTroGridColumn RowFormatColumn { get; private set; }
        public List<MiriTroGridColumn> Columns => _columns;
        public List<MiriTroGridColumn> DataOnlyColumns => _dataOnlyColumns;
        public MiriTroContextMenuItemCollection ContextMenuItems => _contextMenuItems;
        public IMiriTroObjectSaveStatus SaveStatus => null;

        private MiriTroObjectMembers _miriTroObjectMembers;
        public MiriTroObjectMembers MiriTroObjectMembers { get => _miriTroObjectMembers; set => _miriTroObjectMembers = value; }

        public int MinRowHeight { get; private set; }
        [Obsolete("Simply there until all MaxRowHeight have been converted to columns MaxLength")]
        public int MaxRowHeight { get; private set; }
        public string DisplayText { get; private set; }
        public string ToolTipText { get; private set; }
        public virtual bool IsReadOnly => false;
        public virtual string TableName => MiriTroPanel?.MiriTroPanelMembers?.Panel?.Table_Name;
        private IReadOnlyList<MiriTroGridColumnDefinition> _readonlyColumnDefinitions;
        public IReadOnlyList<MiriTroGridColumnDefinition> ColumnDefinitions => _readonlyColumnDefinitions;
        public virtual string IDColumn => "GRID_ROW_ID";

        /// <summary>
        /// Computed on first read and then fixed: true only if the server supports GRID_FEATURES_2
        /// and either MinRowHeight is -1 or the object has an AutoRowHeight tag. Read it only after
        /// properties are applied, since later changes to MinRowHeight are not seen.
        /// </summary>
        public bool IsAutoRowHeight
        {
            get
            {
                if (!_isAutoRowHeight.HasValue)
                {
                    bool value = false;
                    if (ServerFeaturesManager.GRID_FEATURES_2.Supports())
                    {
                        if (MinRowHeight == -1)
                        {
                            value = true;
                        }
                        else if (MiriTroObject?.ContainTag("AutoRowHeight") == true)
                        {
                            value = true;
                        }
                    }

                    _isAutoRowHeight = value;
                }

                return _isAutoRowHeight.Value;
            }
        }

        public bool ShowGroupFooter
        {
            get
            {
                if (!_showGroupFooter.HasValue)
                {
                    // Cached after the first read; a missing tag reads as false.
                    _showGroupFooter = MiriTroObject?.ContainTag("ShowGroupFooter");
                }

                return _showGroupFooter.GetValueOrDefault();
            }
        }

        private readonly Disposer _disposer = new Disposer();

        /// <summary>
        /// Uses the grid's own members, so this template shares the grid's server object and its
        /// properties.
        /// </summary>
        public MiriTroGridTemplate(MiriTroGrid grid)
            : this(grid, grid.MiriTroObjectMembers)
        {
        }

        protected MiriTroGridTemplate(MiriTroGrid grid, MiriTroObjectMembers miriTroObjectMembers)
        {
            // The read-only view wraps the live list, so definitions added later show through
            // ColumnDefinitions.
            _readonlyColumnDefinitions = _columnDefinitions.AsReadOnly();
            _grid = grid;
            MiriTroObjectMembers = miriTroObjectMembers;
            (this as IMiriTroObject).SetObjectProperties(miriTroObjectMembers.ObjectServerModels.Object_Properties);
        }

        public void ConsumeData(ConsumeDataContext context, JToken payloadData) { }
        public JObject GeneratePayloadData() => null;

        public void AddContextMenuItem(MiriTroContextMenuItem contextMenuItem) => ContextMenuItems.Add(contextMenuItem);

        /// <summary>
        /// Every column gets the grid reference, including invisible ones, which are then dropped.
        /// Visible data-only columns go to DataOnlyColumns. A header column adds a definition and
        /// becomes the current one, a row-format column replaces RowFormatColumn, and any other
        /// column is appended to Columns with the current definition index. For example, Header A,
        /// X, Y, Header B, Z gives definitions [A, B], with X and Y at index 0 and Z at 1; a column
        /// added before any header gets -1.
        /// </summary>
        public void AddGridColumn(MiriTroGridColumn column)
        {
            column.Grid = Grid;

            if (column.IsVisible == false)
            {
                return;
            }

            if (column.IsDataOnly)
            {
                DataOnlyColumns.Add(column);
            }
            else
            {
                if (column.ColumnObjectType == ColumnObjectTypes.Header)
                {
                    _lastColumnDefinition = _columnDefinitions.Count;
                    _columnDefinitions.Add(new MiriTroGridColumnDefinition() { HorizontalSizing = column.MiriTroObjectMembers.HorizontalSizing, Width = column.MiriTroObjectMembers.Width });
                }
                else if (column.ColumnObjectType == ColumnObjectTypes.RowFormat)
                {
                    RowFormatColumn = column;
                }
                else
                {
                    column.ColumnDefinitionIndex = _lastColumnDefinition;
                    Columns.Add(column);
                }
            }
        }

        /// <summary>
        /// Handles only row heights, display text and tooltip, and ignores other properties;
        /// subclasses handle their own after calling this.
        /// </summary>
        public virtual void SetUIProperty(ObjectPropertyTypes objectPropertyType, object value)
        {
            switch (objectPropertyType)
            {
                case ObjectPropertyTypes.MinRowHeight:
                    MinRowHeight = (int)value;
                    break;
                case ObjectPropertyTypes.MaxRowHeight:
                    MaxRowHeight = (int)value;
                    break;
                case ObjectPropertyTypes.DisplayText:
                    DisplayText = (string)value;
                    break;
                case ObjectPropertyTypes.ToolTipText:
                    ToolTipText = (string)value;
                    break;
            }
        }

        public int? CalcDefaultHeight() => null;
        public void OnPanelCreationFinished() { }

        string IMiriTroObject.PreProcessPropertyValue(ObjectPropertyTypes objectPropertyType, string value) => value;
        void IMiriTroObject.OnPropertyChanged(ObjectPropertyTypes objectPropertyType) { }

        public void Dispose()
        {
            if (_disposer.Dispose(this) == false)
            {
                return;
            }

            Helpers.Release(ref _grid);
            Helpers.Release(ref _miriTroObjectMembers);
            Helpers.Release(ref _columnDefinitions);
            Helpers.Release(ref _readonlyColumnDefinitions);
            Helpers.ReleaseAll(ref _columns);
            Helpers.ReleaseAll(ref _dataOnlyColumns);
            Helpers.ReleaseAll(ref _contextMenuItems);
        }
    }
}
