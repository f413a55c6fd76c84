namespace DRAVEVIO.Robotics.RobotStudioArc.Online;

/// <summary>
/// The controller system inputs the add-in drives by pulsing a cross-connected signal.
/// </summary>
public enum SYSSIG_IN_Action
{
	MotorOn,
	MotorOff,
	StartMain_CYCLE,
	StartMain_CONT,
	Start,
	Start_CONT,
	Stop,
	QuickStop,
	ResetEstop
}
