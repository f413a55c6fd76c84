// Stand-in for the RobotStudio host: the choice of reference frame (world, UCS, a parent frame) for input controls.
using System.Collections.Generic;
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations.Forms
{
    public partial class RefCoordSys
    {
        public List<RefCoordSysItem> Items { get; } = new List<RefCoordSysItem>();

        private RefCoordSysItem _current;

        /// <summary>The chosen reference (the first item until one is chosen).</summary>
        public RefCoordSysItem Current
        {
            get => _current ?? (Items.Count > 0 ? Items[0] : null);
            set => _current = value;
        }
    }

    /// <summary>A reference frame: matrices are expressed in it as Transform^-1 * global.</summary>
    public abstract partial class RefCoordSysItem
    {
        protected RefCoordSysItem(string name) { Name = name; }

        public string Name { get; }

        public abstract Matrix4 ReferenceMatrix { get; }

        /// <summary>A global matrix expressed in this reference.</summary>
        public Matrix4 GetMatrixInReference(ProjectObject relativeTo, Matrix4 global) => ReferenceMatrix.Inverse() * global;

        /// <summary>The global matrix of one expressed in this reference.</summary>
        public Matrix4 GetGlobalMatrixFromReference(Matrix4 local) => ReferenceMatrix * local;

        public override string ToString() => Name;
    }

    public partial class WorldRefCoordSys : RefCoordSysItem
    {
        public WorldRefCoordSys(string name) : base(name) { }

        public override Matrix4 ReferenceMatrix => Matrix4.Identity;
    }

    /// <summary>The user coordinate system: the station's UCS (world when the station has none).</summary>
    public partial class UcsRefCoordSys : RefCoordSysItem
    {
        public UcsRefCoordSys(string name) : base(name) { }

        public override Matrix4 ReferenceMatrix => Station.ActiveStation?.UCS?.GlobalMatrix ?? Matrix4.Identity;
    }

    public partial class ParentRefCoordSys : RefCoordSysItem
    {
        public ParentRefCoordSys(string name) : base(name) { }

        public Transform Transform { get; set; }

        public override Matrix4 ReferenceMatrix => Transform?.GlobalMatrix ?? Matrix4.Identity;
    }
}
