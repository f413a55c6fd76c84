// Stand-in for the RobotStudio host: a library file (.rslib) whose root component is a part named after the file.
using System.IO;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class GraphicComponentLibrary
    {
        public string FileName { get; private set; }
        public GraphicComponent RootComponent { get; private set; }
        public bool ReadOnly { get; private set; }

        public static GraphicComponentLibrary Load(string fileName, bool readOnly)
        {
            return new GraphicComponentLibrary { FileName = fileName, ReadOnly = readOnly, RootComponent = Part.Load(fileName) };
        }
    }
}
