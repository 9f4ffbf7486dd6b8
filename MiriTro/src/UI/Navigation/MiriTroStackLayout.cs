/*
 * Builds a vertical stack of view objects from an ordered array of server object descriptions,
 * routing each description by its type. Context-menu items, grid columns, groupings and tree nodes
 * attach to the most recently placed view object. Everything else goes through the view factory
 * and, unless it is data-only or tagged EventBank, is handed to a row factory for layout. Grid
 * header columns that arrive before any view object wait in a pending list until the next view
 * object is created. Three lists record the created objects for name lookup, for the notification
 * after construction, and for release on disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.UI.Factory;
using MiriTro.UI.Objects;
using MiriTro.Utilities;
using Xamarin.Forms;

namespace MiriTro.UI.Navigation
{
    public class MiriTroStackLayout : StackLayout, IMiriTroLayout
    {
        private IMiriTroPanel _miriTroPanel;
        private List<IMiriTroObject> _miriTroObjects = new List<IMiriTroObject>();
        private List<IMiriTroObject> _eventBankObjects = new List<IMiriTroObject>();
        private List<IMiriTroObject> _columnObjects = new List<IMiriTroObject>();
        /// <summary>
        /// Filled only by grid columns that arrive with no preceding view object; emptied by the
        /// next view object that is not tagged EventBank.
        /// </summary>
        private List<IMiriTroObject> _pendingChildObjects = new List<IMiriTroObject>();
        /// <summary>
        /// Built on the first FindObject call from the three object lists.
        /// </summary>
        private Dictionary<string, IMiriTroObject> _objectByName;
        private readonly Disposer _disposer = new Disposer();

        public MiriTroStackLayout(IMiriTroPanel miriTroPanel, ServerModels.Objects[] objects)
        {
            _miriTroPanel = miriTroPanel;

            Orientation = StackOrientation.Vertical;
            Spacing = 2;

            AddObjects(objects);

            // Runs only after every description has been processed, so each object is already in
            // the lists when it is notified.
            OnPanelCreationFinished();
        }

        private void AddObjects(ServerModels.Objects[] objects)
        {
            using var rowFactory = new MiriTroStackLayoutRowFactory(this);
            // Updated only when ProcessObject returns non-null, that is, for laid-out view
            // objects. For [Grid, GridColumn, GridColumn, Label], both columns attach to the grid
            // and the label then becomes prev.
            IMiriTroViewObject prev = null;
            foreach (ServerModels.Objects obj in objects)
            {
                // A collapsed entry leaves prev unchanged, so child entries that follow it attach
                // to the last visible view object instead.
                if (_miriTroPanel.MiriTroForm.IsCollapsed(obj.Object_Name))
                    continue;
                IMiriTroViewObject current = ProcessObject(obj, prev);
                if (current != null)
                {
                    rowFactory.AddObject(current);
                    prev = current;
                }
            }
        }

        /// <summary>
        /// The first handler that claims the entry wins. A tree node whose preceding object is not
        /// a MiriTroTreeView falls through to the view factory.
        /// </summary>
        private IMiriTroViewObject ProcessObject(ServerModels.Objects obj, IMiriTroViewObject currentMiriTroViewObject)
        {
            if (TryAddContextMenu(obj, currentMiriTroViewObject)) return null;
            if (TryAddGridColumn(obj, currentMiriTroViewObject)) return null;
            if (TryAddGridGrouping(obj, currentMiriTroViewObject)) return null;
            if (TryAddTreeNode(obj, currentMiriTroViewObject)) return null;

            return TryAddViewObject(obj);
        }

        private bool TryAddContextMenu(ServerModels.Objects obj, IMiriTroViewObject currentMiriTroViewObject)
        {
            if (obj.Object_Type_ID != (int)ObjectTypes.ContextMenuItem)
                return false;

            MiriTroContextMenuItem contextMenuItem = new MiriTroContextMenuItem(_miriTroPanel, obj);
            if (currentMiriTroViewObject != null)
            {
                currentMiriTroViewObject.AddChildObject(contextMenuItem);
            }
            else
            {
                // With no preceding view object, the menu item belongs to the panel itself.
                _miriTroPanel.AddContextMenu(contextMenuItem);
            }

            _miriTroObjects.Add(contextMenuItem);
            return true;
        }

        private bool TryAddGridColumn(ServerModels.Objects obj, IMiriTroViewObject currentMiriTroViewObject)
        {
            if (obj.Object_Type_ID != (int)ObjectTypes.GridColumn)
                return false;

            // The column kind depends on position: after a view object it is a MiriTroGridColumn
            // child, and before any view object it is a header column queued for the next one.
            IMiriTroObject column;
            if (currentMiriTroViewObject != null)
            {
                column = new MiriTroGridColumn(_miriTroPanel, obj);
                currentMiriTroViewObject.AddChildObject(column);
            }
            else
            {
                column = new MiriTroGridHeaderColumn(_miriTroPanel, obj);
                _pendingChildObjects.Add(column);
            }
            // Columns of both kinds are kept here so FindObject can reach them, but they are never
            // placed in _miriTroObjects.
            _columnObjects.Add(column);
            return true;
        }

        private bool TryAddGridGrouping(ServerModels.Objects obj, IMiriTroViewObject currentMiriTroViewObject)
        {
            if (obj.Object_Type_ID != (int)ObjectTypes.GridGrouping)
                return false;

            // With no preceding object the grouping is dropped but still reported as handled. A
            // preceding object that is not an MiriTroGrid passes null to the template.
            currentMiriTroViewObject?.AddChildObject(new MiriTroGridGroupingTemplate((currentMiriTroViewObject as MiriTroGrid), obj));
            return true;
        }

        private bool TryAddTreeNode(ServerModels.Objects obj, IMiriTroViewObject currentMiriTroViewObject)
        {
            if (obj.Object_Type_ID != (int)ObjectTypes.TreeNode)
                return false;

            if (!(currentMiriTroViewObject is MiriTroTreeView rootNode))
                return false;

            IMiriTroObject nodeObject = rootNode.AddMiriTroTreeNode(obj);
            _miriTroObjects.Add(nodeObject);
            return true;
        }

        private IMiriTroViewObject TryAddViewObject(ServerModels.Objects obj)
        {
            IMiriTroViewObject miriTroViewObject = MiriTroViewFactory.CreateMiriTroViewObject(_miriTroPanel, obj);
            if (miriTroViewObject == null) return null;

            // EventBank objects get no pending children, are not in _miriTroObjects, are not laid
            // out, and never become prev.
            if (TryAddEventBankObjects(miriTroViewObject))
                return null;

            ApplyPendingChildObjects(miriTroViewObject);
            _miriTroObjects.Add(miriTroViewObject);
            // A data-only object is still recorded and still takes the pending columns, but
            // returning null keeps it out of the rows and out of prev.
            return miriTroViewObject.MiriTroObjectMembers.IsDataOnly ? null : miriTroViewObject;
        }

        private bool TryAddEventBankObjects(IMiriTroObject miriTroObject)
        {
            if (!miriTroObject.ContainTag("EventBank")) return false;

            _eventBankObjects.Add(miriTroObject);
            return true;
        }

        private void ApplyPendingChildObjects(IMiriTroViewObject currentMiriTroViewObject)
        {
            if (!_pendingChildObjects.Any()) return;

            foreach (var childObject in _pendingChildObjects)
            {
                currentMiriTroViewObject.AddChildObject(childObject);
            }
            _pendingChildObjects.Clear();
        }

        private void OnPanelCreationFinished()
        {
            foreach (var miriTroObject in FindObjects())
            {
                miriTroObject.OnPanelCreationFinished();
            }
        }

        public IMiriTroObject FindObject(string name)
        {
            // Names match case-insensitively. For duplicates, the first object in FindObjects
            // order wins, so "Name" in _miriTroObjects beats "NAME" in _columnObjects.
            _objectByName ??= FindObjects()
                .GroupBy(o => o.MiriTroObjectMembers.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(o => o.Key, o => o.First(), StringComparer.OrdinalIgnoreCase);

            bool exists = _objectByName.TryGetValue(name, out IMiriTroObject found);
            // An unknown name yields null.
            return exists ? found : null;
        }

        public IEnumerable<IMiriTroObject> FindObjects()
        {
            // The order here (main objects, then EventBank objects, then columns) decides which
            // duplicate FindObject keeps.
            return _miriTroObjects
                .Concat(_eventBankObjects)
                .Concat(_columnObjects);
        }

        public void Dispose()
        {
            // The release steps run only when _disposer.Dispose returns true.
            if (!_disposer.Dispose(this)) return;

            _miriTroPanel = null;
            Helpers.ReleaseAll(ref _miriTroObjects);
            Helpers.ReleaseAll(ref _eventBankObjects);
            Helpers.ReleaseAll(ref _columnObjects);
            Helpers.Release(ref _objectByName);
            Helpers.Release(ref _pendingChildObjects);
        }
    }
}
