// Stand-in for the RobotStudio host: a RAPID module of a controller task, holding its data and routines.
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    public partial class Module
    {
        public string Name { get; }

        public List<RapidData> Data { get; } = new List<RapidData>();

        public List<Routine> Routines { get; } = new List<Routine>();

        /// <summary>The data of that name declared in the module, or null.</summary>
        public RapidData GetRapidData(string name)
        {
            return Data.FirstOrDefault(d => string.Equals(d.Name, name, System.StringComparison.OrdinalIgnoreCase));
        }

        public Routine[] GetRoutines()
        {
            return Routines.ToArray();
        }
    }
}
