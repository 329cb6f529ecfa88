// Example console program doing the host's part for the `remote` palette: it starts a node with
// Akka.Remote on 127.0.0.1, registers the palette, and tells each typed command to one console
// session's handler actor.
using System;
using System.Collections.Generic;
using System.Linq;
using Akka.Actor;
using Akka.Configuration;
using Petabridge.Cmd;
using Petabridge.Cmd.Host;
using Petabridge.Cmd.Remote;

var port = args.Length > 0 ? int.Parse(args[0]) : 9110;
var system = ActorSystem.Create("example", ConfigurationFactory.ParseString($@"akka.actor.provider = remote
    akka.remote.dot-netty.tcp.hostname = 127.0.0.1
    akka.remote.dot-netty.tcp.port = {port}"));
Console.WriteLine($"Node address: {((ExtendedActorSystem)system).Provider.DefaultAddress}");

var commands = new RemoteCommands();
commands.OnRegister(new PetabridgeCmd(system));
var handler = system.ActorOf(commands.HandlerProps, "remote-session");
var session = system.ActorOf(Props.Create(() => new SessionActor()), "console");

string line;
while ((line = Console.ReadLine()) != null)
{
    var command = Parse(commands.Palette, line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
    if (command == null)
        Console.WriteLine($"Unknown command: {line}");
    else
        handler.Tell(command, session);
}
system.Terminate().Wait();

/// <summary>
/// Reads "module command [switch value]..."; null when the words name no command of the palette.
/// </summary>
static Command Parse(CommandPalette palette, string[] words)
{
    var definition = words.Length > 1 && words[0] == palette.ModuleName
        ? palette.Commands.FirstOrDefault(c => c.Name == words[1])
        : null;
    if (definition == null || words.Length % 2 != 0)
        return null;

    var arguments = new List<(string, string)>();
    for (var i = 2; i < words.Length; i += 2)
    {
        var argument = definition.Arguments.FirstOrDefault(a => a.Switches.Contains(words[i]));
        if (argument == null)
            return null;
        arguments.Add((argument.Name, words[i + 1]));
    }
    return new Command(definition.Name, arguments.ToArray());
}

/// <summary>
/// The console session: prints each response as it comes.
/// </summary>
sealed class SessionActor : ReceiveActor
{
    public SessionActor()
    {
        Receive<ErroredCommandResponse>(r => Console.WriteLine($"Error: {r.Msg}"));
        Receive<CommandResponse>(r =>
        {
            if (!r.Final || r.Msg.Length > 0)
                Console.WriteLine(r.Msg);
        });
    }
}
