// Stand-in for the Dexterra host: the metadata that the server hands to an adapter (Dexterra.Server.MetaData).
using System.Collections;

namespace Dexterra.Server.MetaData
{
    public class ConnectionDefinition
    {
        public string ConnectionText { get; set; }
    }

    public class CommandDefinition
    {
        public string SourceText { get; set; }
        public ConnectionDefinition Connection { get; set; }
    }

    public class Command
    {
        public CommandDefinition Definition { get; set; } = new CommandDefinition();
    }

    public class Context
    {
        public Hashtable Variables { get; set; } = new Hashtable();
    }

    public class ColumnDefinition
    {
        public string Name { get; set; }
    }
}
