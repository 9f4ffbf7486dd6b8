/*
 * Fires an event on another object of the form and tracks its outcome in a short-lived child
 * context. The target object is found by name from parameter 0, and the event type is parsed from
 * parameter 1. A new EventContext is built from the sender and the caller's context, and it is
 * disposed once the event finishes.
 */
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Attributes;
using MiriTro.Enumerations;
using System;
using MiriTro.ServerModels;
using MiriTro.Interfaces;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
	[Procedure("RaiseEvent")]
	internal class RaiseEventProcedure : AsyncProcedure
	{
		public override async ValueTask<bool> ExecuteAsync(IMiriTroEntity sender, EventContext context, Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
		{
			string objectName = parameters.GetParam<string>(0, true);
			string eventType = parameters.GetParam<string>(1, true);

			var obj = Helpers.FindEventObject(sender, objectName);
			var type = Helpers.ParseEventType(eventType);
			// The child context is disposed in the finally block, so it is released even when the
			// object is missing or InvokeEvent throws.
			var subContext = new EventContext(sender, context);
			try
			{
				if (obj != null)
					await obj.InvokeEvent(sender, subContext, type);

				// A missing object is not an error: the procedure still reports success.
				return true;
			}
			finally
			{
				subContext?.Dispose();
			}
		}
	}
}
