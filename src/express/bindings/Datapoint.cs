/*
 * Pairs a DPT1 encoder with a DPT11 decoder that hands the raw group data to the native library
 * and passes its status to NativeMethods.CheckResult.
 */
namespace kdrive.express.bindings
{
    using System.Runtime.InteropServices;

    public partial class Datapoint
    {
        private static int errorMessageLength = 0x80;


        public enum Bits
        {
            DPT1 = 1,
            DPT2 = 2,
            DPT3 = 4
        }


        public static byte Encode_DPT1([MarshalAs(UnmanagedType.I1)] bool value)
        {
            return (byte)(value ? 1 : 0);
        }

        public static void Decode_DPT11(byte[] groupData, ref int year, ref int month, ref int day)
        {
            Decode_DPT11_KNX(groupData, ref year, ref month, ref day);
        }

        private static void Decode_DPT11_KNX(byte[] groupData, ref int year, ref int month, ref int day)
        {
            // groupData must be non-null because its Length is read. The decoded year, month and
            // day come back through the ref arguments, and the bool from CheckResult is discarded.
            NativeMethods.CheckResult(NativeMethods.kdrive_dpt_decode_dpt11(groupData, (uint)groupData.Length, ref year, ref month, ref day));
        }

        public Datapoint()
        {
        }
    }

}
