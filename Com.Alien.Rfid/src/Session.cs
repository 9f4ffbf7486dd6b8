/*
 * Wraps a Java enum and exposes four of its constants, S0 to S3; the reader's Session property
 * uses it as its value type. Each constant getter reads the Java static field and looks up its
 * wrapper on every access, with no managed cache. Conversions go through the Java enum's own
 * static methods: from an int, from a constant name, or for the whole array. Value reads an
 * instance's int back.
 */
using System;
using Android.Runtime;

namespace Com.Alien.Rfid
{
    /// <summary>
    /// Binds to the existing Java enum class; DoNotGenerateAcw means no Java wrapper class is
    /// produced for it.
    /// </summary>
    [global::Android.Runtime.RegisterAttribute("com/alien/rfid/Session", DoNotGenerateAcw = true)]
    public sealed class Session : global::Java.Lang.Enum
    {
        [global::Android.Runtime.Register("S0")]
        public static global::Com.Alien.Rfid.Session S0
        {
            get
            {
                // The static-field key is "name.descriptor", here field S0 of the enum's own type.
                // TransferLocalRef gives the returned local reference to the wrapper.
                return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Session>(_members.StaticFields.GetObjectValue("S0.Lcom/alien/rfid/Session;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
            }
        }

        [global::Android.Runtime.Register("S1")]
        public static global::Com.Alien.Rfid.Session S1
        {
            get
            {
                return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Session>(_members.StaticFields.GetObjectValue("S1.Lcom/alien/rfid/Session;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
            }
        }

        [global::Android.Runtime.Register("S2")]
        public static global::Com.Alien.Rfid.Session S2
        {
            get
            {
                return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Session>(_members.StaticFields.GetObjectValue("S2.Lcom/alien/rfid/Session;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
            }
        }

        [global::Android.Runtime.Register("S3")]
        public static global::Com.Alien.Rfid.Session S3
        {
            get
            {
                return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Session>(_members.StaticFields.GetObjectValue("S3.Lcom/alien/rfid/Session;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// One member table for the Java enum class, through which the constant getters and the
        /// static methods below look up their field and method IDs.
        /// </summary>
        static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers("com/alien/rfid/Session", typeof(global::Com.Alien.Rfid.Session));
        /// <summary>
        /// Raw JNI class handle; the new modifier hides the base class member of the same name.
        /// </summary>
        internal static new IntPtr class_ref
        {
            get
            {
                return _members.JniPeerType.PeerReference.Handle;
            }
        }

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public override global::Java.Interop.JniPeerMembers JniPeerMembers
        {
            get
            {
                return _members;
            }
        }

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override IntPtr ThresholdClass
        {
            get
            {
                return _members.JniPeerType.PeerReference.Handle;
            }
        }

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override global::System.Type ThresholdType
        {
            get
            {
                return _members.ManagedPeerType;
            }
        }

        /// <summary>
        /// Internal, so outside this assembly instances come only from Java handles wrapped by the
        /// runtime.
        /// </summary>
        internal Session(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public unsafe int Value
        {
            // The empty connector string means no handler is registered for getValue, so Java
            // cannot call back into managed code for it; the class is sealed, so nothing overrides
            // it anyway.
            [global::Android.Runtime.Register("getValue", "()I", "")]
            get
            {
                return _members.InstanceMethods.InvokeAbstractInt32Method("getValue.()I", this, null);
            }
        }

        [global::Android.Runtime.Register("fromValue", "(I)Lcom/alien/rfid/Session;", "")]
        public static unsafe global::Com.Alien.Rfid.Session FromValue(int value)
        {
            // For example, FromValue(2) sends one int slot holding 2 to the static Java method and
            // wraps whichever constant it returns.
            const string __id = "fromValue.(I)Lcom/alien/rfid/Session;";
            global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue[1];
            __args[0] = new global::Java.Interop.JniArgumentValue(value);
            var __rm = _members.StaticMethods.InvokeObjectMethod(__id, __args);
            return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Session>(__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
        }

        [global::Android.Runtime.Register("valueOf", "(Ljava/lang/String;)Lcom/alien/rfid/Session;", "")]
        public static unsafe global::Com.Alien.Rfid.Session ValueOf(string name)
        {
            // The name must match a Java constant name exactly, as in "S1"; the local reference
            // created for it is deleted in finally.
            var native_name = global::Android.Runtime.JNIEnv.NewString(name);
            const string __id = "valueOf.(Ljava/lang/String;)Lcom/alien/rfid/Session;";
            try
            {
                global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue[1];
                __args[0] = new global::Java.Interop.JniArgumentValue(native_name);
                var __rm = _members.StaticMethods.InvokeObjectMethod(__id, __args);
                return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Session>(__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
            }
            finally
            {
                global::Android.Runtime.JNIEnv.DeleteLocalRef(native_name);
            }
        }

        [global::Android.Runtime.Register("values", "()[Lcom/alien/rfid/Session;", "")]
        public static unsafe global::Com.Alien.Rfid.Session[] Values()
        {
            const string __id = "values.()[Lcom/alien/rfid/Session;";
            var __rm = _members.StaticMethods.InvokeObjectMethod(__id, null);
            // GetArray copies the Java array into a managed array of the given element type and
            // takes ownership of the returned array reference.
            return (global::Com.Alien.Rfid.Session[])global::Android.Runtime.JNIEnv.GetArray(__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef, typeof(global::Com.Alien.Rfid.Session));
        }
    }
}
