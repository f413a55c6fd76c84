// Stand-in for the RobotStudio host: interpolation of frames along a linear or circular move.
using DRAVEVIO.Robotics.Math;

namespace QualeLia.AdditionalTools
{
    public partial class CKT_IPOMatrix : IPOMatrix
    {
        public CKT_IPOMatrix(Matrix4 start, Matrix4 end, double linIncrement, double angIncrement) : base(start, end, linIncrement, angIncrement) { }
        public CKT_IPOMatrix(Matrix4 start, Matrix4 circ, Matrix4 end, double linIncrement, double angIncrement) : base(start, circ, end, linIncrement, angIncrement) { }
    }
}
