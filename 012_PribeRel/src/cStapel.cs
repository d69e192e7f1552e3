/*
 * Represents a row of the Stapel table: a named batch with an optional recurring interval, a
 * document-number circle and change stamps. It also covers schema creation and migration, list
 * reads, saving and deleting with a change event, and lookups of special batch numbers. The
 * constructor sets connection, provider, table name, dialog texts and three relations that block
 * deletion while Kreditoren_OP, Debitoren_OP or Stapel_Buchungen still refer to a batch. Query
 * methods open their own connection from ConnectionString unless one is passed in. On SQL Server
 * the list read and the three batch lookups filter by Mandant, so Mandant must be set before
 * calling them.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using RalvaFen;
using PribeRel.MessageBus;

namespace PribeRel
{
    public class cStapel : cDatabaseObject
    {
        #region Zählkvariablen
        /// <summary>
        /// Values stored in Intervall_Typ.
        /// </summary>
        public const int STAPEL_INTERVALL_TYP_Monate = 1;
        public const int STAPEL_INTERVALL_TYP_Tage = 2;

        #endregion

        /// <summary>
        /// Fixed identifier that the constructor copies into ObjectGUID.
        /// </summary>
        private const string objectGUID = "{E3724E0B-56FB-400D-B72E-34F6E94434CA}";

        /// <summary>
        /// Hidden in grid and dropdown but used as ValueMember; unlike an identity column, both
        /// create statements declare it as a plain primary key without IDENTITY.
        /// </summary>
        [IsFeld(true)]
        [IsPrimaryKey(true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }

        /// <summary>
        /// Shown first in grid and dropdown, sorted descending; the create step puts a unique index
        /// on this column.
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Descending)]
        [DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Descending)]
        public string Bezeichnung { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Anmerkung", ColumnCaption = "Anmerkung", Visible = true, VisibleIndex = 2)]
        public string Anmerkung { get; set; }

        /// <summary>
        /// DeleteFromDB throws for a batch with this flag, and the Abschlussbuchungen and
        /// Standardstapel lookups match only rows where it is true.
        /// </summary>
        [IsFeld(true)]
        public bool Unloeschbar { get; set; }

        /// <summary>
        /// Gibt an ob der Stapel wiederkehrend in einem definierten Intervall gebucht wird.
        /// </summary>
        [IsFeld(true)]
        public bool Wiederkehrend { get; set; }

        /// <summary>
        /// Intervall der Buchung in Monaten (1) oder Tagen (2).
        /// </summary>
        [IsFeld(true)]
        public int Intervall_Typ { get; set; }

        /// <summary>
        /// Angabe der Anzahl der Tage oder Monate
        /// </summary>
        [IsFeld(true)]
        public int Intervall_Wert { get; set; }

        [IsFeld(true)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        [DisplayInGrid(Columnname = "geaendert_am", ColumnCaption = "Geändert am", Visible = true, VisibleIndex = 3, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.DateTime)]
        public DateTime Geaendert_am { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "geaendert_von", ColumnCaption = "Geändert von", Visible = true, VisibleIndex = 4)]
        public string Geaendert_von { get; set; }

        [IsFeld(true)]
        public string StapelBelegkreis { get; set; }

        [IsFeld(true)]
        public bool StapelBelegkreisVerwenden { get; set; }

        [IsFeld(true)]
        public int? KontoBuchungsinfo { get; set; }

        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        #region Konstruktor
        public cStapel(string connectionstring, cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;
            this.Tabellenname = "Stapel";

            this.ObjectGUID = objectGUID;

            this.NeuSpeichernText = "Soll der neue Stapel gespeichert werden?";
            this.AenderungenSpeichernText = "Sollen die Änderungen des aktuellen Stapels gespeichert werden?";
            this.NeuFormText = "Stapel neu";
            this.BearbeitenFormText = "Stapel bearbeiten";
            this.LoeschenFrageText = "Stapel löschen?";
            this.LoeschenFrageTextMehrfach = "Markierte Stapel löschen?";
            this.DisplayMember = "Bezeichnung";
            this.ValueMember = "Nr";

            // Each relation pairs this table's Nr with a column of another table, and
            // MeldungLoeschen holds the message stating that the batch cannot be deleted while
            // that table still uses it.
            this.Relations.Add(new cDatabaseRelation()
            {
                PrimaryFeld = "Nr",
                Fremdtabelle = "Kreditoren_OP",
                FremdtabelleFeld = "Z_StapelNr",
                MeldungLoeschen = "Der Stapel kann nicht gelöscht werden da er noch in den Kreditoren OP's verwendet wird!"
            });

            this.Relations.Add(new cDatabaseRelation()
            {
                PrimaryFeld = "Nr",
                Fremdtabelle = "Debitoren_OP",
                FremdtabelleFeld = "Z_StapelNr",
                MeldungLoeschen = "Der Stapel kann nicht gelöscht werden da er noch in den Debitoren OP's verwendet wird!"
            });

            this.Relations.Add(new cDatabaseRelation()
            {
                PrimaryFeld = "Nr",
                Fremdtabelle = "Stapel_Buchungen",
                FremdtabelleFeld = "Stapelnr",
                MeldungLoeschen = "Der Stapel kann nicht gelöscht werden da er noch in den Stapelbuchungen verwendet wird!"
            });
        }
        #endregion Konstruktor

        #region Enumerators
        /// <summary>
        /// Values returned by ValidateObject, boxed as object.
        /// </summary>
        public enum enValidation
        {
            OK = 0,
            KeineBezeichnung = 1,
            BezeichnungVorhanden = 2,
            WiederkehrendNull = 3
        }
        #endregion 

        /// <summary>
        /// Prüft ob die erforderlichen Angaben ausgefüllt sind.
        /// </summary>
        /// <returns></returns>
        public override object ValidateObject()
        {
            // Checked in order: a missing name wins over the interval check. Example: Bezeichnung
            // "Miete", Wiederkehrend true, Intervall_Wert 0 gives WiederkehrendNull (3).
            // Intervall_Typ is not checked.
            if (string.IsNullOrEmpty(this.Bezeichnung)) return enValidation.KeineBezeichnung;
            if (this.Wiederkehrend && this.Intervall_Wert == 0) return enValidation.WiederkehrendNull;

            return enValidation.OK;
        }

        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            // Reads the provider from the passed connection. When the version matches, the ALTER
            // runs without a prior column-existence check; other versions change nothing and still
            // return true.
            if ((conn.Provider == cConnection.enProvider.Access && version == 2047)
                || (conn.Provider == cConnection.enProvider.SQLServer && version == 57))
            {
                string strAlter = string.Empty;

                if (conn.Provider == cConnection.enProvider.Access)
                {
                    // Adds the nullable KontoBuchungsinfo column that neither create statement
                    // contains, as Long on Access and int on SQL Server.
                    strAlter = "ALTER TABLE [" + this.Tabellenname + "] ADD COLUMN [KontoBuchungsinfo] Long";
                }
                else
                {
                    strAlter = "ALTER TABLE [" + this.Tabellenname + "] ADD [KontoBuchungsinfo] int";
                }

                using (cCommand cmdAlter = new cCommand(strAlter, conn, trans))
                {
                    cmdAlter.ExecuteNonQuery();
                }
            }

            return true;
        }

        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            // The table and its unique index are created in one transaction, so a failure in
            // either statement leaves neither behind.
            DbTransaction tx = conn.BeginTransaction();

            try
            {
                var strCreate = new System.Text.StringBuilder();

                if (this.Provider == cConnection.enProvider.Access)
                {
                    strCreate.Append("CREATE TABLE [Stapel] ([Nr] Long PRIMARY KEY, [Bezeichnung] VarChar(30), [Anmerkung] VarChar(250), [unloeschbar] Bit NOT NULL, ");
                    strCreate.Append("[wiederkehrend] Bit NOT NULL, [Intervall_Typ] Byte, [Intervall_Wert] Short, [geaendert_am] DateTime, [geaendert_von] VarChar(35), ");
                    strCreate.Append("[StapelBelegkreis] VarChar(5), [StapelBelegkreisVerwenden] Bit NOT NULL)");
                }
                else
                {
                    strCreate.Append("CREATE TABLE [Stapel] ([Nr] int PRIMARY KEY, [Bezeichnung] nvarchar(30) NOT NULL, [Anmerkung] nvarchar(250), [unloeschbar] Bit NOT NULL, ");
                    strCreate.Append("[wiederkehrend] Bit NOT NULL, [Intervall_Typ] int, [Intervall_Wert] smallint, [geaendert_am] DateTime, [geaendert_von] nvarchar(35), ");
                    strCreate.Append("[StapelBelegkreis] nvarchar(5), [StapelBelegkreisVerwenden] Bit NOT NULL, [Mandant] int NOT NULL)");
                }


                using (cCommand cmdCreate = new cCommand(strCreate.ToString(), conn, tx))
                {
                    cmdCreate.ExecuteNonQuery();
                }

                string strIndex = string.Empty;

                if (this.Provider == cConnection.enProvider.Access)
                {
                    // On Access a name may appear only once and must not be null. On SQL Server
                    // uniqueness covers name plus Mandant, so "Miete" may exist once for Mandant 1
                    // and once for Mandant 2.
                    strIndex = "CREATE UNIQUE INDEX[Index_Bezeichnung] ON[Stapel]([Bezeichnung]) WITH DISALLOW NULL";
                }
                else
                {
                    strIndex = "CREATE UNIQUE INDEX[Index_Bezeichnung] ON[Stapel]([Bezeichnung], [Mandant])";
                }

                using (cCommand cmdCreate = new cCommand(strIndex, conn, tx))
                {
                    cmdCreate.ExecuteNonQuery();
                }

                tx.Commit();
            }
            catch (Exception ex)
            {
                // Rolls back, then rethrows with the same message and the original exception kept
                // as inner exception.
                tx.Rollback();

                throw new Exception(ex.Message, ex);
            }
        }

        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            // Both the synchronous and the async view go through tableviewData; the async one only
            // moves it onto a thread-pool thread.
            return this.tableviewData(where, orderby, parameter);
        }

        public override async Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
        {
            return await Task.Run(() =>
            {
                return this.tableviewData(where, orderby, parameter);
            });
        }

        private DataTable tableviewData(string where, string orderby, List<cParameter> parameter = null)
        {
            // Reads only the columns shown in the grid, not the interval or circle fields.
            string strSql = "SELECT Nr, Bezeichnung, Anmerkung, geaendert_am, geaendert_von FROM " + this.Tabellenname;

            if (this.Provider == cConnection.enProvider.SQLServer)
            {
                // The where text must already start with " WHERE ". Example with Mandant 3: an
                // empty where becomes " WHERE Stapel.Mandant=3", and " WHERE Nr=5" becomes " WHERE
                // Nr=5 AND Stapel.Mandant=3".
                if (string.IsNullOrEmpty(where))
                {
                    where = " WHERE " + this.Tabellenname + ".Mandant=" + this.Mandant;
                }
                else
                {
                    where += " AND " + this.Tabellenname + ".Mandant=" + this.Mandant;
                }
            }
            
            if (!string.IsNullOrEmpty(where))
            {
                strSql += where;
            }

            // Appended verbatim after the filter, so the caller passes the full " ORDER BY ..."
            // text with a leading space.
            if (!string.IsNullOrEmpty(orderby))
            {
                strSql += orderby;
            }

            using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();

                using (cCommand cmd = new cCommand(strSql, conn))
                {
                    // Caller parameters fill placeholders that the caller's where text uses.
                    if (parameter != null)
                    {
                        cmd.Parameters.AddRange(parameter);
                    }

                    using (cDataAdapter da = new cDataAdapter(cmd))
                    {
                        using (DataSet source = new DataSet())
                        {
                            // Fill puts the result into a new DataSet, and the first table of that
                            // DataSet is the one returned.
                            da.Fill(source);

                            return source.Tables[0];
                        }
                    }

                }
            }
        }

        public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
        {
            // The base save runs first. The change event is posted only when it succeeded and a
            // grid view was passed, so saves without a grid send no notification.
            bool back = base.SaveToDB(conn, transaction, gridview);

            if (back && gridview != null)
            {
                cMessageBus.Instance.PostEvent(new cOnRecordsChanged("Stapelverwaltung"));
            }
            return back;
        }

        public override DataTable RowView()
        {
            // Reuses the list query with a key filter; on SQL Server this yields " WHERE Nr=5 AND
            // Stapel.Mandant=3", so another Mandant's batch gives an empty table.
            return this.TableView(" WHERE Nr=" + this.Nr.ToString(), string.Empty);
        }

        public override bool DeleteFromDB(cConnection conn, DbTransaction transaction = null)
        {
            // Stops before any database work, so a protected batch is never passed to the base
            // delete.
            if (this.Unloeschbar) throw new Exception("Standardstapel kann nicht gelöscht werden!");

            bool back = base.DeleteFromDB(conn, transaction);

            // Notifies listeners under the Stapelverwaltung name only when the base delete reports
            // success.
            if(back)
                cMessageBus.Instance.PostEvent(new cOnRecordsChanged("Stapelverwaltung"));

            return back;
        }

        /// <summary>
        /// Gibt die Nr des Stapels 'Abschlussbuchungen' zurück
        /// </summary>
        /// <returns></returns>
        public int AbschlussbuchungenStapelErmitteln()
        {
            using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();

                string strSQL = string.Empty;

                if (this.Provider == cConnection.enProvider.Access)
                {
                    // Matches by fixed name and the protected flag, so a user batch with the same
                    // name but unloeschbar false is not returned.
                    strSQL = "SELECT Nr FROM " + this.Tabellenname + " WHERE Bezeichnung=@Bezeichnung AND unloeschbar=@Unloeschbar";
                }
                else
                {
                    strSQL = "SELECT Nr FROM " + this.Tabellenname + " WHERE Bezeichnung=@Bezeichnung AND unloeschbar=@Unloeschbar AND Mandant=@Mandant";
                }

                using (cCommand cmd = new cCommand(strSQL, conn))
                {
                    cmd.Parameters.Add(new cParameter("Bezeichnung", "Abschlussbuchungen"));
                    cmd.Parameters.Add(new cParameter("unloeschbar", true));

                    if (this.Provider == cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                    }

                    // The first column of the first matching row is converted by VarToInt.
                    return cHelper.VarToInt(cmd.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Ermittelt die Nr des Standardstapels
        /// </summary>
        /// <returns></returns>
        public int StandardstapelErmitteln()
        {
            using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();

                string strSQL = string.Empty;

                if (this.Provider == cConnection.enProvider.Access)
                {
                    strSQL = "SELECT Nr FROM " + this.Tabellenname + " WHERE Bezeichnung=@Bezeichnung AND unloeschbar=@Unloeschbar";
                }
                else
                {
                    strSQL = "SELECT Nr FROM " + this.Tabellenname + " WHERE Bezeichnung=@Bezeichnung AND unloeschbar=@Unloeschbar AND Mandant=@Mandant";
                }

                using (cCommand cmd = new cCommand(strSQL, conn))
                {
                    cmd.Parameters.Add(new cParameter("Bezeichnung", "Standardstapel"));
                    cmd.Parameters.Add(new cParameter("unloeschbar", true));

                    if (this.Provider == cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                    }

                    // ExecuteScalar takes Nr from the first matching row only.
                    int stapel = cHelper.VarToInt(cmd.ExecuteScalar());

                    // Only on Access does a result of 0 fall back to batch 1; SQL Server returns
                    // the converted value unchanged.
                    if (this.Provider == cConnection.enProvider.Access && stapel == 0) stapel = 1;

                    return stapel;
                }
            }
        }

        /// <summary>
        /// Ermittelt die Nr des Stapels Wiederkehrend
        /// </summary>
        /// <returns></returns>
        public int WiederkehrendenStapelErmitteln()
        {
            using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();

                string strSQL = string.Empty;

                if (this.Provider == cConnection.enProvider.Access)
                {
                    // Matches any recurring batch, not a named one; with several recurring
                    // batches, the Nr of whichever row the database returns first is used.
                    strSQL = "SELECT Nr FROM Stapel WHERE Wiederkehrend=@Wiederkehrend";
                }
                else
                {
                    strSQL = "SELECT Nr FROM Stapel WHERE Wiederkehrend=@Wiederkehrend AND Mandant=@Mandant";
                }

                using (cCommand cmd = new cCommand(strSQL, conn))
                {
                    cmd.Parameters.Add(new cParameter("@Wiederkehrend", true));

                    if (this.Provider == cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                    }

                    int stapel = cHelper.VarToInt(cmd.ExecuteScalar());

                    // Same Access-only fallback to batch 1 when no number was found.
                    if (this.Provider == cConnection.enProvider.Access && stapel == 0) stapel = 1;

                    return stapel;
                }
            }
        }        

        /// <summary>
        /// Lädt den Stapel zur Buchung in der Tabelle Stapel_Buchungen.
        /// </summary>
        /// <param name="buchungnr"></param>
        public void LadeStapelZuBuchung(int buchungnr, DateTime belegdatum)
        {
            using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();

                int stapelnr = 0;

                // The booking is found by its number together with its exact document date; this
                // query has no Mandant condition.
                using (cCommand cmd = new cCommand("SELECT StapelNr FROM Stapel_Buchungen WHERE Nr=@Nr AND Belegdatum=@Belegdatum", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Nr", buchungnr));
                    cmd.Parameters.Add(new cParameter("@Belegdatum", belegdatum));

                    stapelnr = cHelper.VarToInt(cmd.ExecuteScalar());
                }

                // Only a positive batch number leads to a load; otherwise the properties of this
                // object stay as they were.
                if (stapelnr > 0)
                {
                    // The key dictionary names the primary-key column Nr and its value, and
                    // LoadFromDB uses it on the already open connection to fill this object's
                    // properties.
                    ListDictionary daten = new ListDictionary();
                    daten.Add("Nr", stapelnr);

                    this.LoadFromDB(conn, daten);
                }
            }
        }
    }
}
