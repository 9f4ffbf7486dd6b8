/*
 * Wraps a server Panels model so the panel can be passed around as panel members.
 */
using MiriTro.ServerModels;

namespace MiriTro
{
    public class MiriTroPanelMembers
    {
        public MiriTroPanelMembers(Panels panel)
        {
            Panel = panel;
        }

        public Panels Panel { get; private set; }
    }
}
