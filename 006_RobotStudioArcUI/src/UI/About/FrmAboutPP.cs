using System;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.About
{
    /// <summary>
    /// The About dialog: product name, version, licence state and the support text.
    /// </summary>
    public class FrmAboutPP : Form
    {
        private Label m_ProductName;
        private Label m_Version;
        private Label m_License;
        private TextBox m_AboutText;
        private Button m_OK;

        public FrmAboutPP()
        {
            InitializeComponent();
            Text = ResManager.GetString("RIBBON_ABOUT_CAPTION");
            m_ProductName.Text = ResManager.GetString("TOPMENU_ARCWELD_APPNAME");
            m_Version.Text = ResManager.GetString("Version") + " " + typeof(FrmAboutPP).Assembly.GetName().Version;
            m_License.Text = UIManager.Instance.IsLicensePremium() ? string.Empty : ResManager.GetString("NO_LICENSE_FOUND");
            m_AboutText.Text = ResManager.GetString("ABOUT_DIALOG_TEXT").Replace("\n", System.Environment.NewLine);
        }

        private void InitializeComponent()
        {
            this.m_ProductName = new Label { Name = "m_ProductName", Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold), Location = new System.Drawing.Point(8, 8), Size = new System.Drawing.Size(380, 24) };
            this.m_Version = new Label { Name = "m_Version", Location = new System.Drawing.Point(8, 36), Size = new System.Drawing.Size(380, 18) };
            this.m_License = new Label { Name = "m_License", Location = new System.Drawing.Point(8, 56), Size = new System.Drawing.Size(380, 18) };
            this.m_AboutText = new TextBox { Name = "m_AboutText", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Location = new System.Drawing.Point(8, 80), Size = new System.Drawing.Size(380, 180) };
            this.m_OK = new Button { Name = "m_OK", Text = ResManager.GetString("BTN_OK"), DialogResult = DialogResult.OK, Location = new System.Drawing.Point(313, 268), Size = new System.Drawing.Size(75, 23) };
            this.Controls.AddRange(new Control[] { m_ProductName, m_Version, m_License, m_AboutText, m_OK });
            this.AcceptButton = m_OK;
            this.CancelButton = m_OK;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new System.Drawing.Size(396, 300);
            this.Name = "FrmAboutPP";
        }
    }
}
