/*
 * Wraps a Java result object and exposes its data, error code and success flag as virtual
 * properties. Reading a property from managed code calls the Java getter through the shared member
 * table. The static n_ methods run in the opposite direction: Java calls them when a getter is
 * invoked on an object whose managed subclass overrides it, and each returns that managed
 * property's value. Each Get...Handler method creates its callback delegate on first use and keeps
 * it in a static field, so the same delegate stays reachable for later calls.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Alien.Rfid
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDResult']"
	[global::Android.Runtime.Register ("com/alien/rfid/RFIDResult", DoNotGenerateAcw=true)]
	public class RFIDResult : global::Java.Lang.Object
	{
		/// <summary>
		/// Stays null until GetGetDataHandler first runs; after that the stored delegate is reused.
		/// </summary>
		static Delegate? cb_getData;
#pragma warning disable 0169
		static Delegate GetGetDataHandler ()
		{
			if (cb_getData == null)
				cb_getData = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetData);
			return cb_getData;
		}

		static IntPtr n_GetData (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer is used because the handle belongs to the Java caller, so the wrapper
			// that is looked up must not take ownership of it or release it.
			global::Com.Alien.Rfid.RFIDResult __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Turns the managed object into a new local reference that Java receives as the return
			// value.
			return JNIEnv.ToLocalJniHandle (__this.Data);
		}
#pragma warning restore 0169

		static Delegate? cb_getError;
#pragma warning disable 0169
		static Delegate GetGetErrorHandler ()
		{
			if (cb_getError == null)
				cb_getError = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetError);
			return cb_getError;
		}

		static int n_GetError (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Alien.Rfid.RFIDResult __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Int and bool results need no handle conversion and are returned as they are.
			return __this.Error;
		}
#pragma warning restore 0169

		static Delegate? cb_isSuccess;
#pragma warning disable 0169
		static Delegate GetIsSuccessHandler ()
		{
			if (cb_isSuccess == null)
				cb_isSuccess = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_IsSuccess);
			return cb_isSuccess;
		}

		static bool n_IsSuccess (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Alien.Rfid.RFIDResult __this = global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDResult> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.IsSuccess;
		}
#pragma warning restore 0169

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/alien/rfid/RFIDResult", typeof (RFIDResult));

		/// <summary>
		/// The JNI class handle from the shared member table; the new modifier hides the base class
		/// member of the same name.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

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
		/// Protected, so only the runtime's wrapping path and subclasses can construct it; transfer
		/// decides who owns javaReference.
		/// </summary>
		protected RFIDResult (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDResult']/method[@name='getData' and count(parameter)=0]"
		public virtual unsafe global::Java.Lang.Object Data {
			[global::Android.Runtime.Register ("getData", "()Ljava/lang/Object;", "GetGetDataHandler")]
			get {
				const string __id = "getData.()Ljava/lang/Object;";
				// Dispatches virtually on the Java object, so an overriding getData runs. The
				// local reference it returns is then owned by the wrapper that GetObject produces.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDResult']/method[@name='getError' and count(parameter)=0]"
		public virtual unsafe int Error {
			[global::Android.Runtime.Register ("getError", "()I", "GetGetErrorHandler")]
			get {
				const string __id = "getError.()I";
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDResult']/method[@name='isSuccess' and count(parameter)=0]"
		public virtual unsafe bool IsSuccess {
			[global::Android.Runtime.Register ("isSuccess", "()Z", "GetIsSuccessHandler")]
			get {
				const string __id = "isSuccess.()Z";
				return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
			}
		}

	}
}
