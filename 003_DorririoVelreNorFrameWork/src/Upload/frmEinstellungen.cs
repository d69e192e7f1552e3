using System;
using System.Data;
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork.Upload
{
    /// <summary>
    /// Editor of the upload settings XML of a program key: servers and paths (tblXML) and the
    /// recipients (tblMailAdressen), shown decrypted in two grids and saved encrypted into a file.
    /// </summary>
    public class frmEinstellungen : Form
    {
        private DataSet dsXML = new DataSet("dsXML");
        private DataGridView grdXML = new DataGridView();
        private DataGridView grdMailAdressen = new DataGridView();
        private Button cmdSpeichern = new Button();
        private string _ProgramKey = "";

        public frmEinstellungen()
        {
            this.Text = "Einstellungen der Supportanfrage";
            this.Font = cKonst.StandardSchrift;
            this.ClientSize = new System.Drawing.Size(700, 420);
            SplitContainer teilung = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            grdXML.Dock = DockStyle.Fill;
            grdMailAdressen.Dock = DockStyle.Fill;
            teilung.Panel1.Controls.Add(grdXML);
            teilung.Panel2.Controls.Add(grdMailAdressen);
            cmdSpeichern.Text = "Speichern...";
            cmdSpeichern.Dock = DockStyle.Bottom;
            cmdSpeichern.Click += cmdSpeichern_Click;
            this.Controls.Add(teilung);
            this.Controls.Add(cmdSpeichern);
        }

        /// <summary>
        /// Reads the settings of the program key (an empty key starts empty tables) and shows them.
        /// </summary>
        public void Anzeigen(string pProgramKey = "")
        {
            _ProgramKey = pProgramKey;
            DataTable tblXML = dsXML.Tables.Add(clsDaten.tblXML);
            foreach (string feld in new[] { clsDaten.fldServer, clsDaten.fldBenutzer, clsDaten.fldKennwort, clsDaten.fldLinkPfad, clsDaten.fldSecureLinkPfad, clsDaten.fldHTTPLinkPfad, clsDaten.fldHTTPSSLLinkPfad, clsDaten.fldHTTPServer, clsDaten.fldHTTPSSLServer, clsDaten.fldEMailPfad })
                tblXML.Columns.Add(feld, typeof(string));
            DataTable tblMail = dsXML.Tables.Add(clsDaten.tblMailAdressen);
            tblMail.Columns.Add(clsDaten.fldReihenfolge, typeof(string));
            tblMail.Columns.Add(clsDaten.fldBezeichnung, typeof(string));
            tblMail.Columns.Add(clsDaten.fldMailAdresse, typeof(string));

            if (!string.IsNullOrEmpty(pProgramKey))
            {
                try
                {
                    dsXML.ReadXml(clsDaten.EinstellungenAdresse + pProgramKey + ".xml", XmlReadMode.IgnoreSchema);
                    Werte_umwandeln(dsXML, false);
                }
                catch (Exception ex)
                {
                    MsgBox.Info_anzeigen("Die Einstellungen konnten nicht gelesen werden:" + Environment.NewLine + ex.Message);
                }
            }
            dsXML.AcceptChanges();
            grdXML.DataSource = tblXML;
            grdMailAdressen.DataSource = tblMail;
            this.ShowDialog();
        }

        /// <summary>Encrypts (bVerschlüsseln) or decrypts every value except the order number.</summary>
        private static void Werte_umwandeln(DataSet pDaten, bool bVerschlüsseln)
        {
            foreach (DataTable tabelle in pDaten.Tables)
                foreach (DataRow zeile in tabelle.Rows)
                    foreach (DataColumn spalte in tabelle.Columns)
                        if (spalte.ColumnName != clsDaten.fldReihenfolge && !zeile.IsNull(spalte))
                            zeile[spalte] = bVerschlüsseln ? zeile[spalte].ToString().Verschlüsseln() : zeile[spalte].ToString().Entschlüsseln();
        }

        private void cmdSpeichern_Click(object sender, EventArgs e)
        {
            SaveFileDialog sf = new SaveFileDialog { Filter = "XML-Datei (*.xml)|*.xml", FileName = _ProgramKey + ".xml" };
            if (sf.ShowDialog() != DialogResult.OK)
                return;
            this.Validate();
            DataSet dsVerschlüsselt = dsXML.Copy();
            Werte_umwandeln(dsVerschlüsselt, true);
            dsVerschlüsselt.WriteXml(sf.FileName, XmlWriteMode.IgnoreSchema);
        }
    }
}
