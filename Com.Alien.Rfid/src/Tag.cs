/*
 * Exposes a Java tag object to managed code, so callers can read and write its banks, set
 * passwords, lock or kill it, and query its EPC, PC and RSSI through JNI calls. Each Java method
 * is bound by the same group of members: a public virtual managed method, a static n_ callback,
 * and a cached delegate with a lazy getter. The managed method packs its arguments and calls Java
 * by a "name.signature" key. The n_ callback is the route Java takes back into managed code. The
 * Register attribute names the getter, so the runtime can hand that callback to Java. Every call
 * goes through one static JniPeerMembers table. String arguments become JNI local references that
 * are deleted in finally blocks, and returned Java objects are wrapped as RFIDResult, taking over
 * the returned local reference.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Alien.Rfid {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.alien.rfid']/class[@name='Tag']"
	[global::Android.Runtime.Register ("com/alien/rfid/Tag", DoNotGenerateAcw=true)]
	public class Tag : global::Java.Lang.Object {
		/// <summary>
		/// The one lookup table for this class. It ties the JNI class name to the managed type and
		/// caches the class reference and the method IDs used by every Invoke call below. The
		/// "name.signature" keys must match the Java signatures exactly, or the lookup fails at
		/// call time.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/alien/rfid/Tag", typeof (Tag));

		/// <summary>
		/// Raw JNI handle of the Java class, read from the shared table. It is not a new reference,
		/// so callers must not delete it.
		/// </summary>
		internal static IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Hands the shared table to the Java.Lang.Object base, so instance calls on this wrapper
		/// resolve against the same Java class as the methods below.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// This and ThresholdType are both read from _members, so the Java class handle and the
		/// managed type they report always describe the same binding.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object given by its JNI reference; transfer says whether this
		/// wrapper takes over that reference. No public constructor is declared, so wrappers are
		/// built from references that already exist, as in the GetObject calls in the callbacks
		/// below.
		/// </summary>
		protected Tag (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Cached delegate for the kill callback, null until the getter below first runs. Holding
		/// it in a static field keeps the delegate reachable for as long as native code may call
		/// it.
		/// </summary>
		static Delegate? cb_kill_Ljava_lang_String_;
		/// <summary>
		/// Named by the Register attribute on Kill, so the runtime can obtain the native callback
		/// that routes Java calls to n_Kill. It builds the delegate on the first call and returns
		/// the same instance afterwards.
		/// </summary>
		static Delegate GetKill_Ljava_lang_String_Handler ()
		{
			if (cb_kill_Ljava_lang_String_ == null)
				cb_kill_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_L (n_Kill_Ljava_lang_String_));
			return cb_kill_Ljava_lang_String_;
		}

		/// <summary>
		/// Entry point from Java. It turns the raw this pointer and the JNI string into managed
		/// objects, calls the virtual Kill so that any managed override runs, and returns the
		/// result as a new local reference owned by the Java caller.
		/// </summary>
		static IntPtr n_Kill_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_killPassword)
		{
			// DoNotTransfer is used because the incoming references belong to the Java caller's
			// frame and must not be released here. The ! only silences the nullable warning.
			var __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Tag> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var killPassword = JNIEnv.GetString (native_killPassword, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Kill (killPassword));
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='Tag']/method[@name='kill' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("kill", "(Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", "GetKill_Ljava_lang_String_Handler")]
		public virtual unsafe global::Com.Alien.Rfid.RFIDResult Kill (string? killPassword)
		{
			// The password is copied into a new Java string whose local reference is owned by this
			// method. It is released in the finally block so repeated calls do not fill the local
			// reference table.
			IntPtr native_killPassword = JNIEnv.NewString (killPassword);
			try {
				// stackalloc puts the one JNI argument on the stack with no heap allocation. The
				// buffer lives only until this method returns, which is long enough because the
				// Java call finishes first.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_killPassword);
				// Calls Java kill through the method ID cached under this key. The key text must
				// match the signature in the Register attribute above.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("kill.(Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", this, __args);
				// TransferLocalRef lets the RFIDResult wrapper take over the returned local
				// reference, so no separate delete is needed for the result.
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Runs even when the Java call throws, so the password string is always released.
				JNIEnv.DeleteLocalRef (native_killPassword);
			}
		}

		/// <summary>
		/// Delegate cache for the two-argument lock overload. It is kept apart from the
		/// three-argument cache below because the two JNI signatures differ.
		/// </summary>
		static Delegate? cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_;
		static Delegate GetLock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Handler ()
		{
			if (cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_ == null)
				cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLL_L (n_Lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_));
			return cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_;
		}

		/// <summary>
		/// Callback for lock with fields and lock type. Both arguments are wrapped without taking
		/// ownership and passed on to the virtual Lock, whose result goes back to Java as a fresh
		/// local reference.
		/// </summary>
		static IntPtr n_Lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_ (IntPtr jnienv, IntPtr native__this, IntPtr native_fields, IntPtr native_lockType)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Tag> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var fields = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.LockFields> (native_fields, JniHandleOwnership.DoNotTransfer);
			var lockType = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.LockType> (native_lockType, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Lock (fields, lockType));
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='Tag']/method[@name='lock' and count(parameter)=2 and parameter[1][@type='com.alien.rfid.LockFields'] and parameter[2][@type='com.alien.rfid.LockType']]"
		[Register ("lock", "(Lcom/alien/rfid/LockFields;Lcom/alien/rfid/LockType;)Lcom/alien/rfid/RFIDResult;", "GetLock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Handler")]
		public virtual unsafe global::Com.Alien.Rfid.RFIDResult Lock (global::Com.Alien.Rfid.LockFields? fields, global::Com.Alien.Rfid.LockType? lockType)
		{
			// No strings are created here, so the finally block only has the two argument wrappers
			// to keep alive.
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				// A null managed argument is sent as IntPtr.Zero, the JNI null. Otherwise the
				// wrapper's existing handle is passed as it is, without creating a new reference
				// that would need deleting.
				__args [0] = new JniArgumentValue ((fields == null) ? IntPtr.Zero : ((global::Java.Lang.Object) fields).Handle);
				__args [1] = new JniArgumentValue ((lockType == null) ? IntPtr.Zero : ((global::Java.Lang.Object) lockType).Handle);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("lock.(Lcom/alien/rfid/LockFields;Lcom/alien/rfid/LockType;)Lcom/alien/rfid/RFIDResult;", this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// KeepAlive holds fields and lockType reachable until after the Java call returns,
				// so their wrappers cannot be finalized, and their handles released, while Java
				// still uses them.
				GC.KeepAlive (fields);
				GC.KeepAlive (lockType);
			}
		}

		/// <summary>
		/// Delegate cache for the lock overload that also takes an access password.
		/// </summary>
		static Delegate? cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Ljava_lang_String_;
		static Delegate GetLock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Ljava_lang_String_Handler ()
		{
			if (cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Ljava_lang_String_ == null)
				cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLLL_L (n_Lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Ljava_lang_String_));
			return cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Ljava_lang_String_;
		}

		/// <summary>
		/// Callback for the three-argument lock. It unwraps both objects and converts the password
		/// string without taking ownership of any of the incoming references.
		/// </summary>
		static IntPtr n_Lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_fields, IntPtr native_lockType, IntPtr native_accessPassword)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Tag> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var fields = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.LockFields> (native_fields, JniHandleOwnership.DoNotTransfer);
			var lockType = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.LockType> (native_lockType, JniHandleOwnership.DoNotTransfer);
			var accessPassword = JNIEnv.GetString (native_accessPassword, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Lock (fields, lockType, accessPassword));
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='Tag']/method[@name='lock' and count(parameter)=3 and parameter[1][@type='com.alien.rfid.LockFields'] and parameter[2][@type='com.alien.rfid.LockType'] and parameter[3][@type='java.lang.String']]"
		[Register ("lock", "(Lcom/alien/rfid/LockFields;Lcom/alien/rfid/LockType;Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", "GetLock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Ljava_lang_String_Handler")]
		public virtual unsafe global::Com.Alien.Rfid.RFIDResult Lock (global::Com.Alien.Rfid.LockFields? fields, global::Com.Alien.Rfid.LockType? lockType, string? accessPassword)
		{
			// The password string is created before the try block, so the finally block can always
			// delete it.
			IntPtr native_accessPassword = JNIEnv.NewString (accessPassword);
			try {
				// The three slots follow the Java parameter order: fields, lockType, then
				// accessPassword. JNI matches arguments by position, so reordering them would
				// break the call.
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue ((fields == null) ? IntPtr.Zero : ((global::Java.Lang.Object) fields).Handle);
				__args [1] = new JniArgumentValue ((lockType == null) ? IntPtr.Zero : ((global::Java.Lang.Object) lockType).Handle);
				__args [2] = new JniArgumentValue (native_accessPassword);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("lock.(Lcom/alien/rfid/LockFields;Lcom/alien/rfid/LockType;Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Deletes the password reference first, then keeps both wrappers alive through the
				// end of the call.
				JNIEnv.DeleteLocalRef (native_accessPassword);
				GC.KeepAlive (fields);
				GC.KeepAlive (lockType);
			}
		}

		/// <summary>
		/// Delegate cache for read without a password.
		/// </summary>
		static Delegate? cb_read_Lcom_alien_rfid_Bank_II;
		static Delegate GetRead_Lcom_alien_rfid_Bank_IIHandler ()
		{
			if (cb_read_Lcom_alien_rfid_Bank_II == null)
				cb_read_Lcom_alien_rfid_Bank_II = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLII_L (n_Read_Lcom_alien_rfid_Bank_II));
			return cb_read_Lcom_alien_rfid_Bank_II;
		}

		/// <summary>
		/// wordPointer and wordCount arrive as plain JNI ints, so unlike bank they need no wrapping
		/// or release.
		/// </summary>
		static IntPtr n_Read_Lcom_alien_rfid_Bank_II (IntPtr jnienv, IntPtr native__this, IntPtr native_bank, int wordPointer, int wordCount)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Tag> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var bank = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Bank> (native_bank, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Read (bank, wordPointer, wordCount));
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='Tag']/method[@name='read' and count(parameter)=3 and parameter[1][@type='com.alien.rfid.Bank'] and parameter[2][@type='int'] and parameter[3][@type='int']]"
		[Register ("read", "(Lcom/alien/rfid/Bank;II)Lcom/alien/rfid/RFIDResult;", "GetRead_Lcom_alien_rfid_Bank_IIHandler")]
		public virtual unsafe global::Com.Alien.Rfid.RFIDResult Read (global::Com.Alien.Rfid.Bank? bank, int wordPointer, int wordCount)
		{
			// Only bank is a reference here, so the finally block only keeps it alive.
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue ((bank == null) ? IntPtr.Zero : ((global::Java.Lang.Object) bank).Handle);
				// The ints are copied in unchanged, with no range check on the managed side. For
				// example, Read(bank, 2, 4) sends 2 and 4 as given, and negative values reach Java
				// the same way.
				__args [1] = new JniArgumentValue (wordPointer);
				__args [2] = new JniArgumentValue (wordCount);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("read.(Lcom/alien/rfid/Bank;II)Lcom/alien/rfid/RFIDResult;", this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (bank);
			}
		}

		/// <summary>
		/// Delegate cache for the read overload that also takes an access password.
		/// </summary>
		static Delegate? cb_read_Lcom_alien_rfid_Bank_IILjava_lang_String_;
		static Delegate GetRead_Lcom_alien_rfid_Bank_IILjava_lang_String_Handler ()
		{
			if (cb_read_Lcom_alien_rfid_Bank_IILjava_lang_String_ == null)
				cb_read_Lcom_alien_rfid_Bank_IILjava_lang_String_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLIIL_L (n_Read_Lcom_alien_rfid_Bank_IILjava_lang_String_));
			return cb_read_Lcom_alien_rfid_Bank_IILjava_lang_String_;
		}

		/// <summary>
		/// Callback for the four-argument read. The two ints pass straight through, while bank and
		/// the password are converted without taking ownership.
		/// </summary>
		static IntPtr n_Read_Lcom_alien_rfid_Bank_IILjava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_bank, int wordPointer, int wordCount, IntPtr native_accessPassword)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Tag> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var bank = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Bank> (native_bank, JniHandleOwnership.DoNotTransfer);
			var accessPassword = JNIEnv.GetString (native_accessPassword, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Read (bank, wordPointer, wordCount, accessPassword));
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='Tag']/method[@name='read' and count(parameter)=4 and parameter[1][@type='com.alien.rfid.Bank'] and parameter[2][@type='int'] and parameter[3][@type='int'] and parameter[4][@type='java.lang.String']]"
		[Register ("read", "(Lcom/alien/rfid/Bank;IILjava/lang/String;)Lcom/alien/rfid/RFIDResult;", "GetRead_Lcom_alien_rfid_Bank_IILjava_lang_String_Handler")]
		public virtual unsafe global::Com.Alien.Rfid.RFIDResult Read (global::Com.Alien.Rfid.Bank? bank, int wordPointer, int wordCount, string? accessPassword)
		{
			// New local reference for the password, released in the finally block.
			IntPtr native_accessPassword = JNIEnv.NewString (accessPassword);
			try {
				// Four slots in Java order: bank, wordPointer, wordCount, accessPassword.
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue ((bank == null) ? IntPtr.Zero : ((global::Java.Lang.Object) bank).Handle);
				__args [1] = new JniArgumentValue (wordPointer);
				__args [2] = new JniArgumentValue (wordCount);
				__args [3] = new JniArgumentValue (native_accessPassword);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("read.(Lcom/alien/rfid/Bank;IILjava/lang/String;)Lcom/alien/rfid/RFIDResult;", this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Releases the password reference and keeps bank alive until after the call.
				JNIEnv.DeleteLocalRef (native_accessPassword);
				GC.KeepAlive (bank);
			}
		}

		/// <summary>
		/// Delegate cache for readAccessPwd, which takes no arguments.
		/// </summary>
		static Delegate? cb_readAccessPwd;
		static Delegate GetReadAccessPwdHandler ()
		{
			if (cb_readAccessPwd == null)
				cb_readAccessPwd = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_L (n_ReadAccessPwd));
			return cb_readAccessPwd;
		}

		/// <summary>
		/// The callback receives only the environment and this, and returns the result of the
		/// virtual ReadAccessPwd to Java.
		/// </summary>
		static IntPtr n_ReadAccessPwd (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Tag> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.ReadAccessPwd ());
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='Tag']/method[@name='readAccessPwd' and count(parameter)=0]"
		[Register ("readAccessPwd", "()Lcom/alien/rfid/RFIDResult;", "GetReadAccessPwdHandler")]
		public virtual unsafe global::Com.Alien.Rfid.RFIDResult ReadAccessPwd ()
		{
			// With no arguments, null replaces the argument buffer and there is nothing to
			// release, so the call and the wrapping of the result fit in one expression.
			return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (_members.InstanceMethods.InvokeVirtualObjectMethod ("readAccessPwd.()Lcom/alien/rfid/RFIDResult;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Delegate cache for readKillPwd, built lazily like the others.
		/// </summary>
		static Delegate? cb_readKillPwd;
		static Delegate GetReadKillPwdHandler ()
		{
			if (cb_readKillPwd == null)
				cb_readKillPwd = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_L (n_ReadKillPwd));
			return cb_readKillPwd;
		}

		/// <summary>
		/// Routes a Java readKillPwd call to the virtual ReadKillPwd, so a managed override
		/// supplies the result.
		/// </summary>
		static IntPtr n_ReadKillPwd (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Tag> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.ReadKillPwd ());
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='Tag']/method[@name='readKillPwd' and count(parameter)=0]"
		[Register ("readKillPwd", "()Lcom/alien/rfid/RFIDResult;", "GetReadKillPwdHandler")]
		public virtual unsafe global::Com.Alien.Rfid.RFIDResult ReadKillPwd ()
		{
			// Same form as ReadAccessPwd: no arguments, and the result wrapper takes over the
			// returned reference.
			return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (_members.InstanceMethods.InvokeVirtualObjectMethod ("readKillPwd.()Lcom/alien/rfid/RFIDResult;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Delegate cache for readTID.
		/// </summary>
		static Delegate? cb_readTID;
		static Delegate GetReadTIDHandler ()
		{
			if (cb_readTID == null)
				cb_readTID = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_L (n_ReadTID));
			return cb_readTID;
		}

		/// <summary>
		/// Returns the ReadTID result to Java as a new local reference.
		/// </summary>
		static IntPtr n_ReadTID (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Tag> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.ReadTID ());
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='Tag']/method[@name='readTID' and count(parameter)=0]"
		[Register ("readTID", "()Lcom/alien/rfid/RFIDResult;", "GetReadTIDHandler")]
		public virtual unsafe global::Com.Alien.Rfid.RFIDResult ReadTID ()
		{
			// Calls Java readTID with no arguments; the RFIDResult wrapper owns the returned
			// reference.
			return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (_members.InstanceMethods.InvokeVirtualObjectMethod ("readTID.()Lcom/alien/rfid/RFIDResult;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Delegate cache for readUser.
		/// </summary>
		static Delegate? cb_readUser;
		static Delegate GetReadUserHandler ()
		{
			if (cb_readUser == null)
				cb_readUser = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_L (n_ReadUser));
			return cb_readUser;
		}

		/// <summary>
		/// Routes a Java readUser call to the virtual ReadUser.
		/// </summary>
		static IntPtr n_ReadUser (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Tag> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.ReadUser ());
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='Tag']/method[@name='readUser' and count(parameter)=0]"
		[Register ("readUser", "()Lcom/alien/rfid/RFIDResult;", "GetReadUserHandler")]
		public virtual unsafe global::Com.Alien.Rfid.RFIDResult ReadUser ()
		{
			// Calls Java readUser with no arguments and no cleanup step.
			return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (_members.InstanceMethods.InvokeVirtualObjectMethod ("readUser.()Lcom/alien/rfid/RFIDResult;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Delegate cache for the write overload without a password.
		/// </summary>
		static Delegate? cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_;
		static Delegate GetWrite_Lcom_alien_rfid_Bank_ILjava_lang_String_Handler ()
		{
			if (cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_ == null)
				cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLIL_L (n_Write_Lcom_alien_rfid_Bank_ILjava_lang_String_));
			return cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_;
		}

		/// <summary>
		/// Callback for write. bank is unwrapped, wordPointer passes as an int, and data is
		/// converted to a managed string without taking its reference.
		/// </summary>
		static IntPtr n_Write_Lcom_alien_rfid_Bank_ILjava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_bank, int wordPointer, IntPtr native_data)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Tag> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var bank = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Bank> (native_bank, JniHandleOwnership.DoNotTransfer);
			var data = JNIEnv.GetString (native_data, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Write (bank, wordPointer, data));
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='Tag']/method[@name='write' and count(parameter)=3 and parameter[1][@type='com.alien.rfid.Bank'] and parameter[2][@type='int'] and parameter[3][@type='java.lang.String']]"
		[Register ("write", "(Lcom/alien/rfid/Bank;ILjava/lang/String;)Lcom/alien/rfid/RFIDResult;", "GetWrite_Lcom_alien_rfid_Bank_ILjava_lang_String_Handler")]
		public virtual unsafe global::Com.Alien.Rfid.RFIDResult Write (global::Com.Alien.Rfid.Bank? bank, int wordPointer, string? data)
		{
			// data becomes a new local reference, deleted in the finally block.
			IntPtr native_data = JNIEnv.NewString (data);
			try {
				// Three slots in Java order: bank, wordPointer, data. For example, Write(bank, 2,
				// s) sends 2 unchanged, with no check that s fits from that position.
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue ((bank == null) ? IntPtr.Zero : ((global::Java.Lang.Object) bank).Handle);
				__args [1] = new JniArgumentValue (wordPointer);
				__args [2] = new JniArgumentValue (native_data);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("write.(Lcom/alien/rfid/Bank;ILjava/lang/String;)Lcom/alien/rfid/RFIDResult;", this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_data);
				GC.KeepAlive (bank);
			}
		}

		/// <summary>
		/// Delegate cache for the write overload that also takes an access password.
		/// </summary>
		static Delegate? cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_Ljava_lang_String_;
		static Delegate GetWrite_Lcom_alien_rfid_Bank_ILjava_lang_String_Ljava_lang_String_Handler ()
		{
			if (cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_Ljava_lang_String_ == null)
				cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLILL_L (n_Write_Lcom_alien_rfid_Bank_ILjava_lang_String_Ljava_lang_String_));
			return cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_Ljava_lang_String_;
		}

		/// <summary>
		/// Callback for the four-argument write. It converts both strings and unwraps bank, all
		/// without ownership.
		/// </summary>
		static IntPtr n_Write_Lcom_alien_rfid_Bank_ILjava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_bank, int wordPointer, IntPtr native_data, IntPtr native_accessPassword)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Tag> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var bank = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Bank> (native_bank, JniHandleOwnership.DoNotTransfer);
			var data = JNIEnv.GetString (native_data, JniHandleOwnership.DoNotTransfer);
			var accessPassword = JNIEnv.GetString (native_accessPassword, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Write (bank, wordPointer, data, accessPassword));
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='Tag']/method[@name='write' and count(parameter)=4 and parameter[1][@type='com.alien.rfid.Bank'] and parameter[2][@type='int'] and parameter[3][@type='java.lang.String'] and parameter[4][@type='java.lang.String']]"
		[Register ("write", "(Lcom/alien/rfid/Bank;ILjava/lang/String;Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", "GetWrite_Lcom_alien_rfid_Bank_ILjava_lang_String_Ljava_lang_String_Handler")]
		public virtual unsafe global::Com.Alien.Rfid.RFIDResult Write (global::Com.Alien.Rfid.Bank? bank, int wordPointer, string? data, string? accessPassword)
		{
			// Both strings are created before the try block, so the finally block can delete both
			// of them.
			IntPtr native_data = JNIEnv.NewString (data);
			IntPtr native_accessPassword = JNIEnv.NewString (accessPassword);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue ((bank == null) ? IntPtr.Zero : ((global::Java.Lang.Object) bank).Handle);
				__args [1] = new JniArgumentValue (wordPointer);
				__args [2] = new JniArgumentValue (native_data);
				__args [3] = new JniArgumentValue (native_accessPassword);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("write.(Lcom/alien/rfid/Bank;ILjava/lang/String;Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Both local references are released and bank is kept alive, whether the Java call
				// returns or throws.
				JNIEnv.DeleteLocalRef (native_data);
				JNIEnv.DeleteLocalRef (native_accessPassword);
				GC.KeepAlive (bank);
			}
		}

		/// <summary>
		/// Delegate cache for writeAccessPwd.
		/// </summary>
		static Delegate? cb_writeAccessPwd_Ljava_lang_String_;
		static Delegate GetWriteAccessPwd_Ljava_lang_String_Handler ()
		{
			if (cb_writeAccessPwd_Ljava_lang_String_ == null)
				cb_writeAccessPwd_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_L (n_WriteAccessPwd_Ljava_lang_String_));
			return cb_writeAccessPwd_Ljava_lang_String_;
		}

		/// <summary>
		/// Converts the incoming password and calls the virtual WriteAccessPwd.
		/// </summary>
		static IntPtr n_WriteAccessPwd_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_accessPwd)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Tag> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var accessPwd = JNIEnv.GetString (native_accessPwd, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.WriteAccessPwd (accessPwd));
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='Tag']/method[@name='writeAccessPwd' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("writeAccessPwd", "(Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", "GetWriteAccessPwd_Ljava_lang_String_Handler")]
		public virtual unsafe global::Com.Alien.Rfid.RFIDResult WriteAccessPwd (string? accessPwd)
		{
			// The new password becomes a local reference owned here and freed in the finally
			// block.
			IntPtr native_accessPwd = JNIEnv.NewString (accessPwd);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_accessPwd);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("writeAccessPwd.(Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_accessPwd);
			}
		}

		/// <summary>
		/// Delegate cache for writeEPC.
		/// </summary>
		static Delegate? cb_writeEPC_Ljava_lang_String_;
		static Delegate GetWriteEPC_Ljava_lang_String_Handler ()
		{
			if (cb_writeEPC_Ljava_lang_String_ == null)
				cb_writeEPC_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_L (n_WriteEPC_Ljava_lang_String_));
			return cb_writeEPC_Ljava_lang_String_;
		}

		/// <summary>
		/// Converts the EPC string from Java and calls the virtual WriteEPC.
		/// </summary>
		static IntPtr n_WriteEPC_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_EPC)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Tag> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var EPC = JNIEnv.GetString (native_EPC, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.WriteEPC (EPC));
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='Tag']/method[@name='writeEPC' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("writeEPC", "(Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", "GetWriteEPC_Ljava_lang_String_Handler")]
		public virtual unsafe global::Com.Alien.Rfid.RFIDResult WriteEPC (string? EPC)
		{
			// Same one-string pattern as WriteAccessPwd: create the reference, pass it as the only
			// argument, delete it afterwards.
			IntPtr native_EPC = JNIEnv.NewString (EPC);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_EPC);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("writeEPC.(Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_EPC);
			}
		}

		/// <summary>
		/// Delegate cache for writeKillPwd.
		/// </summary>
		static Delegate? cb_writeKillPwd_Ljava_lang_String_;
		static Delegate GetWriteKillPwd_Ljava_lang_String_Handler ()
		{
			if (cb_writeKillPwd_Ljava_lang_String_ == null)
				cb_writeKillPwd_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_L (n_WriteKillPwd_Ljava_lang_String_));
			return cb_writeKillPwd_Ljava_lang_String_;
		}

		/// <summary>
		/// Converts the incoming kill password and calls the virtual WriteKillPwd.
		/// </summary>
		static IntPtr n_WriteKillPwd_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_killPwd)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Tag> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var killPwd = JNIEnv.GetString (native_killPwd, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.WriteKillPwd (killPwd));
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='Tag']/method[@name='writeKillPwd' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("writeKillPwd", "(Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", "GetWriteKillPwd_Ljava_lang_String_Handler")]
		public virtual unsafe global::Com.Alien.Rfid.RFIDResult WriteKillPwd (string? killPwd)
		{
			// The kill password becomes a local reference, freed in the finally block even on
			// failure.
			IntPtr native_killPwd = JNIEnv.NewString (killPwd);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_killPwd);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("writeKillPwd.(Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_killPwd);
			}
		}

		/// <summary>
		/// Delegate cache for writeUser.
		/// </summary>
		static Delegate? cb_writeUser_Ljava_lang_String_;
		static Delegate GetWriteUser_Ljava_lang_String_Handler ()
		{
			if (cb_writeUser_Ljava_lang_String_ == null)
				cb_writeUser_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_L (n_WriteUser_Ljava_lang_String_));
			return cb_writeUser_Ljava_lang_String_;
		}

		/// <summary>
		/// Converts the incoming user string and calls the virtual WriteUser.
		/// </summary>
		static IntPtr n_WriteUser_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_user)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Tag> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var user = JNIEnv.GetString (native_user, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.WriteUser (user));
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='Tag']/method[@name='writeUser' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("writeUser", "(Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", "GetWriteUser_Ljava_lang_String_Handler")]
		public virtual unsafe global::Com.Alien.Rfid.RFIDResult WriteUser (string? user)
		{
			// The user string becomes a local reference, passed as the only argument and freed in
			// the finally block.
			IntPtr native_user = JNIEnv.NewString (user);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_user);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("writeUser.(Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_user);
			}
		}

		/// <summary>
		/// Delegate cache for the getEPC getter. Here the Register attribute sits on the property
		/// accessor instead of on a method.
		/// </summary>
		static Delegate? cb_getEPC;
		static Delegate GetGetEPCHandler ()
		{
			if (cb_getEPC == null)
				cb_getEPC = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_L (n_GetEPC));
			return cb_getEPC;
		}

		/// <summary>
		/// Returns a new Java string built from the managed EPC property, so an override of EPC
		/// decides what Java sees. The Java caller owns that local reference.
		/// </summary>
		static IntPtr n_GetEPC (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Tag> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.NewString (__this.EPC);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='Tag']/method[@name='getEPC' and count(parameter)=0]"
		public virtual unsafe string? EPC {
			// Register is placed on the get accessor because the Java getter maps to this
			// property, not to a method.
			[Register ("getEPC", "()Ljava/lang/String;", "GetGetEPCHandler")]
			get {
				const string __id = "getEPC.()Ljava/lang/String;";
			
				// The call returns a reference to a Java string, not an RFIDResult like the
				// methods above.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				// With TransferLocalRef, GetString converts the Java string to a managed one and
				// takes over the returned local reference.
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Delegate cache for the getPC getter.
		/// </summary>
		static Delegate? cb_getPC;
		static Delegate GetGetPCHandler ()
		{
			if (cb_getPC == null)
				cb_getPC = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_L (n_GetPC));
			return cb_getPC;
		}

		/// <summary>
		/// Returns the managed PC value to Java as a new Java string.
		/// </summary>
		static IntPtr n_GetPC (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Tag> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.NewString (__this.PC);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='Tag']/method[@name='getPC' and count(parameter)=0]"
		public virtual unsafe string? PC {
			[Register ("getPC", "()Ljava/lang/String;", "GetGetPCHandler")]
			get {
				const string __id = "getPC.()Ljava/lang/String;";
			
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				// Converts the returned Java string and takes over its local reference, as in EPC.
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Delegate cache for getRSSI, whose Java method returns a primitive double.
		/// </summary>
		static Delegate? cb_getRSSI;
		static Delegate GetGetRSSIHandler ()
		{
			if (cb_getRSSI == null)
				cb_getRSSI = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_D (n_GetRSSI));
			return cb_getRSSI;
		}

		/// <summary>
		/// The double goes back to Java as a plain value, so unlike the other callbacks no handle
		/// is created.
		/// </summary>
		static double n_GetRSSI (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Tag> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.RSSI;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='Tag']/method[@name='getRSSI' and count(parameter)=0]"
		public virtual unsafe double RSSI {
			[Register ("getRSSI", "()D", "GetGetRSSIHandler")]
			get {
				const string __id = "getRSSI.()D";
			
				// InvokeVirtualDoubleMethod returns the value itself, so there is no reference to
				// wrap or release.
				var __rm = _members.InstanceMethods.InvokeVirtualDoubleMethod (__id, this, null);
				return __rm;
			}
		}

	}
}
