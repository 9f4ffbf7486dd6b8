/*
 * Opens a form by name with the current event variables and waits until it closes. Progress is
 * paused on the sender's form while waiting. The closed form's result object is copied into the
 * context.
 */
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Attributes;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.ServerModels;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
    [Procedure("LoadFormByName")]
    public class LoadFormByNameProcedure : AsyncProcedure
    {
        public override async ValueTask<bool> ExecuteAsync(IMiriTroEntity sender, EventContext context,
            Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
        {
            // The form name is read from parameter 1. Parameter 0 is not read here.
            var formName = parameters.GetParam<string>(1);
            var result = await FormManager.Instance.OpenFormByName(formName, initVariables: context.GetVariables());

            // Disposing the handle returned by PauseProgress after the form closes ends the pause.
            using (sender.MiriTroForm.PauseProgress())
            {
                await result.ClosedCompletionSource.Task;
            }

            context.Result.Set(result.ResultObject);

            // A cancelled form makes the step return false. Any other outcome returns true.
            return result.Result != FormResults.Cancelled;
        }
    }
}
