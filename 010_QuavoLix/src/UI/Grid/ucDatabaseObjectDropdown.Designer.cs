namespace QuavoLix.UI.Grid
{
    partial class ucDatabaseObjectDropdown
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucDatabaseObjectDropdown));
            this.gridLookUpEdit1 = new DevExpress.XtraEditors.GridLookUpEdit();
            this.gridLookUpEdit1View = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.cmdAktion = new System.Windows.Forms.Button();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolNeu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolBearbeiten = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.gridLookUpEdit1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridLookUpEdit1View)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gridLookUpEdit1
            // 
            this.gridLookUpEdit1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridLookUpEdit1.Location = new System.Drawing.Point(0, 1);
            this.gridLookUpEdit1.Name = "gridLookUpEdit1";
            this.gridLookUpEdit1.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.gridLookUpEdit1.Properties.PopupView = this.gridLookUpEdit1View;
            this.gridLookUpEdit1.Size = new System.Drawing.Size(235, 20);
            this.gridLookUpEdit1.TabIndex = 6;
            this.gridLookUpEdit1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.gridLookUpEdit1_KeyDown);
            // 
            // gridLookUpEdit1View
            // 
            this.gridLookUpEdit1View.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.gridLookUpEdit1View.Name = "gridLookUpEdit1View";
            this.gridLookUpEdit1View.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridLookUpEdit1View.OptionsView.ShowGroupPanel = false;
            // 
            // cmdAktion
            // 
            this.cmdAktion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdAktion.Image = ((System.Drawing.Image)(resources.GetObject("cmdAktion.Image")));
            this.cmdAktion.Location = new System.Drawing.Point(235, 0);
            this.cmdAktion.Name = "cmdAktion";
            this.cmdAktion.Size = new System.Drawing.Size(38, 23);
            this.cmdAktion.TabIndex = 7;
            this.cmdAktion.TabStop = false;
            this.toolTip1.SetToolTip(this.cmdAktion, "STRG+EINFG = neu Anlegen, STRG+B = Bearbeiten");
            this.cmdAktion.UseVisualStyleBackColor = true;
            this.cmdAktion.MouseDown += new System.Windows.Forms.MouseEventHandler(this.cmdAktion_MouseDown);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolNeu,
            this.toolBearbeiten});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(131, 48);
            // 
            // toolNeu
            // 
            this.toolNeu.Name = "toolNeu";
            this.toolNeu.Size = new System.Drawing.Size(130, 22);
            this.toolNeu.Text = "Neu";
            this.toolNeu.Click += new System.EventHandler(this.toolNeu_Click);
            // 
            // toolBearbeiten
            // 
            this.toolBearbeiten.Name = "toolBearbeiten";
            this.toolBearbeiten.Size = new System.Drawing.Size(130, 22);
            this.toolBearbeiten.Text = "Bearbeiten";
            this.toolBearbeiten.Click += new System.EventHandler(this.toolBearbeiten_Click);
            // 
            // ucDatabaseObjectDropdown
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cmdAktion);
            this.Controls.Add(this.gridLookUpEdit1);
            this.Name = "ucDatabaseObjectDropdown";
            this.Size = new System.Drawing.Size(291, 22);
            ((System.ComponentModel.ISupportInitialize)(this.gridLookUpEdit1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridLookUpEdit1View)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private DevExpress.XtraEditors.GridLookUpEdit gridLookUpEdit1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridLookUpEdit1View;
        private System.Windows.Forms.Button cmdAktion;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem toolNeu;
        private System.Windows.Forms.ToolStripMenuItem toolBearbeiten;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
