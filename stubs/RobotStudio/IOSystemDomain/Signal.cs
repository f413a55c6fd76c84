// Stand-in for the RobotStudio host: an IO signal of a controller.
namespace DRAVEVIO.Robotics.Controllers.IOSystemDomain
{
    public partial class Signal
    {
        public string Name { get; }

        public SignalType Type { get; }

        internal IOFilterTypes FilterTypes
        {
            get
            {
                switch (Type)
                {
                    case SignalType.DigitalInput: return IOFilterTypes.Digital | IOFilterTypes.Input;
                    case SignalType.DigitalOutput: return IOFilterTypes.Digital | IOFilterTypes.Output;
                    case SignalType.AnalogInput: return IOFilterTypes.Analog | IOFilterTypes.Input;
                    case SignalType.AnalogOutput: return IOFilterTypes.Analog | IOFilterTypes.Output;
                    case SignalType.GroupInput: return IOFilterTypes.Group | IOFilterTypes.Input;
                    default: return IOFilterTypes.Group | IOFilterTypes.Output;
                }
            }
        }
    }

    public enum SignalType
    {
        DigitalInput,
        DigitalOutput,
        AnalogInput,
        AnalogOutput,
        GroupInput,
        GroupOutput
    }
}
