// Stand-in for the RobotStudio host: a part (a graphic component with bodies of geometry).
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class Part : GraphicComponent
    {
        public Part() { Bodies = new ProjectObjectCollection<Body>(this); }
        public Part(bool visible) : this() { Visible = visible; }

        public ProjectObjectCollection<Body> Bodies { get; }
        public bool HasGeometry => Bodies.Count > 0;

        /// <summary>The graphics mesh of the part, per level of detail.</summary>
        public Mesh Mesh { get; } = new Mesh();

        /// <summary>Removes the part from the station or group that holds it.</summary>
        public void Delete()
        {
            if (Parent is Station station) station.GraphicComponents.Remove(this);
            else if (Parent is GraphicComponentGroup group) group.GraphicComponents.Remove(this);
        }

        /// <summary>A part named after the geometry file; the file must exist.</summary>
        public static Part Load(string fileName)
        {
            if (!System.IO.File.Exists(fileName)) throw new System.IO.FileNotFoundException("Geometry file not found", fileName);
            return new Part { Name = System.IO.Path.GetFileNameWithoutExtension(fileName) };
        }

        /// <summary>The nearest face hit by the global ray from start along dir.</summary>
        public bool IntersectRay(Vector3 start, Vector3 dir, ref Vector3 hitPoint, ref Face face)
        {
            bool found = false; double best = double.MaxValue;
            foreach (Body b in Bodies)
                foreach (Face f in b.Faces)
                {
                    Vector3 h = new Vector3();
                    if (f.IntersectRay(start, dir, ref h) && h.Distance(start) < best)
                    { best = h.Distance(start); hitPoint = h; face = f; found = true; }
                }
            return found;
        }

        /// <summary>The point of the part's surface nearest to the global point, with the normal there.</summary>
        public bool TryGetNormalToSurface(Vector3 point, ref Vector3 hitPoint, ref Vector3 normal, ref Face face)
        {
            bool found = false; double best = double.MaxValue;
            foreach (Body b in Bodies)
                foreach (Face f in b.Faces)
                {
                    Vector3 h = new Vector3(), n = new Vector3();
                    if (f.GetNormalToSurface(point, ref h, ref n) && h.Distance(point) < best)
                    { best = h.Distance(point); hitPoint = h; normal = n; face = f; found = true; }
                }
            return found;
        }
    }
}
