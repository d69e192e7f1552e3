/*
 * Exports master-data records to a JSON array file and imports such files back into the database
 * of the configured Mandant. The export runs on a Task and writes each object's own JSON text
 * between brackets and commas that it writes itself. The import is started by EigenimportAsync
 * after the caller has set Connectionstring, Provider, Mandant, Wirtschaftsjahr, Ueberschreiben
 * and the user name. A BackgroundWorker then runs eigenimport, which reads the file and picks one
 * importer by the target type's name. Each importer deserializes the list and, for each record,
 * checks whether its key exists, resolves references by number or name, saves with SaveToDB over
 * one connection and appends to a text log. The log and two flags are instance fields: the worker
 * writes them, the completion handler reports them through EigenImportAbgeschlossen, and status
 * texts reach EigenImportProgress through ReportProgress.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using QuavoLix.Core;
using System.IO;
using RalvaFen;
using System.Data;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Data.Common;
using System.ComponentModel;

namespace PribeRel.ImportExport
{
    /// <summary>
    /// Keeps the state of one import run in instance fields, so an instance serves one import at a
    /// time. The fields below are written on the worker thread and read again when completion is
    /// reported on the caller's context.
    /// </summary>
    public sealed class cEigenImportExportAktion
    {
        /// <summary>
        /// Log shown to the user at the end. eigenimport sets it to the text returned by the chosen
        /// importer, or to an error message when the file read or the import throws.
        /// </summary>
        private string _protokolltext = string.Empty;
        /// <summary>
        /// Target type handed to EigenimportAsync. Only its Name is used, to choose the importer in
        /// eigenimport's switch.
        /// </summary>
        private Type _objectType;
        /// <summary>
        /// Path of the import file. eigenimport reads it, and the debtor and creditor importers
        /// pass it on again to the legacy-format importer, which opens the file itself.
        /// </summary>
        private string _dateiname;
        /// <summary>
        /// Worker created by each EigenimportAsync call. Every importer calls its ReportProgress,
        /// so the importers may only run while this worker executes them.
        /// </summary>
        private BackgroundWorker _worker;
        /// <summary>
        /// Set to true whenever a record is skipped or fails to save. Nothing in this class sets it
        /// back to false, so a second run on the same instance starts with the value left by the
        /// first.
        /// </summary>
        private bool _fehleraufgetreten;
        /// <summary>
        /// Set to true when a reference could not be found and was dropped while the record was
        /// still saved. Like the error flag, it is never reset here.
        /// </summary>
        private bool _hinweiseaufgetreten;

        /// <summary>
        /// Exportiert die ausgewählten Systemadministrationsdatensätze in eine JSON Datei
        /// </summary>
        public async Task EigenexportAsync(string dateiname, List<cDatabaseObject> objects,IProgress<string> progress)
        {
            // Runs the whole write on a thread-pool thread. The awaiting caller resumes only after
            // the file has been written and closed, or receives the exception if opening or
            // writing fails.
            await Task.Run(() =>
            {
                // FileMode.Create truncates an existing file of that name. FileShare.Read lets
                // other readers open it while it is being written.
                using (FileStream _Filestream = new FileStream(dateiname, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                {
                    // Passing true makes the encoder emit the UTF-8 byte order mark at the start
                    // of the file. StreamReader in eigenimport can use that mark to detect the
                    // encoding.
                    Encoding _enc = new UTF8Encoding(true);

                    // Position of the current object, counted from 1. It feeds the progress text
                    // and decides whether a separating comma follows the object.
                    int i = 1;
                    int count = objects.Count;
                    using (StreamWriter _StreamWriter = new StreamWriter(_Filestream, _enc))
                    {
                        using (JsonTextWriter _JsonWriter = new JsonTextWriter(_StreamWriter))
                        {
                            // The brackets and separators are written by hand around each object's
                            // own JSON text, so the result is one JSON array. The importers
                            // deserialize that array directly into a List of the target type.
                            _StreamWriter.Write("[");
                            _StreamWriter.Flush();

                            // Objects are written in list order, and the importers later process
                            // them in the same order.
                            foreach (cDatabaseObject obj in objects)
                            {
                                // Progress text counts from 1, for example "Schreibe Objekt 2 von
                                // 3 in Exportdatei" for the second of three objects.
                                progress.Report("Schreibe Objekt "+i.ToString()+" von "+count.ToString()+" in Exportdatei");
                                // Each object produces its own JSON text, which is written
                                // unchanged. Whatever SerializeToJSON includes is exactly what the
                                // matching importer can read back.
                                _StreamWriter.Write(obj.SerializeToJSON());

                                // A comma goes only between elements. With 3 objects, commas
                                // follow i=1 and i=2 and none follows i=3. An empty list writes
                                // just "[]".
                                if(i < objects.Count)
                                {
                                    _StreamWriter.Write(",");
                                }

                                // Moves to the next position. After the last object i equals Count
                                // + 1, which is never read again.
                                i += 1;
                            }

                            // Closes the array before the writers are disposed, and disposing them
                            // flushes the text into the file.
                            _StreamWriter.Write(']');
                        }
                    }

                   
                }

                return;

            });
        }

        #region Eigenimport 

        /// <summary>
        /// Signature of the completion event: the full log plus the error and hint flags as they
        /// stand when the worker finishes.
        /// </summary>
        public delegate void EigenImportAbgeschlossenDelegate(string protokolltext,bool fehleraufgetreten,bool hinweiseaufgetreten);
        /// <summary>
        /// Raised from worker_RunWorkerCompleted. BackgroundWorker raises that handler on the
        /// synchronization context that was current when RunWorkerAsync was called, so a UI caller
        /// receives it on its UI thread.
        /// </summary>
        public event EigenImportAbgeschlossenDelegate EigenImportAbgeschlossen;

        /// <summary>
        /// Signature of the status event; it carries only a text, never a percentage.
        /// </summary>
        public delegate void EigenImportProgressDelegate(string progresstext);
        /// <summary>
        /// Raised for every status text the importers send through the worker, including texts
        /// forwarded from the legacy-format importer.
        /// </summary>
        public event EigenImportProgressDelegate EigenImportProgress;

        /// <summary>
        /// Each importer opens its own connection from this string and Provider. It must be set
        /// before EigenimportAsync because the worker reads it later.
        /// </summary>
        public string Connectionstring
        {
            get;set;
        }

        public cConnection.enProvider Provider
        {
            get;set;
        }

        /// <summary>
        /// Written into Geaendert_von of every record that reaches SaveToDB, for both new and
        /// updated records.
        /// </summary>
        public string SystembenutzerBezeichnung
        {
            get; set;
        }

        public int? Mandant
        {
            get;set;
        }

        /// <summary>
        /// Read only by afaImport. When false, a supplier name is looked up in Konten by
        /// Bezeichnung; when true, it is looked up in Lieferanten by Firmenname.
        /// </summary>
        public bool EAMandant
        {
            get;set;
        }

        /// <summary>
        /// Copied onto cost centres, cost objects and ledger accounts when Provider is SQLServer,
        /// and passed to the legacy-format importer for debtors and creditors.
        /// </summary>
        public int? Wirtschaftsjahr
        {
            get;set;
        }

        /// <summary>
        /// When false, a record whose key already exists is skipped and logged as an error. When
        /// true, the existing row's Nr is put on the record before saving, so the existing row is
        /// written over.
        /// </summary>
        public bool Ueberschreiben
        {
            get;set;
        }

        /// <summary>
        /// Startet den Eigenimport asynchron im BackgroundWorker
        /// </summary>
        /// <param name="t">Zieldatentyp</param>
        /// <param name="dateiname">Quelldatei</param>
        public void EigenimportAsync(Type t,string dateiname)
        {
            // Kept in fields because the worker's DoWork handler has no parameters for them;
            // eigenimport reads both once the worker has started.
            _objectType = t;
            _dateiname = dateiname;

            // A new worker for every call, with its own handler subscriptions. The importers
            // always report through whatever worker this field holds.
            _worker = new BackgroundWorker();
            // Needed because every importer calls ReportProgress, and BackgroundWorker throws
            // InvalidOperationException on that call when progress reporting is not enabled.
            _worker.WorkerReportsProgress = true;

            // DoWork runs on a thread-pool thread. ProgressChanged and RunWorkerCompleted are
            // raised on the caller's synchronization context, which lets the public events be
            // handled by UI code.
            _worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            _worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            // Returns at once. The result arrives only through EigenImportAbgeschlossen, carrying
            // the log and flags collected in the fields.
            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs after eigenimport has returned. eigenimport catches every exception inside its two
        /// try blocks, so the result travels in the fields rather than in e.Error or e.Result.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The null-conditional call skips raising the event when nobody subscribed. The three
            // fields are read here after the worker has finished writing them.
            EigenImportAbgeschlossen?.Invoke(_protokolltext, _fehleraufgetreten, _hinweiseaufgetreten);
        }

        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Every ReportProgress call in this class passes 0 as the percentage and a string as
            // the user state, so only the text is forwarded.
            EigenImportProgress?.Invoke(e.UserState.ToString());
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The whole import runs inside this call on the worker thread.
            eigenimport();
        }

        /// <summary>
        /// Führt den Eigenimport durch
        /// </summary>
        private void eigenimport()
        {
            // Stays empty if reading fails. The dispatch below still runs with this empty text,
            // and its result or its error then replaces the read-error message.
            string filecontent = string.Empty;

            try
            {
                // Encoding.Default is the system's default encoding, not the UTF-8 that the export
                // writes. This StreamReader constructor still detects a byte order mark, so files
                // written by EigenexportAsync are read as UTF-8.
                using (StreamReader sr = new StreamReader(_dateiname, Encoding.Default))
                {
                    // The entire file is held in memory as one string and handed as a whole to the
                    // chosen importer.
                    filecontent = sr.ReadToEnd();
                }

            }
            catch (Exception ex)
            {
                // The error is recorded, but the method does not return here; it goes on into the
                // dispatch below.
                _fehleraufgetreten = true;
                _protokolltext = "Fehler beim Öffnen der Datei " + ex.Message;
            }

            try
            {
                // Dispatches by the simple type name, without namespace. A name not listed below
                // runs no importer and leaves _protokolltext and both flags as they were.
                switch (_objectType.Name)
                {
                    case "cSachkonto":
                        // Each case replaces _protokolltext with the complete log returned by its
                        // importer. Per-record failures appear inside that log rather than as
                        // exceptions.
                        _protokolltext = sachkontenImport(filecontent);
                        break;
                    case "cDebitor":
                        // Debtor and creditor imports first check for the legacy text format and
                        // otherwise parse JSON like the others.
                        _protokolltext = debitorImport(filecontent);
                        break;
                    case "cKreditor":
                        _protokolltext = kreditorImport(filecontent);
                        break;
                    case "cUSt":
                        _protokolltext = ustImport(filecontent);
                        break;
                    case "cGliederungskennzahlGuV":
                        _protokolltext = gkzImportGuV(filecontent);
                        break;
                    case "cGliederungskennzahlBilanz":
                        _protokolltext = gkzImportBilanz(filecontent);
                        break;
                    case "cGliederungskennzahlKER":
                        _protokolltext = gkzImportKER(filecontent);
                        break;
                    case "cJahresabschluss_Aufbau":
                        // Layout import resolves structure codes and may throw on the first
                        // unresolvable one, which ends up in the catch below.
                        _protokolltext = aufbauImport(filecontent);
                        break;
                    case "cZahlungsziel":
                        _protokolltext = zahlungszielImport(filecontent);
                        break;
                    case "cZessionsvermerk":
                        _protokolltext = zessionsvermerkImport(filecontent);
                        break;
                    case "cStapel":
                        _protokolltext = stapelImport(filecontent);
                        break;
                    case "cLand":
                        _protokolltext = landImport(filecontent);
                        break;
                    case "cBank":
                        _protokolltext = bankImport(filecontent);
                        break;
                    case "cWaehrung":
                        _protokolltext = waehrungImport(filecontent);
                        break;
                    case "cAFA":
                        _protokolltext = afaImport(filecontent);
                        break;
                    case "cKostenstelle":
                        _protokolltext = kostenstelleImport(filecontent);
                        break;
                    case "cKostentraeger":
                        _protokolltext = kostentraegerImport(filecontent);
                        break;
                    case "cGliederungskennzahlKostenhierarchie":
                        _protokolltext = gkzImportKostenhierarchie(filecontent);
                        break;

                }
            }
            catch (Exception ex)
            {
                // Any exception that leaves an importer discards the partial log and leaves only
                // this message. Typical causes are malformed JSON, an unreachable database or an
                // unresolved layout position. Records saved before the exception stay saved.
                _protokolltext = "Fehler beim Importieren der Daten " + ex.Message + Environment.NewLine + "Prüfen Sie, ob es sich bei der ausgewählten Datei um eine korrekte Eigenimportdatei handelt!";
                _fehleraufgetreten = true;
             
            }
        }

        /// <summary>
        /// Imports cost-hierarchy structure codes. A record matches only a row with the same GKZNr
        /// and this class's own evaluation-type constant, so codes of other types with the same
        /// number do not count as present.
        /// </summary>
        private string gkzImportKostenhierarchie(string json)
        {
            StringBuilder sb = new StringBuilder();

            // One connection serves the whole file. It is disposed when the loop ends or when an
            // exception leaves the method.
            using (cConnection cnn = new cConnection(Provider, Connectionstring))
            {
                cnn.Open();

                // Status shown while the JSON is deserialized, before any record is processed.
                _worker.ReportProgress(0, "Lese Datei");
                // The whole array is deserialized in one step. A parse error throws out of this
                // method and reaches eigenimport's catch.
                List<KoRe.cGliederungskennzahlKostenhierarchie> daten = JsonConvert.DeserializeObject<List<KoRe.cGliederungskennzahlKostenhierarchie>>(json);
                foreach (KoRe.cGliederungskennzahlKostenhierarchie gkz in daten)
                {
                    // One status text per record, using its name.
                    _worker.ReportProgress(0, "Erstelle " + gkz.Bezeichnung);

                    // Provider always comes from this action, not from the file. Mandant is
                    // replaced only for SQLServer, so for Access the object keeps the Mandant it
                    // was deserialized with.
                    gkz.Provider = Provider;
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        gkz.Mandant = Mandant;
                    }

                    // Each record's log block starts with a header line, and the outcome line
                    // follows it.
                    sb.Append("Gliederungskennzahl: ");
                    sb.Append(gkz.Bezeichnung);
                    sb.Append(Environment.NewLine);

                    bool vorhanden = false;

                    // Receives the Nr of the matching row if one exists; it stays null otherwise.
                    int? nr = null;

                    //Gliederungskennzahl bereits vorhanden?
                    string sql = string.Empty;
                    // The Access query has no Mandant filter. The other query filters by Mandant
                    // as well and needs the @Mandant parameter added below.
                    if (Provider == cConnection.enProvider.Access)
                    {
                        sql = "SELECT Nr FROM Gliederungskennzahlen WHERE GKZNr=@GKZNr AND GKZ_Auswertung_Typ=@AuswertungTyp";
                    }
                    else
                    {
                        sql = "SELECT Nr FROM Gliederungskennzahlen WHERE GKZNr=@GKZNr AND GKZ_Auswertung_Typ=@AuswertungTyp AND Mandant=@Mandant";
                    }

                    using (cCommand cmd = new cCommand(sql, cnn))
                    {
                        cmd.Parameters.Add(new cParameter("@GKZNr", gkz.GKZNr));
                        // The evaluation type is the class's constant, not a value from the file,
                        // so only cost-hierarchy codes are compared.
                        cmd.Parameters.Add(new cParameter("@AuswertungTyp", PribeRel.KoRe.cGliederungskennzahlKostenhierarchie.GKZAuswertungTypKostenhierarchie));

                        // Adds the Mandant filter value for the SQLServer query.
                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        // The record counts as present only when the scalar converts to a Nr above
                        // 0.
                        nr = cHelper.VartoIntNull(cmd.ExecuteScalar());
                        if (cHelper.VarToInt(nr) > 0)
                        {
                            vorhanden = true;
                        }
                    }

                    // The & on two bools evaluates both sides but gives the same result as &&.
                    // With Ueberschreiben false, a duplicate is logged, flagged as an error and
                    // skipped.
                    if (!Ueberschreiben & vorhanden)
                    {
                        _fehleraufgetreten = true;
                        sb.Append("Fehler beim Importieren - bereits vorhanden");
                        sb.Append(Environment.NewLine);
                        continue;
                    }


                    //Gliederungskennzahl anlegen
                    gkz.Nr = 0;
                    // Nr 0 with Geladen false is the state for a new record. The existing-record
                    // branch below overrides both before saving.
                    gkz.Geladen = false;
                    // The audit fields are always stamped with the current user and time,
                    // replacing any values that came from the file.
                    gkz.Geaendert_von = SystembenutzerBezeichnung;
                    gkz.Geaendert_am = cHelper.NowOLEDBCompliant();

                    // New record: saved as it is after the Nr was set to 0.
                    if (!vorhanden)
                    {
                        try
                        {
                            // A failing save is logged with its message and flagged. The loop
                            // carries on with the next record over the same connection.
                            gkz.SaveToDB(cnn);
                            sb.Append("Die GuV Gliederungskennzahl wurde erfolgreich neu angelegt");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Speichern der GuV Gliederungskennzahl - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Example: the lookup found Nr 42 and Ueberschreiben is true, so the
                            // object is saved with Nr 42 and Geladen true. Only these two
                            // properties differ from the new-record path before the same SaveToDB
                            // call.
                            gkz.Geladen = true;
                            gkz.Nr = cHelper.VarToInt(nr);
                            gkz.SaveToDB(cnn);
                            sb.Append("Die GuV Gliederungskennzahl wurde erfolgreich aktualisiert");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Aktualisieren der GuV Gliederungskennzahl - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }

                    // Ends this record's block in the log, so each record reads as header line
                    // plus outcome line.
                    sb.Append(Environment.NewLine);
                }
            }

            // The returned log becomes _protokolltext in eigenimport.
            return sb.ToString();
        }

        /// <summary>
        /// Imports cost objects matched by Nummer in Kostentraeger. The flow is the same as for
        /// structure codes, but the Nr is read with a data reader.
        /// </summary>
        private string kostentraegerImport(string json)
        {
            StringBuilder sb = new StringBuilder();

            using (cConnection cnn = new cConnection(Provider, Connectionstring))
            {
                cnn.Open();

                // Status text while the file content is parsed.
                _worker.ReportProgress(0, "Lese Datei");
                // Deserializes the complete list at once; a parse error ends the method and
                // reaches eigenimport's catch.
                List<KoRe.cKostentraeger> daten = JsonConvert.DeserializeObject<List<KoRe.cKostentraeger>>(json);
                foreach (KoRe.cKostentraeger kot in daten)
                {
                    _worker.ReportProgress(0, "Erstelle " + kot.Bezeichnung);

                    // For SQLServer the object takes this action's Mandant; for Access it keeps
                    // the deserialized one.
                    kot.Provider = Provider;
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        kot.Mandant = Mandant;
                    }

                    sb.Append("Kostenträger: ");
                    // Header shows number and name, so duplicates can be told apart in the log.
                    sb.Append(kot.Nummer + " " + kot.Bezeichnung);
                    sb.Append(Environment.NewLine);

                    bool vorhanden = false;

                    int? nr = null;

                    //Kostenträger bereits vorhanden?
                    string sql = string.Empty;
                    if (Provider == cConnection.enProvider.Access)
                    {
                        // Access: match by Nummer alone. Otherwise the match also requires
                        // Mandant.
                        sql = "SELECT Nr FROM Kostentraeger WHERE Nummer=@Nummer";
                    }
                    else
                    {
                        sql = "SELECT Nr FROM Kostentraeger WHERE Nummer=@Nummer AND Mandant=@Mandant";
                    }

                    using (cCommand cmd = new cCommand(sql, cnn))
                    {
                        // The cost object's number is the only key used for the duplicate check.
                        cmd.Parameters.Add(new cParameter("@Nummer", kot.Nummer));

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        // A reader is used instead of ExecuteScalar. Only the first row's Nr is
                        // taken, even if several rows share the number.
                        DbDataReader obj = cmd.ExecuteReader();

                        // With no matching row, nr stays null and the record is treated as new.
                        if (obj.HasRows)
                        {
                            obj.Read();
                            nr = cHelper.VarToInt(obj["Nr"]);
                        }

                        // The reader is closed explicitly before the next command runs on the same
                        // connection.
                        obj.Close();

                        // Any non-zero Nr marks the record as present.
                        if (cHelper.VarToInt(nr) != 0)
                        {
                            vorhanden = true;
                        }
                    }

                    // A duplicate without overwrite permission is logged as an error and skipped.
                    if (!Ueberschreiben & vorhanden)
                    {
                        _fehleraufgetreten = true;
                        sb.Append("Fehler beim Importieren - bereits vorhanden");
                        sb.Append(Environment.NewLine);
                        continue;
                    }

                    //Kostenträger anlegen
                    kot.Nr = 0;

                    // Wirtschaftsjahr from this action replaces the file value only for SQLServer.
                    // It is set after the skip check, so skipped records are never changed.
                    if(Provider== cConnection.enProvider.SQLServer)
                    {
                        kot.Wirtschaftsjahr = Wirtschaftsjahr;
                    }

                    // Nr 0 and Geladen false prepare the object as a new record; the update branch
                    // below changes both.
                    kot.Geladen = false;
                    // Audit data reflects the importing user, not the exporting one.
                    kot.Geaendert_von = SystembenutzerBezeichnung;
                    kot.Geaendert_am = cHelper.NowOLEDBCompliant();

                    if (!vorhanden)
                    {
                        try
                        {
                            // New cost object; a failure is logged and flagged, and the loop
                            // continues.
                            kot.SaveToDB(cnn);
                            sb.Append("Der Kostenträger wurde erfolgreich neu angelegt");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Speichern des Kostenträgers - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Update path: reuses the Nr found in the lookup so the existing row
                            // is saved over.
                            kot.Geladen = true;
                            kot.Nr = cHelper.VarToInt(nr);
                            kot.SaveToDB(cnn);
                            sb.Append("Der Kostenträger wurde erfolgreich aktualisiert");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Aktualisieren des Kostenträgers - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }

                    // Finishes the cost object's block in the log.
                    sb.Append(Environment.NewLine);
                }
            }

            // The log for all cost objects.
            return sb.ToString();
        }

        /// <summary>
        /// Imports cost centres matched by Nummer in Kostenstellen, with Wirtschaftsjahr handled as
        /// for cost objects.
        /// </summary>
        private string kostenstelleImport(string json)
        {
            StringBuilder sb = new StringBuilder();

            using (cConnection cnn = new cConnection(Provider, Connectionstring))
            {
                cnn.Open();

                // Status while the file content is parsed.
                _worker.ReportProgress(0, "Lese Datei");
                // Full-list deserialization; a malformed file leaves this method through an
                // exception.
                List<KoRe.cKostenstelle> daten = JsonConvert.DeserializeObject<List<KoRe.cKostenstelle>>(json);
                foreach (KoRe.cKostenstelle kostst in daten)
                {
                    _worker.ReportProgress(0, "Erstelle " + kostst.Bezeichnung);

                    // Provider is always set from this action; Mandant is replaced only for
                    // SQLServer.
                    kostst.Provider = Provider;
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        kostst.Mandant = Mandant;
                    }

                    sb.Append("Kostenstelle: ");
                    // Log header shows the number followed by the name.
                    sb.Append(kostst.Nummer+" "+kostst.Bezeichnung);
                    sb.Append(Environment.NewLine);

                    bool vorhanden = false;

                    int? nr = null;

                    //Kostenstelle bereits vorhanden?
                    string sql = string.Empty;
                    if (Provider == cConnection.enProvider.Access)
                    {
                        // Without Mandant for Access; with Mandant for the other provider.
                        sql = "SELECT Nr FROM Kostenstellen WHERE Nummer=@Nummer";
                    }
                    else
                    {
                        sql = "SELECT Nr FROM Kostenstellen WHERE Nummer=@Nummer AND Mandant=@Mandant";
                    }

                    using (cCommand cmd = new cCommand(sql, cnn))
                    {
                        // The number is the sole key for the duplicate check.
                        cmd.Parameters.Add(new cParameter("@Nummer", kostst.Nummer));

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        // Reads at most the first matching row's Nr.
                        DbDataReader obj = cmd.ExecuteReader();

                        // No row leaves nr null, which means a new cost centre.
                        if (obj.HasRows)
                        {
                            obj.Read();
                            nr = cHelper.VarToInt(obj["Nr"]);
                        }

                        // Closes the reader before the connection is reused for another command.
                        obj.Close();

                        // Presence is decided by a non-zero Nr.
                        if (cHelper.VarToInt(nr) != 0)
                        {
                            vorhanden = true;
                        }
                    }

                    // Existing cost centre without overwrite permission: error and skip.
                    if (!Ueberschreiben & vorhanden)
                    {
                        _fehleraufgetreten = true;
                        sb.Append("Fehler beim Importieren - bereits vorhanden");
                        sb.Append(Environment.NewLine);
                        continue;
                    }


                    //Kostenstelle anlegen
                    kostst.Nr = 0;

                    // Year replaced only for SQLServer, and only for records that passed the skip
                    // check.
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        kostst.Wirtschaftsjahr = Wirtschaftsjahr;
                    }

                    // State for a new record; the update branch sets Geladen true and the found Nr
                    // instead.
                    kostst.Geladen = false;
                    // Audit fields are stamped before either save path.
                    kostst.Geaendert_von = SystembenutzerBezeichnung;
                    kostst.Geaendert_am = cHelper.NowOLEDBCompliant();

                    if (!vorhanden)
                    {
                        try
                        {
                            // Saves a new cost centre; errors are logged per record and flagged.
                            kostst.SaveToDB(cnn);
                            sb.Append("Die Kostenstelle wurde erfolgreich neu angelegt");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Speichern der Kostenstelle - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Update: the found Nr ties the save to the existing row.
                            kostst.Geladen = true;
                            kostst.Nr = cHelper.VarToInt(nr);
                            kostst.SaveToDB(cnn);
                            sb.Append("Die Kostenstelle wurde erfolgreich aktualisiert");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Aktualisieren der Kostenstelle - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }

                    // Blank line after the outcome closes the block.
                    sb.Append(Environment.NewLine);
                }
            }

            // Complete cost-centre log.
            return sb.ToString();
        }

        /// <summary>
        /// Imports fixed assets matched by Inventarnummer. After the duplicate check it resolves up
        /// to three references named in the file. A reference that cannot be found skips the asset
        /// and sets the error flag.
        /// </summary>
        private string afaImport(string json)
        {
            StringBuilder sb = new StringBuilder();

            using (cConnection cnn = new cConnection(Provider, Connectionstring))
            {
                cnn.Open();

                // Status while parsing the asset list.
                _worker.ReportProgress(0, "Lese Datei");
                // One deserialization for all assets; a parse error leaves through eigenimport's
                // catch.
                List<PribeRel.AFA.cAFA> daten = JsonConvert.DeserializeObject<List<PribeRel.AFA.cAFA>>(json);
                foreach (PribeRel.AFA.cAFA afa in daten)
                {
                    // The status shows the inventory number while the log header shows the name.
                    _worker.ReportProgress(0, "Erstelle " + afa.Inventarnummer);

                    // Provider from this action; Mandant overridden only for SQLServer.
                    afa.Provider = Provider;
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        afa.Mandant = Mandant;
                    }

                    sb.Append("Anlagegut: ");
                    sb.Append(afa.Bezeichnung);
                    sb.Append(Environment.NewLine);

                    bool vorhanden = false;

                    int? nr = null;

                    //Anlagegut bereits vorhanden?
                    string sql = string.Empty;
                    if (Provider == cConnection.enProvider.Access)
                    {
                        // The inventory number is the asset's key, with Mandant added for the
                        // non-Access query.
                        sql = "SELECT Nr FROM AFA WHERE Inventarnummer=@Inventarnummer";
                    }
                    else
                    {
                        sql = "SELECT Nr FROM AFA WHERE Inventarnummer=@Inventarnummer AND Mandant=@Mandant";
                    }

                    using (cCommand cmd = new cCommand(sql, cnn))
                    {
                        // Inventory number as the only key value.
                        cmd.Parameters.Add(new cParameter("@Inventarnummer", afa.Inventarnummer));

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        // The scalar is converted with VarToInt here, not VartoIntNull, and
                        // presence is tested as a non-zero Nr.
                        nr = cHelper.VarToInt(cmd.ExecuteScalar());
                        if (cHelper.VarToInt(nr) != 0)
                        {
                            vorhanden = true;
                        }
                    }

                    // An existing asset without overwrite permission is skipped as an error before
                    // any reference lookup runs.
                    if (!Ueberschreiben & vorhanden)
                    {
                        _fehleraufgetreten = true;
                        sb.Append("Fehler beim Importieren - bereits vorhanden");
                        sb.Append(Environment.NewLine);
                        continue;
                    }

                    //Anlagekonto
                    if (!string.IsNullOrEmpty(afa.Anlagekontonummer))
                    {
                        // Runs only when the file names an asset account. An empty number leaves
                        // afa.Konto as it was deserialized.
                        if (Provider == cConnection.enProvider.Access)
                        {
                            sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer";
                        }
                        else
                        {
                            sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant";
                        }

                        using (cCommand cmd = new cCommand(sql, cnn))
                        {
                            // The account is looked up by its number in Konten, within the Mandant
                            // for SQLServer.
                            cmd.Parameters.Add(new cParameter("@Kontonummer", afa.Anlagekontonummer));

                            if (Provider == cConnection.enProvider.SQLServer)
                            {
                                cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                            }

                            // Konto takes the looked-up Nr. A result of 0 means the account is not
                            // there, and the asset is skipped with the error flag set.
                            afa.Konto = cHelper.VarToInt(cmd.ExecuteScalar());
                            if (afa.Konto == 0)
                            {
                                sb.Append("Fehler beim Importieren - das Anlagekonto ");
                                sb.Append(afa.Anlagekontonummer);
                                sb.Append(" ist nicht vorhanden");
                                sb.Append(Environment.NewLine);
                                _fehleraufgetreten = true;
                                continue;
                            }
                        }
                    }

                    //AfA Konto
                    if (!string.IsNullOrEmpty(afa.AFAKontonummer))
                    {
                        // AfA account lookup, again only when a number is present in the file.
                        if (Provider == cConnection.enProvider.Access)
                        {
                            sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer";
                        }
                        else
                        {
                            sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant";
                        }

                        using (cCommand cmd = new cCommand(sql, cnn))
                        {
                            cmd.Parameters.Add(new cParameter("@Kontonummer", afa.AFAKontonummer));

                            if (Provider == cConnection.enProvider.SQLServer)
                            {
                                cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                            }

                            // AFAKonto is nullable and filled with VartoIntNull, so the not-found
                            // test here checks for null rather than 0.
                            afa.AFAKonto = cHelper.VartoIntNull(cmd.ExecuteScalar());
                            if (afa.AFAKonto == null)
                            {
                                sb.Append("Fehler beim Importieren - das AfA Konto ");
                                sb.Append(afa.AFAKontonummer);
                                sb.Append(" ist nicht vorhanden");
                                sb.Append(Environment.NewLine);
                                _fehleraufgetreten = true;
                                continue;
                            }
                        }
                    }

                    //Lieferant
                    if (!string.IsNullOrEmpty(afa.Lieferantenname))
                    {
                        // EAMandant chooses the table: Konten matched on Bezeichnung when false,
                        // Lieferanten matched on Firmenname when true. Both queries bind the same
                        // @Bezeichnung parameter.
                        if (!EAMandant)
                        {
                            if (Provider == cConnection.enProvider.Access)
                            {
                                sql = "SELECT Nr FROM Konten WHERE Bezeichnung=@Bezeichnung";
                            }
                            else
                            {
                                sql = "SELECT Nr FROM Konten WHERE Bezeichnung=@Bezeichnung AND Mandant=@Mandant";
                            }
                        }
                        else
                        {
                            if (Provider == cConnection.enProvider.Access)
                            {
                                sql = "SELECT Nr FROM Lieferanten WHERE Firmenname=@Bezeichnung";
                            }
                            else
                            {
                                sql = "SELECT Nr FROM Lieferanten WHERE Firmenname=@Bezeichnung AND Mandant=@Mandant";
                            }
                        }

                        using (cCommand cmd = new cCommand(sql, cnn))
                        {
                            // The supplier's name from the file is the only lookup key.
                            cmd.Parameters.Add(new cParameter("@Bezeichnung", afa.Lieferantenname));

                            if (Provider == cConnection.enProvider.SQLServer)
                            {
                                cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                            }

                            // Supplier not found gives null, which skips the asset as an error
                            // like the two account lookups.
                            afa.LieferantenNr = cHelper.VartoIntNull(cmd.ExecuteScalar());
                            if (afa.LieferantenNr == null)
                            {
                                sb.Append("Fehler beim Importieren - der Lieferant ");
                                sb.Append(afa.Lieferantenname);
                                sb.Append(" ist nicht vorhanden");
                                sb.Append(Environment.NewLine);
                                _fehleraufgetreten = true;
                                continue;
                            }
                        }
                    }

                    //weitere Zuordnungen löschen
                    afa.KostenstelleGuid = string.Empty;
                    // Together with the previous line, clears the cost-centre and cost-object
                    // links, so imported assets carry no such assignment whatever the file held.
                    afa.KostentraegerGuid = string.Empty;

                    //AfA anlegen
                    afa.Nr = 0;
                    // Nr 0 and Geladen false for a new asset; the update branch overrides both.
                    afa.Geladen = false;
                    // Audit stamp with the importing user and time.
                    afa.Geaendert_von =SystembenutzerBezeichnung;
                    afa.Geaendert_am = cHelper.NowOLEDBCompliant();

                    if (!vorhanden)
                    {
                        try
                        {
                            // New asset; a save failure is logged and flagged per record.
                            afa.SaveToDB(cnn);
                            sb.Append("Das Anlagegut wurde erfolgreich neu angelegt");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Speichern des Anlageguts - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Update: the Nr from the duplicate check points the save at the
                            // existing asset.
                            afa.Geladen = true;
                            afa.Nr = cHelper.VarToInt(nr);
                            afa.SaveToDB(cnn);
                            sb.Append("Das Anlagegut wurde erfolgreich aktualisiert");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Aktualisieren des Anlageguts - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }

                    // Closes the asset's log block.
                    sb.Append(Environment.NewLine);
                }
            }

            // Log covering all assets.
            return sb.ToString();
        }

        /// <summary>
        /// Imports currencies matched by ISOCode. A currency flagged Unloeschbar, in the file or in
        /// the database, is never written.
        /// </summary>
        private string waehrungImport(string json)
        {
            StringBuilder sb = new StringBuilder();

            using (cConnection cnn = new cConnection(Provider, Connectionstring))
            {
                cnn.Open();

                // Status while parsing.
                _worker.ReportProgress(0, "Lese Datei");
                // Whole-list deserialization; a malformed file ends the method with an exception.
                List<cWaehrung> daten = JsonConvert.DeserializeObject<List<cWaehrung>>(json);
                foreach (cWaehrung curr in daten)
                {
                    // Status shows the ISO code, which is also the duplicate key.
                    _worker.ReportProgress(0, "Erstelle " + curr.ISOCode);

                    // Provider set from this action; Mandant replaced for SQLServer only.
                    curr.Provider = Provider;
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        curr.Mandant = Mandant;
                    }

                    sb.Append("Währung: ");
                    sb.Append(curr.ISOCode);
                    sb.Append(Environment.NewLine);

                    // A protected currency in the file is refused before any query. It is logged,
                    // but neither flag is set.
                    if (curr.Unloeschbar)
                    {
                        sb.Append("kann nicht importiert werden da Grundwährung");
                        sb.Append(Environment.NewLine);
                        continue;
                    }

                    bool vorhanden = false;
                    bool unloeschbar = false;

                    int? nr = null;

                    //Währung bereits vorhanden?
                    string sql = string.Empty;
                    if (Provider == cConnection.enProvider.Access)
                    {
                        // Reads unloeschbar together with Nr so that a protected currency already
                        // in the database can be detected.
                        sql = "SELECT Nr, unloeschbar FROM Waehrungen WHERE ISOCode=@ISOCode";
                    }
                    else
                    {
                        sql = "SELECT Nr, unloeschbar FROM Waehrungen WHERE ISOCode=@ISOCode AND Mandant=@Mandant";
                    }

                    using (cCommand cmd = new cCommand(sql, cnn))
                    {
                        // The ISO code is the only key.
                        cmd.Parameters.Add(new cParameter("@ISOCode", curr.ISOCode));

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        // Reader used so that both columns can be read from the first matching
                        // row.
                        DbDataReader obj = cmd.ExecuteReader();

                        if (obj.HasRows)
                        {
                            obj.Read();
                            nr = cHelper.VarToInt(obj["Nr"]);
                            // Protection status of the existing row, used only together with
                            // Ueberschreiben below.
                            unloeschbar = cHelper.VarToBool(obj["unloeschbar"]);
                        }

                        // Reader closed before the connection is reused.
                        obj.Close();

                        // Presence is decided by a non-zero Nr.
                        if (cHelper.VarToInt(nr) != 0)
                        {
                            vorhanden = true;
                        }
                    }

                    // Checked before the plain duplicate test. With Ueberschreiben true, a
                    // protected existing currency is skipped without setting the error flag. With
                    // Ueberschreiben false this test is false, and the next test reports the
                    // duplicate as an error.
                    if (Ueberschreiben & vorhanden & unloeschbar)
                    {
                        sb.Append("kann nicht aktualisiert werden da Grundwährung");
                        sb.Append(Environment.NewLine);
                        continue;
                    }

                    // Ordinary duplicate without overwrite permission: error and skip.
                    if (!Ueberschreiben & vorhanden)
                    {
                        _fehleraufgetreten = true;
                        sb.Append("Fehler beim Importieren - bereits vorhanden");
                        sb.Append(Environment.NewLine);
                        continue;
                    }



                    //Währung anlegen
                    curr.Nr = 0;
                    // Prepares a new record; the update path sets Geladen true and the found Nr.
                    curr.Geladen = false;
                    // Audit fields from the current import.
                    curr.Geaendert_von = SystembenutzerBezeichnung;
                    curr.Geaendert_am = cHelper.NowOLEDBCompliant();

                    if (!vorhanden)
                    {
                        try
                        {
                            // New currency; failures are logged and flagged.
                            curr.SaveToDB(cnn);
                            sb.Append("Die Währung wurde erfolgreich neu angelegt");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Speichern der Währung - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Update of an unprotected existing currency, using its found Nr.
                            curr.Geladen = true;
                            curr.Nr = cHelper.VarToInt(nr);
                            curr.SaveToDB(cnn);
                            sb.Append("Die Währung wurde erfolgreich aktualisiert");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Aktualisieren der Währung - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }

                    // Ends the currency's log block.
                    sb.Append(Environment.NewLine);
                }
            }

            // Currency log.
            return sb.ToString();
        }

        /// <summary>
        /// Imports banks matched on BIC and Bezeichnung together, so the same BIC under a different
        /// name is saved as a new bank.
        /// </summary>
        private string bankImport(string json)
        {
            StringBuilder sb = new StringBuilder();

            using (cConnection cnn = new cConnection(Provider, Connectionstring))
            {
                cnn.Open();

                // Status while parsing.
                _worker.ReportProgress(0, "Lese Datei");
                // Deserializes all banks at once.
                List<cBank> daten = JsonConvert.DeserializeObject<List<cBank>>(json);
                foreach (cBank bank in daten)
                {
                    // Status per bank by name.
                    _worker.ReportProgress(0, "Erstelle " + bank.Bezeichnung);

                    // Provider from this action; Mandant only for SQLServer.
                    bank.Provider = Provider;
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        bank.Mandant = Mandant;
                    }

                    sb.Append("Bank: ");
                    sb.Append(bank.Bezeichnung);
                    sb.Append(Environment.NewLine);

                    bool vorhanden = false;

                    int? nr = null;

                    //Bank bereits vorhanden?
                    string sql = string.Empty;
                    if (Provider == cConnection.enProvider.Access)
                    {
                        // Both BIC and Bezeichnung must match; the other query adds Mandant.
                        sql = "SELECT Nr FROM Banken WHERE BIC=@BIC AND Bezeichnung=@Bezeichnung";
                    }
                    else
                    {
                        sql = "SELECT Nr FROM Banken WHERE BIC=@BIC AND Bezeichnung=@Bezeichnung AND Mandant=@Mandant";
                    }

                    using (cCommand cmd = new cCommand(sql, cnn))
                    {
                        // Two key values bound in query order.
                        cmd.Parameters.Add(new cParameter("@BIC", bank.BIC));
                        cmd.Parameters.Add(new cParameter("@Bezeichnung", bank.Bezeichnung));

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        // Nr of the matching bank. A non-zero value below marks it as present.
                        nr = cHelper.VarToInt(cmd.ExecuteScalar());
                        if (cHelper.VarToInt(nr) != 0)
                        {
                            vorhanden = true;
                        }
                    }

                    // Duplicate bank without overwrite permission: error and skip.
                    if (!Ueberschreiben & vorhanden)
                    {
                        _fehleraufgetreten = true;
                        sb.Append("Fehler beim Importieren - bereits vorhanden");
                        sb.Append(Environment.NewLine);
                        continue;
                    }


                  
                    //Bank anlegen
                    bank.Nr = 0;
                    // New-record state; the update branch replaces it.
                    bank.Geladen = false;
                    // Audit stamp.
                    bank.Geaendert_von = SystembenutzerBezeichnung;
                    bank.Geaendert_am = cHelper.NowOLEDBCompliant();

                    if (!vorhanden)
                    {
                        try
                        {
                            // New bank; errors are logged per record.
                            bank.SaveToDB(cnn);
                            sb.Append("Die Bank wurde erfolgreich neu angelegt");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Speichern der Bank - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Update with the found Nr.
                            bank.Geladen = true;
                            bank.Nr = cHelper.VarToInt(nr);
                            bank.SaveToDB(cnn);
                            sb.Append("Die Bank wurde erfolgreich aktualisiert");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Aktualisieren der Bank - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }

                    // Closes the block.
                    sb.Append(Environment.NewLine);
                }
            }

            // Bank log.
            return sb.ToString();
        }

        /// <summary>
        /// Imports countries matched only by Bezeichnung in Laender.
        /// </summary>
        private string landImport(string json)
        {
            StringBuilder sb = new StringBuilder();

            using (cConnection cnn = new cConnection(Provider, Connectionstring))
            {
                cnn.Open();

                // Status while parsing.
                _worker.ReportProgress(0, "Lese Datei");
                // All countries deserialized at once.
                List<cLand> daten = JsonConvert.DeserializeObject<List<cLand>>(json);
                foreach (cLand land in daten)
                {
                    // Status per country name.
                    _worker.ReportProgress(0, "Erstelle " + land.Bezeichnung);

                    // Provider from this action; Mandant overridden for SQLServer.
                    land.Provider = Provider;
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        land.Mandant = Mandant;
                    }

                    sb.Append("Land: ");
                    sb.Append(land.Bezeichnung);
                    sb.Append(Environment.NewLine);

                    bool vorhanden = false;

                    int? nr = null;

                    //Land bereits vorhanden?
                    string sql = string.Empty;
                    if (Provider == cConnection.enProvider.Access)
                    {
                        // Name-only key, with Mandant added on the non-Access query.
                        sql = "SELECT Nr FROM Laender WHERE Bezeichnung=@Bezeichnung";
                    }
                    else
                    {
                        sql = "SELECT Nr FROM Laender WHERE Bezeichnung=@Bezeichnung AND Mandant=@Mandant";
                    }

                    using (cCommand cmd = new cCommand(sql, cnn))
                    {
                        // The country name is the key.
                        cmd.Parameters.Add(new cParameter("@Bezeichnung", land.Bezeichnung));

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        // Non-zero Nr means the country exists.
                        nr = cHelper.VarToInt(cmd.ExecuteScalar());
                        if (cHelper.VarToInt(nr) != 0)
                        {
                            vorhanden = true;
                        }
                    }

                    // Existing country without overwrite permission: error and skip.
                    if (!Ueberschreiben & vorhanden)
                    {
                        _fehleraufgetreten = true;
                        sb.Append("Fehler beim Importieren - bereits vorhanden");
                        sb.Append(Environment.NewLine);
                        continue;
                    }



                    //Land anlegen
                    land.Nr = 0;
                    // New-record state before the branch below.
                    land.Geladen = false;
                    // Audit stamp.
                    land.Geaendert_von = SystembenutzerBezeichnung;
                    land.Geaendert_am = cHelper.NowOLEDBCompliant();

                    if (!vorhanden)
                    {
                        try
                        {
                            // New country; save errors are logged and flagged.
                            land.SaveToDB(cnn);
                            sb.Append("Das Land wurde erfolgreich neu angelegt");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Speichern des Landes - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Update: uses the Nr found by name.
                            land.Geladen = true;
                            land.Nr = cHelper.VarToInt(nr);
                            land.SaveToDB(cnn);
                            sb.Append("Das Land wurde erfolgreich aktualisiert");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Aktualisieren des Landes - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }

                    // End of block.
                    sb.Append(Environment.NewLine);
                }
            }

            // Country log.
            return sb.ToString();
        }

        /// <summary>
        /// Imports batches matched by Bezeichnung. Standard batches (Unloeschbar) are refused both
        /// when flagged in the file and when the matching database row is flagged, and both cases
        /// set the error flag.
        /// </summary>
        private string stapelImport(string json)
        {
            StringBuilder sb = new StringBuilder();

            using (cConnection cnn = new cConnection(Provider, Connectionstring))
            {
                cnn.Open();

                // Status while parsing.
                _worker.ReportProgress(0, "Lese Datei");
                // Whole-list deserialization.
                List<cStapel> daten = JsonConvert.DeserializeObject<List<cStapel>>(json);
                foreach (cStapel stapel in daten)
                {
                    // Status per batch name.
                    _worker.ReportProgress(0, "Erstelle " + stapel.Bezeichnung);

                    // Provider from this action; Mandant only for SQLServer.
                    stapel.Provider = Provider;
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        stapel.Mandant = Mandant;
                    }

                    sb.Append("Stapel: ");
                    sb.Append(stapel.Bezeichnung);
                    sb.Append(Environment.NewLine);

                    // A protected batch in the file is refused before any query. Unlike the
                    // currency case, this also sets the error flag.
                    if (stapel.Unloeschbar)
                    {
                        sb.Append("Standardstapel können nicht importiert werden");
                        sb.Append(Environment.NewLine);
                        _fehleraufgetreten = true;
                        continue;
                    }

                    bool vorhanden = false;

                    int? nr = null;
                    bool unloeschbar = false;

                    //Stapel bereits vorhanden?
                    string sql = string.Empty;
                    if (Provider == cConnection.enProvider.Access)
                    {
                        // Reads Nr and unloeschbar for the batch with this name.
                        sql = "SELECT Nr, unloeschbar FROM Stapel WHERE Bezeichnung=@Bezeichnung";
                    }
                    else
                    {
                        sql = "SELECT Nr, unloeschbar FROM Stapel WHERE Bezeichnung=@Bezeichnung AND Mandant=@Mandant";
                    }

                    using (cCommand cmd = new cCommand(sql, cnn))
                    {
                        // Name is the only key.
                        cmd.Parameters.Add(new cParameter("@Bezeichnung", stapel.Bezeichnung));

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        // Here presence follows from HasRows alone, not from the value of Nr.
                        DbDataReader obj = cmd.ExecuteReader();
                        if (obj.HasRows)
                        {
                            obj.Read();
                            nr = cHelper.VarToInt(obj["Nr"]);
                            // Protection status of the existing batch.
                            unloeschbar = cHelper.VarToBool(obj["unloeschbar"]);
                            vorhanden = true;
                        }

                        // Reader closed before the connection runs the next command.
                        obj.Close();
                    }

                    // With Ueberschreiben true, a protected existing batch is refused as an error.
                    // With Ueberschreiben false, the next test reports it as a duplicate instead.
                    if (Ueberschreiben & vorhanden & unloeschbar)
                    {
                        _fehleraufgetreten = true;
                        sb.Append("Standardstapel können nicht importiert werden");
                        sb.Append(Environment.NewLine);
                        continue;
                    }

                    // Duplicate without overwrite permission: error and skip.
                    if (!Ueberschreiben & vorhanden)
                    {
                        _fehleraufgetreten = true;
                        sb.Append("Fehler beim Importieren - bereits vorhanden");
                        sb.Append(Environment.NewLine);
                        continue;
                    }


                    //Stapel anlegen
                    stapel.Nr = 0;
                    // New-record state; the update path overrides it.
                    stapel.Geladen = false;
                    // KontoBuchungsinfo is cleared before saving, so no such value is carried over
                    // from the file.
                    stapel.KontoBuchungsinfo = null;
                    // Audit stamp.
                    stapel.Geaendert_von = SystembenutzerBezeichnung;
                    stapel.Geaendert_am = cHelper.NowOLEDBCompliant();

                    if (!vorhanden)
                    {
                        try
                        {
                            // New batch; failures are logged and flagged.
                            stapel.SaveToDB(cnn);
                            sb.Append("Der Stapel wurde erfolgreich neu angelegt");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Speichern des Stapels - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Update with the Nr found by name.
                            stapel.Geladen = true;
                            stapel.Nr = cHelper.VarToInt(nr);
                            stapel.SaveToDB(cnn);
                            sb.Append("Der Stapel wurde erfolgreich aktualisiert");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Aktualisieren des Stapels - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }

                    // End of block.
                    sb.Append(Environment.NewLine);
                }
            }

            // Batch log.
            return sb.ToString();
        }

        /// <summary>
        /// Imports assignment notes (Zessionsvermerke) matched by Bezeichnung.
        /// </summary>
        private string zessionsvermerkImport(string json)
        {
            StringBuilder sb = new StringBuilder();

            using (cConnection cnn = new cConnection(Provider, Connectionstring))
            {
                cnn.Open();

                // Status while parsing.
                _worker.ReportProgress(0, "Lese Datei");
                // All entries deserialized at once.
                List<cZessionsvermerk> daten = JsonConvert.DeserializeObject<List<cZessionsvermerk>>(json);
                foreach (cZessionsvermerk zesv in daten)
                {
                    // Status per entry name.
                    _worker.ReportProgress(0, "Erstelle " + zesv.Bezeichnung);

                    // Provider from this action; Mandant only for SQLServer.
                    zesv.Provider = Provider;
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        zesv.Mandant = Mandant;
                    }

                    sb.Append("Zahlungsziel: ");
                    sb.Append(zesv.Bezeichnung);
                    sb.Append(Environment.NewLine);

                    bool vorhanden = false;

                    int? nr = null;

                    //Zessionsvermerk bereits vorhanden?
                    string sql = string.Empty;
                    if (Provider == cConnection.enProvider.Access)
                    {
                        // Name-only key; Mandant is added on the non-Access query.
                        sql = "SELECT Nr FROM Zessionsvermerke WHERE Bezeichnung=@Bezeichnung";
                    }
                    else
                    {
                        sql = "SELECT Nr FROM Zessionsvermerke WHERE Bezeichnung=@Bezeichnung AND Mandant=@Mandant";
                    }

                    using (cCommand cmd = new cCommand(sql, cnn))
                    {
                        // The name is bound as the key.
                        cmd.Parameters.Add(new cParameter("@Bezeichnung", zesv.Bezeichnung));

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        // Present only when the scalar converts to a Nr above 0.
                        nr = cHelper.VartoIntNull(cmd.ExecuteScalar());
                        if (cHelper.VarToInt(nr) > 0)
                        {
                            vorhanden = true;
                        }
                    }

                    // Duplicate without overwrite permission: error and skip.
                    if (!Ueberschreiben & vorhanden)
                    {
                        _fehleraufgetreten = true;
                        sb.Append("Fehler beim Importieren - bereits vorhanden");
                        sb.Append(Environment.NewLine);
                        continue;
                    }


                    //Zessionsvermerk anlegen
                    zesv.Nr = 0;
                    // New-record state before the branch.
                    zesv.Geladen = false;
                    // Audit stamp.
                    zesv.Geaendert_von = SystembenutzerBezeichnung;
                    zesv.Geaendert_am = cHelper.NowOLEDBCompliant();

                    if (!vorhanden)
                    {
                        try
                        {
                            // New entry; errors are logged and flagged.
                            zesv.SaveToDB(cnn);
                            sb.Append("Der Zessionsvermerk wurde erfolgreich neu angelegt");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Speichern des Zessionsvermerks - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Update using the found Nr.
                            zesv.Geladen = true;
                            zesv.Nr = cHelper.VarToInt(nr);
                            zesv.SaveToDB(cnn);
                            sb.Append("Der Zessionsvermerk wurde erfolgreich aktualisiert");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Aktualisieren des Zessionsvermerks - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }

                    // End of block.
                    sb.Append(Environment.NewLine);
                }
            }

            // Log of this import.
            return sb.ToString();
        }

        /// <summary>
        /// Imports payment terms matched by Bezeichnung in Zahlungsziele.
        /// </summary>
        private string zahlungszielImport(string json)
        {
            StringBuilder sb = new StringBuilder();

            using (cConnection cnn = new cConnection(Provider, Connectionstring))
            {
                cnn.Open();

                // Status while parsing.
                _worker.ReportProgress(0, "Lese Datei");
                // Whole-list deserialization.
                List<cZahlungsziel> daten = JsonConvert.DeserializeObject<List<cZahlungsziel>>(json);
                foreach (cZahlungsziel zs in daten)
                {
                    // Status per payment term.
                    _worker.ReportProgress(0, "Erstelle " + zs.Bezeichnung);

                    zs.Provider = Provider;
                    // Besides Provider and Mandant, this importer also hands the connection string
                    // to the object itself, the only importer here that does.
                    zs.ConnectionString = Connectionstring;
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        zs.Mandant = Mandant;
                    }

                    sb.Append("Zahlungsziel: ");
                    sb.Append(zs.Bezeichnung);
                    sb.Append(Environment.NewLine);

                    bool vorhanden = false;

                    int? nr = null;

                    //Zahlungsziel bereits vorhanden?
                    string sql = string.Empty;
                    if (Provider == cConnection.enProvider.Access)
                    {
                        // Name-only key; Mandant added on the non-Access query.
                        sql = "SELECT Nr FROM Zahlungsziele WHERE Bezeichnung=@Bezeichnung";
                    }
                    else
                    {
                        sql = "SELECT Nr FROM Zahlungsziele WHERE Bezeichnung=@Bezeichnung AND Mandant=@Mandant";
                    }

                    using (cCommand cmd = new cCommand(sql, cnn))
                    {
                        // The name is bound as the key.
                        cmd.Parameters.Add(new cParameter("@Bezeichnung", zs.Bezeichnung));

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        // A Nr above 0 marks the payment term as present.
                        nr = cHelper.VartoIntNull(cmd.ExecuteScalar());
                        if (cHelper.VarToInt(nr) > 0)
                        {
                            vorhanden = true;
                        }
                    }

                    // Duplicate without overwrite permission: error and skip.
                    if (!Ueberschreiben & vorhanden)
                    {
                        _fehleraufgetreten = true;
                        sb.Append("Fehler beim Importieren - bereits vorhanden");
                        sb.Append(Environment.NewLine);
                        continue;
                    }




                    //Zahlungsziel anlegen
                    zs.Nr = 0;
                    // New-record state.
                    zs.Geladen = false;
                    // Audit stamp.
                    zs.Geaendert_von = SystembenutzerBezeichnung;
                    zs.Geaendert_am = cHelper.NowOLEDBCompliant();

                    if (!vorhanden)
                    {
                        try
                        {
                            // New payment term; errors are logged and flagged.
                            zs.SaveToDB(cnn);
                            sb.Append("Das Zahlungsziel wurde erfolgreich neu angelegt");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Speichern des Zahlungsziels - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Update with the found Nr.
                            zs.Geladen = true;
                            zs.Nr = cHelper.VarToInt(nr);
                            zs.SaveToDB(cnn);
                            sb.Append("Das Zahlungsziel wurde erfolgreich aktualisiert");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Aktualisieren des Zahlungsziels - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }

                    // End of block.
                    sb.Append(Environment.NewLine);
                }
            }

            // Payment-term log.
            return sb.ToString();
        }

        /// <summary>
        /// Imports year-end layouts matched by Bezeichnung and Typ. Before saving, each non-formula
        /// position has its GKZNr translated into the Nr of the structure code of the layout's type
        /// in the target database.
        /// </summary>
        private string aufbauImport(string json)
        {
            StringBuilder sb = new StringBuilder();

            using (cConnection cnn = new cConnection(Provider, Connectionstring))
            {
                cnn.Open();

                // Status while parsing.
                _worker.ReportProgress(0, "Lese Datei");
                // Deserializes the layouts together with their positions.
                List<cJahresabschluss_Aufbau> daten = JsonConvert.DeserializeObject<List<cJahresabschluss_Aufbau>>(json);
                foreach (cJahresabschluss_Aufbau aufbau in daten)
                {
                    // Status per layout name.
                    _worker.ReportProgress(0, "Erstelle " + aufbau.Bezeichnung);

                    // Provider from this action; Mandant only for SQLServer.
                    aufbau.Provider = Provider;
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        aufbau.Mandant = Mandant;
                    }

                    sb.Append("Aufbau: ");
                    sb.Append(aufbau.Bezeichnung);
                    sb.Append(Environment.NewLine);

                    bool vorhanden = false;

                    int? nr = null;

                    //Aufbau bereits vorhanden?
                    string sql = string.Empty;
                    if (Provider == cConnection.enProvider.Access)
                    {
                        // Name and layout type form the key, so layouts of different types may
                        // share a name.
                        sql = "SELECT Nr FROM Jahresabschluss_Aufbau WHERE Bezeichnung=@Bezeichnung AND Typ=@AufbauTyp";
                    }
                    else
                    {
                        sql = "SELECT Nr FROM Jahresabschluss_Aufbau WHERE Bezeichnung=@Bezeichnung AND Typ=@AufbauTyp AND Mandant=@Mandant";
                    }

                    using (cCommand cmd = new cCommand(sql, cnn))
                    {
                        cmd.Parameters.Add(new cParameter("@Bezeichnung", aufbau.Bezeichnung));
                        // The type comes from the file and also selects the structure-code kind
                        // below.
                        cmd.Parameters.Add(new cParameter("@AufbauTyp", aufbau.Typ));

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        // A Nr above 0 marks the layout as present.
                        nr = cHelper.VartoIntNull(cmd.ExecuteScalar());
                        if (cHelper.VarToInt(nr) > 0)
                        {
                            vorhanden = true;
                        }
                    }

                    // Duplicate without overwrite permission: error and skip. Skipped layouts
                    // never reach position resolution.
                    if (!Ueberschreiben & vorhanden)
                    {
                        _fehleraufgetreten = true;
                        sb.Append("Fehler beim Importieren - bereits vorhanden");
                        sb.Append(Environment.NewLine);
                        continue;
                    }




                    //Aufbau anlegen
                    aufbau.Nr = 0;
                    // New-record state; the update branch overrides it.
                    aufbau.Geladen = false;
                    // Audit stamp.
                    aufbau.Geaendert_von = SystembenutzerBezeichnung;
                    aufbau.Geaendert_am = cHelper.NowOLEDBCompliant();

                    //Gliederungskennzahlen der Positionen zuordnen
                    ListDictionary param = null;
                    // Formula positions are skipped because no structure code is resolved for
                    // them. A null Positionen would throw here and end the whole import in
                    // eigenimport's catch.
                    foreach (cJahresabschluss_Aufbau_Position pos in aufbau.Positionen.FindAll(x => x.Formel == false))
                    {
                        // Typ is compared with the four evaluation-type constants. A Typ matching
                        // none of them leaves the positions' GliederungskennzahlNr as
                        // deserialized.
                        switch (aufbau.Typ)
                        {
                            case cGliederungskennzahlBilanz.GKZAuswertungTypBilanz:

                                // The query object is built from the connection string and
                                // provider. ErmittleTabellenWerte receives column filters GKZNr,
                                // GKZ_Auswertung_Typ and, for SQLServer, Mandant, and is asked for
                                // the Nr column only.
                                cGliederungskennzahlBilanz gbil = new cGliederungskennzahlBilanz(Connectionstring, Provider);
                                param = new ListDictionary();
                                param.Add("GKZNr", pos.GKZNr);
                                param.Add("GKZ_Auswertung_Typ", cGliederungskennzahlBilanz.GKZAuswertungTypBilanz);
                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    param.Add("Mandant", Mandant);
                                }
                                using (DataTable dtbil = gbil.ErmittleTabellenWerte(param, new string[] { "Nr" }))
                                {
                                    if (dtbil.Rows.Count == 0)
                                    {
                                        // Thrown, not logged. It leaves aufbauImport entirely:
                                        // layouts saved earlier stay saved, later ones are not
                                        // processed, and eigenimport replaces the whole log with
                                        // its generic error text.
                                        throw new Exception("Der Aufbau kann nicht importiert werden da die Gliederungskennzahl " + pos.GKZNr.ToString() + " im aktuellen Mandanten nicht vorhanden ist");
                                    }

                                    // The first matching row's Nr is used. Example: a position
                                    // with GKZNr 100 that is found with Nr 7 in the target
                                    // database is saved pointing at 7.
                                    pos.GliederungskennzahlNr = cHelper.VarToInt(dtbil.Rows[0]["Nr"]);
                                }
                                break;
                            // GuV layouts resolve against GuV structure codes in the same way.
                            case cGliederungskennzahlGuV.GKZAuswertungTypGuV:

                                cGliederungskennzahlGuV ggu = new cGliederungskennzahlGuV(Connectionstring,Provider);
                                param = new ListDictionary();
                                param.Add("GKZNr", pos.GKZNr);
                                param.Add("GKZ_Auswertung_Typ", cGliederungskennzahlGuV.GKZAuswertungTypGuV);
                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    param.Add("Mandant", Mandant);
                                }
                                using (DataTable dtguv = ggu.ErmittleTabellenWerte(param, new string[] { "Nr" }))
                                {
                                    if (dtguv.Rows.Count == 0)
                                    {
                                        // Same abort as in the Bilanz case when the code is not
                                        // found.
                                        throw new Exception("Der Aufbau kann nicht importiert werden da die Gliederungskennzahl " + pos.GKZNr.ToString() + " im aktuellen Mandanten nicht vorhanden ist");
                                    }

                                    // Local Nr of the GuV code for this position.
                                    pos.GliederungskennzahlNr = cHelper.VarToInt(dtguv.Rows[0]["Nr"]);
                                }

                                break;
                            // KER layouts resolve against KER structure codes.
                            case cGliederungskennzahlKER.GKZAuswertungTypKER:

                                cGliederungskennzahlKER gker = new cGliederungskennzahlKER(Connectionstring,Provider);
                                param = new ListDictionary();
                                param.Add("GKZNr", pos.GKZNr);
                                param.Add("GKZ_Auswertung_Typ", cGliederungskennzahlKER.GKZAuswertungTypKER);
                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    param.Add("Mandant", Mandant);
                                }
                                using (DataTable dtker = gker.ErmittleTabellenWerte(param, new string[] { "Nr" }))
                                {
                                    if (dtker.Rows.Count == 0)
                                    {
                                        throw new Exception("Der Aufbau kann nicht importiert werden da die Gliederungskennzahl " + pos.GKZNr.ToString() + " im aktuellen Mandanten nicht vorhanden ist");
                                    }

                                    // Local Nr of the KER code.
                                    pos.GliederungskennzahlNr = cHelper.VarToInt(dtker.Rows[0]["Nr"]);
                                }
                                break;
                            // Cost-hierarchy layouts resolve against cost-hierarchy codes.
                            case PribeRel.KoRe.cGliederungskennzahlKostenhierarchie.GKZAuswertungTypKostenhierarchie:

                                PribeRel.KoRe.cGliederungskennzahlKostenhierarchie gkzh = new KoRe.cGliederungskennzahlKostenhierarchie(Connectionstring, Provider);
                                param = new ListDictionary();
                                param.Add("GKZNr", pos.GKZNr);
                                param.Add("GKZ_Auswertung_Typ", PribeRel.KoRe.cGliederungskennzahlKostenhierarchie.GKZAuswertungTypKostenhierarchie);
                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    param.Add("Mandant", Mandant);
                                }
                                using (DataTable dtgkzh = gkzh.ErmittleTabellenWerte(param, new string[] { "Nr" }))
                                {
                                    if (dtgkzh.Rows.Count == 0)
                                    {
                                        throw new Exception("Der Aufbau kann nicht importiert werden da die Gliederungskennzahl " + pos.GKZNr.ToString() + " im aktuellen Mandanten nicht vorhanden ist");
                                    }

                                    // Local Nr of the cost-hierarchy code.
                                    pos.GliederungskennzahlNr = cHelper.VarToInt(dtgkzh.Rows[0]["Nr"]);
                                }
                                break;
                        }

                    }

                    // The positions resolved above are saved with the layout.
                    if (!vorhanden)
                    {
                        try
                        {
                            // New layout; a save error is logged and flagged, unlike the
                            // resolution errors above.
                            aufbau.SaveToDB(cnn);
                            sb.Append("Der Aufbau wurde erfolgreich neu angelegt");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Speichern des Aufbaus - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Update with the Nr found by name and type.
                            aufbau.Geladen = true;
                            aufbau.Nr = cHelper.VarToInt(nr);
                            aufbau.SaveToDB(cnn);
                            sb.Append("Der Aufbau wurde erfolgreich aktualisiert");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Aktualisieren des Aufbaus - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }

                    // End of block.
                    sb.Append(Environment.NewLine);
                }
            }

            // Layout log; it is only returned if no position failed to resolve.
            return sb.ToString();
        }

        /// <summary>
        /// Imports GuV structure codes matched by GKZNr and the GuV evaluation-type constant.
        /// </summary>
        private string gkzImportGuV(string json)
        {
            StringBuilder sb = new StringBuilder();

            using (cConnection cnn = new cConnection(Provider, Connectionstring))
            {
                cnn.Open();

                // Status while parsing.
                _worker.ReportProgress(0, "Lese Datei");
                // All codes deserialized at once.
                List<cGliederungskennzahlGuV> daten = JsonConvert.DeserializeObject<List<cGliederungskennzahlGuV>>(json);
                foreach (cGliederungskennzahlGuV gkz in daten)
                {
                    // Status per code name.
                    _worker.ReportProgress(0, "Erstelle "+gkz.Bezeichnung);

                    // Provider from this action; Mandant only for SQLServer.
                    gkz.Provider = Provider;
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        gkz.Mandant = Mandant;
                    }

                    sb.Append("Gliederungskennzahl: ");
                    sb.Append(gkz.Bezeichnung);
                    sb.Append(Environment.NewLine);

                    bool vorhanden = false;

                    int? nr = null;

                    //Gliederungskennzahl bereits vorhanden?
                    string sql = string.Empty;
                    if (Provider == cConnection.enProvider.Access)
                    {
                        // GKZNr together with the evaluation type is the key; Mandant is added on
                        // the non-Access query.
                        sql = "SELECT Nr FROM Gliederungskennzahlen WHERE GKZNr=@GKZNr AND GKZ_Auswertung_Typ=@AuswertungTyp";
                    }
                    else
                    {
                        sql = "SELECT Nr FROM Gliederungskennzahlen WHERE GKZNr=@GKZNr AND GKZ_Auswertung_Typ=@AuswertungTyp AND Mandant=@Mandant";
                    }

                    using (cCommand cmd = new cCommand(sql, cnn))
                    {
                        cmd.Parameters.Add(new cParameter("@GKZNr", gkz.GKZNr));
                        // Only GuV codes are compared, whatever type value the file holds.
                        cmd.Parameters.Add(new cParameter("@AuswertungTyp", cGliederungskennzahlGuV.GKZAuswertungTypGuV));

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        // A Nr above 0 marks the code as present.
                        nr = cHelper.VartoIntNull(cmd.ExecuteScalar());
                        if (cHelper.VarToInt(nr) > 0)
                        {
                            vorhanden = true;
                        }
                    }

                    // Duplicate without overwrite permission: error and skip.
                    if (!Ueberschreiben & vorhanden)
                    {
                        _fehleraufgetreten = true;
                        sb.Append("Fehler beim Importieren - bereits vorhanden");
                        sb.Append(Environment.NewLine);
                        continue;
                    }


                    //Gliederungskennzahl anlegen
                    gkz.Nr = 0;
                    // New-record state.
                    gkz.Geladen = false;
                    // Audit stamp.
                    gkz.Geaendert_von = SystembenutzerBezeichnung;
                    gkz.Geaendert_am = cHelper.NowOLEDBCompliant();

                    if (!vorhanden)
                    {
                        try
                        {
                            // New GuV code; errors are logged and flagged.
                            gkz.SaveToDB(cnn);
                            sb.Append("Die GuV Gliederungskennzahl wurde erfolgreich neu angelegt");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Speichern der GuV Gliederungskennzahl - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Update with the found Nr.
                            gkz.Geladen = true;
                            gkz.Nr = cHelper.VarToInt(nr);
                            gkz.SaveToDB(cnn);
                            sb.Append("Die GuV Gliederungskennzahl wurde erfolgreich aktualisiert");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Aktualisieren der GuV Gliederungskennzahl - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }

                    // End of block.
                    sb.Append(Environment.NewLine);
                }
            }

            // GuV code log.
            return sb.ToString();
        }

        /// <summary>
        /// Imports Bilanz structure codes matched by GKZNr and the Bilanz evaluation-type constant.
        /// </summary>
        private string gkzImportBilanz(string json)
        {
            StringBuilder sb = new StringBuilder();

            using (cConnection cnn = new cConnection(Provider, Connectionstring))
            {
                cnn.Open();

                // Status while parsing.
                _worker.ReportProgress(0, "Lese Datei");
                // Whole-list deserialization.
                List<cGliederungskennzahlBilanz> daten = JsonConvert.DeserializeObject<List<cGliederungskennzahlBilanz>>(json);
                foreach (cGliederungskennzahlBilanz gkz in daten)
                {
                    // Status per code name.
                    _worker.ReportProgress(0, "Erstelle " + gkz.Bezeichnung);

                    // Provider from this action; Mandant only for SQLServer.
                    gkz.Provider = Provider;
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        gkz.Mandant = Mandant;
                    }

                    sb.Append("Gliederungskennzahl: ");
                    sb.Append(gkz.Bezeichnung);
                    sb.Append(Environment.NewLine);

                    bool vorhanden = false;

                    int? nr = null;

                    //Gliederungskennzahl bereits vorhanden?
                    string sql = string.Empty;
                    if (Provider == cConnection.enProvider.Access)
                    {
                        // GKZNr plus evaluation type is the key; Mandant is added on the
                        // non-Access query.
                        sql = "SELECT Nr FROM Gliederungskennzahlen WHERE GKZNr=@GKZNr AND GKZ_Auswertung_Typ=@AuswertungTyp";
                    }
                    else
                    {
                        sql = "SELECT Nr FROM Gliederungskennzahlen WHERE GKZNr=@GKZNr AND GKZ_Auswertung_Typ=@AuswertungTyp AND Mandant=@Mandant";
                    }

                    using (cCommand cmd = new cCommand(sql, cnn))
                    {
                        cmd.Parameters.Add(new cParameter("@GKZNr", gkz.GKZNr));
                        // Restricts the match to Bilanz codes.
                        cmd.Parameters.Add(new cParameter("@AuswertungTyp", cGliederungskennzahlBilanz.GKZAuswertungTypBilanz));

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        // A Nr above 0 means the code exists.
                        nr = cHelper.VartoIntNull(cmd.ExecuteScalar());
                        if (cHelper.VarToInt(nr) > 0)
                        {
                            vorhanden = true;
                        }
                    }

                    // Duplicate without overwrite permission: error and skip.
                    if (!Ueberschreiben & vorhanden)
                    {
                        _fehleraufgetreten = true;
                        sb.Append("Fehler beim Importieren - bereits vorhanden");
                        sb.Append(Environment.NewLine);
                        continue;
                    }


                    //Gliederungskennzahl anlegen
                    gkz.Nr = 0;
                    // New-record state.
                    gkz.Geladen = false;
                    // Audit stamp.
                    gkz.Geaendert_von = SystembenutzerBezeichnung;
                    gkz.Geaendert_am = cHelper.NowOLEDBCompliant();

                    if (!vorhanden)
                    {
                        try
                        {
                            // New Bilanz code; failures are logged and flagged.
                            gkz.SaveToDB(cnn);
                            sb.Append("Die Bilanz Gliederungskennzahl wurde erfolgreich neu angelegt");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Speichern der Bilanz Gliederungskennzahl - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Update with the found Nr.
                            gkz.Geladen = true;
                            gkz.Nr = cHelper.VarToInt(nr);
                            gkz.SaveToDB(cnn);
                            sb.Append("Die Bilanz Gliederungskennzahl wurde erfolgreich aktualisiert");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Aktualisieren der Bilanz Gliederungskennzahl - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }

                    // End of block.
                    sb.Append(Environment.NewLine);
                }
            }

            // Bilanz code log.
            return sb.ToString();
        }

        /// <summary>
        /// Imports KER structure codes matched by GKZNr and the KER evaluation-type constant.
        /// </summary>
        private string gkzImportKER(string json)
        {
            StringBuilder sb = new StringBuilder();

            using (cConnection cnn = new cConnection(Provider, Connectionstring))
            {
                cnn.Open();

                // Status while parsing.
                _worker.ReportProgress(0, "Lese Datei");
                // Whole-list deserialization.
                List<cGliederungskennzahlKER> daten = JsonConvert.DeserializeObject<List<cGliederungskennzahlKER>>(json);
                foreach (cGliederungskennzahlKER gkz in daten)
                {
                    // Status per code name.
                    _worker.ReportProgress(0, "Erstelle " + gkz.Bezeichnung);

                    // Provider from this action; Mandant only for SQLServer.
                    gkz.Provider = Provider;
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        gkz.Mandant = Mandant;
                    }

                    sb.Append("Gliederungskennzahl: ");
                    sb.Append(gkz.Bezeichnung);
                    sb.Append(Environment.NewLine);

                    bool vorhanden = false;

                    int? nr = null;

                    //Gliederungskennzahl bereits vorhanden?
                    string sql = string.Empty;
                    if (Provider == cConnection.enProvider.Access)
                    {
                        // GKZNr plus evaluation type is the key; Mandant is added on the
                        // non-Access query.
                        sql = "SELECT Nr FROM Gliederungskennzahlen WHERE GKZNr=@GKZNr AND GKZ_Auswertung_Typ=@AuswertungTyp";
                    }
                    else
                    {
                        sql = "SELECT Nr FROM Gliederungskennzahlen WHERE GKZNr=@GKZNr AND GKZ_Auswertung_Typ=@AuswertungTyp AND Mandant=@Mandant";
                    }

                    using (cCommand cmd = new cCommand(sql, cnn))
                    {
                        cmd.Parameters.Add(new cParameter("@GKZNr", gkz.GKZNr));
                        // Restricts the match to KER codes.
                        cmd.Parameters.Add(new cParameter("@AuswertungTyp", cGliederungskennzahlKER.GKZAuswertungTypKER));

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        // A Nr above 0 means the code exists.
                        nr = cHelper.VartoIntNull(cmd.ExecuteScalar());
                        if (cHelper.VarToInt(nr) > 0)
                        {
                            vorhanden = true;
                        }
                    }

                    // Duplicate without overwrite permission: error and skip.
                    if (!Ueberschreiben & vorhanden)
                    {
                        _fehleraufgetreten = true;
                        sb.Append("Fehler beim Importieren - bereits vorhanden");
                        sb.Append(Environment.NewLine);
                        continue;
                    }


                    //Gliederungskennzahl anlegen
                    gkz.Nr = 0;
                    // New-record state.
                    gkz.Geladen = false;
                    // Audit stamp.
                    gkz.Geaendert_von =SystembenutzerBezeichnung;
                    gkz.Geaendert_am = cHelper.NowOLEDBCompliant();

                    if (!vorhanden)
                    {
                        try
                        {
                            // New KER code; failures are logged and flagged.
                            gkz.SaveToDB(cnn);
                            sb.Append("Die KER Gliederungskennzahl wurde erfolgreich neu angelegt");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Speichern der KER Gliederungskennzahl - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Update with the found Nr.
                            gkz.Geladen = true;
                            gkz.Nr = cHelper.VarToInt(nr);
                            gkz.SaveToDB(cnn);
                            sb.Append("Die KER Gliederungskennzahl wurde erfolgreich aktualisiert");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Aktualisieren der KER Gliederungskennzahl - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }

                    // End of block.
                    sb.Append(Environment.NewLine);
                }
            }

            // KER code log.
            return sb.ToString();
        }

        /// <summary>
        /// Imports VAT rates matched by Bezeichnung. Three optional account references are resolved
        /// by account number, and a missing account only drops that reference; the rate is still
        /// saved.
        /// </summary>
        private string ustImport(string json)
        {
            StringBuilder sb = new StringBuilder();

            using (cConnection cnn = new cConnection(Provider, Connectionstring))
            {
                cnn.Open();

                // Status while parsing.
                _worker.ReportProgress(0, "Lese Datei");
                // Whole-list deserialization.
                List<cUSt> daten = JsonConvert.DeserializeObject<List<cUSt>>(json);
                foreach (cUSt ust in daten)
                {
                    // Status per VAT rate.
                    _worker.ReportProgress(0, "Erstelle " + ust.Bezeichnung);

                    // Provider from this action; Mandant only for SQLServer.
                    ust.Provider = Provider;
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        ust.Mandant = Mandant;
                    }

                    sb.Append("USt-Satz: ");
                    sb.Append(ust.Bezeichnung);
                    sb.Append(Environment.NewLine);

                    bool vorhanden = false;

                    int? nr = null;

                    //USt-Satz bereits vorhanden?
                    string sql = string.Empty;
                    if (Provider == cConnection.enProvider.Access)
                    {
                        // Name-only key; Mandant is added on the non-Access query.
                        sql = "SELECT Nr FROM USt WHERE Bezeichnung=@Bezeichnung";
                    }
                    else
                    {
                        sql = "SELECT Nr FROM USt WHERE Bezeichnung=@Bezeichnung AND Mandant=@Mandant";
                    }

                    using (cCommand cmd = new cCommand(sql, cnn))
                    {
                        // The name is bound as the key.
                        cmd.Parameters.Add(new cParameter("@Bezeichnung", ust.Bezeichnung));

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        // A Nr above 0 marks the rate as present.
                        nr = cHelper.VartoIntNull(cmd.ExecuteScalar());
                        if (cHelper.VarToInt(nr) > 0)
                        {
                            vorhanden = true;
                        }
                    }

                    // Duplicate without overwrite permission: error and skip, before any account
                    // lookup runs.
                    if (!Ueberschreiben & vorhanden)
                    {
                        _fehleraufgetreten = true;
                        sb.Append("Fehler beim Importieren - bereits vorhanden");
                        sb.Append(Environment.NewLine);
                        continue;
                    }

                    //Konten suchen
                    if (!string.IsNullOrEmpty(ust.GewaehrteSkontiKontonummer))
                    {
                        if (Provider == cConnection.enProvider.Access)
                        {
                            // Account for granted discounts, looked up by number in Konten.
                            sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer";
                        }
                        else
                        {
                            sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant";
                        }

                        using (cCommand cmd = new cCommand(sql, cnn))
                        {
                            cmd.Parameters.Add(new cParameter("@Kontonummer", ust.GewaehrteSkontiKontonummer));

                            if (Provider == cConnection.enProvider.SQLServer)
                            {
                                cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                            }

                            // A result of 0 means not found. The note goes into the log, the
                            // reference and its number are cleared, and _hinweiseaufgetreten is
                            // not set here.
                            ust.GewaehrteSkonti = cHelper.VarToInt(cmd.ExecuteScalar());
                            if(ust.GewaehrteSkonti == 0)
                            {
                                sb.Append("Hinweis - das Konto für gewährte Skonti "+ust.GewaehrteSkontiKontonummer+ " konnte nicht gefunden werden!");
                                sb.Append(Environment.NewLine);
                                ust.GewaehrteSkonti = null;
                                ust.GewaehrteSkontiKontonummer = string.Empty;
                            }
                        }
                    }

                    //Konten suchen
                    if (!string.IsNullOrEmpty(ust.ErhalteneSkontiKontonummer))
                    {
                        if (Provider == cConnection.enProvider.Access)
                        {
                            sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer";
                        }
                        else
                        {
                            sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant";
                        }

                        using (cCommand cmd = new cCommand(sql, cnn))
                        {
                            // The received-discount account number from the file is the lookup
                            // key.
                            cmd.Parameters.Add(new cParameter("@Kontonummer", ust.ErhalteneSkontiKontonummer));

                            if (Provider == cConnection.enProvider.SQLServer)
                            {
                                cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                            }

                            // Not found is handled the same way: the note is logged and the id and
                            // number are cleared, without setting a flag.
                            ust.ErhalteneSkonti = cHelper.VarToInt(cmd.ExecuteScalar());
                            if (ust.ErhalteneSkonti == 0)
                            {
                                sb.Append("Hinweis - das Konto für erhaltene Skonti " + ust.ErhalteneSkontiKontonummer + " konnte nicht gefunden werden!");
                                sb.Append(Environment.NewLine);
                                ust.ErhalteneSkonti = null;
                                ust.ErhalteneSkontiKontonummer = string.Empty;
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(ust.EVBKontonummer))
                    {
                        // EVB account lookup, only when a number is present in the file.
                        if (Provider == cConnection.enProvider.Access)
                        {
                            sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer";
                        }
                        else
                        {
                            sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant";
                        }

                        using (cCommand cmd = new cCommand(sql, cnn))
                        {
                            cmd.Parameters.Add(new cParameter("@Kontonummer", ust.EVBKontonummer));

                            if (Provider == cConnection.enProvider.SQLServer)
                            {
                                cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                            }

                            // Missing EVB account: the note is logged and both EVB fields are
                            // cleared; the rate is saved anyway.
                            ust.EVB = cHelper.VarToInt(cmd.ExecuteScalar());
                            if (ust.EVB == 0)
                            {
                                sb.Append("Hinweis - das EVB Konto " + ust.EVBKontonummer + " konnte nicht gefunden werden!");
                                sb.Append(Environment.NewLine);
                                ust.EVB = null;
                                ust.EVBKontonummer = string.Empty;
                            }
                        }
                    }


                    //Ust anlegen
                    ust.Nr = 0;
                    // New-record state.
                    ust.Geladen = false;
                    // Audit stamp.
                    ust.Geaendert_von = SystembenutzerBezeichnung;
                    ust.Geaendert_am = cHelper.NowOLEDBCompliant();

                    if (!vorhanden)
                    {
                        try
                        {
                            // New VAT rate, with any cleared references left empty.
                            ust.SaveToDB(cnn);
                            sb.Append("Der Ust-Satz wurde erfolgreich neu angelegt");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Speichern des USt-Satz - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Update with the found Nr.
                            ust.Geladen = true;
                            ust.Nr = cHelper.VarToInt(nr);
                            ust.SaveToDB(cnn);
                            sb.Append("Der USt-Satz wurde erfolgreich aktualisiert");
                        }
                        catch (Exception ex)
                        {
                            sb.Append("Fehler beim Aktualisieren des USt-Satz - " + ex.Message);
                            _fehleraufgetreten = true;
                        }
                    }

                    // End of block.
                    sb.Append(Environment.NewLine);
                }
            }

            // VAT rate log, including its notes.
            return sb.ToString();
        }

        /// <summary>
        /// Detects the legacy text format by one of two fixed bracketed header lines at the very
        /// start of the content. Anything else is treated as JSON by the caller.
        /// </summary>
        private bool meldetraDateiaufbauAlt(string filecontent)
        {
            // The first header is checked first; either match returns true.
            if (filecontent.StartsWith("[MANAGER-SOFTWARE-FiBu-Kreditorenkonten-Version-004]"))
            {
                return true;
            }

            if (filecontent.StartsWith("[MANAGER-SOFTWARE-FiBu-Debitorenkonten-Version-004]"))
            {
                return true;
            }

            // No header matched, so the content goes to the JSON path.
            return false;
        }

        /// <summary>
        /// Creditor import. Legacy-format content goes to cMELDETRAEigenimportFormatAltAktion.
        /// Otherwise JSON creditors are imported, matched by Kontonummer in Konten.
        /// </summary>
        private string kreditorImport(string json)
        {
            StringBuilder sb = new StringBuilder();

            //Handelt es sich um das alte Meldetra Format
            if (meldetraDateiaufbauAlt(json) == true)
            {
                // The helper receives the same settings as this action. Its progress is routed
                // into this worker through meldetraAlt_EigenImportProgress.
                cMELDETRAEigenimportFormatAltAktion altimport = new cMELDETRAEigenimportFormatAltAktion();
                altimport.Connectionstring = Connectionstring;
                altimport.Provider = Provider;
                altimport.Mandant = Mandant;
                altimport.Wirtschaftsjahr = Wirtschaftsjahr;
                altimport.EigenImportProgress += new cMELDETRAEigenimportFormatAltAktion.EigenImportProgressDelegate(meldetraAlt_EigenImportProgress);
                altimport.Ueberschreiben = Ueberschreiben;
                altimport.SystembenutzerBezeichnung = SystembenutzerBezeichnung;
                // The helper gets the file name rather than the text already read. ref lets it set
                // _fehleraufgetreten directly, while _hinweiseaufgetreten is not passed.
                return altimport.EigenimportKreditoren(_dateiname,ref _fehleraufgetreten);
            }
            else
            {
                // JSON path: one connection for all creditors.
                using (cConnection cnn = new cConnection(Provider, Connectionstring))
                {
                    cnn.Open();

                    // Status while parsing.
                    _worker.ReportProgress(0, "Lese Datei");
                    // All creditors deserialized at once.
                    List<cKreditor> daten = JsonConvert.DeserializeObject<List<cKreditor>>(json);

                    foreach (cKreditor kred in daten    )
                    {
                        // Status shows the account number, which is also the key.
                        _worker.ReportProgress(0, "Erstelle "+kred.Kontonummer);

                        // Provider from this action; Mandant only for SQLServer.
                        kred.Provider = Provider;
                        if (Provider== cConnection.enProvider.SQLServer)
                        {
                            kred.Mandant =Mandant;
                        }

                        sb.Append("Kreditor: ");
                        sb.Append(kred.Kontonummer);
                        sb.Append(Environment.NewLine);

                        bool vorhanden = false;

                        int? nr = null;

                        //Kreditor bereits vorhanden?
                        string sql = string.Empty;
                        if(Provider== cConnection.enProvider.Access)
                        {
                            // Creditors are stored as accounts, so the duplicate check looks in
                            // Konten by account number.
                            sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer";
                        }
                        else
                        {
                            sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant";
                        }    

                        using (cCommand cmd = new cCommand(sql,cnn))
                        {
                            // The creditor's account number is the key.
                            cmd.Parameters.Add(new cParameter("@Kontonummer",kred.Kontonummer));

                            if (Provider == cConnection.enProvider.SQLServer)
                            {
                                cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                            }

                            // A Nr above 0 marks the creditor as present.
                            nr = cHelper.VartoIntNull(cmd.ExecuteScalar());
                            if(cHelper.VarToInt(nr) > 0)
                            {
                                vorhanden = true;
                            }
                        }

                        // Duplicate without overwrite permission: error and skip, before any
                        // reference lookup.
                        if (!Ueberschreiben & vorhanden)
                        {
                            _fehleraufgetreten = true;
                            sb.Append("Fehler beim Importieren - bereits vorhanden");
                            sb.Append(Environment.NewLine);
                            continue;
                        }

                        //Sammelkonto suchen
                        if (!string.IsNullOrEmpty(kred.Sammelkonto))
                        {
                            // Collective account, looked up by number, only when one is named in
                            // the file.
                            if (Provider == cConnection.enProvider.Access)
                            {
                                sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer";
                            }
                            else
                            {
                                sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant";
                            }

                            using (cCommand cmd = new cCommand(sql, cnn))
                            {
                                cmd.Parameters.Add(new cParameter("@Kontonummer", kred.Sammelkonto));

                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                                }

                                // DBKontoNr receives the collective account's Nr. A result of 0
                                // means not found, and the creditor is skipped as an error.
                                kred.DBKontoNr = cHelper.VarToInt(cmd.ExecuteScalar());
                                if (kred.DBKontoNr == 0)
                                {
                                    _fehleraufgetreten = true;
                                    sb.Append("Fehler beim Importieren - Das Sammelkonto "+kred.Sammelkonto+" ist nicht vorhanden");
                                    sb.Append(Environment.NewLine);
                                    continue;
                                }
                            }
                        }

                        //Waehrung
                        if (!string.IsNullOrEmpty(kred.WaehrungISOCode))
                        {
                            if (Provider == cConnection.enProvider.Access)
                            {
                                // Currency by ISO code, within the Mandant for SQLServer.
                                sql = "SELECT Nr FROM Waehrungen WHERE ISOCode=@ISOCode";
                            }
                            else
                            {
                                sql = "SELECT Nr FROM Waehrungen WHERE ISOCode=@ISOCode AND Mandant=@Mandant";
                            }

                            using (cCommand cmd = new cCommand(sql, cnn))
                            {
                                cmd.Parameters.Add(new cParameter("@ISOCode", kred.WaehrungISOCode));

                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                                }

                                // The currency Nr is a nullable short here. The not-found test is
                                // 0 after VarToShort, and it skips the creditor as an error.
                                kred.Waehrungennr = cHelper.VarToShortNull(cmd.ExecuteScalar());
                                if (cHelper.VarToShort(kred.Waehrungennr) == 0)
                                {
                                    _fehleraufgetreten = true;
                                    sb.Append("Fehler beim Importieren - Die Währung "+kred.WaehrungISOCode+" ist nicht vorhanden");
                                    sb.Append(Environment.NewLine);
                                    continue;
                                }
                            }
                        }


                        //Bankkonto suchen
                        if (!string.IsNullOrEmpty(kred.BIC))
                        {
                            if (Provider == cConnection.enProvider.Access)
                            {
                                // Bank by BIC, only when the file holds one.
                                sql = "SELECT Nr FROM Banken WHERE Bic=@Bic";
                            }
                            else
                            {
                                sql = "SELECT Nr FROM Banken WHERE Bic=@Bic AND Mandant=@Mandant";
                            }

                            using (cCommand cmd = new cCommand(sql, cnn))
                            {
                                cmd.Parameters.Add(new cParameter("@BIC", kred.BIC));

                                if (Provider ==cConnection.enProvider.SQLServer)
                                {
                                    cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                                }

                                // A missing bank is only a hint: the bank link and the BIC are
                                // cleared, the hint flag is set and the creditor is still saved.
                                kred.Banknr = cHelper.VartoIntNull(cmd.ExecuteScalar());
                                if (cHelper.VarToInt(kred.Banknr) == 0)
                                {
                                    _hinweiseaufgetreten = true;
                                    sb.Append("Hinweis - die Bank mit dem BIC "+kred.BIC+" konnte nicht gefunden werden!");
                                    sb.Append(Environment.NewLine);
                                    kred.Banknr = null;
                                    kred.BIC = string.Empty;
                                }
                            }
                        }

                        //Zahlungsziel suchen
                        if (!string.IsNullOrEmpty(kred.ZahlungszielBezeichnung))
                        {
                            if (Provider == cConnection.enProvider.Access)
                            {
                                // Payment term by name.
                                sql = "SELECT Nr FROM Zahlungsziele WHERE Bezeichnung=@Bezeichnung";
                            }
                            else
                            {
                                sql = "SELECT Nr FROM Zahlungsziele WHERE Bezeichnung=@Bezeichnung AND Mandant=@Mandant";
                            }

                            using (cCommand cmd = new cCommand(sql, cnn))
                            {
                                cmd.Parameters.Add(new cParameter("@Bezeichnung", kred.ZahlungszielBezeichnung));

                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                                }

                                // A missing payment term is also a hint. Only Zahlungszielnr is
                                // cleared, and ZahlungszielBezeichnung keeps the file's value.
                                kred.Zahlungszielnr = cHelper.VartoIntNull(cmd.ExecuteScalar());
                                if (cHelper.VarToInt(kred.Zahlungszielnr) == 0)
                                {
                                    _hinweiseaufgetreten = true;
                                    sb.Append("Hinweis - das Zahlungsziel mit der Bezeichnung "+kred.ZahlungszielBezeichnung+ " konnte nicht gefunden werden!");
                                    sb.Append(Environment.NewLine);
                                    kred.Zahlungszielnr = null;
                                }
                            }
                        }

                        //Kreditor anlegen
                        kred.Nr = 0;
                        // New-record state.
                        kred.Geladen = false;
                        // Audit stamp.
                        kred.Geaendert_von =SystembenutzerBezeichnung;
                        kred.Geaendert_am = cHelper.NowOLEDBCompliant();

                        if (!vorhanden)
                        {
                            try
                            {
                                // New creditor; save failures are logged and flagged.
                                kred.SaveToDB(cnn);
                                sb.Append("Der Kreditor wurde erfolgreich neu angelegt");
                            }
                            catch (Exception ex)
                            {
                                sb.Append("Fehler beim Speichern des Kreditors - " + ex.Message);
                                _fehleraufgetreten = true;
                            }
                        }
                        else
                        {
                            try
                            {
                                // Update with the Nr found by account number.
                                kred.Geladen = true;
                                kred.Nr = cHelper.VarToInt(nr);
                                kred.SaveToDB(cnn);
                                sb.Append("Der Keditor wurde erfolgreich aktualisiert");
                            }
                            catch (Exception ex)
                            {
                                sb.Append("Fehler beim Aktualisieren des Kreditors - " + ex.Message);
                                _fehleraufgetreten = true;
                            }
                        }

                        // End of block.
                        sb.Append(Environment.NewLine);
                    }
                }

                // JSON-path creditor log; the legacy path returns the helper's log instead.
                return sb.ToString();
            }
        }

        /// <summary>
        /// Forwards the legacy importer's status text into the current worker, so it reaches
        /// EigenImportProgress like the texts of the JSON importers.
        /// </summary>
        private void meldetraAlt_EigenImportProgress(string progresstext)
        {
            // Runs on the worker thread during the helper's import, while _worker is the active
            // worker.
            _worker.ReportProgress(0, progresstext);
        }

        /// <summary>
        /// Debtor import, built like kreditorImport: legacy content goes to the helper, and JSON
        /// debtors are matched by Kontonummer in Konten. The same lookups split into errors
        /// (collective account, currency) and hints (bank, payment term).
        /// </summary>
        private string debitorImport(string json)
        {
            if (meldetraDateiaufbauAlt(json) == true)
            {
                // Same configuration of the legacy helper as for creditors, including forwarding
                // of its progress.
                cMELDETRAEigenimportFormatAltAktion altimport = new cMELDETRAEigenimportFormatAltAktion();
                altimport.Connectionstring = Connectionstring;
                altimport.Mandant = Mandant;
                altimport.Wirtschaftsjahr = Wirtschaftsjahr;
                altimport.Provider = Provider;
                altimport.Ueberschreiben = Ueberschreiben;
                altimport.EigenImportProgress += new cMELDETRAEigenimportFormatAltAktion.EigenImportProgressDelegate(meldetraAlt_EigenImportProgress);
                altimport.SystembenutzerBezeichnung = SystembenutzerBezeichnung;
                // The helper reads the file itself and may set the error flag through ref. Its
                // return value becomes the log.
                return altimport.EigenimportDebitoren(_dateiname, ref _fehleraufgetreten);
            }
            else
            {
                StringBuilder sb = new StringBuilder();

                // JSON path: one connection for all debtors.
                using (cConnection cnn = new cConnection(Provider, Connectionstring))
                {
                    cnn.Open();

                    // Status while parsing.
                    _worker.ReportProgress(0, "Lese Datei");
                    // All debtors deserialized at once.
                    List<cDebitor> daten = JsonConvert.DeserializeObject<List<cDebitor>>(json);
                    foreach (cDebitor deb in daten)
                    {
                        // Status shows the account number.
                        _worker.ReportProgress(0,"Erstelle "+deb.Kontonummer);

                        // Provider from this action; Mandant only for SQLServer.
                        deb.Provider = Provider;
                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            deb.Mandant = Mandant;
                        }

                        sb.Append("Debitor: ");
                        sb.Append(deb.Kontonummer);
                        sb.Append(Environment.NewLine);

                        bool vorhanden = false;

                        int? nr = null;

                        //Debitor bereits vorhanden?
                        string sql = string.Empty;
                        if (Provider == cConnection.enProvider.Access)
                        {
                            // Duplicate check in Konten by account number.
                            sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer";
                        }
                        else
                        {
                            sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant";
                        }

                        using (cCommand cmd = new cCommand(sql, cnn))
                        {
                            // The debtor's account number is the key.
                            cmd.Parameters.Add(new cParameter("@Kontonummer", deb.Kontonummer));

                            if (Provider == cConnection.enProvider.SQLServer)
                            {
                                cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                            }

                            // A Nr above 0 marks the debtor as present.
                            nr = cHelper.VartoIntNull(cmd.ExecuteScalar());
                            if (cHelper.VarToInt(nr) > 0)
                            {
                                vorhanden = true;
                            }
                        }

                        // Duplicate without overwrite permission: error and skip.
                        if (!Ueberschreiben & vorhanden)
                        {
                            _fehleraufgetreten = true;
                            sb.Append("Fehler beim Importieren - bereits vorhanden");
                            sb.Append(Environment.NewLine);
                            continue;
                        }

                        //Sammelkonto suchen
                        if (!string.IsNullOrEmpty(deb.Sammelkonto))
                        {
                            if (Provider == cConnection.enProvider.Access)
                            {
                                // Collective account lookup, only when one is named.
                                sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer";
                            }
                            else
                            {
                                sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant";
                            }

                            using (cCommand cmd = new cCommand(sql, cnn))
                            {
                                cmd.Parameters.Add(new cParameter("@Kontonummer", deb.Sammelkonto));

                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                                }

                                // A result of 0 means the collective account is missing, and the
                                // debtor is skipped as an error.
                                deb.DBKontoNr = cHelper.VarToInt(cmd.ExecuteScalar());
                                if (deb.DBKontoNr == 0)
                                {
                                    _fehleraufgetreten = true;
                                    sb.Append("Fehler beim Importieren - Das Sammelkonto " + deb.Sammelkonto + " ist nicht vorhanden");
                                    sb.Append(Environment.NewLine);
                                    continue;
                                }
                            }
                        }

                        //Waehrung
                        if (!string.IsNullOrEmpty(deb.WaehrungISOCode))
                        {
                            if (Provider == cConnection.enProvider.Access)
                            {
                                // Currency lookup by ISO code.
                                sql = "SELECT Nr FROM Waehrungen WHERE ISOCode=@ISOCode";
                            }
                            else
                            {
                                sql = "SELECT Nr FROM Waehrungen WHERE ISOCode=@ISOCode AND Mandant=@Mandant";
                            }

                            using (cCommand cmd = new cCommand(sql, cnn))
                            {
                                cmd.Parameters.Add(new cParameter("@ISOCode", deb.WaehrungISOCode));

                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                                }

                                // Nullable short currency Nr. A result of 0 after VarToShort skips
                                // the debtor as an error.
                                deb.Waehrungennr = cHelper.VarToShortNull(cmd.ExecuteScalar());
                                if (cHelper.VarToShort(deb.Waehrungennr) == 0)
                                {
                                    _fehleraufgetreten = true;
                                    sb.Append("Fehler beim Importieren - Die Währung " + deb.WaehrungISOCode + " ist nicht vorhanden");
                                    sb.Append(Environment.NewLine);
                                    continue;
                                }
                            }
                        }


                        //Bankkonto suchen
                        if (!string.IsNullOrEmpty(deb.BIC))
                        {
                            if (Provider == cConnection.enProvider.Access)
                            {
                                // Bank lookup by BIC, only when one is given.
                                sql = "SELECT Nr FROM Banken WHERE Bic=@Bic";
                            }
                            else
                            {
                                sql = "SELECT Nr FROM Banken WHERE Bic=@Bic AND Mandant=@Mandant";
                            }

                            using (cCommand cmd = new cCommand(sql, cnn))
                            {
                                cmd.Parameters.Add(new cParameter("@BIC", deb.BIC));

                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                                }

                                // A missing bank is a hint: the link and the BIC are cleared and
                                // the debtor is still saved.
                                deb.Banknr = cHelper.VartoIntNull(cmd.ExecuteScalar());
                                if (cHelper.VarToInt(deb.Banknr) == 0)
                                {
                                    _hinweiseaufgetreten = true;
                                    sb.Append("Hinweis - die Bank mit dem BIC " + deb.BIC + " konnte nicht gefunden werden!");
                                    sb.Append(Environment.NewLine);
                                    deb.Banknr = null;
                                    deb.BIC = string.Empty;
                                }
                            }
                        }

                        //Zahlungsziel suchen
                        if (!string.IsNullOrEmpty(deb.ZahlungszielBezeichnung))
                        {
                            if (Provider == cConnection.enProvider.Access)
                            {
                                // Payment-term lookup by name.
                                sql = "SELECT Nr FROM Zahlungsziele WHERE Bezeichnung=@Bezeichnung";
                            }
                            else
                            {
                                sql = "SELECT Nr FROM Zahlungsziele WHERE Bezeichnung=@Bezeichnung AND Mandant=@Mandant";
                            }

                            using (cCommand cmd = new cCommand(sql, cnn))
                            {
                                cmd.Parameters.Add(new cParameter("@Bezeichnung", deb.ZahlungszielBezeichnung));

                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                                }

                                // A missing payment term is a hint; only the Nr is cleared.
                                deb.Zahlungszielnr = cHelper.VartoIntNull(cmd.ExecuteScalar());
                                if (cHelper.VarToInt(deb.Zahlungszielnr) == 0)
                                {
                                    _hinweiseaufgetreten = true;
                                    sb.Append("Hinweis - das Zahlungsziel mit der Bezeichnung " + deb.ZahlungszielBezeichnung + " konnte nicht gefunden werden!");
                                    sb.Append(Environment.NewLine);
                                    deb.Zahlungszielnr = null;
                                }
                            }
                        }

                        //Debitor anlegen
                        deb.Nr = 0;
                        // New-record state.
                        deb.Geladen = false;
                        // Audit stamp.
                        deb.Geaendert_von = SystembenutzerBezeichnung;
                        deb.Geaendert_am = cHelper.NowOLEDBCompliant();

                        if (!vorhanden)
                        {
                            try
                            {
                                // New debtor; failures are logged and flagged.
                                deb.SaveToDB(cnn);
                                sb.Append("Der Debitor wurde erfolgreich neu angelegt");
                            }
                            catch (Exception ex)
                            {
                                sb.Append("Fehler beim Speichern des Debitors - " + ex.Message);
                                _fehleraufgetreten = true;
                            }
                        }
                        else
                        {
                            try
                            {
                                // Update with the found Nr.
                                deb.Geladen = true;
                                deb.Nr = cHelper.VarToInt(nr);
                                deb.SaveToDB(cnn);
                                sb.Append("Der Debitor wurde erfolgreich aktualisiert");
                            }
                            catch (Exception ex)
                            {
                                sb.Append("Fehler beim Aktualisieren des Debitors - " + ex.Message);
                                _fehleraufgetreten = true;
                            }
                        }

                        // End of block.
                        sb.Append(Environment.NewLine);
                    }
                }

                // JSON-path debtor log.
                return sb.ToString();
            }
        }

        /// <summary>
        /// Imports ledger accounts matched by Kontonummer. The input-tax account, output-tax
        /// account, VAT definition and VAT country are resolved next, and any missing one skips the
        /// account as an error. Three structure codes follow and only give hints when missing, and
        /// the bank link and foreign-currency data are always dropped.
        /// </summary>
        private string sachkontenImport(string json)
        {
            StringBuilder sb = new StringBuilder();

                using (cConnection cnn = new cConnection(Provider, Connectionstring))
                {
                    // One connection for all accounts.
                    cnn.Open();

                    // This importer makes no ReportProgress calls, so only the final log shows its
                    // progress.
                    List<cSachkonto> daten = JsonConvert.DeserializeObject<List<cSachkonto>>(json);
                    foreach (cSachkonto konto in daten)
                    {
                        // Log header written before any check, so skipped accounts also appear
                        // with their number.
                        sb.Append("Konto: ");
                        sb.Append(konto.Kontonummer);
                        sb.Append(Environment.NewLine);

                        konto.Provider = Provider;
                        // For SQLServer, Mandant and Wirtschaftsjahr are both taken from this
                        // action. For Access, both keep their deserialized values.
                        if(Provider == cConnection.enProvider.SQLServer)
                        {
                            konto.Mandant = Mandant;
                            konto.Wirtschaftsjahr = Wirtschaftsjahr;
                        }

                        bool vorhanden = false;

                        int? nr = null;

                        //Konto bereits vorhanden?
                        String sql = string.Empty;
                        if(Provider== cConnection.enProvider.Access)
                        {
                            // Duplicate check in Konten by account number; Mandant is added on the
                            // non-Access query.
                            sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer";
                        }
                        else
                        {
                            sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant";
                        }
                        using (cCommand cmd = new cCommand(sql, cnn))
                        {
                            // The account number is the key.
                            cmd.Parameters.Add(new cParameter("@Kontonummer", konto.Kontonummer));

                            if (Provider == cConnection.enProvider.SQLServer)
                            {
                                cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                            }

                            // A Nr above 0 marks the account as present.
                            nr = cHelper.VartoIntNull(cmd.ExecuteScalar());
                            if(cHelper.VarToInt(nr) > 0)
                            {
                                vorhanden = true;
                            }
                        }

                        // Duplicate without overwrite permission: error and skip.
                        if(!Ueberschreiben & vorhanden)
                        {
                            _fehleraufgetreten = true;
                            sb.Append("Fehler beim Importieren - bereits vorhanden");
                            sb.Append(Environment.NewLine);
                            continue;
                        }

                        //Suche VSt-Verbuchungskonto aus
                        if (!string.IsNullOrEmpty(konto.VSt_verbuchen_auf_Konto_Kontonummer))
                        {
                            if (Provider == cConnection.enProvider.Access)
                            {
                                // Input-tax posting account, looked up by number when one is
                                // named.
                                sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer";
                            }
                            else
                            {
                                sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant";
                            }

                            using (cCommand cmd = new cCommand(sql, cnn))
                            {
                                cmd.Parameters.Add(new cParameter("@Kontonummer", konto.VSt_verbuchen_auf_Konto_Kontonummer));

                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                                }

                                // Nullable result. A value that converts to 0 means not found, and
                                // the account is skipped as an error.
                                konto.VSt_verbuchen_auf_Konto = cHelper.VartoIntNull(cmd.ExecuteScalar());
                                if (cHelper.VarToInt(konto.VSt_verbuchen_auf_Konto) == 0)
                                {
                                    sb.Append("Fehler beim Importieren - das Vorsteuerkonto ");
                                    sb.Append(konto.VSt_verbuchen_auf_Konto_Kontonummer);
                                    sb.Append(" ist nicht vorhanden");
                                    sb.Append(Environment.NewLine);
                                    _fehleraufgetreten = true;
                                    continue;
                                }
                            }
                        }

                        //Suche Ust-Verbuchungskonto aus
                        if (!string.IsNullOrEmpty(konto.USt_verbuchen_auf_Konto_Kontonummer))
                        {
                            if (Provider == cConnection.enProvider.Access)
                            {
                                // Output-tax posting account, looked up the same way.
                                sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer";
                            }
                            else
                            {
                                sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant";
                            }

                            using (cCommand cmd = new cCommand(sql, cnn))
                            {
                                cmd.Parameters.Add(new cParameter("@Kontonummer", konto.USt_verbuchen_auf_Konto_Kontonummer));

                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                                }

                                // Missing output-tax account: error and skip.
                                konto.USt_verbuchen_auf_Konto = cHelper.VartoIntNull(cmd.ExecuteScalar());
                                if (cHelper.VarToInt(konto.USt_verbuchen_auf_Konto) == 0)
                                {
                                    sb.Append("Fehler beim Importieren - das Umsatzsteuerkonto ");
                                    sb.Append(konto.USt_verbuchen_auf_Konto_Kontonummer);
                                    sb.Append(" ist nicht vorhanden");
                                    sb.Append(Environment.NewLine);
                                    _fehleraufgetreten = true;
                                    continue;
                                }
                            }
                        }

                        //USt suchen
                        if (!string.IsNullOrEmpty(konto.UStAnzeige))
                        {
                            if (Provider == cConnection.enProvider.Access)
                            {
                                // VAT definition matched on the USt table's Bezeichnung, using the
                                // text stored in UStAnzeige.
                                sql = "SELECT Nr FROM USt WHERE Bezeichnung=@Bezeichnung";
                            }
                            else
                            {
                                sql = "SELECT Nr FROM USt WHERE Bezeichnung=@Bezeichnung AND Mandant=@Mandant";
                            }

                            using (cCommand cmd = new cCommand(sql, cnn))
                            {
                                cmd.Parameters.Add(new cParameter("@Bezeichnung", konto.UStAnzeige));

                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                                }

                                // A result of 0 means no VAT definition with that name, and the
                                // account is skipped as an error.
                                konto.USt = cHelper.VarToInt(cmd.ExecuteScalar());
                                if (cHelper.VarToInt(konto.USt) == 0)
                                {
                                    sb.Append("Fehler beim Importieren - die Umsatzsteuerdefinition");
                                    sb.Append(konto.UStAnzeige);
                                    sb.Append(" ist nicht vorhanden");
                                    sb.Append(Environment.NewLine);
                                    _fehleraufgetreten = true;
                                    continue;
                                }
                            }
                        }

                        //Land suchen
                        if (!string.IsNullOrEmpty(konto.UStLandISOCode))
                        {
                            if (Provider == cConnection.enProvider.Access)
                            {
                                // VAT country matched by ISO code in Laender.
                                sql = "SELECT Nr FROM Laender WHERE ISOCode=@ISOCode";
                            }
                            else
                            {
                                sql = "SELECT Nr FROM Laender WHERE ISOCode=@ISOCode AND Mandant=@Mandant";
                            }

                            using (cCommand cmd = new cCommand(sql, cnn))
                            {
                                cmd.Parameters.Add(new cParameter("@ISOCode", konto.UStLandISOCode));

                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                                }

                                // Missing country: error and skip.
                                konto.Umsatzsteuerland = cHelper.VartoIntNull(cmd.ExecuteScalar());
                                if (cHelper.VarToInt(konto.Umsatzsteuerland) == 0)
                                {
                                    sb.Append("Fehler beim Importieren - das Umsatzsteuerland ");
                                    sb.Append(konto.UStLandISOCode);
                                    sb.Append(" ist nicht vorhanden");
                                    sb.Append(Environment.NewLine);
                                    _fehleraufgetreten = true;
                                    continue;
                                }
                            }
                        }

                        //Gliederungskennzahlen
                        if (!string.IsNullOrEmpty(konto.GKZSollBezeichnung))
                        {
                            //Sachkontoart
                            if (Provider == cConnection.enProvider.Access)
                            {
                                // Structure codes for accounts are matched by Bezeichnung, not by
                                // GKZNr as in the structure-code importers.
                                sql = "SELECT Nr FROM Gliederungskennzahlen WHERE Bezeichnung=@Bezeichnung AND GKZ_Auswertung_Typ=@AuswertungTyp";
                            }
                            else
                            {
                                sql = "SELECT Nr FROM Gliederungskennzahlen WHERE Bezeichnung=@Bezeichnung AND GKZ_Auswertung_Typ=@AuswertungTyp AND Mandant=@Mandant";
                            }

                            using (cCommand cmd = new cCommand(sql, cnn))
                            {
                                cmd.Parameters.Add(new cParameter("@Bezeichnung", cHelper.VarToString(konto.GKZSollBezeichnung)));

                                // Accounts of kind Ertrags_Aufwandskonto or Bestandskonto are
                                // matched against GuV codes, and all other kinds against Bilanz
                                // codes. The credit side below uses the same rule.
                                if (konto.Sachkontoart == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertrags_Aufwandskonto || konto.Sachkontoart == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto)
                                {
                                    cmd.Parameters.Add(new cParameter("@AuswertungTyp", cGliederungskennzahlGuV.GKZAuswertungTypGuV));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new cParameter("@AuswertungTyp", cGliederungskennzahlBilanz.GKZAuswertungTypBilanz));
                                }

                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                                }

                                // A missing debit-side code is a hint: the reference and its name
                                // are cleared and the hint flag is set.
                                konto.Gliederungskennzahl_Soll = cHelper.VarToInt(cmd.ExecuteScalar());
                                if (cHelper.VarToInt(konto.Gliederungskennzahl_Soll) == 0)
                                {
                                    sb.Append("Hinweis - die Soll Gliederungskennzahl ");
                                    sb.Append(konto.GKZSollBezeichnung);
                                    sb.Append(" ist nicht vorhanden");
                                    sb.Append(Environment.NewLine);
                                    konto.Gliederungskennzahl_Soll = null;
                                    konto.GKZSollBezeichnung = string.Empty;
                                    _hinweiseaufgetreten = true;
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(konto.GKZHabenBezeichnung))
                        {
                            if (Provider == cConnection.enProvider.Access)
                            {
                                // Credit-side code, again by name and with the same type rule.
                                sql = "SELECT Nr FROM Gliederungskennzahlen WHERE Bezeichnung=@Bezeichnung AND GKZ_Auswertung_Typ=@AuswertungTyp";
                            }
                            else
                            {
                                sql = "SELECT Nr FROM Gliederungskennzahlen WHERE Bezeichnung=@Bezeichnung AND GKZ_Auswertung_Typ=@AuswertungTyp AND Mandant=@Mandant";
                            }

                            using (cCommand cmd = new cCommand(sql, cnn))
                            {
                                cmd.Parameters.Add(new cParameter("@Bezeichnung", cHelper.VarToString(konto.GKZHabenBezeichnung)));

                                if (konto.Sachkontoart == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertrags_Aufwandskonto || konto.Sachkontoart == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto)
                                {
                                    cmd.Parameters.Add(new cParameter("@AuswertungTyp", cGliederungskennzahlGuV.GKZAuswertungTypGuV));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new cParameter("@AuswertungTyp", cGliederungskennzahlBilanz.GKZAuswertungTypBilanz));
                                }

                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                                }

                                // A missing credit-side code is a hint with the same clearing.
                                konto.Gliederungskennzahl_Haben = cHelper.VarToInt(cmd.ExecuteScalar());
                                if (cHelper.VarToInt(konto.Gliederungskennzahl_Haben) == 0)
                                {
                                    sb.Append("Hinweis - die Haben Gliederungskennzahl ");
                                    sb.Append(konto.GKZHabenBezeichnung);
                                    sb.Append(" ist nicht vorhanden");
                                    sb.Append(Environment.NewLine);
                                    konto.Gliederungskennzahl_Haben = null;
                                    konto.GKZHabenBezeichnung = string.Empty;
                                    _hinweiseaufgetreten = true;
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(konto.Gliederungskennzahl_KERBezeichnung))
                        {
                            if (Provider == cConnection.enProvider.Access)
                            {
                                // The KER code is always compared against the KER evaluation type,
                                // whatever the account kind.
                                sql = "SELECT Nr FROM Gliederungskennzahlen WHERE Bezeichnung=@Bezeichnung AND GKZ_Auswertung_Typ=@AuswertungTyp";
                            }
                            else
                            {
                                sql = "SELECT Nr FROM Gliederungskennzahlen WHERE Bezeichnung=@Bezeichnung AND GKZ_Auswertung_Typ=@AuswertungTyp AND Mandant=@Mandant";
                            }

                            using (cCommand cmd = new cCommand(sql, cnn))
                            {
                                cmd.Parameters.Add(new cParameter("@Bezeichnung", cHelper.VarToString(konto.Gliederungskennzahl_KERBezeichnung)));
                                cmd.Parameters.Add(new cParameter("@AuswertungTyp", cGliederungskennzahlKER.GKZAuswertungTypKER));


                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                                }

                                // A missing KER code is a hint: it is cleared and the hint flag is
                                // set.
                                konto.Gliederungskennzahl_KER = cHelper.VarToInt(cmd.ExecuteScalar());
                                if (cHelper.VarToInt(konto.Gliederungskennzahl_KER) == 0)
                                {
                                    sb.Append("Hinweis - die KER Gliederungskennzahl ");
                                    sb.Append(konto.Gliederungskennzahl_KERBezeichnung);
                                    sb.Append(" ist nicht vorhanden");
                                    sb.Append(Environment.NewLine);
                                    konto.Gliederungskennzahl_KER = null;
                                    konto.Gliederungskennzahl_KERBezeichnung = string.Empty;
                                    _hinweiseaufgetreten = true;
                                }
                            }
                        }

                        //goldene Bankverbindung suchen
                        if (cHelper.VarToInt(konto.Banknr) != 0)
                        {
                            //Goldene Bankverbindung ist nicht in der Datei enthalten
                            konto.Banknr = null;
                            // Any bank link from the file is dropped and noted in the log, without
                            // setting _hinweiseaufgetreten.
                            sb.Append("Hinweis - Ein Bankkontenverweis wurde nicht importiert");
                            sb.Append(Environment.NewLine);
                        }

                        //Fremdwährungsbankkonto
                        if (konto.Fremdwaehrung == true)
                        {
                            // A foreign-currency account loses that marker and its currency before
                            // saving, and a note is logged.
                            konto.Fremdwaehrung = false;
                            konto.Waehrungennr = null;
                            sb.Append("Hinweis - Für das Fremdwährungsbankkonto wurden keine Währungsinformationen importiert");
                            sb.Append(Environment.NewLine);
                        }


                        //Konto anlegen
                        konto.Nr = 0;
                        // The attached additional-fields record, when present, gets KontoNr 0
                        // together with the account's Nr 0.
                        if(konto.Konten_Zusatzfelder != null)
                        {
                            konto.Konten_Zusatzfelder.KontoNr = 0;
                        }

                        // New-record state; the update branch overrides it.
                        konto.Geladen = false;
                        // Audit stamp.
                        konto.Geaendert_von = SystembenutzerBezeichnung;
                        konto.Geaendert_am = cHelper.NowOLEDBCompliant();

                        if (!vorhanden)
                        {
                            try
                            {
                                // New account; failures are logged and flagged.
                                konto.SaveToDB(cnn);
                                sb.Append("Das Sachkonto wurde erfolgreich neu angelegt");
                            }
                            catch (Exception ex)
                            {
                                sb.Append("Fehler beim Speichern des Sachkontos - " + ex.Message);
                                _fehleraufgetreten = true;
                            }
                        }
                        else
                        {
                            try
                            {
                                // Update: the account keeps the Nr found by account number.
                                konto.Geladen = true;
                                konto.Nr = cHelper.VarToInt(nr);
                                konto.SaveToDB(cnn);
                                sb.Append("Das Sachkonto wurde erfolgreich aktualisiert");
                            }
                            catch (Exception ex)
                            {
                                sb.Append("Fehler beim Aktualisieren des Sachkontos - " + ex.Message);
                                _fehleraufgetreten = true;
                            }
                        }

                        // End of block.
                        sb.Append(Environment.NewLine);
                    }
                }

                // Ledger-account log, including the error and hint lines for each account.
                return sb.ToString();
            }

        #endregion
    }
}
