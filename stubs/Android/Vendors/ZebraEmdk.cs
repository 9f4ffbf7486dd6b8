// Device stand-in for a Zebra device's barcode imager through the Zebra EMDK (Symbol.XamarinEMDK):
// the EMDK manager opens on the UI thread, and a pending read reports the barcode the host puts
// in front of the imager (ZebraDevice.Barcode) on a thread of its own.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Runtime;
using Symbol.XamarinEMDK.Barcode;

namespace Stubs.Devices
{
    public static partial class ZebraDevice
    {
        internal static readonly BlockingCollection<string> Barcodes = new();

        public static void Barcode(string code) => Barcodes.Add(code);
    }
}

namespace Symbol.XamarinEMDK
{
    public class EMDKResults : Java.Lang.Object
    {
    }

    public class EMDKManager : Java.Lang.Object
    {
        private BarcodeManager _barcodeManager;

        private EMDKManager()
        {
        }

        public static EMDKResults GetEMDKManager(Context context, IEMDKListener listener)
        {
            // The listener hears of the opened manager later, on the UI thread, and the returned
            // results carry no status code, unlike the EMDK's.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => listener.OnOpened(new EMDKManager()));
            return new EMDKResults();
        }

        public Java.Lang.Object GetInstance(FEATURE_TYPE featureType) =>
            featureType == FEATURE_TYPE.Barcode ? _barcodeManager ??= new BarcodeManager() : null;

        public void Release(FEATURE_TYPE featureType)
        {
            if (featureType == FEATURE_TYPE.Barcode)
                _barcodeManager = null;
        }

        public void Release() => _barcodeManager = null;

        public interface IEMDKListener : IJavaObject
        {
            void OnOpened(EMDKManager emdkManager);
            void OnClosed();
        }

        public sealed class FEATURE_TYPE : Java.Lang.Object
        {
            public static readonly FEATURE_TYPE Barcode = new FEATURE_TYPE();

            private FEATURE_TYPE()
            {
            }
        }
    }
}

namespace Symbol.XamarinEMDK.Barcode
{
    public class ScannerInfo : Java.Lang.Object
    {
        public string FriendlyName { get; } = "2D Barcode Imager";
    }

    public class BarcodeManager : Java.Lang.Object
    {
        private static readonly ScannerInfo _imager = new ScannerInfo();

#pragma warning disable CS0067
        /// <summary>
        /// Never raised in this stub, unlike the EMDK, which reports its scanners connecting and
        /// disconnecting.
        /// </summary>
        public event EventHandler<ScannerConnectionEventArgs> Connection;
#pragma warning restore CS0067

        public IList<ScannerInfo> SupportedDevicesInfo => new List<ScannerInfo> { _imager };

        public Scanner GetDevice(ScannerInfo scannerInfo) => scannerInfo == _imager ? new Scanner() : null;

        public class ScannerConnectionEventArgs : EventArgs
        {
            public ScannerInfo P0 { get; set; }
            public ConnectionState P1 { get; set; }
        }

        public sealed class ConnectionState : Java.Lang.Object
        {
            public static readonly ConnectionState Connected = new ConnectionState("CONNECTED");
            public static readonly ConnectionState Disconnected = new ConnectionState("DISCONNECTED");

            private readonly string _name;

            private ConnectionState(string name) => _name = name;

            public override string ToString() => _name;
        }
    }

    public enum ScannerResults
    {
        Success
    }

    public class ScanDataCollection : Java.Lang.Object
    {
        private readonly IList<ScanData> _scanData;

        internal ScanDataCollection(string data)
        {
            _scanData = new List<ScanData> { new ScanData(data) };
        }

        public ScannerResults Result => ScannerResults.Success;

        public IList<ScanData> GetScanData() => _scanData;

        public class ScanData : Java.Lang.Object
        {
            internal ScanData(string data) => Data = data;

            public string Data { get; }
        }
    }

    public class StatusData : Java.Lang.Object
    {
        internal StatusData(ScannerStates state) => State = state;

        public ScannerStates State { get; }

        public enum ScannerStates
        {
            Idle,
            Waiting
        }
    }

    public class ScannerConfig : Java.Lang.Object
    {
        public DecoderParameters DecoderParams { get; } = new DecoderParameters();

        public class Decoder
        {
            public bool Enabled { get; set; }
        }

        public class DecoderParameters
        {
            public Decoder Ean8 { get; } = new();
            public Decoder Ean13 { get; } = new();
            public Decoder Code39 { get; } = new();
            public Decoder Code128 { get; } = new();
            public Decoder Aztec { get; } = new();
            public Decoder QrCode { get; } = new();
            public Decoder DataMatrix { get; } = new();
        }
    }

    public class Scanner : Java.Lang.Object
    {
        private ScannerConfig _config = new ScannerConfig();
        private bool _enabled;
        private CancellationTokenSource _read;

        internal Scanner()
        {
        }

        public event EventHandler<DataEventArgs> Data;
        public event EventHandler<StatusEventArgs> Status;

        public TriggerTypes TriggerType { get; set; }

        public bool IsReadPending => _read != null;

        public ScannerConfig GetConfig() => _config;

        /// <summary>
        /// Only stores the config: unlike the EMDK, no decoder setting here changes which barcodes
        /// a read reports.
        /// </summary>
        public void SetConfig(ScannerConfig config) => _config = config;

        public void Enable() => _enabled = true;

        public void Disable() => _enabled = false;

        public void Release() => CancelRead();

        /// <summary>Waits on a thread of its own for the next barcode, then reports it and goes idle.</summary>
        public void Read()
        {
            // Fails with an InvalidOperationException whose message names ScannerException, where
            // the EMDK throws ScannerException itself, so a catch for that type does not see it;
            // the pending-read check below does the same.
            if (!_enabled)
                throw new InvalidOperationException("ScannerException: scanner is not enabled");
            if (_read != null)
                throw new InvalidOperationException("ScannerException: a read is already pending");
            var read = _read = new CancellationTokenSource();
            // A barcode put in front of the imager while no read ran is lost.
            while (Stubs.Devices.ZebraDevice.Barcodes.TryTake(out _))
            {
            }
            // Only Waiting and then Idle are reported, where the EMDK's status events also include
            // a Scanning state.
            Status?.Invoke(this, new StatusEventArgs { P0 = new StatusData(StatusData.ScannerStates.Waiting) });
            new Thread(() =>
            {
                try
                {
                    var code = Stubs.Devices.ZebraDevice.Barcodes.Take(read.Token);
                    Interlocked.CompareExchange(ref _read, null, read);
                    Data?.Invoke(this, new DataEventArgs { P0 = new ScanDataCollection(code) });
                }
                catch (OperationCanceledException)
                {
                }
                Status?.Invoke(this, new StatusEventArgs { P0 = new StatusData(StatusData.ScannerStates.Idle) });
            }) { IsBackground = true, Name = "EMDK scanner" }.Start();
        }

        public void CancelRead() => Interlocked.Exchange(ref _read, null)?.Cancel();

        public enum TriggerTypes
        {
            SoftAlways
        }

        public class DataEventArgs : EventArgs
        {
            public ScanDataCollection P0 { get; set; }
        }

        public class StatusEventArgs : EventArgs
        {
            public StatusData P0 { get; set; }
        }
    }
}
