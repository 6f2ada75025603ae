/*
 * Pairs a tunneling slot's address with its status word. Three flags are read from the low status
 * bits: bit 0 means free, bit 1 authorised and bit 2 usable.
 */
using System.Runtime.InteropServices;


namespace kdrive.express.bindings
{
    public class TunnelingSlotInfo
    {
        private int address_;
        private int status_;

        public TunnelingSlotInfo(int address, int status)
        {
            address_ = address;
            status_ = status;
        }

        public TunnelingSlotInfo()
        {
            address_ = 0;
            status_ = 0;
        }

        public int GetAddress()
        {
            return address_;
        }

        public int GetStatus()
        {
            return status_;
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public bool IsFree()
        {
            // Status 5 (binary 101) reports the slot as free and usable but not authorised. Bits
            // above bit 2 are ignored by all three checks.
            return (status_ & 0x1) != 0;
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public bool IsAuthorised()
        {
            return ((status_ >> 0x1) & 0x1) != 0;
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public bool IsUsable()
        {
            return ((status_ >> 0x2) & 0x1) != 0;
        }
    }
}
