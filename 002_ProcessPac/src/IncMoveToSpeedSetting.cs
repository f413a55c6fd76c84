/*
 * Holds the tuning values for stepped incremental moves and derives them from a numbered speed
 * level. The parameterless constructor and level 2 both keep the property defaults, and levels 1,
 * 3, 4 and 5 overwrite all five limits and wait times. The full constructor takes the five values
 * as given and leaves SpeedSetting at 2. ToString shows the level as a row of '>' characters.
 */
using System;
using System.Linq;

namespace DRAVEVIO.Robotics.ProcessPac
{
    using Math = System.Math;
    public class IncMoveToSpeedSetting
    {
        public int SegmentWaitTime { get; set; } = 100;
        public int SpeedSetting { get; set; } = 2;
        public TimeSpan ThreadWaitTime { get; set; } = new TimeSpan(TimeSpan.TicksPerMillisecond * 75);
        public double MaxDistIpoPos { get; set; } = 1E-03;
        /// <summary>
        /// The angle limits are degrees turned into radians: here 0.1 degree times PI/180, about
        /// 0.001745.
        /// </summary>
        public double MaxDistIpoOri { get; set; } = (Math.PI / 180) * 0.1;
        public double MaxJointOri { get; set; } = (Math.PI / 180) * 0.5;

        public IncMoveToSpeedSetting() { }

        public IncMoveToSpeedSetting(int SpeedSetting)
        {
            // The level is stored before the switch, so a number outside 1 to 5 is kept as
            // SpeedSetting while every limit stays at its default.
            this.SpeedSetting = SpeedSetting;
            switch (SpeedSetting)
            {
                case 1:
                    this.MaxDistIpoPos = 0.5E-03;
                    this.MaxDistIpoOri = ((Math.PI / 180) * 0.05);
                    this.MaxJointOri = ((Math.PI / 180) * 0.1);
                    this.ThreadWaitTime = new TimeSpan(TimeSpan.TicksPerMillisecond * 100);
                    this.SegmentWaitTime = 200;
                    break;

                case 2:
                    break;

                // Level 3 sets ThreadWaitTime to the same 75 ms as the default; only the distance,
                // angle and segment wait values change.
                case 3:
                    this.ThreadWaitTime = new TimeSpan(TimeSpan.TicksPerMillisecond * 75);
                    this.MaxDistIpoPos = 3E-03;
                    this.MaxDistIpoOri = ((Math.PI / 180) * 0.3);
                    this.MaxJointOri = ((Math.PI / 180) * 1.0);
                    this.SegmentWaitTime = 50;
                    break;

                case 4:
                    this.ThreadWaitTime = new TimeSpan(TimeSpan.TicksPerMillisecond * 50);
                    this.MaxDistIpoPos = 6E-03;
                    this.MaxDistIpoOri = ((Math.PI / 180) * 0.6);
                    this.MaxJointOri = ((Math.PI / 180) * 4);
                    this.SegmentWaitTime = 10;
                    break;

                case 5:
                    this.ThreadWaitTime = new TimeSpan(TimeSpan.TicksPerMillisecond * 50);
                    this.MaxDistIpoPos = 10E-03;
                    this.MaxDistIpoOri = ((Math.PI / 180) * 1);
                    this.MaxJointOri = ((Math.PI / 180) * 8);
                    this.SegmentWaitTime = 10;
                    break;

                default:
                    break;
            }
        }

        public IncMoveToSpeedSetting(TimeSpan ThreadWaitTime, double MaxDistIpoPos, double MaxDistIpoOri, double MaxJointOri, int SegmentWaitTime)
        {
            this.ThreadWaitTime = ThreadWaitTime;
            this.MaxDistIpoPos = MaxDistIpoPos;
            this.MaxDistIpoOri = MaxDistIpoOri;
            this.MaxJointOri = MaxJointOri;
            this.SegmentWaitTime = SegmentWaitTime;
        }
        public override string ToString()
        {
            // Repeats '>' SpeedSetting times, so level 4 gives '>>>>'. Zero gives an empty string,
            // and a negative level makes Enumerable.Repeat throw ArgumentOutOfRangeException.
            return string.Join("", Enumerable.Repeat(">", SpeedSetting));
        }

    }
}
