/*
 * Lays out the host as a single ElementHost docked to fill the control, which the constructor
 * later gives its WPF child, at a starting size of 320 by 657 with a Segoe UI font, and disposes
 * the designer container when disposing.
 */
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using System.ComponentModel;
using System.Windows;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.ProgrammingBrowser.MultiMoveProgrammingBrowser
{
    public partial class UCMultiMoveHost
    {
        private IContainer components;
        private System.Windows.Forms.Integration.ElementHost elementHost1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
            //
            // elementHost1
            //
            this.elementHost1.AutoSize = true;
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(320, 657);
            this.elementHost1.TabIndex = 0;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = null;
            
            //
            // UCHost
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.elementHost1);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));            
            this.Name = "UCHost";
            this.Size = new System.Drawing.Size(320, 657);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
       
    }
}
