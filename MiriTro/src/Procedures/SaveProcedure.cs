/*
 * Saves the sender's form through FormManager and puts the save outcome into context.Result.
 */
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Attributes;
using MiriTro.Managers;
using MiriTro.Interfaces;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
	[Procedure("Save")]
	public class SaveProcedure : AsyncProcedure
	{
		public override async ValueTask<bool> ExecuteAsync(IMiriTroEntity sender, EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
		{
			// IsBackPressed defaults to false when the context never set it.
			var isBackPressed = context.GetVariable<bool>("IsBackPressed", false);
			var didSave = await FormManager.Instance.SaveForm(sender.MiriTroForm, isBackPressed);

			context.Result.Set(didSave);

			// A failed save still returns true; callers learn the outcome from context.Result.
			return true;
		}
	}
}
