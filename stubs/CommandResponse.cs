// Stand-in for the console host library, written from its callers in src/: the replies a command
// handler sends back to the console session.
namespace Petabridge.Cmd
{
    /// <summary>
    /// One reply line; Final marks the end of the reply stream.
    /// </summary>
    public class CommandResponse
    {
        /// <summary>
        /// The empty reply that ends the stream.
        /// </summary>
        public static readonly CommandResponse Empty = new CommandResponse(string.Empty, true);

        public CommandResponse(string msg, bool final = false)
        {
            Msg = msg;
            Final = final;
        }

        public string Msg { get; }

        public bool Final { get; }
    }

    /// <summary>
    /// Reports an error and ends the reply stream.
    /// </summary>
    public sealed class ErroredCommandResponse : CommandResponse
    {
        public ErroredCommandResponse(string msg) : base(msg, true) { }
    }
}
