/*
 * Handles an If step by passing its condition to the event context as a lambda, so evaluation is
 * left to the context's branch tracking.
 */
using System.Threading;
using MiriTro.Attributes;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
    [Procedure("If")]
    public class IfProcedure : ConditionProcedure
    {
        /// <inheritdoc />
        public override bool Execute(IMiriTroEntity sender, EventContext context, Object_Event_Procedures objectProcedure,
            ProcedureParameters parameters, CancellationToken cancellationToken = default)
        {
            context.PerformIf(() => Evaluate(context, objectProcedure, parameters));

            // Returns true whatever the condition yields, because the branch outcome is kept in
            // the context.
            return true;
        }
    }
}
