using System;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
	/// <summary>
	/// Dialog asking the name and the description of the copy of a process template.
	/// </summary>
	public class CopyProcess : Form
	{
		#region Controls
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label m_lbNewName;
		private System.Windows.Forms.TextBox m_NewName;
		private System.Windows.Forms.Label m_lbDescription;
		private System.Windows.Forms.TextBox m_Description;
		private System.Windows.Forms.Button m_OK;
		private System.Windows.Forms.Button m_Cancel;
		private System.Windows.Forms.ToolTip m_ToolTip;
		#endregion

		public CopyProcess(string title, string newName, string description)
		{
			InitializeComponent();
			Text = title;
			m_NewName.Text = newName;
			m_Description.Text = description;
		}

		#region Properties
		public string NewName => m_NewName.Text.Trim();

		public string Description => m_Description.Text;
		#endregion

		#region Windows Form Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.m_lbNewName = new System.Windows.Forms.Label();
			this.m_NewName = new System.Windows.Forms.TextBox();
			this.m_lbDescription = new System.Windows.Forms.Label();
			this.m_Description = new System.Windows.Forms.TextBox();
			this.m_OK = new System.Windows.Forms.Button();
			this.m_Cancel = new System.Windows.Forms.Button();
			this.m_ToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// m_lbNewName
			// 
			this.m_lbNewName.Location = new System.Drawing.Point(8, 8);
			this.m_lbNewName.Name = "m_lbNewName";
			this.m_lbNewName.Size = new System.Drawing.Size(300, 18);
			this.m_lbNewName.Text = ResManager.GetString("PROCESS_TEMPLATE_COPY_PROCESS_NAME");
			// 
			// m_NewName
			// 
			this.m_NewName.Location = new System.Drawing.Point(8, 28);
			this.m_NewName.Name = "m_NewName";
			this.m_NewName.Size = new System.Drawing.Size(300, 24);
			this.m_ToolTip.SetToolTip(this.m_NewName, ResManager.GetString("PROCESS_TEMPLATE_COPY_PROCESS_NAME_TOOL_TIP"));
			// 
			// m_lbDescription
			// 
			this.m_lbDescription.Location = new System.Drawing.Point(8, 58);
			this.m_lbDescription.Name = "m_lbDescription";
			this.m_lbDescription.Size = new System.Drawing.Size(300, 18);
			this.m_lbDescription.Text = ResManager.GetString("PROCESS_TEMPLATE_COPY_DESCRIPTION");
			// 
			// m_Description
			// 
			this.m_Description.Location = new System.Drawing.Point(8, 78);
			this.m_Description.Multiline = true;
			this.m_Description.Name = "m_Description";
			this.m_Description.Size = new System.Drawing.Size(300, 60);
			// 
			// m_OK
			// 
			this.m_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_OK.Location = new System.Drawing.Point(152, 148);
			this.m_OK.Name = "m_OK";
			this.m_OK.Size = new System.Drawing.Size(75, 23);
			this.m_OK.Text = ResManager.GetString("BTN_OK");
			// 
			// m_Cancel
			// 
			this.m_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_Cancel.Location = new System.Drawing.Point(233, 148);
			this.m_Cancel.Name = "m_Cancel";
			this.m_Cancel.Size = new System.Drawing.Size(75, 23);
			this.m_Cancel.Text = ResManager.GetString("CANCEL");
			// 
			// CopyProcess
			// 
			this.AcceptButton = this.m_OK;
			this.CancelButton = this.m_Cancel;
			this.ClientSize = new System.Drawing.Size(316, 180);
			this.Controls.Add(this.m_lbNewName);
			this.Controls.Add(this.m_NewName);
			this.Controls.Add(this.m_lbDescription);
			this.Controls.Add(this.m_Description);
			this.Controls.Add(this.m_OK);
			this.Controls.Add(this.m_Cancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CopyProcess";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
