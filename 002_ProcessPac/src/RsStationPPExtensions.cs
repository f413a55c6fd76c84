/*
 * Looks up the station's IRC5 controllers by name. One method lists all controller names in
 * enumeration order, and the other returns the first controller whose name matches exactly, or
 * null when none does.
 */
using System.Collections.Generic;
using RobotStudio.API.Internal;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Environment;

namespace DRAVEVIO.Robotics.ProcessPac
{
	public static class RsStationPPExtensions
	{
		public static List<string> GetAllIrc5ControllerNames(this Station Stn)
		{
			var Result = new List<string>();
			foreach(var Ctrl in Stn.Irc5Controllers)
			{
				Result.Add(Ctrl.Name);
			}			
			return Result;
		}
		
		public static RsIrc5Controller GetIrc5ControllerByName(this Station Stn, string ControllerName)
		{
			foreach(var Ctrl in Stn.Irc5Controllers)
			{
				if(ControllerName == Ctrl.Name)
				{
					return Ctrl;
				}
			}			
			return null;
		}	   
	}
}
