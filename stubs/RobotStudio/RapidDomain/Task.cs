// Stand-in for the RobotStudio host: a RAPID task of a controller, holding its data symbols.
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    public partial class Task
    {
        public Task(string name) { Name = name; }

        public string Name { get; }

        public List<RapidSymbol> Symbols { get; } = new List<RapidSymbol>();

        public List<Module> Modules { get; } = new List<Module>();

        /// <summary>The module of that name, or null.</summary>
        public Module GetModule(string name)
        {
            return Modules.FirstOrDefault(m => m.Name == name);
        }

        public Module[] GetModules()
        {
            return Modules.ToArray();
        }

        /// <summary>The symbols of the data type whose kind is among the searched types, declared at the searched level.</summary>
        public RapidSymbol[] SearchRapidSymbol(RapidSymbolSearchProperties properties, string dataType, string name)
        {
            return Symbols.Where(s => (s.Type & properties.Types) != 0 && s.Scope == properties.SearchMethod
                && (string.IsNullOrEmpty(dataType) || s.DataType == dataType)
                && (string.IsNullOrEmpty(name) || s.Name == name)).ToArray();
        }
    }
}
