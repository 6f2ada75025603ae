/*
 * Holds one property description as plain values: id and index, a main and sub datapoint type,
 * write permission, pdt_, an element limit, and read and write levels. The fields are set together
 * by the first constructor or one at a time by setters, and the getters return them unchanged.
 */
namespace kdrive.express.bindings
{
    using System.Runtime.InteropServices;

    public class ExtendedPropertyDescription
    {
        private int propertyId_;
        private int propertyIndex_;
        private int mainDpt_;
        private int subDpt_;
        private bool writeEnabled_;
        private int pdt_;
        private int maxNumberOfElements_;
        private int readLevel_;
        private int writeLevel_;

        /// <summary>
        /// Each argument is stored in parameter order without checks. The I1 marshalling on
        /// writeEnabled only matters when the constructor is called across native interop.
        /// </summary>
        public ExtendedPropertyDescription(
          int propertyId,
          int propertyIndex,
          int mainDpt,
          int subDpt,
          [MarshalAs(UnmanagedType.I1)]bool writeEnabled,
          int pdt,
          int maxNumberOfElements,
          int readLevel,
          int writeLevel)
        {
            propertyId_ = propertyId;
            propertyIndex_ = propertyIndex;
            mainDpt_ = mainDpt;
            subDpt_ = subDpt;
            writeEnabled_ = writeEnabled;
            pdt_ = pdt;
            maxNumberOfElements_ = maxNumberOfElements;
            readLevel_ = readLevel;
            writeLevel_ = writeLevel;
        }

        /// <summary>
        /// Produces a description whose numbers are all 0 and whose write flag is false.
        /// </summary>
        public ExtendedPropertyDescription()
        {
            propertyId_ = 0;
            propertyIndex_ = 0;
            mainDpt_ = 0;
            subDpt_ = 0;
            writeEnabled_ = false;
            pdt_ = 0;
            maxNumberOfElements_ = 0;
            readLevel_ = 0;
            writeLevel_ = 0;
        }

        public void SetPropertyId(int propertyId)
        {
            propertyId_ = propertyId;
        }

        public int GetPropertyId()
        {
            return propertyId_;
        }

        public void SetPropertyIndex(int propertyIndex)
        {
            propertyIndex_ = propertyIndex;
        }

        public int GetPropertyIndex()
        {
            return propertyIndex_;
        }

        /// <summary>
        /// The main and sub datapoint types are separate ints, and nothing checks that they belong
        /// together.
        /// </summary>
        public int GetMainDpt()
        {
            return mainDpt_;
        }

        public void SetMainDpt(int mainDpt)
        {
            mainDpt_ = mainDpt;
        }

        public int GetSubDpt()
        {
            return subDpt_;
        }

        public void SetSubDpt(int subDpt)
        {
            subDpt_ = subDpt;
        }

        public void SetWriteEnabled([MarshalAs(UnmanagedType.I1)] bool writeEnabled)
        {
            writeEnabled_ = writeEnabled;
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public bool IsWriteEnabled()
        {
            return writeEnabled_;
        }

        /// <summary>
        /// SetType and GetType both work on pdt_.
        /// </summary>
        public void SetType(int pdt)
        {
            pdt_ = pdt;
        }

        /// <summary>
        /// This hides object.GetType(). Called through an ExtendedPropertyDescription reference it
        /// returns pdt_, but through an object reference it still returns System.Type.
        /// </summary>
        public int GetType()
        {
            return pdt_;
        }

        public void SetMaxNumberOfElements(int maxNumberOfElements)
        {
            maxNumberOfElements_ = maxNumberOfElements;
        }

        public int GetMaxNumberOfElements()
        {
            return maxNumberOfElements_;
        }

        public void SetReadLevel(int readLevel)
        {
            readLevel_ = readLevel;
        }

        public int GetReadLevel()
        {
            return readLevel_;
        }

        public void SetWriteLevel(int writeLevel)
        {
            writeLevel_ = writeLevel;
        }

        public int GetWriteLevel()
        {
            return writeLevel_;
        }
    }
}
