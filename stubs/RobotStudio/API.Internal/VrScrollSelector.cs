// Stand-in for the RobotStudio host: a value list scrolled with a hand controller's thumbstick.
using System;
using System.Collections.Generic;

namespace RobotStudio.API.Internal
{
    /// <summary>An analog event north (1) on its controller selects the previous value, south (3) the next one.</summary>
    public partial class VrScrollSelector : IDisposable
    {
        readonly VrHandController _controller;

        public VrScrollSelector(VrHandController controller, string title, List<string> values, string selectedValue)
        {
            _controller = controller;
            Title = title;
            Values = values;
            SelectedIndex = System.Math.Max(0, values.IndexOf(selectedValue));
        }

        public string Title { get; }
        public List<string> Values { get; }
        public int SelectedIndex { get; set; }
        public string SelectedValue => SelectedIndex < Values.Count ? Values[SelectedIndex] : null;
        public bool IsDisposed { get; private set; }

        public bool Update(VrUpdateArgs args)
        {
            if (IsDisposed) return false;
            VrHandControllerState state = args.Left.Controller == _controller ? args.Left : args.Right;
            int index = SelectedIndex;
            if (state.AnalogEvent == 1) index--;
            else if (state.AnalogEvent == 3) index++;
            index = System.Math.Min(System.Math.Max(index, 0), Values.Count - 1);
            if (index == SelectedIndex) return false;
            SelectedIndex = index;
            return true;
        }

        public void Dispose() { IsDisposed = true; }
    }
}
