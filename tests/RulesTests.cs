/*
 * Tests GlobalConnectionHistory directly, feeding it remote events and query messages and reading
 * replies with ReceiveReply. A scripted clock makes one event older than the rest. Also checks how
 * TranslateTime.Translate reads a time string, including its fallback to 30 seconds.
 */
using System;
using System.Collections.Generic;
using Akka.Actor;
using Akka.Remote;
using Akka.TestKit.Xunit2;
using Petabridge.Cmd.Remote.Actors;
using Xunit;
using static Petabridge.Cmd.Remote.Tests.RemoteCommandsTests;

namespace Petabridge.Cmd.Remote.Tests
{
    /// <summary>
    /// The rules the history job rests on: its time window and how the window is read.
    /// </summary>
    public class RulesTests : TestKit
    {
        /// <summary>
        /// Gives the recorded timestamps in the order they are asked for; the last one stays as now.
        /// </summary>
        private sealed class ScriptedTimeProvider : ITimeProvider
        {
            private readonly Queue<DateTimeOffset> _times;

            public ScriptedTimeProvider(params DateTimeOffset[] times)
            {
                _times = new Queue<DateTimeOffset>(times);
            }

            /// <summary>
            /// Dequeues while more than one time remains and then keeps returning the last one.
            /// With (t-10m, t, t), the reads give t-10m, t, and then t from then on.
            /// </summary>
            public DateTimeOffset Now => _times.Count > 1 ? _times.Dequeue() : _times.Peek();

            /// <summary>
            /// Both monotonic clocks always read zero.
            /// </summary>
            public TimeSpan MonotonicClock => TimeSpan.Zero;

            public TimeSpan HighResMonotonicClock => TimeSpan.Zero;
        }

        [Fact]
        public void History_time_window_leaves_out_older_events()
        {
            var now = DateTimeOffset.UtcNow;
            // The assertions below expect the first HostA association to fall outside a
            // five-minute window and the two later events to fall inside it.
            var timeProvider = new ScriptedTimeProvider(now.AddMinutes(-10), now, now);
            var history = Sys.ActorOf(Props.Create(() => new GlobalConnectionHistory(timeProvider)));
            history.Tell(new AssociatedEvent(Local, HostA, true));
            history.Tell(new DisassociatedEvent(Local, HostA, true));
            history.Tell(new AssociatedEvent(Local, HostB, true));

            // A 5m window gives 2 events and a null time gives all 3. For host-a, 5m leaves only
            // the disassociation, while null gives both HostA events.
            history.Tell(new RemoteCmdMsgs.GetHistory("5m"));
            Assert.Equal(2, this.ReceiveReply().Count);
            history.Tell(new RemoteCmdMsgs.GetHistory(null));
            Assert.Equal(3, this.ReceiveReply().Count);
            history.Tell(new RemoteCmdMsgs.GetSpecificConnection("host-a", "5m"));
            Assert.Contains("[DISASSOCIATED]", Assert.Single(this.ReceiveReply()));
            history.Tell(new RemoteCmdMsgs.GetSpecificConnection("host-a", null));
            Assert.Equal(2, this.ReceiveReply().Count);
        }

        /// <summary>
        /// A bare number is read as seconds, and "-5m" gives 300 seconds, the same as "5m". Null
        /// gives zero, and text it cannot read, such as "abc", falls back to 30 seconds.
        /// </summary>
        [Theory]
        [InlineData(null, 0)]
        [InlineData("30s", 30)]
        [InlineData("45", 45)]
        [InlineData("-5m", 300)]
        [InlineData("1h", 3600)]
        [InlineData("abc", 30)]
        public void TranslateTime_reads_the_unit_and_falls_back_to_30_seconds(string time, int seconds)
        {
            Assert.Equal(TimeSpan.FromSeconds(seconds), TranslateTime.Translate(time));
        }
    }
}
