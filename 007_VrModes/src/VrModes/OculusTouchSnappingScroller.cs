using System;
using RobotStudio.API.Internal;
using static RobotStudio.API.Internal.VrHandControllerButton;
using static RobotStudio.API.Internal.VrHandControllerType;
using static RobotStudio.API.Internal.VrAnalogSector;

namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes
{
    using Math = System.Math;
    /// <summary>
    /// Represents a readable and writable position value that snaps to specific values based on a snapping factor.
    /// </summary>
    public class OculusTouchSnappingScroller : IVrSnappingScroller
    {
        private readonly double _snapDistance;
        private readonly global::RobotStudio.API.Internal.VrHandController _controller;
        private readonly JoystickAxis _axis;

        private int _snapIndex;
        private double _value;

        // Limit for the velocity due to the fact that the controller joystick doesn't register a zero value when not used
        private const double VelocityLimit = 0.01;

        // Control sensitivity when using the joystick
        private const double InputVelocityFactor = -0.05;

        // When inside this snap threshold, velocity has no influence (fixes the venturi effect)
        private const double SnapFactor = 0.2;

        // For the movement towards the closest snap value
        private const double SnapVelocityFactor = 0.25;

        public enum JoystickAxis { x, y }

        /// <summary>
        /// Initializes a new instance of the <see cref="OculusTouchSnappingScroller"/> class.
        /// </summary>
        /// <param name="controller">Input controller</param>
        /// <param name="snapDistance">The distance between snapping points. Must be larger than 0.</param>
        public OculusTouchSnappingScroller(global::RobotStudio.API.Internal.VrHandController controller, double snapDistance) : this(controller, snapDistance, JoystickAxis.x)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OculusTouchSnappingScroller"/> class.
        /// </summary>
        /// <param name="controller">Input controller</param>
        /// <param name="snapDistance">The distance between snapping points. Must be larger than 0.</param>
        public OculusTouchSnappingScroller(global::RobotStudio.API.Internal.VrHandController controller, double snapDistance, JoystickAxis axis)
        {
            _controller = controller;
            // Not validated here; it is the divisor in every snap index calculation, so zero or a
            // negative value breaks snapping.
            _snapDistance = snapDistance;
            _axis = axis;
        }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public double Value
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    _value = value;
                    // The index is the snap point at or below the new value: 2.5 with snapDistance
                    // 1 gives 2, and -0.5 gives -1. Assigning the current value leaves the index
                    // untouched.
                    _snapIndex = (int) Math.Floor(_value / _snapDistance);
                }
            }
        }

        /// <summary>
        /// A minimum value that this scroller cannot go beyond (inclusive). Null implies the minimum value allowed by <see cref="double.MinValue"/>.
        /// </summary>
        public double? MinValue { get; set; }

        /// <summary>
        /// A maximum value that this scroller cannot go beyond (inclusive). Null implies the maximum value allowed by <see cref="double.MaxValue"/>.
        /// </summary>
        public double? MaxValue { get; set; }

        /// <summary>
        /// Updates the current position value of this scroller, based on the controller state from the provided <see cref="VrUpdateArgs"/>.
        /// </summary>
        /// <param name="args">Arguments from the update event. Use the properties here to control how this scroller should update.</param>
        public bool Update(VrUpdateArgs args)
        {
            var updated = false;
            var inputValue = GetInputValue(args);
            // The negative factor inverts the input, so an input of 1 moves the value by -0.05 per
            // update and -1 moves it by +0.05.
            var inputVelocity = inputValue * InputVelocityFactor;

            // With the 0.05 scale this needs an input magnitude above 0.2; GetInputValue only
            // returns 0, ±0.5 or ±1, so any non-zero input clears it.
            if (Math.Abs(inputVelocity) > VelocityLimit)
            {
                _value += inputVelocity;

                updated = true;
                // Math.Abs is needed because C# % keeps the sign of the dividend. The snap target
                // only changes once the value is more than 20% of snapDistance past a snap point.
                if (Math.Abs(_value % _snapDistance) > SnapFactor * _snapDistance)
                {
                    if (inputVelocity > 0) // Down 
                    {
                        // Positive velocity targets the snap point above, e.g. value 1.3 with
                        // snapDistance 1 gives index 2; negative velocity below targets the one at
                        // or below.
                        var newSnapIndex = (int)Math.Floor((_value / _snapDistance) + 1);
                        if (newSnapIndex != _snapIndex)
                        {
                            _controller.HapticFeedback(1, 1);
                            _snapIndex = newSnapIndex;
                        }
                    }
                    else // Up
                    {
                        var newSnapIndex = (int)Math.Floor(_value / _snapDistance);
                        if (newSnapIndex != _snapIndex)
                        {
                            _controller.HapticFeedback(1, 1);
                            _snapIndex = newSnapIndex;
                        }
                    }
                }
            }
            else if (Math.Abs(_value - _snapDistance * _snapIndex) > 0.001)
            {
                _value += ((_snapDistance * _snapIndex) - _value) * SnapVelocityFactor;
                updated = true;
            }
            else if (_value != _snapDistance * _snapIndex)
            {
                _value = _snapDistance * _snapIndex;
                updated = true;
            }

            // Clamping goes through the Value setter, so _snapIndex is recomputed and later idle
            // updates ease toward floor(limit / snapDistance) * snapDistance. Max is applied
            // before Min, so Min wins if they overlap.
            if (MaxValue != null && _value > MaxValue)
            {
                Value = MaxValue.Value;
                updated = true;
            }

            if (MinValue != null && Value < MinValue)
            {
                Value = MinValue.Value;
                updated = true;
            }

            return updated;
        }


        /// <summary>
        /// Reads only the right controller. Sector flags are tested in a fixed order, so NorthEast
        /// wins over SouthEast and the center sectors when several are set.
        /// </summary>
        private double GetInputValue(VrUpdateArgs args)
        {
            if (args.Right.ControllerType == Oculus)
            {
                // A squared length below 0.5 means a stick deflection under about 0.71 counts as
                // no input.
                if (args.Right.RawState.GetPositionValue(PrimaryThumbstick).Value.SquareLength() < 0.5)
                {
                    return 0;
                }
            }

            if (args.Right.ControllerType == Vive && args.Right.AnalogSector != VrAnalogSector.Empty)
            {
                if (System.Math.Abs(args.Right.RawState.GetPositionValue(PrimaryThumbstick).Value.v) >= SnapVelocityFactor)
                    return 0;

                if ((args.Right.AnalogSector & VrAnalogSector.NorthEast) != 0)
                    return -1;
                if ((args.Right.AnalogSector & VrAnalogSector.SouthEast) != 0)
                    return 1;
                if ((args.Right.AnalogSector & VrAnalogSector.CenterSouth) != 0)
                    return -0.5;
                if ((args.Right.AnalogSector & VrAnalogSector.CenterNorth) != 0)
                    return 0.5;

                return 0.0;
            }
            else
            {
                if (args.Right.AnalogSector != VrAnalogSector.Empty)
                {
                    if ((args.Right.AnalogSector & VrAnalogSector.NorthEast) != 0)
                        return -1;
                    if ((args.Right.AnalogSector & VrAnalogSector.SouthEast) != 0)
                        return 1;
                    // Oculus controllers never get the ±0.5 center values, only the ±1 sectors.
                    if ((args.Right.AnalogSector & VrAnalogSector.CenterSouth) != 0 && args.Right.ControllerType != Oculus)
                        return -0.5;
                    if ((args.Right.AnalogSector & VrAnalogSector.CenterNorth) != 0 && args.Right.ControllerType != Oculus)
                        return 0.5;

                    return 0.0;
                }
            }

            return 0.0;
        }
    }
}
