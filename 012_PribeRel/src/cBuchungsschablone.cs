/*
 * Maps one row of the Buchungsschablonen table onto properties and holds the SQL for that table on
 * both supported providers, Access and SQL Server. A booking template can span several rows that
 * share Nr and Kurzbez and differ by Splitnr. AusBuchungszeileErstellen fills one such row from a
 * cBuchungszeile and asks cSachkonto for the foreign currency of an account. On SQL Server the
 * existence check and the list view filter by the current Mandant property, so it should be set
 * before those calls. DatenbanktabelleErstellen creates the table with provider-specific SQL,
 * UpdateDatabaseObject later widens OPNummer, and DeleteFromDB removes every row of one Nr.
 */
using QuavoLix;
using System;
using System.Data.Common;
using System.Data;
using System.Threading.Tasks;
using QuavoLix.UI.Grid;
using QuavoLix.Core;
using PribeRel.Buchen;
using RalvaFen;
using System.Collections.Generic;

namespace PribeRel;

/// <summary>
/// Klasse für die Datentabelle: Buchungsschablonen
/// Diese Klasse enthält alle Datenfelder, Validierungen und Methoden, die direkt mit der Datenbanktabelle verknüpft sind.
/// </summary>
public class cBuchungsschablone : cDatabaseObject
{
    /// <summary>
    /// The constructor hands this value to ObjectGUID; nothing else in this class reads it.
    /// </summary>
    private const string objectGUID = "{5BC0ECBA-E50A-40FC-A64B-97E8895ED59D}";

    /// <summary>
    /// OK is the only member, so ValidateObject has no failure result for this table.
    /// </summary>
    public enum enValidation
    {
        OK,
    }

    /// <summary>
    /// Nr, Kurzbez and Splitnr are all flagged PrimaryKeyField, which matches the composite primary
    /// key (Nr, Kurzbez, Splitnr) built in DatenbanktabelleErstellen. Nr stays hidden in both grid
    /// and dropdown (VisibleIndex -1).
    /// </summary>
    [IsFeld(true)]
    [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
    [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
    public int Nr { get; set; }

    /// <summary>
    /// This is the only visible column in grid and dropdown, and it is sorted ascending. The
    /// constructor also makes it the DisplayMember.
    /// </summary>
    [IsFeld(true)]
    [DisplayInDropdown(Columnname = "Kurzbez", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, PrimaryKeyField = true, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
    [DisplayInGrid(Columnname = "Kurzbez", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, SortIndex = 0, PrimaryKeyField = true, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
    public string Kurzbez { get; set; }

    /// <summary>
    /// Tells apart the rows of one template. tableViewData lists only rows with Splitnr 1, so each
    /// template appears once.
    /// </summary>
    [IsFeld(true)]
    [DisplayInDropdown(Columnname = "Splitnr", ColumnCaption = "Splitnr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
    [DisplayInGrid(Columnname = "Splitnr", ColumnCaption = "Splitnr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
    public int Splitnr { get; set; }

    [IsFeld(true)]
    public string Belegkreis { get; set; }

    [IsFeld(true)]
    public int Zeilentyp { get; set; }

    [IsFeld(true)]
    public bool Storniert { get; set; }

    [IsFeld(true)]
    public string Belegnummer { get; set; }

    [IsFeld(true)]
    public string Buchungstext { get; set; }

    /// <summary>
    /// Nullable account numbers map to nullable int columns. When Sollbetrag_in_Zweitwaehrung is
    /// set, AusBuchungszeileErstellen derives FremdwaehrungsNr from this account.
    /// </summary>
    [IsFeld(true)]
    public int? Sollkonto { get; set; }

    [IsFeld(true)]
    public double Sollbetrag { get; set; }

    [IsFeld(true)]
    public double Sollbetrag_2 { get; set; }

    [IsFeld(true)]
    public bool Sollbetrag_in_Zweitwaehrung { get; set; }

    [IsFeld(true)]
    public short Sollkonto_Typ { get; set; }

    [IsFeld(true)]
    public short? Sollkonto_Sachkontoart { get; set; }

    [IsFeld(true)]
    public short? SollUSt_Typ { get; set; }

    [IsFeld(true)]
    public int? SollVSt_verbuchen_auf_Konto { get; set; }

    [IsFeld(true)]
    public int? SollUSt_verbuchen_auf_Konto { get; set; }

    [IsFeld(true)]
    public int? Habenkonto { get; set; }

    [IsFeld(true)]
    public double Habenbetrag { get; set; }

    [IsFeld(true)]
    public double Habenbetrag_2 { get; set; }

    [IsFeld(true)]
    public bool Habenbetrag_In_Zweitwaehrung { get; set; }

    [IsFeld(true)]
    public short Habenkonto_Typ { get; set; }

    [IsFeld(true)]
    public short? Habenkonto_Sachkontoart { get; set; }

    [IsFeld(true)]
    public short? HabenUSt_Typ { get; set; }

    [IsFeld(true)]
    public int? HabenVSt_verbuchen_auf_Konto { get; set; }

    [IsFeld(true)]
    public int? HabenUSt_verbuchen_auf_Konto { get; set; }

    [IsFeld(true)]
    public double Umsatzsteuersatz { get; set; }

    [IsFeld(true)]
    public double Vorsteuer { get; set; }

    [IsFeld(true)]
    public double Vorsteuer_2 { get; set; }

    [IsFeld(true)]
    public double Umsatzsteuer { get; set; }

    [IsFeld(true)]
    public double Umsatzsteuer_2 { get; set; }

    [IsFeld(true)]
    public bool UmsatzsteuerlandSoll { get; set; }

    [IsFeld(true)]
    public string UID { get; set; }

    [IsFeld(true)]
    public double? Fremdwaehrungskurs { get; set; }

    /// <summary>
    /// AusBuchungszeileErstellen sets this from the currency of the Soll or Haben account. The
    /// property is an int, but the column is Short on Access and smallint on SQL Server.
    /// </summary>
    [IsFeld(true)]
    public int FremdwaehrungsNr { get; set; }

    /// <summary>
    /// The table is created with this column 10 characters wide, and UpdateDatabaseObject widens it
    /// to 20.
    /// </summary>
    [IsFeld(true)]
    public string OPNummer { get; set; }

    [IsFeld(true)]
    public bool Dreiecksgeschaeft { get; set; }

    [IsFeld(true)]
    public bool auf_ZM_beruecksichtigen { get; set; }

    [IsFeld(true)]
    public bool Anzahlung { get; set; }

    /// <summary>
    /// AusBuchungszeileErstellen copies this only when Anzahlung is true.
    /// </summary>
    [IsFeld(true)]
    public int? AnzahlungSteuersatz { get; set; }

    [IsFeld(true)]
    public DateTime? Valutadatum { get; set; }

    [IsFeld(true)]
    public int? Zahlungszielnr { get; set; }

    [IsFeld(true)]
    public int? Tage1 { get; set; }

    [IsFeld(true)]
    public double? Skonto1 { get; set; }

    [IsFeld(true)]
    public int? Tage2 { get; set; }

    [IsFeld(true)]
    public double? Skonto2 { get; set; }

    [IsFeld(true)]
    public int? TageNetto { get; set; }

    [IsFeld(true)]
    public bool ZZ_Gesetzt { get; set; }

    [IsFeld(true)]
    public bool SoLei { get; set; }

    /// <summary>
    /// Marked for SQL Server only, in line with the schema: only the SQL Server table has a Mandant
    /// column, declared NOT NULL. KurzbezeichnungVorhanden and tableViewData filter by this value.
    /// </summary>
    [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
    public int? Mandant { get; set; }

    /// <summary>
    /// Sets the connection data and the table metadata the SQL in this class relies on.
    /// Tabellenname is concatenated into the existence check, delete, update and list queries, so
    /// it has to match the hard-coded Buchungsschablonen in DatenbanktabelleErstellen and
    /// tableViewData.
    /// </summary>
    public cBuchungsschablone(string connectionstring, cConnection.enProvider provider)
    {
        this.ConnectionString = connectionstring;
        this.Provider = provider;

        Tabellenname = "Buchungsschablonen";
        ObjectGUID = objectGUID;
        // Dropdowns show Kurzbez and return Nr as the selected value.
        DisplayMember = "Kurzbez";
        ValueMember = "Nr";

        NeuSpeichernText = "Soll die neue Buchungsschablone gespeichert werden?";
        AenderungenSpeichernText = "Sollen die Änderungen der aktuellen Buchungsschablone gespeichert werden?";
        NeuFormText = "Buchungsschablone neu";
        BearbeitenFormText = "Buchungsschablone bearbeiten";
        LoeschenFrageText = "Buchungsschablone löschen?";
        LoeschenFrageTextMehrfach = "Markierte Buchungsschablonen löschen?";
    }

    /// <summary>
    /// No checks are made, so every object is reported valid.
    /// </summary>
    public override object ValidateObject()
    {
        return enValidation.OK;
    }

    /// <summary>
    /// Prüft, ob eine Buchungsschablone mit der angegebenen Kurzbezeichnung in der Datenbank vorhanden ist.
    /// </summary>
    /// <param name="kurzbez">Die zu prüfende Kurzbezeichnung.</param>
    /// <returns>
    /// Gibt <c>true</c> zurück, wenn eine Buchungsschablone mit der angegebenen Kurzbezeichnung vorhanden ist, andernfalls <c>false</c>.
    /// </returns>
    public bool KurzbezeichnungVorhanden(string kurzbez)
    {

        // Opens its own connection instead of taking one from the caller, so the count does not
        // run inside any transaction the caller holds.
        using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
        {
            conn.Open();
            string sql = string.Empty;

            // Access has no Mandant column, so there the count covers the whole table. On SQL
            // Server it counts only rows of the current Mandant.
            if (this.Provider == cConnection.enProvider.Access)
            {
                sql = "SELECT COUNT(Nr) AS myCounter FROM " + this.Tabellenname + " WHERE Kurzbez=@Kurzbez";
            }
            else
            {
                sql = "SELECT COUNT(Nr) AS myCounter FROM " + this.Tabellenname + " WHERE Kurzbez=@Kurzbez AND Mandant=@Mandant";
            }

            using (cCommand cmd = new cCommand(sql, conn))
            {
                // Kurzbez is bound as a parameter, so quotes in the name need no escaping.
                cmd.Parameters.Add(new cParameter("@Kurzbez", kurzbez));

                if (Provider == cConnection.enProvider.SQLServer)
                {
                    // Added only on SQL Server, matching the extra @Mandant placeholder in that
                    // query.
                    cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                }

                // Each split row of a template is counted, so the count can exceed 1, and any
                // value above 0 means the name is taken. Example: two rows with Kurzbez 'Miete'
                // give 2, and the method returns true.
                if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
                {
                    return true;
                }
            }
        }
        return false;
    }


    /// <summary>
    /// Löscht eine Buchungsschablone aus der Datenbank über ihren Primary Key,
    /// wobei optional eine aktive Transaktion verwendet oder eine neue Verbindung
    /// für die Löschung geöffnet und nach der Operation wieder geschlossen wird.
    /// </summary>
    /// <param name="conn">
    ///     Eine optionale Datenbankverbindung, die für die Löschung verwendet
    ///     wird. Wenn kein gültiges Verbindungsobjekt übergeben wird, wird eine
    ///     neue Verbindung basierend auf dem konfigurierten Provider und der
    ///     Verbindungszeichenfolge erstellt und wieder geschlossen.
    /// </param>
    /// <param name="transaction">
    ///     Ein optionales Datenbanktransaktionsobjekt, das für die Ausführung der
    ///     Löschoperation genutzt wird.Falls nicht angegeben, wird die Löschung
    ///     außerhalb einer Transaktion durchgeführt.
    /// </param>
    /// <returns>
    ///     Ein boolescher Wert, der angibt, ob die Löschoperation erfolgreich
    ///     abgeschlossen wurde.
    /// </returns>
    public override bool DeleteFromDB(cConnection conn, DbTransaction transaction = null)
    {
        // Records whether this method opened the connection, so it disposes only connections it
        // created. A connection passed in by the caller stays open.
        bool blnConnOpen = false;
        if (conn == null)
        {
            conn = new cConnection(this.Provider, this.ConnectionString);
            conn.Open();
            blnConnOpen = true;
        }

        // Deletes by Nr alone, so every row sharing this Nr, including all split rows of the
        // template, goes in one statement.
        using (cCommand cmd = new cCommand("DELETE FROM " + this.Tabellenname + " WHERE Nr=@Nr", conn))
        {
            if (transaction != null)
            {
                // Enlisting the command in the caller's transaction lets the delete be rolled back
                // together with other work on the same connection.
                cmd.Transaction = transaction;
            }
            cmd.Parameters.Add(new cParameter("@Nr", Nr));
            cmd.ExecuteNonQuery();
        }

        if (blnConnOpen)
        {
            conn.Dispose();
        }

        // Returns true whenever ExecuteNonQuery does not throw, even if no row matched Nr.
        return true;
    }

    /// <summary>
    /// Aktualisiert das Datenbankobjekt basierend auf der angegebenen Version.
    /// Führt entsprechende SQL-Befehle aus, um die Datenbankstruktur anzupassen,
    /// abhängig vom Provider (MSAccess oder MSSQL) und der Version.
    /// </summary>
    /// <param name="conn">Die Datenbankverbindung, die zum Ausführen der Befehle verwendet wird.</param>
    /// <param name="trans">Die aktuelle Transaktion, falls vorhanden, in der die Änderungen ausgeführt werden.</param>
    /// <param name="version">Die Versionsnummer, die angibt, welche Aktualisierung durchgeführt werden soll.</param>
    /// <returns>Ein boolescher Wert, der angibt, ob die Aktualisierung erfolgreich war.</returns>
    public override bool UpdateDatabaseObject(cConnection conn, System.Data.Common.DbTransaction trans, int version)
    {
        // The providers count schema versions separately: Access step 2025 and SQL Server step 17
        // make the same change. Any other version leaves the table unchanged.
        if ((this.Provider == cConnection.enProvider.Access && version == 2025) || this.Provider == cConnection.enProvider.SQLServer && version == 17)
        {
            // Widens OPNummer from the 10 characters set in DatenbanktabelleErstellen to 20. It
            // runs in the caller's transaction, so it can be rolled back with the rest of the
            // upgrade.
            string sql = "ALTER TABLE " + this.Tabellenname + " ALTER COLUMN OPNummer VarChar(20)";
            using (cCommand cmd = new cCommand(sql, conn, trans))
            {
                cmd.ExecuteNonQuery();
            }
        }
        // Returns true for every version; a failing ALTER surfaces as an exception instead.
        return true;
    }

    /// <summary>
    /// Erstellt die Datenbanktabelle für Buchungsschablonen basierend auf der aktuellen Datenbankverbindung.
    /// Diese Methode erstellt eine Tabelle mit spezifischen Feldern je nach Provider (MSAccess oder MSSQL) und fügt
    /// bei Bedarf Indizes hinzu. Die Tabelle enthält alle Felder, die für Buchungsschablonen benötigt werden.
    /// Falls ein Fehler auftritt, wird eine Ausnahme geworfen.
    /// </summary>
    /// <param name="conn">Die Datenbankverbindung, die für die Erstellung der Tabelle verwendet wird.</param>
    /// <exception cref="System.Exception">Falls bei der Erstellung der Tabelle ein Fehler auftritt.</exception>
    public override void DatenbanktabelleErstellen(cConnection conn)
    {
        // Declared outside the try block so the catch block can roll it back.
        System.Data.Common.DbTransaction transaction = null;
        try
        {
            // Table and index creation share one transaction, so a failure in any step is rolled
            // back together.
            transaction = conn.BeginTransaction();
            string sql = string.Empty;

            if (this.Provider == cConnection.enProvider.Access)
            {
                // Access variant: it has no Mandant column and no inline key, and the primary key
                // is added afterwards as a unique index. Long, Short and Double correspond to the
                // int, smallint and float columns of the SQL Server variant.
                sql = @"CREATE TABLE [Buchungsschablonen] ([Nr] Long, [Kurzbez] VarChar(50), [Splitnr] Long, [Belegkreis] VarChar(5), [Zeilentyp] Short,
						[Storniert] Bit NOT NULL, [Belegnummer] VarChar(20), [Buchungstext] VarChar(255), [Sollkonto] Long, [Sollbetrag] Double, [Sollbetrag_2] Double, [Sollbetrag_In_Zweitwaehrung] Bit NOT NULL, [Sollkonto_Typ] Short,
						[Sollkonto_Sachkontoart] Short, [SollUSt_Typ] Short, [SollVSt_verbuchen_auf_Konto] Long, [SollUSt_verbuchen_auf_Konto] Long, [Habenkonto] Long, [Habenbetrag] Double, [Habenbetrag_2] Double, [Habenbetrag_In_Zweitwaehrung] Bit NOT NULL, [Habenkonto_Typ] Short, 
						[Habenkonto_Sachkontoart] Short, [HabenUSt_Typ] Short, [HabenVSt_verbuchen_auf_Konto] Long, [HabenUSt_verbuchen_auf_Konto] Long, [Umsatzsteuersatz] Double, [Vorsteuer] Double, [Vorsteuer_2] Double, [Umsatzsteuer] Double, [Umsatzsteuer_2] Double, [UmsatzsteuerlandSoll] Bit NOT NULL,
						[UID] VarChar(14), [Fremdwaehrungskurs] Double, [FremdwaehrungsNr] Short, [OPNummer] VarChar(10), [Dreiecksgeschaeft] Bit NOT NULL, [auf_ZM_beruecksichtigen] Bit NOT NULL, [Anzahlung] Bit NOT NULL, [AnzahlungSteuersatz] Long,
						[Valutadatum] DateTime, [Zahlungszielnr] Long, [Tage1] Long, [Skonto1] Double, [Tage2] Long, [Skonto2] Double, [TageNetto] Long, [ZZ_Gesetzt] Bit NOT NULL, [SoLei] Bit NOT NULL)";
            }
            else
            {
                // SQL Server variant: it adds Mandant NOT NULL and declares the composite primary
                // key (Nr, Kurzbez, Splitnr) inline, so one Nr can hold several Kurzbez/Splitnr
                // rows.
                sql = @"CREATE TABLE [Buchungsschablonen] ([Nr] int, [Kurzbez] nvarchar(50), [Splitnr] int, [Belegkreis] nvarchar(5), [Zeilentyp] smallint, [Storniert] Bit NOT NULL, [Belegnummer] nvarchar(20), [Buchungstext] nvarchar(255), [Sollkonto] int, [Sollbetrag] float, [Sollbetrag_2] float, [Sollbetrag_In_Zweitwaehrung] Bit NOT NULL, [Sollkonto_Typ] smallint,
						[Sollkonto_Sachkontoart] smallint, [SollUSt_Typ] smallint, [SollVSt_verbuchen_auf_Konto] int, [SollUSt_verbuchen_auf_Konto] int, [Habenkonto] int, [Habenbetrag] float, [Habenbetrag_2] float, [Habenbetrag_In_Zweitwaehrung] Bit NOT NULL, [Habenkonto_Typ] smallint,
						[Habenkonto_Sachkontoart] smallint, [HabenUSt_Typ] smallint, [HabenVSt_verbuchen_auf_Konto] int, [HabenUSt_verbuchen_auf_Konto] int, [Umsatzsteuersatz] float, [Vorsteuer] float, [Vorsteuer_2] float, [Umsatzsteuer] float, [Umsatzsteuer_2] float, [UmsatzsteuerlandSoll] Bit NOT NULL,
						[UID] nvarchar(14), [Fremdwaehrungskurs] float, [FremdwaehrungsNr] smallint, [OPNummer] nvarchar(10), [Dreiecksgeschaeft] Bit NOT NULL, [auf_ZM_beruecksichtigen] Bit NOT NULL, [Anzahlung] Bit NOT NULL, [AnzahlungSteuersatz] int,
						[Valutadatum] DateTime, [Zahlungszielnr] int, [Tage1] int, [Skonto1] float, [Tage2] int, [Skonto2] float, [TageNetto] int, [ZZ_Gesetzt] Bit NOT NULL, [SoLei] Bit NOT NULL, [Mandant] int NOT NULL,
						CONSTRAINT [pk_Buchungsschablonen] PRIMARY KEY ([Nr], [Kurzbez], [Splitnr]))";
            }

            using (cCommand cmd = new cCommand(sql, conn, transaction))
            {
                cmd.ExecuteNonQuery();
            }

            if (this.Provider == cConnection.enProvider.Access)
            {
                // On Access the composite primary key is a unique index flagged WITH PRIMARY, over
                // the same three columns as the SQL Server constraint.
                sql = "CREATE UNIQUE INDEX PrimaryKey ON [Buchungsschablonen] (Nr,Kurzbez,Splitnr) WITH PRIMARY";
                using (cCommand cmd = new cCommand(sql, conn, transaction))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            if (this.Provider == cConnection.enProvider.SQLServer)
            {
                // An extra index on Belegnummer, created only on SQL Server.
                sql = "CREATE NONCLUSTERED INDEX [idxBuchungsschablonen_Belegnummer] ON [Buchungsschablonen]([Belegnummer])";
                using (cCommand cmd = new cCommand(sql, conn, transaction))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            // Commits only after every statement has succeeded.
            transaction.Commit();
        }
        catch (Exception ex)
        {
            // Rolls back, then rethrows a new exception with the same message and the original as
            // inner exception, so callers still see the database error text.
            transaction.Rollback();
            throw new Exception(ex.Message, ex);
        }
    }

    /// <summary>
    /// Gibt die Tabellenansicht der Buchungsschablonen zurueck.
    /// </summary>
    /// <param name="where">Die WHERE-Bedingung, die die Daten filtert.</param>
    /// <param name="orderby">Die Sortierbedingung.</param>
    /// <param name="parameter">Liste der zu verwendenden Parameter.</param>
    /// <returns>Die Tabellenansicht der Buchungsschablonen.</returns>
    public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
    {
        // Delegates to tableViewData, which builds its own query instead of using the base class
        // view.
        return tableViewData(where, orderby, parameter);
    }

    /// <summary>
    /// Gibt die Tabellenansicht der Buchungsschablonen zurueck asynchron zurueck.
    /// </summary>
    /// <param name="where">Die WHERE-Bedingung, die die Daten filtert.</param>
    /// <param name="orderby">Die Sortierbedingung.</param>
    /// <param name="parameter">Liste der zu verwendenden Parameter.</param>
    /// <returns>Die Tabellenansicht der Buchungsschablonen.</returns>
    public override async Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
    {
        // Runs the same synchronous query on a thread-pool thread, so the calling thread is not
        // blocked while the table is filled.
        return await Task.Run(() =>
        {
            return tableViewData(where, orderby, parameter);
        });
    }

    /// <summary>
    /// Returns only the Nr, Kurzbez and Splitnr columns, and only rows with Splitnr 1, giving one
    /// list row per template. The where and orderby strings are appended verbatim. A non-empty
    /// where must therefore begin with ' WHERE ' and orderby with ' ORDER BY '.
    /// </summary>
    private DataTable tableViewData(string where, string orderby, List<cParameter> parameter = null)
    {
        string sql = "SELECT Buchungsschablonen.Nr, Buchungsschablonen.Kurzbez, Buchungsschablonen.Splitnr FROM Buchungsschablonen";

        // On SQL Server the Mandant filter is concatenated into the text. With Mandant 3 and an
        // empty where, the result is ' WHERE Buchungsschablonen.Mandant=3'.
        if (this.Provider == cConnection.enProvider.SQLServer)
        {
            if (string.IsNullOrEmpty(where))
            {
                where = " WHERE " + Tabellenname + ".Mandant=" + Mandant.ToString();
            }
            else
            {
                where = where + " AND " + Tabellenname + ".Mandant=" + Mandant.ToString();
            }
        }

        // The Splitnr filter is always appended. Continuing the example, the query ends in 'WHERE
        // Buchungsschablonen.Mandant=3 AND Buchungsschablonen.Splitnr=1'. On Access with no where,
        // it ends in ' WHERE Buchungsschablonen.Splitnr=1'.
        if (!string.IsNullOrEmpty(where))
        {
            sql = sql + where + " AND Buchungsschablonen.Splitnr=1";
        }
        else
        {
            sql += " WHERE Buchungsschablonen.Splitnr=1";
        }

        if (!string.IsNullOrEmpty(orderby)) sql += orderby;

        using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
        using (cCommand cmd = new cCommand(sql.ToString(), conn))
        {
            // Caller parameters bind placeholders used in the where text. Mandant needs no
            // parameter because its value is written into the SQL.
            if (parameter != null) cmd.Parameters.AddRange(parameter);
            using (cDataAdapter da = new cDataAdapter(cmd))
            using (DataSet myDataSet = new DataSet())
            {
                da.Fill(myDataSet);
                // Only the first table of the filled DataSet is returned.
                return myDataSet.Tables[0];
            }
        }
    }

    /// <summary>
    /// Erstellt eine Buchungsschablone basierend auf den übergebenen Buchungszeilen-Daten.
    /// </summary>
    /// <param name="buchungszeile">
    /// Die Buchungszeile (cBuchungszeile) mit allen benötigten Buchungsdaten.
    /// </param>
    /// <param name="kurzbez">Die Kurzbezeichnung der Buchungsschablone.</param>
    public void AusBuchungszeileErstellen(cBuchungszeile buchungszeile, string kurzbez)
    {
        // Copies one booking line into this object field by field. Nr and Mandant are not touched
        // and keep their current values.
        this.Kurzbez = kurzbez;
        this.Splitnr = buchungszeile.SplitNr;
        this.Belegkreis = buchungszeile.Belegkreis;
        this.Zeilentyp = buchungszeile.Zeilentyp;
        this.Storniert = buchungszeile.Storniert;
        this.Belegnummer = buchungszeile.Belegnummer;
        this.Buchungstext = buchungszeile.Buchungstext;
        this.Sollkonto = buchungszeile.Sollkonto_Nr;
        this.Sollbetrag = buchungszeile.Sollbetrag;
        this.Sollbetrag_2 = buchungszeile.Sollbetrag_2;
        this.Sollbetrag_in_Zweitwaehrung = buchungszeile.Sollbetrag_in_Zweitwaehrung;
        // The type values are cast to short to match the Short/smallint columns.
        this.Sollkonto_Typ = (short)buchungszeile.Sollkonto_Typ;
        // Reads .Value, so the booking line needs a Sachkontoart for both the Soll and the Haben
        // account.
        this.Sollkonto_Sachkontoart = (short)buchungszeile.Sollkonto_Sachkontoart.Value;
        this.SollUSt_Typ = cHelper.VarToShortNull(buchungszeile.SollUSt_Typ);
        this.SollVSt_verbuchen_auf_Konto = buchungszeile.SollVSt_verbuchen_auf_Konto;
        this.SollUSt_verbuchen_auf_Konto = buchungszeile.SollUSt_verbuchen_auf_Konto;
        this.Habenkonto = buchungszeile.Habenkonto_Nr;
        this.Habenbetrag = buchungszeile.Habenbetrag;
        this.Habenbetrag_2 = buchungszeile.Habenbetrag_2;
        this.Habenbetrag_In_Zweitwaehrung = buchungszeile.Habenbetrag_in_Zweitwaehrung;
        this.Habenkonto_Typ = (short)buchungszeile.Habenkonto_Typ;
        this.Habenkonto_Sachkontoart = (short)buchungszeile.Habenkonto_Sachkontoart.Value;
        this.HabenUSt_Typ = cHelper.VarToShortNull(buchungszeile.HabenUST_Typ);
        this.HabenVSt_verbuchen_auf_Konto = buchungszeile.HabenVSt_verbuchen_auf_Konto;
        this.HabenUSt_verbuchen_auf_Konto = buchungszeile.HabenUSt_verbuchen_auf_Konto;
        this.Umsatzsteuersatz = buchungszeile.Umsatzsteuersatz;
        this.Vorsteuer = buchungszeile.Vorsteuer;
        this.Vorsteuer_2 = buchungszeile.Vorsteuer_2;
        this.Umsatzsteuer = buchungszeile.Umsatzsteuer;
        this.Umsatzsteuer_2 = buchungszeile.Umsatzsteuer_2;
        this.UmsatzsteuerlandSoll = buchungszeile.UmsatzsteuerlandSoll;
        this.UID = buchungszeile.UID;
        // The booking line's Kurs becomes the foreign-currency rate.
        this.Fremdwaehrungskurs = buchungszeile.Kurs;
        // Fremdwährungsnummer ermitteln
        if (buchungszeile.Sollbetrag_in_Zweitwaehrung)
        {
            this.FremdwaehrungsNr = ermittleFremdwaehrungNr(cHelper.VarToInt(buchungszeile.Sollkonto_Nr));
        }
        if (buchungszeile.Habenbetrag_in_Zweitwaehrung)
        {
            this.FremdwaehrungsNr = ermittleFremdwaehrungNr(cHelper.VarToInt(buchungszeile.Habenkonto_Nr));
        }
        this.OPNummer = buchungszeile.OPNummer;
        this.Dreiecksgeschaeft = buchungszeile.Dreiecksgeschaeft;
        this.auf_ZM_beruecksichtigen = buchungszeile.Auf_ZM_beruecksichtigen;
        this.Anzahlung = buchungszeile.Anzahlung;
        // When Anzahlung is false, AnzahlungSteuersatz is not overwritten and keeps whatever value
        // this object already held.
        if (this.Anzahlung)
        {
            this.AnzahlungSteuersatz = buchungszeile.AnzahlungSteuersatz;
        }
        this.Valutadatum = buchungszeile.Valutadatum;
        this.Zahlungszielnr = buchungszeile.Zahlungszielnr;
        this.Tage1 = buchungszeile.Tage1;
        this.Skonto1 = buchungszeile.Skonto1;
        this.Tage2 = buchungszeile.Tage2;
        this.Skonto2 = buchungszeile.Skonto2;
        this.TageNetto = buchungszeile.TageNetto;
        this.ZZ_Gesetzt = buchungszeile.ZZ_gesetzt;
        this.SoLei = buchungszeile.SoLei;
    }

    /// <summary>
    /// Ermittelt die Nr. der Fremdwährung zur Kontonummer
    /// </summary>
    private int ermittleFremdwaehrungNr(int kontonr)
    {
        // Looks up the Sachkonto row whose Nr equals kontonr and asks only for its Waehrungennr
        // column. Only the first returned row is read.
        cSachkonto fwsk = new cSachkonto(this.ConnectionString, this.Provider);
        System.Collections.Specialized.ListDictionary prms = new System.Collections.Specialized.ListDictionary();
        prms.Add("Nr", kontonr);
        System.Data.DataTable tabFWSK = fwsk.ErmittleTabellenWerte(prms, ["Waehrungennr"]);
        if (tabFWSK.Rows.Count > 0)
        {
            return cHelper.VarToInt(tabFWSK.Rows[0]["Waehrungennr"]);
        }

        // Returns 0 when no matching account row is found.
        return 0;
    }

}
