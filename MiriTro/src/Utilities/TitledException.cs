/*
 * Exception that carries a separate Title string alongside its message.
 */
using System;

namespace MiriTro.Utilities
{
    public class TitledException : Exception
    {
        public string Title { get; private set; }

        public TitledException(string title, string message)
            : base(message)
        {
            Title = title;
        }
    }
}
