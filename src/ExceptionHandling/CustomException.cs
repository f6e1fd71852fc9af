/*
 * Exception carrying an HTTP status code and a short description that ExceptionMiddleware copies
 * into the error response. Only the two constructors taking a short code set ErrorStatusCode; the
 * others leave it 0, which the middleware treats as a plain 500 with the generic message.
 */
using System;

namespace EvmeTo.ExceptionHandling
{
    public class CustomException : Exception
    {
        public int ErrorStatusCode { get; }
        public string ErrorShortDesc { get; set; }

        public CustomException() : base()
        {
        }

        public CustomException(string errorMessage) : base(errorMessage)
        {
        }

        public CustomException(short errorStatusCode, string message) : base(message)
        {
            ErrorStatusCode = errorStatusCode;
            // Empty rather than null, so ShortDesc serializes as "" when no description is given.
            ErrorShortDesc = string.Empty;
        }
        
        public CustomException(short errorStatusCode, string message, string shortDescription) : base(message)
        {
            ErrorStatusCode = errorStatusCode;
            ErrorShortDesc = shortDescription;
        }

        public CustomException(string errorMessage, Exception innerException) :
            base(errorMessage, innerException)
        {
        }
    }
}
