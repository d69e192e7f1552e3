/*
 * Runs a dunning pass over customer open items and can undo one by date. MahnlaufErstellen stores
 * its arguments in private fields and reads the open items, joined with their account data, from
 * the database. It decides per row, from the current dunning level and the configured day
 * intervals, whether a new level is due. It collects the due rows into cMahnung objects through
 * mahnungAnListeAnfuegen, then totals them in mahnungenDurchrechnen, saves them in
 * mahnlaufSpeichern and books fees and interest in buchungenErstellen, in that order. Protocol
 * text goes to subscribers of the ErstelleProtokollInhalt event. MahnlaufRueckgaengig reverses the
 * notices and Mahnlauf rows of one run date and can reactivate the run before it.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text;
using RalvaFen;
using QuavoLix.Core;
using PribeRel.Buchen;
using System.Threading.Tasks;

namespace PribeRel
{
    /// <summary>
    /// OP-Posten, die zum Mahnen herangezogen werden, runden auf 2 Dezimalstellen; Erstelle der Protokoll Info
    /// </summary>
    public class cMahnlauf: cDatabaseObject
    {
        #region "Variablen"
        /// <summary>
        /// Assigned to the base class ObjectGUID in the constructor.
        /// </summary>
        const string objectGUID = "{6276BDF6-2B03-4B69-BCAA-1C02BE9A1B5E}";
        public int Nr {get;set;}
        public int Debitoren_OPNr {get;set;}
        public int Mahnungennr {get;set;}
        public DateTime? Debitoren_OP_zuletzt_gemahnt {get;set;}
        /// <summary>
        /// MahnlaufErstellen does not read this property for the notices, which take their dates
        /// from its datumMahnung argument; mahnlaufSpeichern writes this value to
        /// Einstellungen.Datum_Mahnlauf.
        /// </summary>
        public DateTime Mahnlauf_Datum {get;set;}
        /// <summary>
        /// Mandant is sent as a filter or column value only when Provider is SQLServer; the Access
        /// branches never use it.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant {get;set;}
        /// <summary>
        /// ErsteMahnungNachTagen, ZweiteMahnungNachTagen and WeitereMahnungNachTagen are day
        /// counts. They are added to a reference date, and the level rises when the result is on or
        /// before the run date.
        /// </summary>
        public int ErsteMahnungNachTagen {get;set;}
        public int ZweiteMahnungNachTagen {get;set;}
        public int WeitereMahnungNachTagen {get;set;}
        public int AbMahnstufeNichtMehrMahnen {get;set;}
        /// <summary>
        /// Fee per dunning level. mahngebuehrErmitteln picks one by the highest level of a notice's
        /// positions, and any level outside 1 to 9 falls back to Mahngebuehren9.
        /// </summary>
        public double Mahngebuehren1 {get;set;}
        public double Mahngebuehren2 {get;set;}
        public double Mahngebuehren3 {get;set;}
        public double Mahngebuehren4 {get;set;}
        public double Mahngebuehren5 {get;set;}
        public double Mahngebuehren6 {get;set;}
        public double Mahngebuehren7 {get;set;}
        public double Mahngebuehren8 {get;set;}
        public double Mahngebuehren9 {get;set;}
        /// <summary>
        /// Annual interest rate in percent. mahnungenDurchrechnen compounds it over the days
        /// overdue on a 360-day year.
        /// </summary>
        public double Verzugszinsen { get; set; }
        /// <summary>
        /// Number of months. Mahnlauf rows dated before now minus this many months are deleted at
        /// the start of each save.
        /// </summary>
        public int MahnlaeufeAelterMonateLoeschen { get; set; }

        
        /// <summary>
        /// Notices of the current run, filled by mahnungAnListeAnfuegen. Entries with a
        /// non-positive amount are removed by mahnungenDurchrechnen before anything is saved or
        /// booked.
        /// </summary>
        private List<cMahnung> mahnungen;
        private DateTime _datumMahnung;
        private DateTime _zahlungenBeruecksichtigtBis;
        private bool _verzugszinsen;
        private int _verzugszinsenMahnstufe;
        private bool _mahngebuehren;
        private bool _gleicheDebitorenZusammenfassen;
        private bool _gutschriftenIgnorieren;
        private bool _nettoZahlungszielBeiMahnstufeNull;
        private bool _einzuegeIgnorieren;
        /// <summary>
        /// A null list means every open item matching the filters is considered; it also controls
        /// whether older notices are marked historical.
        /// </summary>
        private List<int> _ausgewaehlteDebitorenOP;

        /// <summary>
        /// Protocol buffers and per-level counters. MahnlaufErstellen and mahnungenDurchrechnen
        /// fill them, and they are read only when building the text for ErstelleProtokollInhalt.
        /// </summary>
        private StringBuilder protokollText = null;
        private StringBuilder protokollNichtGemahnteOPs = null;
        private int anzahlNichtGenerierteMahnungenAufgrundGutschriften;
        private StringBuilder infoNichtGenerierteMahnungenAufgrundGutschriften;
        private double summeMahnbetraege;
        private List<cMahnstufeProtokollInfo> mahnstufeProtokollInfo;

        /// <summary>
        /// User name written as Geaendert_von on each saved notice and as Systembenutzer on each
        /// booking.
        /// </summary>
        public string Systembenutzer { get; set; }

        /// <summary>
        /// Currency code appended after the base-currency totals in the protocol.
        /// </summary>
        public string ISOCodeGrundwaehrung { get; set; }

        /// <summary>
        /// Istversteuerung and Kleinunternehmer are copied onto every booking and booking line;
        /// Kleinunternehmer sets KeineSteuerberechnung on the line.
        /// </summary>
        public bool Istversteuerung { get; set; }

        public bool Kleinunternehmer { get; set; }

        /// <summary>
        /// Passed to the booking database object and the Nettomethode query only for SQLServer.
        /// </summary>
        public int Wirtschaftsjahr { get; set; }

        /// <summary>
        /// Each booking switch works only together with a non-zero target account and the matching
        /// run argument (verzugszinsen or mahngebuehren).
        /// </summary>
        public bool VerzugszinsenBuchen { get; set; }

        public int VerzugszinsenBuchenKonto { get; set; }

        public bool MahngebuehrenBuchen { get; set; }

        public int MahngebuehrenBuchenKonto { get; set; }

        /// <summary>
        /// A non-zero value makes every booking a batch booking with this batch number.
        /// </summary>
        public int Stapel { get; set; }

        /// <summary>
        /// Number range used to draw new document numbers when BelegnummerUebernehmen is false.
        /// </summary>
        public string Belegkreis { get; set; }

        /// <summary>
        /// When true, bookings reuse the Rechnungsnr of the notice's first position, which comes
        /// from Debitoren_OP.Belegnummer.
        /// </summary>
        public bool BelegnummerUebernehmen { get; set; }

        public bool Oesterreich { get; set; }

        #endregion Variablen

        /// <summary>
        /// ValidateObject returns this value; OK is its only member.
        /// </summary>
        public enum enValidation
        {
            OK
        }


        /// <summary>
        /// Only stores connection data and sets Tabellenname to the Mahnlauf table;
        /// MahnlaufRueckgaengig builds its delete statement from Tabellenname.
        /// </summary>
        public cMahnlauf(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;
            Tabellenname = "Mahnlauf";
            ObjectGUID = objectGUID;
            DisplayMember = "";
            ValueMember = "";
        }

        /// <summary>
        /// Performs no checks and always reports OK.
        /// </summary>
        public override object ValidateObject()
        {
            return enValidation.OK;
        }

        /// <summary>
        /// Performs no schema upgrade work and reports success for every version.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, System.Data.Common.DbTransaction trans, int version)
        {
            return true;
        }

        /// <summary>
        /// Writes nothing and returns false; run data is persisted only through mahnlaufSpeichern.
        /// </summary>
        public override bool SaveToDB(cConnection conn, System.Data.Common.DbTransaction transaction = null, object gridview = null)
        {
            
            return false;
        }

        /// <summary>
        /// Loads nothing and returns false; this object carries no record of its own to load.
        /// </summary>
        public override bool LoadFromDB(cConnection conn, System.Collections.Specialized.ListDictionary where)
        {
            return false;
        }

        /// <summary>
        /// Mahndatum = Mahnlauf Datum;
        /// Debitoren_OP_zuletzt_gemahnt = Mahndatum + (1.Mahnung/2.Mahnung/weitere Mahnung)
        /// ein Mahnlauf kann mehrmals am Tag durchgeführt werden, es soll aber jeweils nur ein Mahneintrag pro
        /// OP angelegt werden, daher wird das alte Mahndatum gelöscht;
        /// Die letzten Mahnläufe werden mit den geänderten Daten angelegt.
        /// 
        /// in Mahnungen.Rechnungsdatum - soll das Rechnungsdatum stehen
        /// </summary>
        /// <param name="datumMahnung"></param>
        /// <param name="zahlungenBeruecksichtigtBis"></param>
        /// <param name="verzugszinsen"></param>
        /// <param name="verzugszinsenMahnstufe"></param>
        /// <param name="mahngebuehren"></param>
        /// <param name="gleicheDebitorenZusammenfassen"></param>
        /// <param name="nichtGemahnteOsInProtokoll"></param>
        /// <param name="gutschriftenIgnorieren"></param>
        /// <param name="nettoZahlungszielBeiMahnstufeNull"></param>
        /// <param name="einzuegeIgnorieren"></param>
        /// <param name="ausgewaehlteDebitorenOP"></param>
        public void MahnlaufErstellen(DateTime datumMahnung, DateTime zahlungenBeruecksichtigtBis, bool verzugszinsen, int verzugszinsenMahnstufe, bool mahngebuehren,
            bool gleicheDebitorenZusammenfassen, bool nichtGemahnteOsInProtokoll, bool gutschriftenIgnorieren, bool nettoZahlungszielBeiMahnstufeNull, bool einzuegeIgnorieren, List<int> ausgewaehlteDebitorenOP)
        {
            // The helpers mahnungAnListeAnfuegen, mahnungenDurchrechnen and mahnlaufSpeichern read
            // these fields rather than taking parameters, so they must be set before the row loop
            // starts.
            _datumMahnung = datumMahnung;
            _zahlungenBeruecksichtigtBis = zahlungenBeruecksichtigtBis;
            _verzugszinsen = verzugszinsen;
            _verzugszinsenMahnstufe = verzugszinsenMahnstufe;
            _mahngebuehren = mahngebuehren;
            _gleicheDebitorenZusammenfassen = gleicheDebitorenZusammenfassen;
            _gutschriftenIgnorieren = gutschriftenIgnorieren;
            _nettoZahlungszielBeiMahnstufeNull = nettoZahlungszielBeiMahnstufeNull;
            _einzuegeIgnorieren = einzuegeIgnorieren;
            _ausgewaehlteDebitorenOP = ausgewaehlteDebitorenOP;

            // Protocol buffers are recreated on every run, so text from an earlier run on the same
            // instance is not repeated.
            mahnstufeProtokollInfo = new List<cMahnstufeProtokollInfo>();
            protokollText = new StringBuilder();
            protokollNichtGemahnteOPs = new StringBuilder();
            protokollNichtGemahnteOPs.Append("Offene Posten, die aufgrund der Mahnintervall-Einstellungen nicht gemahnt wurden");
            protokollNichtGemahnteOPs.Append(System.Environment.NewLine);

            string result = string.Empty;
            mahnungen = new List<cMahnung>();
            DataTable dtOPsZuMahnen = new DataTable();
            string sqlGutschriften = string.Empty;
            // With credits ignored only positive balances are selected; otherwise every non-zero
            // balance is selected, including negative ones. Both compare the balance rounded to 2
            // places with @Ausstand = 0, so an amount such as 0.004 is never selected.
            if (gutschriftenIgnorieren)
            {
                sqlGutschriften = ("ROUND(Ausstand, 2)>@Ausstand");
            }
            else
            {
                sqlGutschriften = ("ROUND(Ausstand, 2)<>@Ausstand");
            }

            string whereFilterByNr = string.Empty;
            // Builds an IN list from the selected item numbers. For [5, 7] the result is " AND
            // Debitoren_OP.Nr IN (5, 7)". Only integers are appended, so no parameter is needed.
            if (ausgewaehlteDebitorenOP != null && ausgewaehlteDebitorenOP.Count > 0)
            {
                whereFilterByNr = " AND Debitoren_OP.Nr IN (";
                StringBuilder strNrs = new StringBuilder();
                foreach (int nr in ausgewaehlteDebitorenOP)
                {
                    strNrs.Append(nr.ToString());
                    strNrs.Append(", ");
                }

                if (strNrs.Length > 0)
                {
                    // Drops the trailing ", " left after the last number.
                    strNrs.Remove(strNrs.Length - 2, 2);
                }

                whereFilterByNr += strNrs.ToString() + ")";
            }


            // Sorted by account and then due date, so the positions of a grouped notice appear in
            // due-date order. Items that are batch entries, under a dunning block, at or above the
            // maximum level, or on accounts not marked for dunning are filtered out.
            string sqlOpensRecord = "SELECT Debitoren_OP.Nr, Debitoren_OP.Kontonummer, Debitoren_OP.Waehrungennr, Konten.Kontonummer AS myKontonummer, Kurs, Belegdatum, Valutadatum, Ausstand, OPNummer, Belegnummer, zuletzt_gemahnt, Mahnstufe, Faelligkeit, Konten.Firmenname, Konten.Zusatz, Konten.Strasse, Konten.Land, Konten.PLZ, Konten.Ort, Konten.EMailadresse, Konten.Telefon, Konten.Mobil, Konten.Fax, Konten.Anmerkung, Konten.Ansprechpartner " +
                "FROM Debitoren_OP INNER JOIN Konten ON Debitoren_OP.Kontonummer = Konten.Nr " +
                "WHERE " + sqlGutschriften +
                " AND Debitoren_OP.StapelOP=@StapelOP AND Debitoren_OP.OPMahnsperre=@Mahnsperre " +
                "AND Debitoren_OP.Mahnstufe<@MaxMahnstufe AND Konten.mahnen=@mahnen " + (_einzuegeIgnorieren ? (" AND " + cHelper.DBZahlToSQL("Konten.Einzug", Provider) + "=0 ") : "") + (Provider == cConnection.enProvider.SQLServer ? " AND Debitoren_OP.Mandant=@Mandant " : "") + whereFilterByNr + "ORDER BY Debitoren_OP.Kontonummer, Debitoren_OP.Faelligkeit";

            // This one connection serves the read and mahnlaufSpeichern. buchungenErstellen opens
            // a separate connection of its own.
            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();

                using (cCommand cmd = new cCommand(sqlOpensRecord, conn))
                {
                    // The flag parameters select items that are not batch entries and not blocked
                    // on accounts that allow dunning; @Ausstand is the zero threshold used by the
                    // balance condition.
                    cmd.Parameters.Add(new cParameter("@Ausstand", 0));
                    cmd.Parameters.Add(new cParameter("@StapelOP", false));
                    cmd.Parameters.Add(new cParameter("@Mahnsperre", false));
                    cmd.Parameters.Add(new cParameter("@MaxMahnstufe", AbMahnstufeNichtMehrMahnen));
                    cmd.Parameters.Add(new cParameter("@mahnen", true));

                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                    }

                    using (cDataAdapter adapter = new cDataAdapter(cmd))
                    {
                        // All candidate rows are loaded first; each is then checked in memory and
                        // may add a position to the run.
                        adapter.Fill(dtOPsZuMahnen);

                        foreach (DataRow opRow in dtOPsZuMahnen.Rows)
                        {
                            // Previous dunning date; null when the item has never been dunned.
                            DateTime? zuletzt_gemahnt = QuavoLix.cHelper.VarToDateNull(opRow["zuletzt_gemahnt"]);
                            // Set only when the row receives a new level. Credit rows are added to
                            // a notice without setting it, so they can still appear in the
                            // not-dunned protocol.
                            bool rowZuMahnen = false;

                            // The current level selects the interval. Level 0 uses
                            // ErsteMahnungNachTagen, level 1 uses ZweiteMahnungNachTagen and every
                            // higher level uses WeitereMahnungNachTagen.
                            switch (QuavoLix.cHelper.VarToInt(opRow["Mahnstufe"]))
                            {
                                case 0:
                                    // A positive balance is a receivable and needs an overdue due
                                    // date. A zero or negative balance takes the else branch and
                                    // is always added at level 1, but positionAnMahnungAnfuegen
                                    // gives it position level 0.
                                    if (QuavoLix.cHelper.VarToDbl(opRow["Ausstand"]) > 0)
                                    {
                                        if (QuavoLix.cHelper.VarToDate(opRow["Faelligkeit"]) < datumMahnung)
                                        {
                                            // With the net payment term option, the first-notice
                                            // interval counts from the due date; otherwise it
                                            // counts from the value date, or from the document
                                            // date when no value date is set.
                                            if (_nettoZahlungszielBeiMahnstufeNull)
                                            {
                                                if (QuavoLix.cHelper.VarToDate(opRow["Faelligkeit"]).AddDays(ErsteMahnungNachTagen) <= datumMahnung)
                                                {
                                                    mahnungAnListeAnfuegen(opRow, 1);
                                                    rowZuMahnen = true;
                                                }
                                            }
                                            else
                                            {
                                                DateTime? valutaODERBelegdatum = null;

                                                if (QuavoLix.cHelper.VarToDateNull(opRow["Valutadatum"]).HasValue)
                                                {
                                                    valutaODERBelegdatum = QuavoLix.cHelper.VarToDate(opRow["Valutadatum"]);
                                                }
                                                else
                                                {
                                                    valutaODERBelegdatum = QuavoLix.cHelper.VarToDate(opRow["Belegdatum"]);
                                                }

                                                // Example: document date on day 0,
                                                // ErsteMahnungNachTagen = 14 and run date day 14
                                                // give day 14 <= day 14, so level 1 is assigned,
                                                // provided the due date is before day 14.
                                                if (QuavoLix.cHelper.VarToDate(valutaODERBelegdatum).AddDays(ErsteMahnungNachTagen) <= datumMahnung)
                                                {
                                                    mahnungAnListeAnfuegen(opRow, 1);
                                                    rowZuMahnen = true;
                                                }


                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Guthaben - immer mahnen
                                        mahnungAnListeAnfuegen(opRow, 1);
                                    }

                                    break;
                                case 1:
                                    // Level 1 to level 2 counts ZweiteMahnungNachTagen from the
                                    // last dunning date. When that date is missing, it counts from
                                    // the due date instead.
                                    if (QuavoLix.cHelper.VarToDbl(opRow["Ausstand"]) > 0)
                                    {
                                        if (QuavoLix.cHelper.VarToDate(opRow["Faelligkeit"]) < datumMahnung)
                                        {
                                            if (zuletzt_gemahnt.HasValue)
                                            {
                                                // Example: last dunned on day 10,
                                                // ZweiteMahnungNachTagen = 10, run on day 20: day 20
                                                // <= day 20, so the item rises to level 2.
                                                if (zuletzt_gemahnt.Value.AddDays(ZweiteMahnungNachTagen) <= datumMahnung)
                                                {
                                                    mahnungAnListeAnfuegen(opRow, 2);
                                                    rowZuMahnen = true;
                                                }
                                            }
                                            else if (QuavoLix.cHelper.VarToDate(opRow["Faelligkeit"]).AddDays(ZweiteMahnungNachTagen) <= datumMahnung)
                                            {
                                                mahnungAnListeAnfuegen(opRow, 2);
                                                rowZuMahnen = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Guthaben - immer mahnen
                                        mahnungAnListeAnfuegen(opRow, 1);
                                    }

                                    break;
                                default:
                                    // Level n becomes n + 1 after WeitereMahnungNachTagen. The
                                    // query's Mahnstufe limit caps how high this can go.
                                    if (QuavoLix.cHelper.VarToDbl(opRow["Ausstand"]) > 0)
                                    {
                                        if(QuavoLix.cHelper.VarToDate(opRow["Faelligkeit"]) < datumMahnung)
                                        { 
                                            if (zuletzt_gemahnt.HasValue)
                                            {
                                                if (zuletzt_gemahnt.Value.AddDays(WeitereMahnungNachTagen) <= datumMahnung)
                                                {
                                                    mahnungAnListeAnfuegen(opRow, QuavoLix.cHelper.VarToInt(opRow["Mahnstufe"]) + 1);
                                                    rowZuMahnen = true;
                                                }
                                            }
                                            else if (QuavoLix.cHelper.VarToDate(opRow["Faelligkeit"]).AddDays(WeitereMahnungNachTagen) <= datumMahnung)
                                            {
                                                mahnungAnListeAnfuegen(opRow, QuavoLix.cHelper.VarToInt(opRow["Mahnstufe"]) + 1);
                                                rowZuMahnen = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Guthaben - immer mahnen
                                        mahnungAnListeAnfuegen(opRow, 1);
                                    }

                                    break;
                            }

                            // Lists items that were selected but not raised, but only when they
                            // are already booked or valued by the run date. Items dated after the
                            // run are left out of this list.
                            if (nichtGemahnteOsInProtokoll)
                            {
                                DateTime? buchungsOderValutadatum = null;

                                if (QuavoLix.cHelper.VarToDateNull(opRow["Valutadatum"]).HasValue)
                                {
                                    buchungsOderValutadatum = QuavoLix.cHelper.VarToDate(opRow["Valutadatum"]);
                                }
                                else
                                {
                                    buchungsOderValutadatum = QuavoLix.cHelper.VarToDate(opRow["Belegdatum"]);
                                }

                                if (!rowZuMahnen && buchungsOderValutadatum.Value <= datumMahnung)
                                {
                                    protokollNichtGemahnteOPs.Append("OP Nummer ");
                                    protokollNichtGemahnteOPs.Append(QuavoLix.cHelper.VarToString(opRow["OPNummer"]));
                                    protokollNichtGemahnteOPs.Append(System.Environment.NewLine);
                                }
                            }
                        }

                        // Must run before saving: it sets the final amounts and levels and removes
                        // notices whose amount is not positive.
                        mahnungenDurchrechnen();

                        // Skips all writes when no notice is left after the credit removal, so old
                        // runs are not purged and older notices are not marked historical.
                        if (mahnungen.Count > 0)
                        {
                            mahnlaufSpeichern(conn);
                        }

                        // Runs after saving, over the same filtered notice list; its text is
                        // appended to the protocol below.
                        if (VerzugszinsenBuchen || MahngebuehrenBuchen)
                        {
                            result = buchungenErstellen();
                        }
                    }
                }
            }

            // The protocol is assembled only when a subscriber exists. mahnungenDurchrechnen uses
            // the same check to decide whether to fill the per-level data.
            if (ErstelleProtokollInhalt != null)
            {
                StringBuilder strProtokoll = new StringBuilder();
                strProtokoll.Append(protokollText.ToString());
                if (nichtGemahnteOsInProtokoll)
                {
                    strProtokoll.Append(System.Environment.NewLine);
                    strProtokoll.Append(protokollNichtGemahnteOPs.ToString());
                    strProtokoll.Append(System.Environment.NewLine);
                    strProtokoll.Append(System.Environment.NewLine);
                }

                strProtokoll.Append("Anzahl der generierten Mahnungen: " + mahnungen.Count.ToString());
                strProtokoll.Append(System.Environment.NewLine);
                // The detail list is appended only when at least one notice was dropped, because
                // that branch of mahnungenDurchrechnen is the only place that creates the buffer.
                strProtokoll.Append("Anzahl der Mahnungen, welche aufgrund vorhandender Gutschriften nicht erstellt wurden: " + anzahlNichtGenerierteMahnungenAufgrundGutschriften.ToString());
                if (anzahlNichtGenerierteMahnungenAufgrundGutschriften > 0)
                {
                    strProtokoll.Append(System.Environment.NewLine);
                    strProtokoll.Append(infoNichtGenerierteMahnungenAufgrundGutschriften.ToString());
                }
                strProtokoll.Append(System.Environment.NewLine);
                strProtokoll.Append(System.Environment.NewLine);

                // One line per level. mahnungenDurchrechnen records only levels above 0, so
                // credit-only notices have no line here.
                foreach (cMahnstufeProtokollInfo info in mahnstufeProtokollInfo.OrderBy(x => x.Mahnstufe))
                {
                    strProtokoll.Append("Mahnstufe " + info.Mahnstufe.ToString());
                    strProtokoll.Append(": ");
                    strProtokoll.Append(info.AnzahlMahnungen.ToString() + " Mahnungen, Summe Mahnbetrag: ");
                    // Sums are in base currency, because each notice total was divided by its
                    // exchange rate before being added.
                    strProtokoll.Append(String.Format("{0:n2}", info.SummeMahnbetrag));
                    strProtokoll.Append(" ");
                    strProtokoll.Append(ISOCodeGrundwaehrung);
                    strProtokoll.Append(System.Environment.NewLine);
                }

                strProtokoll.Append(System.Environment.NewLine);
                strProtokoll.Append("Summe Mahnbeträge aller Mahnungen: " + String.Format("{0:n2}", summeMahnbetraege));
                strProtokoll.Append(" ");
                strProtokoll.Append(ISOCodeGrundwaehrung);

                // Booking lines are added only when buchungenErstellen ran and wrote at least one
                // success or error line.
                if (!String.IsNullOrEmpty(result))
                {
                    strProtokoll.Append(System.Environment.NewLine);
                    strProtokoll.Append(System.Environment.NewLine);
                    strProtokoll.Append("Erstellte Buchungen:");
                    strProtokoll.Append(System.Environment.NewLine);
                    strProtokoll.Append(result);
                }

                
                ErstelleProtokollInhalt(strProtokoll.ToString());
            }
        }

        /// <summary>
        /// erstellt die Buchungen für die Mahngebühren bzw. Verzugszinsen;
        /// </summary>
        /// <returns></returns>
        private string buchungenErstellen()
        {
            // Returns one line per attempted booking. Failures are recorded in the text and do not
            // stop the loop.
            StringBuilder protokoll = new StringBuilder();

            // The booking classes work through this database object. It gets its own opened
            // connection, plus the fiscal year and client for SQLServer.
            using (SMSDatenbank datenbank = new SMSDatenbank())
            {
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    datenbank.Wirtschaftsjahr = Wirtschaftsjahr;
                    datenbank.Mandant = Mandant;
                }
                datenbank.Connectionstring = ConnectionString;

                datenbank.Conn = new cConnection(Provider, ConnectionString);
                datenbank.Conn.Open();

                // Reads the net method setting for the client and fiscal year; the setting is
                // passed to the booking database object.
                string sql = "SELECT Nettomethode FROM Einstellungen";
                if (Provider == cConnection.enProvider.SQLServer)
                    sql += " WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
                using (cCommand cmd = new cCommand(sql, datenbank.Conn))
                {
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr));
                    }
                   
                    // The first value of the result is read as a boolean and stored on the booking
                    // database object before any booking is created.
                    datenbank.Nettomethode = QuavoLix.cHelper.VarToBool(cmd.ExecuteScalar());
                }

                foreach (cMahnung mahnung in mahnungen)
                {

                    // A fee is booked only when fee booking is enabled, a target account is set,
                    // fees were calculated in this run and the notice carries a non-zero fee.
                    if (MahngebuehrenBuchen && MahngebuehrenBuchenKonto != 0 && _mahngebuehren && mahnung.Mahngebuehren != 0)
                    {
                        // Mahngebühren
                        cBuchung buchung = new cBuchung(datenbank);
                        buchung.Belegdatum = mahnung.Mahnlauf_Datum;
                        buchung.Buchungszeilen = new List<cBuchungszeile>();
                        buchung.Systembenutzer = Systembenutzer;
                        buchung.Oesterreich = Oesterreich;
                        buchung.Istversteuerung = Istversteuerung;
                        // Stapel = 0 posts directly; any other value posts into that batch.
                        if (Stapel != 0)
                        {
                            buchung.Stapelbuchung = true;
                            buchung.Stapelnummer = Stapel;
                        }

                        cBuchungszeile zeile = new cBuchungszeile();
                        zeile.oesterreich = Oesterreich;
                        zeile.Istversteuerung = Istversteuerung;
                        // For small businesses, no tax is calculated on the booking line.
                        zeile.KeineSteuerberechnung = Kleinunternehmer;
                        zeile.datenbank = datenbank;
                        zeile.Belegdatum = mahnung.Mahnlauf_Datum;
                        zeile.Belegkreis = Belegkreis;
                        // Either reuse the first position's document number or draw the next one
                        // from the number range. Drawing consumes a number for each booking line.
                        if (BelegnummerUebernehmen)
                        {
                            zeile.Belegnummer = mahnung.Positionen[0].Rechnungsnr;
                        }
                        else
                        {
                            zeile.Belegnummer = cBuchenHelper.BelegnummerErmitteln(Belegkreis, datenbank);
                        }
                        zeile.Buchungstext = "Mahngebühren";
                        // Debits the customer account of the notice, which is the Konten.Nr taken
                        // from the open item, and credits the configured fee account.
                        zeile.Sollkonto_Nr = mahnung.Konto;
                        zeile.Habenkonto_Nr = MahngebuehrenBuchenKonto;
                        zeile.Buchungsbetrag = mahnung.Mahngebuehren;

                        buchung.Buchungszeilen.Add(zeile);
                        string retval = string.Empty;
                        // The error text comes back through retval and is added next to the
                        // company name.
                        if (!buchung.Verbuchen(true, false, ref retval))
                        {
                            protokoll.Append("Fehler beim Erstellen der Mahngebührbuchung für die Mahnung " + mahnung.Firmenname + " ," + retval);
                        }
                        else
                        {
                            protokoll.Append("Mahngebühren in Höhe von " + string.Format("{0:n2}", mahnung.Mahngebuehren) + " verbucht.");
                        }

                        protokoll.Append(System.Environment.NewLine);
                    }


                    // Same pattern as the fee booking, applied to the accumulated default interest
                    // of the notice and the interest account.
                    if (VerzugszinsenBuchen && VerzugszinsenBuchenKonto != 0 && _verzugszinsen && mahnung.Verzugszinsen != 0)
                    {
                        // Verzugszinsen
                        cBuchung buchung = new cBuchung(datenbank);
                        buchung.Belegdatum = mahnung.Mahnlauf_Datum;
                        buchung.Buchungszeilen = new List<cBuchungszeile>();
                        buchung.Systembenutzer = Systembenutzer;
                        buchung.Oesterreich = Oesterreich;
                        buchung.Istversteuerung = Istversteuerung;
                        if (Stapel != 0)
                        {
                            buchung.Stapelbuchung = true;
                            buchung.Stapelnummer = Stapel;
                        }


                        cBuchungszeile zeile = new cBuchungszeile();
                        zeile.oesterreich = Oesterreich;
                        zeile.Istversteuerung = Istversteuerung;
                        zeile.KeineSteuerberechnung = Kleinunternehmer;
                        zeile.datenbank = datenbank;
                        zeile.Belegdatum = mahnung.Mahnlauf_Datum;
                        zeile.Belegkreis = Belegkreis;
                        if (BelegnummerUebernehmen)
                        {
                            zeile.Belegnummer = mahnung.Positionen[0].Rechnungsnr;
                        }
                        else
                        {
                            zeile.Belegnummer = cBuchenHelper.BelegnummerErmitteln(Belegkreis, datenbank);
                        }
                        zeile.Buchungstext = "Verzugszinsen";
                        zeile.Sollkonto_Nr = mahnung.Konto;
                        zeile.Habenkonto_Nr = VerzugszinsenBuchenKonto;
                        // The amount is the notice's rounded sum of per-position interest from
                        // mahnungenDurchrechnen.
                        zeile.Buchungsbetrag = mahnung.Verzugszinsen;

                        buchung.Buchungszeilen.Add(zeile);
                        string retval = string.Empty;
                        if (!buchung.Verbuchen(true, false, ref retval))
                        {
                            protokoll.Append("Fehler beim Erstellen der Verzugszinsenbuchung für die Mahnung " + mahnung.Firmenname + " ," + retval);
                        }
                        else
                        {
                            protokoll.Append("Verzugszinsen in der Höhe von " + string.Format("{0:n2}", mahnung.Verzugszinsen) + " verbucht.");
                        }

                        protokoll.Append(System.Environment.NewLine);

                    }
                }
            }

            // Empty when no booking was attempted, which makes MahnlaufErstellen leave out the
            // booking section.
            return protokoll.ToString();
        }

        #region "Mahnlauf Speichern"
        /// <summary>
        /// der Mahnlauf speichert alle Informationen für die Mahnungen ab.
        /// Alte Mahnläufe werden gelöscht, bisherige Mahnungen als historisch markiert,
        /// die Mahnungen über SaveToDB gespeichert und die Mahnlauf-Einträge angelegt.
        /// </summary>
        /// <param name="conn">geöffnete connection</param>
        private void mahnlaufSpeichern(cConnection conn)
        {
            // Order matters: purge old run rows, mark older notices historical, save the new
            // notices, then insert run rows that need the notice numbers.
            string sql = string.Empty;
            
            // Access receives no client condition; the other provider deletes only the current
            // client's rows.
            if (Provider == cConnection.enProvider.Access)
            {
                sql = "DELETE * FROM Mahnlauf WHERE Mahnlauf_Datum<@MahnlaufDatum";
            }
            else
            {
                sql = "DELETE FROM Mahnlauf WHERE Mahnlauf_Datum<@MahnlaufDatum AND Mandant=@Mandant";
            }
            using (cCommand delCmd = new cCommand(sql, conn))
            {
                if (this.Provider == cConnection.enProvider.SQLServer)
                {
                    // The cutoff is relative to the current clock, not to the run date. With 12
                    // months, rows dated more than a year before now are removed.
                    delCmd.Parameters.Add(new cParameter("@MahnlaufDatum", QuavoLix.cHelper.DateOLEDBCompliant(DateTime.Now.AddMonths(MahnlaeufeAelterMonateLoeschen * -1))));
                    delCmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                }
                else
                {
                    delCmd.Parameters.Add(new cParameter("@MahnlaufDatum", QuavoLix.cHelper.DateOLEDBCompliant(DateTime.Now.AddMonths(MahnlaeufeAelterMonateLoeschen * -1))));
                }
                delCmd.ExecuteNonQuery();
            }

            // NACHDEM eine neue Mahnung gerechnet wurde, sollen die bisherigen Mahnungen (also nicht die neuen!)
            // als 'Historisch' markiert werden!
            if(_ausgewaehlteDebitorenOP == null)
            {
                if (Provider == cConnection.enProvider.Access)
                {
                    // Runs before the new notices are saved, so only earlier notices still open
                    // are switched to historical. It runs only when the run was started with a
                    // null item selection.
                    sql = "UPDATE Mahnungen SET Historisch=@Historisch WHERE Historisch=@NotHistorisch";
                }
                else
                {
                    sql = "UPDATE Mahnungen SET Historisch=@Historisch WHERE Historisch=@NotHistorisch AND Mandant=@Mandant";
                }
                using (cCommand histCmd = new cCommand(sql, conn))
                {
                    // Marks every notice still flagged non-historical as historical, for the
                    // current client only when the provider is SQLServer.
                    histCmd.Parameters.Add(new cParameter("@Historisch", true));
                    histCmd.Parameters.Add(new cParameter("@NotHistorisch", false));
                    if (Provider == cConnection.enProvider.SQLServer)
                        histCmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                    histCmd.ExecuteNonQuery();
                }
            }


            // MAHNUNGEN SPEICHERN
            DateTime datum = DateTime.Now;

            // Each notice is saved with status "Offen" and the same timestamp and user. The run
            // rows below depend on the notice number they hold after this save.
            foreach (cMahnung mahnung in this.mahnungen)
            {
                mahnung.Status = "Offen";
                mahnung.Geaendert_am = datum;
                mahnung.Geaendert_von = this.Systembenutzer;
                mahnung.SaveToDB(conn);
            }

            // MAHNLAUF SPEICHERN

            if (Provider == cConnection.enProvider.Access)
            {
                sql = "INSERT INTO Mahnlauf (Nr, Debitoren_OPNr, Mahnungennr, Debitoren_OP_zuletzt_gemahnt, Mahnlauf_Datum) VALUES (@Nr, @Debitoren_OPNr, @Mahnungennr, @Debitoren_OP_zuletzt_gemahnt, @Mahnlauf_Datum)";
            }
            else
            { 
                sql = "INSERT INTO Mahnlauf (Nr, Debitoren_OPNr, Mahnungennr, Debitoren_OP_zuletzt_gemahnt, Mahnlauf_Datum, Mandant) VALUES (@Nr, @Debitoren_OPNr, @Mahnungennr, @Debitoren_OP_zuletzt_gemahnt, @Mahnlauf_Datum, @Mandant)";
            }
            // One run row is written per position. All rows of one notice share a run number.
            foreach (cMahnung mahnung in this.mahnungen)
            {
                // Reads the current highest Nr and adds one before each notice. The previous
                // notice's rows are already inserted, so each notice gets a new number.
                int maxMahnlaufNr = QuavoLix.cHelper.VarToInt(cFunction.ErmittleMaxNrZuTabelle(conn, "Mahnlauf", "Nr", null)) + 1;

                foreach (cMahnungPosition pos in mahnung.Positionen)
                {
                    using (cCommand cmd = new cCommand(sql, conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", maxMahnlaufNr));
                        cmd.Parameters.Add(new cParameter("@Debitoren_OPNr", pos.Debitoren_OPNr));
                        cmd.Parameters.Add(new cParameter("@Mahnungennr", mahnung.Nr));
                        // Stores the item's previous dunning date from before this run, or a
                        // database null when it was never dunned.
                        if (!pos.ZuletztGemahnt.HasValue)
                        {
                            cmd.Parameters.Add(new cParameter("@Debitoren_OP_zuletzt_gemahnt", DBNull.Value));
                        }
                        else
                        {
                            cmd.Parameters.Add(new cParameter("@Debitoren_OP_zuletzt_gemahnt", pos.ZuletztGemahnt));
                        }


                        // Uses the run date argument; MahnlaufRueckgaengig finds rows by this
                        // value.
                        cmd.Parameters.Add(new cParameter("@Mahnlauf_Datum", this._datumMahnung, cParameter.enDataType.DateTime));
                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                        }
                        cmd.ExecuteNonQuery();
                    }
                }

            }

            // letztes Mahndatum setzen
            if (Provider == cConnection.enProvider.Access)
            {
                // Records the Mahnlauf_Datum property as the last run date, for all settings rows
                // on Access or for the client's rows otherwise.
                sql = "UPDATE Einstellungen SET Datum_Mahnlauf=@DatumMahnlauf";
            }
            else
            {
                sql = "UPDATE Einstellungen SET Datum_Mahnlauf=@DatumMahnlauf WHERE Mandant=@Mandant";
            }
            using (cCommand cmdLastMahnlauf = new cCommand(sql, conn))
            {
                cmdLastMahnlauf.Parameters.Add(new cParameter("@DatumMahnlauf", this.Mahnlauf_Datum));

                if (Provider == cConnection.enProvider.SQLServer)
                {
                    cmdLastMahnlauf.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                }

                cmdLastMahnlauf.ExecuteNonQuery();
            }

        }
        #endregion

        /// <summary>
        /// Finalizes every collected notice. It sets level, amount, fee, interest and total,
        /// updates the protocol counters, and then drops notices whose amount is not positive.
        /// </summary>
        private void mahnungenDurchrechnen()
        {
            foreach (cMahnung mahnung in mahnungen)
            {
                // The notice level is the highest position level. Credit positions are level 0, so
                // a notice holding only credits ends at level 0.
                int hoechsteMahnungKnr = (int)mahnung.Positionen.Max(x => x.Mahnstufe);
                // Overwrites the amount set from the first row with the rounded sum of all
                // positions. Credits reduce it; for example, 100.00 and -30.00 give 70.00.
                double summeMahnbetrag = QuavoLix.cHelper.Round(mahnung.Positionen.Sum(x=>x.Betrag), 2);

                mahnung.Mahnbetrag = summeMahnbetrag;

                if (_mahngebuehren)
                {
                    // A level-0 notice falls into the default branch of mahngebuehrErmitteln and
                    // gets Mahngebuehren9.
                    mahnung.Mahngebuehren = mahngebuehrErmitteln(hoechsteMahnungKnr);
                }

                if (_verzugszinsen)
                {
                    // die Verzugszinsen werden hier für jede OP-Position einzeln berechnet - in der ZUFBooster-Version
                    // wird jedoch immer nur auf ganze Eur zugunsten des Debitors auf/abgerundet; hier soll es aber korrekt
                    // dargestellt werden
                    foreach (cMahnungPosition pos in mahnung.Positionen)
                    {
                        // Interest is charged only for positions with a positive balance whose
                        // level reaches the configured threshold. Credit positions at level 0 are
                        // excluded whenever the threshold is above 0.
                        if (pos.Mahnstufe >= _verzugszinsenMahnstufe && pos.Betrag > 0)
                        {
                            // Days overdue run from the position's Valutadatum to the run date.
                            // positionAnMahnungAnfuegen fills that date from Faelligkeit.
                            int anzahlTage = (_datumMahnung - pos.Valutadatum.Value).Days;
                            // Compound rate for the period on a 360-day year. Verzugszinsen = 9
                            // and 90 days give 1.09^0.25 - 1 ≈ 0.02178, which is 21.78 on a
                            // balance of 1000.
                            double zinssatzJeTag = Math.Pow((1 + Verzugszinsen / 100), ((double)anzahlTage / (double)360)) - 1;
                            double zinsen = QuavoLix.cHelper.Round(pos.Betrag * zinssatzJeTag, 2);

                            // Each position's interest is rounded before being added, so the total
                            // is a sum of rounded amounts.
                            mahnung.Verzugszinsen = QuavoLix.cHelper.Round(mahnung.Verzugszinsen + zinsen, 2);
                        }
                    }
                }
                // Total = amount + fee + interest, rounded; for example, 70.00 + 5.00 + 1.53 =
                // 76.53.
                mahnung.Gesamtbetrag = QuavoLix.cHelper.Round(summeMahnbetrag + mahnung.Mahngebuehren + mahnung.Verzugszinsen, 2);
                mahnung.Mahnstufe = hoechsteMahnungKnr;

                // Converts to base currency by dividing by the row's rate: a total of 110 at rate
                // 1.1 adds 100. This runs before the credit removal below, so removed notices are
                // included.
                summeMahnbetraege = cHelper.Round(summeMahnbetraege + (mahnung.Gesamtbetrag / cHelper.VarToDbl(mahnung.Kurs)), 2);

                if (ErstelleProtokollInhalt != null)
                {
                    if (mahnung.Mahnstufe > 0)
                    {
                        // One entry per level; a new entry is created the first time a level
                        // appears.
                        cMahnstufeProtokollInfo info = mahnstufeProtokollInfo.FindAll(x => x.Mahnstufe == mahnung.Mahnstufe).FirstOrDefault();

                        if (info == null)
                        {
                            info = new cMahnstufeProtokollInfo();
                            mahnstufeProtokollInfo.Add(info);
                        }

                        info.Mahnstufe = hoechsteMahnungKnr;
                        info.AnzahlMahnungen++;
                        info.SummeMahnbetrag = cHelper.Round(info.SummeMahnbetrag + (mahnung.Gesamtbetrag / cHelper.VarToDbl(mahnung.Kurs)), 2);
                    }

                    // Only notices with a positive total get a protocol line listing the document
                    // numbers of their positions.
                    if (mahnung.Gesamtbetrag > 0)
                    {
                        protokollText.Append("Mahnung mit Mahnstufe ");
                        protokollText.Append(mahnung.Mahnstufe.ToString());
                        protokollText.Append(" für den Debitor ");
                        protokollText.Append(mahnung.Kontonummer);
                        protokollText.Append(" und folgende offene Posten: ");

                        foreach (cMahnungPosition posten in mahnung.Positionen)
                        {
                            protokollText.Append(posten.Rechnungsnr);
                            protokollText.Append(", ");
                        }

                        // Removes the last ", "; every notice has at least one position because it
                        // is created together with one.
                        protokollText = protokollText.Remove(protokollText.Length - 2, 2);
                        protokollText.Append(System.Environment.NewLine);
                    }
                }
            }

            // ohne Rücksichtnahme auf den ErstelleProtokollInhalt werden Mahnungen, deren Mahnbetrag
            // aufgrund von Gutschriften nicht größer als 0 ist, aus der Mahnungsliste gelöscht.
            if (mahnungen.FindAll(x => cHelper.Round(x.Mahnbetrag, 2) <= 0).Count > 0)
            {
                // Collects account and document numbers of every notice whose rounded amount is 0
                // or less, for the protocol.
                infoNichtGenerierteMahnungenAufgrundGutschriften = new StringBuilder();

                foreach (cMahnung mahnung in mahnungen.FindAll(x => cHelper.Round(x.Mahnbetrag, 2) <= 0))
                {
                    infoNichtGenerierteMahnungenAufgrundGutschriften.Append(mahnung.Kontonummer);
                    infoNichtGenerierteMahnungenAufgrundGutschriften.Append(": ");

                    foreach (cMahnungPosition posten in mahnung.Positionen)
                    {
                        infoNichtGenerierteMahnungenAufgrundGutschriften.Append(posten.Rechnungsnr);
                        infoNichtGenerierteMahnungenAufgrundGutschriften.Append(", ");
                    }

                    infoNichtGenerierteMahnungenAufgrundGutschriften = infoNichtGenerierteMahnungenAufgrundGutschriften.Remove(infoNichtGenerierteMahnungenAufgrundGutschriften.Length - 2, 2);
                    infoNichtGenerierteMahnungenAufgrundGutschriften.Append(System.Environment.NewLine);
                }

                // RemoveAll returns how many notices were dropped, and that count is shown in the
                // protocol.
                anzahlNichtGenerierteMahnungenAufgrundGutschriften = mahnungen.RemoveAll(x => cHelper.Round(x.Mahnbetrag, 2) <= 0);
            }
            
        }

        /// <summary>
        /// prüft, ob das Debitorenkonto bereits mit einem anderen OP-Posten existiert (sofern der Parameter dazu gesetzt ist)
        /// andernfalls wird eine neue Mahnung erstellt
        /// inkl. der Positionen
        /// </summary>
        /// <param name="row"></param>
        /// <param name="mahnstufe"></param>
        private void mahnungAnListeAnfuegen(DataRow row, int mahnstufe)
        {
            // Looks up an existing notice for the account only when grouping is on. Otherwise each
            // due row gets its own notice.
            cMahnung mahnung = null;
            if (this._gleicheDebitorenZusammenfassen)
            {
                // Matches on Konto, the account record number, not on the displayed account
                // number.
                mahnung = mahnungen.Find(x => x.Konto == QuavoLix.cHelper.VarToInt(row["Kontonummer"]));
            }

            // An existing notice only receives another position; its address and header data stay
            // as taken from its first row.
            if (mahnung != null)
            {
                positionAnMahnungAnfuegen(row, mahnstufe, mahnung);
                return;
            }

            // noch nicht vorhanden - neues Objekt erstellen
            mahnung = new cMahnung(ConnectionString, Provider);

            // Konto holds the account record number used for bookings, and Kontonummer holds the
            // account number shown in protocols.
            mahnung.Konto = QuavoLix.cHelper.VarToInt(row["Kontonummer"]);
            mahnung.Kontonummer = QuavoLix.cHelper.VarToString(row["myKontonummer"]);
            mahnung.Datum = _datumMahnung;
            mahnung.Firmenname = QuavoLix.cHelper.VarToString(row["Firmenname"]);
            mahnung.Zusatz = QuavoLix.cHelper.VarToString(row["Zusatz"]);
            mahnung.Strasse = QuavoLix.cHelper.VarToString(row["Strasse"]);
            mahnung.Land = QuavoLix.cHelper.VarToString(row["Land"]);
            mahnung.PLZ = QuavoLix.cHelper.VarToString(row["PLZ"]);
            mahnung.Ort = QuavoLix.cHelper.VarToString(row["Ort"]);
            mahnung.EMailadresse = QuavoLix.cHelper.VarToString(row["EMailadresse"]);
            mahnung.Telefon = QuavoLix.cHelper.VarToString(row["Telefon"]);
            mahnung.Mobil = QuavoLix.cHelper.VarToString(row["Mobil"]);
            mahnung.Fax = QuavoLix.cHelper.VarToString(row["Fax"]);
            string anmerkung = QuavoLix.cHelper.VarToString(row["Anmerkung"]);
            if (!string.IsNullOrEmpty(anmerkung))
            {
                // Longer remarks are cut to their first 250 characters; a 300-character remark
                // keeps characters 0 to 249.
                if (anmerkung.Length < 250)
                {
                    mahnung.Anmerkung = anmerkung;
                }
                else
                {
                    mahnung.Anmerkung = anmerkung.Substring(0, 250);
                }
            }
            mahnung.Ansprechpartner = QuavoLix.cHelper.VarToString(row["Ansprechpartner"]);
            mahnung.Mahnstufe = mahnstufe;
            // Provisional amount from this row only; mahnungenDurchrechnen replaces it with the
            // sum of all positions.
            mahnung.Mahnbetrag = QuavoLix.cHelper.VarToDbl(row["Ausstand"]);
            mahnung.Kurs = QuavoLix.cHelper.VarToDbl(row["Kurs"]);
            mahnung.Waehrungennr = QuavoLix.cHelper.VarToShortNull(row["WaehrungenNr"]);

            // The header invoice number comes from OPNummer, while each position's Rechnungsnr
            // comes from Belegnummer.
            mahnung.Rechnungsnr = QuavoLix.cHelper.VarToString(row["OPNummer"]);
            mahnung.Rechnungsdatum = QuavoLix.cHelper.VarToDate(row["Belegdatum"]);
            mahnung.Valutadatum = QuavoLix.cHelper.VarToDateNull(row["Valutadatum"]);

            mahnung.ZahlungenBeruecksichtigtBis = _zahlungenBeruecksichtigtBis;
            // The payment deadline is set to the run date itself.
            mahnung.ZahlbarBis = _datumMahnung;
            mahnung.Historisch = false;
            mahnung.Mahnlauf_Datum = _datumMahnung;
            mahnung.Gedruckt = false;
            // The client is set only for SQLServer, matching the query filter.
            if (Provider == cConnection.enProvider.SQLServer)
            {
                mahnung.Mandant = Mandant;
            }

            // soll der 'ersten' Mahnung zugeordnet werden.
            positionAnMahnungAnfuegen(row, mahnstufe, mahnung);

            // The notice joins the list only after its first position is attached, so no notice in
            // the list is without positions.
            mahnungen.Add(mahnung);
        }

        private void positionAnMahnungAnfuegen(DataRow row, int mahnstufe, cMahnung mahnung)
        {
            // Adds one position per open item. Valutadatum takes the due date, which the interest
            // day count uses later.
            mahnung.Positionen.Add(
            new cMahnungPosition(ConnectionString, Provider)
            {
                Rechnungsdatum = QuavoLix.cHelper.VarToDate(row["Belegdatum"]),
                Rechnungsnr = QuavoLix.cHelper.VarToString(row["Belegnummer"]),
                Valutadatum = QuavoLix.cHelper.VarToDateNull(row["Faelligkeit"]),
                Betrag = QuavoLix.cHelper.VarToDbl(row["Ausstand"]),
                Mahnstufe = QuavoLix.cHelper.VarToDbl(row["Ausstand"]) < 0 ? 0 : mahnstufe,
                Debitoren_OPNr = QuavoLix.cHelper.VarToInt(row["Nr"]),
                ZuletztGemahnt = QuavoLix.cHelper.VarToDateNull(row["zuletzt_gemahnt"])
            });
        }

        /// <summary>
        /// Maps a level to its configured fee. Levels 1 to 9 use their own fee; 0, negative levels
        /// and anything above 9 use Mahngebuehren9.
        /// </summary>
        private double mahngebuehrErmitteln(int mahnstufe)
        {
            switch (mahnstufe)
            {
                case 1:
                    return Mahngebuehren1;
                case 2:
                    return Mahngebuehren2;
                case 3:
                    return Mahngebuehren3;
                case 4:
                    return Mahngebuehren4;
                case 5:
                    return Mahngebuehren5;
                case 6:
                    return Mahngebuehren6;
                case 7:
                    return Mahngebuehren7;
                case 8:
                    return Mahngebuehren8;
                case 9:
                    return Mahngebuehren9;
                default:
                    return Mahngebuehren9;
            }
        }


        /// <summary>
        /// macht den Mahnlauf zum angegebenen Datum rückgängig:
        /// 1) alle Mahnungen mit diesem Mahnlauf-Datum werden rückgängig gemacht,
        /// 2) die Mahnlauf-Einträge zu diesem Datum werden gelöscht,
        /// 3) optional werden die Mahnungen des danach letzten Mahnlaufs wieder als nicht historisch markiert
        ///    und Positionen mit ausgezifferten offenen Posten daraus entfernt.
        /// </summary>
        /// <param name="conn">geöffnete connection oder null</param>
        /// <param name="mahnlaufDatum">Datum des rückgängig zu machenden Mahnlaufs</param>
        /// <param name="historischeWiederherstellen"></param>
        /// <param name="mahnungenOhneKorrespondierendenOPEntfernen"></param>
        public void MahnlaufRueckgaengig(cConnection conn, DateTime mahnlaufDatum, bool historischeWiederherstellen, bool mahnungenOhneKorrespondierendenOPEntfernen)
        {
            // alle Mahnungen des Mahnlaufs werden rückgängig gemacht.
            // Mahnlauf selbst wird gelöscht.

            bool connectionInternGeoeffnet = false;
            // A connection is opened here only when the caller passes none, and only one opened
            // here is closed at the end.
            if (conn == null)
            {
                //connection erstellen
                conn = new cConnection(Provider, ConnectionString);
                conn.Open();
                connectionInternGeoeffnet = true;
            }

            // Finds every notice saved with exactly this run date, across all clients.
            string sqlMahnlauf = "SELECT Nr FROM Mahnungen WHERE Mahnlauf_Datum=@MahnlaufDatum";

            using (cCommand cmdMahnlauf = new cCommand(sqlMahnlauf, conn))
            {
                cmdMahnlauf.Parameters.Add(new cParameter("@MahnlaufDatum", mahnlaufDatum));
                using (cDataAdapter adapterMahnlauf = new cDataAdapter(cmdMahnlauf))
                {
                    using (DataSet ds = new DataSet())
                    {
                        adapterMahnlauf.Fill(ds);
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {
                            ListDictionary where = new ListDictionary();
                            where.Add("Nr", QuavoLix.cHelper.VarToInt(row["Nr"]));

                            cMahnung mahnung = new cMahnung(ConnectionString, Provider);
                            // Each notice is loaded by its number and reversed through
                            // cMahnung.Rueckgaengig; subscribers get one protocol line per notice.
                            mahnung.LoadFromDB(conn, where);

                            // Mahnung rücksetzen
                            mahnung.Rueckgaengig(null);
                            if (ErstelleProtokollInhalt != null)
                            {
                                StringBuilder text = new StringBuilder();

                                text.Append("Mahnung rückgängig gemacht für Konto ");
                                text.Append(mahnung.Kontonummer);
                                text.Append(", offene Posten: ");

                                foreach (cMahnungPosition posten in mahnung.Positionen)
                                {
                                    text.Append(posten.Rechnungsnr);
                                    text.Append(", ");
                                }

                                // nachletztem Komma noch ein Leerzeichen entfernen
                                text = text.Remove(text.Length - 2, 2);

                                ErstelleProtokollInhalt(text.ToString());
                            }
                        }
                    }
                }
            }

            // alle das Datum betreffenden Einträge in der Mahnlauftabelle löschen
            string sql = string.Empty;
            // Deletes all run rows of that date. Access needs the "DELETE *" form, the other
            // provider the plain form.
            if (Provider == cConnection.enProvider.Access)
            {
                sql = "DELETE * FROM " + Tabellenname + " WHERE Mahnlauf_Datum=@MahnlaufDatum";
            }
            else
            {
                sql = "DELETE FROM " + Tabellenname + " WHERE Mahnlauf_Datum=@MahnlaufDatum";
            }
            using (cCommand cmd = new cCommand(sql, conn))
            {
                cmd.Parameters.Add(new cParameter("@MahnlaufDatum", mahnlaufDatum));
                cmd.ExecuteNonQuery();
            }

            // Optional: makes the notices of the latest remaining run active again.
            if (historischeWiederherstellen)
            {
                DateTime? letzterMahnlaufDatum = null;

                // The newest run date still present after the delete. It is null when no runs
                // remain, and then nothing is restored.
                string sqlHistorischeWiederherstellen = "SELECT TOP 1 Mahnlauf_Datum FROM Mahnlauf ORDER BY Mahnlauf_Datum DESC";

                using (cCommand cmdHistorischeWiederherstellen = new cCommand(sqlHistorischeWiederherstellen, conn))
                {
                    letzterMahnlaufDatum = QuavoLix.cHelper.VarToDateNull(cmdHistorischeWiederherstellen.ExecuteScalar());
                }
                
                if (letzterMahnlaufDatum != null)
                {
                    // Clears the historical flag on every notice of that run date, so they become
                    // the current notices again.
                    sql = "UPDATE Mahnungen SET Historisch=@Historisch WHERE Mahnlauf_Datum=@MahnlaufDatum";
                    using (cCommand cmdUpdateHistorischeWiederherstellen = new cCommand(sql, conn))
                    {
                        cmdUpdateHistorischeWiederherstellen.Parameters.Add(new cParameter("@Historisch", false));
                        cmdUpdateHistorischeWiederherstellen.Parameters.Add(new cParameter("@MahnlaufDatum", letzterMahnlaufDatum));
                        cmdUpdateHistorischeWiederherstellen.ExecuteNonQuery();
                    }

                    // Removes positions of settled items from the reactivated notices; it only
                    // runs when restoring.
                    if (mahnungenOhneKorrespondierendenOPEntfernen)
                    {
                        historischenMahnlaufAufAusgezifferteOPsPruefen(conn, (DateTime)letzterMahnlaufDatum);
                    }
                }
            }

            // Closes and disposes only a connection opened here; a caller-supplied connection
            // stays open.
            if (connectionInternGeoeffnet)
            {
                conn.Close();
                conn.Dispose();
            }

        }

        /// <summary>
        /// Checks each notice of the given run. For every position whose open item now has a
        /// balance of exactly 0, it deletes the notice if that was its only position, or otherwise
        /// removes the position and recalculates the amounts.
        /// </summary>
        private void historischenMahnlaufAufAusgezifferteOPsPruefen(cConnection conn, DateTime dtLetzterMahnlauf)
        {
            //sql abfrage, wo mahnungenummern zum Mahnlauf gehören
            string sql = "SELECT DISTINCT(Mahnungennr) FROM Mahnlauf WHERE Mahnlauf_Datum=@MahnlaufDatum";
            // Each notice number appears once, even though the run has one row per position.
            using (cCommand cmdMahnlauf = new cCommand(sql, conn))
            {
                cmdMahnlauf.Parameters.Add(new cParameter("@MahnlaufDatum", dtLetzterMahnlauf));
                using (cDataAdapter adapterMahnlauf = new cDataAdapter(cmdMahnlauf))
                {
                    using (DataSet dsMahnlauf = new DataSet())
                    {
                        adapterMahnlauf.Fill(dsMahnlauf);

                        foreach (DataRow rowMahnlauf in dsMahnlauf.Tables[0].Rows)
                        {
                            // Positions are read from Mahnungen_Positionen for this notice number,
                            // independent of the loaded cMahnung objects.
                            int mahnungenNr = QuavoLix.cHelper.VarToInt(rowMahnlauf["Mahnungennr"]);

                            //2.te Abfrage in die Tabelle Mahnungenpositionen, mit der Mahnung Nr
                            sql = "SELECT [Position], Debitoren_OPNr, Rechnungsnr, Betrag FROM Mahnungen_Positionen WHERE Mahnungennr=@Mahnungennr";
                            // The position list is read once per notice. Removals made during the
                            // loop do not change the rows iterated.
                            using (cCommand cmdPosition = new cCommand(sql, conn))
                            {
                                cmdPosition.Parameters.Add(new cParameter("@Mahnungennr", mahnungenNr));
                                using (cDataAdapter adapterPosition = new cDataAdapter(cmdPosition))
                                {
                                    using (DataSet dsPosition = new DataSet())
                                    {
                                        adapterPosition.Fill(dsPosition);

                                        foreach (DataRow rowPosition in dsPosition.Tables[0].Rows)
                                        {
                                            //sql abfrage, wo Debitoren ausstand=0 -> dann ist der Op ausgeziffert
                                            sql = "SELECT Ausstand FROM Debitoren_OP WHERE Nr=@Nr";
                                            //Ist der Ausstand 0? 
                                            //=> ja, bei nur einer Position wird die gesamte Mahnung gelöscht,
                                            //=> sonst wird die Position entfernt und Mahnbetrag und Gesamtbetrag neu gerechnet
                                            //holt den Ausstand der op
                                            using (cCommand cmdAusstand = new cCommand(sql, conn))
                                            {
                                                // Looks up the current balance of the open item
                                                // behind the position.
                                                cmdAusstand.Parameters.Add(new cParameter("@Nr", QuavoLix.cHelper.VarToInt(rowPosition["Debitoren_OPNr"])));
                                                double ausstand = QuavoLix.cHelper.VarToDbl(cmdAusstand.ExecuteScalar());

                                                // Exact comparison: only a balance of precisely 0
                                                // counts as settled.
                                                if (ausstand == 0)
                                                {
                                                    // The notice is loaded fresh for each settled
                                                    // position, so each removal starts from the state
                                                    // saved by the previous one.
                                                    cMahnung mahnung = new cMahnung(ConnectionString, Provider);
                                                    ListDictionary dict = new ListDictionary();
                                                    dict.Add("Nr", mahnungenNr);
                                                    mahnung.LoadFromDB(conn, dict);

                                                    //wenn nur eine Mahnungenposition vorhanden ist, wird die gesamte Mahnung gelöscht
                                                    if (mahnung.Positionen.Count == 1)
                                                    {
                                                        // A notice with only this one position is deleted
                                                        // completely.
                                                        mahnung.DeleteFromDB(conn);

                                                        if (ErstelleProtokollInhalt != null)
                                                        {
                                                            ErstelleProtokollInhalt("OP " + QuavoLix.cHelper.VarToString(rowPosition["Rechnungsnr"]) + " aus Mahnungen entfernt da der zugrundeliegende offene Posten ausgeziffert wurde!");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // sollten mehrere Mahnungenpositionen vorhanden sein, lösche die Position mit der entsprechenden Nr
                                                        cMahnungPosition position = mahnung.Positionen.Find(x => x.Position == QuavoLix.cHelper.VarToInt(rowPosition["Position"]));
                                                        // The position is found by its Position number from
                                                        // the query row and removed from the loaded notice.
                                                        mahnung.Positionen.Remove(position);

                                                        // Amount and total are both set to
                                                        // GesamtbetragAusstandPositionen minus the removed
                                                        // position's Betrag, rounded to 2. Fees and interest
                                                        // are not added back.
                                                        mahnung.Gesamtbetrag = QuavoLix.cHelper.Round(mahnung.GesamtbetragAusstandPositionen - position.Betrag, 2);
                                                        mahnung.Mahnbetrag = QuavoLix.cHelper.Round(mahnung.GesamtbetragAusstandPositionen - position.Betrag, 2);

                                                        // Saves the reduced notice; the protocol line names
                                                        // the document number that was removed.
                                                        mahnung.SaveToDB(conn);

                                                        if (ErstelleProtokollInhalt != null)
                                                        {
                                                            ErstelleProtokollInhalt("OP " + QuavoLix.cHelper.VarToString(rowPosition["Rechnungsnr"]) + " aus Mahnungen entfernt da der zugrundeliegende offene Posten ausgeziffert wurde!");
                                                        }
                                                    }
                                                }

                                            }// holt den Ausstand der op endet
                                        }// rows in content durchgehen endet
                                    }// ds position  endet
                                }// adapterPosition endet
                            }// cmdPosition endet
                        }// rows im mahnlauf durchgehen endet
                    }// ds Mahnlauf endet
                }// adapterMahnlauf endet
            }// cmdMahnlauf endet
        }

        #region "Datenbanktabelle erstellen"
        /// <summary>
        /// Creates the run table with position, item, notice, previous dunning date and run date
        /// columns. The non-Access variant adds a required Mandant column.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            string sql = string.Empty;
            // Access uses Long for integer columns; the other provider uses int.
            if (Provider == cConnection.enProvider.Access)
            {
                sql = "CREATE TABLE [" + "Mahnlauf" + "] " +
                            "([Nr] " + "Long" + ", " +
                            "[Debitoren_OPNr] " + "Long" + ", " +
                            "[Mahnungennr] " + "Long" + ", " +
                            "[Debitoren_OP_zuletzt_gemahnt] " + "DateTime" + ", " +
                            "[Mahnlauf_Datum] " + "DateTime" + ")";
            }
            else
            {
                sql = "CREATE TABLE [" + "Mahnlauf" + "] " +
                            "([Nr] " + "int" + ", " +
                            "[Debitoren_OPNr] " + "int" + ", " +
                            "[Mahnungennr] " + "int" + ", " +
                            "[Debitoren_OP_zuletzt_gemahnt] " + "DateTime" + ", " +
                            "[Mahnlauf_Datum] " + "DateTime" + ", " +
                            "[Mandant] " + "int" + " NOT NULL" + ")";
            }

            using (cCommand cmd = new cCommand(sql, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Tabular views are not offered for this object; both variants throw
        /// NotSupportedException.
        /// </summary>
        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            throw new NotSupportedException();
        }

        public override Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Receives finished protocol text: one combined message from MahnlaufErstellen, and one
        /// message per notice or removed position during a reversal.
        /// </summary>
        public delegate void ErstelleProtokollInhaltDelegate(string msg);

        /// <summary>
        /// Whether anything subscribes decides whether protocol data is built at all, in both the
        /// run and the reversal.
        /// </summary>
        public event ErstelleProtokollInhaltDelegate ErstelleProtokollInhalt;
        #endregion
    }
}
