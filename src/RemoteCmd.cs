/*
 * Declares the "remote" command palette and its four commands: stats, connections, tail and
 * history. RemoteCommandRouter binds a handler to each command by its Name, and the arguments
 * declared here are the ones it reads by name.
 */
using Akka.Remote;
using Petabridge.Cmd.Host;
using System.Collections.Immutable;

namespace Petabridge.Cmd.Remote
{
    internal static class RemoteCmd
    {
        /// <summary>
        /// Takes no arguments, and the router forwards it to the status actor as GetStatus.
        /// </summary>
        public static readonly CommandDefinition RemoteStats = new CommandDefinitionBuilder()
            .WithName("stats")
            .WithDescription("List the number of Association/Dissociation events since PBM was started for each node")
            .Build();

        /// <summary>
        /// Served from the status actor's current association set.
        /// </summary>
        public static readonly CommandDefinition RemoteConnections = new CommandDefinitionBuilder()
            .WithName("connections")
            .WithDescription("List all incoming and outgoing connections for current node")
            .Build();

        /// <summary>
        /// The optional host argument decides whether the router sends SetTail or SetTailHost.
        /// </summary>
        public static readonly CommandDefinition RemoteTail = new CommandDefinitionBuilder()
            .WithName("tail")
            .WithDescription("Show the latest connection/disconnection made")
            .WithArgument(a => a.WithName("host").IsMandatory(false)
                .WithSwitch("-h")
                .WithSwitch("-H")
                .WithDescription("Select the host you would like to set a tail for. You can do this with a command such as [remote tail -h 127.0.0.1]"))
            .Build();

        /// <summary>
        /// Both arguments are optional. The time value reaches TranslateTime as the raw string, and
        /// a host value switches the query to GetSpecificConnection.
        /// </summary>
        public static readonly CommandDefinition RemoteHistory = new CommandDefinitionBuilder()
            .WithName("history")
            .WithDescription("Show the connection history")
            .WithArgument(a => a.WithName("time")
                .IsMandatory(false)
                .WithDefaultValues("1m", "5m", "30m", "1h", "24h")
                .WithSwitch("-t")
                .WithSwitch("-T")
                .WithDescription("A time for how back you wish to look back. Values should be in the" +
                    "format of 1s, 1m, 5m, 1h"))
            .WithArgument(a => a.WithName("host")
                .IsMandatory(false)
                .WithSwitch("-h")
                .WithSwitch("-H")
                .WithDescription("Select the host you would like to look up. You can do a command such as" +
                    " [remote history -t 30m -h 127.0.0.1] to get the last 30 minutes of history for host 127.0.0.1"))
            .Build();

        /// <summary>
        /// Commands are invoked under the palette name, for example "remote history -t 30m".
        /// </summary>
        public static readonly CommandPalette RemoteCmdPalette = new CommandPalette("remote", new[] { RemoteStats, RemoteConnections, RemoteTail,
            RemoteHistory });
    }
}
