/*
 * Pairs a system input action with a controller signal name and a validity flag. The flag is set
 * from outside through SetIsValid, as ControllerInterfaceIOs.ValidateSystemIOs does. Both value
 * constructors set Type to DigitalOutput.
 */
using RobotStudio.Services.RobApi;

namespace DRAVEVIO.Robotics.RobotStudioArc.Online;

public class SystemInIO
{
	public SYSSIG_IN_Action Action { get; set; }

	public string Name { get; set; } = string.Empty;

	public RobIOSignalType Type { get; set; } = RobIOSignalType.DigitalOutput;

	public SystemInIO()
	{
	}

	public SystemInIO(SYSSIG_IN_Action Action, string Name)
	{
		this.Action = Action;
		this.Name = Name;
		Type = RobIOSignalType.DigitalOutput;
	}

	/// <summary>
	/// Copy uses this constructor so validity carries over, but Type is reset to DigitalOutput even
	/// if it was changed through its setter.
	/// </summary>
	public SystemInIO(SYSSIG_IN_Action Action, string Name, bool IsValid)
	{
		this.Action = Action;
		this.Name = Name;
		Type = RobIOSignalType.DigitalOutput;
		_IsValid = IsValid;
	}

	public bool GetIsValid()
	{
		return _IsValid;
	}

	public void SetIsValid(bool IsValid)
	{
		_IsValid = IsValid;
	}

	public override string ToString()
	{
		return Action + " " + Type + " " + Name;
	}

	public SystemInIO Copy()
	{
		return new SystemInIO(Action, Name, _IsValid);
	}

	private bool _IsValid;
}
