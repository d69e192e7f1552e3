/*
 * Maintains the Laender table. The properties map to its columns, and the constructor sets the
 * table name, dialog texts, dropdown binding and a reference from Konten. ValidateObject rejects
 * an empty ISOCode or Bezeichnung. When Geladen is false it also runs a count query on a separate
 * connection to find a duplicate ISOCode. DatenbanktabelleErstellen creates the table and a unique
 * index in one transaction, and TableView appends the Mandant filter under SQL Server. Together
 * these treat ISOCode as unique per client there and table-wide under Access.
 */
using QuavoLix;
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using RalvaFen;
using System;
using System.Data.Common;


namespace PribeRel
{
    /// <summary>
    /// Country master data. Under SQL Server rows belong to a client (Mandant); under Access the
    /// table has no client column.
    /// </summary>
    public class cLand : cDatabaseObject
    {
        /// <summary>
        /// ValidateObject tests in this order and returns the first failure.
        /// </summary>
        public enum enValidation
        {
            OK = 0,
            KeinISOCode = 1,
            KeineBezeichnung = 2,
            ISOCodeVorhanden = 3
        }

        /// <summary>
        /// Key column, hidden in dropdown and grid; neither CREATE TABLE gives it an
        /// auto-increment, so a row needs its Nr already set when inserted.
        /// </summary>
        [IsFeld(true), IsPrimaryKey(true), DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, VisibleIndex = -1, PrimaryKeyField = true), DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, VisibleIndex = -1, PrimaryKeyField = true)]
        public int Nr { get; set; }

        [IsFeld(true), DisplayInDropdown(Columnname = "ISOCode", ColumnCaption = "ISOCode", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending), DisplayInGrid(Columnname = "ISOCode", ColumnCaption = "ISOCode", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        public string ISOCode { get; set; }

        [IsFeld(true), DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2), DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2)]
        public string Bezeichnung { get; set; }

        [IsFeld(true), DisplayInGrid(Columnname = "geaendert_am", ColumnCaption = "Geändert am", Visible = true, VisibleIndex = 3, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date), DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime Geaendert_am { get; set; }

        [IsFeld(true), DisplayInGrid(Columnname = "geaendert_von", ColumnCaption = "Geändert von", Visible = true, VisibleIndex = 4)]
        public string Geaendert_von { get; set; }

        /// <summary>
        /// Mapped only for SQL Server, where the column is NOT NULL and part of the unique index;
        /// the Access table has no such column.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        private const string objectGUID = "{500C50BC-C79A-473C-BE38-F4C652436616}";

        public cLand(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;
            Tabellenname = "Laender";
            ObjectGUID = objectGUID;

            NeuSpeichernText = "Soll das neue Land gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen des aktuellen Landes gespeichert werden?";
            NeuFormText = "Land neu";
            BearbeitenFormText = "Land bearbeiten";
            LoeschenFrageText = "Land löschen?";
            LoeschenFrageTextMehrfach = "Markierte Länder löschen?";

            // Dropdowns show the ISOCode and return Nr as the value.
            DisplayMember = "ISOCode";
            ValueMember = "Nr";

            // Declares that Konten.Umsatzsteuerland holds a Laender.Nr; the message is the text
            // for a delete refused because of such a reference.
            Relations.Add(new cDatabaseRelation
            {
                PrimaryFeld = "Nr",
                FremdtabelleFeld = "Umsatzsteuerland",
                Fremdtabelle = "Konten",
                MeldungLoeschen = "Das Land kann nicht gelöscht werden da es in den Konten verwendet wird!"
            });
        }

        public override object ValidateObject()
        {
            // Checks stop at the first failure: with ISOCode and Bezeichnung both empty the result
            // is KeinISOCode.
            if (string.IsNullOrEmpty(ISOCode))
                return enValidation.KeinISOCode;

            if (string.IsNullOrEmpty(Bezeichnung))
                return enValidation.KeineBezeichnung;

            // Test, ob im neuen Datensatz der ISOCode schon vorhanden ist
            if (this.Geladen == false)
            {
                // Opens its own connection from ConnectionString, so the count runs outside any
                // transaction the caller holds.
                using (cConnection conn = new cConnection(Provider, ConnectionString))
                {
                    conn.Open();

                    string strCmd = string.Empty;

                    // Access checks uniqueness across the whole table, SQL Server only within the
                    // client, matching the unique indexes created below.
                    if (Provider == cConnection.enProvider.Access)
                        strCmd = "SELECT COUNT(Nr) FROM " + Tabellenname + " WHERE ISOCode=@ISOCode";
                    else
                        strCmd = "SELECT COUNT(Nr) FROM " + Tabellenname + " WHERE ISOCode=@ISOCode AND Mandant=@Mandant";

                    using (cCommand cmd = new cCommand(strCmd, conn))
                    {
                        cmd.Parameters.Add(new cParameter("@ISOCode", ISOCode));

                        // Only SQL Server gets the client parameter; any other non-Access provider
                        // would run the client query without it.
                        if (Provider == cConnection.enProvider.SQLServer)
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));

                        // Example: ISOCode 'DE' for Mandant 1, while a 'DE' row exists only for
                        // Mandant 2. Under SQL Server the count is 0 and the result OK; under
                        // Access the count is 1 and the result ISOCodeVorhanden.
                        if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
                            return enValidation.ISOCodeVorhanden;
                    }
                }
            }

            // Loaded records skip the duplicate query, so an ISOCode changed on an existing row is
            // held unique only by the index from DatenbanktabelleErstellen.
            return enValidation.OK;
        }

        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }

        /// <summary>
        /// 'AT' and 'DE' are compared exactly and case-sensitively; such a record throws before the
        /// base delete runs, and any other ISOCode goes on to base.DeleteFromDB.
        /// </summary>
        public override bool DeleteFromDB(cConnection conn, DbTransaction transaction = null)
        {
            // ISOCode kann für Basisdatensätze nicht gelöscht werden
            if (ISOCode.Equals("AT") || ISOCode.Equals("DE"))
                throw new Exception("Land '" + ISOCode + "' kann nicht gelöscht werden da es sich um einen Basisdatensatz handelt!");

            return base.DeleteFromDB(conn, transaction);
        }

        /// <summary>
        /// Table and unique index are created in one transaction, which is committed only after
        /// both statements succeed.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            DbTransaction trans = conn.BeginTransaction();

            try
            {
                string strCmd = string.Empty;

                // Tabelle erstellen
                if (Provider == cConnection.enProvider.Access)
                {
                    strCmd = "CREATE TABLE [Laender] " +
                             "([Nr] Long PRIMARY KEY, " +
                             "[ISOCode] VarChar(2), " +
                             "[Bezeichnung] VarChar(50), " +
                             "[geaendert_am] DateTime, " +
                             "[geaendert_von] VarChar(35))";
                }
                else
                {
                    strCmd = "CREATE TABLE [Laender] " +
                             "([Nr] int PRIMARY KEY, " +
                             "[ISOCode] nvarchar(2), " +
                             "[Bezeichnung] nvarchar(50), " +
                             "[geaendert_am] DateTime, " +
                             "[geaendert_von] nvarchar(35), " +
                             "[Mandant] int NOT NULL)";
                }

                using (cCommand cmd = new cCommand(strCmd, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                // Indizes erstellen
                if (Provider == cConnection.enProvider.Access)
                    strCmd = "CREATE UNIQUE INDEX [Index_ISOCode] ON [Laender] ([ISOCode]) WITH DISALLOW NULL";
                else
                    strCmd = "CREATE UNIQUE INDEX [Index_ISOCode] ON [Laender] ([ISOCode], [Mandant])";
                // Under Access, WITH DISALLOW NULL also rejects a NULL ISOCode; under SQL Server
                // the pair (ISOCode, Mandant) is unique, so a code may appear once per client.
                using (cCommand cmd = new cCommand(strCmd, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                trans.Commit();
            }
            catch (Exception ex)
            {
                // On any failure the transaction is rolled back and a new Exception with the same
                // message is thrown, keeping the original as InnerException.
                trans.Rollback();
                throw new Exception(ex.Message, ex);
            }
        }

        public override System.Data.DataTable TableView(string where, string orderby, System.Collections.Generic.List<cParameter> parameter = null)
        {
            // Für MSSQL die Mandantennummer immer anhängen
            if (Provider == cConnection.enProvider.SQLServer)
            {
                // Mandantennummer mit anhängen
                if (string.IsNullOrEmpty(where))
                    where = " WHERE " + Tabellenname + ".Mandant=" + Mandant.ToString();
                else
                    where = where + " AND " + Tabellenname + ".Mandant=" + Mandant.ToString();
            }

            // Under Access, where and orderby reach the base unchanged.
            return base.TableView(where, orderby, parameter);
        }
    }
}
