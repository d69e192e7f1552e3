using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Security.Cryptography;

namespace DorteDor.ServiceWindow
{
    public class ServiceWindowLogin : Form
	{
        private ServiceWindowData securityData;
        private int securityKeyCode;

        public ServiceWindowLogin(ref ServiceWindowData data)
        {
            this.Icon = DorteDor.Properties.Resources.Icon;
            this.securityData = data;
            this.InitializeComponent();
            this.setConstTextsToControls();
            this.setConstPositionOfControls();
            this.databaseSelectionVisibility(false);
            this.radioButtonChanged();
            this.beforeSecurityCheck();
        }

        #region Set controls

        private void setConstPositionOfControls()
        {
            ButtonRun.Left = 693;
            ButtonRun.Top = 40;

            ButtonExplorerAppData.Left = 693;
            ButtonExplorerAppData.Top = 67;

            ButtonExplorerProgramFiles.Left = 693;
            ButtonExplorerProgramFiles.Top = 94;

        }
        private void setConstTextsToControls()
        {
            RadioButtonAccess.Text = "Access Datenbank";
            RadioButtonSQL.Text = "SQL Server";

            RadioButtonTypeSqlQuery.Text = "SQL Abfrage";
            RadioButtonTypeAccessReset.Text = "sa-pw reset (Access)";

            LabelAccessFile.Text = "Datei";
            LabelServer.Text = "Server";
            LabelDatabaseName.Text = "Datenbank";
            LabelUser.Text = "Benutzer";
            LabelPassword.Text = "Passwort";

            TextAccessFile.Text = string.Empty;
            TextServer.Text = string.Empty;
            TextDatabaseName.Text = string.Empty;
            TextUser.Text = string.Empty;
            TextPassword.Text = string.Empty;
            TextSecurityCode.Text = string.Empty;

            ButtonStart.Text = "Start";
            ButtonCheckSecurityCode.Text = "Sicherheitscode überprüfen";

            ButtonSelectAccessFile.Text = "...";
            ButtonExplorerAppData.Text = "Explorer %AppData%"; ;
            ButtonExplorerProgramFiles.Text = "Explorer ProgramFiles"; ;
            ButtonRun.Text = "Kommandozeile"; ;
        }
        private void databaseSelectionVisibility(bool visible)
        {
            RadioButtonAccess.Visible = visible;
            RadioButtonSQL.Visible = visible;
            LabelAccessFile.Visible = visible;
            LabelServer.Visible = visible;
            LabelDatabaseName.Visible = visible;
            LabelUser.Visible = visible;
            LabelPassword.Visible = visible;
            TextAccessFile.Visible = visible;
            TextServer.Visible = visible;
            TextDatabaseName.Visible = visible;
            TextUser.Visible = visible;
            TextPassword.Visible = visible;
            RadioPanel.Visible = visible;
            RadioPanelAccess.Visible = visible;
            RadioPanelSQL.Visible = visible;
            ButtonStart.Visible = visible;
            ButtonSelectAccessFile.Visible = visible;
        }

        #endregion
        #region Login - Visibility settings

        private void afterSecurityCheck()
        {
            this.databaseSelectionVisibility(true);
            LabelHeader.Visible = false;
            TextSecurityCode.Visible = false;
            ButtonCheckSecurityCode.Visible = false;
            this.ButtonExplorerAppData.Visible = false;
            this.ButtonExplorerProgramFiles.Visible = false;
            this.ButtonRun.Visible = false;
            if (securityData.SecurityLevel == ServiceSecurityLevels.ResetSaPassword)
            {
                RadioButtonSQL.Enabled = false;
                TextServer.Enabled = false;
                TextDatabaseName.Enabled = false;
                TextUser.Enabled = false;
                TextPassword.Enabled = false;
            }
        }
        private void beforeSecurityCheck()
        {
            this.securityData.SecurityLevel = ServiceSecurityLevels.NoLevel;

            byte[] randomBytes = new byte[4];
            using (RNGCryptoServiceProvider random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(randomBytes);
            }
            double randomValue = BitConverter.ToUInt32(randomBytes, 0) / (double)uint.MaxValue;
            this.securityKeyCode = Convert.ToInt32(900.0 * randomValue + 100.0);
            LabelHeader.Text = @"Schlüssel: 2" + securityKeyCode.ToString().Trim();

            LabelHeader.Visible = true;
            TextSecurityCode.Visible = true;
            ButtonCheckSecurityCode.Visible = true;
            this.ButtonExplorerAppData.Visible = true;
            this.ButtonExplorerProgramFiles.Visible = true;
            this.ButtonRun.Visible = true;

            this.databaseSelectionVisibility(false);
            PanelDebug.Visible = false;
        }

        #endregion

        #region SecurityCheck

        private bool securityCheck()
        {
            string securityCodeString = string.Empty;
            int securityCodeInteger;

            if (!string.IsNullOrEmpty(TextSecurityCode.Text))
            {
                securityCodeString = TextSecurityCode.Text.Trim();

                TextSecurityCode.Text = string.Empty;

                if (securityCodeString.Length == 4 && int.TryParse(securityCodeString, out securityCodeInteger))
                {
                    this.securityData.SecurityLevel = ServiceSecurityLevels.NoLevel;
                    for (int i = 1; i <= 5; i++)
                    {
                        if ((((this.securityKeyCode + 719) * (30 + i)) % 9811) == securityCodeInteger)
                        {
                            this.securityData.SecurityLevel = (ServiceSecurityLevels)i;
                            break;
                        }
                    }
                    if (this.securityData.SecurityLevel != ServiceSecurityLevels.NoLevel)
                    {
                        //Guid ist für die Anzeige der Oberfläche wichtig. Da jetzt die Datenbankdaten abgefragt werden, wird erneut die Anzeige geladen.
                        this.securityData.CurrentStateGUID = Guid.NewGuid();
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion
        #region EventHandler

        private void ButtonCheckSecurityCode_Click(object sender, EventArgs e)
        {
            try
            {
                if (securityCheck())
                {
                    if (this.securityData.DatabaseDataComplete)
                    {
                        this.Dispose();
                    }
                    else
                    {
                        this.afterSecurityCheck();
                        //Guid ist für die Anzeige der Oberfläche wichtig. Da jetzt die Datenbankdaten abgefragt werden, wird erneut die Anzeige geladen.
                        this.securityData.CurrentStateGUID = Guid.NewGuid();
                    }
                }
                else
                {
                    this.beforeSecurityCheck();
                    throw new ApplicationException("Zugang zum Servicefenster verweigert!");
                }

            }
            catch (ApplicationException exception)
            {
                MessageBox.Show("Fehler: \n" + exception.Message);
                this.Dispose();
            }
        }

        private void ButtonSelectAccessFile_Click(object sender, EventArgs e)
        {
            this.OpenAccessFileDialog.FileName = string.Empty;
            if (this.OpenAccessFileDialog.ShowDialog() == DialogResult.OK)
            {
                TextAccessFile.Text = this.OpenAccessFileDialog.FileName;
            }
        }

        private void ButtonStart_Click(object sender, EventArgs e)
        {
            this.securityData.DatabaseAccessFileName = TextAccessFile.Text;
            this.securityData.DatabaseSqlName = TextDatabaseName.Text;
            this.securityData.DatabaseSqlServer = TextServer.Text;
            this.securityData.DatabaseSqlUser = TextUser.Text;
            this.securityData.DatabaseSqlPassword = TextPassword.Text;
            if (RadioButtonAccess.Checked)
            {
                securityData.DatabaseType = ServiceDatabaseType.Access;
            }
            else if (RadioButtonSQL.Checked)
            {
                securityData.DatabaseType = ServiceDatabaseType.SQL;
            }
            if (this.securityData.CheckDatabaseDataComplete())
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    this.Refresh();
                    DbConnection connection = null;
                    if (securityData.DatabaseType == ServiceDatabaseType.Access)
                    {
                        connection = new OleDbConnection(this.securityData.DatabaseConnectionString);
                    }
                    else if (securityData.DatabaseType == ServiceDatabaseType.SQL)
                    {
                        connection = new SqlConnection(this.securityData.DatabaseConnectionString);
                    }
                    connection.Open();
                    connection.Close();
                    Cursor.Current = Cursors.Default;

                    this.securityData.LoginDataApproved = true;
                    this.Dispose();
                }
                catch (Exception exception)
                {
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show("Fehler beim Login: \n" + exception.Message);
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
            else
            {
                MessageBox.Show("Fehler beim Login: Logindaten nicht vollständig");
            }
        }

        private void ButtonExplorerAppData_Click(object sender, EventArgs e)
        {
            Process.Start("explorer.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
        }

        private void ButtonExplorerProgramFiles_Click(object sender, EventArgs e)
        {
            Process.Start("explorer.exe", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
        }

        private void ButtonRun_Click(object sender, EventArgs e)
        {
            Process.Start("cmd.exe");
        }

        private void RadioButtonSQL_CheckedChanged(object sender, EventArgs e)
        {
            radioButtonChanged();
        }
        private void RadioButtonAccess_CheckedChanged(object sender, EventArgs e)
        {
            radioButtonChanged();
        }
        private void radioButtonChanged()
        {
            if (RadioButtonAccess.Checked)
            {
                TextServer.Enabled = false;
                TextDatabaseName.Enabled = false;
                TextUser.Enabled = false;
                TextPassword.Enabled = false;

                TextAccessFile.Enabled = true;
                ButtonSelectAccessFile.Enabled = true;
            }
            else if (RadioButtonSQL.Checked)
            {
                TextServer.Enabled = true;
                TextDatabaseName.Enabled = true;
                TextUser.Enabled = true;
                TextPassword.Enabled = true;

                TextAccessFile.Enabled = false;
                ButtonSelectAccessFile.Enabled = false;
            }
        }

        private void ServiceWindowLogin_Load(object sender, EventArgs e)
        {
            BackColor = Color.FromArgb(234, 234, 234);
            Text = "Service Fenster Login";
        }
        #endregion

        #region Windows Form Designer generated code

        private System.Windows.Forms.Label LabelPassword;
        private System.Windows.Forms.Label LabelUser;
        private System.Windows.Forms.TextBox TextUser;
        private System.Windows.Forms.TextBox TextPassword;
        private System.Windows.Forms.Button ButtonSelectAccessFile;
        private System.Windows.Forms.Label LabelDatabaseName;
        private System.Windows.Forms.Label LabelServer;
        private System.Windows.Forms.Label LabelAccessFile;
        private System.Windows.Forms.TextBox TextServer;
        private System.Windows.Forms.TextBox TextDatabaseName;
        private System.Windows.Forms.TextBox TextAccessFile;
        private System.Windows.Forms.Button ButtonStart;
        private System.Windows.Forms.RadioButton RadioButtonAccess;
        private System.Windows.Forms.RadioButton RadioButtonSQL;
        private System.Windows.Forms.Label LabelHeader;
        private System.Windows.Forms.Button ButtonCheckSecurityCode;
        private System.Windows.Forms.TextBox TextSecurityCode;
        private System.Windows.Forms.Panel RadioPanel;
        private System.Windows.Forms.Panel RadioPanelSQL;
        private System.Windows.Forms.Panel RadioPanelAccess;
        private System.Windows.Forms.OpenFileDialog OpenAccessFileDialog;
        private System.Windows.Forms.RadioButton RadioButtonTypeSqlQuery;
        private System.Windows.Forms.Panel PanelDebug;
        private System.Windows.Forms.RadioButton RadioButtonTypeAccessReset;
        private System.Windows.Forms.Button ButtonExplorerAppData;
        private System.Windows.Forms.Button ButtonExplorerProgramFiles;
        private System.Windows.Forms.Button ButtonRun;
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceWindowLogin));
			this.LabelPassword = new System.Windows.Forms.Label();
			this.LabelUser = new System.Windows.Forms.Label();
			this.TextUser = new System.Windows.Forms.TextBox();
			this.TextPassword = new System.Windows.Forms.TextBox();
			this.ButtonSelectAccessFile = new System.Windows.Forms.Button();
			this.LabelDatabaseName = new System.Windows.Forms.Label();
			this.LabelServer = new System.Windows.Forms.Label();
			this.LabelAccessFile = new System.Windows.Forms.Label();
			this.TextServer = new System.Windows.Forms.TextBox();
			this.TextDatabaseName = new System.Windows.Forms.TextBox();
			this.TextAccessFile = new System.Windows.Forms.TextBox();
			this.ButtonStart = new System.Windows.Forms.Button();
			this.RadioButtonAccess = new System.Windows.Forms.RadioButton();
			this.RadioButtonSQL = new System.Windows.Forms.RadioButton();
			this.LabelHeader = new System.Windows.Forms.Label();
			this.ButtonCheckSecurityCode = new System.Windows.Forms.Button();
			this.TextSecurityCode = new System.Windows.Forms.TextBox();
			this.RadioPanel = new System.Windows.Forms.Panel();
			this.RadioPanelSQL = new System.Windows.Forms.Panel();
			this.RadioPanelAccess = new System.Windows.Forms.Panel();
			this.OpenAccessFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.RadioButtonTypeSqlQuery = new System.Windows.Forms.RadioButton();
			this.PanelDebug = new System.Windows.Forms.Panel();
			this.RadioButtonTypeAccessReset = new System.Windows.Forms.RadioButton();
			this.ButtonExplorerAppData = new System.Windows.Forms.Button();
			this.ButtonExplorerProgramFiles = new System.Windows.Forms.Button();
			this.ButtonRun = new System.Windows.Forms.Button();
			this.RadioPanel.SuspendLayout();
			this.PanelDebug.SuspendLayout();
			this.SuspendLayout();
			// 
			// LabelPassword
			// 
			this.LabelPassword.AutoSize = true;
			this.LabelPassword.Location = new System.Drawing.Point(498, 123);
			this.LabelPassword.Name = "LabelPassword";
			this.LabelPassword.Size = new System.Drawing.Size(79, 13);
			this.LabelPassword.TabIndex = 15;
			this.LabelPassword.Text = "LabelPassword";
			// 
			// LabelUser
			// 
			this.LabelUser.AutoSize = true;
			this.LabelUser.Location = new System.Drawing.Point(166, 123);
			this.LabelUser.Name = "LabelUser";
			this.LabelUser.Size = new System.Drawing.Size(55, 13);
			this.LabelUser.TabIndex = 13;
			this.LabelUser.Text = "LabelUser";
			// 
			// TextUser
			// 
			this.TextUser.Location = new System.Drawing.Point(217, 117);
			this.TextUser.Name = "TextUser";
			this.TextUser.Size = new System.Drawing.Size(266, 20);
			this.TextUser.TabIndex = 14;
			this.TextUser.Text = "TextUser";
			// 
			// TextPassword
			// 
			this.TextPassword.Location = new System.Drawing.Point(559, 117);
			this.TextPassword.Name = "TextPassword";
			this.TextPassword.PasswordChar = '*';
			this.TextPassword.Size = new System.Drawing.Size(251, 20);
			this.TextPassword.TabIndex = 16;
			this.TextPassword.Text = "TextPassword";
			// 
			// ButtonSelectAccessFile
			// 
			this.ButtonSelectAccessFile.Location = new System.Drawing.Point(811, 45);
			this.ButtonSelectAccessFile.Name = "ButtonSelectAccessFile";
			this.ButtonSelectAccessFile.Size = new System.Drawing.Size(40, 20);
			this.ButtonSelectAccessFile.TabIndex = 7;
			this.ButtonSelectAccessFile.Text = "ButtonSelectAccessFile";
			this.ButtonSelectAccessFile.UseVisualStyleBackColor = false;
			this.ButtonSelectAccessFile.Click += new System.EventHandler(ButtonSelectAccessFile_Click);
			// 
			// LabelDatabaseName
			// 
			this.LabelDatabaseName.AutoSize = true;
			this.LabelDatabaseName.Location = new System.Drawing.Point(498, 96);
			this.LabelDatabaseName.Name = "LabelDatabaseName";
			this.LabelDatabaseName.Size = new System.Drawing.Size(107, 13);
			this.LabelDatabaseName.TabIndex = 11;
			this.LabelDatabaseName.Text = "LabelDatabaseName";
			// 
			// LabelServer
			// 
			this.LabelServer.AutoSize = true;
			this.LabelServer.Location = new System.Drawing.Point(166, 96);
			this.LabelServer.Name = "LabelServer";
			this.LabelServer.Size = new System.Drawing.Size(64, 13);
			this.LabelServer.TabIndex = 9;
			this.LabelServer.Text = "LabelServer";
			// 
			// LabelAccessFile
			// 
			this.LabelAccessFile.AutoSize = true;
			this.LabelAccessFile.Location = new System.Drawing.Point(166, 51);
			this.LabelAccessFile.Name = "LabelAccessFile";
			this.LabelAccessFile.Size = new System.Drawing.Size(84, 13);
			this.LabelAccessFile.TabIndex = 5;
			this.LabelAccessFile.Text = "LabelAccessFile";
			// 
			// TextServer
			// 
			this.TextServer.Location = new System.Drawing.Point(217, 90);
			this.TextServer.Name = "TextServer";
			this.TextServer.Size = new System.Drawing.Size(266, 20);
			this.TextServer.TabIndex = 10;
			this.TextServer.Text = "TextServer";
			// 
			// TextDatabaseName
			// 
			this.TextDatabaseName.Location = new System.Drawing.Point(559, 90);
			this.TextDatabaseName.Name = "TextDatabaseName";
			this.TextDatabaseName.Size = new System.Drawing.Size(251, 20);
			this.TextDatabaseName.TabIndex = 12;
			this.TextDatabaseName.Text = "TextDatabaseName";
			// 
			// TextAccessFile
			// 
			this.TextAccessFile.Location = new System.Drawing.Point(217, 45);
			this.TextAccessFile.Name = "TextAccessFile";
			this.TextAccessFile.Size = new System.Drawing.Size(593, 20);
			this.TextAccessFile.TabIndex = 6;
			this.TextAccessFile.Text = "TextAccessFile";
			// 
			// ButtonStart
			// 
			this.ButtonStart.Location = new System.Drawing.Point(693, 162);
			this.ButtonStart.Name = "ButtonStart";
			this.ButtonStart.Size = new System.Drawing.Size(171, 23);
			this.ButtonStart.TabIndex = 17;
			this.ButtonStart.Text = "ButtonStart";
			this.ButtonStart.UseVisualStyleBackColor = false;
			this.ButtonStart.Click += new System.EventHandler(ButtonStart_Click);
			// 
			// RadioButtonAccess
			// 
			this.RadioButtonAccess.AutoSize = true;
			this.RadioButtonAccess.Checked = true;
			this.RadioButtonAccess.Location = new System.Drawing.Point(16, 46);
			this.RadioButtonAccess.Name = "RadioButtonAccess";
			this.RadioButtonAccess.Size = new System.Drawing.Size(119, 17);
			this.RadioButtonAccess.TabIndex = 4;
			this.RadioButtonAccess.TabStop = true;
			this.RadioButtonAccess.Text = "RadioButtonAccess";
			this.RadioButtonAccess.UseVisualStyleBackColor = false;
			this.RadioButtonAccess.CheckedChanged += new System.EventHandler(RadioButtonAccess_CheckedChanged);
			// 
			// RadioButtonSQL
			// 
			this.RadioButtonSQL.AutoSize = true;
			this.RadioButtonSQL.Location = new System.Drawing.Point(16, 91);
			this.RadioButtonSQL.Name = "RadioButtonSQL";
			this.RadioButtonSQL.Size = new System.Drawing.Size(105, 17);
			this.RadioButtonSQL.TabIndex = 8;
			this.RadioButtonSQL.Text = "RadioButtonSQL";
			this.RadioButtonSQL.UseVisualStyleBackColor = false;
			this.RadioButtonSQL.CheckedChanged += new System.EventHandler(RadioButtonSQL_CheckedChanged);
			// 
			// LabelHeader
			// 
			this.LabelHeader.AutoSize = true;
			this.LabelHeader.Location = new System.Drawing.Point(6, 9);
			this.LabelHeader.Name = "LabelHeader";
			this.LabelHeader.Size = new System.Drawing.Size(68, 13);
			this.LabelHeader.TabIndex = 1;
			this.LabelHeader.Text = "LabelHeader";
			// 
			// ButtonCheckSecurityCode
			// 
			this.ButtonCheckSecurityCode.Location = new System.Drawing.Point(693, 4);
			this.ButtonCheckSecurityCode.Name = "ButtonCheckSecurityCode";
			this.ButtonCheckSecurityCode.Size = new System.Drawing.Size(171, 23);
			this.ButtonCheckSecurityCode.TabIndex = 3;
			this.ButtonCheckSecurityCode.TabStop = false;
			this.ButtonCheckSecurityCode.Text = "ButtonCheckSecurityCode";
			this.ButtonCheckSecurityCode.UseVisualStyleBackColor = false;
			this.ButtonCheckSecurityCode.Click += new System.EventHandler(ButtonCheckSecurityCode_Click);
			// 
			// TextSecurityCode
			// 
			this.TextSecurityCode.Location = new System.Drawing.Point(587, 7);
			this.TextSecurityCode.Name = "TextSecurityCode";
			this.TextSecurityCode.Size = new System.Drawing.Size(100, 20);
			this.TextSecurityCode.TabIndex = 2;
			this.TextSecurityCode.TabStop = false;
			this.TextSecurityCode.Text = "TextSecurityCode";
			// 
			// RadioPanel
			// 
			this.RadioPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.RadioPanel.Controls.Add(this.RadioPanelSQL);
			this.RadioPanel.Controls.Add(this.RadioPanelAccess);
			this.RadioPanel.Location = new System.Drawing.Point(5, 33);
			this.RadioPanel.Name = "RadioPanel";
			this.RadioPanel.Size = new System.Drawing.Size(859, 124);
			this.RadioPanel.TabIndex = 42;
			// 
			// RadioPanelSQL
			// 
			this.RadioPanelSQL.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.RadioPanelSQL.Location = new System.Drawing.Point(3, 48);
			this.RadioPanelSQL.Name = "RadioPanelSQL";
			this.RadioPanelSQL.Size = new System.Drawing.Size(850, 69);
			this.RadioPanelSQL.TabIndex = 25;
			// 
			// RadioPanelAccess
			// 
			this.RadioPanelAccess.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.RadioPanelAccess.Location = new System.Drawing.Point(3, 4);
			this.RadioPanelAccess.Name = "RadioPanelAccess";
			this.RadioPanelAccess.Size = new System.Drawing.Size(850, 38);
			this.RadioPanelAccess.TabIndex = 25;
			// 
			// OpenAccessFileDialog
			// 
			this.OpenAccessFileDialog.FileName = "OpenAccessFileDialog";
			this.OpenAccessFileDialog.Filter = resources.GetString("OpenAccessFileDialog.Filter");
			// 
			// RadioButtonTypeSqlQuery
			// 
			this.RadioButtonTypeSqlQuery.AutoSize = true;
			this.RadioButtonTypeSqlQuery.Checked = true;
			this.RadioButtonTypeSqlQuery.Location = new System.Drawing.Point(11, 3);
			this.RadioButtonTypeSqlQuery.Name = "RadioButtonTypeSqlQuery";
			this.RadioButtonTypeSqlQuery.Size = new System.Drawing.Size(151, 17);
			this.RadioButtonTypeSqlQuery.TabIndex = 43;
			this.RadioButtonTypeSqlQuery.TabStop = true;
			this.RadioButtonTypeSqlQuery.Text = "RadioButtonTypeSqlQuery";
			this.RadioButtonTypeSqlQuery.UseVisualStyleBackColor = false;
			// 
			// PanelDebug
			// 
			this.PanelDebug.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.PanelDebug.Controls.Add(this.RadioButtonTypeAccessReset);
			this.PanelDebug.Controls.Add(this.RadioButtonTypeSqlQuery);
			this.PanelDebug.Location = new System.Drawing.Point(5, 162);
			this.PanelDebug.Name = "PanelDebug";
			this.PanelDebug.Size = new System.Drawing.Size(352, 26);
			this.PanelDebug.TabIndex = 45;
			// 
			// RadioButtonTypeAccessReset
			// 
			this.RadioButtonTypeAccessReset.AutoSize = true;
			this.RadioButtonTypeAccessReset.Location = new System.Drawing.Point(168, 2);
			this.RadioButtonTypeAccessReset.Name = "RadioButtonTypeAccessReset";
			this.RadioButtonTypeAccessReset.Size = new System.Drawing.Size(171, 17);
			this.RadioButtonTypeAccessReset.TabIndex = 45;
			this.RadioButtonTypeAccessReset.Text = "RadioButtonTypeAccessReset";
			this.RadioButtonTypeAccessReset.UseVisualStyleBackColor = false;
			// 
			// ButtonExplorerAppData
			// 
			this.ButtonExplorerAppData.Location = new System.Drawing.Point(232, 4);
			this.ButtonExplorerAppData.Name = "ButtonExplorerAppData";
			this.ButtonExplorerAppData.Size = new System.Drawing.Size(171, 23);
			this.ButtonExplorerAppData.TabIndex = 46;
			this.ButtonExplorerAppData.Text = "ButtonExplorerAppData";
			this.ButtonExplorerAppData.UseVisualStyleBackColor = false;
			this.ButtonExplorerAppData.Click += new System.EventHandler(ButtonExplorerAppData_Click);
			// 
			// ButtonExplorerProgramFiles
			// 
			this.ButtonExplorerProgramFiles.Location = new System.Drawing.Point(247, 4);
			this.ButtonExplorerProgramFiles.Name = "ButtonExplorerProgramFiles";
			this.ButtonExplorerProgramFiles.Size = new System.Drawing.Size(171, 23);
			this.ButtonExplorerProgramFiles.TabIndex = 47;
			this.ButtonExplorerProgramFiles.Text = "ButtonExplorerProgramFiles";
			this.ButtonExplorerProgramFiles.UseVisualStyleBackColor = false;
			this.ButtonExplorerProgramFiles.Click += new System.EventHandler(ButtonExplorerProgramFiles_Click);
			// 
			// ButtonRun
			// 
			this.ButtonRun.Location = new System.Drawing.Point(263, 4);
			this.ButtonRun.Name = "ButtonRun";
			this.ButtonRun.Size = new System.Drawing.Size(171, 23);
			this.ButtonRun.TabIndex = 48;
			this.ButtonRun.Text = "ButtonRun";
			this.ButtonRun.UseVisualStyleBackColor = false;
			this.ButtonRun.Click += new System.EventHandler(ButtonRun_Click);
			// 
			// ServiceWindowLogin
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(869, 191);
			this.Controls.Add(this.ButtonRun);
			this.Controls.Add(this.ButtonExplorerProgramFiles);
			this.Controls.Add(this.ButtonExplorerAppData);
			this.Controls.Add(this.LabelPassword);
			this.Controls.Add(this.LabelUser);
			this.Controls.Add(this.TextUser);
			this.Controls.Add(this.TextPassword);
			this.Controls.Add(this.ButtonSelectAccessFile);
			this.Controls.Add(this.LabelDatabaseName);
			this.Controls.Add(this.LabelServer);
			this.Controls.Add(this.LabelAccessFile);
			this.Controls.Add(this.TextServer);
			this.Controls.Add(this.TextDatabaseName);
			this.Controls.Add(this.TextAccessFile);
			this.Controls.Add(this.ButtonStart);
			this.Controls.Add(this.RadioButtonAccess);
			this.Controls.Add(this.RadioButtonSQL);
			this.Controls.Add(this.LabelHeader);
			this.Controls.Add(this.ButtonCheckSecurityCode);
			this.Controls.Add(this.TextSecurityCode);
			this.Controls.Add(this.RadioPanel);
			this.Controls.Add(this.PanelDebug);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "ServiceWindowLogin";
			this.Text = "ServiceWindowLogin";
			this.Load += new System.EventHandler(ServiceWindowLogin_Load);
			this.RadioPanel.ResumeLayout(false);
			this.PanelDebug.ResumeLayout(false);
			this.PanelDebug.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
