/*
 * Handlers are grouped by event name. A single lock guards all the lists. RaiseEvent prunes dead
 * entries and then invokes the rest through reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MiriTro.XCT
{
    /// <summary>
    /// Keeps event handlers by a weak reference to their targets, so subscribing does not keep the
    /// subscriber alive; handlers whose targets were collected are dropped when the event is raised.
    /// </summary>
    public class DelegateWeakEventManager
    {
        readonly Dictionary<string, List<(WeakReference Target, MethodInfo Method)>> eventHandlers = new();

        /// <summary>
        /// Called from an event's add accessor, eventName defaults to the event's name. RaiseEvent
        /// must be given that same name.
        /// </summary>
        public void AddEventHandler(Delegate handler, [CallerMemberName] string eventName = "")
        {
            lock (eventHandlers)
            {
                if (!eventHandlers.TryGetValue(eventName, out var targets))
                    eventHandlers[eventName] = targets = new();
                // For a static method the target is null. The weak reference then never counts as
                // alive.
                targets.Add((new WeakReference(handler.Target), handler.Method));
            }
        }

        public void RemoveEventHandler(Delegate handler, [CallerMemberName] string eventName = "")
        {
            lock (eventHandlers)
            {
                if (eventHandlers.TryGetValue(eventName, out var targets))
                {
                    // This removes only the first entry whose method and live target both match. A
                    // handler added twice needs two removals.
                    var index = targets.FindIndex(t => t.Method == handler.Method && t.Target.Target == handler.Target);
                    if (index >= 0)
                        targets.RemoveAt(index);
                }
            }
        }

        public void RaiseEvent(object sender, object eventArgs, string eventName)
        {
            var toRaise = new List<(object Target, MethodInfo Method)>();
            lock (eventHandlers)
            {
                if (!eventHandlers.TryGetValue(eventName, out var targets))
                    return;
                // Static handlers are kept, because their missing target never makes IsAlive true.
                targets.RemoveAll(t => !t.Method.IsStatic && !t.Target.IsAlive);
                foreach (var (target, method) in targets)
                    toRaise.Add((target.Target, method));
            }

            // Handlers run outside the lock with strong references collected above, so the targets
            // stay alive until they are invoked. Each handler must take the sender and the args.
            // Exceptions come back wrapped in TargetInvocationException.
            foreach (var (target, method) in toRaise)
                method.Invoke(target, new[] { sender, eventArgs });
        }
    }
}
