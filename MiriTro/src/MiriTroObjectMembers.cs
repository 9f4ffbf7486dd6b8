/*
 * Holds the layout, binding and handler settings of one form object, together with that object's
 * events, seeded from its server Objects model. The constructor copies identity fields and
 * permission and starts the rest at neutral defaults; callers set those later through the public
 * setters. Behaviour is fired either through InvokeEvent alone or through InvokeHandlerAndEvent.
 * In the second path a named handler from HandlerManager runs first and can stop the event. Tags
 * drive simple flags such as IsDataOnly and are read through ContainTag and GetTagValue.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.ServerModels;
using MiriTro.Utilities;

namespace MiriTro
{
    public class MiriTroObjectMembers : IMiriTroEventObject
    {
        public int                             PanelID           { get; set; }
        public string                          Name              { get; set; }
        public Dictionary<string, string>      Tags              { get; set; }
        public int                             ObjectId          { get; set; }
        public int                             ObjectTypeId      { get; set; }
        public bool                            Bound             { get; set; }
        public bool                            NewLine           { get; set; }
        public string                          TableName         { get; set; }
        public string                          DisplayFieldName  { get; set; }
        public string                          fkFieldName       { get; set; }
        public bool                            NewSection        { get; set; }
        public int                             Width             { get; set; }
        public int?                            Height            { get; set; }
        public bool                            DoNotSave         { get; set; }
        public bool                            SetFocus          { get; set; }
        public bool                            NotInGroupBox     { get; set; }
        public string                          Handler           { get; set; }
        public string                          HandlerArguments  { get; set; }
        public string                          HandlerArguments2 { get; set; }
        public VerticalSizings                 VerticalSizing    { get; set; }
        public HorizontalSizings               HorizontalSizing  { get; set; }
        public DataTypes                       DataType          { get; set; }
        /// <summary>
        /// Private setter: taken only from the server model in the constructor.
        /// </summary>
        public ObjectPermissions?              Permission { get; private set; }
        public Objects             ObjectServerModels { get; private set; }

        private readonly EventCollection _events = new EventCollection();
        /// <summary>
        /// Cache for IsDataOnly; null until the property is first read.
        /// </summary>
        private          bool?           _dataOnly;

        public MiriTroObjectMembers(Objects obj)
        {
            ObjectServerModels = obj;

            PanelID           = obj.Panel_ID;
            Name              = obj.Object_Name;
            ObjectId          = obj.Object_ID;
            ObjectTypeId      = obj.Object_Type_ID;
            // Starts as an empty dictionary, so tag lookups work before any tag is added.
            Tags              = new Dictionary<string, string>();
            Bound             = false;
            NewLine           = false;
            TableName         = "";
            DisplayFieldName  = "";
            fkFieldName       = "";
            Width             = 0;
            DoNotSave         = false;
            SetFocus          = false;
            VerticalSizing    = VerticalSizings.AutoStretch;
            HorizontalSizing  = HorizontalSizings.AutoStretch;
            Permission        = obj.Permission;
            NotInGroupBox     = false;

            // The object's server-defined events are the only source of this collection.
            _events.AddRange(obj.Object_Events);
        }

        /// <summary>
        /// Runs the named Handler with HandlerArguments and HandlerArguments2 as a two-element
        /// array, either of which may be null. The call runs inside a context that is disposed when
        /// the handler finishes.
        /// </summary>
        private async ValueTask<HandlerManager.HandlerResults> InvokeHandler(IMiriTroEntity sender)
        {
            using (var context = new EventContext(sender))
            {
                // A new HandlerManager is created for every call.
                var handlerManager = new HandlerManager();
                return await handlerManager.InvokeHandler(sender, context, Handler, new string[]
                {
                    HandlerArguments,
                    HandlerArguments2
                });
            }
        }

        public ValueTask InvokeEvent(IMiriTroEntity sender, EventContext context, EventTypes eventType)
        {
            return _events.InvokeEvent(sender, context, eventType);
        }

        public async ValueTask InvokeEvent(IMiriTroEntity sender, EventTypes eventType)
        {
            // The context is disposed once the event has completed.
            using (var context = new EventContext(sender))
            {
                await InvokeEvent(sender, context, eventType);
            }
        }

        /// <summary>
        /// A registered handler runs first. The event runs only if the handler returns Done.
        /// </summary>
        public async ValueTask InvokeHandlerAndEvent(IMiriTroEntity sender, EventTypes eventType)
        {
            // Without a registered handler the event fires directly.
            if (HandlerManager.HasHandler(Handler))
            {
                var handlerResult = await InvokeHandler(sender);

                if (handlerResult != HandlerManager.HandlerResults.Done)
                    return;
            }

            await InvokeEvent(sender, eventType);
        }

        public bool ContainsEvent(EventTypes eventType)
        {
            return _events.ContainsEvent(eventType);
        }

        public bool ContainTag(string tag)
        {
            // A null Tags dictionary counts as having no tags, so this returns false instead of
            // throwing; a null tag still throws ArgumentNullException from the dictionary.
            return Tags?.ContainsKey(tag) ?? false;
        }

        /// <summary>
        /// Looks up the DataOnly tag once and keeps the result, so changing Tags afterward does not
        /// change this value.
        /// </summary>
        public bool IsDataOnly => _dataOnly ?? (_dataOnly = ContainTag("DataOnly")).Value;

        public string GetTagValue(string tag)
        {
            string result = null;
            // Returns string.Empty when Tags is null or the tag is missing; a tag stored with a
            // null value still comes back as null.
            if (!(Tags?.TryGetValue(tag, out result) ?? false))
                return string.Empty;

            return result;
        }
    }
}
