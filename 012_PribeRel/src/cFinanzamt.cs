/*
 * Keeps the tax offices (Finanzämter) as rows of the Finanzaemter table, one instance standing for
 * one row at a time. The constructor sets the table name, the dialog texts, the dropdown members
 * and a delete guard towards Mandanten. The schema is created per provider, and the
 * FamtGrossbetrieb column is added during the upgrade step. ValidateObject checks the required
 * fields before saving. Importieren fills the same properties from each line of a
 * semicolon-separated file and saves every row inside one transaction, so one bad line leaves
 * nothing imported.
 */
using QuavoLix;
using QuavoLix.Core;
using RalvaFen;
using System;
using System.Data.Common;
using System.IO;
using System.Text;

namespace PribeRel
{
    public class cFinanzamt : cDatabaseObject
    {
        //************************************************************************************************************************
        // Object GUID
        //************************************************************************************************************************
        private const string objectGUID = "{4507683A-97B3-4634-82B9-512A90AA0B39}";
        /// <summary>
        /// Results of ValidateObject; OK means every check passed, and each other value names the
        /// first missing field found.
        /// </summary>
        public enum enValidation
        {
            OK,
            KeineNummer,
            KeinFinanzamt,
            KeinLand,
            KeinePLZ,
            KeinOrt,
            FehlerhafterIBAN
        }

        /// <summary>
        /// Primary key, used as ValueMember for dropdowns; it is hidden in both the grid and the
        /// dropdown.
        /// </summary>
        [IsFeld(true), IsPrimaryKey(true)]
        [DisplayInDropdown(ColumnCaption = "Nr", Columnname = "Nr", Visible = false, VisibleIndex = -1, PrimaryKeyField = true)]
        [DisplayInGrid(ColumnCaption = "Nr", Columnname = "Nr", Visible = false, VisibleIndex = -1, PrimaryKeyField = true)]
        public int Nr { set; get; }
        /// <summary>
        /// The SortIndex values 0, 1 and 2 on Land, Finanzamt and Nummer set the sort order of the
        /// list: first by country, then by office name, then by number.
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(ColumnCaption = "Land", Columnname = "Land", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = QuavoLix.UI.Grid.cGridDisplayColumn.enSortOrder.Ascending)]
        [DisplayInGrid(ColumnCaption = "Land", Columnname = "Land", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = QuavoLix.UI.Grid.cGridDisplayColumn.enSortOrder.Ascending)]
        public string Land { set; get; }
        [IsFeld(true)]
        [DisplayInDropdown(ColumnCaption = "Nummer", Columnname = "Nummer", Visible = true, VisibleIndex = 2, SortIndex = 2, SortOrder = QuavoLix.UI.Grid.cGridDisplayColumn.enSortOrder.Ascending)]
        [DisplayInGrid(ColumnCaption = "Nummer", Columnname = "Nummer", Visible = true, VisibleIndex = 2, SortIndex = 2, SortOrder = QuavoLix.UI.Grid.cGridDisplayColumn.enSortOrder.Ascending)]
        public int Nummer { set; get; }
        [IsFeld(true)]
        [DisplayInDropdown(ColumnCaption = "Dienststelle", Columnname = "Finanzamt", Visible = true, VisibleIndex = 3, SortIndex = 1, SortOrder = QuavoLix.UI.Grid.cGridDisplayColumn.enSortOrder.Ascending)]
        [DisplayInGrid(ColumnCaption = "Dienststelle", Columnname = "Finanzamt", Visible = true, VisibleIndex = 3, SortIndex = 1, SortOrder = QuavoLix.UI.Grid.cGridDisplayColumn.enSortOrder.Ascending)]
        public string Finanzamt { set; get; }
        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "Straße", Columnname = "Strasse", Visible = true, VisibleIndex = 4)]
        public string Strasse { set; get; }
        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "PLZ", Columnname = "PLZ", Visible = true, VisibleIndex = 5)]
        [DisplayInDropdown(ColumnCaption = "PLZ", Columnname = "PLZ", Visible = true, VisibleIndex = 4)]
        public string Plz { set; get; }
        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "Ort", Columnname = "Ort", Visible = true, VisibleIndex = 6)]
        [DisplayInDropdown(ColumnCaption = "Ort", Columnname = "Ort", Visible = true, VisibleIndex = 5)]
        public string Ort { set; get; }
        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "Telefon", Columnname = "Telefon", Visible = true, VisibleIndex = 7)]
        public string Telefon { set; get; }
        /// <summary>
        /// Fields that carry only IsFeld are stored and loaded with the row but do not appear as
        /// grid or dropdown columns.
        /// </summary>
        [IsFeld(true)]
        public string Mobil { set; get; }
        [IsFeld(true)]
        public string Fax { set; get; }
        [IsFeld(true)]
        public string Anmerkung { set; get; }
        [IsFeld(true)]
        public string Bezirk { set; get; }
        [IsFeld(true)]
        public string Bankverbindung { set; get; }
        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "IBAN", Columnname = "IBAN", Visible = true, VisibleIndex = 8)]
        public string IBAN { set; get; }
        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "BIC", Columnname = "BIC", Visible = true, VisibleIndex = 9)]
        public string BIC { set; get; }
        [IsFeld(true)]
        public string DVR { set; get; }
        /// <summary>
        /// Stored in the FAMTGrossbetrieb column, which UpdateDatabaseObject adds to older
        /// databases.
        /// </summary>
        [IsFeld(true)]
        public bool FamtGrossbetrieb { set; get; }

        //************************************************************************************************************************
        // Konstruktor
        //************************************************************************************************************************
        public cFinanzamt(string connectionstring, cConnection.enProvider provider)
        {
            // Connection data is kept on the object because Importieren opens its own connection
            // from it.
            ConnectionString = connectionstring;
            Provider = provider;
            NeuSpeichernText = "Soll das neue Finanzamt gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen des aktuellen Finanzamts gespeichert werden?";
            NeuFormText = "Finanzamt neu";
            BearbeitenFormText = "Finanzamt bearbeiten";
            LoeschenFrageText = "Finanzamt löschen?";
            LoeschenFrageTextMehrfach = "Markierte Finanzämter löschen?";
            // Must match the table name used in the CREATE TABLE statements below, since
            // UpdateDatabaseObject builds its ALTER TABLE from Tabellenname.
            Tabellenname = "Finanzaemter";
            ObjectGUID = objectGUID;
            DisplayMember = "Finanzamt"; // Für Dropdown
            ValueMember = "Nr"; // Für Dropdown

            // Links Nr to the Finanzamt field of the Mandanten table; MeldungLoeschen is the text
            // for refusing to delete an office that a Mandant still references.
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Mandanten", FremdtabelleFeld = "Finanzamt", MeldungLoeschen = "Das Finanzamt kann nicht gelöscht werden, da es noch einem Mandanten zugewiesen ist!" });
        }

        //************************************************************************************************************************
        // Überprüft die Geschäftsregeln der Klasse
        //************************************************************************************************************************
        public override object ValidateObject()
        {
            // Checks run in this order and the first failure is returned, so an empty record
            // reports KeineNummer. A Nummer of 0 counts as missing.
            if (Nummer == 0) return enValidation.KeineNummer;
            if (string.IsNullOrEmpty(Finanzamt)) return enValidation.KeinFinanzamt;
            if (string.IsNullOrEmpty(Land)) return enValidation.KeinLand;
            if (string.IsNullOrEmpty(Plz)) return enValidation.KeinePLZ;
            if (string.IsNullOrEmpty(Ort)) return enValidation.KeinOrt;

            return enValidation.OK;
        }

        //************************************************************************************************************************
        // Erstellt die Tabelle in der Datenbank nach Parametern der Klassen-Eigenschaften
        //************************************************************************************************************************
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            string strSql;
            // Access and SQL Server get the same columns with provider-specific types: Long/int,
            // VarChar/nvarchar, and LongText/nvarchar(max) for Anmerkung.
            if (Provider == cConnection.enProvider.Access)
            {
                strSql = "CREATE TABLE [Finanzaemter] ([Nr] Long PRIMARY KEY, [Land] VarChar(2), [Nummer] Long, [Finanzamt] VarChar(60), [Strasse] VarChar(255), [Plz] VarChar(6), [Ort] VarChar(50), [Telefon] VarChar(25), [Mobil] VarChar(25), [Fax] VarChar(25), [Anmerkung] LongText, [Bezirk] VarChar(100), [Bankverbindung] VarChar(50), [IBAN] VarChar(35), [BIC] VarChar(20), [DVR] VarChar(20), [FAMTGrossbetrieb] bit)";
            }
            else
            {
                strSql = "CREATE TABLE [Finanzaemter] ([Nr] int PRIMARY KEY, [Land] nvarchar(2), [Nummer] int, [Finanzamt] nvarchar(60), [Strasse] nvarchar(255), [Plz] nvarchar(6), [Ort] nvarchar(50), [Telefon] nvarchar(25), [Mobil] nvarchar(25), [Fax] nvarchar(25), [Anmerkung] nvarchar(max), [Bezirk] nvarchar(100), [Bankverbindung] nvarchar(50), [IBAN] nvarchar(35), [BIC] nvarchar(20), [DVR] nvarchar(20), [FAMTGrossbetrieb] bit)";
            }
            // Runs without a transaction on the connection the caller passes in.
            using (cCommand cmd = new cCommand(strSql, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        //************************************************************************************************************************
        // Aktualisiert die Datenbanktabelle vom Alt- in den Neuzustand nach Versionsupgrade
        // return: true = OK, false = Fehler
        //************************************************************************************************************************
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            // The column is added only at Access schema version 105 or SQL Server version 34, the
            // version where it first appears for that provider.
            if ((Provider == cConnection.enProvider.Access && version == 105) || (Provider == cConnection.enProvider.SQLServer && version == 34))
            {
                // The existence check keeps the step repeatable: if the upgrade runs again on a
                // table that already has the column, nothing is executed.
                if (!cHelper.ColumnExist(Tabellenname, "FamtGrossbetrieb", conn, trans))
                {
                    string strSql = string.Empty;
                    if (Provider == cConnection.enProvider.Access)
                    {
                        // Access needs the ADD COLUMN form, while SQL Server (below) takes ADD
                        // without COLUMN. Both run in the caller's transaction.
                        strSql = "ALTER TABLE " + Tabellenname + " ADD COLUMN [FamtGrossbetrieb] bit";
                    }
                    else
                    {
                        strSql = "ALTER TABLE " + Tabellenname + " ADD [FamtGrossbetrieb] bit";
                    }
                    using (cCommand cmd = new cCommand(strSql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            // Reports success for every version, including those with nothing to do.
            return true;
        }

        //************************************************************************************************************************
        // Finanzämter aus übergebene Datei importieren
        //************************************************************************************************************************
        public void Importieren(string dateiname)
        {
            int zeilennr = 0;
            using (var conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                // All rows are written in this one transaction and committed only after the last
                // line, so an error on any line undoes every earlier row of the file.
                var trans = conn.BeginTransaction();

                using (StreamReader sr = new StreamReader(dateiname, Encoding.Default))
                {
                    try
                    {
                        // Peek returns -1 at end of file, so the loop reads until the file is
                        // exhausted. A trailing empty line still reaches Split and then fails on
                        // values[1].
                        while (sr.Peek() != -1)
                        {
                            string line = sr.ReadLine();

                            if (zeilennr > 0)
                            {
                                // Splitting is plain, with no quoting, so a semicolon inside a
                                // field moves all following values one column right. A line with
                                // fewer than 15 fields throws on indexing, which leads to the
                                // rollback.
                                string[] values = line.Split(';');

                                // Fixed column order of the file: Land, Nummer, Finanzamt, Bezirk,
                                // Strasse, Plz, Ort, Telefon, Mobil, Fax, Anmerkung,
                                // Bankverbindung, IBAN, BIC, DVR. Any fields after the 15th are
                                // ignored.
                                Land = values[0];
                                Nummer = cHelper.VarToInt(values[1]);
                                Finanzamt = values[2];
                                Bezirk = values[3];
                                Strasse = values[4];
                                Plz = values[5];
                                Ort = values[6];
                                Telefon = values[7];
                                Mobil = values[8];
                                Fax = values[9];
                                Anmerkung = values[10];
                                Bankverbindung = values[11];
                                IBAN = values[12];
                                BIC = values[13];
                                DVR = values[14];

                                // The object itself serves as the row buffer. Properties that are
                                // not assigned above keep their values from the previous line.
                                SaveToDB(conn, trans);
                                // Resets the loaded flag after each save, so the next line is
                                // saved with Geladen false, as it is after this reset.
                                Geladen = false;
                            }

                            zeilennr++;
                        }

                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Undoes the whole import and rethrows with the same message and the
                        // original exception as inner exception.
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }
        }
    }
}
