using System;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.About
{
	/// <summary>
	/// The About dialog: product name, version, licence state and the support text.
	/// </summary>
	public class FrmAboutPP : Form
	{
		#region Controls
		private System.Windows.Forms.Label m_ProductName;
		private System.Windows.Forms.Label m_Version;
		private System.Windows.Forms.Label m_License;
		private System.Windows.Forms.TextBox m_AboutText;
		private System.Windows.Forms.Button m_OK;
		#endregion

		public FrmAboutPP()
		{
			InitializeComponent();
			Text = ResManager.GetString("RIBBON_ABOUT_CAPTION");
			m_ProductName.Text = ResManager.GetString("TOPMENU_ARCWELD_APPNAME");
			m_Version.Text = ResManager.GetString("Version") + " " + typeof(FrmAboutPP).Assembly.GetName().Version;
			m_License.Text = UIManager.Instance.IsLicensePremium() ? string.Empty : ResManager.GetString("NO_LICENSE_FOUND");
			m_AboutText.Text = ResManager.GetString("ABOUT_DIALOG_TEXT").Replace("\n", System.Environment.NewLine);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.m_ProductName = new System.Windows.Forms.Label();
			this.m_Version = new System.Windows.Forms.Label();
			this.m_License = new System.Windows.Forms.Label();
			this.m_AboutText = new System.Windows.Forms.TextBox();
			this.m_OK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_ProductName
			// 
			this.m_ProductName.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
			this.m_ProductName.Location = new System.Drawing.Point(8, 8);
			this.m_ProductName.Name = "m_ProductName";
			this.m_ProductName.Size = new System.Drawing.Size(380, 24);
			// 
			// m_Version
			// 
			this.m_Version.Location = new System.Drawing.Point(8, 36);
			this.m_Version.Name = "m_Version";
			this.m_Version.Size = new System.Drawing.Size(380, 18);
			// 
			// m_License
			// 
			this.m_License.Location = new System.Drawing.Point(8, 56);
			this.m_License.Name = "m_License";
			this.m_License.Size = new System.Drawing.Size(380, 18);
			// 
			// m_AboutText
			// 
			this.m_AboutText.Location = new System.Drawing.Point(8, 80);
			this.m_AboutText.Multiline = true;
			this.m_AboutText.Name = "m_AboutText";
			this.m_AboutText.ReadOnly = true;
			this.m_AboutText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.m_AboutText.Size = new System.Drawing.Size(380, 180);
			// 
			// m_OK
			// 
			this.m_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_OK.Location = new System.Drawing.Point(313, 268);
			this.m_OK.Name = "m_OK";
			this.m_OK.Size = new System.Drawing.Size(75, 23);
			this.m_OK.Text = ResManager.GetString("BTN_OK");
			// 
			// FrmAboutPP
			// 
			this.AcceptButton = this.m_OK;
			this.CancelButton = this.m_OK;
			this.ClientSize = new System.Drawing.Size(396, 300);
			this.Controls.Add(this.m_ProductName);
			this.Controls.Add(this.m_Version);
			this.Controls.Add(this.m_License);
			this.Controls.Add(this.m_AboutText);
			this.Controls.Add(this.m_OK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmAboutPP";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
