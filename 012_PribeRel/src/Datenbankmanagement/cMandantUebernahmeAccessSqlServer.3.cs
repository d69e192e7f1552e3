/*
 * Copies one client's master data from an Access database into SQL Server, one kind of record at a
 * time: banks, currencies, VAT rates, general ledger accounts, debtors and creditors. Each
 * *Anlegen method reads the source keys into a shared DataTable field and loads each record from
 * Access. It then points the object at SQL Server under the target client number, saves it, and
 * writes the number the object has after saving into an added NrNeu column. These tables serve as
 * old-to-new key maps that later steps query with Select to translate foreign keys. References
 * that may point at records not yet copied are saved as null first and filled in by the
 * *Aktualisieren methods, so those must run after every table they read has been built.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalvaFen;
using QuavoLix;
using Newtonsoft.Json;

namespace PribeRel.Datenbankmanagement
{
    /// <summary>
    /// Wird - für einen einzelnen Mandanten der Vorsystemdatenbank -  verwendet, um die Mandantendaten in eine SQL-Server-Datenbank zu übernehmen.
    /// </summary>
    public sealed partial class cMandantUebernahmeAccessSqlServer
    {
        /// <summary>
        /// Builds tblBanken as the bank key map: one row per Access bank with its old Nr and, after
        /// saving to SQL Server, its new number in NrNeu. Ledger accounts of the bank type, debtors
        /// and creditors later look up their Banknr here.
        /// </summary>
        private bool bankenAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            try
            {
                // The Access connection is held only while the key list is read; each cBank loads
                // itself through its own connection string afterwards.
                using (cConnection cnn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    cnn.Open();
                    using (cCommand cmd = new cCommand("SELECT Nr FROM Banken", cnn))
                    {
                        DbDataReader dr = cmd.ExecuteReader();
                        // Load pulls all rows into memory, so the reader is closed and the
                        // connection disposed before any row is processed; the field is replaced
                        // on each call.
                        tblBanken = new DataTable(); tblBanken.Load(dr); dr.Close();
                    }
                }
                // The Int32 NrNeu column is added after loading, so it starts empty for every row
                // and is written only after that row has been saved.
                tblBanken.Columns.Add(new DataColumn() { ColumnName = "NrNeu", DataType = System.Type.GetType("System.Int32") });
        
                int Count = 0;
                foreach (DataRow row in tblBanken.Rows)
                {
                    Count += 1;
                    // Example: with 4 banks, the third pass reports "Übernehme Bank 3 von 4".
                    progress.Report(new cMandantenUebernahmeProgress("Übernehme Bank " + Count.ToString() + " von " + tblBanken.Rows.Count.ToString(), cMandantenUebernahmeProgress.enProgressStep.Stammdaten));
        
                    cBank MyBank = new cBank(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                    ListDictionary MyList = new ListDictionary();
                    // The record is fetched by its Access Nr through a one-entry filter list keyed
                    // "Nr".
                    MyList.Add("Nr", cHelper.VarToInt(row["Nr"]));
                    MyBank.LoadFromDB(null, MyList);
                    // From here the same loaded object is retargeted: provider, connection string
                    // and client number switch to the SQL Server side, so SaveToDB writes there
                    // and not back to Access.
                    MyBank.Provider = cConnection.enProvider.SQLServer;
                    MyBank.ConnectionString = SQLServerConnectionstring;
                    MyBank.Mandant = this._mandantNrSQLServer;
                    MyBank.Geaendert_am = DateTime.Now;
                    MyBank.Geaendert_von = this.Systembenutzerbezeichnung;
                    // Geladen is set to false before saving, so the object is no longer marked as
                    // loaded when it goes to SQL Server.
                    MyBank.Geladen = false;
                    MyBank.ConnectionString = SQLServerConnectionstring;
                    MyBank.SaveToDB(null, null, null);
                    // The Nr read after SaveToDB is the key the bank has in SQL Server; keeping it
                    // beside the old Nr is what lets later steps translate references.
                    row["NrNeu"] = MyBank.Nr;
                }
                return true;
            }
            catch (Exception ex)
            {
                // The error text joins a step label, the exception message and the stack trace;
                // the method returns false instead of throwing, and banks saved before the failure
                // are not undone here.
                errmessage = "Banken anlegen " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }
    
        #region Private Methods
        /// <summary>
        /// Same pattern as bankenAnlegen, but for currencies and without progress reports; it fills
        /// tblWaehrungen, through which bank-type accounts, debtors and creditors translate their
        /// Waehrungennr.
        /// </summary>
        private bool waehrungenAnlegen(ref string errmessage)
        {
            try
            {
                using (cConnection cnn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    cnn.Open();
                    using (cCommand cmd = new cCommand("SELECT Nr FROM Waehrungen", cnn))
                    {
                        DbDataReader dr = cmd.ExecuteReader();
                        tblWaehrungen = new DataTable(); tblWaehrungen.Load(dr); dr.Close();
                    }
                }
                tblWaehrungen.Columns.Add(new DataColumn() { ColumnName = "NrNeu", DataType = System.Type.GetType("System.Int32") });
                foreach (DataRow row in tblWaehrungen.Rows)
                {
                    cWaehrung MyWaehrung = new cWaehrung(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                    ListDictionary MyList = new ListDictionary();
                    MyList.Add("Nr", cHelper.VarToInt(row["Nr"]));
                    MyWaehrung.LoadFromDB(null, MyList);
                    MyWaehrung.Provider = cConnection.enProvider.SQLServer;
                    MyWaehrung.ConnectionString = SQLServerConnectionstring;
                    MyWaehrung.Mandant = this._mandantNrSQLServer;
                    MyWaehrung.Geaendert_am = DateTime.Now;
                    MyWaehrung.Geaendert_von = this.Systembenutzerbezeichnung;
                    MyWaehrung.Geladen = false;
                    MyWaehrung.ConnectionString = SQLServerConnectionstring;
                    MyWaehrung.SaveToDB(null, null, null);
                    row["NrNeu"] = MyWaehrung.Nr;
                }
                return true;
            }
            catch (Exception ex)
            {
                errmessage = "Währungen anlegen: " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }
        /// <summary>
        /// Builds tblUSt, the VAT rate key map. The Skonto and EVB columns are selected with Nr
        /// because they point at ledger accounts that have no SQL Server number yet; they are saved
        /// as null here and restored by ustAktualisieren once tblSachkonten is filled.
        /// </summary>
        private bool ustAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            try
            {
                using (cConnection cnn = new cConnection(cConnection.enProvider.Access, this.AccessProgrammdatenbankConnectionstring))
                {
                    cnn.Open();
                    using (cCommand cmd = new cCommand("SELECT Nr, ErhalteneSkonti, GewaehrteSkonti, EVB FROM USt", cnn))
                    {
                        DbDataReader dr = cmd.ExecuteReader(); this.tblUSt = new DataTable(); this.tblUSt.Load(dr); dr.Close();
                    }
                }
                tblUSt.Columns.Add(new DataColumn() { ColumnName = "NrNeu", DataType = Type.GetType("System.Int32") });
                int Count = 0;
                // AnzahlGesamt is read once; the row count does not change during the loop.
                int AnzahlGesamt = tblUSt.Rows.Count;
                foreach (DataRow row in tblUSt.Rows)
                {
                    cUSt MyUSt = new cUSt(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                    ListDictionary MyList = new ListDictionary();
                    MyList.Add("Nr", cHelper.VarToInt(row["Nr"]));
                    MyUSt.LoadFromDB(null, MyList);
                    Count += 1;
                    // The message uses the rate's Bezeichnung, so it can only be reported after
                    // LoadFromDB.
                    progress.Report(new cMandantenUebernahmeProgress("Erstelle USt-Satz " + MyUSt.Bezeichnung + " (" + Count.ToString() + " von " + AnzahlGesamt.ToString() + ")", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));
                    MyUSt.Provider = cConnection.enProvider.SQLServer;
                    MyUSt.ConnectionString = this.SQLServerConnectionstring;
                    MyUSt.Mandant = this._mandantNrSQLServer;
                    // These three fields still hold Access account numbers, which do not match the
                    // SQL Server keys; they stay null until ustAktualisieren sets the translated
                    // values.
                    MyUSt.ErhalteneSkonti = null;
                    MyUSt.GewaehrteSkonti = null;
                    MyUSt.EVB = null;
                    MyUSt.Geladen = false;
                    MyUSt.Geaendert_am = DateTime.Now;
                    MyUSt.Geaendert_von = this.Systembenutzerbezeichnung;
                    MyUSt.SaveToDB(null, null, null);
                    row["NrNeu"] = MyUSt.Nr;
                }
                return true;
            }
            catch (Exception ex)
            {
                errmessage = "USt anlegen: " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }
        /// <summary>
        /// Builds tblSachkonten, the key map for general ledger accounts, and saves each account to
        /// SQL Server with its cross-references cleared. All reference columns are kept in the
        /// table, so sachkontenAktualisieren can translate them later without reading Access again.
        /// </summary>
        private bool sachkontenAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            try
            {
                using (cConnection cnn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    cnn.Open();
                    // Selects every account that is neither a debtor nor a creditor account, plus
                    // the creditor accounts flagged KrediSachkonto. kreditorenAnlegen relies on
                    // these flagged accounts being mapped here. Rows come in Kontonummer order,
                    // which is also the order of the progress messages.
                    using (cCommand cmd = new cCommand("SELECT Nr, USt, USt_verbuchen_auf_Konto, VSt_verbuchen_auf_Konto, Gliederungskennzahl_Soll, Gliederungskennzahl_Haben, Gliederungskennzahl_KER, Waehrungennr, Banknr, Umsatzsteuerland FROM Konten WHERE (Sachkontoart<>@Debitorenkonto AND Sachkontoart<>@Kreditorenkonto) OR (Sachkontoart=@Kreditorenkonto2 AND KrediSachkonto=@KrediSachkonto) ORDER BY Kontonummer", cnn))
                    {
                        // The creditor account type is passed twice under different names because
                        // the query uses that value in two conditions.
                        cmd.Parameters.Add(new cParameter("@Debitorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto));
                        cmd.Parameters.Add(new cParameter("@Kreditorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto));
                        cmd.Parameters.Add(new cParameter("@Kreditorenkonto2", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto));
                        cmd.Parameters.Add(new cParameter("@Kredisachkonto", true));
                        DbDataReader dr = cmd.ExecuteReader();
                        tblSachkonten = new DataTable(); tblSachkonten.Load(dr); dr.Close();
                    }
                }
                tblSachkonten.Columns.Add(new DataColumn() { ColumnName = "NrNeu", DataType = System.Type.GetType("System.Int32") });
                int Count = 0;
                int AnzahlGesamt = tblSachkonten.Rows.Count;
                foreach (DataRow row in tblSachkonten.Rows)
                {
                    cSachkonto MySachkonto = new cSachkonto(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                    ListDictionary MyList = new ListDictionary();
                    MyList.Add("Nr", cHelper.VarToInt(row["Nr"]));
                    MySachkonto.LoadFromDB(null, MyList);
                    Count += 1;
                    progress.Report(new cMandantenUebernahmeProgress("Erstelle Sachkonto " + MySachkonto.Kontonummer + " (" + Count.ToString() + " von " + AnzahlGesamt.ToString() + ")", cMandantenUebernahmeProgress.enProgressStep.Sachkonten));
                    MySachkonto.Provider = cConnection.enProvider.SQLServer;
                    MySachkonto.ConnectionString = SQLServerConnectionstring;
                    MySachkonto.Mandant = this._mandantNrSQLServer;
                    // Accounts also receive the target business year, which banks, currencies and
                    // VAT rates do not.
                    MySachkonto.Wirtschaftsjahr = this._wirtschaftsjahrNr;
                    // Accounts reference each other through the posting accounts, and also VAT
                    // rates, countries and classification codes. Those targets may not have new
                    // numbers yet, so every such reference is saved as null and set in
                    // sachkontenAktualisieren. Waehrungennr and Banknr are not cleared: the Access
                    // values are saved unchanged, and the second pass replaces them only for bank
                    // accounts.
                    MySachkonto.USt_verbuchen_auf_Konto = null;
                    MySachkonto.VSt_verbuchen_auf_Konto = null;
                    MySachkonto.Gliederungskennzahl_Soll = null;
                    MySachkonto.Gliederungskennzahl_Haben = null;
                    MySachkonto.Gliederungskennzahl_KER = null;
                    MySachkonto.USt = null;
                    MySachkonto.Umsatzsteuerland = null;
                    MySachkonto.Geaendert_am = cHelper.NowOLEDBCompliant();
                    MySachkonto.Geaendert_von = this.Systembenutzerbezeichnung;
                    MySachkonto.Geladen = false;
                    MySachkonto.HistorieUnterdruecken = true;
                    MySachkonto.SaveToDB(null, null, null);
                    row["NrNeu"] = MySachkonto.Nr;
                }
                return true;
            }
            catch (Exception ex)
            {
                errmessage = "Sachkonten anlegen: " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }
        /// <summary>
        /// Second pass over the accounts. It reloads each one from SQL Server by NrNeu and replaces
        /// the references cleared by sachkontenAnlegen with new numbers from the key maps.
        /// tblSachkonten, tblUSt, tblLaender, tblGliederungskennzahlen, tblWaehrungen and tblBanken
        /// must all hold their NrNeu columns before it is called.
        /// </summary>
        private bool sachkontenAktualisieren(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            try
            {
                int Count = 0;
                int AnzahlGesamt = tblSachkonten.Rows.Count;
                foreach (DataRow row in tblSachkonten.Rows)
                {
                    // The object now comes from SQL Server, so provider, connection string and
                    // client are not set again; only the business year and the references change.
                    cSachkonto MySachkonto = new cSachkonto(SQLServerConnectionstring, cConnection.enProvider.SQLServer);
                    ListDictionary MyList = new ListDictionary();
                    MyList.Add("Nr", cHelper.VarToInt(row["NrNeu"]));
                    MySachkonto.LoadFromDB(null, MyList);
                    MySachkonto.Wirtschaftsjahr = _wirtschaftsjahrNr;

                    Count += 1;
                    progress.Report(new cMandantenUebernahmeProgress("Aktualisiere Sachkonto " + MySachkonto.Kontonummer + " (" + Count.ToString() + " von " + AnzahlGesamt.ToString() + ")", cMandantenUebernahmeProgress.enProgressStep.Sachkonten));
                    // Each reference follows one rule: 0 means no reference and is skipped;
                    // otherwise the old number is looked up in the matching key map and, if found,
                    // its NrNeu is assigned. Example: the row has USt = 3 and tblUSt holds Nr 3
                    // with NrNeu 17, so the account gets USt = 17. If no row has Nr 3, USt stays
                    // null from the first pass.
                    if (cHelper.VarToInt(row["USt"]) != 0)
                    {
                        DataRow[] rows = tblUSt.Select("Nr=" + cHelper.VarToInt(row["USt"]).ToString());
                        if (rows.Length != 0)
                            MySachkonto.USt = cHelper.VartoIntNull(rows[0]["NrNeu"]);
                    }
                    if (cHelper.VarToInt(row["VSt_verbuchen_auf_Konto"]) != 0)
                    {
                        // Posting accounts are looked up in tblSachkonten itself; this works
                        // because every selected account was saved and mapped before this loop.
                        DataRow[] rows = tblSachkonten.Select("Nr=" + cHelper.VarToInt(row["VSt_verbuchen_auf_Konto"]).ToString());
                        if (rows.Length != 0)
                            MySachkonto.VSt_verbuchen_auf_Konto = cHelper.VartoIntNull(rows[0]["NrNeu"]);
                    }
                    if (cHelper.VarToInt(row["USt_verbuchen_auf_Konto"]) != 0)
                    {
                        DataRow[] rows = tblSachkonten.Select("Nr=" + cHelper.VarToInt(row["USt_verbuchen_auf_Konto"]).ToString());
                        if (rows.Length != 0)
                            MySachkonto.USt_verbuchen_auf_Konto = cHelper.VartoIntNull(rows[0]["NrNeu"]);
                    }
        
                    // Country numbers are translated through tblLaender, which this method only
                    // reads.
                    if (cHelper.VarToInt(row["Umsatzsteuerland"]) != 0)
                    {
                        DataRow[] rows = tblLaender.Select("Nr=" + cHelper.VarToInt(row["Umsatzsteuerland"]).ToString());
                        if (rows.Length != 0)
                            MySachkonto.Umsatzsteuerland = cHelper.VartoIntNull(rows[0]["NrNeu"]);
                    }
                    // The Soll, Haben and KER classification codes all translate through the same
                    // tblGliederungskennzahlen map.
                    if (cHelper.VarToInt(row["Gliederungskennzahl_Soll"]) != 0)
                    {
                        DataRow[] rows = tblGliederungskennzahlen.Select("Nr=" + cHelper.VarToInt(row["Gliederungskennzahl_Soll"]).ToString());
                        if (rows.Length != 0)
                            MySachkonto.Gliederungskennzahl_Soll = cHelper.VartoIntNull(rows[0]["NrNeu"]);
                    }
                    if (cHelper.VarToInt(row["Gliederungskennzahl_Haben"]) != 0)
                    {
                        DataRow[] rows = tblGliederungskennzahlen.Select("Nr=" + cHelper.VarToInt(row["Gliederungskennzahl_Haben"]).ToString());
                        if (rows.Length != 0)
                            MySachkonto.Gliederungskennzahl_Haben = cHelper.VartoIntNull(rows[0]["NrNeu"]);
                    }
                    if (cHelper.VarToInt(row["Gliederungskennzahl_KER"]) != 0)
                    {
                        DataRow[] rows = tblGliederungskennzahlen.Select("Nr=" + cHelper.VarToInt(row["Gliederungskennzahl_KER"]).ToString());
                        if (rows.Length != 0)
                            MySachkonto.Gliederungskennzahl_KER = cHelper.VartoIntNull(rows[0]["NrNeu"]);
                    }
                    // Currency and bank are translated only for accounts of the bank type; other
                    // accounts keep the Waehrungennr and Banknr saved in the first pass. The
                    // currency key is handled with the short conversion helpers.
                    if (MySachkonto.Sachkontoart == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank && cHelper.VarToShort(row["Waehrungennr"]) != 0)
                    {
                        DataRow[] rows = tblWaehrungen.Select("Nr=" + cHelper.VarToShort(row["Waehrungennr"]).ToString());
                        if (rows.Length != 0)
                            MySachkonto.Waehrungennr = cHelper.VarToShortNull(rows[0]["NrNeu"]);
                    }
                    if (MySachkonto.Sachkontoart == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank && cHelper.VarToInt(row["Banknr"]) != 0)
                    {
                        DataRow[] rows = tblBanken.Select("Nr=" + cHelper.VarToInt(row["Banknr"]).ToString());
                        if (rows.Length != 0)
                            MySachkonto.Banknr = cHelper.VartoIntNull(rows[0]["NrNeu"]);
                    }
                    MySachkonto.HistorieUnterdruecken = true;
                    // No NrNeu is written in this pass; the mapping from sachkontenAnlegen stays
                    // as it is.
                    MySachkonto.SaveToDB(null, null, null);
                }
                return true;
            }
            catch (Exception ex)
            {
                errmessage = "Sachkonten aktualisieren: " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }
        /// <summary>
        /// Second pass over the VAT rates. It reloads each rate from SQL Server by NrNeu and sets
        /// the GewaehrteSkonti, ErhalteneSkonti and EVB accounts from tblSachkonten, so it must run
        /// after sachkontenAnlegen.
        /// </summary>
        private bool ustAktualisieren(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            try
            {
                int Count = 0;
                int AnzahlGesamt = tblUSt.Rows.Count;
                foreach (DataRow row in tblUSt.Rows)
                {
                    cUSt MyUSt = new cUSt(SQLServerConnectionstring, cConnection.enProvider.SQLServer);
                    ListDictionary MyList = new ListDictionary();
                    MyList.Add("Nr", cHelper.VarToInt(row["NrNeu"]));
                    MyUSt.LoadFromDB(null, MyList);
                    Count += 1;
                    // Progress is reported under the Sachkonten step, not under Stammdaten as in
                    // ustAnlegen.
                    progress.Report(new cMandantenUebernahmeProgress("Aktualisiere USt-Satz " + MyUSt.Bezeichnung + " (" + Count.ToString() + " von " + AnzahlGesamt.ToString() + ")", cMandantenUebernahmeProgress.enProgressStep.Sachkonten));
                    // Same zero-means-none rule as in sachkontenAktualisieren; an old account
                    // number with no row in tblSachkonten leaves the field null.
                    if (cHelper.VarToInt(row["GewaehrteSkonti"]) != 0)
                    {
                        DataRow[] rows = this.tblSachkonten.Select("Nr=" + cHelper.VarToInt(row["GewaehrteSkonti"]).ToString());
                        if (rows.Length != 0)
                            MyUSt.GewaehrteSkonti = cHelper.VartoIntNull(rows[0]["NrNeu"]);
                    }
                    if (cHelper.VarToInt(row["ErhalteneSkonti"]) != 0)
                    {
                        DataRow[] rows = tblSachkonten.Select("Nr=" + cHelper.VarToInt(row["ErhalteneSkonti"]).ToString());
                        if (rows.Length != 0)
                            MyUSt.ErhalteneSkonti = cHelper.VartoIntNull(rows[0]["NrNeu"]);
                    }
                    if (cHelper.VarToInt(row["EVB"]) != 0)
                    {
                        DataRow[] rows = tblSachkonten.Select("Nr=" + cHelper.VarToInt(row["EVB"]).ToString());
                        if (rows.Length != 0)
                            MyUSt.EVB = cHelper.VartoIntNull(rows[0]["NrNeu"]);
                    }
                    // This pass sets only the three account fields before saving.
                    MyUSt.SaveToDB(null, null, null);
                }
                return true;
            }
            catch (Exception ex)
            {
                errmessage = "USt aktualisieren" + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }
        /// <summary>
        /// Builds tblDebitoren and creates each debtor in SQL Server, translating its references
        /// through the key maps as it goes. Ledger accounts, payment terms, assignment notes,
        /// currencies and banks must already be mapped, so tblSachkonten, tblZahlungsziele,
        /// tblZessionsvermerke, tblWaehrungen and tblBanken must carry NrNeu before this runs.
        /// </summary>
        private bool debitorenAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            try
            {
                using (cConnection cnn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    cnn.Open();
                    using (cCommand cmd = new cCommand("SELECT Nr, DBKontoNr, Waehrungennr, Banknr FROM Konten WHERE Sachkontoart=@Debitorenkonto", cnn))
                    {
                        cmd.Parameters.Add(new cParameter("@Debitorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto));
                        DbDataReader dr = cmd.ExecuteReader();
                        tblDebitoren = new DataTable(); tblDebitoren.Load(dr); dr.Close();
                    }
                }
                tblDebitoren.Columns.Add(new DataColumn() { ColumnName = "NrNeu", DataType = System.Type.GetType("System.Int32") });
                int Count = 0;
                int AnzahlGesamt = tblDebitoren.Rows.Count;
                foreach (DataRow row in tblDebitoren.Rows)
                {
                    cDebitor MyDebitor = new cDebitor(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                    ListDictionary MyList = new ListDictionary();
                    MyList.Add("Nr", cHelper.VarToInt(row["Nr"]));
                    MyDebitor.LoadFromDB(null, MyList);
                    Count += 1;
                    progress.Report(new cMandantenUebernahmeProgress("Erstelle Debitor " + MyDebitor.Kontonummer + " (" + Count.ToString() + " von " + AnzahlGesamt.ToString() + ")", cMandantenUebernahmeProgress.enProgressStep.Personenkonten));
                    // DBKontoNr is looked up without a zero check; if no account has that number,
                    // the Access value is kept.
                    DataRow[] rows = tblSachkonten.Select("Nr=" + MyDebitor.DBKontoNr.ToString());
                    if (rows.Length != 0)
                        MyDebitor.DBKontoNr = cHelper.VarToInt(rows[0]["NrNeu"]);


                    // The nullable references are translated only when set; a value with no
                    // matching row stays at its Access number and is not set to null.
                    if (MyDebitor.Zahlungszielnr != null)
                    {
                        rows = tblZahlungsziele.Select("Nr=" + MyDebitor.Zahlungszielnr.Value.ToString());
                        if (rows.Length != 0)
                            MyDebitor.Zahlungszielnr = cHelper.VarToInt(rows[0]["NrNeu"]);
                    }
                    if (MyDebitor.ZessionsvermerkNr != null)
                    {
                        rows = tblZessionsvermerke.Select("Nr=" + MyDebitor.ZessionsvermerkNr.Value.ToString());
                        if (rows.Length != 0)
                            MyDebitor.ZessionsvermerkNr = cHelper.VarToInt(rows[0]["NrNeu"]);
                    }
                    if (MyDebitor.Waehrungennr != null)
                    {
                        rows = tblWaehrungen.Select("Nr=" + MyDebitor.Waehrungennr.Value.ToString());
                        if (rows.Length != 0)
                            MyDebitor.Waehrungennr = cHelper.VarToShortNull(rows[0]["NrNeu"]);
                    }
                    if (MyDebitor.Banknr != null)
                    {
                        rows = tblBanken.Select("Nr=" + MyDebitor.Banknr.Value.ToString());
                        if (rows.Length != 0)
                            MyDebitor.Banknr = cHelper.VartoIntNull(rows[0]["NrNeu"]);
                    }


                    // The contra accounts in Konten_Zusatz are cleared and are not translated in
                    // this method.
                    MyDebitor.Konten_Zusatz.GegenKontoNrSoll = null;
                    MyDebitor.Konten_Zusatz.GegenKontoNrHaben = null;
                    // A ReferenzUnterzeichnungsdatum whose short date text equals "01.01.0100" is
                    // cleared; the text comes from the current culture's short date pattern.
                    if (MyDebitor.Konten_Zusatz.ReferenzUnterzeichnungsdatum!= null)
                    {
                        if(((DateTime)MyDebitor.Konten_Zusatz.ReferenzUnterzeichnungsdatum).ToShortDateString().Equals("01.01.0100")) MyDebitor.Konten_Zusatz.ReferenzUnterzeichnungsdatum = null;
                    }

                    MyDebitor.Provider = cConnection.enProvider.SQLServer;
                    MyDebitor.ConnectionString = SQLServerConnectionstring;
                    MyDebitor.Mandant = this._mandantNrSQLServer;
                    MyDebitor.Geladen = false;
                    MyDebitor.Wirtschaftsjahr = this._wirtschaftsjahrNr;

                    MyDebitor.HistorieUnterdruecken = true;

                    // A second check on the same date converts it to a string and parses it back.
                    // The value is cleared if parsing fails, or if ToOADate gives 0 or less, which
                    // holds for dates at or before the OLE Automation base date. An empty string
                    // skips the block.
                    var jsonstring = cHelper.VarToString(MyDebitor.Konten_Zusatz.ReferenzUnterzeichnungsdatum);
                    if (!string.IsNullOrEmpty(jsonstring))
                    {
                        DateTime tmpDatum;
                        if (DateTime.TryParse(jsonstring, out tmpDatum))
                        {
                            if (tmpDatum.ToOADate() <= 0) MyDebitor.Konten_Zusatz.ReferenzUnterzeichnungsdatum = null;

                        }
                            else MyDebitor.Konten_Zusatz.ReferenzUnterzeichnungsdatum = null;
                    }


                    MyDebitor.Geaendert_am = DateTime.Now;
                    MyDebitor.Geaendert_von = this.Systembenutzerbezeichnung;
                    MyDebitor.SaveToDB(null, null, null);
                    // NrNeu receives the debtor's SQL Server number, making tblDebitoren the key
                    // map for debtors.
                    row["NrNeu"] = MyDebitor.Nr;
                }


                return true;
            }
            catch (Exception ex)
            {
                errmessage = "Debitoren anlegen: " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }
        /// <summary>
        /// Builds tblKreditoren. Creditor accounts flagged KrediSachkonto were already saved as
        /// ledger accounts by sachkontenAnlegen, so they are only mapped to their NrNeu from
        /// tblSachkonten. All other creditors are created the way debtors are, without the
        /// assignment note and the second date check.
        /// </summary>
        private bool kreditorenAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            try
            {
                using (cConnection cnn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    cnn.Open();
                    using (cCommand cmd = new cCommand("SELECT Nr, DBKontoNr, Waehrungennr, Banknr, KrediSachkonto FROM Konten WHERE Sachkontoart=@Kreditorenkonto", cnn))
                    {
                        cmd.Parameters.Add(new cParameter("@Kreditorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto));
                        DbDataReader dr = cmd.ExecuteReader();
                        tblKreditoren = new DataTable(); tblKreditoren.Load(dr); dr.Close();
                    }
                }
                // Count advances only for creditors that are created, so with 10 rows of which 2
                // are flagged, the last message reads "8 von 10".
                int Count = 0;
                int AnzahlGesamt = tblKreditoren.Rows.Count;
                tblKreditoren.Columns.Add(new DataColumn() { ColumnName = "NrNeu", DataType = System.Type.GetType("System.Int32") });
                foreach (DataRow row in tblKreditoren.Rows)
                {
                    // A flagged row must have a match in tblSachkonten; if none is found, the
                    // thrown exception ends the loop and the catch block returns false.
                    if (cHelper.VarToBool(row["KrediSachkonto"]) == true)
                    {
                        DataRow[] rows = tblSachkonten.Select("Nr=" + cHelper.VarToInt(row["Nr"]).ToString());
                        if (rows.Length == 0) throw new Exception("Fehler beim Ermitteln der Daten zu einem kreditorischen Sachkonto");
                        row["NrNeu"] = cHelper.VarToInt(rows[0]["NrNeu"]);
                    }
                    else
                    {
                        cKreditor MyKreditor = new cKreditor(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                        ListDictionary MyList = new ListDictionary();
                        MyList.Add("Nr", cHelper.VarToInt(row["Nr"]));
                        MyKreditor.LoadFromDB(null, MyList);
                        Count += 1;
                        progress.Report(new cMandantenUebernahmeProgress("Erstelle Kreditor " + MyKreditor.Kontonummer + " (" + Count.ToString() + " von " + AnzahlGesamt.ToString() + ")", cMandantenUebernahmeProgress.enProgressStep.Personenkonten));



                        // As with debtors, DBKontoNr and the nullable references keep their Access
                        // values when no mapping row is found.
                        DataRow[] rows = tblSachkonten.Select("Nr=" + MyKreditor.DBKontoNr.ToString());
                        if (rows.Length != 0) MyKreditor.DBKontoNr = cHelper.VarToInt(rows[0]["NrNeu"]);
                        if (MyKreditor.Zahlungszielnr != null)
                        {
                            rows = tblZahlungsziele.Select("Nr=" + MyKreditor.Zahlungszielnr.Value.ToString());
                            if (rows.Length != 0)
                                MyKreditor.Zahlungszielnr = cHelper.VarToInt(rows[0]["NrNeu"]);
                        }
                        if (MyKreditor.Waehrungennr != null)
                        {
                            rows = tblWaehrungen.Select("Nr=" + MyKreditor.Waehrungennr.Value.ToString());
                            if (rows.Length != 0)
                                MyKreditor.Waehrungennr = cHelper.VarToShortNull(rows[0]["NrNeu"]);
                        }
                        if (MyKreditor.Banknr != null)
                        {
                            rows = tblBanken.Select("Nr=" + MyKreditor.Banknr.Value.ToString());
                            if (rows.Length != 0)
                                MyKreditor.Banknr = cHelper.VartoIntNull(rows[0]["NrNeu"]);
                        }
                        // Contra accounts are cleared here, and the "01.01.0100" date check
                        // follows, both as in debtorenAnlegen.
                        MyKreditor.Konten_Zusatz.GegenKontoNrSoll = null;
                        MyKreditor.Konten_Zusatz.GegenKontoNrHaben = null;

                        if (MyKreditor.Konten_Zusatz.ReferenzUnterzeichnungsdatum != null)
                        {
                            if (((DateTime)MyKreditor.Konten_Zusatz.ReferenzUnterzeichnungsdatum).ToShortDateString().Equals("01.01.0100")) MyKreditor.Konten_Zusatz.ReferenzUnterzeichnungsdatum = null;
                        }

                        MyKreditor.Provider = cConnection.enProvider.SQLServer;
                        MyKreditor.ConnectionString = SQLServerConnectionstring;
                        MyKreditor.Mandant = this._mandantNrSQLServer;
                        MyKreditor.Geladen = false;
                        MyKreditor.Wirtschaftsjahr = this._wirtschaftsjahrNr;

                        MyKreditor.HistorieUnterdruecken = true;

                        MyKreditor.Geaendert_am = DateTime.Now;
                        MyKreditor.Geaendert_von = this.Systembenutzerbezeichnung;
                        MyKreditor.SaveToDB(null, null, null);
                        // Here NrNeu is the new creditor number, while flagged rows hold the new
                        // ledger account number, so tblKreditoren maps both kinds of keys.
                        row["NrNeu"] = MyKreditor.Nr;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // As in the other steps, creditors saved before the failure stay saved as far as
                // this method is concerned, and the step label prefixes the message.
                errmessage = "Kreditoren anlegen: " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }
        #endregion
    }
}
