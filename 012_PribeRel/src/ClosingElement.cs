/*
 * Defines a position record for a cJahresabschluss_Aufbau layout and a database-backed
 * posting-text template. cJahresabschluss_Aufbau_Position is a plain JSON-serializable record that
 * cJahresabschluss_Aufbau fills from its position table and writes back to it.
 * cBuchungstextvorlage validates itself and, on SQL Server, restricts its list view to one
 * Mandant. It creates its own table. It also turns its template text into a posting text for a
 * cBuchungszeile by replacing placeholders with line values and with account data read through
 * cSachkonto.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;

using RalvaFen;

using QuavoLix;
using QuavoLix.Core;
using QuavoLix.UI.Grid;

namespace PribeRel
{
    /// <summary>
    /// One row of a cJahresabschluss_Aufbau layout. cJahresabschluss_Aufbau.LoadFromDB creates one
    /// per database row, and its SaveToDB writes back Position, Nummerierung,
    /// GliederungskennzahlNr, Ebene, the formula fields and the print flags. Gliederungskennzahl,
    /// GKZNr, Formel, Aktiva and InternalGUID are not saved.
    /// </summary>
    public class cJahresabschluss_Aufbau_Position : ICloneable
    {
        /// <summary>
        /// Sort key. LoadFromDB reads positions ordered by this value, and SaveToDB writes it
        /// unchanged, so gaps or duplicates stay as they are.
        /// </summary>
        [QuavoLix.Core.SerializeToJsonAttribute(true)]
        public int Position { get; set; }

        /// <summary>
        /// Stored in the Bezeichnung column of Jahresabschluss_Aufbau_Positionen. LoadFromDB reads
        /// it back through the alias Nummerierung.
        /// </summary>
        [QuavoLix.Core.SerializeToJsonAttribute(true)]
        public string Nummerierung { get; set; } 

        /// <summary>
        /// Display text built on load: the key figure's name, or the Formelbezeichnung for formula
        /// rows, prefixed with three spaces per Ebene.
        /// </summary>
        [QuavoLix.Core.SerializeToJsonAttribute(true)]
        public string Gliederungskennzahl { get; set; }

        /// <summary>
        /// Filled on load from the GKZNr column of the joined Gliederungskennzahlen row, not from
        /// the position table's own GKZNr column. A value of 0 marks a formula row.
        /// </summary>
        [QuavoLix.Core.SerializeToJsonAttribute(true)]
        public int GKZNr { get; set; }

        /// <summary>
        /// Nr of the linked Gliederungskennzahlen row. SaveToDB writes it into the position table's
        /// GKZNr column, or NULL when it is 0.
        /// </summary>
        [QuavoLix.Core.SerializeToJsonAttribute(true)]
        public int GliederungskennzahlNr { get; set; }

        [QuavoLix.Core.SerializeToJsonAttribute(true)]
        public int Ebene { get; set; }

        [QuavoLix.Core.SerializeToJsonAttribute(true)]
        public string Formelbezeichnung { get; set; }

        [QuavoLix.Core.SerializeToJsonAttribute(true)]
        public string Formelinhalt { get; set; }

        /// <summary>
        /// Set on load to true exactly when GKZNr is 0.
        /// </summary>
        [QuavoLix.Core.SerializeToJsonAttribute(true)]
        public bool Formel { get; set; }

        [QuavoLix.Core.SerializeToJsonAttribute(true)]
        public bool Immer_drucken { get; set; }

        [QuavoLix.Core.SerializeToJsonAttribute(true)]
        public bool Neue_Seite { get; set; }

        [QuavoLix.Core.SerializeToJsonAttribute(true)]
        public int Gliederung { get; set; }

        [QuavoLix.Core.SerializeToJsonAttribute(true)]
        public bool B100_Prozent { get; set; }

        /// <summary>
        /// Set to true on load only when Gliederung equals 2, the value of JA_Gliederung_Aktiva;
        /// otherwise it keeps its default false.
        /// </summary>
        [QuavoLix.Core.SerializeToJsonAttribute(true)]
        public bool Aktiva { get; set; }

        /// <summary>
        /// A new GUID is generated on every load and never saved, so it identifies a position only
        /// within one loaded list.
        /// </summary>
        [QuavoLix.Core.SerializeToJsonAttribute(true)]
        public string InternalGUID { get; set; }

        /// <summary>
        /// Values for Gliederung. LoadFromDB compares Gliederung against 2, which is
        /// JA_Gliederung_Aktiva.
        /// </summary>
        public const int JA_Gliederung_GuV = 1;
        public const int JA_Gliederung_Aktiva = 2;
        public const int JA_Gliederung_Passiva = 3;
        public const int JA_Gliederung_KER = 4;
        public const int JA_Gliederung_Kostenhierarchie = 5;

        /// <summary>
        /// MemberwiseClone copies every property. All of them are value types or immutable strings,
        /// so the copy can be changed without affecting the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Posting-text template stored in table Buchungstextvorlage. On SQL Server each row belongs to
    /// one Mandant.
    /// </summary>
    public class cBuchungstextvorlage : QuavoLix.Core.cDatabaseObject
    {
        private const string objectGUID = "{18FE76A0-2343-4DCB-9863-B165D7537A77}";

        [QuavoLix.Core.IsFeldAttribute(true), QuavoLix.Core.IsPrimaryKeyAttribute(true), QuavoLix.Core.DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }

        [QuavoLix.Core.IsFeldAttribute(true), QuavoLix.Core.DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = QuavoLix.UI.Grid.cGridDisplayColumn.enSortOrder.Ascending)]
        public string Bezeichnung { get; set; }

        [QuavoLix.Core.IsFeldAttribute(true), QuavoLix.Core.DisplayInGrid(Columnname = "Buchungstext", ColumnCaption = "Buchungstext", Visible = true, VisibleIndex = 2)]
        public string Buchungstext { get; set; }

        /// <summary>
        /// Mapped as a column only for SQL Server, which matches DatenbanktabelleErstellen, where
        /// only the SQL Server table has a Mandant column.
        /// </summary>
        [QuavoLix.Core.IsFeldAttribute(true, QuavoLix.Core.IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        public cBuchungstextvorlage(string connectionstring, cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;
            this.Tabellenname = "Buchungstextvorlage";
            this.ObjectGUID = cBuchungstextvorlage.objectGUID;
            this.DisplayMember = "Bezeichnung";
            this.ValueMember = "Nr";
            this.NeuSpeichernText = "Soll die neue Buchungstextvorlage gespeichert werden?";
            this.AenderungenSpeichernText = "Sollen die Änderungen des aktuellen Buchungstextvorlage gespeichert werden?";
            this.NeuFormText = "Buchungstextvorlage neu";
            this.BearbeitenFormText = "Buchungstextvorlage bearbeiten";
            this.LoeschenFrageText = "Buchungstextvorlage löschen?";
            this.LoeschenFrageTextMehrfach = "Markierte Buchungstextvorlage löschen?";
        }

        public enum enValidation
        {
            OK,
            BezeichnungLaengeNull,
            TextlaengeNull,
            BezeichnungVorhanden,
        }

        /// <summary>
        /// Checks run in order and the first failure is returned: empty Bezeichnung, then empty
        /// Buchungstext, then a name already in use. The result is an enValidation boxed as object.
        /// </summary>
        public override object ValidateObject()
        {
            if (string.IsNullOrEmpty(Bezeichnung))
                return enValidation.BezeichnungLaengeNull;
            if (string.IsNullOrEmpty(Buchungstext))
                return enValidation.TextlaengeNull;
            // The database lookup runs only when Geladen is false. On SQL Server the count is
            // limited to the same Mandant; on other providers it covers the whole table.
            if (!this.Geladen)
            {
                string sqlString = "SELECT COUNT(Nr) AS myCounter FROM " + this.Tabellenname + " WHERE Bezeichnung=@Bezeichnung";
                if (this.Provider == cConnection.enProvider.SQLServer)
                    sqlString += " AND Mandant=@Mandant";
                using (cConnection connection = new cConnection(this.Provider, this.ConnectionString))
                {
                    connection.Open();
                    using (cCommand command = new cCommand(sqlString, connection))
                    {
                        command.Parameters.Add(new cParameter("@Bezeichnung", (object)this.Bezeichnung));
                        if (this.Provider == cConnection.enProvider.SQLServer)
                            command.Parameters.Add(new cParameter("@Mandant", (object)this.Mandant));
                        // Any existing row with this Bezeichnung, for example a count of 1, yields
                        // BezeichnungVorhanden.
                        if (cHelper.VarToInt(command.ExecuteScalar()) > 0)
                            return enValidation.BezeichnungVorhanden;
                    }
                }
            }
            return enValidation.OK;
        }

        /// <summary>
        /// On SQL Server the Mandant filter is appended as literal text and joined with AND, so a
        /// non-empty where must already start with WHERE. Example: where " WHERE Nr&gt;10" with
        /// Mandant 3 becomes " WHERE Nr&gt;10 AND Buchungstextvorlage.Mandant=3".
        /// </summary>
        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            if (this.Provider == cConnection.enProvider.SQLServer)
            {
                if (string.IsNullOrEmpty(where))
                    where = " WHERE " + this.Tabellenname + ".Mandant=" + this.Mandant.ToString();
                else
                    where = where + " AND " + this.Tabellenname + ".Mandant=" + this.Mandant.ToString();
            }
            return base.TableView(where, orderby, parameter);
        }

        /// <summary>
        /// Passes the arguments to the base unchanged; no Mandant condition is added here.
        /// </summary>
        public override System.Threading.Tasks.Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
        {
            return base.TableViewAsync(where, orderby, parameter);
        }

        /// <summary>
        /// Reports success for every version without altering the table.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }

        /// <summary>
        /// Runs on the given connection without a transaction. Only the SQL Server layout includes
        /// the Mandant column, declared NOT NULL.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            string commandText = "";
            if (this.Provider == cConnection.enProvider.SQLServer)
                commandText = "CREATE TABLE [Buchungstextvorlage] ([Nr] int, [Bezeichnung] nvarchar(50), [Buchungstext] nvarchar(255), [Mandant] int NOT NULL)";
            else
                commandText = "CREATE TABLE [Buchungstextvorlage] ([Nr] Long, [Bezeichnung] VarChar(50), [Buchungstext] VarChar(255))";
            using (cCommand cmd = new cCommand(commandText, conn))
                cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns an empty string for an empty template. Each placeholder is replaced wherever it
        /// occurs. A placeholder with no data found stays in the text unchanged, except %Meldetra
        /// Firmenname%, which is removed when neither account is a debtor or creditor account.
        /// </summary>
        public string BuchungstextErstellen(PribeRel.Buchen.cBuchungszeile zeile)
        {
            string buchungstext = Buchungstext;
            if (string.IsNullOrEmpty(buchungstext))
                return string.Empty;
            // If a line value such as Belegkreis is null, String.Replace removes the placeholder
            // from the text.
            buchungstext = buchungstext.Replace("%Belegkreis%", zeile.Belegkreis);
            buchungstext = buchungstext.Replace("%Belegnummer%", zeile.Belegnummer);
            // ToShortDateString formats with the current culture. Replacing %Belegdatum% first
            // leaves the longer date placeholders intact, because in them no % directly follows
            // Belegdatum.
            buchungstext = buchungstext.Replace("%Belegdatum%", zeile.Belegdatum.ToShortDateString());
            // The format pads single-digit months to two digits, for example 3 becomes "03".
            buchungstext = buchungstext.Replace("%Belegdatum Monat%", string.Format("{0:0#}", zeile.Belegdatum.Month));
            buchungstext = buchungstext.Replace("%Belegdatum Jahr%", zeile.Belegdatum.Year.ToString());
            // Takes the last two digits of a four-digit year, for example 2024 gives "24".
            buchungstext = buchungstext.Replace("%Belegdatum Jahr 2stellig%", zeile.Belegdatum.Year.ToString().Substring(2, 2));
            buchungstext = buchungstext.Replace("%OP-Nummer%", zeile.OPNummer);
            // The account lookup runs only when the placeholder is present. Sollkonto_Nr.Value is
            // read at that point, so a line without a debit account number throws
            // InvalidOperationException only in that case.
            if (buchungstext.IndexOf("%Sollkontobezeichnung%") >= 0)
            {
                ListDictionary where = new ListDictionary();
                where.Add("Nr", zeile.Sollkonto_Nr.Value);
                using (DataTable table = new cSachkonto(this.ConnectionString, this.Provider).ErmittleTabellenWerte(where, new string[] { "Bezeichnung" }))
                {
                    if (table.Rows.Count > 0)
                        buchungstext = buchungstext.Replace("%Sollkontobezeichnung%", cHelper.VarToString(table.Rows[0]["Bezeichnung"]));
                }
            }
            if (buchungstext.IndexOf("%Habenkontobezeichnung%") >= 0)
            {
                ListDictionary where = new ListDictionary();
                where.Add("Nr", zeile.Habenkonto_Nr.Value);
                using (DataTable table = new cSachkonto(this.ConnectionString, this.Provider).ErmittleTabellenWerte(where, new string[] { "Bezeichnung" }))
                {
                    if (table.Rows.Count > 0)
                        buchungstext = buchungstext.Replace("%Habenkontobezeichnung%", cHelper.VarToString(table.Rows[0]["Bezeichnung"]));
                }
            }
            // The debit account is checked first. When both accounts are debtor or creditor
            // accounts, the company name comes from the debit account.
            if (buchungstext.IndexOf("%Meldetra Firmenname%") >= 0)
            {
                int? kontoNr = null;
                if (zeile.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto || zeile.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                    kontoNr = zeile.Sollkonto_Nr;
                else if (zeile.Habenkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto || zeile.Habenkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                    kontoNr = zeile.Habenkonto_Nr;
                if (kontoNr.HasValue)
                {
                    ListDictionary where = new ListDictionary();
                    where.Add("Nr", kontoNr.Value);
                    using (DataTable table = new cSachkonto(this.ConnectionString, this.Provider).ErmittleTabellenWerte(where, new string[] { "Firmenname" }))
                    {
                        if (table.Rows.Count > 0)
                            buchungstext = buchungstext.Replace("%Meldetra Firmenname%", cHelper.VarToString(table.Rows[0]["Firmenname"]));
                    }
                }
                else
                    buchungstext = buchungstext.Replace("%Meldetra Firmenname%", string.Empty);
            }
            // Cuts the result to 255 characters, the size of the Buchungstext column created by
            // DatenbanktabelleErstellen.
            if (buchungstext.Length > 255)
                buchungstext = buchungstext.Substring(0, 255);
            return buchungstext;
        }
    }
}
