/*
 * Shows a start menu with three buttons. The remote-support button opens a web address through
 * Process.Start. The support-request button opens a modal SupportRequest form with mostly empty
 * arguments. The service-window button first shows a modal login dialog that fills a
 * ServiceWindowData object. It acts only if that data reports complete database data and an
 * approved login. It then branches on SecurityLevel: no level does nothing, four levels open
 * ServiceWindowForm with the same data object, and BackupFtpUpload shows a notice and then
 * redirects to a support request.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using DorteDor.ServiceWindow;
using DorteDor.SupportRequest;
namespace DorteDor
{
	public class frmStart : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnServiceWindow;
		private System.Windows.Forms.Button btnSupportRequest;
		private System.Windows.Forms.Button btnRemoteSupport;
		private System.ComponentModel.IContainer components;

		public frmStart()
		{
			InitializeComponent();
		}

		private void frmStart_Load(object sender, System.EventArgs e)
		{
			// The icon is assigned on Load here, whereas SUCSettings assigns it in its
			// constructor.
			this.Icon = DorteDor.Properties.Resources.Icon;
		}

		private void btnRemoteSupport_Click(object sender, System.EventArgs e)
		{
			Process.Start(@"https://www.helpdesk.example/fernwartung/");
		}

		private void btnSupportRequest_Click(object sender, System.EventArgs e)
		{
			DorteDor.SupportRequest.SupportRequest frmSupportRequest;

			// The arguments are positional. Only the first and the ninth are non-empty here. The
			// BackupFtpUpload branch below passes the same list but fills the tenth to twelfth
			// arguments from the login data.
			frmSupportRequest = new DorteDor.SupportRequest.SupportRequest("manager-software", string.Empty, string.Empty, string.Empty, 0, 0, 0, string.Empty, "support@helpdesk.example;*", string.Empty, string.Empty,string.Empty, string.Empty, string.Empty);
			frmSupportRequest.ShowDialog(this);

		}


		private void btnServiceWindow_Click(object sender, System.EventArgs e)
		{
			DorteDor.ServiceWindow.ServiceWindowData ServiceWindowData;
			DorteDor.ServiceWindow.ServiceWindowLogin ServiceWindowLogin;
			DorteDor.ServiceWindow.ServiceWindowForm ServiceWindowForm;
			DorteDor.SupportRequest.SupportRequest frmSupportRequest;

			ServiceWindowData = new DorteDor.ServiceWindow.ServiceWindowData();
			// The same variable is passed by ref to the login dialog and later to
			// ServiceWindowForm. The checks below read whatever the login dialog left in it after
			// ShowDialog returns.
			ServiceWindowLogin = new DorteDor.ServiceWindow.ServiceWindowLogin(ref ServiceWindowData);
			ServiceWindowLogin.ShowDialog(this);

			// If either check fails, the click ends silently without opening any further window.
			if (ServiceWindowData.DatabaseDataComplete && ServiceWindowData.LoginDataApproved == true)
			{
				// Any SecurityLevel value not listed in this switch falls through and does
				// nothing.
				switch (ServiceWindowData.SecurityLevel)
				{
					case ServiceSecurityLevels.NoLevel:
						return;
					case ServiceSecurityLevels.ResetSaPassword:
					case ServiceSecurityLevels.SelectVisible:
					case ServiceSecurityLevels.SelectInvisible:
					case ServiceSecurityLevels.All:

						ServiceWindowForm = new DorteDor.ServiceWindow.ServiceWindowForm(ref ServiceWindowData);
						ServiceWindowForm.Icon = DorteDor.Properties.Resources.Icon;
						ServiceWindowForm.ShowDialog(this);
						return;
					case ServiceSecurityLevels.BackupFtpUpload:
						System.Windows.Forms.MessageBox.Show("Die FTP-Backup-Funktion wird nicht mehr gewartet.\nBitte die Support-Anfrage verwenden!");
						// The support request is prefilled with the database access file name, SQL
						// server and database name taken from the login data.
						frmSupportRequest = new DorteDor.SupportRequest.SupportRequest("manager-software", string.Empty, string.Empty, string.Empty, 0, 0, 0, string.Empty, "support@helpdesk.example;*", ServiceWindowData.DatabaseAccessFileName, ServiceWindowData.DatabaseSqlServer, ServiceWindowData.DatabaseSqlName, string.Empty, string.Empty);
						frmSupportRequest.ShowDialog(this);
						return;

				}
			}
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
			this.btnServiceWindow = new System.Windows.Forms.Button();
			this.btnSupportRequest = new System.Windows.Forms.Button();
			this.btnRemoteSupport = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnServiceWindow
			// 
			this.btnServiceWindow.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnServiceWindow.Location = new System.Drawing.Point(12, 12);
			this.btnServiceWindow.Name = "btnServiceWindow";
			this.btnServiceWindow.Size = new System.Drawing.Size(296, 76);
			this.btnServiceWindow.TabIndex = 0;
			this.btnServiceWindow.Text = "Servicefenster öffnen";
			this.btnServiceWindow.UseVisualStyleBackColor = false;
			this.btnServiceWindow.Click += new System.EventHandler(this.btnServiceWindow_Click);
			// 
			// btnSupportRequest
			// 
			this.btnSupportRequest.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnSupportRequest.Location = new System.Drawing.Point(12, 94);
			this.btnSupportRequest.Name = "btnSupportRequest";
			this.btnSupportRequest.Size = new System.Drawing.Size(296, 76);
			this.btnSupportRequest.TabIndex = 1;
			this.btnSupportRequest.Text = "Supportanfrage erstellen";
			this.btnSupportRequest.UseVisualStyleBackColor = false;
			this.btnSupportRequest.Click += new System.EventHandler(this.btnSupportRequest_Click);
			// 
			// btnRemoteSupport
			// 
			this.btnRemoteSupport.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnRemoteSupport.Location = new System.Drawing.Point(12, 176);
			this.btnRemoteSupport.Name = "btnRemoteSupport";
			this.btnRemoteSupport.Size = new System.Drawing.Size(296, 76);
			this.btnRemoteSupport.TabIndex = 2;
			this.btnRemoteSupport.Text = "Fernwartung starten";
			this.btnRemoteSupport.UseVisualStyleBackColor = false;
			this.btnRemoteSupport.Click += new System.EventHandler(this.btnRemoteSupport_Click);
			// 
			// frmStart
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(320, 266);
			this.Controls.Add(this.btnRemoteSupport);
			this.Controls.Add(this.btnSupportRequest);
			this.Controls.Add(this.btnServiceWindow);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "frmStart";
			this.Text = "Quaviro Servicecenter";
			this.Load += new System.EventHandler(this.frmStart_Load);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
