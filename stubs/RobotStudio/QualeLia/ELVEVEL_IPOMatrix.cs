// Stand-in for the RobotStudio host: interpolation of TCP frames along a linear or circular move (the tools are carried, not changed).
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace QualeLia.AdditionalTools
{
    public partial class ELVEVEL_IPOMatrix : IPOMatrix
    {
        public ELVEVEL_IPOMatrix(Matrix4 start, Matrix4 end, double linIncrement, double angIncrement) : base(start, end, linIncrement, angIncrement) { }
        public ELVEVEL_IPOMatrix(RsToolData startTool, RsToolData tool, Matrix4 start, Matrix4 end, double linIncrement, double angIncrement) : base(start, end, linIncrement, angIncrement) { }
        public ELVEVEL_IPOMatrix(RsToolData startTool, RsToolData tool, Matrix4 start, Matrix4 circ, Matrix4 end, double linIncrement, double angIncrement) : base(start, circ, end, linIncrement, angIncrement) { }
    }
}
