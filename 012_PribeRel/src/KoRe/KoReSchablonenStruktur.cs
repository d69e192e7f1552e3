/*
 * Stores two kinds of cost accounting template: a split scheme whose positions divide costs by
 * shares that must add up to 100, and a booking template that keeps a copy of a cost booking and
 * its positions. Each parent class loads its own header through the inherited LoadFromDB, then
 * reads its child rows with a query keyed on Nr. Saving writes the header first, then in one
 * transaction deletes every stored child row for that Nr and writes the current Positionen list
 * again, so the list is the complete state. On SQL Server, table views are filtered by Mandant,
 * and table creation issues separate Access or SQL Server DDL.
 */
using QuavoLix;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using RalvaFen;
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using System.Threading.Tasks;
using System.Collections.Specialized;
using System.Collections.Generic;
using System;

namespace PribeRel.KoRe
{
    /// <summary>
    /// Header of a split scheme, kept in table Schablonen, with its rows from Schablonen_Positionen
    /// held in Positionen. The properties tagged IsFeldAttribute match the columns of the CREATE
    /// TABLE statement in DatenbanktabelleErstellen, and Mandant appears only in the SQL Server
    /// variant.
    /// </summary>
    public class cKostenaufteilungsschema : cDatabaseObject
    {
        /// <summary>
        /// Constant identifier that the constructor copies into ObjectGUID; each of the three
        /// classes here has its own value.
        /// </summary>
        private const string objectGUID = "{027620DE-0E0A-4EAE-9556-07A3C79CC163}";
        #region Properties
        [IsFeldAttribute(true), IsPrimaryKeyAttribute(true), IsAutoWertFeldAttribute(true)]        
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", PrimaryKeyField = true, Visible = false, VisibleIndex = -1)]        
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]        
        public int Nr { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInDropdown(Columnname = "SchabloneGuid", ColumnCaption = "SchabloneGuid", Visible = false, VisibleIndex = -1)]
        [DisplayInGrid(Columnname = "SchabloneGuid", ColumnCaption = "SchabloneGuid", Visible = false, VisibleIndex = -1)]
        public string SchabloneGuid { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, SortIndex= 1, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]        
        [DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, SortIndex = 1, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]               
        public string Bezeichnung { get; set; }

        /// <summary>
        /// Shown as a boolean column in the dropdown but hidden in the grid; the column is declared
        /// NOT NULL in both DDL variants.
        /// </summary>
        [IsFeldAttribute(true)]
        [DisplayInDropdown (ColumnCaption = "Automatische Aufteilung", Columnname = "Automatik", Visible =true, VisibleIndex =2, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        [DisplayInGrid(ColumnCaption = "Automatische Aufteilung", Columnname = "Automatik", Visible = false, VisibleIndex = 2, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool Automatik { get; set; }


        /// <summary>
        /// On save, this value and Geaendert_von are copied onto every position, so all rows of one
        /// save carry the header's change stamp.
        /// </summary>
        [IsFeldAttribute(true)]
        [DisplayInGrid(ColumnCaption="geändert am", Columnname="geaendert_am", Visible=false, VisibleIndex=-1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        [DataType(DataType = cParameter.enDataType.Date)]
        public DateTime Geaendert_am { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInGrid(ColumnCaption = "geändert von", Columnname = "geaendert_von", Visible = false, VisibleIndex = -1)]
        public string Geaendert_von { get; set; }

        /// <summary>
        /// Tagged for SQL Server only, which matches the DDL: only the SQL Server table has a
        /// Mandant column. TableView uses it as a filter.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }
         
        #endregion

        /// <summary>
        /// In-memory child rows. LoadFromDB replaces the whole list and SaveToDB rewrites all of
        /// it, so removing an item here removes its row on the next save.
        /// </summary>
        public List<cKostenaufteilungsschemaPosition> Positionen { get; set; }

        /// <summary>
        /// Sets the connection data, the table name, the dropdown members and the prompt texts.
        /// Positionen starts empty, so ValidateObject returns KeineAufteilung until positions are
        /// added.
        /// </summary>
        public cKostenaufteilungsschema(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;
            Tabellenname = "Schablonen";
            ObjectGUID = objectGUID;
            DisplayMember = "Bezeichnung";                        
            ValueMember = "Nr";
            NeuSpeichernText = "Soll das neue Kostenaufteilungsschema gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen des aktuellen Kostenaufteilungsschemas gespeichert werden?";
            NeuFormText = "Kostenaufteilungsschema neu";
            BearbeitenFormText = "Kostenaufteilungsschema bearbeiten";
            LoeschenFrageText = "Kostenaufteilungsschema löschen?";
            LoeschenFrageTextMehrfach = "Markierte Kostenaufteilungsschemata löschen?";
            Positionen = new List<cKostenaufteilungsschemaPosition>();
        }
        #region Schnittstelle cDatabaseObject
        /// <summary>
        /// Returns the first failing enValidation in a fixed order: missing Bezeichnung, empty
        /// Positionen, a position with no id, a zero share, then a total other than 100. For
        /// example, two positions of 50 and 40 pass each position check, sum to 90 and return
        /// AnteileUngleich100Prozent.
        /// </summary>
        public override object ValidateObject()
        {            
            if(string.IsNullOrEmpty(Bezeichnung))
            {
                return enValidation.KeineBezeichnung;
            }
            if(Positionen.Count==0)
            {
                return enValidation.KeineAufteilung;
            }
            double summe = 0;            
            foreach(cKostenaufteilungsschemaPosition pos in this.Positionen)
            { 
                // Each position must reference at least a KostenstelleNr or a KostentraegerNr; a
                // position with both null fails here, before its share is looked at.
                if ((pos.KostenstelleNr == null) && (pos.KostentraegerNr == null))
                {
                    return enValidation.UngueltigeAufteilung;
                }
                if((pos.KostenstelleNr != null) || (pos.KostentraegerNr != null))
                {
                    // Only an exact zero is rejected here; every other value still goes into the
                    // total checked below.
                    if (pos.Anteil == 0)
                    {
                        return enValidation.AnteilNull;
                    }
                }                        
                // The running total goes through cHelper.Round with 2 after each addition, so the
                // comparison below is made on a value rounded by that helper, not on a raw double
                // sum.
                summe = cHelper.Round((summe + pos.Anteil),2);
            }
            // The total must equal 100 exactly after rounding. Both a shortfall and an excess give
            // the same result.
            if (summe != 100)
            {
                return enValidation.AnteileUngleich100Prozent;
            }
            return enValidation.OK;
        }

        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }
        /// <summary>
        /// If the caller passes no connection, opens its own and closes it at the end; a caller's
        /// connection is left open. Positions are read only when the inherited header load reports
        /// success, and the return value is that result.
        /// </summary>
        public override bool LoadFromDB(cConnection conn, ListDictionary where)
        {
            bool lokalconn = false;

            if (conn == null)
            {
                conn = new cConnection(this.Provider, this.ConnectionString);
                conn.Open();
                lokalconn = true;
            }
            // The positions query below uses Nr, so it runs only after the header load has filled
            // the fields.
            bool erfolg = base.LoadFromDB(conn, where);
            if (erfolg)
            {
                // A fresh list replaces the old one, so positions from an earlier load are never
                // mixed with the new ones.
                Positionen = new List<cKostenaufteilungsschemaPosition>();
                string sqlstr = "SELECT * FROM Schablonen_Positionen WHERE SchabloneNr=@SchabloneNr";
                using (cCommand objCommand = new cCommand(sqlstr, conn))
                {
                    objCommand.Parameters.Add(new cParameter("@SchabloneNr", Nr));
                    DbDataReader objDataReader = objCommand.ExecuteReader();
                    while (objDataReader.Read())
                    {
                        cKostenaufteilungsschemaPosition Pos = new cKostenaufteilungsschemaPosition(ConnectionString, Provider);
                        Pos.Nr = cHelper.VarToInt(objDataReader["Nr"]);
                        // SchabloneNr is taken from this header, not read from the row; the query
                        // already limits rows to this Nr.
                        Pos.SchabloneNr = this.Nr;
                        Pos.Anteil = cHelper.VarToDbl(objDataReader["Anteil"]);
                        Pos.KostenstelleNr= cHelper.VarToInt(objDataReader["KostenstelleNr"]);
                        Pos.KostentraegerNr = cHelper.VarToInt(objDataReader["KostentraegerNr"]);
                        Pos.Fix = cHelper.VarToBool(objDataReader["Fix"]);
                        Pos.Anmerkung = cHelper.VarToString(objDataReader["Anmerkung"]);
                        Pos.Geaendert_am = cHelper.VarToDate(objDataReader["geaendert_am"]);
                        Pos.Geaendert_von = cHelper.VarToString(objDataReader["geaendert_von"]);
                        Positionen.Add(Pos);
                    }
                    objDataReader.Close();
                }
            }
            // Only a connection opened above is closed and disposed here.
            if (lokalconn)
            {
                conn.Close();
                conn.Dispose();
            }            
            return erfolg;
        }
        /// <summary>
        /// Opens its own connection from ConnectionString and ignores the conn argument. The header
        /// is saved with the given transaction, then the positions are replaced inside a new
        /// transaction on this connection. Exceptions are rethrown wrapped with the same message.
        /// </summary>
        public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
        {            
            try
            {
                // Read before the header save and handed to UpdateGridView afterwards.
                bool geladen = this.Geladen;
                using (conn = new cConnection(this.Provider, this.ConnectionString))
                {
                    conn.Open();
                    // Positions are written with this.Nr, so the header is saved first. If that
                    // save reports failure, the stored positions are not touched and false is
                    // returned.
                    bool erfolg = base.SaveToDB(conn, transaction);
                    //Positionen speichern wenn saveToDb erfolgreich
                    if (erfolg)
                    {
                        //Im Datenbanktransaktion speichern
                        using (transaction = conn.BeginTransaction())
                        {
                            try
                            {
                                //alle Postionen löschen
                                string sqlstr = "DELETE FROM Schablonen_Positionen WHERE SchabloneNr=@SchabloneNr";
                                // Deletes every stored position of this Nr before the list is
                                // written again, so the table ends up matching Positionen,
                                // including rows dropped from the list.
                                using (cCommand objCommand = new cCommand(sqlstr, conn, transaction))
                                {
                                    objCommand.Parameters.Add(new cParameter("@SchabloneNr", Nr));
                                    objCommand.ExecuteNonQuery();
                                }

                                //Neue Positionen speichern
                                foreach (cKostenaufteilungsschemaPosition Position in this.Positionen)
                                {
                                    // Stamps each position with the parent key and the header's
                                    // change stamp before it is written in the same transaction.
                                    Position.SchabloneNr = this.Nr;
                                    Position.Geaendert_am = this.Geaendert_am;
                                    Position.Geaendert_von = this.Geaendert_von;
                                    Position.SaveToDB(conn, transaction);
                                }
                                // Commits only after the delete and all position writes succeed.
                                // Any failure rolls back the delete as well, so the old positions
                                // stay; the header save above is not part of this transaction.
                                transaction.Commit();
                            }
                            catch (Exception ex)
                            {
                                transaction.Rollback();
                                throw new Exception(ex.Message, ex);
                            }
                        }
                    }
                    // The grid is refreshed whenever one is passed, whether or not the header save
                    // succeeded.
                    if (gridview != null)
                    {
                        UpdateGridView(geladen, gridview);
                    }
                    return erfolg;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }
        /// <summary>
        /// Creates both Schablonen and Schablonen_Positionen on the caller's open connection within
        /// one transaction, so either both tables are created or, on failure, the rollback is
        /// attempted and the error is rethrown.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {            
            DbTransaction transaction = null;
            try
            {                
                transaction = conn.BeginTransaction();

                string sqlstr = string.Empty;
                // Only Access gets the first DDL variant; every other provider gets the SQL Server
                // variant, which also adds Mandant as NOT NULL to the header table.
                if (Provider == cConnection.enProvider.Access)
                {
                    sqlstr = "CREATE TABLE [Schablonen] " +
                            "([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                            "[SchabloneGUID] VarChar(70), " +
                            "[Bezeichnung] VarChar(50), " +
                            "[Automatik] Bit NOT NULL, " +
                            "[geaendert_am] DateTime, " +
                            "[geaendert_von] VarChar(50))";
                    using (cCommand objCommand = new cCommand(sqlstr, conn, transaction))
                    {
                        objCommand.ExecuteNonQuery();
                    }
                    // Access variant of the positions table; it declares Anteil as Long, while the
                    // SQL Server variant declares it as float.
                    sqlstr = "CREATE TABLE [Schablonen_Positionen] " +
                            "([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                            "[SchabloneNr] Long, " +
                            "[Anteil] Long, " +
                            "[KostenstelleNr] Long, " +
                            "[KostentraegerNr] Long, " +
                            "[Fix] Bit NOT NULL, " +
                            "[Anmerkung] VarChar(255), " +
                            "[geaendert_am] DateTime, " +
                            "[geaendert_von] VarChar(50))";
                    using (cCommand objCommand = new cCommand(sqlstr, conn, transaction))
                    {
                        objCommand.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
                else
                {
                    sqlstr = "CREATE TABLE [Schablonen] " +
                            "([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                            "[SchabloneGuid] nvarchar(70), " +
                            "[Bezeichnung] nvarchar(50), " +
                            "[Automatik] bit NOT NULL, " +
                            "[geaendert_am] datetime, " +
                            "[geaendert_von] varchar(50), " +
                            "[Mandant] int NOT NULL)";
                    using (cCommand objCommand = new cCommand(sqlstr, conn, transaction))
                    {
                        objCommand.ExecuteNonQuery();
                    }
                    sqlstr = "CREATE TABLE [Schablonen_Positionen] " +
                            "([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                            "[SchabloneNr] int, " +
                            "[Anteil] float, " +
                            "[KostenstelleNr] int, " +
                            "[KostentraegerNr] int, " +
                            "[Fix] bit NOT NULL, " +
                            "[Anmerkung] nvarchar(255), " +
                            "[geaendert_am] datetime, " +
                            "[geaendert_von] nvarchar(50))";
                    using (cCommand objCommand = new cCommand(sqlstr, conn, transaction))
                    {
                        objCommand.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }                
            }
            catch (Exception ex)
            {
                // The transaction is still null if BeginTransaction itself threw, so there is
                // nothing to roll back in that case.
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// On SQL Server, appends a Mandant filter qualified with the table name; other providers
        /// pass the where text through unchanged. With Mandant 3, an empty where becomes " WHERE
        /// Schablonen.Mandant=3", and " WHERE Automatik=1" becomes " WHERE Automatik=1 AND
        /// Schablonen.Mandant=3". A non-empty where must therefore already contain its own WHERE,
        /// and the Mandant value is inserted as text, not as a parameter.
        /// </summary>
        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            if (base.Provider == cConnection.enProvider.SQLServer)
            {
                if (string.IsNullOrEmpty(where))
                {
                    where = " WHERE " + this.Tabellenname + ".Mandant=" + Mandant.ToString();
                }
                else
                {
                    where += " AND " + this.Tabellenname + ".Mandant=" + Mandant.ToString();
                }
            }
            return base.TableView(where, orderby, parameter);
        }

        public override Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region Enum
        /// <summary>
        /// Results of ValidateObject, listed in the order in which the checks run.
        /// </summary>
        public enum enValidation
        {
            OK,
            KeineBezeichnung,
            KeineAufteilung,
            UngueltigeAufteilung,
            AnteilNull,
            AnteileUngleich100Prozent
        }
        #endregion
        /// <summary>
        /// Counts the rows in Konten whose KoReZuordnung equals this Nr. The query runs on a
        /// separate database given by the argument, using this object's Provider, and returns true
        /// when at least one row matches.
        /// </summary>
        public bool SchemaAnKontoZugewiesen(string programmdatenbankConnectionstring)
        {
            using (cConnection conn = new cConnection(Provider, programmdatenbankConnectionstring))
            {
                conn.Open();
                string sqlstr = "SELECT COUNT(Nr) FROM Konten WHERE KoReZuordnung=@KoReZuordnung";
                using (cCommand objCommand = new cCommand(sqlstr, conn))
                {
                    objCommand.Parameters.Add(new cParameter("@KoReZuordnung", Nr));
                    int anzahl = cHelper.VarToInt(objCommand.ExecuteScalar());
                    if (anzahl > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
    }

    /******************************************************************
    * KoReSchablonenposition
    ******************************************************************/
    public class cKostenaufteilungsschemaPosition : cDatabaseObject
    {
        /// <summary>
        /// Identifier for a single row of Schablonen_Positionen. The parent scheme creates, loads
        /// and saves these rows, and this class sets no display or value member.
        /// </summary>
        private const string objectGUID = "{BB9B0492-E546-4E9E-BE18-7019F00B15A2}";
        #region Properties
        [IsFeldAttribute(true)]
        [IsPrimaryKeyAttribute(true)]
        [IsAutoWertFeldAttribute(true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", PrimaryKeyField = true, Visible = false, VisibleIndex = -1)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }
       
        /// <summary>
        /// Set from the parent's Nr on load and on save; it is not read from the row.
        /// </summary>
        [IsFeldAttribute(true)]
        public int SchabloneNr { get; set; }
        
        /// <summary>
        /// Share that counts toward the parent's required total of 100.
        /// </summary>
        [IsFeldAttribute(true)]
        public double Anteil { get; set; }
        
        /// <summary>
        /// Nullable, like KostentraegerNr; the parent's validation requires at least one of the two
        /// to be non-null.
        /// </summary>
        [IsFeldAttribute(true)]        
        public int? KostenstelleNr { get; set; }
        
        [IsFeldAttribute(true)]        
        public int? KostentraegerNr { get; set; }
        
        [IsFeldAttribute(true)]
        public bool Fix { get; set; }

        [IsFeldAttribute(true)]
        public string Anmerkung { get; set; }

        [IsFeldAttribute(true)]
        [DataType(DataType = cParameter.enDataType.Date)]
        public DateTime Geaendert_am { get; set; }

        [IsFeldAttribute(true)]
        public string Geaendert_von { get; set; }
        #endregion
        public cKostenaufteilungsschemaPosition(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;
            Tabellenname = "Schablonen_Positionen";
            this.ObjectGUID = objectGUID;
            DisplayMember = string.Empty;
            ValueMember = string.Empty;
        }
        #region cDatabaseObject
        /// <summary>
        /// Checks for a zero share first, then for both ids being 0. In C#, a null int? is not
        /// equal to 0, so the second check fires only when both ids hold the value 0; the case
        /// where both are null is rejected by the parent's ValidateObject.
        /// </summary>
        public override object ValidateObject()
        {
            if (this.Anteil == 0)
            {
                return enValidation.AnteilNull;
            }
            if((KostenstelleNr == 0) && (KostentraegerNr==0))
            {
                return enValidation.KeinePosition;
            }            
            return enValidation.OK;
        }

        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }
        #endregion
        /// <summary>
        /// Declared with new, so inside this class enValidation names this nested enum with its own
        /// members.
        /// </summary>
        public new enum enValidation
        {
            OK,
            AnteilNull,
            KeinePosition
        }
    }

    /// <summary>
    /// Booking template that keeps a copy of a cost booking's header fields and positions under a
    /// short name (Kurzbez). Its positions live in Buchungsschablonen_Positionen, while the header
    /// table name depends on the provider.
    /// </summary>
    public class cKostenBuchungSchablone : cDatabaseObject
    {
        /// <summary>
        /// Constant identifier that the constructor copies into ObjectGUID.
        /// </summary>
        private const string objectGUID = "{AB07BD7F-4FE9-4549-A286-20ABB0F57DE0}";
        #region Properties

        [IsFeldAttribute(true), IsPrimaryKeyAttribute(true), IsAutoWertFeldAttribute(true)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]        
        public int Nr { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInDropdown(ColumnCaption = "Bezeichnung", Columnname = "Kurzbez", Visible = true, VisibleIndex = 1)]
        [DisplayInGrid(ColumnCaption = "Bezeichnung", Columnname = "Kurzbez", Visible = true, VisibleIndex = 1)]        
        public string Kurzbez { get; set; }

        [IsFeldAttribute(true)]
        public DateTime? Belegdatum { get; set; }

        [IsFeldAttribute(true)]
        public int SchabloneNr { get; set; }

        [IsFeldAttribute(true)]
        public string Belegnummer { get; set; }

        [IsFeldAttribute(true)]
        public string Buchungstext { get; set; }

        /// <summary>
        /// This and the following Sollkonto and Habenkonto properties are filled from a
        /// cKostenBuchung by SchabloneAusKostenbuchungErstellen; they hold both the id and the
        /// number, name and type codes of each account.
        /// </summary>
        [IsFeldAttribute(true)]
        public int? SollkontoNr { get; set; }

        [IsFeldAttribute(true)]
        public string Sollkontonummer { get; set; }

        [IsFeldAttribute(true)]
        public string Sollkontobezeichnung { get; set; }

        [IsFeldAttribute(true)]
        public int? SollkontoSachkontoart { get; set; }

        [IsFeldAttribute(true)]
        public int? SollkontoGemeinkostenart { get; set; }

        [IsFeldAttribute(true)]
        public int? HabenkontoNr { get; set; }

        [IsFeldAttribute(true)]
        public string Habenkontonummer { get; set; }

        [IsFeldAttribute(true)]
        public string Habenkontobezeichnung { get; set; }

        [IsFeldAttribute(true)]
        public int? HabenkontoSachkontoart { get; set; }

        [IsFeldAttribute(true)]
        public int? HabenkontoGemeinkostenart { get; set; }

        [IsFeldAttribute(true)]
        public double Betrag { get; set; }

        [IsFeldAttribute(true)]
        public string Belegkreis { get; set; }

        /// <summary>
        /// Tagged for SQL Server only, matching the Mandant column that only the SQL Server header
        /// table has; TableView filters on it.
        /// </summary>
        [IsFeldAttribute(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        #endregion

        /// <summary>
        /// Child rows. LoadFromDB rebuilds this list and SaveToDB renumbers and rewrites all of it.
        /// </summary>
        public List<cKostenBuchungSchablonePosition> Positionen { get; set; }

        /// <summary>
        /// Access uses the header table Buchungsschablonen and all other providers use
        /// Kostenbuchungschablonen, while the positions query uses Buchungsschablonen_Positionen
        /// for both. Positionen starts empty.
        /// </summary>
        public cKostenBuchungSchablone(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;
            if(Provider == cConnection.enProvider.Access)
            {
                Tabellenname = "Buchungsschablonen";
            }
            else
            {
                Tabellenname = "Kostenbuchungschablonen";
            }
            ObjectGUID = objectGUID;
            DisplayMember = "Kurzbez";
            ValueMember = "Nr";
            NeuSpeichernText = "Soll die neue Kostenschablone gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen der aktuellen Kostenschablone gespeichert werden?";
            NeuFormText = "Kostenschablone neu";
            BearbeitenFormText = "Kostenschablone bearbeiten";
            LoeschenFrageText = "Kostenschablone löschen?";
            LoeschenFrageTextMehrfach = "Markierte Kostenschablone löschen?";
            Positionen = new List<cKostenBuchungSchablonePosition>();
        }

        #region Schnittstelle cDatabaseObject

        /// <summary>
        /// Opens and later disposes its own connection when none is passed. Unlike the scheme
        /// class, positions are read whatever the inherited header load returns, and the method
        /// always returns true.
        /// </summary>
        public override bool LoadFromDB(cConnection conn, ListDictionary where)
        {
            bool lokalconn = false;
            if (conn == null)
            {
                lokalconn = true;
                conn = new cConnection(Provider, ConnectionString);
                conn.Open();
            }            
            // The result of the header load is not checked; the query below uses Nr as it stands
            // after this call.
            base.LoadFromDB(conn, where);
            Positionen = new List<cKostenBuchungSchablonePosition>();
            string sqlstr = "SELECT * FROM Buchungsschablonen_Positionen WHERE SchabloneNr=@SchabloneNr";
            using (cCommand objCommand = new cCommand(sqlstr, conn))
            {
                objCommand.Parameters.Add(new cParameter("@SchabloneNr", Nr));
                DbDataReader objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    cKostenBuchungSchablonePosition Pos = new cKostenBuchungSchablonePosition(ConnectionString, Provider);
                    Pos.Nr= cHelper.VarToInt(objDataReader["Nr"]);
                    // SchabloneNr and PositionNr are read from the row here, while the scheme
                    // class sets SchabloneNr from its own Nr.
                    Pos.SchabloneNr = cHelper.VarToInt(objDataReader["SchabloneNr"]);
                    Pos.PositionNr = cHelper.VarToInt(objDataReader["PositionNr"]);
                    Pos.Anteil = cHelper.VarToDbl(objDataReader["Anteil"]);
                    // VartoIntNull is used for the two id columns here, while the scheme class
                    // converts its ids with VarToInt.
                    Pos.KostenstelleNr = cHelper.VartoIntNull(objDataReader["KostenstelleNr"]);
                    Pos.KostentraegerNr = cHelper.VartoIntNull(objDataReader["KostentraegerNr"]);
                    Pos.Fix = cHelper.VarToBool(objDataReader["Fix"]);
                    Pos.Anmerkung = cHelper.VarToString(objDataReader["Anmerkung"]);
                    Pos.Betrag = cHelper.VarToDbl(objDataReader["Betrag"]);
                    Positionen.Add(Pos);
                }
            }
            // Only a connection opened above is disposed.
            if (lokalconn)
            {
                conn.Dispose();
            }
            return true;
        }
        /// <summary>
        /// Always opens its own connection and ignores conn and gridview. The header is saved
        /// outside the transaction, then all stored positions are deleted and the list is written
        /// again within one transaction. It returns true unless an exception is thrown.
        /// </summary>
        public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
        {
            using (conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                base.SaveToDB(conn, transaction);
                using (transaction = conn.BeginTransaction())
                {
                    try
                    {
                        string sqlstr = "DELETE FROM Buchungsschablonen_Positionen WHERE SchabloneNr=@SchabloneNr";
                        using (cCommand objCommand = new cCommand(sqlstr, conn, transaction))
                        {
                            objCommand.Parameters.Add(new cParameter("@SchabloneNr", Nr));
                            objCommand.ExecuteNonQuery();
                        }
                        // Positions are renumbered by list order on every save. For example, a
                        // list whose items carried PositionNr 2, 5 and 7 is stored as 1, 2 and 3.
                        int positionNr = 1;
                        foreach (cKostenBuchungSchablonePosition Pos in Positionen)
                        {
                            Pos.SchabloneNr = this.Nr;
                            Pos.PositionNr = positionNr;
                            Pos.SaveToDB(conn, transaction);
                            positionNr++;
                        }
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Deletes each position in Positionen, then the header, inside one transaction on a new
        /// connection. Only the positions currently in the list are deleted, so the list must have
        /// been loaded for all stored rows to be removed.
        /// </summary>
        public override bool DeleteFromDB(cConnection conn, DbTransaction transaction = null)
        {
            using (conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                try
                {
                    transaction = conn.BeginTransaction();

                    foreach (cKostenBuchungSchablonePosition Pos in Positionen)
                    {
                        Pos.DeleteFromDB(conn, transaction);
                    }
                    base.DeleteFromDB(conn, transaction);
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    throw new Exception(ex.Message, ex);
                }                
                return true;
            }
        }
        /// <summary>
        /// Only Kurzbez is required; positions and amounts are not checked.
        /// </summary>
        public override object ValidateObject()
        {
            if (string.IsNullOrEmpty(Kurzbez))
            {
                return enValidation.KeineBezeichnung;
            }
            return enValidation.OK;
        }

        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            //Nothing to do here!
            return true;
        }

        /// <summary>
        /// Fills this template from a booking in memory; nothing is saved here. Existing positions
        /// are discarded. New positions get PositionNr, Betrag, ids, Fix and Anmerkung, but no Nr
        /// or SchabloneNr, which SaveToDB sets later.
        /// </summary>
        public void SchabloneAusKostenbuchungErstellen(string kurzbez, cKostenBuchung kostenbuchung)
        {
            this.Kurzbez = kurzbez;
            this.Belegdatum = kostenbuchung.Belegdatum;
            this.Belegnummer = kostenbuchung.Belegnummer;
            this.Buchungstext = kostenbuchung.Buchungstext;
            this.SollkontoNr = kostenbuchung.SollkontoNr;
            this.Sollkontonummer = kostenbuchung.Sollkontonummer;
            this.Sollkontobezeichnung = kostenbuchung.Sollkontobezeichnung;
            this.SollkontoSachkontoart = kostenbuchung.SollkontoSachkontoart;
            this.SollkontoGemeinkostenart = kostenbuchung.SollkontoGemeinkostenart;
            this.HabenkontoNr = kostenbuchung.HabenkontoNr;
            this.Habenkontonummer = kostenbuchung.Habenkontonummer;
            this.Habenkontobezeichnung = kostenbuchung.Habenkontobezeichnung;
            this.HabenkontoGemeinkostenart = kostenbuchung.HabenkontoGemeinkostenart;
            this.Betrag = kostenbuchung.Betrag;
            this.Belegkreis = kostenbuchung.Belegkreis;
            // A fresh list replaces the old one, so calling this twice does not duplicate
            // positions.
            this.Positionen = new List<cKostenBuchungSchablonePosition>();
            foreach (cKostenBuchungPosition Pos in kostenbuchung.Positionen)
            {
                cKostenBuchungSchablonePosition position = new cKostenBuchungSchablonePosition(ConnectionString, Provider);
                position.PositionNr = Pos.PositionNr;
                position.Betrag = Pos.Betrag;
                position.KostenstelleNr = Pos.KostenstelleNr;
                position.KostentraegerNr = Pos.KostentraegerNr;
                position.Fix = Pos.Fix;
                position.Anmerkung = Pos.Anmerkung;
                this.Positionen.Add(position);
            }
        }

        /// <summary>
        /// Creates only the header table, without a transaction, on the caller's connection. The
        /// table name follows the same provider rule as the constructor, and the SQL Server variant
        /// adds Mandant as NOT NULL.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            string sqlstr = string.Empty;
            if (Provider == cConnection.enProvider.Access)
            {
                sqlstr = "CREATE TABLE [Buchungsschablonen] " +
                    "([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                    "[Kurzbez] VarChar(255), " +
                    "[Kostenaufteilungsschema] Long, " +
                    "[Betrag_In] Long, " +
                    "[Belegdatum] DateTime, " +
                    "[SchabloneNr] Long, " +
                    "[Belegnummer] VarChar(20), " +
                    "[Buchungstext] VarChar(255), " +
                    "[SollkontoNr] Long, " +
                    "[Sollkontonummer] VarChar(10), " +
                    "[Sollkontobezeichnung] VarChar(100), " +
                    "[SollkontoSachkontoart] Long, " +
                    "[SollkontoGemeinkostenart] Long, " +
                    "[HabenkontoNr] Long, " +
                    "[Habenkontonummer] VarChar(10), " +
                    "[Habenkontobezeichnung] VarChar(100), " +
                    "[HabenkontoSachkontoart] Long, " +
                    "[HabenkontoGemeinkostenart] Long, " +
                    "[Betrag] Double, " +
                    "[Belegkreis] VarChar(10))";
            }
            else
            {
                sqlstr = "CREATE TABLE [Kostenbuchungschablonen] " +
                    "([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                    "[Kurzbez] nvarchar(255), " +
                    "[Kostenaufteilungsschema] int, " +
                    "[Betrag_In] int, " +
                    "[Belegdatum] DateTime, " +
                    "[SchabloneNr] int, " +
                    "[Belegnummer] nvarchar(20), " +
                    "[Buchungstext] nvarchar(255), " +
                    "[SollkontoNr] int, " +
                    "[Sollkontonummer] nvarchar(10), " +
                    "[Sollkontobezeichnung] nvarchar(100), " +
                    "[SollkontoSachkontoart] int, " +
                    "[SollkontoGemeinkostenart] int, " +
                    "[HabenkontoNr] int, " +
                    "[Habenkontonummer] nvarchar(10), " +
                    "[Habenkontobezeichnung] nvarchar(100), " +
                    "[HabenkontoSachkontoart] int, " +
                    "[HabenkontoGemeinkostenart] int, " +
                    "[Betrag] float, " +
                    "[Belegkreis] nvarchar(10), " +
                    "[Mandant] int NOT NULL)";
            }            
            // A single statement runs on the caller's open connection, with no transaction or
            // rollback around it.
            using (cCommand objCommand = new cCommand(sqlstr, conn))
            {
                objCommand.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Same Mandant filter as the scheme class, qualified with the provider's table name. With
        /// Mandant 3 on SQL Server, an empty where becomes " WHERE
        /// Kostenbuchungschablonen.Mandant=3"; a non-empty where must already contain WHERE.
        /// </summary>
        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            if (base.Provider == cConnection.enProvider.SQLServer)
            {
                if (string.IsNullOrEmpty(where))
                {
                    where = " WHERE " + this.Tabellenname + ".Mandant=" + Mandant.ToString();
                }
                else
                {
                    where += " AND " + this.Tabellenname + ".Mandant=" + Mandant.ToString();
                }
            }
            return base.TableView(where, orderby, parameter);
        }

        public override Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Enum
        /// <summary>
        /// Declared with new, so inside this class enValidation names this two-member enum, which
        /// matches the single check in ValidateObject.
        /// </summary>
        public new enum enValidation
        {
            OK,
            KeineBezeichnung
        }
        #endregion
    }
}
