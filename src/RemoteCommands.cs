/*
 * Plugin entry point for the remote command palette. OnRegister creates the shared status and
 * history actors, and HandlerProps later builds router Props that capture those references, so
 * OnRegister has to be called before HandlerProps is read.
 */
using Akka.Actor;
using Petabridge.Cmd.Host;
using Petabridge.Cmd.Remote.Actors;

namespace Petabridge.Cmd.Remote
{
    /// <summary>
    /// Palette of commands that can be executed against Akka.Remote APIs
    /// </summary>
    public sealed class RemoteCommands : CommandPaletteHandler
    {
        /// <summary>
        /// Creates a new instance of <see cref="RemoteCommands"/>
        /// </summary>
        [System.Obsolete("Use the constructor instead.")]
        public static RemoteCommands Instance() => new RemoteCommands();

        /// <summary>
        /// The default public constructor.
        /// </summary>
        public RemoteCommands() : base(RemoteCmd.RemoteCmdPalette) { }

        /// <summary>
        /// The Props are built once and then reused.
        /// </summary>
        private Props _handlerProps;
        public override Props HandlerProps
        {
            get
            {
                if (_handlerProps != null)
                    return _handlerProps;

                // Only StatusProvider is checked, because OnRegister assigns both references
                // together.
                if (StatusProvider == null)
                    throw new System.InvalidOperationException("Must call OnRegister first");

                // The lambda captures both references as they stand at this point, so a later
                // OnRegister call does not change the cached Props.
                _handlerProps = Props.Create(() => new RemoteCommandRouter(StatusProvider, EventMemorizer));
                return _handlerProps;
            }
        }

        internal IActorRef StatusProvider { get; set; }

        internal IActorRef EventMemorizer { get; set; }

        public override void OnRegister(PetabridgeCmd plugin)
        {
            // These actors have fixed top-level names, so calling OnRegister twice on the same
            // actor system would make ActorOf reject the duplicate name.
            EventMemorizer = plugin.Sys.ActorOf(Props.Create(() => new GlobalConnectionHistory(null)), "remote-connection-history");

            StatusProvider = plugin.Sys.ActorOf(Props.Create(() => new GlobalStatusActor()), "remote-stats");
        }
    }
}
