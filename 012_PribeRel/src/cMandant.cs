/*
 * Holds one Mandant from the Mandanten table, plus its side data in Mandanten_Fibu,
 * FOWebserviceDaten, Gesellschafter and SteuerStammdaten, for an Access or a SQL Server provider.
 * LoadFromDB and SaveToDB let the base class handle the Mandanten row first. They then read or
 * write the side tables keyed by Nr on one connection. DeleteFromDB clears the side tables in a
 * transaction; on SQL Server it then removes the Mandant's rows from many dependent tables and its
 * document folder, and on Access it removes the Mandant's data directory first. Other methods
 * build display strings, a digits-only tax number, folder paths and lists of fiscal years.
 */
using QuavoLix;
using QuavoLix.Core;
using RalvaFen;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace PribeRel
{
    /// <summary>
    /// Database object for the Mandanten table. It overrides load, save, delete, validation, table
    /// creation, schema upgrade and JSON serialization so that each of them also covers the side
    /// tables and child objects keyed by Nr.
    /// </summary>
    public class cMandant : cDatabaseObject
    {
        /// <summary>
        /// Result of ValidateObject. OK is returned only when every check passes; otherwise the
        /// value names the first check that failed.
        /// </summary>
        public enum enValidation
        {
            OK,
            KeinMatchcode,
            KeinFirmenname,
            KeinFinanzamt,
            MatchcodeVorhanden
        }

        public enum enPersonenstandE1
        {
            Verheiratet,
            Lebensgemeinschaft,
            Ledig,
            DauerhaftGetrennt,
            Geschieden,
            Verwitwet
        }

        public enum enUnternehmenK1
        {
            Gruppentraeger,
            Gruppenmitglied,
            Mitbeteiligter,
            KeinAuswahl
        }

        public enum enEinkunftsart
        {
            LandForstwirtschaft,
            SelbststaendigeArbeit,
            Gewerbebetrieb
        }

        public enum enUnternehmensform
        {
            Einzelunternehmen,
            Kapitalgesellschaft,
            Personengesellschaft
        }

        /// <summary>
        /// Possible values of Dokumentenstorage. sqlServermandantLoeschen deletes the document
        /// folder only when the stored value equals DokumentenstorageFilesystem.
        /// </summary>
        public const int DokumentenstorageFilesystem = 0;
        public const int DokumentenstorageSQLServer = 1;

        /// <summary>
        /// One fiscal year as returned by WirtschaftsjahreErmitteln. Datenbank is filled only on
        /// the Access path (the .mdb file of that year) and WirtschaftsjahrNr only on the SQL
        /// Server path, so the other field keeps its default.
        /// </summary>
        public struct structWirtschaftsjahr
        {
            /// <summary>
            /// Display text built as "&lt;Von&gt; bis &lt;Bis&gt;" with both dates in short date
            /// format.
            /// </summary>
            public string WJDarstellung { get; set; }
            public string Datenbank { get; set; }
            public DateTime WJVon { get; set; }
            public DateTime WJBis { get; set; }
            public int WirtschaftsjahrNr { get; set; }
        }

        /// <summary>
        /// Assigned to the ObjectGUID property in the constructor.
        /// </summary>
        private const String objectGUID = "{BBEBC635-3814-4982-8447-DB1902986993}";

        /// <summary>
        /// Primary key of Mandanten, hidden in grid and dropdown. Every side table links back to it
        /// through a MandantNr or Mandant column, so it must be set before any side-table step in
        /// load, save or delete runs.
        /// </summary>
        [IsFeld(true), IsPrimaryKey(true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1), DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }

        /// <summary>
        /// Shown as "Matchcode" and used as the default ascending sort. ValidateObject requires it,
        /// and for records not yet loaded it must not already exist in the table.
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Kurzbez", ColumnCaption = "Matchcode", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = QuavoLix.UI.Grid.cGridDisplayColumn.enSortOrder.Ascending), DisplayInGrid(Columnname = "Kurzbez", ColumnCaption = "Matchcode", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = QuavoLix.UI.Grid.cGridDisplayColumn.enSortOrder.Ascending)]
        public String Kurzbez { get; set; }

        /// <summary>
        /// Also the DisplayMember set in the constructor. ValidateObject rejects a null or empty
        /// value.
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Firmenname", ColumnCaption = "Firmenname", Visible = true, VisibleIndex = 2), DisplayInGrid(Columnname = "Firmenname", ColumnCaption = "Firmenname", Visible = true, VisibleIndex = 2)]
        public String Firmenname { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Zusatz", ColumnCaption = "Zusatz", Visible = true, VisibleIndex = 3)]
        public String Zusatz { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Strasse", ColumnCaption = "Straße", Visible = true, VisibleIndex = 4)]
        public String Strasse { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Land", ColumnCaption = "Land", Visible = true, VisibleIndex = 5)]
        public String Land { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "PLZ", ColumnCaption = "PLZ", Visible = true, VisibleIndex = 6)]
        public String PLZ { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Ort", ColumnCaption = "Ort", Visible = true, VisibleIndex = 7)]
        public String Ort { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "EMailadresse", ColumnCaption = "E-Mailadresse", Visible = false, VisibleIndex = -1)]
        public String EMailadresse { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Telefon", ColumnCaption = "Telefon", Visible = false, VisibleIndex = -1)]
        public String Telefon { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Mobil", ColumnCaption = "Mobil", Visible = false, VisibleIndex = -1)]
        public String Mobil { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Fax", ColumnCaption = "Fax", Visible = false, VisibleIndex = -1)]
        public String Fax { get; set; }

        /// <summary>
        /// Key (Nr) of a cFinanzamt row; 0 means none is chosen. ValidateObject rejects 0,
        /// finanzamtObjektFestlegen loads the object from it, and
        /// SteuernummerKomplettOhneSonderzeichen and SerializeToJSON look up its Nummer.
        /// </summary>
        [IsFeld(true)]
        public int Finanzamt { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "UID", ColumnCaption = "UID", Visible = true, VisibleIndex = 8)]
        public String UID { get; set; }

        /// <summary>
        /// Stored as entered. SteuernummerKomplettOhneSonderzeichen derives the digits-only form
        /// from it.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Steuernummer", ColumnCaption = "Steuernummer", Visible = true, VisibleIndex = 9)]
        public String Steuernummer { get; set; }

        [IsFeld(true)]
        public String Anmerkung { get; set; }

        [IsFeld(true)]
        public String Umsatzsteuervoranmeldung_Text_Konto { get; set; }

        [IsFeld(true)]
        public String Bank { get; set; }

        [IsFeld(true)]
        public String BLZ { get; set; }

        [IsFeld(true)]
        public String Bankkontonummer { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Mandant_Inaktiv", ColumnCaption = "Inaktiv", Visible = true, VisibleIndex = 10, DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool Mandant_Inaktiv { get; set; }

        [IsFeld(true)]
        public String Firmenbuch { get; set; }

        [IsFeld(true)]
        public int Unternehmensform { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Istversteuerung", ColumnCaption = "Istversteuerung", Visible = false, VisibleIndex = -1, DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool Istversteuerung { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Steuerfrei", ColumnCaption = "Steuerfrei", Visible = false, VisibleIndex = -1, DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool Steuerfrei { get; set; }

        [IsFeld(true)]
        public String IBAN { get; set; }

        [IsFeld(true)]
        public String BIC { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Konsolidierungsmandant", ColumnCaption = "Konsolidierungsmandant", Visible = false, VisibleIndex = -1, DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool Konsolidierungsmandant { get; set; }

        /// <summary>
        /// Hausnummer, Stiege and Tuernummer are optional parts that StrasseKomplett and
        /// AnschriftKomplett append only when not empty.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Hausnummer", ColumnCaption = "Hausnummer", Visible = false, VisibleIndex = -1)]
        public String Hausnummer { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Stiege", ColumnCaption = "Stiege", Visible = false, VisibleIndex = -1)]
        public String Stiege { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Tuernummer", ColumnCaption = "Türnummer", Visible = false, VisibleIndex = -1)]
        public String Tuernummer { get; set; }

        /// <summary>
        /// Nullable, with the Date data type attribute, so an empty founding date is stored as no
        /// value instead of a default DateTime.
        /// </summary>
        [IsFeld(true), DataType(DataType = RalvaFen.cParameter.enDataType.Date)]
        public DateTime? Gruendung { get; set; }

        /// <summary>
        /// Numeric code that Rechtsformtext turns into a text; the codes 0 to 6 have a text.
        /// </summary>
        [IsFeld(true)]
        public int Rechtsform { get; set; }

        [IsFeld(true)]
        public String Gesellschaftsgroesse { get; set; }

        [IsFeld(true)]
        public String Vertretung { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "EAMandant", ColumnCaption = "Einnahmen/Ausgaben Rechner", Visible = false, VisibleIndex = -1, DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool EAMandant { get; set; }

        /// <summary>
        /// Name or path of the Mandant's document folder. On SQL Server
        /// DokumentenverzeichnisFuerMandant returns it as it stands and sqlServermandantLoeschen
        /// deletes it. On Access it is a subfolder name below the Mandant's FiBu directory.
        /// UpdateDatabaseObject adds the column in version 102.
        /// </summary>
        [IsFeld(true)]
        public String DokumentenpfadGUID { get; set; }

        /// <summary>
        /// Not a table column. SerializeToJSON fills it from the Nummer column of the Finanzamt row
        /// just before serializing.
        /// </summary>
        [SerializeToJson(true)]
        public int? FinanzamtNummer { get; set; }

        /// <summary>
        /// FOTeilnehmerID, FOBenutzeridentifikation and FOPin are not Mandanten columns. LoadFromDB
        /// reads them from the first FOWebserviceDaten row for this Nr, and SaveToDB writes them
        /// back there.
        /// </summary>
        public String FOTeilnehmerID { get; set; }

        public String FOBenutzeridentifikation { get; set; }

        public String FOPin { get; set; }

        /// <summary>
        /// Created in the constructor with the same connection string and provider, loaded filtered
        /// by MandantNr, and saved inside SaveToDB's transaction after its MandantNr has been set
        /// to Nr.
        /// </summary>
        [SerializeToJson(true)]
        public cMandantSteuerStammdaten SteuerStammdaten { get; set; }

        /// <summary>
        /// Gesellschafter and Geschaeftsfuehrer are both stored in the Gesellschafter table and
        /// told apart by its GesellschafterTyp column. SaveToDB rewrites all rows of both lists on
        /// every save.
        /// </summary>
        [SerializeToJson(true)]
        public BindingList<cMandantGesellschafter> Gesellschafter { get; set; }

        [SerializeToJson(true)]
        public BindingList<cMandantGesellschafter> Geschaeftsfuehrer { get; set; }

        /// <summary>
        /// Oesterreichische_Version and Bundesland live in Mandanten_Fibu, not in Mandanten.
        /// LoadFromDB and SaveToDB read and write them with their own statements.
        /// Oesterreichische_Version also switches the padding rules in
        /// SteuernummerKomplettOhneSonderzeichen.
        /// </summary>
        [SerializeToJson(true)]
        public bool Oesterreichische_Version { get; set; }

        [SerializeToJson(true)]
        public int? Bundesland { get; set; }

        /// <summary>
        /// A column only with the SQL Server provider; UpdateDatabaseObject adds it in version 21
        /// for SQL Server alone. When it is null the comparison with DokumentenstorageFilesystem is
        /// false, so no folder is deleted.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Dokumentenstorage { get; set; }

        /// <summary>
        /// Not stored. It is set after load and after a committed save, and it is null whenever
        /// Finanzamt is 0.
        /// </summary>
        public cFinanzamt FinanzamtObjekt { get; set; }

        /// <summary>
        /// Maps the Rechtsform code to a text. For example Rechtsform 3 gives "Aktiengesellschaft"
        /// and 6 gives "Einzelunternehmer"; any code outside 0 to 6 gives an empty string.
        /// </summary>
        public String Rechtsformtext
        {
            get
            {
                switch (this.Rechtsform)
                {
                    case 0:
                        return "Gesellschaft mit beschränkter Haftung";
                    case 1:
                        return "Kommanditgesellschaft";
                    case 2:
                        return "offene Gesellschaft";
                    case 3:
                        return "Aktiengesellschaft";
                    case 4:
                        return "Europäische Genossenschaft (SCE)";
                    case 5:
                        return "Europäische Gesellschaft (SE)";
                    case 6:
                        return "Einzelunternehmer";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Sets the table name, dialog texts and the display and value members for lists, and
        /// creates empty child objects. That way SteuerStammdaten and both person lists are never
        /// null, even before LoadFromDB runs.
        /// </summary>
        public cMandant(string connectionstring, cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;
            this.Tabellenname = "Mandanten";
            this.ObjectGUID = cMandant.objectGUID;
            this.NeuSpeichernText = "Soll der neue Mandant gespeichert werden?";
            this.AenderungenSpeichernText = "Sollen die Änderungen des aktuellen Mandants gespeichert werden?";
            this.NeuFormText = "Mandant neu";
            this.BearbeitenFormText = "Mandant bearbeiten";
            this.LoeschenFrageText = "Mandant löschen?";
            this.LoeschenFrageTextMehrfach = "Markierte Mandanten löschen?";
            this.DisplayMember = "Firmenname";
            this.ValueMember = "Nr";
            this.SteuerStammdaten = new cMandantSteuerStammdaten(this.ConnectionString, this.Provider);
            this.Gesellschafter = new BindingList<cMandantGesellschafter>();
            this.Geschaeftsfuehrer = new BindingList<cMandantGesellschafter>();
        }

        /// <summary>
        /// Runs the checks in a fixed order and returns the first failure. A record with an empty
        /// Kurzbez and an empty Firmenname therefore reports only KeinMatchcode.
        /// </summary>
        public override object ValidateObject()
        {
            if (string.IsNullOrEmpty(this.Kurzbez))
                return enValidation.KeinMatchcode;

            if (string.IsNullOrEmpty(this.Firmenname))
                return enValidation.KeinFirmenname;

            if (this.Finanzamt == 0)
                return enValidation.KeinFinanzamt;

            // The duplicate check runs only when Geladen is false. The count includes every row
            // with this Kurzbez, so a record read from the table would also count its own row.
            if (this.Geladen == false)
            {
                using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
                {
                    conn.Open();

                    string sql = "SELECT COUNT(Nr) FROM " + this.Tabellenname + " WHERE Kurzbez=@Kurzbez";

                    using (cCommand cmd = new cCommand(sql, conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Kurzbez", this.Kurzbez));

                        // Any count above zero means the Kurzbez is already taken. The same value
                        // is used with different Nr only for records checked while Geladen is
                        // true.
                        if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
                            return enValidation.MatchcodeVorhanden;
                    }
                }
            }

            return enValidation.OK;
        }

        /// <summary>
        /// Reads everything through a new connection opened from ConnectionString, not through the
        /// conn argument. Once every query has run it returns true; failures surface as exceptions.
        /// </summary>
        public override bool LoadFromDB(cConnection conn, ListDictionary where)
        {
            using (conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();

                // Must come first: the base load fills Nr and Finanzamt, which the following
                // queries and finanzamtObjektFestlegen depend on.
                base.LoadFromDB(conn, where);

                // Mandanten_Fibu holds at most the row with this Nr. If it is missing,
                // Oesterreichische_Version and Bundesland keep the values they already had.
                string sql = "SELECT Bundesland, Oesterreichische_Version FROM Mandanten_Fibu WHERE Nr=@Nr";

                using (cCommand cmd = new cCommand(sql, conn))
                {
                    cmd.Parameters.Add(new cParameter("@Nr", this.Nr));

                    DbDataReader sqlReader = cmd.ExecuteReader();

                    if (sqlReader.HasRows)
                    {
                        sqlReader.Read();

                        this.Oesterreichische_Version = cHelper.VarToBool(sqlReader["Oesterreichische_Version"]);
                        this.Bundesland = cHelper.VarToInt(sqlReader["Bundesland"]);
                    }
                    sqlReader.Close();
                }

                // Only the first matching row is read. With no row the three FO properties keep
                // their previous values.
                sql = "SELECT TeilnehmerID, Benutzeridentifikation, Pin FROM FOWebserviceDaten WHERE MandantNr=@Nr";

                using (cCommand cmd = new cCommand(sql, conn))
                {
                    cmd.Parameters.Add(new cParameter("@Nr", this.Nr));

                    DbDataReader sqlReader = cmd.ExecuteReader();

                    if (sqlReader.HasRows)
                    {
                        sqlReader.Read();

                        this.FOTeilnehmerID = cHelper.VarToString(sqlReader["TeilnehmerID"]);
                        this.FOBenutzeridentifikation = cHelper.VarToString(sqlReader["Benutzeridentifikation"]);
                        this.FOPin = cHelper.VarToString(sqlReader["Pin"]);
                    }
                    sqlReader.Close();
                }

                // All three helpers reuse the connection that is still open.
                // finanzamtObjektFestlegen needs Finanzamt, which the base load has already
                // filled.
                this.gesellschafterLaden(conn);
                this.steuerStammdatenLaden(conn);
                this.finanzamtObjektFestlegen(conn);
            }

            return true;
        }

        /// <summary>
        /// Replaces both lists with new instances, then adds each Gesellschafter row for this Nr to
        /// one of them. A row whose GesellschafterTyp is Gesellschafter goes to Gesellschafter; a
        /// row with any other value goes to Geschaeftsfuehrer.
        /// </summary>
        private void gesellschafterLaden(cConnection conn)
        {
            this.Gesellschafter = new BindingList<cMandantGesellschafter>();
            this.Geschaeftsfuehrer = new BindingList<cMandantGesellschafter>();

            string sql = "SELECT * FROM Gesellschafter WHERE MandantNr=@Nr";

            using (cCommand cmd = new cCommand(sql, conn))
            {
                cmd.Parameters.Add(new cParameter("@Nr", this.Nr));

                var sqlReader = cmd.ExecuteReader();

                while (sqlReader.Read())
                {
                    cMandantGesellschafter item = new cMandantGesellschafter();

                    item.AnteilInEur = cHelper.VarToDbl(sqlReader["AnteilInEur"]);
                    item.Geburtsdatum = cHelper.VarToDateNull(sqlReader["Geburtsdatum"]);
                    item.GeschaeftsfuehrungSeit = cHelper.VarToDateNull(sqlReader["GeschaeftsfuehrungSeit"]);
                    item.GesellschafterTyp = (cMandantGesellschafter.enGesellschafterTyp)cHelper.VarToInt(sqlReader["GesellschafterTyp"]);
                    item.MandantNr = this.Nr;
                    item.Nachname = cHelper.VarToString(sqlReader["Nachname"]);
                    item.Nr = cHelper.VarToInt(sqlReader["Nr"]);
                    item.Titel = cHelper.VarToString(sqlReader["Titel"]);
                    item.Vorname = cHelper.VarToString(sqlReader["Vorname"]);

                    if (item.GesellschafterTyp == cMandantGesellschafter.enGesellschafterTyp.Gesellschafter)
                        this.Gesellschafter.Add(item);
                    else
                        this.Geschaeftsfuehrer.Add(item);
                }

                sqlReader.Close();
            }
        }

        /// <summary>
        /// Loads SteuerStammdaten from its own table, filtered on MandantNr, over the already open
        /// connection.
        /// </summary>
        private void steuerStammdatenLaden(cConnection conn)
        {
            ListDictionary where = new ListDictionary();
            where.Add("MandantNr", this.Nr);
            this.SteuerStammdaten.LoadFromDB(conn, where);
        }

        /// <summary>
        /// Opens its own connection and writes the Mandanten row through the base class. It then
        /// writes every side table inside one local transaction and commits; on any exception it
        /// rolls back and rethrows.
        /// </summary>
        public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
        {
            // Captured before anything is saved, so that UpdateGridView receives the Geladen value
            // from before this save.
            bool _geladen = this.Geladen;

            using (conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();

                // Runs before the local transaction is begun, so the rollback in the catch below
                // does not undo the Mandanten row. Nr has to be valid after this call, because
                // every following statement keys on it.
                base.SaveToDB(conn, transaction, gridview);

                using (transaction = conn.BeginTransaction())
                {
                    try
                    {
                        int anzahlzeilen = 0;

                        // Upsert in two steps: the UPDATE reports how many rows it changed, and
                        // only when that is 0 is the Mandanten_Fibu row inserted.
                        string sql = "UPDATE Mandanten_Fibu SET Bundesland=@Bundesland, Oesterreichische_Version=@OesterreichischeVersion WHERE Nr=@Nr";
                        using (cCommand cmd = new cCommand(sql, conn, transaction))
                        {
                            // A null Bundesland is passed as DBNull.Value so that the column is
                            // written as NULL.
                            if (Bundesland == null)
                                cmd.Parameters.Add(new cParameter("@Bundesland", DBNull.Value));
                            else
                                cmd.Parameters.Add(new cParameter("@Bundesland", this.Bundesland));
                            cmd.Parameters.Add(new cParameter("@OesterreichischeVersion", this.Oesterreichische_Version));
                            cmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                            anzahlzeilen = cmd.ExecuteNonQuery();
                        }

                        if (anzahlzeilen == 0)
                        {
                            sql = "INSERT INTO Mandanten_FiBu (Bundesland, Oesterreichische_Version, Nr) VALUES (@Bundesland, @Oesterreichische_Version, @Nr)";
                            using (cCommand cmd = new cCommand(sql, conn, transaction))
                            {
                                if (Bundesland == null)
                                    cmd.Parameters.Add(new cParameter("@Bundesland", DBNull.Value));
                                else
                                    cmd.Parameters.Add(new cParameter("@Bundesland", this.Bundesland));
                                cmd.Parameters.Add(new cParameter("@Oesterreichische_Version", this.Oesterreichische_Version));
                                cmd.Parameters.Add(new cParameter("@Nr", this.Nr));

                                cmd.ExecuteNonQuery();
                            }
                        }

                        // The FOWebserviceDaten row goes through a DataAdapter with a
                        // CommandBuilder. da.Update issues an INSERT for a new row and an UPDATE
                        // for an edited one, so no separate upsert SQL is needed. Only the first
                        // existing row is edited.
                        sql = "SELECT * FROM FOWebserviceDaten WHERE MandantNr=@Nr";
                        using (cCommand cmd = new cCommand(sql, conn, transaction))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", Nr, cParameter.enDataType.Number));
                            using (cDataAdapter da = new cDataAdapter(cmd))
                            {
                                using (cCommandBuilder builder = new cCommandBuilder(da))
                                {
                                    using (DataSet ds = new DataSet())
                                    {
                                        da.Fill(ds);

                                        DataRow dr = null;

                                        // With no stored row a new DataRow is created but not yet
                                        // attached. An existing first row is edited in place.
                                        if (ds.Tables[0].Rows.Count == 0)
                                            dr = ds.Tables[0].NewRow();
                                        else
                                            dr = ds.Tables[0].Rows[0];

                                        dr["MandantNr"] = Nr;
                                        dr["TeilnehmerID"] = FOTeilnehmerID;
                                        dr["BenutzerIdentifikation"] = FOBenutzeridentifikation;
                                        dr["Pin"] = FOPin;

                                        // The count still reflects the state before the edit, so
                                        // the new row is added only when the table had no row.
                                        if (ds.Tables[0].Rows.Count == 0)
                                            ds.Tables[0].Rows.Add(dr);

                                        da.Update(ds);
                                    }
                                }
                            }
                        }

                        sql = string.Empty;

                        // Access needs the "DELETE *" form. Both forms remove every Gesellschafter
                        // row of this Mandant before the two lists are inserted again.
                        if (this.Provider == cConnection.enProvider.Access)
                        {
                            sql = "DELETE * FROM Gesellschafter WHERE MandantNr=@Nr";
                        }
                        else
                        {
                            sql = "DELETE FROM Gesellschafter WHERE MandantNr=@Nr";
                        }
                        using (cCommand cmd = new cCommand(sql, conn, transaction))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", this.Nr));

                            cmd.ExecuteNonQuery();
                        }

                        // Each item gets a new identity Nr, because item.Nr is not part of the
                        // INSERT. GesellschafterTyp is always written as Gesellschafter, whatever
                        // the item's own type is.
                        foreach (cMandantGesellschafter item in this.Gesellschafter)
                        {
                            sql = "INSERT INTO Gesellschafter (MandantNr, Titel, Vorname, Nachname, Geburtsdatum, AnteilInEur, GesellschafterTyp) VALUES (@MandantNr, @Titel, @Vorname, @Nachname, @Geburtsdatum, @AnteilInEur, @GesellschafterTyp)";
                            using (cCommand cmd = new cCommand(sql, conn, transaction))
                            {
                                cmd.Parameters.Add(new cParameter("@MandantNr", this.Nr));
                                cmd.Parameters.Add(new cParameter("@Titel", cHelper.VarToString(item.Titel)));
                                cmd.Parameters.Add(new cParameter("@Vorname", cHelper.VarToString(item.Vorname)));
                                cmd.Parameters.Add(new cParameter("@Nachname", cHelper.VarToString(item.Nachname)));

                                // A missing Geburtsdatum is written as DBNull.Value with the
                                // DateTime type, so the column stays NULL.
                                if (item.Geburtsdatum.HasValue == false)
                                    cmd.Parameters.Add(new cParameter("@Geburtsdatum", DBNull.Value, cParameter.enDataType.DateTime));
                                else
                                    cmd.Parameters.Add(new cParameter("@Geburtsdatum", item.Geburtsdatum, cParameter.enDataType.DateTime));

                                cmd.Parameters.Add(new cParameter("@AnteilInEur", item.AnteilInEur));
                                cmd.Parameters.Add(new cParameter("@GesellschafterTyp", (int)cMandantGesellschafter.enGesellschafterTyp.Gesellschafter));

                                cmd.ExecuteNonQuery();
                            }
                        }

                        // For this list only MandantNr, the names, GeschaeftsfuehrungSeit and the
                        // type are written. Titel, Geburtsdatum and AnteilInEur of these items are
                        // not stored.
                        foreach (cMandantGesellschafter item in this.Geschaeftsfuehrer)
                        {
                            sql = "INSERT INTO Gesellschafter (MandantNr, Vorname, Nachname, GeschaeftsfuehrungSeit, GesellschafterTyp) VALUES (@MandantNr, @Vorname, @Nachname, @GeschaeftsfuehrungSeit, @GesellschafterTyp)";
                            using (cCommand cmd = new cCommand(sql, conn, transaction))
                            {
                                cmd.Parameters.Add(new cParameter("@MandantNr", this.Nr));
                                cmd.Parameters.Add(new cParameter("@Vorname", cHelper.VarToString(item.Vorname)));
                                cmd.Parameters.Add(new cParameter("@Nachname", cHelper.VarToString(item.Nachname)));

                                if (item.GeschaeftsfuehrungSeit.HasValue == false)
                                    cmd.Parameters.Add(new cParameter("@GeschaeftsfuehrungSeit", DBNull.Value, cParameter.enDataType.DateTime));
                                else
                                    cmd.Parameters.Add(new cParameter("@GeschaeftsfuehrungSeit", item.GeschaeftsfuehrungSeit, cParameter.enDataType.DateTime));

                                cmd.Parameters.Add(new cParameter("@GesellschafterTyp", (int)cMandantGesellschafter.enGesellschafterTyp.Geschaeftsfuehrer));

                                cmd.ExecuteNonQuery();
                            }
                        }

                        // Ties the tax master data to this Mandant before saving it in the same
                        // transaction, so it commits or rolls back together with the other side
                        // tables.
                        this.SteuerStammdaten.MandantNr = this.Nr;
                        this.SteuerStammdaten.SaveToDB(conn, transaction, null);

                        transaction.Commit();

                        // Reloads FinanzamtObjekt from the saved Finanzamt key once the data is
                        // committed.
                        this.finanzamtObjektFestlegen(conn);

                        // The grid is refreshed only when the caller passed one.
                        if (gridview != null)
                            UpdateGridView(_geladen, gridview);
                    }
                    catch (Exception ex)
                    {
                        // Undoes the side-table writes of this transaction and rethrows with the
                        // same message, keeping the original exception as the inner exception.
                        transaction.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// On Access the Mandant's data directory is removed before any database work begins. The
        /// side tables and the Mandanten row are then deleted in one transaction. On SQL Server,
        /// after the commit, sqlServermandantLoeschen removes the dependent data. Returns true when
        /// no exception occurs.
        /// </summary>
        public override bool DeleteFromDB(cConnection conn, DbTransaction transaction = null)
        {
            if (this.Provider == cConnection.enProvider.Access)
                this.accessMandantStrukturLoeschen();

            using (conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();
                transaction = conn.BeginTransaction();

                try
                {
                    // The side rows keyed by this Nr are deleted before base.DeleteFromDB removes
                    // the Mandanten row itself. The order runs from dependent tables to the main
                    // row.
                    string sql = "DELETE FROM FOWebserviceDaten WHERE MandantNr=@Nr";
                    using (cCommand cmd = new cCommand(sql, conn, transaction))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                        cmd.ExecuteNonQuery();
                    }

                    sql = "DELETE FROM FOBescheide WHERE MandantNr=@Nr";
                    using (cCommand cmd = new cCommand(sql, conn, transaction))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                        cmd.ExecuteNonQuery();
                    }

                    sql = "DELETE FROM FOBumi WHERE MandantNr=@Nr";
                    using (cCommand cmd = new cCommand(sql, conn, transaction))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                        cmd.ExecuteNonQuery();
                    }

                    sql = "DELETE FROM FODatabox WHERE MandantNr=@Nr";
                    using (cCommand cmd = new cCommand(sql, conn, transaction))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                        cmd.ExecuteNonQuery();
                    }

                    sql = "DELETE FROM Gesellschafter WHERE MandantNr=@Nr";
                    using (cCommand cmd = new cCommand(sql, conn, transaction))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                        cmd.ExecuteNonQuery();
                    }

                    // Settings links to the Mandant through a column named Mandant, not MandantNr.
                    sql = "DELETE FROM Settings WHERE Mandant=@Nr";
                    using (cCommand cmd = new cCommand(sql, conn, transaction))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                        cmd.ExecuteNonQuery();
                    }

                    sql = "DELETE FROM SteuerStammdaten WHERE MandantNr=@Nr";
                    using (cCommand cmd = new cCommand(sql, conn, transaction))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                        cmd.ExecuteNonQuery();
                    }

                    base.DeleteFromDB(conn, transaction);

                    // Commits the side-table deletes and the main row together. Any failure before
                    // this point rolls all of them back and rethrows.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    throw new Exception(ex.Message, ex);
                }

                // Runs after the commit and uses its own connection, so its deletions are not part
                // of the transaction above.
                if (this.Provider == cConnection.enProvider.SQLServer)
                {
                    this.sqlServermandantLoeschen();
                }

                return true;
            }
        }

        /// <summary>
        /// Removes everything a SQL Server database holds for this Mandant, on a new connection and
        /// without a transaction, so each statement takes effect on its own. The phases run in
        /// order: the first table list, AFA with its dependents, debtor, creditor and general
        /// ledger accounts through their own classes, a second table list, the FormRecognition
        /// tables, and finally the document folder on the file system.
        /// </summary>
        private void sqlServermandantLoeschen()
        {
            // Pairs of table name and the column holding the Mandant number. Every entry uses
            // "Mandant" except the last, which uses "MandantNr".
            List<ValueTuple<string, string>> tabellen = new List<ValueTuple<string, string>>()
            {
                new ValueTuple<string,string>("Anzahlungsarten", "Mandant"),
                new ValueTuple<string,string>("Anzahlungskonten", "Mandant"),
                new ValueTuple<string,string>("Banken", "Mandant"),
                new ValueTuple<string,string>("Belegkreis_Nummern", "Mandant"),
                new ValueTuple<string,string>("Belegkreise", "Mandant"),
                new ValueTuple<string,string>("BetrieblicheKZZusatz", "Mandant"),
                new ValueTuple<string,string>("Buchungen", "Mandant"),
                new ValueTuple<string,string>("Buchungsschablonen", "Mandant"),
                new ValueTuple<string,string>("Buchungstext_Konto", "Mandant"),
                new ValueTuple<string,string>("Buchungstextautomatik", "Mandant"),
                new ValueTuple<string,string>("Buchungstexte", "Mandant"),
                new ValueTuple<string,string>("CAMT", "Mandant"),
                new ValueTuple<string,string>("CAMT053Stichwoerter", "Mandant"),
                new ValueTuple<string,string>("CAMTKontierung", "Mandant"),
                new ValueTuple<string,string>("Debi_Kredi_Historie", "Mandant"),
                new ValueTuple<string,string>("Debitoren_Kurse_Bewertung", "Mandant"),
                new ValueTuple<string,string>("Mahnlauf", "Mandant"),
                new ValueTuple<string,string>("Mahnungen", "Mandant"),
                new ValueTuple<string,string>("Debitoren_OP", "Mandant"),
                new ValueTuple<string,string>("Dokumente", "Mandant"),
                new ValueTuple<string,string>("DokumentenZugriffHistorie", "Mandant"),
                new ValueTuple<string,string>("EDIFACT_Ueberweisung", "Mandant"),
                new ValueTuple<string,string>("Einstellungen", "Mandant"),
                new ValueTuple<string,string>("Farbe_Belegkreis", "Mandant"),
                new ValueTuple<string,string>("FONProtokoll", "Mandant"),
                new ValueTuple<string,string>("Formeln", "Mandant"),
                new ValueTuple<string,string>("Jahresabschluss_Aufbau", "Mandant"),
                new ValueTuple<string,string>("Gliederungskennzahlen", "Mandant"),
                new ValueTuple<string,string>("Istversteuerung_BuchungenOhneSteuer", "Mandant"),
                new ValueTuple<string,string>("JAB_Bilanzdaten", "Mandant"),
                new ValueTuple<string,string>("JAB_OffenzulegenderAnhang", "Mandant"),
                new ValueTuple<string,string>("JAB_Spiegeldaten", "Mandant"),
                new ValueTuple<string,string>("Konsilager", "Mandant"),
                new ValueTuple<string,string>("Kontoauszug_Textzuweisung", "Mandant"),
                new ValueTuple<string,string>("Kontoueberwachung", "Mandant"),
                new ValueTuple<string,string>("Kosten", "Mandant"),
                new ValueTuple<string,string>("Kosten_Buchungen", "Mandant"),
                new ValueTuple<string,string>("Kostenbuchungschablonen", "Mandant"),
                new ValueTuple<string,string>("Kostenstellenarten", "Mandant"),
                new ValueTuple<string,string>("Kreditoren_Kurse_Bewertung", "Mandant"),
                new ValueTuple<string,string>("Kreditoren_OP", "Mandant"),
                new ValueTuple<string,string>("Lieferanten", "Mandant"),
                new ValueTuple<string,string>("manuelle_Konten", "Mandant"),
                new ValueTuple<string,string>("MehrWenigerRechnung", "Mandant"),
                new ValueTuple<string,string>("PA_Buchungen", "Mandant"),
                new ValueTuple<string,string>("Protokolle", "Mandant"),
                new ValueTuple<string,string>("SachkontenHistorie", "Mandant"),
                new ValueTuple<string,string>("Schablonen", "Mandant"),
                new ValueTuple<string,string>("SachkontenHistorie", "Mandant"),
                new ValueTuple<string,string>("Stapel_Buchungen", "Mandant"),
                new ValueTuple<string,string>("Stapel", "Mandant"),
                new ValueTuple<string,string>("Umbuchungen_Zahllastkonto", "Mandant"),
                new ValueTuple<string,string>("Umlagen", "Mandant"),
                new ValueTuple<string,string>("Umbuchungen_Zahllastkonto", "Mandant"),
                new ValueTuple<string,string>("UVABeilagen", "Mandant"),
                new ValueTuple<string,string>("VAT_Gegenstaende", "Mandant"),
                new ValueTuple<string,string>("VAT_Stammdaten", "Mandant"),
                new ValueTuple<string,string>("Warenbezeichnungen", "Mandant"),
                new ValueTuple<string,string>("WEB", "Mandant"),
                new ValueTuple<string,string>("Zabil", "Mandant"),
                new ValueTuple<string,string>("Kostenstellen", "Mandant"),
                new ValueTuple<string,string>("Kostentraeger", "Mandant"),
                new ValueTuple<string,string>("StatAustriaArbeitsstaette", "Mandant"),
                new ValueTuple<string,string>("StatAustriaZusatz", "Mandant"),
                new ValueTuple<string,string>("AFABuchungen", "Mandant"),
                new ValueTuple<string,string>("StatAustriaKontenzuweisung", "Mandant"),
                new ValueTuple<string,string>("StatAustriaManuelleDatenerfassung", "Mandant"),
                new ValueTuple<string,string>("AzureVerzeichnisueberwachung", "MandantNr"),
            };

            using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();

                foreach(ValueTuple<string,string> item in tabellen)
                {
                    // Table and column come from the list and the Nr is appended as text. For Nr 5
                    // and ("Banken", "Mandant") the statement is DELETE FROM Banken WHERE
                    // Mandant=5.
                    using (cCommand cmd = new cCommand("DELETE FROM "+item.Item1+" WHERE "+item.Item2+"="+this.Nr.ToString(), conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }

                // The AFA rows are copied into a DataTable and the reader is closed before the
                // loop. The DELETE commands that follow run on the same connection while no reader
                // is open on it.
                DataTable dtAFA = new DataTable();
                using (cCommand cmd = new cCommand("SELECT Nr, AFAGuid FROM AFA WHERE Mandant=@Mandant", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", this.Nr));
                    DbDataReader dbdtAFA = cmd.ExecuteReader();
                    dtAFA.Load(dbdtAFA);
                    dbdtAFA.Close();
                }

                // For each AFA entry its change rows go first, then the entry, then the manual
                // detail rows matched by AFAGuid. Guid.Parse throws a FormatException if the
                // stored AFAGuid text is not a GUID, which stops the remaining deletions.
                foreach (DataRow row in dtAFA.Rows)
                {
                    using (cCommand cmd = new cCommand("DELETE FROM AFAAenderung WHERE AFANr=@Nr", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(row["Nr"])));
                        cmd.ExecuteNonQuery();
                    }

                    using (cCommand cmd = new cCommand("DELETE FROM AFA WHERE Nr=@Nr", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(row["Nr"])));
                        cmd.ExecuteNonQuery();
                    }

                    using (cCommand cmd = new cCommand("DELETE FROM AFA_DetailManuell WHERE AFAGuid=@AFAGuid", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@AFAGuid", System.Guid.Parse(cHelper.VarToString(row["AFAGuid"]))));
                        cmd.ExecuteNonQuery();
                    }
                }

                // Debtor accounts are collected first and then deleted one by one through
                // cDebitor.DeleteFromDB, so the cleanup in that class runs for each account.
                DataTable debitorenkonten = new DataTable();
                using (cCommand cmd = new cCommand("SELECT Nr FROM Konten WHERE Mandant=@Mandant AND Sachkontoart=@Debitorenkonto", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", this.Nr));
                    cmd.Parameters.Add(new cParameter("@Debitorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto));
                    DbDataReader dbDebitoren = cmd.ExecuteReader();
                    debitorenkonten.Load(dbDebitoren);
                    dbDebitoren.Close();
                }

                foreach (DataRow row in debitorenkonten.Rows)
                {
                    cDebitor debitor = new cDebitor(this.ConnectionString, this.Provider);
                    debitor.Nr = cHelper.VarToInt(row["Nr"]);
                    debitor.DeleteFromDB(null);
                }

                // Only creditor accounts with KrediSachkonto false are deleted as creditors. Those
                // flagged true are picked up by the general ledger query below.
                DataTable kreditorenkonten = new DataTable();
                using (cCommand cmd = new cCommand("SELECT Nr FROM Konten WHERE Mandant=@Mandant AND Sachkontoart=@Kreditorenkonto AND KrediSachkonto=@KrediSachkonto", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", this.Nr));
                    cmd.Parameters.Add(new cParameter("@Kreditorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto));
                    cmd.Parameters.Add(new cParameter("@KrediSachkonto", false));
                    DbDataReader dbKreditoren = cmd.ExecuteReader();
                    kreditorenkonten.Load(dbKreditoren);
                    dbKreditoren.Close();
                }

                foreach (DataRow row in kreditorenkonten.Rows)
                {
                    cKreditor kreditor = new cKreditor(this.ConnectionString, this.Provider);
                    kreditor.Nr = cHelper.VarToInt(row["Nr"]);
                    kreditor.DeleteFromDB(null);
                }

                // Selects every other account: each Sachkontoart except debtor and creditor, plus
                // creditor accounts with KrediSachkonto true. Together with the two queries above,
                // each account of the Mandant falls into exactly one group.
                DataTable sachkonten = new DataTable();
                using (cCommand cmd = new cCommand("SELECT Nr, Sachkontoart FROM Konten WHERE Mandant=@Mandant AND (Sachkontoart NOT IN (@Debitorenkonto, @Kreditorenkonto) OR (Sachkontoart=@Kreditorenkonto2 AND KrediSachkonto=@KrediSachkonto))", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", this.Nr));
                    cmd.Parameters.Add(new cParameter("@Debitorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto));
                    cmd.Parameters.Add(new cParameter("@Kreditorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto));
                    cmd.Parameters.Add(new cParameter("@Kreditorenkonto2", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto));
                    cmd.Parameters.Add(new cParameter("@KrediSachkonto", true));
                    DbDataReader dbSachkonto = cmd.ExecuteReader();
                    sachkonten.Load(dbSachkonto);
                    dbSachkonto.Close();
                }

                // The skonto account references in USt and the VSt/USt booking references in
                // Konten are set to NULL before the general ledger accounts are deleted. The USt
                // rows themselves are deleted later, in the second table list.
                using (cCommand cmd = new cCommand("UPDATE USt SET ErhalteneSkonti=@ErhalteneSkonti, GewaehrteSkonti=@GewaehrteSkonti WHERE Mandant=@Mandant", conn))
                {
                    cmd.Parameters.Add(new cParameter("@ErhalteneSkonti", DBNull.Value));
                    cmd.Parameters.Add(new cParameter("@GewaehrteSkonti", DBNull.Value));
                    cmd.Parameters.Add(new cParameter("@Mandant", this.Nr));
                    cmd.ExecuteNonQuery();
                }

                using (cCommand cmd = new cCommand("UPDATE Konten SET VSt_verbuchen_auf_Konto=@VSt, USt_verbuchen_auf_Konto=@USt WHERE Mandant=@Mandant", conn))
                {
                    cmd.Parameters.Add(new cParameter("@VSt", DBNull.Value));
                    cmd.Parameters.Add(new cParameter("@USt", DBNull.Value));
                    cmd.Parameters.Add(new cParameter("@Mandant", this.Nr));
                    cmd.ExecuteNonQuery();
                }

                foreach (DataRow row in sachkonten.Rows)
                {
                    cSachkonto sachkonto = new cSachkonto(this.ConnectionString, this.Provider);
                    sachkonto.Nr = cHelper.VarToInt(row["Nr"]);
                    sachkonto.DeleteFromDB(null);
                }

                // Tables deleted only after all accounts have been removed.
                tabellen = new List<ValueTuple<string, string>>()
                {
                    new ValueTuple<string, string>("Laender", "Mandant"),
                    new ValueTuple<string, string>("USt", "Mandant"),
                    new ValueTuple<string, string>("Zahlungsziele", "Mandant"),
                    new ValueTuple<string, string>("Zessionsvermerke", "Mandant"),
                    new ValueTuple<string, string>("Waehrungen", "Mandant"),
                    new ValueTuple<string, string>("Wirtschaftsjahre", "Mandant")
                };

                foreach (ValueTuple<string,string> item in tabellen)
                {
                    using (cCommand cmd = new cCommand("DELETE FROM " + item.Item1 + " WHERE " + item.Item2 + "=" + this.Nr.ToString(), conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }

                // FormRecognition and FormRecognitionDokumentenstapel numbers are loaded into
                // DataTables before any deletion, so no reader is open while the DELETE commands
                // run.
                DataTable formRecognition = new DataTable();
                DataTable dokstapel = new DataTable();

                using (cCommand cmd = new cCommand("SELECT Nr FROM FormRecognition WHERE Mandant=@Mandant", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", this.Nr));
                    DbDataReader dbFormrecognition = cmd.ExecuteReader();
                    formRecognition.Load(dbFormrecognition);
                    dbFormrecognition.Close();
                }

                using (cCommand cmd = new cCommand("SELECT Nr FROM FormRecognitionDokumentenstapel WHERE Mandant=@Mandant", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", this.Nr));
                    DbDataReader dbDokstapel = cmd.ExecuteReader();
                    dokstapel.Load(dbDokstapel);
                    dbDokstapel.Close();
                }

                // For each document batch the key-value assignments go first, then the batch row.
                foreach (DataRow row in dokstapel.Rows)
                {
                    using (cCommand cmd = new cCommand("DELETE FROM FormRecognitionKeyValueZuweisungen WHERE Dokumentenstapel=@Dokumentenstapel", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Dokumentenstapel", cHelper.VarToInt(row["Nr"])));
                        cmd.ExecuteNonQuery();
                    }

                    using (cCommand cmd = new cCommand("DELETE FROM FormRecognitionDokumentenstapel WHERE Nr=@Nr", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(row["Nr"])));
                        cmd.ExecuteNonQuery();
                    }
                }

                // For each recognition entry its values and key-values are deleted before the
                // entry itself.
                foreach (DataRow row in formRecognition.Rows)
                {
                    using (cCommand cmd = new cCommand("DELETE FROM FormRecognitionValue WHERE FormRecognition=@FormRecognition", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@FormRecognition", cHelper.VarToInt(row["Nr"])));
                        cmd.ExecuteNonQuery();
                    }

                    using (cCommand cmd = new cCommand("DELETE FROM FormRecognitionKeyValue WHERE FormRecognition=@FormRecognition", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@FormRecognition", cHelper.VarToInt(row["Nr"])));
                        cmd.ExecuteNonQuery();
                    }

                    using (cCommand cmd = new cCommand("DELETE FROM FormRecognition WHERE Nr=@Nr", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(row["Nr"])));
                        cmd.ExecuteNonQuery();
                    }
                }

                formRecognition.Dispose();
                dokstapel.Dispose();
            }

            // The folder is removed only for file system storage and a non-empty path that exists.
            // Every file is first set to Normal attributes, because Directory.Delete with
            // recursion fails on read-only files.
            if (this.Dokumentenstorage == cMandant.DokumentenstorageFilesystem)
            {
                if (string.IsNullOrEmpty(this.DokumentenpfadGUID) == false)
                {
                    if (Directory.Exists(this.DokumentenpfadGUID))
                    {
                        string[] arrChildern = Directory.GetFiles(this.DokumentenpfadGUID, "*.*", SearchOption.AllDirectories);

                        for (int iZaehler = 0; iZaehler < arrChildern.Length; iZaehler++)
                        {
                            File.SetAttributes(arrChildern[iZaehler], FileAttributes.Normal);
                        }

                        Directory.Delete(this.DokumentenpfadGUID, true);
                    }
                }
            }
        }

        /// <summary>
        /// Hands the settings connection string, this object's connection string, the provider and
        /// Nr to cHelper.LoeschenEinstellungen.
        /// </summary>
        public void LoeschenEinstellungen(string einstellungenConnectionstring)
        {
            cHelper.LoeschenEinstellungen(einstellungenConnectionstring, this.ConnectionString, this.Provider, this.Nr);
        }

        /// <summary>
        /// Deletes the Mandant_&lt;Nr&gt; directory next to the Access database together with all
        /// its files. Attributes are reset to Normal first, so read-only files do not make the
        /// recursive delete fail; a missing directory is skipped.
        /// </summary>
        private void accessMandantStrukturLoeschen()
        {
            string mandantUNCPfad = this.AccessDatenverzeichnisFuerMandant();

            if (Directory.Exists(mandantUNCPfad))
            {
                string[] fileList = Directory.GetFiles(mandantUNCPfad, "*.*", SearchOption.AllDirectories);

                foreach (string filePath in fileList)
                {
                    File.SetAttributes(filePath, FileAttributes.Normal);
                }

                Directory.Delete(mandantUNCPfad, true);
            }
        }

        /// <summary>
        /// Applies the schema step for one version number. Version 102 adds DokumentenpfadGUID
        /// (VarChar(50) on Access, nvarchar(255) otherwise), and version 21 adds Dokumentenstorage
        /// only on SQL Server. Each step first checks ColumnExist, so running a version twice adds
        /// nothing. Other versions change nothing, and the method returns true.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, Int32 version)
        {
            if (version == 102)
            {
                if (cHelper.ColumnExist(this.Tabellenname, "DokumentenpfadGUID", conn, trans) == false)
                {
                    string sql = string.Empty;
                    if (this.Provider == cConnection.enProvider.Access)
                        sql = "ALTER TABLE " + this.Tabellenname + " ADD [DokumentenpfadGUID] VarChar(50)";
                    else
                        sql = "ALTER TABLE " + this.Tabellenname + " ADD [DokumentenpfadGUID] nvarchar(255)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }

            if (version == 21)
            {
                if (this.Provider == cConnection.enProvider.SQLServer)
                {
                    if (cHelper.ColumnExist(this.Tabellenname, "Dokumentenstorage", conn, trans) == false)
                    {
                        using (cCommand cmd = new cCommand("ALTER TABLE " + this.Tabellenname + " ADD [Dokumentenstorage] int", conn, trans))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Creates Mandanten, Mandanten_FiBu, Gesellschafter and FOWebserviceDaten in one
        /// transaction with types matching the provider, then commits. Any failure rolls back and
        /// rethrows. DokumentenpfadGUID and Dokumentenstorage are not created here;
        /// UpdateDatabaseObject adds them.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            DbTransaction trans = conn.BeginTransaction();

            try
            {
                string sql = string.Empty;

                if (this.Provider == cConnection.enProvider.Access)
                    sql = "CREATE TABLE [Mandanten] ([Nr] Long PRIMARY KEY, [Kurzbez] VarChar(50), [Firmenname] VarChar(50), [Zusatz] VarChar(50), [Strasse] VarChar(50), [Land] VarChar(2), [Plz] VarChar(6), [Ort] VarChar(50), [EMailadresse] LongText, [Telefon] VarChar(25), [Mobil] VarChar(25), [Fax] VarChar(25), [Finanzamt] Long, [UID] VarChar(35), [Steuernummer] VarChar(25), [Anmerkung] LongText, [Umsatzsteuervoranmeldung_Text_Konto] VarChar(255), [Bank] VarChar(255), [BLZ] VarChar(25), [Bankkontonummer] VarChar(25), [Mandant_Inaktiv] Bit NOT NULL, [Firmenbuch] VarChar(50), [Unternehmensform] Long, [Istversteuerung] Bit NOT NULL, [Steuerfrei] Bit NOT NULL, [IBAN] VarChar(35), [BIC] VarChar(20), [Konsolidierungsmandant] Bit NOT NULL, [Hausnummer] VarChar(5), [Stiege] VarChar(5), [Tuernummer] VarChar(5), [JALROZASicherungLetzteArchivierung] DateTime, [Gruendung] DateTime, [Rechtsform] Long, [Gesellschaftsgroesse] VarChar(255), [Vertretung] VarChar(255), [EAMandant] Bit NOT NULL)";
                else
                    sql = "CREATE TABLE [Mandanten] ([Nr] int PRIMARY KEY, [Kurzbez] nvarchar(50), [Firmenname] nvarchar(50), [Zusatz] nvarchar(50), [Strasse] nvarchar(50), [Land] nvarchar(2), [Plz] nvarchar(6), [Ort] nvarchar(50), [EMailadresse] nvarchar(255), [Telefon] nvarchar(25), [Mobil] nvarchar(25), [Fax] nvarchar(25), [Finanzamt] int, [UID] nvarchar(35), [Steuernummer] nvarchar(25), [Anmerkung] nvarchar(max), [Umsatzsteuervoranmeldung_Text_Konto] nvarchar(255), [Bank] nvarchar(255), [BLZ] nvarchar(25), [Bankkontonummer] nvarchar(25), [Mandant_Inaktiv] Bit NOT NULL, [Firmenbuch] nvarchar(50), [Unternehmensform] int, [Istversteuerung] Bit NOT NULL, [Steuerfrei] Bit NOT NULL, [IBAN] nvarchar(35), [BIC] nvarchar(20), [Konsolidierungsmandant] Bit NOT NULL, [Hausnummer] nvarchar(5), [Stiege] nvarchar(5), [Tuernummer] nvarchar(5), [JALROZASicherungLetzteArchivierung] DateTime, [Gruendung] DateTime, [Rechtsform] int, [Gesellschaftsgroesse] nvarchar(255), [Vertretung] nvarchar(255), [EAMandant] Bit NOT NULL)";

                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                if (this.Provider == cConnection.enProvider.Access)
                    sql = "CREATE TABLE [Mandanten_FiBu] ([Nr] Long PRIMARY KEY, [Bundesland] Short, [Oesterreichische_Version] Bit NOT NULL)";
                else
                    sql = "CREATE TABLE [Mandanten_FiBu] ([Nr] int PRIMARY KEY, [Bundesland] smallint, [Oesterreichische_Version] Bit NOT NULL)";

                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                if (this.Provider == cConnection.enProvider.Access)
                    sql = "CREATE TABLE [Gesellschafter] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [MandantNr] Long, [GesellschafterTyp] Long, [Titel] VarChar(50), [Vorname] VarChar(255), [Nachname] VarChar(255), [Geburtsdatum] DateTime, [GeschaeftsfuehrungSeit] DateTime, [AnteilInEur] Double)";
                else
                    sql = "CREATE TABLE [Gesellschafter] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [MandantNr] int, [GesellschafterTyp] int, [Titel] nvarchar(50), [Vorname] nvarchar(255), [Nachname] nvarchar(255), [Geburtsdatum] DateTime, [GeschaeftsfuehrungSeit] DateTime, [AnteilInEur] float)";

                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                if (this.Provider == cConnection.enProvider.Access)
                    sql = "CREATE TABLE [FOWebserviceDaten] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [MandantNr] Long, [TeilnehmerID] VarChar(50), [BenutzerIdentifikation] VarChar(50), [Pin] VarChar(50))";
                else
                    sql = "CREATE TABLE [FOWebserviceDaten] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [MandantNr] int, [TeilnehmerID] nvarchar(50), [BenutzerIdentifikation] nvarchar(50), [Pin] nvarchar(50))";

                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns true as soon as Buchungen or, failing that, Stapel_Buchungen holds at least one
        /// row. It uses the connection string given as the argument. On Access the rows are counted
        /// without a Mandant filter; on other providers only rows with Mandant equal to Nr count.
        /// </summary>
        public bool Bebucht(string connectionstring)
        {
            bool bebucht = false;

            using (cConnection conn = new cConnection(this.Provider, connectionstring))
            {
                conn.Open();

                if (this.Provider == cConnection.enProvider.Access)
                {
                    using (cCommand cmd = new cCommand("SELECT COUNT(Nr) AS myCounter FROM Buchungen", conn))
                    {
                        bebucht = cHelper.VarToInt(cmd.ExecuteScalar()) > 0;
                    }

                    if (bebucht == false)
                    {
                        using (cCommand cmd = new cCommand("SELECT COUNT(Nr) AS myCounter FROM Stapel_Buchungen", conn))
                        {
                            bebucht = cHelper.VarToInt(cmd.ExecuteScalar()) > 0;
                        }
                    }
                }
                else
                {
                    using (cCommand cmd = new cCommand("SELECT COUNT(Nr) AS myCounter FROM Buchungen WHERE Mandant=@Nr", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                        bebucht = cHelper.VarToInt(cmd.ExecuteScalar()) > 0;
                    }

                    if (bebucht == false)
                    {
                        using (cCommand cmd = new cCommand("SELECT COUNT(Nr) AS myCounter FROM Stapel_Buchungen WHERE Mandant=@Nr", conn))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                            bebucht = cHelper.VarToInt(cmd.ExecuteScalar()) > 0;
                        }
                    }
                }
            }

            return bebucht;
        }

        /// <summary>
        /// Nineteen entries in fixed order, indexes 0 to 18; a new array is built on each call.
        /// </summary>
        public String[] DEBundeslaender()
        {
            return new String[] { "Baden-Württemberg", "Bayern(OFD-München)", "Bayern(OFD-Nürnberg)", "Berlin", "Brandenburg", "Bremen", "Hamburg", "Hessen", "Mecklenburg-Vorpommern", "Niedersachsen", "Nordrhein-Westfalen(51)", "Nordrhein-Westfalen(52)", "Nordrhein-Westfalen(53)", "Rheinland-Pfalz", "Saarland", "Sachsen", "Sachsen-Anhalt", "Schleswig-Holstein", "Thüringen" };
        }

        /// <summary>
        /// Uses the argument directly as an index, so 3 gives "Berlin", and any value outside 0 to
        /// 18 throws IndexOutOfRangeException.
        /// </summary>
        public String DEMandantBundesland(int bundesland)
        {
            return this.DEBundeslaender()[bundesland];
        }

        /// <summary>
        /// Keeps each character of Steuernummer that cHelper.IsNumeric accepts. Only with
        /// Oesterreichische_Version set is the result brought to nine digits. For a 7-digit result
        /// the Finanzamt Nummer is prefixed with at least two digits: if only the digits of
        /// "12/3456-7" pass and Nummer is 9, the result is "09" + "1234567" = "091234567". An
        /// 8-digit result gets a leading "0". Other lengths, or no Finanzamt row, are returned as
        /// they are.
        /// </summary>
        public String SteuernummerKomplettOhneSonderzeichen()
        {
            if (string.IsNullOrEmpty(this.Steuernummer))
                return string.Empty;

            string ohne_sonderzeichen = string.Empty;

            for (int p = 0; p < this.Steuernummer.Length; p++)
            {
                if (cHelper.IsNumeric(this.Steuernummer.Substring(p, 1)))
                    ohne_sonderzeichen = ohne_sonderzeichen + this.Steuernummer.Substring(p, 1);
            }

            if (this.Oesterreichische_Version)
            {
                if (ohne_sonderzeichen.Length == 9)
                {
                    return ohne_sonderzeichen;
                }
                else if (ohne_sonderzeichen.Length == 7)
                {
                    if (this.Finanzamt != 0)
                    {
                        cFinanzamt finanzamt = new cFinanzamt(this.ConnectionString, this.Provider);
                        ListDictionary where = new ListDictionary();
                        where.Add("Nr", this.Finanzamt);
                        DataTable dt = finanzamt.ErmittleTabellenWerte(where, new String[] { "Nummer" });

                        if (dt.Rows.Count > 0)
                        {
                            // The format "{0:0#}" pads to at least two digits: 9 becomes "09",
                            // while 12 and 123 stay unchanged.
                            return string.Format("{0:0#}", cHelper.VarToInt(dt.Rows[0]["Nummer"])) + ohne_sonderzeichen;
                        }
                        else
                        {
                            return ohne_sonderzeichen;
                        }
                    }
                    else
                    {
                        return ohne_sonderzeichen;
                    }
                }
                else if (ohne_sonderzeichen.Length == 8)
                {
                    return "0" + ohne_sonderzeichen;
                }
                else
                {
                    return ohne_sonderzeichen;
                }
            }
            else
            {
                return ohne_sonderzeichen;
            }
        }

        /// <summary>
        /// Joins Strasse, Hausnummer, Tuernummer and Stiege in this order, skipping empty parts.
        /// After the street the first part is separated by a space and later parts by "/". For
        /// Strasse S, Hausnummer 5, Tuernummer 3 and Stiege 2 the result is "S 5/3/2"; without
        /// Hausnummer it is "S 3/2".
        /// </summary>
        public string StrasseKomplett()
        {
            bool flag = false;
            StringBuilder outVal = new StringBuilder();

            outVal.Append(this.Strasse);

            if (string.IsNullOrEmpty(this.Hausnummer) == false)
            {
                flag = true;
                outVal.Append(" ");
                outVal.Append(this.Hausnummer);
            }

            if (string.IsNullOrEmpty(this.Tuernummer) == false)
            {
                // flag tells whether a part already follows the street, and so decides between "/"
                // and a space.
                if (flag)
                    outVal.Append("/");
                else
                    outVal.Append(" ");

                outVal.Append(this.Tuernummer);
                flag = true;
            }

            if (string.IsNullOrEmpty(this.Stiege) == false)
            {
                if (flag)
                    outVal.Append("/");
                else
                    outVal.Append(" ");

                outVal.Append(this.Stiege);
            }

            return outVal.ToString();
        }

        /// <summary>
        /// Joins Ort and Strasse, then Hausnummer, Stiege and Tuernummer, all separated by ", ",
        /// skipping empty parts. Ort O, Strasse S, Hausnummer 5, Stiege 2 and Tuernummer 3 give "O,
        /// S, 5, 2, 3". Stiege comes before Tuernummer here, the reverse of StrasseKomplett.
        /// </summary>
        public string AnschriftKomplett()
        {
            StringBuilder outVal = new StringBuilder();

            outVal.Append(this.Ort);
            outVal.Append(", ");
            outVal.Append(this.Strasse);

            if (string.IsNullOrEmpty(this.Hausnummer) == false)
            {
                outVal.Append(", ");
                outVal.Append(this.Hausnummer);
            }

            if (string.IsNullOrEmpty(this.Stiege) == false)
            {
                outVal.Append(", ");
                outVal.Append(this.Stiege);
            }

            if (string.IsNullOrEmpty(this.Tuernummer) == false)
            {
                outVal.Append(", ");
                outVal.Append(this.Tuernummer);
            }

            return outVal.ToString();
        }

        /// <summary>
        /// Takes the directory of the connection's DataSource file and appends "Mandant_" with Nr
        /// padded to eight digits, so Nr 42 gives &lt;directory&gt;\Mandant_00000042. It reads only
        /// DataSource and does not open the connection.
        /// </summary>
        public string AccessDatenverzeichnisFuerMandant()
        {
            string _accessDatenverzeichnisFuerMandant = string.Empty;

            using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
            {
                FileInfo fi = new FileInfo(conn.Connection.DataSource);
                _accessDatenverzeichnisFuerMandant = fi.Directory.FullName;

                string mandantpfad = "Mandant_" + this.Nr.ToString().PadLeft(8, '0');

                _accessDatenverzeichnisFuerMandant = Path.Combine(_accessDatenverzeichnisFuerMandant, mandantpfad);
            }

            return _accessDatenverzeichnisFuerMandant;
        }

        /// <summary>
        /// On Access it builds &lt;Mandant
        /// directory&gt;\Firma_00000001\FiBu\&lt;DokumentenpfadGUID&gt; and creates the folder if
        /// it is missing; Path.Combine throws if DokumentenpfadGUID is null. On other providers
        /// DokumentenpfadGUID is returned unchanged, without checking or creating anything.
        /// </summary>
        public string DokumentenverzeichnisFuerMandant()
        {
            if (this.Provider == cConnection.enProvider.Access)
            {
                string dokpfad = Path.Combine(this.AccessDatenverzeichnisFuerMandant(), "Firma_00000001", "FiBu", this.DokumentenpfadGUID);

                if (Directory.Exists(dokpfad) == false)
                    Directory.CreateDirectory(dokpfad);

                return dokpfad;
            }
            else
            {
                return this.DokumentenpfadGUID;
            }
        }

        /// <summary>
        /// Removes every character that is not a word character (letter, digit, underscore), dot,
        /// "@" or hyphen. For example "Müller &amp; Co." becomes "MüllerCo.". A null Kurzbez makes
        /// Regex.Replace throw ArgumentNullException.
        /// </summary>
        public string MatchCodeOhneSonderzeichen()
        {
            return Regex.Replace(this.Kurzbez, @"[^\w\.@-]", "");
        }

        /// <summary>
        /// Loads the cFinanzamt row whose Nr equals Finanzamt over the given open connection, or
        /// sets FinanzamtObjekt to null when Finanzamt is 0.
        /// </summary>
        private void finanzamtObjektFestlegen(cConnection conn)
        {
            if (this.Finanzamt != 0)
            {
                this.FinanzamtObjekt = new cFinanzamt(this.ConnectionString, this.Provider);
                ListDictionary where = new ListDictionary();
                where.Add("Nr", this.Finanzamt);
                this.FinanzamtObjekt.LoadFromDB(conn, where);
            }
            else
            {
                this.FinanzamtObjekt = null;
            }
        }

        /// <summary>
        /// Looks up the Nummer of the Finanzamt row before serializing. When no row matches,
        /// FinanzamtNummer keeps whatever value it already had.
        /// </summary>
        public override string SerializeToJSON()
        {
            cFinanzamt finanzamt = new cFinanzamt(this.ConnectionString, this.Provider);
            ListDictionary where = new ListDictionary();
            where.Add("Nr", this.Finanzamt);
            DataTable dt = finanzamt.ErmittleTabellenWerte(where, new String[] { "Nummer" });

            if (dt.Rows.Count > 0)
            {
                this.FinanzamtNummer = cHelper.VarToInt(dt.Rows[0]["Nummer"]);
            }

            return base.SerializeToJSON();
        }

        /// <summary>
        /// Runs the synchronous WirtschaftsjahreErmitteln on a thread-pool thread and returns its
        /// list.
        /// </summary>
        public async Task<List<structWirtschaftsjahr>> WirtschaftsjahreErmittelnAsync()
        {
            return await Task.Run(() =>
            {
                return this.WirtschaftsjahreErmitteln();
            });
        }

        /// <summary>
        /// On Access every .mdb file in the Mandant's FiBu folder whose name up to the first "_" is
        /// "fibu" (any case) is opened to read its fiscal-year dates. A file that fails is skipped,
        /// and the list is ordered newest first. On other providers the Wirtschaftsjahre rows of
        /// this Mandant are returned in the order the query yields them.
        /// </summary>
        public List<structWirtschaftsjahr> WirtschaftsjahreErmitteln()
        {
            List<structWirtschaftsjahr> _WJList = new List<structWirtschaftsjahr>();

            if (this.Provider == cConnection.enProvider.Access)
            {
                DirectoryInfo di = new DirectoryInfo(Path.Combine(this.AccessDatenverzeichnisFuerMandant(), "Firma_00000001", "FiBu"));

                // GetFiles runs outside the try, so a missing FiBu folder throws instead of giving
                // an empty list.
                foreach (FileInfo fi in di.GetFiles("*.mdb"))
                {
                    try
                    {
                        // "FiBu_2.mdb" splits into "FiBu" and "2.mdb", so it matches; a file
                        // without "_" is compared by its whole name and does not match.
                        if (fi.Name.Split('_')[0].ToLower().Equals("fibu"))
                            _WJList.Add(this.wirtschaftsjahrInformationErmittelnAccess(fi.FullName));
                    }
                    catch
                    {
                    }
                }

                // Sorting by WJVon ascending and then reversing gives the latest start date first.
                _WJList.Sort((x, y) => DateTime.Compare(x.WJVon, y.WJVon));
                _WJList.Reverse();
            }
            else
            {
                cWirtschaftsjahr wj = new cWirtschaftsjahr(this.ConnectionString, this.Provider);
                ListDictionary where = new ListDictionary();
                where.Add("Mandant", this.Nr);

                using (DataTable dt = wj.ErmittleTabellenWerte(where, new String[] { "Von", "Bis", "Nr" }))
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        structWirtschaftsjahr temp = new structWirtschaftsjahr();
                        temp.WJVon = cHelper.VarToDate(row["Von"]);
                        temp.WJBis = cHelper.VarToDate(row["Bis"]);
                        temp.WJDarstellung = cHelper.VarToDate(row["Von"]).ToShortDateString() + " bis " + cHelper.VarToDate(row["Bis"]).ToShortDateString();
                        temp.WirtschaftsjahrNr = cHelper.VarToInt(row["Nr"]);

                        _WJList.Add(temp);
                    }
                }
            }

            return _WJList;
        }

        /// <summary>
        /// Opens the given .mdb file with a connection string built from its path and reads Von and
        /// Bis from the first row of its Einstellungen table. With no row, both dates keep
        /// default(DateTime) and the display text is built from those.
        /// </summary>
        private structWirtschaftsjahr wirtschaftsjahrInformationErmittelnAccess(string programmdatenbank)
        {
            structWirtschaftsjahr outVal = new structWirtschaftsjahr();

            outVal.Datenbank = programmdatenbank;

            using (cConnection conn = new cConnection(this.Provider, cHelper.BuildConnectionString(programmdatenbank)))
            {
                conn.Open();

                using (cCommand cmd = new cCommand("SELECT Von, Bis FROM Einstellungen", conn))
                {
                    DbDataReader sqlReader = cmd.ExecuteReader();

                    if (sqlReader.HasRows)
                    {
                        sqlReader.Read();

                        outVal.WJVon = cHelper.VarToDate(sqlReader["Von"]);
                        outVal.WJBis = cHelper.VarToDate(sqlReader["Bis"]);
                    }

                    sqlReader.Close();
                }

                outVal.WJDarstellung = outVal.WJVon.ToShortDateString() + " bis " + outVal.WJBis.ToShortDateString();
            }

            return outVal;
        }

        /// <summary>
        /// Finds the FiBu_* file with the highest number after the first "_", so FiBu_12.mdb beats
        /// FiBu_3.mdb even though it sorts lower as text. The search starts at 0, so only a number
        /// above 0 can be chosen; with none, an empty string is returned. The path goes back up
        /// from the Mandant directory to its parent and appends Mandant_&lt;Nr as eight digits&gt;
        /// again.
        /// </summary>
        public string AktuellsteProgrammdatenbankAccess()
        {
            FileInfo fi = new FileInfo(this.AccessDatenverzeichnisFuerMandant());
            DirectoryInfo di = new DirectoryInfo(Path.Combine(fi.Directory.FullName, "Mandant_" + string.Format("{0:00000000}", this.Nr), "Firma_00000001", "FiBu"));
            FileInfo[] fis = di.GetFiles("FiBu_*");

            string outVal = string.Empty;

            int lastvalue = 0;

            for (int c = 0; c <= fis.GetUpperBound(0); c++)
            {
                // The "FiBu_*" pattern ensures each name contains "_", so index 1 exists; ".mdb"
                // is removed before the number is read.
                int vals = cHelper.VarToInt(fis[c].Name.Split('_')[1].ToLower().Replace(".mdb", ""));

                if (vals > lastvalue)
                {
                    lastvalue = vals;
                    outVal = fis[c].FullName;
                }
            }

            return outVal;
        }

        /// <summary>
        /// Returns the highest Nr in Wirtschaftsjahre for this Mandant, chosen by Nr and not by
        /// date.
        /// </summary>
        public int AktuellstesWirtschaftsjahrSQLServer()
        {
            using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
            {
                using (cCommand cmd = new cCommand("SELECT MAX(Nr) FROM Wirtschaftsjahre WHERE Mandant=@Mandant", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", this.Nr));
                    return cHelper.VarToInt(cmd.ExecuteScalar());
                }
            }
        }
    }
}
