/*
 * These are managed wrappers for six Java types: three classes, Mask, RFIDInfo and LockFields, and
 * three enums, Bank, LockType and Target. Each type has its own JNI member cache and reports it
 * through JniPeerMembers. Each exposes only the constructor that wraps an existing Java reference,
 * so instances come only from references that Java returns. None of them declares a method or
 * field of its own, so their values are only passed back and forth as handles.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Alien.Rfid {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.alien.rfid']/class[@name='Mask']"
	[global::Android.Runtime.Register ("com/alien/rfid/Mask", DoNotGenerateAcw=true)]
	public partial class Mask : global::Java.Lang.Object {
		/// <summary>
		/// This is Mask's member cache, keyed by its Java class name. Each wrapper type needs its
		/// own cache, because the Java class it resolves differs.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/alien/rfid/Mask", typeof (Mask));

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// This is the handle of the Java class for Mask, taken from the same cache.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// This is the managed type the cache was built for.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// The constructor is protected, so only a subclass or the runtime can wrap a Java Mask.
		/// The transfer value decides who releases the reference.
		/// </summary>
		protected Mask (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}

	// Metadata.xml XPath class reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFIDInfo']"
	[global::Android.Runtime.Register ("com/alien/rfid/RFIDInfo", DoNotGenerateAcw=true)]
	public partial class RFIDInfo : global::Java.Lang.Object {
		/// <summary>
		/// This is RFIDInfo's own cache. It is never shared with the other wrappers.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/alien/rfid/RFIDInfo", typeof (RFIDInfo));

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
		/// The only way to get an RFIDInfo is to wrap a reference that Java returned.
		/// </summary>
		protected RFIDInfo (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}

	// Metadata.xml XPath class reference: path="/api/package[@name='com.alien.rfid']/class[@name='LockFields']"
	[global::Android.Runtime.Register ("com/alien/rfid/LockFields", DoNotGenerateAcw=true)]
	public partial class LockFields : global::Java.Lang.Object {
		/// <summary>
		/// This is LockFields' cache, keyed by its Java class name.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/alien/rfid/LockFields", typeof (LockFields));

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
		/// The constructor takes over or copies the given reference, depending on the transfer
		/// value.
		/// </summary>
		protected LockFields (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}

	// Metadata.xml XPath enum reference: path="/api/package[@name='com.alien.rfid']/enum[@name='Bank']"
	[global::Android.Runtime.Register ("com/alien/rfid/Bank", DoNotGenerateAcw=true)]
	public sealed partial class Bank : global::Java.Lang.Enum {
		/// <summary>
		/// Bank wraps a Java enum, so it derives from Java.Lang.Enum and is sealed.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/alien/rfid/Bank", typeof (Bank));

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
		/// The constructor is internal, so no Bank is built outside this assembly. Its values come
		/// from Java enum references.
		/// </summary>
		internal Bank (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}

	// Metadata.xml XPath enum reference: path="/api/package[@name='com.alien.rfid']/enum[@name='LockType']"
	[global::Android.Runtime.Register ("com/alien/rfid/LockType", DoNotGenerateAcw=true)]
	public sealed partial class LockType : global::Java.Lang.Enum {
		/// <summary>
		/// This is the cache for the Java LockType enum.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/alien/rfid/LockType", typeof (LockType));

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
		/// LockType values are wrapped only from Java references. The constructor is internal to
		/// this assembly.
		/// </summary>
		internal LockType (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}

	// Metadata.xml XPath enum reference: path="/api/package[@name='com.alien.rfid']/enum[@name='Target']"
	[global::Android.Runtime.Register ("com/alien/rfid/Target", DoNotGenerateAcw=true)]
	public sealed partial class Target : global::Java.Lang.Enum {
		/// <summary>
		/// This is the cache for the Java Target enum.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/alien/rfid/Target", typeof (Target));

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
		/// This wraps a Java Target reference. The transfer value decides ownership of the handle.
		/// </summary>
		internal Target (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}
}
