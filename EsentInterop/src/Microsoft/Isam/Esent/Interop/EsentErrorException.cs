namespace Microsoft.Isam.Esent.Interop
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Exception for an ESENT call that failed, carrying the error number ESENT reported.
    /// </summary>
    [Serializable]
    public class EsentErrorException : EsentException
    {
        /// <summary>
        /// Initializes a new instance of the EsentErrorException class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="error">The ESENT error number.</param>
        public EsentErrorException(string message, int error)
            : base(message)
        {
            this.Error = error;
        }

        /// <summary>
        /// Initializes a new instance of the EsentErrorException class with serialized data.
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        protected EsentErrorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.Error = info.GetInt32("Error");
        }

        /// <summary>
        /// Gets the ESENT error number of this exception.
        /// </summary>
        public int Error { get; }

        /// <summary>
        /// Sets the SerializationInfo with the error number and the exception's data.
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Error", this.Error);
        }
    }
}
