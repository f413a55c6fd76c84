// Stand-in for the RobotStudio host: the input of an orientation as Euler angles (x/y/z boxes).
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations.Forms
{
    public partial class OrientationControl : NumericTextBoxArray
    {
        public Vector3 Value
        {
            get => new Vector3(this[0].Value, this[1].Value, this[2].Value);
            set
            {
                this[0].Value = value.x;
                this[1].Value = value.y;
                this[2].Value = value.z;
            }
        }

        public bool EnableModeChange { get; set; }
        public bool QuaternionMode { get; set; }
    }
}
