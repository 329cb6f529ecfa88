// Stand-in for the console host library, written from its callers in src/: the definitions of a
// palette's commands and the builders that make them.
using System;
using System.Collections.Generic;

namespace Petabridge.Cmd.Host
{
    /// <summary>
    /// One argument of a command: its name and the switches that introduce it.
    /// </summary>
    public sealed class CommandArgument
    {
        public CommandArgument(string name, string description, bool isMandatory, IReadOnlyList<string> switches,
            IReadOnlyList<string> defaultValues)
        {
            Name = name;
            Description = description;
            IsMandatory = isMandatory;
            Switches = switches;
            DefaultValues = defaultValues;
        }

        public string Name { get; }

        public string Description { get; }

        public bool IsMandatory { get; }

        public IReadOnlyList<string> Switches { get; }

        public IReadOnlyList<string> DefaultValues { get; }
    }

    public sealed class CommandArgumentBuilder
    {
        private string _name;
        private string _description;
        private bool _isMandatory;
        private readonly List<string> _switches = new List<string>();
        private string[] _defaultValues = Array.Empty<string>();

        public CommandArgumentBuilder WithName(string name)
        {
            _name = name;
            return this;
        }

        public CommandArgumentBuilder WithDescription(string description)
        {
            _description = description;
            return this;
        }

        public CommandArgumentBuilder IsMandatory(bool isMandatory)
        {
            _isMandatory = isMandatory;
            return this;
        }

        public CommandArgumentBuilder WithSwitch(string argumentSwitch)
        {
            _switches.Add(argumentSwitch);
            return this;
        }

        public CommandArgumentBuilder WithDefaultValues(params string[] defaultValues)
        {
            _defaultValues = defaultValues;
            return this;
        }

        internal CommandArgument Build() => new CommandArgument(_name, _description, _isMandatory, _switches.ToArray(), _defaultValues);
    }

    /// <summary>
    /// One command of a palette; Name is what the console types after the module name.
    /// </summary>
    public sealed class CommandDefinition
    {
        public CommandDefinition(string name, string description, IReadOnlyList<CommandArgument> arguments)
        {
            Name = name;
            Description = description;
            Arguments = arguments;
        }

        public string Name { get; }

        public string Description { get; }

        public IReadOnlyList<CommandArgument> Arguments { get; }
    }

    public sealed class CommandDefinitionBuilder
    {
        private string _name;
        private string _description;
        private readonly List<CommandArgument> _arguments = new List<CommandArgument>();

        public CommandDefinitionBuilder WithName(string name)
        {
            _name = name;
            return this;
        }

        public CommandDefinitionBuilder WithDescription(string description)
        {
            _description = description;
            return this;
        }

        public CommandDefinitionBuilder WithArgument(Func<CommandArgumentBuilder, CommandArgumentBuilder> argument)
        {
            _arguments.Add(argument(new CommandArgumentBuilder()).Build());
            return this;
        }

        public CommandDefinition Build() => new CommandDefinition(_name, _description, _arguments.ToArray());
    }

    /// <summary>
    /// The commands reached under one module name, such as "remote".
    /// </summary>
    public sealed class CommandPalette
    {
        public CommandPalette(string moduleName, IReadOnlyList<CommandDefinition> commands)
        {
            ModuleName = moduleName;
            Commands = commands;
        }

        public string ModuleName { get; }

        public IReadOnlyList<CommandDefinition> Commands { get; }
    }
}
