// Stand-in for the RobotStudio host: the x/y/z input of a position; Value is the vector of its three boxes.
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations.Forms
{
    public partial class PositionControl : NumericTextBoxArray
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

        /// <summary>The frame the values are given in.</summary>
        public Matrix4 ReferenceMatrix { get; set; } = Matrix4.Identity;
        public RefCoordSys RefCoordSys { get; set; }

        /// <summary>Puts the focus on the x box.</summary>
        public void SetFocus() { this[0].Focus(); }
    }
}
