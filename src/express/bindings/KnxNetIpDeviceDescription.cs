/*
 * Carries what AccessPort.ReadIpDeviceInfo learns about a KNXnet/IP device: addresses, name, MAC
 * and serial bytes, four flags and the tunneling slot list. It is filled through setters after
 * construction. Getters return the stored strings, arrays and list themselves, so a change a
 * caller makes to an array or the list is visible to every holder.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace kdrive.express.bindings
{
    public class KnxNetIpDeviceDescription
    {
        private string ipAddress_;
        private string interfaceAddress_;
        private string deviceName_;
        private int individualAddress_;
        private byte[] macAddress_;
        private byte[] serialNumber_;
        private bool isProgModeOn_;
        private bool isSecuritySupported_;
        private bool isTunnelingSecure_;
        private bool isManagementSecure_;
        private List<TunnelingSlotInfo> slotInfos_;

        /// <summary>
        /// Only the individual address and the programming flag are set here. Strings, arrays and
        /// the slot list stay null, and the other flags stay false, until their setters run.
        /// </summary>
        public KnxNetIpDeviceDescription()
        {
            individualAddress_ = 0x0000;
            isProgModeOn_ = false;
        }

        public void SetIpAddress(string ipAddress)
        {
            ipAddress_ = ipAddress;
        }

        public string GetIpAddress()
        {
            return ipAddress_;
        }

        /// <summary>
        /// Null means no network interface. ReadIpDeviceInfo passes null when the native interface
        /// address is empty.
        /// </summary>
        public void SetNetworkInterface(string interfaceAddress)
        {
            interfaceAddress_ = interfaceAddress;
        }

        public string GetNetworkInterface()
        {
            return interfaceAddress_;
        }

        public void SetDeviceName(string deviceName)
        {
            deviceName_ = deviceName;
        }

        public string GetDeviceName()
        {
            return deviceName_;
        }

        public void SetIndividualAddress(int individualAddress)
        {
            individualAddress_ = individualAddress;
        }

        public int GetIndividualAddress()
        {
            return individualAddress_;
        }

        /// <summary>
        /// The array is kept by reference. ReadIpDeviceInfo supplies a fresh 6-byte array.
        /// </summary>
        public void SetMacAddress(byte[] macAddress)
        {
            macAddress_ = macAddress;
        }

        public byte[] GetMacAddress()
        {
            return macAddress_;
        }

        public void SetSerialNumber(byte[] serialNumber)
        {
            serialNumber_ = serialNumber;
        }

        public byte[] GetSerialNumber()
        {
            return serialNumber_;
        }

        public void SetProgrammingMode([MarshalAs(UnmanagedType.I1)] bool enable)
        {
            isProgModeOn_ = enable;
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public bool IsProgrammingModeOn()
        {
            return isProgModeOn_;
        }

        public void SetSecuritySupported([MarshalAs(UnmanagedType.I1)] bool supported)
        {
            isSecuritySupported_ = supported;
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public bool IsSecuritySupported()
        {
            return isSecuritySupported_;
        }

        public void SetTunnelingSecure([MarshalAs(UnmanagedType.I1)] bool secure)
        {
            isTunnelingSecure_ = secure;
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public bool IsTunnelingSecure()
        {
            return isTunnelingSecure_;
        }

        public void SetManagementSecure([MarshalAs(UnmanagedType.I1)] bool secure)
        {
            isManagementSecure_ = secure;
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public bool IsManagementSecure()
        {
            return isManagementSecure_;
        }

        /// <summary>
        /// The given list is stored as it is, so later edits to it show up through
        /// GetTunnelingSlots.
        /// </summary>
        public void SetTunnelingSlots(List<TunnelingSlotInfo> slots)
        {
            slotInfos_ = slots;
        }
        public List<TunnelingSlotInfo> GetTunnelingSlots()
        {
            return slotInfos_;
        }
    }

}
