namespace kdrive.express.bindings
{
    //
    // Summary:
    //     Contains the results of a read domain address operation.
    //
    public class DomainAddressProgModeRead_Out
    {
        //
        // Summary:
        //     The individual address of the device
        private int individualAddress_;
        //
        // Summary:
        //     The serial number of the device (only valid if device is in programing mode).
        private byte[] serialNumber_;
        //
        // Summary:
        //     The domain address of the device (only valid if device is in programing mode).
        private byte[] domainAddress_;

        //
        // Summary:
        //     Initializes a new instance of the kdrive.express.bindings.DomainAddressProgModeRead_Out
        //     class using the specified individual address, device serial number and domain
        //     address.
        public DomainAddressProgModeRead_Out(int individualAddress, byte[] serialNumber, byte[] domainAddress)
        {
            individualAddress_ = individualAddress;
            serialNumber_ = serialNumber;
            domainAddress_ = domainAddress;
        }

        //
        // Summary:
        //     Initializes a new instance of the kdrive.express.bindings.DomainAddressProgModeRead_Out
        //     class.
        public DomainAddressProgModeRead_Out()
        {
            // Only the address is set, so the serial number and domain address stay null until
            // set.
            individualAddress_ = 0;
        }

        //
        // Summary:
        //     Sets the device individual address.
        //
        // Parameters:
        //   individualAddress:
        //     The individual address of the device.
        public void SetIndividualAddress(int individualAddress)
        {
            individualAddress_ = individualAddress;
        }
        //
        // Summary:
        //     Gets the device individual address.
        //
        // Returns:
        //     The individual address of the device.
        public int GetIndividualAddress()
        {
            return individualAddress_;
        }

        //
        // Summary:
        //     Sets the serial number of the device. Only used if device is in programing mode.
        //
        // Parameters:
        //   serialNumber:
        //     The serial number of the device.
        public void SetSerialNumber(byte[] serialNumber)
        {
            // The array is kept by reference, not copied.
            serialNumber_ = serialNumber;
        }

        //
        // Summary:
        //     Gets the serial number of the device. Only used if device is in programing mode.
        //
        // Returns:
        //     The serial number of the device.
        public byte[] GetSerialNumber()
        {
            return serialNumber_;
        }
        //
        // Summary:
        //     Sets the domain address of the device. (only valid if device is in programing
        //     mode).
        //
        // Parameters:
        //   domainAddress:
        //     The domain address of the device.
        public void SetDomainAddress(byte[] domainAddress)
        {
            // The array is kept by reference, not copied.
            domainAddress_ = domainAddress;
        }

        //
        // Summary:
        //     Gets the domain address of the device. (only valid if device is in programing
        //     mode).
        //
        // Returns:
        //     The domain address of the device.
        public byte[] GetDomainAddress()
        {
            return domainAddress_;
        }
    }
}
