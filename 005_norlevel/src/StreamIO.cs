/*
 * Describes one stream signal: its task, name, signal type, whether it is the process-on signal,
 * and the station signal it maps to, plus a validity flag. The parameterless constructor and
 * public setters let it be rebuilt from XML as part of ControllerInterfaceIOs.
 */
using RobotStudio.Services.RobApi;

namespace DRAVEVIO.Robotics.RobotStudioArc.Online;

public class StreamIO
{
	public bool IsValid
	{
		get
		{
			return _IsValid;
		}
		set
		{
			_IsValid = value;
		}
	}

	public bool ProcessOnSignal { get; set; }

	public string Name { get; set; } = "";

	public RobIOSignalType Type { get; set; } = RobIOSignalType.DigitalOutput;

	public StreamIO()
	{
	}

	/// <summary>
	/// This four-argument form always sets TaskName to "T_ROB1".
	/// </summary>
	public StreamIO(string Name, RobIOSignalType Type, bool ProcessOn, string MapToStationIO)
	{
		TaskName = "T_ROB1";
		this.Name = Name;
		this.Type = Type;
		ProcessOnSignal = ProcessOn;
		this.MapToStationIO = MapToStationIO;
	}

	public string TaskName { get; set; } = "T_ROB1";

	public StreamIO(string TaskName, string Name, RobIOSignalType Type, bool ProcessOnSignal, string MapToStationIO)
	{
		this.TaskName = TaskName;
		this.Name = Name;
		this.Type = Type;
		this.ProcessOnSignal = ProcessOnSignal;
		this.MapToStationIO = MapToStationIO;
	}

	public string MapToStationIO { get; set; } = "";

	/// <summary>
	/// Example output for a process-on entry: "T_ROB1 DigitalInput siR1ArcEst ProcessOnSignal".
	/// </summary>
	public override string ToString()
	{
		if (ProcessOnSignal)
		{
			return TaskName + " " + Type + " " + Name + " ProcessOnSignal";
		}
		return TaskName + " " + Type + " " + Name;
	}

	/// <summary>
	/// IsValid is not passed on, so the copy starts with IsValid false.
	/// </summary>
	public StreamIO Copy()
	{
		return new StreamIO(TaskName, Name, Type, ProcessOnSignal, MapToStationIO);
	}

	private bool _IsValid;
}
