/*
 * Stores and reads a default search length on a process template as a double attribute under one
 * key. The getter's argument is only the fallback passed to the read.
 */
using RobotStudio.API.Internal;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Environment;

namespace DRAVEVIO.Robotics.ProcessPac
{
	public static class RsProcessTemplatePPExtensions
	{
		const string cKeyDefaultSearchLength = "ppKeyDefaultSearchLength";
		public static void SetDefaultSearchLength(this RsProcessTemplate p, double DefaultSearchLength)
		{
			ObjAttributes.WriteDouble(p, cKeyDefaultSearchLength, DefaultSearchLength);
		}

		public static double GetDefaultSearchLength(this RsProcessTemplate p, double DefaultSearchLength)
		{
			return ObjAttributes.ReadDouble(p, cKeyDefaultSearchLength, DefaultSearchLength);
		}
	   
	}
}
