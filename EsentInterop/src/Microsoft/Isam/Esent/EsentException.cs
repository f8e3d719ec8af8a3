namespace Microsoft.Isam.Esent
{
    using System;
    using System.Runtime.Serialization;

    using Microsoft.Isam.Esent.Interop;

    /// <summary>
    /// Base class for all exceptions returned by ESENT.
    /// </summary>
    /// <threadsafety static="true" instance="false" />
    [Serializable]
    public abstract class EsentException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the EsentException class.
        /// </summary>
        protected EsentException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the EsentException class with a
        /// specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        protected EsentException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the EsentException class with serialized data.
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        protected EsentException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
