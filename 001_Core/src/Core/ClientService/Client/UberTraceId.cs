/*
 * For the life of a using scope, adds a newly generated, sampled Jaeger span context to a header
 * dictionary under the uber-trace-id key. Dispose removes that key again.
 */
using System;
using System.Collections.Generic;
using Jaeger;

namespace Core.ClientService.Client
{
    internal sealed class UberTraceId : IDisposable
    {
        private const string UberTraceIdStr = "uber-trace-id";

        private readonly Dictionary<string, object> _header;

        public UberTraceId(Dictionary<string, object> header)
        {
            try
            {
                _header = header;
                var traceId = TraceId.NewUniqueId(false);
                var spanId = new SpanId(traceId);
                var spanContext = new SpanContext(traceId, spanId, default(SpanId),
                    SpanContextFlags.Sampled);
                var spanCtx = spanContext.ContextAsString();
                // Dictionary.Add throws if the key is already present, so two instances on the
                // same dictionary must not overlap. The exception is written to the console and
                // rethrown.
                _header.Add(UberTraceIdStr, spanCtx);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        public void Dispose()
        {
            _header.Remove(UberTraceIdStr);
        }
    }
}
