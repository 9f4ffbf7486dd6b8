/*
 * Exception carrying a message with the TargetParameterCountException that caused it as its inner
 * exception.
 */
using System;
using System.Reflection;

namespace MiriTro.XCT
{
    public class InvalidHandleEventException : Exception
    {
        public InvalidHandleEventException(string message, TargetParameterCountException targetParameterCountException)
            : base(message, targetParameterCountException)
        { }
    }
}
