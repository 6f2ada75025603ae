/*
 * Exercises AccessPort against the native library: descriptor reuse across Dispose, USB open and
 * close, error texts, notification order, telegram delivery, packet tracing and keyring handling.
 * Each test makes its own port, but descriptors are handed out process-wide, so a test can see the
 * id that an earlier port released.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using kdrive;
using kdrive.express.bindings;
using Xunit;

// The stand-in keeps one state for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace kdrive.express.bindings.Tests
{
    public class AccessPortTests
    {
        [Fact]
        public void DisposeReleasesThePortOnceOnly()
        {
            // Disposed explicitly rather than through using, so it can be disposed a second time
            // after its id has been reused.
            AccessPort first = new AccessPort();
            int id = first.GetId();
            first.OpenUsb(0);
            first.Close();
            first.Dispose();

            // The released descriptor is taken by the next port; a second Dispose must not free it.
            using AccessPort second = new AccessPort();
            // Equal ids show that the descriptor freed by first.Dispose was handed to second.
            Assert.Equal(id, second.GetId());
            first.Dispose();
            second.OpenUsb(0);
            // Open succeeding on second shows that first's repeated Dispose left the shared
            // descriptor alone.
            Assert.True(second.IsOpen());
        }

        [Fact]
        public void OpenUsbAndClose()
        {
            using AccessPort port = new AccessPort();
            // One USB interface is reported, so index 0 is the only valid index to open.
            Assert.Equal(1, port.EnumerateUsb());
            port.OpenUsb(0);
            Assert.True(port.IsOpen());
            port.Close();
            Assert.False(port.IsOpen());
        }

        [Fact]
        public void FailuresCarryTheNativeText()
        {
            using AccessPort port = new AccessPort();
            // Index 1 is past the single interface. The message is the native text passed through
            // CheckResult, and the port stays closed.
            Assert.Equal("USB interface not found", Assert.Throws<KdriveException>(() => port.OpenUsb(1)).Message);
            Assert.False(port.IsOpen());
            // Closing a port that isn't open is an error, not a no-op.
            Assert.Equal("access port not open", Assert.Throws<KdriveException>(() => port.Close()).Message);
        }

        [Fact]
        public void NotificationEventFollowsOpenAndClose()
        {
            using AccessPort port = new AccessPort();
            List<AccessPortEvent> events = new List<AccessPortEvent>();
            port.NotificationEvent += (sender, e) => events.Add(e);
            port.OpenUsb(0);
            port.Close();
            // Open and close each raise a pair of events, in this order. The events are already in
            // the list when Close returns, so no waiting is needed.
            Assert.Equal(new[] { AccessPortEvent.Opening, AccessPortEvent.Opened, AccessPortEvent.Closing, AccessPortEvent.Closed }, events);
        }

        [Fact]
        public void GroupValueReadIsConfirmedToTheTelegramEvent()
        {
            using AccessPort port = new AccessPort();
            List<byte[]> telegrams = new List<byte[]>();
            port.TelegramEvent += (sender, telegram) => telegrams.Add(telegram);
            port.SetAccessPortIndividualAddress(0x1105);
            port.SetAccessPortTunnelIndividualAddress(0x11AA);
            // The queue is toggled on and off before opening; with it off, the telegram is already
            // in the list when GroupValueRead returns.
            port.EnableQueue(true);
            port.EnableQueue(false);
            port.OpenUsb(0);
            port.GroupValueRead(0x0902);
            // Bytes 4 and 5 carry the source 0x1105 set as the access port's individual address,
            // not the tunnel address 0x11AA. Bytes 6 and 7 carry the group 0x0902.
            Assert.Equal(new byte[] { 0x2E, 0x00, 0xBC, 0xE0, 0x11, 0x05, 0x09, 0x02, 0x01, 0x00, 0x00 }, Assert.Single(telegrams));

            // Close removes the telegram callback; opening again registers exactly one.
            port.Close();
            // After Close the port refuses to send.
            Assert.Throws<KdriveException>(() => port.GroupValueRead(0x0902));
            port.OpenUsb(0);
            port.GroupValueRead(0x0902);
            Assert.Equal(2, telegrams.Count);
        }

        [Fact]
        public void PacketTracePrintsFramesWhileConnected()
        {
            using AccessPort port = new AccessPort();
            port.SetAccessPortIndividualAddress(0x1105);
            port.OpenUsb(0);
            string output = CaptureStandardOutput(() =>
            {
                port.ConnectPacketTrace();
                port.GroupValueRead(0x0902);
                port.DisconnectPacketTrace();
                port.GroupValueRead(0x0903);
            });
            // Only the read issued while connected is printed, as one tx line and one rx line; the
            // 0x0903 read after disconnecting adds nothing.
            Assert.Equal("tx 11 00 BC E0 11 05 09 02 01 00 00\nrx 2E 00 BC E0 11 05 09 02 01 00 00\n", output);
        }

        [Fact]
        public void KeyringWithoutNativeKeyring()
        {
            using AccessPort port = new AccessPort();
            Keyring keyring = new Keyring();
            port.SetKeyring(keyring);
            keyring.Remove();
            keyring.Dispose();
            // After Remove and Dispose, the keyring's id reads -1.
            Assert.Equal(-1, keyring.GetId());
        }

        /// <summary>
        /// Runs action with the process's standard output (where the native side prints) sent to a
        /// file, and returns what was written.
        /// </summary>
        private static string CaptureStandardOutput(Action action)
        {
            // A fresh temporary file receives the output and is deleted once it has been read.
            string path = Path.GetTempFileName();
            // Keeps a duplicate of descriptor 1 so the real standard output can be put back
            // afterwards.
            int saved = dup(1);
            using (FileStream file = new FileStream(path, FileMode.Create))
            {
                // On Unix the FileStream handle is the descriptor number, so dup2 makes descriptor
                // 1 write into the file.
                dup2((int)file.SafeFileHandle.DangerousGetHandle(), 1);
                try
                {
                    action();
                }
                finally
                {
                    // Restoring in finally keeps standard output working for later tests even if
                    // action throws. Closing saved then drops the extra descriptor.
                    dup2(saved, 1);
                    close(saved);
                }
            }
            // The file is read only after the using block has closed the stream.
            string text = File.ReadAllText(path);
            File.Delete(path);
            return text;
        }

        [DllImport("libc")]
        private static extern int dup(int fd);

        [DllImport("libc")]
        private static extern int dup2(int fd, int target);

        [DllImport("libc")]
        private static extern int close(int fd);
    }
}
