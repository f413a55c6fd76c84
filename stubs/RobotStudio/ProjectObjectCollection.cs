// Stand-in for the RobotStudio host: a collection of project objects owned by a parent object.
using System.Collections.ObjectModel;

namespace DRAVEVIO.Robotics.RobotStudio
{
    /// <summary>Items added get the owner as parent; they can be looked up by name (null when missing).</summary>
    public partial class ProjectObjectCollection<T> : Collection<T> where T : ProjectObject
    {
        private readonly ProjectObject _owner;

        public ProjectObjectCollection(ProjectObject owner) { _owner = owner; }

        public T this[string name]
        {
            get
            {
                foreach (T item in this)
                    if (item.Name == name) return item;
                return null;
            }
        }

        public bool Contains(string name) => this[name] != null;

        /// <summary>Inserts the item after the given one (at the end when that one is not in the collection).</summary>
        public void Add(T item, T after)
        {
            int index = IndexOf(after);
            Insert(index < 0 ? Count : index + 1, item);
        }

        public static implicit operator T[](ProjectObjectCollection<T> items) => System.Linq.Enumerable.ToArray(items);

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _owner?.AttachChild(item);
        }

        protected override void SetItem(int index, T item)
        {
            _owner?.DetachChild(this[index]);
            base.SetItem(index, item);
            _owner?.AttachChild(item);
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            _owner?.DetachChild(item);
        }

        protected override void ClearItems()
        {
            foreach (T item in this) _owner?.DetachChild(item);
            base.ClearItems();
        }
    }
}
