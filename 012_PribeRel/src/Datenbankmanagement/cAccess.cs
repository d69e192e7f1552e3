/*
 * Sets up client (Mandant) storage as Access database files plus plain-text summaries.
 * MandantenVerzeichnisErstellen prepares the shared client directory: it creates mandant.mdb,
 * updates it, adds an Administrator system user, and then creates Druckeinstellungen.mdb.
 * MandantenErstellen saves a client and builds a Mandant_/Firma_00000001/FiBu folder tree holding
 * FiBu_1.mdb and KoRe_1.mdb. It also writes mandant.txt and FiBu_1.txt describing the client and
 * its fiscal year.
 */
using QuavoLix;
using RalvaFen;
using System;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;
using System.Security;
using System.Text;

namespace PribeRel.Datenbankmanagement
{
    public class cAccess
    {
        public void MandantenErstellen(string mandantVerzeichnis, cMandant mandant, DateTime wjVon, DateTime wjBis, 
            cKontenrahmen.enKontenrahmen kontenrahmenAuswahl, string kontenrahmenDatenbank,
            bool nurPflichtkonten, bool personenkontenUebernehmen, string systembenutzerBezeichnung, bool nettomethode = true)
        {
            // Saved before the try block, so failures here propagate unwrapped. Nr is read only
            // after this save, to name the folder.
            mandant.SaveToDB(null);
            try
            {
                // Nr is left-padded to eight digits, e.g. 42 gives "Mandant_00000042"; longer
                // numbers are left as they are.
                var mandantHauptverzeichnis = "Mandant_" + mandant.Nr.ToString().PadLeft(8, '0');
                var whateverExists = new FileInfo(mandantVerzeichnis);
                // Only the parent directory of mandantVerzeichnis is used, so its last segment is
                // dropped: "C:\Daten\x" yields "C:\Daten\Mandant_00000042".
                var mandantVerzeichnisPfad = Path.Combine(whateverExists.Directory.FullName, mandantHauptverzeichnis);
                // CreateDirectory does nothing if the folder already exists, so repeating this for
                // the same Nr reuses the tree.
                Directory.CreateDirectory(mandantVerzeichnisPfad);

                // The firm folder name is fixed, so every new client gets exactly one firm
                // numbered 1.
                var firmaVerzeichnisPfad = Path.Combine(mandantVerzeichnisPfad, "Firma_00000001");
                Directory.CreateDirectory(firmaVerzeichnisPfad);
                mandantTextfile(mandant, mandantVerzeichnisPfad);

                var firmenverzeichnisVerzeichnisPfad = Path.Combine(firmaVerzeichnisPfad, "FiBu");
                Directory.CreateDirectory(firmenverzeichnisVerzeichnisPfad);

                var programmdatenbankname = Path.Combine(firmenverzeichnisVerzeichnisPfad, "FiBu_1.mdb");
                cProgrammdatenbankAccess progDbAccess = new cProgrammdatenbankAccess();
                // Fiscal year bounds and chart-of-accounts options go only into the program
                // database; the KoRe database below receives just its path and the client.
                progDbAccess.NeueProgrammdatenbankErstellen(mandant, programmdatenbankname, wjVon, wjBis, 
                    kontenrahmenAuswahl, kontenrahmenDatenbank,
                    nurPflichtkonten, personenkontenUebernehmen, systembenutzerBezeichnung, nettomethode);  
                // Kurzbez is written as the matchcode next to the new database file.
                ProgrammdatenbankTextfile(wjVon, wjBis, programmdatenbankname,mandant.Firmenname, mandant.Kurzbez);

                var kontenrahmendatenbankname = Path.Combine(firmenverzeichnisVerzeichnisPfad, "KoRe_1.mdb");
                cKoRedatenbankAccess korefileAccess = new cKoRedatenbankAccess();
                korefileAccess.NeueKoReDatenbankErstellen(kontenrahmendatenbankname, mandant);
            }
            catch (Exception e)
            {
                // Rewraps with the same message and the original as inner exception, so callers
                // see a plain Exception instead of the specific type.
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// The .txt name replaces the last four characters, e.g. "FiBu_1.mdb" becomes "FiBu_1.txt".
        /// Names shorter than four characters make Substring throw. An existing file is
        /// overwritten, and text uses Encoding.Default.
        /// </summary>
        public void ProgrammdatenbankTextfile(DateTime wjVon, DateTime wjBis, string programmdatenbankName, string firmenname, string matchcode)
        {
            using (StreamWriter sw3 = new StreamWriter(programmdatenbankName.Substring(0, programmdatenbankName.Length - 4) + ".txt", false, Encoding.Default))
            {
                sw3.WriteLine("Matchcode:  " + matchcode);
                sw3.WriteLine("Firmenname: " + firmenname);
                sw3.WriteLine("Von:        " + wjVon.ToShortDateString());
                sw3.WriteLine("Bis:        " + wjBis.ToShortDateString());
            }
        }

        /// <summary>
        /// Overwrites mandant.txt in the given folder on each call, one labelled line per client
        /// field.
        /// </summary>
        private void mandantTextfile(cMandant mandant, string verzeichnis)
        {
            using (StreamWriter sw2 = new StreamWriter(Path.Combine(verzeichnis, "mandant.txt"), false, Encoding.Default))
            {
                sw2.WriteLine("Mandant");
                sw2.WriteLine("--------------------- ---------------------------------------------------------------------");
                sw2.WriteLine("Matchcode:        " + mandant.Kurzbez);
                sw2.WriteLine("Firmenname:       " + mandant.Firmenname);
                sw2.WriteLine("Zusatz:           " + mandant.Zusatz);
                sw2.WriteLine("Straße:           " + mandant.Strasse);
                sw2.WriteLine("Hausnummer:       " + mandant.Hausnummer);
                sw2.WriteLine("Stiege:           " + mandant.Stiege);
                sw2.WriteLine("Türnummer:        " + mandant.Tuernummer);
                // Postal code and town share one line, joined by a space.
                sw2.WriteLine("Ort:              " + mandant.PLZ + " " + mandant.Ort);
                sw2.WriteLine("E-Mailadresse:    " + mandant.EMailadresse);
                sw2.WriteLine("Telefon:          " + mandant.Telefon);
                sw2.WriteLine("Mobil:            " + mandant.Mobil);
                sw2.WriteLine("Fax:              " + mandant.Fax);
                sw2.WriteLine("UID:              " + mandant.UID);
                sw2.WriteLine("Steuernummer:     " + mandant.Steuernummer);
            }
        }

        /// <summary>
        /// Unlike in MandantenErstellen, mandantVerzeichnis is used directly as the target
        /// directory here.
        /// </summary>
        public void MandantenVerzeichnisErstellen(string programmVerzeichnis, string mandantVerzeichnis)
        {
            Directory.CreateDirectory(mandantVerzeichnis);

            var mandantendatenbankname = Path.Combine(mandantVerzeichnis, "mandant.mdb");
            cMandantdatenbankAccess mandantendatenbankAccess = new cMandantdatenbankAccess();
            mandantendatenbankAccess.Programmverzeichnis = programmVerzeichnis;
            mandantendatenbankAccess.NeueMandantdatenbankErstellen(cConnection.enProvider.Access, mandantendatenbankname);
            // The freshly created database is updated before any user is stored in it.
            mandantendatenbankAccess.UpdateMandantendatenbank(cHelper.BuildMandantConnectionString(mandantendatenbankname), cConnection.enProvider.Access);
            // Runs after creation and update, so the tables the system user is saved into already
            // exist.
            administratorBenutzerAnlegen(cHelper.BuildMandantConnectionString(mandantendatenbankname), cConnection.enProvider.Access);

            var druckeinstellungendatenbankname = Path.Combine(mandantVerzeichnis, "Druckeinstellungen.mdb");
            cEinstellungendatenbankAccess einstellungendatenbankAccess = new cEinstellungendatenbankAccess();
            einstellungendatenbankAccess.NeueEinstellungendatenbankErstellen(cConnection.enProvider.Access, druckeinstellungendatenbankname);
            // Needs connection strings for both databases, so mandant.mdb must already exist; the
            // settings database is opened without a password.
            einstellungendatenbankAccess.UpdateEinstellungendatenbank(cHelper.BuildConnectionStringWithoutPassword(druckeinstellungendatenbankname),
                cHelper.BuildMandantConnectionString(mandantendatenbankname), cConnection.enProvider.Access);


        }

        /// <summary>
        /// Adds one system user named "Administrator" with the administrator flag set; each new
        /// client directory gets one.
        /// </summary>
        private void administratorBenutzerAnlegen(string connectionstring, cConnection.enProvider provider)
        {
            cSystembenutzer administratorBenutzer = new cSystembenutzer(connectionstring, provider);
            administratorBenutzer.Bezeichnung = "Administrator";
            administratorBenutzer.Systemadministrator = true;
            administratorBenutzer.SaveToDB(null);

        }
    }
}
