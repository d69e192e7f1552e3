using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace DorteDor.ServiceWindow
{
    /// <summary>
    /// Dis Klasse enthï¿½lt die Form fï¿½r ein dynamisches Service Fenster.
    /// </summary>
    public class ServiceWindowForm : Form
    {
        #region Eigenschaften

        ServiceWindowData securityData; // Die aktuellen Sicherheitsdaten
        private List<DataTable> currentDataTables; // Alle aktuellen Ergebnistabellen
        private List<String> currentDataTableCommands; // Alle aktuellen Ergebnistabellenbefehle
        private List<double> currentResults; // Alle aktuellen andere SQL-Befehle
        private List<String> currentResultCommands; // Alle aktuellen andere SQL-Befehle Komanndos
        private List<DataGridView> currentGrids; // Alle aktuellen Datagrids
        private TextBox currentLabel; // Aktuelles sonstiges Label
        private Int32 currentStateQueryCounter; // Aktuellen Index

        #endregion

        /// <summary>
        /// Erzeugt eine neue Fenster klasse fï¿½r das Service Fenster.
        /// </summary>
        /// <param name="data">Die aktuellen Sicherheitsdaten</param>
        public ServiceWindowForm(ref ServiceWindowData data)
        {
            // Icon setzten
            this.Icon = Properties.Resources.Icon;

            securityData = data; //Sicherheitsdaten speichern

            InitializeComponent(); //Komponenten initialisieren

            setConstTextsToControls(); //Texte setzen

            if (securityData.SecurityLevel == ServiceSecurityLevels.ResetSaPassword)
            {
                this.MemoSqlCommand.Text = "UPDATE [Systemusers] SET [Password]=NULL WHERE [Name]='sa'";
                this.MemoSqlCommand.Enabled = false;
            }
        }

        /// <summary>
        /// Setzt die Texte in das Fenster.
        /// </summary>
        private void setConstTextsToControls()
        {
            #region Texte anzeigen

            String queryTestLineSeperator = "\r\nGo\r\n".Replace("\r\n", "{UMBRUCH}");
            queryTestLineSeperator = queryTestLineSeperator.Replace("\n", "{UMBRUCH}");

            this.LabelHeader.Text = "Befehlstrennzeichen: " + queryTestLineSeperator;
            this.LabelInfo.Text = String.Empty;
            this.MemoSqlCommand.Text = String.Empty;
            this.ButtonRunSqlCommand.Text = "SQL ausführen";
            this.ButtonSaveDatabase.Text = "Aktuelle Tabellen speichern";

            #endregion
        }

        /// <summary>
        /// Entfernt alle Result Controls von der Form
        /// </summary>
        private void RemoveResultControls()
        {
            if (currentGrids != null)
            {
                foreach (DataGridView grid in currentGrids)
                {
                    this.Controls.Remove(grid);
                }
            }
            if (currentLabel != null)
            {
                this.Controls.Remove(currentLabel);
            }
        }

        /// <summary>
        /// Passt die Position der Controls neu an
        /// </summary>
        private void ResizeResultControls()
        {
            this.LabelInfo.Width = this.ButtonRunSqlCommand.Left - this.LabelInfo.Left;

            const Int32 spaceBetween = 6;
            int gridHeight = 0;
            int currentResultTop = ButtonRunSqlCommand.Top + ButtonRunSqlCommand.Height + spaceBetween;

            // Wenn nur noch ganz klein dann nix machen
            if (this.Width < 180) { return; }

            // Die Methode ist sehr einfach die Form ist immer in n+1 gleichgroï¿½e teile Unterteilt,
            // wobei n die Anzahle der Datagrids ist und die + 1 der Label. Ist dieser nicht vorhanden
            // dann wird nur durch die Anzahl der Datadrids geteilt.
            if (currentGrids != null && currentGrids.Count > 0)
            {
                int availableHeight = this.ClientRectangle.Height - currentResultTop - spaceBetween; // Vohandene H?he - bisheriger Top + Margin unten
                int parts = currentGrids.Count; // Anzahl Datagridviews sind immer vorhanden!
                if (currentLabel != null) { parts = parts + 1; } // Gibt es Ergebnismeldungen = + 1
                gridHeight = availableHeight / parts; // Die H?he pro Element
                gridHeight -= spaceBetween;
            }
            else
            {
                gridHeight = this.ClientRectangle.Height - currentResultTop - spaceBetween; ;
            }


            if (currentLabel != null)
            {
                currentLabel.Left = MemoSqlCommand.Left;
                currentLabel.Width = MemoSqlCommand.Width;
                currentLabel.Height = gridHeight;
                currentLabel.Top = currentResultTop;
            }

            if ((currentGrids != null) && (currentGrids.Count > 0))
            {
                if (gridHeight < 0) { return; }
                for (int x = 0; x < currentGrids.Count; x++)
                {
                    DataGridView grid = currentGrids[x];
                    grid.Left = MemoSqlCommand.Left;
                    grid.Width = MemoSqlCommand.Width;
                    grid.Height = gridHeight;
                    if (x == 0)
                    {
                        if (currentLabel != null)
                        {
                            grid.Top = currentLabel.Top + gridHeight + spaceBetween;
                        }
                        else
                        {
                            grid.Top = currentResultTop;
                        }
                    }
                    else
                    {
                        grid.Top = currentGrids[x - 1].Top + gridHeight + spaceBetween;
                    }
                }
            }
        }

        /// <summary>
        /// Resize der Form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ServiceWindowForm_Resize(object sender, EventArgs e)
        {
            ResizeResultControls();
        }

        /// <summary>
        /// Setzt alle Einstellungen in dem Fenster.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ServiceWindowForm_Load(object sender, EventArgs e)
        {
            this.BackColor = Color.FromArgb(234, 234, 234);
            this.Text = "Service Fenster";
            Icon = Properties.Resources.Icon;

            this.SetResultVisibility(false);

            ResizeResultControls();
        }

        /// <summary>
        /// Setzt die Sichtbarkeit der Erbnisse.
        /// </summary>
        /// <param name="bValue">Ob die Ergebnisse sichtbar sein sollen</param>
        private void SetResultVisibility(Boolean bValue)
        {
            if (securityData.SecurityLevel == ServiceSecurityLevels.ResetSaPassword)
            {
                ButtonSaveDatabase.Visible = false;
            }
            else
            {
                ButtonSaveDatabase.Visible = bValue;
            }

            Boolean bDataValue = (bValue && ((securityData.SecurityLevel == ServiceSecurityLevels.SelectVisible) || (securityData.SecurityLevel == ServiceSecurityLevels.All)));

            if ((currentGrids != null) && (currentGrids.Count > 0))
            {
                for (int i = 0; i < currentGrids.Count; i++)
                {
                    currentGrids[i].Show();
                    currentGrids[i].Visible = bDataValue;
                }
            }
            if (currentLabel != null)
            {
                currentLabel.Show();
                currentLabel.Visible = bDataValue;
            }
        }

        /// <summary>
        /// Fï¿½hrt mit dem aktuellen Sicherheitscode gï¿½ltige SQL Befehle aus und zeigt die Ergebnisse in einer Datatable im Fenster an.
        /// Es kï¿½nenn auch Ergebnisse von einem Daten-Insert, Update oder Delete zurï¿½ckgeben werden, diese werden in eine Textbox geschreiben.
        /// </summary>
        /// <param name="sqlText">Sql text, der ausgefï¿½hrt werden soll</param>
        /// <param name="totalAffecctedRows">Gibt die Anzahl der insgesammt Betroffenen Zeilen zurï¿½ck</param>
        /// <returns>Liefert true bei Fehler</returns>
        private Boolean ReadSQLData(String sqlText, out Int32 totalAffecctedRows)
        {
            this.currentResults = new List<double>();
            this.currentResultCommands = new List<String>();
            this.currentDataTables = new List<DataTable>();
            this.currentDataTableCommands = new List<string>();
            this.currentGrids = new List<DataGridView>();
            this.currentLabel = null; // Erstmal keine Nachrichten
            totalAffecctedRows = 0;

            #region Verbindung zu Datenbank

            System.Data.Common.DbConnection connection = null;
            if (securityData.DatabaseType == ServiceDatabaseType.Access)
            {
                connection = new OleDbConnection(securityData.DatabaseConnectionString);
                try
                {
                    connection.Open();
                }
                catch (Exception) // Das Passwort wurde geï¿½ndert?
                {
                    try
                    {
                        connection = new OleDbConnection(securityData.DatabaseConnectionStringPasswordUpperCase);
                        connection.Open();
                    }
                    catch (Exception e2)
                    {
                        throw e2;
                    }
                }
            }
            else if (securityData.DatabaseType == ServiceDatabaseType.SQL)
            {
                connection = new SqlConnection(securityData.DatabaseConnectionString);
            }
            #endregion

            System.Data.Common.DbTransaction transaction = null;

            try
            {
                if (securityData.DatabaseType == ServiceDatabaseType.SQL)
                {
                    connection.Open();
                }
                transaction = connection.BeginTransaction();

                #region Mehrere Befehle vorhanden?

                String[] commands = sqlText.Split(new string[]{"\r\nGo\r\n", "\r\nGo\r\n".ToUpper(), "\r\nGo\r\n".ToLower(), 
                                                               "\r\nGo", 
                                                               "\r\nGo".ToUpper(), 
                                                               "\r\nGo".ToLower()}, 
                                                               StringSplitOptions.RemoveEmptyEntries);

                // Diese Nummer wird verwendet, da im Stack Trace verstï¿½ndlich angegeben werden muss, 
                // welches die fehlerhafte Query ist!
                currentStateQueryCounter = 0;

                foreach (String singleCommand in commands)
                {
                    String s = singleCommand;
                    s = s.Replace ("\n\r", " ");
                    s = s.Replace ("\n", " ");
                    s = s.Trim();

                    #region Leer?

                    if (s.Length <= 0) { continue; }

                    #endregion

                    #region SELECT Abfrage

                    if (s.Substring(0, "SELECT".Length).Equals("SELECT", StringComparison.InvariantCultureIgnoreCase))
                    {
                        System.Data.Common.DbCommand command = connection.CreateCommand();
                        command.CommandText = s;
                        command.Transaction = transaction;

                        System.Data.Common.DbDataAdapter adapter;
                        if (securityData.DatabaseType == ServiceDatabaseType.Access)
                        {
                            adapter = new OleDbDataAdapter((OleDbCommand)command);
                        }
                        else //SQL
                        {
                            adapter = new SqlDataAdapter((SqlCommand)command);
                        }

                        DataGridView newGrid = new DataGridView();
                        newGrid.CellFormatting += new DataGridViewCellFormattingEventHandler(grid_CellFormatting);
                        newGrid.AllowUserToAddRows = false;
                        newGrid.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
                        newGrid.EditMode = DataGridViewEditMode.EditProgrammatically;
                        this.currentGrids.Add(newGrid);

                        DataTable newDataTable = new DataTable();
                        this.currentDataTables.Add(newDataTable);
                        this.currentDataTableCommands.Add(s);

                        adapter.Fill(newDataTable);
                        newGrid.DataSource = newDataTable;

                        totalAffecctedRows = totalAffecctedRows + newDataTable.Rows.Count;
                        this.Controls.Add(newGrid); //Damit es dargestellt wird
                    }
                    #endregion
                    #region UPDATE, DELETE, INSERT, ALTER usw...
                    else
                    {
                        #region Darf der Sicherheitslevel alle Kommandos ausfï¿½hren?

                        if ((securityData.SecurityLevel == ServiceSecurityLevels.All) || 
                            (securityData.SecurityLevel == ServiceSecurityLevels.ResetSaPassword))
                        {
                            System.Data.Common.DbCommand command = connection.CreateCommand();
                            command.CommandText = s;
                            command.Transaction = transaction;

                            Int32 affectedRows = command.ExecuteNonQuery();
                            totalAffecctedRows = totalAffecctedRows + affectedRows;

                            String label = "\"" + s + "\":\r\n" + affectedRows.ToString();
                            if (affectedRows == 1) { label += " Zeile betroffen"; }
                            else { label += " Zeilen betroffen"; }
                            label += "\r\n\r\n";

                            this.currentResults.Add((double)affectedRows);
                            this.currentResultCommands.Add(s);

                            if (this.currentLabel == null)
                            {
                                this.currentLabel = new TextBox ();
                                this.currentLabel.Multiline = true;
                                this.currentLabel.WordWrap = false;
                                this.currentLabel.ReadOnly = true;
                                this.currentLabel.ScrollBars = System.Windows.Forms.ScrollBars.Both;
                                this.currentLabel.BackColor = System.Drawing.Color.LightGray;
                                this.Controls.Add(this.currentLabel);
                            }
                            this.currentLabel.Text += label;
                        }
                        else
                        {
                            throw new ApplicationException("Mit diesem Sicherheitscode können Sie nur SELECT Abfragen ausführen!");
                        }

                        #endregion
                    }
                    #endregion

                    currentStateQueryCounter ++;
                }
                #endregion

                transaction.Commit();

            }
            catch (Exception e)
            {
                this.LabelInfo.Text = e.Message;
                this.LabelInfo.ForeColor = Color.Red;
                LabelInfo.AutoSize = false;
                LabelInfo.Height = ClientRectangle.Height - LabelInfo.Top;

                if (transaction != null)
                {
                    transaction.Rollback();
                }
                return true;                
            }
            finally
            {
                connection.Close();
            }

            LabelInfo.AutoSize = true;
            return false;
        }


        /// <summary>
        /// Fï¿½hrt neue Formartierungen in den Grids durch, falls nï¿½tig.
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">Eventargs</param>
        void grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {

        #region Wenn Wert null ist; Zelle so formatieren, dass es gut aussieht

        if ((e.Value != null) && (e.Value.Equals (e.CellStyle.DataSourceNullValue)))
        {
        e.CellStyle.BackColor = Color.Beige;
        e.CellStyle.ForeColor = Color.Gray;
        e.CellStyle.Font = new Font(e.CellStyle.Font, FontStyle.Italic);
        // Text "NULL" für alles außer BIT- und LongBinary-Formate:
        if ((((DataGridView)(sender)).Columns[e.ColumnIndex].ValueType != typeof (Boolean)) && 
            (((DataGridView)(sender)).Columns[e.ColumnIndex].ValueType != typeof (Byte[])))
        {
            e.Value = "NULL";
        }
        }

        #endregion

        #region Wenn DateTime so formatieren, dass es gut aussieht

        if ((e.Value != null) && (e.Value is DateTime))
        {
        e.CellStyle.Format = "dd.MM.yyyy HH:mm:ss tt";
        }

        #endregion

        #region Wenn Guid so formatiern, dass es gut aussieht

        if ((e.Value != null) && (e.Value is Guid))
        {
            e.CellStyle.Format = "B";
        }

        #endregion

        }

        /// <summary>
        /// Fï¿½hrt die ausgewï¿½hlten oder alle SQL-Befehle aus.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonRunSqlCommand_Click(object sender, EventArgs e)
        {
            LabelInfo.Text = String.Empty;

            if (!String.IsNullOrEmpty(MemoSqlCommand.Text))
            {
                Cursor.Current = Cursors.WaitCursor;
                SetResultVisibility(false);

                RemoveResultControls();

                String selectedText = String.Empty;
                if (MemoSqlCommand.SelectedText.Length > 0)
                {
                    selectedText = MemoSqlCommand.SelectedText;
                }
                else
                {
                    selectedText = MemoSqlCommand.Text;
                }

                Int32 totalAffectedRows = 0;
                Boolean bError = ReadSQLData(selectedText, out totalAffectedRows);
                if (!bError)
                {
                    LabelInfo.ForeColor = Color.Black;
                    if (totalAffectedRows == 1)
                    {
                        LabelInfo.Text = "Fertig: Gesamt " + totalAffectedRows.ToString() + " Zeile betroffen";
                    }
                    else if (totalAffectedRows > 1)
                    {
                        LabelInfo.Text = "Fertig: Gesamt " + totalAffectedRows.ToString() + " Zeilen betroffen";
                    }
                    else
                    {
                        LabelInfo.Text = "Fertig";
                    }

                    ResizeResultControls();
                    SetResultVisibility(true);
                }
                else
                {
                    SetResultVisibility(false);
                }

                this.ResumeLayout();
                Cursor.Current = Cursors.Default;
            }
            else
            {
                LabelInfo.Text = "Keine Befehle eingegeben.";
            }
        }

        /// <summary>
        /// Erstellt die aktuelle Ergebnisdatenbank als ZIP Datei und verschiebt diese auf den Desktop
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSaveDatabase_Click(object sender, EventArgs e)
        {
            LabelInfo.Text = String.Empty;

            if (((currentDataTables != null) && (currentDataTables.Count > 0)) || ((currentResults != null) && (currentResults.Count > 0)))
            {
                Cursor.Current = Cursors.WaitCursor;

                String resultZip = createResultDatabaseZip();
                String desktopFileName = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + resultZip.Substring(resultZip.LastIndexOf('\\'));

                if (File.Exists(desktopFileName)) { File.Delete(desktopFileName); }

                File.Move(resultZip, desktopFileName);
                File.Delete(resultZip);

                Cursor.Current = Cursors.Default;
                LabelInfo.Text = "Datei erfolgreich erstellt und auf den Desktop verschoben.";
            }
            else
            {
                LabelInfo.Text = "Keine Ergebnisse vorhanden, für die eine Datenbank erstellt werden soll.";
            }
        }

        /// <summary>
        /// Alles aktivieren
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MemoSqlCommand_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Control) && (e.KeyCode == Keys.A))
            {
                this.MemoSqlCommand.SelectAll();
            }
            if ((e.KeyCode == Keys.F5))
            {
                this.ButtonRunSqlCommand_Click(sender, e);
            }
        }


        /// <summary>
        /// Erstellt die aktuelle Ergebnis Datenbank mit Log (Selects und von Selects unterschiedlich lange Datentables kï¿½nnen nciht gepackt werden!)
        /// </summary>
        /// <returns>Gibt die aktuelle Datenbank als ZIP Datei zurï¿½ck</returns>
        private String createResultDatabaseZip()
        {
            String path = System.IO.Path.GetTempPath();
            String createdfileName = DateTime.Now.ToString("yy_MM_dd-HH_mm");

            String fileNameDB = createResultDatabase(path, createdfileName + "_sqlresults.mdb");

            String fileName = path + createdfileName + "_ServiceResult.zip";

            using (RALBETO.Common.Compression.Zip.ZipFile zip = new RALBETO.Common.Compression.Zip.ZipFile())
            {
                zip.AddFile(fileNameDB, String.Empty); // "" for in the root of the zip folder
                zip.Save(fileName);
            }

            File.Delete(fileNameDB); // Die Datenbank mit den Rohdaten kann gelï¿½scht werden
            return fileName;
        }

        /// <summary>
        /// Ermittelt zu einen Systemtyp den Zugehï¿½rigen Typ fï¿½r Access-Felder
        /// </summary>
        /// <param name="type">Der Typ, fï¿½r den der Accesstyp ermittelt werden soll</param>
        /// <returns>Liefert String mit Access-Feldtyp</returns>
        String getAccessTypeFromSystemType(Type type)
        {
            if (type == typeof(Guid))
            {
                return " GUID ";
            }
            else if ((type == typeof(Int32)) || (type == typeof(Int16)))
            {
                return " INTEGER ";
            }
            else if ((type == typeof(Double)) || (type == typeof(Decimal)))
            {
                return " FLOAT ";
            }
            else if (type == typeof(String))
            {
                return " TEXT ";
            }
            else if (type == typeof(Boolean))
            {
                return " BIT ";
            }
            else if (type == typeof(DateTime))
            {
                return " DATETIME ";
            }
            else
            {
                throw new NotImplementedException("Code not implemented for this Datatype!");
            }
        }

        /// <summary>
        /// Ermittelt zu einem Wert den string fï¿½r Access anhand seines Types
        /// </summary>
        /// <param name="value">Wert des Feldes</param>
        /// <param name="type">Type des Wert in der Datatable</param>
        /// <returns>Wert in Access kompatiblen String</returns>
        String getAccessValueFromValueAndType(Object value, Type type)
        {
        if (Convert.IsDBNull(value))
        {
        return " NULL ";
        }
            if (type == typeof(Guid))
            {
                return " '{" + value.ToString().ToUpper() + "}' ";
            }
            else if ((type == typeof(Int32)) || (type == typeof(Double)) || (type == typeof(Int16)) || (type == typeof(Decimal)))
            {
                return (" " + Convert.ToString(Convert.ToDouble(value)) + " ").Replace(',', '.');
            }
            else if (type == typeof(String))
            {
                return "'" + value.ToString().Replace(Convert.ToChar(0).ToString(), "'+CHR(0)+'").Replace("'", "''") + "'";
            }
            else if (type == typeof(Boolean))
            {
                if ((Boolean)value == false) { return " 0 "; }
                else { return " -1 "; }
            }
            else if (type == typeof(DateTime))
            {
                return "#" + Convert.ToDateTime(value).ToString("MM'/'dd'/'yyyy HH':'mm':'ss") + "#";
            }
            else
            {
                throw new NotImplementedException("Code not implemented for this Datatype!");
            }
        }


        /// <summary>
        /// Erstellt die aktuelle Ergebnisdatenbank
        /// </summary>
        /// <param name="path">Pfad in der die Datenbank erstellt werden soll</param>
        /// <param name="filename">Dateiname der Datenbank</param>
        /// <returns>Voller Pfad</returns>
        private String createResultDatabase(String path, String filename)
        {
            LabelInfo.Text = @"Die Datenbank wird gerade erstellt, dies kann je nach Menge der Daten einige Zeit dauern...";

            String resultDatabase = path + filename;

            //Das Leere ï¿½bersichtsergebnis vom Dienstprogramm AppBarResult kopieren
            String folder = Assembly.GetExecutingAssembly().Location;
            folder = folder.Substring(0, folder.LastIndexOf('\\')) + "\\";
            File.Copy(folder + "EMPTY.smsdefault", resultDatabase, true);

            OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
            builder.Provider = "Microsoft.Jet.OLEDB.4.0";
            builder.DataSource = resultDatabase;
            builder.Add("Jet OLEDB:Database Password", "<ACCESS_DATABASE_PASSWORD>");
            using (OleDbConnection resultConnection = new OleDbConnection (builder.ToString()))
            {
                resultConnection.Open();

                // Die Auflistung der Commands anlegen
                OleDbCommand resultCommand = resultConnection.CreateCommand();
                resultCommand.CommandText = "CREATE TABLE [SQLCommands] ([SQLCommand] TEXT, [NumberOfTable] INTEGER, [NumberOfLines] FLOAT)";
                resultCommand.ExecuteNonQuery();

                for (int i = 0; i < this.currentDataTables.Count; i++)
                {
                    // Command Tabelle fï¿½llen
                    resultCommand = resultConnection.CreateCommand();
                    resultCommand.CommandText = "INSERT INTO [SQLCommands] ([SQLCommand], [NumberOfTable], [NumberOfLines]) VALUES (?, " + 
                        (i + 1).ToString() + ", " + 
                        this.currentDataTables[i].Rows.Count.ToString() + ")";
                    resultCommand.Parameters.AddWithValue("@SQLCommand", this.currentDataTableCommands[i]);
                    resultCommand.ExecuteNonQuery();
                    
                    // Datentabelle anlegen
                    String insertCommand = "INSERT INTO [" + (i + 1).ToString() + "] (";
                    
                    resultCommand = resultConnection.CreateCommand();
                    resultCommand.CommandText = "CREATE TABLE [" + (i + 1).ToString() + "] (";

                    for (int x = 0; x < this.currentDataTables[i].Columns.Count; x++)
                    {
                        DataColumn currentColumn = this.currentDataTables[i].Columns[x];
                        insertCommand += "[" + currentColumn.ColumnName + "]";
                        String createCommand = "[" + currentColumn.ColumnName + "] " + this.getAccessTypeFromSystemType(currentColumn.DataType);

                        resultCommand.CommandText += createCommand;
                        if (currentColumn != this.currentDataTables[i].Columns[this.currentDataTables[i].Columns.Count - 1])
                        {
                            resultCommand.CommandText += ", ";
                            insertCommand += ", ";
                        }
                    }

                    resultCommand.CommandText += ")";
                    resultCommand.ExecuteNonQuery();

                    insertCommand += ") VALUES (";

                    foreach (DataRow row in this.currentDataTables[i].Rows)
                    {
                        resultCommand = resultConnection.CreateCommand();
                        resultCommand.CommandText = insertCommand;

                        //Tabellenwerte hinzufï¿½gen
                        for (int x = 0; x < this.currentDataTables[i].Columns.Count; x++)
                        {
                            String valueOfRow = this.getAccessValueFromValueAndType(row[x], this.currentDataTables[i].Columns[x].DataType);
                            resultCommand.CommandText += valueOfRow;
                            if (this.currentDataTables[i].Columns[x] != this.currentDataTables[i].Columns[this.currentDataTables[i].Columns.Count - 1])
                            {
                                resultCommand.CommandText += ", ";
                            }
                        }

                        resultCommand.CommandText += ")";

                        resultCommand.ExecuteNonQuery();
                    }
                }
            }

            LabelInfo.Text = String.Empty;
            return resultDatabase;
        }

        #region Dispose

        /// <summary>
        /// Gibt die verwendeten Ressourcen frei.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox MemoSqlCommand;
        private System.Windows.Forms.Button ButtonSendDatabase;
        private System.Windows.Forms.Button ButtonSaveDatabase;
        private System.Windows.Forms.Button ButtonRunSqlCommand;
        private System.Windows.Forms.Label LabelInfo;
        private System.Windows.Forms.Label LabelHeader;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.MemoSqlCommand = new System.Windows.Forms.TextBox();
            this.ButtonSendDatabase = new System.Windows.Forms.Button();
            this.ButtonSaveDatabase = new System.Windows.Forms.Button();
            this.ButtonRunSqlCommand = new System.Windows.Forms.Button();
            this.LabelInfo = new System.Windows.Forms.Label();
            this.LabelHeader = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // MemoSqlCommand
            // 
            this.MemoSqlCommand.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)); 
            this.MemoSqlCommand.Location = new System.Drawing.Point(11, 41);
            this.MemoSqlCommand.Multiline = true;
            this.MemoSqlCommand.Name = "MemoSqlCommand";
            this.MemoSqlCommand.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.MemoSqlCommand.Size = new System.Drawing.Size(920, 119);
            this.MemoSqlCommand.TabIndex = 3;
            this.MemoSqlCommand.Text = "MemoSqlCommand";
            this.MemoSqlCommand.WordWrap = false;
            this.MemoSqlCommand.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MemoSqlCommand_KeyDown);
            // 
            // ButtonSendDatabase
            // 
            this.ButtonSendDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonSendDatabase.Location = new System.Drawing.Point(584, 12);
            this.ButtonSendDatabase.Name = "ButtonSendDatabase";
            this.ButtonSendDatabase.Size = new System.Drawing.Size(171, 23);
            this.ButtonSendDatabase.TabIndex = 5;
            this.ButtonSendDatabase.Text = "ButtonSendDatabase";
            this.ButtonSendDatabase.UseVisualStyleBackColor = false;
            this.ButtonSendDatabase.Visible = false;
            // 
            // ButtonSaveDatabase
            // 
            this.ButtonSaveDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonSaveDatabase.Location = new System.Drawing.Point(761, 12);
            this.ButtonSaveDatabase.Name = "ButtonSaveDatabase";
            this.ButtonSaveDatabase.Size = new System.Drawing.Size(171, 23);
            this.ButtonSaveDatabase.TabIndex = 6;
            this.ButtonSaveDatabase.Text = "ButtonSaveDatabase";
            this.ButtonSaveDatabase.UseVisualStyleBackColor = false;
            this.ButtonSaveDatabase.Click += new System.EventHandler(this.ButtonSaveDatabase_Click);
            // 
            // ButtonRunSqlCommand
            // 
            this.ButtonRunSqlCommand.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonRunSqlCommand.Location = new System.Drawing.Point(757, 166);
            this.ButtonRunSqlCommand.Name = "ButtonRunSqlCommand";
            this.ButtonRunSqlCommand.Size = new System.Drawing.Size(174, 23);
            this.ButtonRunSqlCommand.TabIndex = 7;
            this.ButtonRunSqlCommand.Text = "ButtonRunSqlCommand";
            this.ButtonRunSqlCommand.UseVisualStyleBackColor = false;
            this.ButtonRunSqlCommand.Click += new System.EventHandler(this.ButtonRunSqlCommand_Click);
            // 
            // LabelInfo
            // 
            this.LabelInfo.Location = new System.Drawing.Point(11, 171);
            this.LabelInfo.Name = "LabelInfo";
            this.LabelInfo.Size = new System.Drawing.Size(51, 13);
            this.LabelInfo.TabIndex = 9;
            this.LabelInfo.Text = "LabelInfo";
            // 
            // LabelHeader
            // 
            this.LabelHeader.AutoSize = true;
            this.LabelHeader.Location = new System.Drawing.Point(8, 17);
            this.LabelHeader.Name = "LabelHeader";
            this.LabelHeader.Size = new System.Drawing.Size(68, 13);
            this.LabelHeader.TabIndex = 28;
            this.LabelHeader.Text = "LabelHeader";
            // 
            // ServiceWindowForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(944, 443);
            this.Controls.Add(this.LabelHeader);
            this.Controls.Add(this.LabelInfo);
            this.Controls.Add(this.ButtonRunSqlCommand);
            this.Controls.Add(this.ButtonSaveDatabase);
            this.Controls.Add(this.ButtonSendDatabase);
            this.Controls.Add(this.MemoSqlCommand);
            this.Name = "ServiceWindowForm";
            this.Text = "ServiceWindowForm";
            this.Load += new System.EventHandler(this.ServiceWindowForm_Load);
            this.Resize += new System.EventHandler(this.ServiceWindowForm_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
