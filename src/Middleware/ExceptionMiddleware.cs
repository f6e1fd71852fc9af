/*
 * Wraps the rest of the request pipeline and turns any exception thrown below it into a JSON
 * ApiError response. A CustomException supplies its own status code, message and short
 * description; any other exception becomes a 500 with a generic message. Each error, including the
 * innermost exception message, is written to the console before the response is sent. It catches
 * only what runs after it, so UseCustomExceptionHandler has to be called before the middleware it
 * should guard.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using EvmeTo.ExceptionHandling;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace EvmeTo.Middleware
{
    public class ExceptionMiddleware
    {
        private readonly RequestDelegate _next;

        public ExceptionMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            try
            {
                await _next(context);
            }
            catch (CustomException customException)
            {
                // CustomException is caught first; a status of 0 from its message-only
                // constructors still falls back to 500 below.
                await HandleExceptionAsync(context, customException,
                    customException.ErrorStatusCode, customException.ErrorShortDesc);
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(context, ex);
            }
        }

        /// <summary>
        /// Example: CustomException(404, "Order not found", "NotFound") with no inner exception
        /// gives status 404, ErrorMessage "Order not found" and Detail "Order not found, { Order
        /// not found }"; an ArgumentException("x") gives 500, the generic message, and a console
        /// Detail ending "{ x }".
        /// </summary>
        private Task HandleExceptionAsync(HttpContext context, Exception exception, int errStatusCode = 0,
            string shortErrDesc = "")
        {
            var code = errStatusCode > 0 ? errStatusCode : (int)HttpStatusCode.InternalServerError; 
            var genericErr =
                "Some kind of error occurred in the API.  Please use the id and contact our SYVAREX Support team if the problem persists.";
            var errorDesc = errStatusCode > 0 ? exception.Message : genericErr;
            string messages = GetInnermostExceptionMessage(exception);
            var errResp = new ApiError
            {
                Id = Guid.NewGuid(),
                StatusCode = code,
                ErrorMessage = errorDesc,
                Links = "Contact : admin-support@payments.example",
                ShortDesc = shortErrDesc,
                Detail = errorDesc + ", { " + messages + " }"
            };

            var errRespStr = JsonConvert.SerializeObject(errResp);
            Console.WriteLine(errRespStr);
            // The console line keeps the exception's own message; the caller gets it only when a
            // status code was supplied.
            if (errStatusCode <= 0)
            {
                errResp.Detail = errorDesc;
                errRespStr = JsonConvert.SerializeObject(errResp);
            }
            context.Response.ContentType = "application/json";
            context.Response.StatusCode = code;
            return context.Response.WriteAsync(errRespStr);
        }
        
        /// <summary>
        /// Follows InnerException links to the deepest exception and returns its message; with no
        /// inner exception it returns the exception's own message.
        /// </summary>
        private static string GetInnermostExceptionMessage(Exception exception)
        {
            while (true)
            {
                if (exception.InnerException == null) return exception.Message;
                exception = exception.InnerException;
            }
        }
    }
    
    public static class ExceptionMiddlewareExtension
    {
        public static IApplicationBuilder UseCustomExceptionHandler(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<ExceptionMiddleware>();
        }
    }
}
