// Stand-in for the RobotStudio host: the mechanical units of a controller connection.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RobotStudio.Services.RobApi
{
    public partial class RobMotionDomain
    {
        private readonly List<(string Task, string Name, RobMechUnitType Type, int Axes)> _mechUnits = new List<(string, string, RobMechUnitType, int)>();

        internal RobMotionDomain(RobControllerConnection conn)
        {
        }

        /// <summary>Adds a mechanical unit to a task of the controller's configuration.</summary>
        public void AddMechUnit(string task, string name, RobMechUnitType type, int axes)
        {
            _mechUnits.Add((task, name, type, axes));
        }

        public Task<string[]> GetMechUnits(string task)
        {
            return Task.FromResult(_mechUnits.Where(m => m.Task == task).Select(m => m.Name).ToArray());
        }

        public Task<RobMechUnitType> GetMechUnitType(string mechUnit)
        {
            return Task.FromResult(_mechUnits.First(m => m.Name == mechUnit).Type);
        }

        public Task<int> GetNoOfAxes(string mechUnit)
        {
            return Task.FromResult(_mechUnits.First(m => m.Name == mechUnit).Axes);
        }
    }

    public enum RobMechUnitType
    {
        Robot,
        Tcp,
        Staticpos,
        Track,
        External,
        Manipulator
    }
}
