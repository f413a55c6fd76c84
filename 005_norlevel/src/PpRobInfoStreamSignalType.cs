namespace DRAVEVIO.Robotics.RobotStudioArc.Online;

/// <summary>
/// The kind of signal an info stream channel carries.
/// </summary>
public enum PpRobInfoStreamSignalType
{
	MocSignalType,
	MocSIgnalType = MocSignalType,
	EioSignalType,
	GenericSignalType
}
