using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Alien.Rfid {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFID']"
	[global::Android.Runtime.Register ("com/alien/rfid/RFID", DoNotGenerateAcw=true)]
	public partial class RFID : global::Java.Lang.Object {
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/alien/rfid/RFID", typeof (RFID));

		internal static IntPtr class_ref {
			get {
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

		protected RFID (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Opens the device's reader. Java throws when the reader can't be opened.
		/// </summary>
		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/class[@name='RFID']/method[@name='open' and count(parameter)=0]"
		[Register ("open", "()Lcom/alien/rfid/RFIDReader;", "")]
		public static unsafe global::Com.Alien.Rfid.RFIDReader Open ()
		{
			const string __id = "open.()Lcom/alien/rfid/RFIDReader;";
			var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
			return global::Java.Lang.Object.GetObject<global::Com.Alien.Rfid.RFIDReader> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}
	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.alien.rfid']/interface[@name='RFIDCallback']"
	[Register ("com/alien/rfid/RFIDCallback", "", "")]
	public partial interface IRFIDCallback : IJavaObject, IJavaPeerable {
		// Metadata.xml XPath method reference: path="/api/package[@name='com.alien.rfid']/interface[@name='RFIDCallback']/method[@name='onTagRead' and count(parameter)=1 and parameter[1][@type='com.alien.rfid.Tag']]"
		[Register ("onTagRead", "(Lcom/alien/rfid/Tag;)V", "")]
		void OnTagRead (global::Com.Alien.Rfid.Tag p0);
	}
}
