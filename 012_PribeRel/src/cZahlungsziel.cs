/*
 * Maps one payment-terms record onto the Zahlungsziele table through the cDatabaseObject base,
 * which works with the properties marked IsFeld and the grid and dropdown attributes. The
 * constructor sets the table name, the dialog texts and three relations. Each relation ties Nr to
 * Zahlungszielnr in Konten, Debitoren_OP or Kreditoren_OP, with a message for a delete that is
 * refused while rows still point at the entry. Saving runs the base save and then clears
 * StandardDebitor or StandardKreditor on every other row, so the saved row becomes the only
 * default for that flag. Access and SQL Server get different SQL, and only SQL Server rows carry
 * and filter by Mandant.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using static PribeRel.SMST_Win1AFiBu;
using RalvaFen;
using QuavoLix.Core;

namespace PribeRel
{
    /// <summary>
    /// Summary description for cZahlungsziel.
    /// </summary>
    public class cZahlungsziel : cDatabaseObject
    {
        #region Constantes

        /// <summary>
        /// Validierungsrückgabewerte
        /// </summary>
        public enum enValidation
        {
            /// <summary>
            /// ValidateObject returns these values boxed as Object; OK means every check it ran
            /// passed.
            /// </summary>
            OK,
            KeineBezeichnung,
            MahnsperreAuswirkungBestehendeOP,
            BezeichnungVorhanden
        }

        /// <summary>
        /// The constructor hands this identifier to the base through ObjectGUID.
        /// </summary>
        private const string objectGUID = "{EB89FC13-238B-4F55-A3F0-45EC82027561}";

        #endregion constantes


        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="connectionstring"></param>
        /// <param name="provider"></param>
        public cZahlungsziel(string connectionstring, cConnection.enProvider provider)
        {
            // Every method here that opens its own connection builds it from these two values, and
            // Provider also chooses between the Access and the SQL Server statements.
            ConnectionString = connectionstring;
            Provider = provider;

            // SaveToDB, TableView and ValidateObject build their SQL from this name, while
            // DatenbanktabelleErstellen and SetzeZZInKonten write their table names out in full,
            // so a rename must change those strings as well.
            Tabellenname = "Zahlungsziele";

            ObjectGUID = objectGUID;

            // These texts are only stored here, for the prompts and form captions that appear when
            // a record is created, edited or deleted.
            NeuSpeichernText = "Soll das neue Zahlungsziel gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen des aktuellen Zahlungsziels gespeichert werden?";
            NeuFormText = "Zahlungsziel neu";
            BearbeitenFormText = "Zahlungsziel bearbeiten";
            LoeschenFrageText = "Zahlungsziel löschen?";
            LoeschenFrageTextMehrfach = "Markierte Zahlungsziele löschen?";

            // A dropdown built from this object shows Bezeichnung and gives back Nr as the
            // selected value.
            DisplayMember = "Bezeichnung";
            ValueMember = "Nr";

            // Each relation matches this table's Nr against Zahlungszielnr in the foreign table;
            // MeldungLoeschen holds the text shown when a delete is refused because rows still
            // refer to this entry.
            Relations.Add(new cDatabaseRelation()
            {
                PrimaryFeld = "Nr",
                FremdtabelleFeld = "Zahlungszielnr",
                Fremdtabelle = "Konten",
                MeldungLoeschen = "Das Zahlungsziel kann nicht gelöscht werden da es in den Personenkonten verwendet wird!"
            });

            Relations.Add(new cDatabaseRelation()
            {
                PrimaryFeld = "Nr",
                FremdtabelleFeld = "Zahlungszielnr",
                Fremdtabelle = "Debitoren_OP",
                MeldungLoeschen = "Das Zahlungsziel kann nicht gelöscht werden das noch für Debitoren OP's verwendet wird!"
            });

            Relations.Add(new cDatabaseRelation()
            {
                PrimaryFeld = "Nr",
                FremdtabelleFeld = "Zahlungszielnr",
                Fremdtabelle = "Kreditoren_OP",
                MeldungLoeschen = "Das Zahlungsziel kann nicht gelöscht werden das noch für Kreditoren OP's verwendet wird!"
            });
        }

        /// <summary>
        /// eindeutige Nummer
        /// </summary>
        [IsFeld(true), IsPrimaryKey(true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }

        /// <summary>
        /// Bezeichnung
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = QuavoLix.UI.Grid.cGridDisplayColumn.enSortOrder.Ascending)]
        [DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = QuavoLix.UI.Grid.cGridDisplayColumn.enSortOrder.Ascending)]
        public string Bezeichnung { get; set; }

        /// <summary>
        /// Die Zielangaben
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Tage1", ColumnCaption = "Tage 1", Visible = true, VisibleIndex = 2,
            DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 0)]
        public int Tage1 { get; set; }

        /// <summary>
        /// Shown with two decimals in the grid and stored as Double on Access and float on SQL
        /// Server.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Skonto1", ColumnCaption = "Skonto 1", Visible = true, VisibleIndex = 3,
            DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Skonto1 { get; set; }

        /// <summary>
        /// Second day count, stored as Long on Access and int on SQL Server and shown without
        /// decimals.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Tage2", ColumnCaption = "Tage 2", Visible = true, VisibleIndex = 4,
            DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 0)]
        public int Tage2 { get; set; }

        /// <summary>
        /// Second value that pairs with Tage2, and it is shown with two decimals like Skonto1.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Skonto2", ColumnCaption = "Skonto 2", Visible = true, VisibleIndex = 5,
            DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Skonto2 { get; set; }

        /// <summary>
        /// Day count shown without decimals and stored as Long on Access and int on SQL Server.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "TageNetto", ColumnCaption = "Tage Netto", Visible = true, VisibleIndex = 6,
            DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 0)]
        public int TageNetto { get; set; }

        /// <summary>
        /// letzte Änderung
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "geändert am", Columnname = "geaendert_am", DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.DateTime,
            Visible = true, VisibleIndex = 7)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime Geaendert_am { get; set; }

        /// <summary>
        /// The table definition limits this column to 35 characters on both providers.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "geändert von", Columnname = "geaendert_von", DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Standard,
            Visible = true, VisibleIndex = 8)]
        public string Geaendert_von { get; set; }

        /// <summary>
        /// Hidden in the grid; after each load and save its value is copied into StoreMahnsperre.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Mahnsperre", ColumnCaption = "Mahnsperre", Visible = false, VisibleIndex = -1, DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public Boolean Mahnsperre { get; set; }

        /// <summary>
        /// When a record is saved with this set to true, SaveToDB sets it to false on every other
        /// row of the table.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "StandardDebitor", ColumnCaption = "Standard Debitor", Visible = false, VisibleIndex = -1, DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public Boolean StandardDebitor { get; set; }

        /// <summary>
        /// Handled like StandardDebitor but on its own, so one row can be the default for both
        /// debtors and creditors.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "StandardKreditor", ColumnCaption = "Standard Kreditor", Visible = false, VisibleIndex = -1, DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public Boolean StandardKreditor { get; set; }

        /// <summary>
        /// Mandant für Datenbankversion 2
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        /// <summary>
        /// Flag ob die Mahnsperre gespeichert werden muss
        /// </summary>
        public Boolean StoreMahnsperre { get; set; }

        /// <summary>
        /// Methode zum Einlesen der Objektspezifischen einstellungen in die Datenbank (für Version 2)
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public override bool LoadFromDB(cConnection conn, ListDictionary where)
        {
            // Once the base has filled the properties, StoreMahnsperre takes the Mahnsperre value
            // as read from the database and keeps it until the next save.
            base.LoadFromDB(conn, where);
            StoreMahnsperre = Mahnsperre;
            return true;
        }

        /// <summary>
        /// eine Methode zum Speichern des Datensatzes in die Datenbank
        /// </summary>
        /// <param name="conn">Datenbankverbindung</param>
        /// <param name="transaction">Transaktion</param>
        /// <param name="gridview"></param>
        /// <returns></returns>
        public override bool SaveToDB(RalvaFen.cConnection conn, System.Data.Common.DbTransaction transaction = null, object gridview = null)
        {
            // The record is written first, and then its Nr serves as the exclusion in the UPDATE
            // statements below.
            base.SaveToDB(conn, transaction, gridview);
            if (StandardDebitor || StandardKreditor)
            {
                // These updates run on a new connection built from ConnectionString, not on the
                // conn and transaction that were passed in.
                using (cConnection sqlconn = new cConnection(Provider, ConnectionString))
                {
                    sqlconn.Open();

                    if (StandardDebitor)
                    {

                        // Example: saving Nr 3 with StandardDebitor true sets StandardDebitor to
                        // false on rows 1, 2, 4 and all others, which leaves row 3 as the only
                        // debtor default.
                        using (cCommand sqlcmd = new cCommand("UPDATE " + this.Tabellenname + " SET StandardDebitor=@StandardDebitor WHERE Nr<>@Nr", sqlconn))
                        {
                            sqlcmd.Parameters.Add(new cParameter("@StandardDebitor", false));
                            sqlcmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                            sqlcmd.ExecuteNonQuery();
                        }
                    }

                    if (StandardKreditor)
                    {

                        // Runs on its own, apart from the debtor update, and only when this record
                        // is flagged as the creditor default.
                        using (cCommand sqlcmd = new cCommand("UPDATE " + this.Tabellenname + " SET StandardKreditor=@StandardKreditor WHERE Nr<>@Nr", sqlconn))
                        {
                            sqlcmd.Parameters.Add(new cParameter("@StandardKreditor", false));
                            sqlcmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                            sqlcmd.ExecuteNonQuery();
                        }
                    }
                }
            }

            // Keeps StoreMahnsperre equal to the Mahnsperre value that was just saved.
            StoreMahnsperre = Mahnsperre;

            // Returns true after all statements have run; an exception from the base save or from
            // either UPDATE propagates to the caller instead.
            return true;
        }

        /// <summary>
        /// Datenbank aktualisieren
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="trans"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            // No migration steps exist for this table, so every schema version reports success.
            return true;
        }

        /// <summary>
        /// Datenbanktabelle erstellen
        /// </summary>
        /// <param name="conn"></param>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            // Table and index are created in one transaction: if either statement fails, both are
            // rolled back and the error is rethrown.
            DbTransaction trans = conn.BeginTransaction();
            try
            {
                string sqlstr = string.Empty;
                if (Provider == cConnection.enProvider.Access)
                {
                    // The Access schema has no Mandant column, and the three flags are Bit NOT
                    // NULL, so an insert must supply them.
                    sqlstr = "CREATE TABLE [Zahlungsziele] ([Nr] Long PRIMARY KEY, [Bezeichnung] VarChar(50), " +
                            "[Tage1] Long, [Skonto1] Double, [Tage2] Long, [Skonto2] Double,[TageNetto] Long, " +
                            "[geaendert_am] DateTime, [geaendert_von] VarChar(35), [Mahnsperre] Bit NOT NULL, [StandardDebitor] Bit NOT NULL, [StandardKreditor] Bit NOT NULL)";
                }
                else
                {
                    // The SQL Server schema adds Mandant int NOT NULL, which matches the Mandant
                    // property that IsFeld limits to SQL Server.
                    sqlstr = "CREATE TABLE [Zahlungsziele] ([Nr] int PRIMARY KEY, [Bezeichnung] nvarchar(50), " +
                            "[Tage1] int, [Skonto1] float, [Tage2] int, [Skonto2] float, [TageNetto] int, " +
                            "[geaendert_am] DateTime, [geaendert_von] nvarchar(35), [Mahnsperre] Bit NOT NULL, [StandardDebitor] Bit NOT NULL, [StandardKreditor] Bit NOT NULL, [Mandant] int NOT NULL)";
                }

                using (cCommand sqlcmd = new cCommand(sqlstr, conn, trans))
                    sqlcmd.ExecuteNonQuery();

                // On Access, names must be unique across the whole table and DISALLOW NULL rejects
                // an empty key. On SQL Server, uniqueness covers the pair (Bezeichnung, Mandant),
                // so two Mandanten can use the same name. ValidateObject checks the same scope.
                if (Provider == cConnection.enProvider.Access)
                    sqlstr = "CREATE UNIQUE INDEX [Index_Bezeichnung] ON [Zahlungsziele] ([Bezeichnung]) WITH DISALLOW NULL";
                else
                    sqlstr = "CREATE UNIQUE INDEX [Index_Bezeichnung] ON [Zahlungsziele] ([Bezeichnung], [Mandant])";

                using (cCommand sqlcmd = new cCommand(sqlstr, conn, trans))
                    sqlcmd.ExecuteNonQuery();

                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                // The original exception is kept as the inner exception and its message is reused.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// eine Tabelle schreiben
        /// </summary>
        /// <param name="where">die where-Bedingung</param>
        /// <param name="orderby">die order-by-Sortierung</param>
        /// <returns>eine Datatable</returns>
        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            // The column list leaves Mandant out, so the returned table has no Mandant column even
            // on SQL Server.
            string sqlstr = "SELECT Nr, Bezeichnung, Tage1, Skonto1, Tage2, Skonto2, TageNetto, geaendert_am, geaendert_von, " +
                "Mahnsperre, StandardDebitor, StandardKreditor FROM " + this.Tabellenname;


            // Example with Mandant 2: an empty where becomes " WHERE Zahlungsziele.Mandant=2", and
            // " WHERE Tage1>10" becomes " WHERE Tage1>10 AND Zahlungsziele.Mandant=2". Because of
            // this, a caller's where must bring its own leading " WHERE ".
            if (Provider == cConnection.enProvider.SQLServer)
            {
                if (string.IsNullOrEmpty(where))
                    where = " WHERE " + Tabellenname + ".Mandant=" + this.Mandant.ToString();
                else
                    where = where + " AND " + Tabellenname + ".Mandant=" + this.Mandant.ToString();
            }

            if (!string.IsNullOrEmpty(where))
                sqlstr += where;

            // orderby is appended as it is given, so it must include its own leading space and
            // ORDER BY.
            if (!string.IsNullOrEmpty(orderby))
                sqlstr += orderby;

            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();

                using (cCommand sqlcmd = new cCommand(sqlstr, conn))
                {
                    using (cDataAdapter sqlapdater = new cDataAdapter(sqlcmd))
                    {
                        using (DataSet dataset = new DataSet())
                        {
                            // Fill puts the rows of the single SELECT into the first table of the
                            // DataSet, and that table is returned.
                            sqlapdater.Fill(dataset);

                            return dataset.Tables[0];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Zahlungsziel bei allen Konten der entsprechenden Kontenart setzen
        /// </summary>
        /// <param name="sakoArt"></param>
        public void SetzeZZInKonten(SMST_Win1AFiBu.EnumKONTO_SAKO_ART sakoArt)
        {
            // Sets Zahlungszielnr to this record's Nr on every Konten row of the given
            // Sachkontoart; on SQL Server only rows of this Mandant are changed.
            using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();

                string sqlstr = string.Empty;

                if (Provider == cConnection.enProvider.Access)
                    sqlstr = "UPDATE Konten SET Zahlungszielnr=@ZZ WHERE Sachkontoart=@Sachkontoart";
                else
                    sqlstr = "UPDATE Konten SET Zahlungszielnr=@ZZ WHERE Sachkontoart=@Sachkontoart AND Mandant=@Mandant";


                using (cCommand sqlcmd = new cCommand(sqlstr, conn))
                {
                    sqlcmd.Parameters.Add(new cParameter("@ZZ", this.Nr));

                    if (Provider == cConnection.enProvider.SQLServer)
                        sqlcmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));

                    // The enum is passed as its integer value to match the Sachkontoart column.
                    sqlcmd.Parameters.Add(new cParameter("@Sachkontoart", (int)sakoArt));
                    sqlcmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// zusätzliche Validierung, hier kann eine Möglichkeit zur Überprüfung eingebaut sein,
        /// die über die Validierung aus den Properties hinausgeht
        /// </summary>
        /// <returns>Validierungscode</returns>
        public override Object ValidateObject()
        {
            // The name check comes first and needs no database access, so a null or empty
            // Bezeichnung returns KeineBezeichnung at once.
            if (string.IsNullOrEmpty(Bezeichnung))
                return enValidation.KeineBezeichnung;
            else if (!Geladen)
            {
                // The duplicate check runs only when Geladen is false; a record that was loaded
                // skips it, so renaming it to a name that already exists is not caught here.
                using (cConnection conn = new cConnection(Provider, ConnectionString))
                {
                    conn.Open();

                    string sqlstr = string.Empty;
                    if (this.Provider == cConnection.enProvider.Access)
                    {
                        sqlstr = "SELECT COUNT(Nr) FROM " + this.Tabellenname + " WHERE Bezeichnung=@Bezeichnung";
                    }
                    else
                    {
                        sqlstr = "SELECT COUNT(Nr) FROM " + this.Tabellenname + " WHERE Bezeichnung=@Bezeichnung AND Mandant=@Mandant";
                    }

                    using (cCommand sqlcmd = new cCommand(sqlstr, conn))
                    {
                        sqlcmd.Parameters.Add(new cParameter("@Bezeichnung", this.Bezeichnung));

                        if (this.Provider == cConnection.enProvider.SQLServer)
                            sqlcmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));

                        // VarToInt turns the scalar count into an int; any count other than zero
                        // means the name is already taken within the scope that the unique index
                        // enforces.
                        if (cHelper.VarToInt(sqlcmd.ExecuteScalar()) != 0)
                            return enValidation.BezeichnungVorhanden;
                    }
                }
            }

            // Reached when the name is set and either no duplicate was found or the duplicate
            // check did not run.
            return enValidation.OK;
        }
    }
}
