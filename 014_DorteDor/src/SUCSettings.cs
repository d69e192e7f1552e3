/*
 * Shows a fixed-size dialog that reads two update-search preferences through UpdateCenterRegistry
 * when it loads and writes them back when the button is clicked. On load, a stored
 * automatic-search value of "0" selects the manual radio button, and any other value selects
 * automatic. Search times "0" to "3" select the matching combo entry, and any other value selects
 * entry 0. Saving writes "1" or "0" and the combo's SelectedIndex as text, so the stored values
 * match the load mapping. CheckRegistry is called first in both handlers.
 */
using System;
using System.Drawing;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Windows.Forms;
namespace DorteDor
{
	public class SUCSettings : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton radSearchAut;
		private System.Windows.Forms.RadioButton radSearchMan;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cmdSearchTime;
		private System.ComponentModel.IContainer components;

		public SUCSettings()
		{
			this.Icon = DorteDor.Properties.Resources.Icon;
			StartPosition = FormStartPosition.CenterScreen;
			InitializeComponent();
		}

		private void SUCSettings_Load(object sender, System.EventArgs e)
		{
			// The border and the hidden maximize and minimize boxes are set here at load time
			// rather than in InitializeComponent.
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;

			UpdateCenterRegistry.CheckRegistry();

			// Nach Updates suchen
			if (UpdateCenterRegistry.GetAutomticSearch() == "0")
			{
				radSearchAut.Checked = false;
				radSearchMan.Checked = true;
			}
			else
			{
				radSearchAut.Checked = true;
				radSearchMan.Checked = false;
			}

			// Suchintervall
			string strSearchTime = UpdateCenterRegistry.GetSearchTime();
			// For example, a stored "2" selects index 2, the weekly entry. A missing or unknown
			// value falls back to index 0, the per-start entry.
			if (strSearchTime == "0")
			{
				cmdSearchTime.SelectedIndex = 0; // Jedes Mal
			}
			else if (strSearchTime == "1")
			{
				cmdSearchTime.SelectedIndex = 1; // Täglich
			}
			else if (strSearchTime == "2")
			{
				cmdSearchTime.SelectedIndex = 2; // Wöchentlich
			}
			else if (strSearchTime == "3")
			{
				cmdSearchTime.SelectedIndex = 3; // Monatlich
			}
			else
			{
				cmdSearchTime.SelectedIndex = 0;
			}
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			
			UpdateCenterRegistry.CheckRegistry();

			string strRegistryValue = string.Empty;

			// Einstellungen speichern
			if (radSearchAut.Checked)
			{
				strRegistryValue  = "1";
			}
			else
			{
				strRegistryValue  = "0";
			}
			UpdateCenterRegistry.SetAutomaticSearch(strRegistryValue);


			// Suchintervall
			UpdateCenterRegistry.SetSearchTime(cmdSearchTime.SelectedIndex.ToString());
			// Settings are only saved through this button. Closing the window with its title-bar
			// close box discards any changes.
			this.Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Vom Windows Form Designer generierter Code

		private void InitializeComponent()
		{
			this.btnClose = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.radSearchAut = new System.Windows.Forms.RadioButton();
			this.radSearchMan = new System.Windows.Forms.RadioButton();
			this.cmdSearchTime = new System.Windows.Forms.ComboBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(12, 115);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(388, 38);
			this.btnClose.TabIndex = 0;
			this.btnClose.Text = "Übernehmen";
			this.btnClose.UseVisualStyleBackColor = false;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.radSearchAut);
			this.groupBox1.Controls.Add(this.radSearchMan);
			this.groupBox1.Controls.Add(this.cmdSearchTime);
			this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.groupBox1.Location = new System.Drawing.Point(12, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(388, 97);
			this.groupBox1.TabIndex = 5;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Nach Updates suchen";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 46);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(214, 13);
			this.label1.TabIndex = 8;
			this.label1.Text = "Wie oft soll nach Updates gesucht werden?";
			// 
			// radSearchAut
			// 
			this.radSearchAut.AutoSize = true;
			this.radSearchAut.Location = new System.Drawing.Point(6, 21);
			this.radSearchAut.Name = "radSearchAut";
			this.radSearchAut.Size = new System.Drawing.Size(249, 17);
			this.radSearchAut.TabIndex = 7;
			this.radSearchAut.TabStop = true;
			this.radSearchAut.Text = "Automatisch nach Updates suchen (empfohlen)";
			this.radSearchAut.UseVisualStyleBackColor = false;
			// 
			// radSearchMan
			// 
			this.radSearchMan.AutoSize = true;
			this.radSearchMan.Location = new System.Drawing.Point(6, 67);
			this.radSearchMan.Name = "radSearchMan";
			this.radSearchMan.Size = new System.Drawing.Size(170, 17);
			this.radSearchMan.TabIndex = 6;
			this.radSearchMan.TabStop = true;
			this.radSearchMan.Text = "Manuell nach Updates suchen";
			this.radSearchMan.UseVisualStyleBackColor = false;
			// 
			// cmdSearchTime
			// 
			this.cmdSearchTime.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmdSearchTime.FormattingEnabled = true;
			this.cmdSearchTime.Items.AddRange(new object[] {
            "bei jedem Programstart",
            "täglich",
            "wöchentlich",
            "monatlich"});
			this.cmdSearchTime.Location = new System.Drawing.Point(226, 43);
			this.cmdSearchTime.Name = "cmdSearchTime";
			this.cmdSearchTime.Size = new System.Drawing.Size(150, 21);
			this.cmdSearchTime.TabIndex = 5;
			// 
			// SUCSettings
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(409, 162);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnClose);
			this.Name = "SUCSettings";
			this.Text = "support.helpdesk.example Einstellungen";
			this.Load += new System.EventHandler(this.SUCSettings_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
