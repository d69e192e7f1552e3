/*
 * Represents one dunning notice (a "Mahnung") and its positions, and moves it between objects and
 * the "Mahnungen", "Mahnungen_Positionen", "Mahnlauf" and "Debitoren_OP" tables through the
 * cConnection and cCommand wrappers. Attributes on the properties mark which ones are table fields
 * and how they appear in grids and dropdowns, while the overridden methods create and upgrade the
 * table, list rows, load, save and delete. Loading pulls the header through the base class, then
 * each position, the account number and the currency code. Saving rewrites every position row and
 * pushes each position's dunning level onto its open item. Rueckgaengig reverses a dunning run for
 * this notice, and MahnstatusSetzen recomputes the status from the remaining open amounts.
 */
using QuavoLix;
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using RalvaFen;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;

namespace PribeRel {
    /// <summary>
    /// A database object whose header row lives in "Mahnungen" and whose positions are held in
    /// Positionen, so most operations touch several tables in sequence.
    /// </summary>
    public class cMahnung : cDatabaseObject {
        /// <summary>
        /// Running sum of the loaded positions' Betrag values, rebuilt from zero on every
        /// LoadFromDB call and exposed read-only through GesamtbetragAusstandPositionen.
        /// </summary>
        private double _gesamtbetragAusstandPositionen;

        /// <summary>
        /// Status values written by MahnstatusSetzen; the Status column is 11 characters wide,
        /// which exactly fits "Teilzahlung".
        /// </summary>
        public const string MahnstatusOffen = "Offen";
        public const string MahnstatusBeglichen = "Beglichen";
        public const string MahnstatusTeilzahlung = "Teilzahlung";
        /// <summary>
        /// Handed to the base class as ObjectGUID in the constructor.
        /// </summary>
        private const string objectGUID = "{2A2BC30A-7B46-48C8-833F-4F7056DC85E4}";

        /// <summary>
        /// Primary key; RowView, SaveToDB, DeleteFromDB and every status update address the row by
        /// this number, and positions are linked to it through Mahnungennr.
        /// </summary>
        [IsFeldAttribute(true)]
        [IsPrimaryKeyAttribute(true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }

        /// <summary>
        /// Account number used to join "Konten" in TableView and to look up Kontonummer in
        /// LoadFromDB.
        /// </summary>
        [IsFeld(true)]
        public int Konto { get; set; }

        /// <summary>
        /// Not a table field: filled from "Konten" by LoadFromDB and by the join in TableView, and
        /// used in the log lines built by MahnstatusSetzen.
        /// </summary>
        [DisplayInDropdown(Columnname = "Kontonummer", ColumnCaption = "Kontonummer", Visible = true, VisibleIndex = 1, SortIndex = 1, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        [DisplayInGrid(Columnname = "Kontonummer", ColumnCaption = "Kontonummer", Visible = true, VisibleIndex = 1, SortIndex = 1, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        public string Kontonummer { get; set; }

        /// <summary>
        /// Currency reference; zero or null makes LoadFromDB leave WaehrungISOCode empty instead of
        /// querying "Waehrungen".
        /// </summary>
        [IsFeldAttribute(true)]
        public short? Waehrungennr { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Datum", ColumnCaption = "Datum", Visible = true, VisibleIndex = 3, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        [DataType(DataType = cParameter.enDataType.Date)]
        public DateTime Datum { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Firmenname", ColumnCaption = "Firmenname", Visible = true, VisibleIndex = 2)]
        public string Firmenname { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Zusatz", ColumnCaption = "Zusatz", Visible = false, VisibleIndex = -1)]
        public string Zusatz { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Strasse", ColumnCaption = "Strasse", Visible = false, VisibleIndex = -1)]
        public string Strasse { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Land", ColumnCaption = "Land", Visible = false, VisibleIndex = -1)]
        public string Land { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "PLZ", ColumnCaption = "PLZ", Visible = false, VisibleIndex = -1)]
        public string PLZ { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Ort", ColumnCaption = "Ort", Visible = false, VisibleIndex = -1)]
        public string Ort { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "EMailadresse", ColumnCaption = "E-Mailadresse", Visible = false, VisibleIndex = -1)]
        public string EMailadresse { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Telefon", ColumnCaption = "Telefon", Visible = false, VisibleIndex = -1)]
        public string Telefon { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Mobil", ColumnCaption = "Mobil", Visible = false, VisibleIndex = -1)]
        public string Mobil { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Fax", ColumnCaption = "Fax", Visible = false, VisibleIndex = -1)]
        public string Fax { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Anmerkung", ColumnCaption = "Anmerkung", Visible = false, VisibleIndex = -1)]
        public string Anmerkung { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Ansprechpartner", ColumnCaption = "Ansprechpartner", Visible = false, VisibleIndex = -1)]
        public string Ansprechpartner { get; set; }

        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Mahnstufe", ColumnCaption = "Mahnstufe", Visible = true, VisibleIndex = 2, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 0)]
        [DisplayInGrid(Columnname = "Mahnstufe", ColumnCaption = "Mahnstufe", Visible = true, VisibleIndex = 4, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 0)]
        public int Mahnstufe { get; set; }

        /// <summary>
        /// Compared against the summed outstanding amount in MahnstatusSetzen and must be non-zero
        /// for ValidateObject to pass.
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Mahnbetrag", ColumnCaption = "Mahnbetrag", Visible = true, VisibleIndex = 3, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        [DisplayInGrid(Columnname = "Mahnbetrag", ColumnCaption = "Mahnbetrag", Visible = true, VisibleIndex = 5, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Mahnbetrag { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Mahngebuehren", ColumnCaption = "Mahngebühren", Visible = true, VisibleIndex = 6, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Mahngebuehren { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Verzugszinsen", ColumnCaption = "Verzugszinsen", Visible = true, VisibleIndex = 7, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Verzugszinsen { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "SonstGebuehren", ColumnCaption = "sonstige Gebühren", Visible = true, VisibleIndex = 8, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double SonstGebuehren { get; set; }

        /// <summary>
        /// Must also be non-zero for ValidateObject to return OK.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Gesamtbetrag", ColumnCaption = "Gesamtbetrag", Visible = true, VisibleIndex = 9, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Gesamtbetrag { get; set; }

        [IsFeldAttribute(true)]
        public double? Kurs { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Rechnungsnr", ColumnCaption = "Rechnungsnr", Visible = false, VisibleIndex = -1)]
        public string Rechnungsnr { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Rechnungsdatum", ColumnCaption = "Rechnungsdatum", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        public DateTime? Rechnungsdatum { get; set; }

        [IsFeld(true)]
        public DateTime? Valutadatum { get; set; }

        /// <summary>
        /// Stored in the "historisch" column; TableView filters on it against HistorieAnsicht.
        /// </summary>
        [IsFeld(true)]
        public bool Historisch { get; set; }

        /// <summary>
        /// Written into each open item's zuletzt_gemahnt column when SaveToDB stores the positions.
        /// </summary>
        [IsFeld(true)]
        [DataType(DataType = cParameter.enDataType.Date)]
        public DateTime Mahnlauf_Datum { get; set; }

        /// <summary>
        /// Mirrors the "gedruckt" column, which the GedrucktStatusAendern overloads can change
        /// directly in the database.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "gedruckt", ColumnCaption = "Gedruckt", Visible = true, VisibleIndex = 10, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool Gedruckt { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "geaendert_am", ColumnCaption = "Geändert am", Visible = true, VisibleIndex = 11, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.DateTime)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime Geaendert_am { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "geaendert_von", ColumnCaption = "Geändert von", Visible = true, VisibleIndex = 12)]
        public string Geaendert_von { get; set; }

        [IsFeldAttribute(true)]
        [DataType(DataType = cParameter.enDataType.Date)]
        public DateTime? ValutadatumEingabe { get; set; }

        [IsFeldAttribute(true)]
        [DataType(DataType = cParameter.enDataType.Date)]
        public DateTime? ZahlbarBis { get; set; }

        [IsFeldAttribute(true)]
        [DataType(DataType = cParameter.enDataType.Date)]
        public DateTime? ZahlungenBeruecksichtigtBis { get; set; }

        /// <summary>
        /// Empty is treated as Offen by MahnstatusSetzen when it decides whether the status
        /// changed.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Status", ColumnCaption = "Status", Visible = false, VisibleIndex = -1)]
        public string Status { get; set; }

        [IsFeld(true)]
        public bool BulkEmail { get; set; }

        [IsFeldAttribute(true)]
        public DateTime? BulkEMailDatum { get; set; }

        /// <summary>
        /// Field only for SQL Server, matching the extra Mandant column that
        /// DatenbanktabelleErstellen creates only in the SQL Server table; TableView adds it to the
        /// filter there.
        /// </summary>
        [IsFeldAttribute(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        /// <summary>
        /// Grid column filled by the "WaehrungenISOCode" alias in TableView; it is not set by
        /// LoadFromDB.
        /// </summary>
        [DisplayInGrid(Columnname = "WaehrungenISOCode", ColumnCaption = "Währungen ISO Code", Visible = false, VisibleIndex = -1)]
        public string WaehrungenISOCode { get; set; }

        /// <summary>
        /// Example: positions with Betrag 19.99 and 5.01 give 25.00 after loading.
        /// </summary>
        public double GesamtbetragAusstandPositionen { get { return _gesamtbetragAusstandPositionen; } }

        /// <summary>
        /// Set by LoadFromDB from "Waehrungen", unlike WaehrungenISOCode, which only the list query
        /// fills.
        /// </summary>
        public string WaehrungISOCode { get; set; }

        /// <summary>
        /// Rewritten in full by SaveToDB and iterated by Rueckgaengig and MahnstatusSetzen, so its
        /// contents decide which open items those methods touch.
        /// </summary>
        public List<cMahnungPosition> Positionen { get; set; }
        public bool HistorieAnsicht { get; set; }

        /// <summary>
        /// Result of ValidateObject, returned boxed as object.
        /// </summary>
        public enum enValidation {
            OK = 0,
            MahnbetragNull = 1,
        }

        /// <summary>
        /// Sets the table name, the prompt texts used by the base class and the connection data
        /// that every method later uses to open its own connections.
        /// </summary>
        public cMahnung(string connectionstring, cConnection.enProvider provider) : base() {
            ConnectionString = connectionstring;
            Provider = provider;
            Tabellenname = "Mahnungen";
            ObjectGUID = objectGUID;
            NeuSpeichernText = "Soll die neue Mahnung gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen der aktuellen Mahnung gespeichert werden?";
            NeuFormText = "Mahnung neu";
            BearbeitenFormText = "Mahnung bearbeiten";
            LoeschenFrageText = "Mahnung löschen?";
            LoeschenFrageTextMehrfach = "Markierte Mahnungen löschen?";
            DisplayMember = "";
            ValueMember = "";

            // Starts empty so SaveToDB and the status methods can iterate it even before anything
            // is loaded.
            Positionen = new List<cMahnungPosition>();
        }

        /// <summary>
        /// Rejects the notice when either the dunning amount or the total is exactly zero. Example:
        /// Mahnbetrag 120.00 with Gesamtbetrag 0 returns MahnbetragNull.
        /// </summary>
        public override object ValidateObject() {
            if (Mahnbetrag == 0 || Gesamtbetrag == 0) {
                return enValidation.MahnbetragNull;
            }
            return enValidation.OK;
        }

        /// <summary>
        /// Schema upgrade: only an Access database at version 2022 gets PLZ widened to 8
        /// characters, the width the SQL Server table already has; every other case does nothing
        /// and returns true.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version) {
            if (Provider == cConnection.enProvider.Access && version == 2022) {
                using (cCommand comm = new cCommand("ALTER TABLE " + Tabellenname + " ALTER COLUMN PLZ VarChar(8)", conn, trans)) {
                    comm.ExecuteNonQuery();
                }
            }
            return true;
        }

        /// <summary>
        /// Creates the "Mahnungen" table in the dialect of the provider; the column list matches
        /// the IsFeld properties, including the bit columns declared NOT NULL.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn) {
            string sql = string.Empty;

            if (Provider == cConnection.enProvider.Access) {
                sql = "CREATE TABLE [Mahnungen] ([Nr] Long PRIMARY KEY, [Konto] Long, [Waehrungennr] Short, [Datum] DateTime, [Firmenname] VarChar(50), [Zusatz] VarChar(50), [Strasse] VarChar(50), [Land] VarChar(2), [Plz] VarChar(6), [Ort] VarChar(50), [EMailadresse] LongText, [Telefon] VarChar(25), [Mobil] VarChar(25), [Fax] VarChar(25), [Anmerkung] VarChar(250), [Ansprechpartner] VarChar(50), [Mahnstufe] Short, [Mahnbetrag] Double, [Mahngebuehren] Double, [Verzugszinsen] Double, [SonstGebuehren] Double, [Gesamtbetrag] Double, [Kurs] Double, [Rechnungsnr] VarChar(50), [Rechnungsdatum] DateTime, [Valutadatum] DateTime, [historisch] Bit NOT NULL, [Mahnlauf_Datum] DateTime, [gedruckt] Bit NOT NULL, [geaendert_am] DateTime, [geaendert_von] VarChar(35), [ValutadatumEingabe] DateTime, [ZahlbarBis] DateTime, [ZahlungenBeruecksichtigtBis] DateTime, [Status] VarChar(11), [BulkEmail] Bit NOT NULL, [BulkEMailDatum] DateTime)";
            } else {
                // The SQL Server statement differs from the Access one by using nvarchar, float
                // and smallint, an 8-character Plz and an extra NOT NULL Mandant column.
                sql = "CREATE TABLE [Mahnungen] ([Nr] int PRIMARY KEY, [Konto] int, [Waehrungennr] smallint, [Datum] DateTime, [Firmenname] nvarchar(50), [Zusatz] nvarchar(50), [Strasse] nvarchar(50), [Land] nvarchar(2), [Plz] nvarchar(8), [Ort] nvarchar(50), [EMailadresse] nvarchar(max), [Telefon] nvarchar(25), [Mobil] nvarchar(25), [Fax] nvarchar(25), [Anmerkung] nvarchar(250), [Ansprechpartner] nvarchar(50), [Mahnstufe] smallint, [Mahnbetrag] float, [Mahngebuehren] float, [Verzugszinsen] float, [SonstGebuehren] float, [Gesamtbetrag] float, [Kurs] float, [Rechnungsnr] nvarchar(50), [Rechnungsdatum] DateTime, [Valutadatum] DateTime, [historisch] Bit NOT NULL, [Mahnlauf_Datum] DateTime, [gedruckt] Bit NOT NULL, [geaendert_am] DateTime, [geaendert_von] nvarchar(35), [ValutadatumEingabe] DateTime, [ZahlbarBis] DateTime, [ZahlungenBeruecksichtigtBis] DateTime, [Status] nvarchar(11), [BulkEmail] Bit NOT NULL, [BulkEMailDatum] DateTime, [Mandant] int NOT NULL)";
            }
            using (cCommand comm = new cCommand(sql, conn)) {
              comm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds the list query, appends the caller's where and orderby text verbatim, and returns
        /// the first result table. The where text must begin with " WHERE" and orderby with " ORDER
        /// BY", because both are concatenated straight after the FROM clause.
        /// </summary>
        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null) {
            // Joins "Konten" with an inner join, so notices whose account row is missing are not
            // listed, and "Waehrungen" with a left join so a missing currency still returns the
            // row. The Rechnungsnr and Rechnungsdatum columns each take one row from the positions
            // via TOP 1.
            string sql = @"SELECT Mahnungen.Nr, Mahnungen.Konto, Mahnungen.Datum, Mahnungen.Firmenname, Mahnungen.Zusatz, Mahnungen.Strasse, Mahnungen.Land, Mahnungen.Plz, Mahnungen.Ort, Mahnungen.EMailadresse, Mahnungen.Telefon, Mahnungen.Mobil, Mahnungen.Fax, Mahnungen.Anmerkung, Mahnungen.Ansprechpartner, Mahnungen.Mahnstufe, Mahnungen.Mahnbetrag, Mahnungen.Mahngebuehren, Mahnungen.Verzugszinsen, Mahnungen.SonstGebuehren, Mahnungen.Gesamtbetrag, Mahnungen.gedruckt, Mahnungen.geaendert_am, Mahnungen.geaendert_von, Mahnungen.Status, Konten.Kontonummer, (SELECT TOP 1 Rechnungsnr FROM Mahnungen_Positionen WHERE Mahnungennr=Mahnungen.Nr) AS Rechnungsnr, (SELECT TOP 1 Rechnungsdatum FROM Mahnungen_Positionen WHERE Mahnungennr=Mahnungen.Nr) AS Rechnungsdatum, Waehrungen.ISOCode as WaehrungenISOCode, Mahnungen.Kurs FROM (Mahnungen INNER JOIN Konten ON Mahnungen.Konto = Konten.Nr) LEFT JOIN Waehrungen ON Waehrungen.Nr = Mahnungen.Waehrungennr";

            // On SQL Server the tenant filter is added to the caller's condition, or becomes the
            // whole WHERE clause when none was given.
            if (Provider == cConnection.enProvider.SQLServer) {
                if (string.IsNullOrEmpty(where)) {
                    where = " WHERE " + Tabellenname + ".Mandant=" + Mandant.ToString();
                } else {
                    where = where + " AND " + Tabellenname + ".Mandant=" + Mandant.ToString();
                }
            }

            // The Historisch condition is always added, so the result never mixes historical and
            // current notices.
            if (!string.IsNullOrEmpty(where)) {
                sql = sql + where + " AND Historisch=@Historisch";
            } else {
                sql = sql + " WHERE Historisch=@Historisch";
            }
            if (!string.IsNullOrEmpty(orderby)) {
                sql = sql + orderby;
            }

            using (cConnection conn = new cConnection(Provider, ConnectionString)) {
                using (cCommand comm = new cCommand(sql, conn)) {
                    // @Historisch is added before the caller's parameters, so those come after it
                    // in the parameter list.
                    comm.Parameters.Add(new cParameter("@Historisch", HistorieAnsicht));
                    if (parameter != null) {
                        comm.Parameters.AddRange(parameter);                        
                    }
                    using (cDataAdapter da = new cDataAdapter(comm)) {
                        using (DataSet ds = new DataSet()) {
                            da.Fill(ds);
                            // Only the first table of the filled DataSet is returned.
                            return ds.Tables[0];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reuses TableView restricted to this notice's number, so the row carries the same joined
        /// columns and the same Historisch and tenant filters as the list.
        /// </summary>
        public override DataTable RowView() {
            string where = " WHERE Mahnungen.Nr=" + Nr.ToString();
            return TableView(where, string.Empty);
        }

        /// <summary>
        /// Loads the header through the base class with the given where values, and only when that
        /// succeeds loads the positions, the account number and the currency code on the same
        /// connection.
        /// </summary>
        public override bool LoadFromDB(cConnection conn, ListDictionary where) {
            bool locConnectionLocal = false;
            // With no connection passed, one is opened here and closed at the end; a passed
            // connection stays open for the caller.
            if (conn is null) {
                conn = new cConnection(Provider, ConnectionString);
                conn.Open();
                locConnectionLocal = true;
            }

            // Cleared before loading so a repeated load does not add to the previous total.
            _gesamtbetragAusstandPositionen = 0;

            bool erg = base.LoadFromDB(conn, where);
            if (erg) {
                // Replaced rather than cleared, so positions added in memory before the load are
                // dropped.
                Positionen = new List<cMahnungPosition>();
                // Only position numbers are read here; each position is then loaded by its key of
                // Mahnungennr and Position, in ascending order.
                using (cCommand comm = new cCommand("SELECT [Position] FROM Mahnungen_Positionen WHERE Mahnungennr=@Nr ORDER BY [Position]", conn)) {
                    comm.Parameters.Add(new cParameter("@Nr", Nr));
                    using (cDataAdapter da = new cDataAdapter(comm)) {
                        using (DataSet ds = new DataSet()) {
                            da.Fill(ds);
                            foreach (DataRow dr in ds.Tables[0].Rows) {
                                cMahnungPosition item = new cMahnungPosition(ConnectionString, Provider);
                                ListDictionary where1 = new ListDictionary();
                                where1.Add("Mahnungennr", Nr);
                                where1.Add("[Position]", cHelper.VarToInt(dr["Position"]));
                                // erg takes the result of each position load, so the method's
                                // return value reflects the last position loaded when there are
                                // any.
                                erg = item.LoadFromDB(conn, where1);
                                Positionen.Add(item);
                                // Rounded to two decimals after each addition so the running total
                                // stays at cent precision.
                                _gesamtbetragAusstandPositionen = cHelper.Round(_gesamtbetragAusstandPositionen + item.Betrag, 2);
                            }
                        }
                    }
                }
                // ExecuteScalar yields no value when the account row is missing, and VarToString
                // turns that into Kontonummer.
                using (cCommand comm = new cCommand("SELECT Kontonummer FROM Konten WHERE Nr=@Nr", conn)) {
                    comm.Parameters.Add(new cParameter("@Nr", Konto));
                    Kontonummer = cHelper.VarToString(comm.ExecuteScalar());
                }
                // VarToInt maps a null Waehrungennr to zero, which sends it to the empty-code
                // branch.
                if (cHelper.VarToInt(Waehrungennr) != 0) {
                        using (cCommand comm = new cCommand("SELECT ISOCode FROM Waehrungen WHERE Nr=@Nr", conn)) {
                            comm.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(Waehrungennr)));
                            WaehrungISOCode = cHelper.VarToString(comm.ExecuteScalar());
                        }
                    } else {
                        WaehrungISOCode = string.Empty;
                    }
            }

            // Closed only when it was opened inside this method.
            if (locConnectionLocal) {
                conn.Close();
                conn.Dispose();
            }
            return erg;
        }

        /// <summary>
        /// Saves the header through the base class, then in a transaction deletes all stored
        /// position rows of this notice and writes Positionen back. It also updates each position's
        /// open item in "Debitoren_OP", so saving repeats the dunning effect on those open items.
        /// </summary>
        public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null) {
            bool connectionLocal = false;
            if (conn is null) {
                conn = new cConnection(Provider, ConnectionString);
                conn.Open();
                connectionLocal = true;
            }
            bool erg = base.SaveToDB(conn, transaction, gridview);
            if (erg) {
                // The transaction argument is reassigned here; the position work runs in a new
                // transaction begun on conn, after the header save. If any step throws, Commit is
                // not reached.
                using (transaction = conn.BeginTransaction()) {
                    string sql = string.Empty;
                    // Access expects "DELETE *" while SQL Server uses plain "DELETE FROM", a split
                    // repeated in DeleteFromDB.
                    if (Provider == cConnection.enProvider.Access) {
                        sql = "DELETE * FROM Mahnungen_Positionen WHERE Mahnungennr=@Mahnungennr";
                    } else {
                        sql = "DELETE FROM Mahnungen_Positionen WHERE Mahnungennr=@Mahnungennr";
                    }
                    using (cCommand comm = new cCommand(sql, conn, transaction)) {
                        comm.Parameters.Add(new cParameter("@Mahnungennr", Nr));
                        comm.ExecuteNonQuery();
                    }
                    // Positions are renumbered 1, 2, 3… in list order and linked to this notice's
                    // Nr before saving, so the stored order follows the list.
                    int pos = 1;
                    foreach (cMahnungPosition p in Positionen) {
                        p.Position = pos;
                        p.Mahnungennr = Nr;
                        p.SaveToDB(conn, transaction);
                        // Copies the position's dunning level onto its open item and stamps it
                        // with the dunning run date, the values that Rueckgaengig later steps
                        // back.
                        using (cCommand comm = new cCommand("UPDATE Debitoren_OP SET Mahnstufe=@Mahnstufe, zuletzt_gemahnt=@zuletztGemahnt WHERE Nr=@Nr", conn, transaction)) {
                            comm.Parameters.Add(new cParameter("@Mahnstufe", p.Mahnstufe));
                            comm.Parameters.Add(new cParameter("@zuletztGemahnt", Mahnlauf_Datum));
                            comm.Parameters.Add(new cParameter("@Nr", p.Debitoren_OPNr));
                            comm.ExecuteNonQuery();
                        }
                        pos += 1;
                    }
                    // Commits both the position rewrite and the open-item updates together.
                    transaction.Commit();
                }
            }

            if (connectionLocal) {
                conn.Close();
                conn.Dispose();
            }
            return erg;
        }

        /// <summary>
        /// Removes the header row and any "Mahnlauf" rows for this notice, using the caller's
        /// transaction when given; it deletes neither position rows nor open-item changes.
        /// </summary>
        public override bool DeleteFromDB(cConnection conn, DbTransaction transaction = null) {
            string sql = string.Empty;
            bool connectionLocal = false;
            if (conn is null) {
                conn = new cConnection(Provider, ConnectionString);
                conn.Open();
                connectionLocal = true;
            }
            if (Provider == cConnection.enProvider.Access) {
                sql = "DELETE * FROM " + Tabellenname + " WHERE Nr=@Nr";
            } else {
                sql = "DELETE FROM " + Tabellenname + " WHERE Nr=@Nr";
            }
            using (cCommand comm = new cCommand(sql, conn, transaction)) {
                comm.Parameters.Add(new cParameter("@Nr", Nr));
                comm.ExecuteNonQuery();
            }
            // The "Mahnlauf" rows are what Rueckgaengig reads, so after this delete the same
            // notice can no longer be reversed.
            if(Provider == cConnection.enProvider.Access) {
                sql = "DELETE * FROM Mahnlauf WHERE Mahnungennr=@Nr";
            } else {
                sql = "DELETE FROM Mahnlauf WHERE Mahnungennr=@Nr";
            }            
            using(cCommand comm = new cCommand(sql, conn, transaction)) {
                comm.Parameters.Add(new cParameter("@Nr", Nr));
                comm.ExecuteNonQuery();
            }
            if (connectionLocal) {
                conn.Close();
                conn.Dispose();
            }
            // Returns true whenever no exception occurred, even when no row matched.
            return true;
        }

        /// <summary>
        /// Reverses this notice inside one transaction: reads the stored last-dunned date from
        /// "Mahnlauf", lowers each position's open item by one level and restores that date, then
        /// deletes the notice. On any error everything is rolled back and the exception is rethrown
        /// wrapped. The grid is refreshed only after success.
        /// </summary>
        public void Rueckgaengig(object gridcontrol) {
            using (cConnection conn = new cConnection(Provider, ConnectionString)) {
                conn.Open();
                DbTransaction trans = null;
                trans = conn.BeginTransaction();
                try {
                    DateTime? mahnlaufdatum = null;
                    DateTime? op_zuletzt_gemahnt = null;
                    // The reader runs inside the same transaction as the later updates and is
                    // closed before any other command is executed on the connection.
                    using (cCommand comm = new cCommand("SELECT Mahnlauf_Datum, Debitoren_OP_zuletzt_gemahnt FROM Mahnlauf WHERE Mahnungennr=@Nr", conn, trans)) {
                        comm.Parameters.Add(new cParameter("@Nr", Nr));
                        DbDataReader dr = comm.ExecuteReader();
                        if (dr.HasRows) {
                            // Only the first matching "Mahnlauf" row is read.
                            dr.Read();
                            mahnlaufdatum = cHelper.VarToDateNull(dr["Mahnlauf_Datum"]);
                            op_zuletzt_gemahnt = cHelper.VarToDateNull(dr["Debitoren_OP_zuletzt_gemahnt"]);
                        } else {
                            // No "Mahnlauf" row means there is nothing to restore, so the method
                            // aborts before changing any open item.
                            dr.Close();
                            throw new Exception("Der zugrundeliegende Mahnlauf zu dieser Mahnung konnte nicht ermittelt werden!");
                        }
                        dr.Close();
                    }

                    foreach (cMahnungPosition pos in Positionen) {
                        // Steps back one level without going below zero. Example: level 2 becomes
                        // 1, level 1 becomes 0, and level 0 stays 0.
                        int mahnstufe = pos.Mahnstufe - 1;
                        if (mahnstufe < 0) {
                            mahnstufe = 0;
                        }
                        using (cCommand comm = new cCommand("UPDATE Debitoren_OP SET Mahnstufe=@Mahnstufe, Zuletzt_gemahnt=@Zuletzt_gemahnt WHERE Nr=@Nr", conn, trans)) {
                            comm.Parameters.Add(new cParameter("@Mahnstufe", mahnstufe));
                            // A null date in "Mahnlauf" is written as DBNull, clearing
                            // zuletzt_gemahnt.
                            if (op_zuletzt_gemahnt.HasValue) {
                                comm.Parameters.Add(new cParameter("@Zuletzt_gemahnt", op_zuletzt_gemahnt.Value));
                            } else {
                                comm.Parameters.Add(new cParameter("@Zuletzt_gemahnt", DBNull.Value));
                            }
                            comm.Parameters.Add(new cParameter("@Nr", pos.Debitoren_OPNr));
                            comm.ExecuteNonQuery();
                        }
                    }

                    // Runs on the open transaction, so the delete is rolled back together with the
                    // open-item updates if anything fails later.
                    DeleteFromDB(conn, trans);

                    trans.Commit();
                } catch (Exception ex) {
                    if (trans != null) {
                        trans.Rollback();
                    }
                    throw new Exception(ex.Message, ex);
                }
            }
            // Reached only when no exception was thrown, and skipped when no grid control is
            // passed.
            if (gridcontrol != null) {
                base.UpdateGridView(false, gridcontrol);
            }
        }

        /// <summary>
        /// Opens its own connection and writes the flag for this Nr, but leaves the Gedruckt
        /// property unchanged.
        /// </summary>
        public void GedrucktStatusAendern(bool status) {
            using (cConnection conn = new cConnection(Provider, ConnectionString)) {
                conn.Open();
                gedrucktstatusaendern(conn, status, Nr);
            }
        }

        /// <summary>
        /// Uses the caller's connection and, unlike the other overloads, also sets the Gedruckt
        /// property afterwards.
        /// </summary>
        public void GedrucktStatusAendern(cConnection conn, bool status) {
            gedrucktstatusaendern(conn, status, Nr);
            Gedruckt = status;
        }

        /// <summary>
        /// Writes the flag for any notice number given, leaving this object's properties untouched.
        /// </summary>
        public void GedrucktStatusAendern(cConnection conn, bool status, int nr) {
            gedrucktstatusaendern(conn, status, nr);
        }

        /// <summary>
        /// Shared UPDATE for the three overloads; it runs without a transaction on the connection
        /// given.
        /// </summary>
        private void gedrucktstatusaendern(cConnection conn, bool status, int nr) {
            using (cCommand comm = new cCommand("UPDATE " + Tabellenname + " SET gedruckt=@Gedruckt WHERE Nr=@Nr", conn)) {
                comm.Parameters.Add(new cParameter("@Gedruckt", status));
                comm.Parameters.Add(new cParameter("@Nr", nr));
                comm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sets Status in memory first, then writes it for this Nr with no transaction and no check
        /// of the value against the Mahnstatus constants.
        /// </summary>
        public void MahnstatusAendern(cConnection conn, string status) {
            Status = status;
            using (cCommand comm = new cCommand("UPDATE " + Tabellenname + " SET Status=@Status WHERE Nr=@Nr", conn)) {
                comm.Parameters.Add(new cParameter("@Status", status));
                comm.Parameters.Add(new cParameter("@Nr", Nr));
                comm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sums the current outstanding amounts of all open items behind the positions and derives
        /// Beglichen, Teilzahlung or Offen from that sum against Mahnbetrag. The counters and the
        /// log line are only set when the status changes, except that Offen is written back every
        /// time. On error fehlerAufgetreten is set before the exception is rethrown.
        /// </summary>
        public void MahnstatusSetzen(cConnection conn, ref int anzahlBeglichen, ref int anzahlTeilzahlung, ref string protokollzeile, ref bool fehlerAufgetreten) {
            double ausstand = 0;
            string statusalt = string.Empty;
            // Both counters are reset at the start, so after a call each is 0 or 1 and a caller
            // totalling several notices must add them up itself.
            anzahlBeglichen = 0;
            anzahlTeilzahlung = 0;
            try {
                fehlerAufgetreten = false;

                //Gesamtausstand ermitteln
                foreach (cMahnungPosition pos in Positionen) {
                    // Each open item's amount is rounded to two decimals before adding; a missing
                    // open-item row contributes whatever VarToDbl returns for an empty result.
                    using (cCommand comm = new cCommand("SELECT Ausstand FROM Debitoren_OP WHERE Nr=@Nr", conn)) {
                        comm.Parameters.Add(new cParameter("@Nr", pos.Debitoren_OPNr));
                        ausstand = ausstand + cHelper.Round(cHelper.VarToDbl(comm.ExecuteScalar()), 2);
                    }
                }
                // The previous status, with empty treated as Offen, is used both for change
                // detection and in the log text.
                if (string.IsNullOrEmpty(Status)) {
                    statusalt = MahnstatusOffen;
                } else {
                    statusalt = Status;
                }
                // Zero or a negative sum counts as paid. Example: open items of 0.00 and -5.00
                // give -5.00, so the status becomes Beglichen.
                if (ausstand <= 0) {
                    //kein Ausstand mehr vorhanden 
                    if (!statusalt.Equals(MahnstatusBeglichen)) {
                        anzahlBeglichen = anzahlBeglichen + 1;
                        using (cCommand comm = new cCommand("UPDATE " + Tabellenname + " SET Status=@Status WHERE Nr=@Nr", conn)) {
                            comm.Parameters.Add(new cParameter("@Status", MahnstatusBeglichen));
                            comm.Parameters.Add(new cParameter("@Nr", Nr));
                            comm.ExecuteNonQuery();
                            Status = MahnstatusBeglichen;
                        }
                        protokollzeile = "Mahnung für Kunde " + Kontonummer + " mit einem Mahnbetrag von " + cHelper.Round(Mahnbetrag, 2).ToString() + " wurde vom Status " + statusalt + " auf Status Beglichen geändert";
                    }
                    
                } else if (cHelper.Round(Mahnbetrag - ausstand, 2) != 0) {
                    // Reached when something is still owed but the sum differs from Mahnbetrag
                    // after rounding. Example: Mahnbetrag 150.00 with outstanding 100.00 leaves a
                    // difference of 50.00, so the status becomes Teilzahlung.
                    if (!statusalt.Equals(MahnstatusTeilzahlung)) {
                        anzahlTeilzahlung = anzahlTeilzahlung + 1;
                        using (cCommand comm = new cCommand("UPDATE " + Tabellenname + " SET Status=@Status WHERE Nr=@Nr", conn)) {
                            comm.Parameters.Add(new cParameter("@Status", MahnstatusTeilzahlung));
                            comm.Parameters.Add(new cParameter("@Nr", Nr));
                            comm.ExecuteNonQuery();
                            Status = MahnstatusTeilzahlung;
                        }
                        protokollzeile = "Mahnung für Kunde " + Kontonummer + " mit einem Mahnbetrag von " + string.Format("{0:n2}", Mahnbetrag) + " wurde vom Status " + statusalt + " auf Status Teilzahlung geändert";
                    }
                    
                } else {
                    // The sum equals Mahnbetrag to the cent, so nothing has been paid; Offen is
                    // written even when it was already the status.
                    using (cCommand comm = new cCommand("UPDATE "+ Tabellenname + " SET Status=@Status WHERE Nr=@Nr", conn)) {
                        comm.Parameters.Add(new cParameter("@Status", MahnstatusOffen));
                        comm.Parameters.Add(new cParameter("@Nr", Nr));
                        comm.ExecuteNonQuery();
                        Status = MahnstatusOffen;
                    }
                    // Only an actual change back to Offen produces a log line, and it does not
                    // raise either counter.
                    if (!statusalt.Equals(MahnstatusOffen)) {
                        protokollzeile = "Mahnung für Kunde " + Kontonummer + " mit einem Mahnbetrag von " + string.Format("{0:n2}", Mahnbetrag) + " wurde vom Status " + statusalt + " auf Status Offen geändert";
                    }
                }
            } catch (System.Exception ex) {
                // Set before the rethrow so the caller's flag shows the failure even though the
                // exception still propagates.
                fehlerAufgetreten = true;
                throw new Exception(ex.Message, ex);
            }
        }

    }
}
