// Stand-in for the RobotStudio host: a RAPID data declaration of a controller.
namespace RobotStudio.Services.RobApi
{
    public partial class RobSymbolDataDeclaration : RobSymbol
    {
        public RobSymbolDataDeclaration(string name, string url, string dataType) : base(name, url) { DataType = dataType; }

        public string DataType { get; }
    }
}
