/*
 * Maps one row of table VAT_Stammdaten to one object and holds the list of cVAT_Gegenstand items
 * that belong to the same booking, which is identified by BuchungNr, BuchungDatum and
 * BuchungSplitNr. Table creation and the version 2010 upgrade build different SQL for Access and
 * for SQL Server, and only the SQL Server table has the Mandant and Wirtschaftsjahr columns that
 * TableView filters on. Loading fills the record's own fields first and then loads the matching
 * items with that booking key. Deleting removes the matching items and then the record inside one
 * transaction, and both loading and deleting open and close their own connection when given null.
 */
using QuavoLix;
using QuavoLix.Core;
using RalvaFen;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;

namespace PribeRel.VAT
{
    /// <summary>
    /// Every property marked IsFeld has a column of the same name; Gegenstaende has no IsFeld
    /// attribute and is filled separately by ladeGegenstaende.
    /// </summary>
    public class cVAT_Stammdaten : cDatabaseObject
    {
        //Infos des Objektes
        private const string objectGUID = "{E33F705C-1A61-4389-AB86-16B86D8D3BCF}";


        /// <summary>
        /// Nr - primary key
        /// </summary>
        [IsPrimaryKey(true), IsAutoWertFeld(true), IsFeld(true), DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, VisibleIndex = -1)]
        public int Nr { get; set; }


        /// <summary>
        /// BuchungNr
        /// </summary>
        [IsFeld(true), DisplayInGrid(Columnname = "BuchungNr", ColumnCaption = "BuchungNr", Visible = false, VisibleIndex = -1)]
        public int BuchungNr { get; set; }

        /// <summary>
        /// BuchungDatum
        /// </summary>
        [IsFeld(true), DisplayInGrid(Columnname = "BuchungDatum", ColumnCaption = "BuchungDatum", Visible = false, VisibleIndex = -1)]
        public DateTime BuchungDatum { get; set; }

        /// <summary>
        /// SplitNummer
        /// </summary>
        [IsFeld(true), DisplayInGrid(Columnname = "BuchungSplitNr", ColumnCaption = "BuchungSplitNr", Visible = false, VisibleIndex = -1)]
        public int BuchungSplitNr { get; set; }

        /// <summary>
        /// Stapel
        /// </summary>
        [IsFeld(true)]
        public bool Stapel { get; set; }

        /// <summary>
        /// Kleinbetrag
        /// </summary>
        [IsFeld(true), DisplayInGrid(Columnname = "Kleinbetrag", ColumnCaption = "Kleinbetrag", Visible = true, VisibleIndex = 1)]
        public bool Kleinbetrag { get; set; }


        /// <summary>
        /// UIDNummer
        /// </summary>
        [IsFeld(true), DisplayInGrid(Columnname = "UIDNummer", ColumnCaption = "UIDNummer", Visible = true, VisibleIndex = 2)]
        public string UIDNummer { get; set; }

        /// <summary>
        /// SteuerNummer
        /// </summary>
        [IsFeld(true), DisplayInGrid(Columnname = "Steuernummer", ColumnCaption = "Steuernummer", Visible = true, VisibleIndex = 3)]
        public string Steuernummer { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        [IsFeld(true), DisplayInGrid(Columnname = "Name", ColumnCaption = "Name", Visible = true, VisibleIndex = 4)]
        public string Name { get; set; }

        /// <summary>
        /// Adresse
        /// </summary>
        [IsFeld(true), DisplayInGrid(Columnname = "Adresse", ColumnCaption = "Adresse", Visible = true, VisibleIndex = 5)]
        public string Adresse { get; set; }

        /// <summary>
        /// PLZ
        /// </summary>
        [IsFeld(true), DisplayInGrid(Columnname = "PLZ", ColumnCaption = "PLZ", Visible = true, VisibleIndex = 6)]
        public string PLZ { get; set; }

        /// <summary>
        /// Stadt
        /// </summary>
        [IsFeld(true), DisplayInGrid(Columnname = "Stadt", ColumnCaption = "Stadt", Visible = true, VisibleIndex = 7)]
        public string Stadt { get; set; }

        /// <summary>
        /// Vorsteuerbetrag ( zzgl. WiEinz19aAbs1Z1-Betrag)
        /// </summary>
        [IsFeld(true), DisplayInGrid(Columnname = "Vorsteuer", ColumnCaption = "Vorsteuer", Visible = true, VisibleIndex = 8)]
        public double Vorsteuer { get; set; }

        /// <summary>
        /// Abziehbare Vorsteuer (zzgl. WiEinz19aAbs1Z1-Betrag)
        /// </summary>
        [IsFeld(true), DisplayInGrid(Columnname = "AbziehbareVorsteuer", ColumnCaption = "AbziehbareVorsteuer", Visible = true, VisibleIndex = 9)]
        public double AbziehbareVorsteuer { get; set; }


        /// <summary>
        /// Die Bemessungsgrundlage, für die Ust bei der der Kz 060 (§19a(2) 4. Teilstrich) ermittelt wird, ist nur zu übermitteln, wenn die Steuerschuld vom Leistungsempfänger nach §19/1c umgekehrte Steuerschuld für folgende Fälle in der Eingangs UMSATZSTEUER bereits erfasst wurde, die Bemessungsgrundlage höher als das tatsächlich Entgelt ist und der Entgelt auch auffinddbar ist.
        /// </summary>
        [IsFeld(true), DisplayInGrid(Columnname = "Bemessungsgrundlage", ColumnCaption = "Bemessungsgrundlage", Visible = true, VisibleIndex = 10)]
        public double Bemessungsgrundlage { get; set; }


        /// <summary>
        /// Das Land des Lieferanten (soll ein ausländisches sein)
        /// </summary>
        [IsFeld(true), DisplayInGrid(Columnname = "Land", ColumnCaption = "Land", Visible = true, VisibleIndex = 11)]
        public string Land { get; set; }


        /// <summary>
        /// Referenznummer außerhalb der fiktiven Belegnummer, Format 4-stellige Buchungsnummer-(.5 stellige SplitNr) 
        /// </summary>
        [IsFeld(true), DisplayInGrid(Columnname = "Bezugnummer", ColumnCaption = "Bezugnummer", Visible = true, VisibleIndex = 12)]
        public string Bezugnummer { get; set; }

        /// <summary>
        /// Währung der Buchung
        /// </summary>
        [IsFeld(true), DisplayInGrid(Columnname = "Waehrung", ColumnCaption = "Währung", Visible = true, VisibleIndex = 13)]
        public string Waehrung { get; set; }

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
        /// Gegenstände der Umsatzsteuerbuchung
        /// </summary>
        public List<cVAT_Gegenstand> Gegenstaende { get; set; }

        #region Konstruktoren
        /// <summary>
        /// Both the connection string and the provider are kept on the object, because the database
        /// methods below choose their SQL by Provider and open their own connection from them.
        /// </summary>
        public cVAT_Stammdaten(string connectionstring, cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;

            this.Tabellenname = "VAT_Stammdaten";
            this.ObjectGUID = objectGUID;
            this.DisplayMember = "";
            this.ValueMember = "";

            // The item list starts out empty rather than null, so callers can add items before any
            // load.
            this.Gegenstaende = new List<cVAT_Gegenstand>();
        }
        #endregion

        #region Validierung
        /// <summary>
        /// OK is the enum's only member.
        /// </summary>
        public enum enValidation
        {
            OK
        }

        /// <summary>
        /// No field is checked, and OK is returned for every object, so validation never rejects a
        /// record.
        /// </summary>
        public override dynamic ValidateObject()
        {
            return enValidation.OK;
        }
        #endregion

        #region Datenbank-Update
        /// <summary>
        /// Only version 2010 changes anything, and every version returns true, including versions
        /// that leave the table unchanged.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            //Update auf Version 1.14.10
            if (version == 2010)
            {
                // The check looks only for Bemessungsgrundlage, so that one column decides whether
                // the statement below adds all three columns, Bezugnummer and Waehrung included.
                if (!cHelper.ColumnExist(this.Tabellenname, "Bemessungsgrundlage", conn, trans))
                {
                    string strsql = string.Empty;
                    // Access needs the ADD COLUMN keyword with Double and VarChar types, while the
                    // SQL Server form uses plain ADD with float and nvarchar.
                    if (this.Provider == cConnection.enProvider.Access)
                    {
                        strsql = "ALTER TABLE " + Tabellenname +
                                  " ADD COLUMN Bemessungsgrundlage Double, Bezugnummer VarChar(20), Waehrung VarChar(3)";
                    }
                    else
                    {
                        strsql = "ALTER TABLE " + Tabellenname +
                                  " ADD Bemessungsgrundlage float, Bezugnummer nvarchar(20), Waehrung nvarchar(3)";
                    }

                    // The statement runs inside the caller's transaction, so it is committed or
                    // rolled back together with the rest of that upgrade.
                    using (cCommand cmd = new cCommand(strsql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }

            return true;

        }
        #endregion

        #region Datenbanktabelle erstellen
        /// <summary>
        /// The CREATE statements leave out Bemessungsgrundlage, Bezugnummer and Waehrung, which
        /// UpdateDatabaseObject adds for version 2010, so a new table matches the properties only
        /// after that upgrade has run.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            string strsql = string.Empty;

            if (this.Provider == cConnection.enProvider.Access)
            {
                strsql = "CREATE TABLE [" + this.Tabellenname + "] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [BuchungNr] Long, " +
                         "[BuchungDatum] DateTime, [BuchungSplitNr] Long, [Stapel] Bit NOT NULL, [Kleinbetrag] Bit NOT NULL, [UIDNummer] VarChar(20), " +
                         "[Steuernummer] VarChar(20), [Name] VarChar(50), [Adresse] VarChar(50), [PLZ] VarChar(10), [Stadt] VarChar(50), [Vorsteuer] Double, [AbziehbareVorsteuer] Double, [Land] VarChar(30))";
            }
            else
            {
                // Mandant and Wirtschaftsjahr are NOT NULL and exist only in this SQL Server form,
                // which matches the SQLServer database type given in their IsFeld attributes.
                strsql = "CREATE TABLE [" + this.Tabellenname + "] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [BuchungNr] int, " +
                         "[BuchungDatum] DateTime, [BuchungSplitNr] int, [Stapel] Bit NOT NULL, [Kleinbetrag] Bit NOT NULL, [UIDNummer] nvarchar(20), " +
                         "[Steuernummer] nvarchar(20), [Name] nvarchar(50), [Adresse] nvarchar(50), [PLZ] nvarchar(10), [Stadt] nvarchar(50), [Vorsteuer] float, [AbziehbareVorsteuer] float, [Land] nvarchar(30), [Mandant] int NOT NULL, [Wirtschaftsjahr] int NOT NULL)";
            }
            // Unlike the upgrade, this command is given no transaction.
            using (cCommand cmd = new cCommand(strsql, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }
        #endregion

        #region TableView 
        /// <summary>
        /// Only SQL Server gets the tenant filter; for Access the where text goes to the base class
        /// unchanged.
        /// </summary>
        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            if (this.Provider == cConnection.enProvider.SQLServer)
            {
                // With no caller filter, a full WHERE clause is built from Mandant.Value and
                // Wirtschaftsjahr.Value, so both must be set, because Value throws
                // InvalidOperationException when the nullable is empty. For example, Mandant 5 and
                // Wirtschaftsjahr 2 give " WHERE Mandant=5 AND Wirtschaftsjahr=2".
                if (String.IsNullOrEmpty(where))
                {
                    where = " WHERE Mandant=" + Mandant.Value.ToString() + " AND Wirtschaftsjahr=" + Wirtschaftsjahr.Value.ToString();
                }
                else
                {
                    where += " AND " + Tabellenname + ".Mandant=" + Mandant.ToString();
                }
            }


            // When the caller passes a filter, it must already contain its own WHERE keyword, and
            // only the Mandant condition is appended, qualified with the table name; for example,
            // " WHERE Land='AT'" becomes " WHERE Land='AT' AND VAT_Stammdaten.Mandant=5", with no
            // year filter.
            return base.TableView(where, orderby, parameter);

        }
        #endregion


        #region DeleteFromDB (überschrieben)
        /// <summary>
        /// A connection opened here because conn was null is closed and disposed afterwards, while
        /// a connection passed in by the caller is left open.
        /// </summary>
        public override bool DeleteFromDB(cConnection conn, DbTransaction transaction = null)
        {
            bool intern = false;
            if (conn == null)
            {
                conn = new cConnection(this.Provider, this.ConnectionString);
                conn.Open();
                intern = true;
            }


            // Whatever transaction the caller passed is replaced by a new one begun on conn, and
            // the using block disposes it after the commit or the rollback.
            using (transaction = conn.BeginTransaction())
            {
                try
                {
                    // Items are matched by the same three booking fields that ladeGegenstaende
                    // uses to load them, and they are deleted before the record itself.
                    string strsql = "DELETE FROM VAT_Gegenstaende WHERE BuchungNr=@BuchungNr AND BuchungDatum=@BuchungDatum AND BuchungSplitNr=@BuchungSplitNr";
                    using (cCommand cmd = new cCommand(strsql, conn, transaction))
                    {
                        cmd.Parameters.Add(new cParameter("@BuchungNr", BuchungNr));
                        cmd.Parameters.Add(new cParameter("@BuchungDatum", BuchungDatum));
                        cmd.Parameters.Add(new cParameter("@BuchungSplitNr", BuchungSplitNr));
                        cmd.ExecuteNonQuery();
                    }

                    // The base deletion runs in the same transaction, so items and record are
                    // committed together; its return value is not used.
                    base.DeleteFromDB(conn, transaction);

                    transaction.Commit();

                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    // The original exception is kept as the inner exception, and its message is
                    // copied, after the rollback.
                    throw new Exception(e.Message, e);
                }
            }

            if (intern)
            {
                conn.Close();
                conn.Dispose();
            }
            return true;
        }
        #endregion



        #region LoadObjectFromDB (überschrieben)
        /// <summary>
        /// Returns true whenever no exception occurs; the return value of the base load is not
        /// used.
        /// </summary>
        public override bool LoadFromDB(cConnection conn, ListDictionary where)
        {
            bool internal_ = false;
            if (conn == null)
            {
                conn = new cConnection(this.Provider, this.ConnectionString);
                conn.Open();
                internal_ = true;
            }

            // This must come first, because it fills BuchungNr, BuchungDatum and BuchungSplitNr,
            // which ladeGegenstaende then uses as its filter; swapped around, the items would be
            // looked up with default key values.
            base.LoadFromDB(conn, where);

            ladeGegenstaende(conn);

            if (internal_)
            {
                conn.Close();
                conn.Dispose();
            }
            return true;
        }

        #region Gegenstände
        /// <summary>
        /// The list is replaced, not appended to, so loading the same object twice does not
        /// duplicate items.
        /// </summary>
        private void ladeGegenstaende(cConnection conn)
        {
            Gegenstaende = new List<cVAT_Gegenstand>();

            // Only the item numbers are selected here; each item then loads its full row itself,
            // which costs one more query per item.
            string strsql = "SELECT Nr FROM VAT_Gegenstaende WHERE BuchungNr=@BuchungNr AND BuchungDatum=@BuchungDatum AND BuchungSplitNr=@SplitNr";
            using (cCommand cmd = new cCommand(strsql, conn))
            {
                cmd.Parameters.Add(new cParameter("@BuchungNr", BuchungNr));
                cmd.Parameters.Add(new cParameter("@BuchungDatum", BuchungDatum));
                cmd.Parameters.Add(new cParameter("@SplitNr", BuchungSplitNr));

                // All rows are read into a DataTable before the loop, so the per-item loads issue
                // their own commands on the same connection only after this result has been
                // consumed.
                DbDataReader dr = cmd.ExecuteReader();
                DataTable dt = new DataTable();
                dt.Load(dr);

                foreach (DataRow row in dt.Rows)
                {
                    // Each item gets this record's connection string and provider, but it is
                    // loaded through the connection passed in here.
                    cVAT_Gegenstand gegenstand = new cVAT_Gegenstand(this.ConnectionString, this.Provider);
                    // The key dictionary holds only Nr, converted with cHelper.VarToInt, and it
                    // serves as the where filter for the item's own LoadFromDB.
                    ListDictionary d = new ListDictionary { { "Nr", cHelper.VarToInt(row["Nr"]) } };
                    gegenstand.LoadFromDB(conn, d);
                    Gegenstaende.Add(gegenstand);
                }
            }
        }
        #endregion
        #endregion

    }
}
