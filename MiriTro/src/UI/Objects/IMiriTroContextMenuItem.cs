/*
 * Menu item object with text, visibility, and an async click performed for a sender.
 */
using System.Threading.Tasks;
using MiriTro.Interfaces;

namespace MiriTro.UI.Objects
{
    public interface IMiriTroContextMenuItem : IMiriTroObject
    {
        string Text { get; }

        Task PerformClickAsync(IMiriTroEntity sender);

        bool IsVisible { get; }
    }
}
