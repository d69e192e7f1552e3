/*
 * Maps one row of the Konten_Zusatz table, keyed by KontoNr, onto a set of properties and keeps
 * that table's schema in step with the provider. The constructor fixes the connection data and
 * table name that the other methods read back from the base class. DatenbanktabelleErstellen
 * creates the table with Access or non-Access column types, and UpdateDatabaseObject applies the
 * one schema step tied to version 2021. SaveToDB writes the current property values as an insert
 * or an update of the row for KontoNr. ValidateObject accepts every state.
 */
using QuavoLix;
using QuavoLix.Core;
using RalvaFen;
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace PribeRel
{
    /// <summary>
    /// Each instance stands for at most one account's extra settings; KontoNr must be set before
    /// SaveToDB, which looks the row up by it.
    /// </summary>
    public class cKonten_Zusatz : cDatabaseObject
    {
        private const string objectGUID = "{75C8F769-89E3-46DB-AD3B-BFDD2C8FBDAC}";


        /// <summary>
        /// Primary key of Konten_Zusatz, so it identifies the single row this object reads and
        /// writes; SaveToDB rejects 0.
        /// </summary>
        [IsFeld(true)]
        public int KontoNr { get; set; }
        [IsFeld(true)]
        public int? GegenKontoNrSoll { get; set; }
        [IsFeld(true)]
        public int? GegenKontoNrHaben { get; set; }
        /// <summary>
        /// Stored in a 5-character column in both schemas, as is the Haben counterpart below.
        /// </summary>
        [IsFeld(true)]
        public string GegenKontoSollBelegkreis { get; set; }
        [IsFeld(true)]
        public string GegenKontoHabenBelegkreis { get; set; }
        /// <summary>
        /// Stored in a NOT NULL Bit column, so it is written as true or false and never null.
        /// </summary>
        [IsFeld(true)]
        public bool GegenKontoImmerUeberschreiben { get; set; }
        /// <summary>
        /// A null value is written as DBNull, leaving the column empty.
        /// </summary>
        [IsFeld(true)]
        public int? KreditorNr { get; set; }
        [IsFeld(true)]
        public string KontoNrZahlungsverkehr { get; set; }
        [IsFeld(true)]
        public string ReferenzZahlungsempfaenger { get; set; }
        /// <summary>
        /// As with KreditorNr, a null value is written as DBNull.
        /// </summary>
        [IsFeld(true)]
        public DateTime? ReferenzUnterzeichnungsdatum { get; set; }
        /// <summary>
        /// Stored as LongText under Access and nVarchar(max) otherwise, so unlike the other text
        /// fields it has no short length limit.
        /// </summary>
        [IsFeld(true)]
        public string Erlaeuterung { get; set; }

        /// <summary>
        /// Sets the connection data and table name that UpdateDatabaseObject,
        /// DatenbanktabelleErstellen and SaveToDB use; the display and value members are left
        /// empty.
        /// </summary>
        public cKonten_Zusatz(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;
            Tabellenname = "Konten_Zusatz";
            ObjectGUID = objectGUID;
            DisplayMember = string.Empty;
            ValueMember = string.Empty;
        }

        public enum enValidation
        {
            OK
        }

        /// <summary>
        /// Always returns enValidation.OK, the enum's only value, so no property state is rejected
        /// here; the KontoNr check happens in SaveToDB.
        /// </summary>
        public override object ValidateObject()
        {
            return enValidation.OK;
        }

        /// <summary>
        /// Only version 2021 on Access changes anything, dropping LetzterEinzug. Checking for the
        /// column first keeps a second run at 2021 from failing on a missing column. Every other
        /// version or provider returns true with no change, and the statement runs inside the
        /// caller's transaction.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            if (version == 2021)
            {
                if (Provider == cConnection.enProvider.Access)
                {
                    if (cHelper.ColumnExist(Tabellenname, "LetzterEinzug", conn, trans))
                    {
                        using (cCommand add = new cCommand("ALTER TABLE " + Tabellenname + " DROP COLUMN LetzterEinzug", conn, trans))
                        {
                            add.ExecuteNonQuery();
                        }
                    }
                }
            }
            return true;
        }

        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            StringBuilder sql = new StringBuilder();

            if (Provider == cConnection.enProvider.Access)
            {
                // Access types: Long for integers, VarChar for short text and LongText for the
                // free text; KontoNr is the primary key, so a second row for the same account
                // cannot be inserted.
                sql.Append("CREATE TABLE [Konten_Zusatz] ([KontoNr] Long PRIMARY KEY, [GegenKontoNrSoll] Long, [GegenKontoNrHaben] Long, [GegenKontoSollBelegkreis] VarChar(5), [GegenKontoHabenBelegkreis] VarChar(5), [GegenKontoImmerUeberschreiben] Bit NOT NULL, [KreditorNr] Long, [KontoNrZahlungsverkehr] VarChar(50), [ReferenzZahlungsempfaenger] VarChar(50), [ReferenzUnterzeichnungsdatum] DateTime, [Erlaeuterung] LongText)");
            }
            else
            {
                // Same columns as the Access branch, with int and nVarChar types.
                sql.Append("CREATE TABLE [Konten_Zusatz] ([KontoNr] int PRIMARY KEY, [GegenKontoNrSoll] int, [GegenKontoNrHaben] int, [GegenKontoSollBelegkreis] nVarChar(5), [GegenKontoHabenBelegkreis] nVarChar(5), [GegenKontoImmerUeberschreiben] Bit NOT NULL, [KreditorNr] int, [KontoNrZahlungsverkehr] nVarChar(50), [ReferenzZahlungsempfaenger] nVarChar(50), [ReferenzUnterzeichnungsdatum] DateTime, [Erlaeuterung] nVarchar(max))");
            }

            // Runs on conn without a transaction, unlike the schema updates.
            using (cCommand cmd = new cCommand(sql.ToString(), conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
        {
            // KontoNr 0 counts as no account given and aborts before any database access.
            if (KontoNr == 0)
            {
                throw new Exception("Kein Konto angegeben beim Speichern von Daten in die Tabelle Konten_Zusatzfelder");
            }
            using (cCommand cmd = new cCommand("SELECT * FROM " + Tabellenname + " WHERE KontoNr=@KontoNr", conn))
            {
                // Only the SELECT command gets the transaction; when none is passed, it runs on
                // conn without one.
                if (transaction != null)
                {
                    cmd.Transaction = transaction;
                }
                cmd.Parameters.Add(new cParameter("@KontoNr", KontoNr, cParameter.enDataType.Number));
                using (cDataAdapter da = new cDataAdapter(cmd))
                using (cCommandBuilder cb = new cCommandBuilder(da))
                using (DataSet ds = new DataSet())
                {
                    da.Fill(ds);
                    DataRow r = null;
                    // The key lookup returns zero or one row: with none, a new detached row is
                    // filled and added later; otherwise the existing row is overwritten in place.
                    if (ds.Tables[0].Rows.Count == 0)
                    {
                        r = ds.Tables[0].NewRow();
                    }
                    else
                    {
                        r = ds.Tables[0].Rows[0];
                    }
                    r["KontoNr"] = KontoNr;
                    r["GegenKontoNrSoll"] = cHelper.VarToInt(GegenKontoNrSoll);
                    r["GegenKontoNrHaben"] = cHelper.VarToInt(GegenKontoNrHaben);
                    r["GegenKontoSollBelegkreis"] = GegenKontoSollBelegkreis;
                    r["GegenKontoHabenBelegkreis"] = GegenKontoHabenBelegkreis;
                    r["GegenKontoImmerUeberschreiben"] = GegenKontoImmerUeberschreiben;
                    if (KreditorNr.HasValue)
                    {
                        r["KreditorNr"] = KreditorNr;
                    }
                    else
                    {
                        r["KreditorNr"] = DBNull.Value;
                    }
                    r["KontoNrZahlungsverkehr"] = KontoNrZahlungsverkehr;
                    r["ReferenzZahlungsempfaenger"] = ReferenzZahlungsempfaenger;
                    if (ReferenzUnterzeichnungsdatum.HasValue)
                    {
                        r["ReferenzUnterzeichnungsdatum"] = ReferenzUnterzeichnungsdatum;
                    }
                    else
                    {
                        r["ReferenzUnterzeichnungsdatum"] = DBNull.Value;
                    }
                    r["Erlaeuterung"] = Erlaeuterung;
                    // NewRow does not attach the row, so the count is still 0 for a new account
                    // and the row must be added here for Update to insert it.
                    if (ds.Tables[0].Rows.Count == 0)
                        ds.Tables[0].Rows.Add(r);

                    // Sends an INSERT for an added row or an UPDATE for a modified one; cb,
                    // created on the adapter and kept in scope until here, follows the usual
                    // command-builder pattern of supplying those statements.
                    da.Update(ds);
                }
            }
            return true;
        }

    }
}
