// Stand-in for the RobotStudio host: the IO system of a controller (its signals, kept in memory).
using System.Linq;

namespace DRAVEVIO.Robotics.Controllers.IOSystemDomain
{
    public partial class IOSystem
    {
        public SignalCollection Signals { get; } = new SignalCollection();

        /// <summary>The signal of that name, or null.</summary>
        public Signal GetSignal(string name)
        {
            return Signals.FirstOrDefault(s => s.Name == name);
        }

        /// <summary>The signals whose kind (digital, analog, group) and direction (input, output) the filter holds.</summary>
        public SignalCollection GetSignals(IOFilterTypes filter)
        {
            var result = new SignalCollection();
            foreach (Signal signal in Signals)
            {
                if ((filter & signal.FilterTypes) == signal.FilterTypes)
                    result.Add(signal);
            }
            return result;
        }
    }
}
