// Stand-in for the RobotStudio host: a combo box in a ribbon group; its items and the selected one.
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
    public partial class CommandBarComboBoxItem
    {
        public CommandBarComboBoxItem(string text, object tag)
        {
            Text = text;
            Tag = tag;
        }

        public string Text { get; set; }
        public object Tag { get; set; }

        public override string ToString() => Text;
    }

    public partial class CommandBarComboBox : CommandBarControl
    {
        private int _selectedIndex = -1;

        public CommandBarComboBox(string id, string caption) : base(id)
        {
            Caption = caption;
        }

        public bool Enabled { get; set; } = true;

        public List<CommandBarComboBoxItem> Items { get; } = new List<CommandBarComboBoxItem>();

        public int SelectedIndex
        {
            get => _selectedIndex < Items.Count ? _selectedIndex : -1;
            set
            {
                if (value == _selectedIndex)
                    return;
                _selectedIndex = value;
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public CommandBarComboBoxItem SelectedItem
        {
            get => SelectedIndex >= 0 ? Items[SelectedIndex] : null;
            set => SelectedIndex = Items.IndexOf(value);
        }

        public event EventHandler SelectionChanged;

        public static new CommandBarComboBox FromID(string id) => CommandBarControl.FromID(id) as CommandBarComboBox;
    }
}
