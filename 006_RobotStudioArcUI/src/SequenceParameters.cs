/*
 * Carries the corner-change flag that WeldParamXmlHelper writes and reads back. The constructor
 * sets it through the property, so notification fires there too.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public class SequenceParameters : ViewBase
    {
        private bool isCornerChanged;
        public bool IsCornerChanged
        {
            get
            {
                return isCornerChanged;
            }
            set
            {
                isCornerChanged = value;
                NotifyPropertyChanged("IsCornerChanged");
            }
        }

        private bool _isReversed;

        public SequenceParameters(bool isCornerChange)
        {
            IsCornerChanged = isCornerChange;
        }
    }
}
