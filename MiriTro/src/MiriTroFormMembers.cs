/*
 * Builds the state of one form from the server FormData: its table name, item identity, new-item
 * settings and the form's own events. The constructor first sets ItemID from the passed string.
 * For a new-item form it then replaces ItemID with the inserted item's ID. Any value that cannot
 * be read becomes the NoItemID sentinel, so the constructor leaves ItemID non-null. Events come
 * from the first Form-type object found in the panels, and InvokeEvent and ContainsEvent forward
 * to that collection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.Utilities;

namespace MiriTro
{
    public class MiriTroFormMembers : IMiriTroEventObject
    {
        public string    Table_Name;
        public DataID    ItemID;
        public bool      IsNewItemForm;
        public string    NewItemForm_FkColumnName;
        public string    NewItemForm_FkColumnID;
        public string    NewItemForm_InsertedItemID;
        public int       FormID;
        public bool      CancelOnClose;

        private readonly Objects _formObject;
        public Objects FormObject => _formObject;

        private readonly EventCollection _events = new EventCollection();

        public MiriTroFormMembers(FormData formData, string itemID)
        {
            // Must be assigned before AssignItemID, which uses it as the table of an integer ID.
            Table_Name      = formData.Forms.Table_Name;

            AssignItemID(itemID);

            FormID                     = formData.Forms.Form_ID;
            IsNewItemForm              = formData.Forms.IsNewItemForm;
            NewItemForm_FkColumnName   = formData.Forms.NewItemForm_FkColumnName;
            NewItemForm_FkColumnID     = formData.Forms.NewItemForm_FkColumnID;
            NewItemForm_InsertedItemID = formData.Forms.NewItemForm_InsertedItemID;
            CancelOnClose              = formData.Forms.Cancel_On_Close;

            // For new-item forms the inserted item's ID replaces whatever AssignItemID produced
            // from the itemID argument, even a valid one.
            if (IsNewItemForm)
            {
                ItemID = DataID.Parse(NewItemForm_InsertedItemID) ?? NoItemID();
            }

            _formObject = GetFormObject(formData);

            // With no Form-type object in any panel, the event collection stays empty.
            if (_formObject != null)
            {
                _events.AddRange(_formObject.Object_Events);
            }

            FormData = formData;
        }


        private void AssignItemID(string itemID)
        {
            // A plain integer such as "42" becomes an ID in this form's own table; any other text
            // goes to DataID.Parse.
            if (int.TryParse(itemID, out int id))
            {
                ItemID = new DataID(table: Table_Name, id: id);
            }
            else
            {
                ItemID = DataID.Parse(itemID);
            }

            if (ItemID == null)
            {
                ItemID = NoItemID();
            }
        }

        /// <summary>
        /// Sentinel used when no ID can be read: an empty table name and ID -10.
        /// </summary>
        private static DataID NoItemID()
        {
            return new DataID()
            {
                Table = "",
                ID    = -10
            };
        }

        private Objects GetFormObject(FormData formData)
        {
            // Scans panels and their objects in order and returns the first Form-type object, or
            // null when none exists.
            foreach (var panel in formData.Forms.Panels)
            {
                foreach (var obj in panel.Objects)
                {
                    if (obj.Object_Type_ID == (int)ObjectTypes.Form)
                    {
                        return obj;
                    }
                }
            }

            return null;
        }

        public FormData FormData { get; private set; }

        public ValueTask InvokeEvent(IMiriTroEntity sender, EventContext context, EventTypes eventType)
        {
            return _events.InvokeEvent(sender, context, eventType);
        }

        public ValueTask InvokeEvent(IMiriTroEntity sender, EventTypes eventType)
        {
            // Builds a fresh EventContext around the sender for callers that have none.
            return InvokeEvent(sender, new EventContext(sender), eventType);
        }

        public bool ContainsEvent(EventTypes eventType)
        {
            return _events.ContainsEvent(eventType);
        }
    }
}
