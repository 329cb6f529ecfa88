// Stand-in for the console host library, written from its callers in src/.
using System;
using System.Diagnostics;
using Akka.Actor;

namespace Petabridge.Cmd.Common.Util
{
    /// <summary>
    /// Akka's <see cref="ITimeProvider"/> on the real clock.
    /// </summary>
    public sealed class DateTimeOffsetTimeProvider : ITimeProvider
    {
        public DateTimeOffset Now => DateTimeOffset.UtcNow;

        public TimeSpan MonotonicClock => Stopwatch.GetElapsedTime(0);

        public TimeSpan HighResMonotonicClock => Stopwatch.GetElapsedTime(0);
    }
}
