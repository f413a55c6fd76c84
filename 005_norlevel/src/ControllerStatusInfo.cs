using RobotStudio.Services.RobApi;

namespace DRAVEVIO.Robotics.RobotStudioArc.Online;

/// <summary>
/// What the controller status window shows of a controller: its name, its kind and who holds RAPID mastership.
/// </summary>
public class ControllerStatusInfo
{
	public ControllerStatusInfo()
	{
	}

	public ControllerStatusInfo(string SystemName, RobCtrlType ControllerType)
	{
		this.SystemName = SystemName;
		this.ControllerType = ControllerType;
	}

	public string SystemName { get; } = string.Empty;

	public RobCtrlType ControllerType { get; } = RobCtrlType.Real;

	/// <summary>The id of the controller's status tool window.</summary>
	public string Id => "ControllerStatus_" + SystemName;

	public bool MastershipRapid_HeldByMe { get; set; }
}
