using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.ProcessPac
{
    /// <summary>
    /// Holds the axis values of every mechanism moving through one animation segment, each
    /// mechanism keyed to its own ordered list of axis arrays.
    /// </summary>
    public class AnimationPathSegment
    {
        /// <summary>
        /// Name of the robot task data declaration
        /// Used to determine if Mechanism is the Robot task mechanism to return its configuration if successful
        /// </summary>
        public string MainMechanismName { get; set; } = string.Empty;
        /// <summary>
        /// Range of valid values for this segment from 0.0 to 1.0
        /// </summary>
        public double ValidSegmentRange { get; set; } = 0.0;

        /// <summary>
        /// Linear distance that exist along this segment path
        /// </summary>
        public double SegmentLength { get; set; } = 0.0;

        /// <summary>
        /// Manager flag to determine if the segment start point is reachable
        /// </summary>
        public bool StartPointReachable { get; set; } = false;

        /// <summary>
        /// Manager flag to determine if the segment end point is reachable
        /// </summary>
        public bool EndPointReachable { get; set; } = false;

        /// <summary>
        /// Represents the number of entries associated with each mechanism key
        /// </summary>
        public int ValueCount { get; set; } = 0;

        /// <summary>
        /// Flag to indicate if the mechanism path consists of a single segment
        /// </summary>
        public Boolean SegmentComplete { get; set; } = true;

        /// <summary>
        /// Type of motion that is in effect for this animation segment
        /// </summary>
        public MotionType MotionType = MotionType.Linear;

        /// <summary>
        /// Mechanism is the robot or external axes, array of axes values from start to target for the path segment
        /// </summary>
        public Dictionary<Mechanism, List<double[]> > MechanismList = new Dictionary<Mechanism, List<double[]> >();

        /// <summary>
        /// AnimationSegmentTargetData contains the target unique id and configuration data
        /// This is used by the animation to update the target and move instruction position after completed
        /// </summary>
        public AnimationSegmentTargetData TargetDataMidPoint = new AnimationSegmentTargetData();
        public AnimationSegmentTargetData TargetDataToPoint = new AnimationSegmentTargetData();

        public AnimationPathSegment()
        {
        }

        public AnimationPathSegment(MotionType MotionType)
        {
            this.MotionType = MotionType;
        }

        /// <summary>
        /// Appends in call order, so entry 0 of each list is the segment start. The first call for
        /// a mechanism creates its list. The array is stored by reference, so later changes by the
        /// caller show up here.
        /// </summary>
        public void AddMechanismPathIncrement(Mechanism Mechanism, double[] AxesValues)
        {
            if (MechanismList.ContainsKey(Mechanism))
            {
                MechanismList[Mechanism].Add(AxesValues);
            }
            else
            {
                List<double[]> TempList = new List<double[]>();
                TempList.Add(AxesValues);
                MechanismList.Add(Mechanism, TempList);
            }

        }

        /// <summary>
        /// Gets the configuration of the first robot mechanism along the list of mechanism paths and axes values
        /// </summary>
        /// <returns></returns>
        public ConfigurationData GetConfigurationDataAtStart()
        {
            // Returned as constructed when no robot mechanism holds any axis values.
            ConfigurationData cfdata = new ConfigurationData();

            // With several robot mechanisms, the one used follows dictionary enumeration order.
            foreach(KeyValuePair<Mechanism, List<double []> > smechs in MechanismList)
            {
                if ( (smechs.Key.MechanismType == MechanismType.Robot) && (smechs.Value.Count > 0))
                {
                    double[] AxesValues = smechs.Value[0];
                    cfdata = smechs.Key.GetConfiguration(AxesValues);
                    break;
                }
            }

            return cfdata;
        }

        /// <summary>
        /// Builds a new joint segment with two entries per mechanism: where it stands now, then the
        /// point given by To along this segment.
        /// </summary>
        public AnimationPathSegment GetJointSegmentPresentToSelected(double To)
        {
            var Result = new AnimationPathSegment(MotionType.Joint);

            foreach (KeyValuePair<Mechanism, List<double []>> smechs in MechanismList)
            {
                // Live joint values become entry 0, so the result starts at the present pose, not
                // at this segment's stored start.
                double[] NewValues = smechs.Key.GetJointValues();
                Result.AddMechanismPathIncrement(smechs.Key, NewValues);
                // Each mechanism list must hold at least one entry, or this index throws.
                double[] StartValues = smechs.Value[0];

                // A joint segment with more than one entry is interpolated as a pair. Any other
                // segment is interpolated across the whole list.
                if ((MotionType == MotionType.Joint) && (smechs.Value.Count > 1))
                    NewValues = MathHelper.InterpolateJointValuePair(smechs, To);
                else
                    NewValues = MathHelper.GetInterpolatedJointArray(smechs.Value, To);

                Result.AddMechanismPathIncrement(smechs.Key, NewValues);
            }

            return Result;
        }


    }

    public class AnimationMechanismPathSegment
    {
        /// <summary>
        /// List of all axes in relative order that are part of this segment
        /// </summary>
        public List<double[]> AxesValueList = new List<double[]>();

        /// <summary>
        /// Track the name of the task used to identify network task mechanism
        /// </summary>
        public string TaskName { get; } = string.Empty;

        /// <summary>
        /// Indicates if this mechanism path is the motion of the robot task
        /// </summary>
        public bool TaskMechanism { get; }

        /// <summary>
        /// The mechanism this path segment belongs to
        /// </summary>
        public Mechanism Mechanism { get; }

        public AnimationMechanismPathSegment()
        {

        }

        /// <summary>
        /// Seeds the list with the start values.
        /// </summary>
        public AnimationMechanismPathSegment(Mechanism Mechanism, double[] AxesValues)
        {
            this.Mechanism = Mechanism;
            AxesValueList.Add(AxesValues);
        }
    }


}
