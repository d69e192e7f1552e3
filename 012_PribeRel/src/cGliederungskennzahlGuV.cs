/*
 * Maps the rows of the Gliederungskennzahlen table that have type GuV (GKZ_Auswertung_Typ 1) onto
 * properties, using the IsFeld attributes. Dropdown and grid layout come from the Display
 * attributes. The constructor sets the table name, dialog texts, display and value members, and a
 * relation that blocks deletion while Jahresabschluss_Aufbau_Positionen still refers to the row.
 * ValidateObject checks the name and the uniqueness of the number. TableView and RowView read rows
 * filtered to the GuV type and, on SQL Server, to Mandant. DatenbanktabelleErstellen creates the
 * shared table and its unique index. The table also holds rows of other types, so both reads here
 * add the type filter.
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
    public class cGliederungskennzahlGuV : cDatabaseObject
    {
        private const string objectGUID = "{8DFC0B24-CD85-4CEF-88F1-8C73126848FF}";
        /// <summary>
        /// Type code stored in GKZ_Auswertung_Typ for GuV rows. It is used in the duplicate check
        /// and in every view query.
        /// </summary>
        public const int GKZAuswertungTypGuV = 1;

        /// <summary>
        /// Surrogate key, hidden in dropdown and grid. It is the ValueMember, and the delete
        /// relation follows it.
        /// </summary>
        [IsFeld(true), IsPrimaryKey(true), DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1), DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }
        /// <summary>
        /// Number shown to the user. It is the DisplayMember and the sort column, ascending. It
        /// must be unique within the GuV type, and on SQL Server within the client.
        /// </summary>
        [IsFeld(true), DisplayInDropdown(Columnname = "GKZNr", ColumnCaption = "Nummer", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending), DisplayInGrid(Columnname = "GKZNr", ColumnCaption = "Nummer", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        public int GKZNr { get; set; }
        /// <summary>
        /// Carries no display attributes. Queries filter on this column instead of showing it.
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
        /// TableView reads this column, but the grid column stays hidden.
        /// </summary>
        [IsFeld(true), DisplayInGrid(Columnname = "EBilanzGKZ", ColumnCaption = "GKZ EBilanz", Visible = false, VisibleIndex = -1)]
        public string EBilanzGKZ { get; set; }
        /// <summary>
        /// Mapped only for SQL Server. The Access table created below has no Mandant column.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        /// <summary>
        /// Every dialog text and the delete relation are fixed here, so they apply from
        /// construction on.
        /// </summary>
        public cGliederungskennzahlGuV(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;
            Tabellenname = "Gliederungskennzahlen";
            ObjectGUID = objectGUID;
            NeuSpeichernText = "Soll die neue Gliederungskennzahl GuV gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen der aktuellen Gliederungskennzahl GuV gespeichert werden?"; ;
            NeuFormText = "Gliederungskennzahl GuV neu";
            BearbeitenFormText = "Gliederungskennzahl GuV bearbeiten";
            LoeschenFrageText = "Gliederungskennzahl GuV löschen?";
            LoeschenFrageTextMehrfach = "Markierte Gliederungskennzahlen GuV löschen?";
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
            // A missing name is reported before any database access.
            if (string.IsNullOrEmpty(Bezeichnung))
                return enValidation.KeineBezeichnung;

            // The duplicate query runs only while Geladen is false.
            if (!Geladen)
            {
                using (cConnection conn = new cConnection(Provider, ConnectionString))
                {
                    conn.Open();
                    string sql = string.Empty;
                    // Access has no Mandant column, so its query counts across the whole file. The
                    // SQL Server query is limited to the client.
                    if (Provider == cConnection.enProvider.Access)
                        sql = "SELECT COUNT(Nr) FROM " + Tabellenname + " WHERE GKZ_Auswertung_Typ=@AuswertungTyp AND GKZNr=@GKZNr";
                    else
                        sql = "SELECT COUNT(Nr) FROM " + Tabellenname + " WHERE GKZ_Auswertung_Typ=@AuswertungTyp AND GKZNr=@GKZNr AND Mandant=@Mandant";
                    using (cCommand cmd = new cCommand(sql, conn))
                    {
                        cmd.Parameters.Add(new cParameter("@AuswertungTyp", cGliederungskennzahlGuV.GKZAuswertungTypGuV));
                        cmd.Parameters.Add(new cParameter("@GKZNr", GKZNr));
                        if (Provider == cConnection.enProvider.SQLServer)
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        // Any existing row with the same type and number blocks the save. For
                        // example, GKZNr 100 already stored with type 1 gives count 1 and
                        // NummerBereitsVorhanden, while the same number stored with type 3 is not
                        // counted.
                        if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
                            return enValidation.NummerBereitsVorhanden;
                    }
                }
            }
            return enValidation.OK;
        }

        /// <summary>
        /// No schema upgrades are defined, so every version reports success.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }

        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            // Table and index creation share one transaction, committed only after both statements
            // succeed.
            DbTransaction trans = conn.BeginTransaction();
            try
            {
                string sql = string.Empty;
                // Both variants also create columns this class does not map. The SQL Server
                // variant adds Mandant as NOT NULL.
                if (Provider == cConnection.enProvider.Access)
                    sql = "CREATE TABLE [Gliederungskennzahlen] ([Nr] Long PRIMARY KEY, [GKZNr] Long, [GKZ_Auswertung_Typ] Short, [Bezeichnung] VarChar(150), [Aktiva] Bit NOT NULL, [Passiva] Bit NOT NULL, [geaendert_am] DateTime, [geaendert_von] VarChar(35), [JABGKZ] VarChar(25),[EBilanzGKZ] VarChar(25))";
                else
                    sql = "CREATE TABLE [Gliederungskennzahlen] ([Nr] int PRIMARY KEY, [GKZNr] int, [GKZ_Auswertung_Typ] smallint, [Bezeichnung] nvarchar(150), [Aktiva] Bit, [Passiva] Bit, [geaendert_am] DateTime, [geaendert_von] nvarchar(35), [JABGKZ] nvarchar(25),[EBilanzGKZ] nvarchar(25), [Mandant] int NOT NULL)";
                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }
                // The unique index spans number and type. That lets the same GKZNr exist once per
                // type.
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
            string sql = "SELECT Nr, GKZNr, GKZ_Auswertung_Typ, Bezeichnung, geaendert_am, geaendert_von, EBilanzGKZ FROM " + Tabellenname;
            // where is appended directly after the table name, so a non-empty value must begin
            // with " WHERE". With where empty and Mandant 5 the filter becomes " WHERE
            // Gliederungskennzahlen.Mandant=5 AND GKZ_Auswertung_Typ=1".
            if (Provider == cConnection.enProvider.SQLServer)
            {
                if (string.IsNullOrEmpty(where))
                    where = " WHERE " + Tabellenname + ".Mandant=" + Mandant.ToString();
                else
                    where = where + " AND " + Tabellenname + ".Mandant=" + Mandant.ToString();
            }
            if (!string.IsNullOrEmpty(where))
                sql += where + " AND GKZ_Auswertung_Typ=" + cGliederungskennzahlGuV.GKZAuswertungTypGuV.ToString();
            else
                sql += " WHERE GKZ_Auswertung_Typ=" + cGliederungskennzahlGuV.GKZAuswertungTypGuV.ToString();

            // orderby is appended unchanged, so it must carry its own " ORDER BY".
            if (!string.IsNullOrEmpty(orderby))
                sql += orderby;

            // Each call opens and closes its own connection.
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
                            // Returns the single result table filled by the adapter.
                            return ds.Tables[0];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the synchronous TableView is available for this class.
        /// </summary>
        public override Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// With Nr 42 and Mandant 5 on SQL Server this selects " WHERE Nr=42 AND
        /// Gliederungskennzahlen.Mandant=5 AND GKZ_Auswertung_Typ=1".
        /// </summary>
        public override DataTable RowView()
        {
            return TableView(" WHERE Nr=" + Nr.ToString(), string.Empty);
        }

        /// <summary>
        /// Results of ValidateObject, returned boxed as object.
        /// </summary>
        public enum enValidation
        {
            OK,
            KeineBezeichnung,
            NummerBereitsVorhanden
        }
    }
}
