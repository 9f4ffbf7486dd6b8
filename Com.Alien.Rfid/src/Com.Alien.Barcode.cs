/*
 * A managed wrapper for a Java barcode reader. Every member forwards to the Java object through
 * JNI, using the ids cached in _members. The Context constructor creates the Java instance and
 * binds it to this object. Start hands the reader an IBarcodeCallback, whose OnBarcodeRead
 * receives each read as a string. IsRunning and Stop query and end the reading.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Alien.Barcode {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.alien.barcode']/class[@name='BarcodeReader']"
	[global::Android.Runtime.Register ("com/alien/barcode/BarcodeReader", DoNotGenerateAcw=true)]
	public partial class BarcodeReader : global::Java.Lang.Object {
		/// <summary>
		/// This is a JNI member cache for the Java class. Each property and method below looks up
		/// its method ids here by a "name.signature" key.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/alien/barcode/BarcodeReader", typeof (BarcodeReader));

		internal static IntPtr class_ref {
			get {
				// This is the handle of the Java class object, shared by every instance.
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// This constructor wraps an existing Java reference. The transfer value says whether this
		/// object takes over that reference.
		/// </summary>
		protected BarcodeReader (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.alien.barcode']/class[@name='BarcodeReader']/constructor[@name='BarcodeReader' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
		[Register (".ctor", "(Landroid/content/Context;)V", "")]
		public unsafe BarcodeReader (global::Android.Content.Context p0) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// The signature takes one Context and returns void.
			const string __id = "(Landroid/content/Context;)V";

			// A handle may already be set, for example when a subclass has created the Java
			// object. In that case no second instance is created.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null context is passed to Java as a null reference.
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), __args);
				// The local reference becomes this object's handle before FinishCreateInstance
				// runs, so the Java instance is already bound to this object.
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance (__id, this, __args);
			} finally {
				// This keeps p0, and the handle passed above, from being collected before the JNI
				// call returns.
				global::System.GC.KeepAlive (p0);
			}
		}

		public virtual unsafe bool IsRunning {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.barcode']/class[@name='BarcodeReader']/method[@name='isRunning' and count(parameter)=0]"
			[Register ("isRunning", "()Z", "")]
			get {
				const string __id = "isRunning.()Z";
				// The call is virtual, so an override on the Java side runs. The null argument
				// pointer means the method takes no arguments.
				return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.barcode']/class[@name='BarcodeReader']/method[@name='start' and count(parameter)=1 and parameter[1][@type='com.alien.barcode.BarcodeCallback']]"
		[Register ("start", "(Lcom/alien/barcode/BarcodeCallback;)V", "")]
		public virtual unsafe void Start (global::Com.Alien.Barcode.IBarcodeCallback p0)
		{
			const string __id = "start.(Lcom/alien/barcode/BarcodeCallback;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null callback is passed to Java as a null reference. What the reader then does
				// is decided on the Java side.
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				// This keeps the callback alive until Java has received its handle.
				global::System.GC.KeepAlive (p0);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.barcode']/class[@name='BarcodeReader']/method[@name='stop' and count(parameter)=0]"
		[Register ("stop", "()V", "")]
		public virtual unsafe void Stop ()
		{
			const string __id = "stop.()V";
			// This takes no arguments and calls the Java stop method on this instance's handle.
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
		}
	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.alien.barcode']/interface[@name='BarcodeCallback']"
	[Register ("com/alien/barcode/BarcodeCallback", "", "")]
	public partial interface IBarcodeCallback : IJavaObject, IJavaPeerable {
		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.barcode']/interface[@name='BarcodeCallback']/method[@name='onBarcodeRead' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("onBarcodeRead", "(Ljava/lang/String;)V", "")]
		void OnBarcodeRead (string p0);
	}
}
