/*
 * Logs each request and response through Logger.LogInfo around the rest of the pipeline. The
 * request body is buffered into memory and put back so later handlers can still read it, and the
 * response body is redirected into a memory stream that is logged and then copied to the real
 * response stream.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.IO;
using System.Threading.Tasks;
using EvmeTo.Utilities;

namespace EvmeTo.Middleware
{
    public class HttpLogMiddleware
    {
        private readonly RequestDelegate _next;
        public HttpLogMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            string request = await FormatRequest(context);

            Logger.LogInfo("Request - " + request);

            var originalBodyStream = context.Response.Body;
            await using var resBodyMemStream = new MemoryStream();
            
            context.Response.Body = resBodyMemStream;

            // The original stream is put back even when _next throws, so ExceptionMiddleware can
            // write its error to it.
            try
            {
                await _next(context);
            
                // Runs only when _next returns normally, so an exception leaves the buffered body
                // uncopied and unlogged.
                string response = await FormatResponse(context.Response);

                Logger.LogInfo("Response - " + response);

                await resBodyMemStream.CopyToAsync(originalBodyStream);
            }
            finally
            {
                context.Response.Body = originalBodyStream;
            }
        }

        private static async Task<string> FormatRequest(HttpContext context)
        {
            var reqBodyStream = new MemoryStream();
            await context.Request.Body.CopyToAsync(reqBodyStream);
            reqBodyStream.Seek(0, SeekOrigin.Begin);
            var requestLog = await new StreamReader(reqBodyStream).ReadToEndAsync();
            // Later readers of Request.Body start at its current position, which without this
            // rewind would be the end.
            reqBodyStream.Seek(0, SeekOrigin.Begin);
            context.Request.Body = reqBodyStream;
            // Example: "https localhost:5001/api/health ?id=1 body"; an empty query string or body
            // leaves an empty slot between spaces.
            var request = $"{context.Request.Scheme} " +
                          $"{context.Request.Host}{context.Request.Path} " +
                          $"{context.Request.QueryString} " +
                          $"{requestLog}";
            return request;
        }

        private static async Task<string> FormatResponse(HttpResponse response)
        {
            // Rewinding before and after the read lets the text be logged and then copied in full
            // by Invoke; without the second seek CopyToAsync would copy nothing. Example: "200:
            // Healthy".
            response.Body.Seek(0, SeekOrigin.Begin);
            var text = await new StreamReader(response.Body).ReadToEndAsync();
            response.Body.Seek(0, SeekOrigin.Begin);
            return $"{response.StatusCode}: {text}";
        }
    }
}
