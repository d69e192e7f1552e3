/*
 * Rebuilds an Access account-chart file. Any existing file is renamed to a .bak backup, a fresh
 * database is written from an embedded resource, and seven tables are copied into it from the
 * database reached by the connection string. The backup is deleted only after every copy has run.
 * kontenrahmenTabellenErstellen takes another route and builds the tables itself through helper
 * objects that share one connection.
 */
using QuavoLix;
using System;
using System.IO;
using RalvaFen;

namespace PribeRel.Datenbankmanagement
{
    public sealed class cKontenrahmendateiAktualisieren
    {

        /// <summary>
        /// Aktualisiert den Kontenrahmen anhand der in DIESEM Programm hinterlegten Programmdatenbank.
        /// </summary>
        public void KontenrahmenAktualisieren(string kontenrahmendatei, string connectionstring)
        {
            // This stays empty when there was no old file, which later tells the method that there
            // is no backup to delete.
            string tempDatei = string.Empty;
            // Bestandskontenrahmen wegsichern
            if (File.Exists(kontenrahmendatei))
            {
                // Wenn schon eine Kontenrahmendatei existiert, diese zur Seite legen und eine neue anlegen.
                tempDatei = kontenrahmendatei.Replace(".mdb", ".bak");
                // For example, C:\Daten\Konten.mdb is moved to C:\Daten\Konten.bak. Moving instead
                // of copying frees the original path for the new file.
                File.Move(kontenrahmendatei, tempDatei);
            }

            // Neue "leere" Programmdatenbank anlegen. "Leer" bedeutet, dass darin derzeit keine Mandanten-Tabellen vorhanden sind.
            File.WriteAllBytes(kontenrahmendatei, Properties.Resources.Programmdatenbank);

            // Daten aus bestehendem Kontenrahmen in die neue Kontenrahmen-Datei schreiben.
            kontenrahmenAusAktuellerProgrammdatenbankUebernehmen(kontenrahmendatei, connectionstring);

            // Aufbereitung Programmdatenbank abgeschlossen
            if (!string.IsNullOrEmpty(tempDatei))
            {
                // This is reached only if every copy ran without an exception. On failure the .bak
                // file stays beside the new, partly filled file.
                File.Delete(tempDatei);
            }
        }


        /// <summary>
        /// Runs one Access SELECT ... INTO ... IN statement per table on a single open connection.
        /// Each statement creates the table in the target file and fills it with the rows of the
        /// source database. The target file must already exist, which is why the caller writes it
        /// first.
        /// </summary>
        private void kontenrahmenAusAktuellerProgrammdatenbankUebernehmen(string kontenrahmendatei, string connectionstring)
        {
            // The path sits inside a single-quoted SQL literal, so each apostrophe is doubled:
            // Kunde's.mdb becomes Kunde''s.mdb.
            string zieldatei = kontenrahmendatei.Replace("'", "''");

            using (cConnection conn = new cConnection(cConnection.enProvider.Access, connectionstring))
            {
                conn.Open();

                //Konten
                using (cCommand cmd = new cCommand("SELECT * INTO Konten IN '" + zieldatei + "' FROM Konten", conn))
                {
                    cmd.ExecuteNonQuery();
                }

                //UST
                using (cCommand cmd = new cCommand("SELECT * INTO UST IN '" + zieldatei + "' FROM UST", conn))
                {
                    cmd.ExecuteNonQuery();
                }

                //Gliederungskennzahlen
                using (cCommand cmd = new cCommand("SELECT * INTO Gliederungskennzahlen IN '" + zieldatei + "' FROM Gliederungskennzahlen", conn))
                {
                    cmd.ExecuteNonQuery();
                }

                //Länder
                using (cCommand cmd = new cCommand("SELECT * INTO Laender IN '" + zieldatei + "' FROM Laender", conn))
                {
                    cmd.ExecuteNonQuery();
                }

                // Jahresabschlussaufbau
                using (cCommand cmd = new cCommand("SELECT * INTO Jahresabschluss_Aufbau IN '" + zieldatei + "' FROM Jahresabschluss_Aufbau", conn))
                {
                    cmd.ExecuteNonQuery();
                }

                // Jahresabschlussaufbau Positionen
                using (cCommand cmd = new cCommand("SELECT * INTO Jahresabschluss_Aufbau_Positionen IN '" + zieldatei + "' FROM Jahresabschluss_Aufbau_Positionen", conn))
                {
                    cmd.ExecuteNonQuery();
                }

                // Konten Zusatzfelder
                using (cCommand cmd = new cCommand("SELECT * INTO Konten_Zusatzfelder IN '" + zieldatei + "' FROM Konten_Zusatzfelder", conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Builds the account-chart tables directly in the given file instead of copying them. Each
        /// helper object gets that file's connection string and creates its own table over the
        /// shared connection.
        /// </summary>
        private void kontenrahmenTabellenErstellen(string kontenrahmendatei)
        {
            string connstring = cHelper.BuildConnectionString(kontenrahmendatei);

            using (cConnection conn = new cConnection(cConnection.enProvider.Access, connstring))
            {
                // The connection is opened once here and passed to every DatenbanktabelleErstellen
                // call below.
                conn.Open();

                // Tabelle Länder
                cLand land = new cLand(connstring, cConnection.enProvider.Access);
                land.DatenbanktabelleErstellen(conn);

                // Tabelle Bilanzgliederungskennzahlen
                cGliederungskennzahlBilanz gliederungskennzahl = new cGliederungskennzahlBilanz(connstring, cConnection.enProvider.Access);
                gliederungskennzahl.DatenbanktabelleErstellen(conn);

                // Tabelle Konten-Zusatz
                cKonten_Zusatz zusatz = new cKonten_Zusatz(connstring, cConnection.enProvider.Access);
                zusatz.DatenbanktabelleErstellen(conn);

                // Tabelle Konten-Zusatzfelder
                cKonten_Zusatzfelder zusatzfelder = new cKonten_Zusatzfelder(connstring, cConnection.enProvider.Access);
                zusatzfelder.DatenbanktabelleErstellen(conn);

                // Sachkonten
                cSachkonto konto = new cSachkonto(connstring, cConnection.enProvider.Access);
                konto.DatenbanktabelleErstellen(conn);

                // Umsatzsteuerkonten
                cUSt ust = new cUSt(connstring, cConnection.enProvider.Access);
                ust.DatenbanktabelleErstellen(conn);

                // Jahresabschluß-Aufbau
                cJahresabschluss_Aufbau jaaufbau = new cJahresabschluss_Aufbau(connstring, cConnection.enProvider.Access);
                jaaufbau.DatenbanktabelleErstellen(conn);
            }
        }
    }
}
