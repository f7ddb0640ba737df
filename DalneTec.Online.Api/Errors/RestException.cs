/*
 * Carries an HTTP status code and an optional error payload, which ErrorHandlingMiddleware writes
 * back as the response.
 */
using System;
using System.Net;

namespace DalneTec.Online.Api.Errors
{
    public class RestException : Exception
    {
        public RestException(HttpStatusCode code, object errors = null)
        {
            Code = code;
            Errors = errors;
        }

        public HttpStatusCode Code { get; }
        public object Errors { get; }
    }
}
