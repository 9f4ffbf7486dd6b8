/*
 * Implements Exit Procedure by doing nothing except return false, the same result that
 * LoadFormByName gives when its form is cancelled.
 */
using MiriTro.Attributes;

namespace MiriTro.Procedures
{
    [Procedure("Exit Procedure")]
    public class ExitProcedureProcedure : Procedure
    {
        /// <inheritdoc />
        public override bool Execute(Interfaces.IMiriTroEntity sender, Utilities.EventContext context, ServerModels.Object_Event_Procedures objectProcedure,
            ProcedureParameters parameters, System.Threading.CancellationToken cancellationToken = default)
        {
            return false;
        }
    }
}
