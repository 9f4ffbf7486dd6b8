/*
 * Closes an If block by calling PerformEndIf on the event context, ending its branch state there,
 * and then always returns true.
 */
using MiriTro.Attributes;

namespace MiriTro.Procedures
{
    [Procedure("End If")]
    public class EndIfProcedure : Procedure
    {
        /// <inheritdoc />
        public override bool Execute(Interfaces.IMiriTroEntity sender, Utilities.EventContext context, ServerModels.Object_Event_Procedures objectProcedure,
            ProcedureParameters parameters, System.Threading.CancellationToken cancellationToken = default)
        {
            context.PerformEndIf();

            return true;
        }
    }
}
