/*
 * Collects recorded path steps in a static, process-wide list and notifies listeners through two
 * static events. Init stores the controller system id and clears Steps, so it comes before each
 * new recording. Each PathSegmentStep groups the per-mechanism axis values captured for one step.
 */
using DRAVEVIO.Robotics.RobotStudio.Stations;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.ProcessPac
{
    public static class MoveToSegmentRecorder
    {
        public static string Irc5ControllerSystemId { get; set; } = string.Empty;
        public static List<PathSegmentStep> Steps = new List<PathSegmentStep>();

        public delegate void MoveToSegmentRecorderEventHandler();
        public static event MoveToSegmentRecorderEventHandler RecordingStarted;
        public static event MoveToSegmentRecorderEventHandler SegmentComplete;

        public static void Init(string ControllerSystemId)
        {
            Irc5ControllerSystemId = ControllerSystemId;
            Steps.Clear();
        }

        public static void SendCompleteEvent()
        {
            // Raising is skipped when no handler is attached; handlers run synchronously on the
            // caller's thread.
            if (SegmentComplete != null) { SegmentComplete(); }
        }

        public static void SendRecordingStartedEvent()
        {
            if (RecordingStarted != null) { RecordingStarted(); }
        }
    }

    public class PathSegmentStep
    {
        public List<PathSegmentMechanismStep> Step = new List<PathSegmentMechanismStep>();

        public PathSegmentStep() { }
        public PathSegmentStep(PathSegmentMechanismStep MechanismStep)
        {
            this.Step.Add(MechanismStep);
        }

        public void AddMechanismStep(PathSegmentMechanismStep MechanismStep)
        {
            Step.Add(MechanismStep);
        }

    }

    public class PathSegmentMechanismStep
    {
        /// <summary>
        /// The name fields are get-only and set only by the constructor, while AxesValues is a
        /// public field holding the caller's array, not a copy.
        /// </summary>
        public string TaskName { get; } = string.Empty;
        public bool TaskMechanism { get; }
        public string MechanismName { get; } = string.Empty;
        public double[] AxesValues = new double[6];

        public PathSegmentMechanismStep() { }
        public PathSegmentMechanismStep(string TaskName, bool TaskMechanism, string MechanismName, double[] AxesValues)
        {
            this.TaskName = TaskName;
            this.TaskMechanism = TaskMechanism;
            this.MechanismName = MechanismName;
            this.AxesValues = AxesValues;
        }
    }
}
