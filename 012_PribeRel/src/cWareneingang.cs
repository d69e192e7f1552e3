/*
 * Represents one goods-receipt book entry stored in the table WEB, whose properties carry IsFeld,
 * DisplayInGrid and DisplayInDropdown attributes that describe columns and grid or dropdown
 * display. ValidateObject checks the description, the supplier and the arithmetic of Entgelt
 * before an entry counts as OK. DatenbanktabelleErstellen creates the table with column types for
 * Access or SQL Server, and only the SQL Server variant has Mandant and Wirtschaftsjahr, which
 * tableViewData then adds as a filter for that provider. LoadFromDB loads the entry and then reads
 * the linked booking to fill BebuchtesKonto, while ZuBuchungVorhanden counts entries that point to
 * a given booking.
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
using System.Text;
using System.Threading.Tasks;

namespace PribeRel
{
    /// <summary>
    /// Ware-Erwerb
    /// 1. Einkauf > Wareneingangsbuch
    /// 2. Bilanz   > Warenbestand
    /// </summary>
    public class cWareneingang : cDatabaseObject
    {
        /// <summary>
        /// Validation Enum
        /// </summary>
        public enum enValidation
        {
            /// <summary>
            /// Warenbezeichnung muss angegeben werden
            /// </summary>
            KeineWarenbezeichnung = 1,
            /// <summary>
            /// Es muss ein Lieferant angegeben werden
            /// </summary>
            KeinLieferant = 2,
            /// <summary>
            /// Falscher Betrag
            /// </summary>
            FalscherBetrag = 3,
            /// <summary>
            /// Alles OK
            /// </summary>
            OK = 0
        }

        /// <summary>
        /// Fixed identifier handed to the base class through ObjectGUID in the constructor.
        /// </summary>
        private const string objectGUID = "{4F58DCAA-E132-4FD9-9CC8-33480B47AD12}";

        /// <summary>
        /// Tabellenname "WEB" is used in the SQL Server filter and in ZuBuchungVorhanden.
        /// DisplayMember and ValueMember bind dropdowns to the description and the key Nr.
        /// </summary>
        public cWareneingang(string connectionstring, cConnection.enProvider provider)
        {
            // Every query method opens its own cConnection from ConnectionString and Provider, and
            // Provider also picks the SQL dialect branch, so both must be set before any database
            // call.
            ConnectionString = connectionstring;
            Provider = provider;
            Tabellenname = "WEB";
            ObjectGUID = objectGUID;
            // Prompt and caption texts for the new, edit and delete cases; single and multiple
            // deletion use separate texts.
            NeuSpeichernText = "Soll der neue Wareneingangsbuch-Eintrag gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen des aktuellen Wareneingangsbuch-Eintrages gespeichert werden?";
            NeuFormText = "Wareneingangsbuch-Eintrag neu";
            BearbeitenFormText = "Wareneingangsbuch-Eintrag bearbeiten";
            LoeschenFrageText = "Wareneingangsbuch-Eintrag löschen?";
            LoeschenFrageTextMehrfach = "Markierte Wareneingangsbuch-Einträge löschen?";
            DisplayMember = "Bezeichnung_der_Ware";
            ValueMember = "Nr";
        }

        /// <summary>
        /// Nr
        /// </summary>
        [IsFeld(true)]
        [IsPrimaryKey(true)]
        [IsAutoWertFeld(true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, VisibleIndex = -1, PrimaryKeyField = true)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, VisibleIndex = -1, PrimaryKeyField = true)]
        public int Nr { get; set; }

        /// <summary>
        /// Belegdatum
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Belegdatum", ColumnCaption = "Belegdatum", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        public DateTime? Belegdatum { get; set; }

        /// <summary>
        /// Belegnummer
        /// </summary>
        [IsFeld(true)]
        public int? Belegnummer { get; set; }

        /// <summary>
        /// SplitNr
        /// </summary>
        [IsFeld(true)]
        public int? SplitNr { get; set; }

        /// <summary>
        /// Storniert
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Storniert", ColumnCaption = "Storniert", Visible = false, VisibleIndex = -1)]
        public bool Storniert { get; set; }

        /// <summary>
        /// Tag des Erwerbes
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Tag_des_Erwerbes", ColumnCaption = "Tag des Erwerbes", Visible = true, VisibleIndex = 2, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        public DateTime Tag_des_Erwerbes { get; set; }

        /// <summary>
        /// Bezeichnung der Ware
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Bezeichnung_der_Ware", ColumnCaption = "Bezeichnung der Ware", Visible = true, VisibleIndex = 1, SortIndex = 1, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        [DisplayInGrid(Columnname = "Bezeichnung_der_Ware", ColumnCaption = "Bezeichnung der Ware", Visible = true, VisibleIndex = 1, SortIndex = 1, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        public string Bezeichnung_der_Ware { get; set; }

        /// <summary>
        /// Bruttorechnungsbetrag
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Bruttorechnungsbetrag", ColumnCaption = "Bruttorechnungsbetrag", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Bruttorechnungsbetrag { get; set; }

        /// <summary>
        /// BGL ig. Erwerbe
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "BGL_ig_Erwerbe", ColumnCaption = "BGL ig. Erwerbe", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double BGL_ig_Erwerbe { get; set; }

        /// <summary>
        /// Erwerbssteuer
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Erwerbssteuer", ColumnCaption = "Erwerbssteuer", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Erwerbssteuer { get; set; }

        /// <summary>
        /// EUSt
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "EUSt", ColumnCaption = "EUSt", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double EUSt { get; set; }

        /// <summary>
        /// Entgelt
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Entgelt", ColumnCaption = "Entgelt", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Entgelt { get; set; }

        /// <summary>
        /// Wert EKP 1 bis 10
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Reiner_Einkaufspreis_1", ColumnCaption = "Reiner EKP", Visible = true, VisibleIndex = 3, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Reiner_Einkaufspreis_1 { get; set; }

        /// <summary>
        /// Warennebenkosten
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Warennebenkosten", ColumnCaption = "Warennebenkosten", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Warennebenkosten { get; set; }

        /// <summary>
        /// Skontisatz
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Skontisatz", ColumnCaption = "Skonti in %", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 3)]
        public double Skontisatz { get; set; }

        /// <summary>
        /// Skonti
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Skonti", ColumnCaption = "Skonti", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Skonti { get; set; }

        /// <summary>
        /// Sonstige_Abzuege
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Sonstige_Abzuege", ColumnCaption = "Sonstige Abzüge", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Sonstige_Abzuege { get; set; }

        /// <summary>
        /// LieferantenNr
        /// </summary>
        [IsFeld(true)]
        public int LieferantenNr { get; set; }

        /// <summary>
        /// Zahlungsbetrag
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Zahlungsbetrag", ColumnCaption = "Zahlungsbetrag", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Zahlungsbetrag { get; set; }

        /// <summary>
        /// VSt_Prozent
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "VSt_Prozent", ColumnCaption = "VSt in %", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 3)]
        public double VSt_Prozent { get; set; }

        /// <summary>
        /// VSt_absolut
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "VSt_absolut", ColumnCaption = "VSt", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double VSt_absolut { get; set; }

        /// <summary>
        /// geaendert_am
        /// </summary>
        [DataType(DataType = cParameter.enDataType.DateTime)]
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "geaendert_am", ColumnCaption = "geändert am", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.DateTime)]
        public DateTime Geaendert_am { get; set; }

        /// <summary>
        /// geaendert_von
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "geaendert_von", ColumnCaption = "geändert von", Visible = false, VisibleIndex = -1)]
        public string Geaendert_von { get; set; }

        /// <summary>
        /// WEB_Belegdatum
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "WebBelegdatum", ColumnCaption = "WEB Belegdatum", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        public DateTime? WebBelegdatum { get; set; }
        /// <summary>
        /// WEB_Belegnummer
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "WebBelegnummer", ColumnCaption = "WEB Belegnummer", Visible = false, VisibleIndex = -1)]
        public string WebBelegnummer { get; set; }

        /// <summary>
        /// Lieferdatum
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Lieferdatum", ColumnCaption = "Lieferdatum", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        public DateTime? Lieferdatum { get; set; }

        /// <summary>
        /// LieferungBelegnummer
        /// </summary>
        [IsFeld(true)]
        public string LieferungBelegnummer { get; set; }
        /// <summary>
        /// WEBGuid
        /// </summary>
        [IsFeld(true)]
        public string WEBGuid { get; set; }

        /// <summary>
        /// Stapel
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Stapel", ColumnCaption = "Stapelbuchung", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool Stapel { get; set; }

        /// <summary>
        /// Mandant
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }
        /// <summary>
        /// Wirtschaftsjahr
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Wirtschaftsjahr { get; set; }

        /// <summary>
        /// LieferantBezeichnung
        /// </summary>
        [DisplayInGrid(Columnname = "LieferantFirmenname", ColumnCaption = "Lieferant", Visible = false, VisibleIndex = -1)]
        public string LieferantBezeichnung { get; set; }

        /// <summary>
        /// Starts empty and is written only by LoadFromDB, as account number and description joined
        /// by " - ".
        /// </summary>
        private string _bebuchtesKonto = string.Empty;
        /// <summary>
        /// Read-only and without an IsFeld attribute, unlike the stored properties.
        /// </summary>
        public string BebuchtesKonto => _bebuchtesKonto;

        /// <summary>
        /// Returns an enValidation value as object, and the checks run in a fixed order so the
        /// first failure wins; an entry with neither description nor supplier reports
        /// KeineWarenbezeichnung, not KeinLieferant.
        /// </summary>
        public override object ValidateObject()
        {
            // Both null and an empty string fail this check.
            if (string.IsNullOrEmpty(Bezeichnung_der_Ware))
            {
                return enValidation.KeineWarenbezeichnung;
            }

            // LieferantenNr is a non-nullable int, so 0 is the value that stands for no supplier.
            if (LieferantenNr == 0)
            {
                return enValidation.KeinLieferant;
            }
            
            // Expected net amount; for example Reiner EKP 100.00 plus Warennebenkosten 5.50 minus
            // Skonti 2.00 minus Sonstige Abzüge 1.00 gives 102.50.
            var summe = cHelper.Round(Reiner_Einkaufspreis_1 + Warennebenkosten - Skonti - Sonstige_Abzuege, 2);
            // The difference is rounded to two places instead of comparing doubles directly, so
            // tiny floating-point remainders pass; with summe 102.50, Entgelt 102.50 passes but
            // 102.49 leaves -0.01 and fails.
            if(cHelper.Round(Entgelt - summe, 2) != 0)
            {
                return enValidation.FalscherBetrag;
            }

            // Reached only when all three checks above pass.
            return enValidation.OK;
        }

        /// <summary>
        /// Receives connection, transaction and schema version but makes no change and reports
        /// success for every version.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }

        /// <summary>
        /// Erstellen der Datenbanktabelle
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            // The statement is built per provider: Access uses Long, Double and VarChar, while SQL
            // Server uses int, float and nvarchar for the same columns.
            StringBuilder sb = new StringBuilder();
            if (Provider == cConnection.enProvider.Access)
            {
                // The Access table has no Mandant or Wirtschaftsjahr column, which matches the
                // SQLServer-only IsFeld attributes on those two properties.
                sb.Append("CREATE TABLE [WEB] ([Belegdatum] DateTime, [Belegnummer] Long, [SplitNr] Long, [Storniert] Bit NOT NULL, [Tag_des_Erwerbes] DateTime, ");
                sb.Append("[Bezeichnung_der_Ware] VarChar(250), [Bruttorechnungsbetrag] Double, [BGL_ig_Erwerbe] Double, [Erwerbssteuer] Double, [EUSt] Double, ");
                // The table holds Reiner_Einkaufspreis_1 to _10, but only column 1 has a property
                // and is selected in tableViewData.
                sb.Append("[Entgelt] Double, [Reiner_Einkaufspreis_1] Double, [Reiner_Einkaufspreis_2] Double, [Reiner_Einkaufspreis_3] Double, [Reiner_Einkaufspreis_4] Double, ");
                sb.Append("[Reiner_Einkaufspreis_5] Double, [Reiner_Einkaufspreis_6] Double, [Reiner_Einkaufspreis_7] Double, [Reiner_Einkaufspreis_8] Double, ");
                sb.Append("[Reiner_Einkaufspreis_9] Double, [Reiner_Einkaufspreis_10] Double, [Warennebenkosten] Double, [Skontisatz] Double, [Skonti] Double, ");
                sb.Append("[Sonstige_Abzuege] Double, [LieferantenNr] Long, [Zahlungsbetrag] Double, [VSt_Prozent] Double, [VSt_absolut] Double, [geaendert_am] DateTime, ");
                // Nr is an identity primary key starting at 1, and Storniert and Stapel are NOT
                // NULL, so their bool properties always have a value to write.
                sb.Append("[geaendert_von] VarChar(35), [WebBelegnummer] VarChar(50), [WebBelegdatum] DateTime, [Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Lieferdatum] DateTime, [LieferungBelegnummer] VarChar(50), [WEBGuid] VarChar(100), [Stapel] Bit NOT NULL)");
            }
            else
            {
                sb.Append("CREATE TABLE [WEB] ([Belegdatum] DateTime, [Belegnummer] int, [SplitNr] int, [Storniert] Bit NOT NULL, [Tag_des_Erwerbes] DateTime, ");
                sb.Append("[Bezeichnung_der_Ware] nvarchar(250), [Bruttorechnungsbetrag] float, [BGL_ig_Erwerbe] float, [Erwerbssteuer] float, [EUSt] float, ");
                sb.Append("[Entgelt] float, [Reiner_Einkaufspreis_1] float, [Reiner_Einkaufspreis_2] float, [Reiner_Einkaufspreis_3] float, [Reiner_Einkaufspreis_4] float, ");
                sb.Append("[Reiner_Einkaufspreis_5] float, [Reiner_Einkaufspreis_6] float, [Reiner_Einkaufspreis_7] float, [Reiner_Einkaufspreis_8] float, ");
                sb.Append("[Reiner_Einkaufspreis_9] float, [Reiner_Einkaufspreis_10] float, [Warennebenkosten] float, [Skontisatz] float, [Skonti] float, ");
                sb.Append("[Sonstige_Abzuege] float, [LieferantenNr] int, [Zahlungsbetrag] float, [VSt_Prozent] float, [VSt_absolut] float, [geaendert_am] DateTime, ");
                // Mandant and Wirtschaftsjahr are NOT NULL here, so every insert on SQL Server
                // needs both values set.
                sb.Append("[geaendert_von] nvarchar(35), [WebBelegnummer] nvarchar(50), [WebBelegdatum] DateTime, [Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Lieferdatum] DateTime, [LieferungBelegnummer] nvarchar(50), [WEBGuid] nvarchar(100), [Stapel] Bit NOT NULL, [Mandant] int NOT NULL, [Wirtschaftsjahr] int NOT NULL)");
            }

            // Runs on the connection the caller passes in; this method neither opens nor closes it
            // and gives the command no transaction.
            using (cCommand cmd = new cCommand(sb.ToString(), conn))
            {
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Synchronous entry point; the query itself is built and run in tableViewData.
        /// </summary>
        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            return tableViewData(where, orderby, parameter);
        }

        /// <summary>
        /// Runs the same blocking query on a thread-pool thread so that callers can await it, and
        /// the connection is opened inside that task.
        /// </summary>
        public override async Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
        {
            return await Task.Run(() =>
            {
                return tableViewData(where, orderby, parameter);
            });
        }

        /// <summary>
        /// Appends where and then orderby to the base query exactly as given, so each must start
        /// with its own leading space and keyword, such as " WHERE ..." or " ORDER BY ...".
        /// </summary>
        private DataTable tableViewData(string where, string orderby, List<cParameter> parameter = null)
        {
            // Selects the property columns plus the supplier's Firmenname as LieferantFirmenname,
            // the column name used by LieferantBezeichnung's grid attribute; the LEFT JOIN keeps
            // entries whose LieferantenNr has no Lieferanten row, with a null name.
            string sql = "SELECT WEB.Nr, WEB.Belegdatum, WEB.Belegnummer, WEB.SplitNr, WEB.Storniert, WEB.Tag_des_Erwerbes, WEB.Bezeichnung_der_Ware, WEB.Bruttorechnungsbetrag, WEB.BGL_ig_Erwerbe, WEB.Erwerbssteuer, WEB.EUSt, WEB.Entgelt, WEB.Reiner_Einkaufspreis_1, WEB.Warennebenkosten, WEB.Skontisatz, WEB.Skonti, WEB.Sonstige_Abzuege, WEB.LieferantenNr, WEB.Zahlungsbetrag, WEB.VSt_Prozent, WEB.VSt_absolut, WEB.geaendert_am, WEB.geaendert_von, WEB.WebBelegnummer, WEB.WebBelegdatum, WEB.Lieferdatum, WEB.LieferungBelegnummer, WEB.Stapel, Lieferanten.Firmenname AS LieferantFirmenname FROM WEB LEFT JOIN Lieferanten ON Lieferanten.Nr = WEB.LieferantenNr";
            //WHERE Mandant + WirtschaftsJahr nur für SQL Server anhängen
            if (Provider == cConnection.enProvider.SQLServer)
            {
                // On SQL Server all clients and fiscal years share one table, so the client and
                // year filter is always added to the query. A where passed in by the caller must
                // already start with " WHERE", because it is appended directly after the join.
                if (string.IsNullOrEmpty(where))
                {
                    where = " WHERE " + Tabellenname + ".Mandant=" + Mandant.ToString() + " AND " + Tabellenname + ".Wirtschaftsjahr=" + Wirtschaftsjahr.ToString();
                }
                else
                {
                    where += " AND " + Tabellenname + ".Mandant=" + Mandant.ToString() + " AND " + Tabellenname + ".Wirtschaftsjahr=" + Wirtschaftsjahr.ToString();
                }
            }

            if (!string.IsNullOrEmpty(where))
            {
                // On SQL Server with Mandant 1 and Wirtschaftsjahr 5 and no caller filter, this
                // appends " WHERE WEB.Mandant=1 AND WEB.Wirtschaftsjahr=5".
                sql += where;
            }

            if (!string.IsNullOrEmpty(orderby))
            {
                // Added after the filter, because ORDER BY must follow WHERE in the statement.
                sql += orderby;
            }

            // A new connection is opened for each call and disposed when the method returns,
            // independent of any connection the caller holds.
            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                using (cCommand cmd = new cCommand(sql, conn))
                {
                    if (parameter != null)
                    {
                        // Caller parameters supply the values for placeholders written into the
                        // where text.
                        cmd.Parameters.AddRange(parameter);
                    }
                    using (cDataAdapter adapter = new cDataAdapter(cmd))
                    {
                        using (DataSet ds = new DataSet())
                        {
                            adapter.Fill(ds);
                            // The single SELECT produces one result table, which is returned from
                            // the filled DataSet.
                            return ds.Tables[0];
                        }
                    }
                }
            }
        }

        public override DataTable RowView()
        {
            // This goes through TableView, so on SQL Server the client and year filter also
            // applies to a single-row lookup.
            string where = " WHERE WEB.Nr=" + Nr.ToString();
            // An empty orderby means no sorting is appended for the single-row lookup.
            return TableView(where, string.Empty);
        }
        /// <summary>
        /// The conn argument is replaced by a new connection built from ConnectionString, and that
        /// connection is disposed at the end of the method.
        /// </summary>
        public override bool LoadFromDB(cConnection conn, ListDictionary where)
        {
            using (conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                // The booking lookup below runs only if the base load succeeded; ret is returned
                // unchanged either way.
                var ret = base.LoadFromDB(conn, where);
                if(ret)
                {
                    // All three booking keys must be set; an entry not tied to a booking leaves
                    // BebuchtesKonto as it was.
                    if(Belegdatum.HasValue && Belegnummer.HasValue && SplitNr.HasValue)
                    {
                        // Stapel decides whether the linked booking is read from Stapel_Buchungen
                        // or from Buchungen.
                        string buchtab = Stapel ? "Stapel_Buchungen" : "Buchungen";
                        // Konten is joined twice, once for the debit account (Sollkonto) and once
                        // as Konten_1 for the credit account (Habenkonto); the entry's Belegnummer
                        // is matched against the booking table's Nr.
                        string sql = "SELECT Sollkonto_Sachkontoart, Habenkonto_Sachkontoart, "
                            + "Konten.Kontonummer AS Sollkontonummer, Konten.Bezeichnung AS Sollkontobezeichnung, "
                            + "Konten_1.Kontonummer AS Habenkontonummer, Konten_1.Bezeichnung AS Habenkontobezeichnung "
                            + "FROM (" + buchtab + " LEFT JOIN Konten ON " + buchtab + ".Sollkonto = Konten.Nr) "
                            + "LEFT JOIN Konten AS Konten_1 ON " + buchtab + ".Habenkonto = Konten_1.Nr "
                            + " WHERE Belegdatum=@Belegdatum AND " + buchtab + ".Nr=@Nr AND Splitnr=@Splitnr";
                        using (cCommand cmd = new cCommand(sql, conn))
                        {
                            cmd.Parameters.Add(new cParameter("@Belegdatum", Belegdatum));
                            cmd.Parameters.Add(new cParameter("@Nr", Belegnummer));
                            cmd.Parameters.Add(new cParameter("@Splitnr", SplitNr));
                            var dr = cmd.ExecuteReader();
                            // Only the first matching booking row is read, even if several match
                            // the three keys.
                            if(dr.HasRows)
                            {
                                dr.Read();
                                // The debit side is checked first and wins when both sides have
                                // Sachkontoart 4; if neither has it, BebuchtesKonto is left
                                // unchanged. For example, account 3400 named Waren gives "3400 -
                                // Waren".
                                if(cHelper.VarToInt(dr["Sollkonto_Sachkontoart"]) == 4)
                                {
                                    _bebuchtesKonto = cHelper.VarToString(dr["Sollkontonummer"]) + " - " + cHelper.VarToString(dr["Sollkontobezeichnung"]);
                                }
                                else if (cHelper.VarToInt(dr["Habenkonto_Sachkontoart"]) == 4)
                                {
                                    _bebuchtesKonto = cHelper.VarToString( dr["Habenkontonummer"]) + " - " + cHelper.VarToString(dr["Habenkontobezeichnung"]);
                                }
                            }
                            // The reader is not in a using block, so it is closed here before the
                            // connection is disposed.
                            dr.Close();
                        }
                    }
                }
                // Only the base load's result decides the return value; whether an account was
                // found does not affect it.
                return ret;
            }
        }

        /// <summary>
        /// Counts WEB rows with the same Belegdatum, Belegnummer and SplitNr and returns true if
        /// there is at least one; the query has no Mandant or Wirtschaftsjahr filter, so on SQL
        /// Server it counts rows across all clients and years.
        /// </summary>
        public bool ZuBuchungVorhanden(int buchungnr, DateTime belegdatum, int splitnr, bool stapelbuchung)
        {
            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                // Tabellenname is "WEB", set in the constructor, so the count runs against the
                // same table the views read.
                string sql = "SELECT COUNT(Nr) FROM " + Tabellenname + " WHERE Belegdatum=@Belegdatum AND Belegnummer=@Belegnummer AND SplitNr=@SplitNr";
                using (cCommand cmd = new cCommand(sql, conn))
                {
                    cmd.Parameters.Add(new cParameter("@Belegdatum", belegdatum));
                    cmd.Parameters.Add(new cParameter("@Belegnummer", buchungnr));
                    cmd.Parameters.Add(new cParameter("@SplitNr", splitnr));
                    cmd.Parameters.Add(new cParameter("@Stapel", stapelbuchung));
                    // The scalar count goes through VarToInt, and any count above zero means an
                    // entry for this booking already exists.
                    var tmp = cHelper.VarToInt(cmd.ExecuteScalar()) > 0 ? true : false;
                    return tmp;
                }
            }
        }
    }
}
