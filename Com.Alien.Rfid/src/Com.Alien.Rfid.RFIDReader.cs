using System;
using System.Collections;
using Android.Runtime;
using Java.Interop;

namespace Com.Alien.Rfid {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']"
	[global::Android.Runtime.Register ("com/alien/rfid/RFIDReader", DoNotGenerateAcw=true)]
	public abstract class RFIDReader : global::Java.Lang.Object {
		
		/// <summary>
		/// JNI class handle for com/alien/rfid/RFIDReader, read from _members on each access rather
		/// than stored here; it is the same handle that ThresholdClass reports.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Gives the base Java.Lang.Object this class's member table, so the base class resolves
		/// its own JNI calls against com/alien/rfid/RFIDReader; the two attributes only hide the
		/// property from the debugger and from editor completion.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		/// <summary>
		/// Reports this binding's Java class handle to the base Java.Lang.Object, read from the
		/// same _members table as class_ref, so base-class logic keyed on it sees
		/// com/alien/rfid/RFIDReader.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Managed counterpart of ThresholdClass: the managed type recorded in _members, which is
		/// RFIDReader itself.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get {
				return _members.ManagedPeerType;
			}
		}

		/// <summary>
		/// Wraps an existing Java object instead of creating one; transfer tells the base class
		/// whether to take over javaReference and release it later, or leave it with the caller.
		/// </summary>
		protected RFIDReader (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/constructor[@name='RFIDReader' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe RFIDReader () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// JNI signature of the no-argument Java constructor: an empty parameter list and a
			// void return.
			const string __id = "()V";

			// A non-zero handle means this managed object is being attached to a Java object that
			// already exists, as when Java constructed the peer of a managed subclass first;
			// creating a second Java instance here would leave two Java objects for one wrapper,
			// so the constructor returns early.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			// Passing the runtime type rather than typeof(RFIDReader) lets a C# subclass get an
			// instance of its own Java peer class, whose native methods lead back into its
			// overrides; RFIDReader is abstract, so the runtime type here is always a derived
			// type.
			var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
			// TransferLocalRef makes the wrapper take over the local reference from
			// StartCreateInstance and keep its own lasting reference, so nothing leaks. The handle
			// has to be in place before FinishCreateInstance receives this wrapper, so these three
			// calls must stay in this order.
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance (__id, this, null);
		}

		/// <summary>
		/// Cached delegate for n_GetAccessPwd; it stays null until the handler is first requested
		/// and is reused after that.
		/// </summary>
		static Delegate cb_getAccessPwd;
#pragma warning disable 0169
		/// <summary>
		/// Named in the AccessPwd getter's Register attribute. The runtime calls it when it
		/// registers the native methods of a managed subclass's Java peer, so a Java call to
		/// getAccessPwd on such an object reaches n_GetAccessPwd; the null check means the delegate
		/// is built only on the first request.
		/// </summary>
		static Delegate GetGetAccessPwdHandler ()
		{
			if (cb_getAccessPwd == null)
				cb_getAccessPwd = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetAccessPwd);
			return cb_getAccessPwd;
		}

		/// <summary>
		/// Java-to-managed entry for getAccessPwd. native__this is borrowed from the JNI caller,
		/// hence DoNotTransfer, and GetObject returns the managed object bound to it. The managed
		/// getter, which may be an override, supplies the string, and NewString turns it into a new
		/// local reference that becomes the JNI return value.
		/// </summary>
		static IntPtr n_GetAccessPwd (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.AccessPwd);
		}
#pragma warning restore 0169

		static Delegate cb_setAccessPwd_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetSetAccessPwd_Ljava_lang_String_Handler ()
		{
			if (cb_setAccessPwd_Ljava_lang_String_ == null)
				cb_setAccessPwd_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetAccessPwd_Ljava_lang_String_);
			return cb_setAccessPwd_Ljava_lang_String_;
		}

		/// <summary>
		/// Java-to-managed entry for setAccessPwd. The incoming string reference also belongs to
		/// the caller, so it is read with DoNotTransfer and not deleted here. The copied text is
		/// then assigned through the managed setter.
		/// </summary>
		static void n_SetAccessPwd_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_accessPwd)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_accessPwd, JniHandleOwnership.DoNotTransfer);
			__this.AccessPwd = p0;
		}
#pragma warning restore 0169

		/// <summary>
		/// Virtual, so a subclass may override either accessor. Without an override, the getter
		/// calls Java getAccessPwd and the setter calls Java setAccessPwd, and Java calls to those
		/// methods on a subclass instance reach the override through the two n_ methods above.
		/// </summary>
		public unsafe virtual string AccessPwd {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='getAccessPwd' and count(parameter)=0]"
			[Register ("getAccessPwd", "()Ljava/lang/String;", "GetGetAccessPwdHandler")]
			get {
				// Member key in the form name.signature. _members looks up the Java method by this
				// text and caches it, so the text must match the Java declaration exactly or the
				// lookup fails on the first call.
				const string __id = "getAccessPwd.()Ljava/lang/String;";
				try {
					// InvokeVirtualObjectMethod dispatches virtually when this object is exactly
					// the bound Java type. When it is a managed subclass, it calls the RFIDReader
					// implementation non-virtually, so a managed override that calls base does not
					// loop back into itself.
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					// TransferLocalRef lets GetString read the characters and then delete the
					// returned local reference, so repeated reads do not pile up references in the
					// current JNI frame.
					return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
			[Register ("setAccessPwd", "(Ljava/lang/String;)V", "GetSetAccessPwd_Ljava_lang_String_Handler")]
			set {
				const string __id = "setAccessPwd.(Ljava/lang/String;)V";
				// NewString makes a Java copy of value as a local reference. The finally block
				// deletes it even if the Java call throws, because otherwise local references are
				// freed only when the surrounding native frame returns.
				IntPtr native_accessPwd = JNIEnv.NewString (value);
				try {
					// Argument array on the stack, with one slot per Java parameter in declaration
					// order. It lives only until this accessor returns, which is long enough
					// because the Java call completes before that.
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_accessPwd);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					JNIEnv.DeleteLocalRef (native_accessPwd);
				}
			}
		}

		static Delegate cb_getInfo;
#pragma warning disable 0169
		/// <summary>
		/// Same lazy build-once pattern as the other handlers, here for the no-argument getInfo
		/// named in the Info getter's Register attribute.
		/// </summary>
		static Delegate GetGetInfoHandler ()
		{
			if (cb_getInfo == null)
				cb_getInfo = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetInfo);
			return cb_getInfo;
		}

		/// <summary>
		/// Java-to-managed entry for getInfo(). ToLocalJniHandle converts the IDictionary returned
		/// by the Info getter, which may be an override, into a java.util.Map local reference for
		/// the JNI return.
		/// </summary>
		static IntPtr n_GetInfo (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JavaDictionary.ToLocalJniHandle (__this.Info);
		}
#pragma warning restore 0169

		/// <summary>
		/// Read-only. The Java Map comes back as a non-generic IDictionary, and FromJniHandle with
		/// TransferLocalRef takes over the returned reference, so it is released together with the
		/// dictionary wrapper.
		/// </summary>
		public unsafe virtual global::System.Collections.IDictionary Info {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='getInfo' and count(parameter)=0]"
			[Register ("getInfo", "()Ljava/util/Map;", "GetGetInfoHandler")]
			get {
				const string __id = "getInfo.()Ljava/util/Map;";
				try {
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					return JavaDictionary.FromJniHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		static Delegate cb_isRunning;
#pragma warning disable 0169
		static Delegate GetIsRunningHandler ()
		{
			if (cb_isRunning == null)
				cb_isRunning = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_IsRunning);
			return cb_isRunning;
		}

		/// <summary>
		/// Java-to-managed entry for isRunning. The bool passes straight through as a JNI boolean,
		/// matching the Z in _JniMarshal_PP_Z, so no reference is created or freed.
		/// </summary>
		static bool n_IsRunning (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsRunning;
		}
#pragma warning restore 0169

		/// <summary>
		/// No managed body: every concrete subclass must implement IsRunning, and Java isRunning
		/// calls on a managed subclass reach that implementation through n_IsRunning.
		/// </summary>
		public abstract bool IsRunning {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='isRunning' and count(parameter)=0]"
			[Register ("isRunning", "()Z", "GetIsRunningHandler")]
			get;
		}

		static Delegate cb_getMask;
#pragma warning disable 0169
		static Delegate GetGetMaskHandler ()
		{
			if (cb_getMask == null)
				cb_getMask = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetMask);
			return cb_getMask;
		}

		/// <summary>
		/// Java-to-managed entry for getMask. ToLocalJniHandle returns a new local reference to the
		/// Java object behind the managed Mask, which Java receives as the return value.
		/// </summary>
		static IntPtr n_GetMask (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Mask);
		}
#pragma warning restore 0169

		static Delegate cb_setMask_Lcom_alien_rfid_Mask_;
#pragma warning disable 0169
		static Delegate GetSetMask_Lcom_alien_rfid_Mask_Handler ()
		{
			if (cb_setMask_Lcom_alien_rfid_Mask_ == null)
				cb_setMask_Lcom_alien_rfid_Mask_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetMask_Lcom_alien_rfid_Mask_);
			return cb_setMask_Lcom_alien_rfid_Mask_;
		}

		/// <summary>
		/// Java-to-managed entry for setMask. GetObject finds or creates a managed Mask wrapper for
		/// the borrowed reference before the managed setter runs.
		/// </summary>
		static void n_SetMask_Lcom_alien_rfid_Mask_ (IntPtr jnienv, IntPtr native__this, IntPtr native_mask)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.Mask p0 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Mask> (native_mask, JniHandleOwnership.DoNotTransfer);
			__this.Mask = p0;
		}
#pragma warning restore 0169

		/// <summary>
		/// Virtual. Without an override, both accessors forward to Java getMask and setMask on this
		/// object.
		/// </summary>
		public unsafe virtual global::Com.Alien.Rfid.Mask Mask {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='getMask' and count(parameter)=0]"
			[Register ("getMask", "()Lcom/alien/rfid/Mask;", "GetGetMaskHandler")]
			get {
				const string __id = "getMask.()Lcom/alien/rfid/Mask;";
				try {
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					// The returned reference is handed over with TransferLocalRef, so the
					// resulting Mask wrapper owns it and releases it.
					return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Mask> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
			[Register ("setMask", "(Lcom/alien/rfid/Mask;)V", "GetSetMask_Lcom_alien_rfid_Mask_Handler")]
			set {
				const string __id = "setMask.(Lcom/alien/rfid/Mask;)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					// A null mask is sent as a zero handle, which Java receives as null. Otherwise
					// the handle of the Java object behind value is passed, so Java sees that same
					// object and not a copy.
					__args [0] = new JniArgumentValue (value == null ? IntPtr.Zero : ((global::Java.Lang.Object) value).Handle);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					// Keeps value reachable until the Java call has returned. Without it, the
					// collector could finalize the wrapper and release its Java reference while
					// the handle in __args is still in use.
					GC.KeepAlive (value);
				}
			}
		}

		static Delegate cb_getPower;
#pragma warning disable 0169
		/// <summary>
		/// Builds the delegate for n_GetPower once; _JniMarshal_PP_I marks a call that takes only
		/// the environment and this and returns an int.
		/// </summary>
		static Delegate GetGetPowerHandler ()
		{
			if (cb_getPower == null)
				cb_getPower = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetPower);
			return cb_getPower;
		}

		/// <summary>
		/// Java-to-managed entry for getPower. Ints need no conversion, so the value goes back to
		/// Java exactly as the managed getter returns it.
		/// </summary>
		static int n_GetPower (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.Power;
		}
#pragma warning restore 0169

		static Delegate cb_setPower_I;
#pragma warning disable 0169
		static Delegate GetSetPower_IHandler ()
		{
			if (cb_setPower_I == null)
				cb_setPower_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_SetPower_I);
			return cb_setPower_I;
		}

		/// <summary>
		/// Java-to-managed entry for setPower. The int arrives as p0 and is assigned unchanged, so
		/// any range rule lies in the subclass's setter.
		/// </summary>
		static void n_SetPower_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Power = p0;
		}
#pragma warning restore 0169

		/// <summary>
		/// Abstract with both accessors, so a subclass must implement get and set. Each accessor
		/// carries its own Register attribute because Java sees getPower and setPower as separate
		/// methods with separate handlers.
		/// </summary>
		public abstract int Power {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='getPower' and count(parameter)=0]"
			[Register ("getPower", "()I", "GetGetPowerHandler")]
			get;
			[Register ("setPower", "(I)V", "GetSetPower_IHandler")]
			set;
		}

		static Delegate cb_getSession;
#pragma warning disable 0169
		static Delegate GetGetSessionHandler ()
		{
			if (cb_getSession == null)
				cb_getSession = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetSession);
			return cb_getSession;
		}

		/// <summary>
		/// Java-to-managed entry for getSession. It returns a new local reference to the Java
		/// object behind the Session that the subclass's getter gives back.
		/// </summary>
		static IntPtr n_GetSession (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Session);
		}
#pragma warning restore 0169

		static Delegate cb_setSession_Lcom_alien_rfid_Session_;
#pragma warning disable 0169
		static Delegate GetSetSession_Lcom_alien_rfid_Session_Handler ()
		{
			if (cb_setSession_Lcom_alien_rfid_Session_ == null)
				cb_setSession_Lcom_alien_rfid_Session_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetSession_Lcom_alien_rfid_Session_);
			return cb_setSession_Lcom_alien_rfid_Session_;
		}

		/// <summary>
		/// Java-to-managed entry for setSession. The borrowed reference is wrapped as a managed
		/// Session with DoNotTransfer before it is assigned.
		/// </summary>
		static void n_SetSession_Lcom_alien_rfid_Session_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.Session p0 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Session> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.Session = p0;
		}
#pragma warning restore 0169

		/// <summary>
		/// Abstract like Power: only subclasses implement it, and Session crosses the boundary as
		/// an object reference, the L in both handler signatures.
		/// </summary>
		public abstract global::Com.Alien.Rfid.Session Session {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='getSession' and count(parameter)=0]"
			[Register ("getSession", "()Lcom/alien/rfid/Session;", "GetGetSessionHandler")]
			get;
			[Register ("setSession", "(Lcom/alien/rfid/Session;)V", "GetSetSession_Lcom_alien_rfid_Session_Handler")]
			set;
		}

		static Delegate cb_getTarget;
#pragma warning disable 0169
		static Delegate GetGetTargetHandler ()
		{
			if (cb_getTarget == null)
				cb_getTarget = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetTarget);
			return cb_getTarget;
		}

		/// <summary>
		/// Java-to-managed entry for getTarget. It follows the same pattern as getSession,
		/// returning a new local reference to the Java object behind the managed Target.
		/// </summary>
		static IntPtr n_GetTarget (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Target);
		}
#pragma warning restore 0169

		static Delegate cb_setTarget_Lcom_alien_rfid_Target_;
#pragma warning disable 0169
		static Delegate GetSetTarget_Lcom_alien_rfid_Target_Handler ()
		{
			if (cb_setTarget_Lcom_alien_rfid_Target_ == null)
				cb_setTarget_Lcom_alien_rfid_Target_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetTarget_Lcom_alien_rfid_Target_);
			return cb_setTarget_Lcom_alien_rfid_Target_;
		}

		/// <summary>
		/// Java-to-managed entry for setTarget. The borrowed reference is wrapped as a managed
		/// Target before the subclass's setter receives it.
		/// </summary>
		static void n_SetTarget_Lcom_alien_rfid_Target_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.Target p0 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Target> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.Target = p0;
		}
#pragma warning restore 0169

		/// <summary>
		/// Abstract pair that a subclass must implement. Java getTarget and setTarget calls on a
		/// managed subclass reach it through the two n_ methods above.
		/// </summary>
		public abstract global::Com.Alien.Rfid.Target Target {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='getTarget' and count(parameter)=0]"
			[Register ("getTarget", "()Lcom/alien/rfid/Target;", "GetGetTargetHandler")]
			get;
			[Register ("setTarget", "(Lcom/alien/rfid/Target;)V", "GetSetTarget_Lcom_alien_rfid_Target_Handler")]
			set;
		}

		static Delegate cb_close;
#pragma warning disable 0169
		static Delegate GetCloseHandler ()
		{
			if (cb_close == null)
				cb_close = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_Close);
			return cb_close;
		}

		/// <summary>
		/// Java-to-managed entry for close. The method takes no arguments and returns nothing, so
		/// only the instance lookup happens before the abstract Close runs.
		/// </summary>
		static void n_Close (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Close ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='close' and count(parameter)=0]"
		[Register ("close", "()V", "GetCloseHandler")]
		public abstract void Close ();

		static Delegate cb_getInfo_Lcom_alien_rfid_RFIDInfo_;
#pragma warning disable 0169
		static Delegate GetGetInfo_Lcom_alien_rfid_RFIDInfo_Handler ()
		{
			if (cb_getInfo_Lcom_alien_rfid_RFIDInfo_ == null)
				cb_getInfo_Lcom_alien_rfid_RFIDInfo_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_GetInfo_Lcom_alien_rfid_RFIDInfo_);
			return cb_getInfo_Lcom_alien_rfid_RFIDInfo_;
		}

		/// <summary>
		/// Java-to-managed entry for getInfo(RFIDInfo), a Java overload separate from the
		/// no-argument getInfo behind Info. The two are told apart by their JNI signatures, so each
		/// has its own cache field and handler, and this one's string result becomes a new Java
		/// string local reference.
		/// </summary>
		static IntPtr n_GetInfo_Lcom_alien_rfid_RFIDInfo_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.RFIDInfo p0 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDInfo> (native_p0, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.GetInfo (p0));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='getInfo' and count(parameter)=1 and parameter[1][@type='com.alien.rfid.RFIDInfo']]"
		[Register ("getInfo", "(Lcom/alien/rfid/RFIDInfo;)Ljava/lang/String;", "GetGetInfo_Lcom_alien_rfid_RFIDInfo_Handler")]
		public abstract string GetInfo (global::Com.Alien.Rfid.RFIDInfo p0);

		static Delegate cb_getQ;
#pragma warning disable 0169
		static Delegate GetGetQHandler ()
		{
			if (cb_getQ == null)
				cb_getQ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetQ);
			return cb_getQ;
		}

		/// <summary>
		/// Java-to-managed entry for getQ. The int from the subclass's GetQ goes back to Java
		/// unchanged.
		/// </summary>
		static int n_GetQ (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.GetQ ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='getQ' and count(parameter)=0]"
		[Register ("getQ", "()I", "GetGetQHandler")]
		public abstract int GetQ ();

		static Delegate cb_inventory_Lcom_alien_rfid_RFIDCallback_;
#pragma warning disable 0169
		static Delegate GetInventory_Lcom_alien_rfid_RFIDCallback_Handler ()
		{
			if (cb_inventory_Lcom_alien_rfid_RFIDCallback_ == null)
				cb_inventory_Lcom_alien_rfid_RFIDCallback_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_Inventory_Lcom_alien_rfid_RFIDCallback_);
			return cb_inventory_Lcom_alien_rfid_RFIDCallback_;
		}

		/// <summary>
		/// Java-to-managed entry for inventory(RFIDCallback). GetObject wraps the borrowed
		/// reference as an IRFIDCallback, and the call goes to the virtual Inventory, so a subclass
		/// override runs in place of the default Java call.
		/// </summary>
		static void n_Inventory_Lcom_alien_rfid_RFIDCallback_ (IntPtr jnienv, IntPtr native__this, IntPtr native__callback)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.IRFIDCallback p0 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.IRFIDCallback> (native__callback, JniHandleOwnership.DoNotTransfer);
			__this.Inventory (p0);
		}
#pragma warning restore 0169

		static Delegate cb_inventory_Lcom_alien_rfid_RFIDCallback_Lcom_alien_rfid_Mask_;
#pragma warning disable 0169
		static Delegate GetInventory_Lcom_alien_rfid_RFIDCallback_Lcom_alien_rfid_Mask_Handler ()
		{
			if (cb_inventory_Lcom_alien_rfid_RFIDCallback_Lcom_alien_rfid_Mask_ == null)
				cb_inventory_Lcom_alien_rfid_RFIDCallback_Lcom_alien_rfid_Mask_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_V) n_Inventory_Lcom_alien_rfid_RFIDCallback_Lcom_alien_rfid_Mask_);
			return cb_inventory_Lcom_alien_rfid_RFIDCallback_Lcom_alien_rfid_Mask_;
		}

		/// <summary>
		/// Java-to-managed entry for inventory(RFIDCallback, Mask). Both borrowed references are
		/// wrapped and passed to the abstract two-argument Inventory, which has no managed default
		/// and must come from a subclass.
		/// </summary>
		static void n_Inventory_Lcom_alien_rfid_RFIDCallback_Lcom_alien_rfid_Mask_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.IRFIDCallback p0 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.IRFIDCallback> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.Mask p1 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Mask> (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.Inventory (p0, p1);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='inventory' and count(parameter)=1 and parameter[1][@type='com.alien.rfid.RFIDCallback']]"
		[Register ("inventory", "(Lcom/alien/rfid/RFIDCallback;)V", "GetInventory_Lcom_alien_rfid_RFIDCallback_Handler")]
		public unsafe virtual void Inventory (global::Com.Alien.Rfid.IRFIDCallback callback)
		{
			// The one-argument inventory has a managed default: it forwards the callback to the
			// Java method unless a subclass overrides it.
			const string __id = "inventory.(Lcom/alien/rfid/RFIDCallback;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// The interface is cast to Java.Lang.Object to reach its handle, so a non-null
				// callback must be a Java.Lang.Object at runtime, or the cast throws
				// InvalidCastException before Java is called. A null callback reaches Java as
				// null.
				__args [0] = new JniArgumentValue (callback == null ? IntPtr.Zero : ((global::Java.Lang.Object) callback).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				// Keeps the callback wrapper reachable until the Java inventory call has returned,
				// so its handle stays valid for the whole call.
				GC.KeepAlive (callback);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='inventory' and count(parameter)=2 and parameter[1][@type='com.alien.rfid.RFIDCallback'] and parameter[2][@type='com.alien.rfid.Mask']]"
		[Register ("inventory", "(Lcom/alien/rfid/RFIDCallback;Lcom/alien/rfid/Mask;)V", "GetInventory_Lcom_alien_rfid_RFIDCallback_Lcom_alien_rfid_Mask_Handler")]
		public abstract void Inventory (global::Com.Alien.Rfid.IRFIDCallback p0, global::Com.Alien.Rfid.Mask p1);

		static Delegate cb_kill_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetKill_Ljava_lang_String_Handler ()
		{
			if (cb_kill_Ljava_lang_String_ == null)
				cb_kill_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_Kill_Ljava_lang_String_);
			return cb_kill_Ljava_lang_String_;
		}

		/// <summary>
		/// Java-to-managed entry for kill(String). The password reference is copied into a managed
		/// string, and the RFIDResult from the virtual Kill becomes a local reference for the JNI
		/// return.
		/// </summary>
		static IntPtr n_Kill_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_killPassword)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_killPassword, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Kill (p0));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='kill' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("kill", "(Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", "GetKill_Ljava_lang_String_Handler")]
		public unsafe virtual global::Com.Alien.Rfid.RFIDResult Kill (string killPassword)
		{
			// Worked key: the name kill, then "(Ljava/lang/String;)" for one string parameter and
			// "Lcom/alien/rfid/RFIDResult;" for the return, matching the signature in the Register
			// attribute above.
			const string __id = "kill.(Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;";
			// Java copy of the password as a local reference. It is deleted in finally after the
			// call, whether the call succeeds or throws.
			IntPtr native_killPassword = JNIEnv.NewString (killPassword);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_killPassword);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				// TransferLocalRef gives the returned reference to the RFIDResult wrapper, so the
				// caller receives a managed object that owns it.
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_killPassword);
			}
		}

		static Delegate cb_kill_Ljava_lang_String_Lcom_alien_rfid_Mask_;
#pragma warning disable 0169
		static Delegate GetKill_Ljava_lang_String_Lcom_alien_rfid_Mask_Handler ()
		{
			if (cb_kill_Ljava_lang_String_Lcom_alien_rfid_Mask_ == null)
				cb_kill_Ljava_lang_String_Lcom_alien_rfid_Mask_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_L) n_Kill_Ljava_lang_String_Lcom_alien_rfid_Mask_);
			return cb_kill_Ljava_lang_String_Lcom_alien_rfid_Mask_;
		}

		/// <summary>
		/// Java-to-managed entry for kill(String, Mask). The string and the Mask are converted from
		/// borrowed references and handed to the abstract overload, which has no managed default.
		/// </summary>
		static IntPtr n_Kill_Ljava_lang_String_Lcom_alien_rfid_Mask_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.Mask p1 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Mask> (native_p1, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Kill (p0, p1));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='kill' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='com.alien.rfid.Mask']]"
		[Register ("kill", "(Ljava/lang/String;Lcom/alien/rfid/Mask;)Lcom/alien/rfid/RFIDResult;", "GetKill_Ljava_lang_String_Lcom_alien_rfid_Mask_Handler")]
		public abstract global::Com.Alien.Rfid.RFIDResult Kill (string p0, global::Com.Alien.Rfid.Mask p1);

		static Delegate cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_;
#pragma warning disable 0169
		static Delegate GetLock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Handler ()
		{
			if (cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_ == null)
				cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_L) n_Lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_);
			return cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_;
		}

		/// <summary>
		/// Java-to-managed entry for lock(LockFields, LockType). Both borrowed references are
		/// wrapped with DoNotTransfer and passed to the virtual two-argument Lock.
		/// </summary>
		static IntPtr n_Lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_ (IntPtr jnienv, IntPtr native__this, IntPtr native_fields, IntPtr native_lockType)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.LockFields p0 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.LockFields> (native_fields, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.LockType p1 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.LockType> (native_lockType, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Lock (p0, p1));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='lock' and count(parameter)=2 and parameter[1][@type='com.alien.rfid.LockFields'] and parameter[2][@type='com.alien.rfid.LockType']]"
		[Register ("lock", "(Lcom/alien/rfid/LockFields;Lcom/alien/rfid/LockType;)Lcom/alien/rfid/RFIDResult;", "GetLock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Handler")]
		public unsafe virtual global::Com.Alien.Rfid.RFIDResult Lock (global::Com.Alien.Rfid.LockFields fields, global::Com.Alien.Rfid.LockType lockType)
		{
			const string __id = "lock.(Lcom/alien/rfid/LockFields;Lcom/alien/rfid/LockType;)Lcom/alien/rfid/RFIDResult;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				// fields exposes Handle directly, while lockType is cast to Java.Lang.Object to
				// reach one, so a non-null lockType must be a Java.Lang.Object at runtime. Either
				// argument, when null, reaches Java as null.
				__args [0] = new JniArgumentValue (fields == null ? IntPtr.Zero : fields.Handle);
				__args [1] = new JniArgumentValue (lockType == null ? IntPtr.Zero : ((global::Java.Lang.Object) lockType).Handle);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Both argument wrappers stay reachable until the Java call returns, for the same
				// reason as in the Mask setter.
				GC.KeepAlive (fields);
				GC.KeepAlive (lockType);
			}
		}

		static Delegate cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Lcom_alien_rfid_Mask_;
#pragma warning disable 0169
		static Delegate GetLock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Lcom_alien_rfid_Mask_Handler ()
		{
			if (cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Lcom_alien_rfid_Mask_ == null)
				cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Lcom_alien_rfid_Mask_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLL_L) n_Lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Lcom_alien_rfid_Mask_);
			return cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Lcom_alien_rfid_Mask_;
		}

		/// <summary>
		/// Java-to-managed entry for lock(LockFields, LockType, Mask). It converts the three
		/// borrowed references in Java parameter order and calls the virtual three-argument Lock.
		/// </summary>
		static IntPtr n_Lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Lcom_alien_rfid_Mask_ (IntPtr jnienv, IntPtr native__this, IntPtr native_fields, IntPtr native_lockType, IntPtr native_mask)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.LockFields p0 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.LockFields> (native_fields, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.LockType p1 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.LockType> (native_lockType, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.Mask p2 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Mask> (native_mask, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Lock (p0, p1, p2));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='lock' and count(parameter)=3 and parameter[1][@type='com.alien.rfid.LockFields'] and parameter[2][@type='com.alien.rfid.LockType'] and parameter[3][@type='com.alien.rfid.Mask']]"
		[Register ("lock", "(Lcom/alien/rfid/LockFields;Lcom/alien/rfid/LockType;Lcom/alien/rfid/Mask;)Lcom/alien/rfid/RFIDResult;", "GetLock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Lcom_alien_rfid_Mask_Handler")]
		public unsafe virtual global::Com.Alien.Rfid.RFIDResult Lock (global::Com.Alien.Rfid.LockFields fields, global::Com.Alien.Rfid.LockType lockType, global::Com.Alien.Rfid.Mask mask)
		{
			const string __id = "lock.(Lcom/alien/rfid/LockFields;Lcom/alien/rfid/LockType;Lcom/alien/rfid/Mask;)Lcom/alien/rfid/RFIDResult;";
			try {
				// Slots follow the Java parameter order exactly: fields, lockType, then mask.
				// Swapping two of them would hand Java an object of the wrong type for that
				// parameter.
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (fields == null ? IntPtr.Zero : fields.Handle);
				__args [1] = new JniArgumentValue (lockType == null ? IntPtr.Zero : ((global::Java.Lang.Object) lockType).Handle);
				__args [2] = new JniArgumentValue (mask == null ? IntPtr.Zero : mask.Handle);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (fields);
				GC.KeepAlive (lockType);
				GC.KeepAlive (mask);
			}
		}

		static Delegate cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Lcom_alien_rfid_Mask_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetLock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Lcom_alien_rfid_Mask_Ljava_lang_String_Handler ()
		{
			if (cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Lcom_alien_rfid_Mask_Ljava_lang_String_ == null)
				cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Lcom_alien_rfid_Mask_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLLL_L) n_Lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Lcom_alien_rfid_Mask_Ljava_lang_String_);
			return cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Lcom_alien_rfid_Mask_Ljava_lang_String_;
		}

		/// <summary>
		/// Java-to-managed entry for the four-argument lock, which adds a string. It converts p0 to
		/// p3 in order and calls the abstract overload that a subclass must implement.
		/// </summary>
		static IntPtr n_Lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Lcom_alien_rfid_Mask_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2, IntPtr native_p3)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.LockFields p0 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.LockFields> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.LockType p1 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.LockType> (native_p1, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.Mask p2 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Mask> (native_p2, JniHandleOwnership.DoNotTransfer);
			string p3 = JNIEnv.GetString (native_p3, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Lock (p0, p1, p2, p3));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='lock' and count(parameter)=4 and parameter[1][@type='com.alien.rfid.LockFields'] and parameter[2][@type='com.alien.rfid.LockType'] and parameter[3][@type='com.alien.rfid.Mask'] and parameter[4][@type='java.lang.String']]"
		[Register ("lock", "(Lcom/alien/rfid/LockFields;Lcom/alien/rfid/LockType;Lcom/alien/rfid/Mask;Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", "GetLock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Lcom_alien_rfid_Mask_Ljava_lang_String_Handler")]
		public abstract global::Com.Alien.Rfid.RFIDResult Lock (global::Com.Alien.Rfid.LockFields p0, global::Com.Alien.Rfid.LockType p1, global::Com.Alien.Rfid.Mask p2, string p3);

		static Delegate cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetLock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Ljava_lang_String_Handler ()
		{
			if (cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Ljava_lang_String_ == null)
				cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLL_L) n_Lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Ljava_lang_String_);
			return cb_lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Ljava_lang_String_;
		}

		/// <summary>
		/// Java-to-managed entry for lock(LockFields, LockType, String). The password is copied
		/// into a managed string before the virtual three-argument Lock with a string runs.
		/// </summary>
		static IntPtr n_Lock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_fields, IntPtr native_lockType, IntPtr native_accessPassword)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.LockFields p0 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.LockFields> (native_fields, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.LockType p1 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.LockType> (native_lockType, JniHandleOwnership.DoNotTransfer);
			string p2 = JNIEnv.GetString (native_accessPassword, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Lock (p0, p1, p2));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='lock' and count(parameter)=3 and parameter[1][@type='com.alien.rfid.LockFields'] and parameter[2][@type='com.alien.rfid.LockType'] and parameter[3][@type='java.lang.String']]"
		[Register ("lock", "(Lcom/alien/rfid/LockFields;Lcom/alien/rfid/LockType;Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", "GetLock_Lcom_alien_rfid_LockFields_Lcom_alien_rfid_LockType_Ljava_lang_String_Handler")]
		public unsafe virtual global::Com.Alien.Rfid.RFIDResult Lock (global::Com.Alien.Rfid.LockFields fields, global::Com.Alien.Rfid.LockType lockType, string accessPassword)
		{
			const string __id = "lock.(Lcom/alien/rfid/LockFields;Lcom/alien/rfid/LockType;Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;";
			// The password becomes a local Java string before the argument array is filled, and it
			// is deleted in finally along with keeping fields and lockType reachable.
			IntPtr native_accessPassword = JNIEnv.NewString (accessPassword);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (fields == null ? IntPtr.Zero : fields.Handle);
				__args [1] = new JniArgumentValue (lockType == null ? IntPtr.Zero : ((global::Java.Lang.Object) lockType).Handle);
				__args [2] = new JniArgumentValue (native_accessPassword);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_accessPassword);
				GC.KeepAlive (fields);
				GC.KeepAlive (lockType);
			}
		}

		static Delegate cb_read;
#pragma warning disable 0169
		static Delegate GetReadHandler ()
		{
			if (cb_read == null)
				cb_read = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_Read);
			return cb_read;
		}

		/// <summary>
		/// Java-to-managed entry for read(). There are no arguments to convert, and the RFIDResult
		/// from the virtual Read becomes a local reference for the JNI return.
		/// </summary>
		static IntPtr n_Read (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Read ());
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='read' and count(parameter)=0]"
		[Register ("read", "()Lcom/alien/rfid/RFIDResult;", "GetReadHandler")]
		public unsafe virtual global::Com.Alien.Rfid.RFIDResult Read ()
		{
			const string __id = "read.()Lcom/alien/rfid/RFIDResult;";
			try {
				// A null argument pointer is enough here because the Java method takes no
				// parameters.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}

		static Delegate cb_read_Lcom_alien_rfid_Bank_II;
#pragma warning disable 0169
		static Delegate GetRead_Lcom_alien_rfid_Bank_IIHandler ()
		{
			if (cb_read_Lcom_alien_rfid_Bank_II == null)
				cb_read_Lcom_alien_rfid_Bank_II = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLII_L) n_Read_Lcom_alien_rfid_Bank_II);
			return cb_read_Lcom_alien_rfid_Bank_II;
		}

		/// <summary>
		/// Java-to-managed entry for read(Bank, int, int). wordPointer and wordCount arrive as
		/// plain ints and pass through unchanged, and only the Bank reference needs wrapping.
		/// </summary>
		static IntPtr n_Read_Lcom_alien_rfid_Bank_II (IntPtr jnienv, IntPtr native__this, IntPtr native_bank, int wordPointer, int wordCount)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.Bank p0 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Bank> (native_bank, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Read (p0, wordPointer, wordCount));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='read' and count(parameter)=3 and parameter[1][@type='com.alien.rfid.Bank'] and parameter[2][@type='int'] and parameter[3][@type='int']]"
		[Register ("read", "(Lcom/alien/rfid/Bank;II)Lcom/alien/rfid/RFIDResult;", "GetRead_Lcom_alien_rfid_Bank_IIHandler")]
		public unsafe virtual global::Com.Alien.Rfid.RFIDResult Read (global::Com.Alien.Rfid.Bank bank, int wordPointer, int wordCount)
		{
			const string __id = "read.(Lcom/alien/rfid/Bank;II)Lcom/alien/rfid/RFIDResult;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (bank == null ? IntPtr.Zero : ((global::Java.Lang.Object) bank).Handle);
				// Worked example: Read(bank, 2, 4) fills the three slots with the bank handle, 2
				// and 4. No range check happens on this side, so a value such as a negative count
				// reaches Java as given.
				__args [1] = new JniArgumentValue (wordPointer);
				__args [2] = new JniArgumentValue (wordCount);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (bank);
			}
		}

		static Delegate cb_read_Lcom_alien_rfid_Bank_IILcom_alien_rfid_Mask_;
#pragma warning disable 0169
		static Delegate GetRead_Lcom_alien_rfid_Bank_IILcom_alien_rfid_Mask_Handler ()
		{
			if (cb_read_Lcom_alien_rfid_Bank_IILcom_alien_rfid_Mask_ == null)
				cb_read_Lcom_alien_rfid_Bank_IILcom_alien_rfid_Mask_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLIIL_L) n_Read_Lcom_alien_rfid_Bank_IILcom_alien_rfid_Mask_);
			return cb_read_Lcom_alien_rfid_Bank_IILcom_alien_rfid_Mask_;
		}

		/// <summary>
		/// Java-to-managed entry for read(Bank, int, int, Mask). The mask variable is named p3
		/// after its place as the fourth Java parameter, and the call goes to the virtual
		/// four-argument Read.
		/// </summary>
		static IntPtr n_Read_Lcom_alien_rfid_Bank_IILcom_alien_rfid_Mask_ (IntPtr jnienv, IntPtr native__this, IntPtr native_bank, int wordPointer, int wordCount, IntPtr native_mask)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.Bank p0 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Bank> (native_bank, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.Mask p3 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Mask> (native_mask, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Read (p0, wordPointer, wordCount, p3));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='read' and count(parameter)=4 and parameter[1][@type='com.alien.rfid.Bank'] and parameter[2][@type='int'] and parameter[3][@type='int'] and parameter[4][@type='com.alien.rfid.Mask']]"
		[Register ("read", "(Lcom/alien/rfid/Bank;IILcom/alien/rfid/Mask;)Lcom/alien/rfid/RFIDResult;", "GetRead_Lcom_alien_rfid_Bank_IILcom_alien_rfid_Mask_Handler")]
		public unsafe virtual global::Com.Alien.Rfid.RFIDResult Read (global::Com.Alien.Rfid.Bank bank, int wordPointer, int wordCount, global::Com.Alien.Rfid.Mask mask)
		{
			const string __id = "read.(Lcom/alien/rfid/Bank;IILcom/alien/rfid/Mask;)Lcom/alien/rfid/RFIDResult;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue (bank == null ? IntPtr.Zero : ((global::Java.Lang.Object) bank).Handle);
				__args [1] = new JniArgumentValue (wordPointer);
				__args [2] = new JniArgumentValue (wordCount);
				// The mask takes the fourth slot, and null becomes a Java null. Both bank and mask
				// are kept reachable in finally.
				__args [3] = new JniArgumentValue (mask == null ? IntPtr.Zero : mask.Handle);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (bank);
				GC.KeepAlive (mask);
			}
		}

		static Delegate cb_read_Lcom_alien_rfid_Bank_IILcom_alien_rfid_Mask_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetRead_Lcom_alien_rfid_Bank_IILcom_alien_rfid_Mask_Ljava_lang_String_Handler ()
		{
			if (cb_read_Lcom_alien_rfid_Bank_IILcom_alien_rfid_Mask_Ljava_lang_String_ == null)
				cb_read_Lcom_alien_rfid_Bank_IILcom_alien_rfid_Mask_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLIILL_L) n_Read_Lcom_alien_rfid_Bank_IILcom_alien_rfid_Mask_Ljava_lang_String_);
			return cb_read_Lcom_alien_rfid_Bank_IILcom_alien_rfid_Mask_Ljava_lang_String_;
		}

		/// <summary>
		/// Java-to-managed entry for the five-argument read. It converts the bank, the mask and the
		/// trailing string, then calls the abstract overload, which has no managed default.
		/// </summary>
		static IntPtr n_Read_Lcom_alien_rfid_Bank_IILcom_alien_rfid_Mask_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, int p1, int p2, IntPtr native_p3, IntPtr native_p4)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.Bank p0 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Bank> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.Mask p3 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Mask> (native_p3, JniHandleOwnership.DoNotTransfer);
			string p4 = JNIEnv.GetString (native_p4, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Read (p0, p1, p2, p3, p4));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='read' and count(parameter)=5 and parameter[1][@type='com.alien.rfid.Bank'] and parameter[2][@type='int'] and parameter[3][@type='int'] and parameter[4][@type='com.alien.rfid.Mask'] and parameter[5][@type='java.lang.String']]"
		[Register ("read", "(Lcom/alien/rfid/Bank;IILcom/alien/rfid/Mask;Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", "GetRead_Lcom_alien_rfid_Bank_IILcom_alien_rfid_Mask_Ljava_lang_String_Handler")]
		public abstract global::Com.Alien.Rfid.RFIDResult Read (global::Com.Alien.Rfid.Bank p0, int p1, int p2, global::Com.Alien.Rfid.Mask p3, string p4);

		static Delegate cb_read_Lcom_alien_rfid_Bank_IILjava_lang_String_;
#pragma warning disable 0169
		static Delegate GetRead_Lcom_alien_rfid_Bank_IILjava_lang_String_Handler ()
		{
			if (cb_read_Lcom_alien_rfid_Bank_IILjava_lang_String_ == null)
				cb_read_Lcom_alien_rfid_Bank_IILjava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLIIL_L) n_Read_Lcom_alien_rfid_Bank_IILjava_lang_String_);
			return cb_read_Lcom_alien_rfid_Bank_IILjava_lang_String_;
		}

		/// <summary>
		/// Java-to-managed entry for read(Bank, int, int, String). The password reference is copied
		/// into a managed string before the virtual Read with a password runs.
		/// </summary>
		static IntPtr n_Read_Lcom_alien_rfid_Bank_IILjava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_bank, int wordPointer, int wordCount, IntPtr native_accessPassword)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.Bank p0 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Bank> (native_bank, JniHandleOwnership.DoNotTransfer);
			string p3 = JNIEnv.GetString (native_accessPassword, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Read (p0, wordPointer, wordCount, p3));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='read' and count(parameter)=4 and parameter[1][@type='com.alien.rfid.Bank'] and parameter[2][@type='int'] and parameter[3][@type='int'] and parameter[4][@type='java.lang.String']]"
		[Register ("read", "(Lcom/alien/rfid/Bank;IILjava/lang/String;)Lcom/alien/rfid/RFIDResult;", "GetRead_Lcom_alien_rfid_Bank_IILjava_lang_String_Handler")]
		public unsafe virtual global::Com.Alien.Rfid.RFIDResult Read (global::Com.Alien.Rfid.Bank bank, int wordPointer, int wordCount, string accessPassword)
		{
			const string __id = "read.(Lcom/alien/rfid/Bank;IILjava/lang/String;)Lcom/alien/rfid/RFIDResult;";
			// Local Java string for the password, deleted in finally after the Java read returns
			// or throws.
			IntPtr native_accessPassword = JNIEnv.NewString (accessPassword);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue (bank == null ? IntPtr.Zero : ((global::Java.Lang.Object) bank).Handle);
				__args [1] = new JniArgumentValue (wordPointer);
				__args [2] = new JniArgumentValue (wordCount);
				__args [3] = new JniArgumentValue (native_accessPassword);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_accessPassword);
				GC.KeepAlive (bank);
			}
		}

		static Delegate cb_read_Lcom_alien_rfid_Mask_;
#pragma warning disable 0169
		static Delegate GetRead_Lcom_alien_rfid_Mask_Handler ()
		{
			if (cb_read_Lcom_alien_rfid_Mask_ == null)
				cb_read_Lcom_alien_rfid_Mask_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_Read_Lcom_alien_rfid_Mask_);
			return cb_read_Lcom_alien_rfid_Mask_;
		}

		/// <summary>
		/// Java-to-managed entry for read(Mask). It wraps the borrowed Mask and calls the abstract
		/// one-argument Read that a subclass supplies.
		/// </summary>
		static IntPtr n_Read_Lcom_alien_rfid_Mask_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.Mask p0 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Mask> (native_p0, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Read (p0));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='read' and count(parameter)=1 and parameter[1][@type='com.alien.rfid.Mask']]"
		[Register ("read", "(Lcom/alien/rfid/Mask;)Lcom/alien/rfid/RFIDResult;", "GetRead_Lcom_alien_rfid_Mask_Handler")]
		public abstract global::Com.Alien.Rfid.RFIDResult Read (global::Com.Alien.Rfid.Mask p0);

		static Delegate cb_setQ_I;
#pragma warning disable 0169
		static Delegate GetSetQ_IHandler ()
		{
			if (cb_setQ_I == null)
				cb_setQ_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_SetQ_I);
			return cb_setQ_I;
		}

		/// <summary>
		/// Java-to-managed entry for setQ. The int passes to the abstract SetQ unchanged.
		/// </summary>
		static void n_SetQ_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetQ (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='setQ' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("setQ", "(I)V", "GetSetQ_IHandler")]
		public abstract void SetQ (int p0);

		static Delegate cb_stop;
#pragma warning disable 0169
		static Delegate GetStopHandler ()
		{
			if (cb_stop == null)
				cb_stop = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_Stop);
			return cb_stop;
		}

		/// <summary>
		/// Java-to-managed entry for stop. As with close, there are no arguments or result, so it
		/// only looks up the instance and calls the abstract Stop.
		/// </summary>
		static void n_Stop (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Stop ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='stop' and count(parameter)=0]"
		[Register ("stop", "()V", "GetStopHandler")]
		public abstract void Stop ();

		static Delegate cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_;
#pragma warning disable 0169
		static Delegate GetWrite_Lcom_alien_rfid_Bank_ILjava_lang_String_Handler ()
		{
			if (cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_ == null)
				cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLIL_L) n_Write_Lcom_alien_rfid_Bank_ILjava_lang_String_);
			return cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_;
		}

		/// <summary>
		/// Java-to-managed entry for write(Bank, int, String). The data string is copied into
		/// managed memory, and the RFIDResult from the virtual Write becomes a local reference for
		/// the JNI return.
		/// </summary>
		static IntPtr n_Write_Lcom_alien_rfid_Bank_ILjava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_bank, int wordPointer, IntPtr native_data)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.Bank p0 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Bank> (native_bank, JniHandleOwnership.DoNotTransfer);
			string p2 = JNIEnv.GetString (native_data, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Write (p0, wordPointer, p2));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='write' and count(parameter)=3 and parameter[1][@type='com.alien.rfid.Bank'] and parameter[2][@type='int'] and parameter[3][@type='java.lang.String']]"
		[Register ("write", "(Lcom/alien/rfid/Bank;ILjava/lang/String;)Lcom/alien/rfid/RFIDResult;", "GetWrite_Lcom_alien_rfid_Bank_ILjava_lang_String_Handler")]
		public unsafe virtual global::Com.Alien.Rfid.RFIDResult Write (global::Com.Alien.Rfid.Bank bank, int wordPointer, string data)
		{
			const string __id = "write.(Lcom/alien/rfid/Bank;ILjava/lang/String;)Lcom/alien/rfid/RFIDResult;";
			// Java copy of data as a local reference. It is deleted in finally, and bank is kept
			// reachable there until the call ends.
			IntPtr native_data = JNIEnv.NewString (data);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (bank == null ? IntPtr.Zero : ((global::Java.Lang.Object) bank).Handle);
				__args [1] = new JniArgumentValue (wordPointer);
				__args [2] = new JniArgumentValue (native_data);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_data);
				GC.KeepAlive (bank);
			}
		}

		static Delegate cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_Lcom_alien_rfid_Mask_;
#pragma warning disable 0169
		static Delegate GetWrite_Lcom_alien_rfid_Bank_ILjava_lang_String_Lcom_alien_rfid_Mask_Handler ()
		{
			if (cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_Lcom_alien_rfid_Mask_ == null)
				cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_Lcom_alien_rfid_Mask_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLILL_L) n_Write_Lcom_alien_rfid_Bank_ILjava_lang_String_Lcom_alien_rfid_Mask_);
			return cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_Lcom_alien_rfid_Mask_;
		}

		/// <summary>
		/// Java-to-managed entry for write(Bank, int, String, Mask). It converts the bank, the data
		/// and the mask in parameter order and calls the virtual four-argument Write.
		/// </summary>
		static IntPtr n_Write_Lcom_alien_rfid_Bank_ILjava_lang_String_Lcom_alien_rfid_Mask_ (IntPtr jnienv, IntPtr native__this, IntPtr native_bank, int wordPointer, IntPtr native_data, IntPtr native_mask)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.Bank p0 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Bank> (native_bank, JniHandleOwnership.DoNotTransfer);
			string p2 = JNIEnv.GetString (native_data, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.Mask p3 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Mask> (native_mask, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Write (p0, wordPointer, p2, p3));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='write' and count(parameter)=4 and parameter[1][@type='com.alien.rfid.Bank'] and parameter[2][@type='int'] and parameter[3][@type='java.lang.String'] and parameter[4][@type='com.alien.rfid.Mask']]"
		[Register ("write", "(Lcom/alien/rfid/Bank;ILjava/lang/String;Lcom/alien/rfid/Mask;)Lcom/alien/rfid/RFIDResult;", "GetWrite_Lcom_alien_rfid_Bank_ILjava_lang_String_Lcom_alien_rfid_Mask_Handler")]
		public unsafe virtual global::Com.Alien.Rfid.RFIDResult Write (global::Com.Alien.Rfid.Bank bank, int wordPointer, string data, global::Com.Alien.Rfid.Mask mask)
		{
			const string __id = "write.(Lcom/alien/rfid/Bank;ILjava/lang/String;Lcom/alien/rfid/Mask;)Lcom/alien/rfid/RFIDResult;";
			IntPtr native_data = JNIEnv.NewString (data);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue (bank == null ? IntPtr.Zero : ((global::Java.Lang.Object) bank).Handle);
				__args [1] = new JniArgumentValue (wordPointer);
				__args [2] = new JniArgumentValue (native_data);
				// The mask goes in the last slot, after the data string, matching the order of the
				// Java signature. A null mask is passed as Java null.
				__args [3] = new JniArgumentValue (mask == null ? IntPtr.Zero : mask.Handle);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_data);
				GC.KeepAlive (bank);
				GC.KeepAlive (mask);
			}
		}

		static Delegate cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_Lcom_alien_rfid_Mask_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetWrite_Lcom_alien_rfid_Bank_ILjava_lang_String_Lcom_alien_rfid_Mask_Ljava_lang_String_Handler ()
		{
			if (cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_Lcom_alien_rfid_Mask_Ljava_lang_String_ == null)
				cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_Lcom_alien_rfid_Mask_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLILLL_L) n_Write_Lcom_alien_rfid_Bank_ILjava_lang_String_Lcom_alien_rfid_Mask_Ljava_lang_String_);
			return cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_Lcom_alien_rfid_Mask_Ljava_lang_String_;
		}

		/// <summary>
		/// Java-to-managed entry for the five-argument write. Both strings are copied into managed
		/// strings, and the call goes to the abstract overload, which has no managed default.
		/// </summary>
		static IntPtr n_Write_Lcom_alien_rfid_Bank_ILjava_lang_String_Lcom_alien_rfid_Mask_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, int p1, IntPtr native_p2, IntPtr native_p3, IntPtr native_p4)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.Bank p0 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Bank> (native_p0, JniHandleOwnership.DoNotTransfer);
			string p2 = JNIEnv.GetString (native_p2, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.Mask p3 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Mask> (native_p3, JniHandleOwnership.DoNotTransfer);
			string p4 = JNIEnv.GetString (native_p4, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Write (p0, p1, p2, p3, p4));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='write' and count(parameter)=5 and parameter[1][@type='com.alien.rfid.Bank'] and parameter[2][@type='int'] and parameter[3][@type='java.lang.String'] and parameter[4][@type='com.alien.rfid.Mask'] and parameter[5][@type='java.lang.String']]"
		[Register ("write", "(Lcom/alien/rfid/Bank;ILjava/lang/String;Lcom/alien/rfid/Mask;Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", "GetWrite_Lcom_alien_rfid_Bank_ILjava_lang_String_Lcom_alien_rfid_Mask_Ljava_lang_String_Handler")]
		public abstract global::Com.Alien.Rfid.RFIDResult Write (global::Com.Alien.Rfid.Bank p0, int p1, string p2, global::Com.Alien.Rfid.Mask p3, string p4);

		static Delegate cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetWrite_Lcom_alien_rfid_Bank_ILjava_lang_String_Ljava_lang_String_Handler ()
		{
			if (cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_Ljava_lang_String_ == null)
				cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLILL_L) n_Write_Lcom_alien_rfid_Bank_ILjava_lang_String_Ljava_lang_String_);
			return cb_write_Lcom_alien_rfid_Bank_ILjava_lang_String_Ljava_lang_String_;
		}

		/// <summary>
		/// Java-to-managed entry for write(Bank, int, String, String). The data and the password
		/// arrive as two separate borrowed string references, and each is copied before the virtual
		/// Write runs.
		/// </summary>
		static IntPtr n_Write_Lcom_alien_rfid_Bank_ILjava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_bank, int wordPointer, IntPtr native_data, IntPtr native_accessPassword)
		{
			global::Com.Alien.Rfid.RFIDReader __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Alien.Rfid.Bank p0 = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.Bank> (native_bank, JniHandleOwnership.DoNotTransfer);
			string p2 = JNIEnv.GetString (native_data, JniHandleOwnership.DoNotTransfer);
			string p3 = JNIEnv.GetString (native_accessPassword, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Write (p0, wordPointer, p2, p3));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDReader']/method[@name='write' and count(parameter)=4 and parameter[1][@type='com.alien.rfid.Bank'] and parameter[2][@type='int'] and parameter[3][@type='java.lang.String'] and parameter[4][@type='java.lang.String']]"
		[Register ("write", "(Lcom/alien/rfid/Bank;ILjava/lang/String;Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;", "GetWrite_Lcom_alien_rfid_Bank_ILjava_lang_String_Ljava_lang_String_Handler")]
		public unsafe virtual global::Com.Alien.Rfid.RFIDResult Write (global::Com.Alien.Rfid.Bank bank, int wordPointer, string data, string accessPassword)
		{
			const string __id = "write.(Lcom/alien/rfid/Bank;ILjava/lang/String;Ljava/lang/String;)Lcom/alien/rfid/RFIDResult;";
			// Each string gets its own local Java reference. The finally block deletes both once
			// the call completes and keeps bank reachable until then.
			IntPtr native_data = JNIEnv.NewString (data);
			IntPtr native_accessPassword = JNIEnv.NewString (accessPassword);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue (bank == null ? IntPtr.Zero : ((global::Java.Lang.Object) bank).Handle);
				__args [1] = new JniArgumentValue (wordPointer);
				__args [2] = new JniArgumentValue (native_data);
				__args [3] = new JniArgumentValue (native_accessPassword);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_data);
				JNIEnv.DeleteLocalRef (native_accessPassword);
				GC.KeepAlive (bank);
			}
		}
		
		/// <summary>
		/// Shared member table for every call in this class. It records the Java class name and the
		/// managed type, and caches each method lookup by its name.signature key. As a static
		/// readonly initializer, it is set when the type initializes, before any property or
		/// constructor above reads it, even though it is declared last.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/alien/rfid/RFIDReader", typeof (RFIDReader));
	}
}
