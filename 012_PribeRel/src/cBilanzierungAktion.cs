using QuavoLix;
using RalvaFen;
using static PribeRel.SMST_Win1AFiBu;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;

namespace PribeRel
{
    /// <summary>
    /// Führt die Bilanzierung aus. Diese Ausführung kann Datenbank- sowie Datenbanktabellen- unabhängig erfolgen.
    /// </summary>
    public sealed class cBilanzierungAktion : IDisposable
    {
        // Kennung der Konten-  und Formelzeile.
        public const int C_Key_Konto = -1;
        /// <summary>
        /// GKZNr given to formula rows by initialisieren; the first sum pass skips such rows,
        /// formelBerechnen fills them later, and kontoZuGKZVorhanden treats them as having content
        /// so they are never hidden.
        /// </summary>
        public const int C_Key_Formel = -3;
        /// <summary>
        /// GKZNr of the single column-header row that initialisieren adds first; its WertText holds
        /// the column captions, and the percentage, thousands and deviation passes either skip it
        /// or write fixed labels such as "in %" into it instead of numbers.
        /// </summary>
        public const int C_Key_Ueberschrift = -4;

        /// <summary>
        /// Used in two ways: as GKZNr of the Gewinnvortrag and Gewinnausschüttung rows that
        /// zeilenBerechnen appends to a GuV, and as GKZTyp of the per-year breakdown rows that
        /// createKontoZeile builds when its ergebnisvortrag flag is set.
        /// </summary>
        public const int C_Key_GUVVorJahre = -5;

        // GKZ - Gliederungen.
        public const int C_keine_Gliederung = 0;
        public const int Gliederungskennzahl_TYP_Variable = 0;
        public const int GLIEDERUNGSKENNZAHL_TYP_Formel = 1;
        public const int GLIEDERUNGSKENNZAHL_TYP_Ueberschrift = 2;
        public const int GLIEDERUNGSKENNZAHL_TYP_Formel_100_Prozent = 3;
        public const int GLIEDERUNGSKENNZAHL_TYP_Variable_100_Prozent = 4;
        public const int GLIEDERUNGSKENNZAHL_TYP_Planwert = 5;

        /// <summary>
        /// Die normalen Überschriften bleiben unter TYP = 2. <br/>
        /// GKZ + 100 <br/>
        /// Bsp.: GKZ101 = Ist das Resultat einer Zwischensumme einer Überschrift mit der GKZ-Nummer 1 
        /// </summary>
        public const int GLIEDERUNGSKENNZAHL_TYP_Ueberschrift_Gliederungskennzahl = 100;
        /// <summary>
        /// Es handelt sich um eine normale Formel ziehen +. 
        /// </summary>
        public const int GLIEDERUNGSKENNZAHL_TYP_Summe_Gliederungskennzahl = 101;
        /// <summary>
        /// Bsp.: Es können folgende Variablen nur in eine Formel verwendet werden: SU(101-199)+(5;209) 
        /// </summary>
        public const int GLIEDERUNGSKENNZAHL_TYP_Summe_Gliederungskennzahl_100_Prozent = 102;

        public const string GLIEDERUNGSKENNZAHL_TEXT_Variable = "Variable";

        public const int Gliederungskennzahl_Typ_Ueberschrift_I = 1;
        public const string GLIEDERUNGSKENNZAHL_TEXT_Ueberschrift_I = "Überschrift I";
        public const int Gliederungskennzahl_Typ_Ueberschrift_II = 2;
        public const string GLIEDERUNGSKENNZAHL_TEXT_Ueberschrift_II = "Überschrift II";
        public const int Gliederungskennzahl_Typ_Ueberschrift_III = 3;
        public const string GLIEDERUNGSKENNZAHL_TEXT_Ueberschrift_III = "Überschrift III";
        public const int Gliederungskennzahl_Typ_Ueberschrift_IV = 4;
        public const string GLIEDERUNGSKENNZAHL_TEXT_Ueberschrift_IV = "Überschrift IV";
        public const int Gliederungskennzahl_Typ_Ueberschrift_V = 5;
        public const string GLIEDERUNGSKENNZAHL_TEXT_Ueberschrift_V = "Überschrift V";

        public const int GLIEDERUNGSKENNZAHL_TYP_Summe_Ueberschrift_I = 101;
        public const string GLIEDERUNGSKENNZAHL_TEXT_Summe_Ueberschrift_I = "Summe Überschrift I";
        public const int GLIEDERUNGSKENNZAHL_TYP_Summe_Ueberschrift_II = 102;
        public const string GLIEDERUNGSKENNZAHL_TEXT_Summe_Ueberschrift_II = "Summe Überschrift II";
        public const int GLIEDERUNGSKENNZAHL_TYP_Summe_Ueberschrift_III = 103;
        public const string GLIEDERUNGSKENNZAHL_TEXT_Summe_Ueberschrift_III = "Summe Überschrift III";
        public const int GLIEDERUNGSKENNZAHL_TYP_Summe_Ueberschrift_IV = 104;
        public const string GLIEDERUNGSKENNZAHL_TEXT_Summe_Ueberschrift_IV = "Summe Überschrift IV";
        public const int GLIEDERUNGSKENNZAHL_TYP_Summe_Ueberschrift_V = 105;
        public const string GLIEDERUNGSKENNZAHL_TEXT_Summe_Ueberschrift_V = "Summe Überschrift V";

        /// <summary>
        /// The numeric values are passed as query parameters and compared with GKZ_Auswertung_Typ
        /// in Gliederungskennzahlen and with Typ in Jahresabschluss_Aufbau, so changing them
        /// changes which layout and which accounts are read.
        /// </summary>
        public enum EnumJahresabschluss_Aufbau_Typ
        {
            GuV = 1,
            Bilanz = 2,
            KER = 3,
            Kostenhierarchie = 4,
        }

        public const int JA_Gliederung_GuV = 1;
        public const int JA_Gliederung_Aktiva = 2;
        public const int JA_Gliederung_Passiva = 3;
        public const int JA_Gliederung_KER = 4;
        public const int JA_Gliederung_Kostenhierarchie = 5;
        /// <summary>
        /// Read by werttextdarstellen and planwerttextdarstellen. Nicht prints the absolute amount,
        /// SollHaben appends H to positive amounts and S to all others, PlusMinus prints a leading
        /// minus for negatives. In a Bilanz the PlusMinus choice also triggers the sign flip of
        /// Gliederung 2 rows near the end of zeilenBerechnen.
        /// </summary>
        public enum EnumJahresabschluss_Salden_Ausweisen
        {
            Nicht = 1,
            SollHaben = 2,
            PlusMinus = 3,
        }

        /// <summary>
        /// Chooses whether createKontoZeile puts the account number, the account name or both into
        /// tmpBezeichnung; the separate Kontonummer and Kontobezeichnung fields are filled either
        /// way.
        /// </summary>
        public enum enumKontendarstellen
        {
            KontonummerUndBezeichnung = 0,
            NurKontonummer = 1,
            NurKontobezeichnung = 2,
        }

        /// <summary>
        /// Value stored in AutoNummerierungTyp; initialisieren sets Buchstaben for a Bilanz and
        /// Ziffern for every other type, and autoNummerierungAnwenden branches on it.
        /// </summary>
        public enum enumAutosorttyp
        {
            Ziffern = 0,
            Buchstaben = 1,
        }

        #region -> Private-Fields
        /// <summary>
        /// Connection and settings of the database named by Datenbank, opened by
        /// aktuelleDbVorbereiten. The layout, the account list and the Nettomethode flag come from
        /// here, while the per-period values come from the databases held in zeitraeume.
        /// </summary>
        private SMSDatenbank aktuelleDb = null;
        /// <summary>
        /// Result rows in display order. Every stage appends to, inserts into or removes from this
        /// one list, and Erstellen returns it directly.
        /// </summary>
        private List<JahresabschlussZeile> zeilen = null;
        /// <summary>
        /// Number of value columns. Erstellen sets it from Endedatum (or to 2 for a blank form),
        /// and zeitraumevorbereiten resets it to the number of periods that received a database.
        /// Every loop over Wert, Planwerte and Prozentwerte arrays runs to this count.
        /// </summary>
        private int anzahlZeitraeume = 0;
        /// <summary>
        /// One entry per period with its date range and database, built by zeitraumevorbereiten;
        /// entry i belongs to column i of every row.
        /// </summary>
        private List<ZeitraumNEU> zeitraeume = null;
        /// <summary>
        /// Account Nr values read from Einstellungen in Erstellen (Pflichtkonto_7, Pflichtkonto_6
        /// and the optional Gewinnausschuettung column). Zero means the value was not read, and the
        /// Gewinnausschüttung row is only added when its account is non-zero.
        /// </summary>
        private int Ergebnisvortragkonto = 0;
        private int JahresgewinnVerlustKonto = 0;
        private int GewinnausschuettungKonto = 0;
        /// <summary>
        /// Group row that addKontoZeile creates on first use in a Bilanz to collect account rows
        /// whose GKZ has no row in the layout; it keeps a running total of their values.
        /// </summary>
        private JahresabschlussZeile dummygkz = null;
        #endregion

        #region -> Public-Classes (Zeilen/Werte)
        /// <summary>
        /// One cell of a row for one period: the signed amount, the side it falls on, and the
        /// formatted text that ends up in the output.
        /// </summary>
        public sealed class JahresabschlussWert
        {
            /// <summary>
            /// Signed amount. Positive means a Haben (credit) balance, as computed by
            /// ermittleKontobetrag and ermittleKontobetragGuV, and negative means a Soll balance.
            /// Formula rows store the absolute value here and keep the side in Sollseite.
            /// </summary>
            public double Wert { get; set; }
            /// <summary>
            /// True for the Soll side. createKontoZeile sets it for values of zero or below, and
            /// the sum passes set it for sums that are not above zero.
            /// </summary>
            public bool Sollseite { get; set; }
            public string WertText { get; set; }
        }

        /// <summary>
        /// One output line. It can be the column header, a layout group or formula row, an account
        /// row, or a derived row such as Bilanzgewinn; GKZTyp and GKZNr tell these kinds apart.
        /// </summary>
        public sealed class JahresabschlussZeile
        {
            /// <summary>
            /// Set from b100_Prozent; rows marked this way become the 100 percent bases in
            /// prozentwerteberechnen.
            /// </summary>
            public bool HundertProzent { get; set; }
            public string GKZBezeichnung { get; set; }
            /// <summary>
            /// Key that ties rows together. For layout rows it is the Gliederungskennzahlen Nr, and
            /// for account rows the GKZ the account was assigned to, so summing and insertion match
            /// on it. Negative constants and 0 mark header, formula and synthetic rows.
            /// </summary>
            public int GKZNr { get; set; }
            /// <summary>
            /// The GKZ number as users see it (Gliederungskennzahlen.GKZNr). Formula strings refer
            /// to rows by this value, not by GKZNr.
            /// </summary>
            public int GKZNummer { get; set; }
            /// <summary>
            /// For layout rows, the level 1 to 5 (stored Ebene plus one). Account rows carry
            /// C_Key_Konto and Ergebnisvortrag breakdown rows carry C_Key_GUVVorJahre. The sum and
            /// hiding passes select rows by this value.
            /// </summary>
            public int GKZTyp { get; set; }
            /// <summary>
            /// Gliederung value from the layout position. In a Bilanz shown with PlusMinus, rows
            /// whose value is 2 get their text sign flipped.
            /// </summary>
            public int Gliederung { get; set; }
            /// <summary>
            /// Set from immer_drucken; kontoZuGKZVorhanden keeps such rows even when no account
            /// under them has a balance.
            /// </summary>
            public bool ImmerDrucken { get; set; }
            public string Kontobezeichnung { get; set; }
            public string Kontonummer { get; set; }
            public int KontoNr { get; set; }
            public bool NeueSeite { get; set; }
            /// <summary>
            /// Label without a numbering prefix. autoNummerierungAnwenden rebuilds GKZBezeichnung
            /// from it, the Negatives EK step replaces it inside GKZBezeichnung, and
            /// gewinnfreibetrag finds its rows by it.
            /// </summary>
            public string tmpBezeichnung { get; set; }
            /// <summary>
            /// One cell per period, sized to anzahlZeitraeume when the row is created.
            /// </summary>
            public JahresabschlussWert[] Wert { get; set; }
            /// <summary>
            /// Random id given to layout rows so that parents can refer to their children in
            /// Summenbildungzeilen; account rows keep Guid.Empty.
            /// </summary>
            public Guid Id { get; set; }
            /// <summary>
            /// Ids of the direct children one level deeper, filled at the end of initialisieren.
            /// The heading sum pass adds their values, and kontoZuGKZVorhanden recurses through
            /// them.
            /// </summary>
            public List<Guid> Summenbildungzeilen { get; set; }
            /// <summary>
            /// Level from the layout (0 to 4). Account and synthetic rows keep 0, so the final
            /// level filter in zeilenBerechnen keeps them for any Ebene of 0 or more.
            /// </summary>
            public int Ebene { get; set; }
            /// <summary>
            /// Percentage change of the first column against the second. Filled only when
            /// DifferenzInProzentAktuellVorjahr is on and there are exactly two periods.
            /// </summary>
            public string AbweichungVorjahrAktuell { get; set; }
            // Die beiden zeilen werden gebraucht, wenn der Parameter ProzentaufteilungAufBasisAktiva = true ist.
            public string[] ProzentaufteilungAufBasisAktiva { get; set; }
            /// <summary>
            /// Plan values per period for KER and for a Soll-Ist GuV. Account rows get them from
            /// ermittlePlanwerte; group and formula rows get them from the sum and formula passes.
            /// </summary>
            public double[] Planwerte { get; set; }
            /// <summary>
            /// Per period, a text such as "(25.00/50.00)" with one share per 100 percent base row,
            /// filled by prozentwerteberechnen.
            /// </summary>
            public string[] Prozentwerte { get; set; }
            public string JABGKZ { get; set; }
            public string EBilanzGKZ { get; set; }
            /// <summary>
            /// All columns of the row joined with '|' by the last output pass of zeilenBerechnen.
            /// </summary>
            public string GesamtansichtPipeGetrennt { get; set; }
            /// <summary>
            /// Formula text of a formula row; formelBerechnen splits it on '+'.
            /// </summary>
            public string Formel { get; set; }
            public bool EAHundertProzent { get; set; }
        }

        /// <summary>
        /// Pairs a period's date range with the database that holds its postings; with any provider
        /// other than Access every period shares aktuelleDb.
        /// </summary>
        internal sealed class ZeitraumNEU
        {
            public DateTime Von { get; set; }
            public DateTime Bis { get; set; }
            public SMSDatenbank Datenbank { get; set; }

            public ZeitraumNEU()
            {
            }

            public ZeitraumNEU(DateTime von, DateTime bis, SMSDatenbank datenbank)
            {
                Von = von;
                Bis = bis;
                Datenbank = datenbank;
            }
        }

        /// <summary>
        /// GuV result of one earlier fiscal year, used by aufschluesselnDerErgebnisvortrage to
        /// split the profit carried forward by year.
        /// </summary>
        public sealed class Ergebnisvortraege
        {
            public int VonJahr { get; set; }
            public int BisJahr { get; set; }
            public double Betrag { get; set; }
        }
        #endregion

        #region -> Public-Fields
        /// <summary>
        /// Selects which data method Erstellen runs and which special passes zeilenBerechnen
        /// applies.
        /// </summary>
        public EnumJahresabschluss_Aufbau_Typ AufbauTyp { get; set; }
        /// <summary>
        /// Parallel arrays of period start and end dates; the length of Endedatum sets the column
        /// count. Column 0 is treated as the current period: the thousands pass scales only the
        /// columns from 1 on, and the deviation pass compares column 0 with column 1.
        /// </summary>
        public DateTime[] Beginndatum { get; set; }
        public DateTime[] Endedatum { get; set; }
        /// <summary>
        /// Column captions written into the header row. It must hold at least as many entries as
        /// there are periods, and Erstellen replaces it with SOLL/Haben for a blank form.
        /// </summary>
        public string[] Ueberschriften { get; set; }
        /// <summary>
        /// Nr of the Jahresabschluss_Aufbau layout whose positions initialisieren loads.
        /// </summary>
        public int Aufbaunummer { get; set; }
        /// <summary>
        /// Deepest layout level kept in the output. 5 keeps everything; any other value removes
        /// rows with a larger Ebene at the end of zeilenBerechnen.
        /// </summary>
        public int Ebene { get; set; }
        /// <summary>
        /// When true, group rows without account content are removed and, if enabled, automatic
        /// numbering is applied; numbering is only called on this path.
        /// </summary>
        public bool GKZOhneWerteAusblenden { get; set; }
        /// <summary>
        /// Bilanz only: splits the Ergebnisvortrag account into per-year GuV rows before the
        /// account data is read.
        /// </summary>
        public bool ErgebnisvortragAufschluesseln { get; set; }
        public EnumJahresabschluss_Salden_Ausweisen SaldenDarstellen { get; set; }
        /// <summary>
        /// Blank-form mode: two columns captioned SOLL and Haben, all accounts listed with empty
        /// values, and no calculation pass.
        /// </summary>
        public bool Leerausdruck { get; set; }
        public bool GKZNummerAnzeigen { get; set; }
        /// <summary>
        /// Adds Stapel_Buchungen to Buchungen in the posting queries that loop over both tables,
        /// and adds the Stapel balance columns to the stored-balance formulas.
        /// </summary>
        public bool Stapelbuchungen { get; set; }
        /// <summary>
        /// GuV only: reads plan values for each account and carries them through sums and formulas.
        /// </summary>
        public bool SollIstVergleich { get; set; }
        /// <summary>
        /// Bilanz: restricts postings to EB postings (and the extra Belegkreise), and replaces the
        /// GuV of the profit account with the Verrechnungskonto balance.
        /// </summary>
        public bool Eroeffnungsbilanz { get; set; }
        /// <summary>
        /// Semicolon-separated Belegkreis names added as alternatives to EBBuchung in the
        /// opening-balance filter.
        /// </summary>
        public string ZusaetzlicheEBBelegkreise { get; set; }
        /// <summary>
        /// When false, ermittleKontobetragGuV excludes postings flagged SBBuchung. The flag is also
        /// passed to the GuV calculation behind the Bilanzgewinn and Gewinnfreibetrag rows.
        /// </summary>
        public bool AbschlussbuchungenBeruecksichtigen { get; set; }
        /// <summary>
        /// GuV: appends the Gewinnvortrag and Gewinnausschüttung rows and adds their values into
        /// Bilanzgewinn and into the Gewinnfreibetrag base.
        /// </summary>
        public bool GewinnvortragGuV { get; set; }
        /// <summary>
        /// Adds a percentage deviation column. The values are computed only when exactly two
        /// periods exist, but the output column is appended whenever the flag is set.
        /// </summary>
        public bool DifferenzInProzentAktuellVorjahr { get; set; }
        /// <summary>
        /// Adds a share column relative to the value of the row at index 1 of zeilen; the share is
        /// written into the joined output only for a Bilanz.
        /// </summary>
        public bool ProzentaufteilungAufBasisAktiva { get; set; }
        /// <summary>
        /// Shows every column after the first in thousands, rounded to whole numbers.
        /// </summary>
        public bool VorjahreswerteInTSD { get; set; }
        /// <summary>
        /// File path of the accounting database for Access; connection string for other providers.
        /// </summary>
        public string Datenbank { get; set; }
        public cConnection.enProvider Provider { get; set; }
        /// <summary>
        /// Fiscal-year number used together with MandantNr to pick the Einstellungen row on
        /// non-Access providers.
        /// </summary>
        public int Wirtschaftsjahr { get; set; }
        /// <summary>
        /// Date range of the current database's fiscal year; ermittleDatenbankZuPeriode returns the
        /// current database when a period lies inside it.
        /// </summary>
        public DateTime EinstellungVon { get; set; }
        public DateTime EinstellungBis { get; set; }
        /// <summary>
        /// initialisieren overwrites this from the layout's AutoNummerierung column, and sets it to
        /// false if that read fails.
        /// </summary>
        public bool AutoNummerierung { get; set; }
        public int AutoNummerierungTyp { get; set; }
        /// <summary>
        /// Per-period switches for KER plan values. The KER code reads one entry for every period,
        /// so the array must be at least as long as the period count when AufbauTyp is KER.
        /// </summary>
        public bool[] KERPlanwerte { get; set; }
        /// <summary>
        /// Per-period switches for the percentage columns in GuV and KER; may be null.
        /// prozentwerteberechnen sets every entry to false when the layout has no 100 percent row.
        /// </summary>
        public bool[] Prozentwerte { get; set; }
        public enumKontendarstellen Kontodarstellung { get; set; }
        /// <summary>
        /// GKZNr of the equity row whose label is swapped for NegativesEKBezeichnung when its
        /// first-column value is negative.
        /// </summary>
        public int NegativesEKKennziffer { get; set; }
        public string NegativesEKBezeichnung { get; set; }
        /// <summary>
        /// Removes all account rows from the final output (except in a cost hierarchy), leaving
        /// group, formula and derived rows.
        /// </summary>
        public bool KontenAusblenden { get; set; }
        public bool AusweisGewinnfreibetrag { get; set; }
        /// <summary>
        /// Client number added as a filter to queries on SQL Server.
        /// </summary>
        public int MandantNr { get; set; }
        public bool GuVBilanzgewinnVerlustAusblenden { get; set; }
        /// <summary>
        /// Adds EBBuchung = false to the four balance queries in ermittleKontobetrag.
        /// </summary>
        public bool KEREBBuchungenNichtBeruecksichtigen { get; set; }
        #region Kostenhierachie                
        /// <summary>
        /// Path of the cost-accounting database for Access; for other providers the KoRe connection
        /// reuses Datenbank.
        /// </summary>
        public string KoreDatenbank { get; set; }
        /// <summary>
        /// When set, cost postings are filtered by KoreBelegdatum instead of Belegdatum.
        /// </summary>
        public bool KoreBelegdatum { get; set; }
        public bool Kostenstellendarstellen { get; set; }
        public bool Kostentraegerdarstellen { get; set; }
        /// <summary>
        /// Compared with the Manuell column of cost postings, so only manual or only non-manual
        /// postings are summed.
        /// </summary>
        public bool KoreManuelleBuchungen { get; set; }
        /// <summary>
        /// 0 shows Kuerzel and Bezeichnung, 1 only Bezeichnung, 2 only Kuerzel; see
        /// kostenhierarchieCaption.
        /// </summary>
        public int DarstellungKostenstellen { get; set; }
        #endregion
        #endregion

        #region -> Erstellen, ..
        /// <summary>
        /// Führt die Bilanzierung aus.
        /// </summary>
        public List<JahresabschlussZeile> Erstellen()
        {
            // Opens the database and reads Nettomethode. If anything fails there, the method
            // returns null instead of throwing, so callers must check for null.
            if (!this.aktuelleDbVorbereiten())
                return null;
            // The cost hierarchy does not use the mandatory accounts, so only the other report
            // types read them; a missing Einstellungen row throws below.
            if (this.AufbauTyp != EnumJahresabschluss_Aufbau_Typ.Kostenhierarchie)
            {
                string sql = string.Empty;
                // Access reads the first Einstellungen row without a filter; other providers
                // select the row for MandantNr and Wirtschaftsjahr.
                if (Provider == cConnection.enProvider.Access)
                    sql = "SELECT Pflichtkonto_6, Pflichtkonto_7, Pflichtkonto_Gewinnausschuettung FROM Einstellungen";
                else
                    sql = "SELECT Pflichtkonto_6, Pflichtkonto_7, Pflichtkonto_Gewinnausschuettung FROM Einstellungen WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
                using (var oComEinstellungen = new cCommand(sql, aktuelleDb.Conn))
                {
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        oComEinstellungen.Parameters.Add(new cParameter("@Mandant", MandantNr));
                        oComEinstellungen.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr));
                    }
                    // Only the first row is read. Without a row there are no profit or
                    // carried-forward accounts, so the reader is closed and an exception is
                    // raised.
                    var oDatareaderEinstellungen = oComEinstellungen.ExecuteReader();
                    if (oDatareaderEinstellungen.HasRows)
                    {
                        oDatareaderEinstellungen.Read();
                        Ergebnisvortragkonto = cHelper.VarToInt(oDatareaderEinstellungen["Pflichtkonto_7"]);
                        JahresgewinnVerlustKonto = cHelper.VarToInt(oDatareaderEinstellungen["Pflichtkonto_6"]);
                        // The Gewinnausschuettung column is read only when the table has it;
                        // otherwise the account stays 0 and no Gewinnausschüttung row is produced.
                        if (cHelper.ColumnExist("Einstellungen", "Pflichtkonto_Gewinnausschuettung", aktuelleDb.Conn))
                            GewinnausschuettungKonto = cHelper.VarToInt(oDatareaderEinstellungen["Pflichtkonto_Gewinnausschuettung"]);
                    }
                    else
                    {
                        oDatareaderEinstellungen.Close();
                        throw new Exception("Es konnten keine Pflichtkonten ermittelt werden");
                    }
                    oDatareaderEinstellungen.Close();
                }
            }

            // Each call starts from a fresh row list.
            this.zeilen = new List<JahresabschlussZeile>();
            // A blank form always has two columns (Soll and Haben); otherwise the number of end
            // dates sets the column count.
            if (this.Leerausdruck)
                anzahlZeitraeume = 2;
            else
                this.anzahlZeitraeume = this.Endedatum.GetUpperBound(0) + 1;
            if (Leerausdruck)
            {
                this.Ueberschriften = new string[2];
                Ueberschriften[0] = "SOLL";
                Ueberschriften[1] = "Haben";
            }
            // initialisieren must run after the column count and the captions are set, because it
            // sizes every layout row's Wert array and copies Ueberschriften into the header row.
            this.initialisieren();

            if (Leerausdruck)
            {
                // A blank form lists accounts under their GKZ with empty cells and returns without
                // the sums, formulas and formatting of zeilenBerechnen.
                this.erstelleLeerausdruck();
            }
            else
            {
                // The breakdown rows are inserted before the normal Bilanz accounts; only the
                // first period's start date is used to pick earlier years.
                if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.Bilanz && ErgebnisvortragAufschluesseln)
                    this.aufschluesselnDerErgebnisvortrage(this.Beginndatum[0]);
                // Each branch fills account rows for every period and inserts them under their GKZ
                // rows; none of them computes group values.
                switch (this.AufbauTyp)
                {
                    case EnumJahresabschluss_Aufbau_Typ.Bilanz:
                        this.bilanzdatenErmitteln();
                        break;
                    case EnumJahresabschluss_Aufbau_Typ.GuV:
                        this.guvdatenErmitteln();
                        break;
                    case EnumJahresabschluss_Aufbau_Typ.KER:
                        this.kerdatenErmitteln();
                        break;
                    case EnumJahresabschluss_Aufbau_Typ.Kostenhierarchie:
                        this.kostenhierarchiedatenErmittln();
                        break;
                }
                // Second stage: group sums, formulas, derived rows, percentages, hiding, numbering
                // and the joined text all rely on the account rows being complete.
                this.zeilenBerechnen();
            }
            return zeilen;
        }

        public double GetAktiva()
        {
            return this.getaktivaorpassiva("aktiva");
        }

        public double GetPassiva()
        {
            return this.getaktivaorpassiva("passiva");
        }

        /// <summary>
        /// Searches GKZBezeichnung case-insensitively. When several rows match, the first in
        /// display order wins; 0 is returned when Erstellen has not run or nothing matches. Only
        /// the first column's value is returned.
        /// </summary>
        private double getaktivaorpassiva(string tofind)
        {
            if (this.zeilen != null)
            {
                // GKZBezeichnung is lower-cased for the comparison, so "Summe Aktiva" matches the
                // search text "aktiva".
                JahresabschlussZeile o = this.zeilen.FindAll(x => x.GKZBezeichnung.ToLower().Contains(tofind)).FirstOrDefault();
                if (o != null)
                    return o.Wert[0].Wert;
                else
                    return 0;
            }
            return 0;
        }

        #endregion

        #region Bruttomethode bezahlte Vorsteuer bei Anlagekauf

        /// <summary>
        /// Gross-method correction for the input tax paid on asset purchases, written into the row
        /// with GKZNummer 991 for every period.
        /// </summary>
        private void bruttomethodeBezahlteVstAnlagekauf()
        {
            // Runs only when the layout has a row with GKZNummer 991. Its value is replaced here,
            // after the sum pass and before the formula pass, so formulas that reference 991 use
            // this value.
            JahresabschlussZeile oVSTAnlagekaufZeile = this.zeilen.Find(x => x.GKZNummer == 991);
            if (oVSTAnlagekaufZeile != null)
            {
                var commandText = string.Empty;
                DataTable oDTVorsteuerkonten = null;
                // Each period can live in its own database, so the AfA account list is read again
                // for every period.
                for (int zeitraum = 0; zeitraum < anzahlZeitraeume; zeitraum++)
                {
                    commandText = "SELECT Nr FROM Konten WHERE AFAKonto=@AFAKonto";
                    if (this.Provider == cConnection.enProvider.SQLServer)
                        commandText += " AND Mandant=@Mandant";
                    using (var oComKonten = new cCommand(commandText, zeitraeume[zeitraum].Datenbank.Conn))
                    {
                        oComKonten.Parameters.Add(new cParameter("@AFAKonto", true));
                        if (this.Provider == cConnection.enProvider.SQLServer)
                            oComKonten.Parameters.Add(new cParameter("@Mandant", MandantNr));
                        var oDatareaderKonten = oComKonten.ExecuteReader();
                        oDTVorsteuerkonten = new DataTable();
                        oDTVorsteuerkonten.Load(oDatareaderKonten);
                        oDatareaderKonten.Close();
                    }
                    // Stapel_Buchungen is included only when Stapelbuchungen is set; both tables
                    // use the same column names.
                    int anzahlTabellen = this.Stapelbuchungen ? 2 : 1;
                    double saldo = 0;
                    for (int j = 0; j < anzahlTabellen; j++)
                    {
                        string tabellenname = j == 0 ? "Buchungen" : "Stapel_Buchungen";
                        // For each AfA account, the tax difference (Vorsteuer minus Umsatzsteuer)
                        // is summed separately for debit and credit postings in the period, and
                        // both results are subtracted from saldo, rounding to two places after
                        // each step. Example: a debit side of 190 and a credit side of 10 give
                        // -200.
                        foreach (DataRow row in oDTVorsteuerkonten.Rows)
                        {
                            using (var oComSoll = new cCommand("SELECT SUM(Vorsteuer) - SUM(Umsatzsteuer) FROM " + tabellenname + " WHERE Sollkonto=@Sollkonto AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum)", zeitraeume[zeitraum].Datenbank.Conn))
                            {
                                oComSoll.Parameters.Add(new cParameter("@Sollkonto", cHelper.VarToInt(row["Nr"])));
                                oComSoll.Parameters.Add(new cParameter("@Startdatum", zeitraeume[zeitraum].Von));
                                oComSoll.Parameters.Add(new cParameter("@Enddatum", zeitraeume[zeitraum].Bis));
                                saldo = cHelper.Round(saldo - cHelper.VarToDbl(oComSoll.ExecuteScalar()), 2);
                            }
                            using (var oComHaben = new cCommand("SELECT SUM(Vorsteuer) - SUM(Umsatzsteuer) FROM " + tabellenname + " WHERE Habenkonto=@Habenkonto AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum)", zeitraeume[zeitraum].Datenbank.Conn))
                            {
                                oComHaben.Parameters.Add(new cParameter("@Habenkonto", cHelper.VarToInt(row["Nr"])));
                                oComHaben.Parameters.Add(new cParameter("@Startdatum", zeitraeume[zeitraum].Von));
                                oComHaben.Parameters.Add(new cParameter("@Enddatum", zeitraeume[zeitraum].Bis));
                                saldo = cHelper.Round(saldo - cHelper.VarToDbl(oComHaben.ExecuteScalar()), 2);
                            }
                        }
                    }
                    // The result is stored with two decimals, and a saldo above zero sets
                    // Sollseite.
                    oVSTAnlagekaufZeile.Wert[zeitraum].Wert = saldo;
                    oVSTAnlagekaufZeile.Wert[zeitraum].WertText = this.werttextdarstellen(saldo, 2);
                    if (saldo > 0)
                        oVSTAnlagekaufZeile.Wert[zeitraum].Sollseite = true;
                    else
                        oVSTAnlagekaufZeile.Wert[zeitraum].Sollseite = false;
                }
            }
        }

        #endregion

        #region Bruttomethode USt Zahllast/Erstattung

        /// <summary>
        /// Gross-method VAT payable or refund, written into the row with GKZNummer 992 for every
        /// period.
        /// </summary>
        private void bruttomethodeUStZahllast()
        {
            // Runs only when the layout has a row with GKZNummer 992; like the 991 row, it is
            // overwritten after the sum pass and before formulas.
            JahresabschlussZeile oUStZahllastZeile = this.zeilen.Find(x => x.GKZNummer == 992);
            if (oUStZahllastZeile != null)
            {
                var commandText = string.Empty;
                DataTable oDTZahllastKonto = null;
                for (int zeitraum = 0; zeitraum < anzahlZeitraeume; zeitraum++)
                {
                    // The Zahllast accounts are read per period from that period's database.
                    commandText = "SELECT Nr FROM Konten WHERE Zahllastkonto=@Zahllastkonto";
                    if (this.Provider == cConnection.enProvider.SQLServer)
                        commandText += " AND Mandant=@Mandant";
                    using (var oComKonten = new cCommand(commandText, zeitraeume[zeitraum].Datenbank.Conn))
                    {
                        oComKonten.Parameters.Add(new cParameter("@Zahllastkonto", true));
                        if (this.Provider == cConnection.enProvider.SQLServer)
                            oComKonten.Parameters.Add(new cParameter("@Mandant", MandantNr));
                        var oDatareaderKonten = oComKonten.ExecuteReader();
                        oDTZahllastKonto = new DataTable();
                        oDTZahllastKonto.Load(oDatareaderKonten);
                        oDatareaderKonten.Close();
                    }
                    int anzahlTabellen = this.Stapelbuchungen ? 2 : 1;
                    double saldo = 0;
                    double saldoeigenverbrauch = 0;
                    for (int j = 0; j < anzahlTabellen; j++)
                    {
                        string tabellenname = j == 0 ? "Buchungen" : "Stapel_Buchungen";
                        foreach (DataRow row in oDTZahllastKonto.Rows)
                        {
                            // Debits to a Zahllast account add to saldo and credits subtract from
                            // it, counting only postings whose counter account has one of the
                            // kinds listed in the IN clause. Example: debits of 500 and credits of
                            // 800 give -300.
                            using (var oComSoll = new cCommand("SELECT SUM(Sollbetrag) FROM " + tabellenname + " WHERE Sollkonto=@Sollkonto AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND Habenkonto_Sachkontoart IN (6,7,8,9,15,16)", zeitraeume[zeitraum].Datenbank.Conn))
                            {
                                oComSoll.Parameters.Add(new cParameter("@Sollkonto", cHelper.VarToInt(row["Nr"])));
                                oComSoll.Parameters.Add(new cParameter("@Startdatum", zeitraeume[zeitraum].Von));
                                oComSoll.Parameters.Add(new cParameter("@Enddatum", zeitraeume[zeitraum].Bis));
                                saldo = cHelper.Round(saldo + cHelper.VarToDbl(oComSoll.ExecuteScalar()), 2);
                            }
                            using (var oComHaben = new cCommand("SELECT SUM(Habenbetrag) FROM " + tabellenname + " WHERE Habenkonto=@Habenkonto AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND Sollkonto_Sachkontoart IN (6,7,8,9,15,16)", zeitraeume[zeitraum].Datenbank.Conn))
                            {
                                oComHaben.Parameters.Add(new cParameter("@Habenkonto", cHelper.VarToInt(row["Nr"])));
                                oComHaben.Parameters.Add(new cParameter("@Startdatum", zeitraeume[zeitraum].Von));
                                oComHaben.Parameters.Add(new cParameter("@Enddatum", zeitraeume[zeitraum].Bis));
                                saldo = cHelper.Round(saldo - cHelper.VarToDbl(oComHaben.ExecuteScalar()), 2);
                            }
                        }
                    }
                    // The Eigenverbrauch correction of the same period is added before the value
                    // is stored. Example: -300 plus a correction of -14 gives -314.
                    saldoeigenverbrauch = this.bruttomethodeEigenverbrauch(zeitraum);
                    saldo = cHelper.Round(saldo + saldoeigenverbrauch, 2);
                    oUStZahllastZeile.Wert[zeitraum].Wert = saldo;
                    oUStZahllastZeile.Wert[zeitraum].WertText = this.werttextdarstellen(saldo, 2);
                    if (saldo > 0)
                        oUStZahllastZeile.Wert[zeitraum].Sollseite = true;
                    else
                        oUStZahllastZeile.Wert[zeitraum].Sollseite = false;
                }
            }
        }

        // Zusätzlich zur Bruttomethode muss für jeden Zeitraum der Eigenverbrauch (nur echter Eigenverbrach an AK-Kostenkonten) beachtet werden
        private double bruttomethodeEigenverbrauch(int zr)
        {
            // Same pattern as the other gross-method queries: the flagged accounts come from the
            // period's database, and both posting tables are scanned when Stapelbuchungen is set.
            var commandText = "SELECT Nr FROM Konten WHERE Eigenverbrauch=@Eigenverbrauch";
            if (this.Provider == cConnection.enProvider.SQLServer)
                commandText += " AND Mandant=@Mandant";
            DataTable odtEigenverbrauchKonten = null;
            using (var oComEigenverbrauchKonten = new cCommand(commandText, zeitraeume[zr].Datenbank.Conn))
            {
                oComEigenverbrauchKonten.Parameters.Add(new cParameter("@Eigenverbrauch", true));
                if (this.Provider == cConnection.enProvider.SQLServer)
                    oComEigenverbrauchKonten.Parameters.Add(new cParameter("@Mandant", MandantNr));
                var oDatareaderEigenverbrauchKonten = oComEigenverbrauchKonten.ExecuteReader();
                odtEigenverbrauchKonten = new DataTable();
                odtEigenverbrauchKonten.Load(oDatareaderEigenverbrauchKonten);
                oDatareaderEigenverbrauchKonten.Close();
            }
            int anzahlTabellen = this.Stapelbuchungen ? 2 : 1;
            double differenzEigenverbrauch = 0;
            for (int j = 0; j < anzahlTabellen; j++)
            {
                string tabellenname = j == 0 ? "Buchungen" : "Stapel_Buchungen";
                foreach (DataRow zeileEigenverbrauchKonto in odtEigenverbrauchKonten.Rows)
                {
                    using (var oComSoll = new cCommand("SELECT SUM(Umsatzsteuer) FROM " + tabellenname + " WHERE Sollkonto=@Sollkonto AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum)", zeitraeume[zr].Datenbank.Conn))
                    {
                        oComSoll.Parameters.Add(new cParameter("@Sollkonto", cHelper.VarToInt(zeileEigenverbrauchKonto["Nr"])));
                        oComSoll.Parameters.Add(new cParameter("@Startdatum", zeitraeume[zr].Von));
                        oComSoll.Parameters.Add(new cParameter("@Enddatum", zeitraeume[zr].Bis));
                        // Umsatzsteuer on debits to these accounts lowers the result, and
                        // Umsatzsteuer on credits raises it. Example: debit tax of 19 and credit
                        // tax of 5 give -14.
                        differenzEigenverbrauch = cHelper.Round(differenzEigenverbrauch - cHelper.VarToDbl(oComSoll.ExecuteScalar()), 2);
                    }
                    using (var oComHaben = new cCommand("SELECT SUM(Umsatzsteuer) FROM " + tabellenname + " WHERE Habenkonto=@Habenkonto AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum)", zeitraeume[zr].Datenbank.Conn))
                    {
                        oComHaben.Parameters.Add(new cParameter("@Habenkonto", cHelper.VarToInt(zeileEigenverbrauchKonto["Nr"])));
                        oComHaben.Parameters.Add(new cParameter("@Startdatum", zeitraeume[zr].Von));
                        oComHaben.Parameters.Add(new cParameter("@Enddatum", zeitraeume[zr].Bis));
                        differenzEigenverbrauch = cHelper.Round(differenzEigenverbrauch + cHelper.VarToDbl(oComHaben.ExecuteScalar()), 2);
                    }
                }
            }
            return differenzEigenverbrauch;
        }
        #endregion

        #region -> kerdatenErmitteln()
        /// <summary>
        /// Zusammenstellung der KER-Datenzeilen.
        /// </summary>
        private void kerdatenErmitteln()
        {
            double[] correctednumbers;
            string[] werttext;
            int[] kennziffer;
            double kontowert = 0;
            int kontonr;
            bool hasrows = false;
            int gkz = -1;
            bool hasrowsPW = false;
            bool hasrowsPWZeitraum = false;
            double[] correctednumberPlanwert;

            // Resolves a database for each period first; the loops below rely on zeitraeume and on
            // the possibly reduced anzahlZeitraeume.
            this.zeitraumevorbereiten();
            // Accounts assigned to a KER GKZ, one row per Kontonummer.
            var resultTable = this.ermittleKontenDerAuswertung();
            foreach (DataRow rowkonto in resultTable.Rows)
            {
                kontowert = 0;
                hasrows = false;
                correctednumbers = new double[this.anzahlZeitraeume];
                werttext = new string[this.anzahlZeitraeume];
                kennziffer = new int[this.anzahlZeitraeume];
                correctednumberPlanwert = new double[this.anzahlZeitraeume];
                hasrowsPWZeitraum = false;
                // Accounts whose KER GKZ has no row in the loaded layout are skipped entirely, so
                // addKontoZeile always finds a row to insert under.
                bool gkzYesOrNo = this.zeilen.FindAll(x => x.GKZNr == cHelper.VarToInt(rowkonto["Gliederungskennzahl_KER"])).Count > 0;
                if (gkzYesOrNo)
                {
                    for (int zeitraum = 0; zeitraum < anzahlZeitraeume; zeitraum++)
                    {
                        // On Access a period may be a separate file in which the same account has
                        // a different Nr, so the Nr is looked up again by Kontonummer; other
                        // providers share one table.
                        if (this.Provider == cConnection.enProvider.Access)
                            kontonr = ermittleKontoNrZuKontoInWJ(cHelper.VarToString(rowkonto["Kontonummer"]), cHelper.VarToInt(rowkonto["Nr"]), zeitraum);
                        else
                            kontonr = cHelper.VarToInt(rowkonto["Nr"]);
                        // For the profit account, the value is the period's GuV result from
                        // cGuVZuZeitpunktAktion rather than its own postings.
                        if (kontonr == JahresgewinnVerlustKonto)
                        {
                            cGuVZuZeitpunktAktion oGuVZuZeitpunktAktion = new cGuVZuZeitpunktAktion();
                            kontowert += oGuVZuZeitpunktAktion.ErmittleGuVZuZeitpunkt(this.zeitraeume[zeitraum].Datenbank.Conn, this.Beginndatum[zeitraum], this.Endedatum[zeitraum], this.Stapelbuchungen, true, this.MandantNr, true);
                        }
                        else
                        {
                            // Other accounts take their net credit-minus-debit posting balance for
                            // the period.
                            kontowert = this.ermittleKontobetrag(this.zeitraeume[zeitraum].Datenbank, kontonr, this.Beginndatum[zeitraum], this.Endedatum[zeitraum], string.Empty);
                        }
                        // A column is filled only for a non-zero value. Zero columns keep
                        // kennziffer 0, so createKontoZeile leaves them blank.
                        if (kontowert != 0)
                        {
                            hasrows = true;
                            gkz = cHelper.VarToInt(rowkonto["Gliederungskennzahl_KER"]);
                            correctednumbers[zeitraum] = kontowert;
                            kennziffer[zeitraum] = cHelper.VarToInt(rowkonto["Gliederungskennzahl_KER"]);
                            werttext[zeitraum] = this.werttextdarstellen(kontowert);
                        }
                        #region -> KER-Planwerte
                        // With plan values switched on for this period, a non-zero plan value also
                        // keeps the account in the output even when its actual value is zero. The
                        // plan lookup uses the Nr from the account list, not the per-period Nr.
                        if (this.KERPlanwerte[zeitraum])
                        {
                            hasrowsPW = true;
                            correctednumberPlanwert[zeitraum] = this.ermittlePlanwerte(cHelper.VarToInt(rowkonto["Nr"]), this.zeitraeume[zeitraum], out hasrowsPWZeitraum);
                            if (correctednumberPlanwert[zeitraum] != 0)
                            {
                                hasrows = true;
                                gkz = cHelper.VarToInt(rowkonto["Gliederungskennzahl_KER"]);
                                correctednumbers[zeitraum] = kontowert;
                                kennziffer[zeitraum] = cHelper.VarToInt(rowkonto["Gliederungskennzahl_KER"]);
                                werttext[zeitraum] = this.werttextdarstellen(kontowert);
                            }
                        }
                        #endregion
                    }
                    // One row per account under its KER GKZ; plan values are attached once
                    // hasrowsPW has been set.
                    if (hasrows)
                    {
                        JahresabschlussZeile oKZ = createKontoZeile(gkz, kennziffer, gkz.ToString(), cHelper.VarToInt(rowkonto["Nr"]), cHelper.VarToString(rowkonto["Kontonummer"]), cHelper.VarToString(rowkonto["Bezeichnung"]), correctednumbers, werttext);
                        if (hasrowsPW)
                            oKZ.Planwerte = correctednumberPlanwert;
                        this.addKontoZeile(oKZ);
                    }
                }
            }
        }
        #endregion

        #region -> guvdatenErmitteln()
        /// <summary>
        /// Zusammenstellung der GuV-Datenzeilen.
        /// </summary>
        private void guvdatenErmitteln()
        {
            double[] durchbuchungsbetrag;
            string[] durchbuchungstext;
            int[] kennziffer;
            double durchbuchung = 0;
            int kontonr;
            bool hasrows = false;
            int gliederungskennzahlhaben = -1;
            int gliederungskennzahlsoll = -2;
            double[] planwert;

            this.zeitraumevorbereiten();
            // Accounts whose Haben or Soll GKZ belongs to a GuV layout, sorted by Kontonummer
            // descending. addKontoZeile inserts each directly below its GKZ row, so the final
            // order under a GKZ is ascending.
            var resultTable = this.ermittleKontenDerAuswertung();
            foreach (DataRow row in resultTable.Rows)
            {
                hasrows = false;
                // -1 and -2 start out different, so equality further down means both sides
                // resolved to the same GKZ; a side that never occurs stays negative.
                gliederungskennzahlhaben = -1;
                gliederungskennzahlsoll = -2;
                durchbuchungsbetrag = new double[this.anzahlZeitraeume];
                durchbuchungstext = new string[this.anzahlZeitraeume];
                kennziffer = new int[this.anzahlZeitraeume];
                planwert = new double[this.anzahlZeitraeume];
                for (int zeitraum = 0; zeitraum < anzahlZeitraeume; zeitraum++)
                {
                    durchbuchung = 0;

                    // On Access the account Nr is resolved per period file, as in
                    // kerdatenErmitteln.
                    if (this.Provider == cConnection.enProvider.Access)
                        kontonr = ermittleKontoNrZuKontoInWJ(cHelper.VarToString(row["Kontonummer"]), cHelper.VarToInt(row["Nr"]), zeitraum);
                    else
                        kontonr = cHelper.VarToInt(row["Nr"]);

                    // Net balance from the P&L query, which handles non-deductible tax separately
                    // and, under the gross method, Eigenverbrauch tax.
                    durchbuchung = ermittleKontobetragGuV(this.zeitraeume[zeitraum].Datenbank, kontonr, this.Beginndatum[zeitraum], this.Endedatum[zeitraum], cHelper.VarToBool(row["Nicht_abziehbar_ReverseCharge"]), cHelper.VarToBool(row["Eigenverbrauch"]));
                    if (durchbuchung != 0)
                    {
                        hasrows = true;
                        durchbuchungsbetrag[zeitraum] = durchbuchung;
                        // The sign picks the GKZ: a credit balance goes to
                        // Gliederungskennzahl_Haben and a debit balance to
                        // Gliederungskennzahl_Soll. kennziffer records, per column, which GKZ the
                        // value belongs to.
                        if (durchbuchung > 0)
                        {
                            kennziffer[zeitraum] = cHelper.VarToInt(row["Gliederungskennzahl_Haben"]);
                            gliederungskennzahlhaben = kennziffer[zeitraum];
                            durchbuchungstext[zeitraum] = this.werttextdarstellen(durchbuchung);
                        }
                        else
                        {
                            kennziffer[zeitraum] = cHelper.VarToInt(row["Gliederungskennzahl_Soll"]);
                            gliederungskennzahlsoll = kennziffer[zeitraum];
                            durchbuchungstext[zeitraum] = this.werttextdarstellen(durchbuchung);
                        }
                    }

                    // A non-zero plan value keeps an account with zero actuals in the output. The
                    // GKZ is then chosen by the sign of the actual value, so a zero actual goes to
                    // the Soll GKZ.
                    if (this.SollIstVergleich)
                    {
                        bool sollbetrag;
                        planwert[zeitraum] = this.ermittlePlanwerte(cHelper.VarToInt(row["Nr"]), this.zeitraeume[zeitraum], out sollbetrag);
                        if (planwert[zeitraum] != 0)
                        {
                            hasrows = true;
                            if (durchbuchung > 0)
                            {
                                kennziffer[zeitraum] = cHelper.VarToInt(row["Gliederungskennzahl_Haben"]);
                                gliederungskennzahlhaben = kennziffer[zeitraum];
                                durchbuchungstext[zeitraum] = this.werttextdarstellen(durchbuchung);
                            }
                            else
                            {
                                kennziffer[zeitraum] = cHelper.VarToInt(row["Gliederungskennzahl_Soll"]);
                                gliederungskennzahlsoll = kennziffer[zeitraum];
                                durchbuchungstext[zeitraum] = this.werttextdarstellen(durchbuchung);
                            }
                        }
                    }
                }
                if (hasrows)
                {
                    JahresabschlussZeile kontozeile;
                    // The same GKZ on both sides gives one row. Otherwise one row is built for
                    // each side that occurred, and createKontoZeile shows in each only the columns
                    // whose kennziffer matches. Example: column 0 at +100 to Haben GKZ 12 and
                    // column 1 at -50 to Soll GKZ 7 give a GKZ 7 row with only column 1 and a GKZ
                    // 12 row with only column 0.
                    if (gliederungskennzahlhaben == gliederungskennzahlsoll)
                    {
                        kontozeile = createKontoZeile(gliederungskennzahlsoll, kennziffer, gliederungskennzahlsoll.ToString(), cHelper.VarToInt(row["Nr"]), cHelper.VarToString(row["Kontonummer"]), cHelper.VarToString(row["Bezeichnung"]), durchbuchungsbetrag, durchbuchungstext);
                        if (this.SollIstVergleich)
                            kontozeile.Planwerte = planwert;
                        this.addKontoZeile(kontozeile);
                    }
                    else
                    {
                        if (gliederungskennzahlsoll >= 0)
                        {
                            kontozeile = createKontoZeile(gliederungskennzahlsoll, kennziffer, gliederungskennzahlsoll.ToString(), cHelper.VarToInt(row["Nr"]), cHelper.VarToString(row["Kontonummer"]), cHelper.VarToString(row["Bezeichnung"]), durchbuchungsbetrag, durchbuchungstext);
                            if (this.SollIstVergleich)
                                kontozeile.Planwerte = planwert;
                            this.addKontoZeile(kontozeile);
                        }
                        if (gliederungskennzahlhaben >= 0)
                        {
                            kontozeile = createKontoZeile(gliederungskennzahlhaben, kennziffer, gliederungskennzahlhaben.ToString(), cHelper.VarToInt(row["Nr"]), cHelper.VarToString(row["Kontonummer"]), cHelper.VarToString(row["Bezeichnung"]), durchbuchungsbetrag, durchbuchungstext);
                            if (this.SollIstVergleich)
                                kontozeile.Planwerte = planwert;
                            this.addKontoZeile(kontozeile);
                        }
                    }
                }
            }
        }
        #endregion

        #region -> bilanzdatenErmitteln()
        /// <summary>
        /// Zusammenstellung der Bilanz-Datenzeilen.
        /// </summary>
        private void bilanzdatenErmitteln()
        {
            double[] wert;
            string[] werttext;
            int[] kennziffer;
            string ebbilanzquery = string.Empty;
            double durchbuchung = 0;
            int kontonr;
            bool nullsaldo = false;
            bool hasrows = false;
            int gliederungskennzahlhaben = -1;
            int gliederungskennzahlsoll = -2;

            // Periods first, then the Bilanz accounts of the layout, sorted as in
            // guvdatenErmitteln.
            this.zeitraumevorbereiten();
            var resultTable = this.ermittleKontenDerAuswertung();
            // For an opening balance, every posting query gets an extra filter that keeps only EB
            // postings or postings of the listed Belegkreise.
            if (this.Eroeffnungsbilanz)
            {
                ebbilanzquery = " AND (EBBuchung=@EBBuchungTrue";
                if (!string.IsNullOrEmpty(this.ZusaetzlicheEBBelegkreise))
                {
                    string[] zusaetzlichebelegkreise = this.ZusaetzlicheEBBelegkreise.Split(';');
                    for (int i = 0; i < zusaetzlichebelegkreise.GetUpperBound(0); i++)
                    {
                        // Belegkreis names are written into the SQL as literals, with single
                        // quotes doubled.
                        ebbilanzquery += " OR Belegkreis='" + zusaetzlichebelegkreise[i].Trim().Replace("'", "''") + "'";
                    }
                }
                ebbilanzquery += ")";
            }
            foreach (DataRow row in resultTable.Rows)
            {
                hasrows = false;
                gliederungskennzahlhaben = -1;
                gliederungskennzahlsoll = -2;
                wert = new double[this.anzahlZeitraeume];
                werttext = new string[this.anzahlZeitraeume];
                kennziffer = new int[this.anzahlZeitraeume];
                for (int zeitraum = 0; zeitraum < anzahlZeitraeume; zeitraum++)
                {
                    durchbuchung = 0;
                    if (this.Provider == cConnection.enProvider.Access)
                        kontonr = ermittleKontoNrZuKontoInWJ(cHelper.VarToString(row["Kontonummer"]), cHelper.VarToInt(row["Nr"]), zeitraum);
                    else
                        kontonr = cHelper.VarToInt(row["Nr"]);
                    // The profit account shows the result, not just its own postings.
                    if (kontonr == JahresgewinnVerlustKonto)
                    {
                        // For an opening balance, the Verrechnungskonto balance stands in for the
                        // result.
                        if (this.Eroeffnungsbilanz)
                        {
                            durchbuchung += this.ermittleVerrechnungskontoSaldo(this.zeitraeume[zeitraum].Datenbank);
                        }
                        else
                        {
                            // Otherwise the value is the period's GuV result plus the account's
                            // own postings in the period, using the period database's
                            // Nettomethode.
                            cGuVZuZeitpunktAktion ogvzz = new cGuVZuZeitpunktAktion();
                            durchbuchung += ogvzz.ErmittleGuVZuZeitpunkt(this.zeitraeume[zeitraum].Datenbank.Conn, this.Beginndatum[zeitraum], this.Endedatum[zeitraum], this.Stapelbuchungen, true, this.MandantNr, this.zeitraeume[zeitraum].Datenbank.Nettomethode);
                            durchbuchung += this.ermittleKontobetrag(this.zeitraeume[zeitraum].Datenbank, kontonr, this.Beginndatum[zeitraum], this.Endedatum[zeitraum], ebbilanzquery);
                        }
                    }
                    else
                    {
                        durchbuchung = this.ermittleKontobetrag(this.zeitraeume[zeitraum].Datenbank, kontonr, this.Beginndatum[zeitraum], this.Endedatum[zeitraum], ebbilanzquery);
                    }
                    // Accounts flagged to appear with a zero balance still get a row; a zero is
                    // treated as a Soll value below.
                    nullsaldo = this.kontoMitNullsaldoAufBilanz(kontonr, this.zeitraeume[zeitraum].Datenbank);
                    if (durchbuchung != 0 || nullsaldo)
                    {
                        hasrows = true;
                        wert[zeitraum] = durchbuchung;
                        if (durchbuchung > 0)
                        {
                            kennziffer[zeitraum] = cHelper.VarToInt(row["Gliederungskennzahl_Haben"]);
                            gliederungskennzahlhaben = kennziffer[zeitraum];
                            werttext[zeitraum] = this.werttextdarstellen(durchbuchung);
                        }
                        else
                        {
                            kennziffer[zeitraum] = cHelper.VarToInt(row["Gliederungskennzahl_Soll"]);
                            gliederungskennzahlsoll = kennziffer[zeitraum];
                            werttext[zeitraum] = this.werttextdarstellen(durchbuchung);
                        }
                    }
                }
                if (hasrows)
                {
                    // Rows are created with the same Haben/Soll split as in guvdatenErmitteln.
                    if (gliederungskennzahlhaben == gliederungskennzahlsoll)
                        addKontoZeile(createKontoZeile(gliederungskennzahlsoll, kennziffer, gliederungskennzahlsoll.ToString(), cHelper.VarToInt(row["Nr"]), cHelper.VarToString(row["Kontonummer"]), cHelper.VarToString(row["Bezeichnung"]), wert, werttext));
                    else
                    {
                        if (gliederungskennzahlsoll >= 0)
                            addKontoZeile(createKontoZeile(gliederungskennzahlsoll, kennziffer, gliederungskennzahlsoll.ToString(), cHelper.VarToInt(row["Nr"]), cHelper.VarToString(row["Kontonummer"]), cHelper.VarToString(row["Bezeichnung"]), wert, werttext));
                        if (gliederungskennzahlhaben >= 0)
                            addKontoZeile(createKontoZeile(gliederungskennzahlhaben, kennziffer, gliederungskennzahlhaben.ToString(), cHelper.VarToInt(row["Nr"]), cHelper.VarToString(row["Kontonummer"]), cHelper.VarToString(row["Bezeichnung"]), wert, werttext));
                    }
                }
            }
        }
        #endregion

        #region -> kostenhierarchiedatenErmittln()
        /// <summary>
        /// Builds one row per cost centre or cost object, summing its cost postings for every
        /// period.
        /// </summary>
        private void kostenhierarchiedatenErmittln()
        {
            // Asks zeitraumevorbereiten to open the cost-accounting database of each Access period
            // as well.
            this.zeitraumevorbereiten(true);
            double[] wert;
            string[] werttext;
            int[] kennziffer;
            bool hasrows = false;
            double durchbuchung = 0;
            int gliederungskennzahlhaben = -1;
            int gliederungskennzahlsoll = -2;
            var commandKoReEinzelplaetze = string.Empty;
            var commandKoReKostentraeger = string.Empty;
            // Access reads cost centres or cost objects from the KoRe file of the first period
            // through an external database reference; other providers join tables in one database
            // and filter by Mandant. Both queries return the same column aliases, with InfoTyp 1
            // for cost centres and 2 for cost objects.
            if (this.Provider == cConnection.enProvider.Access)
            {
                commandKoReEinzelplaetze = "SELECT myKoRe.Nr AS KoReNr, 0 AS KontoNr, myKoRe.Nummer AS InfoNummer, myKoRe.Kuerzel AS InfoKuerzel, myKoRe.Bezeichnung AS InfoBezeichnung, myKoRe.GKZ AS GKZNr, 1 AS InfoTyp FROM Gliederungskennzahlen INNER JOIN [;database=" + zeitraeume[0].Datenbank.KoReDBPfad + "].Kostenstellen AS myKoRe ON Gliederungskennzahlen.Nr = myKoRe.GKZ";
                commandKoReKostentraeger = "SELECT myKoRe.Nr AS KoReNr, 0 AS KontoNr, myKoRe.Nummer AS InfoNummer, myKoRe.Kuerzel AS InfoKuerzel, myKoRe.Bezeichnung AS InfoBezeichnung, myKoRe.GKZ AS GKZNr, 2 as InfoTyp FROM Gliederungskennzahlen INNER JOIN [;database=" + zeitraeume[0].Datenbank.KoReDBPfad + "].Kostentraeger AS myKoRe ON Gliederungskennzahlen.Nr = myKoRe.GKZ";
            }
            else
            {
                commandKoReEinzelplaetze = "SELECT Kostenstellen.Nr AS KoReNr, 0 AS KontoNr, Kostenstellen.Nummer AS InfoNummer, Kostenstellen.Kuerzel AS InfoKuerzel, Kostenstellen.Bezeichnung AS InfoBezeichnung, Kostenstellen.GKZ AS GKZNr, 1 AS InfoTyp FROM Gliederungskennzahlen INNER JOIN Kostenstellen ON Gliederungskennzahlen.Nr = Kostenstellen.GKZ WHERE Kostenstellen.Mandant=" + this.MandantNr.ToString();
                commandKoReKostentraeger = "SELECT Kostentraeger.Nr AS KoReNr, 0 AS KontoNr, Kostentraeger.Nummer AS InfoNummer, Kostentraeger.Kuerzel AS InfoKuerzel, Kostentraeger.Bezeichnung AS InfoBezeichnung, Kostentraeger.GKZ AS GKZNr, 2 as InfoTyp FROM Gliederungskennzahlen INNER JOIN Kostentraeger ON Gliederungskennzahlen.Nr = Kostentraeger.GKZ WHERE Kostentraeger.Mandant=" + this.MandantNr.ToString();
            }
            var commandText = string.Empty;
            // Cost centres win when both flags are set. The sort keys differ per provider because
            // of the table alias.
            if (this.Kostenstellendarstellen)
            {
                if (this.Provider == cConnection.enProvider.Access)
                    commandText = commandKoReEinzelplaetze + " ORDER BY myKoRe.Nummer, myKoRe.Kuerzel, myKoRe.Bezeichnung";
                else
                    commandText = commandKoReEinzelplaetze + " ORDER BY Nummer, Kuerzel, Gliederungskennzahlen.Bezeichnung";
            }
            else if (this.Kostentraegerdarstellen)
            {
                if (this.Provider == cConnection.enProvider.Access)
                    commandText = commandKoReKostentraeger + " ORDER BY myKoRe.Nummer, myKoRe.Kuerzel, myKoRe.Bezeichnung";
                else
                    commandText = commandKoReKostentraeger + " ORDER BY Nummer, Kuerzel, Gliederungskennzahlen.Bezeichnung";
            }

            // The list is read from the main connection; each cost sum below runs on the period's
            // KoRe connection.
            DataSet oDataset = new DataSet();
            using (var oCom = new cCommand(commandText, aktuelleDb.Conn))
            {
                using (cDataAdapter oDA = new cDataAdapter(oCom))
                {
                    oDA.Fill(oDataset);
                }
            }

            foreach (DataRow row in oDataset.Tables[0].Rows)
            {
                hasrows = false;
                gliederungskennzahlhaben = -1;
                gliederungskennzahlsoll = -2;
                wert = new double[this.anzahlZeitraeume];
                werttext = new string[this.anzahlZeitraeume];
                kennziffer = new int[this.anzahlZeitraeume];
                string sqlKOReTransaktionen = string.Empty;
                string tableboxKOreBuchungen = string.Empty;
                for (int zeitraum = 0; zeitraum < anzahlZeitraeume; zeitraum++)
                {
                    durchbuchung = 0;

                    // The derived table normalises cost postings. When HabenkontoSachkontoart is 3
                    // or 4, the credit-side account fields and a credit amount are used, otherwise
                    // the debit side; the Fix flag then splits the amounts into Soll/Haben and
                    // fixed/variable columns. KoreBelegdatum chooses which date becomes
                    // myBelegdatum.
                    if (cHelper.VarToInt(row["InfoTyp"]) == 1)
                    {
                        tableboxKOreBuchungen = "(SELECT Kosten_Buchungen.Nr, Kosten_Buchungen.Manuell, Kosten_Buchungen.BuchungNr, Kosten_Buchungen.SplitNr, Kosten_Buchungen.Stapel, Kosten_Buchungen.Belegkreis, Kosten_Buchungen.Belegnummer, Kosten_Buchungen.Buchungstext," + (this.KoreBelegdatum ? "Kosten_Buchungen.KoreBelegdatum" : "Kosten_Buchungen.Belegdatum") + " AS myBelegdatum, " + cHelper.BoolToDatenbankBool(true, this.Provider) + " AS IsKostenstelle, Kosten_Buchungen_Positionen.KostenstelleNr AS myKostenstelleNr, Kostenstellen.Nummer AS myKostenstelleNummer, Kostenstellen.Kuerzel AS myKostenstelleKuerzel, Kostenstellen.Bezeichnung AS myKostenstelleBezeichnung, IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,HabenkontoSachkontoart,SollkontoSachkontoart) AS mySachkontoart, IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,HabenkontoNr,SollkontoNr) AS myKontoNr, IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,Habenkontonummer,Sollkontonummer) AS myKontoNummer, IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,Habenkontobezeichnung,Sollkontobezeichnung) AS myKontoBezeichnung, IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,HabenkontoGemeinkostenart,SollkontoGemeinkostenart) AS myGemeinkostenart, IIf(Fix=" + cHelper.BoolToDatenbankBool(true, this.Provider) + ",0,IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,0,Kosten_Buchungen_Positionen.Betrag)) AS mySollVariabel, IIf(Fix=" + cHelper.BoolToDatenbankBool(true, this.Provider) + " ,0,IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,Kosten_Buchungen_Positionen.Betrag,0)) AS myHabenVariabel, IIf(Fix=" + cHelper.BoolToDatenbankBool(true, this.Provider) + " ,IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,0,Kosten_Buchungen_Positionen.Betrag),0) AS mySollFix, IIf(Fix=" + cHelper.BoolToDatenbankBool(true, this.Provider) + ",IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,Kosten_Buchungen_Positionen.Betrag,0),0) AS myHabenFix, Kostenstellen.GKZ AS myGKZ FROM Kosten_Buchungen INNER JOIN (Kostenstellen INNER JOIN Kosten_Buchungen_Positionen ON Kostenstellen.Nr = Kosten_Buchungen_Positionen.KostenstelleNr) ON Kosten_Buchungen.Nr = Kosten_Buchungen_Positionen.KostenNr WHERE Kosten_Buchungen_Positionen.KostenstelleNr>0)";
                    }
                    else
                    {
                        tableboxKOreBuchungen = "(SELECT Kosten_Buchungen.Nr, Kosten_Buchungen.Manuell, Kosten_Buchungen.BuchungNr, Kosten_Buchungen.SplitNr, Kosten_Buchungen.Stapel, Kosten_Buchungen.Belegkreis, Kosten_Buchungen.Belegnummer, Kosten_Buchungen.Buchungstext, " + (this.KoreBelegdatum ? "Kosten_Buchungen.KoreBelegdatum" : "Kosten_Buchungen.Belegdatum") + " AS myBelegdatum, False AS IsKostenstelle, Kosten_Buchungen_Positionen.KostentraegerNr AS myKostenstelleNr, Kostentraeger.Nummer AS myKostenstelleNummer, Kostentraeger.Kuerzel AS myKostenstelleKuerzel, Kostentraeger.Bezeichnung AS myKostenstelleBezeichnung, IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,HabenkontoSachkontoart,SollkontoSachkontoart) AS mySachkontoart, IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,HabenkontoNr,SollkontoNr) AS myKontoNr, IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,Habenkontonummer,Sollkontonummer) AS myKontoNummer, IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,Habenkontobezeichnung,Sollkontobezeichnung) AS myKontoBezeichnung, IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,HabenkontoGemeinkostenart,SollkontoGemeinkostenart) AS myGemeinkostenart, IIf(Fix=" + cHelper.BoolToDatenbankBool(true, this.Provider) + ",0,IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,0,Kosten_Buchungen_Positionen.Betrag)) AS mySollVariabel, IIf(Fix=" + cHelper.BoolToDatenbankBool(true, this.Provider) + ",0,IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,Kosten_Buchungen_Positionen.Betrag,0)) AS myHabenVariabel, IIf(Fix=" + cHelper.BoolToDatenbankBool(true, this.Provider) + ",IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,0,Kosten_Buchungen_Positionen.Betrag),0) AS mySollFix, IIf(Fix=" + cHelper.BoolToDatenbankBool(true, this.Provider) + ",IIf(HabenkontoSachkontoart=3 Or HabenkontoSachkontoart=4,Kosten_Buchungen_Positionen.Betrag,0),0) AS myHabenFix, Kostentraeger.GKZ AS myGKZ FROM Kosten_Buchungen INNER JOIN (Kostentraeger INNER JOIN Kosten_Buchungen_Positionen ON Kostentraeger.Nr = Kosten_Buchungen_Positionen.KostentraegerNr) ON Kosten_Buchungen.Nr = Kosten_Buchungen_Positionen.KostenNr WHERE Kosten_Buchungen_Positionen.KostentraegerNr>0)";
                    }
                    // SQL Server requires an alias on a derived table in FROM, so one is added
                    // there.
                    if (this.Provider == cConnection.enProvider.SQLServer)
                        tableboxKOreBuchungen += " AS DerivedTbl";

                    // The sum of (Soll - Haben) is negated, so net credits come out positive like
                    // account balances. Example: Soll 700 and Haben 200 give -500.
                    sqlKOReTransaktionen = "SELECT SUM((mySollVariabel+mySollFix) - (myHabenVariabel+myHabenFix)) *-1 AS mySumme FROM " + tableboxKOreBuchungen + " ";
                    sqlKOReTransaktionen += "WHERE myKostenstelleNr=" + cHelper.VarToInt(row["KoReNr"]).ToString();
                    // Without Stapelbuchungen only postings with Stapel = false count. The KoRe
                    // number is written into the SQL as an integer.
                    if (!this.Stapelbuchungen) sqlKOReTransaktionen += " AND Stapel=@Stapel ";
                    sqlKOReTransaktionen += " AND myBelegdatum>=@Startdatum AND myBelegdatum<=@Enddatum AND Manuell=@ManuelleBuchungen";
                    using (var oComKostenstellenBetrag = new cCommand(sqlKOReTransaktionen, zeitraeume[zeitraum].Datenbank.KoreConn))
                    {
                        if (!this.Stapelbuchungen)
                            oComKostenstellenBetrag.Parameters.Add(new cParameter("@Stapel", false));
                        oComKostenstellenBetrag.Parameters.Add(new cParameter("@Startdatum", zeitraeume[zeitraum].Von));
                        oComKostenstellenBetrag.Parameters.Add(new cParameter("@Enddatum", zeitraeume[zeitraum].Bis));
                        oComKostenstellenBetrag.Parameters.Add(new cParameter("@ManuelleBuchungen", this.KoreManuelleBuchungen));
                        durchbuchung = cHelper.Round(cHelper.VarToDbl(oComKostenstellenBetrag.ExecuteScalar()), 2);
                    }
                    // Every cost object gets a value for every period, even a zero sum. Because
                    // both branches below record the same GKZNr, the account-style split ends with
                    // a single row per cost object whenever that GKZ is non-negative.
                    hasrows = true;
                    wert[zeitraum] = durchbuchung;
                    if (durchbuchung > 0)
                    {
                        kennziffer[zeitraum] = cHelper.VarToInt(row["GKZNr"]);
                        gliederungskennzahlhaben = kennziffer[zeitraum];
                        werttext[zeitraum] = this.werttextdarstellen(durchbuchung);
                    }
                    else
                    {
                        kennziffer[zeitraum] = cHelper.VarToInt(row["GKZNr"]);
                        gliederungskennzahlsoll = kennziffer[zeitraum];
                        werttext[zeitraum] = this.werttextdarstellen(durchbuchung);
                    }
                }
                if (hasrows)
                {
                    int infotyp = 0;
                    string kennziffer2 = string.Empty;
                    string nr = string.Empty;
                    // kostenhierarchieCaption returns the id and the two label parts, which
                    // createKontoZeile stores as KontoNr, Kontonummer and Kontobezeichnung.
                    this.kostenhierarchieCaption(this.Kostenstellendarstellen, this.Kostentraegerdarstellen, cHelper.VarToInt(row["KontoNr"]), cHelper.VarToInt(row["KoReNr"]), cHelper.VarToString(row["Infonummer"]), cHelper.VarToString(row["InfoKuerzel"]), cHelper.VarToString(row["InfoBezeichnung"]), ref infotyp, ref kennziffer2, ref nr);
                    if (gliederungskennzahlhaben == gliederungskennzahlsoll)
                        addKontoZeile(createKontoZeile(gliederungskennzahlsoll, kennziffer, gliederungskennzahlsoll.ToString(), infotyp, kennziffer2, nr, wert, werttext));
                    else
                    {
                        if (gliederungskennzahlsoll >= 0)
                            addKontoZeile(createKontoZeile(gliederungskennzahlsoll, kennziffer, gliederungskennzahlsoll.ToString(), infotyp, kennziffer2, nr, wert, werttext));
                        if (gliederungskennzahlhaben >= 0)
                            addKontoZeile(createKontoZeile(gliederungskennzahlhaben, kennziffer, gliederungskennzahlhaben.ToString(), infotyp, kennziffer2, nr, wert, werttext));
                    }
                }
            }
        }

        /// <summary>
        /// Fills the ref outputs: nr always becomes the KoRe id, and info1/info2 become the label
        /// parts chosen by DarstellungKostenstellen. For a value outside 0 to 2, info1 keeps the
        /// number and info2 stays as passed in.
        /// </summary>
        private void kostenhierarchieCaption(bool kostenstellen, bool kostentraeger, int kontonr, int korenr, string infonummer, string infokuerzel, string infobezeichnung, ref int nr, ref string info1, ref string info2)
        {
            nr = korenr;
            info1 = infonummer;
            switch (DarstellungKostenstellen)
            {
                case 0:
                    info1 = infokuerzel;
                    info2 = infobezeichnung;
                    break;
                case 1:
                    info1 = string.Empty;
                    info2 = infobezeichnung;
                    break;
                case 2:
                    info1 = infokuerzel;
                    info2 = string.Empty;
                    break;
            }
        }
        #endregion

        #region -> zeilenBerechnen()
        /// <summary>
        /// 2. Stufe (Ebene): Summenzeilen, Formelzeilen und Prozentzeilen.
        /// </summary>
        private void zeilenBerechnen()
        {
            // Accumulators reused for every group row and cleared after each one.
            var summenergebnis = new double[anzahlZeitraeume];
            var summenergebnisplanwert = new double[anzahlZeitraeume];
            // These two arrays hold the Gewinnvortrag and Gewinnausschüttung values per period, so
            // that the Bilanzgewinn and Gewinnfreibetrag rows can add them later.
            var vorsteuerAnlagekoreEB = new double[anzahlZeitraeume];
            var ustFZLast = new double[anzahlZeitraeume];

            #region -> Summenzeilen
            // Group rows are handled from level 5 up to level 1. Each group row sums only the
            // account rows with its own GKZNr, so the order of levels does not change this pass;
            // children are added in the next pass.
            int tiefe = 5;
            while (tiefe > 0)
            {
                foreach (JahresabschlussZeile summengkzzeile in this.zeilen.FindAll(x => x.GKZTyp == tiefe))
                {
                    // Formula rows and GKZNr 0 rows (such as the unassigned-accounts group) are
                    // not summed here.
                    if (summengkzzeile.GKZNr != C_Key_Formel && summengkzzeile.GKZNr != C_keine_Gliederung)
                    {
                        var ebene = this.zeilen.FindAll(x => x.GKZNr == summengkzzeile.GKZNr && x.GKZTyp == -1);
                        for (int zeitraum = 0; zeitraum < anzahlZeitraeume; zeitraum++)
                        {
                            foreach (JahresabschlussZeile row in ebene)
                            {
                                // Each account value is rounded to two places before it is added.
                                // Example: accounts of 100.004 and 50 give 150.00 for the group.
                                summenergebnis[zeitraum] += cHelper.Round(row.Wert[zeitraum].Wert, 2);
                                // Plan values are summed only for KER columns with plan values
                                // switched on, or for a GuV with Soll-Ist comparison.
                                if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.KER && this.KERPlanwerte[zeitraum])
                                    summenergebnisplanwert[zeitraum] += row.Planwerte[zeitraum];

                                if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.GuV && this.SollIstVergleich)
                                    summenergebnisplanwert[zeitraum] += row.Planwerte[zeitraum];
                            }
                            summengkzzeile.Wert[zeitraum].Wert = cHelper.Round(summenergebnis[zeitraum], 2);
                            // A positive sum is a Haben balance (Sollseite false); zero and
                            // negative sums are Soll.
                            if (summenergebnis[zeitraum] > 0)
                            { 
                                summengkzzeile.Wert[zeitraum].WertText = this.werttextdarstellen(summenergebnis[zeitraum]);
                                summengkzzeile.Wert[zeitraum].Sollseite = false;
                            }
                            else
                            {
                                summengkzzeile.Wert[zeitraum].WertText = this.werttextdarstellen(summenergebnis[zeitraum]);
                                summengkzzeile.Wert[zeitraum].Sollseite = true;
                            }
                            summenergebnis[zeitraum] = 0;
                            if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.KER && this.KERPlanwerte[zeitraum])
                            {
                                // Group rows have no Planwerte before this point, so the array is
                                // created on first use.
                                if (summengkzzeile.Planwerte == null)
                                    summengkzzeile.Planwerte = new double[anzahlZeitraeume];
                                summengkzzeile.Planwerte[zeitraum] = summenergebnisplanwert[zeitraum];
                                summenergebnisplanwert[zeitraum] = 0;
                            }
                            if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.GuV && this.SollIstVergleich)
                            {
                                if (summengkzzeile.Planwerte == null)
                                    summengkzzeile.Planwerte = new double[anzahlZeitraeume];
                                summengkzzeile.Planwerte[zeitraum] = summenergebnisplanwert[zeitraum];
                                summenergebnisplanwert[zeitraum] = 0;
                            }
                        }
                    }
                }
                tiefe--;
            }
            #endregion
            #region -> Summenbildung Überschriften
            // Adds each row's direct children into it, deepest rows first, so a child already
            // holds its own descendants when its parent adds it. Example: a level 3 row of 40 with
            // level 4 children of 10 and 5 becomes 55 before its level 2 parent adds 55.
            foreach (JahresabschlussZeile summenberechnungzeile in this.zeilen.OrderByDescending(x => x.Ebene))
            {
                if (summenberechnungzeile.Summenbildungzeilen != null)
                {
                    foreach (Guid guid in summenberechnungzeile.Summenbildungzeilen)
                    {
                        // Children are looked up by Id, and an id without a row is skipped.
                        var summierungzeile = this.zeilen.Find(x => x.Id == guid);
                        if (summierungzeile != null)
                        {
                            for (int zeitraum = 0; zeitraum < anzahlZeitraeume; zeitraum++)
                            {
                                summenberechnungzeile.Wert[zeitraum].Wert = cHelper.Round(summenberechnungzeile.Wert[zeitraum].Wert + summierungzeile.Wert[zeitraum].Wert, 2);
                                if (summenberechnungzeile.Wert[zeitraum].Wert > 0)
                                {
                                    summenberechnungzeile.Wert[zeitraum].WertText = this.werttextdarstellen(summenberechnungzeile.Wert[zeitraum].Wert);
                                    summenberechnungzeile.Wert[zeitraum].Sollseite = false;
                                }
                                else
                                {
                                    summenberechnungzeile.Wert[zeitraum].WertText = this.werttextdarstellen(summenberechnungzeile.Wert[zeitraum].Wert);
                                    summenberechnungzeile.Wert[zeitraum].Sollseite = true;
                                }
                                // Children's plan values are added under the same conditions as in
                                // the first pass.
                                if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.KER && this.KERPlanwerte[zeitraum])
                                    summenberechnungzeile.Planwerte[zeitraum] += summierungzeile.Planwerte[zeitraum];

                                if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.GuV && this.SollIstVergleich)
                                    summenberechnungzeile.Planwerte[zeitraum] += summierungzeile.Planwerte[zeitraum];
                            }
                        }
                    }
                }
            }
            #endregion
            #region -> GuV - Spezialbeahandlung ab 2009 bereits getätigter Anlagekauf EB -> VOrsteuer;(873=991) AHK-Conto; USt Zahllast/Erstattung
            // Only for a GuV on a database that does not use the Nettomethode.
            if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.GuV && !this.aktuelleDb.Nettomethode)
            {
                this.bruttomethodeBezahlteVstAnlagekauf();
                this.bruttomethodeUStZahllast();
            }

            #endregion
            #region -> Formelzeilen
            // True when any KER column has plan values, so formula plan values are computed once
            // per formula row.
            bool kerplanwert = false;
            if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.KER)
            {
                for (int zeitraum = 0; zeitraum < anzahlZeitraeume; zeitraum++)
                {
                    if (this.KERPlanwerte[zeitraum])
                    {
                        kerplanwert = true;
                        break;
                    }
                }
            }
            // Formula rows are evaluated after all group sums, so every group total they reference
            // is final.
            var formelzeile = this.zeilen.FindAll(x => x.GKZNr == C_Key_Formel);
            foreach (JahresabschlussZeile row in formelzeile)
            {
                if (!string.IsNullOrEmpty(row.Formel))
                {
                    var wert = this.formelBerechnen(row.Formel);
                    for (int zeitraum = 0; zeitraum < anzahlZeitraeume; zeitraum++)
                    {
                        // The cell holds the absolute value. The side is kept in Sollseite (a
                        // positive result is Haben) and the signed result is passed to
                        // werttextdarstellen for the text.
                        row.Wert[zeitraum].Wert = Math.Abs(wert[zeitraum]);
                        if (wert[zeitraum] > 0)
                        {
                            row.Wert[zeitraum].Sollseite = false;
                            row.Wert[zeitraum].WertText = this.werttextdarstellen(wert[zeitraum]);
                        }
                        else
                        {
                            row.Wert[zeitraum].Sollseite = true;
                            row.Wert[zeitraum].WertText = this.werttextdarstellen(wert[zeitraum]);
                        }
                    }
                    if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.KER)
                    {
                        if (kerplanwert)
                        {
                            row.Planwerte = this.formelBerechnenFuerPlanwerte(row.Formel);
                        }
                    }

                    if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.GuV && this.SollIstVergleich)
                    {
                        row.Planwerte = this.formelBerechnenFuerPlanwerte(row.Formel);
                    }
                }
            }
            #endregion
            #region -> GuV Gewinnvortrag
            // Appends a Gewinnvortrag row to the end of the list. It is labelled with the
            // Ergebnisvortrag account's name and number, or with a fixed text when the account is
            // not found.
            if (AufbauTyp == EnumJahresabschluss_Aufbau_Typ.GuV && this.GewinnvortragGuV)
            {
                var kontonummer = string.Empty;
                var bezeichnung = string.Empty;
                this.getKontoDetails(this.Ergebnisvortragkonto, zeitraeume[0].Datenbank, ref kontonummer, ref bezeichnung);
                if (string.IsNullOrEmpty(kontonummer))
                    bezeichnung = "Gewinn-/Verlustvortrag aus dem Vorjahr";
                else
                    bezeichnung = bezeichnung + " (" + kontonummer + ")";
                var ergebnisvortrag = new JahresabschlussZeile();
                ergebnisvortrag.GKZNr = C_Key_GUVVorJahre;
                ergebnisvortrag.GKZBezeichnung = bezeichnung;
                ergebnisvortrag.tmpBezeichnung = bezeichnung;
                ergebnisvortrag.GKZTyp = 2;
                ergebnisvortrag.KontoNr = 0;
                ergebnisvortrag.Kontonummer = string.Empty;
                ergebnisvortrag.Kontobezeichnung = string.Empty;
                ergebnisvortrag.Gliederung = 0;
                ergebnisvortrag.Wert = new JahresabschlussWert[this.anzahlZeitraeume];
                for (int zeitraum = 0; zeitraum < this.anzahlZeitraeume; zeitraum++)
                {
                    // For each period, the account's stored balance from that period's database.
                    var saldo = this.getSaldoErgebnisvortragskontoFuerGUVAuswertung(zeitraeume[zeitraum].Datenbank);
                    vorsteuerAnlagekoreEB[zeitraum] = saldo;
                    ergebnisvortrag.Wert[zeitraum] = new JahresabschlussWert();
                    ergebnisvortrag.Wert[zeitraum].Wert = saldo;
                    ergebnisvortrag.Wert[zeitraum].WertText = this.werttextdarstellen(saldo);
                }
                this.zeilen.Add(ergebnisvortrag);
                // A Gewinnausschüttung row follows only when a Gewinnausschuettung account is
                // configured.
                if (this.GewinnausschuettungKonto != 0)
                {
                    kontonummer = string.Empty;
                    bezeichnung = string.Empty;
                    this.getKontoDetails(this.GewinnausschuettungKonto, zeitraeume[0].Datenbank, ref kontonummer, ref bezeichnung);
                    if (string.IsNullOrEmpty(kontonummer))
                        bezeichnung = "Gewinnausschüttung";
                    else
                        bezeichnung = bezeichnung + " (" + kontonummer + ")";
                    var gewinnausschuettung = new JahresabschlussZeile();
                    gewinnausschuettung.GKZNr = C_Key_GUVVorJahre;
                    gewinnausschuettung.GKZBezeichnung = bezeichnung;
                    gewinnausschuettung.tmpBezeichnung = bezeichnung;
                    gewinnausschuettung.GKZTyp = 2;
                    gewinnausschuettung.KontoNr = 0;
                    gewinnausschuettung.Kontonummer = string.Empty;
                    gewinnausschuettung.Gliederung = 0;
                    gewinnausschuettung.Wert = new JahresabschlussWert[this.anzahlZeitraeume];
                    for (int zeitraum = 0; zeitraum < this.anzahlZeitraeume; zeitraum++)
                    {
                        var saldo = this.getGewinnAusschuettung(zeitraeume[zeitraum].Datenbank);
                        ustFZLast[zeitraum] = saldo;
                        gewinnausschuettung.Wert[zeitraum] = new JahresabschlussWert();
                        gewinnausschuettung.Wert[zeitraum].Wert = saldo;
                        gewinnausschuettung.Wert[zeitraum].WertText = this.werttextdarstellen(saldo);
                    }
                    this.zeilen.Add(gewinnausschuettung);
                }
            }
            #endregion
            #region -> Prozentdifferenz
            // Share of each row relative to zeilen[1], which at this point is the first row after
            // the header, computed per period. The header row gets "in %" as its caption instead.
            if (ProzentaufteilungAufBasisAktiva)
            {
                foreach (JahresabschlussZeile zeile in zeilen)
                {
                    if (zeile.GKZNr != C_Key_Ueberschrift)
                    {
                        zeile.ProzentaufteilungAufBasisAktiva = new string[anzahlZeitraeume];
                        for (int zeitraum = 0; zeitraum < anzahlZeitraeume; zeitraum++)
                        {
                            var gesamtaktivawert = zeilen[1].Wert[zeitraum].Wert;
                            // Share = |value| * 100 / base, made negative for Soll rows and
                            // rounded to two places. Example: a Haben row of 2500 against a base
                            // of 10000 gives 25.00, and a Soll row of the same size gives -25.00.
                            // A zero value or zero base gives 0.00.
                            if (zeile.Wert[zeitraum].Wert != 0 && gesamtaktivawert != 0)
                            {
                                if (zeile.Wert[zeitraum].Sollseite)
                                    zeile.ProzentaufteilungAufBasisAktiva[zeitraum] = string.Format("{0:n2}", cHelper.Round((Math.Abs(zeile.Wert[zeitraum].Wert) * 100 * -1) / gesamtaktivawert, 2));
                                else
                                    zeile.ProzentaufteilungAufBasisAktiva[zeitraum] = string.Format("{0:n2}", cHelper.Round((Math.Abs(zeile.Wert[zeitraum].Wert) * 100) / gesamtaktivawert, 2));
                            }
                            else
                            {
                                zeile.ProzentaufteilungAufBasisAktiva[zeitraum] = string.Format("{0:n2}", 0);
                            }
                        }
                    }
                    else
                    {
                        zeile.ProzentaufteilungAufBasisAktiva = new string[anzahlZeitraeume];
                        for (int zeitraum = 0; zeitraum < anzahlZeitraeume; zeitraum++)
                        {
                            zeile.ProzentaufteilungAufBasisAktiva[zeitraum] = "in %";
                        }
                    }
                }
            }
            #endregion
            #region -> Prozentdifferenz Aktuell - Vorjahr
            // Column 0 is compared with column 1, and the formula depends on which side each value
            // lies.
            if (DifferenzInProzentAktuellVorjahr && anzahlZeitraeume == 2)
            {
                foreach (JahresabschlussZeile zeile in zeilen)
                {
                    if (zeile.GKZNr != C_Key_Ueberschrift)
                    {
                        double diff = 0;
                        double summe = 0;
                        // Both Soll: (|cur| - |prev|) / |prev|. Both Haben: (cur - prev) / |prev|.
                        // Mixed sides: (|cur| + |prev|) / |prev|. Example: both Haben, 1200 and
                        // 1000 give 0.2, which the P2 format prints as 20.00 %.
                        if (zeile.Wert[0].Sollseite && zeile.Wert[1].Sollseite)
                        {
                            diff = cHelper.Round(Math.Abs(zeile.Wert[0].Wert) - Math.Abs(zeile.Wert[1].Wert), 2);
                            summe = diff / (Math.Abs(zeile.Wert[1].Wert));
                            zeile.AbweichungVorjahrAktuell = string.Format("{0:P2}", summe);
                        }
                        else if (!zeile.Wert[0].Sollseite && !zeile.Wert[1].Sollseite)
                        {
                            diff = cHelper.Round(zeile.Wert[0].Wert - zeile.Wert[1].Wert, 2);
                            summe = diff / (Math.Abs(zeile.Wert[1].Wert));
                            zeile.AbweichungVorjahrAktuell = string.Format("{0:P2}", summe);
                        }
                        else
                        {
                            diff = cHelper.Round(Math.Abs(zeile.Wert[0].Wert) + Math.Abs(zeile.Wert[1].Wert), 2);
                            summe = diff / (Math.Abs(zeile.Wert[1].Wert));
                            zeile.AbweichungVorjahrAktuell = string.Format("{0:P2}", summe);
                        }
                        // Special cases override the ratio: no change gives 0 %, a value that
                        // dropped to zero gives -100 %, and a value new in this period gives 100
                        // %. These also replace the NaN or infinity that a zero previous value
                        // produces above.
                        if (diff == 0)
                            zeile.AbweichungVorjahrAktuell = string.Format("{0:p2}", 0);

                        if (zeile.Wert[0].Wert == 0 && zeile.Wert[1].Wert != 0)
                            zeile.AbweichungVorjahrAktuell = string.Format("{0:p2}", -1);
                        if (zeile.Wert[0].Wert != 0 && zeile.Wert[1].Wert == 0)
                            zeile.AbweichungVorjahrAktuell = string.Format("{0:p2}", 1);
                    }
                }
            }
            #endregion
            #region -> konsolidierte Ergebnisse
            // Vorjahreszahlen in TSD
            if (VorjahreswerteInTSD)
            {
                // Every row except the header is scaled; column 0 stays unchanged.
                var zeilenMitFormeln = zeilen.FindAll(x => x.GKZNr != C_Key_Ueberschrift);
                foreach (JahresabschlussZeile zeile in zeilenMitFormeln)
                {
                    if (zeile.Wert.GetUpperBound(0) >= 1)
                    {
                        for (int zeitraum = 1; zeitraum <= zeile.Wert.GetUpperBound(0); zeitraum++)
                        {
                            // Formula rows store absolute values, so the side is turned back into
                            // a sign before scaling; other rows already carry their sign. Example:
                            // 12345.67 becomes 12, and a Soll formula value of 5600 becomes -6.
                            if (!string.IsNullOrEmpty(zeile.Formel))
                                zeile.Wert[zeitraum].Wert = cHelper.Round(zeile.Wert[zeitraum].Wert / 1000 * (zeile.Wert[zeitraum].Sollseite ? -1 : 1), 0); // Summenzeilen müssen das korrekte Vorzeichen mitbekommen
                            else
                                zeile.Wert[zeitraum].Wert = cHelper.Round(zeile.Wert[zeitraum].Wert / 1000, 0);

                            zeile.Wert[zeitraum].WertText = this.werttextdarstellen(zeile.Wert[zeitraum].Wert, 0);
                        }
                    }
                }
            }

            if (GKZOhneWerteAusblenden)
            {
                #region -> Schleife für die GKZ-Hierarchie (nur Summen)
                // Rows to remove are collected first and removed afterwards, so
                // kontoZuGKZVorhanden can still follow child ids to rows that are about to be
                // removed.
                var zeilenzumentfernen = new List<JahresabschlussZeile>();
                tiefe = 5; // Damit auch gelöscht wird, wenn nur Ebene 1-3 gedruckt wird
                while (tiefe > 0)
                {
                    foreach (JahresabschlussZeile summengkzzeile in this.zeilen.FindAll(x => x.GKZTyp == tiefe))
                    {
                        // A row stays when it is a formula, GKZ 0 or ImmerDrucken row, when an
                        // account row has its GKZNr, or when such content exists somewhere below
                        // it.
                        if (!kontoZuGKZVorhanden(summengkzzeile.Id))
                            zeilenzumentfernen.Add(summengkzzeile);
                    }
                    tiefe--;
                }
                foreach (JahresabschlussZeile row in zeilenzumentfernen)
                {
                    this.zeilen.Remove(row);
                }
                #endregion

                #region -> Automatische Nummerierung (Ausblendung)
                // Numbering runs after hiding, so removed rows leave no gaps in the sequence.
                if (this.AutoNummerierung && this.GKZOhneWerteAusblenden)
                    this.autoNummerierungAnwenden();
                #endregion
            }

            // Bilanzgewinn/-verlust einbauen
            if (AufbauTyp == EnumJahresabschluss_Aufbau_Typ.GuV && !this.GuVBilanzgewinnVerlustAusblenden)
            {
                // Appended after hiding and numbering, so this row is neither summed, hidden nor
                // numbered. It has GKZNr 0, GKZTyp 1 and Ebene 0.
                var bilanzgewinnverlust = new JahresabschlussZeile();
                bilanzgewinnverlust.GKZNr = 0;
                bilanzgewinnverlust.GKZBezeichnung = "BILANZGEWINN(+)/BILANZVERLUST(-)";
                bilanzgewinnverlust.tmpBezeichnung = "BILANZGEWINN(+)/BILANZVERLUST(-)";
                bilanzgewinnverlust.GKZTyp = 1;
                bilanzgewinnverlust.KontoNr = 0;
                bilanzgewinnverlust.Kontonummer = string.Empty;
                bilanzgewinnverlust.Kontobezeichnung = string.Empty;
                bilanzgewinnverlust.Gliederung = 0;
                bilanzgewinnverlust.Wert = new JahresabschlussWert[this.anzahlZeitraeume];
                for (int zeitraum = 0; zeitraum < this.anzahlZeitraeume; zeitraum++)
                {
                    var gvzzweck = 0.0;
                    // With GewinnvortragGuV, the carried-forward and distribution values are added
                    // to the period's GuV result from cGuVZuZeitpunktAktion. Example: a result of
                    // 8000 with a Gewinnvortrag of 2000 and a Gewinnausschüttung of -500 gives
                    // 9500.
                    if (this.GewinnvortragGuV)
                        gvzzweck += cHelper.Round(vorsteuerAnlagekoreEB[zeitraum] + ustFZLast[zeitraum], 2);
                    cGuVZuZeitpunktAktion oGuVZuZeitpunktAktion = new cGuVZuZeitpunktAktion();
                    gvzzweck += oGuVZuZeitpunktAktion.ErmittleGuVZuZeitpunkt(this.zeitraeume[zeitraum].Datenbank.Conn, this.zeitraeume[zeitraum].Von, this.zeitraeume[zeitraum].Bis, this.Stapelbuchungen, AbschlussbuchungenBeruecksichtigen, this.MandantNr, true);
                    bilanzgewinnverlust.Wert[zeitraum] = new JahresabschlussWert();
                    bilanzgewinnverlust.Wert[zeitraum].Wert = gvzzweck;
                    bilanzgewinnverlust.Wert[zeitraum].WertText = this.werttextdarstellen(gvzzweck);
                }
                this.zeilen.Add(bilanzgewinnverlust);
            }
            //Gewinnfreibetrag
            if (AusweisGewinnfreibetrag)
            {
                // A temporary row that is never added to the list; it carries the GuV result per
                // period into gewinnfreibetrag, which appends its own rows.
                var zeileGewinnfreibetrag = new JahresabschlussZeile();
                zeileGewinnfreibetrag.Wert = new JahresabschlussWert[anzahlZeitraeume];
                for (int zeitraum = 0; zeitraum < anzahlZeitraeume; zeitraum++)
                {
                    var gesamtertrag = 0.0;
                    if (this.GewinnvortragGuV)
                        gesamtertrag += cHelper.Round(vorsteuerAnlagekoreEB[zeitraum] + ustFZLast[zeitraum], 2);
                    cGuVZuZeitpunktAktion oGuVZuZeitpunktAktion = new cGuVZuZeitpunktAktion();
                    // Same result as for Bilanzgewinn, except that the period database's
                    // Nettomethode is passed instead of true.
                    gesamtertrag += oGuVZuZeitpunktAktion.ErmittleGuVZuZeitpunkt(this.zeitraeume[zeitraum].Datenbank.Conn, this.zeitraeume[zeitraum].Von, this.zeitraeume[zeitraum].Bis, this.Stapelbuchungen, AbschlussbuchungenBeruecksichtigen, this.MandantNr, this.zeitraeume[zeitraum].Datenbank.Nettomethode);
                    zeileGewinnfreibetrag.Wert[zeitraum] = new JahresabschlussWert();
                    zeileGewinnfreibetrag.Wert[zeitraum].Wert = gesamtertrag;
                    zeileGewinnfreibetrag.Wert[zeitraum].WertText = this.werttextdarstellen(gesamtertrag);
                }
                gewinnfreibetrag(zeileGewinnfreibetrag);
            }
            // Percentage columns are computed only for GuV and KER, and only when at least one
            // column requests them.
            if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.KER || AufbauTyp == EnumJahresabschluss_Aufbau_Typ.GuV)
            {
                if (this.Prozentwerte != null)
                {
                    // Prüfen, ob es überhaupt Prozentwerte in diesem Aufruf gibt
                    var prozentvorhanden = false;
                    for (int zeitraum = 0; zeitraum < anzahlZeitraeume; zeitraum++)
                    {
                        if (Prozentwerte[zeitraum])
                        {
                            prozentvorhanden = true;
                            break;
                        }
                    }

                    // Wenn Prozentwerte im Aufruf vorhanden, der Prozentwertberechnung durchführen.
                    if (prozentvorhanden)
                        prozentwerteberechnen();
                }
            }
            #region -> Nur konten mit nicht-Nullsalden berücksichtigen
            // Account rows are removed after all sums have been computed, so the group values
            // still include them.
            if (this.AufbauTyp != EnumJahresabschluss_Aufbau_Typ.Kostenhierarchie && this.KontenAusblenden)
            {
                this.zeilen.RemoveAll(x => x.GKZTyp == C_Key_Konto);
            }
            #endregion
            #region -> +- Differenzsalden
            if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.Bilanz)
            {
                // In a Bilanz shown with plus/minus signs, rows with Gliederung 2 and the account
                // rows under their GKZNr have the sign of their text flipped. Zero values and
                // empty texts are left alone, and the numeric Wert does not change. Example:
                // "1,000.00" becomes "-1,000.00".
                if (this.SaldenDarstellen == EnumJahresabschluss_Salden_Ausweisen.PlusMinus)
                {
                    foreach (var zeile in this.zeilen.FindAll(x => x.Gliederung == 2))
                    {
                        foreach (JahresabschlussWert wert in zeile.Wert)
                        {
                            if (wert.Wert != 0)
                            {
                                if (wert.WertText.StartsWith("-"))
                                    wert.WertText = wert.WertText.Remove(0, 1);
                                else if (wert.WertText.Length > 0)
                                    wert.WertText = "-" + wert.WertText;
                            }
                        }
                        // Account rows are found by GKZNr and a non-zero KontoNr, so
                        // Ergebnisvortrag breakdown rows, which have KontoNr 0, keep their sign.
                        var kontenzeilen = this.zeilen.FindAll(x => x.GKZNr == zeile.GKZNr && x.KontoNr != 0);
                        foreach (var kontenzeile in kontenzeilen)
                        {
                            foreach (JahresabschlussWert wert in kontenzeile.Wert)
                            {
                                if (wert.Wert != 0)
                                {
                                    if (wert.WertText.StartsWith("-"))
                                        wert.WertText = wert.WertText.Remove(0, 1);
                                    else if (wert.WertText.Length > 0)
                                        wert.WertText = "-" + wert.WertText;
                                }
                            }
                        }
                    }
                }
            }
            #endregion
            #region -> Gesamtansicht
            // Builds each row's joined output. Each column contributes its value text, then
            // optionally the Aktiva share (Bilanz only), the KER plan value and the percentage
            // text; the deviation comes last and the trailing '|' is removed. Example with two
            // columns and deviation: value0|value1|deviation.
            foreach (JahresabschlussZeile row in this.zeilen)
            {
                var ganzepage = new System.Text.StringBuilder();
                for (int i = 0; i < anzahlZeitraeume; i++)
                {
                    // Account rows with a zero cell get a formatted zero instead of an empty text.
                    if (row.Wert[i].Wert == 0 && row.KontoNr != 0)
                        row.Wert[i].WertText = this.werttextdarstellen(0);

                    ganzepage.Append(row.Wert[i].WertText);
                    ganzepage.Append("|");

                    if (ProzentaufteilungAufBasisAktiva && AufbauTyp == EnumJahresabschluss_Aufbau_Typ.Bilanz)
                    {
                        if (row.ProzentaufteilungAufBasisAktiva != null)
                            ganzepage.Append(row.ProzentaufteilungAufBasisAktiva[i]);
                        ganzepage.Append("|");
                    }

                    // The header row gets the caption "Planwert" in the plan column; other rows
                    // get their formatted plan value.
                    if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.KER && this.KERPlanwerte[i])
                    {
                        if (row.GKZNr == C_Key_Ueberschrift)
                            ganzepage.Append("Planwert");
                        else
                            ganzepage.Append(this.planwerttextdarstellen(row.Planwerte[i], row.Planwerte[i] < 0 ? true : false));
                        ganzepage.Append("|");
                    }
                    if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.GuV || AufbauTyp == EnumJahresabschluss_Aufbau_Typ.KER)
                    {
                        if (this.Prozentwerte != null && this.Prozentwerte[i])
                        {
                            if (row.GKZNr == C_Key_Ueberschrift)
                                ganzepage.Append("in %");
                            else
                                ganzepage.Append(row.Prozentwerte[i]);
                            ganzepage.Append("|");
                        }
                    }
                }

                if (this.DifferenzInProzentAktuellVorjahr)
                {
                    if (row.GKZNr == C_Key_Ueberschrift)
                        ganzepage.Append("Abw. %");
                    else
                        ganzepage.Append(row.AbweichungVorjahrAktuell);
                    ganzepage.Append("|");
                }

                // Drops the last separator, so each column contributes exactly one field.
                if (ganzepage.Length > 0)
                    ganzepage.Remove(ganzepage.Length - 1, 1);
                row.GesamtansichtPipeGetrennt = ganzepage.ToString();
            }
            #endregion
            #region -> Negatives EK
            // In a Bilanz, the configured equity row is relabelled when its first-column value is
            // negative. Only its base label inside GKZBezeichnung is replaced, so a numbering
            // prefix stays.
            if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.Bilanz && this.NegativesEKKennziffer != 0)
            {
                JahresabschlussZeile row = this.zeilen.Find(x => x.GKZNr == this.NegativesEKKennziffer);
                if (row != null && row.Wert[0].Wert < 0 && !string.IsNullOrEmpty(this.NegativesEKBezeichnung))
                {
                    row.GKZBezeichnung = row.GKZBezeichnung.Replace(row.tmpBezeichnung, this.NegativesEKBezeichnung);
                }
            }
            #endregion
            #region -> nur Top-Gliederungen anzeigen?
            // Runs last so that the sums and percentages of deeper rows still reach the levels
            // that are shown.
            if (this.Ebene != 5)
                this.zeilen.RemoveAll(x => x.Ebene > this.Ebene);
            #endregion
            #endregion
        }

        /// <summary>
        /// Decides whether a group row has content. Header, formula, GKZ 0 and ImmerDrucken rows
        /// always count as having content; any other row needs an account row with the same GKZNr
        /// or a child that has content, checked recursively. Because formula rows count, a parent
        /// with a formula child is kept.
        /// </summary>
        private bool kontoZuGKZVorhanden(Guid id)
        {
            // The ids come from zeilen or from Summenbildungzeilen, and removal happens only after
            // all checks, so the lookup finds the row.
            var zeile = this.zeilen.Find(x => x.Id.Equals(id));
            if (zeile.GKZNr != C_Key_Formel && zeile.GKZNr != C_keine_Gliederung && zeile.GKZNr != C_Key_Ueberschrift && zeile.ImmerDrucken == false)
            {
                // Existiert zur GKZ-Kennzahl ein Konto mit Saldo
                if (this.zeilen.FindAll(x => x.GKZNr == zeile.GKZNr && x.GKZTyp == C_Key_Konto).Count() > 0)
                    return true;
                // Existiert eine Summenzeile, die sich aus untergeordneten Hierarchieebenen/Summenzeilen zusammensetzt, die Kontensalden hat?
                if (zeile.Summenbildungzeilen != null)
                {
                    foreach (Guid kindID in zeile.Summenbildungzeilen)
                    {
                        bool rekursiveBerechnung = kontoZuGKZVorhanden(kindID);
                        if (rekursiveBerechnung)
                            return rekursiveBerechnung;
                    }
                }
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Computes each row's share of every 100 percent row, per period.
        /// </summary>
        private void prozentwerteberechnen()
        {
            // Base rows are the rows marked b100_Prozent in the layout; there may be several.
            var hundertProzentRows = zeilen.FindAll(x => x.HundertProzent);
            if (hundertProzentRows.Count() > 0)
            {
                var allerow = zeilen.FindAll(x => x.GKZNr != C_Key_Ueberschrift);
                foreach (JahresabschlussZeile row in allerow)
                {
                    row.Prozentwerte = new string[anzahlZeitraeume];
                    for (int zeitraum = 0; zeitraum < anzahlZeitraeume; zeitraum++)
                    {
                        // The text is "(" plus one share per base row separated by "/" plus ")".
                        // Example: a row of 250 with bases of 1000 and 500 gives (25.00/50.00); a
                        // base of zero contributes 0.00.
                        System.Text.StringBuilder prozentbuilder = new System.Text.StringBuilder();
                        prozentbuilder.Append("(");
                        foreach (JahresabschlussZeile hundertrow in hundertProzentRows)
                        {
                            if (hundertrow.Wert[zeitraum].Wert != 0)
                            {
                                var prozentwert = cHelper.Round((row.Wert[zeitraum].Wert * 100) / hundertrow.Wert[zeitraum].Wert, 2);
                                prozentbuilder.Append(string.Format("{0:n2}", prozentwert));
                                prozentbuilder.Append("/");
                            }
                            else
                            {
                                prozentbuilder.Append(string.Format("{0:n2}", 0));
                                prozentbuilder.Append("/");
                            }
                        }
                        // Removes the trailing '/' before the closing bracket is added.
                        prozentbuilder = prozentbuilder.Remove(prozentbuilder.Length - 1, 1);
                        prozentbuilder.Append(")");
                        row.Prozentwerte[zeitraum] = prozentbuilder.ToString();
                    }
                }
            }
            else
            {
                // Without any base row, all percentage flags are cleared so the output pass writes
                // no percentage columns; this changes the array assigned to Prozentwerte.
                for (int i = 0; i < this.anzahlZeitraeume; i++)
                {
                    this.Prozentwerte[i] = false;
                }
            }
        }

        /// <summary>
        /// Prefixes every layout row (GKZTyp above 0) with a number derived from its position among
        /// the rows of its level. Counters x, y, z, a and b belong to levels 0 to 4, and each
        /// counter resets the deeper ones.
        /// </summary>
        private void autoNummerierungAnwenden()
        {
            int x = 0;
            int y = 0;
            int z = 0;
            int a = 0;
            int b = 0;
            string gkzzusatz = string.Empty;
            // Letter style. A Bilanz uses no prefix at level 0, then A., I. and 1. at levels 1 to
            // 3. A GuV uses 1., a and I; a KER uses 1, a), -a), (1) and (a). Example for a Bilanz:
            // the second level-1 row below a level-0 row becomes "B. label".
            if (AutoNummerierungTyp == (int)enumAutosorttyp.Buchstaben)
            {
                foreach (JahresabschlussZeile row in this.zeilen.FindAll(zeile => zeile.GKZTyp > 0))
                {
                    switch (row.Ebene)
                    {
                        case 0:
                            if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.Bilanz)
                                gkzzusatz = string.Empty;
                            else if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.GuV)
                            {
                                x++;
                                gkzzusatz = x.ToString() + ".";
                            }
                            else
                            {
                                x++;
                                gkzzusatz = x.ToString() + string.Empty;
                            }
                            y = 0;
                            z = 0;
                            a = 0;
                            b = 0;
                            break;
                        case 1:
                            y++;
                            // 64 + y and 96 + y are the code points just before 'A' and 'a', so y
                            // = 1 gives A or a.
                            if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.Bilanz)
                                gkzzusatz = charFromUnicode(64 + y) + ".";
                            else if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.KER)
                                gkzzusatz = charFromUnicode(96 + y) + ")";
                            else
                                gkzzusatz = charFromUnicode(96 + y);
                            z = 0;
                            a = 0;
                            b = 0;
                            break;
                        case 2:
                            z++;
                            // romanNumber supplies the numeral for the level-2 counter.
                            if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.Bilanz)
                                gkzzusatz = romanNumber(z) + ".";
                            else if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.KER)
                                gkzzusatz = "-" + charFromUnicode(96 + z) + ")";
                            else
                                gkzzusatz = romanNumber(z);
                            a = 0;
                            b = 0;
                            break;
                        case 3:
                            a++;
                            if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.Bilanz)
                                gkzzusatz = a.ToString() + ".";
                            else
                                gkzzusatz = "(" + a.ToString() + ")";
                            b = 0;
                            break;
                        case 4:
                            b++;
                            if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.Bilanz)
                                gkzzusatz = charFromUnicode(56 + b) + ".";
                            else
                                gkzzusatz = "(" + charFromUnicode(96 + b) + ")";
                            break;
                    }

                    // The prefix is rebuilt from tmpBezeichnung, so running the numbering twice
                    // does not stack prefixes.
                    row.GKZBezeichnung = gkzzusatz + " " + row.tmpBezeichnung;
                }
            }
            else
            {
                // Digit style: nested dotted numbers, with the level-0 counter left out in a
                // Bilanz. Example for a GuV: the first level-0 row is "1.", its second level-1
                // child "1.2", and that child's first level-2 child "1.2.1"; in a Bilanz the same
                // child would be "2.1".
                foreach (JahresabschlussZeile row in this.zeilen.FindAll(zeile => zeile.GKZTyp > 0))
                {
                    switch (row.Ebene)
                    {
                        case 0:
                            if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.Bilanz)
                                gkzzusatz = string.Empty;
                            else
                            {
                                x++;
                                gkzzusatz = x.ToString() + ".";
                            }
                            y = 0;
                            z = 0;
                            a = 0;
                            b = 0;
                            break;
                        case 1:
                            y++;
                            if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.Bilanz)
                                gkzzusatz = y.ToString();
                            else
                                gkzzusatz = x.ToString() + "." + y.ToString();
                            z = 0;
                            a = 0;
                            b = 0;
                            break;
                        case 2:
                            z++;
                            if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.Bilanz)
                                gkzzusatz = y.ToString() + "." + z.ToString();
                            else
                                gkzzusatz = x.ToString() + "." + y.ToString() + "." + z.ToString();
                            a = 0;
                            b = 0;
                            break;
                        case 3:
                            a++;
                            if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.Bilanz)
                                gkzzusatz = y.ToString() + "." + z.ToString() + "." + a.ToString();
                            else
                                gkzzusatz = x.ToString() + "." + y.ToString() + "." + z.ToString() + "." + a.ToString();
                            b = 0;
                            break;
                        case 4:
                            b++;
                            if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.Bilanz)
                                gkzzusatz = y.ToString() + "." + z.ToString() + "." + a.ToString() + "." + b.ToString();
                            else
                                gkzzusatz = x.ToString() + "." + y.ToString() + "." + z.ToString() + "." + a.ToString() + "." + b.ToString();
                            break;
                    }
                    row.GKZBezeichnung = gkzzusatz + " " + row.tmpBezeichnung;
                }
            }
        }

        /// <summary>
        /// Same formula grammar as formelBerechnen, applied to Planwerte instead of Wert. A
        /// referenced single row without plan values gets a zero array first.
        /// </summary>
        private double[] formelBerechnenFuerPlanwerte(string formel)
        {
            var wert = new double[anzahlZeitraeume];
            var formelzeilenwerte = formel.Split('+');
            for (int i = 0; i <= formelzeilenwerte.GetUpperBound(0); i++)
            {
                var gkz = 0;
                if (int.TryParse(formelzeilenwerte[i], out gkz))
                {
                    var kzzeile = this.zeilen.Find(x => x.GKZNummer == gkz);
                    if (kzzeile != null)
                    {
                        if (kzzeile.Planwerte == null)
                            kzzeile.Planwerte = new double[anzahlZeitraeume];
                        for (int zeitraum = 0; zeitraum < anzahlZeitraeume; zeitraum++)
                        {
                            wert[zeitraum] = cHelper.Round(wert[zeitraum] + kzzeile.Planwerte[zeitraum], 2);
                        }
                    }
                }
                else
                {
                    string summezw = formelzeilenwerte[i].Replace("SU", "").Replace("(", "").Replace(")", "");
                    var sumedivider = summezw.Split('-');
                    if (int.TryParse(sumedivider[0], out gkz))
                    {
                        var kzzeile = this.zeilen.Find(x => x.GKZNummer == gkz);
                        var gkzerste = 0;
                        if (kzzeile != null)
                            gkzerste = kzzeile.Ebene;
                        var gkz2 = 0;
                        if (int.TryParse(sumedivider[1], out gkz2))
                        {
                            foreach (JahresabschlussZeile row in this.zeilen.FindAll(x => x.Ebene == gkzerste && x.GKZNummer >= gkz && x.GKZNummer <= gkz2))
                            {
                                for (int zeitraum = 0; zeitraum < anzahlZeitraeume; zeitraum++)
                                {
                                    wert[zeitraum] = cHelper.Round(wert[zeitraum] + row.Planwerte[zeitraum], 2);
                                }
                            }
                        }
                    }
                }
            }
            return wert;
        }

        /// <summary>
        /// Evaluates a formula text for every column by summing rows. Terms are separated by '+',
        /// and there is no subtraction.
        /// </summary>
        private double[] formelBerechnen(string formel)
        {
            var wert = new double[anzahlZeitraeume];
            var formelzeilenwerte = formel.Split('+');
            for (int i = 0; i <= formelzeilenwerte.GetUpperBound(0); i++)
            {
                var gkz = 0;
                // A plain number adds the first row whose GKZNummer equals it; an unknown number
                // adds nothing. Example: "12+15" adds the rows with GKZNummer 12 and 15.
                if (int.TryParse(formelzeilenwerte[i], out gkz))
                {
                    var kzzeile = this.zeilen.Find(x => x.GKZNummer == gkz);
                    if (kzzeile != null)
                    {
                        for (int zeitraum = 0; zeitraum < anzahlZeitraeume; zeitraum++)
                        {
                            wert[zeitraum] = cHelper.Round(wert[zeitraum] + kzzeile.Wert[zeitraum].Wert, 2);
                        }
                    }
                }
                else
                {
                    // Any other term is read as a range: "SU" and the brackets are removed, and
                    // the rest is split on '-'. Example: "SU(20-29)" adds every row at the level
                    // of the row with GKZNummer 20 whose GKZNummer lies between 20 and 29.
                    string summezw = formelzeilenwerte[i].Replace("SU", "").Replace("(", "").Replace(")", "");
                    var sumedivider = summezw.Split('-');
                    if (int.TryParse(sumedivider[0], out gkz))
                    {
                        // If no row has the start number, level 0 is used.
                        var kzzeile = this.zeilen.Find(x => x.GKZNummer == gkz);
                        var gkzerste = 0;
                        if (kzzeile != null)
                            gkzerste = kzzeile.Ebene;
                        var gkz2 = 0;
                        if (int.TryParse(sumedivider[1], out gkz2))
                        {
                            // Only rows at the start row's level are summed, so a group's children
                            // one level deeper are not added on top of the group's own total.
                            foreach (JahresabschlussZeile row in this.zeilen.FindAll(x => x.Ebene == gkzerste && x.GKZNummer >= gkz && x.GKZNummer <= gkz2))
                            {
                                for (int zeitraum = 0; zeitraum < anzahlZeitraeume; zeitraum++)
                                {
                                    wert[zeitraum] = cHelper.Round(wert[zeitraum] + row.Wert[zeitraum].Wert, 2);
                                }
                            }
                        }
                    }
                }
            }
            return wert;
        }

        /// <summary>
        /// Reads the account's BestandskontoNullSaldoBilanz flag from Konten_Zusatzfelder in the
        /// given period database.
        /// </summary>
        private bool kontoMitNullsaldoAufBilanz(int konto, SMSDatenbank db)
        {
            bool anzeige = false;
            using (var comAnzeige = new cCommand("SELECT BestandskontoNullSaldoBilanz FROM Konten_Zusatzfelder WHERE KontoNr=@Kontonr", db.Conn))
            {
                comAnzeige.Parameters.Add(new cParameter("@Kontonr", konto));
                anzeige = cHelper.VarToBool(comAnzeige.ExecuteScalar());
            }
            return anzeige;
        }

        /// <summary>
        /// Net P&amp;L balance of one account in a date range, as credits minus debits. The queries
        /// join Konten and filter on Sachkontoart, so for a revenue account only the first two sums
        /// can be non-zero and for an expense account only the next two.
        /// </summary>
        private double ermittleKontobetragGuV(SMSDatenbank datenbank, int konto, DateTime von, DateTime bis, bool nichtabziebarevst, bool eigenverbrauch)
        {
            double haben = 0;
            double haben2 = 0;
            double soll = 0;
            double soll2 = 0;
            double sollnichtabziehbarevst = 0;
            double habennichtabziehbarevst = 0;
            string sql = string.Empty;
            // One pass over Buchungen, plus a second pass over Stapel_Buchungen when
            // Stapelbuchungen is set.
            int maxloops = 1;
            if (Stapelbuchungen)
                maxloops += 1;

            var tabellenname = string.Empty;
            for (int zaehler = 0; zaehler < maxloops; zaehler++)
            {
                tabellenname = zaehler == 0 ? "Buchungen" : "Stapel_Buchungen";
                // haben: credits to the account while it is a revenue account, Zeilentyp 0 only.
                // SBBuchung postings are excluded unless AbschlussbuchungenBeruecksichtigen is
                // set.
                sql = "SELECT SUM(" + tabellenname + ".Habenbetrag) FROM Konten INNER JOIN " + tabellenname + " ON Konten.Nr = " + tabellenname + ".Habenkonto WHERE Konten.Sachkontoart=@Sachkontoart AND " + tabellenname + ".Habenkonto=@Habenkonto AND " + tabellenname + ".Zeilentyp=@Zeilentyp AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum";
                if (!AbschlussbuchungenBeruecksichtigen)
                    sql += " AND " + tabellenname + ".SBBuchung=@SBBuchung";
                using (var com = new cCommand(sql, datenbank.Conn))
                {
                    com.Parameters.Add(new cParameter("@Sachkontoart", (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto, cParameter.enDataType.Number));
                    com.Parameters.Add(new cParameter("@Habenkonto", konto));
                    com.Parameters.Add(new cParameter("@Zeilentyp", 0, cParameter.enDataType.Number));
                    com.Parameters.Add(new cParameter("@Startdatum", von));
                    com.Parameters.Add(new cParameter("@Endedatum", bis));
                    if (!AbschlussbuchungenBeruecksichtigen)
                        com.Parameters.Add(new cParameter("@SBBuchung", false));
                    haben += cHelper.VarToDbl(com.ExecuteScalar());
                }
                // haben2: debits to the same revenue account, which reduce the result.
                sql = "SELECT SUM(" + tabellenname + ".Sollbetrag) FROM Konten INNER JOIN " + tabellenname + " ON Konten.Nr = " + tabellenname + ".Sollkonto WHERE Konten.Sachkontoart=@Sachkontoart AND " + tabellenname + ".Sollkonto=@Sollkonto AND " + tabellenname + ".Zeilentyp=@Zeilentyp AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum";
                if (!AbschlussbuchungenBeruecksichtigen)
                    sql += " AND " + tabellenname + ".SBBuchung=@SBBuchung";
                using (var com = new cCommand(sql, datenbank.Conn))
                {
                    com.Parameters.Add(new cParameter("@Sachkontoart", (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto, cParameter.enDataType.Number));
                    com.Parameters.Add(new cParameter("@Sollkonto", konto));
                    com.Parameters.Add(new cParameter("@Zeilentyp", 0, cParameter.enDataType.Number));
                    com.Parameters.Add(new cParameter("@Startdatum", von));
                    com.Parameters.Add(new cParameter("@Endedatum", bis));
                    if (!AbschlussbuchungenBeruecksichtigen)
                        com.Parameters.Add(new cParameter("@SBBuchung", false));
                    haben2 += cHelper.VarToDbl(com.ExecuteScalar());
                }
                // soll: debits to the account while it is an expense account.
                sql = "SELECT SUM(" + tabellenname + ".Sollbetrag) FROM Konten INNER JOIN " + tabellenname + " ON Konten.Nr = " + tabellenname + ".Sollkonto WHERE Konten.Sachkontoart=@Sachkontoart AND " + tabellenname + ".Sollkonto=@Sollkonto AND " + tabellenname + ".Zeilentyp=@Zeilentyp AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum";
                if (!AbschlussbuchungenBeruecksichtigen)
                    sql += " AND " + tabellenname + ".SBBuchung=@SBBuchung";
                using (var com = new cCommand(sql, datenbank.Conn))
                {
                    com.Parameters.Add(new cParameter("@Sachkontoart", (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto, cParameter.enDataType.Number));
                    com.Parameters.Add(new cParameter("@Sollkonto", konto));
                    com.Parameters.Add(new cParameter("@Zeilentyp", 0, cParameter.enDataType.Number));
                    com.Parameters.Add(new cParameter("@Startdatum", von));
                    com.Parameters.Add(new cParameter("@Endedatum", bis));
                    if (!AbschlussbuchungenBeruecksichtigen)
                        com.Parameters.Add(new cParameter("@SBBuchung", false));
                    soll += cHelper.VarToDbl(com.ExecuteScalar());
                }
                // soll2: credits to the expense account, which reduce the cost.
                sql = "SELECT SUM(" + tabellenname + ".Habenbetrag) FROM Konten INNER JOIN " + tabellenname + " ON Konten.Nr = " + tabellenname + ".Habenkonto WHERE Konten.Sachkontoart=@Sachkontoart AND " + tabellenname + ".Habenkonto=@Habenkonto AND " + tabellenname + ".Zeilentyp=@Zeilentyp AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum";
                if (!AbschlussbuchungenBeruecksichtigen)
                    sql += " AND " + tabellenname + ".SBBuchung=@SBBuchung";
                using (var com = new cCommand(sql, datenbank.Conn))
                {
                    com.Parameters.Add(new cParameter("@Sachkontoart", (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto, cParameter.enDataType.Number));
                    com.Parameters.Add(new cParameter("@Habenkonto", konto));
                    com.Parameters.Add(new cParameter("@Zeilentyp", 0, cParameter.enDataType.Number));
                    com.Parameters.Add(new cParameter("@Startdatum", von));
                    com.Parameters.Add(new cParameter("@Endedatum", bis));
                    if (!AbschlussbuchungenBeruecksichtigen)
                        com.Parameters.Add(new cParameter("@SBBuchung", false));
                    soll2 += cHelper.VarToDbl(com.ExecuteScalar());
                }
                // For accounts flagged Nicht_abziehbar_ReverseCharge, Zeilentyp 1 debits and
                // credits on the expense account are added as further cost.
                if (nichtabziebarevst)
                {
                    sql = "SELECT SUM(" + tabellenname + ".Sollbetrag) FROM Konten INNER JOIN " + tabellenname + " ON Konten.Nr = " + tabellenname + ".Sollkonto WHERE Konten.Sachkontoart=@Sachkontoart AND " + tabellenname + ".Sollkonto=@Sollkonto AND " + tabellenname + ".Zeilentyp=@Zeilentyp AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum";
                    if (!AbschlussbuchungenBeruecksichtigen)
                        sql += " AND " + tabellenname + ".SBBuchung=@SBBuchung";
                    using (var com = new cCommand(sql, datenbank.Conn))
                    {
                        com.Parameters.Add(new cParameter("@Sachkontoart", (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto, cParameter.enDataType.Number));
                        com.Parameters.Add(new cParameter("@Sollkonto", konto));
                        com.Parameters.Add(new cParameter("@Zeilentyp", 1, cParameter.enDataType.Number));
                        com.Parameters.Add(new cParameter("@Startdatum", von));
                        com.Parameters.Add(new cParameter("@Endedatum", bis));
                        if (!AbschlussbuchungenBeruecksichtigen)
                            com.Parameters.Add(new cParameter("@SBBuchung", false));
                        sollnichtabziehbarevst += cHelper.VarToDbl(com.ExecuteScalar());
                    }
                    sql = "SELECT SUM(" + tabellenname + ".Habenbetrag) FROM Konten INNER JOIN " + tabellenname + " ON Konten.Nr = " + tabellenname + ".Habenkonto WHERE Konten.Sachkontoart=@Sachkontoart AND " + tabellenname + ".Habenkonto=@Habenkonto AND " + tabellenname + ".Zeilentyp=@Zeilentyp AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum";
                    if (!AbschlussbuchungenBeruecksichtigen)
                        sql += " AND " + tabellenname + ".SBBuchung=@SBBuchung";
                    using (var com = new cCommand(sql, datenbank.Conn))
                    {
                        com.Parameters.Add(new cParameter("@Sachkontoart", (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto, cParameter.enDataType.Number));
                        com.Parameters.Add(new cParameter("@Habenkonto", konto));
                        com.Parameters.Add(new cParameter("@Zeilentyp", 1, cParameter.enDataType.Number));
                        com.Parameters.Add(new cParameter("@Startdatum", von));
                        com.Parameters.Add(new cParameter("@Endedatum", bis));
                        if (!AbschlussbuchungenBeruecksichtigen)
                            com.Parameters.Add(new cParameter("@SBBuchung", false));
                        habennichtabziehbarevst += cHelper.VarToDbl(com.ExecuteScalar());
                    }
                }
                // Gross method with Eigenverbrauch: the Umsatzsteuer on revenue postings is taken
                // out of both the credit and the debit sums.
                if (!datenbank.Nettomethode)
                {
                    if (eigenverbrauch)
                    {
                        sql = "SELECT SUM(" + tabellenname + ".Umsatzsteuer) FROM Konten INNER JOIN " + tabellenname + " ON Konten.Nr = " + tabellenname + ".Habenkonto WHERE Konten.Sachkontoart=@Sachkontoart AND " + tabellenname + ".Habenkonto=@Habenkonto AND " + tabellenname + ".Zeilentyp=@Zeilentyp AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum";
                        if (!AbschlussbuchungenBeruecksichtigen)
                            sql += " AND " + tabellenname + ".SBBuchung=@SBBuchung";
                        using (var com = new cCommand(sql, datenbank.Conn))
                        {
                            com.Parameters.Add(new cParameter("@Sachkontoart", (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto, cParameter.enDataType.Number));
                            com.Parameters.Add(new cParameter("@Habenkonto", konto));
                            com.Parameters.Add(new cParameter("@Zeilentyp", 0, cParameter.enDataType.Number));
                            com.Parameters.Add(new cParameter("@Startdatum", von));
                            com.Parameters.Add(new cParameter("@Endedatum", bis));
                            if (!AbschlussbuchungenBeruecksichtigen)
                                com.Parameters.Add(new cParameter("@SBBuchung", false));
                            haben -= cHelper.VarToDbl(com.ExecuteScalar());
                        }
                        sql = "SELECT SUM(" + tabellenname + ".Umsatzsteuer) FROM Konten INNER JOIN " + tabellenname + " ON Konten.Nr = " + tabellenname + ".Sollkonto WHERE Konten.Sachkontoart=@Sachkontoart AND " + tabellenname + ".Sollkonto=@Sollkonto AND " + tabellenname + ".Zeilentyp=@Zeilentyp AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum";
                        if (!AbschlussbuchungenBeruecksichtigen)
                            sql += " AND " + tabellenname + ".SBBuchung=@SBBuchung";
                        using (var com = new cCommand(sql, datenbank.Conn))
                        {
                            com.Parameters.Add(new cParameter("@Sachkontoart", (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto, cParameter.enDataType.Number));
                            com.Parameters.Add(new cParameter("@Sollkonto", konto));
                            com.Parameters.Add(new cParameter("@Zeilentyp", 0, cParameter.enDataType.Number));
                            com.Parameters.Add(new cParameter("@Startdatum", von));
                            com.Parameters.Add(new cParameter("@Endedatum", bis));
                            if (!AbschlussbuchungenBeruecksichtigen)
                                com.Parameters.Add(new cParameter("@SBBuchung", false));
                            haben2 -= cHelper.VarToDbl(com.ExecuteScalar());
                        }
                    }
                }
            }
            // Example: a revenue account with credits of 1000 and debits of 100 gives 900. An
            // expense account with debits of 500, credits of 50 and 20 of non-deductible debit tax
            // gives -470.
            return cHelper.Round(haben - haben2 - (soll - soll2) - (sollnichtabziehbarevst - habennichtabziehbarevst), 2);
        }

        /// <summary>
        /// Net balance (credits minus debits) of one account in a date range, used for Bilanz, KER
        /// and the profit account.
        /// </summary>
        private double ermittleKontobetrag(SMSDatenbank datenbank, int konto, DateTime von, DateTime bis, string ebbilanzquery)
        {
            string sql = string.Empty;
            double haben = 0;
            double haben2 = 0;
            double soll = 0;
            double soll2 = 0;
            string kEREBBuchungenNichtBeruecksichtigenQuery = string.Empty;
            // KER option: excludes EB postings from each of the four balance sums.
            if (this.KEREBBuchungenNichtBeruecksichtigen)
                kEREBBuchungenNichtBeruecksichtigenQuery = " AND EBBuchung=@EBBuchungFalse";
            int maxloops = 1;
            if (Stapelbuchungen)
                maxloops += 1;
            var tabellenname = string.Empty;
            for (int zaehler = 0; zaehler < maxloops; zaehler++)
            {
                tabellenname = "Buchungen";
                if (zaehler != 0)
                    tabellenname = "Stapel_Buchungen";
                // haben: credits with Zeilentyp 0. The EB filter is appended only for an opening
                // balance, and its parameter is added whenever the filter text is non-empty.
                sql = "SELECT SUM(Habenbetrag) FROM " + tabellenname + " WHERE Habenkonto=@Habenkonto AND Zeilentyp=@Zeilentyp AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum";
                if (Eroeffnungsbilanz)
                    sql += ebbilanzquery;
                if (this.KEREBBuchungenNichtBeruecksichtigen)
                    sql += kEREBBuchungenNichtBeruecksichtigenQuery;
                using (var com = new cCommand(sql, datenbank.Conn))
                {
                    com.Parameters.Add(new cParameter("@Habenkonto", konto));
                    com.Parameters.Add(new cParameter("@Zeilentyp", 0, cParameter.enDataType.Number));
                    com.Parameters.Add(new cParameter("@Startdatum", von));
                    com.Parameters.Add(new cParameter("@Endedatum", bis));
                    if (!string.IsNullOrEmpty(ebbilanzquery))
                        com.Parameters.Add(new cParameter("@EBBuchungTrue", true));
                    if (this.KEREBBuchungenNichtBeruecksichtigen)
                        com.Parameters.Add(new cParameter("@EBBuchungFalse", false));
                    haben += cHelper.VarToDbl(com.ExecuteScalar());
                }
                // haben2: credits with Zeilentyp 3 or 1; together with haben and the two debit
                // sums this gives the full balance.
                sql = "SELECT SUM(Habenbetrag) FROM " + tabellenname + " WHERE Habenkonto=@Habenkonto AND (Zeilentyp=@Durchbuchung OR Zeilentyp=@UST) AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum";
                if (Eroeffnungsbilanz)
                    sql += ebbilanzquery;
                if (this.KEREBBuchungenNichtBeruecksichtigen)
                    sql += kEREBBuchungenNichtBeruecksichtigenQuery;
                using (var com = new cCommand(sql, datenbank.Conn))
                {
                    com.Parameters.Add(new cParameter("@Habenkonto", konto));
                    com.Parameters.Add(new cParameter("@Durchbuchung", 3));
                    com.Parameters.Add(new cParameter("@UST", 1));
                    com.Parameters.Add(new cParameter("@Startdatum", von));
                    com.Parameters.Add(new cParameter("@Endedatum", bis));
                    if (!string.IsNullOrEmpty(ebbilanzquery))
                        com.Parameters.Add(new cParameter("@EBBuchungTrue", true));
                    if (this.KEREBBuchungenNichtBeruecksichtigen)
                        com.Parameters.Add(new cParameter("@EBBuchungFalse", false));
                    haben2 += cHelper.VarToDbl(com.ExecuteScalar());
                }
                sql = "SELECT SUM(Sollbetrag) FROM " + tabellenname + " WHERE Sollkonto=@Sollkonto AND Zeilentyp=@Zeilentyp AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum";
                if (Eroeffnungsbilanz)
                    sql += ebbilanzquery;
                if (this.KEREBBuchungenNichtBeruecksichtigen)
                    sql += kEREBBuchungenNichtBeruecksichtigenQuery;
                using (var com = new cCommand(sql, datenbank.Conn))
                {
                    com.Parameters.Add(new cParameter("@Sollkonto", konto));
                    com.Parameters.Add(new cParameter("@Zeilentyp", 0, cParameter.enDataType.Number));
                    com.Parameters.Add(new cParameter("@Startdatum", von));
                    com.Parameters.Add(new cParameter("@Endedatum", bis));
                    if (!string.IsNullOrEmpty(ebbilanzquery))
                        com.Parameters.Add(new cParameter("@EBBuchungTrue", true));
                    if (this.KEREBBuchungenNichtBeruecksichtigen)
                        com.Parameters.Add(new cParameter("@EBBuchungFalse", false));
                    soll += cHelper.VarToDbl(com.ExecuteScalar());
                }
                sql = "SELECT SUM(Sollbetrag) FROM " + tabellenname + " WHERE Sollkonto=@Sollkonto AND (Zeilentyp=@Durchbuchung OR Zeilentyp=@UST) AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum";
                if (Eroeffnungsbilanz)
                    sql += ebbilanzquery;
                if (this.KEREBBuchungenNichtBeruecksichtigen)
                    sql += kEREBBuchungenNichtBeruecksichtigenQuery;
                using (var com = new cCommand(sql, datenbank.Conn))
                {
                    com.Parameters.Add(new cParameter("@Sollkonto", konto));
                    com.Parameters.Add(new cParameter("@Durchbuchung", 3));
                    com.Parameters.Add(new cParameter("@UST", 1));
                    com.Parameters.Add(new cParameter("@Startdatum", von));
                    com.Parameters.Add(new cParameter("@Endedatum", bis));
                    if (!string.IsNullOrEmpty(ebbilanzquery))
                        com.Parameters.Add(new cParameter("@EBBuchungTrue", true));
                    if (this.KEREBBuchungenNichtBeruecksichtigen)
                        com.Parameters.Add(new cParameter("@EBBuchungFalse", false));
                    soll2 += cHelper.VarToDbl(com.ExecuteScalar());
                }

                // Gross method (as set for the current database) without an EB filter: the
                // Vorsteuer of postings on AfA accounts is taken off the debit sum, for debit and
                // credit postings alike.
                if (!this.aktuelleDb.Nettomethode && string.IsNullOrEmpty(ebbilanzquery))
                {
                    // Prüfung, ob Vorsteuer bzw. Umsatzsteuer AFA-Konten enthalten. Falls ja -> AFA St abziehen, da im Rahmen der EB Buchung enthalten
                    sql = "SELECT SUM(Vorsteuer) FROM " + tabellenname + " INNER JOIN Konten ON " + tabellenname + ".Sollkonto=Konten.Nr WHERE Sollkonto=@Sollkonto AND Zeilentyp=@Zeilentyp AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND Konten.AfAKonto=@AfAKonto";
                    using (var com = new cCommand(sql, datenbank.Conn))
                    {
                        com.Parameters.Add(new cParameter("@Sollkonto", konto));
                        com.Parameters.Add(new cParameter("@Zeilentyp", 0));
                        com.Parameters.Add(new cParameter("@Startdatum", von));
                        com.Parameters.Add(new cParameter("@Enddatum", bis));
                        com.Parameters.Add(new cParameter("@AfAKonto", true));
                        soll -= cHelper.VarToDbl(com.ExecuteScalar());
                    }
                    sql = "SELECT SUM(Vorsteuer) FROM " + tabellenname + " INNER JOIN Konten ON " + tabellenname + ".Habenkonto=Konten.Nr WHERE Habenkonto=@Habenkonto AND Zeilentyp=@Zeilentyp AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND Konten.AfAKonto=@AfAKonto";
                    using (var com = new cCommand(sql, datenbank.Conn))
                    {
                        com.Parameters.Add(new cParameter("@Habenkonto", konto));
                        com.Parameters.Add(new cParameter("@Zeilentyp", 0));
                        com.Parameters.Add(new cParameter("@Startdatum", von));
                        com.Parameters.Add(new cParameter("@Enddatum", bis));
                        com.Parameters.Add(new cParameter("@AfAKonto", true));
                        soll -= cHelper.VarToDbl(com.ExecuteScalar());
                    }
                }
            }
            // Example: credits of 1000 + 50 and debits of 300 + 0 give 750; a positive result is a
            // Haben balance.
            return cHelper.Round(haben + haben2 - soll - soll2, 2);
        }

        private double ermittleVerrechnungskontoSaldo(SMSDatenbank datenbank)
        {
            double haben = 0;
            double soll = 0;
            double haben2 = 0;
            double soll2 = 0;
            string sql = string.Empty;
            var Verrechnungkonto = 0;
            // The Verrechnungskonto is the account with the Kontonummer given in the query; when
            // none is found the result is 0.
            if (Provider == cConnection.enProvider.Access)
                sql = "SELECT Nr FROM Konten WHERE Kontonummer='0000'";
            else
                sql = "SELECT Nr FROM Konten WHERE Kontonummer='0000' AND Mandant=@Mandant";
            using (var com = new cCommand(sql, datenbank.Conn))
            {
                if (Provider == cConnection.enProvider.SQLServer)
                    com.Parameters.Add(new cParameter("@Mandant", MandantNr));
                Verrechnungkonto = cHelper.VarToInt(com.ExecuteScalar());
            }
            if (Verrechnungkonto != 0)
            {
                // Revenue credits against the Verrechnungskonto raise the result and revenue
                // debits lower it; expense debits lower it and expense credits raise it. Example:
                // 5000 in revenue credits and 3000 in expense debits give 2000.
                sql = "SELECT SUM(Buchungen.Habenbetrag) FROM Konten INNER JOIN Buchungen ON Konten.Nr = Buchungen.Habenkonto WHERE Konten.Sachkontoart=@Ertragskonto AND Buchungen.Zeilentyp=@Zeilentyp AND Buchungen.Belegdatum>=@Startdatum AND Buchungen.Belegdatum<=@Endedatum AND Buchungen.Sollkonto=@Verrechnungkonto";
                using (var com = new cCommand(sql, datenbank.Conn))
                {
                    com.Parameters.Add(new cParameter("@Ertragskonto", 3));
                    com.Parameters.Add(new cParameter("@Zeilentyp", 0, cParameter.enDataType.Number));
                    com.Parameters.Add(new cParameter("@Startdatum", datenbank.EinstellungVon));
                    com.Parameters.Add(new cParameter("@Endedatum", datenbank.EinstellungBis));
                    com.Parameters.Add(new cParameter("@Verrechnungkonto", Verrechnungkonto));
                    haben = cHelper.VarToDbl(com.ExecuteScalar());
                }
                sql = "SELECT SUM(Buchungen.Sollbetrag) FROM Konten INNER JOIN Buchungen ON Konten.Nr = Buchungen.Sollkonto WHERE Konten.Sachkontoart=@Ertragskonto AND Buchungen.Zeilentyp=@Zeilentyp AND Buchungen.Belegdatum>=@Startdatum AND Buchungen.Belegdatum<=@Endedatum AND Buchungen.Habenkonto=@Verrechnungkonto";
                using (var com = new cCommand(sql, datenbank.Conn))
                {
                    com.Parameters.Add(new cParameter("@Ertragskonto", 3));
                    com.Parameters.Add(new cParameter("@Zeilentyp", 0, cParameter.enDataType.Number));
                    com.Parameters.Add(new cParameter("@Startdatum", datenbank.EinstellungVon));
                    com.Parameters.Add(new cParameter("@Endedatum", datenbank.EinstellungBis));
                    com.Parameters.Add(new cParameter("@Verrechnungkonto", Verrechnungkonto));
                    soll = cHelper.VarToDbl(com.ExecuteScalar());
                }
                sql = "SELECT SUM(Buchungen.Sollbetrag) FROM Konten INNER JOIN Buchungen ON Konten.Nr = Buchungen.Sollkonto WHERE Konten.Sachkontoart=@Aufwandkonto AND Buchungen.Zeilentyp=@Zeilentyp AND Buchungen.Belegdatum>=@Startdatum AND Buchungen.Belegdatum<=@Endedatum AND Buchungen.Habenkonto=@Verrechnungkonto";
                using (var com = new cCommand(sql, datenbank.Conn))
                {
                    com.Parameters.Add(new cParameter("@Aufwandkonto", 4));
                    com.Parameters.Add(new cParameter("@Zeilentyp", 0, cParameter.enDataType.Number));
                    com.Parameters.Add(new cParameter("@Startdatum", datenbank.EinstellungVon));
                    com.Parameters.Add(new cParameter("@Endedatum", datenbank.EinstellungBis));
                    com.Parameters.Add(new cParameter("@Verrechnungkonto", Verrechnungkonto));
                    soll2 = cHelper.VarToDbl(com.ExecuteScalar());
                }
                sql = "SELECT SUM(Buchungen.Habenbetrag) FROM Konten INNER JOIN Buchungen ON Konten.Nr = Buchungen.Habenkonto WHERE Konten.Sachkontoart=@Aufwandkonto AND Buchungen.Zeilentyp=@Zeilentyp AND Buchungen.Belegdatum>=@Startdatum AND Buchungen.Belegdatum<=@Endedatum AND Buchungen.Sollkonto=@Verrechnungkonto";
                using (var com = new cCommand(sql, datenbank.Conn))
                {
                    com.Parameters.Add(new cParameter("@Aufwandkonto", 4));
                    com.Parameters.Add(new cParameter("@Zeilentyp", 0, cParameter.enDataType.Number));
                    com.Parameters.Add(new cParameter("@Startdatum", datenbank.EinstellungVon));
                    com.Parameters.Add(new cParameter("@Endedatum", datenbank.EinstellungBis));
                    com.Parameters.Add(new cParameter("@Verrechnungkonto", Verrechnungkonto));
                    haben2 = cHelper.VarToDbl(com.ExecuteScalar());
                }
            }
            return cHelper.Round(haben - soll - soll2 + haben2, 2);
        }

        /// <summary>
        /// Maps an account to its Nr in a period's database by Kontonummer. For KER the lookup
        /// always runs; otherwise the known Nr is reused when the period database covers the same
        /// fiscal-year dates as the current one.
        /// </summary>
        private int ermittleKontoNrZuKontoInWJ(string kontonummer, int kontonr, int zeitraum)
        {
            int id = 0;
            if (AufbauTyp == EnumJahresabschluss_Aufbau_Typ.KER)
            {
                using (var com = new cCommand("SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer", zeitraeume[zeitraum].Datenbank.Conn))
                {
                    com.Parameters.Add(new cParameter("@Kontonummer", kontonummer));
                    id = cHelper.VarToInt(com.ExecuteScalar());
                }
                return id;
            }
            else
            {
                if (zeitraeume[zeitraum].Datenbank.EinstellungVon == aktuelleDb.EinstellungVon && zeitraeume[zeitraum].Datenbank.EinstellungBis == aktuelleDb.EinstellungBis)
                    return kontonr;
                using (var com = new cCommand("SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer", zeitraeume[zeitraum].Datenbank.Conn))
                {
                    com.Parameters.Add(new cParameter("@Kontonummer", kontonummer));
                    id = cHelper.VarToInt(com.ExecuteScalar());
                }
                return id;
            }
        }

        /// <summary>
        /// Returns the accounts to report with their GKZ assignments. Each query sorts by
        /// Kontonummer descending, which gives the insertion order described in guvdatenErmitteln.
        /// </summary>
        private DataTable ermittleKontenDerAuswertung()
        {
            DataSet ods = new DataSet();
            DataTable ret = null;

            var sql = string.Empty;
            if (AufbauTyp == EnumJahresabschluss_Aufbau_Typ.Bilanz || AufbauTyp == EnumJahresabschluss_Aufbau_Typ.GuV)
            {
                if (Provider == cConnection.enProvider.Access)
                {
                    // With one period on Access, only accounts with stored balances, plus the
                    // profit account, are listed; with several periods every assigned account is
                    // listed.
                    if (anzahlZeitraeume == 1)
                        sql = "SELECT Distinct Konten.Nr, Konten.Kontonummer, Konten.Bezeichnung, Konten.Gliederungskennzahl_Haben, Konten.Gliederungskennzahl_Soll, Konten.Nicht_abziehbar_ReverseCharge, Konten.Eigenverbrauch FROM Gliederungskennzahlen INNER JOIN Konten ON (Gliederungskennzahlen.Nr = Konten.Gliederungskennzahl_Haben) OR (Gliederungskennzahlen.Nr = Konten.Gliederungskennzahl_Soll) WHERE (Konten.Anfangssoll IS NOT NULL OR Konten.Anfangshaben IS NOT NULL OR Konten.Soll IS NOT NULL OR Konten.Haben IS NOT NULL OR Konten.Stapelbuchung_Soll IS NOT NULL OR Konten.Stapelbuchung_Haben IS NOT NULL OR Konten.Nr=@Jahresgewinnkonto) AND Gliederungskennzahlen.GKZ_Auswertung_Typ=@Auswertungtyp ORDER BY Konten.Kontonummer DESC";
                    else
                        sql = "SELECT Distinct Konten.Nr, Konten.Kontonummer, Konten.Bezeichnung, Konten.Gliederungskennzahl_Haben, Konten.Gliederungskennzahl_Soll, Konten.Nicht_abziehbar_ReverseCharge, Konten.Eigenverbrauch FROM Gliederungskennzahlen INNER JOIN Konten ON (Gliederungskennzahlen.Nr = Konten.Gliederungskennzahl_Haben) OR (Gliederungskennzahlen.Nr = Konten.Gliederungskennzahl_Soll) WHERE Gliederungskennzahlen.GKZ_Auswertung_Typ=@Auswertungtyp ORDER BY Konten.Kontonummer DESC";
                }
                else
                {
                    sql = "SELECT Distinct Konten.Nr, Konten.Kontonummer, Konten.Bezeichnung, Konten.Gliederungskennzahl_Haben, Konten.Gliederungskennzahl_Soll, Konten.Nicht_abziehbar_ReverseCharge, Konten.Eigenverbrauch FROM Gliederungskennzahlen INNER JOIN Konten ON (Gliederungskennzahlen.Nr = Konten.Gliederungskennzahl_Haben) OR (Gliederungskennzahlen.Nr = Konten.Gliederungskennzahl_Soll) WHERE Gliederungskennzahlen.GKZ_Auswertung_Typ=@Auswertungtyp AND Konten.Mandant=@Mandant ORDER BY Konten.Kontonummer DESC";
                }
                using (var com = new cCommand(sql, aktuelleDb.Conn))
                {
                    // Only the single-period Access query has the profit-account parameter.
                    if (anzahlZeitraeume == 1)
                        com.Parameters.Add(new cParameter("@Jahresgewinnkonto", JahresgewinnVerlustKonto));
                    com.Parameters.Add(new cParameter("@Auswertungtyp", (int)AufbauTyp));
                    if (Provider == cConnection.enProvider.SQLServer)
                        com.Parameters.Add(new cParameter("@Mandant", MandantNr));
                    using (var oda = new cDataAdapter(com))
                    {
                        ods = new DataSet();
                        oda.Fill(ods);
                        ret = ods.Tables[0];
                    }
                }
            }
            else
            {
                string sqltmp = string.Empty;
                var databasepath = string.Empty;
                // KER on Access: the current file's query is combined by UNION with the same query
                // on each other period's file, reached through an external database reference. The
                // filter keeps accounts with stored balances or any plan value, plus the profit
                // account.
                if (Provider == cConnection.enProvider.Access)
                {
                    if (anzahlZeitraeume > 1)
                    {
                        for (int i = 1; i < anzahlZeitraeume; i++)
                        {
                            databasepath = "[" + ";database=" + zeitraeume[i].Datenbank.DBPfad + ";pwd=DB_PASSWORD_PLACEHOLDER]" + ".";
                            sqltmp += " UNION SELECT Distinct Konten.Nr, Konten.Kontonummer, Konten.Bezeichnung, Konten.Gliederungskennzahl_KER FROM (" + databasepath + "Gliederungskennzahlen INNER JOIN " + databasepath + "Konten ON Gliederungskennzahlen.Nr = Konten.Gliederungskennzahl_KER) LEFT JOIN " + databasepath + "Konten_Planwerte ON Konten.Nr = Konten_Planwerte.Konto WHERE (((Konten.Nr <>@Jahresgewinnkonto) AND (Konten.Anfangssoll IS NOT NULL OR Konten.Anfangshaben IS NOT NULL OR Konten.Soll IS NOT NULL OR Konten.Haben IS NOT NULL OR Konten.Stapelbuchung_Soll IS NOT NULL OR Konten.Stapelbuchung_Haben IS NOT NULL OR Konten_Planwerte.Planwert_1 IS NOT NULL OR Konten_Planwerte.Planwert_2 IS NOT NULL OR Konten_Planwerte.Planwert_3 IS NOT NULL OR Konten_Planwerte.Planwert_4 IS NOT NULL OR Konten_Planwerte.Planwert_5 IS NOT NULL OR Konten_Planwerte.Planwert_6 IS NOT NULL OR Konten_Planwerte.Planwert_7 IS NOT NULL OR Konten_Planwerte.Planwert_8 IS NOT NULL OR Konten_Planwerte.Planwert_9 IS NOT NULL OR Konten_Planwerte.Planwert_10 IS NOT NULL OR Konten_Planwerte.Planwert_11 IS NOT NULL OR Konten_Planwerte.Planwert_12 IS NOT NULL)) OR (Konten.Nr =@Jahresgewinnkonto)) AND Gliederungskennzahlen.GKZ_Auswertung_Typ=@Auswertungstyp";
                        }
                    }
                    sql = "SELECT Distinct Konten.Nr, Konten.Kontonummer, Konten.Bezeichnung, Konten.Gliederungskennzahl_KER FROM  (Gliederungskennzahlen INNER JOIN Konten ON Gliederungskennzahlen.Nr = Konten.Gliederungskennzahl_KER) LEFT JOIN Konten_Planwerte ON Konten.Nr = Konten_Planwerte.Konto WHERE (((Konten.Nr <>@Jahresgewinnkonto) AND (Konten.Anfangssoll IS NOT NULL OR Konten.Anfangshaben IS NOT NULL OR Konten.Soll IS NOT NULL OR Konten.Haben IS NOT NULL OR Konten.Stapelbuchung_Soll IS NOT NULL OR Konten.Stapelbuchung_Haben IS NOT NULL OR Konten_Planwerte.Planwert_1 IS NOT NULL OR Konten_Planwerte.Planwert_2 IS NOT NULL OR Konten_Planwerte.Planwert_3 IS NOT NULL OR Konten_Planwerte.Planwert_4 IS NOT NULL OR Konten_Planwerte.Planwert_5 IS NOT NULL OR Konten_Planwerte.Planwert_6 IS NOT NULL OR Konten_Planwerte.Planwert_7 IS NOT NULL OR Konten_Planwerte.Planwert_8 IS NOT NULL OR Konten_Planwerte.Planwert_9 IS NOT NULL OR Konten_Planwerte.Planwert_10 IS NOT NULL OR Konten_Planwerte.Planwert_11 IS NOT NULL OR Konten_Planwerte.Planwert_12 IS NOT NULL)) OR(Konten.Nr=@Jahresgewinnkonto)) AND Gliederungskennzahlen.GKZ_Auswertung_Typ=@Auswertungstyp " + sqltmp + " ORDER BY Konten.Kontonummer DESC";
                    using (var ocom = new cCommand(sql, aktuelleDb.Conn))
                    {
                        ocom.Parameters.Add(new cParameter("@Jahresgewinnkonto", JahresgewinnVerlustKonto));
                        ocom.Parameters.Add(new cParameter("@Auswertungtyp", (int)AufbauTyp));
                        using (var oda = new cDataAdapter(ocom))
                        {
                            using (var oDS = new DataSet())
                            {
                                oda.Fill(oDS);
                                // Rows from several files are reduced to the first row per
                                // Kontonummer, so each account appears once with the Nr of that
                                // first row.
                                ret = oDS.Tables[0].AsEnumerable().GroupBy(x => x.Field<string>("Kontonummer")).Select(y => y.First()).CopyToDataTable();
                            }
                        }
                    }
                }
                else
                {
                    // Other providers list every KER-assigned account of the client except the
                    // profit account, without a balance filter.
                    sql = "SELECT Distinct Konten.Nr, Konten.Kontonummer, Konten.Bezeichnung, Konten.Gliederungskennzahl_KER FROM  (Gliederungskennzahlen INNER JOIN Konten ON Gliederungskennzahlen.Nr = Konten.Gliederungskennzahl_KER) LEFT JOIN Konten_Planwerte ON Konten.Nr = Konten_Planwerte.Konto WHERE Konten.Nr<>@Jahresgewinnkonto AND Gliederungskennzahlen.GKZ_Auswertung_Typ=@Auswertungstyp AND Gliederungskennzahlen.Mandant=@Mandant ORDER BY Konten.Kontonummer DESC";
                    using (var com = new cCommand(sql, aktuelleDb.Conn))
                    {
                        com.Parameters.Add(new cParameter("@Jahresgewinnkonto", JahresgewinnVerlustKonto));
                        com.Parameters.Add(new cParameter("@Auswertungstyp", (int)AufbauTyp));
                        com.Parameters.Add(new cParameter("@Mandant", MandantNr));
                        using (var oda = new cDataAdapter(com))
                        {
                            using (var oDS = new DataSet())
                            {
                                oda.Fill(oDS);
                                ret = oDS.Tables[0];
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Splits the opening balance of the Ergebnisvortrag account into the GuV of each earlier
        /// fiscal year plus a remainder, adding one breakdown row per part under the account's GKZ.
        /// Example: an opening balance of 10000 on the credit side with earlier results of 6000 and
        /// 3000 gives a remainder row of 1000 and two year rows of 6000 and 3000.
        /// </summary>
        private void aufschluesselnDerErgebnisvortrage(DateTime aktuellesvondatum)
        {
            string sql = string.Empty;
            JahresabschlussZeile kontozeile = null;
            double vossaldo = 0;
            double[] wert = new double[1];
            string[] werttext = new string[1];
            int gliederungskennzahlhaben = -1; // -1 wegen GKZ 0 in Kontenplanwert
            int gliederungskennzahlsoll = -2;
            int kontogliederungskennzahlhaben = -1;
            int kontogliederungskennzahlsoll = -2;
            int[] kennziffer = new int[1];
            var ergebnisvortrage = new List<Ergebnisvortraege>();

            string query = string.Empty;
            // Reads the opening balance (Anfangshaben minus Anfangssoll) and the Haben/Soll GKZs
            // of the Ergebnisvortrag account. Other providers join Kontensalden limited to
            // Wirtschaftsjahr and keep the account even when it has no balance row.
            if (Provider == cConnection.enProvider.Access)
                query = "SELECT Distinct Konten.Nr, Konten.Kontonummer, Konten.Bezeichnung, Konten.Gliederungskennzahl_Haben, Konten.Gliederungskennzahl_Soll, Konten.Anfangshaben, Konten.Anfangssoll FROM Gliederungskennzahlen INNER JOIN Konten ON (Gliederungskennzahlen.Nr = Konten.Gliederungskennzahl_Haben) OR (Gliederungskennzahlen.Nr = Konten.Gliederungskennzahl_Soll) WHERE (Konten.Nr=@Ergebnisvortrag) AND Gliederungskennzahlen.GKZ_Auswertung_Typ=@GKZAuswertungTyp ORDER BY Konten.Kontonummer DESC";
            else
                query = "SELECT Distinct Konten.Nr, Konten.Kontonummer, Konten.Bezeichnung, Konten.Gliederungskennzahl_Haben, Konten.Gliederungskennzahl_Soll, Anfangshaben, Anfangssoll FROM Gliederungskennzahlen INNER JOIN Konten ON (Gliederungskennzahlen.Nr = Konten.Gliederungskennzahl_Haben) OR (Gliederungskennzahlen.Nr = Konten.Gliederungskennzahl_Soll) LEFT JOIN Kontensalden ON Konten.Nr=Kontensalden.KontoNr WHERE Konten.Nr=@Ergebnisvortrag AND Gliederungskennzahlen.GKZ_Auswertung_Typ=@GKZAuswertungTyp AND COALESCE(Kontensalden.Wirtschaftsjahr, " + Wirtschaftsjahr.ToString() + ")=" + Wirtschaftsjahr.ToString() + " ORDER BY Konten.Kontonummer DESC";
            using (var oCom = new cCommand(query, aktuelleDb.Conn))
            {
                oCom.Parameters.Add(new cParameter("@Ergebnisvortrag", Ergebnisvortragkonto));
                oCom.Parameters.Add(new cParameter("@GKZAuswertungTyp", (int)AufbauTyp));
                var oDataReader = oCom.ExecuteReader();
                if (oDataReader.HasRows)
                {
                    oDataReader.Read();
                    vossaldo = cHelper.VarToDbl(oDataReader["Anfangshaben"]) - cHelper.VarToDbl(oDataReader["Anfangssoll"]);
                    kontogliederungskennzahlhaben = cHelper.VarToInt(oDataReader["Gliederungskennzahl_Haben"]);
                    kontogliederungskennzahlsoll = cHelper.VarToInt(oDataReader["Gliederungskennzahl_Soll"]);
                }
                oDataReader.Close();
            }
            // Access: the earlier years are the other database files in the same folder whose
            // fiscal year ends before the given date.
            if (Provider == cConnection.enProvider.Access)
            {
                var oDatenbanken = ermittleAlleDatenbanken(Datenbank, null, null, Provider);
                foreach (SMSDatenbank datenbank in oDatenbanken)
                {
                    if (!datenbank.DBPfad.Equals(Datenbank) && datenbank.EinstellungBis < aktuellesvondatum)
                    {
                        // A year whose GuV cannot be computed is left out without an error.
                        try
                        {
                            cGuVZuZeitpunktAktion oGuVZuZeitpunktAktion = new cGuVZuZeitpunktAktion();
                            ergebnisvortrage.Add(new Ergebnisvortraege() { VonJahr = datenbank.EinstellungVon.Year, BisJahr = datenbank.EinstellungBis.Year, Betrag = oGuVZuZeitpunktAktion.ErmittleGuVZuZeitpunkt(datenbank.Conn, datenbank.EinstellungVon, datenbank.EinstellungBis, false, true, MandantNr, datenbank.Nettomethode) });
                            vossaldo -= ergebnisvortrage[ergebnisvortrage.Count() - 1].Betrag;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Every connection opened by ermittleAlleDatenbanken is closed here, whether
                    // or not its file was used.
                    datenbank.Conn.Close();
                    datenbank.Conn.Dispose();
                }
            }
            else
            {
                // Other providers: the earlier years are the client's Wirtschaftsjahre that end
                // before the date, all in the current database.
                cWirtschaftsjahr owj = new cWirtschaftsjahr(aktuelleDb.Conn.Connection.ConnectionString, Provider);
                ListDictionary oLDwhere = new ListDictionary();
                oLDwhere.Add("Mandant", this.MandantNr);
                var oDT = owj.ErmittleTabellenWerte(@" ORDER BY Von ASC", oLDwhere, new string[] { "Von", "Bis" });
                foreach (DataRow rowwirtschaftsjahr in oDT.Rows)
                {
                    if (cHelper.VarToDate(rowwirtschaftsjahr["Bis"]) < aktuellesvondatum)
                    {
                        cGuVZuZeitpunktAktion oGuVZuZeitpunktAktion = new cGuVZuZeitpunktAktion();
                        ergebnisvortrage.Add(new Ergebnisvortraege() { VonJahr = cHelper.VarToDate(rowwirtschaftsjahr["Von"]).Year, BisJahr = cHelper.VarToDate(rowwirtschaftsjahr["Bis"]).Year, Betrag = oGuVZuZeitpunktAktion.ErmittleGuVZuZeitpunkt(aktuelleDb.Conn, cHelper.VarToDate(rowwirtschaftsjahr["Von"]), cHelper.VarToDate(rowwirtschaftsjahr["Bis"]), false, true, MandantNr, aktuelleDb.Nettomethode) });
                        vossaldo -= ergebnisvortrage[ergebnisvortrage.Count() - 1].Betrag;
                    }
                }
            }
            // The remainder row is added only when it rounds to a non-zero amount, and its side
            // picks the Haben or the Soll GKZ.
            if (cHelper.Round(vossaldo, 2) != 0)
            {
                wert[0] = vossaldo;
                if (vossaldo > 0)
                {
                    gliederungskennzahlhaben = kontogliederungskennzahlhaben;
                    werttext[0] = this.werttextdarstellen(vossaldo);
                }
                else
                {
                    gliederungskennzahlsoll = kontogliederungskennzahlsoll;
                    werttext[0] = this.werttextdarstellen(vossaldo);
                }
                if (gliederungskennzahlhaben == gliederungskennzahlsoll)
                {
                    kennziffer[0] = gliederungskennzahlhaben;
                    kontozeile = createKontoZeile(gliederungskennzahlhaben, kennziffer, gliederungskennzahlhaben.ToString(), 0, string.Empty, "   GuV aus vorangegang. WJ", wert, werttext, true);
                    addKontoZeile(kontozeile);
                }
                else
                {
                    if (gliederungskennzahlhaben >= 0)
                    {
                        kennziffer[0] = gliederungskennzahlhaben;
                        kontozeile = createKontoZeile(gliederungskennzahlhaben, kennziffer, gliederungskennzahlhaben.ToString(), 0, string.Empty, "   GuV aus vorangegang. WJ", wert, werttext, true);
                        addKontoZeile(kontozeile);
                    }
                    if (gliederungskennzahlsoll >= 0)
                    {
                        kennziffer[0] = gliederungskennzahlsoll;
                        kontozeile = createKontoZeile(gliederungskennzahlsoll, kennziffer, gliederungskennzahlsoll.ToString(), 0, string.Empty, "   GuV aus vorangegang. WJ", wert, werttext, true);
                        addKontoZeile(kontozeile);
                    }
                }
            }

            gliederungskennzahlhaben = -1; // -1 wegen GKZ 0 in Kontenplanwert
            gliederungskennzahlsoll = -2;
            // Year rows are added from the end of the list backwards. Each insertion goes directly
            // below the GKZ row, so rows added later appear higher.
            for (int i = ergebnisvortrage.Count() - 1; i >= 0; i--)
            {
                if (cHelper.Round(ergebnisvortrage[i].Betrag, 2) != 0)
                {
                    if (ergebnisvortrage[i].Betrag > 0)
                    {
                        gliederungskennzahlhaben = kontogliederungskennzahlhaben;
                        kennziffer[0] = kontogliederungskennzahlhaben;
                        werttext[0] = this.werttextdarstellen(ergebnisvortrage[i].Betrag);
                    }
                    else if (ergebnisvortrage[i].Betrag < 0)
                    {
                        gliederungskennzahlsoll = kontogliederungskennzahlsoll;
                        kennziffer[0] = kontogliederungskennzahlsoll;
                        werttext[0] = this.werttextdarstellen(ergebnisvortrage[i].Betrag);
                    }
                }
                // wert holds the absolute amount, while werttext was formatted from the signed
                // amount.
                wert[0] = Math.Abs(ergebnisvortrage[i].Betrag);
                // The label shows one year, or the from and to years when the fiscal year spans
                // two calendar years.
                if (ergebnisvortrage[i].VonJahr != ergebnisvortrage[i].BisJahr)
                    sql = "   GuV im WJ " + ergebnisvortrage[i].VonJahr.ToString() + "/" + ergebnisvortrage[i].BisJahr.ToString();
                else
                    sql = "   GuV im WJ " + ergebnisvortrage[i].VonJahr.ToString();
                if (gliederungskennzahlhaben == gliederungskennzahlsoll)
                {
                    kontozeile = createKontoZeile(gliederungskennzahlhaben, kennziffer, gliederungskennzahlhaben.ToString(), 0, string.Empty, sql, wert, werttext, true);
                    addKontoZeile(kontozeile);
                }
                else
                {
                    if (gliederungskennzahlhaben >= 0)
                    {
                        kontozeile = createKontoZeile(gliederungskennzahlhaben, kennziffer, gliederungskennzahlhaben.ToString(), 0, string.Empty, sql, wert, werttext, true);
                        addKontoZeile(kontozeile);
                    }
                    if (gliederungskennzahlsoll >= 0)
                    {
                        kontozeile = createKontoZeile(gliederungskennzahlsoll, kennziffer, gliederungskennzahlsoll.ToString(), 0, string.Empty, sql, wert, werttext, true);
                        addKontoZeile(kontozeile);
                    }
                }
            }
        }
        #endregion

        #region -> erstelleLeerausdruck()
        /// <summary>
        /// Erstellt leeren Bilanz-/GuV-Vordruck.
        /// </summary>
        private void erstelleLeerausdruck()
        {
            // Every cell of a blank form is zero with empty text.
            double[] wert = new double[anzahlZeitraeume];
            string[] werttext = new string[anzahlZeitraeume];
            int[] kennziffer = new int[anzahlZeitraeume];
            JahresabschlussZeile kontozeile = null;
            for (int i = 0; i < anzahlZeitraeume; i++)
            {
                wert[i] = 0;
                werttext[i] = string.Empty;
            }

            int gliederungskennzahlhaben = -1; // -1, wegen GKZ 0
            int gliederungskennzahlsoll = -2; // -2, GKZ auf -1 bereits benutzt

            // All accounts assigned to a GKZ of this layout type, together with the names of both
            // their GKZs.
            using (var com = new cCommand("SELECT Distinct Konten.Nr, Konten.Kontonummer, Konten.Bezeichnung, Konten.Gliederungskennzahl_Haben, Konten.Gliederungskennzahl_Soll, (SELECT Bezeichnung FROM Gliederungskennzahlen WHERE Nr=Konten.Gliederungskennzahl_Haben) AS HabenGKZBezeichnung, (SELECT Bezeichnung FROM Gliederungskennzahlen WHERE Nr=Konten.Gliederungskennzahl_Soll) AS SollGKZBezeichnung FROM Gliederungskennzahlen INNER JOIN Konten ON (Gliederungskennzahlen.Nr = Konten.Gliederungskennzahl_Haben) OR (Gliederungskennzahlen.Nr = Konten.Gliederungskennzahl_Soll) WHERE Gliederungskennzahlen.GKZ_Auswertung_Typ=@Typ" + (Provider == cConnection.enProvider.SQLServer ? " AND Gliederungskennzahlen.Mandant=@Mandant" : string.Empty) + " ORDER BY Konten.Kontonummer DESC", aktuelleDb.Conn))
            {
                com.Parameters.Add(new cParameter("@Typ", (int)AufbauTyp));
                if (Provider == cConnection.enProvider.SQLServer)
                    com.Parameters.Add(new cParameter("@Mandant", MandantNr));
                var oDataReader = com.ExecuteReader();
                while (oDataReader.Read())
                {
                    gliederungskennzahlhaben = cHelper.VarToInt(oDataReader["Gliederungskennzahl_Haben"]);
                    gliederungskennzahlsoll = cHelper.VarToInt(oDataReader["Gliederungskennzahl_Soll"]);
                    // Column 0 is captioned SOLL and column 1 Haben, so the Soll GKZ is recorded
                    // for column 0 and the Haben GKZ for column 1; createKontoZeile then fills
                    // each row's cell in the column that matches its GKZ.
                    kennziffer[0] = gliederungskennzahlsoll;
                    kennziffer[1] = gliederungskennzahlhaben;
                    kontozeile = createKontoZeile(gliederungskennzahlhaben, kennziffer, cHelper.VarToString(oDataReader["SollGKZBezeichnung"]), cHelper.VarToInt(oDataReader["Nr"]), cHelper.VarToString(oDataReader["Kontonummer"]), cHelper.VarToString(oDataReader["Bezeichnung"]), wert, werttext);
                    addKontoZeile(kontozeile);
                    // An account whose two GKZs differ appears under both of them.
                    if (gliederungskennzahlhaben != gliederungskennzahlsoll)
                    {
                        kontozeile = createKontoZeile(gliederungskennzahlsoll, kennziffer, cHelper.VarToString(oDataReader["HabenGKZBezeichnung"]), cHelper.VarToInt(oDataReader["Nr"]), cHelper.VarToString(oDataReader["Kontonummer"]), cHelper.VarToString(oDataReader["Bezeichnung"]), wert, werttext);
                        addKontoZeile(kontozeile);
                    }
                }
                oDataReader.Close();
            }
        }
        #endregion

        #region -> initialisieren()
        /// <summary>
        /// 1. Stufe (Ebene): Initiiert alle Summen-/Formel- und normalen Zeilen.
        /// </summary>
        private void initialisieren()
        {
            // The first row is the column header, and its texts are the captions from
            // Ueberschriften.
            var eins = new JahresabschlussZeile();
            eins.GKZNr = C_Key_Ueberschrift;
            eins.GKZBezeichnung = string.Empty;
            eins.GKZTyp = 0;
            eins.KontoNr = 0;
            eins.Kontobezeichnung = string.Empty;
            eins.Kontonummer = string.Empty;
            eins.NeueSeite = false;
            eins.ImmerDrucken = false;
            eins.HundertProzent = false;
            eins.Gliederung = 0;
            eins.Wert = new JahresabschlussWert[anzahlZeitraeume];
            for (int i = 0; i < anzahlZeitraeume; i++)
            {
                eins.Wert[i] = new JahresabschlussWert();
                eins.Wert[i].Wert = 0;
                eins.Wert[i].WertText = this.Ueberschriften[i];
            }
            this.zeilen.Add(eins);

            //GKZ-Ebenen
            int ebene = 0;
            // If reading the AutoNummerierung column fails, numbering is switched off instead of
            // aborting.
            try
            {
                using (var comAutoNr = new cCommand("SELECT AutoNummerierung FROM Jahresabschluss_Aufbau WHERE Nr=@Nr", aktuelleDb.Conn))
                {
                    comAutoNr.Parameters.Add(new cParameter("@Nr", Aufbaunummer));
                    AutoNummerierung = cHelper.VarToBool(comAutoNr.ExecuteScalar());
                    // The numbering style follows the report type: letters for a Bilanz, digits
                    // for everything else.
                    if (AufbauTyp == EnumJahresabschluss_Aufbau_Typ.Bilanz) AutoNummerierungTyp = (int)enumAutosorttyp.Buchstaben;
                    else AutoNummerierungTyp = (int)enumAutosorttyp.Ziffern;
                }
            }
            catch (Exception)
            {
                AutoNummerierung = false;
            }

            // Loads the layout positions ordered by Gliederung and Position. The RIGHT JOIN keeps
            // positions without a GKZ, which become formula rows.
            using (var com = new cCommand("SELECT Jahresabschluss_Aufbau_Positionen.[GKZNr] AS PositionenGKZNr, Jahresabschluss_Aufbau_Positionen.[Bezeichnung] AS PositionenBezeichnung, Jahresabschluss_Aufbau_Positionen.[Ebene], Jahresabschluss_Aufbau_Positionen.[Formelbezeichnung], Jahresabschluss_Aufbau_Positionen.[Formelinhalt], Jahresabschluss_Aufbau_Positionen.[neue_Seite], Jahresabschluss_Aufbau_Positionen.[immer_drucken], Jahresabschluss_Aufbau_Positionen.[Gliederung], Jahresabschluss_Aufbau_Positionen.[b100_Prozent], Gliederungskennzahlen.[GKZNr] AS GliederungskennzahlenGKZNr, Gliederungskennzahlen.[Bezeichnung] AS GliederungskennzahlenBezeichnung, Gliederungskennzahlen.[JABGKZ], Gliederungskennzahlen.[EBilanzGKZ] FROM Jahresabschluss_Aufbau INNER JOIN (Gliederungskennzahlen RIGHT JOIN Jahresabschluss_Aufbau_Positionen ON Gliederungskennzahlen.Nr = Jahresabschluss_Aufbau_Positionen.GKZNr) ON Jahresabschluss_Aufbau.Nr = Jahresabschluss_Aufbau_Positionen.Aufbaunr WHERE Jahresabschluss_Aufbau.[Typ] = @Aufbautyp AND Jahresabschluss_Aufbau.[Nr]= @Aufbaunr ORDER BY Jahresabschluss_Aufbau_Positionen.Gliederung, Jahresabschluss_Aufbau_Positionen.[Position]", aktuelleDb.Conn))
            {
                com.Parameters.Add(new cParameter("@Aufbautyp", (int)this.AufbauTyp));
                com.Parameters.Add(new cParameter("@Aufbaunr", this.Aufbaunummer));
                var oDataReader = com.ExecuteReader();
                bool carefwegenEBilanz = false;
                while (oDataReader.Read())
                {
                    carefwegenEBilanz = false;
                    var uberschriftenzeile = new JahresabschlussZeile();
                    // A stored Ebene of 0 to 4 becomes GKZTyp 1 to 5; any other value keeps the
                    // level of the previous position.
                    switch (cHelper.VarToInt(oDataReader["Ebene"]))
                    {
                        case 0:
                            ebene = 1;
                            break;
                        case 1:
                            ebene = 2;
                            break;
                        case 2:
                            ebene = 3;
                            break;
                        case 3:
                            ebene = 4;
                            break;
                        case 4:
                            ebene = 5;
                            break;
                    }
                    if (oDataReader["PositionenGKZNr"] != DBNull.Value)
                    {
                        carefwegenEBilanz = true;
                        uberschriftenzeile.Wert = new JahresabschlussWert[this.anzahlZeitraeume];
                        uberschriftenzeile.GKZNr = cHelper.VarToInt(oDataReader["PositionenGKZNr"]);
                        uberschriftenzeile.GKZNummer = cHelper.VarToInt(oDataReader["GliederungskennzahlenGKZNr"]);
                        // Blank forms and the GKZNummerAnzeigen option add the GKZ number in
                        // brackets to the base label. The full label is the position's text
                        // followed by this base label.
                        if (this.Leerausdruck || this.GKZNummerAnzeigen)
                            uberschriftenzeile.tmpBezeichnung = cHelper.VarToString(oDataReader["GliederungskennzahlenBezeichnung"]) + " (" + cHelper.VarToString(oDataReader["GliederungskennzahlenGKZNr"]) + ")";
                        else
                            uberschriftenzeile.tmpBezeichnung = cHelper.VarToString(oDataReader["GliederungskennzahlenBezeichnung"]);
                        uberschriftenzeile.GKZBezeichnung = cHelper.VarToString(oDataReader["PositionenBezeichnung"]).TrimEnd() + " " + uberschriftenzeile.tmpBezeichnung;
                        uberschriftenzeile.GKZTyp = ebene;
                        uberschriftenzeile.KontoNr = 0;
                        uberschriftenzeile.Kontonummer = string.Empty;
                        uberschriftenzeile.Kontobezeichnung = string.Empty;
                        uberschriftenzeile.NeueSeite = cHelper.VarToBool(oDataReader["neue_Seite"]);
                        uberschriftenzeile.ImmerDrucken = cHelper.VarToBool(oDataReader["immer_drucken"]);
                        uberschriftenzeile.HundertProzent = cHelper.VarToBool(oDataReader["b100_Prozent"]);
                        uberschriftenzeile.Gliederung = cHelper.VarToInt(oDataReader["Gliederung"]);
                        uberschriftenzeile.Ebene = cHelper.VarToInt(oDataReader["Ebene"]);
                        uberschriftenzeile.JABGKZ = cHelper.VarToString(oDataReader["JABGKZ"]);
                        uberschriftenzeile.EBilanzGKZ = cHelper.VarToString(oDataReader["EBilanzGKZ"]);
                        uberschriftenzeile.Id = Guid.NewGuid();
                    }
                    else
                    {
                        // Positions without a GKZ become formula rows holding Formelinhalt; they
                        // get no GKZNummer.
                        carefwegenEBilanz = true;
                        uberschriftenzeile.Wert = new JahresabschlussWert[this.anzahlZeitraeume];
                        uberschriftenzeile.GKZNr = C_Key_Formel;
                        uberschriftenzeile.tmpBezeichnung = cHelper.VarToString(oDataReader["Formelbezeichnung"]);
                        uberschriftenzeile.GKZBezeichnung = cHelper.VarToString(oDataReader["PositionenBezeichnung"]).TrimEnd() + " " + uberschriftenzeile.tmpBezeichnung;
                        uberschriftenzeile.GKZTyp = ebene;
                        uberschriftenzeile.KontoNr = 0;
                        uberschriftenzeile.Formel = cHelper.VarToString(oDataReader["Formelinhalt"]);
                        uberschriftenzeile.NeueSeite = cHelper.VarToBool(oDataReader["neue_Seite"]);
                        uberschriftenzeile.ImmerDrucken = cHelper.VarToBool(oDataReader["immer_drucken"]);
                        uberschriftenzeile.HundertProzent = cHelper.VarToBool(oDataReader["b100_Prozent"]);
                        uberschriftenzeile.Gliederung = cHelper.VarToInt(oDataReader["Gliederung"]);
                        uberschriftenzeile.Ebene = cHelper.VarToInt(oDataReader["Ebene"]);
                        uberschriftenzeile.Id = Guid.NewGuid();
                    }
                    // Both branches set the flag, so every position becomes a row with zeroed
                    // cells.
                    if (carefwegenEBilanz)
                    {
                        for (int i = 0; i < anzahlZeitraeume; i++)
                        {
                            uberschriftenzeile.Wert[i] = new JahresabschlussWert();
                            uberschriftenzeile.Wert[i].Wert = 0;
                            uberschriftenzeile.Wert[i].WertText = string.Empty;
                        }
                        this.zeilen.Add(uberschriftenzeile);
                    }
                }
                oDataReader.Close();
                //Für jede Gruppe/Zeile muss sich die Summenzeile heraussuchen.
                for (int zeilenzaehler = 0; zeilenzaehler < this.zeilen.Count(); zeilenzaehler++)
                {
                    // For each group row, the direct children are the following rows exactly one
                    // level deeper, up to the next row at the same or a higher level. Example:
                    // positions at levels 0, 1, 2, 1, 0 give the first position the second and
                    // fourth as children, and the second position the third.
                    var items = new List<Guid>();
                    if (zeilen[zeilenzaehler].GKZNr != C_Key_Formel && zeilen[zeilenzaehler].GKZNr != C_Key_Ueberschrift)
                    {
                        for (int i = zeilenzaehler + 1; i < this.zeilen.Count(); i++)
                        {
                            if (zeilen[i].Ebene <= zeilen[zeilenzaehler].Ebene)
                                break;
                            if (zeilen[i].Ebene == zeilen[zeilenzaehler].Ebene + 1)
                                items.Add(zeilen[i].Id);
                        }
                        zeilen[zeilenzaehler].Summenbildungzeilen = items;
                    }
                }
            }
        }

        /// <summary>
        /// Builds an account-style row under GKZ gkz. Columns whose gkzInZeitraeume entry equals
        /// gkz take the value and text; all others are zero, empty and marked Soll. This is how an
        /// account split across two GKZs shows each amount only under the GKZ it belongs to.
        /// </summary>
        private JahresabschlussZeile createKontoZeile(int gkz, int[] gkzInZeitraeume, string gkzbezeichnung, int kontonr, string kontonummer, string kontobezeichnung, double[] wert, string[] werttext, bool ergebnisvortrag = false)
        {
            JahresabschlussZeile oAZ = new JahresabschlussZeile();
            oAZ.GKZNr = gkz;
            oAZ.GKZBezeichnung = gkzbezeichnung;
            oAZ.KontoNr = kontonr;
            oAZ.Kontonummer = kontonummer;
            oAZ.Kontobezeichnung = kontobezeichnung;
            switch (this.Kontodarstellung)
            {
                case enumKontendarstellen.KontonummerUndBezeichnung:
                    oAZ.tmpBezeichnung = kontonummer + " " + kontobezeichnung;
                    break;
                case enumKontendarstellen.NurKontobezeichnung:
                    oAZ.tmpBezeichnung = kontobezeichnung;
                    break;
                case enumKontendarstellen.NurKontonummer:
                    oAZ.tmpBezeichnung = kontonummer;
                    break;
            }
            oAZ.Wert = new JahresabschlussWert[this.anzahlZeitraeume];
            for (int zeitraum = 0; zeitraum < this.anzahlZeitraeume; zeitraum++)
            {
                oAZ.Wert[zeitraum] = new JahresabschlussWert();
                if (gkz == gkzInZeitraeume[zeitraum])
                {
                    oAZ.Wert[zeitraum].Wert = wert[zeitraum];
                    oAZ.Wert[zeitraum].WertText = werttext[zeitraum];
                    // Zero counts as Soll here.
                    if (wert[zeitraum] <= 0)
                        oAZ.Wert[zeitraum].Sollseite = true;
                    else
                        oAZ.Wert[zeitraum].Sollseite = false;
                }
                else
                {
                    oAZ.Wert[zeitraum].Wert = 0;
                    oAZ.Wert[zeitraum].WertText = string.Empty;
                    oAZ.Wert[zeitraum].Sollseite = true;
                }
            }
            // Ergebnisvortrag breakdown rows get GKZTyp C_Key_GUVVorJahre, so KontenAusblenden,
            // which removes C_Key_Konto rows, keeps them.
            if (!ergebnisvortrag)
                oAZ.GKZTyp = C_Key_Konto;
            else
                oAZ.GKZTyp = C_Key_GUVVorJahre;
            return oAZ;
        }

        /// <summary>
        /// Inserts a row directly after the first row with the same GKZNr, which is the layout's
        /// GKZ row, so rows added later end up above earlier ones. When no such row exists, a
        /// Bilanz collects the row in the unassigned group and other report types drop it.
        /// </summary>
        private void addKontoZeile(JahresabschlussZeile zeile)
        {
            var conflict = this.zeilen.Find(x => x.GKZNr == zeile.GKZNr);
            if (conflict == null)
            {
                if (AufbauTyp == EnumJahresabschluss_Aufbau_Typ.Bilanz)
                {
                    if (dummygkz == null)
                    {
                        dummygkz = new JahresabschlussZeile();
                        dummygkz.Ebene = 0;
                        dummygkz.GKZTyp = 1;
                        dummygkz.GKZNr = 0;
                        dummygkz.GKZBezeichnung = "nicht zugeordnete Gliederungskennzahlen";
                        dummygkz.tmpBezeichnung = "nicht zugeordnete Gliederungskennzahlen";
                        dummygkz.Wert = new JahresabschlussWert[anzahlZeitraeume];
                        for (int zeitraum = 0; zeitraum < anzahlZeitraeume; zeitraum++)
                        {
                            dummygkz.Wert[zeitraum] = new JahresabschlussWert();
                            dummygkz.Wert[zeitraum].Wert = 0;
                            dummygkz.Wert[zeitraum].WertText = string.Empty;
                        }
                        this.zeilen.Add(dummygkz);
                    }
                    // The row is moved to GKZNr 0 and appended, and the group's cells add up the
                    // row's values rounded to two places.
                    zeile.GKZNr = 0;
                    this.zeilen.Add(zeile);
                    for (int zeitraum = 0; zeitraum < anzahlZeitraeume; zeitraum++)
                    {
                        dummygkz.Wert[zeitraum].Wert = cHelper.Round(dummygkz.Wert[zeitraum].Wert + zeile.Wert[zeitraum].Wert, 2);
                        dummygkz.Wert[zeitraum].WertText = this.werttextdarstellen(dummygkz.Wert[zeitraum].Wert);
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.zeilen.Count(); i++)
                {
                    if (this.zeilen[i].GKZNr == zeile.GKZNr)
                    {
                        this.zeilen.Insert(i + 1, zeile);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Formats an amount with two or no decimals and the current culture's grouping, marking
        /// the side as SaldenDarstellen chooses. Example in English number format: -1234.5 gives
        /// "1,234.50 S" with SollHaben, "1,234.50" with Nicht and "-1,234.50" with PlusMinus; zero
        /// gives "0.00 S" with SollHaben.
        /// </summary>
        private string werttextdarstellen(double wert, int nachkommastellen = 2)
        {
            string rueckgabetext = string.Empty;
            if (nachkommastellen == 2)
                rueckgabetext = "{0:n2}";
            else
                rueckgabetext = "{0:n0}";
            switch (SaldenDarstellen)
            {
                case EnumJahresabschluss_Salden_Ausweisen.SollHaben:
                    if (wert > 0)
                        return string.Format(rueckgabetext, Math.Abs(wert)) + " H";
                    return string.Format(rueckgabetext, Math.Abs(wert)) + " S";
                case EnumJahresabschluss_Salden_Ausweisen.Nicht:
                    return string.Format(rueckgabetext, Math.Abs(wert));
                case EnumJahresabschluss_Salden_Ausweisen.PlusMinus:
                    if (wert >= 0)
                        return string.Format(rueckgabetext, Math.Abs(wert));
                    return "-" + string.Format(rueckgabetext, Math.Abs(wert));
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Same kind of formatting for plan values, always with two decimals.
        /// </summary>
        private string planwerttextdarstellen(double wert, bool sollbetrag)
        {
            string rueckgabetext = "{0:n2}";
            switch (this.SaldenDarstellen)
            {
                case EnumJahresabschluss_Salden_Ausweisen.Nicht:
                    return string.Format(rueckgabetext, Math.Abs(wert));
                case EnumJahresabschluss_Salden_Ausweisen.PlusMinus:
                    if (wert > 0)
                        return string.Format(rueckgabetext, Math.Abs(wert));
                    return "-" + string.Format(rueckgabetext, Math.Abs(wert));
                case EnumJahresabschluss_Salden_Ausweisen.SollHaben:
                    if (wert > 0)
                        return string.Format(rueckgabetext, Math.Abs(wert)) + " H";
                    return string.Format(rueckgabetext, Math.Abs(wert)) + " S";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Builds zeitraeume from Beginndatum/Endedatum and sets anzahlZeitraeume to the number of
        /// periods that received a database. With inklusivekore, the KoRe connection of each Access
        /// file is opened as well.
        /// </summary>
        private void zeitraumevorbereiten(bool inklusivekore = false)
        {
            zeitraeume = new List<ZeitraumNEU>();
            for (int i = 0; i < anzahlZeitraeume; i++)
            {
                SMSDatenbank datenbank = null;
                // Access: each period uses the database file whose fiscal year contains it, which
                // may be the current one.
                if (Provider == cConnection.enProvider.Access)
                {
                    datenbank = ermittleDatenbankZuPeriode(aktuelleDb, this.Beginndatum[i], this.Endedatum[i], Provider, inklusivekore);
                }
                else
                {
                    // Other providers use the one open database for every period.
                    datenbank = aktuelleDb;
                }
                if (datenbank != null)
                {
                    // On SQL Server, Mandant and, when found, the Wirtschaftsjahr containing the
                    // period are set on the database object; ermittlePlanwerte and the
                    // Gewinnvortrag balance read that Wirtschaftsjahr.
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        datenbank.Mandant = MandantNr;
                        cWirtschaftsjahr owj = new cWirtschaftsjahr(datenbank.Conn.Connection.ConnectionString, Provider);
                        ListDictionary oLDwhere = new ListDictionary();
                        oLDwhere.Add("Mandant", MandantNr);
                        oLDwhere.Add("Von", Beginndatum[i]);
                        oLDwhere.Add("Bis", Endedatum[i]);
                        var oDT = owj.ErmittleTabellenWerte(@"SELECT * FROM Wirtschaftsjahre WHERE (@Von>=Von AND @Bis<=Bis) AND Mandant=@Mandant", new cParameter[] { new cParameter("@Von", Beginndatum[i]), new cParameter("@Bis", Endedatum[i]), new cParameter("@Mandant", MandantNr) });
                        if (oDT.Rows.Count > 0)
                            datenbank.Wirtschaftsjahr = cHelper.VarToInt(oDT.Rows[0]["Nr"]);
                    }
                    zeitraeume.Add(new ZeitraumNEU(this.Beginndatum[i], this.Endedatum[i], datenbank));
                }
            }
            // Periods without a database are dropped, which shortens the column count.
            anzahlZeitraeume = zeitraeume.Count();
        }

        /// <summary>
        /// Sum of an account's monthly plan values over a period. The Konten_Planwerte row has
        /// twelve columns, Planwert_1 to Planwert_12, counted from the first month of the fiscal
        /// year.
        /// </summary>
        private double ermittlePlanwerte(int konto, ZeitraumNEU zr, out bool sollbetrag)
        {
            double planwert = 0;
            sollbetrag = false;

            DataTable table = null;
            string sql = string.Empty;
            if (Provider == cConnection.enProvider.Access)
                sql = "SELECT * FROM Konten_Planwerte WHERE Konto=@Konto";
            else
                sql = "SELECT * FROM Konten_Planwerte WHERE Konto=@Konto AND Wirtschaftsjahr=@Wirtschaftsjahr";
            using (var com = new cCommand(sql, zr.Datenbank.Conn))
            {
                com.Parameters.Add(new cParameter("@Konto", konto));
                if (Provider == cConnection.enProvider.SQLServer)
                    com.Parameters.Add(new cParameter("@Wirtschaftsjahr", zr.Datenbank.Wirtschaftsjahr));
                using (var oda = new cDataAdapter(com))
                {
                    using (var oDS = new DataSet())
                    {
                        oda.Fill(oDS);
                        table = oDS.Tables[0];
                    }
                }
            }

            // Without a plan row the result is 0.
            if (table.Rows.Count > 0)
            {
                // monate[k] is the calendar month of fiscal month k, built from the database's
                // fiscal-year dates; index 0 is not used. Example: a fiscal year from July to June
                // gives monate[1] = 7 through monate[6] = 12 and monate[7] = 1 through monate[12]
                // = 6.
                int[] monate = new int[13];
                int zmz = 1;
                if (zr.Datenbank.EinstellungVon.Year == zr.Datenbank.EinstellungBis.Year)
                {
                    for (int i = zr.Datenbank.EinstellungVon.Month; i <= zr.Datenbank.EinstellungBis.Month; i++)
                    {
                        monate[zmz] = i;
                        zmz++;
                    }
                }
                else
                {
                    for (int i = zr.Datenbank.EinstellungVon.Month; i <= 12; i++)
                    {
                        monate[zmz] = i;
                        zmz++;
                    }
                    for (int i = 1; i <= zr.Datenbank.EinstellungBis.Month; i++)
                    {
                        monate[zmz] = i;
                        zmz++;
                    }
                }

                DataRow row = table.Rows[0];
                sollbetrag = cHelper.VarToBool(row["Sollbetraege"]);
                // Walks the period month by month from zr.Von and adds the plan column whose
                // fiscal month matches. Example: with the July fiscal year, a period from January
                // to March adds Planwert_7, Planwert_8 and Planwert_9.
                for (DateTime datum = zr.Von; datum <= zr.Bis; datum = datum.AddMonths(1))
                {
                    for (int idx = 1; idx <= monate.GetUpperBound(0); idx++)
                    {
                        if (monate[idx].Equals(datum.Month))
                        {
                            // When the row is flagged Sollbetraege, the plan values are subtracted
                            // so that they carry the negative sign used for Soll actuals.
                            if (sollbetrag)
                                planwert = planwert - cHelper.VarToDbl(row["Planwert_" + idx.ToString()]);
                            else
                                planwert = planwert + cHelper.VarToDbl(row["Planwert_" + idx.ToString()]);
                            break;
                        }
                    }
                }
            }
            return cHelper.Round(planwert, 2);
        }
        #endregion

        #region Aktuelle Datenbankvorbereitung
        /// <summary>
        /// Opens the configured database, reads whether it uses the net method and, for a cost
        /// hierarchy, opens the cost-accounting connection. Any exception makes the method return
        /// false.
        /// </summary>
        private bool aktuelleDbVorbereiten()
        {
            try
            {
                this.aktuelleDb = new SMSDatenbank();
                aktuelleDb.EinstellungVon = this.EinstellungVon;
                aktuelleDb.EinstellungBis = this.EinstellungBis;
                // Access gets a connection string built from the file path; other providers take
                // Datenbank as the connection string itself.
                if (Provider == cConnection.enProvider.Access)
                    aktuelleDb.Conn = new cConnection(Provider, cHelper.BuildConnectionString(this.Datenbank));
                else
                    aktuelleDb.Conn = new cConnection(Provider, this.Datenbank);
                aktuelleDb.Conn.Open();
                string sql = string.Empty;
                if (Provider == cConnection.enProvider.Access)
                    sql = "SELECT Nettomethode FROM Einstellungen";
                else
                    sql = "SELECT Nettomethode FROM Einstellungen WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
                using (var comNettomethode = new cCommand(sql, aktuelleDb.Conn))
                {
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        comNettomethode.Parameters.Add(new cParameter("@Mandant", MandantNr));
                        comNettomethode.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr));
                    }
                    aktuelleDb.Nettomethode = cHelper.VarToBool(comNettomethode.ExecuteScalar());
                    aktuelleDb.DBPfad = this.Datenbank;
                }
                // For a cost hierarchy, the KoRe connection comes from KoreDatenbank on Access;
                // other providers open a second connection with the same Datenbank string.
                if (this.AufbauTyp == EnumJahresabschluss_Aufbau_Typ.Kostenhierarchie)
                {
                    aktuelleDb.KoReDBPfad = this.KoreDatenbank;
                    if (Provider == cConnection.enProvider.Access)
                        aktuelleDb.KoreConn = new cConnection(Provider, cHelper.BuildConnectionStringWithoutPassword(KoreDatenbank));
                    else
                        aktuelleDb.KoreConn = new cConnection(Provider, this.Datenbank);
                    aktuelleDb.KoreConn.Open();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region -> Kontodetails
        /// <summary>
        /// Reads the Kontonummer and Bezeichnung of an account. When the account is not found, the
        /// ref values stay as passed in, and the callers use that to fall back to a fixed label.
        /// </summary>
        private void getKontoDetails(int kontonr, SMSDatenbank db, ref string kontonummer, ref string bezeichnung)
        {
            using (var com = new cCommand("SELECT Kontonummer, Bezeichnung FROM Konten WHERE Nr=@Nr", db.Conn))
            {
                com.Parameters.Add(new cParameter("@Nr", kontonr));
                var orec = com.ExecuteReader();
                if (orec.HasRows)
                {
                    orec.Read();
                    kontonummer = cHelper.VarToString(orec["Kontonummer"]);
                    bezeichnung = cHelper.VarToString(orec["Bezeichnung"]);
                }
                orec.Close();
            }
        }
        #endregion

        /// <summary>
        /// Stored balance of the Ergebnisvortrag account in a period's database: opening credit
        /// plus credits minus opening debit and debits, with the Stapel columns when
        /// Stapelbuchungen is set. Example: 5000 + 200 - 0 - 1000 = 4200.
        /// </summary>
        private double getSaldoErgebnisvortragskontoFuerGUVAuswertung(SMSDatenbank db)
        {
            double wert = 0;
            string sql = string.Empty;
            if (Provider == cConnection.enProvider.Access)
            {
                if (Stapelbuchungen)
                    sql = "SELECT (" + cHelper.DBZahlToSQL("Anfangshaben", this.Provider) + "+" + cHelper.DBZahlToSQL("Haben", this.Provider) + "+" + cHelper.DBZahlToSQL("Stapelbuchung_Haben", this.Provider) + "-" + cHelper.DBZahlToSQL("Anfangssoll", this.Provider) + "-" + cHelper.DBZahlToSQL("Soll", this.Provider) + "-" + cHelper.DBZahlToSQL("Stapelbuchung_Soll", this.Provider) + ") AS Ergebnisvortrag FROM Konten WHERE Nr=@Nr";
                else
                    sql = "SELECT (" + cHelper.DBZahlToSQL("Anfangshaben", this.Provider) + "+" + cHelper.DBZahlToSQL("Haben", this.Provider) + "-" + cHelper.DBZahlToSQL("Anfangssoll", this.Provider) + "-" + cHelper.DBZahlToSQL("Soll", this.Provider) + ") AS Ergebnisvortrag FROM Konten WHERE Nr=@Nr";
                using (var com = new cCommand(sql, db.Conn))
                {
                    com.Parameters.Add(new cParameter("@Nr", this.Ergebnisvortragkonto));
                    wert = cHelper.Round(cHelper.VarToDbl(com.ExecuteScalar()), 2);
                }
            }
            else
            {
                // Other providers read the balance columns from Kontensalden for the period
                // database's Wirtschaftsjahr; without a balance row the result is 0.
                cKontensaldo oKontensaldo = new cKontensaldo(db.Conn.Connection.ConnectionString, cConnection.enProvider.SQLServer);
                ListDictionary oLDwhere = new ListDictionary();
                oLDwhere.Add("KontoNr", this.Ergebnisvortragkonto);
                oLDwhere.Add("Wirtschaftsjahr", db.Wirtschaftsjahr);
                var oDT = oKontensaldo.ErmittleTabellenWerte(oLDwhere, new string[] { "Anfangshaben", "Haben", "Stapelbuchung_Haben", "Anfangssoll", "Soll", "Stapelbuchung_Soll" });
                if (oDT.Rows.Count > 0)
                {
                    DataRow row = oDT.Rows[0];
                    if (Stapelbuchungen)
                        wert = cHelper.Round(cHelper.VarToDbl(row["Anfangshaben"]) + cHelper.VarToDbl(row["Haben"]) + cHelper.VarToDbl(row["Stapelbuchung_Haben"]) - cHelper.VarToDbl(row["Anfangssoll"]) - cHelper.VarToDbl(row["Soll"]) - cHelper.VarToDbl(row["Stapelbuchung_Soll"]), 2);
                    else
                        wert = cHelper.Round(cHelper.VarToDbl(row["Anfangshaben"]) + cHelper.VarToDbl(row["Haben"]) - cHelper.VarToDbl(row["Anfangssoll"]) - cHelper.VarToDbl(row["Soll"]), 2);
                }
            }
            return wert;
        }

        /// <summary>
        /// Same stored-balance formula for the Gewinnausschüttung account, read from Konten for
        /// every provider.
        /// </summary>
        private double getGewinnAusschuettung(SMSDatenbank db)
        {
            double wert = 0;
            string sql = string.Empty;
            if (Stapelbuchungen)
                sql = "SELECT (" + cHelper.DBZahlToSQL("Anfangshaben", this.Provider) + "+" + cHelper.DBZahlToSQL("Haben", this.Provider) + "+" + cHelper.DBZahlToSQL("Stapelbuchung_Haben", this.Provider) + "-" + cHelper.DBZahlToSQL("Anfangssoll", this.Provider) + "-" + cHelper.DBZahlToSQL("Soll", this.Provider) + "-" + cHelper.DBZahlToSQL("Stapelbuchung_Soll", this.Provider) + ") AS Gewinnausschuettung FROM Konten WHERE Nr=@Nr";
            else
                sql = "SELECT (" + cHelper.DBZahlToSQL("Anfangshaben", this.Provider) + "+" + cHelper.DBZahlToSQL("Haben", this.Provider) + "-" + cHelper.DBZahlToSQL("Anfangssoll", this.Provider) + "-" + cHelper.DBZahlToSQL("Soll", this.Provider) + ") AS Gewinnausschuettung FROM Konten WHERE Nr=@Nr";
            using (var com = new cCommand(sql, db.Conn))
            {
                com.Parameters.Add(new cParameter("@Nr", this.GewinnausschuettungKonto));
                wert = cHelper.Round(cHelper.VarToDbl(com.ExecuteScalar()), 2);
            }
            return wert;
        }

        /// <summary>
        /// Converts a UTF-16 code unit to a one-character string.
        /// </summary>
        private string charFromUnicode(int unicode)
        {
            char c = (char)unicode;
            string str = c.ToString();
            return str;
        }

        private string romanNumber(int number)
        {
            var zahl = string.Empty;
            int prefix;
            string zeichen = string.Empty;
            if ((number % 10) == 0)
            {
                zeichen += "X";
            }
            prefix = zeichen.Length * 10;
            if (number > prefix)
                number -= prefix;
            switch (number)
            {
                case 1:
                    zahl = zeichen + "I";
                    zeichen = zahl;
                    break;
                case 2:
                    zahl = zeichen + "II";
                    zeichen = zahl;
                    break;
                case 3:
                    zahl = zeichen + "III";
                    zeichen = zahl;
                    break;
                case 4:
                    zahl = zeichen + "IV";
                    zeichen = zahl;
                    break;
                case 5:
                    zahl = zeichen + "V";
                    zeichen = zahl;
                    break;
                case 6:
                    zahl = zeichen + "VI";
                    zeichen = zahl;
                    break;
                case 7:
                    zahl = zeichen + "VII";
                    zeichen = zahl;
                    break;
                case 8:
                    zahl = zeichen + "VIII";
                    zeichen = zahl;
                    break;
                case 9:
                    zahl = zeichen + "IX";
                    zeichen = zahl;
                    break;
                case 10:
                    zahl = "X";
                    break;
            }
            return zahl;
        }

        /// <summary>
        /// Appends or updates two rows: the KMU-eligible investments of each period, and the
        /// allowance computed from the period's GuV result, the investments and the tier rules for
        /// the year in which the period ends. Rows are found by their label, so an existing row
        /// with the same label is updated instead of a new one being added.
        /// </summary>
        private void gewinnfreibetrag(JahresabschlussZeile guvzeile)
        {
            double wert = 0;
            double[] ermittlebegguetinv = new double[anzahlZeitraeume];
            string headerzeile = "Begünstigte Investitionen";
            bool nuljazeile = false;
            JahresabschlussZeile begguetinvzeile = this.zeilen.Find(x => x.tmpBezeichnung == headerzeile);
            if (begguetinvzeile == null)
            {
                nuljazeile = true;
                begguetinvzeile = new JahresabschlussZeile();
                begguetinvzeile.Wert = new JahresabschlussWert[anzahlZeitraeume];
                begguetinvzeile.Prozentwerte = new string[anzahlZeitraeume];
                begguetinvzeile.Planwerte = new double[anzahlZeitraeume];
                begguetinvzeile.tmpBezeichnung = headerzeile;
                if (AufbauTyp == EnumJahresabschluss_Aufbau_Typ.GuV)
                {
                    begguetinvzeile.GKZBezeichnung = begguetinvzeile.tmpBezeichnung;
                    begguetinvzeile.GKZTyp = 1;
                    begguetinvzeile.KontoNr = 0;
                    begguetinvzeile.Kontonummer = string.Empty;
                    begguetinvzeile.Kontobezeichnung = string.Empty;
                    begguetinvzeile.Gliederung = 0;
                }
            }
            for (int i = 0; i < anzahlZeitraeume; i++)
            {
                // Investments are read only from databases that have an AFA table; otherwise the
                // row shows 0.
                if (cHelper.TableExist("AFA", zeitraeume[i].Datenbank.Conn))
                {
                    // Sum of the acquisition costs of assets flagged KMUFoerderung or
                    // KMUFoerderungWertpapier and acquired in the calendar year in which the
                    // period starts.
                    string sql = "SELECT SUM(AFA.Anschaffungskosten) AS myAnschaffungskosten FROM AFA Where (Afa.KMUFoerderung=@KMUFoerderung OR Afa.KMUFoerderungWertpapier=@KMUFoerderungWertpapier) AND YEAR(AFA.Anschaffungsdatum)=@Anschaffungsjahr";
                    if (Provider == cConnection.enProvider.SQLServer)
                        sql += " AND Mandant=@Mandant";
                    using (var com = new cCommand(sql, zeitraeume[i].Datenbank.Conn))
                    {
                        com.Parameters.Add(new cParameter("@KMUFoerderung", true));
                        com.Parameters.Add(new cParameter("@KMUFoerderungWertpapier", true));
                        com.Parameters.Add(new cParameter("@Anschaffungsjahr", zeitraeume[i].Von.Year));
                        if (Provider == cConnection.enProvider.SQLServer)
                            com.Parameters.Add(new cParameter("@Mandant", MandantNr));
                        ermittlebegguetinv[i] = cHelper.VarToDbl(com.ExecuteScalar());
                    }
                    if (nuljazeile)
                        begguetinvzeile.Wert[i] = new JahresabschlussWert();
                    // The sum is added to the row's current value, so an existing row keeps its
                    // own amount plus this one.
                    begguetinvzeile.Wert[i].Wert = begguetinvzeile.Wert[i].Wert + ermittlebegguetinv[i];
                    begguetinvzeile.Wert[i].WertText = string.Format("{0:n2}", begguetinvzeile.Wert[i].Wert);
                }
                else
                {
                    if (nuljazeile)
                        begguetinvzeile.Wert[i] = new JahresabschlussWert();
                    begguetinvzeile.Wert[i].Wert = 0;
                    begguetinvzeile.Wert[i].WertText = string.Format("{0:n2}", 0);
                }
            }

            // The investment row is appended only when no row with that label existed; the same
            // holds for the Freibetrag row at the end.
            if (nuljazeile)
            {
                this.zeilen.Add(begguetinvzeile);
                nuljazeile = false;
            }

            headerzeile = "Freibetrag";
            nuljazeile = false;
            var freibetragzeile = this.zeilen.Find(x => x.tmpBezeichnung == headerzeile);
            if (freibetragzeile == null)
            {
                nuljazeile = true;
                freibetragzeile = new JahresabschlussZeile();
                freibetragzeile.Wert = new JahresabschlussWert[anzahlZeitraeume];
                freibetragzeile.Prozentwerte = new string[anzahlZeitraeume];
                freibetragzeile.Planwerte = new double[anzahlZeitraeume];
                freibetragzeile.tmpBezeichnung = headerzeile;
                if (AufbauTyp == EnumJahresabschluss_Aufbau_Typ.GuV)
                {
                    freibetragzeile.GKZBezeichnung = freibetragzeile.tmpBezeichnung;
                    freibetragzeile.GKZTyp = 1;
                    freibetragzeile.KontoNr = 0;
                    freibetragzeile.Kontonummer = string.Empty;
                    freibetragzeile.Kontobezeichnung = string.Empty;
                    freibetragzeile.Gliederung = 0;
                }
            }
            for (int i = 0; i < anzahlZeitraeume; i++)
            {
                if (nuljazeile)
                    freibetragzeile.Wert[i] = new JahresabschlussWert();
                // Periods ending in 2009 or earlier: 10 percent of a positive result, limited to
                // the investments and to 100000. Example: a result of 80000 with investments of
                // 5000 gives 8000, reduced to 5000.
                if (zeitraeume[i].Bis.Year <= 2009) // §10(4) EStG alt 10 Prozent bis 100000 Euro
                {
                    if (guvzeile.Wert[i].Wert > 0)
                    {
                        wert = cHelper.Round(guvzeile.Wert[i].Wert * 0.1, 2);
                        if (wert > ermittlebegguetinv[i])
                            wert = ermittlebegguetinv[i];
                        if (wert > 100000)
                            wert = 100000;
                    }
                    else
                        wert = 0;
                    freibetragzeile.Wert[i].Wert = wert;
                    freibetragzeile.Wert[i].WertText = string.Format("{0:n2}", wert);
                }
                if (zeitraeume[i].Bis.Year >= 2010)
                {
                    if (zeitraeume[i].Bis.Year <= 2012)
                    {
                        if (guvzeile.Wert[i].Wert > 0)
                        {
                            // 2010 to 2012: up to 30000 the allowance is 13 percent; above that,
                            // 3900 plus the smaller of 13 percent of the excess and the
                            // investments. Example: a result of 50000 with investments of 10000
                            // gives 3900 + 2600 = 6500. Results of zero or below give 0.
                            if (guvzeile.Wert[i].Wert <= 30000)
                                wert = cHelper.Round(guvzeile.Wert[i].Wert * 0.13, 2);
                            else
                            {
                                wert = cHelper.Round(3900, 2);
                                if (ermittlebegguetinv[i] > (guvzeile.Wert[i].Wert - 30000) * 0.13)
                                    wert += (guvzeile.Wert[i].Wert - 30000) * 0.13;
                                else
                                    wert += ermittlebegguetinv[i];
                            }
                        }
                        else
                            wert = 0;
                        freibetragzeile.Wert[i].Wert = wert;
                        freibetragzeile.Wert[i].WertText = string.Format("{0:n2}", wert);
                    }
                }
                if (zeitraeume[i].Bis.Year >= 2013)
                {
                    if (zeitraeume[i].Bis.Year <= 2021)
                    {
                        if (guvzeile.Wert[i].Wert > 0)
                        {
                            // 2013 to 2021: 13 percent up to 30000; up to 175000, the 3900 base
                            // plus 13 percent of the excess, limited by the investment row's
                            // value. Example: a result of 100000 with investments of 5000 gives
                            // 3900 + 5000 = 8900.
                            if (guvzeile.Wert[i].Wert <= 30000)
                            {
                                wert = cHelper.Round(guvzeile.Wert[i].Wert * 0.13, 2);
                            }
                            else if (guvzeile.Wert[i].Wert <= 175000)
                            {
                                var ftb = 3900.0;
                                var proz1 = cHelper.Round((guvzeile.Wert[i].Wert - 30000) * 0.13, 2);
                                if (begguetinvzeile.Wert[i].Wert <= proz1)
                                    proz1 = begguetinvzeile.Wert[i].Wert;
                                wert = ftb + proz1;
                            }
                            else
                            {
                                // Above 175000: a fixed 18850, plus 7 percent of up to 175000
                                // above 175000, plus 4.5 percent of up to 230000 above 350000.
                                // This total is limited by the investments, 3900 is added and the
                                // result is capped at 45350. Example: a result of 400000 with
                                // investments of 100000 gives 18850 + 12250 + 2250 = 33350, so
                                // 3900 + 33350 = 37250.
                                var ftb = 3900.0;
                                var proz1 = cHelper.Round(18850, 2);
                                var freib = guvzeile.Wert[i].Wert - 175000;
                                if (freib > 0)
                                {
                                    if (freib > 175000)
                                        freib = 175000;
                                    freib = cHelper.Round(freib * 0.07, 2);
                                }
                                else
                                    freib = 0;
                                var proz2 = guvzeile.Wert[i].Wert - 350000;
                                if (proz2 > 0)
                                {
                                    if (proz2 > 230000)
                                        proz2 = 230000;
                                    proz2 = cHelper.Round(proz2 * 0.045, 2);
                                }
                                else
                                    proz2 = 0;
                                var freibetragimprozs = proz1 + freib + proz2;
                                if (begguetinvzeile.Wert[i].Wert <= freibetragimprozs)
                                    wert = ftb + begguetinvzeile.Wert[i].Wert;
                                else
                                    wert = ftb + freibetragimprozs;
                                if (wert > 45350)
                                    wert = 45350;
                            }
                        }
                        else
                            wert = 0;
                        freibetragzeile.Wert[i].Wert = wert;
                        freibetragzeile.Wert[i].WertText = string.Format("{0:n2}", wert);
                    }
                }
                if (zeitraeume[i].Bis.Year >= 2022)
                {
                    if (zeitraeume[i].Bis.Year <= 2023)
                    {
                        if (guvzeile.Wert[i].Wert > 0)
                        {
                            if (guvzeile.Wert[i].Wert <= 30000)
                            {
                                // 2022 and 2023: the same structure with 15 percent, a 4500 base,
                                // a fixed part of 21750 and a cap of 45950. Example: a result of
                                // 20000 gives 3000.
                                wert = cHelper.Round(guvzeile.Wert[i].Wert * 0.15, 2);
                            }
                            else if (guvzeile.Wert[i].Wert <= 175000)
                            {
                                var ftb = 4500.0;
                                var proz1 = cHelper.Round((guvzeile.Wert[i].Wert - 30000) * 0.15, 2);
                                if (begguetinvzeile.Wert[i].Wert <= proz1)
                                    proz1 = begguetinvzeile.Wert[i].Wert;
                                wert = ftb + proz1;
                            }
                            else
                            {
                                var ftb = 4500.0;
                                var proz1 = cHelper.Round(21750, 2);
                                var freib = cHelper.Round(guvzeile.Wert[i].Wert - 175000, 2);
                                if (freib > 0)
                                {
                                    if (freib > 175000)
                                        freib = 175000;
                                    freib = cHelper.Round(freib * 0.07, 2);
                                }
                                else
                                    freib = 0;
                                var proz2 = cHelper.Round(guvzeile.Wert[i].Wert - 350000, 2);
                                if (proz2 > 0)
                                {
                                    if (proz2 > 230000)
                                        proz2 = 230000;
                                    proz2 = cHelper.Round(proz2 * 0.045, 2);
                                }
                                else
                                    proz2 = 0;
                                var freibetragimprozs = cHelper.Round(proz1 + freib + proz2, 2);
                                if (begguetinvzeile.Wert[i].Wert <= freibetragimprozs)
                                    wert = ftb + begguetinvzeile.Wert[i].Wert;
                                else
                                    wert = ftb + freibetragimprozs;
                                if (wert > 45950)
                                    wert = 45950;
                            }
                        }
                        else
                            wert = 0;
                        freibetragzeile.Wert[i].Wert = wert;
                        freibetragzeile.Wert[i].WertText = string.Format("{0:n2}", wert);
                    }
                }
                if (zeitraeume[i].Bis.Year >= 2024)
                {
                    if (guvzeile.Wert[i].Wert > 0)
                    {
                        // From 2024: threshold 33000, 15 percent, base 4950, fixed part 21300 and
                        // cap 46400. Example: a result of 100000 with investments of 5000: 15
                        // percent of 67000 is 10050, limited to 5000, which gives 9950.
                        if (guvzeile.Wert[i].Wert <= 33000)
                        {
                            wert = cHelper.Round(guvzeile.Wert[i].Wert * 0.15, 2);
                        }
                        else if (guvzeile.Wert[i].Wert <= 175000)
                        {
                            var ftb = 4950.0;
                            var proz1 = cHelper.Round((guvzeile.Wert[i].Wert - 33000) * 0.15, 2);
                            if (begguetinvzeile.Wert[i].Wert <= proz1)
                                proz1 = begguetinvzeile.Wert[i].Wert;
                            wert = ftb + proz1;
                        }
                        else
                        {
                            var ftb = 4950.0;
                            var proz1 = cHelper.Round(21300, 2);
                            var freib = cHelper.Round(guvzeile.Wert[i].Wert - 175000, 2);
                            if (freib > 0)
                            {
                                if (freib > 175000)
                                    freib = 175000;
                                freib = cHelper.Round(freib * 0.07, 2);
                            }
                            else
                                freib = 0;
                            var proz2 = cHelper.Round(guvzeile.Wert[i].Wert - 350000, 2);
                            if (proz2 > 0)
                            {
                                if (proz2 > 230000)
                                    proz2 = 230000;
                                proz2 = cHelper.Round(proz2 * 0.045, 2);
                            }
                            else
                                proz2 = 0;
                            var freibetragimprozs = cHelper.Round(proz1 + freib + proz2, 2);
                            if (begguetinvzeile.Wert[i].Wert <= freibetragimprozs)
                                wert = ftb + begguetinvzeile.Wert[i].Wert;
                            else
                                wert = ftb + freibetragimprozs;
                            if (wert > 46400)
                                wert = 46400;
                        }
                    }
                    else
                        wert = 0;
                    freibetragzeile.Wert[i].Wert = wert;
                    freibetragzeile.Wert[i].WertText = string.Format("{0:n2}", wert);
                }
            }

            if (nuljazeile)
            {
                this.zeilen.Add(freibetragzeile);
                nuljazeile = false;
            }
        }

        #region Funktionsklassen
        /// <summary>
        /// Finds the database that holds a period on Access. It returns the current database when
        /// the period lies inside its fiscal year, otherwise the first .mdb file in the same folder
        /// that has one of the listed name prefixes and an Einstellungen range containing the
        /// period. It returns null when no file matches.
        /// </summary>
        private SMSDatenbank ermittleDatenbankZuPeriode(SMSDatenbank aktuelleDB, DateTime von, DateTime bis, cConnection.enProvider provider, bool inklusivekore = false)
        {
            if (von >= aktuelleDB.EinstellungVon && bis <= aktuelleDB.EinstellungBis)
                return aktuelleDB;
            else
            {
                bool isDBFound = false;
                var datenbankPfad = new SMSDatenbank();
                // The folder is taken from the current connection's DataSource, and the files are
                // checked in the order GetFiles returns them.
                FileInfo file = new FileInfo(aktuelleDB.Conn.Connection.DataSource);

                var dir = new DirectoryInfo(file.Directory.FullName);
                foreach (FileInfo filebrowse in dir.GetFiles())
                {
                    if (filebrowse.Extension.ToLower().Equals(".mdb"))
                    {
                        if (filebrowse.Name.ToLower().StartsWith("fibu_") || filebrowse.Name.ToLower().StartsWith("earechnung_") || filebrowse.Name.ToLower().StartsWith("kassenbuch"))
                        {
                            cConnection odb = new cConnection(provider, cHelper.BuildConnectionString(filebrowse.FullName));
                            odb.Open();
                            using (var command = new cCommand("SELECT Von, Bis, Nettomethode FROM Einstellungen", odb))
                            using (var dataReader = command.ExecuteReader())
                            {
                                if (dataReader.HasRows)
                                {
                                    dataReader.Read();
                                    // Only the first Einstellungen row is checked. The connection
                                    // of a matching file stays open and is handed to the returned
                                    // object; the other connections are closed.
                                    if (von >= cHelper.VarToDate(dataReader["Von"]) && bis <= cHelper.VarToDate(dataReader["Bis"]))
                                    {
                                        datenbankPfad.EinstellungVon = cHelper.VarToDate(dataReader["Von"]);
                                        datenbankPfad.EinstellungBis = cHelper.VarToDate(dataReader["Bis"]);
                                        datenbankPfad.Nettomethode = cHelper.VarToBool(dataReader["Nettomethode"]);
                                        datenbankPfad.Conn = odb;
                                        datenbankPfad.DBPfad = filebrowse.FullName;
                                        isDBFound = true;
                                    }
                                }
                            }
                            if (!isDBFound)
                            {
                                odb.Close();
                                odb.Dispose();
                            }
                            else
                            {
                                if (inklusivekore)
                                {
                                    // Prüfung auf KoRe-Datenbank
                                    string kOreDB = System.IO.Path.Combine(filebrowse.Directory.FullName, filebrowse.Name.ToLower().Replace("fibu_", "kore_"));
                                    // With inklusivekore, the KoRe file is looked for next to the
                                    // match, with fibu_ in the lower-cased name replaced by kore_,
                                    // and it is opened when it exists.
                                    datenbankPfad.KoReDBPfad = kOreDB;

                                    if (File.Exists(kOreDB))
                                    {
                                        odb = new cConnection(provider, cHelper.BuildConnectionStringWithoutPassword(kOreDB));
                                        odb.Open();
                                        datenbankPfad.KoreConn = odb;
                                    }
                                }
                                return datenbankPfad;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Opens every .mdb file in the folder of the given path whose name does not contain "kore"
        /// and returns them with their fiscal-year dates, latest start first. When both limits are
        /// given, only files whose fiscal year lies within them are included. The returned objects
        /// hold open connections, and the current file is part of the list.
        /// </summary>
        private static List<SMSDatenbank> ermittleAlleDatenbanken(string aktuelledb, DateTime? mindatum, DateTime? maxdatum, cConnection.enProvider provider)
        {
            var datenbanken = new List<SMSDatenbank>();
            FileInfo file = new FileInfo(aktuelledb);
            var dir = new DirectoryInfo(file.Directory.FullName);
            foreach (FileInfo filebrowse in dir.GetFiles())
            {
                if (filebrowse.Extension.ToLower().Equals(".mdb") && !filebrowse.Name.ToLower().Contains("kore"))
                {
                    cConnection odb = new cConnection(provider, cHelper.BuildConnectionString(filebrowse.FullName));
                    odb.Open();
                    using (var command = new cCommand("SELECT Von, Bis, Nettomethode FROM Einstellungen", odb))
                    using (var dataReader = command.ExecuteReader())
                    {
                        if (dataReader.HasRows)
                        {
                            dataReader.Read();
                            if (mindatum.HasValue && maxdatum.HasValue)
                            {
                                if (cHelper.VarToDate(dataReader["Von"]) >= mindatum && cHelper.VarToDate(dataReader["Bis"]) <= maxdatum)
                                {
                                    datenbanken.Add(new SMSDatenbank
                                    {
                                        Conn = odb,
                                        EinstellungVon = cHelper.VarToDate(dataReader["Von"]),
                                        EinstellungBis = cHelper.VarToDate(dataReader["Bis"]),
                                        DBPfad = filebrowse.FullName,
                                        Nettomethode = cHelper.VarToBool(dataReader["Nettomethode"])
                                    });
                                }
                            }
                            else
                            {
                                datenbanken.Add(new SMSDatenbank
                                {
                                    Conn = odb,
                                    EinstellungVon = cHelper.VarToDate(dataReader["Von"]),
                                    EinstellungBis = cHelper.VarToDate(dataReader["Bis"]),
                                    DBPfad = filebrowse.FullName,
                                    Nettomethode = cHelper.VarToBool(dataReader["Nettomethode"])
                                });
                            }
                        }
                    }
                }
            }
            return datenbanken.OrderByDescending(x => x.EinstellungVon).ToList(); // nach Einstellung_Von sortieren.
        }
        #endregion
        /// <summary>
        /// Disposes the current database and each period's database; any exception during disposal
        /// is swallowed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (this.aktuelleDb != null)
                    this.aktuelleDb.Dispose();
                if (this.zeitraeume != null)
                {
                    for (int i = 0; i < this.anzahlZeitraeume; i++)
                    {
                        this.zeitraeume[i].Datenbank.Dispose();
                    }
                }
            }
            catch
            {
            }
        }
    }

}
