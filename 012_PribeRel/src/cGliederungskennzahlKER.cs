/*
 * Maps the rows of the Gliederungskennzahlen table that have type KER (GKZ_Auswertung_Typ 3) onto
 * properties through the IsFeld attributes. It shares that table with the GuV mapping. The
 * constructor sets the KER dialog texts, display and value members, and a relation that blocks
 * deletion while Jahresabschluss_Aufbau_Positionen refers to the row. ValidateObject rejects a
 * missing name or a number already used by a KER row. TableView and RowView read only rows of type
 * 3, limited to Mandant on SQL Server. DatenbanktabelleErstellen creates the whole shared table,
 * including columns this class never maps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using RalvaFen;
using QuavoLix;
using QuavoLix.Core;
using QuavoLix.UI.Grid;

namespace PribeRel
{
    public class cGliederungskennzahlKER : cDatabaseObject
    {
        private const string objectGUID = "{8DFC0B24-CD85-4CEF-88F1-8C73126848FF}";
        /// <summary>
        /// Type code stored in GKZ_Auswertung_Typ for KER rows. Every view query and the duplicate
        /// check filter on it.
        /// </summary>
        public const int GKZAuswertungTypKER = 3;

        /// <summary>
        /// Surrogate key and ValueMember, hidden in dropdown and grid.
        /// </summary>
        [IsFeld(true), IsPrimaryKey(true), DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1), DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }
        /// <summary>
        /// User-facing number and DisplayMember, sorted ascending. It is unique within type 3, and
        /// on SQL Server within the client.
        /// </summary>
        [IsFeld(true), DisplayInDropdown(Columnname = "GKZNr", ColumnCaption = "Nummer", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending), DisplayInGrid(Columnname = "GKZNr", ColumnCaption = "Nummer", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        public int GKZNr { get; set; }
        /// <summary>
        /// Has no display attributes. Queries use it only as a filter.
        /// </summary>
        [IsFeld(true)]
        public int GKZ_Auswertung_Typ { get; set; }
        [IsFeld(true), DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2), DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2)]
        public string Bezeichnung { get; set; }
        [IsFeld(true), DisplayInGrid(Columnname = "geaendert_am", ColumnCaption = "Geändert am", Visible = true, VisibleIndex = 5, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date), DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime Geaendert_am { get; set; }
        [IsFeld(true), DisplayInGrid(Columnname = "geaendert_von", ColumnCaption = "Geändert von", Visible = true, VisibleIndex = 6)]
        public string Geaendert_von { get; set; }
        /// <summary>
        /// Mapped only for SQL Server. Access rows have no client column.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        /// <summary>
        /// Dialog texts, display members and the delete relation are fixed at construction.
        /// </summary>
        public cGliederungskennzahlKER(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;
            Tabellenname = "Gliederungskennzahlen";
            ObjectGUID = objectGUID;
            NeuSpeichernText = "Soll die neue Gliederungskennzahl KER gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen der aktuellen Gliederungskennzahl KER gespeichert werden?";
            NeuFormText = "Gliederungskennzahl KER neu";
            BearbeitenFormText = "Gliederungskennzahl KER bearbeiten";
            LoeschenFrageText = "Gliederungskennzahl KER löschen?";
            LoeschenFrageTextMehrfach = "Markierte Gliederungskennzahlen KER löschen?";
            DisplayMember = "GKZNr";
            ValueMember = "Nr";

            // Deletion is refused with this message while any Jahresabschluss_Aufbau_Positionen
            // row has this Nr in its GKZNr column.
            Relations.Add(new cDatabaseRelation()
            {
                PrimaryFeld = "Nr",
                Fremdtabelle = "Jahresabschluss_Aufbau_Positionen",
                FremdtabelleFeld = "GKZNr",
                MeldungLoeschen = "Die Gliederungskennzahl kann nicht gelöscht werden, da Sie in den Aufbauten noch benötigt wird!"
            });
        }

        public override object ValidateObject()
        {
            // The name check comes first and needs no database access.
            if (string.IsNullOrEmpty(Bezeichnung))
                return enValidation.KeineBezeichnung;

            // The duplicate query runs only while Geladen is false.
            if (!Geladen)
            {
                using (cConnection conn = new cConnection(Provider, ConnectionString))
                {
                    conn.Open();
                    string sql = string.Empty;
                    // The Access query counts across the whole file. The SQL Server query adds the
                    // client.
                    if (Provider == cConnection.enProvider.Access)
                        sql = "SELECT COUNT(Nr) FROM " + Tabellenname + " WHERE GKZ_Auswertung_Typ=@AuswertungTyp AND GKZNr=@GKZNr";
                    else
                        sql = "SELECT COUNT(Nr) FROM " + Tabellenname + " WHERE GKZ_Auswertung_Typ=@AuswertungTyp AND GKZNr=@GKZNr AND Mandant=@Mandant";
                    using (cCommand cmd = new cCommand(sql, conn))
                    {
                        cmd.Parameters.Add(new cParameter("@AuswertungTyp", cGliederungskennzahlKER.GKZAuswertungTypKER));
                        cmd.Parameters.Add(new cParameter("@GKZNr", GKZNr));
                        if (Provider == cConnection.enProvider.SQLServer)
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        // A count above zero means the number is taken within type 3. For example,
                        // GKZNr 200 stored only as a GuV row (type 1) does not block a new KER row
                        // numbered 200.
                        if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
                            return enValidation.NummerBereitsVorhanden;
                    }
                }
            }
            return enValidation.OK;
        }

        /// <summary>
        /// No schema upgrades are defined; every version returns true.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }

        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            // Table and index share one transaction that is committed after both statements run.
            DbTransaction trans = conn.BeginTransaction();
            try
            {
                string sql = string.Empty;
                // Creates the full column set of the shared table, although this class maps only
                // some of the columns. On SQL Server, Mandant is NOT NULL.
                if (Provider == cConnection.enProvider.Access)
                    sql = "CREATE TABLE [Gliederungskennzahlen] ([Nr] Long PRIMARY KEY, [GKZNr] Long, [GKZ_Auswertung_Typ] Short, [Bezeichnung] VarChar(150), [Aktiva] Bit NOT NULL, [Passiva] Bit NOT NULL, [geaendert_am] DateTime, [geaendert_von] VarChar(35), [JABGKZ] VarChar(25),[EBilanzGKZ] VarChar(25))";
                else
                    sql = "CREATE TABLE [Gliederungskennzahlen] ([Nr] int PRIMARY KEY, [GKZNr] int, [GKZ_Auswertung_Typ] smallint, [Bezeichnung] nvarchar(150), [Aktiva] Bit, [Passiva] Bit, [geaendert_am] DateTime, [geaendert_von] nvarchar(35), [JABGKZ] nvarchar(25),[EBilanzGKZ] nvarchar(25), [Mandant] int NOT NULL)";
                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }
                // Uniqueness covers number and type together, so KER and GuV can reuse the same
                // GKZNr.
                if (Provider == cConnection.enProvider.Access)
                    sql = "CREATE UNIQUE INDEX [Index_GKZNr_Typ] ON [Gliederungskennzahlen] ([GKZNr], [GKZ_Auswertung_Typ]) WITH DISALLOW NULL";
                else
                    sql = "CREATE UNIQUE INDEX [Index_GKZNr_Typ] ON [Gliederungskennzahlen] ([GKZNr], [GKZ_Auswertung_Typ])";
                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }
                trans.Commit();
            }
            catch (Exception ex)
            {
                // Rolls back, then rethrows with the original exception kept as the inner
                // exception.
                trans.Rollback();
                throw new Exception(ex.Message, ex);
            }
        }

        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            // Unlike the GuV view, EBilanzGKZ is not selected.
            string sql = "SELECT Nr, GKZNr, GKZ_Auswertung_Typ, Bezeichnung, geaendert_am, geaendert_von FROM " + Tabellenname;
            // where is appended right after the table name, so a non-empty value must begin with "
            // WHERE". With where empty and Mandant 7 the filter becomes " WHERE
            // Gliederungskennzahlen.Mandant=7 AND GKZ_Auswertung_Typ=3".
            if (Provider == cConnection.enProvider.SQLServer)
            {
                if (string.IsNullOrEmpty(where))
                    where = " WHERE " + Tabellenname + ".Mandant=" + Mandant.ToString();
                else
                    where = where + " AND " + Tabellenname + ".Mandant=" + Mandant.ToString();
            }
            if (!string.IsNullOrEmpty(where))
                sql += where + " AND GKZ_Auswertung_Typ=" + cGliederungskennzahlKER.GKZAuswertungTypKER.ToString();
            else
                sql += " WHERE GKZ_Auswertung_Typ=" + cGliederungskennzahlKER.GKZAuswertungTypKER.ToString();

            // orderby is appended as given and must include " ORDER BY".
            if (!string.IsNullOrEmpty(orderby))
                sql += orderby;

            // Opens a separate connection for each call.
            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                using (cCommand cmd = new cCommand(sql, conn))
                {
                    using (cDataAdapter da = new cDataAdapter(cmd))
                    {
                        using (DataSet ds = new DataSet())
                        {
                            da.Fill(ds);
                            // Returns the one table the adapter filled.
                            return ds.Tables[0];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Callers must use the synchronous TableView.
        /// </summary>
        public override Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// With Nr 42 on Access this selects " WHERE Nr=42 AND GKZ_Auswertung_Typ=3", so a row of
        /// another type yields an empty table.
        /// </summary>
        public override DataTable RowView()
        {
            return TableView(" WHERE Nr=" + Nr.ToString(), string.Empty);
        }

        /// <summary>
        /// Possible results of ValidateObject, returned boxed as object.
        /// </summary>
        public enum enValidation
        {
            OK,
            KeineBezeichnung,
            NummerBereitsVorhanden
        }
    }
}
