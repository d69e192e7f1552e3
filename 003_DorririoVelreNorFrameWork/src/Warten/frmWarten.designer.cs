using System.ComponentModel;
using System.Windows.Forms;
namespace Dorririo.VelreNor.FrameWork.Warten
{
	partial class frmWarten
	{
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private IContainer components = null;

		/// <summary>
		/// Bereinigen aller verwendeten Ressourcen.
		/// </summary>
		/// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vom Windows Form-Designer generierter Code

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmWarten));
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.cmdAbbrechen = new System.Windows.Forms.Button();
			this.lblTitel = new System.Windows.Forms.Label();
			this.lblInfoText = new System.Windows.Forms.Label();
			this.picImage = new Dorririo.VelreNor.FrameWork.Komponenten.cltrlBild();
			this.prBar = new global::Dorririo.VelreNor.FrameWork.TRFortschritt();
			((System.ComponentModel.ISupportInitialize)(this.picImage)).BeginInit();
			this.SuspendLayout();
			// 
			// cmdAbbrechen
			// 
			this.cmdAbbrechen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdAbbrechen.Cursor = System.Windows.Forms.Cursors.Hand;
			this.cmdAbbrechen.FlatAppearance.BorderColor = System.Drawing.SystemColors.Control;
			this.cmdAbbrechen.FlatAppearance.BorderSize = 0;
			this.cmdAbbrechen.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
			this.cmdAbbrechen.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
			this.cmdAbbrechen.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cmdAbbrechen.Image = ((System.Drawing.Image)(resources.GetObject("cmdAbbrechen.Image")));
			this.cmdAbbrechen.Location = new System.Drawing.Point(315, 68);
			this.cmdAbbrechen.Name = "cmdAbbrechen";
			this.cmdAbbrechen.Size = new System.Drawing.Size(16, 16);
			this.cmdAbbrechen.TabIndex = 7;
			this.toolTip1.SetToolTip(this.cmdAbbrechen, "Abbrechen");
			this.cmdAbbrechen.UseVisualStyleBackColor = true;
			// 
			// lblTitel
			// 
			this.lblTitel.AutoSize = true;
			this.lblTitel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblTitel.Location = new System.Drawing.Point(4, 6);
			this.lblTitel.Name = "lblTitel";
			this.lblTitel.Size = new System.Drawing.Size(32, 13);
			this.lblTitel.TabIndex = 9;
			this.lblTitel.Text = "Titel";
			// 
			// lblInfoText
			// 
			this.lblInfoText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lblInfoText.Cursor = System.Windows.Forms.Cursors.Default;
			this.lblInfoText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblInfoText.Location = new System.Drawing.Point(48, 21);
			this.lblInfoText.Name = "lblInfoText";
			this.lblInfoText.Size = new System.Drawing.Size(280, 44);
			this.lblInfoText.TabIndex = 8;
			this.lblInfoText.Text = "InfoText";
			this.lblInfoText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// picImage
			// 
			this.picImage.BackColor = System.Drawing.Color.Transparent;
			this.picImage.Image = ((System.Drawing.Image)(resources.GetObject("picImage.Image")));
			this.picImage.Location = new System.Drawing.Point(14, 29);
			this.picImage.Name = "picImage";
			this.picImage.Size = new System.Drawing.Size(32, 32);
			this.picImage.TabIndex = 11;
			this.picImage.TabStop = false;
			// 
			// prBar
			// 
			this.prBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.prBar.Location = new System.Drawing.Point(6, 70);
			this.prBar.Maximum = 10000;
			this.prBar.MitFortschritt = true;
			this.prBar.Name = "prBar";
			this.prBar.Size = new System.Drawing.Size(306, 14);
			this.prBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			this.prBar.TabIndex = 10;
			// 
			// frmWarten
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(336, 90);
			this.ControlBox = false;
			this.Controls.Add(this.picImage);
			this.Controls.Add(this.prBar);
			this.Controls.Add(this.lblTitel);
			this.Controls.Add(this.cmdAbbrechen);
			this.Controls.Add(this.lblInfoText);
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmWarten";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			((System.ComponentModel.ISupportInitialize)(this.picImage)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		private ToolTip toolTip1;
		internal Button cmdAbbrechen;
		private Label lblTitel;
		private Label lblInfoText;
		private TRFortschritt prBar;
		internal Dorririo.VelreNor.FrameWork.Komponenten.cltrlBild picImage;
	}
}
