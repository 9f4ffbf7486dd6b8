/*
 * Base for a named action run for a sender entity with an event context and resolved arguments.
 */
using System.Threading.Tasks;
using MiriTro.Interfaces;
using MiriTro.Utilities;

namespace MiriTro.Handlers
{
    public abstract class Handler
    {
        public abstract ValueTask Execute(IMiriTroEntity sender, EventContext context, object[] resolvedHandlerArguments);
    }
}
