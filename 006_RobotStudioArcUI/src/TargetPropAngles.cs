/*
 * Holds per-target state for the orientation panel: the selected RsTarget, an IndicatorTool that
 * previews it, and the pose where that preview is drawn. Each setter raises a property-change
 * notification through ViewBase.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public class TargetPropAngles : ViewBase
    {
        RsTarget _target;
        Matrix4 _tempToolPosition;
        IndicatorTool _tempTool;

        public RsTarget RsTarget
        {
            get { return _target; }
            set
            {
                _target = value;
                NotifyPropertyChanged(nameof(RsTarget));
            }
        }

        public IndicatorTool TempTool
        {
            get { return _tempTool; }
            set
            {
                _tempTool = value;
                NotifyPropertyChanged(nameof(TempTool));
            }
        }

        /// <summary>
        /// Recomputed on each preview pass, and copied into the target's global matrix when the
        /// angles are applied.
        /// </summary>
        public Matrix4 TempToolPosition
        {
            get { return _tempToolPosition; }
            set
            {
                _tempToolPosition = value;
                NotifyPropertyChanged(nameof(TempToolPosition));
            }
        }
    }
}
