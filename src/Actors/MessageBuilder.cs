/*
 * Builds the text lines that the remote commands send to the client, from recorded events or from
 * counts and addresses. AssociationMsgBuilder reads the EventType stored in a RegisteredEvent and
 * casts the raw event to the matching concrete type before formatting it. Timestamps appear
 * through DateTimeOffset's default string conversion, so their format follows the current culture.
 */
using System;
using Akka.Actor;
using Akka.Remote;

namespace Petabridge.Cmd.Remote.Actors
{
    /// <summary>
    /// Holds static functions that build the Cli output for the Remote functions of PBM.
    /// </summary>
    internal static class MessageBuilder
    {
        /// <summary>
        /// The casts below succeed because RegisteredEvent sets Type and Event together from one
        /// pattern match over the same event.
        /// </summary>
        public static string AssociationMsgBuilder(RemoteCmdMsgs.RegisteredEvent rEvent)
        {
            switch (rEvent.RemoteAddress.Type)
            {
                case RemoteCmdMsgs.EventType.Quarantined:
                    return FormatQuarantine((QuarantinedEvent)rEvent.Event, rEvent.TimeStamp);
                case RemoteCmdMsgs.EventType.ThisAsQuarantined:
                    return FormatThisSystemQuarantined((ThisActorSystemQuarantinedEvent)rEvent.Event, rEvent.TimeStamp);
                case RemoteCmdMsgs.EventType.Associated:
                    return FormatAssociated((AssociatedEvent)rEvent.Event, rEvent.TimeStamp);
                case RemoteCmdMsgs.EventType.Disassociated:
                    return FormatDisassociated((DisassociatedEvent)rEvent.Event, rEvent.TimeStamp);
                case RemoteCmdMsgs.EventType.AssociationError:
                    return FormatAssociationError((AssociationErrorEvent)rEvent.Event, rEvent.TimeStamp);
                default:
                    return "Error EventType not supported: " + rEvent.ToString();
            }
        }




        public static string FormatAssociated(AssociatedEvent a, DateTimeOffset timestamp)
        {
            string direction = ExtractDirection(a);
            // For an outbound association the result looks like "[time][ASSOCIATED] local ====>
            // remote".
            return $"[{timestamp}][ASSOCIATED] {a.LocalAddress} {direction} {a.RemoteAddress}";
        }

        public static string FormatDisassociated(DisassociatedEvent d, DateTimeOffset timestamp)
        {
            string direction = ExtractDirection(d);
            return $"[{timestamp}][DISASSOCIATED] {d.LocalAddress} {direction} {d.RemoteAddress}";
        }

        public static string FormatAssociationError(AssociationErrorEvent error, DateTimeOffset timestamp)
        {
            string direction = ExtractDirection(error);
            return $"[{timestamp}][ERROR] {error.LocalAddress} {direction} {error.RemoteAddress} - Cause: [{error.Cause}]";
        }

        public static string FormatQuarantine(QuarantinedEvent quar, DateTimeOffset timestamp)
        {
            return $"[{timestamp}][QUARANTINE] we quarantined remote node {quar.Address} with UID [{quar.Uid}]";
        }

        public static string FormatThisSystemQuarantined(ThisActorSystemQuarantinedEvent tQuar, DateTimeOffset timestamp)
        {
            return $"[{timestamp}][QUARANTINED] this actor system {tQuar.LocalAddress} has been quarantined by {tQuar.RemoteAddress}";
        }


        /// <summary>
        /// The local address is always printed on the left, so an inbound association gets an arrow
        /// pointing from the remote side back toward the local node.
        /// </summary>
        private static string ExtractDirection(AssociationEvent a)
        {
            return a.IsInbound ? "<====" : "====>";
        }

        /// <summary>
        /// Each count is a raw event count taken from GlobalStatusActor's history lists.
        /// </summary>
        public static string StatusMsgBuilder(int aCount, int dCount)
        {
            return $"Number of association events: {aCount}, Number of disassociation events: {dCount}";
        }

        public static string StatusMsgBuilder(QuarantinedEvent quar)
        {
            return $"Quarantined node {quar.Address} with UID {quar.Uid}";
        }

        public static string StatusMsgBuilder(ThisActorSystemQuarantinedEvent tQuar)
        {
            return $"This ActorSystem with address {tQuar.LocalAddress} has been quarantine by {tQuar.RemoteAddress}";
        }

        /// <summary>
        /// The arrow here is two-way because the connection set does not record direction.
        /// </summary>
        public static string ConnectionMsgBuilder(string myAddress, Address remoteAddress)
        {
            return $"{myAddress} <==> {remoteAddress}";
        }

        public static string NoConnectionMsgBuilder(string host)
        {
            return $"No Connection history for: {host}";
        }
    }
}
