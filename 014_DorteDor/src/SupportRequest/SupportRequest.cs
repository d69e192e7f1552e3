using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DorteDor.ServiceWindow;
using DorteDor.SupportRequest.Anonymize;

namespace DorteDor.SupportRequest
{
    /// <summary>
    /// Supportanfrage: Beschreibung, auf Wunsch eine anonymisierte Kopie der Datenbank (Access-Datei oder
    /// SQL-Server-Sicherung) und weitere Dateien werden gezippt, in Paketen an den Support-Upload-Dienst
    /// übertragen und mit einer abschließenden Nachricht an die Empfänger gemeldet.
    /// </summary>
    public class SupportRequest : Form
    {
        private const int PaketGroesse = 524288;

        private string vendor;
        private string programName;
        private string programVersion;
        private int programmId;
        private int mandant;
        private int jahr;
        private string attachments;
        private string recipients;

        public SupportRequest(string vendor, string customerKey, string programName, string programVersion, int programmId, int mandant, int jahr, string attachments, string recipients, string accessDatabaseFile, string sqlServer, string sqlDatabase, string sqlUser, string sqlPassword)
        {
            this.vendor = vendor;
            this.programName = programName;
            this.programVersion = programVersion;
            this.programmId = programmId;
            this.mandant = mandant;
            this.jahr = jahr;
            this.attachments = attachments;
            this.recipients = recipients;

            InitializeComponent();

            this.Icon = DorteDor.Properties.Resources.Icon;
            TextCustomerKey.Text = string.IsNullOrEmpty(customerKey) ? GetCustomerKey(vendor) : customerKey;
            TextAccessFile.Text = accessDatabaseFile;
            TextServer.Text = sqlServer;
            TextDatabaseName.Text = sqlDatabase;
            TextUser.Text = sqlUser;
            TextPassword.Text = sqlPassword;
            CheckDatabase.Checked = !string.IsNullOrEmpty(accessDatabaseFile) || !string.IsNullOrEmpty(sqlDatabase);
        }

        /// <summary>
        /// Kundennummer des Herstellers aus der Registry (leer, wenn keine hinterlegt ist).
        /// </summary>
        public static string GetCustomerKey(string vendor)
        {
            return DorteDor.RemoteSupport.RemoteSupport.getCustomerKey(vendor);
        }

        #region Supportanfrage senden

        private void ButtonSend_Click(object sender, EventArgs e)
        {
            if (TextCustomerKey.Text.Trim().Length == 0 || TextSubject.Text.Trim().Length == 0)
            {
                setInfo("Bitte Kundennummer und Betreff angeben.", true);
                return;
            }

            ButtonSend.Enabled = false;
            Cursor.Current = Cursors.WaitCursor;
            string workFolder = Path.Combine(Path.GetTempPath(), "SupportRequest_" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(workFolder);
                string result = sendSupportRequest(workFolder);
                if (result == "OK")
                {
                    setInfo("Die Supportanfrage wurde erfolgreich übermittelt.", false);
                }
                else
                {
                    setInfo("Die Supportanfrage konnte nicht übermittelt werden:\r\n" + result, true);
                }
            }
            catch (Exception ex)
            {
                setInfo("Die Supportanfrage konnte nicht übermittelt werden:\r\n" + ex.Message, true);
            }
            finally
            {
                try { Directory.Delete(workFolder, true); } catch { }
                Cursor.Current = Cursors.Default;
                ButtonSend.Enabled = true;
            }
        }

        /// <summary>
        /// Erstellt Zip-Datei, überträgt sie und sendet die Nachricht; liefert "OK" oder die Fehlermeldung.
        /// </summary>
        private string sendSupportRequest(string workFolder)
        {
            string customerKey = TextCustomerKey.Text.Trim();
            string supportID = "Supportanfrage " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
            List<string> files = new List<string>();

            if (CheckDatabase.Checked)
            {
                if (TextAccessFile.Text.Length > 0)
                {
                    setInfo("Die Datenbank wird kopiert und anonymisiert.", false);
                    files.Add(copyAccessDatabase(TextAccessFile.Text, workFolder));
                }
                else if (TextServer.Text.Length > 0 && TextDatabaseName.Text.Length > 0)
                {
                    setInfo("Die Datenbank wird gesichert und anonymisiert.", false);
                    files.Add(copySqlDatabase(workFolder));
                }
            }
            if (!string.IsNullOrEmpty(attachments))
            {
                foreach (string file in attachments.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (File.Exists(file)) { files.Add(file); }
                }
            }

            string mailText = "Kundennummer: " + customerKey + "\r\n" +
                              "Programm: " + programName + " " + programVersion + " (" + programmId.ToString() + ")\r\n" +
                              "Mandant: " + mandant.ToString() + ", Jahr: " + jahr.ToString() + "\r\n\r\n" +
                              TextDescription.Text;

            using (SMSUploadService.SMSUpload ws = new SMSUploadService.SMSUpload())
            {
                if (files.Count > 0)
                {
                    string zipFileName = customerKey + " - " + supportID + ".zip";
                    string zipFile = Path.Combine(workFolder, zipFileName);
                    setInfo("Die Dateien werden komprimiert.", false);
                    using (RALBETO.Common.Compression.Zip.ZipFile zip = new RALBETO.Common.Compression.Zip.ZipFile())
                    {
                        foreach (string file in files)
                        {
                            zip.AddFile(file, String.Empty);
                        }
                        zip.Save(zipFile);
                    }

                    string result = uploadFile(ws, zipFile, customerKey, supportID);
                    if (result != "OK") { return result; }
                    mailText += "\r\n\r\nAnhang: " + zipFileName;
                }

                setInfo("Die Nachricht zur Supportanfrage wird gesendet.", false);
                return ws.SendMailAfterSupportRequest(customerKey, vendor, supportID, mailText, "Supportanfrage " + customerKey + ": " + TextSubject.Text.Trim(), recipients, new string[0]);
            }
        }

        /// <summary>
        /// Überträgt die Datei in Paketen und lässt sie am Server zusammenfügen.
        /// </summary>
        private string uploadFile(SMSUploadService.SMSUpload ws, string file, string customerKey, string supportID)
        {
            int paketNr = 0;
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                ProgressUpload.Maximum = (int)Math.Max(1, stream.Length / 1024);
                byte[] buffer = new byte[PaketGroesse];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] paket = new byte[read];
                    Array.Copy(buffer, paket, read);
                    paketNr += 1;
                    string result = ws.AddSupportRequestPackage(paket, vendor, customerKey, supportID, paketNr);
                    if (result != "OK") { return result; }
                    ProgressUpload.Value = (int)Math.Min(ProgressUpload.Maximum, stream.Position / 1024);
                    setInfo("Upload: " + (stream.Position / 1024).ToString() + " von " + (stream.Length / 1024).ToString() + " KB", false);
                }
            }
            return ws.FinishSupportRequestPackage(vendor, customerKey, supportID, Path.GetFileName(file), paketNr);
        }

        #endregion

        #region Datenbank kopieren und anonymisieren

        /// <summary>
        /// Kopiert die Access-Datenbank, anonymisiert die Kopie und komprimiert sie.
        /// </summary>
        private string copyAccessDatabase(string databaseFile, string workFolder)
        {
            string copy = Path.Combine(workFolder, Path.GetFileName(databaseFile));
            File.Copy(databaseFile, copy);
            getAnonymizer()?.AnonymizeDatabaseFiles(programmId, new List<string> { copy });
            DorteDor.Database.DatabaseOperations.CompactAndRepairDatabase(copy, "<ACCESS_DATABASE_PASSWORD>");
            File.Delete(copy + ".bak");
            return copy;
        }

        /// <summary>
        /// Stellt eine Sicherung der SQL-Datenbank als Kopie am Server wieder her, anonymisiert die Kopie,
        /// sichert sie in eine Datei und löscht die Kopie wieder. Liefert die Sicherungsdatei der Kopie.
        /// </summary>
        private string copySqlDatabase(string workFolder)
        {
            string database = TextDatabaseName.Text;
            string copyName = database + "_Support";
            string backupFile = Path.Combine(workFolder, database + "_Original.bak");
            string copyBackupFile = Path.Combine(workFolder, copyName + ".bak");

            ServiceWindowData data = new ServiceWindowData();
            data.DatabaseType = ServiceDatabaseType.SQL;
            data.DatabaseSqlServer = TextServer.Text;
            data.DatabaseSqlName = "master";
            data.DatabaseSqlUser = TextUser.Text;
            data.DatabaseSqlPassword = TextPassword.Text;
            data.CreateConnectionString();

            using (SqlConnection connection = new SqlConnection(data.DatabaseConnectionString))
            {
                connection.Open();
                backupDatabase(connection, database, backupFile);

                DataTable fileList = new DataTable();
                SqlCommand fileListCommand = new SqlCommand("RESTORE FILELISTONLY FROM DISK = @file", connection);
                fileListCommand.Parameters.AddWithValue("@file", backupFile);
                new SqlDataAdapter(fileListCommand).Fill(fileList);

                SqlCommand restoreCommand = new SqlCommand("RESTORE DATABASE @copy FROM DISK = @file WITH REPLACE", connection);
                restoreCommand.Parameters.AddWithValue("@copy", copyName);
                restoreCommand.Parameters.AddWithValue("@file", backupFile);
                for (int i = 0; i < fileList.Rows.Count; i++)
                {
                    string physicalName = fileList.Rows[i]["PhysicalName"].ToString();
                    restoreCommand.CommandText += ", MOVE @logical" + i + " TO @physical" + i;
                    restoreCommand.Parameters.AddWithValue("@logical" + i, fileList.Rows[i]["LogicalName"].ToString());
                    restoreCommand.Parameters.AddWithValue("@physical" + i, Path.Combine(Path.GetDirectoryName(physicalName), copyName + "_" + i + Path.GetExtension(physicalName)));
                }
                restoreCommand.ExecuteNonQuery();
                File.Delete(backupFile);

                try
                {
                    getAnonymizer()?.AnonymizeSqlDatabase(programmId, TextServer.Text, copyName, TextUser.Text, TextPassword.Text);
                    backupDatabase(connection, copyName, copyBackupFile);
                }
                finally
                {
                    SqlConnection.ClearAllPools();
                    new SqlCommand("DROP DATABASE [" + copyName.Replace("]", "]]") + "]", connection).ExecuteNonQuery();
                }
            }
            return copyBackupFile;
        }

        private void backupDatabase(SqlConnection connection, string database, string file)
        {
            SqlCommand command = new SqlCommand("BACKUP DATABASE @database TO DISK = @file WITH COPY_ONLY, INIT", connection);
            command.Parameters.AddWithValue("@database", database);
            command.Parameters.AddWithValue("@file", file);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Die Anonymisierung des Produkts (null, wenn es keine gibt).
        /// </summary>
        private cAnonymizeBase getAnonymizer()
        {
            if (!AnonymizeFunctions.HasAnonymize(programmId)) { return null; }
            return (cAnonymizeBase)Activator.CreateInstance(AnonymizeFunctions.AnonymizeClasses[programmId]);
        }

        #endregion

        private void setInfo(string text, bool error)
        {
            LabelInfo.ForeColor = error ? Color.Red : Color.Black;
            LabelInfo.Text = text;
            Application.DoEvents();
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #region Windows Form Designer generated code

        private System.Windows.Forms.Label LabelCustomerKey;
        private System.Windows.Forms.TextBox TextCustomerKey;
        private System.Windows.Forms.Label LabelSubject;
        private System.Windows.Forms.TextBox TextSubject;
        private System.Windows.Forms.TextBox TextDescription;
        private System.Windows.Forms.CheckBox CheckDatabase;
        private System.Windows.Forms.Label LabelAccessFile;
        private System.Windows.Forms.TextBox TextAccessFile;
        private System.Windows.Forms.Label LabelServer;
        private System.Windows.Forms.TextBox TextServer;
        private System.Windows.Forms.Label LabelDatabaseName;
        private System.Windows.Forms.TextBox TextDatabaseName;
        private System.Windows.Forms.Label LabelUser;
        private System.Windows.Forms.TextBox TextUser;
        private System.Windows.Forms.Label LabelPassword;
        private System.Windows.Forms.TextBox TextPassword;
        private System.Windows.Forms.ProgressBar ProgressUpload;
        private System.Windows.Forms.Label LabelInfo;
        private System.Windows.Forms.Button ButtonSend;
        private System.Windows.Forms.Button ButtonCancel;

        private void InitializeComponent()
        {
            this.LabelCustomerKey = new System.Windows.Forms.Label();
            this.TextCustomerKey = new System.Windows.Forms.TextBox();
            this.LabelSubject = new System.Windows.Forms.Label();
            this.TextSubject = new System.Windows.Forms.TextBox();
            this.TextDescription = new System.Windows.Forms.TextBox();
            this.CheckDatabase = new System.Windows.Forms.CheckBox();
            this.LabelAccessFile = new System.Windows.Forms.Label();
            this.TextAccessFile = new System.Windows.Forms.TextBox();
            this.LabelServer = new System.Windows.Forms.Label();
            this.TextServer = new System.Windows.Forms.TextBox();
            this.LabelDatabaseName = new System.Windows.Forms.Label();
            this.TextDatabaseName = new System.Windows.Forms.TextBox();
            this.LabelUser = new System.Windows.Forms.Label();
            this.TextUser = new System.Windows.Forms.TextBox();
            this.LabelPassword = new System.Windows.Forms.Label();
            this.TextPassword = new System.Windows.Forms.TextBox();
            this.ProgressUpload = new System.Windows.Forms.ProgressBar();
            this.LabelInfo = new System.Windows.Forms.Label();
            this.ButtonSend = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // LabelCustomerKey
            // 
            this.LabelCustomerKey.AutoSize = true;
            this.LabelCustomerKey.Location = new System.Drawing.Point(12, 15);
            this.LabelCustomerKey.Name = "LabelCustomerKey";
            this.LabelCustomerKey.Text = "Kundennummer";
            // 
            // TextCustomerKey
            // 
            this.TextCustomerKey.Location = new System.Drawing.Point(110, 12);
            this.TextCustomerKey.Name = "TextCustomerKey";
            this.TextCustomerKey.Size = new System.Drawing.Size(200, 20);
            this.TextCustomerKey.TabIndex = 0;
            // 
            // LabelSubject
            // 
            this.LabelSubject.AutoSize = true;
            this.LabelSubject.Location = new System.Drawing.Point(12, 41);
            this.LabelSubject.Name = "LabelSubject";
            this.LabelSubject.Text = "Betreff";
            // 
            // TextSubject
            // 
            this.TextSubject.Location = new System.Drawing.Point(110, 38);
            this.TextSubject.Name = "TextSubject";
            this.TextSubject.Size = new System.Drawing.Size(450, 20);
            this.TextSubject.TabIndex = 1;
            // 
            // TextDescription
            // 
            this.TextDescription.Location = new System.Drawing.Point(12, 64);
            this.TextDescription.Multiline = true;
            this.TextDescription.Name = "TextDescription";
            this.TextDescription.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.TextDescription.Size = new System.Drawing.Size(548, 120);
            this.TextDescription.TabIndex = 2;
            // 
            // CheckDatabase
            // 
            this.CheckDatabase.AutoSize = true;
            this.CheckDatabase.Location = new System.Drawing.Point(12, 192);
            this.CheckDatabase.Name = "CheckDatabase";
            this.CheckDatabase.TabIndex = 3;
            this.CheckDatabase.Text = "Anonymisierte Kopie der Datenbank mitsenden";
            // 
            // LabelAccessFile
            // 
            this.LabelAccessFile.AutoSize = true;
            this.LabelAccessFile.Location = new System.Drawing.Point(12, 221);
            this.LabelAccessFile.Name = "LabelAccessFile";
            this.LabelAccessFile.Text = "Datei";
            // 
            // TextAccessFile
            // 
            this.TextAccessFile.Location = new System.Drawing.Point(110, 218);
            this.TextAccessFile.Name = "TextAccessFile";
            this.TextAccessFile.Size = new System.Drawing.Size(450, 20);
            this.TextAccessFile.TabIndex = 4;
            // 
            // LabelServer
            // 
            this.LabelServer.AutoSize = true;
            this.LabelServer.Location = new System.Drawing.Point(12, 247);
            this.LabelServer.Name = "LabelServer";
            this.LabelServer.Text = "Server";
            // 
            // TextServer
            // 
            this.TextServer.Location = new System.Drawing.Point(110, 244);
            this.TextServer.Name = "TextServer";
            this.TextServer.Size = new System.Drawing.Size(170, 20);
            this.TextServer.TabIndex = 5;
            // 
            // LabelDatabaseName
            // 
            this.LabelDatabaseName.AutoSize = true;
            this.LabelDatabaseName.Location = new System.Drawing.Point(290, 247);
            this.LabelDatabaseName.Name = "LabelDatabaseName";
            this.LabelDatabaseName.Text = "Datenbank";
            // 
            // TextDatabaseName
            // 
            this.TextDatabaseName.Location = new System.Drawing.Point(380, 244);
            this.TextDatabaseName.Name = "TextDatabaseName";
            this.TextDatabaseName.Size = new System.Drawing.Size(180, 20);
            this.TextDatabaseName.TabIndex = 6;
            // 
            // LabelUser
            // 
            this.LabelUser.AutoSize = true;
            this.LabelUser.Location = new System.Drawing.Point(12, 273);
            this.LabelUser.Name = "LabelUser";
            this.LabelUser.Text = "Benutzer";
            // 
            // TextUser
            // 
            this.TextUser.Location = new System.Drawing.Point(110, 270);
            this.TextUser.Name = "TextUser";
            this.TextUser.Size = new System.Drawing.Size(170, 20);
            this.TextUser.TabIndex = 7;
            // 
            // LabelPassword
            // 
            this.LabelPassword.AutoSize = true;
            this.LabelPassword.Location = new System.Drawing.Point(290, 273);
            this.LabelPassword.Name = "LabelPassword";
            this.LabelPassword.Text = "Passwort";
            // 
            // TextPassword
            // 
            this.TextPassword.Location = new System.Drawing.Point(380, 270);
            this.TextPassword.Name = "TextPassword";
            this.TextPassword.PasswordChar = '*';
            this.TextPassword.Size = new System.Drawing.Size(180, 20);
            this.TextPassword.TabIndex = 8;
            // 
            // ProgressUpload
            // 
            this.ProgressUpload.Location = new System.Drawing.Point(12, 300);
            this.ProgressUpload.Name = "ProgressUpload";
            this.ProgressUpload.Size = new System.Drawing.Size(548, 16);
            // 
            // LabelInfo
            // 
            this.LabelInfo.Location = new System.Drawing.Point(12, 322);
            this.LabelInfo.Name = "LabelInfo";
            this.LabelInfo.Size = new System.Drawing.Size(548, 40);
            // 
            // ButtonSend
            // 
            this.ButtonSend.Location = new System.Drawing.Point(300, 368);
            this.ButtonSend.Name = "ButtonSend";
            this.ButtonSend.Size = new System.Drawing.Size(126, 26);
            this.ButtonSend.TabIndex = 9;
            this.ButtonSend.Text = "Senden";
            this.ButtonSend.Click += new System.EventHandler(this.ButtonSend_Click);
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Location = new System.Drawing.Point(434, 368);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(126, 26);
            this.ButtonCancel.TabIndex = 10;
            this.ButtonCancel.Text = "Schließen";
            this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // SupportRequest
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(572, 404);
            this.Controls.Add(this.LabelCustomerKey);
            this.Controls.Add(this.TextCustomerKey);
            this.Controls.Add(this.LabelSubject);
            this.Controls.Add(this.TextSubject);
            this.Controls.Add(this.TextDescription);
            this.Controls.Add(this.CheckDatabase);
            this.Controls.Add(this.LabelAccessFile);
            this.Controls.Add(this.TextAccessFile);
            this.Controls.Add(this.LabelServer);
            this.Controls.Add(this.TextServer);
            this.Controls.Add(this.LabelDatabaseName);
            this.Controls.Add(this.TextDatabaseName);
            this.Controls.Add(this.LabelUser);
            this.Controls.Add(this.TextUser);
            this.Controls.Add(this.LabelPassword);
            this.Controls.Add(this.TextPassword);
            this.Controls.Add(this.ProgressUpload);
            this.Controls.Add(this.LabelInfo);
            this.Controls.Add(this.ButtonSend);
            this.Controls.Add(this.ButtonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "SupportRequest";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Supportanfrage";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
