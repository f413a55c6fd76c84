// Stand-in for the RobotStudio host: a row of numeric text boxes with a label, raising ValueChanged when one changes.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudio.Stations.Forms
{
    public partial class NumericTextBoxArray : UserControl
    {
        private readonly List<NumericTextBox> _boxes = new List<NumericTextBox>();
        private readonly Label _label = new Label { AutoSize = true };

        public NumericTextBoxArray()
        {
            Controls.Add(_label);
            NumTextBoxes = 3;
        }

        public int NumTextBoxes
        {
            get => _boxes.Count;
            set
            {
                while (_boxes.Count < value)
                {
                    var box = new NumericTextBox { Width = 60, Left = _label.Width + _boxes.Count * 62 };
                    box.ValueChanged += (s, e) => OnValueChanged();
                    _boxes.Add(box);
                    Controls.Add(box);
                }
                while (_boxes.Count > value)
                {
                    Controls.Remove(_boxes[_boxes.Count - 1]);
                    _boxes.RemoveAt(_boxes.Count - 1);
                }
            }
        }

        public NumericTextBox this[int index] => _boxes[index];

        public string LabelText { get => _label.Text; set => _label.Text = value; }
        public bool ShowLabel { get => _label.Visible; set => _label.Visible = value; }
        public bool VerticalLayout { get; set; }
        public bool ReadOnly { get; set; }
        public BuiltinQuantity LabelQuantity { get; set; }
        public ErrorProvider ErrorProviderControl { get; set; }
        public string ExpressionErrorString { get; set; }
        public string MaxValueErrorString { get; set; }
        public string MinValueErrorString { get; set; }

        public event EventHandler ValueChanged;

        protected virtual void OnValueChanged() => ValueChanged?.Invoke(this, EventArgs.Empty);
    }
}
