// Device stand-in for the Alien ALR-H450 handheld: the Java side of its RFID and barcode SDK, played
// through the fake JVM. A started reader works on its own thread and reports, through the
// callback, what the host puts in front of it (AlienDevice.Tag / AlienDevice.Barcode) until it is
// stopped.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Stubs.JavaVM;

namespace Stubs.Devices
{
    public static class AlienDevice
    {
        internal static readonly BlockingCollection<JavaTag> Tags = new();
        internal static readonly BlockingCollection<string> Barcodes = new();

        /// <summary>A tag comes into the reader's field; a running inventory reports it, with none it is lost.</summary>
        public static void Tag(string epc, double rssi) => Tags.Add(new JavaTag(epc, rssi));

        /// <summary>A barcode comes in front of the imager; a running scan reports it, with none it is lost.</summary>
        public static void Barcode(string code) => Barcodes.Add(code);
    }

    /// <summary>A reader that, while started, hands what comes in to the Java callback on its own thread.</summary>
    internal abstract class JavaReaderThread<T>
    {
        private readonly BlockingCollection<T> _source;
        private volatile bool _running;
        private Thread _thread;

        protected JavaReaderThread(BlockingCollection<T> source) => _source = source;

        protected bool Running => _running;

        protected void Start(object callback, string name, string signature)
        {
            if (_running)
                throw new Java.Lang.Exception("Reader is already running");
            _running = true;
            // What came in while no reader ran is lost.
            while (_source.TryTake(out _))
            {
            }
            _thread = new Thread(() =>
            {
                while (_running)
                    if (_source.TryTake(out var item, 20) && _running)
                        Jvm.CallManaged(callback, name, signature, item);
            }) { IsBackground = true, Name = GetType().Name };
            _thread.Start();
        }

        protected void Stop()
        {
            _running = false;
            if (_thread != Thread.CurrentThread)
                _thread?.Join();
        }
    }

    [JavaClass("com/alien/rfid/RFID")]
    internal static class JavaRFID
    {
        [JavaMember("open.()Lcom/alien/rfid/RFIDReader;")]
        private static JavaRFIDReader Open() => new JavaRFIDReader();
    }

    [JavaClass("com/alien/rfid/RFIDReader")]
    internal class JavaRFIDReader : JavaReaderThread<JavaTag>
    {
        private bool _closed;

        public JavaRFIDReader() : base(AlienDevice.Tags)
        {
        }

        private void EnsureOpen()
        {
            if (_closed)
                throw new Java.Lang.Exception("ReaderException: reader is closed");
        }

        [JavaMember("isRunning.()Z")]
        private bool IsRunning() => Running;

        [JavaMember("inventory.(Lcom/alien/rfid/RFIDCallback;)V")]
        private void Inventory(object callback)
        {
            EnsureOpen();
            Start(callback, "onTagRead", "(Lcom/alien/rfid/Tag;)V");
        }

        [JavaMember("stop.()V")]
        private void StopInventory() => Stop();

        [JavaMember("close.()V")]
        private void Close()
        {
            Stop();
            _closed = true;
        }
    }

    [JavaClass("com/alien/rfid/Tag")]
    internal class JavaTag
    {
        private readonly string _epc;
        private readonly double _rssi;

        public JavaTag(string epc, double rssi)
        {
            _epc = epc;
            _rssi = rssi;
        }

        [JavaMember("getEPC.()Ljava/lang/String;")]
        private string GetEPC() => _epc;

        [JavaMember("getRSSI.()D")]
        private double GetRSSI() => _rssi;
    }

    [JavaClass("com/alien/barcode/BarcodeReader")]
    internal class JavaBarcodeReader : JavaReaderThread<string>
    {
        [JavaMember("<init>.(Landroid/content/Context;)V")]
        public JavaBarcodeReader(object context) : base(AlienDevice.Barcodes)
        {
        }

        [JavaMember("isRunning.()Z")]
        private bool IsRunning() => Running;

        [JavaMember("start.(Lcom/alien/barcode/BarcodeCallback;)V")]
        private void StartScan(object callback) => Start(callback, "onBarcodeRead", "(Ljava/lang/String;)V");

        [JavaMember("stop.()V")]
        private void StopScan() => Stop();
    }
}
