namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    partial class UCWPFPathBrowser
    {
        private System.ComponentModel.IContainer components = null;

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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.toolTipController = new System.Windows.Forms.ToolTip(this.components);
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.eleTargetHost = new System.Windows.Forms.Integration.ElementHost();
            this.eleInstructionHost = new System.Windows.Forms.Integration.ElementHost();
            this.panel2 = new System.Windows.Forms.Panel();
            this.scPathBrowser = new System.Windows.Forms.SplitContainer();
            this.dgvControllers = new System.Windows.Forms.DataGridView();
            this.cController = new System.Windows.Forms.DataGridViewImageColumn();
            this.cControllerName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pathTreeView = new UCTreeHost();
            this.panel1 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scPathBrowser)).BeginInit();
            this.scPathBrowser.Panel1.SuspendLayout();
            this.scPathBrowser.Panel2.SuspendLayout();
            this.scPathBrowser.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvControllers)).BeginInit();
            this.SuspendLayout();
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer2.Panel1.Controls.Add(this.tableLayoutPanel1);
            this.splitContainer2.Panel2.Controls.Add(this.panel2);
            this.splitContainer2.Size = new System.Drawing.Size(352, 641);
            this.splitContainer2.SplitterDistance = 35;
            this.splitContainer2.SplitterWidth = 1;
            this.splitContainer2.TabIndex = 11;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 27.27273F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 36.36364F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 36.36364F));
            this.tableLayoutPanel1.Controls.Add(this.eleTargetHost, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.eleInstructionHost, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(352, 35);
            this.tableLayoutPanel1.TabIndex = 3;
            // 
            // eleTargetHost
            // 
            this.eleTargetHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.eleTargetHost.Location = new System.Drawing.Point(3, 3);
            this.eleTargetHost.Name = "eleTargetHost";
            this.eleTargetHost.Size = new System.Drawing.Size(90, 29);
            this.eleTargetHost.TabIndex = 0;
            this.eleTargetHost.Text = "eleTargetHost";
            this.eleTargetHost.Visible = false;
            this.eleTargetHost.Child = null;
            // 
            // eleInstructionHost
            // 
            this.eleInstructionHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.eleInstructionHost.Location = new System.Drawing.Point(99, 3);
            this.eleInstructionHost.Name = "eleInstructionHost";
            this.eleInstructionHost.Size = new System.Drawing.Size(111, 29);
            this.eleInstructionHost.TabIndex = 1;
            this.eleInstructionHost.Text = "eleInstructionHost";
            this.eleInstructionHost.Visible = false;
            this.eleInstructionHost.Child = null;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.scPathBrowser);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(352, 605);
            this.panel2.TabIndex = 0;
            // 
            // scPathBrowser
            // 
            this.scPathBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scPathBrowser.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.scPathBrowser.Location = new System.Drawing.Point(0, 0);
            this.scPathBrowser.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.scPathBrowser.Name = "scPathBrowser";
            this.scPathBrowser.Panel1.Controls.Add(this.dgvControllers);
            this.scPathBrowser.Panel2.Controls.Add(this.pathTreeView);
            this.scPathBrowser.Size = new System.Drawing.Size(352, 605);
            this.scPathBrowser.SplitterDistance = 101;
            this.scPathBrowser.TabIndex = 7;
            // 
            // dgvControllers
            // 
            this.dgvControllers.AllowUserToAddRows = false;
            this.dgvControllers.AllowUserToDeleteRows = false;
            this.dgvControllers.AllowUserToOrderColumns = true;
            this.dgvControllers.AllowUserToResizeColumns = false;
            this.dgvControllers.AllowUserToResizeRows = false;
            this.dgvControllers.BackgroundColor = System.Drawing.Color.LightSteelBlue;
            this.dgvControllers.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            this.dgvControllers.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvControllers.ColumnHeadersVisible = false;
            this.dgvControllers.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.cController,
            this.cControllerName});
            this.dgvControllers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvControllers.Location = new System.Drawing.Point(0, 0);
            this.dgvControllers.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.dgvControllers.MultiSelect = false;
            this.dgvControllers.Name = "dgvControllers";
            this.dgvControllers.ReadOnly = true;
            this.dgvControllers.RowHeadersVisible = false;
            this.dgvControllers.RowTemplate.Height = 33;
            this.dgvControllers.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvControllers.Size = new System.Drawing.Size(101, 605);
            this.dgvControllers.TabIndex = 0;
            this.dgvControllers.CellMouseUp += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvControllers_CellMouseUp);
            // 
            // cController
            // 
            this.cController.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.cController.HeaderText = "";
            this.cController.Name = "cController";
            this.cController.ReadOnly = true;
            this.cController.Width = 5;
            // 
            // cControllerName
            // 
            this.cControllerName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.cControllerName.DefaultCellStyle = dataGridViewCellStyle1;
            this.cControllerName.HeaderText = "";
            this.cControllerName.Name = "cControllerName";
            this.cControllerName.ReadOnly = true;
            this.cControllerName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // pathTreeView
            // 
            this.pathTreeView.AllowDrop = true;
            this.pathTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pathTreeView.Location = new System.Drawing.Point(0, 0);
            this.pathTreeView.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.pathTreeView.Name = "pathTreeView";
            this.pathTreeView.Size = new System.Drawing.Size(247, 605);
            this.pathTreeView.TabIndex = 6;
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(2, 2);
            this.panel1.Margin = new System.Windows.Forms.Padding(2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(164, 31);
            this.panel1.TabIndex = 3;
            // 
            // UCWPFPathBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.Controls.Add(this.splitContainer2);
            this.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.Name = "UCWPFPathBrowser";
            this.Size = new System.Drawing.Size(352, 641);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.scPathBrowser.Panel1.ResumeLayout(false);
            this.scPathBrowser.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scPathBrowser)).EndInit();
            this.scPathBrowser.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvControllers)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ToolTip toolTipController;
        private System.Windows.Forms.SplitContainer scPathBrowser;
        private System.Windows.Forms.DataGridView dgvControllers;
        private System.Windows.Forms.DataGridViewImageColumn cController;
        private System.Windows.Forms.DataGridViewTextBoxColumn cControllerName;
        internal UCTreeHost pathTreeView;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Integration.ElementHost eleTargetHost;
        private System.Windows.Forms.Integration.ElementHost eleInstructionHost;
    }
}
