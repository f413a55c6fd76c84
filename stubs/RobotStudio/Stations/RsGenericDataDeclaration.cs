// Stand-in for the RobotStudio host: a RAPID data declaration of any data type, kept with its initial value.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsGenericDataDeclaration : RsDataDeclaration
    {
        private readonly int[] _dimensions;

        public RsGenericDataDeclaration(string name, string dataType) : this(name, dataType, new int[0]) { }

        public RsGenericDataDeclaration(string name, string dataType, int[] dimensions)
        {
            Name = name; DataType = dataType; _dimensions = dimensions ?? new int[0];
        }

        public string InitialExpression { get; set; } = string.Empty;
        public string GetInitialExpression() => InitialExpression;

        /// <summary>The array sizes; a single value gives {1}.</summary>
        public int[] GetDimensions() => _dimensions.Length == 0 ? new[] { 1 } : (int[])_dimensions.Clone();
    }
}
