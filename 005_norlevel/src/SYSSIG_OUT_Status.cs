namespace DRAVEVIO.Robotics.RobotStudioArc.Online;

/// <summary>
/// The controller system outputs the add-in reads the controller status from.
/// </summary>
public enum SYSSIG_OUT_Status
{
	MotOnState,
	AutoOn,
	CycleOn
}
