// Stand-in for the RobotStudio host: the raw touch and position values of a hand controller.
using System.Collections.Generic;
using DRAVEVIO.Robotics.Math;

namespace RobotStudio.API.Internal
{
    public partial class VrRawControllerState
    {
        readonly HashSet<VrHandControllerButton> _touched;
        readonly Dictionary<VrHandControllerButton, Vector2> _positions;

        public VrRawControllerState(IEnumerable<VrHandControllerButton> touched, IDictionary<VrHandControllerButton, Vector2> positions)
        {
            _touched = new HashSet<VrHandControllerButton>(touched);
            _positions = new Dictionary<VrHandControllerButton, Vector2>(positions);
        }

        public bool IsTouched(VrHandControllerButton button) => _touched.Contains(button);

        /// <summary>The position of a thumbstick or touchpad; null for a button that has none.</summary>
        public Vector2? GetPositionValue(VrHandControllerButton button) =>
            _positions.TryGetValue(button, out Vector2 v) ? v : (button == VrHandControllerButton.Thumbstick || button == VrHandControllerButton.Touchpad ? new Vector2() : (Vector2?)null);
    }
}
