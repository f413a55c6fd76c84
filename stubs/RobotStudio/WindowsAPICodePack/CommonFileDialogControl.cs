// Stand-in for the RobotStudio host: Windows API Code Pack custom control of a file dialog (kept with the dialog, not shown).
using System;
using System.Collections.ObjectModel;

namespace Microsoft.WindowsAPICodePack.Dialogs.Controls
{
    public abstract partial class CommonFileDialogControl
    {
        public string Text { get; set; } = string.Empty;
        public bool Enabled { get; set; } = true;
    }

    public partial class CommonFileDialogLabel : CommonFileDialogControl { }
    public partial class CommonFileDialogTextBox : CommonFileDialogControl { }
    public partial class CommonFileDialogGroupBox : CommonFileDialogControl { }

    public partial class CommonFileDialogComboBox : CommonFileDialogControl { }

    public partial class CommonFileDialogCheckBox : CommonFileDialogControl
    {
        private bool _checked;
        public event EventHandler CheckedChanged;

        public bool IsChecked
        {
            get { return _checked; }
            set { if (_checked == value) return; _checked = value; CheckedChanged?.Invoke(this, EventArgs.Empty); }
        }
    }

    public partial class CommonFileDialogRadioButtonList : CommonFileDialogControl
    {
        public Collection<CommonFileDialogRadioButtonListItem> Items { get; } = new Collection<CommonFileDialogRadioButtonListItem>();
        public int SelectedIndex { get; set; }
    }

    public partial class CommonFileDialogRadioButtonListItem
    {
        public CommonFileDialogRadioButtonListItem(string text) { Text = text; }
        public string Text { get; set; }
    }
}
