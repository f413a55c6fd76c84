// Stand-in for the RobotStudio host: a text box holding one number (SI value), raising ValueChanged.
using System;
using System.Globalization;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudio.Stations.Forms
{
    public partial class NumericTextBox : TextBox
    {
        private double _value;

        public NumericTextBox()
        {
            Text = "0";
        }

        public double Value
        {
            get => _value;
            set
            {
                Text = value.ToString(CultureInfo.InvariantCulture); // the box always shows its value
                if (_value == value)
                    return;
                _value = value;
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ValueChanged;

        public BuiltinQuantity Quantity { get; set; }
        public ErrorProvider ErrorProviderControl { get; set; }

        public string LabelText { get; set; }
        public bool ShowLabel { get; set; }
        public double MinValue { get; set; } = double.MinValue;
        public double MaxValue { get; set; } = double.MaxValue;
        /// <summary>What the Up and Down keys add to or take from the value.</summary>
        public double StepSize { get; set; } = 1.0;
        public string ExpressionErrorString { get; set; }
        public string MinValueErrorString { get; set; }
        public string MaxValueErrorString { get; set; }
        /// <summary>True once the user has entered a value.</summary>
        public bool UserEdited { get; set; }

        /// <summary>The typed text becomes the value when it is a number within MinValue..MaxValue, else the error is shown.</summary>
        protected override void OnValidating(System.ComponentModel.CancelEventArgs e)
        {
            base.OnValidating(e);
            string error = null;
            if (!double.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double v)) error = ExpressionErrorString;
            else if (v > MaxValue) error = MaxValueErrorString;
            else if (v < MinValue) error = MinValueErrorString;
            ErrorProviderControl?.SetError(this, error ?? string.Empty);
            if (error != null) return;
            UserEdited = true;
            Value = v;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Up && Value + StepSize <= MaxValue) { UserEdited = true; Value += StepSize; }
            else if (e.KeyCode == Keys.Down && Value - StepSize >= MinValue) { UserEdited = true; Value -= StepSize; }
        }
    }
}
