// Stand-in for the RobotStudio host: a VR drop-down choosing one of a list of values.
using System;
using System.Collections.Generic;

namespace RobotStudio.API.Internal
{
    public partial class VrMenuSelector : VrMenuItem
    {
        readonly Action<string> _selected;

        public VrMenuSelector(string value, IEnumerable<string> values, Action<string> selected)
        {
            Text = value;
            Values = new List<string>(values);
            _selected = selected;
        }

        public List<string> Values { get; }

        public void Select(string value)
        {
            Text = value;
            _selected?.Invoke(value);
        }
    }
}
