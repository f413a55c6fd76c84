/*
 * Represents one markup entry for data binding: its name, length, segment count, wire feed and
 * weld speed, with weld speed also kept as text for an input box. Setting Wirefeed or WeldSpeed
 * raises MarkupPairModified, and setting IsShowLabel raises ShowLabelModified, so listeners can
 * react to edits. Name, MarkupLength and SegmentCount only call NotifyPropertyChanged.
 */
using System;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public class MarkupPair : ViewBase
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyPropertyChanged(nameof(Name));
            }
        }
        private double _markupLength;
        public double MarkupLength
        {
            get { return _markupLength; }
            set
            {
                _markupLength = value;
                NotifyPropertyChanged(nameof(MarkupLength));
            }
        }
        private int _segmentCount;
        public int SegmentCount
        {
            get { return _segmentCount; }
            set
            {
                _segmentCount = value;
                NotifyPropertyChanged(nameof(SegmentCount));
            }
        }
        private double _wirefeed;
        public double Wirefeed
        {
            get { return _wirefeed; }
            set
            {
                _wirefeed = value;
                NotifyPropertyChanged(nameof(Wirefeed));
                OnMarkupPairModified();
            }
        }
        private double _weldSpeed;
        public double WeldSpeed
        {
            get { return _weldSpeed; }
            set
            {
                _weldSpeed = value;
                NotifyPropertyChanged(nameof(WeldSpeed));
                OnMarkupPairModified();
            }
        }
        /// <summary>
        /// Text twin of WeldSpeed. Its "10" default is always overwritten, because the only
        /// constructor sets UIWeldSpeed.
        /// </summary>
        private string _uiWeldSpeed = "10";
        public string UIWeldSpeed
        {
            get { return _uiWeldSpeed; }
            set
            {
                _uiWeldSpeed = value;
                WeldSpeed = !string.IsNullOrEmpty(_uiWeldSpeed) ? Convert.ToDouble(value) : 0;
                NotifyPropertyChanged(nameof(UIWeldSpeed));
            }
        }

        public string UniqueID { get; set; }
        public event EventHandler MarkupPairModified;
        protected virtual void OnMarkupPairModified()
        {
            MarkupPairModified?.Invoke(this, EventArgs.Empty);
        }

        private bool _isShowLabel;

        public bool IsShowLabel
        {
            get { return _isShowLabel; }
            set { _isShowLabel = value;
                NotifyPropertyChanged(nameof(IsShowLabel));
                OnShowLabelModified();
            }
        }
        public event EventHandler ShowLabelModified;
        protected virtual void OnShowLabelModified()
        {
            ShowLabelModified?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// WeldSpeed is assigned twice: once directly, and again when UIWeldSpeed parses
        /// speed.ToString(). This makes the text box and the number start in step. There are no
        /// subscribers yet, so the modified events raised here reach no handler.
        /// </summary>
        public MarkupPair(string name, double length, double wire, double speed,string uniqueId, int bodiesCount)
        {
            Name = name;
            MarkupLength = length;
            Wirefeed = wire;
            WeldSpeed = speed;
            UIWeldSpeed = speed.ToString();
            UniqueID = uniqueId;
            SegmentCount = bodiesCount;
        }

    }
    
}
