/*
 * Relays Akka.NET remoting lifecycle events to actors that asked for them. Senders of SetTail or
 * SetTailHost are recorded in a map from subscriber to host filter and watched, so that Terminated
 * removes them. PreStart subscribes the actor to five remoting event types on the system event
 * stream. Each arriving event is formatted once with a timestamp and sent to every subscriber
 * whose filter matches the event's remote host.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Akka.Actor;
using Akka.Remote;

namespace Petabridge.Cmd.Remote.Actors
{
    /// <summary>
    ///     Used for capturing and publishing remote akka.net lifecycle events
    /// </summary>
    public class RemoteTailActor : ReceiveActor
    {
        ITimeProvider TimeProvider { get; set; }
        /// <summary>
        /// Maps each subscriber to the hosts it tails; an empty set means it receives events for
        /// every host.
        /// </summary>
        readonly Dictionary<IActorRef, ImmutableHashSet<string>> _subscriptions = new Dictionary<IActorRef, ImmutableHashSet<string>>();

        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="timer">the time provider used to timestamp published events</param>
        public RemoteTailActor(ITimeProvider timer)
        {
            TimeProvider = timer;
            Running();
        }

        public void Running()
        {
            Receive<RemoteCmdMsgs.SetTail>(_ =>
            {
                // The entry is added only when absent, so a subscriber that already registered
                // host filters keeps them rather than being widened back to all hosts.
                if (!_subscriptions.ContainsKey(Sender))
                {
                    _subscriptions.Add(Sender, ImmutableHashSet<string>.Empty);
                }

                // Watching lets the Terminated handler drop this subscriber's entry once it stops.
                Context.Watch(Sender);
                Sender.Tell(new CommandResponse("remote tail started"));
            });

            Receive<RemoteCmdMsgs.SetTailHost>(h =>
            {
                if (!_subscriptions.ContainsKey(Sender))
                {
                    _subscriptions.Add(Sender, ImmutableHashSet<string>.Empty);
                }

                // The sets are immutable, so Add returns a new set that must be stored back;
                // adding a host already present leaves the set unchanged.
                var current = _subscriptions[Sender];
                _subscriptions[Sender] = current.Add(h.Host);
                Context.Watch(Sender);
                Sender.Tell(new CommandResponse($"remote tail started for: {h.Host}"));
            });

            Receive<RemotingLifecycleEvent>(e =>
            {
                PublishEvent(e);
            });

            Receive<Terminated>(t =>
            {
                _subscriptions.Remove(t.ActorRef);
            });
        }

        private void PublishEvent(RemotingLifecycleEvent e)
        {
            // The timestamp is read from the injected time provider when the event is handled
            // here.
            var rsp = new CommandResponse(MessageBuilder.AssociationMsgBuilder(new RemoteCmdMsgs.RegisteredEvent(TimeProvider.Now, e)));

            switch (e)
            {
                // Each case takes the host of the peer's address; QuarantinedEvent exposes it as
                // Address rather than RemoteAddress.
                case AssociatedEvent assocE:
                    PublishToFiltered(assocE.RemoteAddress.Host, rsp);
                    break;
                case DisassociatedEvent disAssocE:
                    PublishToFiltered(disAssocE.RemoteAddress.Host, rsp);
                    break;
                case QuarantinedEvent qq:
                    PublishToFiltered(qq.Address.Host, rsp);
                    break;
                case ThisActorSystemQuarantinedEvent tq:
                    PublishToFiltered(tq.RemoteAddress.Host, rsp);
                    break;
                case AssociationErrorEvent assocErrorE:
                    PublishToFiltered(assocErrorE.RemoteAddress.Host, rsp);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Hosts are matched by exact string equality. For example, a subscriber filtering on
        /// {"node-a"} receives an event for "node-a" but not one for "node-b", while a subscriber
        /// with an empty set receives both.
        /// </summary>
        private void PublishToFiltered(string host, CommandResponse rsp)
        {
            foreach (var sub in _subscriptions)
            {
                // IsEmpty means always tail
                if (sub.Value.IsEmpty || sub.Value.Contains(host))
                {
                    sub.Key.Tell(rsp);
                }
            }
        }

        private void PublishToAll(CommandResponse rsp)
        {
            foreach (var sub in _subscriptions)
            {
                sub.Key.Tell(rsp);
            }
        }

        protected override void PreStart()
        {
            // Without these subscriptions the RemotingLifecycleEvent handler would never receive
            // anything.
            Context.System.EventStream.Subscribe(Self, typeof(AssociatedEvent));
            Context.System.EventStream.Subscribe(Self, typeof(DisassociatedEvent));
            Context.System.EventStream.Subscribe(Self, typeof(AssociationErrorEvent));
            Context.System.EventStream.Subscribe(Self, typeof(QuarantinedEvent));
            Context.System.EventStream.Subscribe(Self, typeof(ThisActorSystemQuarantinedEvent));
        }
    }
}
