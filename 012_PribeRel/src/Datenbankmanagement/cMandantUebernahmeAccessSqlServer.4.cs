/*
 * Copies one mandant's manual accounts, debtor and creditor open items (with their tax rates and
 * history) and dunning notices with their dunning-run rows from an Access program database into
 * SQL Server. Each step first reads the source rows from Access. It then loads each record through
 * its business object using the Access provider, points that object at SQL Server, and rewrites
 * its foreign keys through lookup tables whose NrNeu column maps an old number to the number used
 * in SQL Server. Those lookup tables (tblDebitoren, tblWaehrungen, tblSachkonten, tblBuchungen and
 * others) must already be filled when these methods run. debitorenOPAnlegen fills NrNeu in
 * tblDebitorenOP, which mahnungenAnlegen reads, so it has to run first. Every method catches any
 * exception and returns false with errmessage set, but rows already written to SQL Server before
 * the failure stay there.
 */
using QuavoLix;
using System;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using RalvaFen;
using System.Net.Http;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Collections.Specialized;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PribeRel.Datenbankmanagement
{
    public sealed partial class cMandantUebernahmeAccessSqlServer
    {
        /// <summary>
        /// Reads every row of the Access table manuelle_Konten, since the query has no filter, and
        /// inserts each one into SQL Server. Kontonummer and Bezeichnung are passed through
        /// cHelper.VarToString, while Mandant and Wirtschaftsjahr are always replaced by the target
        /// values _mandantNrSQLServer and _wirtschaftsjahrNr. The inserts run without a
        /// transaction, so a failure on row n leaves rows 1 to n-1 in the target.
        /// </summary>
        private bool manuelleKontenAnlegen(ref string errmessage)
        {
            DataTable tblManuelleKonten = new DataTable();
            try
            {

                // The whole source table is loaded into memory and its connection disposed before
                // the SQL Server connection opens, so the two connections are never open at the
                // same time.
                using (cConnection cn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    cn.Open();
                    using (cCommand cmd = new cCommand("SELECT * FROM manuelle_Konten", cn))
                    {
                        System.Data.Common.DbDataReader dr = cmd.ExecuteReader();
                        tblManuelleKonten.Load(dr);
                        dr.Close();
                    }

                }

                using (cConnection cn = new cConnection(cConnection.enProvider.SQLServer, SQLServerConnectionstring))
                {
                    cn.Open();
                    foreach (DataRow dr in tblManuelleKonten.Rows)
                    {
                        // A new parameterised command is built for each row, and all of them reuse
                        // the one open SQL Server connection.
                        using (cCommand cmd = new cCommand("INSERT INTO manuelle_Konten (Kontonummer, Bezeichnung, Mandant, Wirtschaftsjahr) VALUES (@Kontonummer, @Bezeichnung, @Mandant, @Wirtschaftsjahr)", cn))
                        {
                            cmd.Parameters.Add(new cParameter("@Kontonummer", cHelper.VarToString(dr["Kontonummer"])));
                            cmd.Parameters.Add(new cParameter("@Bezeichnung", cHelper.VarToString(dr["Bezeichnung"])));
                            cmd.Parameters.Add(new cParameter("@Mandant", _mandantNrSQLServer));
                            cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", _wirtschaftsjahrNr));
                            cmd.ExecuteNonQuery();
                        }
                    }

                }
                return true;

            }
            catch (Exception ex)
            {
                // The step name is prefixed and the stack trace appended. The exception is not
                // rethrown, so the caller learns of the failure only from the false return value
                // and errmessage.
                errmessage = "Manuelle Konten anlegen: " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }

        }

        /// <summary>
        /// Migrates every debtor open item. Each item is loaded in full from Access by its Nr, and
        /// its account, currency, payment term, batch and, for EAR mandants, EAR Sachkonto are
        /// remapped. Its tax rates are also remapped before it is saved to SQL Server. Its history
        /// is then rewritten under the new item number. The first unresolvable required reference
        /// throws and ends the whole step.
        /// </summary>
        private bool debitorenOPAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            try
            {

                // tblDebitorenOP is stored in the shared field rather than a local because
                // mahnungenAnlegen later maps old open-item numbers to new ones through it. Only
                // the key and two columns are read here; the full record comes from
                // cDebitoren_OP.LoadFromDB.
                tblDebitorenOP = new System.Data.DataTable();
                using (cConnection cn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    cn.Open();
                    using (cCommand cmd = new cCommand("SELECT Nr, Ausstand, Belegdatum FROM Debitoren_OP", cn))
                    {
                        System.Data.Common.DbDataReader dr = cmd.ExecuteReader();
                        tblDebitorenOP.Load(dr);
                        dr.Close();
                    }

                }
                // Adds an Int32 column NrNeu that stays DBNull until the item is saved, when it
                // receives the SQL Server number.
                DataColumn dc = new DataColumn();
                dc.ColumnName = "NrNeu";
                dc.DataType = Type.GetType("System.Int32");
                tblDebitorenOP.Columns.Add(dc);

                // The counter starts at 1 and is increased only at the end of the loop body, so
                // the report sent before the first item is processed reads "1 von N".
                int progresscounter = 1;
                int maxvalue = tblDebitorenOP.Rows.Count;
                foreach (DataRow dr in tblDebitorenOP.Rows)
                {
                    progress.Report(new cMandantenUebernahmeProgress(progresscounter.ToString() + " von " + maxvalue.ToString() + " Debitoren OP übernommen", cMandantenUebernahmeProgress.enProgressStep.OffenePosten));
                    cDebitoren_OP debop = new cDebitoren_OP(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                    ListDictionary lstBindungen = new ListDictionary();
                    lstBindungen.Add("Nr", cHelper.VarToInt(dr["Nr"]));
                    debop.LoadFromDB(null, lstBindungen);

                    // Changing Provider and ConnectionString after the load makes the following
                    // SaveToDB write to SQL Server, and Mandant is set to the target mandant
                    // number.
                    debop.Provider = cConnection.enProvider.SQLServer;
                    debop.ConnectionString = SQLServerConnectionstring;
                    debop.Mandant = _mandantNrSQLServer;

                    // The old account number is matched against tblDebitoren.Nr, and the first
                    // match's NrNeu becomes the new Kontonummer. For example, an old account 10005
                    // whose row has NrNeu 42 is stored with Kontonummer 42. No match aborts the
                    // step.
                    DataRow[] foundrows = tblDebitoren.Select("Nr=" + debop.Kontonummer.ToString());
                    if(foundrows.Length == 0)
                    {
                        throw new Exception("Fehler beim Anlegen des offenen Posten " + debop.OPNummer +", Debitorenkonto konnte nicht ermittelt werden");
                    }

                    debop.Kontonummer = cHelper.VarToInt(foundrows[0]["NrNeu"]);

                    // Currency, payment term and batch are optional. They are remapped only when
                    // set, but a set value that has no row in its lookup table throws. The
                    // currency is narrowed to short through VarToShort.
                    if (debop.Waehrungennr.HasValue)
                    {
                        foundrows = tblWaehrungen.Select("Nr=" + debop.Waehrungennr.Value.ToString());
                        if (foundrows.Length == 0)
                        {
                            throw new Exception("Fehler beim Anlegen des offenen Posten " + debop.OPNummer + ", die zugrundeliegende Fremdwährung kann nicht ermittelt werden");
                        }
                        debop.Waehrungennr = cHelper.VarToShort(foundrows[0]["NrNeu"]);
                    }

                    if (debop.Zahlungszielnr.HasValue)
                    {
                        foundrows = tblZahlungsziele.Select("Nr=" + debop.Zahlungszielnr.Value.ToString());
                        if (foundrows.Length == 0)
                        {
                            throw new Exception("Fehler beim Anlegen des offenen Posten " + debop.OPNummer + ", das zugrundeliegende Zahlungsziel kann nicht ermittelt werden");
                        }
                        debop.Zahlungszielnr = cHelper.VartoIntNull(foundrows[0]["NrNeu"]);
                    }

                    if (debop.Z_StapelNr.HasValue)
                    {
                        foundrows = tblStapel.Select("Nr=" + debop.Z_StapelNr.Value.ToString());
                        if (foundrows.Length == 0)
                        {
                            throw new Exception("Fehler beim Anlegen des offenen Posten " + debop.OPNummer + ", der ausgewählte Zahlungsstapel kann nicht ermittelt werden");
                        }
                        debop.Z_StapelNr = cHelper.VartoIntNull(foundrows[0]["NrNeu"]);
                    }

                    // The EAR Sachkonto is remapped only for EAR mandants. Otherwise it is saved
                    // with the value loaded from Access.
                    if (_eaMandant)
                    {
                        if (debop.EARSachkonto.HasValue)
                        {
                            foundrows = tblSachkonten.Select("Nr=" + debop.EARSachkonto.Value.ToString());
                            if (foundrows.Length == 0)
                            {
                                throw new Exception("Fehler beim Anlegen des offenen Posten " + debop.OPNummer + ", EAR Sachkonto konnte nicht ermittelt werden");
                            }
                            debop.EARSachkonto = cHelper.VartoIntNull(foundrows[0]["NrNeu"]);
                        }
                    }

                    debop.Geladen = false;
                    // Unlike the other references, a tax rate whose UStNummer has no row in tblUSt
                    // does not throw. It is skipped and saved with its old number unchanged.
                    foreach(cDebitoren_OP_Steuersatz dop_steuer in debop.Steuersaetze)
                    {
                        foundrows = tblUSt.Select("Nr=" + dop_steuer.UStNummer.ToString());
                        if (foundrows.Length == 0)
                        {
                            continue;
                        }
                        dop_steuer.UStNummer = cHelper.VarToInt(foundrows[0]["NrNeu"]);
                        
                    }
                    // debop.Nr, read after the save, is recorded in NrNeu and then used as OPNr
                    // for the history rows, so later lookups by old Nr return this number.
                    debop.SaveToDB(null, null);
                    dr["NrNeu"] = debop.Nr;

                    // A separate SQL Server connection is opened per open item and shared by the
                    // delete and all history saves of that item.
                    using (cConnection cn = new cConnection(cConnection.enProvider.SQLServer, SQLServerConnectionstring))
                    {
                        cn.Open();

                        // Removes any history already stored under the new OPNr before the loaded
                        // entries are written again, so each entry appears only once under that
                        // number.
                        using (cCommand cmd = new cCommand("DELETE FROM Debitoren_OP_Historie WHERE OPNr=@OPNr", cn))
                        {
                            cmd.Parameters.Add(new cParameter("@OPNr", debop.Nr));
                            cmd.ExecuteNonQuery();
                        }

                        foreach (cDebitoren_OP_Historie dophist in debop.Historie)
                        {
                            dophist.OPNr = debop.Nr;
                            if (dophist.Buchung_Nummer.HasValue)
                            {
                                // A booking is identified by its old number together with its
                                // date, written between # marks as a DataTable date literal in the
                                // month/day/year pattern. Buchung_Datum must have a value whenever
                                // Buchung_Nummer does; otherwise .Value throws and the step fails.
                                foundrows = tblBuchungen.Select("BuchungNrAlt=" + dophist.Buchung_Nummer.ToString() + " AND Belegdatum=#" + string.Format("{0:MM/dd/yyyy}", dophist.Buchung_Datum.Value) + "#");
                                if (foundrows.Length == 0)
                                {
                                    throw new Exception("Fehler beim Anlegen des offenen Posten " + debop.OPNummer + ", Buchungsinfo in der Historie konnte nicht aktualisiert werden");
                                }
                                // The new booking number comes from column Nr of tblBuchungen, not
                                // NrNeu, because that table keeps the old number in BuchungNrAlt.
                                dophist.Buchung_Nummer = cHelper.VarToInt((object)foundrows[0]["Nr"]);
                            }

                            // Only under Istversteuerung is the history KontoNr remapped. Zero,
                            // null or an account missing from tblSachkonten all become null, with
                            // no exception. Without Istversteuerung the loaded KontoNr is kept.
                            if (mandant.Istversteuerung)
                            {
                                if(cHelper.VarToInt(dophist.KontoNr) != 0)
                                {
                                    foundrows = tblSachkonten.Select("Nr=" + dophist.KontoNr.ToString());
                                    if (foundrows.Length == 0)
                                    {
                                        dophist.KontoNr = null;
                                    }
                                    else
                                    {
                                        dophist.KontoNr = cHelper.VarToInt(foundrows[0]["NrNeu"]);
                                    }

                                }
                                else
                                {
                                    dophist.KontoNr = null;
                                }


                            }

                            // Saves through the connection that is already open instead of letting
                            // the entry open its own.
                            dophist.SaveToDB(cn, null);
                        }
                    }

                    progresscounter++;
                }



                return true;
            }
            catch(Exception ex)
            {
                errmessage = "Debitoren OP anlegen: " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }

        }

        /// <summary>
        /// Follows the same steps as debitorenOPAnlegen for creditor open items, with two
        /// differences. The change date and user are stamped before saving. The new item number is
        /// not written back into tblKreditorenOP, which gets no NrNeu column.
        /// </summary>
        private bool kreditorenOPAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            try
            {

                // Kept in the shared field tblKreditorenOP, although this method reads only Nr
                // from it.
                tblKreditorenOP = new System.Data.DataTable();
                using (cConnection cn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    cn.Open();
                    using (cCommand cmd = new cCommand("SELECT Nr, Ausstand, Belegdatum FROM Kreditoren_OP", cn))
                    {
                        System.Data.Common.DbDataReader dr = cmd.ExecuteReader();
                        tblKreditorenOP.Load(dr);
                        dr.Close();
                    }

                }

                int progresscounter = 1;
                int maxvalue = tblKreditorenOP.Rows.Count;
                foreach (DataRow dr in tblKreditorenOP.Rows)
                {
                    progress.Report(new cMandantenUebernahmeProgress(progresscounter.ToString() + " von " + maxvalue.ToString() + " Kreditoren OP übernommen", cMandantenUebernahmeProgress.enProgressStep.OffenePosten));
                    cKreditoren_OP kreop = new cKreditoren_OP(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                    ListDictionary lstBindungen = new ListDictionary();
                    lstBindungen.Add("Nr", cHelper.VarToInt(dr["Nr"]));
                    kreop.LoadFromDB(null, lstBindungen);

                    kreop.Provider = cConnection.enProvider.SQLServer;
                    kreop.ConnectionString = SQLServerConnectionstring;
                    kreop.Mandant = _mandantNrSQLServer;

                    // The old creditor account must exist in tblKreditoren, and its NrNeu becomes
                    // the new Kontonummer; a missing match aborts the step.
                    DataRow[] foundrows = tblKreditoren.Select("Nr=" + kreop.Kontonummer.ToString());
                    if (foundrows.Length == 0)
                    {
                        throw new Exception("Fehler bei Anlegen des offenen Posten " + kreop.OPNummer + ", Kreditorenkonto konnte nicht ermittelt werden");
                    }

                    kreop.Kontonummer = cHelper.VarToInt(foundrows[0]["NrNeu"]);

                    // As for debtors, an optional reference is remapped only when it has a value,
                    // and a set value without a lookup row throws.
                    if (kreop.Waehrungennr.HasValue)
                    {
                        foundrows = tblWaehrungen.Select("Nr=" + kreop.Waehrungennr.Value.ToString());
                        if (foundrows.Length == 0)
                        {
                            throw new Exception("Fehler beim Anlegen des offenen Posten " + kreop.OPNummer + ", die zugrundeliegende Fremdwährung kann nicht ermittelt werden");
                        }
                        kreop.Waehrungennr = cHelper.VarToShort(foundrows[0]["NrNeu"]);
                    }

                    if (kreop.Zahlungszielnr.HasValue)
                    {
                        foundrows = tblZahlungsziele.Select("Nr=" + kreop.Zahlungszielnr.Value.ToString());
                        if (foundrows.Length == 0)
                        {
                            throw new Exception("Fehler beim Anlegen des offenen Posten " + kreop.OPNummer + ", das zugrundeliegende Zahlungsziel kann nicht ermittelt werden");
                        }
                        kreop.Zahlungszielnr = cHelper.VartoIntNull(foundrows[0]["NrNeu"]);
                    }

                    if (kreop.Z_StapelNr.HasValue)
                    {
                        foundrows = tblStapel.Select("Nr=" + kreop.Z_StapelNr.Value.ToString());
                        if (foundrows.Length == 0)
                        {
                            throw new Exception("Fehler beim Anlegen des offenen Posten " + kreop.OPNummer + ", der ausgewählte Zahlungsstapel kann nicht ermittelt werden");
                        }
                        kreop.Z_StapelNr = cHelper.VartoIntNull(foundrows[0]["NrNeu"]);
                    }

                    if (_eaMandant)
                    {
                        if (kreop.EARSachkonto.HasValue)
                        {
                            foundrows = tblSachkonten.Select("Nr=" + kreop.EARSachkonto.Value.ToString());
                            if (foundrows.Length == 0)
                            {
                                throw new Exception("Fehler beim Anlegen des offenen Posten " + kreop.OPNummer + ", EAR Sachkonto konnte nicht ermittelt werden");
                            }
                            kreop.EARSachkonto = cHelper.VartoIntNull(foundrows[0]["NrNeu"]);
                        }
                    }

                    // Before saving, the change date and user are set to the current time (through
                    // NowOLEDBCompliant) and Systembenutzerbezeichnung.
                    kreop.Geladen = false;
                    kreop.Geaendert_am = cHelper.NowOLEDBCompliant();
                    kreop.Geaendert_von = Systembenutzerbezeichnung;
                    // A tax rate without a match in tblUSt keeps its old UStNummer instead of
                    // failing the step.
                    foreach (cKreditoren_OP_Steuersatz krop_steuer in kreop.Steuersaetze)
                    {
                        foundrows = tblUSt.Select("Nr=" + krop_steuer.UStNummer.ToString());
                        if (foundrows.Length == 0)
                        {
                           continue;
                        }
                        krop_steuer.UStNummer = cHelper.VarToInt(foundrows[0]["NrNeu"]);

                    }
                    kreop.SaveToDB(null, null);

                    using (cConnection cn = new cConnection(cConnection.enProvider.SQLServer, SQLServerConnectionstring))
                    {
                        cn.Open();

                        // Clears history rows already stored under the new OPNr, then writes each
                        // loaded entry with OPNr set to kreop.Nr.
                        using (cCommand cmd = new cCommand("DELETE FROM Kreditoren_OP_Historie WHERE OPNr=@OPNr", cn))
                        {
                            cmd.Parameters.Add(new cParameter("@OPNr", kreop.Nr));
                            cmd.ExecuteNonQuery();
                        }

                        foreach (cKreditoren_OP_Historie kreophist in kreop.Historie)
                        {
                            kreophist.OPNr = kreop.Nr;
                            if (kreophist.Buchung_Nummer.HasValue)
                            {
                                // Matches the booking by old number and date, as in the debtor
                                // branch; a set number without a matching booking aborts the step.
                                foundrows = tblBuchungen.Select("BuchungNrAlt=" + kreophist.Buchung_Nummer.ToString() + " AND Belegdatum=#" + string.Format("{0:MM/dd/yyyy}", kreophist.Buchung_Datum.Value) + "#");
                                if (foundrows.Length == 0)
                                {
                                    throw new Exception("Fehler beim Anlegen des offenen Posten " + kreop.OPNummer + ", Buchungsinfo in der Historie konnte nicht aktualisiert werden");
                                }
                                kreophist.Buchung_Nummer = cHelper.VarToInt((object)foundrows[0]["Nr"]);
                            }


                            // Under Istversteuerung, an account of zero, null or missing from
                            // tblSachkonten becomes null, and a found account is replaced by its
                            // NrNeu.
                            if (mandant.Istversteuerung)
                            {
                                if (cHelper.VarToInt(kreophist.KontoNr) != 0)
                                {
                                    foundrows = tblSachkonten.Select("Nr=" + kreophist.KontoNr.ToString());
                                    if (foundrows.Length == 0)
                                    {
                                        kreophist.KontoNr = null;
                                    }
                                    else
                                    {
                                        kreophist.KontoNr = cHelper.VarToInt(foundrows[0]["NrNeu"]);
                                    }

                                }
                                else
                                {
                                    kreophist.KontoNr = null;
                                }
                            }

                            kreophist.SaveToDB(cn, null);
                        }
                    }

                    progresscounter++;
                }



                return true;
            }
            catch (Exception ex)
            {
                errmessage = "Kreditoren OP anlegen: " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }

        }

        /// <summary>
        /// Works in two phases. First it copies each Access Mahnung not marked historisch,
        /// recording its new number in tblOPHistorieNr.NrNeu. Then it copies the Mahnlauf rows,
        /// translating their open-item and Mahnung numbers through tblDebitorenOP and
        /// tblOPHistorieNr. tblDebitorenOP.NrNeu must therefore already be filled by
        /// debitorenOPAnlegen.
        /// </summary>
        private bool mahnungenAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            try
            {
                DataTable tblOPHistorieNr = new System.Data.DataTable();
                using (cConnection cn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    cn.Open();
                    // Only notices with historisch = false are selected, so Mahnlauf rows that
                    // point at historical notices find no mapping later and are skipped.
                    using (cCommand cmd = new cCommand("SELECT Nr FROM Mahnungen WHERE historisch=@historisch", cn))
                    {
                        cmd.Parameters.Add(new cParameter("@historisch", false));
                        System.Data.Common.DbDataReader dr = cmd.ExecuteReader();
                        tblOPHistorieNr.Load(dr);
                        dr.Close();
                    }

                }
                DataColumn dc = new DataColumn();
                dc.ColumnName = "NrNeu";
                dc.DataType = Type.GetType("System.Int32");
                tblOPHistorieNr.Columns.Add(dc);

                // Starts at 0 and is increased before the report, which gives the same "1 von N"
                // for the first notice as the open-item loops.
                int progresscounter = 0;
                int maxvalue = tblOPHistorieNr.Rows.Count;
                foreach (DataRow dr in tblOPHistorieNr.Rows)
                {
                    progresscounter++;
                    progress.Report(new cMandantenUebernahmeProgress("Übernehme Mahnung " + progresscounter.ToString() + " von " + maxvalue.ToString(), cMandantenUebernahmeProgress.enProgressStep.OffenePosten));
                    cMahnung mahn = new cMahnung(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                    ListDictionary lstBindungen = new ListDictionary();
                    lstBindungen.Add("Nr", cHelper.VarToInt(dr["Nr"]));
                    mahn.LoadFromDB(null, lstBindungen);

                    mahn.Provider = cConnection.enProvider.SQLServer;
                    mahn.ConnectionString = SQLServerConnectionstring;
                    mahn.Geladen = false;

                    mahn.Geaendert_am = cHelper.NowOLEDBCompliant();
                    mahn.Geaendert_von = Systembenutzerbezeichnung;

                    mahn.Mandant = _mandantNrSQLServer;
                    // The notice's account is looked up only in the debtor mapping, and a missing
                    // account aborts the step.
                    DataRow[] foundrows = tblDebitoren.Select("Nr=" + mahn.Konto.ToString());
                    if(foundrows.Length == 0)
                    {
                        throw new Exception("Zur Mahnung " + mahn.Firmenname + " konnte kein Personenkonto ermittelt werden");
                    }

                    mahn.Konto = cHelper.VarToInt(foundrows[0]["NrNeu"]);

                    if (mahn.Waehrungennr.HasValue)
                    {
                        // The currency is remapped only when set, and a set currency with no row
                        // in tblWaehrungen throws.
                        foundrows = tblWaehrungen.Select("Nr=" + cHelper.VarToShort(mahn.Waehrungennr));
                        if (foundrows.Length == 0)
                        {
                            throw new Exception("Zur Mahnung " + mahn.Firmenname + " konnte keine Währung ermittelt werden");
                        }
                        mahn.Waehrungennr = cHelper.VarToShort(foundrows[0]["NrNeu"]);
                    }


                    // Each position's open-item number is translated through tblDebitorenOP.NrNeu.
                    // A position whose open item was not migrated throws, unlike the Mahnlauf
                    // phase, which skips such rows.
                    foreach (cMahnungPosition mahnpos in mahn.Positionen)
                    {
                        DataRow[] posfoundrows = tblDebitorenOP.Select("Nr=" + mahnpos.Debitoren_OPNr.ToString());
                        if(posfoundrows.Length == 0)
                        {
                            throw new Exception("Zur Mahnung " + mahn.Firmenname + " kann der zugehörige OP nicht ermittelt werden");
                        }
                        mahnpos.Debitoren_OPNr = cHelper.VarToInt(posfoundrows[0]["NrNeu"]);
                    }

                    mahn.SaveToDB(null, null);
                    // The saved number is recorded so that the Mahnlauf phase can map the old
                    // Mahnung number to it.
                    dr["NrNeu"] = mahn.Nr;

                }

                DataTable tblMahnlauf = new DataTable();

                using (cConnection cn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    cn.Open();
                    using (cCommand cmd = new cCommand("SELECT * FROM Mahnlauf", cn))
                    {
                        System.Data.Common.DbDataReader dr = cmd.ExecuteReader();
                        tblMahnlauf.Load(dr);
                        dr.Close();
                    }

                }

                // Every Mahnlauf row is read, not only those of migrated notices. A row is
                // inserted only when both its open item and its notice have a mapping; otherwise
                // it is skipped silently.
                using (cConnection cn = new cConnection(cConnection.enProvider.SQLServer, SQLServerConnectionstring))
                {
                    cn.Open();
                    foreach (DataRow dr in tblMahnlauf.Rows)
                    {
                        DataRow[] foundrows = tblDebitorenOP.Select("Nr=" + cHelper.VarToInt(dr["Debitoren_OPNr"]));
                        int oldDebOPNr = 0;
                        if (foundrows.Length == 0)
                        {
                            continue;
                        }
                        // oldDebOPNr receives the SQL Server number from NrNeu, and that value is
                        // written as Debitoren_OPNr.
                        oldDebOPNr = cHelper.VarToInt(foundrows[0]["NrNeu"]);
                        foundrows = tblOPHistorieNr.Select("Nr=" + cHelper.VarToInt(dr["Mahnungennr"]));
                        int newMahnNr = 0;
                        if (foundrows.Length == 0)
                        {
                            continue;
                        }
                        newMahnNr = cHelper.VarToInt(foundrows[0]["NrNeu"]);
                        using (cCommand cmd = new cCommand("INSERT INTO Mahnlauf (Debitoren_OPNr, Mahnungennr, Debitoren_OP_zuletzt_gemahnt, Mahnlauf_Datum, Mandant) VALUES (@Debitoren_OPNr, @Mahnungennr, @Debitoren_OP_zuletzt_gemahnt, @Mahnlauf_Datum, @Mandant)", cn))
                        {
                            cmd.Parameters.Add(new cParameter("@Debitoren_OPNr", oldDebOPNr));
                            cmd.Parameters.Add(new cParameter("@Mahnungennr", newMahnNr));
                            // Both dates pass through cHelper.VarToDate, and Mandant is set to the
                            // target mandant rather than copied from the source row.
                            cmd.Parameters.Add(new cParameter("@Debitoren_OP_zuletzt_gemahnt", cHelper.VarToDate(dr["Debitoren_OP_zuletzt_gemahnt"])));
                            cmd.Parameters.Add(new cParameter("@Mahnlauf_Datum", cHelper.VarToDate(dr["Mahnlauf_Datum"])));
                            cmd.Parameters.Add(new cParameter("@Mandant", _mandantNrSQLServer));
                            cmd.ExecuteNonQuery();
                        }
                    }
                }



                return true;
            }
            catch (Exception ex)
            {
                // Failures in either phase end up here, but notices and Mahnlauf rows inserted
                // before the failure stay in SQL Server.
                errmessage = "Mahnungen anlegen: " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }

        }

    }
}
