/*
 * Thin wrappers that each build one Windows API Code Pack file-dialog control and store it in the
 * inherited control field. ShellFileDialog.AddControl hands that field to a dialog. Label, text
 * box, group box and check box also set their caption through the inherited Text property. The
 * check box and radio list expose typed state read from that control.
 */
using Microsoft.WindowsAPICodePack.Dialogs.Controls;
using System;
using Label = Microsoft.WindowsAPICodePack.Dialogs.Controls.CommonFileDialogLabel;
using TextBox = Microsoft.WindowsAPICodePack.Dialogs.Controls.CommonFileDialogTextBox;
using GroupBox = Microsoft.WindowsAPICodePack.Dialogs.Controls.CommonFileDialogGroupBox;
using ComboBox = Microsoft.WindowsAPICodePack.Dialogs.Controls.CommonFileDialogComboBox;
using CheckBox = Microsoft.WindowsAPICodePack.Dialogs.Controls.CommonFileDialogCheckBox;
using RadioButtonList = Microsoft.WindowsAPICodePack.Dialogs.Controls.CommonFileDialogRadioButtonList;
using RadioButtonListItem = Microsoft.WindowsAPICodePack.Dialogs.Controls.CommonFileDialogRadioButtonListItem;


namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{
    public class DialogLabel : DialogControl
    {
        public DialogLabel(string text)
        {
            // The control is assigned before Text, so the caption is set only once the wrapped
            // control exists.
            control = new Label();
            Text = text;
        }
    }

    public class DialogTextBox : DialogControl
    {
        public DialogTextBox(string text)
        {
            control = new TextBox();
            Text = text;
        }
    }

    public class DialogGroupBox : DialogControl
    {
        public DialogGroupBox()
        {
            control = new GroupBox();
        }

        public DialogGroupBox(string text)
        {
            control = new GroupBox();
            Text = text;
        }
    }

    public class DialogComboBox : DialogControl
    {
        public DialogComboBox()
        {
            control = new ComboBox();
        }
    }

    public class DialogCheckBox : DialogControl
    {
        /// <summary>
        /// Raised with no arguments whenever the wrapped check box raises its own CheckedChanged.
        /// </summary>
        public event Action CheckedChanged;

        public DialogCheckBox(string text, bool check)
        {
            CheckBox dlgCb = new CheckBox();
            // The null test means a change with no subscriber is ignored. Anything raised while
            // the constructor runs reaches no one, because callers cannot subscribe until
            // construction ends.
            dlgCb.CheckedChanged +=(s,e)=> { if(CheckedChanged!=null) CheckedChanged(); };      
            control = dlgCb;
            Text = text;
            // Checked casts control to CheckBox, so control must be assigned before this line.
            Checked = check;
        }
        public bool Checked {
            get {
                return ((CheckBox)control).IsChecked;
            }
            set {
                ((CheckBox)control).IsChecked = value;
            }
        }
    }

    public class DialogRadioButtonList : DialogControl
    {
        public DialogRadioButtonList(params string[] items)
        {
            RadioButtonList list = new RadioButtonList();
            // Items are added in the order given, so index 0 is the first string. An empty call
            // builds a list with no items.
            foreach (string item in items)
            {
                list.Items.Add(new RadioButtonListItem(item));
            }
            control = list;
        }

        /// <summary>
        /// Reads and writes the wrapped list's index directly, with no range check here.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return ((RadioButtonList)control).SelectedIndex;
            }
            set
            {
                ((RadioButtonList)control).SelectedIndex = value;
            }
        }
    }
}
