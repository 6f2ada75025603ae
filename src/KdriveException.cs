/*
 * Defines the library's own exception type, derived from ApplicationException, with the usual
 * constructors: none, a message, a message with an inner cause, and serialization data.
 */
using System;

namespace kdrive
{
    public class KdriveException : ApplicationException
    {
        /// <summary>
        /// Protected constructor that rebuilds the exception from serialized data.
        /// </summary>
        protected KdriveException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            // Empty
        }
        public KdriveException(string message, System.Exception innerException) : base(message, innerException)
        {
            // Empty
        }
        public KdriveException(string message) : base(message)
        {
            // Empty
        }
        public KdriveException() : base()
        {
            // Empty
        }
    }
}
