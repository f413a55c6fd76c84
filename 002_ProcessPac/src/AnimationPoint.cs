/*
 * Holds one animation step: a task mechanism with its joint values and, optionally, a coordinated
 * mechanism with its own joint values. The constructors fill one side, and UpdateMainValues can
 * add the task side afterwards so one point carries both.
 */
using System;

namespace DRAVEVIO.Robotics.ProcessPac
{
    public class AnimationPoint
    {
        public string CordinationdTaskName { get; set; } = string.Empty;

        public RobotStudio.Stations.Mechanism TaskMechanism { get; set; }

        public Double[] JointValues { get; set; }

        public RobotStudio.Stations.Mechanism CordinationdMechanism { get; set; }

        public Double[] CordinationdJointValues { get; set; }

        public AnimationPoint() { }
        /// <summary>
        /// Leaves the coordinated fields unset and the task name empty.
        /// </summary>
        public AnimationPoint(RobotStudio.Stations.Mechanism TaskMechanism, double[] JointValues)
        {
            this.TaskMechanism = TaskMechanism;
            this.JointValues = JointValues;
        }

        public AnimationPoint(string CordinationdTaskName, RobotStudio.Stations.Mechanism CordinationdMechanism, double[] CordinationdJointValues)
        {
            this.CordinationdTaskName = CordinationdTaskName;
            this.CordinationdMechanism = CordinationdMechanism;
            this.CordinationdJointValues = CordinationdJointValues;
        }

        public AnimationPoint(string CordinationdTaskName, RobotStudio.Stations.Mechanism CordinationdMechanism, double[] CordJointValues, RobotStudio.Stations.RsMechanicalUnit MechUnit)
        {
            this.CordinationdTaskName = CordinationdTaskName;
            this.CordinationdMechanism = CordinationdMechanism;

            var j = CordinationdMechanism.GetJointValues();
            // A length mismatch means only some joints were given, so the mechanism's current
            // joint array becomes the base and the given values overwrite its active joints.
            if (j.Length != CordJointValues.Length)
            {
                this.CordinationdJointValues = j;

                var x = MechUnit.GetActiveJoints();
                for (int i = 0; i < CordJointValues.Length; i++)
                {
                    // Active joint numbers are taken as one-based: with active joints 1, 2 and 4,
                    // the third given value lands at index 3.
                    CordinationdJointValues[(x[i] - 1)] = CordJointValues[i];
                }
            }
            else { this.CordinationdJointValues = CordJointValues; }
        }

        /// <summary>
        /// Sets the task side, for example on a point built by a coordinated constructor.
        /// </summary>
        public void UpdateMainValues(RobotStudio.Stations.Mechanism TaskMechanism, double[] JointValues)
        {
            this.TaskMechanism = TaskMechanism;
            this.JointValues = JointValues;
        }
    }
}
