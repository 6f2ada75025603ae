/*
 * Holds a type 2 device descriptor as plain integers: manufacturer, application id and version,
 * management profile, and four channel groups A to D, each made of a count and a code. Values are
 * stored exactly as given, with no range or consistency checks. Each field has a matching getter
 * and setter.
 */
namespace kdrive.express.bindings
{
    public class DeviceDescriptorType2
    {
        /// <summary>
        /// Kept as an int rather than narrowed, so any value set comes back unchanged from the
        /// getter.
        /// </summary>
        private int manufacturer_;
        private int applicationId_;
        private int applicationVersion_;
        private int managementProfile_;
        /// <summary>
        /// Each channel group pairs a count with a code. Nothing ties a count to its code, so
        /// callers must keep the two in step themselves.
        /// </summary>
        private int channelCountA_;
        private int channelCodeA_;
        private int channelCountB_;
        private int channelCodeB_;
        private int channelCountC_;
        private int channelCodeC_;
        private int channelCountD_;
        private int channelCodeD_;

        /// <summary>
        /// Parameters follow the field order, with each channel group given as count then code.
        /// Swapping a count and a code still compiles, because every parameter is an int.
        /// </summary>
        public DeviceDescriptorType2(
          int manufacturer,
          int applicationId,
          int applicationVersion,
          int managementProfile,
          int channelCountA,
          int channelCodeA,
          int channelCountB,
          int channelCodeB,
          int channelCountC,
          int channelCodeC,
          int channelCountD,
          int channelCodeD)
        {
            manufacturer_ = manufacturer;
            applicationId_ = applicationId;
            applicationVersion_ = applicationVersion;
            managementProfile_ = managementProfile;
            channelCountA_ = channelCountA;
            channelCodeA_ = channelCodeA;
            channelCountB_ = channelCountB;
            channelCodeB_ = channelCodeB;
            channelCountC_ = channelCountC;
            channelCodeC_ = channelCodeC;
            channelCountD_ = channelCountD;
            channelCodeD_ = channelCodeD;
        }

        /// <summary>
        /// Sets every field to 0, which is also the runtime default for int, so an unset descriptor
        /// reads as all zeros.
        /// </summary>
        public DeviceDescriptorType2()
        {
            manufacturer_ = 0;
            applicationId_ = 0;
            applicationVersion_ = 0;
            managementProfile_ = 0;
            channelCountA_ = 0;
            channelCodeA_ = 0;
            channelCountB_ = 0;
            channelCodeB_ = 0;
            channelCountC_ = 0;
            channelCodeC_ = 0;
            channelCountD_ = 0;
            channelCodeD_ = 0;
        }

        /// <summary>
        /// Each setter replaces one field and leaves the others untouched, so a descriptor can be
        /// built field by field starting from the parameterless constructor.
        /// </summary>
        public void SetManufacturer(int manufacturer)
        {
            manufacturer_ = manufacturer;
        }

        public int GetManufacturer()
        {
            return manufacturer_;
        }

        public void SetApplicationId(int applicationId)
        {
            applicationId_ = applicationId;
        }

        public int GetApplicationId()
        {
            return applicationId_;
        }

        public void SetApplicationVersion(int applicationVersion)
        {
            applicationVersion_ = applicationVersion;
        }

        public int GetApplicationVersion()
        {
            return applicationVersion_;
        }

        public void SetManagementProfile(int managementProfile)
        {
            managementProfile_ = managementProfile;
        }

        public int GetManagementProfile()
        {
            return managementProfile_;
        }

        /// <summary>
        /// Channel accessors come in count and code pairs per group. Groups B, C and D work exactly
        /// like A.
        /// </summary>
        public void SetChannelCountA(int channelCountA)
        {
            channelCountA_ = channelCountA;
        }

        public int GetChannelCountA()
        {
            return channelCountA_;
        }

        public void SetChannelCodeA(int channelCodeA)
        {
            channelCodeA_ = channelCodeA;
        }

        public int GetChannelCodeA()
        {
            return channelCodeA_;
        }

        public void SetChannelCountB(int channelCountB)
        {
            channelCountB_ = channelCountB;
        }

        public int GetChannelCountB()
        {
            return channelCountB_;
        }

        public void SetChannelCodeB(int channelCodeB)
        {
            channelCodeB_ = channelCodeB;
        }

        public int GetChannelCodeB()
        {
            return channelCodeB_;
        }

        public void SetChannelCountC(int channelCountC)
        {
            channelCountC_ = channelCountC;
        }

        public int GetChannelCountC()
        {
            return channelCountC_;
        }

        public void SetChannelCodeC(int channelCodeC)
        {
            channelCodeC_ = channelCodeC;
        }

        public int GetChannelCodeC()
        {
            return channelCodeC_;
        }

        public void SetChannelCountD(int channelCountD)
        {
            channelCountD_ = channelCountD;
        }

        public int GetChannelCountD()
        {
            return channelCountD_;
        }

        public void SetChannelCodeD(int channelCodeD)
        {
            channelCodeD_ = channelCodeD;
        }

        public int GetChannelCodeD()
        {
            return channelCodeD_;
        }
    }
}
