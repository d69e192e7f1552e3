/*
 * Builds a new SQL Server database for the accounting program and brings its schema up to the
 * current version. CreateSQLDatabase drives the setup. It creates the database through the master
 * catalog and adds a login and database user. Then, on one shared connection, it creates the
 * client, program, cost-accounting and settings tables with their relationships, stores version 1
 * and hands over to Datenbankupdate, which applies numbered schema steps up to 59. Each group
 * announces itself through the SQLDatenbankErstellenProgress event. MandantenErstellen is a
 * separate entry point that fills a new client with its business year, accounts, settings and
 * default down-payment types.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text;

using RalvaFen;
using PribeRel.AFA;
using PribeRel.Dokumentenverwaltung;
using PribeRel.KoRe;
using PribeRel.SEPA;
using PribeRel.StatistikAustria;

namespace PribeRel.Datenbankmanagement
{
    /// <summary>
    /// The only state is the progress event and Programmverzeichnis, so one instance can run a full
    /// creation and later an upgrade. The public methods open their own connections from the
    /// strings they are given. The private table and relationship steps work only on the connection
    /// passed in and must run in the order CreateSQLDatabase calls them, because the relationship
    /// steps name tables that earlier steps created.
    /// </summary>
    public sealed class cSQLServer
    {
        /// <summary>
        /// Used twice. It is the SQL Server login and database user that CreateSQLDatabase sets up,
        /// and it is the Bezeichnung of the application administrator that
        /// administratorBenutzerAnlegen saves. Changing it changes both names for databases created
        /// afterwards.
        /// </summary>
        public const string LoginName = "WinFiBu";

        /// <summary>
        /// Signature for progress listeners. The string is a short German label, one of those
        /// passed before each table group, relationship group or settings table.
        /// </summary>
        public delegate void SQLDatenbankErstellenProgressProgressDelegate(string progress);
        /// <summary>
        /// Raised synchronously on the calling thread before each group of work. Every raise site
        /// checks for null first, so the setup also runs with no subscriber. Because handlers run
        /// inside the setup, an exception thrown by a handler aborts the setup at that point and
        /// leaves whatever was already committed.
        /// </summary>
        public event SQLDatenbankErstellenProgressProgressDelegate SQLDatenbankErstellenProgress;

        /// <summary>
        /// Folder from which standardfinanzaemterHinterlegen reads Finanzaemter.txt, so it must be
        /// set before CreateSQLDatabase. It is read only at the very end of the setup. A null value
        /// therefore makes Path.Combine throw ArgumentNullException only after the database,
        /// tables, version row and administrator already exist.
        /// </summary>
        public string Programmverzeichnis { get; set; }

        /// <summary>
        /// Runs the setup as a chain of separately committed steps, not as one transaction.
        /// datenbankErstellen and CreateSQLUser use their own connections, and the table steps
        /// share the connection opened below. Datenbankupdate and the last two steps again open
        /// their own connections from connectionstring. If any step throws, everything committed
        /// before it stays. A second call with the same name then stops at datenbankErstellen
        /// because the database already exists.
        /// </summary>
        public void CreateSQLDatabase(string servername, string username, string passwort, string datenbankname)
        {
            // Points at master because the target database does not exist yet. The credentials are
            // SQL Server authentication values and are reused unchanged for the second connection
            // string.
            string masterConnectionstring = "Data Source=" + servername + "; Initial Catalog=master; User ID=" + username + "; Password=" + passwort;

            // Throws before anything is created when a database with this name already exists, so
            // every later step can assume an empty, freshly created database.
            datenbankErstellen(masterConnectionstring, datenbankname);

            // Same server and credentials, but with the new database as the initial catalog.
            // CREATE USER and every table below therefore land inside it rather than in master.
            string connectionstring = "Data Source=" + servername + "; Initial Catalog=" + datenbankname + "; User ID=" + username + "; Password=" + passwort;

            // Needs both strings: the login is looked up and created in master, while the user and
            // its role memberships go into the new database. That is why this call comes only
            // after datenbankErstellen. The password argument passed here is an empty string.
            CreateSQLUser(LoginName, "", connectionstring, masterConnectionstring);

            // All table, view and relationship steps share this one open connection. Each step
            // that opens a transaction commits or rolls it back before returning, so no
            // transaction is pending when the next step starts. The version INSERT below runs
            // outside any transaction.
            using (cConnection conn = new cConnection(cConnection.enProvider.SQLServer, connectionstring))
            {
                conn.Open();

                // Mandantendatenbank erstellen
                mandantdatenbankTabellenAusDatenbankobjektenErstellen(conn, connectionstring);       // Tabellen, die aus den jeweiligen Datenbankobjekten erstellt werden können
                // Wraps its five CREATE TABLE statements in one transaction. The tables from the
                // object-based step on the line above are already in place and are not rolled back
                // if this step fails.
                mandantdatenbankTabellenErstellen(conn);                                               // sonstige Tabellen
                // A foreign key can only be created once both of its tables exist, so the
                // relationship step comes after both client table steps.
                mandantdatenbankBeziehungenErstellen(conn);                                            // Beziehungen zwischen den einzelnen Tabellen erstellen

                // Programmdatenbank erstellen
                programmdatenbankTabellenAusDatenbankobjektenErstellen(conn, connectionstring);
                // Besides the booking tables, this step creates the Version table, which the
                // INSERT further down writes into.
                programmdatenbankTabellenErstellen(conn, connectionstring);
                // These links name tables from both program table steps above, for example
                // Buchungen and Konten, so this call must stay after them.
                programmdatenbankBeziehungenErstellen(conn);

                // Kore Datenbanktabellen erstellen
                koreDatenbankTabellenAusDatenbankobjektenErstellen(connectionstring, conn);
                // Despite the method name, this creates two views. Their SELECT text comes from
                // the cost-center and cost-unit classes.
                koreStoredProceduresErstellen(conn);
                // Links the cost-accounting header and position tables that the object step two
                // lines above created.
                koredatenbankBeziehungenErstellen(conn);

                // Einstellungrelevante Tabellen erstellen
                einstellungenTabellenErstellen(conn);

                // Datenbankversion speichern
                using (cCommand cmd = new cCommand("INSERT INTO Version (Nr) VALUES (@Nr)", conn))
                {
                    // Stores version 1 as the only row of Version. Datenbankupdate then reads 1,
                    // so every guard from "< 2" to "< 59" is true and all steps run in order.
                    // versionSetzen later overwrites this row rather than adding rows.
                    cmd.Parameters.Add(new cParameter("@Nr", 1));
                    cmd.ExecuteNonQuery();
                }

                // Opens its own connection from connectionstring while the shared one is still
                // open. All tables are already committed by then, so the upgrade sees them.
                Datenbankupdate(connectionstring, cConnection.enProvider.SQLServer);

                // Must come after the table steps and the upgrade, because it saves a row through
                // cSystembenutzer into tables they created and altered.
                administratorBenutzerAnlegen(connectionstring, cConnection.enProvider.SQLServer);
                // Last step of the setup. It reads Finanzaemter.txt from Programmverzeichnis, so a
                // missing folder setting or file only shows up here.
                standardfinanzaemterHinterlegen(connectionstring, cConnection.enProvider.SQLServer);
            }
        }

        /// <summary>
        /// Makes sure a server login exists and maps it into the database behind connectionstring
        /// with read, write and DDL rights. The login part runs on masterconnectionstring and skips
        /// creation when a login with that name already exists. The user part runs in its own
        /// transaction on connectionstring. The two connections are used one after the other, never
        /// at the same time.
        /// </summary>
        public void CreateSQLUser(string benutzername, string kennwort, string connectionstring, string masterconnectionstring)
        {
            // Doubles every closing bracket so the name can sit inside [...] in the statements
            // below; for example a]b is written as [a]]b]. A null name becomes an empty string.
            string benutzerBezeichner = (benutzername ?? string.Empty).Replace("]", "]]");
            // Doubles single quotes for the N'...' literal, so it's is written as N'it''s'. A null
            // password becomes an empty string.
            string kennwortLiteral = (kennwort ?? string.Empty).Replace("'", "''");

            using (cConnection conn = new cConnection(cConnection.enProvider.SQLServer, masterconnectionstring))
            {
                conn.Open();
                bool hatBenutzer = false;
                // Passes the raw, unescaped name as a parameter, because here it is compared as a
                // value rather than placed in SQL text. Logins are server-wide, so a login with
                // the same name left by another database counts as existing and is reused.
                using (cCommand cmd = new cCommand("SELECT COUNT([Name]) FROM master.sys.server_principals where Name=@LoginName", conn))
                {
                    cmd.Parameters.Add(new cParameter("@LoginName", benutzername));
                    // Any count above zero means the login exists; zero means it has to be created
                    // below.
                    hatBenutzer = (cHelper.VarToInt(cmd.ExecuteScalar()) > 0);
                }

                // CREATE LOGIN takes neither the name nor the password as parameters, so the
                // escaped values from above are spliced into the text. check_policy = off keeps
                // SQL Server from applying the Windows password policy, which would otherwise
                // reject short or empty passwords such as the one CreateSQLDatabase passes.
                if (!hatBenutzer)
                {
                    using (cCommand cmd = new cCommand("CREATE LOGIN [" + benutzerBezeichner + "] WITH PASSWORD=N'" + kennwortLiteral + "', check_policy = off", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }

            // A separate connection is needed because the user must be created inside the target
            // database, while the login belongs to master.
            using (cConnection conn = new cConnection(cConnection.enProvider.SQLServer, connectionstring))
            {
                conn.Open();
                // One transaction covers the user and its three role memberships, so a failure in
                // any of them leaves no partly configured user behind.
                DbTransaction trans = conn.BeginTransaction();
                try
                {
                    // Maps a database user of the same name to the login. Unlike the login, the
                    // user is not looked up first. If the user already exists in this database,
                    // this statement fails and the whole transaction rolls back.
                    using (cCommand cmd = new cCommand("CREATE USER [" + benutzerBezeichner + "] FOR LOGIN [" + benutzerBezeichner + "]", conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // db_datareader lets the user read every table in the database.
                    using (cCommand cmd = new cCommand("ALTER ROLE [db_datareader] ADD MEMBER [" + benutzerBezeichner + "]", conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // db_datawriter lets the user insert, update and delete rows in every table.
                    using (cCommand cmd = new cCommand("ALTER ROLE [db_datawriter] ADD MEMBER [" + benutzerBezeichner + "]", conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // db_ddladmin allows DDL such as CREATE TABLE and ALTER TABLE, the kind of
                    // statements Datenbankupdate issues.
                    using (cCommand cmd = new cCommand("ALTER ROLE [db_ddladmin] ADD MEMBER [" + benutzerBezeichner + "]", conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Commits only after all four statements have succeeded.
                    trans.Commit();
                }
                catch (Exception e)
                {
                    trans.Rollback();
                    // Rethrows as a plain Exception with the same message and keeps the original
                    // as InnerException. Callers that look for a provider-specific exception type
                    // must inspect InnerException.
                    throw new Exception(e.Message, e);
                }
            }
        }

        /// <summary>
        /// Creates an empty database with the simple recovery model and 100 MB start and growth
        /// sizes, or throws if the name is taken. Everything runs on a master connection without a
        /// transaction, because SQL Server does not allow CREATE DATABASE or ALTER DATABASE inside
        /// a user transaction.
        /// </summary>
        private void datenbankErstellen(string masterConnectionstring, string datenbankname)
        {
            // Escaped for use inside [...] in the DDL. The unescaped name is still what the lookup
            // parameter and the error message use.
            string datenbankBezeichner = (datenbankname ?? string.Empty).Replace("]", "]]");

            using (cConnection conn = new cConnection(cConnection.enProvider.SQLServer, masterConnectionstring))
            {
                conn.Open();
                string vorhandeneDatenbank;
                // Parameterized lookup. A match returns the existing name; no match returns no
                // row.
                using (cCommand cmd = new cCommand("SELECT TOP 1 [Name] FROM sys.databases WHERE [Name] = @Name", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Name", datenbankname ?? string.Empty));
                    vorhandeneDatenbank = cHelper.VarToString(cmd.ExecuteScalar());
                }

                // An empty result, whether null or an empty string, is read as "no database with
                // that name". The progress event is raised only on this path.
                if (string.IsNullOrEmpty(vorhandeneDatenbank))
                {
                    if (SQLDatenbankErstellenProgress != null)
                    {
                        SQLDatenbankErstellenProgress("Datenbank erstellen ...");
                    }

                    // Datenbank anlegen
                    new cCommand("CREATE DATABASE [" + datenbankBezeichner + "]", conn).ExecuteNonQuery();

                    // Wiederherstellungsmodell auf 'Einfach' stellen
                    new cCommand("ALTER DATABASE [" + datenbankBezeichner + "] SET RECOVERY SIMPLE", conn).ExecuteNonQuery();

                    // Start- und Wachstumsgröße der Daten- und Protokolldatei festlegen
                    new cCommand("ALTER DATABASE [" + datenbankBezeichner + "] MODIFY FILE (Name=[" + datenbankBezeichner + "], SIZE=100MB, FILEGROWTH = 100MB, MAXSIZE= UNLIMITED)", conn).ExecuteNonQuery();
                    // Both MODIFY FILE statements rely on the logical file names SQL Server
                    // assigns when a database is created without a file list: the database name
                    // for the data file and the name with a _log suffix for the log file. Each
                    // file starts at 100 MB, grows in 100 MB steps and has no upper limit. Nothing
                    // here is transactional, so a failure after CREATE DATABASE leaves the new
                    // database in place.
                    new cCommand("ALTER DATABASE [" + datenbankBezeichner + "] MODIFY FILE (Name=[" + datenbankBezeichner + "_LOG], SIZE=100MB, FILEGROWTH = 100MB, MAXSIZE= UNLIMITED)", conn).ExecuteNonQuery();
                }
                else
                {
                    // Reached when the lookup found the name. Nothing has been created, and the
                    // message shows the name as the caller gave it.
                    throw new Exception("Es ist bereits eine Datenbank mit dem Namen '" + datenbankname + "' vorhanden!");
                }
            }
        }

        /// <summary>
        /// Creates the client-side tables that have their own data classes. Each object is built
        /// from the connection string and provider only to call DatenbanktabelleErstellen on the
        /// shared open connection. No transaction is passed, so a failure leaves the tables created
        /// before it in place.
        /// </summary>
        private void mandantdatenbankTabellenAusDatenbankobjektenErstellen(cConnection conn, string connectionstring)
        {

            if (SQLDatenbankErstellenProgress != null)
            {
                // The labels are for display only. The order of the calls below is the order in
                // which the tables are created.
                SQLDatenbankErstellenProgress("Mandantendaten ...");
            }
            new cMandant(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Steuerstammdaten ...");
            }
            new cMandantSteuerStammdaten(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Systembenutzer ...");
            }
            new cSystembenutzer(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            // Two tables under one progress label. mandantdatenbankBeziehungenErstellen later
            // links tables by the names Systembenutzer_FiBu and Systembenutzer, so both must exist
            // before that step runs.
            new cSystembenutzer_FiBu(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Finanzämter ...");
            }
            // cFinanzamt is used again at the end of the setup, where
            // standardfinanzaemterHinterlegen imports Finanzaemter.txt through it.
            new cFinanzamt(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Wirtschaftsjahre ...");
            }
            // MandantenErstellen later saves one cWirtschaftsjahr for each new client through the
            // same class.
            new cWirtschaftsjahr(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
        }

        /// <summary>
        /// Creates five client tables with plain SQL inside one transaction. Either all five exist
        /// afterwards or none does, and the failure is rethrown wrapped.
        /// </summary>
        private void mandantdatenbankTabellenErstellen(cConnection conn)
        {
            DbTransaction trans = conn.BeginTransaction();

            try
            {
                // The only table in this group with a declared primary key. Nr is generated by the
                // server, starting at 1 and counting up by 1.
                using (cCommand cmd = new cCommand("CREATE TABLE [FOBescheide] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [BescheidNr] nvarchar(255), [Bescheidtyp] nvarchar(255), [Dateiname] nvarchar(255), [Mandant] nvarchar(50), [MandantNr] int)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                // Nr is generated by IDENTITY, but no primary key constraint is declared; the same
                // holds for FODatabox and Settings. The amounts are stored as float.
                using (cCommand cmd = new cCommand("CREATE TABLE [FOBumi] ([Nr] int NOT NULL IDENTITY(1,1), [Steuernummer] nvarchar(100), [BumiNr] nvarchar(20), [ASaldo] float, [ESaldo] float, [AusgesetzterBetrag] float, [Buchungsdatum] DateTime, [Buchungstext] nvarchar(255), [Buchungsbetrag] float, [Mandant] nvarchar(255), [MandantNr] int)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                // Inhalt_Meldung is nvarchar(max). Uhrzeit_Erstellung keeps the time as text of up
                // to 10 characters, separate from the DateTime column Datum_Erstellung.
                using (cCommand cmd = new cCommand("CREATE TABLE [FODatabox] ([Nr] int NOT NULL IDENTITY(1,1), [Art_Identifikationsbegriff] nvarchar(100), [Identifikationsbegriff] nvarchar(100), [Paket_Nr] nvarchar(100), [Datum_Erstellung] DateTime, [Uhrzeit_Erstellung] nvarchar(10), [Anzahl_Erklaerungen] int, [Inhalt_Meldung] nvarchar(max), [Datum_Abruf] DateTime, [Mandant] nvarchar(255), [Dateipfad] nvarchar(255), [MandantNr] int, [Protokolldatei] nvarchar(255))", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                // Generic key/value rows grouped by Abschnitt and Schluessel and scoped by
                // Benutzer and Mandant. Wert is limited to 250 characters.
                using (cCommand cmd = new cCommand("CREATE TABLE [Settings] ([Nr] int NOT NULL IDENTITY(1,1), [Abschnitt] nvarchar(250), [Schluessel] nvarchar(250), [Wert] nvarchar(250), [Benutzer] int, [Mandant] int, [Version] int, [FeldTyp] int, [Gueltigkeit] int )", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                // ID has no default value, so every insert must supply its own GUID. The user and
                // client names are stored as text next to their numeric ids.
                using (cCommand cmd = new cCommand("CREATE TABLE [Protokolle] ([ID] UNIQUEIDENTIFIER NOT NULL, [Erstellungsdatum] DateTime, [Systembenutzer] int, [Systembenutzername] nvarchar(35), [MandantMatchcode] nvarchar(50), [Mandant] int, [Protokolltyp] nvarchar(255), [Inhalt] nvarchar(MAX))", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                // Commits only after all five statements ran.
                trans.Commit();
            }
            catch (Exception e)
            {
                // Rolls back all five tables, then rethrows with the original exception as
                // InnerException.
                trans.Rollback();
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Adds four foreign keys between client tables. Judging by the names passed, each
        /// cHelper.BeziehungErstellen call takes the constraint name, the referencing table, the
        /// referenced table, the referencing column and the referenced column, followed by two
        /// flags and the connection.
        /// </summary>
        private void mandantdatenbankBeziehungenErstellen(cConnection conn)
        {
            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Beziehungen Mandanten ...");
            }

            // Both flags are false here. The three links below pass true for both, the same
            // pattern the other relationship methods use for tables whose rows belong to a row of
            // another table.
            cHelper.BeziehungErstellen("FK_Mandanten_Finanzamt", "Mandanten", "Finanzaemter", "Finanzamt", "Nr", false, false, conn);
            cHelper.BeziehungErstellen("FK_Systembenutzer_Mandanten", "Systembenutzer_Mandanten", "Mandanten", "Mandant", "Nr", true, true, conn);
            // Both are linked column Nr to column Nr, so a row there can only carry a Nr that
            // already exists in the referenced table.
            cHelper.BeziehungErstellen("FK_Systembenutzer_FiBu", "Systembenutzer_FiBu", "Systembenutzer", "Nr", "Nr", true, true, conn);
            cHelper.BeziehungErstellen("FK_Mandant_FiBu", "Mandanten_FiBu", "Mandanten", "Nr", "Nr", true, true, conn);
        }

        /// <summary>
        /// Saves the first application user, with administrator rights and the name in LoginName,
        /// through cSystembenutzer on a connection built from connectionstring. The three nulls are
        /// passed straight to SaveToDB.
        /// </summary>
        private void administratorBenutzerAnlegen(string connectionstring, cConnection.enProvider provider)
        {
            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Benutzer 'WinFiBu' erstellen ...");
            }

            cSystembenutzer systembenutzer = new cSystembenutzer(connectionstring, provider);
            systembenutzer.Bezeichnung = LoginName;
            systembenutzer.Systemadministrator = true;
            systembenutzer.SaveToDB(null, null, null);
        }

        /// <summary>
        /// Fills the tax-office data by importing Finanzaemter.txt from the program folder through
        /// cFinanzamt.Importieren.
        /// </summary>
        private void standardfinanzaemterHinterlegen(string connectionstring, cConnection.enProvider provider)
        {
            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Finanzämter importiern ...");
            }

            cFinanzamt finanzamt = new cFinanzamt(connectionstring, provider);
            // Path.Combine throws ArgumentNullException when Programmverzeichnis is null.
            finanzamt.Importieren(Path.Combine(Programmverzeichnis, "Finanzaemter.txt"));
        }

        /// <summary>
        /// Creates the program tables that have their own data classes, in the order listed, each
        /// on the shared connection and outside any transaction. The relationship step later names
        /// tables such as Konten, Stapel, Debitoren_OP, Kreditoren_OP and Waehrungen, so creating
        /// these tables must stay ahead of programmdatenbankBeziehungenErstellen.
        /// </summary>
        private void programmdatenbankTabellenAusDatenbankobjektenErstellen(cConnection conn, string connectionstring)
        {
            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Banken ...");
            }
            // Every block below follows the same pattern: raise the event if anyone listens, then
            // create one or more tables from their data classes.
            new cBank(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Belegkreise ...");
            }
            new cBelegkreis(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Buchungsschabloneen ...");
            }
            new cBuchungsschablone(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Buchungstextautomatik ...");
            }
            new cBuchungstextautomatik(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Debitoren-OP ...");
            }
            new cDebitoren_OP(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Farbeinstellungen ...");
            }
            new cFarbe_Belegkreis(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Gliederungskennzahlen ...");
            }
            new cGliederungskennzahlBilanz(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Jahresabschlussaufbauten ...");
            }
            new cJahresabschluss_Aufbau(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Kontenzusatz ...");
            }
            new cKonten_Zusatz(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            // Two classes share the Kontenzusatz label. cKonten_Zusatzfelder is updated again in
            // upgrade steps 12, 23 and 36.
            new cKonten_Zusatzfelder(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Kreditoren-OP ...");
            }
            new cKreditoren_OP(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Länder ...");
            }
            new cLand(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Lieferanten ...");
            }
            new cLieferant(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Mahnungen ...");
            }
            new cMahnlauf(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            new cMahnung(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            // The dunning run, dunning and dunning position classes, in that order. The
            // relationships FK_Mahnung_Mahnungsposition and FK_Mahnlauf_DebitorenOP later name
            // tables from this group.
            new cMahnungPosition(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Konten ...");
            }
            // cSachkonto is updated again in upgrade step 12, together with cKonten_Zusatzfelder
            // and cVAT_Stammdaten.
            new cSachkonto(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Kontensalden ...");
            }
            new cKontensaldo(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Plawerte ...");
            }
            new cSachkontoPlanwerte(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("SEPA ...");
            }
            new cSEPAUeberweisung(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            // SEPA transfer header and position classes, created one after the other under one
            // label.
            new cSEPAUeberweisungPosition(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Stapel ...");
            }
            new cStapel(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("USt ...");
            }
            new cUSt(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Währungen ...");
            }
            new cWaehrung(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            // FK_Waehrungen_Kurse later links tables by the names Waehrungen_Kurse and Waehrungen,
            // so both classes must have run before the relationship step.
            new cWaehrungKurs(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("WEB ...");
            }
            new cWareneingang(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Zahlungsziele ...");
            }
            new cZahlungsziel(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Zessionsvermerke ...");
            }
            new cZessionsvermerk(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("FO Protokolle ...");
            }
            // Written with its full namespace because PribeRel.UVA is not among the using
            // directives above; the same holds for PribeRel.VAT further down.
            new PribeRel.UVA.cFONProtokoll(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("JAB ...");
            }
            new cJAB_Bilanzdaten(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            new cJAB_OffenzulegenderAnhang(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            // Three JAB classes under one label. cJAB_OffenzulegenderAnhang is updated again in
            // upgrade step 11.
            new cJAB_Spiegeldaten(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("VAT ...");
            }
            new PribeRel.VAT.cVAT_Stammdaten(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            // Fully qualified for the same reason as the UVA class above. cVAT_Stammdaten is
            // updated again in upgrade step 12.
            new PribeRel.VAT.cVAT_Gegenstand(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("CAMT054 ...");
            }
            new cCAMT054(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Kursbewertungen ...");
            }
            new cDebitoren_Kurse_Bewertung(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            // Receivable and payable valuation classes, created as a pair under one label.
            new cKreditoren_Kurse_Bewertung(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("manuelle Konten ...");
            }
            new cManuelle_Konten(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Anzahlungen ...");
            }
            new cAnzahlungsart(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            // MandantenErstellen later saves two default cAnzahlungsart rows for each new client,
            // so this table must exist before any client is set up.
            new cAnzahlungskonto(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("CAMT053 Stichwörter ...");
            }
            new cCAMT053Stichwort(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Buchungstexte ...");
            }
            new cBuchungstext(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("betriebliche Kennzahlen ...");
            }
            new cBetrieblicheKZZusatz(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Privatanteilbuchungen ...");
            }
            new cPA_Buchung(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Buchungstext_Konto ...");
            }
            new cBuchungstext_Konto(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Dokumente ...");
            }
            // Last object-based table. cDokument is updated again in steps 28, 31 and 46, and step
            // 20 adds DokumentBlob to a table named Dokumente.
            new cDokument(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
        }

        /// <summary>
        /// Creates the booking and other program tables written in plain SQL, including Version,
        /// inside one transaction. On failure all of them are rolled back and the exception is
        /// rethrown wrapped.
        /// </summary>
        private void programmdatenbankTabellenErstellen(cConnection conn, string connectionstring)
        {
            DbTransaction trans = conn.BeginTransaction();

            try
            {
                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Buchungen ...");
                }
                // The key is the combination of Belegdatum, Nr and Splitnr. Lines of one booking
                // share Belegdatum and Nr and are told apart by Splitnr, for example 1 and 2.
                // Storniert, Gebucht, Habenbuchung, EBBuchung, Mandant and Wirtschaftsjahr are NOT
                // NULL without defaults, so every insert must set them. Amounts and tax values are
                // float, each with a second _2 column.
                using (cCommand cmd = new cCommand("CREATE TABLE [Buchungen] ([Belegdatum] DateTime, [Nr] int, [Splitnr] int, [Belegkreis] nvarchar(5), [Zeilentyp] smallint, [Storniert] Bit NOT NULL, [Gebucht] Bit NOT NULL, [Belegnummer] nvarchar(20), [Buchungstext] nvarchar(255), [Habenbuchung] Bit NOT NULL, [Sollkonto] int, [Sollbetrag] float, [Sollbetrag_2] float, [Sollbetrag_In_Zweitwaehrung] Bit, [Sollkonto_Typ] smallint, [Sollkonto_Sachkontoart] smallint, [SollUSt_Typ] smallint, [SollVSt_verbuchen_auf_Konto] int, [SollUSt_verbuchen_auf_Konto] int, [Habenkonto] int, [Habenbetrag] float, [Habenbetrag_2] float, [Habenbetrag_In_Zweitwaehrung] Bit, [Habenkonto_Typ] smallint, [Habenkonto_Sachkontoart] smallint, [HabenUSt_Typ] smallint, [HabenVSt_verbuchen_auf_Konto] int, [HabenUSt_verbuchen_auf_Konto] int, [Umsatzsteuersatz] float, [Vorsteuer] float, [Vorsteuer_2] float, [Umsatzsteuer] float, [Umsatzsteuer_2] float, [UmsatzsteuerlandSoll] Bit, [UID] nvarchar(14), [OPNummer] nvarchar(20), [Fremdwaehrungskurs] float, [FremdwaehrungsNr] smallint, [Dreiecksgeschaeft] Bit, [auf_ZM_beruecksichtigen] Bit, [EBBuchung] Bit NOT NULL, [Buchungsnummer] int, [geaendert_am] DateTime, [geaendert_von] nvarchar(35), [Anzahlung] Bit, [AnzahlungSteuersatz] int, [AnzahlungFertig] Bit, [Dokument_vorhanden] Bit, [Valutadatum] DateTime, [Zahlungszielnr] int, [Tage1] int, [Skonto1] float, [Tage2] int, [Skonto2] float, [TageNetto] int, [ZZ_Gesetzt] Bit, [AfaNr] int, [SBBuchung] Bit, [SoLei] Bit, [Mandant] int NOT NULL, [Wirtschaftsjahr] int NOT NULL, CONSTRAINT [pk_Buchungen] PRIMARY KEY([Belegdatum], [Nr], [Splitnr]))", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                // Non-unique index for lookups by document number. Stapel_Buchungen gets an index
                // with the same name, which SQL Server allows because index names only need to be
                // unique within their table.
                using (cCommand cmd = new cCommand("CREATE NONCLUSTERED INDEX Belegnummer ON Buchungen (Belegnummer)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("CAMTKontierung ...");
                }
                // Kontonummer is stored as text of up to 8 characters here, while the booking
                // tables refer to accounts by int.
                using (cCommand cmd = new cCommand("CREATE TABLE [CAMTKontierung] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [IBAN] nvarchar(35), [Kontonummer] nvarchar(8), [Aufteilung] nvarchar(255), [AufteilungBetrag] float, [Buchungstext] nvarchar(255), [Mandant] int NOT NULL)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen ...");
                }
                // One settings row per Mandant and Wirtschaftsjahr, both NOT NULL. A fresh
                // database gets this definition and then runs every upgrade step. Step 13 drops
                // Vorsteuerrueckerstattung, step 56 drops SEPA_Absenderkennung, and steps 7 and 8
                // add columns without checking. A column added to this list with a name used by
                // one of those ADD statements would make that step fail.
                using (cCommand cmd = new cCommand("CREATE TABLE [Einstellungen] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Waehrung] smallint, [Nettomethode] Bit , [Eroeffnungsbuchungen_anzeigen] Bit , [Meldung_falls_Belegnummer_vorhanden] Bit , [Kontenrahmen] smallint, [Erinnerungswert] float, [Rundungsdifferenzen_verbuchen_auf_Konto] int, [Abgabetermin_Umsatzsteuervoranmeldung] smallint, [Steuerliche_Vertretung_Firmenname] nvarchar(50), [Steuerliche_Vertretung_Zusatz] nvarchar(50), [Steuerliche_Vertretung_Strasse] nvarchar(50), [Steuerliche_Vertretung_Land] nvarchar(2), [Steuerliche_Vertretung_Plz] nvarchar(6), [Steuerliche_Vertretung_Ort] nvarchar(50), [FO_Steuernummer_Uebermittler] nvarchar(25), [Hinweis_atypisches_Konto] Bit , [EDIFACT_Modul_verwenden] Bit , [EDIFACT_Buchen_Fragen] Bit , [Splitkonten_zusammenfassen] Bit , [Pflichtkonto_1] int, [Pflichtkonto_2] int, [Pflichtkonto_3] int, [Pflichtkonto_4] int, [Pflichtkonto_5] int, [Pflichtkonto_6] int, [Pflichtkonto_7] int, [Pflichtkonto_8] int, [Pflichtkonto_9] int, [Pflichtkonto_10] int, [Pflichtkonto_11] int, [Pflichtkonto_12] int, [Pflichtkonto_13] int, [Mahngebuehren_Mahnstufe_1] float, [Mahngebuehren_Mahnstufe_2] float, [Mahngebuehren_Mahnstufe_3] float, [Mahngebuehren_Mahnstufe_4] float, [Mahngebuehren_Mahnstufe_5] float, [Mahngebuehren_Mahnstufe_6] float, [Mahngebuehren_Mahnstufe_7] float, [Mahngebuehren_Mahnstufe_8] float, [Mahngebuehren_Mahnstufe_9] float, [2teMahnung_nach] int, [weitereMahnung_nach] int, [MaxMahnstufe] int, [Verzugszinsen] float, [OPHistorie] Bit , [Strenge_OPVerwaltung] Bit , [OPVerwaltung] Bit , [RestSkonto] float, [USt_VA_erfolgte_bis] DateTime, [Buchungssperre] Bit , [Debitorenkontonr_automat] Bit , [Kreditorenkontonr_automat] Bit , [OP_Abgleich_moeglich] Bit , [EDIFACT_Kontonummer_Kundendaten] Bit ,  [EDIFACT_Kontonummer_VON] smallint, [EDIFACT_Kontonummer_BIS] smallint, [EDIFACT_Belegnummer_Kundendaten] Bit , [EDIFACT_Belegnummer_VON] smallint, [EDIFACT_Belegnummer_BIS] smallint, [SEPA_KundendatenUebernehmen] Bit, [Datum_Mahnlauf] DateTime, [Mahnstufe_drucken_mit_Sonstige] nvarchar(255), [Mahnstufe_drucken_mit_1] nvarchar(255), [Mahnstufe_drucken_mit_2] nvarchar(255), [Mahnstufe_drucken_mit_3] nvarchar(255), [Hinweis_wiederkehrend_Tage] int, [Umbuchen_auf_Zahllastkonto] nvarchar(255), [Einstellungen] nvarchar(max), [Stapelbuchungen_Mahnstufe] smallint, [KER_Pruefung_Aktiva_Passiva] Bit , [1teMahnung_nach] int, [EDIFACT_Buchen_Fragen_Einzug] Bit, [Firmenname_als_Buchungstext] Bit , [Hinweis_ZahlungsOP] Bit , [Auto_Privatanteil] Bit , [Hinweis_UIDNummer] Bit , [KoReAktiv] Bit , [SteuerGUID] nvarchar(70), [AfaSchnittstelle] Bit , [AfaDatenbank] nvarchar(max), [Pflichtkonto_USt_nicht_faellig] int, [Belegkreis_Abschlussbuchung] nvarchar(20), [MahnlaufLoeschen_Monate] int, [WJ_Gesperrt] Bit , [BuchungHalten] Bit , [EdifactUeberweisungstyp] int, [Einstellung_BruttoNetto_Betragbeibehalten] Bit , [SEPA_Absenderkennung] nvarchar(50), [Vorsteuerrueckerstattung] Bit , [EMail_Standardtext] nvarchar(max), [OPNummerInBuchungstextUebernehmen] Bit , [OPNummerInBuchungstextUebernehmenText] nvarchar(50), [NETMahnungMitZahlschein] Bit , [Pflichtkonto_VST_Nicht_faellig] int, [SEPA_CreditorID] nvarchar(100), [OPVerwaltungAusgleichDialogErstenMarkieren] Bit , [Meldung_falls_OPNummer_vorhanden] Bit, [Pflichtkonto_Gewinnausschuettung] Bit, [Mandant] int NOT NULL, [Kleinunternehmer] Bit, [Wirtschaftsjahr] int NOT NULL)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                // Identity key, with Mandant required on every row.
                using (cCommand cmd = new cCommand("CREATE TABLE [Istversteuerung_BuchungenOhneSteuer] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Buchungsdatum] DateTime, [Buchungsnr] int, [Mandant] int NOT NULL)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Konsilager ...");
                }
                // The primary key is caller-supplied text in GUIDID, not a value generated by the
                // server.
                using (cCommand cmd = new cCommand("CREATE TABLE [Konsilager] ([GUIDID] nvarchar(255) PRIMARY KEY, [UIDEmpfaenger] nvarchar(14), [UIDLager] nvarchar(14), [Bemessungsgrundlage] float, [Belegdatum] DateTime, [Klag] int, [UIDKlag] nvarchar(14), [Anmerkungen] nvarchar(255), [Mandant] int NOT NULL)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                using (cCommand cmd = new cCommand("CREATE TABLE [Kontoauszug_Textzuweisung] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Stichwort] nvarchar(255), [Konto] int, [Buchungstext] nvarchar(255), [Mandant] int NOT NULL)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                using (cCommand cmd = new cCommand("CREATE TABLE [Kontoueberwachung] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Typ] int, [KontoNr] int, [Systembenutzer] nvarchar(100), [Mandant] int NOT NULL)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                using (cCommand cmd = new cCommand("CREATE TABLE [MehrWenigerRechnung] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Betrag] float, [Bezeichnung] nvarchar(255), [Kennziffer] nvarchar(4), [Typ] int, [KZBezeichnung] nvarchar(255), [Mandant] int NOT NULL, [Wirtschaftsjahr] int NOT NULL)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Stapelbuchungen ...");
                }
                // Nearly the same column list as Buchungen, with the same three-column key. It
                // adds Stapelnr, wiederkehrend_bis and Buchungssperre, has no Buchungsnummer, and
                // declares SBBuchung NOT NULL where Buchungen allows null. Relationship steps and
                // upgrades treat the two tables side by side, for example with the Sollkonto and
                // Habenkonto links.
                using (cCommand cmd = new cCommand("CREATE TABLE [Stapel_Buchungen] ([Belegdatum] DateTime, [Nr] int, [Splitnr] int, [Belegkreis] nvarchar(5), [Zeilentyp] smallint, [Storniert] Bit NOT NULL, [Gebucht] Bit NOT NULL, [Belegnummer] nvarchar(20), [Buchungstext] nvarchar(255), [Habenbuchung] Bit NOT NULL, [Sollkonto] int, [Sollbetrag] float, [Sollbetrag_2] float, [Sollbetrag_In_Zweitwaehrung] Bit, [Sollkonto_Typ] smallint, [Sollkonto_Sachkontoart] smallint, [SollUSt_Typ] smallint, [SollVSt_verbuchen_auf_Konto] int, [SollUSt_verbuchen_auf_Konto] int, [Habenkonto] int, [Habenbetrag] float, [Habenbetrag_2] float, [Habenbetrag_In_Zweitwaehrung] Bit, [Habenkonto_Typ] smallint, [Habenkonto_Sachkontoart] smallint, [HabenUSt_Typ] smallint, [HabenVSt_verbuchen_auf_Konto] int, [HabenUSt_verbuchen_auf_Konto] int, [Umsatzsteuersatz] float, [Vorsteuer] float, [Vorsteuer_2] float, [Umsatzsteuer] float, [Umsatzsteuer_2] float, [UmsatzsteuerlandSoll] Bit, [UID] nvarchar(14), [OPNummer] nvarchar(20), [Fremdwaehrungskurs] float, [FremdwaehrungsNr] smallint, [Stapelnr] int, [Dreiecksgeschaeft] Bit, [auf_ZM_beruecksichtigen] Bit, [EBBuchung] Bit NOT NULL, [wiederkehrend_bis] DateTime, [geaendert_am] DateTime, [geaendert_von] nvarchar(35), [Anzahlung] Bit, [AnzahlungSteuersatz] int, [AnzahlungFertig] Bit, [Valutadatum] DateTime, [Zahlungszielnr] int, [Tage1] int, [Skonto1] float, [Tage2] int, [Skonto2] float, [TageNetto] int, [ZZ_Gesetzt] Bit, [Buchungssperre] Bit, [AfaNr] int, [SBBuchung] Bit NOT NULL, [SoLei] Bit, [Dokument_vorhanden] Bit, [Mandant] int NOT NULL, [Wirtschaftsjahr] int NOT NULL, CONSTRAINT [pk_Stapel_Buchungen] PRIMARY KEY ([Belegdatum], [Nr], [Splitnr]))", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                using (cCommand cmd = new cCommand("CREATE NONCLUSTERED INDEX Belegnummer ON Stapel_Buchungen (Belegnummer)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Umbuchungen Zahllastkonto ...");
                }
                // No primary key. Stapelbuchung, MOSS, Mandant and Wirtschaftsjahr must be given
                // on every insert.
                using (cCommand cmd = new cCommand("CREATE TABLE [Umbuchungen_Zahllastkonto] ([Belegdatum] DateTime, [Nr] int, [Belegkreis] nvarchar(5), [Belegnummer] nvarchar(10), [Umbuchung_von] DateTime, [Umbuchung_bis] DateTime, [Stapelbuchung] Bit NOT NULL, [MOSS] Bit NOT NULL, [Mandant] int NOT NULL, [Wirtschaftsjahr] int NOT NULL)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Warenbezeichnung ...");
                }
                // Nr is a primary key without IDENTITY, so the inserting code chooses the number.
                using (cCommand cmd = new cCommand("CREATE TABLE [Warenbezeichnungen] ([Nr] int PRIMARY KEY, [Warenbezeichnung] nvarchar(255), [Mandant] int NOT NULL)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Zabil ...");
                }
                // Rows are per Mandant and Wirtschaftsjahr, both required.
                using (cCommand cmd = new cCommand("CREATE TABLE [Zabil] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [KontoNr] int, [LandISOCode] nvarchar(10), [Dienstleistungscode] nvarchar(10), [Mandant] int NOT NULL, [Wirtschaftsjahr] int NOT NULL)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Version ...");
                }
                // One smallint column and no key, created empty. CreateSQLDatabase inserts the
                // single row after this transaction commits, and versionSetzen updates every row,
                // so the code works with exactly one row here.
                using (cCommand cmd = new cCommand("CREATE TABLE [Version] ([Nr] smallint)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                // This commit covers every table above, including Version.
                trans.Commit();

            }
            catch (Exception e)
            {
                trans.Rollback();
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Adds the foreign keys among program tables, with the same argument order as in
        /// mandantdatenbankBeziehungenErstellen. Most links pass false for both flags. Tables whose
        /// rows belong to a row of another table (positions, exchange rates, tax rates, history)
        /// pass true for both. The Kontensalden link alone passes false and then true.
        /// </summary>
        private void programmdatenbankBeziehungenErstellen(cConnection conn)
        {
            // Stapel_Buchungen, Debitoren_OP and Kreditoren_OP point at the batch table through
            // StapelNr or Z_StapelNr.
            cHelper.BeziehungErstellen("FK_StapelBuchungen_Stapel", "Stapel_Buchungen", "Stapel", "StapelNr", "Nr", false, false, conn);
            cHelper.BeziehungErstellen("FK_DebitorenOP_Stapel", "Debitoren_OP", "Stapel", "Z_StapelNr", "Nr", false, false, conn);
            cHelper.BeziehungErstellen("FK_KreditorenOP_Stapel", "Kreditoren_OP", "Stapel", "Z_StapelNr", "Nr", false, false, conn);

            cHelper.BeziehungErstellen("FK_USt_Konten", "Konten", "USt", "USt", "Nr", false, false, conn);

            // Each booking row references two accounts, so the same target table gets two
            // constraints, one for each side.
            cHelper.BeziehungErstellen("FK_Buchungen_Sollkonto", "Buchungen", "Konten", "Sollkonto", "Nr", false, false, conn);
            cHelper.BeziehungErstellen("FK_Buchungen_Habenkonto", "Buchungen", "Konten", "Habenkonto", "Nr", false, false, conn);

            cHelper.BeziehungErstellen("FK_Stapelbuchungen_Sollkonto", "Stapel_Buchungen", "Konten", "Sollkonto", "Nr", false, false, conn);
            cHelper.BeziehungErstellen("FK_Stapelbuchungen_Habenkonto", "Stapel_Buchungen", "Konten", "Habenkonto", "Nr", false, false, conn);

            cHelper.BeziehungErstellen("FK_Buchungsschablonen_Sollkonto", "Buchungsschablonen", "Konten", "Sollkonto", "Nr", false, false, conn);
            cHelper.BeziehungErstellen("FK_Buchungsschablonen_Habenkonto", "Buchungsschablonen", "Konten", "Habenkonto", "Nr", false, false, conn);

            // Self-references inside Konten: an account can name other accounts in
            // VSt_verbuchen_auf_Konto and USt_verbuchen_auf_Konto.
            cHelper.BeziehungErstellen("FK_Konten_VStVerbuchenAufKonto", "Konten", "Konten", "VSt_verbuchen_auf_Konto", "Nr", false, false, conn);
            cHelper.BeziehungErstellen("FK_Konten_UStVerbuchenAufKonto", "Konten", "Konten", "USt_verbuchen_auf_Konto", "Nr", false, false, conn);

            cHelper.BeziehungErstellen("FK_Mahnungen_Konto", "Mahnungen", "Konten", "Konto", "Nr", false, false, conn);
            cHelper.BeziehungErstellen("FK_DebitorenOP_Konto", "Debitoren_OP", "Konten", "Kontonummer", "Nr", false, false, conn);
            cHelper.BeziehungErstellen("FK_KebitorenOP_Konto", "Kreditoren_OP", "Konten", "Kontonummer", "Nr", false, false, conn);

            cHelper.BeziehungErstellen("FK_UStErhalteneSkonti", "USt", "Konten", "ErhalteneSkonti", "Nr", false, false, conn);
            cHelper.BeziehungErstellen("FK_UStGewaehrteSkonti", "USt", "Konten", "GewaehrteSkonti", "Nr", false, false, conn);

            cHelper.BeziehungErstellen("FK_KontenPlanwerte", "Konten_Planwerte", "Konten", "Konto", "Nr", false, false, conn);

            cHelper.BeziehungErstellen("FK_JahresabschlussAufbauPositionen_GKZ", "Jahresabschluss_Aufbau_Positionen", "Gliederungskennzahlen", "GKZNr", "Nr", false, false, conn);
            // true,true for the position table of a statement layout, the same pattern the
            // header/position pairs further down use.
            cHelper.BeziehungErstellen("FK_JahresabschlussAufbauPositionen_Aufbau", "Jahresabschluss_Aufbau_Positionen", "Jahresabschluss_Aufbau", "Aufbaunr", "Nr", true, true, conn);

            cHelper.BeziehungErstellen("FK_Zahlungsziel_Konten", "Konten", "Zahlungsziele", "Zahlungszielnr", "Nr", false, false, conn);
            cHelper.BeziehungErstellen("FK_Zahlungsziel_DebitorenOP", "Debitoren_OP", "Zahlungsziele", "Zahlungszielnr", "Nr", false, false, conn);
            cHelper.BeziehungErstellen("FK_Zahlungsziel_KreditorenOP", "Kreditoren_OP", "Zahlungsziele", "Zahlungszielnr", "Nr", false, false, conn);

            cHelper.BeziehungErstellen("FK_Laender_Konten_Umsatzsteuerland", "Konten", "Laender", "Umsatzsteuerland", "Nr", false, false, conn);

            cHelper.BeziehungErstellen("FK_Mahnung_Mahnungsposition", "Mahnungen_Positionen", "Mahnungen", "Mahnungennr", "Nr", true, true, conn);

            cHelper.BeziehungErstellen("FK_EdifactUeberweisung_EdifactPosition", "EDIFACT_Ueberweisung_Positionen", "EDIFACT_Ueberweisung", "Ueberweisungnr", "Nr", true, true, conn);

            cHelper.BeziehungErstellen("FK_Waehrungen_Kurse", "Waehrungen_Kurse", "Waehrungen", "Waehrungennr", "Nr", true, true, conn);
            cHelper.BeziehungErstellen("FK_Waehrungen_Mahnung", "Mahnungen", "Waehrungen", "Waehrungennr", "Nr", false, false, conn);
            cHelper.BeziehungErstellen("FK_Waehrungen_DebitorenOP", "Debitoren_OP", "Waehrungen", "Waehrungennr", "Nr", false, false, conn);
            cHelper.BeziehungErstellen("FK_Waehrungen_KreditorenOP", "Kreditoren_OP", "Waehrungen", "Waehrungennr", "Nr", false, false, conn);
            cHelper.BeziehungErstellen("FK_Waehrungen_Einstellungen", "Einstellungen", "Waehrungen", "Waehrung", "Nr", false, false, conn);
            cHelper.BeziehungErstellen("FK_Waehrungen_Konten", "Konten", "Waehrungen", "Waehrungennr", "Nr", false, false, conn);
            // Buchungen and Stapel_Buchungen both link their Fremdwaehrungsnr column to the
            // currency table, one constraint per table.
            cHelper.BeziehungErstellen("FK_Waehrungen_Buchungen", "Buchungen", "Waehrungen", "Fremdwaehrungsnr", "Nr", false, false, conn);
            cHelper.BeziehungErstellen("FK_Waehrungen_Stapelbuchungen", "Stapel_Buchungen", "Waehrungen", "Fremdwaehrungsnr", "Nr", false, false, conn);
            cHelper.BeziehungErstellen("FK_Waehrungen_EDIFACTUeberweisung", "EDIFACT_Ueberweisung", "Waehrungen", "Waehrungennr", "Nr", false, false, conn);

            cHelper.BeziehungErstellen("FK_Steuersaetze_DebitorenOP", "Debitoren_OP_Steuersaetze", "Debitoren_OP", "OPNummer", "Nr", true, true, conn);
            cHelper.BeziehungErstellen("FK_Historie_DebitorenOP", "Debitoren_OP_Historie", "Debitoren_OP", "OPNr", "Nr", true, true, conn);

            cHelper.BeziehungErstellen("FK_MahnungenPositionen_DebitorenOP", "Mahnungen_Positionen", "Debitoren_OP", "Debitoren_OPNr", "Nr", false, false, conn);
            cHelper.BeziehungErstellen("FK_Mahnlauf_DebitorenOP", "Mahnlauf", "Debitoren_OP", "Debitoren_OPNr", "Nr", false, false, conn);

            cHelper.BeziehungErstellen("FK_Steuersaetze_KreditorenOP", "Kreditoren_OP_Steuersaetze", "Kreditoren_OP", "OPNummer", "Nr", true, true, conn);
            cHelper.BeziehungErstellen("FK_Historie_KreditorenOP", "Kreditoren_OP_Historie", "Kreditoren_OP", "OPNr", "Nr", true, true, conn);

            cHelper.BeziehungErstellen("FK_Zessionsvermerke_Konten", "Konten", "Zessionsvermerke", "ZessionsvermerkNr", "Nr", false, false, conn);

            // The only program link that passes false and then true.
            cHelper.BeziehungErstellen("FK_Konten_Kontensalden", "Kontensalden", "Konten", "KontoNr", "Nr", false, true, conn);
        }

        /// <summary>
        /// Creates the cost-accounting tables from their data classes on the shared connection,
        /// outside any transaction, in the order listed.
        /// </summary>
        private void koreDatenbankTabellenAusDatenbankobjektenErstellen(string connectionstring, cConnection conn)
        {
            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Kosten Formeln ...");
            }
            new cBABFormel(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            new cBABFormel_Position(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("kalk. Koten ...");
            }
            new cKalkulatorischeKosten(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Kostenstellenarten ...");
            }
            new cKostenstellenart(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Kostenstellen ...");
            }
            new cKostenstelle(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Kostenstellensalden ...");
            }
            new cKostenstelleSaldo(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Kostenträger ...");
            }
            new cKostentraeger(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Kostenträgersalden ...");
            }
            new cKostentraegerSaldo(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Kostenumlagen ...");
            }
            new cKostenUmlage(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            new cKostenUmlagePosition(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Kostenbuchungen ...");
            }
            new cKostenBuchung(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            new cKostenBuchungPosition(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Kostenbuchungen Schablonen ...");
            }
            new cKostenBuchungSchablone(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            new cKostenBuchungSchablonePosition(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);


            if (SQLDatenbankErstellenProgress != null)
            {
                SQLDatenbankErstellenProgress("Kostenaufteilungsschema ...");
            }
            new cKostenaufteilungsschema(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
        }

        /// <summary>
        /// Creates two views. Their SELECT text comes from cKostenstelle.QueryBebuchteKostenstellen
        /// and cKostentraeger.QueryBebuchteKostentraeger for the SQL Server provider. Each CREATE
        /// VIEW runs as its own command because T-SQL requires CREATE VIEW to be the only statement
        /// in its batch. Neither runs in a transaction.
        /// </summary>
        private void koreStoredProceduresErstellen(cConnection conn)
        {
            using (cCommand cmd = new cCommand("CREATE VIEW qry_bebuchte_Kostenstellen AS " + cKostenstelle.QueryBebuchteKostenstellen(cConnection.enProvider.SQLServer), conn))
            {
                cmd.ExecuteNonQuery();
            }

            using (cCommand cmd = new cCommand("CREATE VIEW qry_bebuchte_Kostentraeger AS " + cKostentraeger.QueryBebuchteKostentraeger(cConnection.enProvider.SQLServer), conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The header/position pairs pass true,true. The two saldo links pass false,true, as the
        /// Kontensalden link does among the program links.
        /// </summary>
        private void koredatenbankBeziehungenErstellen(cConnection conn)
        {
            cHelper.BeziehungErstellen("FK_Formeln_Positionen", "Formeln_Positionen", "Formeln", "FormelNr", "Nr", true, true, conn);

            cHelper.BeziehungErstellen("FK_Kosten_Buchungen_Positionen", "Kosten_Buchungen_Positionen", "Kosten_Buchungen", "KostenNr", "Nr", true, true, conn);

            cHelper.BeziehungErstellen("FK_Umlagen_Positionen", "Umlagen_Positionen", "Umlagen", "UmlageNr", "Nr", true, true, conn);

            cHelper.BeziehungErstellen("FK_Schablonen_Positionen", "Schablonen_Positionen", "Schablonen", "SchabloneNr", "Nr", true, true, conn);

            cHelper.BeziehungErstellen("FK_Kostenstellen_Salden", "Kostenstellensalden", "Kostenstellen", "KostenstelleNr", "Nr", false, true, conn);

            cHelper.BeziehungErstellen("FK_Kostentraeger_Salden", "Kostentraegersalden", "Kostentraeger", "KostentraegerNr", "Nr", false, true, conn);
        }

        /// <summary>
        /// Creates the per-user settings tables for reports, dialogs and layouts inside one
        /// transaction. Many share a key/value layout (Setting plus SettingBool, SettingNumber and
        /// SettingString) scoped by Systembenutzer and Mandant. The report tables are scoped by
        /// Systembenutzer, Drucktyp and often AuswertungenID. On failure all of them are rolled
        /// back.
        /// </summary>
        private void einstellungenTabellenErstellen(cConnection conn)
        {
            DbTransaction trans = conn.BeginTransaction();

            try
            {
                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Auswertungen ...");
                }
                // Many tables below carry an AuswertungenID column next to Systembenutzer and
                // Drucktyp. Standard here is NOT NULL.
                using (cCommand cmd = new cCommand("CREATE TABLE [Auswertungen] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [Drucktyp] int, [Bezeichnung] nvarchar(50), [Standard] Bit NOT NULL)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Buchungendialog ...");
                }
                // First of the key/value tables: one row per Setting name, with the value stored
                // in whichever typed column fits.
                using (cCommand cmd = new cCommand("CREATE TABLE [Buchungendialog] ([ID] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [Mandant] int, [Setting] nvarchar(255), [SettingBool] Bit, [SettingNumber] int, [SettingString] nvarchar(255))", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen DocManagementRegexPattern ...");
                }
                using (cCommand cmd = new cCommand("CREATE TABLE [DocManagementRegexPattern] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [PatternType] int, [Pattern] nvarchar(255), [Bezeichnung] nvarchar(255), [Unloeschbar] Bit, [NumericFormat] nvarchar(50))", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Dokumentenverwaltung ...");
                }
                using (cCommand cmd = new cCommand("CREATE TABLE [Dokumentenverwaltung] ([ID] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [Mandant] int, [Setting] nvarchar(255), [SettingBool] Bit, [SettingNumber] int, [SettingString] nvarchar(255))", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Druckvorlagen ...");
                }
                // Vorlage holds binary template data, and upgrade step 47 adds VorlageXML beside
                // it. StammdatenDesign, SaldenlisteMonatlich and VorlageBilanzGuVKer are NOT NULL.
                using (cCommand cmd = new cCommand("CREATE TABLE [Druckvorlagen] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [Bezeichnung] nvarchar(255), [Vorlage] varbinary(max), [Drucktyp] int, [Unloeschbar] Bit, [StammdatenDesign] Bit NOT NULL, [SaldenlisteMonatlich] Bit NOT NULL, [VorlageBilanzGuVKer] Bit NOT NULL)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen DynamicPrintSettings ...");
                }
                using (cCommand cmd = new cCommand("CREATE TABLE [DynamicPrintSettings] ([ID] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [Mandant] int, [Drucktyp] int, [Setting] nvarchar(255), [SettingBool] Bit, [SettingNumber] int, [SettingString] nvarchar(255))", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Dynamische Zeitraueme ...");
                }
                using (cCommand cmd = new cCommand("CREATE TABLE [DynamischeZeitraeume] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [AuswertungenID] int, [Auswahl] int, [Reihenfolge] int, [Mandant] int)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Bilanz/GUV/KER ...");
                }
                // The long statements are built in pieces. Each piece except the last must end
                // with ", " so the joined text stays one valid column list.
                StringBuilder strSQLTable = new StringBuilder();
                strSQLTable.Append("CREATE TABLE [EinstellungenBilanzKERGuV] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int NOT NULL, [Drucktyp] int NOT NULL, [EbenenDarstellen] int, [Stapelbuchungen] Bit, [GliederungenAusblenden] Bit, [MitKontenAusgeben] Bit, [GKZGliederungAnzeigen] Bit, [ErgebnisvortragAufschluesseln] Bit, [DarstellungBilanz] int, ");
                strSQLTable.Append("[Bilanzaufbau] int, [UebersichtDrucken] Bit, [DifferenzAnzeigen] Bit, [VorjahreswerteInTSD] Bit, [SeitenraenderAnzeigen] Bit, [SystembenutzerAusblenden] Bit, [StandarddesignVerwenden] Bit, [MandantendatenDrucken] Bit, [Hochformat] Bit, [SeitenumbruchVorPassiva] Bit, [Zeitraumauswahl] nvarchar(max), ");
                strSQLTable.Append("[BelegkreiseEBBilanz] nvarchar(50), [JahresauswahlEBBilanz] int, [RandOben] int, [RandUnten] int, [RandRechts] int, [RandLinks] int, [Abschlussbuchungen] Bit, [Waehrungsangaben] Bit, [AusdruckUeberschrift] nvarchar(255), [Zeilenhoehe1] int, [Zeilenhoehe2] int, [Zeilenhoehe3] int, [Zeilenhoehe4] int, [Zeilenhoehe5] int, [ZeilenhoeheKonten] int, [Zeileneinrueckung] int, ");
                strSQLTable.Append("[ZeitraumauswahlAusblenden] Bit, [GewinnvortragGuV] Bit, [StandardschriftartVerwenden] Bit, [Standardschriftart] nvarchar(255), [MitKontenAusgebenCombo] int, [ProzentaufteilungGliederung] Bit, [KostenhierarchieKostenstellen] Bit, [KostenhierarchieKostentraeger] Bit, [KostenhierarchieKonten] Bit, [DarstellungKostenstellen] int, [KEREBBuchungenNICHTBeruecksichtigen] Bit, [GewinnfreibetragAusgeben] Bit)");
                using (cCommand cmd = new cCommand(strSQLTable.ToString(), conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                // Client-specific part of the balance, profit-and-loss and KER settings, scoped
                // additionally by Mandant.
                using (cCommand cmd = new cCommand("CREATE TABLE [EinstellungenBilanzKerGuVMandant] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [Drucktyp] int, [Mandant] int, [GKZNegativesEK] int, [BezeichnungNegativesEK] nvarchar(255), [GuVBilanzGewinnVerlustAusblenden] Bit, [AusdruckUeberschrift] nvarchar(255), [AufbauNr] int, [GuVAusVorjahrenInGKZDarstellen] int)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Journale ...");
                }
                // A fresh builder for each statement. Reusing the old one would append this CREATE
                // TABLE to the previous statement's text.
                strSQLTable = new StringBuilder();
                strSQLTable.Append("CREATE TABLE [EinstellungenJournale] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [AuswertungenID] int, [Drucktyp] int, [Kontonummer] nvarchar(8), [Kontonummer_Von] nvarchar(8), [Kontonummer_Bis] nvarchar(8), [Kontobezeichnung] nvarchar(50), [Kontobezeichnung_Von] nvarchar(50), [Kontobezeichnung_Bis] nvarchar(50), [Belegkreis] nvarchar(4), [Belegkreis_Von] nvarchar(4), [Belegkreis_Bis] nvarchar(4), [Belegnummer] nvarchar(20), [Belegnummer_Von] nvarchar(20), ");
                strSQLTable.Append("[Belegnummer_Bis] nvarchar(20), [Buchungstext] nvarchar(255), [Soll_Von_Check] Bit, [Soll_Von] float, [Soll_Bis_Check] Bit, [Soll_Bis] float, [Haben_Von_Check] Bit, [Haben_Von] float, [Haben_Bis_Check] Bit, [Haben_Bis] float, [Sonderform] int, [Gutschriften] int, [Sammelbuchungen] Bit, [Sortierung] int, [Stapelbuchung] int, [Drucken_ab_Buchungsnummer] Bit, [Buchungsnummer] int, [Sortieren_nach_Buchungsnummer] Bit, ");
                strSQLTable.Append("[JahrGruppierung] Bit, [JahrIndex] int, [JahrSumme] Bit, [JahrFontName] nvarchar(50), [JahrFett] Bit, [JahrUnterstrichen] Bit, [JahrKursiv] Bit, [JahrSchriftgroesse] int, [QuartalGruppierung] Bit, [QuartalIndex] int, [QuartalSumme] Bit, [QuartalFontName] nvarchar(50), [QuartalFett] Bit, [QuartalUnterstrichen] Bit, [QuartalKursiv] Bit, [QuartalSchriftgroesse] int, [MonatGruppierung] Bit, ");
                strSQLTable.Append("[MonatIndex] int, [MonatSumme] Bit, [MonatFontName] nvarchar(50), [MonatFett] Bit, [MonatUnterstrichen] Bit, [MonatKursiv] Bit, [MonatSchriftgroesse] int, [TagGruppierung] Bit, [TagIndex] int, [TagSumme] Bit, [TagFontName] nvarchar(50), [TagFett] Bit, [TagUnterstrichen] Bit, [TagKursiv] Bit, [TagSchriftgroesse] int, [Journalzeilen] Bit, [Gesamtsummenzeile] Bit, [GesamtsummenzeileFontName] nvarchar(50), ");
                strSQLTable.Append("[GesamtsummenzeileFett] Bit, [GesamtsummenzeileUnterstrichen] Bit, [GesamtsummenzeileKursiv] Bit, [GesamtsummenzeileSchriftgroesse] int, [ZeitraumTyp] int, [Zeitraum_Von] DateTime, [Zeitraum_Bis] DateTime, [Zeitraumauswahl] nvarchar(10), [Zeitraumauswahl_Von] DateTime, [Zeitraumauswahl_Bis] DateTime, [ZeitraumTag] nvarchar(20), [Druckvorlage] int, [MandantendatenDrucken] int, [EigenesStammdatendesign] Bit, [SeitenraenderAnzeigen] Bit, ");
                strSQLTable.Append("[SystembenutzerAusblenden] Bit, [Farbauswahl] Bit, [FarbeGeradeZeilen] int, [FarbeUngeradeZeilen] int, [ZuletztEingestellt] Bit, [KBSortiert_SortierungKonten] int, [KBSortiert_SortierungReihenfolge] int, [KBSortiert_SortierungInnerhalb] int, [Sollkontoart] int, [Habenkontoart] int, [Kontensummenzeile] Bit, [Anfangssaldo] Bit, [Kontenart] int, [KontenplanFilter] int, [StapelNr] int, [KBVerdichtet_KontoEigeneSeite] Bit, [Laenderkuerzel] nvarchar(2))");
                using (cCommand cmd = new cCommand(strSQLTable.ToString(), conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Kontenplan ...");
                }
                strSQLTable = new StringBuilder();
                strSQLTable.Append("CREATE TABLE [EinstellungenKontenplan] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [AuswertungenID] int, [Drucktyp] int, [GruppierungSaldenliste] Bit NOT NULL, [FeldnameIndex] int, ");
                strSQLTable.Append("[ReihenfolgeIndex] int, [AnzahlZeichenIndex] int, [TagFontName] nvarchar(50), [TagFett] Bit NOT NULL, [TagUnterstrichen] Bit NOT NULL, [TagKursiv] Bit NOT NULL, [TagSchriftgroesse] int, [SummeKonto] Bit NOT NULL, ");
                strSQLTable.Append("[SummeGesamt] Bit NOT NULL, [GesamtsummenzeileFontName] nvarchar(50), [GesamtsummenzeileFett] Bit NOT NULL, [GesamtsummenzeileUnterstrichen] Bit NOT NULL, [GesamtsummenzeileKursiv] Bit NOT NULL, [GesamtsummenzeileSchriftgroesse] int)");
                using (cCommand cmd = new cCommand(strSQLTable.ToString(), conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Kontoblatt ...");
                }
                // Kontoblatt settings, scoped like the other report tables by Systembenutzer,
                // AuswertungenID and Drucktyp.
                using (cCommand cmd = new cCommand("CREATE TABLE [EinstellungenKontoblatt] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [SortierungKontoblatt] int, [ReihenfolgeKontoblatt] int, [SortierungInnerhalbKontoblatt] int, [KontenNullsaldo] Bit, [BuchungenAusblenden] Bit, [EBBuchungenVerdichten] Bit, [Stapelbuchungen] Bit, [Systembenutzer] int, [AuswertungenID] int, [Drucktyp] int, [KontoEigeneSeite] Bit, [KontenplanGruppierungEinzug] Bit, [SplitbuchungenVerdichten] Bit, [GesperrteKontenAusblenden] Bit)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen KoRe Auswertungen ...");
                }
                strSQLTable = new StringBuilder();
                strSQLTable.Append("CREATE TABLE [EinstellungenKoReAuswertungen] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [AuswertungenID] int, [Drucktyp] int, [Kostenstelle] nvarchar(50), [Bezeichnung] nvarchar(50), [Kuerzel] nvarchar(50), [Buchungstext] nvarchar(50), [Soll_Von_Check] Bit, [Soll_Von] float, [Soll_Bis_Check] Bit, [Soll_Bis] float, [Haben_Von_Check] Bit, [Haben_Von] float, [Haben_Bis_Check] Bit, [Haben_Bis] float, [Nummer_Von_Check] Bit, ");
                strSQLTable.Append("[Nummer_Von] nvarchar(50), [Nummer_Bis_Check] Bit, [Nummer_Bis] nvarchar(50), [Option_Kostenstellen] int, [Stapelbuchungen] Bit, [kalkulatorischeKosten] Bit, [keineNullsalden_Check] Bit, [keineNullsalden_Combo] int, [Sortierung_Option] int, [Sortierung_Combo] int, [SortierungKostenstellen_Option] int, [Gesamtsummenzeile] Bit, [GesamtsummenzeileFontName] nvarchar(50), [GesamtsummenzeileFett] Bit, [GesamtsummenzeileUnterstrichen] Bit, ");
                strSQLTable.Append("[GesamtsummenzeileKursiv] Bit, [GesamtsummenzeileSchriftgroesse] int, [Kontensummenzeile] Bit, [Journalzeilen] Bit, [AufEigeneSeiteDrucken] Bit, [JahrGruppierung] Bit, [JahrIndex] int, [JahrSumme] Bit, [JahrFontName] nvarchar(50), [JahrFett] Bit, [JahrUnterstrichen] Bit, [JahrKursiv] Bit, [JahrSchriftgroesse] int, [QuartalGruppierung] Bit, [QuartalIndex] int, [QuartalSumme] Bit, [QuartalFontName] nvarchar(50), ");
                strSQLTable.Append("[QuartalFett] Bit, [QuartalUnterstrichen] Bit, [QuartalKursiv] Bit, [QuartalSchriftgroesse] int, [MonatGruppierung] Bit, [MonatIndex] int, [MonatSumme] Bit, [MonatFontName] nvarchar(50), [MonatFett] Bit, [MonatUnterstrichen] Bit, [MonatKursiv] Bit, [MonatSchriftgroesse] int, [TagGruppierung] Bit, [TagIndex] int, [TagSumme] Bit, [TagFontName] nvarchar(50), [TagFett] Bit, [TagUnterstrichen] Bit, ");
                strSQLTable.Append("[TagKursiv] Bit, [TagSchriftgroesse] int, [GruppierungSaldenliste] Bit, [FeldnameIndex] int, [ReihenfolgeIndex] int, [AnzahlZeichenIndex] int, [SummeKonto] Bit, [SummeGesamt] Bit, [ZeitraumTyp] int, [Zeitraum_Von] DateTime, [Zeitraum_Bis] DateTime, [Zeitraumauswahl] nvarchar(50), [Zeitraumauswahl_Von] DateTime, [Zeitraumauswahl_Bis] DateTime, [ZeitraumTag] nvarchar(50), ");
                strSQLTable.Append("[CheckperDatum] Bit, [DatumEinstellung] DateTime, [Druckvorlage] int, [MandantendatenDrucken] int, [EigenesStammdatendesign] Bit, [SeitenraenderAnzeigen] Bit, [SystembenutzerAusblenden] Bit, [Farbauswahl] Bit, [FarbeGeradeZeilen] int, [FarbeUngeradeZeilen] int, [ZuletztEingestellt] Bit, [Bezeichnung_Von] nvarchar(50), [Bezeichnung_Bis] nvarchar(50), [Kuerzel_Von] nvarchar(50), [Kuerzel_Bis] nvarchar(50))");
                using (cCommand cmd = new cCommand(strSQLTable.ToString(), conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Listen ...");
                }
                strSQLTable = new StringBuilder();
                // EinstellungenListen uses the same columns, types and NOT NULL flags as
                // EinstellungenKontenplan above.
                strSQLTable.Append("CREATE TABLE [EinstellungenListen] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [AuswertungenID] int, [Drucktyp] int, [GruppierungSaldenliste] Bit NOT NULL, [FeldnameIndex] int, [ReihenfolgeIndex] int, [AnzahlZeichenIndex] int, [TagFontName] nvarchar(50), [TagFett] Bit NOT NULL, [TagUnterstrichen] Bit NOT NULL, ");
                strSQLTable.Append("[TagKursiv] Bit NOT NULL, [TagSchriftgroesse] int, [SummeKonto] Bit NOT NULL, [SummeGesamt] Bit NOT NULL, [GesamtsummenzeileFontName] nvarchar(50), [GesamtsummenzeileFett] Bit NOT NULL, [GesamtsummenzeileUnterstrichen] Bit NOT NULL, [GesamtsummenzeileKursiv] Bit NOT NULL, [GesamtsummenzeileSchriftgroesse] int)");
                using (cCommand cmd = new cCommand(strSQLTable.ToString(), conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen OP-Liste ...");
                }
                strSQLTable = new StringBuilder();
                strSQLTable.Append("CREATE TABLE [EinstellungenOPListe] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Stapelbuchungen] Bit NOT NULL, [Valutadatum] Bit NOT NULL, [Waehrungskuerzel] nvarchar(10), [Sammelkonto] nvarchar(25), [Gruppierung] int, [Summenzeile] Bit NOT NULL, [Gesamtsummenzeile] Bit NOT NULL, [Einzugsermaechtigung] int, ");
                strSQLTable.Append("[SummeFontName] nvarchar(255), [SummeFontSize] float, [SummeFontFett] Bit NOT NULL, [SummeFontUnterstrichen] Bit NOT NULL, [SummeFontKursiv] Bit NOT NULL, [Systembenutzer] int, [Drucktyp] int, [AuswertungenID] int, [Zessionsvermerke] Bit NOT NULL, [NullsaldenAusblenden] Bit NOT NULL, [KreditorischeSachkonten] Bit NOT NULL)");
                using (cCommand cmd = new cCommand(strSQLTable.ToString(), conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Saldenliste ...");
                }
                strSQLTable = new StringBuilder();
                // Close to the list layout, but its bit columns allow null and its font name
                // columns take 255 characters.
                strSQLTable.Append("CREATE TABLE [EinstellungenSaldenliste] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [NullsaldenBeruecksichtigen] Bit, [Nullsalden] int, [SaldenlisteKontenGuV] Bit, [SaldenlisteKontenBilanzAktiva] Bit, [SaldenlisteKontenBilanzPassiva] Bit, [Stapelbuchungen] Bit, [Systembenutzer] int, ");
                strSQLTable.Append("[AuswertungenID] int, [Drucktyp] int, [CheckPerDatum] Bit, [GruppierungSaldenliste] Bit, [FeldnameIndex] int, [ReihenfolgeIndex] int, [AnzahlZeichenIndex] int, [TagFontName] nvarchar(255), [TagFett] Bit, [TagUnterstrichen] Bit, [TagKursiv] Bit, [TagSchriftgroesse] int, [GesamtsummenzeileFontName] nvarchar(255), ");
                strSQLTable.Append("[GesamtsummenzeileFett] Bit, [GesamtsummenzeileUnterstrichen] Bit, [GesamtsummenzeileKursiv] Bit, [GesamtsummenzeileSchriftgroesse] int, [SummeKonto] Bit, [SummeGesamt] Bit, [MonatlicheAuflistung] Bit, [GewinnAusgeben] Bit, [KredSachkonten] Bit, [DatumEinstellung] DateTime, [DarstellungBetraege] int)");
                using (cCommand cmd = new cCommand(strSQLTable.ToString(), conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Sortierung ...");
                }
                using (cCommand cmd = new cCommand("CREATE TABLE [EinstellungenSortierung] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Sortierung] int, [Kriterium] nvarchar(255), [Reihenfolge] int, [Systembenutzer] int, [Drucktyp] int, [AuswertungenID] int)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Umsatzstatzstik ...");
                }
                using (cCommand cmd = new cCommand("CREATE TABLE [EinstellungenUmsatzstatistik] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [KontonummerVon] nvarchar(255), [KontonummerBis] nvarchar(255), [Mindestumsatz] float, [PLZBereich] nvarchar(50), [Land] nvarchar(50), [Nettobetraege] Bit NOT NULL, [MonatlicheGesamtaufteilung] Bit NOT NULL, [Stapelbuchungen] Bit NOT NULL, [Gutschriften] Bit NOT NULL, [Systembenutzer] int, [Drucktyp] int, [AuswertungenID] int, [Firmenname] nvarchar(255))", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Verprobung ...");
                }
                using (cCommand cmd = new cCommand("CREATE TABLE [EinstellungenVerprobung] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Stapelbuchungen] Bit NOT NULL, [Nullwerte] Bit NOT NULL, [Summenzeilen] Bit NOT NULL, [BezeichnungGKZ] Bit NOT NULL, [Systembenutzer] int, [Drucktyp] int, [AuswertungenID] int, [UVPZahlungsinformationen] Bit NOT NULL)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen WEB ...");
                }
                using (cCommand cmd = new cCommand("CREATE TABLE [EinstellungenWEB] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [AuswertungenID] int, [Drucktyp] int, [Belegnummer] nvarchar(20), [BezeichnungWare] nvarchar(255), [Lieferant] nvarchar(255), [Sortierung] int, [Stapelbuchungen] Bit NOT NULL)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Zahlungsverhalten ...");
                }
                using (cCommand cmd = new cCommand("CREATE TABLE [EinstellungenZahlungsverhalten] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [AuswertungenID] int, [Drucktyp] int, [MaxEintraegeCheck] Bit NOT NULL, [MaxEintraegeValue] int, [Stapelbuchungen] Bit NOT NULL)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Zoom ...");
                }
                using (cCommand cmd = new cCommand("CREATE TABLE [EinstellungZoom] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [Drucktyp] int, [ZoomEinstellung] float)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Graph ...");
                }
                // A separate builder variable, so nothing from the earlier statements carries
                // over.
                StringBuilder strSQLTableName = new StringBuilder();
                strSQLTableName.Append("CREATE TABLE [Grapheinstellungen] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Graphtyp] int, [Zeitraum_Von] DateTime, [Zeitraum_Bis] DateTime, [Konto_Von] nvarchar(10), [Konto_Bis] nvarchar(10), [Farbmodel] int, [Startfarbe] int, [Endfarbe] int, [Graustufen] Bit NOT NULL, [TitelOben] nvarchar(255), [TitelUnten] nvarchar(255), ");
                strSQLTableName.Append("[TitelRechts] nvarchar(255), [TitelLinks] nvarchar(255), [CheckTitelOben] Bit NOT NULL, [CheckTitelUnten] Bit NOT NULL, [CheckTitelLinks] Bit NOT NULL, [CheckTitelRechts] Bit NOT NULL, [Stapelbuchungen] Bit NOT NULL, [NurBebuchteKonten] Bit NOT NULL, [Ansicht] int, [StammdatenDrucken] Bit NOT NULL, [MandantNr] int, [Systembenutzer] int)");
                using (cCommand cmd = new cCommand(strSQLTableName.ToString(), conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                using (cCommand cmd = new cCommand("CREATE TABLE [GraphServer] ([ID] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [Mandant] int, [Setting] nvarchar(255), [SettingBool] Bit, [SettingNumber] int, [SettingString] nvarchar(255), [Graphtyp] int)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Kostenstellübersicht ...");
                }
                using (cCommand cmd = new cCommand("CREATE TABLE [Kostenstellenuebersicht_Einstellungen] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [Mandant] int, [Setting] nvarchar(255), [SettingBool] Bit, [SettingNumber] int, [SettingString] nvarchar(255))", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                using (cCommand cmd = new cCommand("CREATE TABLE [Kostenstellenuebersicht_Zeitraeume] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [Mandant] int, [Von] DateTime, [Bis] DateTime)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Mahnungen per EMail ...");
                }
                StringBuilder strSQLTableMahnung = new StringBuilder();
                // Upgrade step 38 drops OutlookSignatur, MailClient, Mailserver, Port,
                // Benutzername, Kennwort and Absendeadresse again, so a fresh database ends up
                // without them.
                strSQLTableMahnung.Append("CREATE TABLE [MahnungPerEMail] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [DateinameEMailAnhang] nvarchar(255), [Betreff] nvarchar(255), [Body] nvarchar(max), [OutlookSignatur] Bit NOT NULL, [MandantNr] int, ");
                strSQLTableMahnung.Append("[ErneutSenden] Bit NOT NULL, [MailClient] int, [Mailserver] nvarchar(50), [Port] nvarchar(10), [Benutzername] nvarchar(255), [Kennwort] nvarchar(255), [Absendeadresse] nvarchar(255))");
                using (cCommand cmd = new cCommand(strSQLTableMahnung.ToString(), conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen OCR ...");
                }
                using (cCommand cmd = new cCommand("CREATE TABLE [OCRSchlagwoerter] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Kontonummer] nvarchar(255), [Schlagwort] nvarchar(255), [Mandant] int, [Buchungsschablone] Bit NOT NULL)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Reporting ...");
                }
                // Upgrade step 32 drops Benutzer and adds Bezeichnung, and step 48 drops Dialog,
                // even though Dialog is created NOT NULL here.
                using (cCommand cmd = new cCommand("CREATE TABLE [ReportAuswahl] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Bericht] int, [Dialog] Bit NOT NULL, [ReportPosition] int, [Mandant] int, [TextbausteinID] int, [Benutzer] int)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                // Later changes: step 32 drops Benutzer and adds Bezeichnung, step 48 drops
                // StandarddesignKopfFuss, and step 54 adds PDFKennwort.
                using (cCommand cmd = new cCommand("CREATE TABLE [Reporting] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Trennblatt] Bit NOT NULL, [TrennblattID] int, [Deckblatt] Bit NOT NULL, [DeckblattID] int, [ReportZiel] nvarchar(255), [Mandant] int, [Benutzer] int, [StandarddesignKopfFuss] Bit NOT NULL)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                using (cCommand cmd = new cCommand("CREATE TABLE [ReportPDF] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [PDFDatei] nvarchar(255), [PDFPosition] int, [Mandant] int, [Benutzer] int)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Saldenverlauf ...");
                }
                using (cCommand cmd = new cCommand("CREATE TABLE [Saldenverlauf_Konten] ([ID] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [Mandant] int, [KontoNr] int, [Kontonummer] nvarchar(20), [Bezeichnung] nvarchar(255), [Hintergrundfarbe] int)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                using (cCommand cmd = new cCommand("CREATE TABLE [Saldenverlauf_Optionen] ([ID] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [Mandant] int, [Setting] nvarchar(255), [SettingBool] Bit, [SettingNumber] int, [SettingString] nvarchar(255))", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                using (cCommand cmd = new cCommand("CREATE TABLE [Saldenverlauf_Zeitraeume] ([ID] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [Mandant] int, [Von] DateTime, [Bis] DateTime)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                using (cCommand cmd = new cCommand("CREATE TABLE [SchriftartenBilanzKERGuV] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [Drucktyp] int, [Ebene] int, [Schriftart] nvarchar(50), [Fett] Bit NOT NULL, [Unterstrichen] Bit NOT NULL, [Kursiv] Bit NOT NULL, [Schriftgroesse] int, [Hintergrundfarbe] int)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Soll, Istvergleich ...");
                }
                using (cCommand cmd = new cCommand("CREATE TABLE [SollIstVergleich] ([ID] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [Mandant] int, [Setting] nvarchar(255), [SettingBool] Bit, [SettingNumber] int, [SettingString] nvarchar(255))", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                using (cCommand cmd = new cCommand("CREATE TABLE [SollIstVergleich_Zeitraeume] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [Mandant] int, [Von] DateTime, [Bis] DateTime)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Einstellungen Textbausteine ...");
                }
                // No key or identity column.
                using (cCommand cmd = new cCommand("CREATE TABLE [TextbausteinDaten] ([Bezeichnung] nvarchar(255), [Wert_Bezeichnung] nvarchar(255), [AuswertungTyp] int, [MandantNr] int)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                using (cCommand cmd = new cCommand("CREATE TABLE [Textbausteine] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Bezeichnung] nvarchar(255), [Baustein] nvarchar(max))", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Zeiteinstellungen ...");
                }
                using (cCommand cmd = new cCommand("CREATE TABLE [ZeiteinstellungBenutzerdefiniert] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [Drucktyp] int, [Benutzerdefiniert] int, [Einstellung] nvarchar(255), [Bezeichnung] nvarchar(255))", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Symbolleisten ...");
                }
                // Tools holds the toolbar content as text of any length.
                using (cCommand cmd = new cCommand("CREATE TABLE [Symbolleisten] ([ID] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [Mandant] int, [Anzeigen] bit, [SymbolleistePosition] int, [Tools] nvarchar(max))", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Flexibler Import ...");
                }
                using (cCommand cmd = new cCommand("CREATE TABLE [FlexiblerImport] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Mandant] int, [Importtyp] int, [Bezeichnung] nvarchar(30), [Spaltennummer] int, [ImportAbZeichen] int, [Propertyname] nvarchar(255))", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("Auswertungen Anlagen ...");
                }
                using (cCommand cmd = new cCommand("CREATE TABLE [EinstellungenAFA] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Systembenutzer] int, [Drucktyp] int, [Inventarnummer] nvarchar(35), [Anlagenkonto] int, [Stapelbuchungen] bit, [Gesamtsummenzeile] Bit, [Kontensummenzeile] Bit, [Schriftart] nvarchar(255), [Schriftgroesse] float, [SchriftFett] bit, [SchriftUnterstrichen] bit, [SchriftKursiv] bit, [AuswertungenID] int)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                if (SQLDatenbankErstellenProgress != null)
                {
                    SQLDatenbankErstellenProgress("FlexImportVoreinstellungen ...");
                }
                // FlexImportTyp and Mandant are NOT NULL. Trennzeichen holds up to two characters.
                using (cCommand cmd = new cCommand("CREATE TABLE [FlexImportVoreinstellungen] ([ID] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Bezeichnung] nvarchar(35), [ImportAbZeile] int, [ImportBisZeile] int, [Datumsformat] nvarchar(10), [Fliesskommazahlenformat] nvarchar(50), [Trennzeichen] nvarchar(2), [Hochkomma] Bit, [Ueberschreiben] Bit, [Stapel] int, [Nettoimport] bit, [FlexImportTyp] int NOT NULL, [Mandant] int NOT NULL)", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }


                // Commits every settings table at once; before this line none of them is
                // committed.
                trans.Commit();
            }
            catch (Exception e)
            {
                // Rolls back every settings table created in this method, then rethrows wrapped.
                trans.Rollback();
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Raises the schema from the number stored in Version to 59, one numbered step at a time.
        /// A step runs only when the stored number was below its own. Most steps apply their change
        /// and versionSetzen in one transaction. A failure rolls that step back, rethrows, skips
        /// all later steps, and the next call resumes there. Some steps create tables outside a
        /// transaction, several after a TableExist check.
        /// </summary>
        public void Datenbankupdate(string connectionstring, cConnection.enProvider provider)
        {
            // Only the step guards read this value. Each guard compares against a higher number
            // than the one before, so a step that does not advance the value still never causes an
            // earlier step to run again.
            int sqlscriptversion = 0;

            using (cConnection conn = new cConnection(provider, connectionstring))
            {
                conn.Open();
                // Reads the single row written by CreateSQLDatabase and by later steps. A
                // brand-new database yields 1, so all steps from 2 to 59 run.
                using (cCommand cmd = new cCommand("SELECT Nr FROM Version", conn))
                {
                    sqlscriptversion = cHelper.VarToInt(cmd.ExecuteScalar());
                }

                // Step 2 shows the pattern repeated below: open a transaction, apply the change,
                // call versionSetzen with the same transaction, commit, then advance the local
                // number.
                if (sqlscriptversion < 2)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Created unconditionally, while the next table is created only if
                            // TableExist reports it missing.
                            using (cCommand cmd = new cCommand("CREATE TABLE [Grideinstellungen] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [ObjectGUID] nvarchar(255) NOT NULL, [GruppierungAnzeigen] Bit NOT NULL, [Schriftart] nvarchar(255), [PopupFormSize] nvarchar(10), [SearchPanelVisible] Bit NOT NULL, [Systembenutzer] int)", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            // Checked inside the same transaction, so a table created here commits
                            // or rolls back together with Grideinstellungen.
                            if (!cHelper.TableExist("GridSpalteneinstellungen", conn, trans))
                            {
                                using (cCommand cmd = new cCommand("CREATE TABLE [GridSpalteneinstellungen] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [ObjectGUID] nvarchar(255) NOT NULL, [Spalte] nvarchar(255), [Breite] int, [Sichtbar] Bit NOT NULL, [PositionsNr] int, [GroupIndex] int, [SortIndex] int, [SortMode] int, [SortOrder] int, [Systembenutzer] int)", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // The version update shares the transaction, so the schema change and
                            // the version number commit or roll back together.
                            versionSetzen(2, conn, trans);
                            trans.Commit();
                            // The local value moves on only after the commit has succeeded.
                            sqlscriptversion = 2;
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 3)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // All columns except Mandant are NOT NULL.
                            using (cCommand cmd = new cCommand("CREATE TABLE [GridFiltereinstellungen] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [ObjectGUID] nvarchar(255) NOT NULL, [Filterstring] nvarchar(255) NOT NULL, [Bezeichnung] nvarchar(50) NOT NULL, [Mandant] int, [Systembenutzer] int NOT NULL)", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            versionSetzen(3, conn, trans);
                            trans.Commit();
                            sqlscriptversion = 3;
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 4)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Steps 4 and 5 each add one nullable column to the Grideinstellungen
                            // table from step 2, which must therefore be committed already.
                            using (cCommand cmd = new cCommand("ALTER TABLE Grideinstellungen ADD [IncrementalSearchColumn] nvarchar(100)", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            versionSetzen(4, conn, trans);
                            trans.Commit();
                            sqlscriptversion = 4;
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 5)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            using (cCommand cmd = new cCommand("ALTER TABLE Grideinstellungen ADD [Filterzeile] BIT", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            versionSetzen(5, conn, trans);
                            trans.Commit();
                            sqlscriptversion = 5;
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 6)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Changes delegated to data classes get a number that is passed
                            // through as written. From step 17 on, that number equals the step's
                            // own version.
                            new PribeRel.UVA.cUVABeilagen(connectionstring, provider).UpdateDatabaseObject(conn, trans, 2001);

                            versionSetzen(6, conn, trans);
                            trans.Commit();
                            sqlscriptversion = 6;
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 7)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // One ALTER TABLE adds seven columns; T-SQL accepts a comma-separated
                            // column list after ADD.
                            using (cCommand cmd = new cCommand("ALTER TABLE Einstellungen ADD NegativenKassensaldoZulassen BIT, BuchungssperreStreng BIT, BuchungssperreErweiternFragen BIT, ZeitraumauswahlUVAAusArbeitsdatum BIT, ElsterDatenlieferantSteuerlicheVertretung BIT, PfadZurElsterinstallation nvarchar(255), SEPAVersion int", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            versionSetzen(7, conn, trans);
                            trans.Commit();
                            sqlscriptversion = 7;
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 8)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            using (cCommand cmd = new cCommand("ALTER TABLE Einstellungen ADD AnzahlungsoptionImBuchendialogAnzeigen BIT", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            versionSetzen(8, conn, trans);
                            trans.Commit();
                            sqlscriptversion = 8;
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 9)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Two classes are updated in the same transaction, so both changes
                            // commit or roll back together.
                            new cDebitoren_OP(connectionstring, provider).UpdateDatabaseObject(conn, trans, 2004);
                            new cKreditoren_OP(connectionstring, provider).UpdateDatabaseObject(conn, trans, 2004);

                            versionSetzen(9, conn, trans);
                            trans.Commit();
                            sqlscriptversion = 9;
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 10)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // cMandant is updated again in step 21.
                            new cMandant(connectionstring, provider).UpdateDatabaseObject(conn, trans, 102);

                            versionSetzen(10, conn, trans);
                            trans.Commit();
                            sqlscriptversion = 10;
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 11)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            new cJAB_OffenzulegenderAnhang(connectionstring, provider).UpdateDatabaseObject(conn, trans, 2008);

                            versionSetzen(11, conn, trans);
                            trans.Commit();
                            sqlscriptversion = 11;
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 12)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Three classes are updated in one transaction, so a failure in the
                            // third also rolls back the first two.
                            new cKonten_Zusatzfelder(connectionstring, provider).UpdateDatabaseObject(conn, trans, 2010);
                            new PribeRel.VAT.cVAT_Stammdaten(connectionstring, provider).UpdateDatabaseObject(conn, trans, 2010);
                            new cSachkonto(connectionstring, provider).UpdateDatabaseObject(conn, trans, 2010);

                            versionSetzen(12, conn, trans);
                            trans.Commit();
                            sqlscriptversion = 12;
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 13)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Drops a column that the Einstellungen CREATE TABLE still defines, so
                            // a fresh database also loses it at this step.
                            using (cCommand cmd = new cCommand("ALTER TABLE Einstellungen DROP COLUMN Vorsteuerrueckerstattung", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            versionSetzen(13, conn, trans);
                            trans.Commit();
                            sqlscriptversion = 13;
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                // Step 14 mixes modes. The AFA table is created outside any transaction when
                // missing, and then the user update and the version change are committed together.
                // If that transaction fails, the AFA table stays, and TableExist skips its
                // creation on the next run.
                if (sqlscriptversion < 14)
                {
                    if (!cHelper.TableExist("AFA", conn))
                    {
                        new cAFA(connectionstring, provider).DatenbanktabelleErstellen(conn);
                    }

                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            new cSystembenutzer_FiBu(connectionstring, provider).UpdateDatabaseObject(conn, trans, 103);

                            versionSetzen(14, conn, trans);
                            trans.Commit();
                            sqlscriptversion = 14;
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                // Runs only while AFAAenderung is missing. If the table already exists, version 15
                // is not written here, and the next step writes a higher number instead.
                if (sqlscriptversion < 15 && !cHelper.TableExist("AFAAenderung", conn))
                {
                    new cAFAAenderung(connectionstring, provider).DatenbanktabelleErstellen(conn);
                    // The overload without a transaction writes the version right after the table
                    // creation.
                    versionSetzen(15, conn);
                    sqlscriptversion = 15;
                }
                if (sqlscriptversion < 16)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Adds the column only when it is missing. A fresh database already
                            // has AuswertungenID from its CREATE TABLE, so the step succeeds there
                            // too.
                            if (!cHelper.ColumnExist("EinstellungenAFA", "AuswertungenID", conn, trans))
                            {
                                using (cCommand cmd = new cCommand("ALTER TABLE [EinstellungenAFA] ADD [AuswertungenID] int", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            versionSetzen(16, conn, trans);
                            trans.Commit();
                            sqlscriptversion = 16;
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 17)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // From here on, the number passed to UpdateDatabaseObject equals the
                            // step's own version.
                            new cBuchungsschablone(connectionstring, provider).UpdateDatabaseObject(conn, trans, 17);

                            versionSetzen(17, conn, trans);
                            trans.Commit();
                            sqlscriptversion = 17;
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 18)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            new PribeRel.UVA.cUVABeilagen(connectionstring, provider).UpdateDatabaseObject(conn, trans, 18);

                            versionSetzen(18, conn, trans);
                            trans.Commit();
                            sqlscriptversion = 18;
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 19)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Guarded by ColumnExist inside the transaction, so a database that
                            // already has UStLand simply gets the new version number.
                            if (!cHelper.ColumnExist("EinstellungenJournale", "UStLand", conn, trans))
                            {
                                using (cCommand cmd = new cCommand("ALTER TABLE [EinstellungenJournale] ADD [UStLand] nvarchar(2)", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            versionSetzen(19, conn, trans);
                            // From this step on, the local value is mostly not advanced after the
                            // commit. This does not change which steps run, because each later
                            // guard uses a higher number.
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 20)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // The binary column is added only if missing, inside the same
                            // transaction as the version write.
                            if (!cHelper.ColumnExist("Dokumente", "DokumentBlob", conn, trans))
                            {
                                using (cCommand cmd = new cCommand("ALTER TABLE [Dokumente] ADD [DokumentBlob] varbinary(max)", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            versionSetzen(20, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 21)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            new cMandant(connectionstring, provider).UpdateDatabaseObject(conn, trans, 21);

                            versionSetzen(21, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                // Like step 15: runs only while DokumentenZugriffHistorie is missing and writes
                // version 22 without a transaction.
                if (sqlscriptversion < 22 && !cHelper.TableExist("DokumentenZugriffHistorie", conn))
                {
                    new PribeRel.Dokumentenverwaltung.cDokumentenZugriffHistorie(connectionstring, provider).DatenbanktabelleErstellen(conn);
                    versionSetzen(22, conn);
                    sqlscriptversion = 22;
                }
                if (sqlscriptversion < 23)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            new cKonten_Zusatzfelder(connectionstring, provider).UpdateDatabaseObject(conn, trans, 23);

                            versionSetzen(23, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 24)
                {
                    // Steps 24 and 25 create their table only if it is missing and then always
                    // write the version, all outside any transaction.
                    if (!cHelper.TableExist("StatAustriaZusatz", conn))
                    {
                        new cStatAustriaZusatz(connectionstring, provider).DatenbanktabelleErstellen(conn);
                    }
                    versionSetzen(24, conn);
                }
                if (sqlscriptversion < 25)
                {
                    if (!cHelper.TableExist("StatAustriaArbeitsstaette", conn))
                    {
                        new cStatAustriaArbeitsstaette(connectionstring, provider).DatenbanktabelleErstellen(conn);
                    }
                    versionSetzen(25, conn);
                }
                if (sqlscriptversion < 26)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            new cCAMT053Stichwort(connectionstring, provider).UpdateDatabaseObject(conn, trans, 26);

                            versionSetzen(26, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 27)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Step 27 creates five form-recognition tables, each only if it is
                            // missing, so the step also completes on a database that already has
                            // some of them.
                            if (!cHelper.TableExist("FormRecognition", conn, trans))
                            {
                                using (cCommand cmd = new cCommand("CREATE TABLE [FormRecognition] ([Nr] int NOT NULL PRIMARY KEY, [Documentpath] nvarchar(max), [DokumentenstapelNr] int NOT NULL, [Mandant] int)", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            if (!cHelper.TableExist("FormRecognitionKeyValue", conn, trans))
                            {
                                // FormRecognitionKeyValue and FormRecognitionValue refer to
                                // FormRecognition through an int column of that name; no foreign
                                // key is declared for it.
                                using (cCommand cmd = new cCommand("CREATE TABLE [FormRecognitionKeyValue] ([FormRecognition] int NOT NULL, [Schluessel] nvarchar(max), [Wert] nvarchar(max))", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            if (!cHelper.TableExist("FormRecognitionKeyValueZuweisungen", conn, trans))
                            {
                                using (cCommand cmd = new cCommand("CREATE TABLE [FormRecognitionKeyValueZuweisungen] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Schluessel] nvarchar(255), [Wert] nvarchar(255), Dokumentenstapel int)", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            if (!cHelper.TableExist("FormRecognitionValue", conn, trans))
                            {
                                using (cCommand cmd = new cCommand("CREATE TABLE [FormRecognitionValue] ([FormRecognition] int NOT NULL, [InvoiceField] nvarchar(255), [ValueString] nvarchar(max), [ValueDouble] float, [ValueDate] datetime, [X1] float, [Y1] float, [X2] float, [Y2] float, [Page] int, [ValueType] int)", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            if (!cHelper.TableExist("FormRecognitionDokumentenstapel", conn, trans))
                            {
                                using (cCommand cmd = new cCommand("CREATE TABLE [FormRecognitionDokumentenstapel] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Belegkreis] nvarchar(10), [Verzeichnis] nvarchar(255), [Stapel] int, [Bezeichnung] nvarchar(50), [AufsteigendeBelegnummer] Bit, [MeldetraFirmennameInBuchungstext] Bit, [Buchungstextautomatik] nvarchar(MAX), [Rechnungstyp] int, [FixesGegenkonto] int, [UIDUebernehmen] Bit, [FirmennameUebernehmen] Bit, [Aktion] int, [AktionVerschiebenNachVerzeichnis] nvarchar(MAX), [Sprache] int, [Markierungsfarbe] int, [Mandant] int)", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            versionSetzen(27, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 28)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            new cDokument(connectionstring, provider).UpdateDatabaseObject(conn, trans, 28);

                            versionSetzen(28, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 29)
                {
                    // Steps 29 and 30 create a table outside any transaction and then write the
                    // version directly.
                    new cAFABuchung(connectionstring, provider).DatenbanktabelleErstellen(conn);
                    versionSetzen(29, conn);
                }
                if (sqlscriptversion < 30)
                {
                    new cBuchungstextvorlage(connectionstring, provider).DatenbanktabelleErstellen(conn);
                    versionSetzen(30, conn);
                }
                if (sqlscriptversion < 31)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            new cDokument(connectionstring, provider).UpdateDatabaseObject(conn, trans, 31);

                            versionSetzen(31, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 32)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Step 32 replaces the Benutzer column with a Bezeichnung column on
                            // the report tables. Each change has its own column check, so the step
                            // can run on tables in either state.
                            if (cHelper.ColumnExist("Reporting", "Benutzer", conn, trans))
                            {
                                using (cCommand cmd = new cCommand("ALTER TABLE [Reporting] DROP COLUMN [Benutzer]", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            if (!cHelper.ColumnExist("Reporting", "Bezeichnung", conn, trans))
                            {
                                using (cCommand cmd = new cCommand("ALTER TABLE [Reporting] ADD [Bezeichnung] varchar(50)", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            if (cHelper.ColumnExist("ReportPDF", "Benutzer", conn, trans))
                            {
                                using (cCommand cmd = new cCommand("ALTER TABLE [ReportPDF] DROP COLUMN [Benutzer]", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            if (!cHelper.ColumnExist("ReportingPDF", "Bezeichnung", conn, trans))
                            {
                                using (cCommand cmd = new cCommand("ALTER TABLE [ReportPDF] ADD [Bezeichnung] varchar(50)", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            if (cHelper.ColumnExist("ReportAuswahl", "Benutzer", conn, trans))
                            {
                                using (cCommand cmd = new cCommand("ALTER TABLE [ReportAuswahl] DROP COLUMN [Benutzer]", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            if (!cHelper.ColumnExist("ReportAuswahl", "Bezeichnung", conn, trans))
                            {
                                using (cCommand cmd = new cCommand("ALTER TABLE [ReportAuswahl] ADD [Bezeichnung] varchar(50)", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            versionSetzen(32, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 33)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Step 33 writes "Standard" into the Bezeichnung columns of every
                            // existing row. It runs after step 32 has committed those columns.
                            using (cCommand cmd = new cCommand("UPDATE Reporting SET Bezeichnung=@Bezeichnung", conn, trans))
                            {
                                cmd.Parameters.Add(new cParameter("@Bezeichnung", "Standard"));
                                cmd.ExecuteNonQuery();
                            }

                            using (cCommand cmd = new cCommand("UPDATE ReportPDF SET Bezeichnung=@Bezeichnung", conn, trans))
                            {
                                cmd.Parameters.Add(new cParameter("@Bezeichnung", "Standard"));
                                cmd.ExecuteNonQuery();
                            }

                            using (cCommand cmd = new cCommand("UPDATE ReportAuswahl SET Bezeichnung=@Bezeichnung", conn, trans))
                            {
                                cmd.Parameters.Add(new cParameter("@Bezeichnung", "Standard"));
                                cmd.ExecuteNonQuery();
                            }

                            versionSetzen(33, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 34)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            new cFinanzamt(connectionstring, provider).UpdateDatabaseObject(conn, trans, 34);
                            versionSetzen(34, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 35)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            new PribeRel.UVA.cUVABeilagen(connectionstring, provider).UpdateDatabaseObject(conn, trans, 35);
                            versionSetzen(35, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 36)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            new cKonten_Zusatzfelder(connectionstring, provider).UpdateDatabaseObject(conn, trans, 36);
                            versionSetzen(36, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 37)
                {
                    try
                    {
                        // No transaction here; the catch only rewraps the exception. A failure
                        // leaves the version unchanged, so the step runs again on the next call.
                        new cStatAustriaKontenzuweisung(connectionstring, provider).DatenbanktabelleErstellen(conn);
                        versionSetzen(37, conn);
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message, e);
                    }
                }
                if (sqlscriptversion < 38)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // One statement drops seven columns at once. If any of them is
                            // missing, the whole statement fails and the transaction rolls back.
                            using (cCommand cmd = new cCommand("ALTER TABLE MahnungPerEMail DROP COLUMN [OutlookSignatur], [MailClient], [Mailserver], [Port], [Benutzername], [Kennwort], [Absendeadresse]", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            versionSetzen(38, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 39)
                {
                    try
                    {
                        new cStatAustriaManuelleDatenerfassung(connectionstring, provider).DatenbanktabelleErstellen(conn);
                        versionSetzen(39, conn);
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message, e);
                    }
                }
                if (sqlscriptversion < 40)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // cAFA is updated again in steps 42, 45 and 53, each with its own
                            // version number.
                            new cAFA(connectionstring, provider).UpdateDatabaseObject(conn, trans, 40);
                            versionSetzen(40, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 41)
                {
                    // The table is created only if missing, and the version is written outside any
                    // transaction.
                    if (!cHelper.TableExist("AFA_DetailManuell", conn))
                    {
                        new cAFA_DetailManuell(connectionstring, provider).DatenbanktabelleErstellen(conn);
                    }
                    versionSetzen(41, conn);
                }
                if (sqlscriptversion < 42)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            new cAFA(connectionstring, provider).UpdateDatabaseObject(conn, trans, 42);
                            versionSetzen(42, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 43)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            new cStatAustriaZusatz(connectionstring, provider).UpdateDatabaseObject(conn, trans, 43);
                            versionSetzen(43, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 44)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            new cStatAustriaArbeitsstaette(connectionstring, provider).UpdateDatabaseObject(conn, trans, 44);
                            versionSetzen(44, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 45)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            new cAFA(connectionstring, provider).UpdateDatabaseObject(conn, trans, 45);
                            versionSetzen(45, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 46)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            new cDokument(connectionstring, provider).UpdateDatabaseObject(conn, trans, 46);
                            versionSetzen(46, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 47)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Step 47 creates two tables and alters two existing ones in one
                            // transaction. None of the four statements is guarded, so all four
                            // tables must be in their state from before this step.
                            using (cCommand cmd = new cCommand("CREATE TABLE [Druckeinstellungen] ([Nr] int NOT NULL PRIMARY KEY, [Drucktyp] int, [Systembenutzer] int, [Einstellungen] varbinary(max))", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            using (cCommand cmd = new cCommand("CREATE TABLE [BGKZeitraeume] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Mandant] int, [Von] datetime, [Bis] datetime, [Ueberschrift] nvarchar(50), [Spaltenfarbe] int, [Planwerte] bit, [Prozentwerte] bit, [ZeilenPos] int, [Drucktyp] int, [Bezeichnung] nvarchar(50), [Systembenutzer] int)", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            // VorlageXML is added beside the binary Vorlage column from the
                            // settings step.
                            using (cCommand cmd = new cCommand("ALTER TABLE [Druckvorlagen] ADD [VorlageXML] nvarchar(max)", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            using (cCommand cmd = new cCommand("ALTER TABLE [EinstellungenBilanzKERGuV] ADD [Zoom] float", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            versionSetzen(47, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 48)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Step 48 drops columns the settings step created as NOT NULL,
                            // StandarddesignKopfFuss from Reporting and Dialog from ReportAuswahl,
                            // then adds two columns.
                            using (cCommand cmd = new cCommand("ALTER TABLE [Reporting] DROP COLUMN [StandarddesignKopfFuss]", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            using (cCommand cmd = new cCommand("ALTER TABLE [ReportAuswahl] DROP COLUMN [Dialog]", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            using (cCommand cmd = new cCommand("ALTER TABLE [ReportAuswahl] ADD [DokumentID] int, [PDFDokument] nvarchar(max)", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            versionSetzen(48, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 49)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // NavbarSettings is scoped by Benutzer and Drucktyp.
                            using (cCommand cmd = new cCommand("CREATE TABLE [NavbarSettings] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Drucktyp] int, [NavbarPanel] nvarchar(50), [Erweitert] bit, [Benutzer] int)", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            versionSetzen(49, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 50)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // One statement adds three nullable columns to ReportAuswahl.
                            using (cCommand cmd = new cCommand("ALTER TABLE [ReportAuswahl] ADD [BerichtVon] DateTime, [BerichtBis] DateTime, [BerichtBilanzZR] nvarchar(max)", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            versionSetzen(50, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 51)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Step 51 empties ReportAuswahl and Reporting completely; every saved
                            // row in both tables is gone after this step.
                            using (cCommand cmd = new cCommand("DELETE FROM [ReportAuswahl]", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            using (cCommand cmd = new cCommand("DELETE FROM [Reporting]", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            versionSetzen(51, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 52)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // The binary Einstellungen column is added without an existence check.
                            using (cCommand cmd = new cCommand("ALTER TABLE [ReportAuswahl] ADD [Einstellungen] varbinary(max)", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            versionSetzen(52, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 53)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            new cAFA(connectionstring, provider).UpdateDatabaseObject(conn, trans, 53);
                            versionSetzen(53, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 54)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // PDFKennwort holds up to 35 characters.
                            using (cCommand cmd = new cCommand("ALTER TABLE [Reporting] ADD [PDFKennwort] nvarchar(35)", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            versionSetzen(54, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 55)
                {
                    // Step 55 creates the table outside any transaction if it is missing, then
                    // opens a transaction that contains only the version update.
                    if (!cHelper.TableExist("AzureVerzeichnisueberwachung", conn))
                    {
                        new cAzureVerzeichnisueberwachung(connectionstring, provider).DatenbanktabelleErstellen(conn);
                    }

                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            versionSetzen(55, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 56)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Drops a column that the Einstellungen CREATE TABLE still defines, so
                            // fresh databases lose it here as well.
                            using (cCommand cmd = new cCommand("ALTER TABLE [Einstellungen] DROP COLUMN SEPA_Absenderkennung", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            versionSetzen(56, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 57)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // The number passed here equals the step's version, as in every
                            // delegated step from 17 on.
                            new cStapel(connectionstring, provider).UpdateDatabaseObject(conn, trans, 57);
                            versionSetzen(57, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 58)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // The new item table is created only if missing, while the ALTER on
                            // the next statement has no check.
                            if (!cHelper.TableExist("FormRecognitionInvoiceItem", conn, trans))
                            {
                                using (cCommand cmd = new cCommand("CREATE TABLE [FormRecognitionInvoiceItem] ([FormRecognition] int NOT NULL, [Rechnungsposition] int, [Spaltenposition] int, [Feldname] nvarchar(255), [ValueString] nvarchar(max), [ValueDate] datetime, [ValueDouble] float, [ValueType] int)", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            using (cCommand cmd = new cCommand("ALTER TABLE [FormRecognitionDokumentenstapel] ADD [Rechnungspositionen] bit", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            versionSetzen(58, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                if (sqlscriptversion < 59)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Added only if missing, so the step also completes where the column
                            // was already added.
                            if (!cHelper.ColumnExist("Einstellungen", "OPNummerBeiAenderungStapelbuchungUnveraendert", conn, trans))
                            {
                                using (cCommand cmd = new cCommand("ALTER TABLE [Einstellungen] ADD [OPNummerBeiAenderungStapelbuchungUnveraendert] BIT", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            versionSetzen(59, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the version inside the caller's transaction. The UPDATE has no WHERE, so it
        /// overwrites every row. With the single row from CreateSQLDatabase, the table keeps
        /// exactly one number; with an empty table, nothing changes.
        /// </summary>
        private void versionSetzen(int version, cConnection conn, DbTransaction trans)
        {
            using (cCommand cmd = new cCommand("UPDATE Version SET [Nr]=@Nr", conn, trans))
            {
                cmd.Parameters.Add(new cParameter("@Nr", version));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same update outside any transaction, used by the steps that create tables without one.
        /// </summary>
        private void versionSetzen(int version, cConnection conn)
        {
            using (cCommand cmd = new cCommand("UPDATE Version SET [Nr]=@Nr", conn))
            {
                cmd.Parameters.Add(new cParameter("@Nr", version));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sets up a new client in an existing database. It saves the client and its first business
        /// year, copies the chosen chart of accounts, writes the program settings for that year and
        /// adds the default down-payment types. For an EAMandant client it also clears some E1a
        /// figures. There is no shared transaction, so a failure part-way leaves earlier rows in
        /// place. Later steps read numbers from earlier saves.
        /// </summary>
        public void MandantenErstellen(cMandant mandant, DateTime wjVon, DateTime wjBis, cKontenrahmen.enKontenrahmen kontenrahmenAuswahl,
            string kontenrahmenDatenbank, bool personenkontenUebernehmen, string systembenutzerBezeichnung, 
            int? mandantKontenrahmenuebernahme, bool nettomethode = true)
        {
            // Saved first, because mandant.Nr is read below for the business year, the settings
            // and the default rows.
            mandant.SaveToDB(null, null, null);

            cWirtschaftsjahr wj = new cWirtschaftsjahr(mandant.ConnectionString, mandant.Provider);
            wj.Von = wjVon;
            wj.Bis = wjBis;
            wj.Mandant = mandant.Nr;
            // wj.Nr is read after this save and passed to ProgrammdatenbankEinstellungen.
            wj.SaveToDB(null, null, null);

            cKontenrahmen kontenrahmen = new cKontenrahmen();

            // Receives the client object itself plus personenkontenUebernehmen, the user name and
            // the optional source client number; cKontenrahmen does the copy.
            kontenrahmen.KontenrahmenUebernehmenSQL(mandant.ConnectionString, mandant.Provider, kontenrahmenAuswahl, 
                kontenrahmenDatenbank, mandant, personenkontenUebernehmen, systembenutzerBezeichnung, mandantKontenrahmenuebernahme);

            // Runs after the chart copy. It receives the same chart choice, the client's tax flags
            // and both numbers. nettomethode is true when the caller leaves it out.
            kontenrahmen.ProgrammdatenbankEinstellungen(mandant.ConnectionString, mandant.Provider, wjVon, wjBis, kontenrahmenAuswahl,
                kontenrahmenDatenbank, mandant.Istversteuerung, mandant.EAMandant, mandant.Nr, wj.Nr, mandantKontenrahmenuebernahme, nettomethode);

            // Always adds two rows, whatever chart was chosen.
            anzahlungsartenStandardwerteSetzen(mandant.ConnectionString, mandant.Nr);

            // Only clients with EAMandant set get their E1a codes adjusted.
            if (mandant.EAMandant)
            {
                e1aKennziffernAnpassenEAMandant(mandant.ConnectionString, mandant.Provider, mandant.Nr);
            }
        }

        /// <summary>
        /// Sets GKZ_E1a to NULL on every account of the given client whose value is one of twelve
        /// listed codes. It runs one UPDATE per code on a single connection without a transaction,
        /// so a failure leaves the codes already handled cleared.
        /// </summary>
        private void e1aKennziffernAnpassenEAMandant(string connectionstring, cConnection.enProvider provider, int mandantNr)
        {
            using (cConnection conn = new cConnection(provider, connectionstring))
            {
                conn.Open();

                // The codes are compared as text against GKZ_E1a.
                List<string> zuLeerendeKZ = new List<string>(new string[] { "9070", "9080", "9140", "9300", "9310", "9320", "9330", "9340", "9350", "9360", "9363", "9370" });
                foreach (string kz in zuLeerendeKZ)
                {
                    using (cCommand cmd = new cCommand("UPDATE Konten SET GKZ_E1a=@E1aLeer WHERE GKZ_E1a=@GKZ_E1a AND Mandant=@Mandant", conn))
                    {
                        // DBNull.Value writes SQL NULL, not an empty string.
                        cmd.Parameters.Add(new cParameter("@E1aLeer", DBNull.Value));
                        cmd.Parameters.Add(new cParameter("@GKZ_E1a", kz));
                        cmd.Parameters.Add(new cParameter("@Mandant", mandantNr));
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Creates two down-payment types named "Standard" for the client, both marked Standard,
        /// one with Debitor true and one with Debitor false. Both rows are built with the SQL
        /// Server provider.
        /// </summary>
        private void anzahlungsartenStandardwerteSetzen(string connectionstring, int mandant)
        {
            for (int i = 0; i <= 1; i++)
            {
                cAnzahlungsart anzahlungsart = new cAnzahlungsart(connectionstring, cConnection.enProvider.SQLServer);
                // i = 0 gives the row with Debitor true; i = 1 gives the row with Debitor false.
                anzahlungsart.Debitor = (i == 0 ? true : false);
                anzahlungsart.Bezeichnung = "Standard";
                anzahlungsart.Standard = true;
                anzahlungsart.Mandant = mandant;
                anzahlungsart.SaveToDB(null, null, null);
            }
        }
    }
}
