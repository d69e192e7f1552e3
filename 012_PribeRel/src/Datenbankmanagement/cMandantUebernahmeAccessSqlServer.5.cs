/*
 * Copies a client's bookings, booking templates and documents from an Access program database into
 * SQL Server, then builds account balances from the copied bookings. Account, currency and
 * payment-term numbers are translated through the tables tblDebitoren, tblKreditoren,
 * tblSachkonten, tblWaehrungen and tblZahlungsziele, looking up "Nr" to get "NrNeu", so those
 * tables must be filled first. buchungenAnlegen leaves the class field tblBuchungen holding each
 * booking's old and new numbers, and dokumenteAnlegen reads that field later, so bookings must be
 * copied before documents. kontenSaldenAktualisieren reads the bookings already written to SQL
 * Server, so it must run after buchungenAnlegen. Each step returns false on failure and passes the
 * reason back through errmessage.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using RalvaFen;
using PribeRel.Dokumentenverwaltung;

namespace PribeRel.Datenbankmanagement
{
    public sealed partial class cMandantUebernahmeAccessSqlServer
    {
        #region private methods
        /// <summary>
        /// Reads every Access booking, rewrites its foreign keys and booking number for the target
        /// client and fiscal year, and inserts all rows into SQL Server in one bulk copy. Returns
        /// true when there is nothing to copy, and false with errmessage set when any step throws.
        /// </summary>
        private bool buchungenAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            // Holds a readable name for the booking being processed, so the catch block can name
            // the row that failed; it stays empty if the failure happens before the loop.
            string laufendeBuchungsnummer = string.Empty;

            try
            {
                // Assigned to the class field, not a local, because dokumenteAnlegen later looks
                // up new booking numbers in this same table through its BuchungNrAlt and Nr
                // columns.
                tblBuchungen = new DataTable();
                using (cConnection conn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    conn.Open();
                    // The sort order is required by the numbering loop below: it starts a new
                    // number range whenever Belegdatum changes and advances only at SplitNr 1, so
                    // all rows of one date must be adjacent and the split rows of a booking must
                    // follow one another.
                    using (cCommand cmd = new cCommand("SELECT * FROM Buchungen ORDER BY Belegdatum, Nr, SplitNr", conn))
                    {
                        DbDataReader buchungenReader = cmd.ExecuteReader();
                        tblBuchungen.Load(buchungenReader);
                    }
                }
                // With no bookings, the method returns before the extra columns are added and
                // before SQL Server is opened.
                if (tblBuchungen.Rows.Count == 0)
                {
                    return true;
                }

                // Mandant and Wirtschaftsjahr are stamped on every row for the target.
                // BuchungNrAlt keeps the Access booking number, because Nr is overwritten with a
                // new number further down.
                tblBuchungen.Columns.Add(new DataColumn() { ColumnName = "Mandant", DataType = Type.GetType("System.Int32") });
                tblBuchungen.Columns.Add(new DataColumn() { ColumnName = "Wirtschaftsjahr", DataType = Type.GetType("System.Int32") });
                tblBuchungen.Columns.Add(new DataColumn() { ColumnName = "BuchungNrAlt", DataType = Type.GetType("System.Int32") });
                // Removes the Stapelbuchung column if the source has one, so the bulk copy does
                // not map it. The break is needed because removing a column while enumerating
                // Columns makes the foreach throw.
                foreach (DataColumn dcBuchungen in tblBuchungen.Columns)
                {
                    if (dcBuchungen.ColumnName.Equals("Stapelbuchung"))
                    {
                        tblBuchungen.Columns.Remove("Stapelbuchung");
                        break;
                    }
                }

                // This one SQL Server connection is used both for the MaxNr lookups in the loop
                // and for the bulk copy, and nothing is written until the loop ends. MaxNr
                // therefore only sees bookings already in SQL Server, and numbers inside this run
                // come from the in-memory counter.
                using (cConnection conn = new cConnection(cConnection.enProvider.SQLServer, SQLServerConnectionstring))
                {
                    conn.Open();

                    // The counter and the date of the previous row carry across iterations.
                    // laufendesBelegdatum starts as null, so the first row always counts as a date
                    // change.
                    int buchungsnr = 0;
                    DateTime? laufendesBelegdatum = null;
                    foreach (DataRow dr in tblBuchungen.Rows)
                    {
                        // Built from Belegkreis, Belegnummer and the short date, separated by a
                        // comma. It is used only to extend the error message.
                        laufendeBuchungsnummer = cHelper.VarToString(dr["Belegkreis"]) + cHelper.VarToString(dr["Belegnummer"]) + ", " + cHelper.VarToDate(dr["Belegdatum"]).ToShortDateString();
                        dr["Mandant"] = _mandantNrSQLServer;
                        dr["Wirtschaftsjahr"] = _wirtschaftsjahrNr;
                        // Must run before Nr is replaced at the end of the iteration; otherwise
                        // the old number that dokumenteAnlegen needs would be lost.
                        dr["BuchungNrAlt"] = cHelper.VarToInt(dr["Nr"]);

                        // A null Sollkonto is left as it is. Otherwise the Sachkontoart value
                        // chooses the mapping table. If no mapping row matches, Select(...)[0]
                        // throws, and the catch block reports it with the current booking's name.
                        if (cHelper.VartoIntNull(dr["Sollkonto"]) != null)
                        {
                            switch ((SMST_Win1AFiBu.EnumKONTO_SAKO_ART)cHelper.VarToInt(dr["Sollkonto_Sachkontoart"]))
                            {
                                case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto:
                                    dr["Sollkonto"] = cHelper.VarToInt(tblDebitoren.Select("Nr=" + cHelper.VarToInt(dr["Sollkonto"]))[0]["NrNeu"]);
                                    break;
                                case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto:
                                    // A creditor-type account that is not found in tblKreditoren
                                    // is translated through tblSachkonten instead.
                                    if (tblKreditoren.Select("Nr=" + cHelper.VarToInt(dr["Sollkonto"])).Length > 0)
                                    {
                                        dr["Sollkonto"] = cHelper.VarToInt(tblKreditoren.Select("Nr=" + cHelper.VarToInt(dr["Sollkonto"]))[0]["NrNeu"]);
                                    }
                                    else
                                    {
                                        dr["Sollkonto"] = cHelper.VarToInt(tblSachkonten.Select("Nr=" + cHelper.VarToInt(dr["Sollkonto"]))[0]["NrNeu"]);
                                    }
                                    break;
                                // Every other account type, including 0 when
                                // Sollkonto_Sachkontoart is null, is translated through the
                                // general-ledger mapping.
                                default:
                                    dr["Sollkonto"] = cHelper.VarToInt(tblSachkonten.Select("Nr=" + cHelper.VarToInt(dr["Sollkonto"]))[0]["NrNeu"]);
                                    break;
                            }
                        }

                        // For the four input and output tax target accounts, 0 means none, so only
                        // non-zero values are translated, and always through tblSachkonten.
                        if (cHelper.VarToInt(dr["SollVSt_verbuchen_auf_Konto"]) != 0)
                        {
                            dr["SollVSt_verbuchen_auf_Konto"] = cHelper.VarToInt(tblSachkonten.Select("Nr=" + cHelper.VarToInt(dr["SollVSt_verbuchen_auf_Konto"]))[0]["NrNeu"]);
                        }
                        if (cHelper.VarToInt(dr["SollUSt_verbuchen_auf_Konto"]) != 0)
                        {
                            dr["SollUSt_verbuchen_auf_Konto"] = cHelper.VarToInt(tblSachkonten.Select("Nr=" + cHelper.VarToInt(dr["SollUSt_verbuchen_auf_Konto"]))[0]["NrNeu"]);
                        }
                        if (cHelper.VarToInt(dr["HabenVSt_verbuchen_auf_Konto"]) != 0)
                        {
                            dr["HabenVSt_verbuchen_auf_Konto"] = cHelper.VarToInt(tblSachkonten.Select("Nr=" + cHelper.VarToInt(dr["HabenVSt_verbuchen_auf_Konto"]))[0]["NrNeu"]);
                        }
                        if (cHelper.VarToInt(dr["HabenUSt_verbuchen_auf_Konto"]) != 0)
                        {
                            dr["HabenUSt_verbuchen_auf_Konto"] = cHelper.VarToInt(tblSachkonten.Select("Nr=" + cHelper.VarToInt(dr["HabenUSt_verbuchen_auf_Konto"]))[0]["NrNeu"]);
                        }

                        // Same translation as for Sollkonto, including the fallback from creditor
                        // to general-ledger mapping.
                        if (cHelper.VartoIntNull(dr["Habenkonto"]) != null)
                        {
                            switch ((SMST_Win1AFiBu.EnumKONTO_SAKO_ART)cHelper.VarToInt(dr["Habenkonto_Sachkontoart"]))
                            {
                                case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto:
                                    dr["Habenkonto"] = cHelper.VarToInt(tblDebitoren.Select("Nr=" + cHelper.VarToInt(dr["Habenkonto"]))[0]["NrNeu"]);
                                    break;
                                case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto:
                                    if (tblKreditoren.Select("Nr=" + cHelper.VarToInt(dr["Habenkonto"])).Length > 0)
                                    {
                                        dr["Habenkonto"] = cHelper.VarToInt(tblKreditoren.Select("Nr=" + cHelper.VarToInt(dr["Habenkonto"]))[0]["NrNeu"]);
                                    }
                                    else
                                    {
                                        dr["Habenkonto"] = cHelper.VarToInt(tblSachkonten.Select("Nr=" + cHelper.VarToInt(dr["Habenkonto"]))[0]["NrNeu"]);
                                    }
                                    break;
                                default:
                                    dr["Habenkonto"] = cHelper.VarToInt(tblSachkonten.Select("Nr=" + cHelper.VarToInt(dr["Habenkonto"]))[0]["NrNeu"]);
                                    break;
                            }
                        }

                        // Currency and payment term are optional. They are translated only when
                        // set, and VartoIntNull keeps a missing NrNeu as null rather than 0.
                        if (cHelper.VartoIntNull(dr["FremdwaehrungsNr"]) != null)
                        {
                            dr["FremdwaehrungsNr"] = cHelper.VartoIntNull(tblWaehrungen.Select("Nr=" + cHelper.VarToInt(dr["FremdwaehrungsNr"]))[0]["NrNeu"]);
                        }
                        if (cHelper.VartoIntNull(dr["Zahlungszielnr"]) != null)
                        {
                            dr["Zahlungszielnr"] = cHelper.VartoIntNull(tblZahlungsziele.Select("Nr=" + cHelper.VarToInt(dr["Zahlungszielnr"]))[0]["NrNeu"]);
                        }

                        // Numbers are assigned per booking date. The first row of a new date takes
                        // the value of MaxNr for that date. Later rows with SplitNr 1 advance by
                        // one, and split rows share their head row's number. Example: if MaxNr
                        // returns 40, rows (SplitNr 1, 2, 1) on the same date get 40, 40, 41.
                        if (laufendesBelegdatum != cHelper.VarToDate(dr["Belegdatum"]))
                        {
                            laufendesBelegdatum = cHelper.VarToDate(dr["Belegdatum"]);
                            buchungsnr = PribeRel.Buchen.cBuchenHelper.MaxNr(false, conn, cHelper.VarToDate(dr["Belegdatum"]));
                        }
                        else if (cHelper.VarToInt(dr["SplitNr"]) == 1)
                        {
                            // Reached only for a later row of the same date that opens a new
                            // booking; rows with any other SplitNr keep the current number.
                            buchungsnr++;
                        }
                        // Overwrites the Access number, which is still kept in BuchungNrAlt.
                        dr["Nr"] = buchungsnr;
                    }
                    // The cast assumes the wrapper's underlying connection is a SqlConnection,
                    // which holds for the SQLServer provider opened above.
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)conn.Connection))
                    {
                        bulkCopy.DestinationTableName = "Buchungen";

                        // mapping table columns to db sturcture  Source -> Dest                                                                  
                        foreach (DataColumn dc in tblBuchungen.Columns)
                        {
                            // Every column is mapped by identical name except BuchungNrAlt, which
                            // stays only in memory for dokumenteAnlegen. Any other column name
                            // missing from the target Buchungen table makes WriteToServer throw,
                            // and the method returns false.
                            if (!dc.ColumnName.Equals("BuchungNrAlt"))
                            {
                                bulkCopy.ColumnMappings.Add(new SqlBulkCopyColumnMapping(dc.ColumnName, dc.ColumnName));
                            }
                        }

                        // finangly copy dataset to db
                        bulkCopy.WriteToServer(tblBuchungen);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // The message combines the step name, the exception text and the stack trace. The
                // name of the current booking is appended when the loop had already started.
                errmessage = "Buchungen anlegen: " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                if (!string.IsNullOrEmpty(laufendeBuchungsnummer))
                {
                    errmessage += Environment.NewLine + laufendeBuchungsnummer;
                }
                return false;
            }
        }
        /// <summary>
        /// Walks through every booking of the target client and fiscal year in SQL Server and adds
        /// its debit and credit amounts to the balance records of the accounts involved. Each
        /// account update is saved immediately. Returns false with errmessage set if anything
        /// throws.
        /// </summary>
        private bool kontenSaldenAktualisieren(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            try
            {
                using (cConnection conn = new cConnection(cConnection.enProvider.SQLServer, SQLServerConnectionstring))
                {
                    conn.Open();
                    // T_Buchungen holen
                    DataTable tblBuchungen = new DataTable();
                    // Reads from SQL Server rather than Access, so the account numbers are the
                    // translated ones written by buchungenAnlegen. This local tblBuchungen hides
                    // the class field of the same name.
                    using (cCommand cmdBuchungen = new cCommand("SELECT Belegkreis, Belegnummer, EBBuchung, Sollkonto, Sollbetrag, Sollbetrag_2, Habenkonto, Habenbetrag, Habenbetrag_2 FROM Buchungen WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr",conn))
                    {
                        cmdBuchungen.Parameters.Add(new cParameter("@Mandant", _mandantNrSQLServer));
                        cmdBuchungen.Parameters.Add(new cParameter("@Wirtschaftsjahr", _wirtschaftsjahrNr));
                        DbDataReader drBuchungen = cmdBuchungen.ExecuteReader();
                        tblBuchungen.Load(drBuchungen);
                        drBuchungen.Close();
                    }

                    // Each row updates at most two balances: the debit account with Sollbetrag and
                    // Sollbetrag_2, and the credit account with Habenbetrag and Habenbetrag_2. A
                    // side whose account is null is skipped.
                    foreach (DataRow dr in tblBuchungen.Rows)
                    {
                        progress.Report(new cMandantenUebernahmeProgress("Korrigiere Kontensalden für Buchung " + cHelper.VarToString(dr["Belegkreis"]) + cHelper.VarToString(dr["Belegnummer"]), cMandantenUebernahmeProgress.enProgressStep.Buchungen));
                        if (cHelper.VartoIntNull(dr["Sollkonto"]) != null)
                        {
                            // A fresh object is made for each booking side, so no values carry
                            // over from the previous account.
                            cKontensaldo Kontensaldo = new cKontensaldo(SQLServerConnectionstring, cConnection.enProvider.SQLServer);
                            ListDictionary lstloadsaldo = new ListDictionary();
                            lstloadsaldo.Add("KontoNr", cHelper.VarToInt(dr["Sollkonto"]));
                            // The balance is looked up by KontoNr alone. Geladen then tells
                            // whether a record was found.
                            Kontensaldo.LoadFromDB(conn, lstloadsaldo);
                            // When no balance exists yet, it is started from this booking's
                            // amounts and stamped with the target fiscal year.
                            if (!Kontensaldo.Geladen)
                            {
                                Kontensaldo.KontoNr = cHelper.VarToInt(dr["Sollkonto"]);
                                Kontensaldo.Wirtschaftsjahr = _wirtschaftsjahrNr;
                                // Bookings flagged EBBuchung go into the opening-balance fields
                                // (Anfangssoll); all others go into the running Soll fields.
                                if (cHelper.VarToBool(dr["EBBuchung"]))
                                {
                                    Kontensaldo.Anfangssoll = cHelper.VarToDbl(dr["Sollbetrag"]);
                                    Kontensaldo.Anfangssoll_2 = cHelper.VarToDbl(dr["Sollbetrag_2"]);
                                }
                                else
                                {
                                    Kontensaldo.Soll = cHelper.VarToDbl(dr["Sollbetrag"]);
                                    Kontensaldo.Soll_2 = cHelper.VarToDbl(dr["Sollbetrag_2"]);
                                }
                            }
                            else
                            {
                                // An existing balance is increased and rounded to two decimals
                                // after each addition, so errors do not build up over many
                                // bookings. Example: Soll 100.10 plus Sollbetrag 19.95 is stored
                                // as 120.05.
                                if (cHelper.VarToBool(dr["EBBuchung"]))
                                {
                                    Kontensaldo.Anfangssoll = cHelper.Round(Kontensaldo.Anfangssoll + cHelper.VarToDbl(dr["Sollbetrag"]), 2);
                                    Kontensaldo.Anfangssoll_2 = cHelper.Round(Kontensaldo.Anfangssoll_2 + cHelper.VarToDbl(dr["Sollbetrag_2"]), 2);
                                }
                                else
                                {
                                    Kontensaldo.Soll = cHelper.Round(Kontensaldo.Soll + cHelper.VarToDbl(dr["Sollbetrag"]), 2);
                                    Kontensaldo.Soll_2 = cHelper.Round(Kontensaldo.Soll_2 + cHelper.VarToDbl(dr["Sollbetrag_2"]), 2);
                                }
                            }
                            // Saving after every booking is required: the next booking on the same
                            // account reloads the record and must see this amount already
                            // included.
                            Kontensaldo.SaveToDB(conn, null, null);
                        }

                        // Mirrors the debit side, using the Anfangshaben and Haben fields and the
                        // credit amounts.
                        if (cHelper.VartoIntNull(dr["Habenkonto"]) != null)
                        {
                            cKontensaldo Kontensaldo = new cKontensaldo(SQLServerConnectionstring, cConnection.enProvider.SQLServer);
                            ListDictionary lstloadsaldo = new ListDictionary();
                            lstloadsaldo.Add("KontoNr", cHelper.VarToInt(dr["Habenkonto"]));
                            Kontensaldo.LoadFromDB(conn, lstloadsaldo);
                            if (!Kontensaldo.Geladen)
                            {
                                Kontensaldo.KontoNr = cHelper.VarToInt(dr["Habenkonto"]);
                                Kontensaldo.Wirtschaftsjahr = _wirtschaftsjahrNr;
                                if (cHelper.VarToBool(dr["EBBuchung"]))
                                {
                                    Kontensaldo.Anfangshaben = cHelper.VarToDbl(dr["Habenbetrag"]);
                                    Kontensaldo.Anfangshaben_2 = cHelper.VarToDbl(dr["Habenbetrag_2"]);
                                }
                                else
                                {
                                    Kontensaldo.Haben = cHelper.VarToDbl(dr["Habenbetrag"]);
                                    Kontensaldo.Haben_2 = cHelper.VarToDbl(dr["Habenbetrag_2"]);
                                }
                            }
                            else
                            {
                                if (cHelper.VarToBool(dr["EBBuchung"]))
                                {
                                    Kontensaldo.Anfangshaben = cHelper.Round(Kontensaldo.Anfangshaben + cHelper.VarToDbl(dr["Habenbetrag"]), 2);
                                    Kontensaldo.Anfangshaben_2 = cHelper.Round(Kontensaldo.Anfangshaben_2 + cHelper.VarToDbl(dr["Habenbetrag_2"]), 2);
                                }
                                else
                                {
                                    Kontensaldo.Haben = cHelper.Round(Kontensaldo.Haben + cHelper.VarToDbl(dr["Habenbetrag"]), 2);
                                    Kontensaldo.Haben_2 = cHelper.Round(Kontensaldo.Haben_2 + cHelper.VarToDbl(dr["Habenbetrag_2"]), 2);
                                }
                            }
                            Kontensaldo.SaveToDB(conn, null, null);
                        }
                    }
                }
                // Reached only when every booking side was loaded, updated and saved without an
                // exception.
                return true;
            }
            catch (Exception ex)
            {
                errmessage = "Kontensalden aktualisieren: " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }
        /// <summary>
        /// Copies each booking template from Access to SQL Server one by one, translating its
        /// account, currency and payment-term numbers and assigning it to the target client. A
        /// failure on one template is recorded in errmessage and the loop goes on. False is
        /// returned only when reading the template list itself throws.
        /// </summary>
        private bool buchungsschablonenAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            try
            {

                // --- Buchungsschablonen ---

                // T_Buchungsschablonen holen
                DataTable tblBuchungsschablonen = new DataTable();
                using (cConnection conn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    conn.Open();
                    // Only the key columns are read here. The full template is loaded for each row
                    // below, using these three values as lookup keys.
                    using (cCommand cmd = new cCommand("SELECT Nr, Kurzbez, SplitNr FROM Buchungsschablonen", conn))
                    {
                        DbDataReader dr = cmd.ExecuteReader();
                        tblBuchungsschablonen.Load(dr);
                        dr.Close();
                    }
                }
                // i counts processed rows and iAnz the total, for the progress text "record i of
                // iAnz".
                int i = 0;
                int iAnz = tblBuchungsschablonen.Rows.Count;

                foreach (DataRow row in tblBuchungsschablonen.Rows)
                {
                    // Wraps each template on its own, so a missing mapping row or a failed save
                    // skips only that template.
                    try
                    {
                        i++;
                        progress.Report(new cMandantenUebernahmeProgress("Übernehme Buchungsschablone Datensatz " + i.ToString() + " von " + iAnz.ToString(), cMandantenUebernahmeProgress.enProgressStep.Buchungen));
                        cBuchungsschablone oldSchablone = new cBuchungsschablone(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                        ListDictionary lstBuchung = new ListDictionary();
                        lstBuchung.Add("Nr", cHelper.VarToInt(row["Nr"]));
                        lstBuchung.Add("Kurzbez", cHelper.VarToString(row["Kurzbez"]));
                        lstBuchung.Add("SplitNr", cHelper.VarToInt(row["SplitNr"]));
                        // The template is loaded through the Access connection string passed to
                        // the constructor. No connection object is passed, so the object handles
                        // its own connection.
                        oldSchablone.LoadFromDB(null, lstBuchung);
                        // The same object is then pointed at SQL Server and the target client, so
                        // the SaveToDB call below writes to the new database.
                        oldSchablone.Provider = cConnection.enProvider.SQLServer;
                        oldSchablone.ConnectionString = SQLServerConnectionstring;
                        oldSchablone.Mandant = _mandantNrSQLServer;

                        if (oldSchablone.Sollkonto != null)
                        {
                            switch ((SMST_Win1AFiBu.EnumKONTO_SAKO_ART)cHelper.VarToInt(oldSchablone.Sollkonto_Sachkontoart))
                            {
                                case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto:
                                    oldSchablone.Sollkonto = cHelper.VarToInt(tblDebitoren.Select("Nr=" + cHelper.VarToInt(oldSchablone.Sollkonto))[0]["NrNeu"]);
                                    break;
                                // Unlike buchungenAnlegen, a creditor-type account here has no
                                // fallback to the general-ledger mapping. A missing creditor
                                // mapping throws and skips the template.
                                case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto:
                                    oldSchablone.Sollkonto = cHelper.VarToInt(tblKreditoren.Select("Nr=" + cHelper.VarToInt(oldSchablone.Sollkonto))[0]["NrNeu"]);
                                    break;
                                default:
                                    oldSchablone.Sollkonto = cHelper.VarToInt(tblSachkonten.Select("Nr=" + cHelper.VarToInt(oldSchablone.Sollkonto))[0]["NrNeu"]);
                                    break;
                            }
                        }
                        // As with bookings, 0 means no tax target account. Only non-zero values
                        // are translated, through tblSachkonten.
                        if (cHelper.VarToInt(oldSchablone.SollVSt_verbuchen_auf_Konto) != 0)
                        {
                            oldSchablone.SollVSt_verbuchen_auf_Konto = cHelper.VarToInt(tblSachkonten.Select("Nr=" + cHelper.VarToInt(oldSchablone.SollVSt_verbuchen_auf_Konto))[0]["NrNeu"]);
                        }
                        if (cHelper.VarToInt(oldSchablone.SollUSt_verbuchen_auf_Konto) != 0)
                        {
                            oldSchablone.SollUSt_verbuchen_auf_Konto = cHelper.VarToInt(tblSachkonten.Select("Nr=" + cHelper.VarToInt(oldSchablone.SollUSt_verbuchen_auf_Konto))[0]["NrNeu"]);
                        }
                        if (cHelper.VarToInt(oldSchablone.HabenVSt_verbuchen_auf_Konto) != 0)
                        {
                            oldSchablone.HabenVSt_verbuchen_auf_Konto = cHelper.VarToInt(tblSachkonten.Select("Nr=" + cHelper.VarToInt(oldSchablone.HabenVSt_verbuchen_auf_Konto))[0]["NrNeu"]);
                        }
                        if (cHelper.VarToInt(oldSchablone.HabenUSt_verbuchen_auf_Konto) != 0)
                        {
                            oldSchablone.HabenUSt_verbuchen_auf_Konto = cHelper.VarToInt(tblSachkonten.Select("Nr=" + cHelper.VarToInt(oldSchablone.HabenUSt_verbuchen_auf_Konto))[0]["NrNeu"]);
                        }

                        if (oldSchablone.Habenkonto != null)
                        {
                            switch ((SMST_Win1AFiBu.EnumKONTO_SAKO_ART)cHelper.VarToInt(oldSchablone.Habenkonto_Sachkontoart))
                            {
                                case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto:
                                    oldSchablone.Habenkonto = cHelper.VarToInt(tblDebitoren.Select("Nr=" + cHelper.VarToInt(oldSchablone.Habenkonto))[0]["NrNeu"]);
                                    break;
                                case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto:
                                    oldSchablone.Habenkonto = cHelper.VarToInt(tblKreditoren.Select("Nr=" + cHelper.VarToInt(oldSchablone.Habenkonto))[0]["NrNeu"]);
                                    break;
                                default:
                                    oldSchablone.Habenkonto = cHelper.VarToInt(tblSachkonten.Select("Nr=" + cHelper.VarToInt(oldSchablone.Habenkonto))[0]["NrNeu"]);
                                    break;
                            }
                        }
                        // 0 here means no currency, so only other values are translated through
                        // tblWaehrungen.
                        if (oldSchablone.FremdwaehrungsNr != 0)
                        {
                            oldSchablone.FremdwaehrungsNr = cHelper.VarToInt(tblWaehrungen.Select("Nr=" + cHelper.VarToInt(oldSchablone.FremdwaehrungsNr))[0]["NrNeu"]);
                        }
                        if (cHelper.VarToInt(oldSchablone.Zahlungszielnr) != 0)
                        {
                            // Stored as a nullable value, so a missing NrNeu becomes null instead
                            // of 0.
                            oldSchablone.Zahlungszielnr = cHelper.VartoIntNull(tblZahlungsziele.Select("Nr=" + cHelper.VarToInt(oldSchablone.Zahlungszielnr))[0]["NrNeu"]);
                        }
                        // Geladen shows whether LoadFromDB found a record. It is cleared after the
                        // Access load, so the object no longer counts as loaded when it is saved
                        // to SQL Server.
                        oldSchablone.Geladen = false;
                        // No connection or transaction is passed, so the save uses the SQL Server
                        // connection string set above.
                        oldSchablone.SaveToDB(null, null, null);
                    }
                    catch (Exception ex1)
                    {
                        // Each failure overwrites errmessage, so only the last failed template is
                        // reported. The method still returns true afterwards.
                        errmessage = "Buchungsschablonen anlegen: " + ex1.Message + Environment.NewLine + ex1.StackTrace.ToString();
                    }
                }

                // Returned even if individual templates failed; callers can tell only by checking
                // errmessage.
                return true;
            }
            catch (Exception ex)
            {
                errmessage = "Buchungsschablonen anlegen: " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }
        /// <summary>
        /// Copies the document records from Access to SQL Server under the target client and moves
        /// their files as Dokumentstorage requires. With 0, files are copied into
        /// Dokumentenverzeichnis. With 1, file contents are written into DokumentBlob after the
        /// rows are inserted. Booking references are changed to the new numbers in the class field
        /// tblBuchungen, so buchungenAnlegen must have run on this instance first.
        /// </summary>
        private bool dokumenteAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            
            // With Dokumentstorage 0 and no target directory, nothing is done: neither files nor
            // document rows are copied.
            if (Dokumentstorage == 0 && string.IsNullOrEmpty(Dokumentenverzeichnis))
            {
                return true;
            }

            try
            {
                DataTable tblDokumente = new DataTable();
                // Every column of the Access table is loaded, and all of them are bulk-copied
                // below under the same names.
                using (cConnection conn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    conn.Open();
                    using (cCommand cmd = new cCommand("SELECT * FROM Dokumente",conn))
                    {
                        DbDataReader dr = cmd.ExecuteReader();
                        tblDokumente.Load(dr);
                        dr.Close();
                    }
                }
                // The only column added; it is filled with the target client number for every row.
                tblDokumente.Columns.Add(new DataColumn() { ColumnName = "Mandant", DataType = Type.GetType("System.Int32") });
                foreach (DataRow dr in tblDokumente.Rows)
                {
                    progress.Report(new cMandantenUebernahmeProgress("Erstelle Dokument " + cHelper.VarToString(dr["Titel"]), cMandantenUebernahmeProgress.enProgressStep.Dokumente));
                    // wenn Dokumentenordner dann Dokument kopieren
                    if (Dokumentstorage == 0)
                    {
                        // Source files are looked for in the folder named by
                        // _dokumentenpfadGUIDAccess, next to the Access database file. Documents
                        // whose file is missing are skipped without an error.
                        FileInfo fiDB = new FileInfo(AccessProgrammdatenbankPfad);
                        string sSourceDokument = Path.Combine(new string[] { fiDB.Directory.FullName, _dokumentenpfadGUIDAccess, cHelper.VarToString(dr["Dateiname"]) });
                        if (System.IO.File.Exists(sSourceDokument))
                        {
                            string sDestDokument = Path.Combine(new string[] { Dokumentenverzeichnis, cHelper.VarToString(dr["Dateiname"]) });
                            // File.Copy without the overwrite flag throws if the target file
                            // already exists, which ends the whole method with false.
                            System.IO.File.Copy(sSourceDokument, sDestDokument);
                        }
                    }

                    // neue Buchungsnummer ermitteln
                    DataRow[] drBuchung;
                    // Finds the copied booking by its old Access number together with its booking
                    // date, because new numbers are only unique per date. The date is written as a
                    // #-delimited literal for the DataTable filter expression.
                    drBuchung = tblBuchungen.Select(
                        "BuchungNrAlt=" + cHelper.VarToInt(dr["BuchungsNr"])
                        + " AND Belegdatum=#" + string.Format("{0:MM/dd/yyyy}", cHelper.VarToDate(dr["Belegdatum"])) + "#");
                    // When no booking matches, BuchungsNr keeps its Access value.
                    if (drBuchung.Length > 0)
                    {
                        dr["BuchungsNr"] = cHelper.VarToInt(drBuchung[0]["Nr"]);
                    }
                    dr["Mandant"] = _mandantNrSQLServer;
                }

                // --- die Daten schreiben ---
                using (cConnection conn = new cConnection(cConnection.enProvider.SQLServer, SQLServerConnectionstring))
                {
                    // A separate SQL Server connection is opened for the bulk insert and, with
                    // Dokumentstorage 1, for the blob updates that follow.
                    conn.Open();
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)conn.Connection))
                    {
                        bulkCopy.DestinationTableName = "Dokumente";
                        // mapping table columns to db sturcture  Source -> Dest                                                                  
                        foreach (DataColumn dc in tblDokumente.Columns)
                        {
                            // All columns, including Mandant, are mapped by identical name, so the
                            // target Dokumente table must have a column for each.
                            bulkCopy.ColumnMappings.Add(new SqlBulkCopyColumnMapping(dc.ColumnName, dc.ColumnName));
                        }

                        // finangly copy dataset to db
                        bulkCopy.WriteToServer(tblDokumente);
                    }


                    // jetzt noch die Dokumente speichern
                    if (Dokumentstorage == 1)
                    {
                        // Runs only after the bulk insert, because each row's SQL Server Nr is
                        // read back from the table to know which record receives the file
                        // contents.
                        foreach (DataRow dr in tblDokumente.Rows)
                        {
                            progress.Report(new cMandantenUebernahmeProgress("Übernehme Dokument " + cHelper.VarToString(dr["Titel"]), cMandantenUebernahmeProgress.enProgressStep.Dokumente));
                            int dokumentNr = 0;
                            // Looks up the SQL Server Nr by file name alone. ExecuteScalar returns
                            // the first matching row, and VarToInt turns a missing row into 0.
                            using (cCommand cmdDokuNr = new cCommand("SELECT Nr FROM Dokumente WHERE Dateiname=@Dateiname",conn))
                            {
                                cmdDokuNr.Parameters.Add(new cParameter("@Dateiname", cHelper.VarToString(dr["Dateiname"])));
                                dokumentNr = cHelper.VarToInt(cmdDokuNr.ExecuteScalar());
                            }

                            FileInfo fiDB = new FileInfo(AccessProgrammdatenbankPfad);
                            string sSourceDokument = Path.Combine(new string[] { fiDB.Directory.FullName, _dokumentenpfadGUIDAccess, cHelper.VarToString(dr["Dateiname"]) });

                            // Documents with no source file or no matching SQL Server record keep
                            // an empty blob and get no history entry.
                            if (System.IO.File.Exists(sSourceDokument) && dokumentNr != 0)
                            {
                                byte[] byteDokument;
                                // The whole file is buffered in memory, and its length is used as
                                // the parameter size of the Binary blob.
                                using (var memStream = new MemoryStream())
                                {
                                    // read file to MemoryStream
                                    using (var fileStream = new FileStream(sSourceDokument, FileMode.Open, FileAccess.Read))
                                    {
                                        fileStream.CopyTo(memStream);
                                    }
                                    // convert to byte array
                                    byteDokument = memStream.ToArray();
                                }

                                // Writes the file contents into the record found above by its Nr.
                                using (cCommand cmd = new cCommand("UPDATE Dokumente SET DokumentBlob=@Blob WHERE Nr=@Nr",conn))
                                {
                                    cmd.Parameters.Add(new cParameter("@Nr",dokumentNr));
                                    cmd.Parameters.Add(new cParameter("@Blob",byteDokument, cParameter.enDataType.Binary,byteDokument.Length));
                                    cmd.ExecuteNonQuery();
                                }

                                // Protokollieren
                                new cDokumentenZugriffHistorie(conn.Connection.ConnectionString, conn.Provider)
                                {
                                    // After the blob is stored, a history entry of type
                                    // "übernommen" is saved, with the current time and
                                    // Systembenutzerbezeichnung, through the same connection
                                    // string and provider.
                                    ZugriffAm = DateTime.Now,
                                    ZugriffVon = Systembenutzerbezeichnung,
                                    ZugriffTyp = "übernommen",
                                    DokumentNr = dokumentNr,
                                    Mandant = mandant.Nr
                                }.SaveToDB(null, null, null);
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure here, including a file-copy conflict or a failed bulk insert, ends
                // the step with false; rows or files already copied are left as they are.
                errmessage = "Dokumente anlegen: " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }
        #endregion

    }
}
