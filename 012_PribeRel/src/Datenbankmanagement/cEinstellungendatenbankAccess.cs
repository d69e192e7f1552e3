/*
 * Creates and migrates a settings database whose schema version is stored as a single row in
 * VersionTable. NeueEinstellungendatenbankErstellen builds a fresh database in one transaction:
 * for Access it first writes an embedded template file, then creates every settings table and
 * records version 61. UpdateEinstellungendatenbank reads the stored version and runs each numbered
 * step above it in ascending order, delegating everything below 99 to cDatenbankUpdateVB6Access.
 * Each step runs in its own transaction and ends by calling versionSetzen, so a failed step leaves
 * the last committed version in place. The next call then resumes at that step.
 */
using QuavoLix;
using System;
using System.IO;
using System.Data.Common;
using RalvaFen;
using PribeRel.Properties;

namespace PribeRel.Datenbankmanagement
{
    /// <summary>
    /// Holds no instance state. The connection and transaction are passed down explicitly, so a
    /// caller can create a database and later upgrade it through the same instance or separate
    /// ones.
    /// </summary>
    public class cEinstellungendatenbankAccess
    {
        /// <summary>
        /// Written into VersionTable by NeueEinstellungendatenbankErstellen. Because 61 is below
        /// 99, the first UpdateEinstellungendatenbank run on a freshly created database goes
        /// through the cDatenbankUpdateVB6Access path. It then runs every step from 100 upward, so
        /// changing this number changes which migrations a new database receives.
        /// </summary>
        private const int letzteEinstellungendatenbankVersionsnummerVB6FiBu = 61;

        /// <summary>
        /// For Access, datenbank is a file path turned into a connection string by
        /// cHelper.BuildConnectionString. For any other provider it is used directly as the
        /// connection string. All table creation and the version insert share one transaction, so a
        /// failure leaves no partial schema in the database. For Access, though, the template file
        /// written beforehand stays on disk.
        /// </summary>
        public void NeueEinstellungendatenbankErstellen(cConnection.enProvider provider, string datenbank)
        {
            // File.WriteAllBytes creates the file or overwrites an existing one at that path with
            // the resource bytes. Any database already at the path is replaced before the
            // connection is opened. For other providers nothing is written, and the target
            // database must already exist behind the connection string.
            if (provider == cConnection.enProvider.Access)
            {
                //Wenn Access dann Datenbank lokal anlegen
                File.WriteAllBytes(datenbank, Resources.Programmdatenbank);
            }

            // The empty initial value is always replaced by one of the two branches below. It only
            // exists so the variable is definitely assigned before the if/else.
            string connectionstring = string.Empty;

            if (provider == cConnection.enProvider.Access)
                connectionstring = cHelper.BuildConnectionString(datenbank);
            else
                connectionstring = datenbank;

            // The using block disposes the connection on both the success and the failure path.
            // The transaction created below has no using of its own, so it is finished explicitly
            // by Commit or Rollback.
            using (cConnection conn = new cConnection(provider, connectionstring))
            {
                conn.Open();
                // Every command below is constructed with this transaction. If one were created
                // without it, its statement would run outside the unit of work and survive a later
                // rollback.
                DbTransaction trans = conn.BeginTransaction();

                string sql;

                try
                {
                    // Nearly every table here gets an IDENTITY(1,1) counter as primary key, so the
                    // first inserted row receives 1 and each following row the next integer. The
                    // exceptions are TextbausteinDaten and VersionTable. Bit columns are declared
                    // NOT NULL, so inserts must supply a value for each of them.
                    sql = "CREATE TABLE [Auswertungen] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                        "[Systembenutzer] Long, [Drucktyp] Long, [Bezeichnung] VarChar(50), [Standard] Bit NOT NULL)";

                    // Each statement gets its own command bound to the shared connection and
                    // transaction. The using block disposes the command before sql is overwritten
                    // with the next statement.
                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Uses a generic key-value layout. Setting names the option and one of
                    // SettingBool, SettingNumber or SettingString holds its value, scoped by
                    // Systembenutzer and Mandant. Dokumentenverwaltung, GraphServer,
                    // Kostenstellenuebersicht_Einstellungen, Saldenverlauf_Optionen and
                    // SollIstVergleich repeat this layout. DynamicPrintSettings extends it with a
                    // Drucktyp column.
                    sql = "CREATE TABLE [Buchungendialog] ([ID] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                        "[Systembenutzer] Long, [Mandant] Long, [Setting] VarChar(255), [SettingBool] Bit NOT NULL, " +
                        "[SettingNumber] Long, [SettingString] VarChar(255))";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Unloeschbar is a required flag stored alongside each pattern row.
                    // NumericFormat is limited to 50 characters, while Pattern and Bezeichnung
                    // allow 255.
                    sql = "CREATE TABLE [DocManagementRegexPattern] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [PatternType] Long, " +
                        "[Pattern] VarChar(255), [Bezeichnung] VarChar(255), [Unloeschbar] Bit NOT NULL, [NumericFormat] VarChar(50))";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    sql = "CREATE TABLE [Dokumentenverwaltung] ([ID] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] Long, " +
                        "[Mandant] Long, [Setting] VarChar(255), [SettingBool] Bit NOT NULL, [SettingNumber] Long, " +
                        "[SettingString] VarChar(255))";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Vorlage is a LongBinary column, so templates are stored as raw bytes in the
                    // row. Update step 117 later adds a VorlageXML LongText column to this table.
                    sql = "CREATE TABLE [Druckvorlagen] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] Long, " +
                        "[Bezeichnung] VarChar(255), [Vorlage] LongBinary, [Drucktyp] Long, " +
                        "[Unloeschbar] Bit NOT NULL, [StammdatenDesign] Bit NOT NULL, [SaldenlisteMonatlich] Bit NOT NULL, " +
                        "[VorlageBilanzGuVKer] Bit NOT NULL)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Already includes the Drucktyp column. On a database created here, update
                    // step 104 therefore finds both the table and the column and only raises the
                    // version.
                    sql = "CREATE TABLE [DynamicPrintSettings] ([ID] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                        "[Systembenutzer] Long, [Mandant] Long, [Drucktyp] Long, [Setting] VarChar(255), [SettingBool] Bit NOT NULL, " +
                        "[SettingNumber] Long, [SettingString] VarChar(255))";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // The statement is assembled from pieces. Each piece except the last must end
                    // with ", " so the column lists join correctly. Here "[Reihenfolge] Long, "
                    // followed by "[Mandant] Long)" yields a valid closing column.
                    sql = "CREATE TABLE [DynamischeZeitraeume] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] Long, " +
                        "[AuswertungenID] Long, [Auswahl] Long, [Reihenfolge] Long, ";
                    sql += "[Mandant] Long)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // This statement is split across several appended pieces. Each piece ends with
                    // a trailing comma and space, and only the last closes the column list with a
                    // parenthesis. Inserting or removing a column means keeping that comma chain
                    // intact, or the CREATE TABLE fails and the whole creation rolls back.
                    sql = "CREATE TABLE [EinstellungenBilanzKERGuV] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                        "[Systembenutzer] Long, [Drucktyp] Long, [EbenenDarstellen] Long, [Stapelbuchungen] Bit NOT NULL, " +
                        "[GliederungenAusblenden] Bit NOT NULL, [MitKontenAusgeben] Bit NOT NULL, [GKZGliederungAnzeigen] Bit NOT NULL, " +
                        "[ErgebnisvortragAufschluesseln] Bit NOT NULL, [DarstellungBilanz] Long, ";
                    sql += "[Bilanzaufbau] Long, [UebersichtDrucken] Bit NOT NULL, [DifferenzAnzeigen] Bit NOT NULL, " +
                        "[VorjahreswerteInTSD] Bit NOT NULL, [SeitenraenderAnzeigen] Bit NOT NULL, [SystembenutzerAusblenden] Bit NOT NULL, " +
                        "[StandarddesignVerwenden] Bit NOT NULL, [MandantendatenDrucken] Bit NOT NULL, [Hochformat] Bit NOT NULL, " +
                        "[SeitenumbruchVorPassiva] Bit NOT NULL, [Zeitraumauswahl] LongText, ";
                    sql += "[BelegkreiseEBBilanz] VarChar(50), [JahresauswahlEBBilanz] Long, [RandOben] Long, [RandUnten] Long, " +
                        "[RandRechts] Long, [RandLinks] Long, [Abschlussbuchungen] Bit NOT NULL, [Waehrungsangaben] Bit NOT NULL, " +
                        "[AusdruckUeberschrift] VarChar(255), [Zeilenhoehe1] Long, [Zeilenhoehe2] Long, [Zeilenhoehe3] Long, " +
                        "[Zeilenhoehe4] Long, [Zeilenhoehe5] Long, [ZeilenhoeheKonten] Long, [Zeileneinrueckung] Long, ";
                    sql += "[ZeitraumauswahlAusblenden] Bit NOT NULL, [GewinnvortragGuV] Bit NOT NULL, " +
                        "[StandardschriftartVerwenden] Bit NOT NULL, [Standardschriftart] VarChar(255), [MitKontenAusgebenCombo] Long, " +
                        "[ProzentaufteilungGliederung] Bit NOT NULL, [KostenhierarchieKostenstellen] Bit NOT NULL, " +
                        "[KostenhierarchieKostentraeger] Bit NOT NULL, [KostenhierarchieKonten] Bit NOT NULL, [DarstellungKostenstellen] Long, " +
                        "[KEREBBuchungenNICHTBeruecksichtigen] Bit NOT NULL)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // A separate table from EinstellungenBilanzKERGuV, keyed additionally by
                    // Mandant, for settings that differ per client rather than per user and print
                    // type.
                    sql = "CREATE TABLE [EinstellungenBilanzKerGuVMandant] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                        "[Systembenutzer] Long, [Drucktyp] Long, [Mandant] Long, [GKZNegativesEK] Long, [BezeichnungNegativesEK] VarChar(255), " +
                        "[GuVBilanzGewinnVerlustAusblenden] Bit NOT NULL, [AusdruckUeberschrift] VarChar(255), [AufbauNr] Long, [GuVAusVorjahrenInGKZDarstellen] Long)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Range filters come in _Von/_Bis pairs. Amount bounds also carry a _Check
                    // flag, so a bound of 0 can be told apart from no bound. For example,
                    // Soll_Von_Check false with Soll_Von 0 means no lower debit limit is stored as
                    // active.
                    sql = "CREATE TABLE [EinstellungenJournale] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] Long, " +
                        "[AuswertungenID] Long, [Drucktyp] Long, " +
                        "[Kontonummer] VarChar(8), [Kontonummer_Von] VarChar(8), [Kontonummer_Bis] VarChar(8), " +
                        "[Kontobezeichnung] VarChar(50), [Kontobezeichnung_Von] VarChar(50), [Kontobezeichnung_Bis] VarChar(50), ";
                    sql += "[Belegkreis] VarChar(4), [Belegkreis_Von] VarChar(4), [Belegkreis_Bis] VarChar(4), [Belegnummer] VarChar(20), " +
                        "[Belegnummer_Von] VarChar(20), ";
                    sql += "[Belegnummer_Bis] VarChar(20), [Buchungstext] VarChar(255), [Soll_Von_Check] Bit NOT NULL, " +
                        "[Soll_Von] Double, [Soll_Bis_Check] Bit NOT NULL, [Soll_Bis] Double, [Haben_Von_Check] Bit NOT NULL, " +
                        "[Haben_Von] Double, [Haben_Bis_Check] Bit NOT NULL, [Haben_Bis] Double, [Sonderform] Long, [Gutschriften] Long, " +
                        "[Sammelbuchungen] Bit NOT NULL, [Sortierung] Long, [Stapelbuchung] Long, [Drucken_ab_Buchungsnummer] Bit NOT NULL, " +
                        "[Buchungsnummer] Long, [Sortieren_nach_Buchungsnummer] Bit NOT NULL, ";
                    // Grouping options repeat the same block for year, quarter, month and day:
                    // Gruppierung, Index, Summe, font name, bold, underline, italic and size. A
                    // fifth block follows for the grand total line, so a new level would need the
                    // same column set.
                    sql += "[JahrGruppierung] Bit NOT NULL, [JahrIndex] Long, [JahrSumme] Bit NOT NULL, " +
                        "[JahrFontName] VarChar(50), [JahrFett] Bit NOT NULL, [JahrUnterstrichen] Bit NOT NULL, [JahrKursiv] Bit NOT NULL, " +
                        "[JahrSchriftgroesse] Long, [QuartalGruppierung] Bit NOT NULL, [QuartalIndex] Long, [QuartalSumme] Bit NOT NULL, " +
                        "[QuartalFontName] VarChar(50), [QuartalFett] Bit NOT NULL, [QuartalUnterstrichen] Bit NOT NULL, " +
                        "[QuartalKursiv] Bit NOT NULL, [QuartalSchriftgroesse] Long, [MonatGruppierung] Bit NOT NULL, ";
                    sql += "[MonatIndex] Long, [MonatSumme] Bit NOT NULL, [MonatFontName] VarChar(50), [MonatFett] Bit NOT NULL, " +
                        "[MonatUnterstrichen] Bit NOT NULL, [MonatKursiv] Bit NOT NULL, [MonatSchriftgroesse] Long, [TagGruppierung] Bit NOT NULL, " +
                        "[TagIndex] Long, [TagSumme] Bit NOT NULL, [TagFontName] VarChar(50), [TagFett] Bit NOT NULL, [TagUnterstrichen] Bit NOT NULL, " +
                        "[TagKursiv] Bit NOT NULL, [TagSchriftgroesse] Long, [Journalzeilen] Bit NOT NULL, " +
                        "[Gesamtsummenzeile] Bit NOT NULL, [GesamtsummenzeileFontName] VarChar(50), ";
                    sql += "[GesamtsummenzeileFett] Bit NOT NULL, [GesamtsummenzeileUnterstrichen] Bit NOT NULL, " +
                        "[GesamtsummenzeileKursiv] Bit NOT NULL, [GesamtsummenzeileSchriftgroesse] Long, [ZeitraumTyp] Long, " +
                        "[Zeitraum_Von] DateTime, [Zeitraum_Bis] DateTime, [Zeitraumauswahl] VarChar(10), [Zeitraumauswahl_Von] DateTime, " +
                        "[Zeitraumauswahl_Bis] DateTime, [ZeitraumTag] VarChar(20), [Druckvorlage] Long, " +
                        "[MandantendatenDrucken] Long, [EigenesStammdatendesign] Bit NOT NULL, [SeitenraenderAnzeigen] Bit NOT NULL, ";
                    sql += "[SystembenutzerAusblenden] Bit NOT NULL, [Farbauswahl] Bit NOT NULL, [FarbeGeradeZeilen] Long, " +
                        "[FarbeUngeradeZeilen] Long, [ZuletztEingestellt] Bit NOT NULL, [KBSortiert_SortierungKonten] Long, " +
                        "[KBSortiert_SortierungReihenfolge] Long, [KBSortiert_SortierungInnerhalb] Long, [Sollkontoart] Long, " +
                        "[Habenkontoart] Long, [Kontensummenzeile] Bit NOT NULL, [Anfangssaldo] Bit NOT NULL, [Kontenart] Long, " +
                        "[KontenplanFilter] Long, [StapelNr] Long, [KBVerdichtet_KontoEigeneSeite] Bit NOT NULL, [Laenderkuerzel] VarChar(2))";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Has the same column set as EinstellungenListen further down: grouping index,
                    // one font block for the group line and one for the grand total line.
                    sql = "CREATE TABLE [EinstellungenKontenplan] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] Long, " +
                        "[AuswertungenID] Long, [Drucktyp] Long, [GruppierungSaldenliste] Bit NOT NULL, [FeldnameIndex] Long, ";
                    sql += "[ReihenfolgeIndex] Long, [AnzahlZeichenIndex] Long, [TagFontName] VarChar(50), [TagFett] Bit NOT NULL, " +
                        "[TagUnterstrichen] Bit NOT NULL, [TagKursiv] Bit NOT NULL, [TagSchriftgroesse] Long, [SummeKonto] Bit NOT NULL, ";
                    sql += "[SummeGesamt] Bit NOT NULL, [GesamtsummenzeileFontName] VarChar(50), [GesamtsummenzeileFett] Bit NOT NULL, " +
                        "[GesamtsummenzeileUnterstrichen] Bit NOT NULL, [GesamtsummenzeileKursiv] Bit NOT NULL, [GesamtsummenzeileSchriftgroesse] Long)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Has no Mandant column, so these settings are scoped only by Systembenutzer,
                    // AuswertungenID and Drucktyp.
                    sql = "CREATE TABLE [EinstellungenKontoblatt] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                        "[SortierungKontoblatt] Long, [ReihenfolgeKontoblatt] Long, " +
                        "[SortierungInnerhalbKontoblatt] Long, [KontenNullsaldo] Bit NOT NULL, [BuchungenAusblenden] Bit NOT NULL, " +
                        "[EBBuchungenVerdichten] Bit NOT NULL, [Stapelbuchungen] Bit NOT NULL, [Systembenutzer] Long, [AuswertungenID] Long, " +
                        "[Drucktyp] Long, [KontoEigeneSeite] Bit NOT NULL, " +
                        "[KontenplanGruppierungEinzug] Bit NOT NULL, [SplitbuchungenVerdichten] Bit NOT NULL, [GesperrteKontenAusblenden] Bit NOT NULL)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Combines the range filters and _Check flags used for journals with the
                    // year/quarter/month/day font blocks and the grouping indices. The statement
                    // spans several appended pieces, so the trailing-comma rule applies to each of
                    // them.
                    sql = "CREATE TABLE [EinstellungenKoReAuswertungen] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] Long, " +
                        "[AuswertungenID] Long, [Drucktyp] Long, [Kostenstelle] VarChar(50), " +
                        "[Bezeichnung] VarChar(50), [Kuerzel] VarChar(50), [Buchungstext] VarChar(50), [Soll_Von_Check] Bit NOT NULL, " +
                        "[Soll_Von] Double, [Soll_Bis_Check] Bit NOT NULL, [Soll_Bis] Double, [Haben_Von_Check] Bit NOT NULL, " +
                        "[Haben_Von] Double, [Haben_Bis_Check] Bit NOT NULL, [Haben_Bis] Double, [Nummer_Von_Check] Bit NOT NULL, ";
                    sql += "[Nummer_Von] VarChar(50), [Nummer_Bis_Check] Bit NOT NULL, [Nummer_Bis] VarChar(50), [Option_Kostenstellen] Long, " +
                        "[Stapelbuchungen] Bit NOT NULL, [kalkulatorischeKosten] Bit NOT NULL, [keineNullsalden_Check] Bit NOT NULL, " +
                        "[keineNullsalden_Combo] Long, [Sortierung_Option] Long, [Sortierung_Combo] Long, [SortierungKostenstellen_Option] Long, " +
                        "[Gesamtsummenzeile] Bit NOT NULL, [GesamtsummenzeileFontName] VarChar(50), " +
                        "[GesamtsummenzeileFett] Bit NOT NULL, [GesamtsummenzeileUnterstrichen] Bit NOT NULL, ";
                    sql += "[GesamtsummenzeileKursiv] Bit NOT NULL, [GesamtsummenzeileSchriftgroesse] Long, [Kontensummenzeile] Bit NOT NULL, " +
                        "[Journalzeilen] Bit NOT NULL, [AufEigeneSeiteDrucken] Bit NOT NULL, [JahrGruppierung] Bit NOT NULL, [JahrIndex] Long, " +
                        "[JahrSumme] Bit NOT NULL, [JahrFontName] VarChar(50), [JahrFett] Bit NOT NULL, [JahrUnterstrichen] Bit NOT NULL, [JahrKursiv] Bit NOT NULL, " +
                        "[JahrSchriftgroesse] Long, [QuartalGruppierung] Bit NOT NULL, [QuartalIndex] Long, [QuartalSumme] Bit NOT NULL, [QuartalFontName] VarChar(50), ";
                    sql += "[QuartalFett] Bit NOT NULL, [QuartalUnterstrichen] Bit NOT NULL, [QuartalKursiv] Bit NOT NULL, " +
                        "[QuartalSchriftgroesse] Long, [MonatGruppierung] Bit NOT NULL, [MonatIndex] Long, [MonatSumme] Bit NOT NULL, [MonatFontName] VarChar(50), " +
                        "[MonatFett] Bit NOT NULL, [MonatUnterstrichen] Bit NOT NULL, [MonatKursiv] Bit NOT NULL, [MonatSchriftgroesse] Long, " +
                        "[TagGruppierung] Bit NOT NULL, [TagIndex] Long, [TagSumme] Bit NOT NULL, [TagFontName] VarChar(50), [TagFett] Bit NOT NULL, " +
                        "[TagUnterstrichen] Bit NOT NULL, ";
                    sql += "[TagKursiv] Bit NOT NULL, [TagSchriftgroesse] Long, [GruppierungSaldenliste] Bit NOT NULL, " +
                        "[FeldnameIndex] Long, [ReihenfolgeIndex] Long, [AnzahlZeichenIndex] Long, [SummeKonto] Bit NOT NULL, " +
                        "[SummeGesamt] Bit NOT NULL, [ZeitraumTyp] Long, [Zeitraum_Von] DateTime, [Zeitraum_Bis] DateTime, [Zeitraumauswahl] VarChar(50), [Zeitraumauswahl_Von] DateTime, " +
                        "[Zeitraumauswahl_Bis] DateTime, [ZeitraumTag] VarChar(50), ";
                    sql += "[CheckperDatum] Bit NOT NULL, [DatumEinstellung] DateTime, [Druckvorlage] Long, " +
                        "[MandantendatenDrucken] Long, [EigenesStammdatendesign] Bit NOT NULL, [SeitenraenderAnzeigen] Bit NOT NULL, " +
                        "[SystembenutzerAusblenden] Bit NOT NULL, [Farbauswahl] Bit NOT NULL, [FarbeGeradeZeilen] Long, [FarbeUngeradeZeilen] Long, " +
                        "[ZuletztEingestellt] Bit NOT NULL, [Bezeichnung_Von] VarChar(50), [Bezeichnung_Bis] VarChar(50), [Kuerzel_Von] VarChar(50), [Kuerzel_Bis] VarChar(50))";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Same columns as EinstellungenKontenplan, in the same order.
                    sql = "CREATE TABLE [EinstellungenListen] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] Long, " +
                        "[AuswertungenID] Long, [Drucktyp] Long, [GruppierungSaldenliste] Bit NOT NULL, [FeldnameIndex] Long, " +
                        "[ReihenfolgeIndex] Long, [AnzahlZeichenIndex] Long, [TagFontName] VarChar(50), [TagFett] Bit NOT NULL, " +
                        "[TagUnterstrichen] Bit NOT NULL, ";
                    sql += "[TagKursiv] Bit NOT NULL, [TagSchriftgroesse] Long, [SummeKonto] Bit NOT NULL, [SummeGesamt] Bit NOT NULL, " +
                        "[GesamtsummenzeileFontName] VarChar(50), [GesamtsummenzeileFett] Bit NOT NULL, [GesamtsummenzeileUnterstrichen] Bit NOT NULL, " +
                        "[GesamtsummenzeileKursiv] Bit NOT NULL, [GesamtsummenzeileSchriftgroesse] Long)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // SummeFontSize is a Double, unlike the Long font sizes in most other tables,
                    // so fractional point sizes can be stored here.
                    sql = "CREATE TABLE [EinstellungenOPListe] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Stapelbuchungen] Bit NOT NULL, " +
                        "[Valutadatum] Bit NOT NULL, [Waehrungskuerzel] VarChar(10), [Sammelkonto] VarChar(25), [Gruppierung] Long, " +
                        "[Summenzeile] Bit NOT NULL, [Gesamtsummenzeile] Bit NOT NULL, [Einzugsermaechtigung] Long, ";
                    sql += "[SummeFontName] VarChar(255), [SummeFontSize] Double, [SummeFontFett] Bit NOT NULL, " +
                        "[SummeFontUnterstrichen] Bit NOT NULL, [SummeFontKursiv] Bit NOT NULL, [Systembenutzer] Long, " +
                        "[Drucktyp] Long, [AuswertungenID] Long, [Zessionsvermerke] Bit NOT NULL, [NullsaldenAusblenden] Bit NOT NULL, [KreditorischeSachkonten] Bit NOT NULL)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Combines filter flags with a grouping block. DatumEinstellung is nullable,
                    // while CheckPerDatum is required, so the flag decides whether the date is
                    // used.
                    sql = "CREATE TABLE [EinstellungenSaldenliste] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [NullsaldenBeruecksichtigen] Bit NOT NULL, " +
                        "[Nullsalden] Long, [SaldenlisteKontenGuV] Bit NOT NULL, " +
                        "[SaldenlisteKontenBilanzAktiva] Bit NOT NULL, [SaldenlisteKontenBilanzPassiva] Bit NOT NULL, [Stapelbuchungen] Bit NOT NULL, [Systembenutzer] Long, ";
                    sql += "[AuswertungenID] Long, [Drucktyp] Long, [CheckPerDatum] Bit NOT NULL, [GruppierungSaldenliste] Bit NOT NULL, " +
                        "[FeldnameIndex] Long, [ReihenfolgeIndex] Long, [AnzahlZeichenIndex] Long, [TagFontName] VarChar(255), [TagFett] Bit NOT NULL, " +
                        "[TagUnterstrichen] Bit NOT NULL, [TagKursiv] Bit NOT NULL, [TagSchriftgroesse] Long, [GesamtsummenzeileFontName] VarChar(255), ";
                    sql += "[GesamtsummenzeileFett] Bit NOT NULL, [GesamtsummenzeileUnterstrichen] Bit NOT NULL, [GesamtsummenzeileKursiv] Bit NOT NULL, " +
                        "[GesamtsummenzeileSchriftgroesse] Long, [SummeKonto] Bit NOT NULL, [SummeGesamt] Bit NOT NULL, [MonatlicheAuflistung] Bit NOT NULL, " +
                        "[GewinnAusgeben] Bit NOT NULL, [KredSachkonten] Bit NOT NULL, [DatumEinstellung] DateTime, [DarstellungBetraege] Long)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Holds one row per sort criterion. Reihenfolge orders the criteria belonging
                    // to the same Systembenutzer, Drucktyp and AuswertungenID.
                    sql = "CREATE TABLE [EinstellungenSortierung] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                        "[Sortierung] Long, [Kriterium] VarChar(255), [Reihenfolge] Long, [Systembenutzer] Long, [Drucktyp] Long, [AuswertungenID] Long)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // The account range is stored as text in KontonummerVon and KontonummerBis,
                    // not as numbers, so comparisons on these columns are string-based unless
                    // converted.
                    sql = "CREATE TABLE [EinstellungenUmsatzstatistik] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                        "[KontonummerVon] VarChar(255), [KontonummerBis] VarChar(255), " +
                        "[Mindestumsatz] Double, [PLZBereich] VarChar(50), [Land] VarChar(50), [Nettobetraege] Bit NOT NULL, " +
                        "[MonatlicheGesamtaufteilung] Bit NOT NULL, [Stapelbuchungen] Bit NOT NULL, [Gutschriften] Bit NOT NULL, " +
                        "[Systembenutzer] Long, [Drucktyp] Long, [AuswertungenID] Long, [Firmenname] VarChar(255))";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    sql = "CREATE TABLE [EinstellungenVerprobung] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Stapelbuchungen] Bit NOT NULL, " +
                        "[Nullwerte] Bit NOT NULL, [Summenzeilen] Bit NOT NULL, [BezeichnungGKZ] Bit NOT NULL, [Systembenutzer] Long, " +
                        "[Drucktyp] Long, [AuswertungenID] Long, [UVPZahlungsinformationen] Bit NOT NULL)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    sql = "CREATE TABLE [EinstellungenWEB] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                        "[Systembenutzer] Long, [AuswertungenID] Long, [Drucktyp] Long, " +
                        "[Belegnummer] VarChar(20), [BezeichnungWare] VarChar(255), [Lieferant] VarChar(255), " +
                        "[Sortierung] Long, [Stapelbuchungen] Bit NOT NULL)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // MaxEintraegeValue is only meaningful together with the MaxEintraegeCheck
                    // flag in the same row.
                    sql = "CREATE TABLE [EinstellungenZahlungsverhalten] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                        "[Systembenutzer] Long, [AuswertungenID] Long, [Drucktyp] Long, " +
                        "[MaxEintraegeCheck] Bit NOT NULL, [MaxEintraegeValue] Long, [Stapelbuchungen] Bit NOT NULL)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Stores a Double zoom factor per Systembenutzer and Drucktyp.
                    sql = "CREATE TABLE [EinstellungZoom] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                        "[Systembenutzer] Long, [Drucktyp] Long, [ZoomEinstellung] Double)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Each of the four titles has its own text column and its own Check flag. The
                    // colour range is held as two Long values, Startfarbe and Endfarbe.
                    sql = "CREATE TABLE [Grapheinstellungen] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Graphtyp] Long, " +
                        "[Zeitraum_Von] DateTime, [Zeitraum_Bis] DateTime, [Konto_Von] VarChar(10), [Konto_Bis] VarChar(10), [Farbmodel] Long, " +
                        "[Startfarbe] Long, [Endfarbe] Long, [Graustufen] Bit NOT NULL, [TitelOben] VarChar(255), [TitelUnten] VarChar(255), ";
                    sql += "[TitelRechts] VarChar(255), [TitelLinks] VarChar(255), [CheckTitelOben] Bit NOT NULL, [CheckTitelUnten] Bit NOT NULL, " +
                        "[CheckTitelLinks] Bit NOT NULL, [CheckTitelRechts] Bit NOT NULL, [Stapelbuchungen] Bit NOT NULL, [NurBebuchteKonten] Bit NOT NULL, " +
                        "[Ansicht] Long, [StammdatenDrucken] Bit NOT NULL, [MandantNr] Long, [Systembenutzer] Long)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Uses the key-value layout with an extra Graphtyp column, so the same Setting
                    // name can hold different values per graph type.
                    sql = "CREATE TABLE [GraphServer] ([ID] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] Long, " +
                        "[Mandant] Long, [Setting] VarChar(255), [SettingBool] Bit NOT NULL, [SettingNumber] Long, [SettingString] VarChar(255), [Graphtyp] Long)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Uses the key-value layout for the cost-centre overview. The following table
                    // stores that overview's date ranges as Von/Bis rows per Systembenutzer and
                    // Mandant.
                    sql = "CREATE TABLE [Kostenstellenuebersicht_Einstellungen] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] Long, " +
                        "[Mandant] Long, [Setting] VarChar(255), [SettingBool] Bit NOT NULL, [SettingNumber] Long, [SettingString] VarChar(255))";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    sql = "CREATE TABLE [Kostenstellenuebersicht_Zeitraeume] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                        "[Systembenutzer] Long, [Mandant] Long, [Von] DateTime, [Bis] DateTime)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // The mail transport columns created here, from OutlookSignatur through
                    // Absendeadresse, are removed again by update step 116. A database created
                    // here and then updated ends up with only the text and attachment columns.
                    sql = "CREATE TABLE [MahnungPerEMail] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [DateinameEMailAnhang] VarChar(255), " +
                        "[Betreff] VarChar(255), [Body] LongText, [OutlookSignatur] Bit NOT NULL, [MandantNr] Long, ";
                    sql += "[ErneutSenden] Bit NOT NULL, [MailClient] Long, [Mailserver] VarChar(50), [Port] VarChar(10), " +
                        "[Benutzername] VarChar(255), [Kennwort] VarChar(255), [Absendeadresse] VarChar(255))";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    sql = "CREATE TABLE [OCRSchlagwoerter] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Kontonummer] VarChar(255), [Schlagwort] VarChar(255), [Mandant] Long, [Buchungsschablone] Bit NOT NULL)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // This table is reshaped by later update steps. Step 114 swaps Benutzer for
                    // Bezeichnung, step 118 drops Dialog and adds DokumentID and PDFDokument, step
                    // 120 adds report period columns and step 122 adds an Einstellungen blob. Step
                    // 121 also deletes all its rows.
                    sql = "CREATE TABLE [ReportAuswahl] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Bericht] Long, [Dialog] Bit NOT NULL, [ReportPosition] Long, [Mandant] Long, [TextbausteinID] Long, [Benutzer] Long)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Update step 114 replaces Benutzer with Bezeichnung, step 118 drops
                    // StandarddesignKopfFuss and step 123 adds PDFKennwort. Step 121 empties the
                    // table.
                    sql = "CREATE TABLE [Reporting] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Trennblatt] Bit NOT NULL, [TrennblattID] Long, [Deckblatt] Bit NOT NULL, [DeckblattID] Long, [ReportZiel] VarChar(255), [Mandant] Long, [Benutzer] Long, [StandarddesignKopfFuss] Bit NOT NULL)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Update step 114 drops Benutzer from this table and may add a Bezeichnung
                    // column, which step 115 then fills.
                    sql = "CREATE TABLE [ReportPDF] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [PDFDatei] VarChar(255), [PDFPosition] Long, [Mandant] Long, [Benutzer] Long)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // The first of three tables for the balance history view: selected accounts
                    // with a background colour, then key-value options, then date ranges. All
                    // three are scoped by Systembenutzer and Mandant.
                    sql = "CREATE TABLE [Saldenverlauf_Konten] ([ID] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] Long, [Mandant] Long, [KontoNr] Long, [Kontonummer] VarChar(20), [Bezeichnung] VarChar(255), [Hintergrundfarbe] Long)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    sql = "CREATE TABLE [Saldenverlauf_Optionen] ([ID] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] Long, [Mandant] Long, [Setting] VarChar(255), [SettingBool] Bit NOT NULL, [SettingNumber] Long, [SettingString] VarChar(255))";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    sql = "CREATE TABLE [Saldenverlauf_Zeitraeume] ([ID] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] Long, [Mandant] Long, [Von] DateTime, [Bis] DateTime)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Holds one row per Ebene, each with its font settings and background colour,
                    // scoped by Systembenutzer and Drucktyp.
                    sql = "CREATE TABLE [SchriftartenBilanzKERGuV] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] Long, [Drucktyp] Long, " +
                        "[Ebene] Long, [Schriftart] VarChar(50), [Fett] Bit NOT NULL, [Unterstrichen] Bit NOT NULL, [Kursiv] Bit NOT NULL, " +
                        "[Schriftgroesse] Long, [Hintergrundfarbe] Long)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Key-value settings for the target/actual comparison. Its date ranges go to
                    // SollIstVergleich_Zeitraeume, which uses Nr rather than ID as its key.
                    sql = "CREATE TABLE [SollIstVergleich] ([ID] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] Long, [Mandant] Long, [Setting] VarChar(255), [SettingBool] Bit NOT NULL, [SettingNumber] Long, [SettingString] VarChar(255))";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    sql = "CREATE TABLE [SollIstVergleich_Zeitraeume] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] Long, [Mandant] Long, [Von] DateTime, [Bis] DateTime)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Unlike the other tables, this one has no identity column and no primary key,
                    // so duplicate rows are possible and rows can only be addressed by their
                    // column values.
                    sql = "CREATE TABLE [TextbausteinDaten] ([Bezeichnung] VarChar(255), [Wert_Bezeichnung] VarChar(255), [AuswertungTyp] Long, [MandantNr] Long)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Baustein is LongText, so text blocks are not limited to the 255 characters
                    // of the VarChar columns.
                    sql = "CREATE TABLE [Textbausteine] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Bezeichnung] VarChar(255), [Baustein] LongText)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Has no key and holds exactly one row, inserted below. versionSetzen and
                    // UpdateEinstellungendatenbank both depend on that single row.
                    sql = "CREATE TABLE [VersionTable] ([Version] Long)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    sql = "CREATE TABLE [ZeiteinstellungBenutzerdefiniert] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] Long, [Drucktyp] Long, [Benutzerdefiniert] Long, [Einstellung] VarChar(255), [Bezeichnung] VarChar(255))";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Written as an INSERT because the table was just created empty. Later changes
                    // go through versionSetzen, which uses UPDATE and would affect zero rows on an
                    // empty table.
                    sql = "INSERT INTO VersionTable ([Version]) VALUES (@Version)";
                    
                    using (cCommand update = new cCommand(sql, conn, trans))
                    {
                        update.Parameters.Add(new cParameter("@Version", letzteEinstellungendatenbankVersionsnummerVB6FiBu));
                        update.ExecuteNonQuery();
                    }

                    // Commit runs only after every CREATE TABLE and the version insert have
                    // succeeded, so the stored version 61 is recorded only for a complete schema.
                    trans.Commit();
                }
                catch(Exception ex)
                {
                    // Rolling back undoes all tables created so far. The new exception keeps the
                    // original message and carries the original as InnerException, so callers
                    // catching a specific exception type must inspect InnerException.
                    trans.Rollback();
                    throw new Exception(ex.Message, ex);
                }
            }
        }

        #region Versionen setzen

        /// <summary>
        /// Runs inside the caller's transaction, so the version change becomes permanent only if
        /// that transaction commits. Each update step calls it as its last action, which keeps the
        /// stored version in step with the schema changes committed alongside it.
        /// </summary>
        private void versionSetzen(int version, cConnection conn, DbTransaction trans)
        {
            // Has no WHERE clause, so every row in VersionTable receives the new value. With the
            // single row written at creation this is the stored version. On an empty table the
            // statement affects zero rows and raises no error.
            string sql = "UPDATE VersionTable SET [Version]=@Version";

            using (cCommand cmd =new cCommand(sql,conn,trans))
            {
                cmd.Parameters.Add(new cParameter("@Version", version));
                cmd.ExecuteNonQuery();
            }
        }

        #endregion

        #region EinstellungendatenbankUpdate

        /// <summary>
        /// 26.04.23
        /// </summary>
        public void UpdateEinstellungendatenbank(string connectionstring, string mandantConnectionstring, cConnection.enProvider provider)
        {
            // version is read once and never updated inside this method, so each guard compares
            // against the value stored at the start. For example, a stored 105 skips steps up to
            // 105 and runs steps 106 through 123 in order. A thrown exception stops the chain,
            // leaving the version of the last committed step.
            int version = 0;
            string sql = string.Empty;
            
            using (cConnection conn = new cConnection(provider, connectionstring))
            {
                conn.Open();

                // ExecuteScalar returns the first column of the first row. With the single
                // VersionTable row this is the current schema version, which cHelper.VarToInt
                // converts to int.
                sql = "SELECT Version FROM VersionTable";

                using (cCommand versionVergleich = new cCommand(sql, conn))
                {
                    version = cHelper.VarToInt(versionVergleich.ExecuteScalar());
                }

                // < 100 = Updates aus dem VB6 Code
                if (version < 99)
                {
                    // Versions below 99 are handed to this class together with the open
                    // connection. A database fresh from NeueEinstellungendatenbankErstellen,
                    // stored at 61, takes this path before continuing with step 100.
                    cDatenbankUpdateVB6Access vb6Update = new cDatenbankUpdateVB6Access();
                    vb6Update.UpdateEinstellungendatenbank(conn, provider);
                }

                // Version 100 - 09.10.23
                if (version < 100)
                {
                    // Every step follows the same pattern: open a transaction, apply the schema
                    // changes, call versionSetzen with the step number, then commit. On failure it
                    // rolls back and rethrows. Because the version is written in the same
                    // transaction, a failed step leaves the stored version unchanged and is
                    // attempted again on the next run.
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            // This CREATE has no existence check, unlike the table that follows.
                            // If Grideinstellungen already exists, the statement fails, the step
                            // rolls back and the exception leaves the method.
                            sql = "CREATE TABLE [Grideinstellungen] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [ObjectGUID] VarChar(255) NOT NULL, [GruppierungAnzeigen] Bit NOT NULL, " +
                                "[Schriftart] VarChar(255), [PopupFormSize] VarChar(10), [SearchPanelVisible] Bit NOT NULL, [Systembenutzer] Long)";

                            using (cCommand createTableV10 = new cCommand(sql, conn, trans2))
                            {
                                createTableV10.ExecuteNonQuery();
                            }

                            // The existence check makes this part re-runnable. On a database that
                            // already has the table, the step skips creation and only records
                            // version 100.
                            if (!cHelper.TableExist("GridSpalteneinstellungen", conn, trans2))
                            {
                                sql = "CREATE TABLE [GridSpalteneinstellungen] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [ObjectGUID] VarChar(255) NOT NULL, " +
                                    "[Spalte] VarChar(255), [Breite] Long, [Sichtbar] Bit NOT NULL, [PositionsNr] Long, [GroupIndex] Long, [SortIndex] Long, " +
                                    "[SortMode] Long, [SortOrder] Long, [Systembenutzer] Long)";

                                using (cCommand createTableV10 = new cCommand(sql, conn, trans2))
                                {
                                    createTableV10.ExecuteNonQuery();
                                }
                            }

                            //Zum Schluss Version setzen
                            versionSetzen(100, conn, trans2);
                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 101 - 12.10.23
                if (version < 101)
                {
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            sql = "CREATE TABLE [GridFiltereinstellungen] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [ObjectGUID] VarChar(255) NOT NULL, " +
                                "[Filterstring] VarChar(255) NOT NULL, [Bezeichnung] VarChar(50) NOT NULL, [Mandant] Long, [Systembenutzer] Long NOT NULL)";

                            using (cCommand createTableGridFiltereinstellungen = new cCommand(sql, conn, trans2))
                            {
                                createTableGridFiltereinstellungen.ExecuteNonQuery();
                            }

                            //Zum Schluss Version setzen
                            versionSetzen(101, conn, trans2);

                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 102 - 15.10.23
                if (version < 102)
                {
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            // Adds the column without an existence check, so running this step on
                            // a table that already has it fails and rolls back.
                            sql = "ALTER TABLE Grideinstellungen ADD COLUMN [IncrementalSearchColumn] VarChar(100)";

                            using (cCommand createColumn = new cCommand(sql, conn, trans2))
                            {
                                createColumn.ExecuteNonQuery();
                            }

                            //Zum Schluss Version setzen
                            versionSetzen(102, conn, trans2);

                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 103 - 16.10.23
                if (version < 103)
                {
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            sql = "ALTER TABLE Grideinstellungen ADD COLUMN [Filterzeile] BIT";

                            using (cCommand createColumn = new cCommand(sql, conn, trans2))
                            {
                                createColumn.ExecuteNonQuery();
                            }

                            //Zum Schluss Version setzen
                            versionSetzen(103, conn, trans2);

                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 104 - 27.10.23
                if (version < 104)
                {
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            // In der alten .NET Version wurde die DynamicPrintSettings Tabelle nicht mit einem UpdateFile angelegt, sondern direkt über den SettingsAccess Code
                            // Das sorgt für Probleme, da die Tabelle bei einem kompletten Update, was regulär immer alle Files durchgeht, nicht vorhanden wäre.
                            // DESWEGEN: Wird die Tabelle bei dem kompletten Update nicht in irgendeiner Version erstellt, wird dies bei diesem Update nachgeholt,
                            // ist die Tabelle aber bereits vorhanden, soll eine evtl noch nicht vorhandere Spalte einfach nachgezogen werden
                            if (!cHelper.TableExist("DynamicPrintSettings", conn, trans2))
                            {
                                // Creates the table with the Drucktyp column already included. In
                                // that case the else branch's column check is not needed.
                                sql = "CREATE TABLE [DynamicPrintSettings] ([ID] LONG NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] LONG, [Mandant] LONG, [Drucktyp] LONG, " +
                                "[Setting] VarChar(255), [SettingBool] Bit NOT NULL, [SettingNumber] LONG, [SettingString] VarChar(255))";

                                using (cCommand createDynPrintSettingsTable = new cCommand(sql, conn, trans2))
                                {
                                    createDynPrintSettingsTable.ExecuteNonQuery();
                                }
                            }
                            else // Wenn Tabelle bereits vorhanden, Spalte aktualisieren:
                            {
                                // Check ob die Spalte DRUCKTYP bereits vorhanden ist - ansonsten hinzufügen
                                if (!cHelper.ColumnExist("DynamicPrintSettings", "Drucktyp", conn, trans2))
                                {
                                    // Wenn nein soll sie erstellt werden
                                    sql = "ALTER TABLE [DynamicPrintSettings] ADD COLUMN [Drucktyp] LONG";
                                    using (cCommand createDrucktypColumn = new cCommand(sql , conn, trans2))
                                    {
                                        createDrucktypColumn.ExecuteNonQuery();
                                    }
                                }
                            }

                            //Zum Schluss Version setzen
                            versionSetzen(104, conn, trans2);

                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 105 - 29.11.23
                if (version < 105)
                {
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            // Guarded by TableExist, so a database that already contains
                            // Symbolleisten only has its version raised. Tools is a MEMO column,
                            // which allows long text.
                            if (!cHelper.TableExist("Symbolleisten", conn, trans2))
                            {
                                sql = "CREATE TABLE [Symbolleisten] ([ID] LONG NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] LONG, [Mandant] LONG, [Anzeigen] BIT, " +
                                "[SymbolleistePosition] LONG, [Tools] MEMO)";

                                using (cCommand createToolbarTable = new cCommand(sql, conn, trans2))
                                {
                                    createToolbarTable.ExecuteNonQuery();
                                }
                            }
                            //Zum Schluss Version setzen
                            versionSetzen(105, conn, trans2);

                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 106 - 30.11.23
                if (version < 106)
                {
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            if (!cHelper.TableExist("FlexiblerImport", conn, trans2))
                            {
                                // Guarded by TableExist. Bezeichnung is limited to 30 characters,
                                // and Propertyname holds up to 255.
                                sql = "CREATE TABLE [FlexiblerImport] ([Nr] LONG NOT NULL IDENTITY(1,1) PRIMARY KEY, [Mandant] LONG, [Importtyp] LONG, [Bezeichnung] Varchar(30), " +
                                "[Spaltennummer] LONG, [ImportAbZeichen] LONG, [Propertyname] VarChar(255))";

                                using (cCommand createToolbarTable = new cCommand(sql, conn, trans2))
                                {
                                    createToolbarTable.ExecuteNonQuery();
                                }
                            }
                            //Zum Schluss Version setzen
                            versionSetzen(106, conn, trans2);

                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 107 - 30.11.23
                if (version < 107)
                {
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            if (!cHelper.TableExist("EinstellungenAFA", conn, trans2))
                            {
                                // Unlike most tables from NeueEinstellungendatenbankErstellen, the
                                // Bit columns here are not declared NOT NULL, so rows may leave
                                // them empty.
                                sql = "CREATE TABLE [EinstellungenAFA] ([Nr] LONG NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] LONG, [Drucktyp] LONG, [Inventarnummer] Varchar(35), " +
                                "[Anlagenkonto] LONG, [Stapelbuchungen] Bit, [Gesamtsummenzeile] Bit, [Kontensummenzeile] Bit, [Schriftart] Varchar(50), " +
                                "[Schriftgroesse] Long, [SchriftFett] Bit, [SchriftUnterstrichen] Bit, [SchriftKursiv] Bit)";

                                using (cCommand createToolbarTable = new cCommand(sql, conn, trans2))
                                {
                                    createToolbarTable.ExecuteNonQuery();
                                }
                            }
                            //Zum Schluss Version setzen
                            versionSetzen(107, conn, trans2);

                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 108 - 11.12.23
                if (version < 108)
                {
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            if (!cHelper.ColumnExist("EinstellungenBilanzKERGuV", "GewinnfreibetragAusgeben", conn, trans2))
                            {
                                sql = "ALTER TABLE [EinstellungenBilanzKERGuV] ADD COLUMN [GewinnfreibetragAusgeben] Bit";

                                using (cCommand addColumn = new cCommand(sql, conn, trans2))
                                {
                                    addColumn.ExecuteNonQuery();
                                }

                                //Zum Schluss Version setzen
                                versionSetzen(108, conn, trans2);

                                trans2.Commit();
                            }
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 109 - 11.12.2023
                if (version < 109)
                {
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            // FlexImportTyp and Mandant are declared NOT NULL here, so every
                            // preset row must name both its import type and its client.
                            if (!cHelper.TableExist("FlexImportVoreinstellungen", conn, trans2))
                            {
                                sql = "CREATE TABLE [FlexImportVoreinstellungen] ([ID] LONG NOT NULL IDENTITY(1,1) PRIMARY KEY, [Bezeichnung] " +
                                    "VarChar(35), [ImportAbZeile] LONG, [ImportBisZeile] LONG, [Datumsformat] VarChar(10), " +
                                    "[Fliesskommazahlenformat] VarChar(50), [Trennzeichen] VarChar(2), [Hochkomma] Bit, [Ueberschreiben] Bit, " +
                                    "[Stapel] LONG, [FlexImportTyp] LONG NOT NULL, [Mandant] LONG NOT NULL)";

                                using (cCommand createToolbarTable = new cCommand(sql, conn, trans2))
                                {
                                    createToolbarTable.ExecuteNonQuery();
                                }
                            }

                            //Zum Schluss Version setzen
                            versionSetzen(109, conn, trans2);

                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 110 - 11.12.2023
                if (version < 110)
                {
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            // Step 110 adds Nettoimport to the table from step 109 only if it is
                            // missing. Version 110 is recorded in either case.
                            if (!cHelper.ColumnExist("FlexImportVoreinstellungen", "Nettoimport", conn, trans2))
                            {
                                sql = "ALTER TABLE [FlexImportVoreinstellungen] ADD COLUMN [Nettoimport] bit";

                                using (cCommand createToolbarTable = new cCommand(sql, conn, trans2))
                                {
                                    createToolbarTable.ExecuteNonQuery();
                                }
                            }

                            //Zum Schluss Version setzen
                            versionSetzen(110, conn, trans2);

                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 111 - 20.12.2023
                if (version < 111)
                {
                    // This step opens its own transaction inside
                    // accountingLogicEinstellungenAnpassen and sets version 111 there. Unlike the
                    // other steps, its transaction is not visible in this method.
                    accountingLogicEinstellungenAnpassen(conn, mandantConnectionstring);
                }

                // Version 112 - 01.02.2024
                if (version < 112)
                {
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            // Step 112 extends the table created in step 107 with AuswertungenID,
                            // skipping the ALTER if the column already exists.
                            if (!cHelper.ColumnExist("EinstellungenAFA", "AuswertungenID", conn, trans2))
                            {
                                sql = "ALTER TABLE [EinstellungenAFA] ADD COLUMN [AuswertungenID] LONG";

                                using (cCommand createToolbarTable = new cCommand(sql, conn, trans2))
                                {
                                    createToolbarTable.ExecuteNonQuery();
                                }
                            }

                            //Zum Schluss Version setzen
                            versionSetzen(112, conn, trans2);

                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 113 - 12.02.2024
                if (version < 113)
                {
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            // VarChar(2) matches the existing Laenderkuerzel column in
                            // EinstellungenJournale.
                            if (!cHelper.ColumnExist("EinstellungenJournale", "UStLand", conn, trans2))
                            {
                                sql = "ALTER TABLE [EinstellungenJournale] ADD COLUMN [UStLand] VarChar(2)";

                                using (cCommand createColumn = new cCommand(sql, conn, trans2))
                                {
                                    createColumn.ExecuteNonQuery();
                                }
                            }

                            //Zum Schluss Version setzen
                            versionSetzen(113, conn, trans2);

                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 114 - 26.04.2024
                if (version < 114)
                {
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            // In Reporting, ReportingPDF und ReportingAuswahl Benutzer löschen (wird nun aus der Klasse LogicSystembenutzer geholt - gibt es auch in der neuen Version noch nicht) und Bezeichnung einfügen:
                            if (cHelper.ColumnExist("Reporting", "Benutzer", conn, trans2))
                            {
                                // Each drop and add in this step has its own existence check. A
                                // table that has already lost Benutzer, or already has
                                // Bezeichnung, is left as is, and the remaining changes still run.
                                sql = "ALTER TABLE [Reporting] DROP COLUMN [Benutzer]";

                                using (cCommand createColumn = new cCommand(sql, conn, trans2))
                                {
                                    createColumn.ExecuteNonQuery();
                                }
                            }
                            if (!cHelper.ColumnExist("Reporting", "Bezeichnung", conn, trans2))
                            {
                                sql = "ALTER TABLE [Reporting] ADD COLUMN [Bezeichnung] nvarchar(50)";

                                using (cCommand createColumn = new cCommand(sql, conn, trans2))
                                {
                                    createColumn.ExecuteNonQuery();
                                }
                            }

                            if (cHelper.ColumnExist("ReportPDF", "Benutzer", conn, trans2))
                            {
                                sql = "ALTER TABLE [ReportPDF] DROP COLUMN [Benutzer]";

                                using (cCommand createColumn = new cCommand(sql, conn, trans2))
                                {
                                    createColumn.ExecuteNonQuery();
                                }
                            }
                            if (!cHelper.ColumnExist("ReportingPDF", "Bezeichnung", conn, trans2))
                            {
                                sql = "ALTER TABLE [ReportPDF] ADD COLUMN [Bezeichnung] nvarchar(50)";

                                using (cCommand createColumn = new cCommand(sql, conn, trans2))
                                {
                                    createColumn.ExecuteNonQuery();
                                }
                            }

                            if (cHelper.ColumnExist("ReportAuswahl", "Benutzer", conn, trans2))
                            {
                                sql = "ALTER TABLE [ReportAuswahl] DROP COLUMN [Benutzer]";

                                using (cCommand createColumn = new cCommand(sql, conn, trans2))
                                {
                                    createColumn.ExecuteNonQuery();
                                }
                            }
                            if (!cHelper.ColumnExist("ReportAuswahl", "Bezeichnung", conn, trans2))
                            {
                                sql = "ALTER TABLE [ReportAuswahl] ADD COLUMN [Bezeichnung] nvarchar(50)";

                                using (cCommand createColumn = new cCommand(sql, conn, trans2))
                                {
                                    createColumn.ExecuteNonQuery();
                                }
                            }

                            //Zum Schluss Version setzen
                            versionSetzen(114, conn, trans2);

                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 115 - 26.04.2024
                if (version < 115)
                {
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            // Has no WHERE clause, so every existing row in Reporting, ReportPDF
                            // and ReportAuswahl receives Bezeichnung "Standard". This depends on
                            // the Bezeichnung column being present in each table. On an empty
                            // table, such as one from NeueEinstellungendatenbankErstellen, the
                            // update affects zero rows.
                            sql = "UPDATE Reporting SET Bezeichnung=@Bezeichnung";
                            using (cCommand createPdfDirectoryTable = new cCommand(sql, conn, trans2))
                            {
                                createPdfDirectoryTable.Parameters.Add(new cParameter("@Bezeichnung", "Standard"));
                                createPdfDirectoryTable.ExecuteNonQuery();
                            }

                            sql = "UPDATE ReportPDF SET Bezeichnung=@Bezeichnung";
                            using (cCommand createPdfDirectoryTable = new cCommand(sql, conn, trans2))
                            {
                                createPdfDirectoryTable.Parameters.Add(new cParameter("@Bezeichnung", "Standard"));
                                createPdfDirectoryTable.ExecuteNonQuery();
                            }

                            sql = "UPDATE ReportAuswahl SET Bezeichnung=@Bezeichnung";
                            using (cCommand createPdfDirectoryTable = new cCommand(sql, conn, trans2))
                            {
                                createPdfDirectoryTable.Parameters.Add(new cParameter("@Bezeichnung", "Standard"));
                                createPdfDirectoryTable.ExecuteNonQuery();
                            }

                            //Zum Schluss Version setzen
                            versionSetzen(115, conn, trans2);

                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 116 - 03.05.2024
                if (version < 116)
                {
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            // Drops seven columns in one ALTER TABLE without existence checks. If
                            // any of them is already missing, the whole statement fails and step
                            // 116 rolls back.
                            sql = "ALTER TABLE MahnungPerEMail DROP COLUMN [OutlookSignatur], [MailClient], [Mailserver], [Port], [Benutzername], [Kennwort], [Absendeadresse]";
                            using (cCommand druckeinstellungen = new cCommand(sql, conn, trans2))
                            {
                                druckeinstellungen.ExecuteNonQuery();
                            }

                            //Zum Schluss Version setzen
                            versionSetzen(116, conn, trans2);

                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 117 - 13.05.2024
                if (version < 117)
                {
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            // Step 117 creates two tables and adds a column to two existing ones
                            // in one transaction. A failure in any of the four statements undoes
                            // all of them and leaves the version at 116.
                            sql = "CREATE TABLE [Druckeinstellungen] ([Nr] LONG NOT NULL IDENTITY(1,1) PRIMARY KEY, [Drucktyp] LONG , " +
                                "[Systembenutzer] LONG, [Einstellungen] LongBinary)";
                            using (cCommand druckeinstellungen = new cCommand(sql, conn, trans2))
                            {
                                druckeinstellungen.ExecuteNonQuery();
                            }

                            sql = "CREATE TABLE [BGKZeitraeume] ([Nr] LONG NOT NULL IDENTITY(1,1) PRIMARY KEY, [Mandant] LONG, " +
                                "[Von] DateTime, [Bis] DateTime, [Ueberschrift] nvarchar(50), [Spaltenfarbe] LONG, [Planwerte] bit, " +
                                "[Prozentwerte] bit, [ZeilenPos] LONG, [Drucktyp] LONG, [Bezeichnung] nvarchar(50), [Systembenutzer] LONG)";
                            using (cCommand bgkZeitraeume = new cCommand(sql, conn, trans2))
                            {
                                bgkZeitraeume.ExecuteNonQuery();
                            }

                            sql = "ALTER TABLE [Druckvorlagen] ADD COLUMN [VorlageXML] LongText";
                            using (cCommand druckeinstellungen = new cCommand(sql, conn, trans2))
                            {
                                druckeinstellungen.ExecuteNonQuery();
                            }

                            sql = "ALTER TABLE [EinstellungenBilanzKERGuV] ADD COLUMN [Zoom] Double";
                            using (cCommand druckeinstellungen = new cCommand(sql, conn, trans2))
                            {
                                druckeinstellungen.ExecuteNonQuery();
                            }

                            //Zum Schluss Version setzen
                            versionSetzen(117, conn, trans2);

                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 118 - 06.06.2024
                if (version < 118)
                {
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            // Drops and adds columns without existence checks. The step assumes
                            // Reporting still has StandarddesignKopfFuss and ReportAuswahl still
                            // has Dialog, as a database at version 117 would.
                            sql = "ALTER TABLE [Reporting] DROP COLUMN [StandarddesignKopfFuss]";
                            using (cCommand reportingTable = new cCommand(sql, conn, trans2))
                            {
                                reportingTable.ExecuteNonQuery();
                            }

                            sql = "ALTER TABLE [ReportAuswahl] DROP COLUMN [Dialog]";
                            using (cCommand auswahlTable = new cCommand(sql, conn, trans2))
                            {
                                auswahlTable.ExecuteNonQuery();
                            }

                            sql = "ALTER TABLE [ReportAuswahl] ADD COLUMN [DokumentID] LONG";
                            using (cCommand auswahlTable = new cCommand(sql, conn, trans2))
                            {
                                auswahlTable.ExecuteNonQuery();
                            }

                            sql = "ALTER TABLE [ReportAuswahl] ADD COLUMN [PDFDokument] nvarchar(255)";
                            using (cCommand auswahlTable = new cCommand(sql, conn, trans2))
                            {
                                auswahlTable.ExecuteNonQuery();
                            }

                            //Zum Schluss Version setzen
                            versionSetzen(118, conn, trans2);

                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 119 - 20.06.2024
                if (version < 119)
                {
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            // NavbarSettings is created unconditionally, so this step fails if the
                            // table already exists.
                            sql = "CREATE TABLE [NavbarSettings] ([Nr] LONG NOT NULL IDENTITY(1,1) PRIMARY KEY, [Drucktyp] LONG, [NavbarPanel] nvarchar(50), [Erweitert] bit, [Benutzer] LONG)";
                            using (cCommand gridFilterTable = new cCommand(sql, conn, trans2))
                            {
                                gridFilterTable.ExecuteNonQuery();
                            }

                            //Zum Schluss Version setzen
                            versionSetzen(119, conn, trans2);

                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 120 - 25.06.2024
                if (version < 120)
                {
                    // A single ALTER TABLE adds three columns to ReportAuswahl: two DateTime
                    // columns for the report period and a LongText column.
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            //Ergänzung - 01.07.2024
                            sql = "ALTER TABLE [ReportAuswahl] ADD COLUMN [BerichtVon] DateTime, [BerichtBis] DateTime, [BerichtBilanzZR] Longtext";
                            using (cCommand gridFilterTable = new cCommand(sql, conn, trans2))
                            {
                                gridFilterTable.ExecuteNonQuery();
                            }

                            //Zum Schluss Version setzen
                            versionSetzen(120, conn, trans2);

                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 121 - 03.07.2024
                if (version < 121)
                {
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            // Removes all rows from ReportAuswahl and Reporting, with no WHERE
                            // clause. Once step 121 commits, existing report selections and report
                            // definitions are gone, and a rollback only restores them if a later
                            // statement in this same step fails.
                            sql = "DELETE FROM [ReportAuswahl]";
                            using (cCommand druckeinstellungen = new cCommand(sql, conn, trans2))
                            {
                                druckeinstellungen.ExecuteNonQuery();
                            }

                            sql = "DELETE FROM [Reporting]";
                            using (cCommand druckeinstellungen = new cCommand(sql, conn, trans2))
                            {
                                druckeinstellungen.ExecuteNonQuery();
                            }

                            //Zum Schluss Version setzen
                            versionSetzen(121, conn, trans2);

                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 122 - 03.07.2024
                if (version < 122)
                {
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            // Einstellungen is LongBinary, matching the Einstellungen column of
                            // the Druckeinstellungen table from step 117.
                            sql = "ALTER TABLE [ReportAuswahl] ADD COLUMN [Einstellungen] LongBinary";
                            using (cCommand druckeinstellungen = new cCommand(sql, conn, trans2))
                            {
                                druckeinstellungen.ExecuteNonQuery();
                            }

                            //Zum Schluss Version setzen
                            versionSetzen(122, conn, trans2);

                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Version 123 - 13.08.2024
                if (version < 123)
                {
                    using (DbTransaction trans2 = conn.BeginTransaction())
                    {
                        try
                        {
                            // Adds a 35-character text column to Reporting. No existence check, so
                            // a repeated run fails and rolls back.
                            sql = "ALTER TABLE [Reporting] ADD COLUMN [PDFKennwort] nvarchar(35)";
                            using (cCommand reporting = new cCommand(sql, conn, trans2))
                            {
                                reporting.ExecuteNonQuery();
                            }

                            //Zum Schluss Version setzen
                            versionSetzen(123, conn, trans2);

                            trans2.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans2.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }
            }
        }

        #endregion

        #region accountingLogicEinstellungenAnpassen

        /// <summary>
        /// Runs all removals and conversions in one transaction and finishes with version 111, so
        /// either the full set of changes is committed or none of it is. The transaction is not in
        /// a using block, and the connection stays owned by UpdateEinstellungendatenbank. None of
        /// the checked table names is created by NeueEinstellungendatenbankErstellen.
        /// </summary>
        private void accountingLogicEinstellungenAnpassen(cConnection conn, string mandantConnectionstring)
        {
            // Opened on the caller's connection and passed to every TableExist check, every
            // Konvertiere call and every DROP below, so all of them see the same uncommitted
            // state.
            DbTransaction trans = conn.BeginTransaction();
            string sql = string.Empty;

            try
            {
                #region Duplikate Tabelle löschen

                // Every drop in this method is guarded by TableExist. A table that is missing is
                // skipped rather than causing an error, so the method also works on databases that
                // never had some of these tables.
                if (cHelper.TableExist("BuchungstextMitBuchungVerknuepfen", conn, trans))
                {
                    sql = "DROP TABLE BuchungstextMitBuchungVerknuepfen";

                    using (cCommand dropDuplikateTable = new cCommand(sql, conn, trans))
                    {
                        dropDuplikateTable.ExecuteNonQuery();
                    }
                }

                #endregion

                #region direktes droppen

                // When a table is converted, Konvertiere is called with its name and the client
                // connection string before the DROP, while the table still exists in this
                // transaction. Reversing the two steps would leave nothing to convert.
                if (cHelper.TableExist("DatevImport", conn, trans))
                {
                    cAccountingLogicEinstellungenKonvertieren.Konvertiere("DatevImport", mandantConnectionstring, conn, trans);

                    sql = "DROP TABLE DatevImport";

                    using (cCommand dropDuplikateTable = new cCommand(sql, conn, trans))
                    {
                        dropDuplikateTable.ExecuteNonQuery();
                    }
                }

                // EAUebersicht is dropped without a Konvertiere call, so any rows it holds are
                // discarded when step 111 commits.
                if (cHelper.TableExist("EAUebersicht", conn, trans))
                {
                    sql = "DROP TABLE EAUebersicht";

                    using (cCommand dropDuplikateTable = new cCommand(sql, conn, trans))
                    {
                        dropDuplikateTable.ExecuteNonQuery();
                    }
                }

                if (cHelper.TableExist("EinstellungenDatabox", conn, trans))
                {
                    cAccountingLogicEinstellungenKonvertieren.Konvertiere("EinstellungenDatabox", mandantConnectionstring, conn, trans);
                    
                    sql = "DROP TABLE EinstellungenDatabox";

                    using (cCommand dropDuplikateTable = new cCommand(sql, conn, trans))
                    {
                        dropDuplikateTable.ExecuteNonQuery();
                    }
                }

                if (cHelper.TableExist("EinstellungenGewinnUmbuchen", conn, trans))
                {
                    cAccountingLogicEinstellungenKonvertieren.Konvertiere("EinstellungenGewinnUmbuchen", mandantConnectionstring, conn, trans);

                    sql = "DROP TABLE EinstellungenGewinnUmbuchen";

                    using (cCommand dropDuplikateTable = new cCommand(sql, conn, trans))
                    {
                        dropDuplikateTable.ExecuteNonQuery();
                    }
                }

                if (cHelper.TableExist("HogastVorkontiert", conn, trans))
                {
                    cAccountingLogicEinstellungenKonvertieren.Konvertiere("HogastVorkontiert", mandantConnectionstring, conn, trans);

                    sql = "DROP TABLE HogastVorkontiert";

                    using (cCommand dropDuplikateTable = new cCommand(sql, conn, trans))
                    {
                        dropDuplikateTable.ExecuteNonQuery();
                    }
                }

                if (cHelper.TableExist("Kammerumlage", conn, trans))
                {
                    cAccountingLogicEinstellungenKonvertieren.Konvertiere("Kammerumlage", mandantConnectionstring, conn, trans);

                    sql = "DROP TABLE Kammerumlage";

                    using (cCommand dropDuplikateTable = new cCommand(sql, conn, trans))
                    {
                        dropDuplikateTable.ExecuteNonQuery();
                    }
                }
                // Kontrollzentrum, like OPVerlauf, EinstellungenUmbuchungenOhneSteuer and
                // EinstellungenZABIL further down, is dropped without conversion.
                if (cHelper.TableExist("Kontrollzentrum", conn, trans))
                {
                    sql = "DROP TABLE Kontrollzentrum";

                    using (cCommand dropDuplikateTable = new cCommand(sql, conn, trans))
                    {
                        dropDuplikateTable.ExecuteNonQuery();
                    }
                }
                if (cHelper.TableExist("Kurzauszug", conn, trans))
                {
                    cAccountingLogicEinstellungenKonvertieren.Konvertiere("Kurzauszug", mandantConnectionstring, conn, trans);

                    sql = "DROP TABLE Kurzauszug";

                    using (cCommand dropDuplikateTable = new cCommand(sql, conn, trans))
                    {
                        dropDuplikateTable.ExecuteNonQuery();
                    }
                }
                if (cHelper.TableExist("OPVerlauf", conn, trans))
                {
                    sql = "DROP TABLE OPVerlauf";

                    using (cCommand dropDuplikateTable = new cCommand(sql, conn, trans))
                    {
                        dropDuplikateTable.ExecuteNonQuery();
                    }
                }
                if (cHelper.TableExist("PrivatanteilAutomatik", conn, trans))
                {
                    cAccountingLogicEinstellungenKonvertieren.Konvertiere("PrivatanteilAutomatik", mandantConnectionstring, conn, trans);

                    sql = "DROP TABLE PrivatanteilAutomatik";

                    using (cCommand dropDuplikateTable = new cCommand(sql, conn, trans))
                    {
                        dropDuplikateTable.ExecuteNonQuery();
                    }
                }
                if (cHelper.TableExist("EinstellungenCAMTImport", conn, trans))
                {
                    cAccountingLogicEinstellungenKonvertieren.Konvertiere("EinstellungenCAMTImport", mandantConnectionstring, conn, trans);

                    sql = "DROP TABLE EinstellungenCAMTImport";

                    using (cCommand dropDuplikateTable = new cCommand(sql, conn, trans))
                    {
                        dropDuplikateTable.ExecuteNonQuery();
                    }
                }
                if (cHelper.TableExist("EinstellungenUmbuchungenOhneSteuer", conn, trans))
                {
                    sql = "DROP TABLE EinstellungenUmbuchungenOhneSteuer";

                    using (cCommand dropDuplikateTable = new cCommand(sql, conn, trans))
                    {
                        dropDuplikateTable.ExecuteNonQuery();
                    }
                }
                if (cHelper.TableExist("EinstellungenZABIL", conn, trans))
                {
                    sql = "DROP TABLE EinstellungenZABIL";

                    using (cCommand dropDuplikateTable = new cCommand(sql, conn, trans))
                    {
                        dropDuplikateTable.ExecuteNonQuery();
                    }
                }

                //neue Tabelle die nicht aus der FiBu stammt:
                if (cHelper.TableExist("EinstellungenBankkontoimport", conn, trans))
                {
                    // Handled in the same way as the earlier converted tables: Konvertiere first,
                    // then DROP, both in the shared transaction.
                    cAccountingLogicEinstellungenKonvertieren.Konvertiere("EinstellungenBankkontoimport", mandantConnectionstring, conn, trans);

                    sql = "DROP TABLE EinstellungenBankkontoimport";

                    using (cCommand dropDuplikateTable = new cCommand(sql, conn, trans))
                    {
                        dropDuplikateTable.ExecuteNonQuery();
                    }
                }

                //neue Tabellen die nicht aus der FiBu stammen:
                if (cHelper.TableExist("DMSBuchen", conn, trans))
                {
                    // DMSBuchen and Scan are also converted and then dropped. A failure in either
                    // rolls back every drop already done in this method.
                    cAccountingLogicEinstellungenKonvertieren.Konvertiere("DMSBuchen", mandantConnectionstring, conn, trans);

                    sql = "DROP TABLE DMSBuchen";

                    using (cCommand dropDuplikateTable = new cCommand(sql, conn, trans))
                    {
                        dropDuplikateTable.ExecuteNonQuery();
                    }
                }

                if (cHelper.TableExist("Scan", conn, trans))
                {
                    cAccountingLogicEinstellungenKonvertieren.Konvertiere("Scan", mandantConnectionstring, conn, trans);

                    sql = "DROP TABLE Scan";

                    using (cCommand dropDuplikateTable = new cCommand(sql, conn, trans))
                    {
                        dropDuplikateTable.ExecuteNonQuery();
                    }
                }

                #region Fehler in VB6 Datenbank

                // The table name contains a non-ASCII character and is passed unbracketed in both
                // the existence check and the DROP. Both must use exactly this spelling to match
                // the stored table name.
                if (cHelper.TableExist("Periodenübersicht", conn, trans))
                {
                    sql = "DROP TABLE Periodenübersicht";

                    using (cCommand dropDuplikateTable = new cCommand(sql, conn, trans))
                    {
                        dropDuplikateTable.ExecuteNonQuery();
                    }
                }
                
                #endregion

                #endregion


                // The version is written only after every conversion and drop has succeeded in
                // this transaction, so a database committed at version 111 has none of the checked
                // tables left.
                versionSetzen(111, conn, trans);
                trans.Commit();
            }
            catch (Exception ex)
            {
                // Rolling back restores every table dropped so far in this method. The rethrown
                // exception keeps the original as InnerException and stops
                // UpdateEinstellungendatenbank before step 112.
                trans.Rollback();
                throw new Exception(ex.Message, ex);
            }
        }

        #endregion
    }
}
