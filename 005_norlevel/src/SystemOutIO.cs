/*
 * Pairs a system output status with a controller signal name and a validity flag.
 * ControllerInterfaceIOs.ValidateSystemIOs sets the flag, and GetSystemOutIOByStatus finds entries
 * by Status.
 */
using RobotStudio.Services.RobApi;

namespace DRAVEVIO.Robotics.RobotStudioArc.Online;

public class SystemOutIO
{
	public SYSSIG_OUT_Status Status { get; set; }

	public string Name { get; set; } = string.Empty;

	public RobIOSignalType Type { get; set; } = RobIOSignalType.DigitalOutput;

	public SystemOutIO()
	{
	}

	public SystemOutIO(SYSSIG_OUT_Status Status, string Name)
	{
		this.Status = Status;
		this.Name = Name;
		Type = RobIOSignalType.DigitalOutput;
	}

	public SystemOutIO(SYSSIG_OUT_Status Status, string Name, bool IsValid)
	{
		this.Status = Status;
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
		return Status + " " + Type + " " + Name;
	}

	/// <summary>
	/// The copy keeps Status, Name and validity, but Type returns to DigitalOutput whatever it had
	/// been set to.
	/// </summary>
	public SystemOutIO Copy()
	{
		return new SystemOutIO(Status, Name, _IsValid);
	}

	private bool _IsValid;
}
