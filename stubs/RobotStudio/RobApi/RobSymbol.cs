// Stand-in for the RobotStudio host: a RAPID symbol of a controller, by URL.
namespace RobotStudio.Services.RobApi
{
    public partial class RobSymbol
    {
        public RobSymbol(string name, string url) { Name = name; Url = url; }

        public string Name { get; }
        public string Url { get; }
    }
}
