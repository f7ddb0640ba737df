/*
 * Wraps the rest of the request pipeline and turns any exception into a JSON error response,
 * logging it first. A RestException keeps its own status code and payload. Any other exception
 * becomes a 500 carrying its message, or the text Error when the message is blank.
 */
using System;
using System.Threading.Tasks;
using DalneTec.Common;
using DalneTec.Online.Api.Errors;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace DalneTec.Online.Api.Middleware
{
    public class ErrorHandlingMiddleware
    {
        private readonly RequestDelegate _next;

        public ErrorHandlingMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            try
            {
                await _next(context);
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(context, ex);
            }
        }

        private async Task HandleExceptionAsync(HttpContext context, Exception ex)
        {
            // Stays null when a RestException carries no payload; then no body is written and only
            // the status code is sent.
            object errors = null;                                        
            switch (ex)
            {
                case RestException rex:
                    ErrorLogService.Error(GetType(), "REST ERROR", ex.Message);
                    errors = rex.Errors;
                    context.Response.StatusCode = (int) rex.Code;
                    break;
                // Catches everything the case above did not match, since every exception derives
                // from Exception.
                case Exception _:
                    ErrorLogService.Error(GetType(), "SERVER ERROR", ex.Message);
                    errors = String.IsNullOrWhiteSpace(ex.Message) ? "Error" : ex.Message;
                    context.Response.StatusCode = 500;
                    break;
            }

            context.Response.ContentType = "application/json";

            if (errors != null)
            {
                // Wraps the payload in an anonymous object, so the body looks like {"errors":
                // ...}.
                var result = JsonConvert.SerializeObject(new {errors});
                await context.Response.WriteAsync(result);
            }
        }
    }
}
