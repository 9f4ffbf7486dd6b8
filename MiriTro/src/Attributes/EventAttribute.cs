/*
 * Field attribute that carries a display name, set only through its constructor.
 */
using System;

namespace MiriTro.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EventAttribute : System.Attribute
    {
        public EventAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
