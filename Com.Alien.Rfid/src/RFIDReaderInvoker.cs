/*
 * Presents a Java reader object, whose managed base type is abstract, as a concrete managed
 * object, giving every abstract member a body that forwards to the matching Java method. Each
 * member packs its arguments into a small stack-allocated JniArgumentValue array, calls the Java
 * method through the shared _members table by its "name.signature" key, and converts the result
 * back. Reference arguments become raw handles, with null sent as IntPtr.Zero, and are kept alive
 * until the call returns. String arguments are copied into Java local references, which the method
 * deletes in its finally block. Returned Java objects are wrapped with TransferLocalRef, so the
 * wrapper takes over the returned local reference.
 */
using System;
using Android.Runtime;

namespace Com.Alien.Rfid
{
    /// <summary>
    /// Binds this type to the existing Java reader class; DoNotGenerateAcw asks for no Java
    /// callable wrapper, since the Java class is already there.
    /// </summary>
    [Android.Runtime.Register ("com/alien/rfid/RFIDReader", DoNotGenerateAcw=true)]
    internal class RFIDReaderInvoker : global::Com.Alien.Rfid.RFIDReader
    {
        /// <summary>
        /// One member table for the type, shared by every instance. It resolves the Java class and
        /// looks up the method IDs from the "name.signature" keys used below, so each key must
        /// match the Java method exactly or the lookup fails when the call is made.
        /// </summary>
        static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/alien/rfid/RFIDReader", typeof (RFIDReaderInvoker));

        [global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
        public override global::Java.Interop.JniPeerMembers JniPeerMembers => _members;

        [global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override System.Type ThresholdType => _members.ManagedPeerType;

        /// <summary>
        /// The runtime uses this constructor to wrap an existing Java reader handle; transfer tells
        /// the base whether this wrapper takes ownership of the handle or only borrows it.
        /// </summary>
        public RFIDReaderInvoker (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base (handle, transfer)
        {
        }

        public override unsafe bool IsRunning
        {
            [global::Android.Runtime.Register ("isRunning", "()Z", "GetIsRunningHandler")]
            get { return _members.InstanceMethods.InvokeAbstractBooleanMethod ("isRunning.()Z", this, null); }
        }

        public override unsafe int Power
        {
            [global::Android.Runtime.Register ("getPower", "()I", "GetGetPowerHandler")]
            get { return _members.InstanceMethods.InvokeAbstractInt32Method ("getPower.()I", this, null); }
            [global::Android.Runtime.Register ("setPower", "(I)V", "GetSetPower_IHandler")]
            set {
                // One slot, because the descriptor "(I)V" takes one int and returns nothing. The
                // stackalloc array lives only for the duration of this call.
                global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
                __args [0] = new global::Java.Interop.JniArgumentValue (value);
                _members.InstanceMethods.InvokeAbstractVoidMethod ("setPower.(I)V", this, __args);
            }
        }

        public override unsafe global::Com.Alien.Rfid.Session Session
        {
            [global::Android.Runtime.Register ("getSession", "()Lcom/alien/rfid/Session;", "GetGetSessionHandler")]
            get { return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Session> (_members.InstanceMethods.InvokeAbstractObjectMethod ("getSession.()Lcom/alien/rfid/Session;", this, null).Handle, JniHandleOwnership.TransferLocalRef); }
            [global::Android.Runtime.Register ("setSession", "(Lcom/alien/rfid/Session;)V", "GetSetSession_Lcom_alien_rfid_Session_Handler")]
            set {
                try {
                    global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
                    // A null Session is sent as a zero handle, which Java receives as null.
                    __args [0] = new global::Java.Interop.JniArgumentValue ((value == null) ? IntPtr.Zero : ((global::Java.Lang.Object) value).Handle);
                    _members.InstanceMethods.InvokeAbstractVoidMethod ("setSession.(Lcom/alien/rfid/Session;)V", this, __args);
                } finally {
                    // Keeps the managed wrapper reachable until the Java call has finished, so
                    // garbage collection cannot release its handle while Java is still using it.
                    global::System.GC.KeepAlive (value);
                }
            }
        }

        public override unsafe global::Com.Alien.Rfid.Target Target
        {
            [global::Android.Runtime.Register ("getTarget", "()Lcom/alien/rfid/Target;", "GetGetTargetHandler")]
            get { return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Target> (_members.InstanceMethods.InvokeAbstractObjectMethod ("getTarget.()Lcom/alien/rfid/Target;", this, null).Handle, JniHandleOwnership.TransferLocalRef); }
            [global::Android.Runtime.Register ("setTarget", "(Lcom/alien/rfid/Target;)V", "GetSetTarget_Lcom_alien_rfid_Target_Handler")]
            set {
                try {
                    global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
                    // Uses the same null-to-zero mapping and keep-alive as the Session setter,
                    // here for a Target.
                    __args [0] = new global::Java.Interop.JniArgumentValue ((value == null) ? IntPtr.Zero : ((global::Java.Lang.Object) value).Handle);
                    _members.InstanceMethods.InvokeAbstractVoidMethod ("setTarget.(Lcom/alien/rfid/Target;)V", this, __args);
                } finally {
                    global::System.GC.KeepAlive (value);
                }
            }
        }

        [global::Android.Runtime.Register ("close", "()V", "GetCloseHandler")]
        public override unsafe void Close ()
        {
            // Passes null for the argument array because "()V" takes no arguments.
            _members.InstanceMethods.InvokeAbstractVoidMethod ("close.()V", this, null);
        }

        [global::Android.Runtime.Register ("getInfo", "(Lcom/alien/rfid/RFIDInfo;)Ljava/lang/String;", "GetGetInfo_Lcom_alien_rfid_RFIDInfo_Handler")]
        public override unsafe string GetInfo (global::Com.Alien.Rfid.RFIDInfo? p0)
        {
            try {
                global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
                // A null p0 is sent as a zero handle, and the Java method decides how to treat it.
                __args [0] = new global::Java.Interop.JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
                var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod ("getInfo.(Lcom/alien/rfid/RFIDInfo;)Ljava/lang/String;", this, __args);
                // GetString copies the Java string into a managed string; with TransferLocalRef it
                // also frees the returned local reference.
                return global::Android.Runtime.JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
                global::System.GC.KeepAlive (p0);
            }
        }

        [global::Android.Runtime.Register ("getQ", "()I", "GetGetQHandler")]
        public override unsafe int GetQ ()
        {
            // The int result comes back directly, with no handle to release.
            return _members.InstanceMethods.InvokeAbstractInt32Method ("getQ.()I", this, null);
        }

        [global::Android.Runtime.Register ("inventory", "(Lcom/alien/rfid/RFIDCallback;Lcom/alien/rfid/Mask;)V", "GetInventory_Lcom_alien_rfid_RFIDCallback_Lcom_alien_rfid_Mask_Handler")]
        public override unsafe void Inventory (global::Com.Alien.Rfid.IRFIDCallback? p0, global::Com.Alien.Rfid.Mask? p1)
        {
            try {
                // Two slots, filled in descriptor order: slot 0 is the callback and slot 1 is the
                // mask. The callback is an interface, so it is cast to Java.Lang.Object to reach
                // its handle; that cast requires every implementation passed here to also be a
                // Java object.
                global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [2];
                __args [0] = new global::Java.Interop.JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
                __args [1] = new global::Java.Interop.JniArgumentValue ((p1 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p1).Handle);
                _members.InstanceMethods.InvokeAbstractVoidMethod ("inventory.(Lcom/alien/rfid/RFIDCallback;Lcom/alien/rfid/Mask;)V", this, __args);
            } finally {
                global::System.GC.KeepAlive (p0);
                global::System.GC.KeepAlive (p1);
            }
        }

        [global::Android.Runtime.Register ("kill", "(Ljava/lang/String;Lcom/alien/rfid/Mask;)Lcom/alien/rfid/RFIDResult;", "GetKill_Ljava_lang_String_Lcom_alien_rfid_Mask_Handler")]
        public override unsafe global::Com.Alien.Rfid.RFIDResult? Kill (string? p0, global::Com.Alien.Rfid.Mask? p1)
        {
            // The string is converted before the try, so a failed conversion leaves nothing to
            // delete. Once created, the local reference is freed in finally whatever the Java call
            // does.
            var native_p0 = global::Android.Runtime.JNIEnv.NewString (p0);
            try {
                global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [2];
                __args [0] = new global::Java.Interop.JniArgumentValue (native_p0);
                __args [1] = new global::Java.Interop.JniArgumentValue ((p1 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p1).Handle);
                var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod ("kill.(Ljava/lang/String;Lcom/alien/rfid/Mask;)Lcom/alien/rfid/RFIDResult;", this, __args);
                // The nullable return type allows the Java method to return null.
                return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
                // Only the string needed a new local reference. The mask's handle belongs to its
                // wrapper, so the mask is kept alive rather than deleted.
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
                global::System.GC.KeepAlive (p1);
            }
        }

        [global::Android.Runtime.Register ("lock", "(Lcom/alien/rfid/LockFields;Lcom/alien/rfid/LockType;Lcom/alien/rfid/Mask;Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", "GetLock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Lcom_alien_rfid_Mask_Ljava_lang_String_Handler")]
        public override unsafe global::Com.Alien.Rfid.RFIDResult? Lock (global::Com.Alien.Rfid.LockFields? p0, global::Com.Alien.Rfid.LockType? p1, global::Com.Alien.Rfid.Mask? p2, string? p3)
        {
            var native_p3 = global::Android.Runtime.JNIEnv.NewString (p3);
            try {
                // Four slots match the four descriptor parameters in order: LockFields, LockType,
                // Mask, then the string p3, which is the only argument that needs a local
                // reference.
                global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [4];
                __args [0] = new global::Java.Interop.JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
                __args [1] = new global::Java.Interop.JniArgumentValue ((p1 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p1).Handle);
                __args [2] = new global::Java.Interop.JniArgumentValue ((p2 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p2).Handle);
                __args [3] = new global::Java.Interop.JniArgumentValue (native_p3);
                var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod ("lock.(Lcom/alien/rfid/LockFields;Lcom/alien/rfid/LockType;Lcom/alien/rfid/Mask;Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", this, __args);
                return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p3);
                global::System.GC.KeepAlive (p0);
                global::System.GC.KeepAlive (p1);
                global::System.GC.KeepAlive (p2);
            }
        }

        [global::Android.Runtime.Register ("read", "(Lcom/alien/rfid/Bank;IILcom/alien/rfid/Mask;Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", "GetRead_Lcom_alien_rfid_Bank_IILcom_alien_rfid_Mask_Ljava_lang_String_Handler")]
        public override unsafe global::Com.Alien.Rfid.RFIDResult? Read (global::Com.Alien.Rfid.Bank? p0, int p1, int p2, global::Com.Alien.Rfid.Mask? p3, string? p4)
        {
            var native_p4 = global::Android.Runtime.JNIEnv.NewString (p4);
            try {
                // Slots follow the descriptor "(Bank;IIMask;String)". Slot 0 holds the bank
                // handle, slots 1 and 2 hold the two ints ("II") by value, slot 3 holds the mask
                // handle and slot 4 the string reference. For example, Read(bank, 2, 6, null, s)
                // sends [bankHandle, 2, 6, 0, sRef].
                global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [5];
                __args [0] = new global::Java.Interop.JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
                __args [1] = new global::Java.Interop.JniArgumentValue (p1);
                __args [2] = new global::Java.Interop.JniArgumentValue (p2);
                __args [3] = new global::Java.Interop.JniArgumentValue ((p3 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p3).Handle);
                __args [4] = new global::Java.Interop.JniArgumentValue (native_p4);
                var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod ("read.(Lcom/alien/rfid/Bank;IILcom/alien/rfid/Mask;Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", this, __args);
                return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p4);
                global::System.GC.KeepAlive (p0);
                global::System.GC.KeepAlive (p3);
            }
        }

        /// <summary>
        /// This overload takes only a mask and maps to the one-parameter Java read. The two
        /// overloads are told apart by their signature keys, not by name.
        /// </summary>
        [global::Android.Runtime.Register ("read", "(Lcom/alien/rfid/Mask;)Lcom/alien/rfid/RFIDResult;", "GetRead_Lcom_alien_rfid_Mask_Handler")]
        public override unsafe global::Com.Alien.Rfid.RFIDResult? Read (global::Com.Alien.Rfid.Mask? p0)
        {
            try {
                global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
                __args [0] = new global::Java.Interop.JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
                var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod ("read.(Lcom/alien/rfid/Mask;)Lcom/alien/rfid/RFIDResult;", this, __args);
                return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
                global::System.GC.KeepAlive (p0);
            }
        }

        [global::Android.Runtime.Register ("setQ", "(I)V", "GetSetQ_IHandler")]
        public override unsafe void SetQ (int p0)
        {
            // Same single-int marshalling as the Power setter.
            global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
            __args [0] = new global::Java.Interop.JniArgumentValue (p0);
            _members.InstanceMethods.InvokeAbstractVoidMethod ("setQ.(I)V", this, __args);
        }

        [global::Android.Runtime.Register ("stop", "()V", "GetStopHandler")]
        public override unsafe void Stop ()
        {
            // No arguments and no result.
            _members.InstanceMethods.InvokeAbstractVoidMethod ("stop.()V", this, null);
        }

        [global::Android.Runtime.Register ("write", "(Lcom/alien/rfid/Bank;ILjava/lang/String;Lcom/alien/rfid/Mask;Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", "GetWrite_Lcom_alien_rfid_Bank_ILjava_lang_String_Lcom_alien_rfid_Mask_Ljava_lang_String_Handler")]
        public override unsafe global::Com.Alien.Rfid.RFIDResult? Write (global::Com.Alien.Rfid.Bank? p0, int p1, string? p2, global::Com.Alien.Rfid.Mask? p3, string? p4)
        {
            // Two local references are created here, one for each string argument, and both are
            // deleted in the finally block.
            var native_p2 = global::Android.Runtime.JNIEnv.NewString (p2);
            var native_p4 = global::Android.Runtime.JNIEnv.NewString (p4);
            try {
                global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [5];
                // Slot order follows "(Bank;I;String;Mask;String)": the bank handle, the int by
                // value, the first string, the mask handle and then the second string.
                __args [0] = new global::Java.Interop.JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
                __args [1] = new global::Java.Interop.JniArgumentValue (p1);
                __args [2] = new global::Java.Interop.JniArgumentValue (native_p2);
                __args [3] = new global::Java.Interop.JniArgumentValue ((p3 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p3).Handle);
                __args [4] = new global::Java.Interop.JniArgumentValue (native_p4);
                var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod ("write.(Lcom/alien/rfid/Bank;ILjava/lang/String;Lcom/alien/rfid/Mask;Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", this, __args);
                return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p2);
                global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p4);
                global::System.GC.KeepAlive (p0);
                global::System.GC.KeepAlive (p3);
            }
        }

    }
}
