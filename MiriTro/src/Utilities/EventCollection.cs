/*
 * Maps event types to the server's event definitions and runs them on request. AddRange registers
 * each definition by its parsed event ID. InvokeEvent looks a definition up, stamps the context's
 * entry point and hands the definition to a new ProcedureManager.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.ServerModels;

namespace MiriTro.Utilities
{
    public class EventCollection
    {
        private readonly Dictionary<EventTypes, Object_Events> _events = new Dictionary<EventTypes, Object_Events>();

        public void AddRange(Object_Events[] object_Events)
        {
            if (object_Events == null)
            {
                return;
            }
            foreach (var @event in object_Events)
            {
                EventTypes eventType = Helpers.ParseEventType(@event.Event_ID);
                if (eventType != EventTypes.Invalid)
                {
                    // Dictionary.Add throws ArgumentException if two definitions parse to the same
                    // event type.
                    _events.Add(eventType, @event);
                }
                else
                {
                    LogManager.Error($"Event Type '{@event.Event_Name}' [{@event.Event_ID}] not supported", true);
                }
            }
        }

        private Object_Events GetObjectEvent(EventTypes eventType)
        {
            return _events.TryGetValue(eventType, out Object_Events objectEvent)
                ? objectEvent : null;
        }

        public async ValueTask InvokeEvent(IMiriTroEntity sender, EventContext context, EventTypes eventType)
        {
            var objectEvent = GetObjectEvent(eventType);
            // An unregistered event type completes without running anything or touching the
            // context.
            if (objectEvent != null)
            {
                // Entry points are only written when none exists, so a context already started by
                // another event keeps its first entry point.
                context.SetEventEntryPoint(eventType);
                await new ProcedureManager().InvokeEvent(sender, context, objectEvent);
            }
        }

        public bool ContainsEvent(EventTypes eventType)
        {
            return _events.ContainsKey(eventType);
        }
    }
}
