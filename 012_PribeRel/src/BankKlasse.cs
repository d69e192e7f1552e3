/*
 * Maps a bank record to the Banken table and its interest conditions to Banken_Konditionen, on top
 * of cDatabaseObject's generic load, save and delete. Each cBank override first calls the base
 * method for the bank row and then handles the child list Konditionen. Loading reads all condition
 * rows with the bank's Nr. Saving deletes those rows and writes the list back, and deleting
 * removes each listed child. cBank passes its connection string and provider to every child it
 * creates; on SQL Server its table views are limited to the current Mandant, and table creation
 * uses provider-specific column types.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

using QuavoLix.Core;
using QuavoLix.UI.Grid;

using RalvaFen;


namespace PribeRel
{
    public class cBank : cDatabaseObject
    {
        #region Konstanten
        /// <summary>
        /// Fixed identifier assigned to ObjectGUID in the constructor; cBankKonditionen uses a
        /// separate one.
        /// </summary>
        private const string objectGUID = "{3A82535F-F57F-43D0-B8B4-5FA6B2D0C5B0}";
        #endregion

        /// <summary>
        /// Returned by ValidateObject, which reports only the first problem it finds.
        /// </summary>
        public enum enValidation
        {
            OK = 0,
            KeineBezeichnung = 1,
            KeinBIC = 2
        }

        /// <summary>
        /// Sets the table, identity, connection and dialog texts; Konditionen starts as an empty
        /// list, so SaveToDB and DeleteFromDB can iterate it even before any load.
        /// </summary>
        public cBank(string connectionstring, cConnection.enProvider provider)
        {
            Tabellenname = "Banken";
            ObjectGUID = objectGUID;
            ConnectionString = connectionstring;
            Provider = provider;

            NeuSpeichernText = "Soll die neue Bank gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen der aktuellen Bank gespeichert werden?";
            NeuFormText = "Bank neu";
            BearbeitenFormText = "Bank bearbeiten";
            LoeschenFrageText = "Bank löschen?";
            LoeschenFrageTextMehrfach = "Markierte Banken löschen?";

            // Dropdowns show the BIC and bind to Nr.
            DisplayMember = "BIC";
            ValueMember = "Nr";

            // Registers that Konten.Banknr refers to Banken.Nr, together with the message shown
            // when a delete is refused because such accounts still exist.
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Konten", FremdtabelleFeld = "Banknr", MeldungLoeschen = "Die Bank kann nicht gelöscht weden, da Sie noch in Kontendefinitionen verwendet wird" });

            Konditionen = new List<cBankKonditionen>();
            
            
        }

        #region Eigenschaften

        /// <summary>
        /// Key of the bank; LoadFromDB and SaveToDB also write it as BankenNr into every condition.
        /// </summary>
        [IsFeld(true)]
        [IsPrimaryKey(true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }

        /// <summary>
        /// Dropdown and grid both sort ascending by this name; in the dropdown it comes after BIC
        /// (VisibleIndex 2 after 1), in the grid before it.
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2, SortIndex=0, SortOrder= cGridDisplayColumn.enSortOrder.Ascending)]
        [DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        public string Bezeichnung { get; set; }

        /// <summary>
        /// Address fields are mapped but hidden in the grid.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Strasse", ColumnCaption = "Strasse", Visible = false, VisibleIndex = -1)]
        public string Strasse { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "PLZ", ColumnCaption = "PLZ", Visible = false, VisibleIndex = -1)]
        public string PLZ { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Ort", ColumnCaption = "Ort", Visible = false, VisibleIndex = -1)]
        public string Ort { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Land", ColumnCaption = "Land", Visible = false, VisibleIndex = -1)]
        public string Land { get; set; }

        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "BIC", ColumnCaption = "BIC", Visible = true, VisibleIndex = 1)]
        [DisplayInGrid(Columnname = "BIC", ColumnCaption = "BIC", Visible = true, VisibleIndex = 2)]
        public string BIC { get; set; }

        /// <summary>
        /// Shown in the grid with date and time.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "geaendert_am", ColumnCaption = "Geändert am", Visible = true, VisibleIndex = 3, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.DateTime)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime Geaendert_am { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "geaendert_von", ColumnCaption = "Geändert von", Visible = true, VisibleIndex = 4)]
        public string Geaendert_von { get; set; }

        /// <summary>
        /// Not marked as a field; LoadFromDB fills it from Banken_Konditionen, and SaveToDB and
        /// DeleteFromDB write it back or remove it.
        /// </summary>
        public List<cBankKonditionen> Konditionen { get; set; }

        /// <summary>
        /// Field only for the SQL Server database type; the Access table built in
        /// DatenbanktabelleErstellen has no Mandant column.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }
        #endregion

        #region Objektmethoden
        /// <summary>
        /// Checks run in a fixed order and the first gap is returned, so a bank with neither name
        /// nor BIC reports KeineBezeichnung.
        /// </summary>
        public override object ValidateObject()
        {
            if (String.IsNullOrEmpty(Bezeichnung))
                return enValidation.KeineBezeichnung;

            if (String.IsNullOrEmpty(BIC))
                return enValidation.KeinBIC;

            return enValidation.OK;
        }

        /// <summary>
        /// Schema step for version 2019, on Access only: drops FaelligkeitVorschlag_Reihung if it
        /// still exists, so running the step again does nothing. Every version returns true, and
        /// errors from the command propagate.
        /// </summary>
        public override Boolean UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            if (version == 2019)
            {
                if (Provider == cConnection.enProvider.Access)
                {
                    if (cHelper.ColumnExist("Banken", "FaelligkeitVorschlag_Reihung", conn, trans))
                    {
                        using (cCommand cmd = new cCommand("ALTER TABLE Banken DROP COLUMN FaelligkeitVorschlag_Reihung", conn, trans))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Loads the bank row through the base class and, only if that succeeds, replaces
        /// Konditionen with the rows whose BankenNr equals Nr. Without a passed connection it opens
        /// one and closes it at the end; a passed connection stays open.
        /// </summary>
        public override Boolean LoadFromDB(cConnection conn, System.Collections.Specialized.ListDictionary where)
        {
            bool opened = false;
            if (conn == null)
            {
                conn = new cConnection(Provider, ConnectionString);
                conn.Open();
                opened = true;
            }

            bool res = base.LoadFromDB(conn, where);

            if (res)
            {
                //Banken-Konditionen
                this.Konditionen = new List<cBankKonditionen>();
                // Runs on the same connection as the base load.
                using (cCommand objCommand = new cCommand("SELECT * FROM Banken_Konditionen WHERE BankenNr=@BankenNr", conn))
                {
                    objCommand.Parameters.Add(new cParameter("@BankenNr", Nr));
                    DbDataReader l = objCommand.ExecuteReader();
                    while (l.Read())
                    {
                        // BankenNr is taken from this bank rather than from the reader, and each
                        // column goes through a cHelper converter.
                        cBankKonditionen konditionen = new cBankKonditionen(this.ConnectionString, this.Provider)
                        {
                            Nr = cHelper.VarToInt(l["Nr"]),
                            BankenNr = Nr,
                            Valutadatum = cHelper.VarToDate(l["Valutadatum"]),
                            Kontorahmen = cHelper.VarToDbl(l["Kontorahmen"]),
                            Habenzinsen = cHelper.VarToDbl(l["Habenzinsen"]),
                            Sollzinsen = cHelper.VarToDbl(l["Sollzinsen"]),
                            Ueberziehungszinsen = cHelper.VarToDbl(l["Ueberziehungszinsen"]),
                            Ausnutzungsrahmen = cHelper.VarToDbl(l["Ausnutzungsrahmen"])
                        };
                        this.Konditionen.Add(konditionen);

                    }
                    // Closed here so the connection can be closed below.
                    l.Close();
                }
            }

            if (opened)
            {
                conn.Close();
                conn.Dispose();
            }

            return res;
        }

        /// <summary>
        /// Saves the bank row with the caller's transaction. It then deletes every
        /// Banken_Konditionen row for Nr and saves each list entry again, inside a new transaction
        /// on the same connection; any failing step rolls back the whole rewrite. A connection
        /// opened here is closed in finally, even on error.
        /// </summary>
        public override Boolean SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
        {
            // Read before the base save, so UpdateGridView gets the state as it was before saving.
            bool geladen = Geladen;
            bool newconn = false;
            if (conn == null)
            {
                conn = new cConnection(Provider, ConnectionString);
                conn.Open();
                newconn = true;
            }

            try
            {
                bool res = base.SaveToDB(conn, transaction);

                // Banken_Konditionen
                if (res)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Deleting all rows first and reinserting every entry means entries
                            // removed from the list disappear from the table, and an empty list
                            // leaves the bank with no conditions.
                            using (cCommand cmd = new cCommand("DELETE FROM Banken_Konditionen WHERE BankenNr=@BankenNr", conn, trans))
                            {
                                cmd.Parameters.Add(new cParameter("@BankenNr", Nr));
                                cmd.ExecuteNonQuery();
                            }

                            foreach (cBankKonditionen b in this.Konditionen)
                            {
                                // Sets the link on every child before its save, so no child keeps
                                // an unset or different BankenNr.
                                b.BankenNr = Nr;
                                b.SaveToDB(conn, trans);
                            }

                            trans.Commit();
                        }
                        catch (Exception Ex)
                        {
                            trans.Rollback();
                            // Rethrown after the rollback, with the same message and the original
                            // as inner exception.
                            throw new Exception(Ex.Message, Ex);
                        }
                    }
                }

                //Gridview aktualisieren
                if (gridview != null)
                {
                    // Runs only when a grid view is passed, using the state captured before the
                    // save.
                    UpdateGridView(geladen, gridview);
                }
                return res;
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message, Ex);
            }
            finally
            {
                if (newconn)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Opens a new connection into conn instead of using the passed one or its transaction. It
        /// deletes the bank row and then each condition in Konditionen in one local transaction,
        /// rolled back if any delete throws. Only conditions present in the list are deleted, and
        /// the method returns true unless an exception is thrown.
        /// </summary>
        public override Boolean DeleteFromDB(cConnection conn, DbTransaction transaction = null)
        {
            using (conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        base.DeleteFromDB(conn, trans);

                        // Banken_Konditionen löschen
                        foreach (cBankKonditionen kond in this.Konditionen)
                        {
                            kond.DeleteFromDB(conn, trans);
                        }

                        trans.Commit();
                    }
                    catch (Exception Ex)
                    {
                        trans.Rollback();
                        throw new Exception(Ex.Message, Ex);
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Creates Banken, its unique index on Nr and Banken_Konditionen in one transaction on the
        /// given connection, committing only after all three statements succeed.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            DbTransaction trans = null;
            try
            {
                trans = conn.BeginTransaction();

                string SQL = String.Empty;
                // Access uses Long and VarChar and has no Mandant column; SQL Server uses int and
                // nvarchar, declares the primary key inline and requires Mandant.
                if (Provider == cConnection.enProvider.Access)
                {
                    SQL = "CREATE TABLE [Banken] (" +
                            "[Nr] Long," +
                            "[Bezeichnung] VarChar(255)," +
                            "[Strasse] VarChar(50)," +
                            "[Plz] VarChar(6)," +
                            "[Ort] VarChar(50)," +
                            "[Land] VarChar(3)," +
                            "[BLZ] VarChar(25)," +
                            "[BIC] VarChar(20)," +
                            "[Empfaengerkennung] VarChar(40)," +
                            "[Absenderkennung] VarChar(40)," +
                            "[Kontaktperson_Bezeichnung] VarChar(255)," +
                            "[Kontaktperson_EMail] VarChar(130)," +
                            "[Kontaktperson_Telefon] VarChar(130)," +
                            "[geaendert_am] DateTime," +
                            "[geaendert_von] VarChar(35))";
                }
                else
                {
                    SQL = "CREATE TABLE [Banken] (" +
                            "[Nr] int PRIMARY KEY," +
                            "[Bezeichnung] nvarchar(255)," +
                            "[Strasse] nvarchar(50)," +
                            "[Plz] nvarchar(6)," +
                            "[Ort] nvarchar(50)," +
                            "[Land] nvarchar(3)," +
                            "[BLZ] nvarchar(25)," +
                            "[BIC] nvarchar(20)," +
                            "[Empfaengerkennung] nvarchar(40)," +
                            "[Absenderkennung] nvarchar(40)," +
                            "[Kontaktperson_Bezeichnung] nvarchar(255)," +
                            "[Kontaktperson_EMail] nvarchar(130)," +
                            "[Kontaktperson_Telefon] nvarchar(130)," +
                            "[geaendert_am] DateTime," +
                            "[geaendert_von] nvarchar(35)," +
                            "[Mandant] int NOT NULL)";
                }

                using (cCommand cmd = new cCommand(SQL, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                if (Provider == cConnection.enProvider.Access)
                {
                    // WITH PRIMARY makes this Access index the table's primary key.
                    SQL = "CREATE UNIQUE INDEX PrimaryKey ON Banken(Nr) WITH PRIMARY";
                }
                else
                {
                    SQL = "CREATE UNIQUE INDEX PrimaryKey ON Banken(Nr)";
                }
                using (cCommand cmd = new cCommand(SQL, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                if (Provider == cConnection.enProvider.Access)
                {
                    // Nr is generated by the database (IDENTITY), matching the IsAutoWertFeld mark
                    // on cBankKonditionen.Nr.
                    SQL = "CREATE TABLE [Banken_Konditionen] (" +
                                "[Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY," +
                                "[BankenNr] Long," +
                                "[Valutadatum] DateTime," +
                                "[Kontorahmen] Double," +
                                "[Habenzinsen] Double," +
                                "[Sollzinsen] Double," +
                                "[Ueberziehungszinsen] Double," +
                                "[Ausnutzungsrahmen] Double)";
                }
                else
                {
                    SQL = "CREATE TABLE [Banken_Konditionen] (" +
                                "[Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY," +
                                "[BankenNr] int," +
                                "[Valutadatum] DateTime," +
                                "[Kontorahmen] float," +
                                "[Habenzinsen] float," +
                                "[Sollzinsen] float," +
                                "[Ueberziehungszinsen] float," +
                                "[Ausnutzungsrahmen] float)";
                }

                using (cCommand cmd = new cCommand(SQL, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                trans.Commit();

            }
            catch (Exception Ex)
            {
                trans.Rollback();
                throw new Exception(Ex.Message, Ex);
            }
        }

        /// <summary>
        /// On SQL Server this adds a Mandant filter to the caller's condition. For Mandant 3, an
        /// empty where becomes " WHERE Banken.Mandant=3". A non-empty where must already start with
        /// WHERE, so " WHERE Nr=5" becomes " WHERE Nr=5 AND Banken.Mandant=3". On Access the
        /// condition passes through unchanged.
        /// </summary>
        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            if (Provider == cConnection.enProvider.SQLServer)
            {
                if (String.IsNullOrEmpty(where))
                {
                    where = " WHERE " + Tabellenname + ".Mandant=" + Mandant.ToString();
                }
                else
                {
                    where = where + " AND " + Tabellenname + ".Mandant=" + Mandant.ToString();
                }
            }
            return base.TableView(where, orderby, parameter);
        }

        /// <summary>
        /// Applies the same Mandant filter as TableView before the asynchronous base query.
        /// </summary>
        public override async Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
        {
            if (Provider == cConnection.enProvider.SQLServer)
            {
                if (String.IsNullOrEmpty(where))
                {
                    where = " WHERE " + Tabellenname + ".Mandant=" + Mandant.ToString();
                }
                else
                {
                    where = where + " AND " + Tabellenname + ".Mandant=" + Mandant.ToString();
                }
            }
            return await base.TableViewAsync(where, orderby, parameter);
        }
        #endregion
    }

    /// <summary>
    /// One interest and credit-line condition of a bank, dated by Valutadatum; cBank creates, saves
    /// and deletes these and sets BankenNr.
    /// </summary>
    public class cBankKonditionen : cDatabaseObject
    {
        public enum enValidation
        {
            OK = 0
        }

        /// <summary>
        /// Sets no display or value member.
        /// </summary>
        public cBankKonditionen(string connectionstring, cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;
            this.Tabellenname = "Banken_Konditionen";
            this.ObjectGUID = objectGUID;

            this.DisplayMember = string.Empty;
            this.ValueMember = string.Empty;
        }

        #region Konstanten
        private const string objectGUID = "{54E17F58-41C8-46E4-BADB-03C1230169AC}";
        #endregion

        #region Eigenschaften

        /// <summary>
        /// Generated by the database on insert (IDENTITY in Banken_Konditionen).
        /// </summary>
        [IsFeld(true)]
        [IsPrimaryKey(true)]
        [IsAutoWertFeld(true)]
        public int Nr { get; set; }

        [IsFeld(true)]
        public int BankenNr { get; set; }

        /// <summary>
        /// Stored as a date only, unlike cBank.Geaendert_am.
        /// </summary>
        [IsFeld(true)]
        [DataType(DataType = cParameter.enDataType.Date)]
        public DateTime Valutadatum { get; set; }

        [IsFeld(true)]
        public double Kontorahmen { get; set; }

        [IsFeld(true)]
        public double Habenzinsen { get; set; }

        [IsFeld(true)]
        public double Sollzinsen { get; set; }

        [IsFeld(true)]
        public double Ueberziehungszinsen { get; set; }

        [IsFeld(true)]
        public double Ausnutzungsrahmen { get; set; }

        #endregion

        #region Objektmethoden
        /// <summary>
        /// Every condition is accepted.
        /// </summary>
        public override object ValidateObject()
        {
            return enValidation.OK;
        }

        /// <summary>
        /// No schema steps exist for this table.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }
        #endregion
    }
}
