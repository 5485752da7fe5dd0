// Stand-in for the Jaeger tracing client (not served by NuGet): only the members UberTraceId uses.
// It makes random trace and span ids and writes a span context as an uber-trace-id header value,
// "trace:span:parent:flags" in lower-case hex.
using System;
using System.Security.Cryptography;

namespace Jaeger
{
    [Flags]
    public enum SpanContextFlags : byte
    {
        Sampled = 1
    }

    public readonly struct TraceId
    {
        public TraceId(long high, long low)
        {
            High = high;
            Low = low;
        }

        public long High { get; }

        public long Low { get; }

        public static TraceId NewUniqueId(bool traceId128Bit) =>
            new TraceId(traceId128Bit ? RandomId() : 0, RandomId());

        private static long RandomId()
        {
            long id;
            do
            {
                id = BitConverter.ToInt64(RandomNumberGenerator.GetBytes(8), 0);
            } while (id == 0);

            return id;
        }

        public override string ToString() => High == 0 ? Low.ToString("x") : $"{High:x}{Low:x16}";
    }

    public readonly struct SpanId
    {
        // A root span takes the random low half of its trace's id.
        public SpanId(TraceId traceId) => Id = traceId.Low;

        public long Id { get; }

        public override string ToString() => Id.ToString("x");
    }

    public sealed class SpanContext
    {
        public SpanContext(TraceId traceId, SpanId spanId, SpanId parentId, SpanContextFlags flags)
        {
            TraceId = traceId;
            SpanId = spanId;
            ParentId = parentId;
            Flags = flags;
        }

        public TraceId TraceId { get; }

        public SpanId SpanId { get; }

        public SpanId ParentId { get; }

        public SpanContextFlags Flags { get; }

        public string ContextAsString() => $"{TraceId}:{SpanId}:{ParentId}:{(byte)Flags:x}";
    }
}
