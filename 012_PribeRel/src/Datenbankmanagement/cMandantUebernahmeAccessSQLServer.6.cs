/*
 * Copies the remaining record types of one client from the Access program database into SQL
 * Server: fixed assets, goods receipts, private-share bookings, tax-liability account transfers,
 * VAT records, CAMT keywords and assignments, unexported SEPA transfers, suppliers and FON logs.
 * Most methods read only the Nr column from Access and reload each record through its entity
 * class. They then switch that object's Provider and ConnectionString to SQL Server, set the
 * target Mandant (and often Wirtschaftsjahr) and call SaveToDB; the other methods insert rows
 * directly or by SqlBulkCopy. Old keys are translated through shared DataTables: tblSachkonten,
 * tblDebitoren, tblKreditoren, tblLieferanten and tblWaehrungen map Nr to NrNeu, and tblBuchungen
 * maps BuchungNrAlt to Nr. Those tables must be filled before the methods that read them, so
 * lieferantenAnlegen must run before webAnlegen. Each method returns true on success, or false
 * with errmessage set.
 */
using QuavoLix;
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Specialized;
using RalvaFen;
using Newtonsoft.Json;
using System.Diagnostics;

namespace PribeRel.Datenbankmanagement
{
    #region Class cMandantUebernahmeAccessSqlServer
    public sealed partial class cMandantUebernahmeAccessSqlServer
    {
        #region Auxiliary Functions

        /// <summary>
        /// Transfers every fixed asset from the Access table AFA. The asset account is mapped
        /// strictly: if Konto has no row in tblSachkonten, Select returns an empty array, indexing
        /// [0] throws and the whole method returns false. AFAKonto and LieferantenNr are mapped
        /// only when nonzero. If their mapping row is missing, the inner catch handles the
        /// exception and the loaded Access value is kept.
        /// </summary>
        private bool afaAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            int i = 0;
            int count = 0;
            try
            {
                DataTable tblAfa = new DataTable();
                // The key list is buffered in a DataTable, so the Access reader is closed before
                // the per-row loads and saves start.
                using (cConnection cn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    cn.Open();
                    using (cCommand cmd = new cCommand("SELECT Nr FROM AFA", cn))
                    {
                        var dr = cmd.ExecuteReader();
                        tblAfa.Load(dr);
                        dr.Close();
                    }
                }

                i = 0;
                count = tblAfa.Rows.Count;
                foreach (DataRow row in tblAfa.Rows)
                {
                    i++;
                    // Progress text counts from 1, e.g. "Übernehme Anlagegut 3 von 10" for the
                    // third of ten rows. A null progress makes this call throw as soon as one row
                    // exists, and the method then returns false.
                    progress.Report(new cMandantenUebernahmeProgress("Übernehme Anlagegut " + i.ToString() + " von " + count.ToString(), cMandantenUebernahmeProgress.enProgressStep.Buchungen));
                    AFA.cAFA afa = new AFA.cAFA(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                    ListDictionary conditions = new ListDictionary();
                    conditions.Add("Nr", cHelper.VarToInt(row["Nr"]));
                    // LoadFromDB with a single Nr condition fills the object from Access, because
                    // the object was constructed with the Access connection string and provider.
                    afa.LoadFromDB(null, conditions);
                    // Provider and ConnectionString are switched after loading, so the later
                    // SaveToDB writes to SQL Server while the loaded field values stay as they
                    // are.
                    afa.Provider = cConnection.enProvider.SQLServer;
                    afa.ConnectionString = SQLServerConnectionstring;
                    afa.Mandant = this._mandantNrSQLServer;
                    // Example: if the asset's Konto is 4000 and tblSachkonten holds Nr=4000 with
                    // NrNeu=12, Konto becomes 12.
                    afa.Konto = cHelper.VarToInt(tblSachkonten.Select("Nr=" + afa.Konto.ToString())[0]["NrNeu"]);
                    if (cHelper.VarToInt(afa.AFAKonto) != 0)
                    {
                        try
                        {
                            afa.AFAKonto = cHelper.VarToInt(tblSachkonten.Select("Nr=" + afa.AFAKonto.ToString())[0]["NrNeu"]);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    if (cHelper.VarToInt(afa.LieferantenNr) != 0)
                    {
                        // The client type decides which old-to-new table applies. Non-EA clients
                        // map the supplier number through tblKreditoren, and EA clients map it
                        // through tblLieferanten.
                        if (!mandant.EAMandant)
                        {
                            try
                            {
                                afa.LieferantenNr = cHelper.VarToInt(tblKreditoren.Select("Nr=" + afa.LieferantenNr.ToString())[0]["NrNeu"]);
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                        else
                        {
                            try
                            {
                                afa.LieferantenNr = cHelper.VarToInt(tblLieferanten.Select("Nr=" + afa.LieferantenNr.ToString())[0]["NrNeu"]);
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    }
                    // The booking link and split number are cleared, so the migrated asset is
                    // saved without a reference to an Access booking.
                    afa.BuchungNr = null;
                    afa.Splitnr = null;
                    afa.Geladen = false;
                    afa.SaveToDB(null);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Every method reports failure the same way: a step-specific prefix, the exception
                // message, a newline and the stack trace.
                errmessage = "AFA anlegen: " + ex.Message + System.Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }

        /// <summary>
        /// Transfers every goods-receipt entry from the Access table WEB into the target client and
        /// financial year. LieferantenNr is translated through tblLieferanten without a fallback.
        /// lieferantenAnlegen must therefore have filled that table and its NrNeu column first,
        /// because an unknown supplier throws and ends the method with false.
        /// </summary>
        private bool webAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            int i = 0;
            int count = 0;
            try
            {
                DataTable tblWeb = new DataTable();
                using (cConnection cn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    cn.Open();
                    using (cCommand cmd = new cCommand("SELECT Nr FROM WEB", cn))
                    {
                        var dr = cmd.ExecuteReader();
                        tblWeb.Load(dr);
                        dr.Close();
                    }
                }

                i = 0;
                count = tblWeb.Rows.Count;
                foreach (DataRow row in tblWeb.Rows)
                {
                    i++;
                    // Reported under the same Buchungen step as the asset, private-share and VAT
                    // transfers.
                    progress.Report(new cMandantenUebernahmeProgress("Übernehme WEB Eintrag " + i.ToString() + " von " + count.ToString(), cMandantenUebernahmeProgress.enProgressStep.Buchungen));
                    cWareneingang web = new cWareneingang(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                    ListDictionary conditions = new ListDictionary();
                    conditions.Add("Nr", cHelper.VarToInt(row["Nr"]));
                    web.LoadFromDB(null, conditions);
                    web.Provider = cConnection.enProvider.SQLServer;
                    web.ConnectionString = SQLServerConnectionstring;
                    web.Mandant = this._mandantNrSQLServer;
                    web.Wirtschaftsjahr = this._wirtschaftsjahrNr;
                    // The document number and split number are cleared before the entry is saved
                    // under the new client.
                    web.Belegnummer = null;
                    web.SplitNr = null;
                    web.Geladen = false;
                    web.LieferantenNr = cHelper.VarToInt(tblLieferanten.Select("Nr=" + web.LieferantenNr.ToString())[0]["NrNeu"]);
                    web.SaveToDB();
                }
                return true;
            }
            catch (Exception ex)
            {
                errmessage = "WEB anlegen: " + ex.Message + System.Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }

        /// <summary>
        /// Transfers each private-share booking from PA_Buchungen. Both the account and the booking
        /// reference must resolve: Konto_Nr through tblSachkonten, and Buchung_Nr through
        /// tblBuchungen, where the Access booking number sits in BuchungNrAlt and the new one in
        /// Nr. Bookings must already be transferred and recorded in tblBuchungen before this runs.
        /// </summary>
        private bool privatanteilBuchungenAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            int i = 0;
            int count = 0;
            try
            {
                DataTable tblPrivatanteile = new DataTable();
                using (cConnection cn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    cn.Open();
                    using (cCommand cmd = new cCommand("SELECT Nr FROM PA_Buchungen", cn))
                    {
                        var dr = cmd.ExecuteReader();
                        tblPrivatanteile.Load(dr);
                        dr.Close();
                    }
                }

                i = 0;
                count = tblPrivatanteile.Rows.Count;
                foreach (DataRow row in tblPrivatanteile.Rows)
                {
                    i++;
                    progress.Report(new cMandantenUebernahmeProgress("Übernehme Privatanteilbuchung " + i.ToString() + " von " + count.ToString(), cMandantenUebernahmeProgress.enProgressStep.Buchungen));
                    cPA_Buchung privat = new cPA_Buchung(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                    ListDictionary conditions = new ListDictionary();
                    conditions.Add("Nr", cHelper.VarToInt(row["Nr"]));
                    privat.LoadFromDB(null, conditions);
                    privat.Provider = cConnection.enProvider.SQLServer;
                    privat.ConnectionString = SQLServerConnectionstring;
                    privat.Geladen = false;
                    privat.Mandant = this._mandantNrSQLServer;
                    privat.Wirtschaftsjahr = this._wirtschaftsjahrNr;
                    // A Konto_Nr without a matching tblSachkonten row throws here and ends the
                    // method with false.
                    privat.Konto_Nr = cHelper.VarToInt(tblSachkonten.Select("Nr=" + privat.Konto_Nr.ToString())[0]["NrNeu"]);
                    // Example: Buchung_Nr 815 with a tblBuchungen row BuchungNrAlt=815, Nr=4021
                    // becomes 4021. With no such row, indexing [0] throws and the method returns
                    // false.
                    privat.Buchung_Nr = cHelper.VarToInt(tblBuchungen.Select("BuchungNrAlt=" + privat.Buchung_Nr.ToString())[0]["Nr"]);

                    privat.SaveToDB();
                }
                return true;
            }
            catch (Exception ex)
            {
                errmessage = "Privatanteilbuchungen übernehmen: " + ex.Message + System.Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }

        /// <summary>
        /// Copies the tax-liability account transfer records with a parameterized INSERT instead of
        /// an entity class, and reports no progress. All Access rows are loaded first. They are
        /// then inserted over one open SQL Server connection, with a new command per row.
        /// </summary>
        private bool zahllastkontoBuchungenAnlegen(ref string errmessage)
        {
            try
            {
                DataTable tblUmbuchungen = new DataTable();
                using (cConnection cn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    cn.Open();
                    using (cCommand cmd = new cCommand("SELECT * FROM Umbuchungen_Zahllastkonto", cn))
                    {
                        var dr = cmd.ExecuteReader();
                        tblUmbuchungen.Load(dr);
                        dr.Close();
                    }
                }
                using (cConnection cn = new cConnection(cConnection.enProvider.SQLServer, SQLServerConnectionstring))
                {
                    cn.Open();
                    // Nr is written explicitly with the new booking number, so each transfer keeps
                    // pointing at the booking it belonged to in Access.
                    string sql = "INSERT INTO Umbuchungen_Zahllastkonto (Nr, Belegdatum, Belegkreis, Belegnummer, Umbuchung_von, Umbuchung_bis, Stapelbuchung, MOSS, Mandant, Wirtschaftsjahr) VALUES (@Nr, @Belegdatum, @Belegkreis, @Belegnummer, @Umbuchung_von, @Umbuchung_bis, @Stapelbuchung, @MOSS, @Mandant, @Wirtschaftsjahr)";
                    foreach (DataRow row in tblUmbuchungen.Rows)
                    {
                        using (cCommand cmd = new cCommand(sql, cn))
                        {
                            // The Access Nr is treated as an old booking number and looked up in
                            // tblBuchungen.BuchungNrAlt. For example, Nr 77 with a row
                            // BuchungNrAlt=77, Nr=905 is inserted as 905. A missing row throws and
                            // stops the remaining inserts, while rows already inserted are left in
                            // place.
                            cmd.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(tblBuchungen.Select("BuchungNrAlt=" + cHelper.VarToInt(row["Nr"].ToString()).ToString())[0]["Nr"])));
                            cmd.Parameters.Add(new cParameter("@Belegdatum", cHelper.VarToDate(row["Belegdatum"])));
                            cmd.Parameters.Add(new cParameter("@Belegkreis", cHelper.VarToString(row["Belegkreis"])));
                            cmd.Parameters.Add(new cParameter("@Belegnummer", cHelper.VarToString(row["Belegnummer"])));
                            cmd.Parameters.Add(new cParameter("@Umbuchung_von", cHelper.VarToDate(row["Umbuchung_von"])));
                            cmd.Parameters.Add(new cParameter("@Umbuchung_bis", cHelper.VarToDate(row["Umbuchung_bis"])));
                            cmd.Parameters.Add(new cParameter("@Stapelbuchung", cHelper.VarToBool(row["Stapelbuchung"])));
                            cmd.Parameters.Add(new cParameter("@MOSS", cHelper.VarToBool(row["MOSS"])));
                            // Mandant and Wirtschaftsjahr come from the instance fields, not from
                            // the Access row.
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
                errmessage = "Umbuchungen Zahllastkonto: " + ex.Message + System.Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }

        /// <summary>
        /// Transfers VAT master records together with their items. A record is written only when
        /// tblBuchungen holds a booking with the same date, old booking number and split number.
        /// Otherwise the record and its items are skipped without an error.
        /// </summary>
        private bool vatAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            int i = 0;
            int count = 0;
            try
            {
                DataTable tblVAT = new DataTable();
                using (cConnection cn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    cn.Open();
                    using (cCommand cmd = new cCommand("SELECT Nr FROM VAT_Stammdaten", cn))
                    {
                        var dr = cmd.ExecuteReader();
                        tblVAT.Load(dr);
                        dr.Close();
                    }
                }

                i = 0;
                count = tblVAT.Rows.Count;
                foreach (DataRow row in tblVAT.Rows)
                {
                    i++;
                    progress.Report(new cMandantenUebernahmeProgress("Übernehme VAT Eintrag " + i.ToString() + " von " + count.ToString(), cMandantenUebernahmeProgress.enProgressStep.Buchungen));
                    VAT.cVAT_Stammdaten vat = new VAT.cVAT_Stammdaten(AccessProgrammdatenbankConnectionstring, RalvaFen.cConnection.enProvider.Access);
                    ListDictionary conditions = new ListDictionary();
                    conditions.Add("Nr", cHelper.VarToInt(row["Nr"]));
                    vat.LoadFromDB(null, conditions);
                    vat.Provider = RalvaFen.cConnection.enProvider.SQLServer;
                    vat.ConnectionString = SQLServerConnectionstring;
                    vat.Geladen = false;
                    vat.Mandant = this._mandantNrSQLServer;
                    vat.Wirtschaftsjahr = this._wirtschaftsjahrNr;
                    // DataTable filter expressions take date literals between # signs. All three
                    // conditions must match, so a split booking is matched to the right part and
                    // not just to the first split with that number.
                    DataRow[] vatBuchungsinfo = tblBuchungen.Select("Belegdatum=#" + string.Format("{0:MM/dd/yyyy}", vat.BuchungDatum) + "# AND BuchungNrAlt=" + vat.BuchungNr.ToString() + " AND SplitNr=" + vat.BuchungSplitNr.ToString());
                    if (vatBuchungsinfo.Length > 0)
                    {
                        // BuchungNr is replaced by the new booking number before the items copy
                        // it.
                        vat.BuchungNr = cHelper.VarToInt( vatBuchungsinfo[0]["Nr"]);
                        // Buchung gefunden
                        foreach (VAT.cVAT_Gegenstand vatGegenstand in vat.Gegenstaende)
                        {
                            // Each item is redirected to SQL Server and saved on its own, before
                            // the header record is saved at the end of this branch.
                            vatGegenstand.Geladen = false;
                            vatGegenstand.ConnectionString = SQLServerConnectionstring;
                            vatGegenstand.Provider = RalvaFen.cConnection.enProvider.SQLServer;
                            vatGegenstand.BuchungNr = vat.BuchungNr;
                            vatGegenstand.Mandant = _mandantNrSQLServer;
                            vatGegenstand.Wirtschaftsjahr = this._wirtschaftsjahrNr;
                            vatGegenstand.SaveToDB();
                        }
                        vat.SaveToDB();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                errmessage = "VAT anlegen: " + ex.Message + System.Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }

        /// <summary>
        /// Transfers CAMT.053 keywords for the target client and reports no progress. The keyword's
        /// Konto is searched in tblSachkonten, then tblDebitoren, then tblKreditoren, and the first
        /// table with a matching row decides. A keyword whose account is found in none of them is
        /// not saved.
        /// </summary>
        private bool camtStichwoerterAnlegen(ref string errmessage)
        {
            try
            {
                DataTable tblCAMT = new DataTable();
                using (cConnection cn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    cn.Open();
                    using (cCommand cmd = new cCommand("SELECT Nr FROM CAMT053Stichwoerter", cn))
                    {
                        var dr = cmd.ExecuteReader();
                        tblCAMT.Load(dr);
                        dr.Close();
                    }
                }
                foreach (DataRow row in tblCAMT.Rows)
                {
                    cCAMT053Stichwort camt = new cCAMT053Stichwort(AccessProgrammdatenbankConnectionstring, RalvaFen.cConnection.enProvider.Access);
                    ListDictionary conditions = new ListDictionary();
                    conditions.Add("Nr", cHelper.VarToInt(row["Nr"]));
                    camt.LoadFromDB(null, conditions);
                    camt.Mandant = _mandantNrSQLServer;
                    camt.Provider = RalvaFen.cConnection.enProvider.SQLServer;
                    camt.ConnectionString = SQLServerConnectionstring;
                    int? newNumber = null;
                    // Example: Konto 10020, absent from tblSachkonten but present in tblDebitoren,
                    // takes newNumber from tblDebitoren, and tblKreditoren is not consulted.
                    var filter = tblSachkonten.Select("Nr=" + camt.Konto.ToString());
                    if (filter.Length > 0)
                    {
                        newNumber = cHelper.VarToInt(filter[0]["NrNeu"]);
                    }
                    // A null newNumber means the tables searched so far had no matching row, so
                    // the next table is tried.
                    if (newNumber == null)
                    {
                        filter = tblDebitoren.Select("Nr=" + camt.Konto.ToString());
                        if (filter.Length > 0)
                        {
                            newNumber = cHelper.VarToInt(filter[0]["NrNeu"]);
                        }
                    }
                    if (newNumber == null)
                    {
                        filter = tblKreditoren.Select("Nr=" + camt.Konto.ToString());
                        if (filter.Length > 0)
                        {
                            newNumber = cHelper.VarToInt(filter[0]["NrNeu"]);
                        }
                    }
                    if (newNumber != null)
                    {
                        camt.SaveToDB();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                errmessage = "CAMT Stichwörter anlegen: " + ex.Message + System.Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }

        /// <summary>
        /// Copies the whole Access table CAMTKontierung into SQL Server in one SqlBulkCopy pass,
        /// with every column as read, and adds the target client number to every row.
        /// </summary>
        private bool camtKontierungAnlegen(ref string errmessage)
        {
            try
            {
                DataTable tblCAMT = new DataTable();
                using (cConnection cn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    cn.Open();
                    using (cCommand cmd = new cCommand("SELECT * FROM CAMTKontierung", cn))
                    {
                        var dr = cmd.ExecuteReader();
                        tblCAMT.Load(dr);
                        dr.Close();
                    }
                }
                // The Mandant value is not read from Access, so the column is appended to the
                // in-memory copy and filled row by row before the bulk copy.
                tblCAMT.Columns.Add(new DataColumn() { ColumnName = "Mandant", DataType = Type.GetType("System.Int32") });
                foreach (DataRow row in tblCAMT.Rows)
                {
                    row["Mandant"] = _mandantNrSQLServer;
                }
    
                using (cConnection cn = new cConnection(cConnection.enProvider.SQLServer, SQLServerConnectionstring))
                {
                    cn.Open();
                    // SqlBulkCopy needs the underlying SqlConnection, so cn.Connection is cast.
                    // The cast relies on the connection having been created with the SQLServer
                    // provider.
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)cn.Connection))
                    {
                        bulkCopy.DestinationTableName = "CAMTKontierung";

                        // Without explicit mappings, SqlBulkCopy matches columns by position.
                        // Mapping each column to the same name lets the Access column order
                        // differ, but every source column name must exist in the target
                        // CAMTKontierung table.
                        foreach (DataColumn c in tblCAMT.Columns)
                        {
                            bulkCopy.ColumnMappings.Add(new SqlBulkCopyColumnMapping(c.ColumnName, c.ColumnName));
                        }
                        bulkCopy.WriteToServer(tblCAMT);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                errmessage = "CAMT Kontierung anlegen: " + ex.Message + System.Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }

        /// <summary>
        /// Transfers SEPA transfers that have not been exported yet (Exportiert = false), together
        /// with their positions, and reports them under the OffenePosten step. The ordering party
        /// number is resolved in the Sachkonten, Debitoren and Kreditoren tables in that order.
        /// Transfers that resolve in none of them are skipped.
        /// </summary>
        private bool sepaUeberweisungAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            int i = 0;
            int count = 0;
            try
            {
                DataTable tblSepa = new DataTable();
                using (cConnection cn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    cn.Open();
                    using (cCommand cmd = new cCommand("SELECT Nr FROM EDIFACT_Ueberweisung WHERE Exportiert=@Exportiert", cn))
                    {
                        cmd.Parameters.Add(new cParameter("@Exportiert", false));
                        var dr = cmd.ExecuteReader();
                        tblSepa.Load(dr);
                        dr.Close();
                    }
                }

                i = 0;
                count = tblSepa.Rows.Count;
                foreach (DataRow row in tblSepa.Rows)
                {
                    i++;
                    progress.Report(new cMandantenUebernahmeProgress("Übernehme SEPA Überweisung " + i.ToString() + " von " + count.ToString(), cMandantenUebernahmeProgress.enProgressStep.OffenePosten));
                    SEPA.cSEPAUeberweisung su = new SEPA.cSEPAUeberweisung(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                    ListDictionary conditions = new ListDictionary();
                    conditions.Add("Nr", cHelper.VarToInt(row["Nr"]));
                    su.LoadFromDB(null, conditions);
                    su.Provider = cConnection.enProvider.SQLServer;
                    su.ConnectionString = SQLServerConnectionstring;
                    su.Geladen = false;
                    su.Mandant = _mandantNrSQLServer;
                    // The Access booking date, number and split number are cleared on the transfer
                    // itself.
                    su.Buchungdatum = null;
                    su.Buchungnr = null;
                    su.BuchungSplitnr = null;

                    int? newNumber = null;
                    // Example: Auftraggebernr 1200 found only in tblKreditoren with NrNeu 57 gives
                    // newNumber 57 after the two earlier lookups come back empty.
                    var filter = tblSachkonten.Select("Nr=" + su.Auftraggebernr.ToString());
                    if (filter.Length > 0)
                    {
                        newNumber = cHelper.VarToInt(filter[0]["NrNeu"]);
                    }
                    if (newNumber == null)
                    {
                        filter = tblDebitoren.Select("Nr=" + su.Auftraggebernr.ToString());
                        if (filter.Length > 0)
                        {
                            newNumber = cHelper.VarToInt(filter[0]["NrNeu"]);
                        }
                    }
                    if (newNumber == null)
                    {
                        filter = tblKreditoren.Select("Nr=" + su.Auftraggebernr.ToString());
                        if (filter.Length > 0)
                        {
                            newNumber = cHelper.VarToInt(filter[0]["NrNeu"]);
                        }
                    }
                    if (newNumber != null)
                    {
                        // The currency must map through tblWaehrungen. A missing row throws and
                        // aborts the method, including any transfers that come after it.
                        su.Waehrungennr = cHelper.VarToInt(tblWaehrungen.Select("Nr=" + su.Waehrungennr.ToString())[0]["NrNeu"]);
                        foreach (var position in su.Positionen)
                        {
                            position.Provider = RalvaFen.cConnection.enProvider.SQLServer;
                            position.ConnectionString = SQLServerConnectionstring;
                            // Each recipient number is resolved in the same three-table order as
                            // the ordering party.
                            int? newPositionNumber = null;
                            var positionNr = tblSachkonten.Select("Nr=" + position.Empfaengernr.ToString());
                            if (positionNr.Length > 0)
                            {
                                newPositionNumber = cHelper.VarToInt(positionNr[0]["NrNeu"]);
                            }
                            if (newPositionNumber == null)
                            {
                                positionNr = tblDebitoren.Select("Nr=" + position.Empfaengernr.ToString());
                                if (positionNr.Length > 0)
                                {
                                    newPositionNumber = cHelper.VarToInt(positionNr[0]["NrNeu"]);
                                }
                            }
                            if (newPositionNumber == null)
                            {
                                positionNr = tblKreditoren.Select("Nr=" + position.Empfaengernr.ToString());
                                if (positionNr.Length > 0)
                                {
                                    newPositionNumber = cHelper.VarToInt(positionNr[0]["NrNeu"]);
                                }
                            }
                            // newPositionNumber.Value throws InvalidOperationException when the
                            // recipient was found in none of the three tables. The outer catch
                            // turns that into false for the whole method.
                            position.Empfaengernr = newPositionNumber.Value;
                        }

                        // Positions were already redirected to SQL Server above, before the
                        // transfer is saved.
                        su.SaveToDB(null);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                errmessage = "SEPA Überweisungen anlegen: " + ex.Message + System.Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }

        /// <summary>
        /// Transfers all suppliers and builds tblLieferanten as the old-to-new number map for later
        /// steps. The table is recreated on each call and holds the Access Nr. It gets an Int32
        /// NrNeu column, which is filled with whatever l.Nr holds after SaveToDB.
        /// </summary>
        private bool lieferantenAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            int i = 0;
            int count = 0;
            try
            {
                using (cConnection cn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    cn.Open();
                    using (cCommand cmd = new cCommand("SELECT Nr FROM Lieferanten", cn))
                    {
                        this.tblLieferanten = new DataTable();
                        var dr = cmd.ExecuteReader();
                        this.tblLieferanten.Load(dr);
                        dr.Close();
                    }
                }
                // NrNeu is added after loading because the Access query returns only Nr. Rows not
                // reached because of an earlier exception keep NrNeu as DBNull.
                this.tblLieferanten.Columns.Add(new DataColumn() { ColumnName = "NrNeu", DataType = Type.GetType("System.Int32") });

                i = 0;
                count = this.tblLieferanten.Rows.Count;
                foreach (DataRow row in this.tblLieferanten.Rows)
                {
                    i++;
                    progress.Report(new cMandantenUebernahmeProgress("Übernehme Lieferant " + i.ToString() + " von " + count.ToString(), cMandantenUebernahmeProgress.enProgressStep.Personenkonten));
                    cLieferant l = new cLieferant(AccessProgrammdatenbankConnectionstring, RalvaFen.cConnection.enProvider.Access);
                    ListDictionary conditions = new ListDictionary();
                    conditions.Add("Nr", cHelper.VarToInt(row["Nr"]));
                    l.LoadFromDB(null, conditions);
                    l.Provider = RalvaFen.cConnection.enProvider.SQLServer;
                    l.ConnectionString = SQLServerConnectionstring;
                    l.Mandant = this._mandantNrSQLServer;
                    l.Geladen = false;
                    l.SaveToDB();
                    // Example: if supplier 3 has Nr 118 after saving, the row maps 3 to 118.
                    // webAnlegen, and afaAnlegen for EA clients, then rewrite LieferantenNr 3 as
                    // 118.
                    row["NrNeu"] = l.Nr;
                }
                return true;
            }
            catch (Exception ex)
            {
                errmessage = "Lieferanten anlegen: " + ex.Message + System.Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }

        /// <summary>
        /// Copies the FON protocol entries into SQL Server via SqlBulkCopy, with the listed columns
        /// only, and adds the target client number. The Access key column is not selected.
        /// </summary>
        private bool fonProtokollAnlegen(ref string errmessage)
        {
            try
            {
                DataTable tblFONPro = new DataTable();
                using (cConnection cn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    cn.Open();
                    using (cCommand cmd = new cCommand("SELECT Datum, Datei, MeldeZeitraumStart, MeldeZeitraumEnde, Art, Databox, Paketnummer FROM FONProtokoll", cn))
                    {
                        var dr = cmd.ExecuteReader();
                        tblFONPro.Load(dr);
                        dr.Close();
                    }
                }
                // Mandant is stamped on every row in the same way as in camtKontierungAnlegen.
                tblFONPro.Columns.Add(new DataColumn() { ColumnName = "Mandant", DataType = Type.GetType("System.Int32") });
                foreach (DataRow row in tblFONPro.Rows)
                {
                    row["Mandant"] = _mandantNrSQLServer;
                }

                using (cConnection cn = new cConnection(cConnection.enProvider.SQLServer, SQLServerConnectionstring))
                {
                    cn.Open();
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)cn.Connection))
                    {
                        bulkCopy.DestinationTableName = "FONProtokoll";

                        // Columns are mapped by name, so the seven selected columns plus Mandant
                        // must exist under the same names in the target FONProtokoll table.
                        foreach (DataColumn c in tblFONPro.Columns)
                        {
                            bulkCopy.ColumnMappings.Add(new SqlBulkCopyColumnMapping(c.ColumnName, c.ColumnName));
                        }
                        bulkCopy.WriteToServer(tblFONPro);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                errmessage = "FO Protokoll übernehmen: " + ex.Message + System.Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }

        #endregion
    }
    #endregion
}
