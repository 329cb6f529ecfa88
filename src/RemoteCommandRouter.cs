/*
 * Maps each command of the "remote" palette to a message for a worker actor. It uses Forward,
 * which keeps the original sender, so each worker streams its reply lines straight to the
 * requesting client. The status and history actors are passed in, while the tail actor is a child
 * created in PreStart.
 */
using System.Linq;
using Akka.Actor;
using Akka.Event;
using Petabridge.Cmd.Remote.Actors;
using Petabridge.Cmd.Host;

namespace Petabridge.Cmd.Remote
{
    internal sealed class RemoteCommandRouter : CommandHandlerActor
    {
        /// <summary>
        /// This is assigned in PreStart, which runs before any command message is handled, so the
        /// tail handler never sees it unset.
        /// </summary>
        private IActorRef _tailActor;
        private readonly IActorRef _statusProvider;
        private readonly IActorRef _memoryProvider;
        public RemoteCommandRouter(IActorRef statusProvider, IActorRef memoryProvider) : base(RemoteCmd.RemoteCmdPalette)
        {
            _statusProvider = statusProvider;
            _memoryProvider = memoryProvider;

            Process(RemoteCmd.RemoteStats.Name,  command =>
            {
                _statusProvider.Forward(RemoteCmdMsgs.GetStatus.Instance);
            });

            Process(RemoteCmd.RemoteConnections.Name, command =>
            {
                _statusProvider.Forward(RemoteCmdMsgs.GetCurrentConnectionList.Instance);
            });

            Process(RemoteCmd.RemoteTail.Name, (command, args) =>
            {
                // A missing host yields null, which selects the untargeted SetTail message.
                var host = args.ArgumentValues("host").FirstOrDefault();
                if (host == null)
                {
                    _tailActor.Forward(RemoteCmdMsgs.SetTail.Instance);
                }
                else
                {
                    _tailActor.Forward(new RemoteCmdMsgs.SetTailHost(host));
                }
            });

            Process(RemoteCmd.RemoteHistory.Name, (command, args) =>
            {

                // Only the first value is used if the argument is repeated.
                var time = args.ArgumentValues("time").FirstOrDefault();

                var host = args.ArgumentValues("host").FirstOrDefault();

                // The presence of a host picks the per-host query, and the time window is passed
                // along unchanged.
                if (host != null)
                {
                    _memoryProvider.Forward(new RemoteCmdMsgs.GetSpecificConnection(host, time));

                }
                else
                {
                    _memoryProvider.Forward(new RemoteCmdMsgs.GetHistory(time));
                }
            });
        }

        protected override void PreStart()
        {
            // As a child actor, the tail actor stops when this router stops.
            _tailActor = Context.ActorOf(Props.Create(() =>
                new RemoteTailActor(new Common.Util.DateTimeOffsetTimeProvider())));
        }
    }
}
