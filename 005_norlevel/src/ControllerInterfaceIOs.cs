/*
 * Holds the configurable controller signals and the stream rate settings: stream signals, system
 * output status signals, system input action signals and user signals, each kept in a public list.
 * OnLineHelperTools serializes the whole object to XML. CreateDefault fills the lists with a
 * starting configuration. ValidateSystemIOs then asks a live controller connection whether each
 * system signal exists and stores the answer on that entry. The lookup methods search the system
 * lists by status or action and fall back to a fresh empty entry rather than null.
 */
using RobotStudio.Services.RobApi;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRAVEVIO.Robotics.RobotStudioArc.Online;

public class ControllerInterfaceIOs
{
	/// <summary>
	/// Empties the stream list and both system lists; UserIO and Settings keep their contents.
	/// </summary>
	public void Clear()
	{
		StreamIOs.Clear();
		SystemOutIOs.Clear();
		SystemInIOs.Clear();
	}

	/// <summary>
	/// Checks the system signals one at a time, awaiting one controller search per entry, and
	/// records each outcome through SetIsValid. StreamIOs and UserIO are not checked. The method
	/// returns true on every path that completes, so read GetIsValid on the entries to learn the
	/// results.
	/// </summary>
	public async Task<bool> ValidateSystemIOs(RobControllerConnection conn)
	{
		for (var i = 0; i < SystemOutIOs.Count; i++)
		{
			var io = SystemOutIOs[i];
			var valid = await OnLineHelperTools.IoPresentInController(conn, io.Name, io.Type);
			io.SetIsValid(valid);
		}
		for (var j = 0; j < SystemInIOs.Count; j++)
		{
			var io2 = SystemInIOs[j];
			var valid2 = await OnLineHelperTools.IoPresentInController(conn, io2.Name, io2.Type);
			io2.SetIsValid(valid2);
		}
		return true;
	}

	/// <summary>
	/// Returns the first entry whose Status matches and ignores later duplicates. On an empty list
	/// lastIndex is -1, so the loop never runs and a new default SystemOutIO with an empty Name
	/// comes back instead of null.
	/// </summary>
	public SystemOutIO GetSystemOutIOByStatus(SYSSIG_OUT_Status Status)
	{
		var result = new SystemOutIO();
		int lastIndex = checked(SystemOutIOs.Count - 1);
		for (var i = 0; i <= lastIndex; i = checked(i + 1))
		{
			if (SystemOutIOs[i].Status == Status)
			{
				result = SystemOutIOs[i];
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Same first-match search over SystemInIOs by Action, returning a new empty SystemInIO when
	/// nothing matches.
	/// </summary>
	public SystemInIO GetSystemInIOByAction(SYSSIG_IN_Action Action)
	{
		var result = new SystemInIO();
		int lastIndex = checked(SystemInIOs.Count - 1);
		for (var i = 0; i <= lastIndex; i = checked(i + 1))
		{
			if (SystemInIOs[i].Action == Action)
			{
				result = SystemInIOs[i];
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Replaces the stream, system and user lists with defaults; Settings is left as it is. Of the
	/// three stream entries, only the digital input is flagged ProcessOn, and each entry maps to a
	/// station signal name.
	/// </summary>
	public void CreateDefault()
	{
		StreamIOs.Clear();
		StreamIOs.Add(new StreamIO("soR1GasOn", RobIOSignalType.DigitalOutput, ProcessOn: false, "StationGasOn"));
		StreamIOs.Add(new StreamIO("soR1WeldOn", RobIOSignalType.DigitalOutput, ProcessOn: false, "StationWeldOn"));
		StreamIOs.Add(new StreamIO("siR1ArcEst", RobIOSignalType.DigitalInput, ProcessOn: true, "StationArcOn"));
		SystemOutIOs.Clear();
		SystemOutIOs.Add(new SystemOutIO(SYSSIG_OUT_Status.MotOnState, "soCtrlMotorOnState"));
		SystemOutIOs.Add(new SystemOutIO(SYSSIG_OUT_Status.AutoOn, "soCtrlAutoOnState"));
		SystemOutIOs.Add(new SystemOutIO(SYSSIG_OUT_Status.CycleOn, "soCtrlCycleOnState"));
		SystemInIOs.Clear();
		// The SystemInIO constructor always sets Type to DigitalOutput, so ValidateSystemIOs looks
		// these action entries up on the controller as digital outputs.
		SystemInIOs.Add(new SystemInIO(SYSSIG_IN_Action.MotorOn, "soCtrlMotorsOn"));
		SystemInIOs.Add(new SystemInIO(SYSSIG_IN_Action.StartMain_CYCLE, "soCtrlStartAtMainCycle"));
		SystemInIOs.Add(new SystemInIO(SYSSIG_IN_Action.StartMain_CONT, "soCtrlStartAtMainCont"));
		SystemInIOs.Add(new SystemInIO(SYSSIG_IN_Action.ResetEstop, "soCtrlResetEStop"));
		SystemInIOs.Add(new SystemInIO(SYSSIG_IN_Action.MotorOff, "soCtrlMotorsOff"));
		SystemInIOs.Add(new SystemInIO(SYSSIG_IN_Action.QuickStop, "soCtrlQuickStop"));
		SystemInIOs.Add(new SystemInIO(SYSSIG_IN_Action.Stop, "soCtrlStop"));
		SystemInIOs.Add(new SystemInIO(SYSSIG_IN_Action.Start, "soCtrlStart"));
		SystemInIOs.Add(new SystemInIO(SYSSIG_IN_Action.Start_CONT, "soCtrlStartCont"));
		UserIO.Clear();
		UserIO.Add(new UserIO("Example", RobIOSignalType.DigitalOutput));
	}

	/// <summary>
	/// Starts with rate 2 and latency 1 from the Streamsettings initializers.
	/// </summary>
	public Streamsettings Settings = new Streamsettings();

	public List<StreamIO> StreamIOs = new List<StreamIO>();

	public List<SystemOutIO> SystemOutIOs = new List<SystemOutIO>();

	public List<SystemInIO> SystemInIOs = new List<SystemInIO>();

	public List<UserIO> UserIO = new List<UserIO>();
}
