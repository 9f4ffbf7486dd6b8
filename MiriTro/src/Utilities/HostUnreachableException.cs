/*
 * Message-less exception type for an unreachable host; it carries no extra data.
 */
using System;

namespace MiriTro.Utilities
{
    public class HostUnreachableException : Exception
    {
        public HostUnreachableException() : base()
        {
        }
    }
}
