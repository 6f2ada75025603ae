/*
 * Tests ServicePort management services on devices reached through a USB-opened AccessPort. xUnit
 * builds a new instance for each test, so the constructor gives every test its own open access
 * port and service port. Dispose releases them, service port first. IsProgModeOn reads the byte at
 * memory 0x0060 and treats bit 0 as the programming-mode flag, which the tests use to confirm each
 * switch.
 */
using System;
using kdrive;
using kdrive.express.bindings;
using Xunit;

namespace kdrive.express.bindings.Tests
{
    public class ServicePortTests : IDisposable
    {
        private readonly AccessPort accessPort_ = new AccessPort();
        private readonly ServicePort servicePort_;

        public ServicePortTests()
        {
            accessPort_.OpenUsb(0);
            servicePort_ = new ServicePort(accessPort_);
        }

        public void Dispose()
        {
            servicePort_.Dispose();
            accessPort_.Dispose();
        }

        private bool IsProgModeOn(int address)
        {
            byte[] data;
            servicePort_.MemoryBlockRead(address, 0x0060, 1, out data);
            return (data[0] & 1) != 0;
        }

        [Fact]
        public void Settings()
        {
            servicePort_.SetResponseTimeout(2000);
            servicePort_.SetMaxApduLength(15);
            servicePort_.SetExtendedMemoryServicesUsed(true);
            // Connection-oriented mode starts off and toggles both ways.
            Assert.False(servicePort_.IsConnectionOriented());
            servicePort_.SetConnectionOriented(true);
            Assert.True(servicePort_.IsConnectionOriented());
            servicePort_.SetConnectionOriented(false);
            Assert.False(servicePort_.IsConnectionOriented());

            // A second service port on the same access port can be closed and disposed on its own.
            ServicePort other = new ServicePort(accessPort_);
            other.Close();
            other.Dispose();
        }

        [Fact]
        public void ProgrammingModeInEveryForm()
        {
            // Lists the four ways to switch programming mode, each taking 0x1101 and an enable
            // flag; the mask-based form also passes 0x0705 as maskVersion.
            Action<bool>[] forms =
            {
                enable => servicePort_.SwitchProgMode(0x1101, enable),
                enable => servicePort_.SwitchProgModeMaskBased(0x1101, 0x0705, enable),
                enable => servicePort_.SwitchProgModePropertyBased(0x1101, enable),
                enable => servicePort_.SwitchProgModeMemoryMapped(0x1101, enable),
            };
            foreach (Action<bool> form in forms)
            {
                form(true);
                Assert.True(IsProgModeOn(0x1101));
                // 0x1102 staying off shows that the switch reaches only the addressed device.
                Assert.False(IsProgModeOn(0x1102));
                form(false);
                Assert.False(IsProgModeOn(0x1101));
            }
            servicePort_.SwitchProgMode(0x1101, true);
            // A restart clears programming mode.
            servicePort_.RestartDeviceType0(0x1101);
            Assert.False(IsProgModeOn(0x1101));
        }

        [Fact]
        public void ServicesNeedADeviceAndAnOpenAccessPort()
        {
            // No device answers at 0x1199, so the call fails with the native no-response text.
            Assert.Equal("no response from the device", Assert.Throws<KdriveException>(() => servicePort_.SwitchProgMode(0x1199, true)).Message);
            accessPort_.Close();
            // Once the access port is closed, services fail even for a device that exists.
            Assert.Throws<KdriveException>(() => servicePort_.SwitchProgMode(0x1101, true));
        }

        [Fact]
        public void MemoryBlockReadSpansSeveralReads()
        {
            byte[] data;
            // The return value is the address just past the block: 0x0100 plus 0x80 gives 0x0180.
            Assert.Equal(0x0180, servicePort_.MemoryBlockRead(0x1102, 0x0100, 0x80, out data));
            Assert.Equal(0x80, data.Length);
            // Offsets 0x17 and 0x18 are memory 0x0117 and 0x0118, holding 0x11 and 0x02, the
            // device's own address 0x1102. Every other byte is zero.
            Assert.Equal(0x11, data[0x17]);
            Assert.Equal(0x02, data[0x18]);
            Assert.Equal(2, Array.FindAll(data, value => value != 0).Length);
            // Reading 0x20 bytes from 0x01F0 throws.
            Assert.Throws<KdriveException>(() => servicePort_.MemoryBlockRead(0x1102, 0x01F0, 0x20, out data));
        }

        [Fact]
        public void IndividualAddressWriteTakesTheOneDeviceInProgrammingMode()
        {
            // The write fails with no device in programming mode and with two of them; it succeeds
            // only when 0x1101 is the single one.
            Assert.Throws<KdriveException>(() => servicePort_.IndividualAddressProgModeWrite(0x1105));
            servicePort_.SwitchProgMode(0x1101, true);
            servicePort_.SwitchProgMode(0x1102, true);
            Assert.Throws<KdriveException>(() => servicePort_.IndividualAddressProgModeWrite(0x1105));
            servicePort_.SwitchProgMode(0x1102, false);

            servicePort_.IndividualAddressProgModeWrite(0x1105);
            byte[] data;
            servicePort_.MemoryBlockRead(0x1105, 0x0117, 2, out data);
            // The new address is stored at 0x0117, high byte first.
            Assert.Equal(new byte[] { 0x11, 0x05 }, data);
            // The device no longer answers at its old address 0x1101.
            Assert.Throws<KdriveException>(() => servicePort_.SwitchProgMode(0x1101, false));
        }
    }
}
