// Stand-in for the RobotStudio host: the base of every project object.
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudio
{
    /// <summary>A named object of the project tree with a parent, children and stored attributes.</summary>
    public partial class ProjectObject
    {
        private string _name = string.Empty;
        private readonly List<ProjectObject> _children = new List<ProjectObject>();

        public virtual string Name
        {
            get { return _name; }
            set { _name = value; RaiseProjectObjectChanged(this, ProjectObjectChangeType.NameChanged); }
        }

        /// <summary>Raised when an object is renamed or gets or loses a child.</summary>
        public static event EventHandler<ProjectObjectChangedEventArgs> ProjectObjectChanged;

        internal static void RaiseProjectObjectChanged(ProjectObject changed, ProjectObjectChangeType changeType = ProjectObjectChangeType.Unknown)
        {
            Logger.RunEach(ProjectObjectChanged, changed, new ProjectObjectChangedEventArgs(changed, changeType));
        }

        public virtual string DisplayName => Name;
        public virtual string TypeDisplayName => GetType().Name;
        public string UniqueId { get; } = Guid.NewGuid().ToString("B");
        public ProjectObject Parent { get; internal set; }
        /// <summary>The project (station) holding this object, null when it is in none.</summary>
        public Project ContainingProject => GetInternalParentOfType<Project>();
        public AttributeCollection Attributes { get; } = new AttributeCollection();

        /// <summary>The objects this one owns (kept in the collections that hold them).</summary>
        public IList<ProjectObject> Children => _children.AsReadOnly();

        internal void AttachChild(ProjectObject child)
        {
            if (child.Parent != null && child.Parent != this) child.Parent.DetachChild(child);
            child.Parent = this;
            if (!_children.Contains(child)) _children.Add(child);
            RaiseProjectObjectChanged(this, ProjectObjectChangeType.Added);
        }

        internal void DetachChild(ProjectObject child)
        {
            _children.Remove(child);
            if (child.Parent == this) child.Parent = null;
            RaiseProjectObjectChanged(this, ProjectObjectChangeType.Removed);
        }

        /// <summary>The objects below this one at any depth, each before its own children.</summary>
        internal IEnumerable<ProjectObject> Descendants()
        {
            foreach (ProjectObject child in _children)
            {
                yield return child;
                foreach (ProjectObject d in child.Descendants()) yield return d;
            }
        }

        /// <summary>The nearest ancestor (or this object) of the given type.</summary>
        public T GetInternalParentOfType<T>() where T : class
        {
            for (ProjectObject o = this; o != null; o = o.Parent)
                if (o is T t) return t;
            return null;
        }

        /// <summary>The ancestors, nearest first (this object first when includeThis).</summary>
        public ProjectObject[] GetAllParents(bool includeThis)
        {
            List<ProjectObject> list = new List<ProjectObject>();
            for (ProjectObject o = includeThis ? this : Parent; o != null; o = o.Parent) list.Add(o);
            return list.ToArray();
        }

        public override string ToString() => Name;
    }
}

namespace DRAVEVIO.Robotics.RobotStudio
{
    public partial class ProjectObjectChangedEventArgs : EventArgs
    {
        public ProjectObjectChangedEventArgs(ProjectObject changedObject)
        {
            ChangedObject = changedObject;
        }

        public ProjectObjectChangedEventArgs(ProjectObject changedObject, ProjectObjectChangeType changeType) : this(changedObject)
        {
            ChangeType = changeType;
        }

        public ProjectObject ChangedObject { get; }
        public ProjectObjectChangeType ChangeType { get; }
    }

    /// <summary>What changed on a project object.</summary>
    public enum ProjectObjectChangeType
    {
        Unknown, Added, Assigned, AttributeAdded, AttributeModified, AttributeRemoved, Child, Deleted, LockFlagChanged,
        Moved, Name, NameChanged, Parent, PropertyMask, Remove, Removed, ServiceAdded, ServiceRemoved
    }
}
