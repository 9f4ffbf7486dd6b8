/*
 * Attribute for classes only, carrying a name that is fixed once the attribute is constructed.
 */
using System;

namespace MiriTro.Handlers
{
    [AttributeUsage(AttributeTargets.Class)]
    public class HandlerAttribute : Attribute
    {
        public HandlerAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }
}
