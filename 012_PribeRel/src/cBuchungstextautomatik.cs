using QuavoLix;
using QuavoLix.Core;
using RalvaFen;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;

namespace PribeRel
{
    /// <summary>
    /// Stores a booking-text template (Automatik) under a unique name (Bezeichnung) and fills its
    /// %...% placeholders from an open item and the supplier or customer record it belongs to.
    /// </summary>
    public class cBuchungstextautomatik : cDatabaseObject
    {
        /// <summary>
        /// Die eindeutige Kennung des DatabaseObjekts
        /// </summary>
        private const string objectGUID = "{80B397AD-32F9-4E5E-82AA-B4FE6FCF8156}";

        /// <summary>
        /// Mögliche Rückgabewerte der ValidateObject
        /// </summary>
        public enum enValidation
        {
            OK,
            KeineBezeichnung,
            KeineAutomatik,
            BezeichnungVorhanden
        }

        #region "Properties"

        [IsFeld(true)]
        [IsPrimaryKeyAttribute(true)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1)]
        [DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1)]
        public string Bezeichnung { get; set; }

        [IsFeld(true)]
        public string Automatik { get; set; }

        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        #endregion

        /// <summary>
        /// List of all variables for automatik text
        /// </summary>
        public List<string> Variablen { get; set; }

        #region Constructor
        /// <summary>
        /// Erstellt eine Instanz des Objekts
        /// </summary>
        /// <param name="connectionstring">der Connectionstring der aktuellen Datenbank</param>
        /// <param name="provider">der verwendete Provider</param>
        public cBuchungstextautomatik(string connectionstring, cConnection.enProvider provider)
        {

            this.ConnectionString = connectionstring;
            this.Provider = provider;
            this.Tabellenname = "Buchungstextautomatik";
            this.ObjectGUID = objectGUID;
            this.DisplayMember = "Bezeichnung";
            this.ValueMember = "Nr";
            this.NeuSpeichernText = "Soll die neue Buchungstextautomatik gespeichert werden?";
            this.AenderungenSpeichernText = "Sollen die Änderungen der aktuellen Buchungstextautomatik gespeichert werden?";
            this.NeuFormText = "Buchungstextautomatik neu";
            this.BearbeitenFormText = "Buchungstextautomatik bearbeiten";
            this.LoeschenFrageText = "Buchungstextautomatik löschen?";
            this.LoeschenFrageTextMehrfach = "Markierte Buchungstextautomatiken löschen?";

            // These are the placeholders the Build methods replace. A token not in this list stays
            // in the text unchanged, and adding a token here does nothing unless both Build
            // methods also replace it.
            Variablen = new List<string>();
            Variablen.Add("%OPNummer%");
            Variablen.Add("%Belegnummer%");
            Variablen.Add("%Belegdatum%");
            Variablen.Add("%Belegkreis%");
            Variablen.Add("%Buchungstext%");
            Variablen.Add("%Meldetra_KdNr%");
            Variablen.Add("%Meldetra_Firmenname%");
            Variablen.Add("%Meldetra_Zusatz%");
            Variablen.Add("%Meldetra_Straße%");
            Variablen.Add("%Meldetra_Land%");
            Variablen.Add("%Meldetra_Plz%");
            Variablen.Add("%Meldetra_Ort%");
        }
        #endregion
        /// <summary>
        /// Validierung der Inhalte vor dem Speichern. Nur bei OK wird das Objekt gespeichert.
        /// </summary>
        /// <returns>ein enValidation Enum</returns>
        public override object ValidateObject()
        {
            //Bezeichnung muss immer ausgefüllt sein
            if (String.IsNullOrEmpty(this.Bezeichnung))
            {
                return enValidation.KeineBezeichnung;
            }

            //Bezeichnung darf von keinem anderen Objekt in der selben Tabelle verwendet sein
            if (this.Geladen == false)
            {
                using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
                {
                    //Datenbankverbindung aufbauen
                    conn.Open();

                    //prüfen, ob der neue Name in einem bestehenden Datensatz verwendet wird, wenn ja Abbruch
                    string commandString = String.Empty;
                    // With Access the table has no Mandant column, so the name must be
                    // unique across the whole table. The other providers count only rows of the
                    // same Mandant.
                    if (this.Provider == cConnection.enProvider.Access)
                    {
                        commandString = "SELECT COUNT(Nr) FROM " + this.Tabellenname + " WHERE Bezeichnung=@Bezeichnung";
                    }
                    else
                    {
                        commandString = "SELECT COUNT(Nr) FROM " + this.Tabellenname + " WHERE Bezeichnung=@Bezeichnung AND Mandant=@Mandant";
                    }
                    using (cCommand cmd = new cCommand(commandString, conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Bezeichnung", Bezeichnung));
                        // The @Mandant parameter is added only for SQL Server. Any other provider
                        // that is not Access gets a query that names @Mandant without a
                        // value being supplied.
                        if (this.Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }
                        // A name already in use is reported before the Automatik check, so a
                        // record with neither a free name nor a template returns
                        // BezeichnungVorhanden.
                        if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
                        {
                            return enValidation.BezeichnungVorhanden;
                        }
                    }
                }
            }

            //Feld muss ausgefüllt sein
            if (String.IsNullOrEmpty(this.Automatik))
            {
                return enValidation.KeineAutomatik;
            }

            return enValidation.OK;
        }

        /// <summary>
        /// Aktualisieren der Datenbank bei Version update
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="trans"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }

        /// <summary>
        /// An empty template gives an empty string, and no supplier is loaded in that case. OP
        /// fields are replaced first and supplier fields second, so a placeholder that turns up
        /// inside an OP value is also replaced by supplier data.
        /// </summary>
        public string BuildBuchungstextFromKreditorenOP(cKreditoren_OP kreditorOP)
        {
            if (String.IsNullOrEmpty(Automatik))
            {
                return string.Empty;
            }

            string BT = Automatik
                .Replace("%OPNummer%", kreditorOP.OPNummer)
                .Replace("%Belegnummer%", kreditorOP.Belegnummer)
                .Replace("%Belegdatum%", kreditorOP.Belegdatum.ToShortDateString())
                .Replace("%Belegkreis%", kreditorOP.Belegkreis)
                .Replace("%Buchungstext%", cHelper.VarToString(kreditorOP.Buchungstext));

            //Kreditor einlesen
            var kreditor = new cKreditor(this.ConnectionString, this.Provider);
            ListDictionary parameter = new ListDictionary();
            // The supplier is loaded by its Nr, taken from the OP's Kontonummer. The text for
            // %Meldetra_KdNr% comes from the loaded record's own Kontonummer.
            parameter.Add("Nr", kreditorOP.Kontonummer);
            kreditor.LoadFromDB(null, parameter);

            return BT
                .Replace("%Meldetra_KdNr%", kreditor.Kontonummer)
                .Replace("%Meldetra_Firmenname%", kreditor.Firmenname)
                .Replace("%Meldetra_Zusatz%", kreditor.Zusatz)
                .Replace("%Meldetra_Straße%", kreditor.Strasse)
                .Replace("%Meldetra_Land%", kreditor.Land)
                .Replace("%Meldetra_Plz%", kreditor.PLZ)
                .Replace("%Meldetra_Ort%", kreditor.Ort);
        }

        /// <summary>
        /// Works like BuildBuchungstextFromKreditorenOP, but the %Meldetra_...% data comes from the
        /// customer record.
        /// </summary>
        public string BuildBuchungstextFromDebitorenOP(cDebitoren_OP debitorOP)
        {
            if (String.IsNullOrEmpty(Automatik))
            {
                return string.Empty;
            }

            string BT = Automatik
                .Replace("%OPNummer%", debitorOP.OPNummer)
                .Replace("%Belegnummer%", debitorOP.Belegnummer)
                .Replace("%Belegdatum%", debitorOP.Belegdatum.ToShortDateString())
                .Replace("%Belegkreis%", debitorOP.Belegkreis)
                .Replace("%Buchungstext%", cHelper.VarToString(debitorOP.Buchungstext));

            //Debitor einlesen
            var debitor = new cDebitor(this.ConnectionString, this.Provider);
            ListDictionary parameter = new ListDictionary();
            parameter.Add("Nr", debitorOP.Kontonummer);
            debitor.LoadFromDB(null, parameter);

            return BT
                .Replace("%Meldetra_KdNr%", debitor.Kontonummer)
                .Replace("%Meldetra_Firmenname%", debitor.Firmenname)
                .Replace("%Meldetra_Zusatz%", debitor.Zusatz)
                .Replace("%Meldetra_Straße%", debitor.Strasse)
                .Replace("%Meldetra_Land%", debitor.Land)
                .Replace("%Meldetra_Plz%", debitor.PLZ)
                .Replace("%Meldetra_Ort%", debitor.Ort);
        }

        /// <summary>
        /// Datenbanktabelle erstellen
        /// </summary>
        /// <param name="conn">Datenbankverbindung</param>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            // The table and, for Access, the unique index are created in one transaction,
            // so if the index fails the table is rolled back as well.
            DbTransaction trans = conn.BeginTransaction();
            try
            {
                string commandString = string.Empty;

                //Tabelle
                if (this.Provider == cConnection.enProvider.Access)
                {
                    // Without a Mandant column this provider enforces unique names through the
                    // index below. The other providers create no index, so there uniqueness
                    // depends only on ValidateObject.
                    commandString = "CREATE TABLE [Buchungstextautomatik] ([Nr] Long PRIMARY KEY, [Bezeichnung] VarChar(255), [Automatik] LongText)";
                }
                else
                {
                    commandString = "CREATE TABLE [Buchungstextautomatik] ([Nr] int PRIMARY KEY, [Bezeichnung] nvarchar(255), [Automatik] nvarchar(max), [Mandant] int NOT NULL)";
                }
                using (cCommand cmd = new cCommand(commandString, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                //Index
                if (this.Provider == cConnection.enProvider.Access)
                {
                    commandString = "CREATE UNIQUE INDEX [Index_Bezeichnung] ON [Buchungstextautomatik] ([Bezeichnung]) WITH DISALLOW NULL";
                    using (cCommand cmd = new cCommand(commandString, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }

                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                // The original exception is kept as InnerException, while the message is copied to
                // the outer exception.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Beim Einlesen in den Grid wird die Where-Clause erweitert um den Filter Mandant
        /// </summary>
        /// <param name="where"></param>
        /// <param name="orderby"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            // Only SQL Server filters the grid by Mandant. Mandant is written into the SQL as
            // text, so a null Mandant gives "Mandant=" with nothing after it.
            if (this.Provider == cConnection.enProvider.SQLServer)
            {
                if (string.IsNullOrEmpty(where))
                {
                    where = " WHERE " + this.Tabellenname + ".Mandant=" + this.Mandant.ToString();
                }
                else
                {
                    where += " AND " + this.Tabellenname + ".Mandant=" + this.Mandant.ToString();
                }
            }

            return base.TableView(where, orderby, parameter);
        }
    }
}
