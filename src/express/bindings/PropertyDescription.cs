/*
 * Holds a property description as plain values: id, index, write permission, type, element limit,
 * and read and write levels. It matches ExtendedPropertyDescription except that it has no
 * datapoint type fields, and it keeps its type in type_.
 */
namespace kdrive.express.bindings
{
    using System.Runtime.InteropServices;

    public class PropertyDescription
    {
        private int propertyId_;
        private int propertyIndex_;
        private bool writeEnabled_;
        private int type_;
        private int maxNumberOfElements_;
        private int readLevel_;
        private int writeLevel_;

        /// <summary>
        /// Each argument is stored in parameter order without any checks.
        /// </summary>
        public PropertyDescription(
          int propertyId,
          int propertyIndex,
          [MarshalAs(UnmanagedType.I1)] bool writeEnabled,
          int type,
          int maxNumberOfElements,
          int readLevel,
          int writeLevel)
        {
            propertyId_ = propertyId;
            propertyIndex_ = propertyIndex;
            writeEnabled_ = writeEnabled;
            type_ = type;
            maxNumberOfElements_ = maxNumberOfElements;
            readLevel_ = readLevel;
            writeLevel_ = writeLevel;
        }

        /// <summary>
        /// Produces all-zero numbers and a false write flag.
        /// </summary>
        public PropertyDescription()
        {
            propertyId_ = 0;
            propertyIndex_ = 0;
            writeEnabled_ = false;
            type_ = 0;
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

        public void SetWriteEnabled([MarshalAs(UnmanagedType.I1)] bool writeEnabled)
        {
            writeEnabled_ = writeEnabled;
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public bool IsWriteEnabled()
        {
            return writeEnabled_;
        }

        public void SetType(int type)
        {
            type_ = type;
        }

        /// <summary>
        /// This hides object.GetType(). Called through a PropertyDescription reference it returns
        /// type_, but through an object reference it returns System.Type.
        /// </summary>
        public int GetType()
        {
            return type_;
        }

        public void SetMaxNumberOfElements(int maxNumberOfElements)
        {
            maxNumberOfElements_ = maxNumberOfElements;
        }

        public int GetMaxNumberOfElements()
        {
            return maxNumberOfElements_;
        }

        /// <summary>
        /// The read and write levels are separate ints stored as passed, and no ordering between
        /// them is enforced.
        /// </summary>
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
