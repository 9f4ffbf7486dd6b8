/*
 * Looks up one object in a layout by name, or lists all of its objects.
 */
using System.Collections.Generic;

namespace MiriTro.Interfaces
{
    public interface IMiriTroLayout
    {
        IMiriTroObject FindObject(string name);
        IEnumerable<IMiriTroObject> FindObjects();
    }
}
