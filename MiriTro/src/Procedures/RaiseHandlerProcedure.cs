/*
 * Runs a named handler through HandlerManager, passing every parameter after the first as a
 * string. It fails when the name is unknown or the handler reports Error. Any other handler result
 * counts as success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Attributes;
using MiriTro.Enumerations;
using MiriTro.Managers;
using MiriTro.Interfaces;
using MiriTro.UI.Objects;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
	[Procedure("RaiseHandler")]
	internal class RaiseHandlerProcedure : AsyncProcedure
	{
		public override async ValueTask<bool> ExecuteAsync(IMiriTroEntity sender, EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
		{
			HandlerManager hManager = new HandlerManager();
			string handlerName = parameters.GetParam<string>(0, true);

			List<string> handlerParams = new List<string>();

			// Skip(1) drops parameter 0, the handler name; the rest keep their order, so indices
			// 0, 2 and 5 give the handler two arguments, from 2 and 5.
			foreach (var idx in parameters.GetParameterIndices().Skip(1).ToArray())
				handlerParams.Add(parameters.GetParam<string>(idx, false));

			// HasHandler is static and is checked before InvokeHandler, so an unknown name returns
			// false without invoking anything.
			if (!HandlerManager.HasHandler(handlerName))
				return false;

			var result = await hManager.InvokeHandler(sender, context, handlerName, handlerParams.ToArray());

			if (result == HandlerManager.HandlerResults.Error)
				return false;

			return true;
		}
	}
}
