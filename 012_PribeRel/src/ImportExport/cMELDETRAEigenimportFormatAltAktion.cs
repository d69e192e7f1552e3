/*
 * Imports creditor or debtor master data from a sectioned, semicolon-separated text file into the
 * accounting database and returns a German-language log of what happened. Each public import
 * method first checks that the first line is exactly the matching version header. It then walks
 * the remaining lines as a small state machine: a line starting with "[" selects the active
 * section, and every non-blank data line is handled by that section. General ledger lines are
 * written at once. Each creditor or debtor line becomes a pending object that later [DBKonto],
 * [Zahlungsziel] and [Waehrungen] lines complete, and it is validated and saved only when the next
 * account line or the end of the file arrives. Errors go into the log and set the ref flag rather
 * than propagating.
 */
using QuavoLix;
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using RalvaFen;
using PribeRel;

namespace PribeRel.ImportExport
{
    /// <summary>
    /// Keeps no state between imports other than the settings properties; each import call opens
    /// its own reader and builds its own log, with the pending record held in a local variable.
    /// </summary>
    public sealed class cMELDETRAEigenimportFormatAltAktion
    {
        /// <summary>
        /// Receives a short status text ("Erstelle " plus the account number) just before each
        /// pending creditor or debtor is validated and saved, so a caller can show progress per
        /// record.
        /// </summary>
        public delegate void EigenImportProgressDelegate(string progresstext);
        public event EigenImportProgressDelegate EigenImportProgress;

        /// <summary>
        /// Must equal the first line of a creditor file exactly, compared with case-sensitive
        /// Equals; a trailing space or a debtor header makes the import stop before any data line
        /// is read.
        /// </summary>
        public const string HeaderVersionKreditorenkonten = "[MANAGER-SOFTWARE-FiBu-Kreditorenkonten-Version-004]";
        /// <summary>
        /// Debtor counterpart of the creditor header; EigenimportDebitoren rejects any file whose
        /// first line is not exactly this text.
        /// </summary>
        public const string HeaderVersionDebitorenkonten = "[MANAGER-SOFTWARE-FiBu-Debitorenkonten-Version-004]";

        private const string HeaderDefinition = "[Definition]";
        private const string HeaderDaten = "[Daten]";
        /// <summary>
        /// Section markers are compared with the whole line by exact Equals, so a marker with
        /// surrounding spaces or different casing counts as an unknown section and switches every
        /// section off.
        /// </summary>
        private const string HeaderDBKonto = "[DBKonto]";
        private const string HeaderSachkonten = "[Sachkonten]";
        private const string HeaderKreditorenkonten = "[Kreditorenkonten]";
        private const string HeaderDebitorenkonten = "[Debitorenkonten]";
        private const string HeaderZahlungsziel = "[Zahlungsziel]";
        private const string HeaderBank = "[Bank]";
        private const string HeaderWaehrungen = "[Waehrungen]";

        /// <summary>
        /// Passed to every entity object the import creates, together with Provider, so all lookups
        /// and saves go through the same connection settings.
        /// </summary>
        public string Connectionstring { get; set; }
        /// <summary>
        /// Only the SQLServer value changes behaviour here: it adds a Mandant filter to every
        /// lookup and copies Mandant onto new records. Any other provider searches and writes
        /// without a Mandant.
        /// </summary>
        public cConnection.enProvider Provider { get; set; }
        /// <summary>
        /// Written into Geaendert_von of every account this class builds or creates, next to the
        /// current time in Geaendert_am.
        /// </summary>
        public string SystembenutzerBezeichnung { get; set; }

        /// <summary>
        /// Used only under the SQL Server provider, both as a lookup filter and as the value stored
        /// on new records. It is nullable, and a null is added to the filter as it is.
        /// </summary>
        public int? Mandant { get; set; }
        /// <summary>
        /// Copied onto new debtors and general ledger accounts under SQL Server; kreditorAnlegen
        /// does not set it.
        /// </summary>
        public int? Wirtschaftsjahr { get; set; }
        /// <summary>
        /// When false, an account number that already exists makes the builder throw, so that line
        /// is logged as an error and skipped. When true, the stored record is loaded first and then
        /// overwritten with the file's values.
        /// </summary>
        public bool Ueberschreiben { get; set; }

        /// <summary>
        /// Reads a creditor file and returns the log text. The ref flag is only ever set to true
        /// here, never reset, so the caller has to pass false to learn whether this run had an
        /// error. No exception leaves the method.
        /// </summary>
        public string EigenimportKreditoren(string dateiname, ref bool fehlerAufgetreten)
        {
            StringBuilder _protokoll = new StringBuilder();

            // The log always starts with the file name, even when the header check fails right
            // after.
            _protokoll.Append("Import aus Datei " + dateiname);
            _protokoll.Append(Environment.NewLine);

            // At most one of these section flags is true at a time; every header branch below sets
            // all five together.
            bool _sachkontenzeilen = false;
            bool _kreditorenzeilen = false;
            bool _dbkonto = false;
            bool _zahlungsziele = false;
            bool _waehrungen = false;
            // Counts physical lines from 1 so that only the very first line is checked against the
            // version header.
            int _zeilenzaehler = 1;

            try
            {
                // Holds the creditor built from the last account line. It is saved only when the
                // next account line or the end of the file comes, so that [DBKonto],
                // [Zahlungsziel] and [Waehrungen] lines in between can still change it. Example: a
                // creditor line, then [DBKonto] with "3300", then [Kreditorenkonten] with the next
                // creditor line saves the first creditor with the 3300 account.
                cKreditor _aktuellerkreditor = null;
                // The file is read with the system's default encoding; the using block closes the
                // file on every path, including the header exception.
                using (StreamReader _sr = new StreamReader(dateiname, Encoding.Default))
                {
                    // Peek returns -1 only at the end of the stream, so the loop reads every line,
                    // including a final line without a line break.
                    while (_sr.Peek() != -1)
                    {
                        string _zeile = _sr.ReadLine();

                        // A wrong header throws into the outer catch, which logs "Fehler: ..." and
                        // ends the import before anything is written.
                        if (_zeilenzaehler == 1)
                        {
                            if (!_zeile.Equals(HeaderVersionKreditorenkonten))
                            {
                                throw new Exception("Die ausgewählte Datei ist keine gültige Importdatei für Kreditorenkonten!");
                            }
                        }
                        else
                        {
                            // Any line whose first character is "[" is taken as a section header,
                            // so a data line whose first field starts with "[" would change the
                            // section instead of being imported.
                            if (_zeile.StartsWith("["))
                            {
                                // Headers may repeat, e.g. [Kreditorenkonten] and [DBKonto]
                                // alternating for each creditor; each occurrence only switches the
                                // flags and never touches the pending record.
                                if (_zeile.Equals(HeaderSachkonten))
                                {
                                    _sachkontenzeilen = true;
                                    _kreditorenzeilen = false;
                                    _dbkonto = false;
                                    _zahlungsziele = false;
                                    _waehrungen = false;
                                }
                                else if (_zeile.Equals(HeaderKreditorenkonten))
                                {
                                    _sachkontenzeilen = false;
                                    _kreditorenzeilen = true;
                                    _dbkonto = false;
                                    _zahlungsziele = false;
                                    _waehrungen = false;
                                }
                                else if (_zeile.Equals(HeaderDBKonto))
                                {
                                    _sachkontenzeilen = false;
                                    _kreditorenzeilen = false;
                                    _dbkonto = true;
                                    _zahlungsziele = false;
                                    _waehrungen = false;
                                }
                                else if (_zeile.Equals(HeaderZahlungsziel))
                                {
                                    _sachkontenzeilen = false;
                                    _kreditorenzeilen = false;
                                    _dbkonto = false;
                                    _zahlungsziele = true;
                                    _waehrungen = false;
                                }
                                else if (_zeile.Equals(HeaderBank))
                                {
                                    _sachkontenzeilen = false;
                                    _kreditorenzeilen = false;
                                    _dbkonto = false;
                                    _zahlungsziele = false;
                                    _waehrungen = false;
                                }
                                else if (_zeile.Equals(HeaderWaehrungen))
                                {
                                    _sachkontenzeilen = false;
                                    _kreditorenzeilen = false;
                                    _dbkonto = false;
                                    _zahlungsziele = false;
                                    _waehrungen = true;
                                }
                                else
                                {
                                    _sachkontenzeilen = false;
                                    _kreditorenzeilen = false;
                                    _dbkonto = false;
                                    _zahlungsziele = false;
                                    _waehrungen = false;
                                }
                            }
                            else if (!string.IsNullOrEmpty(_zeile.Trim()))
                            {
                                //Sachkonten
                                if (_sachkontenzeilen)
                                {
                                    // General ledger lines are saved at once and are independent
                                    // of the pending creditor. An exception from sachkontoAnlegen
                                    // is not caught inside the loop, so it reaches the outer catch
                                    // and ends the whole import; the pending creditor is then
                                    // never saved.
                                    sachkontoAnlegen(_zeile);
                                }

                                //Kreditoren
                                if (_kreditorenzeilen)
                                {
                                    // One try covers both saving the previous creditor and
                                    // building the new one. If saving throws, kreditorAnlegen is
                                    // never reached, so the creditor of the current line is lost
                                    // as well and the message carries no account number.
                                    try
                                    {
                                        // Null on the first creditor line, and also after a failed
                                        // build, so nothing is saved for those cases.
                                        if (_aktuellerkreditor != null)
                                        {
                                            EigenImportProgress?.Invoke("Erstelle " + _aktuellerkreditor.Kontonummer);
                                            // ValidateObject returns a value that is cast to the
                                            // creditor's validation enum; only OK leads to a save.
                                            cKreditor.enValidation _validierung = (cKreditor.enValidation)_aktuellerkreditor.ValidateObject();
                                            switch (_validierung)
                                            {
                                                case cKreditor.enValidation.OK:
                                                    // Which text follows depends on Geladen: a record
                                                    // loaded during the overwrite path is logged as
                                                    // "aktualisiert", a new one as "neu angelegt".
                                                    _aktuellerkreditor.SaveToDB(null, null);
                                                    if (!_aktuellerkreditor.Geladen)
                                                        _protokoll.Append(_aktuellerkreditor.Kontonummer + " neu angelegt");
                                                    else
                                                        _protokoll.Append(_aktuellerkreditor.Kontonummer + " aktualisiert");
                                                    break;
                                                // A record that fails validation is not saved and is
                                                // dropped when the next line replaces it. Validation
                                                // values not listed below append no text, leaving
                                                // only the line break in the log.
                                                default:
                                                    fehlerAufgetreten = true;
                                                    switch (_validierung)
                                                    {
                                                        case cKreditor.enValidation.KeineKontonummer:
                                                            _protokoll.Append("Es wurde keine Kontonummer angegeben");
                                                            break;
                                                        case cKreditor.enValidation.KeineBezeichnung:
                                                            _protokoll.Append(_aktuellerkreditor.Kontonummer + ", es wurde keine Bezeichnung angegeben");
                                                            break;
                                                        case cKreditor.enValidation.KeineWaehrung:
                                                            _protokoll.Append(_aktuellerkreditor.Kontonummer + ", Konto wird in Fremdwährung geführt, es wurde aber keine Währungsinformation hinterlegt");
                                                            break;
                                                        case cKreditor.enValidation.KontonummerAlphanummerisch:
                                                            _protokoll.Append(_aktuellerkreditor.Kontonummer + ", alphanummerische Kontonummern sind nicht erlaubt");
                                                            break;
                                                    }
                                                    break;
                                            }
                                            // Each flushed creditor, whether saved or rejected,
                                            // ends with a line break, giving one log line per
                                            // record.
                                            _protokoll.Append(Environment.NewLine);
                                        }
                                        // kreditorAnlegen reads the account number, may load an
                                        // existing record and sets a default collective account,
                                        // but it does not save.
                                        _aktuellerkreditor = kreditorAnlegen(_zeile);
                                    }
                                    catch (Exception ex)
                                    {
                                        // After a failed build the pending record is cleared, so
                                        // following [DBKonto], [Zahlungsziel] and [Waehrungen]
                                        // lines are ignored until the next creditor line.
                                        _protokoll.Append("Fehler beim Anlegen des Kreditors , " + ex.Message);
                                        _protokoll.Append(Environment.NewLine);
                                        _aktuellerkreditor = null;
                                        fehlerAufgetreten = true;
                                    }
                                }

                                //Sammelkonto (DBKonto)
                                if (_dbkonto && _aktuellerkreditor != null)
                                {
                                    string[] _werte = _zeile.Split(';');

                                    cSachkonto _sammelkonto = new cSachkonto(Connectionstring, Provider);
                                    ListDictionary _where = new ListDictionary();
                                    _where.Add("Kontonummer", _werte[0]);
                                    // The Mandant filter is added only for the SQL Server provider.
                                    // Other providers look the account up across the whole
                                    // database.
                                    if (Provider == cConnection.enProvider.SQLServer)
                                    {
                                        _where.Add("Mandant", Mandant);
                                    }
                                    // ErmittleTabellenWerte returns the matching rows with only
                                    // the Nr column; the first row wins if several accounts match.
                                    DataTable _dt = _sammelkonto.ErmittleTabellenWerte(_where, new string[] { "Nr" });

                                    if (_dt.Rows.Count > 0)
                                    {
                                        _aktuellerkreditor.DBKontoNr = cHelper.VarToInt(_dt.Rows[0]["Nr"]);
                                    }
                                    else
                                    {
                                        // If the named account does not exist, the first account
                                        // with Sachkontoart 14 is taken, which is the same default
                                        // kreditorAnlegen already applied.
                                        cSachkonto _neuessammelkonto = new cSachkonto(Connectionstring, Provider);
                                        _where = new ListDictionary();
                                        _where.Add("Sachkontoart", 14);
                                        if (Provider == cConnection.enProvider.SQLServer)
                                        {
                                            _where.Add("Mandant", Mandant);
                                        }
                                        _dt = _neuessammelkonto.ErmittleTabellenWerte(_where, new string[] { "Nr" });
                                        if (_dt.Rows.Count > 0)
                                        {
                                            _aktuellerkreditor.DBKontoNr = cHelper.VarToInt(_dt.Rows[0]["Nr"]);
                                        }
                                        else
                                        {
                                            // This exception is outside the inner try, so it
                                            // reaches the outer catch, stops the import and leaves
                                            // the pending creditor unsaved.
                                            throw new Exception("Es konnte kein gültiges Sammelkonto für den Kreditor ermittelt werden");
                                        }
                                    }
                                }

                                //Zahlungsziel
                                if (_zahlungsziele && _aktuellerkreditor != null)
                                {
                                    string[] _werte = _zeile.Split(';');

                                    cZahlungsziel _zahlungsziel = new cZahlungsziel(Connectionstring, Provider);
                                    ListDictionary _where = new ListDictionary();
                                    _where.Add("Bezeichnung", _werte[0]);
                                    if (Provider == cConnection.enProvider.SQLServer)
                                    {
                                        _where.Add("Mandant", Mandant);
                                    }
                                    DataTable _dt = _zahlungsziel.ErmittleTabellenWerte(_where, new string[] { "Nr" });

                                    if (_dt.Rows.Count > 0)
                                    {
                                        // VartoIntNull lets a null Nr become a null payment term
                                        // number rather than a number.
                                        _aktuellerkreditor.Zahlungszielnr = cHelper.VartoIntNull(_dt.Rows[0]["Nr"]);
                                    }
                                }

                                //Währung
                                if (_waehrungen && _aktuellerkreditor != null)
                                {
                                    string[] _werte = _zeile.Split(';');

                                    cWaehrung _waehrung = new cWaehrung(Connectionstring, Provider);
                                    ListDictionary _where = new ListDictionary();
                                    _where.Add("ISOCode", _werte[0]);
                                    if (Provider == cConnection.enProvider.SQLServer)
                                    {
                                        _where.Add("Mandant", Mandant);
                                    }
                                    DataTable _dt = _waehrung.ErmittleTabellenWerte(_where, new string[] { "Nr" });

                                    if (_dt.Rows.Count > 0)
                                    {
                                        _aktuellerkreditor.Waehrungennr = cHelper.VarToShortNull(_dt.Rows[0]["Nr"]);
                                    }
                                }
                            }
                        }
                        // Incremented for every line, including headers and blank lines, so only
                        // the header check depends on it.
                        _zeilenzaehler += 1;
                    }

                    //letzter Datensatz
                    //Kreditoren
                    if (_aktuellerkreditor != null)
                    {
                        // Unlike the in-loop handler, this message includes the account number,
                        // since the pending record is known to exist.
                        try
                        {
                            EigenImportProgress?.Invoke("Erstelle " + _aktuellerkreditor.Kontonummer);
                            cKreditor.enValidation _validierung = (cKreditor.enValidation)_aktuellerkreditor.ValidateObject();
                            switch (_validierung)
                            {
                                case cKreditor.enValidation.OK:
                                    _aktuellerkreditor.SaveToDB(null, null);
                                    if (!_aktuellerkreditor.Geladen)
                                        _protokoll.Append(_aktuellerkreditor.Kontonummer + " neu angelegt");
                                    else
                                        _protokoll.Append(_aktuellerkreditor.Kontonummer + " aktualisiert");
                                    break;
                                default:
                                    fehlerAufgetreten = true;
                                    switch (_validierung)
                                    {
                                        case cKreditor.enValidation.KeineKontonummer:
                                            _protokoll.Append("Es wurde keine Kontonummer angegeben");
                                            break;
                                        case cKreditor.enValidation.KeineBezeichnung:
                                            _protokoll.Append(_aktuellerkreditor.Kontonummer + ", es wurde keine Bezeichnung angegeben");
                                            break;
                                        case cKreditor.enValidation.KeineWaehrung:
                                            _protokoll.Append(_aktuellerkreditor.Kontonummer + ", Konto wird in Fremdwährung geführt, es wurde aber keine Währungsinformation hinterlegt");
                                            break;
                                        case cKreditor.enValidation.KontonummerAlphanummerisch:
                                            _protokoll.Append(_aktuellerkreditor.Kontonummer + ", alphanummerische Kontonummern sind nicht erlaubt");
                                            break;
                                    }
                                    break;
                            }
                            _protokoll.Append(Environment.NewLine);
                        }
                        catch (Exception ex)
                        {
                            _protokoll.Append("Fehler beim Anlegen des Kreditors " + _aktuellerkreditor.Kontonummer + ", " + ex.Message);
                            _protokoll.Append(Environment.NewLine);
                            fehlerAufgetreten = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _protokoll.Append("Fehler: " + ex.Message);
                _protokoll.Append(Environment.NewLine);
                fehlerAufgetreten = true;
            }

            // The log is returned on every path; the ref flag is the only signal that tells an
            // error apart from a clean run.
            return _protokoll.ToString();
        }

        /// <summary>
        /// Works like EigenimportKreditoren for debtor files: same section rules, pending-record
        /// flush and error handling. It differs in three points: the debtor header, an " (Einzug)"
        /// suffix in the log for direct-debit accounts, and Sachkontoart 13 as the fallback
        /// collective account.
        /// </summary>
        public string EigenimportDebitoren(string dateiname, ref bool fehlerAufgetreten)
        {
            StringBuilder _protokoll = new StringBuilder();

            _protokoll.Append("Import aus Datei " + dateiname);
            _protokoll.Append(Environment.NewLine);

            bool _sachkontenzeilen = false;
            bool _debitorenzeilen = false;
            bool _dbkonto = false;
            bool _zahlungsziele = false;
            bool _waehrungen = false;
            int _zeilenzaehler = 1;

            try
            {
                // The pending debtor plays the same role as in the creditor import: it is saved
                // only when the next debtor line or the end of the file arrives.
                cDebitor _aktuellerDebitor = null;
                using (StreamReader _sr = new StreamReader(dateiname, Encoding.Default))
                {
                    while (_sr.Peek() != -1)
                    {
                        string _zeile = _sr.ReadLine();

                        // Any other first line throws into the outer catch, so a creditor file
                        // passed here imports nothing.
                        if (_zeilenzaehler == 1)
                        {
                            if (!_zeile.Equals(HeaderVersionDebitorenkonten))
                            {
                                throw new Exception("Die ausgewählte Datei ist keine gültige Importdatei für Debitorenkonten!");
                            }
                        }
                        else
                        {
                            if (_zeile.StartsWith("["))
                            {
                                if (_zeile.Equals(HeaderSachkonten))
                                {
                                    _sachkontenzeilen = true;
                                    _debitorenzeilen = false;
                                    _dbkonto = false;
                                    _zahlungsziele = false;
                                    _waehrungen = false;
                                }
                                else if (_zeile.Equals(HeaderDebitorenkonten))
                                {
                                    _sachkontenzeilen = false;
                                    _debitorenzeilen = true;
                                    _dbkonto = false;
                                    _zahlungsziele = false;
                                    _waehrungen = false;
                                }
                                else if (_zeile.Equals(HeaderDBKonto))
                                {
                                    _sachkontenzeilen = false;
                                    _debitorenzeilen = false;
                                    _dbkonto = true;
                                    _zahlungsziele = false;
                                    _waehrungen = false;
                                }
                                else if (_zeile.Equals(HeaderZahlungsziel))
                                {
                                    _sachkontenzeilen = false;
                                    _debitorenzeilen = false;
                                    _dbkonto = false;
                                    _zahlungsziele = true;
                                    _waehrungen = false;
                                }
                                else if (_zeile.Equals(HeaderBank))
                                {
                                    _sachkontenzeilen = false;
                                    _debitorenzeilen = false;
                                    _dbkonto = false;
                                    _zahlungsziele = false;
                                    _waehrungen = false;
                                }
                                else if (_zeile.Equals(HeaderWaehrungen))
                                {
                                    _sachkontenzeilen = false;
                                    _debitorenzeilen = false;
                                    _dbkonto = false;
                                    _zahlungsziele = false;
                                    _waehrungen = true;
                                }
                                else
                                {
                                    _sachkontenzeilen = false;
                                    _debitorenzeilen = false;
                                    _dbkonto = false;
                                    _zahlungsziele = false;
                                    _waehrungen = false;
                                }
                            }
                            else if (!string.IsNullOrEmpty(_zeile.Trim()))
                            {
                                //Sachkonten
                                if (_sachkontenzeilen)
                                {
                                    // A mismatched Sachkontoart throws past the loop into the
                                    // outer catch, ending the debtor import.
                                    sachkontoAnlegen(_zeile);
                                }

                                //Debitoren
                                if (_debitorenzeilen)
                                {
                                    // If saving the previous debtor throws, the current line's
                                    // debtor is not built either, and the log message carries no
                                    // account number.
                                    try
                                    {
                                        if (_aktuellerDebitor != null)
                                        {
                                            EigenImportProgress?.Invoke("Erstelle " + _aktuellerDebitor.Kontonummer);
                                            cDebitor.enValidation _validierung = (cDebitor.enValidation)_aktuellerDebitor.ValidateObject();
                                            switch (_validierung)
                                            {
                                                case cDebitor.enValidation.OK:
                                                    // The record is saved only after ValidateObject
                                                    // reported OK; every other result leaves it unsaved.
                                                    _aktuellerDebitor.SaveToDB(null, null);
                                                    if (!_aktuellerDebitor.Geladen)
                                                        _protokoll.Append(_aktuellerDebitor.Kontonummer + " neu angelegt");
                                                    else
                                                        _protokoll.Append(_aktuellerDebitor.Kontonummer + " aktualisiert");
                                                    // Einzug is normalised to 0 or 1 in debitorAnlegen,
                                                    // so the suffix marks exactly the debtors that were
                                                    // imported with direct debit.
                                                    if (_aktuellerDebitor.Einzug == 1)
                                                    {
                                                        _protokoll.Append(" (Einzug)");
                                                    }
                                                    break;
                                                default:
                                                    fehlerAufgetreten = true;
                                                    switch (_validierung)
                                                    {
                                                        case cDebitor.enValidation.KeineKontonummer:
                                                            _protokoll.Append("Es wurde keine Kontonummer angegeben");
                                                            break;
                                                        case cDebitor.enValidation.KeineBezeichnung:
                                                            _protokoll.Append(_aktuellerDebitor.Kontonummer + ", es wurde keine Bezeichnung angegeben");
                                                            break;
                                                        case cDebitor.enValidation.KeineWaehrung:
                                                            _protokoll.Append(_aktuellerDebitor.Kontonummer + ", Konto wird in Fremdwährung geführt, es wurde aber keine Währungsinformation hinterlegt");
                                                            break;
                                                        case cDebitor.enValidation.KontonummerAlphanummerisch:
                                                            _protokoll.Append(_aktuellerDebitor.Kontonummer + ", alphanummerische Kontonummern sind nicht erlaubt");
                                                            break;
                                                    }
                                                    break;
                                            }
                                            _protokoll.Append(Environment.NewLine);
                                        }
                                        // The new debtor replaces the pending one; a throw here
                                        // clears it through the catch below.
                                        _aktuellerDebitor = debitorAnlegen(_zeile);
                                    }
                                    catch (Exception ex)
                                    {
                                        _protokoll.Append("Fehler beim Anlegen des Debitors , " + ex.Message);
                                        _protokoll.Append(Environment.NewLine);
                                        _aktuellerDebitor = null;
                                        fehlerAufgetreten = true;
                                    }
                                }

                                //Sammelkonto (DBKonto)
                                if (_dbkonto && _aktuellerDebitor != null)
                                {
                                    string[] _werte = _zeile.Split(';');

                                    cSachkonto _sammelkonto = new cSachkonto(Connectionstring, Provider);
                                    ListDictionary _where = new ListDictionary();
                                    _where.Add("Kontonummer", _werte[0]);
                                    if (Provider == cConnection.enProvider.SQLServer)
                                    {
                                        _where.Add("Mandant", Mandant);
                                    }
                                    DataTable _dt = _sammelkonto.ErmittleTabellenWerte(_where, new string[] { "Nr" });

                                    if (_dt.Rows.Count > 0)
                                    {
                                        _aktuellerDebitor.DBKontoNr = cHelper.VarToInt(_dt.Rows[0]["Nr"]);
                                    }
                                    else
                                    {
                                        cSachkonto _neuessammelkonto = new cSachkonto(Connectionstring, Provider);
                                        _where = new ListDictionary();
                                        // Falls back to the first account of Sachkontoart 13, the
                                        // same default debitorAnlegen sets for debtors.
                                        _where.Add("Sachkontoart", 13);
                                        if (Provider == cConnection.enProvider.SQLServer)
                                        {
                                            _where.Add("Mandant", Mandant);
                                        }
                                        _dt = _neuessammelkonto.ErmittleTabellenWerte(_where, new string[] { "Nr" });
                                        if (_dt.Rows.Count > 0)
                                        {
                                            _aktuellerDebitor.DBKontoNr = cHelper.VarToInt(_dt.Rows[0]["Nr"]);
                                        }
                                        else
                                        {
                                            // Thrown outside the inner try, so it ends the whole
                                            // import through the outer catch.
                                            throw new Exception("Es konnte kein gültiges Sammelkonto für den Debitor ermittelt werden");
                                        }
                                    }
                                }

                                //Zahlungsziel
                                if (_zahlungsziele && _aktuellerDebitor != null)
                                {
                                    string[] _werte = _zeile.Split(';');

                                    cZahlungsziel _zahlungsziel = new cZahlungsziel(Connectionstring, Provider);
                                    ListDictionary _where = new ListDictionary();
                                    _where.Add("Bezeichnung", _werte[0]);
                                    if (Provider == cConnection.enProvider.SQLServer)
                                    {
                                        _where.Add("Mandant", Mandant);
                                    }
                                    DataTable _dt = _zahlungsziel.ErmittleTabellenWerte(_where, new string[] { "Nr" });

                                    if (_dt.Rows.Count > 0)
                                    {
                                        _aktuellerDebitor.Zahlungszielnr = cHelper.VartoIntNull(_dt.Rows[0]["Nr"]);
                                    }
                                }

                                //Währung
                                if (_waehrungen && _aktuellerDebitor != null)
                                {
                                    string[] _werte = _zeile.Split(';');

                                    cWaehrung _waehrung = new cWaehrung(Connectionstring, Provider);
                                    ListDictionary _where = new ListDictionary();
                                    _where.Add("ISOCode", _werte[0]);
                                    if (Provider == cConnection.enProvider.SQLServer)
                                    {
                                        _where.Add("Mandant", Mandant);
                                    }
                                    DataTable _dt = _waehrung.ErmittleTabellenWerte(_where, new string[] { "Nr" });

                                    if (_dt.Rows.Count > 0)
                                    {
                                        _aktuellerDebitor.Waehrungennr = cHelper.VarToShortNull(_dt.Rows[0]["Nr"]);
                                    }
                                }
                            }
                        }
                        // Incremented for every line, so only the first line is checked against
                        // the header.
                        _zeilenzaehler += 1;
                    }

                    //letzter Datensatz
                    //Debitoren
                    if (_aktuellerDebitor != null)
                    {
                        try
                        {
                            EigenImportProgress?.Invoke("Erstelle " + _aktuellerDebitor.Kontonummer);
                            cDebitor.enValidation _validierung = (cDebitor.enValidation)_aktuellerDebitor.ValidateObject();
                            switch (_validierung)
                            {
                                case cDebitor.enValidation.OK:
                                    _aktuellerDebitor.SaveToDB(null, null);
                                    if (!_aktuellerDebitor.Geladen)
                                        _protokoll.Append(_aktuellerDebitor.Kontonummer + " neu angelegt");
                                    else
                                        _protokoll.Append(_aktuellerDebitor.Kontonummer + " aktualisiert");
                                    if (_aktuellerDebitor.Einzug == 1)
                                    {
                                        _protokoll.Append(" (Einzug)");
                                    }
                                    break;
                                default:
                                    fehlerAufgetreten = true;
                                    switch (_validierung)
                                    {
                                        case cDebitor.enValidation.KeineKontonummer:
                                            _protokoll.Append("Es wurde keine Kontonummer angegeben");
                                            break;
                                        case cDebitor.enValidation.KeineBezeichnung:
                                            _protokoll.Append(_aktuellerDebitor.Kontonummer + ", es wurde keine Bezeichnung angegeben");
                                            break;
                                        case cDebitor.enValidation.KeineWaehrung:
                                            _protokoll.Append(_aktuellerDebitor.Kontonummer + ", Konto wird in Fremdwährung geführt, es wurde aber keine Währungsinformation hinterlegt");
                                            break;
                                        case cDebitor.enValidation.KontonummerAlphanummerisch:
                                            _protokoll.Append(_aktuellerDebitor.Kontonummer + ", alphanummerische Kontonummern sind nicht erlaubt");
                                            break;
                                    }
                                    break;
                            }
                            _protokoll.Append(Environment.NewLine);
                        }
                        catch (Exception ex)
                        {
                            // Unlike the in-loop handler, this message includes the account number
                            // of the pending debtor.
                            _protokoll.Append("Fehler beim Anlegen des Debitors " + _aktuellerDebitor.Kontonummer + ", " + ex.Message);
                            _protokoll.Append(Environment.NewLine);
                            fehlerAufgetreten = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // File errors, the header mismatch and exceptions that escape the loop end up
                // here; debtors saved earlier stay saved.
                _protokoll.Append("Fehler: " + ex.Message);
                _protokoll.Append(Environment.NewLine);
                fehlerAufgetreten = true;
            }

            // The log text is returned on every path, together with the ref flag.
            return _protokoll.ToString();
        }

        /// <summary>
        /// Builds a customer from one data line without saving it. The line needs at least 29
        /// fields (indices 0 to 28), 31 fields with the SQL Server provider, and 35 fields when Einzug is
        /// 1; shorter lines throw and the caller logs them. Indices 21, 22, 24, 27, 31 and 32 are
        /// not read.
        /// </summary>
        private cDebitor debitorAnlegen(string zeile)
        {
            //Debitoren
            string[] _werte = zeile.Split(';');

            // Sachkontoart 11 marks the record as a debtor account; Mandant and Wirtschaftsjahr
            // are set before the lookup, and only for SQL Server.
            cDebitor _neuerDebitor = new cDebitor(Connectionstring, Provider);
            _neuerDebitor.Sachkontoart = 11;
            if (Provider == cConnection.enProvider.SQLServer)
            {
                _neuerDebitor.Mandant = Mandant;
                _neuerDebitor.Wirtschaftsjahr = Wirtschaftsjahr;
            }
            // Looks for an existing account with the same number, scoped to Mandant under SQL
            // Server, to decide between creating a new record and overwriting an existing one.
            ListDictionary _where = new ListDictionary();
            _where.Add("Kontonummer", _werte[0]);
            if (Provider == cConnection.enProvider.SQLServer)
            {
                _where.Add("Mandant", Mandant);
            }
            DataTable _dt = _neuerDebitor.ErmittleTabellenWerte(_where, new string[] { "Nr" });

            if (_dt.Rows.Count > 0)
            {
                // Without Ueberschreiben a duplicate account number throws; the caller logs it and
                // clears its pending debtor.
                if (!Ueberschreiben)
                {
                    throw new Exception("Der Debitor " + _werte[0] + " ist bereits vorhanden");
                }
                else
                {
                    // Loads the stored record before the field copies below overwrite it; a
                    // nonzero DBKontoNr loaded here survives the default at the end of this
                    // method.
                    _neuerDebitor.LoadFromDB(null, _where);
                }
            }

            // Fields 0 to 15 are copied as raw strings without trimming, so spaces around a value
            // are stored as they are.
            _neuerDebitor.Kontonummer = _werte[0];
            _neuerDebitor.Bezeichnung = _werte[1];
            _neuerDebitor.Firmenname = _werte[2];
            _neuerDebitor.Zusatz = _werte[3];
            _neuerDebitor.Strasse = _werte[4];
            _neuerDebitor.Land = _werte[5];
            _neuerDebitor.PLZ = _werte[6];
            _neuerDebitor.Ort = _werte[7];
            _neuerDebitor.EMailadresse = _werte[8];
            _neuerDebitor.Telefon = _werte[9];
            _neuerDebitor.Mobil = _werte[10];
            _neuerDebitor.Fax = _werte[11];
            _neuerDebitor.Anmerkung = _werte[12];
            _neuerDebitor.UID = _werte[13];
            // Only a value that VarToInt turns into 1 blocks postings; "0" or any other value
            // leaves the account open.
            _neuerDebitor.Buchungssperre = (cHelper.VarToInt(_werte[14]) == 1);
            _neuerDebitor.Ansprechpartner = _werte[15];

            // Fields 16 to 20 hold the two discount tiers and the net days; the discount rates go
            // through stringToDouble, so "2.5" is read as "2,5".
            _neuerDebitor.Tage1 = cHelper.VarToInt(_werte[16]);
            _neuerDebitor.Skonto1 = stringToDouble(_werte[17]);
            _neuerDebitor.Tage2 = cHelper.VarToInt(_werte[18]);
            _neuerDebitor.Skonto2 = stringToDouble(_werte[19]);
            _neuerDebitor.TageNetto = cHelper.VarToInt(_werte[20]);

            _neuerDebitor.IBAN = _werte[23];
            _neuerDebitor.Kontoinhaber_Zeile1 = _werte[25];
            _neuerDebitor.Kontoinhaber_Zeile2 = _werte[26];

            // Normalised to 0 or 1: "1" gives 1, while "2" or "0" give 0.
            _neuerDebitor.Einzug = (short)(cHelper.VarToInt(_werte[28]) == 1 ? 1 : 0);
            // The one-time account flag at index 30 is read only for the SQL Server provider. All other
            // providers always get false.
            if (Provider == cConnection.enProvider.SQLServer)
            {
                _neuerDebitor.Einmalkonto = (cHelper.VarToInt(_werte[30]) == 1);
            }
            else
            {
                _neuerDebitor.Einmalkonto = false;
            }
            // Direct-debit details are read only for Einzug 1. Field 29 is the procedure, field 34
            // a date and field 33 a reference. The reference is stored whenever the date field is
            // non-empty, even if TryParse fails on the date. Example: date "abc" with reference
            // "R1" stores R1 but no date, and an empty date stores neither.
            if (_neuerDebitor.Einzug == 1)
            {
                _neuerDebitor.EinzugVerfahren = cHelper.VarToInt(_werte[29]);
                string _datum = _werte[34];
                if (!string.IsNullOrEmpty(_datum))
                {
                    DateTime _datumDateTime;
                    if (DateTime.TryParse(_datum, out _datumDateTime))
                    {
                        _neuerDebitor.Konten_Zusatz.ReferenzUnterzeichnungsdatum = _datumDateTime;
                    }
                    _neuerDebitor.Konten_Zusatz.ReferenzZahlungsempfaenger = _werte[33];
                }
            }

            // Set to true for every imported debtor, which also replaces the value of a loaded
            // record.
            _neuerDebitor.Mahnen = true;

            // Both change fields are refreshed on every build, whether the record is new or
            // loaded.
            _neuerDebitor.Geaendert_am = DateTime.Now;
            _neuerDebitor.Geaendert_von = SystembenutzerBezeichnung;

            // A new record, or a loaded one without a collective account, gets the first account
            // of Sachkontoart 13. Later [DBKonto] lines can still replace it before the save.
            if (_neuerDebitor.DBKontoNr == 0)
            {
                cSachkonto _sammelkonto = new cSachkonto(Connectionstring, Provider);
                _where = new ListDictionary();
                _where.Add("Sachkontoart", 13);
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    _where.Add("Mandant", Mandant);
                }
                _dt = _sammelkonto.ErmittleTabellenWerte(_where, new string[] { "Nr" });
                if (_dt.Rows.Count > 0)
                {
                    _neuerDebitor.DBKontoNr = cHelper.VarToInt(_dt.Rows[0]["Nr"]);
                }
                else
                {
                    // The caller catches this, logs it and drops the debtor.
                    throw new Exception("Es konnte kein gültiges Sammelkonto für den Debitor ermittelt werden");
                }
            }
            return _neuerDebitor;
        }

        /// <summary>
        /// Builds an unsaved creditor from one data line, the same way debitorAnlegen builds a
        /// debtor. Index 30 is read for every provider, so a line needs at least 31 fields.
        /// Sachkontoart 12 marks the creditor, the default collective account comes from
        /// Sachkontoart 14, and no direct-debit details, Mahnen or Wirtschaftsjahr are set. Mandant
        /// is set only at the end and only for SQL Server. A duplicate account number without
        /// Ueberschreiben throws, and so does a missing default collective account; the caller logs
        /// both.
        /// </summary>
        private cKreditor kreditorAnlegen(string zeile)
        {
            // Kreditoren
            String[] _werte = zeile.Split(';');

            cKreditor _neuerKreditor = new cKreditor(Connectionstring, Provider);
            _neuerKreditor.Sachkontoart = 12;
            ListDictionary _where = new ListDictionary();
            _where.Add("Kontonummer", _werte[0]);
            if (Provider == cConnection.enProvider.SQLServer)
            {
                _where.Add("Mandant", Mandant);
            }
            // Looks up an existing creditor with the same number, scoped to Mandant under SQL
            // Server.
            DataTable _dt = _neuerKreditor.ErmittleTabellenWerte(_where, new string[] { "Nr" });

            if (_dt.Rows.Count > 0)
            {
                if (!Ueberschreiben)
                {
                    // The caller catches this and clears its pending creditor, so this line's
                    // sections are skipped.
                    throw new Exception("Der Kreditor " + _werte[0] + " ist bereits vorhanden");
                }
                else
                {
                    // Loaded before the field copies below, so a stored nonzero DBKontoNr is kept
                    // by the default check at the end.
                    _neuerKreditor.LoadFromDB(null, _where);
                }
            }

            _neuerKreditor.Kontonummer = _werte[0];
            _neuerKreditor.Bezeichnung = _werte[1];
            _neuerKreditor.Firmenname = _werte[2];
            _neuerKreditor.Zusatz = _werte[3];
            _neuerKreditor.Strasse = _werte[4];
            _neuerKreditor.Land = _werte[5];
            _neuerKreditor.PLZ = _werte[6];
            _neuerKreditor.Ort = _werte[7];
            _neuerKreditor.EMailadresse = _werte[8];
            _neuerKreditor.Telefon = _werte[9];
            _neuerKreditor.Mobil = _werte[10];
            _neuerKreditor.Fax = _werte[11];
            _neuerKreditor.Anmerkung = _werte[12];
            _neuerKreditor.UID = _werte[13];
            // Only a field that VarToInt turns into 1 sets the posting block.
            _neuerKreditor.Buchungssperre = (cHelper.VarToInt(_werte[14]) == 1);
            _neuerKreditor.Ansprechpartner = _werte[15];

            _neuerKreditor.Tage1 = cHelper.VarToInt(_werte[16]);
            // Discount rates pass through stringToDouble, so both "3.0" and "3,0" are turned into
            // "3,0" before conversion.
            _neuerKreditor.Skonto1 = stringToDouble(_werte[17]);
            _neuerKreditor.Tage2 = cHelper.VarToInt(_werte[18]);
            _neuerKreditor.Skonto2 = stringToDouble(_werte[19]);
            _neuerKreditor.TageNetto = cHelper.VarToInt(_werte[20]);
            _neuerKreditor.IBAN = _werte[23];
            
            _neuerKreditor.Kontoinhaber_Zeile1 = _werte[25];
            _neuerKreditor.Kontoinhaber_Zeile2 = _werte[26];

            // Normalised to 0 or 1, as for debtors.
            _neuerKreditor.Einzug = (short)(cHelper.VarToInt(_werte[28]) == 1 ? 1 : 0);
            // Read for every provider, unlike debtors, where index 30 is used only under SQL
            // Server.
            _neuerKreditor.Einmalkonto = (cHelper.VarToInt(_werte[30]) == 1);

            _neuerKreditor.Geaendert_am = DateTime.Now;
            _neuerKreditor.Geaendert_von = SystembenutzerBezeichnung;
            if (Provider == cConnection.enProvider.SQLServer)
            {
                _neuerKreditor.Mandant = Mandant;
            }

            // Fills in a default collective account only when none is set; a later [DBKonto] line
            // can still replace it before the save.
            if (_neuerKreditor.DBKontoNr == 0)
            {
                cSachkonto _sammelkonto = new cSachkonto(Connectionstring, Provider);
                _where = new ListDictionary();
                _where.Add("Sachkontoart", 14);
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    _where.Add("Mandant", Mandant);
                }
                _dt = _sammelkonto.ErmittleTabellenWerte(_where, new string[] { "Nr" });
                if (_dt.Rows.Count > 0)
                {
                    _neuerKreditor.DBKontoNr = cHelper.VarToInt(_dt.Rows[0]["Nr"]);
                }
                else
                {
                    throw new Exception("Es konnte kein gültiges Sammelkonto für den Kreditor ermittelt werden");
                }
            }
            return _neuerKreditor;
        }

        /// <summary>
        /// Replaces every dot with a comma after trimming, so "2.5" becomes "2,5" before VarToDbl
        /// converts it. A value with a dot as thousands separator, such as "1.234,5", becomes
        /// "1,234,5".
        /// </summary>
        private double stringToDouble(string value)
        {
            value = value.Trim().Replace(".", ",");
            return cHelper.VarToDbl(value);
        }


        /// <summary>
        /// Creates a general ledger account from a data line if its number does not exist yet;
        /// fields 0, 1 and 6 are read, so a line needs at least 7 fields. An existing account is
        /// never updated, whatever Ueberschreiben says; its Sachkontoart is only checked. On a
        /// mismatch this throws, and the import callers do not catch that inside their loop.
        /// </summary>
        private void sachkontoAnlegen(string zeile)
        {
            //SKonten
            string[] _werte = zeile.Split(';');

            cSachkonto _sachkonto = new cSachkonto(Connectionstring, Provider);
            if (Provider == cConnection.enProvider.SQLServer)
            {
                _sachkonto.Mandant = Mandant;
                _sachkonto.Wirtschaftsjahr = Wirtschaftsjahr;
            }
            ListDictionary _where = new ListDictionary();
            _where.Add("Kontonummer", _werte[0]);
            if (Provider == cConnection.enProvider.SQLServer)
            {
                _where.Add("Mandant", Mandant);
            }
            // Only the Sachkontoart column is fetched, because it is the single value compared for
            // an existing account.
            DataTable _dt = _sachkonto.ErmittleTabellenWerte(_where, new string[] { "Sachkontoart" });

            if (_dt.Rows.Count == 0)
            {
                _sachkonto.Kontonummer = _werte[0];
                _sachkonto.Bezeichnung = _werte[1];
                // Field 6 holds the account type, converted with VarToInt.
                _sachkonto.Sachkontoart = cHelper.VarToInt(_werte[6]);
                _sachkonto.Geaendert_am = DateTime.Now;
                _sachkonto.Geaendert_von = SystembenutzerBezeichnung;

                // Saved at once, without the pending-record flow used for creditors and debtors.
                _sachkonto.SaveToDB(null, null);
            }
            else
            {
                // Example: the file says 3 while the stored account has 5, so the exception ends
                // the running import. If both are 3, the account stays as it is and nothing is
                // logged.
                if (cHelper.VarToInt(_dt.Rows[0]["Sachkontoart"]) != cHelper.VarToInt(_werte[6]))
                    throw new Exception("Die Sachkontoart des Kontos in der Importdatei " + _werte[0] + " stimmt nicht mit der Sachkontoart des Kontos im aktuellen Mandanten überein");
            }
        }
    }
}
