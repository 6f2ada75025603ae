/*
 * Tests KNXnet/IP tunnelling, routing and device description reads on AccessPort, all against
 * 127.0.0.1. The device answering there lists four tunnelling slots, 0x11F1 to 0x11F4. ReadSource
 * finds which address a connection sends from by reading the source field of a telegram, so the
 * tests can tell which slot or address a tunnel received.
 */
using System.Collections.Generic;
using System.Linq;
using kdrive;
using kdrive.express.bindings;
using Xunit;

namespace kdrive.express.bindings.Tests
{
    public class IpTests
    {
        /// <summary>
        /// Attaches a new list on each call and checks only that list, so handlers left from
        /// earlier calls on the same port don't disturb the count. Bytes 4 and 5 form the
        /// big-endian source; for example, 0x11 and 0xF1 give 0x11F1.
        /// </summary>
        private static int ReadSource(AccessPort port)
        {
            List<byte[]> telegrams = new List<byte[]>();
            port.TelegramEvent += (sender, telegram) => telegrams.Add(telegram);
            port.GroupValueRead(0x0902);
            byte[] frame = Assert.Single(telegrams);
            return frame[4] << 8 | frame[5];
        }

        [Fact]
        public void TunnelingTakesTheFirstSlot()
        {
            using AccessPort port = new AccessPort();
            List<AccessPortEvent> events = new List<AccessPortEvent>();
            port.NotificationEvent += (sender, e) => events.Add(e);
            port.SetAccessPortIndividualAddress(0x1105);
            port.SetTunnelingPortUserId(2);
            port.OpenIpTunneling("127.0.0.1");
            Assert.True(port.IsOpen());
            Assert.Equal(new[] { AccessPortEvent.Opening, AccessPortEvent.Opened }, events);
            // The source is the first slot's 0x11F1, not the 0x1105 set as the access port's
            // address.
            Assert.Equal(0x11F1, ReadSource(port));
        }

        [Fact]
        public void TunnelingTakesTheRequestedSlotAndTunnelAddress()
        {
            using AccessPort port = new AccessPort();
            port.SetTunnelingPortRequestedIndividualAddress(0x11F3);
            port.OpenIpTunneling("127.0.0.1", 3671);
            Assert.Equal(0x11F3, ReadSource(port));
            // Requesting 0x11F3 takes the third slot, so only that slot reads as not free.
            Assert.Equal(new[] { true, true, false, true }, port.ReadIpDeviceInfo("127.0.0.1").GetTunnelingSlots().Select(slot => slot.IsFree()));
            port.Close();

            port.SetAccessPortTunnelIndividualAddress(0x11AA);
            port.OpenIpTunneling("127.0.0.1");
            // A tunnel individual address set on the port wins over the requested slot address on
            // reopening.
            Assert.Equal(0x11AA, ReadSource(port));
        }

        [Theory]
        [InlineData("")]
        [InlineData("no.such.address")]
        public void MalformedAddressesThrow(string address)
        {
            using AccessPort port = new AccessPort();
            // An empty string and an unresolvable name both fail for both calls and leave the port
            // closed.
            Assert.Throws<KdriveException>(() => port.OpenIpTunneling(address));
            Assert.Throws<KdriveException>(() => port.ReadIpDeviceInfo(address));
            Assert.False(port.IsOpen());
        }

        [Fact]
        public void RoutingOpensAndSecuredRoutingNeedsAKeyring()
        {
            using AccessPort port = new AccessPort();
            // Secured routing fails while no keyring has been set, leaving the port closed; plain
            // routing then opens.
            Assert.Throws<KdriveException>(() => port.OpenIpRouting(true));
            Assert.False(port.IsOpen());
            port.OpenIpRouting(false);
            Assert.True(port.IsOpen());
        }

        [Fact]
        public void ReadIpDeviceInfoFillsTheDescription()
        {
            using AccessPort port = new AccessPort();
            KnxNetIpDeviceDescription description = port.ReadIpDeviceInfo("127.0.0.1", "127.0.0.2");
            Assert.Equal("127.0.0.1", description.GetIpAddress());
            // The second string argument comes back as the network interface. The overload taking
            // a port number leaves it null.
            Assert.Equal("127.0.0.2", description.GetNetworkInterface());
            Assert.Equal("KNX IP interface stand-in", description.GetDeviceName());
            Assert.Equal(0x11F0, description.GetIndividualAddress());
            // Both the MAC address and the serial number end in 0x11, 0xF0, the device's
            // individual address.
            Assert.Equal(new byte[] { 0x02, 0x00, 0x00, 0x00, 0x11, 0xF0 }, description.GetMacAddress());
            Assert.Equal(new byte[] { 0x00, 0xFA, 0x00, 0x00, 0x11, 0xF0 }, description.GetSerialNumber());
            Assert.False(description.IsProgrammingModeOn());
            Assert.False(description.IsSecuritySupported());
            Assert.False(description.IsTunnelingSecure());
            Assert.False(description.IsManagementSecure());
            List<TunnelingSlotInfo> slots = description.GetTunnelingSlots();
            Assert.Equal(new[] { 0x11F1, 0x11F2, 0x11F3, 0x11F4 }, slots.Select(slot => slot.GetAddress()));
            Assert.All(slots, slot => Assert.True(slot.IsFree() && slot.IsAuthorised() && slot.IsUsable()));

            Assert.Null(port.ReadIpDeviceInfo("127.0.0.1", 3671).GetNetworkInterface());
            port.OpenIpTunneling("127.0.0.1");
            // An open tunnel shows the first slot as taken in a later description.
            Assert.False(port.ReadIpDeviceInfo("127.0.0.1").GetTunnelingSlots()[0].IsFree());
        }
    }
}
