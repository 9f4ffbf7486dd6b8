/*
 * Message-only exception type for validation failures.
 */
using System;

namespace MiriTro.Utilities
{
    public class ValidationException : Exception
    {

        public ValidationException(string message) : base(message)
        {
        }
    }

}
