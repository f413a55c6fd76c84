namespace DRAVEVIO.Robotics.RobotStudioArc.Online;

/// <summary>
/// The outcome of a controller action (motors on, start): success, or the message to show the user.
/// </summary>
public class ControllerActionResult
{
	public bool Success { get; set; }

	public string ErrorMessage { get; set; } = string.Empty;
}
