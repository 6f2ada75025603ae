/*
 * Holds a multicast address, an interface address and a device count. They are set only by the
 * constructor and exposed through getters, so an instance never changes after creation.
 */
namespace kdrive.express.bindings
{
    public class RoutingInfo
    {
        private string multicastAddress_;
        private string interfaceAddress_;
        private int numberOfDevices_;

        /// <summary>
        /// Arguments are stored as given, and null strings are kept as null.
        /// </summary>
        public RoutingInfo(string multicastAddress, string interfaceAddress, int numberOfDevices)
        {
            multicastAddress_ = multicastAddress;
            interfaceAddress_ = interfaceAddress;
            numberOfDevices_ = numberOfDevices;
        }
        public string GetMulticastAddress()
        {
            return multicastAddress_;
        }
        public string GetInterfaceAddress()
        {
            return interfaceAddress_;
        }

        public int GetNumberOfDevices()
        {
            return numberOfDevices_;
        }
    }
}
