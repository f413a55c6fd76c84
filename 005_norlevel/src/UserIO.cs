/*
 * A user-defined signal with just a name and a signal type; ToString gives the type, two spaces,
 * then the name, for example "DigitalOutput  Example".
 */
using RobotStudio.Services.RobApi;

namespace DRAVEVIO.Robotics.RobotStudioArc.Online;

public class UserIO
{
	public string Name { get; set; } = "";

	public RobIOSignalType Type { get; set; } = RobIOSignalType.DigitalOutput;

	public UserIO()
	{
	}

	public UserIO(string Name, RobIOSignalType Type)
	{
		this.Name = Name;
		this.Type = Type;
	}

	public override string ToString()
	{
		return Type + "  " + Name;
	}
}
