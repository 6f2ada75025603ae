/*
 * Checks the DPT-11 date decoder and the DPT-1 encoder through Datapoint's static methods.
 */
using kdrive;
using kdrive.express.bindings;
using Xunit;

namespace kdrive.express.bindings.Tests
{
    public class DatapointTests
    {
        [Fact]
        public void DecodeDpt11()
        {
            int year = 0, month = 0, day = 0;
            Datapoint.Decode_DPT11(new byte[] { 0x0D, 0x0C, 0x18 }, ref year, ref month, ref day);
            // The bytes are day, month and two-digit year: 0x0D, 0x0C, 0x18 give 13, 12 and 24,
            // read as 2024.
            Assert.Equal((2024, 12, 13), (year, month, day));
            Datapoint.Decode_DPT11(new byte[] { 0x01, 0x01, 0x63 }, ref year, ref month, ref day);
            // Year byte 0x63 (99) maps to 1999, not 2099.
            Assert.Equal((1999, 1, 1), (year, month, day));
            Assert.Equal("DPT-11 data needs 3 bytes",
                Assert.Throws<KdriveException>(() => Datapoint.Decode_DPT11(new byte[] { 0x01, 0x01 }, ref year, ref month, ref day)).Message);
        }

        [Fact]
        public void EncodeDpt1()
        {
            // true encodes as 1 and false as 0.
            Assert.Equal(1, Datapoint.Encode_DPT1(true));
            Assert.Equal(0, Datapoint.Encode_DPT1(false));
        }
    }
}
