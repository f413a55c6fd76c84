// Stand-in for the RobotStudio host: a named document (bytes) stored in the station.
namespace DRAVEVIO.Robotics.RobotStudio
{
    public partial class ProjectDocument
    {
        private readonly byte[] _data;

        public ProjectDocument(string name, byte[] data)
        {
            Name = name;
            _data = (byte[])data.Clone();
        }

        public string Name { get; }

        public byte[] GetData() { return (byte[])_data.Clone(); }
    }
}
