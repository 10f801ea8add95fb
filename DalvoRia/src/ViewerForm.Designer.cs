namespace DalvoRia
{
    partial class ViewerForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.splitImgData = new System.Windows.Forms.SplitContainer();
            this.picboxBack = new System.Windows.Forms.PictureBox();
            this.cxMenuSave = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.picboxFront = new System.Windows.Forms.PictureBox();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.btnConDis = new System.Windows.Forms.Button();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.lblBatch = new System.Windows.Forms.Label();
            this.lblSubBatch = new System.Windows.Forms.Label();
            this.lblSpeed = new System.Windows.Forms.Label();
            this.btnClear = new System.Windows.Forms.Button();
            this.Item = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colSeqNum = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DocType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colMicr = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.menuStrip.SuspendLayout();
            this.splitImgData.Panel1.SuspendLayout();
            this.splitImgData.Panel2.SuspendLayout();
            this.splitImgData.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picboxBack)).BeginInit();
            this.cxMenuSave.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picboxFront)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.settingsToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(624, 24);
            this.menuStrip.TabIndex = 0;
            this.menuStrip.Text = "menuStrip";
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
            this.settingsToolStripMenuItem.Text = "Settings";
            this.settingsToolStripMenuItem.Click += new System.EventHandler(this.settingsToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(52, 20);
            this.aboutToolStripMenuItem.Text = "&About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // splitImgData
            // 
            this.splitImgData.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitImgData.Location = new System.Drawing.Point(12, 80);
            this.splitImgData.Name = "splitImgData";
            this.splitImgData.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitImgData.Panel1
            // 
            this.splitImgData.Panel1.Controls.Add(this.picboxBack);
            this.splitImgData.Panel1.Controls.Add(this.picboxFront);
            this.splitImgData.Panel1MinSize = 100;
            // 
            // splitImgData.Panel2
            // 
            this.splitImgData.Panel2.Controls.Add(this.dataGridView);
            this.splitImgData.Panel2MinSize = 100;
            this.splitImgData.Size = new System.Drawing.Size(600, 350);
            this.splitImgData.SplitterDistance = 175;
            this.splitImgData.TabIndex = 4;
            this.splitImgData.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitImgData_SplitterMoved);
            // 
            // picboxBack
            // 
            this.picboxBack.BackColor = System.Drawing.SystemColors.Control;
            this.picboxBack.ContextMenuStrip = this.cxMenuSave;
            this.picboxBack.Location = new System.Drawing.Point(303, 0);
            this.picboxBack.Name = "picboxBack";
            this.picboxBack.Size = new System.Drawing.Size(293, 170);
            this.picboxBack.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picboxBack.TabIndex = 1;
            this.picboxBack.TabStop = false;
            // 
            // cxMenuSave
            // 
            this.cxMenuSave.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveToolStripMenuItem});
            this.cxMenuSave.Name = "cxMenuSave";
            this.cxMenuSave.Size = new System.Drawing.Size(99, 26);
            this.cxMenuSave.Opening += new System.ComponentModel.CancelEventHandler(this.cxMenuSave_Opening);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(98, 22);
            this.saveToolStripMenuItem.Text = "Save";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // picboxFront
            // 
            this.picboxFront.BackColor = System.Drawing.SystemColors.Control;
            this.picboxFront.ContextMenuStrip = this.cxMenuSave;
            this.picboxFront.Location = new System.Drawing.Point(0, 0);
            this.picboxFront.Name = "picboxFront";
            this.picboxFront.Size = new System.Drawing.Size(293, 170);
            this.picboxFront.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picboxFront.TabIndex = 0;
            this.picboxFront.TabStop = false;
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeColumns = false;
            this.dataGridView.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Item,
            this.colSeqNum,
            this.DocType,
            this.colMicr});
            this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView.Location = new System.Drawing.Point(0, 0);
            this.dataGridView.MultiSelect = false;
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.dataGridView.RowHeadersVisible = false;
            this.dataGridView.RowTemplate.ReadOnly = true;
            this.dataGridView.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView.Size = new System.Drawing.Size(596, 167);
            this.dataGridView.TabIndex = 0;
            this.dataGridView.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_CellEnter);
            // 
            // btnConDis
            // 
            this.btnConDis.Location = new System.Drawing.Point(12, 27);
            this.btnConDis.Name = "btnConDis";
            this.btnConDis.Size = new System.Drawing.Size(100, 23);
            this.btnConDis.TabIndex = 1;
            this.btnConDis.Text = "Connect";
            this.btnConDis.UseVisualStyleBackColor = true;
            this.btnConDis.Click += new System.EventHandler(this.btnConDis_Click);
            // 
            // btnStart
            // 
            this.btnStart.Enabled = false;
            this.btnStart.Location = new System.Drawing.Point(118, 27);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(100, 23);
            this.btnStart.TabIndex = 2;
            this.btnStart.Text = "Start Scanning";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnStop
            // 
            this.btnStop.Enabled = false;
            this.btnStop.Location = new System.Drawing.Point(224, 27);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(100, 23);
            this.btnStop.TabIndex = 3;
            this.btnStop.Text = "Stop Scanning";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // lblBatch
            // 
            this.lblBatch.AutoSize = true;
            this.lblBatch.Location = new System.Drawing.Point(12, 57);
            this.lblBatch.Name = "lblBatch";
            this.lblBatch.Size = new System.Drawing.Size(78, 13);
            this.lblBatch.TabIndex = 5;
            this.lblBatch.Text = "Batch Number:";
            // 
            // lblSubBatch
            // 
            this.lblSubBatch.AutoSize = true;
            this.lblSubBatch.Location = new System.Drawing.Point(160, 57);
            this.lblSubBatch.Name = "lblSubBatch";
            this.lblSubBatch.Size = new System.Drawing.Size(99, 13);
            this.lblSubBatch.TabIndex = 6;
            this.lblSubBatch.Text = "Sub-batch Number:";
            // 
            // lblSpeed
            // 
            this.lblSpeed.AutoSize = true;
            this.lblSpeed.Location = new System.Drawing.Point(350, 57);
            this.lblSpeed.Name = "lblSpeed";
            this.lblSpeed.Size = new System.Drawing.Size(41, 13);
            this.lblSpeed.TabIndex = 7;
            this.lblSpeed.Text = "Speed:";
            // 
            // btnClear
            // 
            this.btnClear.Location = new System.Drawing.Point(331, 27);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(100, 23);
            this.btnClear.TabIndex = 8;
            this.btnClear.Text = "Clear";
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // Item
            // 
            this.Item.HeaderText = "#";
            this.Item.MinimumWidth = 75;
            this.Item.Name = "Item";
            this.Item.ReadOnly = true;
            this.Item.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Item.Width = 75;
            // 
            // colSeqNum
            // 
            this.colSeqNum.HeaderText = "Sequence Number";
            this.colSeqNum.MinimumWidth = 150;
            this.colSeqNum.Name = "colSeqNum";
            this.colSeqNum.ReadOnly = true;
            this.colSeqNum.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colSeqNum.Width = 150;
            // 
            // DocType
            // 
            this.DocType.HeaderText = "Document Type";
            this.DocType.MinimumWidth = 150;
            this.DocType.Name = "DocType";
            this.DocType.ReadOnly = true;
            this.DocType.Width = 150;
            // 
            // colMicr
            // 
            this.colMicr.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colMicr.HeaderText = "MICR";
            this.colMicr.MinimumWidth = 200;
            this.colMicr.Name = "colMicr";
            this.colMicr.ReadOnly = true;
            this.colMicr.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // ViewerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(624, 442);
            this.Controls.Add(this.btnClear);
            this.Controls.Add(this.lblSpeed);
            this.Controls.Add(this.lblSubBatch);
            this.Controls.Add(this.lblBatch);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.splitImgData);
            this.Controls.Add(this.btnConDis);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.MinimumSize = new System.Drawing.Size(640, 480);
            this.Name = "ViewerForm";
            this.Text = "DalvoRia";
            this.SizeChanged += new System.EventHandler(this.ViewerForm_SizeChanged);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ViewerForm_FormClosed);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.splitImgData.Panel1.ResumeLayout(false);
            this.splitImgData.Panel2.ResumeLayout(false);
            this.splitImgData.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picboxBack)).EndInit();
            this.cxMenuSave.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picboxFront)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.SplitContainer splitImgData;
        private System.Windows.Forms.DataGridView dataGridView;
        private System.Windows.Forms.Button btnConDis;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.PictureBox picboxFront;
        private System.Windows.Forms.PictureBox picboxBack;
        private System.Windows.Forms.Label lblBatch;
        private System.Windows.Forms.Label lblSubBatch;
        private System.Windows.Forms.Label lblSpeed;
        private System.Windows.Forms.Button btnClear;
        private System.Windows.Forms.ContextMenuStrip cxMenuSave;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.DataGridViewTextBoxColumn Item;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSeqNum;
        private System.Windows.Forms.DataGridViewTextBoxColumn DocType;
        private System.Windows.Forms.DataGridViewTextBoxColumn colMicr;
    }
}
