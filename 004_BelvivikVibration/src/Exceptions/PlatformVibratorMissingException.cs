/*
 * Plain Exception subclass with the three usual constructors, each passing its message and inner
 * exception straight to the base Exception.
 */
using System;

namespace Belvivik.Vibration.Exceptions
{
    public class PlatformVibratorMissingException : Exception
    {
        public PlatformVibratorMissingException() : base()
        {

        }

        public PlatformVibratorMissingException(string message) : base(message)
        {
            
        }

        public PlatformVibratorMissingException(string message, Exception innerException) : base(message, innerException)
        {
            
        }
    }
}
