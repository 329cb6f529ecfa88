/*
 * Defines the messages passed between the remote command router and its worker actors, along with
 * the wrapper used to store remoting events. Each message implements
 * INoSerializationVerificationNeeded, which exempts it from Akka's serialize-messages checks.
 * Parameterless requests are exposed as shared singletons.
 */
using System;
using Akka.Actor;
using Akka.Remote;

namespace Petabridge.Cmd.Remote
{
    internal static class RemoteCmdMsgs
    {
        public sealed class GetStatus : INoSerializationVerificationNeeded
        {
            private GetStatus() { }

            public static readonly GetStatus Instance = new GetStatus();
        }

        public sealed class GetCurrentConnectionList : INoSerializationVerificationNeeded
        {
            private GetCurrentConnectionList() { }

            public static readonly GetCurrentConnectionList Instance = new GetCurrentConnectionList();
        }

        /// <summary>
        /// Unlike the other parameterless messages, this one has a public constructor, but the
        /// router sends the shared Instance.
        /// </summary>
        public sealed class SetTail : INoSerializationVerificationNeeded
        {
            public SetTail() { }

            public static readonly SetTail Instance = new SetTail();
        }

        public sealed class GetHistory : INoSerializationVerificationNeeded
        {
            /// <summary>
            /// Raw time text from the -t argument, which is null when that argument is omitted.
            /// </summary>
            public readonly string Time;

            public GetHistory(string time)
            {
                Time = time;
            }
        }

        /// <summary>
        /// The remote address and event type are computed once at construction, so an unrecognised
        /// event makes construction throw.
        /// </summary>
        public sealed class RegisteredEvent : INoSerializationVerificationNeeded
        {
            public readonly DateTimeOffset TimeStamp;
            public readonly RemotingLifecycleEvent Event;
            public readonly AddressWithType RemoteAddress; 
            public RegisteredEvent(DateTimeOffset timeStamp, RemotingLifecycleEvent eve)
            {
                TimeStamp = timeStamp;
                Event = eve;
                RemoteAddress = TranslateAddress(eve);
            }
        }

        /// <summary>
        /// The values run from 1 to 5, so a default zero value belongs to none of them and falls
        /// through to MessageBuilder's default branch.
        /// </summary>
        public enum EventType
        {
            Quarantined = 1,
            ThisAsQuarantined = 2,
            Associated = 3,
            Disassociated = 4,
            AssociationError = 5
        }

        /// <summary>
        /// For a self-quarantine the stored address is the node that did the quarantining, so host
        /// filters match that node.
        /// </summary>
        private static AddressWithType TranslateAddress(RemotingLifecycleEvent eve)
        {
            switch (eve)
            {
                case QuarantinedEvent quar:
                    return new AddressWithType(quar.Address, EventType.Quarantined);
                case ThisActorSystemQuarantinedEvent tQuar:
                    return new AddressWithType(tQuar.RemoteAddress, EventType.ThisAsQuarantined);
                case AssociatedEvent assoc:
                    return new AddressWithType(assoc.RemoteAddress, EventType.Associated);
                case DisassociatedEvent disassoc:
                    return new AddressWithType(disassoc.RemoteAddress, EventType.Disassociated);
                case AssociationErrorEvent error:
                    return new AddressWithType(error.RemoteAddress, EventType.AssociationError);
                default:
                    throw new Exception("Event " + eve.ToString() + " does not match any accepted events.");
            }
        }

        public sealed class AddressWithType : INoSerializationVerificationNeeded
        {
            public readonly Address RemoteAddress;
            public readonly EventType Type;

            public AddressWithType(Address address, EventType type)
            {
                RemoteAddress = address;
                Type = type;
            }
        }

        /// <summary>
        /// Host is always non-null when the router builds this message, but Time may be null.
        /// </summary>
        public sealed class GetSpecificConnection : INoSerializationVerificationNeeded
        {
            public readonly string Host;
            public readonly string Time;

            public GetSpecificConnection(string host, string time)
            {
                Host = host;
                Time = time;
            }
        }

        public sealed class SetTailHost : INoSerializationVerificationNeeded
        {
            public readonly string Host;

            public SetTailHost(string host)
            {
                Host = host;
            }
        }

        public sealed class CanSetTail : INoSerializationVerificationNeeded
        {
            public readonly bool Can;

            public CanSetTail(bool can)
            {
                Can = can;
            }
        }
    }
}
