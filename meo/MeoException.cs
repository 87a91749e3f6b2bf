/*
 * A serializable exception base type whose constructors hand the message, inner exception or
 * serialization data unchanged to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace meo
{
    /// <summary>
    /// Базовий клас для всіх типізованих MEO-ексепшенів
    /// </summary>
    [Serializable]
    public class MeoException : Exception
    {
        public MeoException(string message)
                : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException.
        /// </summary>
        public MeoException(string message, Exception innerException)
                : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization rebuilds the exception through this constructor.
        /// </summary>
        protected MeoException(SerializationInfo info, StreamingContext context)
                : base(info, context)
        {
        }
    }
}
