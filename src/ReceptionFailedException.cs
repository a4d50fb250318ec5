/*
 * Exception that carries only a message, passed unchanged to Exception.
 */
using System;

namespace onyx_dotnet_api
{
    public class ReceptionFailedException : Exception
    {
        public ReceptionFailedException(string message) : base(message) { }
    }
}
