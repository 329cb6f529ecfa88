/*
 * Records the remoting lifecycle events published on the actor system's event stream and answers
 * history queries about them. PreStart subscribes the actor to five event types, and each event
 * that arrives is wrapped in a RegisteredEvent that carries the current TimeProvider time and the
 * event's classified remote address. GetHistory covers every host and GetSpecificConnection covers
 * one host. Both stream one CommandResponse per matching entry to the sender and end with
 * CommandResponse.Empty, or report a failure as an ErroredCommandResponse.
 */
using System;
using Akka.Actor;
using System.Linq;
using Akka.Remote;
using Petabridge.Cmd.Util;

namespace Petabridge.Cmd.Remote.Actors
{
    /// <summary>
    /// The globalConnectionhistory actor serves as an actor that memorizes the connections between servers.
    /// Gives insight into a specific or entire pool of connections made to that server.
    /// </summary>
    internal class GlobalConnectionHistory : ReceiveActor
    {
        /// <summary>
        /// This clock stamps every recorded event and is also the reference point for the
        /// time-window filters, so replacing it affects both.
        /// </summary>
        internal ITimeProvider TimeProvider { get; set; }

        private readonly CircularBuffer<RemoteCmdMsgs.RegisteredEvent> _eventHistory;

        public GlobalConnectionHistory(ITimeProvider timeProvider = null)
        {
            // Entries are held in a CircularBuffer created with capacity 1000, so queries can only
            // see what that buffer still holds.
            _eventHistory = new CircularBuffer<RemoteCmdMsgs.RegisteredEvent>(1000);
            // When the constructor receives null, the real wall-clock provider is used.
            TimeProvider = timeProvider ?? new Common.Util.DateTimeOffsetTimeProvider();
            // Any RemotingLifecycleEvent subtype is accepted here, but one that is not among the
            // five TranslateAddress recognises makes the RegisteredEvent constructor throw inside
            // this handler.
            Receive<RemotingLifecycleEvent>(p => ProcessRemoteEvent(p));
            Receive<RemoteCmdMsgs.GetHistory>(s => ProcessGetHistoryRequest(s));
            Receive<RemoteCmdMsgs.GetSpecificConnection>(u => ProcessSpecificGetHistoryRequest(u));
        }

        protected override void PreStart()
        {
            // Subscriptions start only in PreStart, so events raised before this actor started are
            // never recorded.
            Context.System.EventStream.Subscribe(Self, typeof(AssociatedEvent));
            Context.System.EventStream.Subscribe(Self, typeof(DisassociatedEvent));
            Context.System.EventStream.Subscribe(Self, typeof(AssociationErrorEvent));
            Context.System.EventStream.Subscribe(Self, typeof(QuarantinedEvent));
            Context.System.EventStream.Subscribe(Self, typeof(ThisActorSystemQuarantinedEvent));
        }


        private void ProcessRemoteEvent(RemotingLifecycleEvent r)
        {
            // The timestamp is taken when the message is processed, not when remoting raised the
            // event.
            _eventHistory.Add(new RemoteCmdMsgs.RegisteredEvent(TimeProvider.Now, r));
        }

        //---------------------------------------------
        //      Functions for parsing through the connection history
        //---------------------------------------------

        private void ProcessGetHistoryRequest(RemoteCmdMsgs.GetHistory t)
        {
            try
            {
                // A zero span means no time window, and every buffered entry is returned.
                var timespan = TranslateTime.Translate(t.Time);
                foreach (var eve in _eventHistory)
                {
                    if (!TimeSpan.Zero.Equals(timespan))
                    {
                        // Filtering uses TimeProvider, the clock the timestamps come from.
                        // Example: with -t 5m, an event recorded 6 minutes ago is skipped.
                        if (DateTimeOffset.Compare(TimeProvider.Now.Subtract(timespan), eve.TimeStamp) > 0)
                            continue;
                    }
                    // Each matching entry becomes its own response line, formatted by
                    // MessageBuilder according to its EventType.
                    Sender.Tell(new CommandResponse(MessageBuilder.AssociationMsgBuilder(eve), false));
                }
                // The empty response marks the end of the stream for the client.
                Sender.Tell(CommandResponse.Empty);
            }
            catch (Exception ex)
            {
                // An exception from time parsing or formatting ends the reply here. Lines already
                // sent stay sent, and no CommandResponse.Empty follows.
                Sender.Tell(new ErroredCommandResponse(ex.Message));
            }
        }
        private void ProcessSpecificGetHistoryRequest(RemoteCmdMsgs.GetSpecificConnection c)
        {
            try
            {
                // As in the all-host query, parse errors are returned as an ErroredCommandResponse.
                var timespan = TranslateTime.Translate(c.Time);
                foreach (var eve in timespan.Equals(TimeSpan.Zero) 
                    ? _eventHistory.Where(h => h.RemoteAddress.RemoteAddress.Host.Equals(c.Host)) 
                    : _eventHistory.Where(h => h.RemoteAddress.RemoteAddress.Host.Equals(c.Host) 
                        && TimeProvider.Now.Subtract(timespan) <= h.TimeStamp))
                {
                    Sender.Tell(new CommandResponse(MessageBuilder.AssociationMsgBuilder(eve), false));
                }
                Sender.Tell(CommandResponse.Empty);
            }
            catch (Exception ex)
            {
                Sender.Tell(new ErroredCommandResponse(ex.Message));
            }
        }
    }
}
