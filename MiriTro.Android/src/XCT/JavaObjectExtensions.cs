/*
 * Treats a Java peer whose Handle is IntPtr.Zero as disposed, and as alive only when it is
 * non-null and not disposed; the two overload pairs cover Java.Lang.Object and IJavaObject alike.
 */
using System;
using Android.Runtime;
using Java.Lang;

namespace MiriTro.XCT
{
    internal static class JavaObjectExtensions
    {
        public static bool IsDisposed(this Java.Lang.Object obj)
        {
            return obj.Handle == IntPtr.Zero;
        }

        /// <summary>
        /// Null is checked first, so a null object counts as not alive instead of throwing.
        /// </summary>
        public static bool IsAlive(this Java.Lang.Object obj)
        {
            return obj != null && !obj.IsDisposed();
        }

        public static bool IsDisposed(this IJavaObject obj)
        {
            return obj.Handle == IntPtr.Zero;
        }

        public static bool IsAlive(this IJavaObject obj)
        {
            return obj != null && !obj.IsDisposed();
        }
    }
}
