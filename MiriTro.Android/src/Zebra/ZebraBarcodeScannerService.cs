/*
 * Drives a Zebra barcode scanner through EMDK and hands decoded barcodes to whichever form the
 * BarcodeDispatcher has active. Init asks EMDK for a manager asynchronously; OnOpened stores it
 * and builds the barcode manager, which reads the supported device list and connects to the first
 * device, enabling it with a soft trigger and a fixed decoder set. BeginRead and EndRead start and
 * cancel single reads, and Scanner_Data forwards the first non-blank result. OnPause tears down
 * the scanner and barcode manager but keeps the EMDK manager so OnResume can rebuild them, saving
 * the continuous-mode flag across the pause. If EMDK closes, the service shuts down and never
 * requests EMDK again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Java.Lang;
using Symbol.XamarinEMDK;
using Symbol.XamarinEMDK.Barcode;

using MiriTro.Interfaces;
using MiriTro.Managers;
using Activity = Android.App.Activity;
using _BarcodeManager = Symbol.XamarinEMDK.Barcode.BarcodeManager;

namespace MiriTro.Zebra
{
	public class ZebraBarcodeScannerService : Java.Lang.Object, EMDKManager.IEMDKListener, IBarcodeScannerService
	{
		/// <summary>
		/// Index into _scannerList used by ConnectScanner; BarcodeManager_Connection separately
		/// compares against entry 0.
		/// </summary>
		private const int SCANNER_INDEX = 0;
		private const bool CONTINUOUS_MODE = false;

		private Activity _activity;

		private EMDKManager _emdkManager;
		private _BarcodeManager _barcodeManager;
		private Scanner _scanner;

		private IList<ScannerInfo> _scannerList;

		private BarcodeDispatcher _barcodeDispatcher;

		/// <summary>
		/// _isContinuousMode makes Scanner_Status start another read whenever the scanner goes
		/// idle; the saved copy holds it across a pause or disconnect so OnResume or a reconnect
		/// can restore it.
		/// </summary>
		private bool _isContinuousModeSaved = false;
		private bool _isContinuousMode = false;

		/// <summary>
		/// Set by OnClosed; once true, InitEMDKManager returns early, so this instance never
		/// requests EMDK again.
		/// </summary>
		private bool _emdkClosedUnexpectedly = false;
		/// <summary>
		/// Set by BeginRead and cleared by EndRead, so EndRead only cancels a read this service
		/// started.
		/// </summary>
		private bool _isReading = false;
		/// <summary>
		/// Blocks a second GetEMDKManager request while the first is still waiting for OnOpened;
		/// cleared by OnOpened and DisposeEMDKManager.
		/// </summary>
		private bool _initializingEMDK = false; //For some serious reason, this Init can be called multiple times. 

		/// <summary>
		/// Reports the scanner's own pending flag, or false when no scanner is connected.
		/// </summary>
		public bool IsReadPending { get => _scanner?.IsReadPending ?? false; }

		private bool IsEMDKManagerInitialized { get => _emdkManager != null; }
		private bool IsBarcodeManagerInitialized { get => _barcodeManager != null; }

		private bool IsScannerConnected { get => _scanner != null; }

		public void Init(Activity activity)
		{
			// Only the first call takes effect, so the dispatcher and the EMDK request are created
			// once, whatever activity later calls pass.
			if (_activity != null) return;
			_activity = activity ?? throw new ArgumentNullException(nameof(activity));
			_barcodeDispatcher = new BarcodeDispatcher(activity);
			InitEMDKManager();
		}

		/// <summary>
		/// Tears down in dependency order: scanner, then barcode manager, then EMDK manager, then
		/// every form link in the dispatcher.
		/// </summary>
		public void Shutdown()
		{
			DisconnectScanner();
			DisposeBarcodeManager();
			DisposeEMDKManager();
			_barcodeDispatcher.DeactivateAll();
		}

		/// <summary>
		/// Continuous mode is cleared before disconnecting so no idle status starts another read.
		/// Only the barcode feature is released; _emdkManager is kept so OnResume can go straight
		/// to InitBarcodeManager.
		/// </summary>
		public void OnPause()
		{
			_isContinuousModeSaved = _isContinuousMode;
			_isContinuousMode = false;
			_scannerList = null;

			DisconnectScanner();

			DisposeBarcodeManager();

			_emdkManager?.Release(EMDKManager.FEATURE_TYPE.Barcode);
		}

		public void OnResume()
		{
			// When EMDK is not open, for example after Shutdown, a new request is made and
			// OnOpened rebuilds the barcode manager; otherwise the barcode manager is rebuilt from
			// the existing EMDK manager.
			_isContinuousMode = _isContinuousModeSaved;
			if (!IsEMDKManagerInitialized) InitEMDKManager();
			else InitBarcodeManager();
		}

		#region IDisposable

		protected override void Dispose(bool disposing)
		{
			Shutdown();
			base.Dispose(disposing);
			System.GC.SuppressFinalize(this);
		}

		#endregion

		#region EMDKManager

		private void InitEMDKManager()
		{
			if (IsEMDKManagerInitialized) return;
			if (_initializingEMDK) return;
			if (_emdkClosedUnexpectedly) return; //Cannot use EMDK, abort zebra feature.
			_initializingEMDK = true;
			// The result arrives later through OnOpened or OnClosed on this object, which is
			// passed as the listener.
			EMDKManager.GetEMDKManager(_activity, this);
		}

		private void DisposeEMDKManager()
		{
			// Cleared here so a later InitEMDKManager can request again even if OnOpened never
			// arrived.
			_initializingEMDK = false;
			if (_emdkManager != null)
			{
				_emdkManager.Release();
				_emdkManager = null;
			}
		}

		void EMDKManager.IEMDKListener.OnClosed()
		{
			// Set before Shutdown so a later OnResume cannot reopen EMDK.
			_emdkClosedUnexpectedly = true;
			Shutdown();
		}

		void EMDKManager.IEMDKListener.OnOpened(EMDKManager emdkManagerInstance)
		{
			_emdkManager = emdkManagerInstance;
			_initializingEMDK = false;
			InitBarcodeManager();
		}

		#endregion

		#region BarcodeManager

		private void InitBarcodeManager()
		{
			if (IsBarcodeManagerInitialized) return;

			// The as cast yields null when the feature instance is missing or of another type; the
			// method then returns with nothing set, and the next OnResume tries again.
			_barcodeManager = _emdkManager.GetInstance(EMDKManager.FEATURE_TYPE.Barcode) as _BarcodeManager;

			if (_barcodeManager == null)
				return;

			_barcodeManager.Connection += BarcodeManager_Connection;

			_scannerList = _barcodeManager.SupportedDevicesInfo;

			ConnectScanner();
		}

		private void DisposeBarcodeManager()
		{
			if (!IsBarcodeManagerInitialized) return;

			_barcodeManager.Connection -= BarcodeManager_Connection;
			_barcodeManager = null;
			_scannerList = null;
		}

		/// <summary>
		/// Reacts only to events for the device whose friendly name matches entry 0 of
		/// _scannerList, ignoring case. With an empty list scannerName stays "", so only an event
		/// with an empty name would pass.
		/// </summary>
		private void BarcodeManager_Connection(object sender, _BarcodeManager.ScannerConnectionEventArgs e)
		{
			var scannerName = "";
			var status = "";
			var scannerInfoList = e.P0;
			var connectionState = e.P1;
			status = connectionState.ToString();
			var scannerNameExtScan = scannerInfoList.FriendlyName;

			if (_scannerList.Count > 0)
				scannerName = _scannerList[0].FriendlyName;

			if (!string.Equals(scannerName, scannerNameExtScan, System.StringComparison.OrdinalIgnoreCase))
				return;

			// On connect, the mode saved at disconnect is restored and the scanner is rebuilt from
			// scratch, replacing any old Scanner object.
			if (connectionState == _BarcodeManager.ConnectionState.Connected)
			{
                _isContinuousMode = _isContinuousModeSaved;
                DisconnectScanner();
                ConnectScanner();
            }

			// On disconnect, the mode is saved and then cleared before release, so an idle status
			// cannot call Read on a released scanner.
			if (connectionState == _BarcodeManager.ConnectionState.Disconnected)
			{
				_isContinuousModeSaved = _isContinuousMode;
				_isContinuousMode = false;
				DisconnectScanner();
			}
		}
		#endregion

		#region Scanner

		/// <summary>
		/// Starts one read when none is pending and a form is active, connecting the scanner first
		/// if needed. It clears continuous mode so Scanner_Status does not chain further reads.
		/// </summary>
		public void BeginRead()
		{
			if (IsReadPending) return; //Already reading, no call needed.
			if (!_barcodeDispatcher.CanDispatch()) return; //Dispatcher not active, no call needed.

			if (!ConnectScanner()) return; //Couldn't connect to scanner.

			_isContinuousMode = false;
			_isReading = true;
			_scanner.Read();
		}

		public void EndRead()
		{
			if (!_isReading) return; //Not currently reading or expecting to read.
			if (!IsScannerConnected) return; //Trigger was fired without scanner being connected to.
			_isContinuousMode = false;
			_isReading = false;
			_scanner.CancelRead();
		}

		/// <summary>
		/// Returns true if a scanner already exists or was just obtained, enabled and configured.
		/// It returns false when the list is null or empty or GetDevice returns null. Handlers are
		/// attached before Enable.
		/// </summary>
		private bool ConnectScanner()
		{
			if (IsScannerConnected)
				return true;

			if ((_scannerList?.Count ?? 0) == 0) return false; //Scanner list empty, no connection made.
			_scanner = _barcodeManager.GetDevice(_scannerList[SCANNER_INDEX]);
			if (_scanner == null) return false; //No scanner found, no connection made.

			_scanner.Data += Scanner_Data;
			_scanner.Status += Scanner_Status;

			_scanner.Enable();
			SetupScannerTrigger();
			SetupScannerDecoders();
			return true; //Scanner connection setup.
		}

		private void DisconnectScanner()
		{
            if (!IsScannerConnected) return;

			// EndRead runs while _scanner is still set so any read in progress is cancelled.
			// Handlers are detached before Release, and _scanner is nulled so IsScannerConnected
			// turns false.
			EndRead();
			_scanner.Disable();
			_scanner.Data -= Scanner_Data;
			_scanner.Status -= Scanner_Status;
			_scanner.Release();
			_scanner = null;
		}

		private void SetupScannerTrigger()
		{
			if (!IsScannerConnected) return;
			// With a soft trigger, reads are started from code by Read calls in BeginRead and
			// Scanner_Status.
			_scanner.TriggerType = Scanner.TriggerTypes.SoftAlways;
		}

		private void SetupScannerDecoders()
		{
			if (!IsScannerConnected) return;

			// The fetched config is edited and only takes effect once it is written back with
			// SetConfig.
			var config = _scanner.GetConfig();
			config.DecoderParams.Ean8.Enabled = true;
			config.DecoderParams.Ean13.Enabled = true;
			config.DecoderParams.Code39.Enabled = true; //Yes
			config.DecoderParams.Code128.Enabled = true; //Yes
			config.DecoderParams.Aztec.Enabled = true; //Yes
			config.DecoderParams.QrCode.Enabled = true; //Yes
			config.DecoderParams.DataMatrix.Enabled = true; //Yes

			_scanner.SetConfig(config);
		}

		/// <summary>
		/// Data is dropped when no form is active or the scan failed. The first non-blank entry is
		/// sent; if every entry is blank, null is dispatched.
		/// </summary>
		private void Scanner_Data(object sender, Scanner.DataEventArgs e)
		{
			if (!_barcodeDispatcher.CanDispatch()) return;

			var scanDataCollection = e.P0;
			if (scanDataCollection?.Result != ScannerResults.Success) return;

			var barcode = scanDataCollection.GetScanData()
				.Where(scanData => !string.IsNullOrWhiteSpace(scanData.Data))
				.Select(scanData => scanData.Data)
				.FirstOrDefault();

			_barcodeDispatcher.DispatchBarcode(barcode);
		}

		/// <summary>
		/// In continuous mode, each idle status starts the next read after a 100 ms sleep on the
		/// callback thread.
		/// </summary>
		private void Scanner_Status(object sender, Scanner.StatusEventArgs e)
		{
			var scanStatus = e.P0;
			if (e.P0.State != StatusData.ScannerStates.Idle) return; //Don't dump data when scanner isn't ready.
			if (!IsScannerConnected) return; //Scanner got disconnected.
			if (!_isContinuousMode) return; //Only start next read if needed.
			System.Threading.Thread.Sleep(100);
			_scanner?.Read();
		}
		#endregion

		#region Form Linking

		/// <summary>
		/// Links a form and its callback to the dispatcher; Scanner_Data forwards data only while
		/// the dispatcher reports it can dispatch.
		/// </summary>
		public void Activate(IMiriTroPage form, System.Action<string> callback)
		{
			_barcodeDispatcher.Activate(form, callback);
		}

		public void Deactivate(IMiriTroPage form)
		{
			_barcodeDispatcher.Deactivate(form);
		}
		#endregion
	}
}
