/*
 * Wraps one station target, either a plain target or a joint target, and offers orientation edits
 * on it. The kind is fixed by the constructor used, and every edit method checks it, so joint
 * targets are left unchanged. Rotations and offset updates are computed by ArcTargetMath and
 * written back to the wrapped target's transform.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using System;

namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
	/// <summary>
	/// Wrapper for the Rstarget class.
	/// </summary>
	public class ArcTarget : ArcProjectObject
	{
		#region variables
		private const string _keyRobotConfiguration = "KEY_ROBOT_CONFIGURATION";
		private RsTarget m_target;
		private RsJointTarget m_jointTarget;
		/// <summary>
		/// Set only by the constructors; it decides which of the target fields is filled and which
		/// operations act.
		/// </summary>
		private TargetType type;
		#endregion

		#region "Constructor"
		public ArcTarget(RsTarget target) : base(target)
		{
			m_target = target;
			type = TargetType.NonJoint;
		}
		public ArcTarget(RsJointTarget target) : base(target)
		{
			m_jointTarget = target;
			type = TargetType.Joint;
		}
		#endregion

		#region "Properties"
		public RsTarget Target
		{
			get
			{
				// The `as` cast gives null when this object wraps a joint target.
				return ProjectObject as RsTarget;
			}
		}

		public TargetType Type
		{
			get
			{
				return type;
			}
		}

		public RsJointTarget JointTarget
		{
			get
			{
				return ProjectObject as RsJointTarget;
			}
		}

		public ConfigurationStatus GetConfigurationStatus
		{
			get
			{
				// Joint targets, or a target without a RobTarget, yield the default status rather
				// than null.
				if (type == TargetType.NonJoint)
				{
					if (m_target != null)
					{
						RsRobTarget rtg = m_target.RobTarget;
						if (rtg != null)
						{
							return rtg.ConfigurationStatus;
						}
					}
				}
				return default(ConfigurationStatus);
			}
		}

		#endregion

		public void UpdateTarget(Matrix4 refFrame, Vector3 offset, Vector3 angleXYS)
		{
			// Offset and angles are applied against refFrame by ArcTargetMath.
			if (type == TargetType.NonJoint)
			{
				RsTarget tg = Target;

				new ArcTargetMath(refFrame) { Offset = offset, AngleXYS = angleXYS }.UpdateTarget(tg);
			}
		}

		public void RotateTargetAroundX(double angle)
		{
			if (type == TargetType.NonJoint)
			{
				RsTarget tg = Target;

				ArcTargetMath tm = new ArcTargetMath(tg);

				// The angle comes in degrees. The matrix from ArcTargetMath replaces the target's
				// global placement, not a local one.
				double rotAngle = Globals.DegToRad(angle);
				Target.Transform.GlobalMatrix = tm.RotateTargetAroundX(rotAngle);
			}
		}

		public void RotateTargetAroundY(double angle)
		{
			if (type == TargetType.NonJoint)
			{

				RsTarget tg = Target;

				ArcTargetMath tm = new ArcTargetMath(tg);

				double rotAngle = Globals.DegToRad(angle);
				Target.Transform.GlobalMatrix = tm.RotateTargetAroundY(rotAngle);
			}
		}

		public void RotateTargetAroundZ(double angle)
		{
			if (type == TargetType.NonJoint)
			{
				RsTarget tg = Target;

				ArcTargetMath tm = new ArcTargetMath(tg);

				double rotAngle = Globals.DegToRad(angle);
				Target.Transform.GlobalMatrix = tm.RotateTargetAroundZ(rotAngle);
			}
		}

		public void Flip180()
		{
			// The enum's underlying value is taken as degrees, and the rotation goes through
			// RotateTargetAroundZ, so joint targets are ignored.
			int rotAngle = Convert.ToInt32(Rotate.FLIP180);
			RotateTargetAroundZ(rotAngle);
		}

		public void RotateClockwise()
		{
			int rotAngle = Convert.ToInt32(Rotate.CLOCKWISE);
			RotateTargetAroundZ(rotAngle);
		}

		public void RotateCounterClockwise()
		{
			int rotAngle = Convert.ToInt32(Rotate.COUNTERCLOCKWISE);
			RotateTargetAroundZ(rotAngle);
		}
	}

	public class ArcTargetCollection : BaseObjectCollection<ArcTarget>
	{
		public ArcTargetCollection() { }

		public new ArcTarget this[string id]
		{
			get
			{
				// The `as` cast returns null when the object stored under this id is not an
				// ArcTarget.
				return GetBaseObjectByID(id) as ArcTarget;
			}
		}
	}
}
