// Stand-in for the RobotStudio host: the attributes stored on a project object.
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudio
{
    public partial class AttributeCollection : Dictionary<string, object>
    {
        public bool ContainsAttributeKey(string key) => ContainsKey(key);
        /// <summary>Stores the value under the key, replacing the value already there.</summary>
        public new void Add(string key, object value) => this[key] = value;
        /// <summary>The value stored under the key when it is of type T.</summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            value = default(T);
            Dictionary<string, object> all = this;
            if (!all.TryGetValue(key, out object o) || !(o is T t)) return false;
            value = t;
            return true;
        }

        public string[] GetAttributeKeys() => new List<string>(Keys).ToArray();
    }
}
