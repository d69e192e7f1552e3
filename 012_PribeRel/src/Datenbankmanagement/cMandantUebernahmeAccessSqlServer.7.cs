/*
 * Copies a client's data from the Access databases into SQL Server: JAB records, print templates,
 * cost centres, cost units, calculated costs, cost allocation schemes, cost bookings, and system
 * users with their settings. Most steps read only the Nr keys from Access, load each record in
 * full as a business object from Access, point that same object's Provider and ConnectionString at
 * SQL Server, stamp the target Mandant (and Wirtschaftsjahr where it applies), and save it. The
 * cost steps keep their Access keys in class-level DataTables with an added NrNeu column holding
 * the key read back after the SQL Server save. Later steps use these tables to translate
 * references, so cost centres and cost units must be copied before schemes and bookings, and
 * calculated costs before bookings. Each method returns false and puts the message and stack trace
 * into errmessage when an exception is caught.
 */
using QuavoLix;
using System;
using System.Data;
using System.Data.Common;
using RalvaFen;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.Data.SqlClient;
using PribeRel.KoRe;
using PribeRel.Datenbankmanagement;

namespace PribeRel.Datenbankmanagement
{
    public sealed partial class cMandantUebernahmeAccessSqlServer
    {
        #region JAB
        /// <summary>
        /// Copies the Bilanzdaten, OffenzulegenderAnhang and Spiegeldaten rows of the Access
        /// program database into SQL Server under _mandantNrSQLServer and _wirtschaftsjahrNr. No
        /// old-to-new key map is kept for these rows, unlike the cost steps below.
        /// </summary>
        private bool jabDatenAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            try
            {
                // All three key lists are read over one Access connection, which is closed before
                // any SQL Server write starts. An empty table simply skips its loop.
                DataTable tblBilanzdaten = new DataTable();
                DataTable tblOffenzulegenderAnhang = new DataTable();
                DataTable tblSpiegeldaten = new DataTable();

                #region Daten einlesen
                using (cConnection connection = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    connection.Open();
                    using (cCommand cmd = new cCommand("SELECT Nr FROM JAB_Bilanzdaten", connection))
                    {
                        DbDataReader drd = cmd.ExecuteReader();
                        tblBilanzdaten.Load(drd);
                        drd.Close();
                    }
                    using (cCommand cmd = new cCommand("SELECT Nr FROM JAB_OffenzulegenderAnhang", connection))
                    {
                        DbDataReader drd = cmd.ExecuteReader();
                        tblOffenzulegenderAnhang.Load(drd);
                        drd.Close();
                    }
                    using (cCommand cmd = new cCommand("SELECT Nr FROM JAB_Spiegeldaten", connection))
                    {
                        DbDataReader drd = cmd.ExecuteReader();
                        tblSpiegeldaten.Load(drd);
                        drd.Close();
                    }
                }
                #endregion

                #region Bilanzdaten
                progress.Report(new cMandantenUebernahmeProgress("JAB Bilanzdaten übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));
                foreach (DataRow dr in tblBilanzdaten.Rows)
                {
                    // Only the Nr column was read above, so each row is loaded in full by its
                    // Access Nr before it is written.
                    cJAB_Bilanzdaten zeileAccess = new cJAB_Bilanzdaten(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                    System.Collections.Specialized.ListDictionary parameter = new System.Collections.Specialized.ListDictionary();
                    parameter.Add("Nr", cHelper.VarToInt(dr["Nr"]));
                    zeileAccess.LoadFromDB(null, parameter);

                    // The loaded object itself is pointed at SQL Server instead of being copied
                    // field by field. Provider, ConnectionString, the cleared Geladen flag and the
                    // target Mandant and Wirtschaftsjahr must all be set before SaveToDB, which is
                    // the only write for the row.
                    zeileAccess.Provider = cConnection.enProvider.SQLServer;
                    zeileAccess.ConnectionString = SQLServerConnectionstring;
                    zeileAccess.Geladen = false;
                    zeileAccess.Mandant = _mandantNrSQLServer;
                    zeileAccess.Wirtschaftsjahr = _wirtschaftsjahrNr;

                    zeileAccess.SaveToDB();
                }
                #endregion

                #region offenzul. Anhang
                progress.Report(new cMandantenUebernahmeProgress("JAB offenzulegender Anhang übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));
                foreach (DataRow dr in tblOffenzulegenderAnhang.Rows)
                {
                    // Same load, repoint and save sequence as for Bilanzdaten, applied to the
                    // offenzulegender Anhang rows.
                    cJAB_OffenzulegenderAnhang zeileAccess = new cJAB_OffenzulegenderAnhang(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                    System.Collections.Specialized.ListDictionary parameter = new System.Collections.Specialized.ListDictionary();
                    parameter.Add("Nr", cHelper.VarToInt(dr["Nr"]));
                    zeileAccess.LoadFromDB(null, parameter);

                    zeileAccess.Provider = cConnection.enProvider.SQLServer;
                    zeileAccess.ConnectionString = SQLServerConnectionstring;
                    zeileAccess.Geladen = false;
                    zeileAccess.Mandant = _mandantNrSQLServer;
                    zeileAccess.Wirtschaftsjahr = _wirtschaftsjahrNr;

                    zeileAccess.SaveToDB();
                }
                #endregion

                #region Spiegeldaten
                progress.Report(new cMandantenUebernahmeProgress("JAB Spiegeldaten übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));
                foreach (DataRow dr in tblSpiegeldaten.Rows)
                {
                    // Same sequence again for the Spiegeldaten rows; all three parts report the
                    // Stammdaten progress step.
                    cJAB_Spiegeldaten zeileAccess = new cJAB_Spiegeldaten(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                    System.Collections.Specialized.ListDictionary parameter = new System.Collections.Specialized.ListDictionary();
                    parameter.Add("Nr", cHelper.VarToInt(dr["Nr"]));
                    zeileAccess.LoadFromDB(null, parameter);

                    zeileAccess.Provider = cConnection.enProvider.SQLServer;
                    zeileAccess.ConnectionString = SQLServerConnectionstring;
                    zeileAccess.Geladen = false;
                    zeileAccess.Mandant = _mandantNrSQLServer;
                    zeileAccess.Wirtschaftsjahr = _wirtschaftsjahrNr;

                    zeileAccess.SaveToDB();
                }
                #endregion

                return true;
            }
            catch (Exception ex)
            {
                // The prefix names the step so the caller can tell which part failed. Rows saved
                // before the exception stay in SQL Server, because nothing here undoes them.
                errmessage = "JAB Daten übernehmen: " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }
        #endregion

        #region Druckvorlagen
        /// <summary>
        /// Copies print templates from the Access settings database into SQL Server. A template is
        /// skipped when its Bezeichnung and Drucktyp pair already exists there. Running the step
        /// twice therefore adds nothing, and two Access rows with the same pair end up as the first
        /// one read.
        /// </summary>
        private bool druckvorlagenAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            try
            {
                DataTable tblEines = new DataTable();

                #region Date einlesen
                using (cConnection connection = new cConnection(cConnection.enProvider.Access, AccessEinstellungenConnectionstring))
                {
                    connection.Open();
                    // Only these seven columns are carried over. Systembenutzer is not read,
                    // because the insert below sets it to a fixed value.
                    using (cCommand cmd = new cCommand("SELECT Bezeichnung, Vorlage, Drucktyp, Unloeschbar, StammdatenDesign, SaldenlisteMonatlich, VorlageBilanzGuVKer FROM Druckvorlagen", connection))
                    {
                        DbDataReader drd = cmd.ExecuteReader();
                        tblEines.Load(drd);
                        drd.Close();
                    }
                }
                #endregion


                #region Druckvorlagen anlegen
                // One SQL Server connection serves both the existence check and the insert for
                // every template. Because each insert lands on that connection before the next
                // check, duplicates within the source are caught too.
                using (cConnection connection = new cConnection(cConnection.enProvider.SQLServer, SQLServerConnectionstring))
                {
                    connection.Open();
                    int anzahl = 0;
                    int gesamt = 0;
                    gesamt = tblEines.Rows.Count;

                    foreach (DataRow dr in tblEines.Rows)
                    {
                        anzahl++;
                        // Progress is reported before the check, so skipped templates still count.
                        // With 5 templates of which 2 already exist, the messages still run from 1
                        // to 5 of 5.
                        progress.Report(new cMandantenUebernahmeProgress("Übernehme " + anzahl.ToString() + " von " + gesamt.ToString() + " Druckvorlagen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));

                        // gucken ob vorhanden
                        using (cCommand cmd = new cCommand("SELECT COUNT(Nr) AS myCounter FROM Druckvorlagen WHERE Bezeichnung=@Bezeichnung AND Drucktyp=@Drucktyp", connection))
                        {
                            cmd.Parameters.Add(new cParameter("@Bezeichnung", cHelper.VarToString(dr["Bezeichnung"])));
                            // Bezeichnung and Drucktyp are converted exactly as in the INSERT
                            // below, so the check compares the same values that would be written.
                            cmd.Parameters.Add(new cParameter("@Drucktyp", cHelper.VarToInt(dr["Drucktyp"])));
                            int anzahlTmp = cHelper.VarToInt(cmd.ExecuteScalar());
                            // continue leaves the using block, so the command is disposed before
                            // the next template.
                            if (anzahlTmp > 0) continue;
                        }

                        using (cCommand cmd = new cCommand("INSERT INTO Druckvorlagen (Systembenutzer, Bezeichnung, Vorlage, Drucktyp, Unloeschbar, StammdatenDesign, SaldenlisteMonatlich, VorlageBilanzGuVKer) VALUES (@Systembenutzer, @Bezeichnung, @Vorlage, @Drucktyp, @Unloeschbar, @StammdatenDesign, @SaldenlisteMonatlich, @VorlageBilanzGuVKer)", connection))
                        {
                            // Every copied template is stored with Systembenutzer -1, whatever it
                            // belonged to in Access.
                            cmd.Parameters.Add(new cParameter("@Systembenutzer", -1));
                            cmd.Parameters.Add(new cParameter("@Bezeichnung", cHelper.VarToString(dr["Bezeichnung"])));
                            // Vorlage is passed through as read, with no cHelper conversion,
                            // unlike the other columns.
                            cmd.Parameters.Add(new cParameter("@Vorlage", dr["Vorlage"]));
                            cmd.Parameters.Add(new cParameter("@Drucktyp", cHelper.VarToInt(dr["Drucktyp"])));
                            cmd.Parameters.Add(new cParameter("@Unloeschbar", cHelper.VarToBool(dr["Unloeschbar"])));
                            cmd.Parameters.Add(new cParameter("@StammdatenDesign", cHelper.VarToBool(dr["StammdatenDesign"])));
                            cmd.Parameters.Add(new cParameter("@SaldenlisteMonatlich", cHelper.VarToBool(dr["SaldenlisteMonatlich"])));
                            cmd.Parameters.Add(new cParameter("@VorlageBilanzGuVKer", cHelper.VarToBool(dr["VorlageBilanzGuVKer"])));
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                #endregion
                return true;
            }
            catch (Exception ex)
            {
                errmessage = "Druckvorlagen übernehmen: " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }
        #endregion

        #region Kostenstellen
        /// <summary>
        /// Copies all cost centres and keeps the Access-to-SQL-Server key map in the field
        /// tblKostenstellen. kostenaufteilungsschemaAnlegen and kostenbuchungenAnlegen look keys up
        /// in it later. Each call replaces any earlier table.
        /// </summary>
        private bool kostenstellenAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            try
            {
                tblKostenstellen = new DataTable();
                #region Kostenstellen in temporäre Tabelle übernehmen
                using (cConnection connection = new cConnection(cConnection.enProvider.Access, AccessKoredatenbankConnectionstring))
                {
                    connection.Open();
                    // Ordering by Nummer makes the cost centres get saved in Nummer order rather
                    // than in key order.
                    using (cCommand cmd = new cCommand("SELECT Nr FROM Kostenstellen ORDER BY Nummer", connection))
                    {
                        DbDataReader rd = cmd.ExecuteReader();
                        tblKostenstellen.Load(rd);
                        rd.Close();
                    }
                }
                #endregion
                // NrNeu is added after Load, so it starts as DBNull in every row and is filled
                // only as each row is saved. If a save throws partway, the remaining rows keep
                // DBNull.
                tblKostenstellen.Columns.Add(new DataColumn() { ColumnName = "NrNeu", DataType = Type.GetType("System.Int32") });

                #region Kostenstellen übernehmen
                int i = 0;
                int anzahl = tblKostenstellen.Rows.Count;
                foreach (DataRow dr in tblKostenstellen.Rows)
                {
                    i++;
                    progress.Report(new cMandantenUebernahmeProgress("Erstelle Kostenstelle " + i.ToString() + " von " + anzahl.ToString(), cMandantenUebernahmeProgress.enProgressStep.Kostenstellen));
                    cKostenstelle kostenstelle = new cKostenstelle(AccessKoredatenbankConnectionstring, cConnection.enProvider.Access);
                    System.Collections.Specialized.ListDictionary parameter = new System.Collections.Specialized.ListDictionary();
                    parameter.Add("Nr", cHelper.VarToInt(dr["Nr"]));
                    kostenstelle.LoadFromDB(null, parameter);

                    kostenstelle.Mandant = _mandantNrSQLServer;
                    kostenstelle.Provider = cConnection.enProvider.SQLServer;
                    kostenstelle.ConnectionString = SQLServerConnectionstring;
                    kostenstelle.Geladen = false;
                    // GKZ is cleared rather than copied. The change stamp records the current time
                    // and Systembenutzerbezeichnung instead of the Access values.
                    kostenstelle.GKZ = null;
                    kostenstelle.Geaendert_am = cHelper.NowOLEDBCompliant();
                    kostenstelle.Geaendert_von = Systembenutzerbezeichnung;
                    kostenstelle.SaveToDB();

                    // The Nr the object has after SaveToDB is stored as NrNeu. For example, Access
                    // Nr 7 saved as 42 leaves the row Nr=7, NrNeu=42, and later lookups then
                    // replace 7 with 42.
                    dr["NrNeu"] = kostenstelle.Nr;
                }
                #endregion

                return true;
            }
            catch (Exception ex)
            {
                errmessage = "Kostenstellen anlegen: " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }
        #endregion

        #region Kostentraeger
        /// <summary>
        /// Same procedure as for cost centres, applied to cost units. It fills tblKostentraeger
        /// with the Nr to NrNeu map that schemes and booking positions are translated through.
        /// </summary>
        private bool kostentraegerAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            try
            {
                #region Kostenträger in temporäre Tabelle übernehmen
                tblKostentraeger = new DataTable();
                using (cConnection connection = new cConnection(cConnection.enProvider.Access, AccessKoredatenbankConnectionstring))
                {
                    connection.Open();
                    using (cCommand cmd = new cCommand("SELECT Nr FROM Kostentraeger ORDER BY Nummer", connection))
                    {
                        DbDataReader rd = cmd.ExecuteReader();
                        tblKostentraeger.Load(rd);
                        rd.Close();
                    }
                }
                #endregion
                // As with cost centres, NrNeu stays DBNull until the matching row has been saved.
                tblKostentraeger.Columns.Add(new DataColumn() { ColumnName = "NrNeu", DataType = Type.GetType("System.Int32") });

                #region Kostenträger übernehmen
                int anzahl = 0;
                int gesamt = tblKostentraeger.Rows.Count;
                foreach (DataRow dr in tblKostentraeger.Rows)
                {
                    anzahl++;
                    progress.Report(new cMandantenUebernahmeProgress("Erstelle Kostenträger " + anzahl.ToString() + " von " + gesamt.ToString(), cMandantenUebernahmeProgress.enProgressStep.Kostentraeger));

                    cKostentraeger kostentraeger = new cKostentraeger(AccessKoredatenbankConnectionstring, cConnection.enProvider.Access);
                    System.Collections.Specialized.ListDictionary parameter = new System.Collections.Specialized.ListDictionary();
                    parameter.Add("Nr", cHelper.VarToInt(dr["Nr"]));
                    kostentraeger.LoadFromDB(null, parameter);

                    kostentraeger.Mandant = _mandantNrSQLServer;
                    kostentraeger.Provider = cConnection.enProvider.SQLServer;
                    kostentraeger.ConnectionString = SQLServerConnectionstring;
                    kostentraeger.Geladen = false;
                    // GKZ and the change stamp are handled exactly as for cost centres.
                    kostentraeger.GKZ = null;
                    kostentraeger.Geaendert_am = cHelper.NowOLEDBCompliant();
                    kostentraeger.Geaendert_von = Systembenutzerbezeichnung;
                    kostentraeger.SaveToDB();

                    // This Nr to NrNeu pair is what later KostentraegerNr lookups depend on.
                    dr["NrNeu"] = kostentraeger.Nr;
                }
                #endregion

                return true;
            }
            catch (Exception ex)
            {
                errmessage = "Kostenträger anlegen: " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }
        #endregion

        #region Kosten
        /// <summary>
        /// Copies calculated costs into SQL Server and keeps their key map in tblKosten. Manual
        /// cost bookings later translate their Soll and Haben numbers through this map. This step
        /// takes no progress reporter and reads the keys unordered.
        /// </summary>
        private bool kostenAnlegen(ref string errmessage)
        {
            try
            {
                #region Kosten in temporäre Tabelle übernehmen
                tblKosten = new DataTable();
                using (cConnection connection = new cConnection(cConnection.enProvider.Access, AccessKoredatenbankConnectionstring))
                {
                    connection.Open();
                    using (cCommand cmd = new cCommand("SELECT Nr FROM Kosten", connection))
                    {
                        DbDataReader rd = cmd.ExecuteReader();
                        tblKosten.Load(rd);
                        rd.Close();
                    }
                }
                #endregion
                // NrNeu starts empty and receives kosten.Nr after each save, as in the other cost
                // tables.
                tblKosten.Columns.Add(new DataColumn() { ColumnName = "NrNeu", DataType = Type.GetType("System.Int32") });

                #region Kosten übernehmen
                foreach (DataRow dr in tblKosten.Rows)
                {
                    cKalkulatorischeKosten kosten = new cKalkulatorischeKosten(AccessKoredatenbankConnectionstring, cConnection.enProvider.Access);
                    System.Collections.Specialized.ListDictionary parameter = new System.Collections.Specialized.ListDictionary();
                    parameter.Add("Nr", cHelper.VarToInt(dr["Nr"]));
                    kosten.LoadFromDB(null, parameter);

                    kosten.Provider = cConnection.enProvider.SQLServer;
                    kosten.ConnectionString = SQLServerConnectionstring;
                    kosten.Geladen = false;
                    kosten.Mandant = _mandantNrSQLServer;
                    kosten.Geaendert_am = cHelper.NowOLEDBCompliant();
                    kosten.Geaendert_von = Systembenutzerbezeichnung;
                    kosten.SaveToDB();

                    dr["NrNeu"] = kosten.Nr;
                }
                #endregion

                return true;
            }
            catch (Exception ex)
            {
                errmessage = "Kosten anlegen: " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }
        #endregion

        #region Kostenaufteilungsschemata
        /// <summary>
        /// Copies cost allocation schemes and rewrites each position's cost centre and cost unit
        /// from Access to SQL Server numbers. tblKostenstellen and tblKostentraeger must already be
        /// filled by the earlier steps. If either is null, Select throws and the method returns
        /// false.
        /// </summary>
        private bool kostenaufteilungsschemaAnlegen(ref string errmessage)
        {
            try
            {
                #region KostenSchablonen in temporäre Tabelle übernehmen
                tblKostenschablonen = new DataTable();
                using (cConnection connection = new cConnection(cConnection.enProvider.Access, AccessKoredatenbankConnectionstring))
                {
                    connection.Open();
                    using (cCommand cmd = new cCommand("SELECT Nr FROM Schablonen", connection))
                    {
                        DbDataReader rd = cmd.ExecuteReader();
                        tblKostenschablonen.Load(rd);
                        rd.Close();
                    }
                }
                #endregion
                tblKostenschablonen.Columns.Add(new DataColumn() { ColumnName = "NrNeu", DataType = Type.GetType("System.Int32") });

                #region Schablonen übernehmen
                foreach (DataRow dr in tblKostenschablonen.Rows)
                {
                    cKostenaufteilungsschema schema = new cKostenaufteilungsschema(AccessKoredatenbankConnectionstring, cConnection.enProvider.Access);
                    System.Collections.Specialized.ListDictionary parameter = new System.Collections.Specialized.ListDictionary();
                    parameter.Add("Nr", cHelper.VarToInt(dr["Nr"]));
                    schema.LoadFromDB(null, parameter);

                    schema.Provider = cConnection.enProvider.SQLServer;
                    schema.ConnectionString = SQLServerConnectionstring;
                    schema.Mandant = _mandantNrSQLServer;
                    schema.Geaendert_am = cHelper.NowOLEDBCompliant();
                    schema.Geaendert_von = Systembenutzerbezeichnung;
                    schema.Geladen = false;
                    foreach (cKostenaufteilungsschemaPosition s in schema.Positionen)
                    {
                        // A position whose cost centre is null or 0 under VarToInt is left
                        // unchanged. Otherwise its Access Nr must be found in tblKostenstellen, or
                        // the whole step fails with a message naming the scheme.
                        if (cHelper.VarToInt(s.KostenstelleNr) != 0)
                        {
                            DataRow[] rw = tblKostenstellen.Select("Nr=" + cHelper.VarToInt(s.KostenstelleNr.Value).ToString());
                            if (rw.Length == 0) throw new Exception("Im Kostenaufteilungsschema " + schema.Bezeichnung + " konnte eine Kostenstelle nicht ermittelt werden");
                            // For example, a position with KostenstelleNr 7 and the map row Nr=7,
                            // NrNeu=42 is saved with 42.
                            s.KostenstelleNr = cHelper.VarToInt(rw[0]["NrNeu"]);
                        }
                        // Cost units follow the same rule, using the tblKostentraeger map.
                        if (cHelper.VarToInt(s.KostentraegerNr) != 0)
                        {
                            DataRow[] rw = tblKostentraeger.Select("Nr=" + cHelper.VarToInt(s.KostentraegerNr.Value).ToString());
                            if (rw.Length == 0) throw new Exception("Im Kostenaufteilungsschema " + schema.Bezeichnung + " konnte ein Kostenträger nicht ermittelt werden");
                            s.KostentraegerNr = cHelper.VarToInt(rw[0]["NrNeu"]);
                        }
                    }
                    // All positions are rewritten in memory before this one save, so the scheme
                    // reaches SQL Server only with translated numbers. A scheme with one
                    // unresolved position is not saved at all.
                    schema.SaveToDB(null);
                }
                #endregion

                return true;
            }
            catch (Exception ex)
            {
                errmessage = "Kostenaufteilungsschema anlegen. " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }
        #endregion

        #region Kostenbuchungen
        /// <summary>
        /// Copies every cost booking and relinks its references. These are the FiBu booking and the
        /// Soll and Haben accounts for non-manual bookings, the calculated costs for manual ones,
        /// and each position's cost centre and cost unit. tblBuchungen, tblDebitoren, tblKreditoren
        /// and tblSachkonten must be filled before this runs, as well as tblKosten,
        /// tblKostenstellen and tblKostentraeger.
        /// </summary>
        private bool kostenbuchungenAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            try
            {
                tblKostenbuchungen = new DataTable();
                using (cConnection connection = new cConnection(cConnection.enProvider.Access, AccessKoredatenbankConnectionstring))
                {
                    connection.Open();
                    // Unlike the other steps, all columns are read, ordered by Belegdatum,
                    // BuchungNr and SplitNr, so bookings are saved in that order. The rows still
                    // only supply Nr for LoadFromDB.
                    using (cCommand cmd = new cCommand("SELECT * FROM Kosten_Buchungen ORDER BY Belegdatum, BuchungNr, SplitNr", connection))
                    {
                        DbDataReader rd = cmd.ExecuteReader();
                        tblKostenbuchungen.Load(rd);
                        rd.Close();
                    }
                }
                // With no bookings the method returns true before any progress is reported.
                if (tblKostenbuchungen.Rows.Count == 0) return true;

                int anzahl = 0;
                int gesamt = tblKostenbuchungen.Rows.Count;
                foreach (DataRow dr in tblKostenbuchungen.Rows)
                {
                    anzahl++;
                    progress.Report(new cMandantenUebernahmeProgress("Verbuche " + anzahl.ToString() + " von " + gesamt.ToString() + " Kostenbuchungen", cMandantenUebernahmeProgress.enProgressStep.KoReBuchungen));

                    cKostenBuchung kb = new cKostenBuchung(AccessKoredatenbankConnectionstring, cConnection.enProvider.Access);
                    System.Collections.Specialized.ListDictionary parameter = new System.Collections.Specialized.ListDictionary();
                    parameter.Add("Nr", cHelper.VarToInt(dr["Nr"]));
                    kb.LoadFromDB(null, parameter);

                    kb.Mandant = _mandantNrSQLServer;
                    kb.Wirtschaftsjahr = _wirtschaftsjahrNr;
                    kb.Provider = cConnection.enProvider.SQLServer;
                    kb.ConnectionString = SQLServerConnectionstring;
                    kb.Geaendert_am = cHelper.NowOLEDBCompliant();
                    kb.Geaendert_von = Systembenutzerbezeichnung;
                    kb.Geladen = false;

                    if (kb.Manuell == false)
                    {
                        // The FiBu booking is found by its old number in BuchungNrAlt and the same
                        // Belegdatum, written as a #-delimited date literal for the DataTable
                        // filter. The first match's Nr becomes the new BuchungNr. BuchungNr and
                        // Belegdatum must have values here, or .Value throws and the step fails.
                        DataRow[] rw = tblBuchungen.Select("BuchungNrAlt=" + kb.BuchungNr.Value + " AND Belegdatum=#" + string.Format("{0:MM/dd/yyyy}", kb.Belegdatum.Value) + "#");
                        if (rw.Length == 0) throw new Exception("Die zugrundeliegende FiBu Buchung zur Kostenbuchung " + kb.Belegnummer + " konnte nicht ermittelt werden");
                        kb.BuchungNr = cHelper.VartoIntNull(rw[0]["Nr"]);
                    }

                    // For these bookings, Soll and Haben are FiBu accounts, so they are translated
                    // through the account maps rather than tblKosten.
                    if (kb.Manuell == false)
                    {
                        if (kb.SollkontoNr != null)
                        {
                            DataRow[] rw;
                            // Sachkontoart chooses the map. 11 uses tblDebitoren, 12 uses
                            // tblKreditoren, and any other value or no value uses tblSachkonten.
                            // In each case the Access number is matched against Nr and NrNeu is
                            // taken.
                            if (kb.SollkontoSachkontoart.HasValue)
                            {
                                switch (kb.SollkontoSachkontoart.GetValueOrDefault())
                                {
                                    case 11:
                                        rw = tblDebitoren.Select("Nr=" + kb.SollkontoNr.Value.ToString());
                                        break;
                                    case 12:
                                        rw = tblKreditoren.Select("Nr=" + kb.SollkontoNr.Value.ToString());
                                        break;
                                    default:
                                        rw = tblSachkonten.Select("Nr=" + kb.SollkontoNr.Value.ToString());
                                        break;
                                }
                            }
                            else
                                rw = tblSachkonten.Select("Nr=" + kb.SollkontoNr.Value.ToString());
                            if (rw.Length == 0) throw new Exception("Das FiBu Sollkonto konnte zur Kostenbuchung " + kb.Belegnummer + " nicht ermittelt werden");
                            kb.SollkontoNr = cHelper.VarToInt(rw[0]["NrNeu"]);
                        }
                        if (kb.HabenkontoNr != null)
                        {
                            DataRow[] rw;
                            // The Haben side makes the same three-way choice as the Soll side. A
                            // null SollkontoNr or HabenkontoNr is skipped and stays null.
                            if (kb.HabenkontoSachkontoart != null)
                            {
                                switch (kb.HabenkontoSachkontoart.GetValueOrDefault())
                                {
                                    case 11:
                                        rw = tblDebitoren.Select("Nr=" + kb.HabenkontoNr.Value.ToString());
                                        break;
                                    case 12:
                                        rw = tblKreditoren.Select("Nr=" + kb.HabenkontoNr.Value.ToString());
                                        break;
                                    default:
                                        rw = tblSachkonten.Select("Nr=" + kb.HabenkontoNr.Value.ToString());
                                        break;
                                }
                            }
                            else
                                rw = tblSachkonten.Select("Nr=" + kb.HabenkontoNr.Value.ToString());
                            if (rw.Length == 0) throw new Exception("Das FiBu Habenkonto konnte zur Kostenbuchung " + kb.Belegnummer + " nicht ermittelt werden");
                            kb.HabenkontoNr = cHelper.VarToInt(rw[0]["NrNeu"]);
                        }
                    }
                    else
                    {
                        // Manual bookings hold calculated-cost numbers in SollkontoNr and
                        // HabenkontoNr, and these are translated through tblKosten. A value of 0
                        // or null is left as it is.
                        if (cHelper.VarToInt(kb.SollkontoNr) != 0)
                        {
                            DataRow[] rw = tblKosten.Select("Nr=" + kb.SollkontoNr.Value);
                            if (rw.Length == 0) throw new Exception("Die kalk. Kosten konnten zur Kostenbuchung " + kb.Belegnummer + " nicht ermittelt werden");
                            kb.SollkontoNr = cHelper.VartoIntNull(rw[0]["NrNeu"]);
                        }
                        if (cHelper.VarToInt(kb.HabenkontoNr) != 0)
                        {
                            DataRow[] rw = tblKosten.Select("Nr=" + kb.HabenkontoNr.Value);
                            if (rw.Length == 0) throw new Exception("Die kalk. Kosten konnten zur Kostenbuchung " + kb.Belegnummer + " nicht ermittelt werden");
                            kb.HabenkontoNr = cHelper.VartoIntNull(rw[0]["NrNeu"]);
                        }
                    }

                    // Positions are translated for both manual and non-manual bookings. A cost
                    // centre or cost unit missing from its map aborts the whole step, with the
                    // booking's Belegnummer in the message.
                    foreach (cKostenBuchungPosition zl in kb.Positionen)
                    {
                        if (cHelper.VarToInt(zl.KostenstelleNr) != 0)
                        {
                            DataRow[] rw = tblKostenstellen.Select("Nr=" + zl.KostenstelleNr.Value);
                            if (rw.Length == 0) throw new Exception("Die Kostenstelle zur Kostenbuchung " + kb.Belegnummer + " konnte nicht ermittelt werden");
                            zl.KostenstelleNr = cHelper.VarToInt(rw[0]["NrNeu"]);
                        }
                        if (cHelper.VarToInt(zl.KostentraegerNr) != 0)
                        {
                            DataRow[] rw = tblKostentraeger.Select("Nr=" + zl.KostentraegerNr.Value);
                            if (rw.Length == 0) throw new Exception("Der Kostenträger zur Kostenbuchung " + kb.Belegnummer + " konnte nicht ermittelt werden");
                            zl.KostentraegerNr = cHelper.VartoIntNull(rw[0]["NrNeu"]);
                        }
                    }

                    // The save runs only after every lookup for this booking succeeded, so an
                    // unresolved booking is never written. Bookings saved before it remain.
                    kb.SaveToDB(null);
                }

                return true;
            }
            catch (Exception ex)
            {
                errmessage = "Kostenbuchungen anlegen: " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }
        #endregion

        #region Benutzer
        /// <summary>
        /// Copies the system users listed in BenutzerUebernahme, identified in SQL Server by
        /// Bezeichnung. A user that already exists there is not copied again; only its settings for
        /// Mandant are brought over. An empty list returns true without opening any connection.
        /// </summary>
        private bool benutzerUndEinstellungenAnlegen(IProgress<cMandantenUebernahmeProgress> progress, ref string errmessage)
        {
            if (BenutzerUebernahme.Count == 0) return true;
            try
            {
                foreach (int b in BenutzerUebernahme)
                {
                    bool vorhanden = false;

                    cSystembenutzer zeileAccess = new cSystembenutzer(AccessMandantdatenbankConnectionstring, cConnection.enProvider.Access);
                    System.Collections.Specialized.ListDictionary parameter = new System.Collections.Specialized.ListDictionary();
                    parameter.Add("Nr", b);
                    // The user is loaded by its Access Nr b from the Access client database before
                    // the existence check, because the check needs its Bezeichnung.
                    zeileAccess.LoadFromDB(null, parameter);

                    // A separate SQL Server connection is opened for each user's check and closed
                    // again before any save.
                    using (cConnection connection = new cConnection(cConnection.enProvider.SQLServer, SQLServerConnectionstring))
                    {
                        connection.Open();
                        using (cCommand cmd = new cCommand("SELECT COUNT(Nr) AS myCounter FROM Systembenutzer WHERE Bezeichnung=@Bezeichnung", connection))
                        {
                            cmd.Parameters.Add(new cParameter("@Bezeichnung", zeileAccess.Bezeichnung));
                            if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0) vorhanden = true;
                        }
                    }

                    if (vorhanden == false)
                    {
                        // For a new user, the Systembenutzer_Fibu part is repointed the same way
                        // and given Recht_AlleMandanten. Systembenutzer_Mandanten is emptied
                        // before SaveToDB. The SA and master connection strings are set as well.
                        zeileAccess.Geladen = false;
                        zeileAccess.Provider = cConnection.enProvider.SQLServer;
                        zeileAccess.ConnectionString = SQLServerConnectionstring;
                        zeileAccess.SAConnectionString = SQLSAConnectionstring;
                        zeileAccess.MasterConnectionString = SQLMasterConnectionstring;
                        zeileAccess.Systembenutzer_Fibu.Recht_AlleMandanten = true;
                        zeileAccess.Systembenutzer_Fibu.ConnectionString = SQLServerConnectionstring;
                        zeileAccess.Systembenutzer_Fibu.Provider = cConnection.enProvider.SQLServer;
                        zeileAccess.Systembenutzer_Fibu.Geladen = false;
                        zeileAccess.Systembenutzer_Mandanten.Clear();
                        zeileAccess.SaveToDB(null);

                        // The settings copies need both the Access Nr b and the new
                        // zeileAccess.Nr, so they run only after SaveToDB. They are called with 0
                        // and with Mandant, then for the two grid tables named.
                        einstellungenFuerBenutzerUebernehmen(b, zeileAccess.Nr, 0);
                        einstellungenFuerBenutzerUebernehmen(b, zeileAccess.Nr, Mandant);
                        gridEinstellungenFuerBenutzerUebernehmen("Grideinstellungen", b, zeileAccess.Nr);
                        gridEinstellungenFuerBenutzerUebernehmen("GridSpalteneinstellungen", b, zeileAccess.Nr);
                    }
                    else
                    {
                        // Mandanteneinstellungen aktualisieren
                        einstellungenFuerBenutzerUebernehmen(b, zeileAccess.Nr, Mandant);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // As in the other steps, users saved before the exception stay in SQL Server, and
                // the prefix tells the caller that this step failed.
                errmessage = "Benutzer anlegen: " + ex.Message + Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }
        #endregion
    }
}
