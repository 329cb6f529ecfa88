// Stand-in for the console host library, written from its callers in src/: the parsed command, the
// actor that handles a palette's commands, and the palette's registration with the host.
using System;
using System.Collections.Generic;
using System.Linq;
using Akka.Actor;

namespace Petabridge.Cmd.Host
{
    /// <summary>
    /// A parsed command: its name and the values typed for its arguments.
    /// </summary>
    public sealed class Command
    {
        private readonly (string Argument, string Value)[] _arguments;

        public Command(string name, params (string Argument, string Value)[] arguments)
        {
            Name = name;
            _arguments = arguments;
        }

        public string Name { get; }

        /// <summary>
        /// The values typed for the named argument, in order; none when it is absent.
        /// </summary>
        public IEnumerable<string> ArgumentValues(string argument) =>
            _arguments.Where(a => a.Argument == argument).Select(a => a.Value);
    }

    /// <summary>
    /// Runs the handler registered under a received command's name.
    /// </summary>
    public abstract class CommandHandlerActor : ReceiveActor
    {
        private readonly Dictionary<string, Action<Command>> _handlers = new Dictionary<string, Action<Command>>();

        protected CommandHandlerActor(CommandPalette palette)
        {
            Palette = palette;
            Receive<Command>(command => _handlers[command.Name](command), command => _handlers.ContainsKey(command.Name));
        }

        public CommandPalette Palette { get; }

        protected void Process(string commandName, Action<Command> handler)
        {
            _handlers[commandName] = handler;
        }

        /// <summary>
        /// The second parameter gives the command's argument values.
        /// </summary>
        protected void Process(string commandName, Action<Command, Command> handler)
        {
            _handlers[commandName] = command => handler(command, command);
        }
    }

    /// <summary>
    /// The actor system a registered palette serves.
    /// </summary>
    public sealed class PetabridgeCmd
    {
        public PetabridgeCmd(ActorSystem sys)
        {
            Sys = sys;
        }

        public ActorSystem Sys { get; }
    }

    /// <summary>
    /// A palette as the host loads it: OnRegister once, then HandlerProps for each console session.
    /// </summary>
    public abstract class CommandPaletteHandler
    {
        protected CommandPaletteHandler(CommandPalette palette)
        {
            Palette = palette;
        }

        public CommandPalette Palette { get; }

        public abstract Props HandlerProps { get; }

        public abstract void OnRegister(PetabridgeCmd plugin);
    }
}
