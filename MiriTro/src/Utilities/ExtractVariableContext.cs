/*
 * A Context that accepts CaptureVariable writes, starting from a copy of another context's local
 * variables.
 */
using MiriTro.Interfaces;

namespace MiriTro.Utilities
{
    public class ExtractVariableContext : Context
    {
        public ExtractVariableContext(IMiriTroEntity sender, Context eventContext = null)
            : base(sender, eventContext?.GetVariables())
        {
        }

        public override bool CaptureVariables => true;
    }
}
