/*
 * Builds an RTF document piece by piece and can save it or show it in a print preview. Callers set
 * the public Schriftart and Absatz objects, then insert text; each insertion first runs
 * Formatierung, which compares these settings with clones of the last emitted ones and writes only
 * changed RTF control words into the body buffer _sb. Fonts and colours used are collected in
 * Schriftarten and Farben, whose keys are the indexes written into the body. RTFText wraps the
 * body with font and colour tables built from those dictionaries; Drucken and Speichern both read
 * RTFText, so formatting set after the last insertion never reaches the output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using System.IO;
namespace Dorririo.VelreNor.FrameWork.RTF
{
    /// <summary>
    /// Exposed to COM with a dual interface; one instance holds one document, because fonts,
    /// colours, the body and the last emitted formatting all accumulate in its fields across calls.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class clsRTF
    {
        #region öffentliche Variablen
        /// <summary>
        /// Current character format; changes are only written when the next text or blank line is
        /// inserted, where Formatierung compares it field by field with _SchriftartZuletzt.
        /// </summary>
        public clsSchriftart Schriftart = new clsSchriftart();
        /// <summary>
        /// Font table: the key is the number written as \fN. Formatierung adds names with key
        /// Count, so keys run 0, 1, 2 and so on, and RTFText reads them by index from 0 to Count-1,
        /// so keys must stay contiguous.
        /// </summary>
        public Dictionary<int, string> Schriftarten = new Dictionary<int, string>();
        /// <summary>
        /// Colour table: keys start at 1 because RTFText writes an empty entry 0 before the values,
        /// and \cf0 or \highlight0 mean no colour. The first colour used gets key 1, the second key
        /// 2.
        /// </summary>
        public Dictionary<int, Color> Farben = new Dictionary<int, Color>();
        /// <summary>
        /// Current paragraph format; like Schriftart it takes effect at the next insertion, where a
        /// difference from _Absatz_Zuletzt closes the running paragraph and writes the new
        /// settings.
        /// </summary>
        public clsAbsatz Absatz = new clsAbsatz();
        #endregion
        #region private Variablen
        /// <summary>
        /// Holds only the document body; the header, font table, colour table and closing brace are
        /// added each time RTFText is read.
        /// </summary>
        private StringBuilder _sb = new StringBuilder();
        /// <summary>
        /// Null until the first insertion, which makes Formatierung write every active attribute;
        /// afterwards a clone of the last written font, so later edits to Schriftart do not alter
        /// it.
        /// </summary>
        private clsSchriftart _SchriftartZuletzt;
        /// <summary>
        /// Null until the first insertion, so the first paragraph is not preceded by a \par;
        /// afterwards a clone of the last written paragraph settings.
        /// </summary>
        private clsAbsatz _Absatz_Zuletzt = null;
        #endregion
        #region private Konstanten
        /// <summary>
        /// Characters with special meaning in RTF that CheckChar prefixes with a backslash.
        /// </summary>
        static readonly char[] slashable = { '{', '}', '\\' };
        #endregion

        #region public Sub´s in alphabetischer Reihenfolge
        /// <summary>
        /// im RTF-Text wird die angegeben Zeichenfolge eingefügt, der Cursor bleibt in der selben Zeile
        /// </summary>
        /// <param name="pText">einzufügende Zeichenfolge</param>
        public void Text_einfügen(string pText)
        {
            // Text containing Environment.NewLine still ends with a line break here, because the
            // splitting branch of the overload writes \line after every part regardless of
            // bMitUmbruch.
            Text_einfügen(pText, false);
        }
        /// <summary>
        /// im RTF-Text wird eine Leerzeile eingefügt
        /// </summary>
        public void LeerZeile_einfügen()
        {
            // Pending format changes are written first so they apply to what follows the break.
            Formatierung();
            // The exact endings "\line " and "\line\fi0 " matter: Formatierung looks for them to
            // turn a trailing break into a paragraph break. \fi0 is added after the break only
            // while a first-line indent is active.
            if (Absatz.Einzug_Erste_Zeile == 0)
            {
                _sb.AppendLine(@"\line ");
            }
            else
            {
                _sb.AppendLine(@"\line\fi0 ");
            }
        }

        /// <summary>
        /// im RTF-Text wird die angegeben Zeichenfolge inkl Umbruch eingefügt
        /// </summary>
        /// <param name="pText">einzufügende Zeichenfolge</param>
        public void Zeile_einfügen(string pText)
        {
            Text_einfügen(pText, true);
        }

        /// <summary>
        /// im RTF-Text wird die angegeben Zeichenfolge eingefügt evtl inkl Umbruch
        /// </summary>
        /// <param name="value">einzufügende Zeichenfolge</param>
        /// <param name="bMitUmbruch">wenn false: Cursor bleibt in der selben Zeile; wenn true: inkl Umbruch</param>
        void Text_einfügen(string value, bool bMitUmbruch = true)
        {
            // Formatting goes into _sb before the text, so a font change made between two calls
            // starts exactly at the new text.
            Formatierung();

            // Escaping comes before the split; CheckChar leaves carriage return and line feed
            // untouched since both are below 126 and not in slashable.
            value = CheckChar(value);

            if (value.IndexOf(Environment.NewLine) >= 0)
            {
                // StringSplitOptions.None keeps empty parts, so "a" + NewLine + "b" gives "a\line
                // " and "b\line ", and a trailing NewLine adds one more empty line with its own
                // \line.
                foreach (string pZeile in value.Split(new string[] { Environment.NewLine }, StringSplitOptions.None))
                {
                    if (Absatz.Einzug_Erste_Zeile == 0)
                    {
                        _sb.AppendLine(pZeile + @"\line ");
                    }
                    else
                    {
                        _sb.AppendLine(pZeile + @"\line\fi0 ");
                    }
                }
            }
            else
            {
                // Only text without an embedded newline honours bMitUmbruch.
                if (bMitUmbruch)
                {
                    if (Absatz.Einzug_Erste_Zeile == 0)
                    {
                        _sb.AppendLine(value + @"\line ");
                    }
                    else
                    {
                        _sb.AppendLine(value + @"\line\fi0 ");
                    }
                }
                else
                {
                    // No break and no newline: the next insertion continues on the same RTF line.
                    _sb.Append(value);
                }
            }
        }
        #endregion

        #region private Sub´s und Functions in alphabetischer Reihenfolge
        /// <summary>
        /// Absatz und Schriftartformatierung wird in den RTF-Text übertragen, wenn die entsprechenden Eigenschaften geändert wurden
        /// </summary>
        void Formatierung()
        {
            // Set whenever a control word is appended, so one space can end the run of control
            // words before the text that follows.
            bool bGleich = false;
            #region Absatzformatierung
            // clsAbsatz.Equals returns false for null and while bZurückgesetzt is set, so this
            // block runs on the first insertion, after Zurücksetzen, and whenever alignment,
            // indents or tabs differ from the last written paragraph.
            if (!Absatz.Equals(_Absatz_Zuletzt))
            {
                // A paragraph break is only needed when something was already written or a reset
                // was requested; the very first paragraph starts directly after the header's
                // \pard.
                if (!(_Absatz_Zuletzt == null) || Absatz.bZurückgesetzt)
                {
                    // Cleared here so the reset forces just one paragraph break.
                    Absatz.bZurückgesetzt = false;
                    // A break left by the previous insertion is replaced by \par\pard instead of
                    // adding a second break, which would produce an empty line; the Replace range
                    // covers only the six characters of "\line ".
                    if (EndsWith(_sb, @"\line "))
                    {
                        _sb.Replace(@"\line ", @"\par\pard ", _sb.Length - 6, 6);
                    }
                    else if (EndsWith(_sb, @"\line " + Environment.NewLine))
                    {
                        // Offsets 8 and 12 count Environment.NewLine as two characters, so the
                        // replacement starts before the line ending and keeps it; a body ending in
                        // "x\line " plus NewLine becomes "x\par\pard " plus NewLine.
                        _sb.Replace(@"\line ", @"\par\pard ", _sb.Length - 8, 6);
                    }
                    else if (EndsWith(_sb, @"\line\fi0 "))
                    {
                        _sb.Replace(@"\line\fi0 ", @"\par\pard ", _sb.Length - 10, 10);
                    }
                    else if (EndsWith(_sb, @"\line\fi0 " + Environment.NewLine))
                    {
                        _sb.Replace(@"\line\fi0 ", @"\par\pard ", _sb.Length - 12, 10);
                    }
                    else
                    {
                        // No trailing break to reuse, so \par\pard is appended directly and
                        // followed by a newline; \pard restores default paragraph settings, which
                        // is why only non-default ones are written after it.
                        _sb.AppendLine(@"\par\pard ");
                    }
                }
                // Left alignment writes nothing because \pard has already reset to it.
                if (Absatz.Ausrichtung.Equals(eAusrichtung.Zentriert))
                {
                    _sb.Append(@"\qc");
                    bGleich = true;
                }
                else if (Absatz.Ausrichtung.Equals(eAusrichtung.Rechts))
                {
                    _sb.Append(@"\qr");
                    bGleich = true;
                }

                if (Absatz.Einzug != 0)
                {
                    // Indents are stored in millimetres; 10 mm is written as \li567.
                    _sb.Append(@"\li" + MMtoTwips(Absatz.Einzug).ToString());
                    bGleich = true;
                }
                if (Absatz.Einzug_Erste_Zeile != 0)
                {
                    _sb.Append(@"\fi" + MMtoTwips(Absatz.Einzug_Erste_Zeile).ToString());
                    bGleich = true;
                }
                // Sorting mutates Absatz.Tabs itself, and tab stops are written in ascending
                // order; a position added twice is written twice.
                Absatz.Tabs.Sort();
                foreach (int pTab in Absatz.Tabs)
                {
                    _sb.Append(@"\tx" + MMtoTwips(pTab).ToString());
                    bGleich = true;
                }
                // A copy, not a reference, so later edits to Absatz are compared against what was
                // actually written.
                _Absatz_Zuletzt = Absatz.Clone();
            }
            #endregion
            #region Schriftartformatierung
            // clsSchriftart does not override Equals, so this is a reference comparison that is
            // always unequal to the stored clone; the block runs on every call and the field
            // comparisons below decide what gets written.
            if (!Schriftart.Equals(_SchriftartZuletzt))
            {
                // A name not yet in the table gets the next key, then its key is looked up by
                // value; "Arial" used after the default font becomes key 1 and is written as \f1.
                if (_SchriftartZuletzt == null || Schriftart.Name != _SchriftartZuletzt.Name)
                {
                    if (!Schriftarten.ContainsValue(Schriftart.Name))
                    {
                        Schriftarten.Add(Schriftarten.Count, Schriftart.Name);
                    }
                    _sb.Append(@"\f" + Schriftarten.FirstOrDefault(x => x.Value == Schriftart.Name).Key.ToString());
                    bGleich = true;
                }
                if (_SchriftartZuletzt == null || Schriftart.Größe != _SchriftartZuletzt.Größe)
                {
                    // RTF font sizes are in half-points, so size 10 is written as \fs20.
                    _sb.Append(@"\fs" + (Schriftart.Größe * 2).ToString());
                    bGleich = true;
                }

                // On the first insertion only switched-on attributes are written, since the
                // header's \plain has already reset character formatting to the defaults.
                if (_SchriftartZuletzt == null)
                {
                    if (Schriftart.Fett)
                    {
                        _sb.Append(@"\b");
                        bGleich = true;
                    }
                    if (Schriftart.Kursiv)
                    {
                        _sb.Append(@"\i");
                        bGleich = true;
                    }
                    if (Schriftart.Unterstrichen)
                    {
                        _sb.Append(@"\ul");
                        bGleich = true;
                    }
                    if (Schriftart.Durchgestrichen)
                    {
                        _sb.Append(@"\strike");
                        bGleich = true;
                    }
                    if (Schriftart.Farbe != Color.Empty)
                    {
                        if (!Farben.ContainsValue(Schriftart.Farbe))
                        {
                            // Key Count+1 keeps colour keys aligned with their position after the
                            // empty entry 0: with two colours stored, a third gets key 3.
                            Farben.Add(Farben.Count + 1, Schriftart.Farbe);
                        }
                        _sb.Append(@"\cf" + Farben.FirstOrDefault(x => x.Value == Schriftart.Farbe).Key.ToString());
                        bGleich = true;
                    }

                    if (Schriftart.Hintergrund != Color.Empty)
                    {
                        if (!Farben.ContainsValue(Schriftart.Hintergrund))
                        {
                            Farben.Add(Farben.Count + 1, Schriftart.Hintergrund);
                        }
                        _sb.Append(@"\highlight" + Farben.FirstOrDefault(x => x.Value == Schriftart.Hintergrund).Key.ToString());
                        bGleich = true;
                    }
                }
                else
                {
                    if (Schriftart.Fett != _SchriftartZuletzt.Fett)
                    {
                        _sb.Append(@"\b" + (Schriftart.Fett ? "" : "0"));
                        bGleich = true;
                    }
                    if (Schriftart.Kursiv != _SchriftartZuletzt.Kursiv)
                    {
                        _sb.Append(@"\i" + (Schriftart.Kursiv ? "" : "0"));
                        bGleich = true;
                    }
                    if (Schriftart.Unterstrichen != _SchriftartZuletzt.Unterstrichen)
                    {
                        _sb.Append(@"\ul" + (Schriftart.Unterstrichen ? "" : "none"));
                        bGleich = true;
                    }
                    if (Schriftart.Durchgestrichen != _SchriftartZuletzt.Durchgestrichen)
                    {
                        _sb.Append(@"\strike" + (Schriftart.Durchgestrichen ? "" : "0"));
                        bGleich = true;
                    }
                    if (Schriftart.Farbe != _SchriftartZuletzt.Farbe)
                    {
                        // Color.Empty means no colour and is written as table entry 0 rather than
                        // added to Farben; the highlight below follows the same rule.
                        if (Schriftart.Farbe == Color.Empty)
                        {
                            _sb.Append(@"\cf0");
                        }
                        else
                        {
                            if (!Farben.ContainsValue(Schriftart.Farbe))
                            {
                                Farben.Add(Farben.Count + 1, Schriftart.Farbe);
                            }
                            _sb.Append(@"\cf" + Farben.FirstOrDefault(x => x.Value == Schriftart.Farbe).Key.ToString());
                        }
                        bGleich = true;
                    }

                    if (Schriftart.Hintergrund != _SchriftartZuletzt.Hintergrund)
                    {
                        if (Schriftart.Hintergrund == Color.Empty)
                        {
                            _sb.Append(@"\highlight0");
                        }
                        else
                        {
                            if (!Farben.ContainsValue(Schriftart.Hintergrund))
                            {
                                Farben.Add(Farben.Count + 1, Schriftart.Hintergrund);
                            }
                            _sb.Append(@"\highlight" + Farben.FirstOrDefault(x => x.Value == Schriftart.Hintergrund).Key.ToString());
                        }
                        bGleich = true;
                    }
                }
                // Stored after every call, so the next comparison is against the latest written
                // state.
                _SchriftartZuletzt = Schriftart.Clone();
            }
            #endregion

            // The space ends the last control word; without it the text would run into it, so \b
            // followed by Hallo would read as one word \bHallo.
            if (bGleich)
            {
                _sb.Append(" ");
            }
        }

        /// <summary>
        /// übergebener Wert in Millimeter wird in Twips umgerechnet
        /// </summary>
        /// <param name="pMillimeter">Wert in mm</param>
        /// <returns>Twips</returns>
        int MMtoTwips(int pMillimeter)
        {
            // One centimetre is taken as 567 twips; Convert.ToInt32 rounds half to even, so 25 mm
            // gives 1417.5 and becomes 1418.
            return Convert.ToInt32(pMillimeter / 10.0 * 567);
        }

        /// <summary>
        /// überprüft ob der StringBuilder, die übergeben Zeichenfolge am Ende beinhaltet
        /// </summary>
        /// <param name="sb">zu prüfender StringBuilder</param>
        /// <param name="pText">zu suchende Zeichenfolge</param>
        /// <returns>Ergebnis der Prüfung</returns>
        bool EndsWith(StringBuilder sb, string pText)
        {
            // Formatierung only passes control words and line endings here, so the
            // culture-sensitive comparison sees plain ASCII.
            return EndsWith(sb, pText, StringComparison.CurrentCulture);
        }

        /// <summary>
        /// überprüft ob der StringBuilder, die übergeben Zeichenfolge am Ende beinhaltet
        /// </summary>
        /// <param name="sb">zu prüfender StringBuilder</param>
        /// <param name="pText">zu suchende Zeichenfolge</param>
        /// <param name="comparison">Art des Vergleichs</param>
        /// <returns>Ergebnis der Prüfung</returns>
        bool EndsWith(StringBuilder sb, string pText, StringComparison comparison)
        {
            // A builder shorter than the text cannot end with it; the check also keeps the start
            // index passed to ToString from going negative.
            if (sb.Length < pText.Length)
            {
                return false;
            }
            return sb.ToString(sb.Length - pText.Length, pText.Length).Equals(pText, comparison);
        }

        /// <summary>
        /// in der übergebenen Zeichenfolge werden entsprechende Sonderzeichen ersetzt
        /// </summary>
        /// <param name="value">zu überprüfende Zeichenfolge</param>
        /// <returns>Ergbnis</returns>
        string CheckChar(string value)
        {
            // Null and empty strings are returned unchanged.
            if (!string.IsNullOrEmpty(value))
            {
                if (value.IndexOfAny(slashable) >= 0)
                {
                    // The backslash is doubled first; doing it after the braces would double the
                    // backslashes just added, so "a{b" becomes "a\{b" and not "a\\{b".
                    value = value.Replace(@"\", @"\\").Replace("{", @"\{").Replace("}", @"\}");
                }
                bool bCons = false;
                for (int i = 0; i < value.Length; i++)
                {
                    // A first pass only detects whether any character above 125 exists, so text
                    // without one skips building a new string.
                    if (value[i] > 125)
                    {
                        bCons = true;
                        break;
                    }
                }
                if (bCons)
                {
                    StringBuilder bld = new StringBuilder();
                    for (int i = 0; i < value.Length; i++)
                    {
                        // Character codes up to 125 are copied; '~' (126) and everything above it
                        // is written as a Unicode escape.
                        if (value[i] <= 125)
                        {
                            bld.Append(value[i]);
                        }
                        else
                        {
                            bld.Append(@"\u");
                            bld.Append((int)value[i]);
                            bld.Append("?");
                        }
                    }
                    value = bld.ToString();
                }
            }
            return value;
        }
        #endregion

        #region Propertys
        /// <summary>
        /// liefert den RTF-Text
        /// </summary>
        public string RTFText
        {
            get
            {
                // Built fresh on each read from the current tables and body, so reading it changes
                // no state and can be repeated.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(@"{\rtf1\ansi\ansicpg1252\deff0\deflang3079");
                // Whether the table is split over lines only affects layout; one font or none
                // stays on a single line.
                if (Schriftarten.Count > 1)
                {
                    sb.AppendLine(@"{\fonttbl");
                }
                else
                {
                    sb.Append(@"{\fonttbl");
                }
                for (int i = 0; i < Schriftarten.Count; i++)
                {
                    // Every font is declared with \fnil and \fcharset0 under the number that the
                    // body uses in \fN.
                    sb.Append(@"{\f" + i.ToString() + @"\fnil\fcharset0 " + Schriftarten[i] + @";}");
                    if (Schriftarten.Count > 1)
                    {
                        sb.AppendLine();
                    }
                }
                sb.AppendLine("}");
                if (Farben.Count > 0)
                {
                    // The leading ";" is the empty entry 0 that \cf0 and \highlight0 refer to; the
                    // stored colours follow in enumeration order as entries 1, 2 and so on.
                    sb.AppendLine(@"{\colortbl ;");
                }
                else
                {
                    sb.Append(@"{\colortbl ;");
                }
                foreach (Color pFarbe in Farben.Values)
                {
                    sb.AppendFormat(@"\red{0}\green{1}\blue{2};", pFarbe.R, pFarbe.G, pFarbe.B);
                }
                sb.AppendLine("}");
                sb.Append(@"\viewkind4\uc1\pard\plain\f0");
                sb.AppendLine();
                // The body is appended unchanged, so a trailing \line from the last insertion
                // stays in the output.
                sb.Append(_sb.ToString());
                sb.AppendLine("}");
                return sb.ToString();
            }
        }
        #endregion

        #region Internal Class clsSchriftart
        [System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
        public class clsSchriftart
        {
            /// <summary>
            /// Initial values of a new font, captured as its standard by the constructor: Courier
            /// New, size 10, no attributes, no colours.
            /// </summary>
            public string Name = "Courier New";
            public int Größe = 10;
            public bool Fett = false;
            public bool Kursiv = false;
            public bool Unterstrichen = false;
            public bool Durchgestrichen = false;
            public Color Farbe = Color.Empty;
            public Color Hintergrund = Color.Empty;

            /// <summary>
            /// Snapshot that Zurücksetzen restores; clones share the same snapshot object.
            /// </summary>
            clsSchriftart _Standard;

            /// <summary>
            /// definiert aktuelle Schriftart als Standard -> erforderlich für Funktion Zurücksetzen()
            /// </summary>
            public void Standard()
            {
                // Calling this after changing fields makes the new values the target of later
                // resets.
                _Standard = Clone();
            }

            /// <summary>
            /// setzt Schriftart auf Standard zurück
            /// </summary>
            public void Zurücksetzen()
            {
                // Restores every field, including the name, from the snapshot.
                Name = _Standard.Name;
                Größe = _Standard.Größe;
                Fett = _Standard.Fett;
                Kursiv = _Standard.Kursiv;
                Unterstrichen = _Standard.Unterstrichen;
                Durchgestrichen = _Standard.Durchgestrichen;
                Farbe = _Standard.Farbe;
                Hintergrund = _Standard.Hintergrund;
            }

            /// <summary>
            /// liefert eine Kopie der aktuellen Schriftartenformatierung
            /// </summary>
            /// <returns>Objekt einer Schriftartformatierung</returns>
            public clsSchriftart Clone()
            {
                // Uses the constructor flag so no new standard snapshot is taken: the constructor
                // would otherwise call Standard, which calls Clone again and recurses without end.
                clsSchriftart Neu = new clsSchriftart(true)
                {
                    Name = this.Name,
                    Größe = this.Größe,
                    Fett = this.Fett,
                    Kursiv = this.Kursiv,
                    Unterstrichen = this.Unterstrichen,
                    Durchgestrichen = this.Durchgestrichen,
                    Farbe = this.Farbe,
                    Hintergrund = this.Hintergrund,
                    _Standard = this._Standard
                };
                return Neu;
            }

            /// <summary>
            /// Field initializers run before this body, so a normal instance captures the defaults
            /// as its standard.
            /// </summary>
            public clsSchriftart(bool bClone = false)
            {
                if (!bClone)
                {
                    Standard();
                }
            }
        }
        #endregion

        #region Internal Class clsAbsatz
        /// <summary>
        /// Paragraph settings; Equals is overridden so Formatierung can tell whether the paragraph
        /// format changed since it was last written.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
        public class clsAbsatz
        {
            public int Einzug = 0;
            public int Einzug_Erste_Zeile = 0;
            public eAusrichtung Ausrichtung = eAusrichtung.Links;
            internal bool bZurückgesetzt = false;
            internal List<int> Tabs = new List<int>();

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                // A reset paragraph is never equal to anything, which forces Formatierung to start
                // a new paragraph even when the values are unchanged.
                if (bZurückgesetzt)
                {
                    return false;
                }
                // obj is cast directly, so any non-null argument must be a clsAbsatz.
                clsAbsatz pAbsatzZuletzt = (clsAbsatz)obj;
                if (!Ausrichtung.Equals(pAbsatzZuletzt.Ausrichtung))
                {
                    return false;
                }
                if (pAbsatzZuletzt.Einzug != Einzug)
                {
                    return false;
                }
                if (pAbsatzZuletzt.Einzug_Erste_Zeile != Einzug_Erste_Zeile)
                {
                    return false;
                }
                // Tab comparison ignores order but sorts both lists in place as a side effect.
                if (Tabs_unterschiedlich(pAbsatzZuletzt.Tabs))
                {
                    return false;
                }
                return true;
            }
            /// <summary>
            /// liefert eine Kopie der Absatzformatierung
            /// </summary>
            /// <returns>Objekt der Absatzformatierung</returns>
            public clsAbsatz Clone()
            {
                // Tabs are copied into the clone's own list so later Tab_einfügen calls on the
                // original do not change the snapshot, and the reset flag is not carried over.
                clsAbsatz Neu = new clsAbsatz
                {
                    Ausrichtung = this.Ausrichtung,
                    Einzug = this.Einzug,
                    Einzug_Erste_Zeile = this.Einzug_Erste_Zeile
                };
                Neu.Tabs.AddRange(Tabs);
                Neu.bZurückgesetzt = false;
                return Neu;
            }
            /// <summary>
            /// im RTF-Text wird ein angezeigter Tabulator bei Angegebenen mm eingefügt
            /// </summary>
            /// <param name="pMillimeter">Abstand des Tabulators</param>
            public void Tab_einfügen(int pMillimeter)
            {
                // Duplicates and unsorted input are accepted; sorting happens when the paragraph
                // is written or compared.
                Tabs.Add(pMillimeter);
            }
            /// <summary>
            /// prüft, ob übergebenen Tabulatoreinstellungen gleich den derzeitigen eingestellten Werten sind
            /// </summary>
            /// <param name="pTabs">zu prüfender Tabulator Werte</param>
            /// <returns>Ergebnis der Prüfung</returns>
            public bool Tabs_unterschiedlich(List<int> pTabs)
            {
                // Lists of different length differ without sorting; equal lengths are sorted and
                // compared position by position, so {20, 10} equals {10, 20}.
                if (pTabs.Count != Tabs.Count)
                {
                    return true;
                }
                pTabs.Sort();
                Tabs.Sort();
                for (int i = 0; i < Tabs.Count; i++)
                {
                    if (pTabs[i] != Tabs[i])
                    {
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// csetzt den Absatz auf Standardformatierung zurück
            /// </summary>
            public void Zurücksetzen()
            {
                Einzug = 0;
                Einzug_Erste_Zeile = 0;
                Ausrichtung = eAusrichtung.Links;
                Tabs = new List<int>();
                // The flag makes the next insertion close the current paragraph and write the
                // defaults, after which Formatierung clears it.
                bZurückgesetzt = true;
            }
        }
        #endregion

        #region Druckfunktion
        /// <summary>
        /// der derzeitige RTF-Text wird angezeigt (Print-Preview)
        /// </summary>
        public void Drucken()
        {
            // The document is rendered from the current RTFText, so text inserted after this call
            // is not shown.
            pr = new RichTextBoxPrintCtrl();
            pr.Rtf = RTFText;
            document = new PrintDocument();
            // BeginPrint restarts paging at character 0; PrintPage prints one page at a time from
            // where the previous page stopped.
            document.BeginPrint += document_BeginPrint;
            document.PrintPage += document_PrintPage;
            // Margins are in hundredths of an inch, so 30 is 0.3 inch on each side.
            Margins m = new Margins(30, 30, 30, 30);
            document.DefaultPageSettings.Margins = m;
            PrintPreviewDialog pri = new PrintPreviewDialog();
            pri.Document = document;
            pri.WindowState = FormWindowState.Maximized;
            // Zoom 1 shows the preview at 100 percent; ShowDialog blocks until the preview is
            // closed.
            pri.PrintPreviewControl.Zoom = 1;
            pri.ShowDialog();
        }
        private RichTextBoxPrintCtrl pr;
        private PrintDocument document;
        private int checkPrint;
        void document_BeginPrint(object sender, PrintEventArgs e)
        {
            // Reset at each print run, because rendering the preview and printing from it are
            // separate runs over the same document.
            checkPrint = 0;
        }
        void document_PrintPage(object sender, PrintPageEventArgs e)
        {
            // The returned value is used as the start of the next page; paging ends once it
            // reaches TextLength.
            checkPrint = pr.Print(checkPrint, pr.TextLength, e);
            // Determine if there are any more pages to print
            if (checkPrint < pr.TextLength)
            {
                e.HasMorePages = true;
            }
            else
            {
                e.HasMorePages = false;
            }
        }
        #endregion

        #region Speichern
        /// <summary>
        /// der derzeitige RTF-Text wird in die angegebene Datei gespeichert
        /// wird kein Dateiname angegeben, wird ein SaveFileDialog angezeigt, wo der Dateiname von Enduser angegeben wird
        /// </summary>
        /// <param name="pDatei">Dateiname zur Speicherung</param>
        public string Speichern(string pDatei = "")
        {
            // Without a file name the user picks one; cancelling returns string.Empty and writes
            // nothing.
            if (String.IsNullOrEmpty(pDatei))
            {
                SaveFileDialog sf = new SaveFileDialog();
                sf.Filter = "Rich-Text-Dokument (*.rtf)|*.rtf";
                if (sf.ShowDialog() != DialogResult.OK)
                {
                    return string.Empty;
                }
                else
                {
                    pDatei = sf.FileName;
                }
            }
            // An existing file is removed first, so the new text replaces it.
            if (File.Exists(pDatei))
            {
                File.Delete(pDatei);
            }
            StreamWriter sw = File.CreateText(pDatei);
            sw.Write(RTFText);
            // A null character is written after the closing brace of the RTF.
            sw.Write('\0');
            sw.Close();
            // The path actually written is returned, which lets callers learn the name chosen in
            // the dialog.
            return pDatei;
        }
        #endregion
    }
}
