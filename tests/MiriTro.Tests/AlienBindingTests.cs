using System;
using System.Collections.Concurrent;
using Com.Alien.Rfid;
using Stubs.Devices;
using Xunit;

namespace MiriTro.Tests
{
    public class AlienBindingTests
    {
        private class TagCollector : Java.Lang.Object, IRFIDCallback
        {
            public readonly BlockingCollection<(string Epc, double Rssi)> Tags = new();

            public void OnTagRead(Tag tag) => Tags.Add((tag.EPC, tag.RSSI));
        }

        [Fact]
        public void InventoryReportsTagsUntilStopped()
        {
            var reader = RFID.Open();
            var callback = new TagCollector();

            Assert.False(reader.IsRunning);
            reader.Inventory(callback);
            Assert.True(reader.IsRunning);

            AlienDevice.Tag("E2000017221101441890", -57.46);
            Assert.True(callback.Tags.TryTake(out var tag, TimeSpan.FromSeconds(5)));
            Assert.Equal(("E2000017221101441890", -57.46), tag);

            reader.Stop();
            Assert.False(reader.IsRunning);
            AlienDevice.Tag("E2000017221101441891", -60);
            Assert.False(callback.Tags.TryTake(out _, TimeSpan.FromMilliseconds(200)));

            reader.Close();
            Assert.Throws<Java.Lang.Exception>(() => reader.Inventory(callback));

            // The tag left in the field is read by the next reader's inventory.
            var next = RFID.Open();
            next.Inventory(callback);
            Assert.True(callback.Tags.TryTake(out tag, TimeSpan.FromSeconds(5)));
            Assert.Equal("E2000017221101441891", tag.Epc);
            next.Close();
        }

        [Fact]
        public void OpenFailsWithoutReader()
        {
            AlienDevice.ReaderPresent = false;
            try
            {
                Assert.Throws<Java.Lang.Exception>(() => RFID.Open());
            }
            finally
            {
                AlienDevice.ReaderPresent = true;
            }
        }
    }
}
