using RobotStudio.Services.RobApi;

namespace DRAVEVIO.Robotics.RobotStudioArc.Online;

/// <summary>
/// Names of the motion signal types as the stream display uses them.
/// </summary>
public static class InfoStreamMocSignalType
{
	/// <summary>The segment coordinates: the channel PpInformationStream reads the segment data from.</summary>
	public const RobInfoStreamMocSignalType SegCoordinates = RobInfoStreamMocSignalType.MotorAccSpeedObject;
}
