/*
 * Exception carrying only a message about a failed transmission.
 */
using System;

namespace onyx_dotnet_api
{
    public class TransmissionFailedException : Exception
    {
        public TransmissionFailedException(string message) : base(message)
        {
        }
    }
}
