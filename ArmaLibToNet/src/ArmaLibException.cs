/*
 * Declares the library's own exception type with the usual four constructors; ParseNumber wraps
 * its parse errors in it, keeping the original error as the inner exception.
 */
using System;

namespace ArmaLibToNet
{
    public class ArmaLibException : Exception
    {
        public ArmaLibException()
            : base()
        { }

        public ArmaLibException(string message)
            : base(message)
        { }

        public ArmaLibException(string message, Exception inner)
            : base(message, inner)
        { }

        protected ArmaLibException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
}
