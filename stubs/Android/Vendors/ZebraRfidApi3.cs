// Device stand-in for a Zebra device's RFID sled through the Zebra RFID SDK for Android (RFID API3,
// bound as Com.Zebra.Rfid.Api3), with the members the app calls: the one sled attached is the
// available reader; connected, it reports its trigger and, while an inventory runs, the tags in
// front of it, on an event thread of its own. ZebraDevice.Tag pulls the trigger with a tag in
// front of the sled and releases it; a tag that no inventory reads is lost.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Runtime;
using Com.Zebra.Rfid.Api3;

namespace Stubs.Devices
{
    public static partial class ZebraDevice
    {
        /// <summary>The sled's trigger pulled with a tag in front of it, then released; the sled measures whole dBm.</summary>
        public static void Tag(string epc, double rssi) => RFIDReader.Sled.Pull(new TagData(epc, (short)Math.Round(rssi)));
    }
}

namespace Com.Zebra.Rfid.Api3
{
    public sealed class ENUM_TRANSPORT : Java.Lang.Object
    {
        public static readonly ENUM_TRANSPORT ServiceSerial = new ENUM_TRANSPORT();

        private ENUM_TRANSPORT()
        {
        }
    }

    public class Readers : Java.Lang.Object
    {
        private bool _disposed;

        public Readers(Context context, ENUM_TRANSPORT transport)
        {
        }

        /// <summary>
        /// Fails with an InvalidOperationException whose message names the SDK's exception, where
        /// the SDK throws its own InvalidUsageException; the other checks in this stub fail the
        /// same way, so a catch for the SDK's exception types sees none of them.
        /// </summary>
        public IList<ReaderDevice> GetAvailableRFIDReaderList() =>
            _disposed ? throw new InvalidOperationException("InvalidUsageException: Readers is disposed") : new List<ReaderDevice> { ReaderDevice.Sled };

        protected override void Dispose(bool disposing)
        {
            _disposed = true;
            base.Dispose(disposing);
        }
    }

    public class ReaderDevice : Java.Lang.Object
    {
        internal static readonly ReaderDevice Sled = new ReaderDevice();

        private ReaderDevice()
        {
        }

        public string Name => "RFD4031-G10B700-WR";

        public string Address => "00:A0:50:3E:21:7C";

        public RFIDReader RFIDReader => RFIDReader.Sled;
    }

    public class ReaderCapabilities : Java.Lang.Object
    {
        public string ModelName => "RFD4031";
    }

    public class RFIDReader : Java.Lang.Object
    {
        internal static readonly RFIDReader Sled = new RFIDReader();

        private readonly BlockingCollection<Action> _events = new();
        private volatile bool _connected;

        private RFIDReader()
        {
            Events = new Events(this);
            Actions = new Actions(this);
            new Thread(() =>
            {
                foreach (var raise in _events.GetConsumingEnumerable())
                    raise();
            }) { IsBackground = true, Name = "RFID API3 events" }.Start();
        }

        public Events Events { get; }

        public Actions Actions { get; }

        public ReaderCapabilities ReaderCapabilities { get; } = new ReaderCapabilities();

        public bool IsConnected => _connected;

        public void Connect()
        {
            if (_connected)
                throw new InvalidOperationException("InvalidUsageException: the reader is already connected");
            _connected = true;
        }

        public void Disconnect()
        {
            _connected = false;
            Actions.Inventory.Running = false;
            Events.Clear();
        }

        internal void EnsureConnected()
        {
            if (!_connected)
                throw new InvalidOperationException("OperationFailureException: the reader is not connected");
        }

        /// <summary>Hands an event of the connected sled to the listeners on the event thread.</summary>
        internal void Raise(Action<IRfidEventsListener> notify)
        {
            if (!_connected)
                return;
            var listeners = Events.Listeners;
            _events.Add(() => listeners.ForEach(notify));
        }

        internal void Pull(TagData tag)
        {
            Trigger(HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerPressed);
            // The app starts its inventory when it hears the trigger pressed.
            if (_connected && Events.HandheldEvent)
                SpinWait.SpinUntil(() => Actions.Inventory.Running, 1000);
            if (Actions.Inventory.Running)
            {
                Actions.Read(tag);
                if (Events.TagReadEvent)
                    Raise(l => l.EventReadNotify(new RfidReadEvents()));
            }
            Trigger(HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerReleased);
        }

        private void Trigger(HANDHELD_TRIGGER_EVENT_TYPE type)
        {
            if (Events.HandheldEvent)
                Raise(l => l.EventStatusNotify(new RfidStatusEvents(type)));
        }
    }

    public class Events : Java.Lang.Object
    {
        private readonly RFIDReader _reader;
        private readonly List<IRfidEventsListener> _listeners = new();

        internal Events(RFIDReader reader) => _reader = reader;

        internal bool HandheldEvent { get; private set; }

        internal bool TagReadEvent { get; private set; }

        internal List<IRfidEventsListener> Listeners
        {
            get { lock (_listeners) return _listeners.ToList(); }
        }

        public void AddEventsListener(IRfidEventsListener listener)
        {
            _reader.EnsureConnected();
            lock (_listeners)
                _listeners.Add(listener);
        }

        public void RemoveEventsListener(IRfidEventsListener listener)
        {
            lock (_listeners)
                _listeners.Remove(listener);
        }

        public void SetHandheldEvent(bool enable)
        {
            _reader.EnsureConnected();
            HandheldEvent = enable;
        }

        public void SetTagReadEvent(bool enable)
        {
            _reader.EnsureConnected();
            TagReadEvent = enable;
        }

        internal void Clear()
        {
            lock (_listeners)
                _listeners.Clear();
            HandheldEvent = TagReadEvent = false;
        }
    }

    public class Actions : Java.Lang.Object
    {
        private readonly ConcurrentQueue<TagData> _readTags = new();

        internal Actions(RFIDReader reader) => Inventory = new Inventory(reader);

        public Inventory Inventory { get; }

        internal void Read(TagData tag) => _readTags.Enqueue(tag);

        /// <summary>The tags read since the last call, at most maxTags of them; null when there are none.</summary>
        public TagData[] GetReadTags(int maxTags)
        {
            var tags = new List<TagData>();
            while (tags.Count < maxTags && _readTags.TryDequeue(out var tag))
                tags.Add(tag);
            return tags.Count == 0 ? null : tags.ToArray();
        }
    }

    public class Inventory : Java.Lang.Object
    {
        private readonly RFIDReader _reader;

        internal Inventory(RFIDReader reader) => _reader = reader;

        internal volatile bool Running;

        /// <summary>
        /// Only marks the inventory as running: no radio reads here, and tags arrive only when the
        /// host calls ZebraDevice.Tag.
        /// </summary>
        public void Perform()
        {
            _reader.EnsureConnected();
            Running = true;
        }

        public void Stop()
        {
            _reader.EnsureConnected();
            Running = false;
        }
    }

    public class TagData : Java.Lang.Object
    {
        internal TagData(string tagID, short peakRSSI)
        {
            TagID = tagID;
            PeakRSSI = peakRSSI;
        }

        public string TagID { get; }

        public short PeakRSSI { get; }
    }

    public interface IRfidEventsListener : IJavaObject
    {
        void EventReadNotify(RfidReadEvents e);

        void EventStatusNotify(RfidStatusEvents rfidStatusEvents);
    }

    /// <summary>
    /// Carries no tag data, unlike the SDK's read event, whose read event data holds the tag; here
    /// the tags come only from Actions.GetReadTags.
    /// </summary>
    public class RfidReadEvents : Java.Lang.Object
    {
    }

    public class RfidStatusEvents : Java.Lang.Object
    {
        internal RfidStatusEvents(HANDHELD_TRIGGER_EVENT_TYPE handheldEvent) => StatusEventData = new StatusEventData(handheldEvent);

        public StatusEventData StatusEventData { get; }
    }

    public class StatusEventData : Java.Lang.Object
    {
        internal StatusEventData(HANDHELD_TRIGGER_EVENT_TYPE handheldEvent) => HandheldTriggerEventData = new HandheldTriggerEventData(handheldEvent);

        /// <summary>
        /// Always the trigger event; the SDK also sends other status events, such as disconnection
        /// and battery, which this stub never raises.
        /// </summary>
        public STATUS_EVENT_TYPE StatusEventType => STATUS_EVENT_TYPE.HandheldTriggerEvent;

        public HandheldTriggerEventData HandheldTriggerEventData { get; }
    }

    public class HandheldTriggerEventData : Java.Lang.Object
    {
        internal HandheldTriggerEventData(HANDHELD_TRIGGER_EVENT_TYPE handheldEvent) => HandheldEvent = handheldEvent;

        public HANDHELD_TRIGGER_EVENT_TYPE HandheldEvent { get; }
    }

    public sealed class STATUS_EVENT_TYPE : Java.Lang.Object
    {
        public static readonly STATUS_EVENT_TYPE HandheldTriggerEvent = new STATUS_EVENT_TYPE();

        private STATUS_EVENT_TYPE()
        {
        }
    }

    public sealed class HANDHELD_TRIGGER_EVENT_TYPE : Java.Lang.Object
    {
        public static readonly HANDHELD_TRIGGER_EVENT_TYPE HandheldTriggerPressed = new HANDHELD_TRIGGER_EVENT_TYPE();
        public static readonly HANDHELD_TRIGGER_EVENT_TYPE HandheldTriggerReleased = new HANDHELD_TRIGGER_EVENT_TYPE();

        private HANDHELD_TRIGGER_EVENT_TYPE()
        {
        }
    }
}
