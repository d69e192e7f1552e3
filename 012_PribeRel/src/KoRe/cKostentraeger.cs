/*
 * Models a Kostenträger record on top of cDatabaseObject and provides its lookups, validation,
 * table creation and balance recomputation for either an Access or a SQL Server database.
 * Properties marked IsFeld map to columns of the Kostentraeger table, while the six balance
 * properties are read separately by LoadFromDB. Those balances live in the Kostentraeger row
 * itself under Access, but in a Kostentraegersalden row per Nr and Wirtschaftsjahr under SQL
 * Server. Under SQL Server, Mandant scopes the duplicate check, the grid views and the
 * recomputation, and Wirtschaftsjahr picks the balance row. KostentraegerSaldenNeuBerechnen
 * rebuilds those balances from the Kosten_Buchungen and Kosten_Buchungen_Positionen tables.
 */
using QuavoLix;
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using RalvaFen;
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Text;

namespace PribeRel.KoRe
{
    public class cKostentraeger : cDatabaseObject
    {
        /// <summary>
        /// Fixed identifier handed to the base class through ObjectGUID in the constructor.
        /// </summary>
        const string objectGUID = "{5FD44DB9-482E-4C96-920F-A36C756DA0E6}";

        /// <summary>
        /// Identity primary key, generated by the database as IDENTITY(1,1) in both schemas; the
        /// constructor makes it the ValueMember, and booking positions refer to it through
        /// KostentraegerNr.
        /// </summary>
        [IsFeld(true)]
        [IsPrimaryKey(true)]
        [IsAutoWertFeld(true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", PrimaryKeyField = true, Visible = false, VisibleIndex = -1)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }

        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "KostentraegerGuid", ColumnCaption = "KostentraegerGuid", Visible = false, VisibleIndex = -1)]
        [DisplayInGrid(Columnname = "KostentraegerGuid", ColumnCaption = "KostentraegerGuid", Visible = false, VisibleIndex = -1)]
        public string KostentraegerGuid { get; set; }


        /// <summary>
        /// Key that users see: the constructor makes it the DisplayMember, grid and dropdown sort
        /// by it ascending, and ValidateObject requires it to be non-empty and, for new records,
        /// unique; both schemas cap it at 10 characters.
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Nummer", ColumnCaption = "Nummer", Visible = true, VisibleIndex = 1, SortIndex = 1, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        [DisplayInGrid(Columnname = "Nummer", ColumnCaption = "Nummer", Visible = true, VisibleIndex = 1, SortIndex = 1, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        public string Nummer { get; set; }

        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Kuerzel", ColumnCaption = "Kürzel", Visible = true, VisibleIndex = 2)]
        [DisplayInGrid(Columnname = "Kuerzel", ColumnCaption = "Kürzel", Visible = true, VisibleIndex = 2)]
        public string Kuerzel { get; set; }

        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 3)]
        [DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 3)]
        public string Bezeichnung { get; set; }

        /// <summary>
        /// Nullable column with no grid or dropdown attributes, created as Long under Access and
        /// int under SQL Server.
        /// </summary>
        [IsFeld(true)]
        public int? GKZ { get; set; }

        /// <summary>
        /// Created as a NOT NULL Bit in both schemas, so the non-nullable bool always has a value
        /// to store.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Saldo_beibehalten", ColumnCaption = "Saldo am Jahresende beibehalten", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool Saldo_beibehalten { get; set; }

        /// <summary>
        /// The six balance properties carry no IsFeld attribute and are filled only by LoadFromDB,
        /// from Kostentraeger under Access or Kostentraegersalden under SQL Server; the
        /// recalculation writes Soll, Haben and the two Stapelbuchung values but never the Vorjahr
        /// pair.
        /// </summary>
        public double Vorjahressoll { get; set; }
        public double Vorjahreshaben { get; set; }
        public double Soll { get; set; }
        public double Haben { get; set; }
        /// <summary>
        /// Sums of booking positions whose booking has the Stapel flag set, kept apart from Soll
        /// and Haben, which only count non-Stapel positions.
        /// </summary>
        public double Stapelbuchung_Soll { get; set; }
        public double Stapelbuchung_Haben { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "Anmerkung", Columnname = "Anmerkung", Visible = false, VisibleIndex = -1)]
        public string Anmerkung { get; set; }

        /// <summary>
        /// The DataType attribute marks this as a DateTime parameter; the column is named
        /// geaendert_am in both CREATE TABLE statements.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "geändert am", Columnname = "geaendert_am", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime Geaendert_am { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "geändert von", Columnname = "geaendert_von", Visible = false, VisibleIndex = -1)]
        public string Geaendert_von { get; set; }

        /// <summary>
        /// Shown as the fourth dropdown column but hidden in the grid; NOT NULL Bit in both
        /// schemas.
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(ColumnCaption = "Inaktiv", Columnname = "Inaktiv", Visible = true, VisibleIndex = 4, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        [DisplayInGrid(ColumnCaption = "Inaktiv", Columnname = "Inaktiv", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool Inaktiv { get; set; }

        /// <summary>
        /// The IsFeld attribute is limited to SQL Server, matching the schemas: only the SQL Server
        /// table has a Mandant column (NOT NULL), and Access queries never filter on it.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }
        /// <summary>
        /// Not a table column; set by the caller to choose which Kostentraegersalden row LoadFromDB
        /// reads and which bookings the SQL Server recalculation sums.
        /// </summary>
        public int? Wirtschaftsjahr { get; set; }

        /// <summary>
        /// Returns SQL listing every booking position assigned to a Kostentraeger
        /// (KostentraegerNr&gt;0), joined with its booking and Kostentraeger master data, for the
        /// given provider. The two texts differ only in boolean literals (False/True under Access,
        /// 0/1 otherwise) and in the extra myMandant column outside Access.
        /// </summary>
        public static string QueryBebuchteKostentraeger(cConnection.enProvider provider)
        {
            StringBuilder sbQuery = new StringBuilder();
            if (provider == cConnection.enProvider.Access)
            {
                // Kostentraeger values come out under the myKostenstelle* aliases, and
                // IsKostenstelle is the constant False.
                sbQuery.Append("SELECT Kosten_Buchungen.Nr, Kosten_Buchungen.Manuell, Kosten_Buchungen.BuchungNr, Kosten_Buchungen.SplitNr, Kosten_Buchungen.Stapel, Kosten_Buchungen.Belegkreis, Kosten_Buchungen.Belegnummer, ");
                sbQuery.Append("Kosten_Buchungen.Buchungstext, Kosten_Buchungen.Belegdatum AS myBelegdatum, False AS IsKostenstelle, Kosten_Buchungen_Positionen.KostentraegerNr AS myKostenstelleNr, ");
                sbQuery.Append("Kostentraeger.Nummer AS myKostenstelleNummer, Kostentraeger.Kuerzel AS myKostenstelleKuerzel, Kostentraeger.Bezeichnung AS myKostenstelleBezeichnung, ");
                // If the Haben account has Sachkontoart 3 or 4, every my* account column takes the
                // Haben side, otherwise the Soll side; the same test decides below whether the
                // amount lands in a Soll or a Haben column.
                sbQuery.Append("IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,HabenkontoSachkontoart,SollkontoSachkontoart) AS mySachkontoart, ");
                sbQuery.Append("IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,HabenkontoNr,SollkontoNr) AS myKontoNr, ");
                sbQuery.Append("IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,Habenkontonummer,Sollkontonummer) AS myKontoNummer, ");
                sbQuery.Append("IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,Habenkontobezeichnung,Sollkontobezeichnung) AS myKontoBezeichnung, ");
                sbQuery.Append("IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,HabenkontoGemeinkostenart,SollkontoGemeinkostenart) AS myGemeinkostenart, ");
                // The four amount columns split Betrag by the Fix flag and the side, so exactly
                // one of them holds Betrag and the others are 0. Example: Fix false,
                // HabenkontoSachkontoart 3, Betrag 100 gives mySollVariabel 0, myHabenVariabel
                // 100, mySollFix 0, myHabenFix 0.
                sbQuery.Append("IIf(Fix=True,0,IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,0,Kosten_Buchungen_Positionen.Betrag)) AS mySollVariabel, ");
                sbQuery.Append("IIf(Fix=True,0,IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,Kosten_Buchungen_Positionen.Betrag,0)) AS myHabenVariabel, ");
                sbQuery.Append("IIf(Fix=True,IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,0,Kosten_Buchungen_Positionen.Betrag),0) AS mySollFix, ");
                sbQuery.Append("IIf(Fix=True,IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,Kosten_Buchungen_Positionen.Betrag,0),0) AS myHabenFix ");
                // Inner joins keep only positions whose Kostentraeger and booking rows both exist.
                sbQuery.Append("FROM Kosten_Buchungen INNER JOIN (Kostentraeger INNER JOIN Kosten_Buchungen_Positionen ON Kostentraeger.Nr = Kosten_Buchungen_Positionen.KostentraegerNr) ");
                sbQuery.Append("ON Kosten_Buchungen.Nr = Kosten_Buchungen_Positionen.KostenNr ");
                sbQuery.Append("WHERE Kosten_Buchungen_Positionen.KostentraegerNr>0");
            }
            else
            {
                sbQuery.Append("SELECT Kosten_Buchungen.Nr, Kosten_Buchungen.Manuell, Kosten_Buchungen.BuchungNr, Kosten_Buchungen.SplitNr, Kosten_Buchungen.Stapel, Kosten_Buchungen.Belegkreis, Kosten_Buchungen.Belegnummer, ");
                sbQuery.Append("Kosten_Buchungen.Buchungstext, Kosten_Buchungen.Belegdatum AS myBelegdatum, 0 AS IsKostenstelle, Kosten_Buchungen_Positionen.KostentraegerNr AS myKostenstelleNr, ");
                sbQuery.Append("Kostentraeger.Nummer AS myKostenstelleNummer, Kostentraeger.Kuerzel AS myKostenstelleKuerzel, Kostentraeger.Bezeichnung AS myKostenstelleBezeichnung, ");
                sbQuery.Append("IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,HabenkontoSachkontoart,SollkontoSachkontoart) AS mySachkontoart, ");
                sbQuery.Append("IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,HabenkontoNr,SollkontoNr) AS myKontoNr, ");
                sbQuery.Append("IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,Habenkontonummer,Sollkontonummer) AS myKontoNummer, ");
                sbQuery.Append("IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,Habenkontobezeichnung,Sollkontobezeichnung) AS myKontoBezeichnung, ");
                sbQuery.Append("IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,HabenkontoGemeinkostenart,SollkontoGemeinkostenart) AS myGemeinkostenart, ");
                // Same column logic as the Access branch, but Fix is compared with 1 instead of
                // True.
                sbQuery.Append("IIf(Fix=1,0,IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,0,Kosten_Buchungen_Positionen.Betrag)) AS mySollVariabel, ");
                sbQuery.Append("IIf(Fix=1,0,IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,Kosten_Buchungen_Positionen.Betrag,0)) AS myHabenVariabel, ");
                sbQuery.Append("IIf(Fix=1,IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,0,Kosten_Buchungen_Positionen.Betrag),0) AS mySollFix, ");
                sbQuery.Append("IIf(Fix=1,IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,Kosten_Buchungen_Positionen.Betrag,0),0) AS myHabenFix, ");
                // Only this branch returns the booking's Mandant, so callers can scope the rows
                // themselves; the query has no Mandant filter.
                sbQuery.Append("Kosten_Buchungen.Mandant AS myMandant ");
                sbQuery.Append("FROM Kosten_Buchungen INNER JOIN (Kostentraeger INNER JOIN Kosten_Buchungen_Positionen ON Kostentraeger.Nr = Kosten_Buchungen_Positionen.KostentraegerNr) ");
                sbQuery.Append("ON Kosten_Buchungen.Nr = Kosten_Buchungen_Positionen.KostenNr ");
                sbQuery.Append("WHERE Kosten_Buchungen_Positionen.KostentraegerNr>0");
            }
            return sbQuery.ToString();
        }

        #region enums
        /// <summary>
        /// Outcome codes returned by ValidateObject; OK means all checks passed, the others name
        /// the first failed check.
        /// </summary>
        public enum enValidation
        {
            OK,
            KeineNummer,
            NummerVorhanden,
            KeineBezeichnung
        }
        #endregion

        /// <summary>
        /// Stores connection and provider, then fills the base-class metadata: table name,
        /// display/value members and the German dialog texts for saving, editing and deleting.
        /// </summary>
        public cKostentraeger(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;
            Tabellenname = "Kostentraeger";
            ObjectGUID = objectGUID;
            DisplayMember = "Nummer";
            ValueMember = "Nr";
            NeuSpeichernText = "Soll der neue Kostenträger gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen des aktuellen Kostenträgers gespeichert werden?";
            NeuFormText = "Kostenträger neu";
            BearbeitenFormText = "Kostenträger bearbeiten";
            LoeschenFrageText = "Kostenträger löschen?";
            LoeschenFrageTextMehrfach = "Markierte Kostenträger löschen?";

            // Links Nr to Kosten_Buchungen_Positionen.KostentraegerNr and supplies the message for
            // a delete attempt while positions still reference this Kostentraeger.
            Relations.Add(new cDatabaseRelation() { Fremdtabelle = "Kosten_Buchungen_Positionen", FremdtabelleFeld = "KostentraegerNr", MeldungLoeschen = "Der Kostenträger kann nicht gelöscht werden, da Sie noch in Kostenbuchungen verwendet wird", PrimaryFeld = "Nr" });
        }
        /// <summary>
        /// Checks in a fixed order and returns the first failure: empty Nummer, then empty
        /// Bezeichnung, then a duplicate Nummer. The result is an enValidation value boxed as
        /// object.
        /// </summary>
        public override object ValidateObject()
        {
            if (string.IsNullOrEmpty(this.Nummer))
            {
                return enValidation.KeineNummer;
            }
            if (string.IsNullOrEmpty(this.Bezeichnung))
            {
                return enValidation.KeineBezeichnung;
            }

            // The duplicate query runs only when the object was not loaded from the database, so
            // records opened for editing skip it; it opens its own connection.
            if (!this.Geladen)
            {
                using (cConnection conn = new cConnection(Provider, ConnectionString))
                {
                    conn.Open();
                    string strQuery = string.Empty;
                    // Access counts matching Nummer across the whole table; SQL Server counts only
                    // within this Mandant, so the same Nummer may exist for two Mandanten.
                    if (this.Provider == cConnection.enProvider.Access)
                    {
                        strQuery = "SELECT COUNT(Nr) FROM Kostentraeger WHERE Nummer=@Nummer";
                    }
                    else
                    {
                        strQuery = "SELECT COUNT(Nr) FROM Kostentraeger WHERE Nummer=@Nummer AND Mandant=@Mandant";
                    }

                    using (cCommand cmd = new cCommand(strQuery, conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Nummer", this.Nummer));
                        if (this.Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                        }
        
                        // A count of 1 or more means the Nummer is already taken.
                        if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
                        {
                            return enValidation.NummerVorhanden;
                        }
                    }
                }
            }
            return enValidation.OK;
        }
        /// <summary>
        /// Runs no upgrade steps for any version and always reports success.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }
        /// <summary>
        /// Loads the mapped columns through the base class, then the six balance values through a
        /// provider-specific query. A null conn makes the method open its own connection and close
        /// and dispose it at the end; a passed-in conn is left open.
        /// </summary>
        public override bool LoadFromDB(cConnection conn, ListDictionary where)
        {
            bool ownconnection = false;
            if (conn == null)
            {
                conn = new cConnection(Provider, ConnectionString);
                conn.Open();
                ownconnection = true;
            }

            // Balance queries run only if the base load found the record, because they need its
            // Nr.
            bool geladen = base.LoadFromDB(conn, where);

            if (geladen)
            {
                if (Provider == cConnection.enProvider.Access)
                {

                    // Under Access the balances sit in the same Kostentraeger row, read by Nr.
                    using (cCommand cmd = new cCommand("SELECT Vorjahressoll, Vorjahreshaben, Soll, Haben, Stapelbuchung_Soll, Stapelbuchung_Haben FROM " + this.Tabellenname + " WHERE Nr=@Nr", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", this.Nr));

                        DbDataReader dr = cmd.ExecuteReader();
                        // If no row comes back, the balance properties keep whatever values they
                        // held before; they are not reset to 0.
                        if (dr.HasRows)
                        {
                            dr.Read();
                            this.Vorjahressoll = cHelper.VarToDbl(dr["Vorjahressoll"]);
                            this.Vorjahreshaben = cHelper.VarToDbl(dr["Vorjahreshaben"]);
                            this.Soll = cHelper.VarToDbl(dr["Soll"]);
                            this.Haben = cHelper.VarToDbl(dr["Haben"]);
                            this.Stapelbuchung_Soll = cHelper.VarToDbl(dr["Stapelbuchung_Soll"]);
                            this.Stapelbuchung_Haben = cHelper.VarToDbl(dr["Stapelbuchung_Haben"]);
                        }
                        dr.Close();
                    }
                }
                else
                {
                    // Under SQL Server the balances are per financial year; with Wirtschaftsjahr
                    // null nothing is read and the properties stay as they were.
                    if (this.Wirtschaftsjahr != null)
                    {
                        using (cCommand cmd = new cCommand("SELECT Vorjahressoll, Vorjahreshaben, Soll, Haben, Stapelbuchung_Soll, Stapelbuchung_Haben FROM " + "Kostentraegersalden" + " WHERE Nr=@Nr AND Wirtschaftsjahr=@Wirtschaftsjahr", conn))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                            cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", this.Wirtschaftsjahr));

                            DbDataReader dr = cmd.ExecuteReader();
                            if (dr.HasRows)
                            {
                                dr.Read();
                                this.Vorjahressoll = cHelper.VarToDbl(dr["Vorjahressoll"]);
                                this.Vorjahreshaben = cHelper.VarToDbl(dr["Vorjahreshaben"]);
                                this.Soll = cHelper.VarToDbl(dr["Soll"]);
                                this.Haben = cHelper.VarToDbl(dr["Haben"]);
                                this.Stapelbuchung_Soll = cHelper.VarToDbl(dr["Stapelbuchung_Soll"]);
                                this.Stapelbuchung_Haben = cHelper.VarToDbl(dr["Stapelbuchung_Haben"]);
                            }
                            dr.Close();
                        }
                    }
                }
            }

            // Only a connection opened here is closed; a caller's connection stays open for
            // further use.
            if (ownconnection)
            {
                conn.Close();
                conn.Dispose();
            }
            return geladen;
        }
        /// <summary>
        /// Creates the Kostentraeger table for the provider. The Access version holds the six
        /// balance columns and no Mandant; the SQL Server version leaves the balances to
        /// Kostentraegersalden and adds a NOT NULL Mandant.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            string strCreate = string.Empty;

            if (this.Provider == cConnection.enProvider.Access)
            {
                using (cCommand cmd = new cCommand("CREATE TABLE [Kostentraeger] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [KostentraegerGuid] VarChar(70), [Nummer] VarChar(10), [Kuerzel] VarChar(15), [Bezeichnung] VarChar(50), [GKZ] Long, [Saldo_beibehalten] Bit NOT NULL, [Vorjahressoll] Double, [Vorjahreshaben] Double, [Soll] Double, [Haben] Double, [Stapelbuchung_Soll] Double, [Stapelbuchung_Haben] Double, [Anmerkung] VarChar(255), [geaendert_am] DateTime, [geaendert_von] VarChar(50), [Inaktiv] Bit NOT NULL)", conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            else
            {
                using (cCommand cmd = new cCommand("CREATE TABLE [Kostentraeger] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [KostentraegerGuid] nvarchar(70), [Nummer] nvarchar(10), [Kuerzel] nvarchar(15), [Bezeichnung] nvarchar(50), [GKZ] int, [Saldo_beibehalten] Bit NOT NULL, [Anmerkung] nvarchar(255), [geaendert_am] DateTime, [geaendert_von] nvarchar(50), [Inaktiv] Bit NOT NULL, [Mandant] int NOT NULL)", conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Under SQL Server it appends a filter on this object's Mandant before delegating to the
        /// base view. Example with Mandant 2: an empty where becomes " WHERE
        /// Kostentraeger.Mandant=2", and "WHERE Inaktiv=0" becomes "WHERE Inaktiv=0 AND
        /// Kostentraeger.Mandant=2", so a non-empty where must already contain its WHERE keyword.
        /// </summary>
        public override DataTable TableView(string where, string orderby, System.Collections.Generic.List<cParameter> parameter = null)
        {
            if (this.Provider == cConnection.enProvider.SQLServer)
            {
                if (string.IsNullOrEmpty(where))
                {
                    where = " WHERE " + string.Concat(this.Tabellenname, ".Mandant=", this.Mandant);
                }
                else
                {
                    where += " AND " + string.Concat(this.Tabellenname, ".Mandant=", this.Mandant);
                }
            }
            // Access gets the where clause unchanged.
            return base.TableView(where, orderby, parameter);
        }
        /// <summary>
        /// Async form of TableView with the same Mandant filtering, then awaits the base
        /// implementation.
        /// </summary>
        public override async System.Threading.Tasks.Task<DataTable> TableViewAsync(string where, string orderby, System.Collections.Generic.List<cParameter> parameter = null)
        {
            if (this.Provider == cConnection.enProvider.SQLServer)
            {
                if (string.IsNullOrEmpty(where))
                {
                    where = " WHERE " + string.Concat(this.Tabellenname, ".Mandant=", this.Mandant);
                }
                else
                {
                    where += " AND " + string.Concat(this.Tabellenname, ".Mandant=", this.Mandant);
                }
            }
            return await base.TableViewAsync(where, orderby, parameter);
        }

        #region Methoden
        /// <summary>
        /// Rebuilds the stored Soll, Haben and Stapelbuchung balances of every Kostentraeger from
        /// the booking positions, choosing the routine by provider.
        /// </summary>
        public void KostentraegerSaldenNeuBerechnen()
        {
            if (this.Provider == cConnection.enProvider.Access)
            {
                this.kostentraegersaldenBerechnenAccess();
            }
            else
            {
                this.kostentraegersaldenBerechnenSQLServer();
            }
        }

        /// <summary>
        /// SQL Server recalculation: for each Kostentraeger of this Mandant, sums the positions of
        /// bookings in this Wirtschaftsjahr, updates its Kostentraegersalden row, and creates the
        /// row if none exists. All work shares one connection opened here.
        /// </summary>
        private void kostentraegersaldenBerechnenSQLServer()
        {
            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                // All Nr values are first copied into a DataTable so the reader is closed before
                // the per-Kostentraeger commands run on the same connection.
                DataTable dtKostentraeger = new DataTable();
                using (cCommand cmd = new cCommand("SELECT Nr FROM " + this.Tabellenname + " WHERE Mandant=@Mandant", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                    DbDataReader dr = cmd.ExecuteReader();
                    dtKostentraeger.Load(dr);
                    dr.Close();
                }
                foreach (DataRow dr in dtKostentraeger.Rows)
                {
                    // Totals restart at 0 for each Kostentraeger, so one with no positions in the
                    // year is written with four zero balances.
                    double soll = 0;
                    double haben = 0;
                    double soll_stapel = 0;
                    double haben_stapel = 0;
                    using (cCommand cmd = new cCommand("SELECT SollkontoSachkontoart, HabenkontoSachkontoart," +
                                                       " Kosten_Buchungen_Positionen.Betrag AS myBetrag, Stapel" +
                                                       " FROM" +
                                                       " Kosten_Buchungen INNER JOIN Kosten_Buchungen_Positionen ON Kosten_Buchungen.Nr=Kosten_Buchungen_Positionen.KostenNr" +
                                                       " WHERE Kosten_Buchungen_Positionen.KostentraegerNr=@KostentraegerNr AND" +
                                                       " Kosten_Buchungen.Wirtschaftsjahr=@Wirtschaftsjahr", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@KostentraegerNr", cHelper.VarToInt(dr["Nr"])));
                        cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", this.Wirtschaftsjahr));
                        DbDataReader dr2 = cmd.ExecuteReader();
                        while (dr2.Read())
                        {
                            // Classification uses only the Soll account's Sachkontoart: 3 or 4
                            // goes to the Soll totals, anything else to the Haben totals, and
                            // Stapel then picks the batch or the normal total. Each addition is
                            // rounded to 2 decimals. Example: 100.10 (art 3, no Stapel), 50 (art
                            // 4, Stapel) and 20 (art 1, no Stapel) give soll 100.10, soll_stapel
                            // 50, haben 20, haben_stapel 0.
                            if (cHelper.VarToInt(dr2["SollkontoSachkontoart"]) == 4 || cHelper.VarToInt(dr2["SollkontoSachkontoart"]) == 3)
                            {
                                if (cHelper.VarToBool(dr2["Stapel"]) == false)
                                {
                                    soll = cHelper.Round(soll + cHelper.VarToDbl(dr2["myBetrag"]), 2);
                                }
                                else
                                {
                                    soll_stapel = cHelper.Round(soll_stapel + cHelper.VarToDbl(dr2["myBetrag"]), 2);
                                }
                            }
                            else
                            {
                                if (cHelper.VarToBool(dr2["Stapel"]) == false)
                                {
                                    haben = cHelper.Round(haben + cHelper.VarToDbl(dr2["myBetrag"]), 2);
                                }
                                else
                                {
                                    haben_stapel = cHelper.Round(haben_stapel + cHelper.VarToDbl(dr2["myBetrag"]), 2);
                                }
                            }
                        }
                        dr2.Close();

                    }

                    // The UPDATE's affected-row count shows whether a balance row for this
                    // Kostentraeger and year already exists.
                    int rowsaffected = 0;
                    using (cCommand cmd = new cCommand("UPDATE Kostentraegersalden" +
                                                            " SET Soll=@Soll, Haben=@Haben, Stapelbuchung_Soll=@StapelbuchungSoll, Stapelbuchung_Haben=@StapelbuchungHaben " +
                                                            "WHERE KostenstelleNr=@Nr AND Wirtschaftsjahr=@Wirtschaftsjahr", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Soll", soll));
                        cmd.Parameters.Add(new cParameter("@Haben", haben));
                        cmd.Parameters.Add(new cParameter("@StapelbuchungSoll", soll_stapel));
                        cmd.Parameters.Add(new cParameter("@StapelbuchungHaben", haben_stapel));
                        cmd.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(dr["Nr"])));
                        cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", this.Wirtschaftsjahr));
                        rowsaffected = cmd.ExecuteNonQuery();
                    }

                    // wenn kein Datensatz vorhanden ist, dann neu anlegen
                    if (rowsaffected == 0)
                    {
                        // With no existing row a cKostentraegerSaldo is created and saved on the
                        // same connection. Casting Wirtschaftsjahr to int throws if it is null, so
                        // a year must be set before recalculating.
                        cKostentraegerSaldo saldo = new cKostentraegerSaldo(this.ConnectionString, this.Provider);
                        saldo.KostentraegerNr = cHelper.VarToInt(dr["Nr"]);
                        saldo.Wirtschaftsjahr = (int)this.Wirtschaftsjahr;
                        saldo.Soll = soll;
                        saldo.Haben = haben;
                        saldo.Stapelbuchung_Soll = soll_stapel;
                        saldo.Stapelbuchung_Haben = haben_stapel;
                        saldo.Wirtschaftsjahr = (int)this.Wirtschaftsjahr;
                        saldo.SaveToDB(conn, null, null);
                    }
                }
            }
        }
        /// <summary>
        /// Access recalculation: same classification and rounding as the SQL Server routine, but
        /// over every Kostentraeger and every booking with no year or Mandant filter. The results
        /// go straight into the Kostentraeger row's own balance columns, so no insert is needed.
        /// </summary>
        private void kostentraegersaldenBerechnenAccess()
        {
            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                // As in the SQL Server routine, all Nr values are read into memory before the
                // per-row commands reuse the connection.
                DataTable dtKostentraeger = new DataTable();
                using (cCommand cmd = new cCommand("SELECT Nr FROM " + this.Tabellenname, conn))
                {
                    DbDataReader dr = cmd.ExecuteReader();
                    dtKostentraeger.Load(dr);
                    dr.Close();
                }
                foreach (DataRow dr in dtKostentraeger.Rows)
                {
                    double soll = 0;
                    double haben = 0;
                    double soll_stapel = 0;
                    double haben_stapel = 0;
                    using (cCommand cmd = new cCommand("SELECT SollkontoSachkontoart, HabenkontoSachkontoart," +
                                                       " Kosten_Buchungen_Positionen.Betrag AS myBetrag, Stapel" +
                                                       " FROM" +
                                                       " Kosten_Buchungen INNER JOIN Kosten_Buchungen_Positionen ON Kosten_Buchungen.Nr=Kosten_Buchungen_Positionen.KostenNr" +
                                                       " WHERE Kosten_Buchungen_Positionen.KostentraegerNr=@KostentraegerNr", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@KostentraegerNr", cHelper.VarToInt(dr["Nr"])));
                        DbDataReader dr2 = cmd.ExecuteReader();
                        while (dr2.Read())
                        {
                            if (cHelper.VarToInt(dr2["SollkontoSachkontoart"]) == 4 || cHelper.VarToInt(dr2["SollkontoSachkontoart"]) == 3)
                            {
                                if (cHelper.VarToBool(dr2["Stapel"]) == false)
                                {
                                    soll = cHelper.Round(soll + cHelper.VarToDbl(dr2["myBetrag"]), 2);
                                }
                                else
                                {
                                    soll_stapel = cHelper.Round(soll_stapel + cHelper.VarToDbl(dr2["myBetrag"]), 2);
                                }
                            }
                            else
                            {
                                if (cHelper.VarToBool(dr2["Stapel"]) == false)
                                {
                                    haben = cHelper.Round(haben + cHelper.VarToDbl(dr2["myBetrag"]), 2);
                                }
                                else
                                {
                                    haben_stapel = cHelper.Round(haben_stapel + cHelper.VarToDbl(dr2["myBetrag"]), 2);
                                }
                            }
                        }
                        dr2.Close();

                    }

                    // Updates the row by Nr, which exists because its Nr was just read;
                    // Vorjahressoll and Vorjahreshaben are left as they are.
                    using (cCommand cmd = new cCommand("UPDATE " + this.Tabellenname +
                                                            " SET Soll=@Soll, Haben=@Haben, Stapelbuchung_Soll=@StapelbuchungSoll, Stapelbuchung_Haben=@StapelbuchungHaben " +
                                                            "WHERE Nr=@Nr", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Soll", soll));
                        cmd.Parameters.Add(new cParameter("@Haben", haben));
                        cmd.Parameters.Add(new cParameter("@StapelbuchungSoll", soll_stapel));
                        cmd.Parameters.Add(new cParameter("@StapelbuchungHaben", haben_stapel));
                        cmd.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(dr["Nr"])));
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
        #endregion
    }
}
