using System;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Dialog asking the name and the description of the copy of a process template.
    /// </summary>
    public class CopyProcess : Form
    {
        private Label m_lbNewName;
        private TextBox m_NewName;
        private Label m_lbDescription;
        private TextBox m_Description;
        private Button m_OK;
        private Button m_Cancel;

        public CopyProcess(string title, string newName, string description)
        {
            InitializeComponent();
            Text = title;
            m_NewName.Text = newName;
            m_Description.Text = description;
        }

        public string NewName => m_NewName.Text.Trim();

        public string Description => m_Description.Text;

        private void InitializeComponent()
        {
            this.m_lbNewName = new Label { Name = "m_lbNewName", Text = ResManager.GetString("PROCESS_TEMPLATE_COPY_PROCESS_NAME"), Location = new System.Drawing.Point(8, 8), Size = new System.Drawing.Size(300, 18) };
            this.m_NewName = new TextBox { Name = "m_NewName", Location = new System.Drawing.Point(8, 28), Size = new System.Drawing.Size(300, 24) };
            this.m_lbDescription = new Label { Name = "m_lbDescription", Text = ResManager.GetString("PROCESS_TEMPLATE_COPY_DESCRIPTION"), Location = new System.Drawing.Point(8, 58), Size = new System.Drawing.Size(300, 18) };
            this.m_Description = new TextBox { Name = "m_Description", Multiline = true, Location = new System.Drawing.Point(8, 78), Size = new System.Drawing.Size(300, 60) };
            this.m_OK = new Button { Name = "m_OK", Text = ResManager.GetString("BTN_OK"), DialogResult = DialogResult.OK, Location = new System.Drawing.Point(152, 148), Size = new System.Drawing.Size(75, 23) };
            this.m_Cancel = new Button { Name = "m_Cancel", Text = ResManager.GetString("CANCEL"), DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(233, 148), Size = new System.Drawing.Size(75, 23) };
            new ToolTip().SetToolTip(this.m_NewName, ResManager.GetString("PROCESS_TEMPLATE_COPY_PROCESS_NAME_TOOL_TIP"));
            this.Controls.AddRange(new Control[] { m_lbNewName, m_NewName, m_lbDescription, m_Description, m_OK, m_Cancel });
            this.AcceptButton = m_OK;
            this.CancelButton = m_Cancel;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new System.Drawing.Size(316, 180);
            this.Name = "CopyProcess";
        }
    }
}
