namespace DRAVEVIO.Robotics.RobotStudioArc.Online;

public static class Constants
{
	public const int ZERO = 0;

	public const int ONE = 1;
}
