/*
 * Stores a layout as a header row in Jahresabschluss_Aufbau plus its ordered positions in
 * Jahresabschluss_Aufbau_Positionen, held in memory in the Positionen list. LoadFromDB lets the
 * base load the header, then reads the positions joined with Gliederungskennzahlen and derives
 * display and flag fields for each. SaveToDB lets the base save the header, then, inside one
 * transaction, deletes every stored position of this Nr and reinserts the list. TableView builds
 * its own query listing layouts of the current Typ, limited to the Mandant on SQL Server. Nr must
 * hold the layout's number before positions are read or written, because both steps key on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;

using RalvaFen;

using QuavoLix;
using QuavoLix.Core;
using QuavoLix.UI.Grid;

namespace PribeRel
{
    public class cJahresabschluss_Aufbau : QuavoLix.Core.cDatabaseObject
    {
        private const string objectGUID = "{361D7188-EC47-4238-B224-E63CAD7E3D8B}";
        /// <summary>
        /// Values compared with Typ. TableView shows only layouts whose Typ equals the current
        /// object's Typ.
        /// </summary>
        public const int Aufbau_Typ_Bilanz = 2;
        public const int Aufbau_Typ_GuV = 1;
        public const int Aufbau_Typ_KER = 3;
        public const int Aufbau_Kostenhierarchie = 4;
        [QuavoLix.Core.IsPrimaryKeyAttribute(true), QuavoLix.Core.IsFeldAttribute(true), QuavoLix.Core.DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", PrimaryKeyField = true, Visible = false, VisibleIndex = -1), QuavoLix.Core.DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", PrimaryKeyField = true, Visible = false, VisibleIndex = -1)]
        public int Nr { get; set; }
        [QuavoLix.Core.IsFeldAttribute(true)]
        public int Typ { get; set; }
        [QuavoLix.Core.IsFeldAttribute(true), QuavoLix.Core.DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = QuavoLix.UI.Grid.cGridDisplayColumn.enSortOrder.Ascending), QuavoLix.Core.DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = QuavoLix.UI.Grid.cGridDisplayColumn.enSortOrder.Ascending)]
        public string Bezeichnung { get; set; }
        /// <summary>
        /// When true, DeleteFromDB throws before anything is deleted.
        /// </summary>
        [QuavoLix.Core.IsFeldAttribute(true)]
        public bool Unloeschbar { get; set; }
        [QuavoLix.Core.IsFeldAttribute(true), QuavoLix.Core.DisplayInGrid(Columnname = "geaendert_am", ColumnCaption = "Geändert am", Visible = true, VisibleIndex = 2, DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.DateTime), QuavoLix.Core.DataTypeAttribute(DataType = RalvaFen.cParameter.enDataType.Date)]
        public DateTime Geaendert_am { get; set; }
        [QuavoLix.Core.IsFeldAttribute(true), QuavoLix.Core.DisplayInGrid(Columnname = "geaendert_von", ColumnCaption = "Geändert von", Visible = true, VisibleIndex = 3)]
        public string Geaendert_von { get; set; }
        /// <summary>
        /// The column exists from creation on SQL Server. Access tables gain it only through
        /// UpdateDatabaseObject at version 2023.
        /// </summary>
        [QuavoLix.Core.IsFeldAttribute(true), QuavoLix.Core.DisplayInGrid(Columnname = "AutoNummerierung", ColumnCaption = "automatische Nummerierung", DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Boolean, Visible = false, VisibleIndex = -1)]
        public bool AutoNummerierung { get; set; }
        [QuavoLix.Core.IsFeldAttribute(true, QuavoLix.Core.IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }
        /// <summary>
        /// Not a column of the header table. It is kept in step with the position table only by
        /// LoadFromDB and SaveToDB, and ValidateObject rejects an empty list.
        /// </summary>
        [QuavoLix.Core.SerializeToJsonAttribute(true)]
        public List<cJahresabschluss_Aufbau_Position> Positionen { get; set; }

        /// <summary>
        /// Starts with an empty Positionen list, so ValidateObject and SaveToDB can iterate it
        /// before anything is loaded.
        /// </summary>
        public cJahresabschluss_Aufbau(string connectionstring, cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;
            this.Tabellenname = "Jahresabschluss_Aufbau";
            this.ObjectGUID = cJahresabschluss_Aufbau.objectGUID;
            this.NeuSpeichernText = "Soll der neue Aufbau gespeichert werden?";
            this.AenderungenSpeichernText = "Sollen die Änderungen des aktuellen Aufbaus gespeichert werden?";
            this.NeuFormText = "Aufbau neu";
            this.BearbeitenFormText = "Aufbau bearbeiten";
            this.LoeschenFrageText = "Aufbau löschen?";
            this.LoeschenFrageTextMehrfach = "Markierte Aufbau löschen?";
            this.DisplayMember = "Bezeichnung";
            this.ValueMember = "Nr";
            this.Positionen = new List<cJahresabschluss_Aufbau_Position>();
        }

        public enum enValidation
        {
            OK,
            KeineBezeichung,
            BezeichnungVorhanden,
            KeineZugeordnetenGliederungen
        }

        /// <summary>
        /// Returns the first failing check as an enValidation boxed as object: missing Bezeichnung,
        /// then a name already in the table, then an empty Positionen list.
        /// </summary>
        public override object ValidateObject()
        {
            if (string.IsNullOrEmpty(this.Bezeichnung))
                return cJahresabschluss_Aufbau.enValidation.KeineBezeichung;
            // The duplicate count runs on every call. For Access it covers the whole table;
            // otherwise it covers only rows of the same Mandant.
            using (cConnection connection = new cConnection(this.Provider, this.ConnectionString))
            {
                connection.Open();
                string sqlString = "";
                if (this.Provider == cConnection.enProvider.Access)
                    sqlString = "SELECT COUNT(Nr) FROM " + this.Tabellenname + " WHERE Bezeichnung=@Bezeichnung";
                else
                    sqlString = "SELECT COUNT(Nr) FROM " + this.Tabellenname + " WHERE Bezeichnung=@Bezeichnung AND Mandant=@Mandant";
                using (cCommand cms = new cCommand(sqlString, connection))
                {
                    cms.Parameters.Add(new cParameter("@Bezeichnung", (object)this.Bezeichnung));
                    if (this.Provider == cConnection.enProvider.SQLServer)
                        cms.Parameters.Add(new cParameter("@Mandant", (object)this.Mandant));
                    if (cHelper.VarToInt(cms.ExecuteScalar()) > 0)
                        return (object)cJahresabschluss_Aufbau.enValidation.BezeichnungVorhanden;
                }
            }
            return this.Positionen.Count != 0 ? (object)cJahresabschluss_Aufbau.enValidation.OK : (object)cJahresabschluss_Aufbau.enValidation.KeineZugeordnetenGliederungen;
        }

        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            // Applies only to Access at schema version 2023. The ColumnExist check keeps a
            // repeated run from adding the column twice. Other providers and versions return true
            // unchanged.
            if (this.Provider == cConnection.enProvider.Access && version == 2023 && !cHelper.ColumnExist(this.Tabellenname, "AutoNummerierung", conn, trans))
            {
                using (cCommand cmd = new cCommand("ALTER TABLE " + this.Tabellenname + " ADD COLUMN AutoNummerierung BIT", conn, trans))
                    cmd.ExecuteNonQuery();
            }
            return true;
        }

        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            // Both tables, and the Access index, are created in one transaction, so a failure
            // rolls back everything created so far. The error is then rethrown with the same
            // message and the original as inner exception.
            DbTransaction transaction = conn.BeginTransaction();
            try
            {
                string commandText = "";
                if (this.Provider == cConnection.enProvider.Access)
                    commandText = "CREATE TABLE [Jahresabschluss_Aufbau] ([Nr] Long PRIMARY KEY, [Typ] Short, [Bezeichnung] VarChar(100), [unloeschbar] Bit NOT NULL, [geaendert_am] DateTime, [geaendert_von] VarChar(35))";
                else
                    commandText = "CREATE TABLE [Jahresabschluss_Aufbau] ([Nr] int PRIMARY KEY, [Typ] smallint, [Bezeichnung] nvarchar(100), [unloeschbar] Bit NOT NULL, [AutoNummerierung] Bit, [geaendert_am] DateTime, [geaendert_von] nvarchar(35), [Mandant] int NOT NULL)";
                using (cCommand cmd = new cCommand(commandText, conn, transaction))
                    cmd.ExecuteNonQuery();
                if (this.Provider == cConnection.enProvider.Access)
                {
                    // On Access a unique index over Typ and Bezeichnung rejects a second layout
                    // with the same type and name, and disallows NULL in either column.
                    commandText = "CREATE UNIQUE INDEX [Index_Typ_Bezeichnung] ON [Jahresabschluss_Aufbau] ([Typ], [Bezeichnung]) WITH DISALLOW NULL";
                    using (cCommand cmd = new cCommand(commandText, conn, transaction))
                        cmd.ExecuteNonQuery();
                }
                // The positions table stores Nummerierung in its Bezeichnung column and the
                // Gliederungskennzahlen Nr in GKZNr. It has no key and no Mandant column.
                if (this.Provider == cConnection.enProvider.Access)
                    commandText = "CREATE TABLE [Jahresabschluss_Aufbau_Positionen] ([Aufbaunr] Long, [Position] Long, [Bezeichnung] VarChar(250), [GKZNr] Long, [Ebene] Short, [Formelbezeichnung] VarChar(150), [Formelinhalt] LongText, [immer_drucken] Bit NOT NULL, [neue_Seite] Bit NOT NULL, [Gliederung] Short, [b100_Prozent] Bit NOT NULL)";
                else
                    commandText = "CREATE TABLE [Jahresabschluss_Aufbau_Positionen] ([Aufbaunr] int, [Position] int, [Bezeichnung] nvarchar(250), [GKZNr] int, [Ebene] smallint, [Formelbezeichnung] nvarchar(150), [Formelinhalt] nvarchar(max), [immer_drucken] Bit NOT NULL, [neue_Seite] Bit NOT NULL, [Gliederung] smallint, [b100_Prozent] Bit NOT NULL)";
                using (cCommand cmd = new cCommand(commandText, conn, transaction))
                    cmd.ExecuteNonQuery();
                transaction.Commit();
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Opens its own connection from ConnectionString and disposes it when done; the conn
        /// argument is replaced and not used. Returns true when no exception occurs.
        /// </summary>
        public override bool LoadFromDB(cConnection conn, ListDictionary where)
        {
            using (conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();
                // The base loads the header first, and the position query then uses this.Nr.
                // Positionen is rebuilt from scratch, so earlier entries are dropped.
                base.LoadFromDB(conn, where);
                this.Positionen = new List<cJahresabschluss_Aufbau_Position>();
                // The LEFT JOIN keeps positions that have no matching Gliederungskennzahlen row;
                // their joined columns come back as NULL. Rows arrive ordered by Position.
                using (cCommand cmd = new cCommand("SELECT Jahresabschluss_Aufbau_Positionen.[Position], Jahresabschluss_Aufbau_Positionen.Bezeichnung AS Nummerierung, Jahresabschluss_Aufbau_Positionen.Ebene, Jahresabschluss_Aufbau_Positionen.Formelbezeichnung, Jahresabschluss_Aufbau_Positionen.immer_drucken, Jahresabschluss_Aufbau_Positionen.neue_Seite, Jahresabschluss_Aufbau_Positionen.Gliederung, Jahresabschluss_Aufbau_Positionen.b100_Prozent, Jahresabschluss_Aufbau_Positionen.Formelinhalt, Gliederungskennzahlen.GKZNr, Gliederungskennzahlen.Nr AS GliederungskennzahlNr, Gliederungskennzahlen.Bezeichnung AS GKZBezeichnung, Gliederungskennzahlen.Aktiva FROM Jahresabschluss_Aufbau_Positionen LEFT JOIN Gliederungskennzahlen ON Jahresabschluss_Aufbau_Positionen.GKZNr = Gliederungskennzahlen.Nr WHERE Aufbaunr=@AufbauNr ORDER BY [Position]", conn))
                {
                    cmd.Parameters.Add(new cParameter("@AufbauNr", (object)this.Nr));
                    DbDataReader dbDataReader = cmd.ExecuteReader();
                    while (dbDataReader.Read())
                    {
                        cJahresabschluss_Aufbau_Position jahresabschlussAufbauPosition = new cJahresabschluss_Aufbau_Position();
                        jahresabschlussAufbauPosition.Position = cHelper.VarToInt(dbDataReader["Position"]);
                        jahresabschlussAufbauPosition.Nummerierung = cHelper.VarToString(dbDataReader["Nummerierung"]);
                        jahresabschlussAufbauPosition.GKZNr = cHelper.VarToInt(dbDataReader["GKZNr"]);
                        jahresabschlussAufbauPosition.GliederungskennzahlNr = cHelper.VarToInt(dbDataReader["GliederungskennzahlNr"]);
                        // A non-zero GKZNr takes the key figure's name; otherwise the
                        // Formelbezeichnung is used. PadLeft to the text length plus Ebene*3
                        // prepends three spaces per level, for example "Umsatz" at Ebene 2 becomes
                        // six spaces followed by "Umsatz".
                        if (jahresabschlussAufbauPosition.GKZNr != 0)
                            jahresabschlussAufbauPosition.Gliederungskennzahl = cHelper.VarToString(dbDataReader["GKZBezeichnung"]).PadLeft(cHelper.VarToString(dbDataReader["GKZBezeichnung"]).Length + cHelper.VarToInt(dbDataReader["Ebene"]) * 3, ' ');
                        else
                            jahresabschlussAufbauPosition.Gliederungskennzahl = cHelper.VarToString(dbDataReader["Formelbezeichnung"]).PadLeft(cHelper.VarToString(dbDataReader["Formelbezeichnung"]).Length + cHelper.VarToInt(dbDataReader["Ebene"]) * 3, ' ');
                        jahresabschlussAufbauPosition.Ebene = cHelper.VarToInt(dbDataReader["Ebene"]);
                        jahresabschlussAufbauPosition.Formelbezeichnung = cHelper.VarToString(dbDataReader["Formelbezeichnung"]);
                        jahresabschlussAufbauPosition.Formelinhalt = cHelper.VarToString(dbDataReader["Formelinhalt"]);
                        jahresabschlussAufbauPosition.Immer_drucken = cHelper.VarToBool(dbDataReader["Immer_drucken"]);
                        jahresabschlussAufbauPosition.Neue_Seite = cHelper.VarToBool(dbDataReader["Neue_Seite"]);
                        jahresabschlussAufbauPosition.Gliederung = cHelper.VarToInt(dbDataReader["Gliederung"]);
                        jahresabschlussAufbauPosition.B100_Prozent = cHelper.VarToBool(dbDataReader["B100_Prozent"]);
                        if (jahresabschlussAufbauPosition.Gliederung == 2)
                            jahresabschlussAufbauPosition.Aktiva = true;
                        // Uses the same condition as the display-name branch above: no key figure
                        // means a formula row.
                        jahresabschlussAufbauPosition.Formel = cHelper.VarToInt(dbDataReader["GKZNr"]) == 0;
                        // Generated fresh on each load, so the value differs between two loads of
                        // the same position.
                        jahresabschlussAufbauPosition.InternalGUID = Guid.NewGuid().ToString();
                        this.Positionen.Add(jahresabschlussAufbauPosition);
                    }
                    dbDataReader.Close();
                }
            }
            return true;
        }

        public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
        {
            // Keeps Geladen as it was before the base save, and is passed to UpdateGridView after
            // the commit.
            bool flag = this.Geladen;
            bool isTransaction = false;
            // With no connection supplied, one is opened here and closed after a successful save;
            // isTransaction marks that case.
            if (conn == null)
            {
                conn = new cConnection(this.Provider, this.ConnectionString);
                conn.Open();
                isTransaction = true;
            }
            // The header is saved through the base before the transaction below begins, so that
            // transaction covers only the position rows.
            base.SaveToDB(conn, transaction, (object)null);
            // A new transaction is always started on conn, and the transaction argument is
            // replaced by it.
            using (transaction = conn.BeginTransaction())
            {
                try
                {
                    string cText = "";
                    // Access needs the DELETE * form. Deleting all stored positions for this Nr
                    // and then inserting the whole list makes the table mirror Positionen,
                    // removals included; an empty list leaves no positions.
                    if (this.Provider == cConnection.enProvider.Access)
                        cText = "DELETE * FROM Jahresabschluss_Aufbau_Positionen WHERE AufbauNr=@AufbauNr";
                    else
                        cText = "DELETE FROM Jahresabschluss_Aufbau_Positionen WHERE AufbauNr=@AufbauNr";
                    using (cCommand command = new cCommand(cText, conn, transaction))
                    {
                        command.Parameters.Add(new cParameter("@AufbauNr", (object)this.Nr));
                        command.ExecuteNonQuery();
                    }

                    // Rows are inserted in list order with their Position values as they are.
                    // Order on reload comes from the ORDER BY on Position, not from insert order.
                    foreach (cJahresabschluss_Aufbau_Position jahresabschlussAufbauPosition in this.Positionen)
                    {
                        using (cCommand cmd = new cCommand("INSERT INTO Jahresabschluss_Aufbau_Positionen (AufbauNr, [Position], Bezeichnung, GKZNr, Ebene, Formelbezeichnung, Formelinhalt, immer_drucken, neue_Seite, Gliederung, b100_Prozent) VALUES (@AufbauNr, @Pos, @Bezeichnung, @GKZNr, @Ebene, @Formelbezeichnung, @Formelinhalt, @immer_drucken, @neue_Seite, @Gliederung, @b100_Prozent)", conn, transaction))
                        {
                            cmd.Parameters.Add(new cParameter("@AufbauNr", (object)this.Nr));
                            cmd.Parameters.Add(new cParameter("@Pos", (object)jahresabschlussAufbauPosition.Position));
                            cmd.Parameters.Add(new cParameter("@Bezeichnung", (object)jahresabschlussAufbauPosition.Nummerierung));
                            // A GliederungskennzahlNr of 0 is stored as NULL, so on reload the
                            // LEFT JOIN finds no key figure for that position.
                            if (jahresabschlussAufbauPosition.GliederungskennzahlNr == 0)
                                cmd.Parameters.Add(new cParameter("@GKZNr", (object)DBNull.Value));
                            else
                                cmd.Parameters.Add(new cParameter("@GKZNr", (object)jahresabschlussAufbauPosition.GliederungskennzahlNr));
                            cmd.Parameters.Add(new cParameter("@Ebene", (object)jahresabschlussAufbauPosition.Ebene));
                            cmd.Parameters.Add(new cParameter("@Formelbezeichnung", (object)jahresabschlussAufbauPosition.Formelbezeichnung));
                            cmd.Parameters.Add(new cParameter("@Formelinhalt", (object)jahresabschlussAufbauPosition.Formelinhalt));
                            cmd.Parameters.Add(new cParameter("@Immer_drucken", (object)jahresabschlussAufbauPosition.Immer_drucken));
                            cmd.Parameters.Add(new cParameter("@Neue_Seite", (object)jahresabschlussAufbauPosition.Neue_Seite));
                            cmd.Parameters.Add(new cParameter("@Gliederung", (object)jahresabschlussAufbauPosition.Gliederung));
                            cmd.Parameters.Add(new cParameter("@b100_Prozent", (object)jahresabschlussAufbauPosition.B100_Prozent));
                            cmd.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                    // The grid is updated only after a successful commit.
                    if (gridview != null)
                        this.UpdateGridView(flag, gridview);
                }
                catch (Exception ex)
                {
                    // On failure the position changes are rolled back, and the error is rethrown
                    // with the original as inner exception.
                    transaction.Rollback();
                    throw new Exception(ex.Message, ex);
                }
            }
            if (isTransaction)
            {
                conn.Close();
                conn.Dispose();
            }
            return true;
        }

        public override bool DeleteFromDB(cConnection conn, DbTransaction transaction = null)
        {
            // A layout marked Unloeschbar cannot be removed; the exception is thrown before the
            // base delete runs.
            if (this.Unloeschbar)
                throw new Exception("Standardaufbauten können nicht gelöscht werden");
            return base.DeleteFromDB(conn, transaction);
        }

        /// <summary>
        /// Builds its own SELECT instead of using the base query. A non-empty where must start with
        /// WHERE, and orderby must include ORDER BY, because both are appended as raw text. Example
        /// on SQL Server with Mandant 5, Typ 2 and an empty where: the text ends in WHERE
        /// Jahresabschluss_Aufbau.Mandant=5 AND Typ=2.
        /// </summary>
        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            string cText = "SELECT Nr, Bezeichnung, AutoNummerierung, geaendert_am, geaendert_von FROM " + this.Tabellenname;
            if (this.Provider == cConnection.enProvider.SQLServer)
            {
                if (string.IsNullOrEmpty(where))
                    where = " WHERE " + this.Tabellenname + ".Mandant=" + this.Mandant.ToString();
                else
                    where = where + " AND " + this.Tabellenname + ".Mandant=" + this.Mandant.ToString();
            }
            if (string.IsNullOrEmpty(where))
                cText += " WHERE Typ=" + this.Typ.ToString();
            else
                cText = cText + where + " AND Typ=" + this.Typ.ToString();
            if (!string.IsNullOrEmpty(orderby))
                cText += orderby;
            using (cConnection connection = new cConnection(this.Provider, this.ConnectionString))
            {
                connection.Open();
                using (cCommand selectCommand = new cCommand(cText, connection))
                {
                    // Parameters referenced by where or orderby are added as given.
                    if (parameter != null)
                        selectCommand.Parameters.AddRange((IEnumerable<cParameter>)parameter);
                    using (cDataAdapter cmsDataAdapter = new cDataAdapter(selectCommand))
                    {
                        using (DataSet dataSet = new DataSet())
                        {
                            cmsDataAdapter.Fill(dataSet);
                            // Returns the first table that Fill produced.
                            return dataSet.Tables[0];
                        }
                    }
                }
            }
        }
    }
}
