// Stand-in for the RobotStudio host: a RAPID symbol of a controller task and the search over them.
using System;

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    [Flags]
    public enum SymbolTypes
    {
        None = 0,
        Constant = 1,
        Variable = 2,
        Persistent = 4
    }

    public enum SymbolSearchMethod
    {
        Block,
        Scope
    }

    public partial class RapidSymbolSearchProperties
    {
        public SymbolTypes Types { get; set; }
        public bool InUse { get; set; }
        public bool Recursive { get; set; }
        public SymbolSearchMethod SearchMethod { get; set; }

        public static RapidSymbolSearchProperties CreateDefault() { return new RapidSymbolSearchProperties(); }
    }

    public partial class RapidSymbol
    {
        public string Name { get; }
        public string DataType { get; }
        public SymbolTypes Type { get; }
        /// <summary>Block: declared in a routine; Scope: declared in a module.</summary>
        public SymbolSearchMethod Scope { get; }
    }
}
