/*
 * Raises an event of a given type for a sender, either with an explicit EventContext or through an
 * overload that takes none.
 */
using System.Threading.Tasks;
using MiriTro.Enumerations;
using MiriTro.Utilities;

namespace MiriTro.Interfaces
{
    public interface IMiriTroEventObject
    {
        ValueTask InvokeEvent(IMiriTroEntity sender, EventContext context, EventTypes eventType);

        ValueTask InvokeEvent(IMiriTroEntity sender, EventTypes eventType);
    }
}
