/*
 * Logs each HTTP request and its response at trace level. The request body is buffered so it can
 * be read for the log and then rewound, letting later handlers read it from the start. The
 * response is written into a memory stream, logged, then copied to the real response stream. Both
 * directions go through FormatAndLog, which prints the headers with Authorization masked and at
 * most the first 10240 characters of the body.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Internal;
using Microsoft.Extensions.Logging;

namespace WelleVia.Middleware
{
    public class RequestLoggingMiddleware
    {
        private readonly RequestDelegate next;
        private readonly ILogger logger;

        public RequestLoggingMiddleware(RequestDelegate next, ILoggerFactory loggerFactory)
        {
            this.next = next;
            logger = loggerFactory.CreateLogger<RequestLoggingMiddleware>();
        }

        public async System.Threading.Tasks.Task Invoke(HttpContext context)
        {
            // Buffering makes the request body seekable, which the Position reset below depends
            // on.
            context.Request.EnableRewind();

            FormatAndLog(context.Request.Body, context.Request.Headers);

            context.Request.Body.Position = 0;

            var originalBody = context.Response.Body;

            try
            {
                using (var memStream = new MemoryStream())
                {
                    context.Response.Body = memStream;

                    await next(context);

                    // The pipeline leaves the stream at its end, so it is rewound before it is
                    // read for the log and again before it is copied out.
                    memStream.Position = 0;

                    FormatAndLog(memStream, context.Response.Headers, true);

                    memStream.Position = 0;
                    await memStream.CopyToAsync(originalBody);
                }
            }
            finally
            {
                // This runs even when a later handler throws, so the disposed memory stream is
                // never left as the response body.
                context.Response.Body = originalBody;
            }
        }

        private void FormatAndLog(Stream body, IHeaderDictionary headers, bool response = false)
        {
            const int maxBuffer = 10240;

            var buffer = new char[maxBuffer];

            // With leaveOpen set to true, disposing the reader leaves the body stream open,
            // because the caller still repositions and reads it.
            using (var reader = new StreamReader(body, Encoding.UTF8, true, 1024, true))
            {
                reader.Read(buffer, 0, maxBuffer);
            }

            var sb = new StringBuilder(Environment.NewLine);

            if (response)
            {
                sb.AppendLine("Response:");
            }
            else
            {
                sb.AppendLine("Request:");
            }

            foreach (var header in headers)
            {
                var value = string.Equals(header.Key, "Authorization", StringComparison.OrdinalIgnoreCase)
                    ? "***"
                    : header.Value.ToString();
                sb.AppendLine($"    {header.Key}:{value}");
            }

            // Read may fill fewer than 10240 characters. The unused slots stay '\0' and are
            // trimmed here, so an empty body logs as just "Body:".
            var bodyAsText = new string(buffer).TrimEnd('\0');

            sb.AppendLine("Body:" + bodyAsText);

            logger.LogTrace(sb.ToString());
        }
    }
}
