/*
 * Base class for procedures that finish synchronously. Subclasses implement Execute and return a
 * bool result directly.
 */
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
    public abstract class Procedure : IProcedure
    {
        /// <inheritdoc />
        public abstract bool Execute(IMiriTroEntity sender, EventContext context, Object_Event_Procedures objectProcedure, 
            ProcedureParameters parameters, System.Threading.CancellationToken cancellationToken = default);
    }
}
