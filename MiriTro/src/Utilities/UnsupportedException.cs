/*
 * Message-only exception type named for unsupported cases.
 */
using System;

namespace MiriTro.Utilities
{
    public class UnsupportedException : Exception
    {
        public UnsupportedException(string message) : base(message)
        {
        }
    }
}
