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
                if (_value == value)
                    return;
                _value = value;
                Text = value.ToString(CultureInfo.InvariantCulture);
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ValueChanged;

        public BuiltinQuantity Quantity { get; set; }
        public ErrorProvider ErrorProviderControl { get; set; }
    }
}
