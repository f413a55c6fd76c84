// Stand-in for the RobotStudio host: a graphics mesh loaded from a model file, and its shape.
using System.Collections.Generic;
using System.IO;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class Mesh
    {
        public string FileName { get; private set; }
        public MeshShape Shape { get; } = new MeshShape();

        private readonly Dictionary<DetailLevels, MeshPart> _parts = new Dictionary<DetailLevels, MeshPart>();

        /// <summary>The mesh of that level of detail, or null.</summary>
        public MeshPart this[DetailLevels level]
        {
            get { return _parts.TryGetValue(level, out MeshPart part) ? part : null; }
            set { _parts[level] = value; }
        }

        /// <summary>Takes the changed mesh parts into use (nothing is drawn here).</summary>
        public void Rebuild() { }

        /// <summary>A mesh of the model file; the file must exist.</summary>
        public static Mesh Load(string fileName)
        {
            if (!File.Exists(fileName)) throw new FileNotFoundException("Model file not found", fileName);
            return new Mesh { FileName = fileName };
        }
    }

    public partial class MeshShape
    {
        public void SetEffect(int part, GfxMaterialFilter filter, Material material) { }
    }
}
