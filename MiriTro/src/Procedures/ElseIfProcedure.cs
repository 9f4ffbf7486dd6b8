/*
 * Handles an Else If step by passing the condition to the event context as a lambda, so the
 * context's branch tracking decides what to do with it.
 */
using System.Threading;
using MiriTro.Attributes;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
    [Procedure("Else If")]
    public class ElseIfProcedure : ConditionProcedure
    {
        /// <inheritdoc />
        public override bool Execute(IMiriTroEntity sender, EventContext context, Object_Event_Procedures objectProcedure,
            ProcedureParameters parameters, CancellationToken cancellationToken = default)
        {
            context.PerformElseIf(() => Evaluate(context, objectProcedure, parameters));

            // Returns true whatever the condition yields, because the branch outcome is kept in
            // the context.
            return true;
        }
    }
}
