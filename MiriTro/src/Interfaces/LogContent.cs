/*
 * A piece of text stored with its timestamp.
 */
using System;

namespace MiriTro.Interfaces
{
    public class LogContent
    {
        public DateTimeOffset TimeStamp { get; set; }
        public string Content { get; set; }
    }
}
