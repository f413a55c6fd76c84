// Stand-in for the RobotStudio host: the user's selection of station objects, raising its changed events.
using System;
using System.Collections;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudio
{
    public partial class SelectionEventArgs : EventArgs
    {
        public SelectionEventArgs(ProjectObject selectionObject) { SelectionObject = selectionObject; }
        public ProjectObject SelectionObject { get; }
    }

    public delegate void SelectionEventHandler(object sender, SelectionEventArgs e);

    public partial class ProjectSelection : IEnumerable<ProjectObject>
    {
        private readonly List<ProjectObject> _objects = new List<ProjectObject>();

        public int Count => _objects.Count;

        /// <summary>The selected object when exactly one is selected, else null.</summary>
        public ProjectObject SingleSelectedObject => _objects.Count == 1 ? _objects[0] : null;

        public event SelectionEventHandler ObjectAdded;
        public event SelectionEventHandler ObjectRemoved;

        public bool Contains(ProjectObject obj) => _objects.Contains(obj);

        public void Add(ProjectObject obj)
        {
            if (obj == null || _objects.Contains(obj))
                return;
            _objects.Add(obj);
            ObjectAdded?.Invoke(this, new SelectionEventArgs(obj));
        }

        public bool Remove(ProjectObject obj)
        {
            if (!_objects.Remove(obj))
                return false;
            ObjectRemoved?.Invoke(this, new SelectionEventArgs(obj));
            return true;
        }

        public void Clear()
        {
            foreach (var obj in _objects.ToArray())
                Remove(obj);
        }

        /// <summary>The selected objects as plain objects.</summary>
        public List<object> ToList() => new List<object>(_objects);

        /// <summary>Walks the objects selected when the walk begins (the walker may change the selection).</summary>
        public IEnumerator<ProjectObject> GetEnumerator() => new List<ProjectObject>(_objects).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static partial class Selection
    {
        public static ProjectSelection SelectedObjects { get; } = new ProjectSelection();
    }
}
