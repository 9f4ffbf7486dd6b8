/*
 * Abstract base for exceptions that carry a message together with the inner exception they wrap.
 */
using System;

namespace MiriTro
{
    public abstract class MiriTroWrapingException : Exception
    {
        protected MiriTroWrapingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
