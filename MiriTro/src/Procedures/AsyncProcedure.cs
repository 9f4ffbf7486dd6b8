/*
 * Base class for procedures that must await work before finishing. Subclasses implement
 * ExecuteAsync, which reports a bool result through a ValueTask.
 */
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
    public abstract class AsyncProcedure : IProcedure
    {
        /// <inheritdoc />
        public abstract ValueTask<bool> ExecuteAsync(IMiriTroEntity sender, EventContext context, Object_Event_Procedures objectProcedure,
            ProcedureParameters parameters, CancellationToken cancellationToken = default);
    }
}
