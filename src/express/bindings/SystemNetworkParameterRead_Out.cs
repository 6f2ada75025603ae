namespace kdrive.express.bindings
{
    //
    // Summary:
    //     Contains the results of a SystemNetworkParameterRead operation.
    public class SystemNetworkParameterRead_Out
    {
        //
        // Summary:
        //     The individual address of the device.
        private int individualAddress_;
        //
        // Summary:
        //     Test Info and Results of the device.
        private byte[] testInfoResult_;

        //
        // Summary:
        //     Initializes a new instance of the kdrive.express.bindings.SystemNetworkParameterRead_Out
        //     class using the specified individual address and TestInfoResult.
        public SystemNetworkParameterRead_Out(int individualAddress, byte[] testInfoResult)
        {
            individualAddress_ = individualAddress;
            testInfoResult_ = testInfoResult;
        }

        //
        // Summary:
        //     Initializes a new instance of the kdrive.express.bindings.SystemNetworkParameterRead_Out
        //     class.
        public SystemNetworkParameterRead_Out()
        {
            // Only the address is set; the test data stays null until SetTestInfoAndResults is
            // called.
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
        //     Sets the TestInfoResult of the device.
        //
        // Parameters:
        //   testInfoResult:
        //     The TestInfoResult of the device.
        public void SetTestInfoAndResults(byte[] testInfoResult)
        {
            // The array is kept by reference, so the caller must not reuse the buffer.
            testInfoResult_ = testInfoResult;
        }

        //
        // Summary:
        //     Gets the TestInfoResult of the device.
        //
        // Returns:
        //     The TestInfoResult of the device.
        public byte[] GetTestInfoAndResults()
        {
            return testInfoResult_;
        }
    }
}
