/*
 * Tracks the current set of remote connections and keeps running event histories from remoting
 * events, then answers the stats and connections commands. Event handlers only mutate state.
 * GetStatus and GetCurrentConnectionList read that state and reply with a sequence of
 * CommandResponse lines that ends with CommandResponse.Empty. The history lists only grow, and
 * only their counts and quarantine entries are reported.
 */
using System.Collections.Generic;
using Akka.Actor;
using Akka.Remote;
using Akka.Util.Internal;
using System.Linq;


namespace Petabridge.Cmd.Remote.Actors
{
    /// <summary>
    /// Provides an Actor for sending/recieving Status updates from a Node
    /// </summary>
    internal class GlobalStatusActor : ReceiveActor
    {

        /// <summary>
        /// Captured once at construction and printed on the left side of every connection line.
        /// </summary>
        private readonly string _myAddress;
        /// <summary>
        /// Only the most recent self-quarantine is kept, because each new event overwrites it.
        /// </summary>
        private ThisActorSystemQuarantinedEvent _thisSystemQuarantined;
        /// <summary>
        /// Being a set, this collapses repeat associations to the same address. Associated A,
        /// Associated A, Disassociated A leaves it empty even though the association count is 2.
        /// </summary>
        private readonly HashSet<Address> _associations = new HashSet<Address>();

        /// <summary>
        /// Although typed as AssociationEvent, this list is filled only by the AssociatedEvent
        /// handler.
        /// </summary>
        private readonly List<AssociationEvent> _associationHistory = new List<AssociationEvent>();
        private readonly List<DisassociatedEvent> _disassociationHistory = new List<DisassociatedEvent>();


        private readonly List<QuarantinedEvent> _quarantineHistory = new List<QuarantinedEvent>();

        public GlobalStatusActor()
        {
            // The default address comes from the remote provider via a cast to
            // ExtendedActorSystem.
            _myAddress = Context.System.AsInstanceOf<ExtendedActorSystem>().Provider.DefaultAddress.ToString();
            // Handlers are registered from the constructor because ReceiveActor only accepts
            // Receive calls during construction or Become.
            Waiting();
        }

        private void Waiting()
        {
            Receive<AssociatedEvent>(a =>
            {
                _associations.Add(a.RemoteAddress);
                _associationHistory.Add(a);
            });

            Receive<DisassociatedEvent>(d =>
            {
                _associations.Remove(d.RemoteAddress);
                _disassociationHistory.Add(d);
            });

            Receive<QuarantinedEvent>(q =>
            {
                _quarantineHistory.Add(q);
            });

            Receive<ThisActorSystemQuarantinedEvent>(q =>
            {
                _thisSystemQuarantined = q;
            });

            Receive<RemoteCmdMsgs.GetStatus>(q =>
            {
                // The counts are numbers of events, not of distinct nodes.
                Sender.Tell(new CommandResponse(MessageBuilder.StatusMsgBuilder(_associationHistory.Count, _disassociationHistory.Count)));
                // If only this system was quarantined, both of these branches are skipped and the
                // check below prints the self-quarantine line alone.
                if (_quarantineHistory.Count == 0 && _thisSystemQuarantined == null)
                    Sender.Tell(new CommandResponse("No quarantines observed."));
                else if (_quarantineHistory.Count != 0)
                {
                    //There have been Quarantines
                    Sender.Tell(new CommandResponse("Quarantined nodes:"));
                    foreach (var eve in _quarantineHistory)
                    {
                        Sender.Tell(new CommandResponse(MessageBuilder.StatusMsgBuilder(eve)));
                    }
                }
                if (_thisSystemQuarantined != null)
                {
                    Sender.Tell(new CommandResponse(MessageBuilder.StatusMsgBuilder(_thisSystemQuarantined)));
                }
                Sender.Tell(CommandResponse.Empty);
            });

            Receive<RemoteCmdMsgs.GetCurrentConnectionList>(_ =>
            {
                Sender.Tell( new CommandResponse("Current connections:") );
                // HashSet enumeration order is unspecified, so connection lines can come out in
                // any order.
                foreach (var address in _associations)
                {
                    Sender.Tell( new CommandResponse(MessageBuilder.ConnectionMsgBuilder(_myAddress, address)));
                }
                Sender.Tell(CommandResponse.Empty);
            });
        }

        protected override void PreStart()
        {
            // AssociationErrorEvent is not subscribed here, so association errors never affect
            // these counts or the connection set.
            Context.System.EventStream.Subscribe(Self, typeof(AssociatedEvent));
            Context.System.EventStream.Subscribe(Self, typeof(DisassociatedEvent));
            Context.System.EventStream.Subscribe(Self, typeof(QuarantinedEvent));
            Context.System.EventStream.Subscribe(Self, typeof(ThisActorSystemQuarantinedEvent));

        }
    }
}
