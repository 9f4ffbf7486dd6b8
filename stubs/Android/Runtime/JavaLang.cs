// Stand-in for the called members of Java.Lang: the peer object every bound or Java-derived class
// builds on, Java enums and exceptions.
using System;
using Android.Runtime;
using Java.Interop;
using Stubs.JavaVM;

namespace Java.Lang
{
    [Register("java/lang/Object", DoNotGenerateAcw = true)]
    public class Object : IJavaObject, IJavaPeerable
    {
        private static readonly JniPeerMembers _members = new XAPeerMembers("java/lang/Object", typeof(Object));

        /// <summary>
        /// A managed class derived from a Java class gets a Java-side peer of its own, so that Java
        /// can call it back.
        /// </summary>
        public Object() => SetHandle(Jvm.NewManagedPeer(this), JniHandleOwnership.TransferLocalRef);

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            if (handle != IntPtr.Zero)
                SetHandle(handle, transfer);
        }

        public IntPtr Handle { get; private set; }

        JniObjectReference IJavaPeerable.PeerReference => new JniObjectReference(Handle);

        public virtual JniPeerMembers JniPeerMembers => _members;

        protected virtual IntPtr ThresholdClass => _members.JniPeerType.PeerReference.Handle;

        protected virtual Type ThresholdType => _members.ManagedPeerType;

        /// <summary>
        /// The transfer argument is ignored: the handle is kept as given, and no global reference
        /// is made from a local one, as the real SetHandle does.
        /// </summary>
        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            Handle = value;
            Jvm.RegisterPeer(value, this);
        }

        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject =>
            (T)Jvm.ToManaged(Jvm.Take(handle, transfer), typeof(T));

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject =>
            GetObject<T>(handle, transfer);

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            Jvm.UnregisterPeer(Handle, this);
            Handle = IntPtr.Zero;
        }

        public override string ToString() => Handle == IntPtr.Zero ? base.ToString() : Jvm.Get(Handle)?.ToString() ?? base.ToString();
    }

    [Register("java/lang/Enum", DoNotGenerateAcw = true)]
    public abstract class Enum : Object
    {
        protected Enum(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }
    }

    public sealed class String : Object
    {
        private readonly string _value;

        public String(string value) => _value = value;

        public override string ToString() => _value;
    }

    /// <summary>
    /// Unlike the real Throwable, this one is not an IJavaObject and has no handle; it only carries
    /// the message as a managed exception.
    /// </summary>
    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message)
        {
        }
    }
}
