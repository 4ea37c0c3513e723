/*
 * Holds a named environment value together with the command name and arguments tied to it; only
 * Value can change after construction.
 */
namespace QUALAREN
{
    public class EnvironmentProperty
    {
        public EnvironmentProperty(string name, string commandName, string commandArgs)
        {
            Name = name;
            CommandName = commandName;
            CommandArgs = commandArgs;
        }

        public string Name { get; private set; }
        public string Value { get; set; }
        public string CommandName { get; private set; }
        public string CommandArgs { get; private set; }
    }
}
