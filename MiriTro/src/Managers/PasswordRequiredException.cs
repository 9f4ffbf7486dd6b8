/*
 * Defines an exception type that carries no message or data beyond the base Exception.
 */
using System;

namespace MiriTro.Managers
{
    public class PasswordRequiredException : Exception
    {
        public PasswordRequiredException()
        { }
    }
}
