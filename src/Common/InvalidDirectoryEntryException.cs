/*
 * Exception for directory entries judged invalid, with the usual message and inner-exception
 * constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Tormera.Devices.DataCollection.Common
{
    /// <summary>
    /// The attribute and the protected serialization constructor let the exception be rebuilt after
    /// crossing a serialization boundary.
    /// </summary>
    [Serializable]
    public class InvalidDirectoryEntryException : Exception
    {
        public InvalidDirectoryEntryException(){}
        
        public InvalidDirectoryEntryException(string message) : base(message){}
        
        public InvalidDirectoryEntryException(string message, Exception innerException) : base(message, innerException){}

        //For serialization

        protected InvalidDirectoryEntryException(SerializationInfo info, StreamingContext context) : base(info, context){}
    }
}
