namespace DRAVEVIO.Robotics.RobotStudioArc.Business {
    /// <summary>
    /// The results that the robot can return to report on a previously executed motion task.
    /// </summary>
    public enum ErrorCodes {
        /// <summary>
        /// Values are implicit and follow declaration order, so inserting a member renumbers every
        /// member after it.
        /// </summary>
        MSG_MAJOR_AXIS_OUTOFREACH,
        MSG_MAJOR_AXIS_REACHABLE,
        MSG_MAJOR_AXIS_INVALID,
        MSG_AXIS_VALUE_OUTOFZONELIMITS,
        MSG_VALID,
        MSG_TARGET_OUTOFREACH,
        MSG_TARGET_WRONGCONFIGURATION,
        MSG_TARGET_SHARPTURN,
        MSG_TARGET_INVALID,
        MSG_CONTROLLER_NOTCONNECTED,
        MSG_CONTROLLER_SHUTDOWN,
        MSG_CONTROLLER_RESTARTING,
        MSG_TASK_ACTIVE,
    }

    public enum eAxis {
        X,

        Y,

        Z
    }

    public enum TargetType { NonJoint, Joint }

    public enum MoveInstructionType { ArcL, Move }

    public enum Rotate {
        /// <summary>
        /// Each value is a signed angle: clockwise is +90, counterclockwise is -90, and a flip is
        /// 180.
        /// </summary>
        FLIP180 = 180,
        CLOCKWISE = 90,
        COUNTERCLOCKWISE = -90
    }

}
