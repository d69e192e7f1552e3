/*
 * Maps one row of the Konten_Zusatzfelder table, keyed by KontoNr, onto flag and code properties
 * and keeps its schema in step across versions. DatenbanktabelleErstellen builds the table for
 * Access or the other provider. UpdateDatabaseObject then adds or removes columns depending on the
 * version number it is called with. SaveToDB inserts or updates the row for KontoNr from the
 * property values. The created table has a VATAntrag column with no matching property, and the
 * SollKZStatistikAustria and HabenKZStatistikAustria columns likewise have no property and are
 * touched only by the schema steps.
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
    /// One instance holds the extra flags and codes of a single account; SaveToDB needs KontoNr
    /// set.
    /// </summary>
    public class cKonten_Zusatzfelder : cDatabaseObject
    {
        private const string objectGUID = "{29895A92-9F0C-4209-A22E-DD8195CF8146}";

        /// <summary>
        /// Primary key of the table; SaveToDB refuses 0.
        /// </summary>
        [IsFeld(true)]
        public int KontoNr { get; set; }
        /// <summary>
        /// Each bool property maps to a Bit NOT NULL column, so it is stored as true or false.
        /// </summary>
        [IsFeld(true)]
        public bool SoLei { get; set; }
        [IsFeld(true)]
        public bool Dreiecksgeschaeft { get; set; }
        /// <summary>
        /// The six GKZ code columns hold at most 10 characters each in both schemas.
        /// </summary>
        [IsFeld(true)]
        public string GKZ_Win1A_Analyse { get; set; }
        [IsFeld(true)]
        public string GKZ_Win1A_Analyse_Haben { get; set; }
        [IsFeld(true)]
        public string GKZ_CashTrends_Soll { get; set; }
        [IsFeld(true)]
        public string GKZ_CashTrends_Haben { get; set; }
        [IsFeld(true)]
        public string GKZ_Diagnose_Soll { get; set; }
        [IsFeld(true)]
        public string GKZ_Diagnose_Haben { get; set; }
        /// <summary>
        /// Limited to 255 characters in both schemas.
        /// </summary>
        [IsFeld(true)]
        public string Notizen { get; set; }
        [IsFeld(true)]
        public bool BestandskontoNullSaldoBilanz { get; set; }
        [IsFeld(true)]
        public bool MOSS { get; set; }
        [IsFeld(true)]
        public bool Auf_WEB_beruecksichtigen { get; set; }
        [IsFeld(true)]
        public bool KUVStAnlagevermoegen { get; set; }
        /// <summary>
        /// Two-character column.
        /// </summary>
        [IsFeld(true)]
        public string MOSS_Land { get; set; }
        /// <summary>
        /// Column holds at most 14 characters.
        /// </summary>
        [IsFeld(true)]
        public string MOSS_UID { get; set; }


        /// <summary>
        /// Stores the connection data and table name used by the schema methods and SaveToDB;
        /// display and value members stay empty.
        /// </summary>
        public cKonten_Zusatzfelder(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;
            Tabellenname = "Konten_Zusatzfelder";
            ObjectGUID = objectGUID;
            DisplayMember = string.Empty;
            ValueMember = string.Empty;
        }

        public enum enValidation
        {
            OK
        }

        /// <summary>
        /// Always returns enValidation.OK, its only value, so no state is rejected here.
        /// </summary>
        public override object ValidateObject()
        {
            return enValidation.OK;
        }

        /// <summary>
        /// Each block checks both the version number and whether the column is present, so running
        /// the same version twice changes nothing further.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            // Version 2010 applies to every provider and removes VATAntrag if present, including
            // the one DatenbanktabelleErstellen creates.
            if (version == 2010)
            {
                if (cHelper.ColumnExist(Tabellenname, "VATAntrag", conn, trans))
                {
                    using (cCommand add = new cCommand("ALTER TABLE " + Tabellenname + " DROP COLUMN VATAntrag", conn, trans))
                    {
                        add.ExecuteNonQuery();
                    }
                }
            }
            // && binds tighter than ||, so this reads as Access with version 2027, or Access with
            // version 23; no other provider enters the block.
            if (Provider == cConnection.enProvider.Access && version == 2027 || Provider == cConnection.enProvider.Access && version == 23)
            {
                if (!cHelper.ColumnExist(Tabellenname, "SollKZStatistikAustria", conn, trans))
                {
                    string sql = string.Empty;
                    // Inside this block Provider is always Access, so the ALTER form with COLUMN
                    // and VarChar(30) is the one that runs.
                    if (Provider == cConnection.enProvider.Access)
                    {
                        sql = "ALTER TABLE " + Tabellenname + " ADD COLUMN [SollKZStatistikAustria] VarChar(30)";
                    }
                    else
                    {
                        sql = "ALTER TABLE " + Tabellenname + " ADD [SollKZStatistikAustria] nvarchar(30)";
                    }
                    using (cCommand add = new cCommand(sql, conn, trans))
                    {
                        add.ExecuteNonQuery();
                    }
                }
                // Each column is checked and added on its own, so a table that already has one of
                // the two only gains the other.
                if (!cHelper.ColumnExist(Tabellenname, "HabenKZStatistikAustria", conn, trans))
                {
                    string sql = string.Empty;
                    if (Provider == cConnection.enProvider.Access)
                    {
                        sql = "ALTER TABLE " + Tabellenname + " ADD COLUMN [HabenKZStatistikAustria] VarChar(30)";
                    }
                    else
                    {
                        sql = "ALTER TABLE " + Tabellenname + " ADD [HabenKZStatistikAustria] nvarchar(30)";
                    }
                    using (cCommand add = new cCommand(sql, conn, trans))
                    {
                        add.ExecuteNonQuery();
                    }
                }
            }
            // Same precedence as above: Access with version 2036 or 36. This reverses the 2027/23
            // step by dropping both columns if they exist, so an Access database that ran both
            // steps ends without them.
            if (Provider == cConnection.enProvider.Access && version == 2036 || Provider == cConnection.enProvider.Access && version == 36)
            {
                if (cHelper.ColumnExist(Tabellenname, "SollKZStatistikAustria", conn, trans))
                {
                    using (cCommand add = new cCommand("ALTER TABLE " + Tabellenname + " DROP COLUMN [SollKZStatistikAustria]", conn, trans))
                    {
                        add.ExecuteNonQuery();
                    }
                }
                if (cHelper.ColumnExist(Tabellenname, "HabenKZStatistikAustria", conn, trans))
                {
                    using (cCommand add = new cCommand("ALTER TABLE " + Tabellenname + " DROP COLUMN [HabenKZStatistikAustria]", conn, trans))
                    {
                        add.ExecuteNonQuery();
                    }
                }
            }
            return true;
        }

        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            StringBuilder sql = new StringBuilder();

            // Access types are Long and VarChar; the other branch uses int and nVarChar with the
            // same lengths.
            if (Provider == cConnection.enProvider.Access)
            {
                sql.Append("CREATE TABLE [Konten_Zusatzfelder] ([KontoNr] Long PRIMARY KEY, [SoLei] Bit NOT NULL, [Dreiecksgeschaeft] Bit NOT NULL, ");
                sql.Append("[GKZ_Win1A_Analyse] VarChar(10), [GKZ_Win1A_Analyse_Haben] VarChar(10), [GKZ_CashTrends_Soll] VarChar(10), [GKZ_CashTrends_Haben] VarChar(10), ");
                sql.Append("[GKZ_Diagnose_Soll] VarChar(10), [GKZ_Diagnose_Haben] VarChar(10), [VATAntrag] Bit NOT NULL, ");
                sql.Append("[Notizen] VarChar(255), [BestandskontoNullSaldoBilanz] Bit NOT NULL, [MOSS] Bit NOT NULL, ");
                sql.Append("[Auf_WEB_beruecksichtigen] Bit NOT NULL, [KUVStAnlagevermoegen] Bit NOT NULL, [MOSS_Land] VarChar(2), [MOSS_UID] VarChar(14))");
            }
            else
            {
                sql.Append("CREATE TABLE [Konten_Zusatzfelder] ([KontoNr] int PRIMARY KEY, [SoLei] Bit NOT NULL, [Dreiecksgeschaeft] Bit NOT NULL, ");
                sql.Append("[GKZ_Win1A_Analyse] nVarChar(10), [GKZ_Win1A_Analyse_Haben] nVarChar(10), [GKZ_CashTrends_Soll] nVarChar(10), [GKZ_CashTrends_Haben] nVarChar(10), ");
                sql.Append("[GKZ_Diagnose_Soll] nVarChar(10), [GKZ_Diagnose_Haben] nVarChar(10), [VATAntrag] Bit NOT NULL, ");
                sql.Append("[Notizen] nVarChar(255), [BestandskontoNullSaldoBilanz] Bit NOT NULL, [MOSS] Bit NOT NULL, ");
                sql.Append("[Auf_WEB_beruecksichtigen] Bit NOT NULL, [KUVStAnlagevermoegen] Bit NOT NULL, [MOSS_Land] nVarChar(2), [MOSS_UID] nVarChar(14))");
            }

            // Runs on conn without a transaction.
            using (cCommand create = new cCommand(sql.ToString(), conn))
            {
                create.ExecuteNonQuery();
            }
        }


        public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
        {
            // KontoNr 0 counts as no account given and aborts before any query.
            if (KontoNr == 0)
            {
                throw new Exception("Kein Konto angegeben beim Speichern von Daten in die Tabelle Konten_Zusatzfelder");
            }
            using (cCommand cmd = new cCommand("SELECT * FROM " + Tabellenname + " WHERE KontoNr=@KontoNr", conn))
            {
                // Only the SELECT command takes the transaction; without one it runs on conn
                // directly.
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
                    // The key lookup returns zero or one row: none means a new detached row,
                    // otherwise the existing row is overwritten.
                    if (ds.Tables[0].Rows.Count == 0)
                    {
                        r = ds.Tables[0].NewRow();
                    }
                    else
                    {
                        r = ds.Tables[0].Rows[0];
                    }
                    // Every property is copied; VATAntrag and the two KZStatistikAustria columns
                    // are not assigned, so an existing row keeps whatever values they hold.
                    r["KontoNr"] = KontoNr;
                    r["SoLei"] = SoLei;
                    r["Dreiecksgeschaeft"] = Dreiecksgeschaeft;
                    r["GKZ_Win1A_Analyse"] = GKZ_Win1A_Analyse;
                    r["GKZ_Win1A_Analyse_Haben"] = GKZ_Win1A_Analyse_Haben;
                    r["GKZ_CashTrends_Soll"] = GKZ_CashTrends_Soll;
                    r["GKZ_CashTrends_Haben"] = GKZ_CashTrends_Haben;
                    r["GKZ_Diagnose_Soll"] = GKZ_Diagnose_Soll;
                    r["GKZ_Diagnose_Haben"] = GKZ_Diagnose_Haben;
                    r["Notizen"] = Notizen;
                    r["BestandskontoNullSaldoBilanz"] = BestandskontoNullSaldoBilanz;
                    r["MOSS"] = MOSS;
                    r["Auf_WEB_beruecksichtigen"] = Auf_WEB_beruecksichtigen;
                    r["KUVStAnlagevermoegen"] = KUVStAnlagevermoegen;
                    r["MOSS_Land"] = MOSS_Land;
                    r["MOSS_UID"] = MOSS_UID;
                    // NewRow does not attach the row, so the count is still 0 for a new account
                    // and the row is added here for Update to insert it.
                    if (ds.Tables[0].Rows.Count == 0)
                        ds.Tables[0].Rows.Add(r);

                    // Writes an INSERT for the added row or an UPDATE for the changed one, using
                    // cb, which is kept in scope until here.
                    da.Update(ds);
                }
            }
            return true;
        }
    }
}
