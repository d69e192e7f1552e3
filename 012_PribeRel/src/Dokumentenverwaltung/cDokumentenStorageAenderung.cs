/*
 * Moves every document of one client between file storage and the DokumentBlob column, on a worker
 * thread, in the direction set by the client's Dokumentenstorage value. The async entry point runs
 * storageAenderung through Task.Run. That method loads Nr, Titel and Dateiname of the client's
 * documents over a single connection, then for each row either stores the file from the old
 * directory as a blob and logs a history entry, or writes the blob to a file and clears the blob
 * column. Each row adds one line to the returned log and raises Fehler or Uebernommen. A failing
 * document does not stop the rest.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading.Tasks;
using RalvaFen;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace PribeRel.Dokumentenverwaltung
{
    public sealed class cDokumentenStorageAenderung
    {
        /// <summary>
        /// These counters are reset at the start of each run and updated on the worker thread, so
        /// they should be read after the returned task has completed.
        /// </summary>
        private int _fehler;
        private int _uebernommen;

        public int Fehler { get { return _fehler; } }
        public int Uebernommen { get { return _uebernommen; } }

        public async Task<string> StorageAenderungAsync(cMandant mandant, string dokumentenpfadAlt, IProgress<string> progress, string systembenutzer)
        {
            // progress must not be null, because storageAenderung reports to it for every row.
            return await Task.Run(() => storageAenderung(mandant, dokumentenpfadAlt, progress, systembenutzer));
        }

        private string storageAenderung(cMandant mandant, string dokumentenpfadAlt, IProgress<string> progress, string systembenutzer)
        {
            _fehler = 0;
            _uebernommen = 0;
            StringBuilder ecklog = new StringBuilder();
            DataTable dokumente = new DataTable();
            using (cConnection conn = new cConnection(mandant.Provider, mandant.ConnectionString))
            {
                conn.Open();

                using (cCommand command = new cCommand("SELECT Nr, Titel, Dateiname FROM Dokumente WHERE Mandant=@Mandant", conn))
                {
                    command.Parameters.Add(new cParameter("@Mandant", mandant.Nr));
                    var reader = command.ExecuteReader();
                    dokumente.Load(reader);
                }

                // The heading depends only on Dokumentenstorage: 0 means from SQL Server to the
                // file system, and any other value means the opposite direction.
                if (cHelper.VarToInt(mandant.Dokumentenstorage) == 0)
                {
                    ecklog.Append("Übernahme von Dokumenten aus SQL-Server auf Dateisystem");
                }
                else
                {
                    ecklog.Append("Übernahme von Dokumenten aus Dateisystem auf SQL-Server");
                }
                ecklog.Append(Environment.NewLine);
                int i = 1;
                int anzahl = dokumente.Rows.Count;
                foreach(DataRow row in dokumente.Rows)
                {
                    // The counter starts at 1 and is reported before each transfer. With three
                    // documents the reports are "1 von 3", "2 von 3" and "3 von 3".
                    progress.Report("Übernehme Dokument " + i.ToString() + " von " + anzahl.ToString());
                    // Only Dokumentenstorage 1 with a non-empty old path goes to the database. Any
                    // other case goes to the file system branch, including 1 with an empty old
                    // path.
                    if(cHelper.VarToInt(mandant.Dokumentenstorage) == 1 && !string.IsNullOrEmpty(dokumentenpfadAlt))
                    {

                        ecklog.Append(dokumentAufSQLUebernehmen(row, Path.Combine(dokumentenpfadAlt, cHelper.VarToString(row["Dateiname"])), conn, systembenutzer, mandant));
                        ecklog.Append(Environment.NewLine);
                        i++;
                    }
                    else
                    {
                        // The files are written into the directory given by the client's
                        // DokumentenpfadGUID under their existing Dateiname.
                        ecklog.Append(dokumenteAufFileSystemUebernehmen(row, conn, mandant.DokumentenpfadGUID));
                        ecklog.Append(Environment.NewLine);
                        i++;
                    }
                }
            }

                return ecklog.ToString();
        }

        /// <summary>
        /// The file is written before the blob is set to NULL, so a failed write leaves the blob in
        /// place. FileMode.Create overwrites an existing file with the same name. A NULL blob makes
        /// the MemoryStream constructor throw, and that row is counted in Fehler.
        /// </summary>
        private string dokumenteAufFileSystemUebernehmen(DataRow row, cConnection conn, string verzeichnis)
        {
            string ergebnis = string.Empty;
            try
            {
                using (cCommand command = new cCommand("SELECT DokumentBlob FROM Dokumente WHERE Nr=@Nr", conn))
                {
                    command.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(row["Nr"])));
                    var blob = command.ExecuteScalar() as byte[];
                    using (MemoryStream ms = new MemoryStream(blob))
                    {
                        // Convert memory stream into byte array
                        byte[] dokument = new byte[ms.Length];
                        ms.Read(dokument, 0, (int)ms.Length);
                        using (FileStream fs = new FileStream(Path.Combine(verzeichnis, cHelper.VarToString(row["Dateiname"])), FileMode.Create, FileAccess.Write))
                        {
                            fs.Write(dokument, 0, dokument.Length);
                        }
                    }

                }

                using (cCommand command = new cCommand("UPDATE Dokumente SET DokumentBloB=NULL WHERE Nr=@Nr", conn))
                {
                    command.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(row["Nr"])));
                    command.ExecuteNonQuery();
                }

                ergebnis = "Dokument " + cHelper.VarToString(row["Titel"]) + " erfolgreich übernommen";
                _uebernommen++;
            }
            catch(Exception ex)
            {
                ergebnis = "Fehler beim Übernehmen des Dokuments " + cHelper.VarToString(row["Titel"]) + " :" + ex.Message;
                _fehler++;
            }
            return ergebnis;
        }

        /// <summary>
        /// A missing file raises an exception that is caught below, so that row is counted in
        /// Fehler. The source file stays in the old directory after the copy.
        /// </summary>
        private string dokumentAufSQLUebernehmen(DataRow row, string dokument, cConnection conn, string systembenutzer, cMandant mandant)
        {
            string ergebnis = string.Empty;
            try
            {
                if (!File.Exists(dokument))
                {
                    throw new Exception("Das Dokument ist nicht vorhanden");
                }
                var dokumentblob = getDokumentBlob(dokument);
                using (cCommand command = new cCommand("UPDATE Dokumente SET DokumentBlob=@Blob WHERE Nr=@Nr", conn))
                {
                    command.Parameters.Add(new cParameter("Blob", dokumentblob, cParameter.enDataType.Binary, dokumentblob.Length));
                    command.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(row["Nr"])));
                    command.ExecuteNonQuery();
                }
                ergebnis = "Dokument " + cHelper.VarToString(row["Titel"]) + " erfolgreich übernommen";

                // The history entry uses the same connection string and provider as the running
                // transfer. Its user is the systembenutzer passed in, not a field from the
                // document row.
                cDokumentenZugriffHistorie historie = new cDokumentenZugriffHistorie(conn.Connection.ConnectionString, conn.Provider)
                {
                    ZugriffAm = DateTime.Now,
                    ZugriffVon = systembenutzer,
                    ZugriffTyp = cDokumentenZugriffHistorie.Zugrifftyp_uebernommen,
                    DokumentNr = cHelper.VarToInt(row["Nr"]),
                    Mandant = mandant.Nr
                };
                historie.SaveToDB();

                _uebernommen++;
            }
            catch (Exception ex)
            {
                ergebnis = "Fehler beim Übernehmen des Dokuments " + cHelper.VarToString(row["Titel"]) + " :" + ex.Message;
                _fehler++;
            }
            return ergebnis;
        }

        /// <summary>
        /// Reads the whole file into memory, in the same way as cDokument.getDokumentBlob.
        /// </summary>
        private Byte[] getDokumentBlob(string file)
        {
            Byte[] blob = null;
            using (MemoryStream ms = new MemoryStream())
            {
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    fs.CopyTo(ms);
                }
                blob = ms.ToArray();
            }
            return blob;
        }
    }
}
