using MiriTro.Interfaces;

namespace MiriTro.Utilities
{
    /// <summary>
    /// Context for consuming payload data, seeded with a copy of another context's locals.
    /// </summary>
    public class ConsumeDataContext : Context
    {
        public ConsumeDataContext(IMiriTroEntity sender, Context eventContext = null)
            : base(sender, eventContext?.GetVariables())
        {
        }
    }
}
