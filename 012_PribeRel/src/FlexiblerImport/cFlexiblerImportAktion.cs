/*
 * Reads a delimited text file into one import object per line and converts each mapped field
 * according to its property type. A bad field does not throw; the error is recorded on that row.
 * DatenAusTextfileImportieren first calls GetEncoding, then walks the lines inside the requested
 * range and clones the template object for each one. It fills the template's properties by
 * reflection from the cFlexiblerImportSpalte entries that have a SpaltenPosition. A row with a
 * missing or invalid value gets Importieren false and keeps its latest message in Fehler, but it
 * is still returned. Saving is left to each returned object's ImportierteDatenSpeichern.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.IO;
using RalvaFen;
using PribeRel.AFA;
using System.Globalization;
using System.Data.Common;
using System.Data;
using System.Data.SqlClient;



namespace PribeRel.FlexiblerImport
{
    public class cFlexiblerImportAktion
    {
        public List<cFlexiblerImport> DatenAusTextfileImportieren(string importdatei, char delimeter,
            int? importAbzeile, int? importBisZeile, cFlexiblerImport basisklasse, List<cFlexiblerImportSpalte> spalten, bool vorhandeneDatensaetzeUeberschreiben, bool werteUnterHochkomma)
        {
            List<cFlexiblerImport> retVal = new List<cFlexiblerImport>();

            // The file is read completely once here to choose the encoding, and then again below
            // for the import itself.
            Encoding encoding = GetEncoding(importdatei);

            int iRow = 0;
            using (StreamReader streamReader = new StreamReader(importdatei, encoding))
            {
                while (streamReader.Peek() != -1)
                {
                    iRow++;
                    string zeiledaten = streamReader.ReadLine();
                    if (cHelper.VarToInt(importAbzeile) == 0 || iRow >= cHelper.VarToInt(importAbzeile))
                    {
                        // Passing the upper bound ends the loop, so no later line is read at all.
                        if (cHelper.VarToInt(importBisZeile) != 0 && iRow > cHelper.VarToInt(importBisZeile))
                        {
                            break;
                        }
                        // Each row starts as a shallow copy of the template, so values already set
                        // on basisklasse carry over. Every row references the same Properties
                        // array and the same spalten list.
                        cFlexiblerImport zeile = basisklasse.Clone() as cFlexiblerImport;
                        zeile.Spaltenzuweisungen = spalten;
                        // A short line yields fewer fields than a column's position expects; the
                        // index access below then throws and is handled as a missing column.
                        string[] werte = zeiledaten.Split(delimeter);
                        string wert = string.Empty;
                        foreach (cFlexiblerImportSpalte spalte in spalten)
                        {
                            if (spalte.SpaltenPosition.HasValue)
                            {
                                // A column without a position, or one naming a property this type
                                // lacks, is skipped without any message.
                                PropertyInfo propertytobewritten = zeile.Properties.FirstOrDefault(x => x.Name.Equals(spalte.Propertyname));
                                if (propertytobewritten != null)
                                {
                                    // Dispatch uses the type code of the column's declared type. A
                                    // column whose code matches none of these cases keeps whatever
                                    // value the template had.
                                    switch (Type.GetTypeCode(spalte.Datentyp))
                                    {
                                        case TypeCode.Double:
                                            try
                                            {
                                                // Every case repeats the same extraction: take the
                                                // field, remove all double quotes if requested, then
                                                // trim surrounding whitespace.
                                                wert = werte[spalte.SpaltenPosition.Value];
                                                if (werteUnterHochkomma)
                                                {
                                                    wert = wert.Replace("\"", "");
                                                }
                                                wert = wert.Trim();
                                            }
                                            catch
                                            {
                                                zeile.Fehler = "Zeile " + iRow.ToString() + " die Spalte " + spalte.Zielspalte + " kann nicht gefunden werden";
                                                zeile.Importieren = false;
                                                // This continue applies to the foreach over columns,
                                                // so the remaining columns of the row are still
                                                // processed. Fehler holds only the most recent
                                                // message for the row.
                                                continue;
                                            }

                                            if (spalte.BeginneImportBeiZeichen != null)
                                            {
                                                // BeginneImportBeiZeichen is 1-based: a value of 3
                                                // turns "AB123" into "123". A start position beyond
                                                // the value's length makes Substring throw, and
                                                // nothing in this method catches that.
                                                wert = wert.Substring((cHelper.VarToInt(spalte.BeginneImportBeiZeichen) - 1));
                                            }
                                            double val = 0;
                                            // Holds the current UI culture's decimal separator;
                                            // the file's decimal mark is rewritten to it before
                                            // parsing.
                                            string DatenTausenderDelimiter = System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;
                                            string FormatTauserDelimiter = string.Empty;
                                            string FormatDezimalDelimiter = string.Empty;

                                            // Separators found in Datenformat are collected in
                                            // order. If there is one, it is the decimal mark. If
                                            // there are several, the first is the thousands mark
                                            // and the last is the decimal mark. Example: the
                                            // format "#.##0,00" yields "." and ",", so "1.234,56"
                                            // first loses its dots to become "1234,56", and then
                                            // its comma becomes the UI culture's decimal
                                            // separator.
                                            StringBuilder sb = new StringBuilder();
                                            for (int z = 0; z < spalte.Datenformat.Length - 1; z++)
                                            {
                                                if (spalte.Datenformat.Substring(z, 1).Equals(".") || spalte.Datenformat.Substring(z, 1).Equals(","))
                                                {
                                                    sb.Append(spalte.Datenformat.Substring(z, 1));
                                                }
                                            }
                                            if (sb.Length == 1)
                                            {
                                                FormatDezimalDelimiter = sb.ToString();
                                            }
                                            else
                                            {
                                                FormatTauserDelimiter = sb.ToString(0, 1);
                                                FormatDezimalDelimiter = sb.ToString((sb.Length - 1), 1);
                                            }

                                            if (!string.IsNullOrEmpty(FormatTauserDelimiter))
                                            {
                                                wert = wert.Replace(FormatTauserDelimiter, "");
                                            }
                                            if (!string.IsNullOrEmpty(FormatDezimalDelimiter))
                                            {
                                                wert = wert.Replace(FormatDezimalDelimiter, DatenTausenderDelimiter);
                                            }
                                            // Double.TryParse reads with the current culture. On
                                            // failure the message quotes the raw field, as it was
                                            // before quote removal, trimming and cutting.
                                            if (Double.TryParse(wert, out val))
                                            {
                                                propertytobewritten.SetValue(zeile, val);
                                            }
                                            else
                                            {
                                                zeile.Fehler = "Zeile " + iRow.ToString() + " der Wert " + werte[spalte.SpaltenPosition.Value] + " im Feld " + spalte.Zielspalte + " ist keine gültige Fließkommazahl";
                                                zeile.Importieren = false;
                                            }
                                            break;
                                        case TypeCode.DateTime:
                                            try
                                            {
                                                wert = werte[spalte.SpaltenPosition.Value];
                                                if (werteUnterHochkomma)
                                                {
                                                    wert = wert.Replace("\"", "");
                                                }
                                                wert = wert.Trim();
                                            }
                                            catch
                                            {
                                                zeile.Fehler = "Zeile " + iRow.ToString() + " die Spalte " + spalte.Zielspalte + " kann nicht gefunden werden";
                                                zeile.Importieren = false;
                                                continue;
                                            }

                                            if (spalte.BeginneImportBeiZeichen != null)
                                            {
                                                wert = wert.Substring((cHelper.VarToInt(spalte.BeginneImportBeiZeichen) - 1));
                                            }
                                            DateTime date;
                                            // Parsing is exact against Datenformat with the
                                            // invariant culture. A format such as "dd.MM.yyyy"
                                            // therefore rejects days or months written without a
                                            // leading zero.
                                            if (DateTime.TryParseExact(wert, spalte.Datenformat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                                            {
                                                propertytobewritten.SetValue(zeile, date);
                                            }
                                            else
                                            {
                                                zeile.Fehler = "Zeile " + iRow.ToString() + " der Wert " + werte[spalte.SpaltenPosition.Value] + " im Feld " + spalte.Zielspalte + " ist kein gültiges Datum";
                                                zeile.Importieren = false;
                                            }
                                            break;
                                        case TypeCode.Int32:
                                            try
                                            {
                                                wert = werte[spalte.SpaltenPosition.Value];
                                                if (werteUnterHochkomma)
                                                {
                                                    wert = wert.Replace("\"", "");
                                                }
                                                wert = wert.Trim();
                                            }
                                            catch
                                            {
                                                zeile.Fehler = "Zeile " + iRow.ToString() + " die Spalte " + spalte.Zielspalte + " kann nicht gefunden werden";
                                                zeile.Importieren = false;
                                                continue;
                                            }
                                            if (spalte.BeginneImportBeiZeichen != null)
                                            {
                                                wert = wert.Substring((cHelper.VarToInt(spalte.BeginneImportBeiZeichen) - 1));
                                            }
                                            int intval = 0;
                                            // Int32.TryParse with default styles accepts an
                                            // optional sign and surrounding whitespace, rejects
                                            // group separators, and fails on values outside the
                                            // Int32 range.
                                            if (Int32.TryParse(wert, out intval))
                                            {
                                                propertytobewritten.SetValue(zeile, intval);
                                            }
                                            else
                                            {
                                                zeile.Fehler = "Zeile " + iRow.ToString() + " der Wert " + werte[spalte.SpaltenPosition.Value] + " im Feld " + spalte.Zielspalte + " ist kein gültiger Ganzzahlenwert";
                                                zeile.Importieren = false;
                                            }
                                            break;
                                        case TypeCode.Boolean:
                                            try
                                            {
                                                wert = werte[spalte.SpaltenPosition.Value];
                                                if (werteUnterHochkomma)
                                                {
                                                    wert = wert.Replace("\"", "");
                                                }
                                                wert = wert.Trim();
                                            }
                                            catch
                                            {
                                                zeile.Fehler = "Zeile " + iRow.ToString() + " die Spalte " + spalte.Zielspalte + " kann nicht gefunden werden";
                                                zeile.Importieren = false;
                                                continue;
                                            }
                                            if (spalte.BeginneImportBeiZeichen != null)
                                            {
                                                wert = wert.Substring((cHelper.VarToInt(spalte.BeginneImportBeiZeichen) - 1));
                                            }
                                            // Only the exact text "0" becomes false; anything
                                            // else, including an empty field or the word "false",
                                            // is stored as true.
                                            if (wert.Equals("0"))
                                            {
                                                propertytobewritten.SetValue(zeile, false);
                                            }
                                            else
                                            {
                                                propertytobewritten.SetValue(zeile, true);
                                            }
                                            break;
                                        case TypeCode.String:
                                            try
                                            {
                                                wert = werte[spalte.SpaltenPosition.Value];
                                                if (werteUnterHochkomma)
                                                {
                                                    wert = wert.Replace("\"", "");
                                                }
                                                wert = wert.Trim();
                                            }
                                            catch
                                            {
                                                zeile.Fehler = "Zeile " + iRow.ToString() + " die Spalte " + spalte.Zielspalte + " kann nicht gefunden werden";
                                                zeile.Importieren = false;
                                                continue;
                                            }
                                            if (spalte.BeginneImportBeiZeichen != null)
                                            {
                                                wert = wert.Substring((cHelper.VarToInt(spalte.BeginneImportBeiZeichen) - 1));
                                            }
                                            // A value longer than MaxLength is rejected rather
                                            // than shortened, and the property keeps the
                                            // template's value.
                                            if (wert.Length <= spalte.MaxLength)
                                            {
                                                propertytobewritten.SetValue(zeile, wert);
                                            }
                                            else
                                            {
                                                zeile.Fehler = "Zeile " + iRow.ToString() + " der Wert der Spalte " + spalte.Zielspalte + " überschreitet die maximal zulässige Gesamtlänge (" + spalte.MaxLength.ToString() + " Zeichen)";
                                                zeile.Importieren = false;
                                            }
                                            break;
                                    }

                                }
                            }
                        }
                        // Every row within the range is returned, including rows with errors, so
                        // callers must check Importieren on each object.
                        zeile.VorhandeneDatensaetzeUeberschreiben = vorhandeneDatensaetzeUeberschreiben;
                        retVal.Add(zeile);
                    }
                }
                streamReader.Close();
                return retVal;
            }
        }

        /// <summary>
        /// Opens the file with byte-order-mark detection and reads it to the end, so
        /// CurrentEncoding reflects any mark found. If the encoding is still Encoding.Default, the
        /// decoded text is searched for any German umlaut or ß in the form its UTF-8 bytes take
        /// when decoded with Default. A match means the file is treated as UTF-8. Example: under a
        /// single-byte code page, a UTF-8 ä appears as two characters, and that pair is what the
        /// check looks for. Any exception, such as a missing file, returns Encoding.Default.
        /// </summary>
        public static Encoding GetEncoding(string filename)
        {
            try
            {
                using (StreamReader mReader = new StreamReader(filename, Encoding.Default, true))
                {
                    string s = "";
                    if (mReader.Peek() >= 0)
                        s = mReader.ReadToEnd();

                    Encoding mCurrentEncoding = mReader.CurrentEncoding;
                    if (mCurrentEncoding == Encoding.Default)
                    {
                        string swithValue = "ÄÖÜäöüß";
                        bool chkkorrekt = false;
                        for (int i = 0; i < swithValue.Length; i++)
                        {
                            string char76 = swithValue.Substring(i, 1);
                            var chartest = Encoding.Default.GetString(Encoding.UTF8.GetBytes(char76));
                            if (s.Contains(chartest))
                            {
                                chkkorrekt = true;
                                break;
                            }
                        }
                        if (chkkorrekt)
                        {
                            mCurrentEncoding = Encoding.UTF8;
                        }
                    }

                    return mCurrentEncoding;
                }
            }
            catch
            {

                return Encoding.Default;
            }
        }
    }
}
