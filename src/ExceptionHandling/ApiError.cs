/*
 * JSON error body written by ExceptionMiddleware; Id is a new Guid per failure, so a reported
 * response can be matched to its console log line.
 */
using System;

namespace EvmeTo.ExceptionHandling
{
    public class ApiError
    {
        public Guid Id { get; set; }
        public int StatusCode { get; set; }
        
        public string ShortDesc { get; set; }
        public string ErrorMessage { get; set; }
        public string Links { get; set; }
        public string Detail { get; set; }

    }
}
