// Stand-in for the RobotStudio host: a parameter of an instruction description, and a group of alternative parameters.
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsInstructionParameter
    {
        public RsInstructionParameter(string name, string dataType) { Name = name; DataType = dataType; }

        public string Name { get; set; } = string.Empty;
        public string DataType { get; set; } = string.Empty;
        public bool Optional { get; set; }
        /// <summary>True when the data the argument names is synchronised with the controller.</summary>
        public bool SyncReferencedData { get; set; }
        public RsPointType PointType { get; set; } = RsPointType.None;
        public ParameterAccessMode AccessMode { get; set; } = ParameterAccessMode.In;
        /// <summary>The number of array dimensions (0 for a single value).</summary>
        public int Dimensions { get; set; }
    }

    /// <summary>The parameters of one group (alternatives such as \Wire or \Conc).</summary>
    public partial class RsInstructionParameterGroup
    {
        public List<RsInstructionParameter> InstructionParameters { get; } = new List<RsInstructionParameter>();
    }
}
