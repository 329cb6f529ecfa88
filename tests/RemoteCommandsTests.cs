/*
 * Drives the `remote` palette through the handler actor that the host would create for each
 * console session, with a test probe standing in as the session. Each test registers a new
 * RemoteCommands, publishes Akka.Remote lifecycle events on the event stream, and compares the
 * reply lines gathered by ReceiveReply. Registration has to come before HandlerProps is read,
 * because reading it earlier throws. The connections test also starts a second remoting system,
 * which is why the config binds to a free port.
 */
using System;
using System.Collections.Generic;
using Akka.Actor;
using Akka.Remote;
using Akka.TestKit;
using Akka.TestKit.Xunit2;
using Petabridge.Cmd.Host;
using Xunit;

namespace Petabridge.Cmd.Remote.Tests
{
    /// <summary>
    /// One test per job, through the palette as the host joins it.
    /// </summary>
    public class RemoteCommandsTests : TestKit
    {
        /// <summary>
        /// Port 0 lets the operating system pick a free port, so this system and the second system
        /// made in the connections test can both bind on 127.0.0.1.
        /// </summary>
        private const string RemoteConfig = @"akka.actor.provider = remote
            akka.remote.dot-netty.tcp.hostname = 127.0.0.1
            akka.remote.dot-netty.tcp.port = 0";

        /// <summary>
        /// Addresses used only in events published by hand. HostA and HostB differ in host name,
        /// and host-a and host-b are the values that the host argument in the tail and history
        /// tests matches.
        /// </summary>
        internal static readonly Address Local = new Address("akka.tcp", "test", "local-host", 1);
        internal static readonly Address HostA = new Address("akka.tcp", "other", "host-a", 2);
        internal static readonly Address HostB = new Address("akka.tcp", "other", "host-b", 3);

        /// <summary>
        /// Passing the config makes Sys a remoting system, so its provider has a DefaultAddress and
        /// remote events mean something to it.
        /// </summary>
        public RemoteCommandsTests() : base(RemoteConfig) { }

        /// <summary>
        /// Registers a new palette on Sys and returns one handler actor for it, much as the host
        /// does for a single console session.
        /// </summary>
        private IActorRef Register()
        {
            var commands = new RemoteCommands();
            commands.OnRegister(new PetabridgeCmd(Sys));
            return Sys.ActorOf(commands.HandlerProps);
        }

        /// <summary>
        /// Tells the command from a new console session and returns the reply lines before the final one.
        /// </summary>
        private List<string> Run(IActorRef router, string name, params (string, string)[] arguments)
        {
            // A new probe on every call, so replies still arriving from an earlier command cannot
            // be taken for this command's reply.
            var session = CreateTestProbe();
            router.Tell(new Command(name, arguments), session);
            return session.ReceiveReply();
        }

        [Fact]
        public void Register_creates_the_shared_actors_and_a_router_per_session()
        {
            var commands = new RemoteCommands();
            // Reading HandlerProps before OnRegister throws InvalidOperationException, so
            // OnRegister must run first.
            Assert.Throws<InvalidOperationException>(() => commands.HandlerProps);

            commands.OnRegister(new PetabridgeCmd(Sys));
            foreach (var name in new[] { "remote-connection-history", "remote-stats" })
            {
                // An Identify reply with a non-null Subject shows that an actor lives at /user
                // under that name.
                Sys.ActorSelection("/user/" + name).Tell(new Identify(name));
                Assert.NotNull(ExpectMsg<ActorIdentity>().Subject);
            }
            // Two handler actors built from the same Props both answer stats.
            foreach (var session in new[] { Sys.ActorOf(commands.HandlerProps), Sys.ActorOf(commands.HandlerProps) })
                Assert.Contains("No quarantines observed.", Run(session, "stats"));
        }

        [Fact]
        public void Stats_counts_events_and_lists_quarantines()
        {
            var router = Register();
            Assert.Equal(new[] { "Number of association events: 0, Number of disassociation events: 0", "No quarantines observed." },
                Run(router, "stats"));

            // Worked count: two AssociatedEvents give 2 and one DisassociatedEvent gives 1. The
            // quarantine of this system replaces the "No quarantines observed." line.
            Sys.EventStream.Publish(new AssociatedEvent(Local, HostA, true));
            Sys.EventStream.Publish(new AssociatedEvent(Local, HostB, false));
            Sys.EventStream.Publish(new DisassociatedEvent(Local, HostA, true));
            Sys.EventStream.Publish(new ThisActorSystemQuarantinedEvent(Local, HostB));
            var selfQuarantined = $"This ActorSystem with address {Local} has been quarantine by {HostB}";
            Assert.Equal(new[] { "Number of association events: 2, Number of disassociation events: 1", selfQuarantined },
                Run(router, "stats"));

            // A QuarantinedEvent leaves both counts unchanged. It adds the "Quarantined nodes:"
            // header and one line per node, and these come ahead of the self-quarantine line.
            Sys.EventStream.Publish(new QuarantinedEvent(HostA, 7));
            Assert.Equal(new[]
            {
                "Number of association events: 2, Number of disassociation events: 1", "Quarantined nodes:",
                $"Quarantined node {HostA} with UID 7", selfQuarantined
            }, Run(router, "stats"));
        }

        [Fact]
        public void Connections_lists_a_live_association_until_the_other_node_leaves()
        {
            var router = Register();
            var local = ((ExtendedActorSystem)Sys).Provider.DefaultAddress;
            var other = ActorSystem.Create("other", RemoteConfig);
            var otherAddress = ((ExtendedActorSystem)other).Provider.DefaultAddress;
            var otherProbe = CreateTestProbe(other);
            // Sending Identify from the other system to remote-stats on Sys opens an association
            // between the two nodes. The reply, awaited for up to ten seconds, shows that the
            // association is up.
            other.ActorSelection(new RootActorPath(local) / "user" / "remote-stats").Tell(new Identify(null), otherProbe);
            otherProbe.ExpectMsg<ActorIdentity>(TimeSpan.FromSeconds(10));

            var connection = $"{local} <==> {otherAddress}";
            // AwaitAssert retries because the history may not report the association yet when the
            // identity reply arrives.
            AwaitAssert(() => Assert.Equal(new[] { "Current connections:", connection }, Run(router, "connections")),
                TimeSpan.FromSeconds(10));

            // Once the other system shuts down, connections prints only its header.
            Shutdown(other);
            AwaitAssert(() => Assert.Equal(new[] { "Current connections:" }, Run(router, "connections")),
                TimeSpan.FromSeconds(10));
        }

        [Fact]
        public void Tail_streams_events_for_all_hosts_or_one()
        {
            var router = Register();
            var all = CreateTestProbe();
            var onlyA = CreateTestProbe();
            // The first non-final reply confirms that the tail started. With a host argument, that
            // reply also names the host.
            router.Tell(new Command("tail"), all);
            Assert.Equal("remote tail started", all.ExpectMsg<CommandResponse>(r => !r.Final).Msg);
            router.Tell(new Command("tail", ("host", "host-a")), onlyA);
            Assert.Equal("remote tail started for: host-a", onlyA.ExpectMsg<CommandResponse>(r => !r.Final).Msg);

            Sys.EventStream.Publish(new AssociatedEvent(Local, HostB, false));
            Sys.EventStream.Publish(new DisassociatedEvent(Local, HostA, true));
            var disassociatedA = $"[DISASSOCIATED] {Local} <==== {HostA}";
            // The inbound flag sets the arrow: false gives ====> and true gives <====. EndsWith is
            // used because each line begins with a prefix.
            Assert.EndsWith($"[ASSOCIATED] {Local} ====> {HostB}", all.ExpectMsg<CommandResponse>(r => !r.Final).Msg);
            Assert.EndsWith(disassociatedA, all.ExpectMsg<CommandResponse>(r => !r.Final).Msg);
            // onlyA's next reply is the HostA disassociation, so the HostB association published
            // before it was not sent to this probe.
            Assert.EndsWith(disassociatedA, onlyA.ExpectMsg<CommandResponse>(r => !r.Final).Msg);
        }

        [Fact]
        public void History_lists_recorded_events_for_all_hosts_or_one()
        {
            var router = Register();
            Assert.Empty(Run(router, "history"));

            Sys.EventStream.Publish(new AssociatedEvent(Local, HostA, true));
            Sys.EventStream.Publish(new QuarantinedEvent(HostB, 3));
            // The history lists events in the order they were published.
            var quarantinedB = $"[QUARANTINE] we quarantined remote node {HostB} with UID [3]";
            var all = Run(router, "history");
            Assert.Equal(2, all.Count);
            Assert.EndsWith($"[ASSOCIATED] {Local} <==== {HostA}", all[0]);
            Assert.EndsWith(quarantinedB, all[1]);

            // Filtering by host-b within 30 minutes leaves only HostB's quarantine.
            var onlyB = Run(router, "history", ("time", "30m"), ("host", "host-b"));
            Assert.EndsWith(quarantinedB, Assert.Single(onlyB));

            // A time too long to read is reported as an error, and the history stays.
            var session = CreateTestProbe();
            // Run cannot be used here. ErroredCommandResponse is final, so ReceiveReply would
            // return an empty list and miss the error.
            router.Tell(new Command("history", ("time", "999999999h"), ("host", "host-b")), session);
            session.ExpectMsg<ErroredCommandResponse>();
            Assert.Equal(2, Run(router, "history").Count);
        }
    }

    internal static class ReplyExtensions
    {
        /// <summary>
        /// The texts of the responses received before the final one.
        /// </summary>
        public static List<string> ReceiveReply(this TestKitBase session)
        {
            var lines = new List<string>();
            // Collects responses until the first one whose Final is set. That final response's
            // text is dropped, and an ErroredCommandResponse ends the loop as well. Each ExpectMsg
            // waits for the default timeout and fails if nothing arrives.
            for (var response = session.ExpectMsg<CommandResponse>(); !response.Final; response = session.ExpectMsg<CommandResponse>())
                lines.Add(response.Msg);
            return lines;
        }
    }
}
