/*
 * Builds, checks and writes a double-entry booking made of several lines, and can also load a
 * stored booking or build one from a template. Verbuchen derives three kinds of lines from
 * Buchungszeilen: tax lines, a line for second-currency rounding differences, and collective lines
 * for personal accounts. It then checks that debit and credit balance and, in save mode, writes
 * everything inside one transaction. To edit a booking, Laden must run first, because it fills the
 * lines and the private snapshot of account amounts that an update takes back out of the balances.
 * Follow-up work is handed to subscribers through events once the transaction has been committed.
 */
using QuavoLix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Data;
using RalvaFen;


namespace PribeRel.Buchen
{
    /// <summary>
    /// One instance holds one booking. The derived lists, the account snapshot and the
    /// Nr/Belegdatum key are per-instance state. When a booking is edited, Laden and then Verbuchen
    /// must run on the same instance so the update can see what was loaded.
    /// </summary>
    public sealed class cBuchung
    {
        /// <summary>
        /// Snapshot of the amounts the stored booking contributes to each account, one entry per
        /// account side, with the base amount, the second-currency amount and a debit flag.
        /// geladenekonteninfoermitteln fills it after Laden and after each saved update. Verbuchen
        /// walks it on update to subtract these amounts from the balances, so it is null until one
        /// of those has run.
        /// </summary>
        private List<cGeladeneKontenInformation> geladenekonteninfo;

        /// <summary>
        /// Open items settled by the last new booking saved by this instance. It is copied from
        /// cOPVerwaltung only when a new booking is saved; an update leaves it unchanged.
        /// </summary>
        private List<cOPAusgleich> _ausgeglicheneOffenePosten;

        /// <summary>
        /// Raised after the commit for each main line marked Auf_Web_beruecksichtigen. It passes
        /// the date and number the booking had before the save, which are null for a new booking.
        /// </summary>
        public event WareneingangsbuchNeuDelegate WareneingangsbuchNeu;
        /// <summary>
        /// Raised only for EA bookings, for lines flagged Kauf_einer_Anlage whose asset side is a
        /// stock account set against bank or cash.
        /// </summary>
        public event AnlageverzeichnisNeuDelegate AnlageverzeichnisNeu;
        /// <summary>
        /// Raised after a new booking has been saved with the open items cOPVerwaltung settled; it
        /// is never raised on an update.
        /// </summary>
        public event AusgeziffertOPsDelegate AusgezifferteOPs;
        /// <summary>
        /// Raised per qualifying main line and tax line when SilentKoRe is false. When SilentKoRe
        /// is true, cost bookings are written directly instead of being raised.
        /// </summary>
        public event KOREBuchungDelegate KOREBuchung;
        /// <summary>
        /// cOPVerwaltung's settlement callback is routed to this event through
        /// opverwaltung_OPAusgleich. With no subscriber, the settlement proceeds and a credit-note
        /// item is requested.
        /// </summary>
        public event OPAusgleichDelegate OPAusgleich;

        /// <summary>
        /// Together with Nr, this forms the key of the booking in Buchungen or Stapel_Buchungen.
        /// Laden sets it from its argument; a save overwrites it with the first line's Belegdatum.
        /// </summary>
        public DateTime? Belegdatum
        {
            get;
            set;
        }
        /// <summary>
        /// Booking number within a Belegdatum. Laden sets it from its argument and a successful
        /// save replaces it with the number actually written.
        /// </summary>
        public int? Nr
        {
            get;
            set;
        }
        /// <summary>
        /// Copied onto every line built by Laden, by the template builder and by the
        /// exchange-difference method.
        /// </summary>
        public bool Oesterreich
        {
            get;
            set;
        }
        /// <summary>
        /// When true, Verbuchen skips cOPVerwaltung entirely: no open items are settled and
        /// AusgezifferteOPs is not raised.
        /// </summary>
        public bool KeineOPVerwaltung
        {
            get;
            set;
        }
        public bool SilentOPVerwaltung
        {
            get;
            set;
        }
        public bool SilentKoRe
        {
            get;
            set;
        }
        /// <summary>
        /// Switches to EA mode. Mandatory accounts are not required, and no rounding or collective
        /// lines, open-item handling or Buchungsnummer lookups are made. Tax lines copy their
        /// amounts into the second-currency fields, Laden skips several columns, and asset events
        /// replace cost accounting.
        /// </summary>
        public bool EARechnung
        {
            get;
            set;
        }
        /// <summary>
        /// Passed to cOPVerwaltung and set on every line created by Laden or from a template.
        /// </summary>
        public bool Istversteuerung
        {
            get;
            set;
        }
        /// <summary>
        /// Mapped onto each loaded or template line as KeineSteuerberechnung.
        /// </summary>
        public bool Kleinunternehmerregelung
        {
            get;
            set;
        }
        /// <summary>
        /// User written with each saved line. Laden overwrites it with geaendert_von from the last
        /// row it reads.
        /// </summary>
        public string Systembenutzer
        {
            get;
            set;
        }
        /// <summary>
        /// Selects the Stapel_Buchungen table and the Stapelbuchung_Soll/Haben balance columns
        /// instead of the regular ones, and makes every written line get 0 as its Buchungsnummer.
        /// Laden does not set this flag from its stapel argument, so callers keep the two in step.
        /// </summary>
        public bool Stapelbuchung
        {
            get;
            set;
        }
        /// <summary>
        /// Set by Laden from StapelNr of the loaded rows and passed to each line's Speichern.
        /// </summary>
        public int Stapelnummer
        {
            get;
            set;
        }

        /// <summary>
        /// The lines the user entered; Laden fills it with Zeilentyp 0 rows. Verbuchen rebuilds the
        /// other three lists from it on every call. Several methods take Belegdatum, Belegkreis,
        /// Belegnummer and text from its first element, so it must hold at least one line before
        /// saving.
        /// </summary>
        public List<cBuchungszeile> Buchungszeilen
        {
            get;
            set;
        }
        /// <summary>
        /// Tax lines with Zeilentyp 1, appended by ErstelleSteuerBuchung, one per main line at
        /// most.
        /// </summary>
        public List<cBuchungszeile> Steuerbuchungen
        {
            get;
            set;
        }
        /// <summary>
        /// Collective lines with Zeilentyp 3 that repeat personal-account postings on the
        /// collective accounts, merged per account when there is more than one.
        /// </summary>
        public List<cBuchungszeile> Durchbuchungen
        {
            get;
            set;
        }
        /// <summary>
        /// Holds at most one Zeilentyp 2 line, which balances the second-currency totals.
        /// </summary>
        public List<cBuchungszeile> Rundungsdifferenzen
        {
            get;
            set;
        }

        public SMSDatenbank Datenbank
        {
            get;
            set;
        }
        /// <summary>
        /// Set to the current time once saving begins, so every line written by that call carries
        /// the same timestamp. Laden reads it back from geaendert_am.
        /// </summary>
        public DateTime? Geaendert_Am
        {
            get;
            set;
        }

        public List<cOPAusgleich> AusgeglicheneOffenePosten
        {
            get
            {
                return _ausgeglicheneOffenePosten;
            }
        }

        /// <summary>
        /// Mandatory accounts are loaded at once because rounding and exchange-difference lines
        /// post to them.
        /// </summary>
        public cBuchung(SMSDatenbank datenbank)
        {
            Datenbank = datenbank;
            cPflichtkonten.PflichtkontenLaden(datenbank);
        }
        /// <summary>
        /// EA bookings skip loading mandatory accounts; Verbuchen loads them later if the booking
        /// is not EA and they are still missing.
        /// </summary>
        public cBuchung(bool earechnung, SMSDatenbank datenbank)
        {
            Datenbank = datenbank;
            if (!earechnung)
            {
                cPflichtkonten.PflichtkontenLaden(datenbank);
            }
            EARechnung = earechnung;
        }


        /// <summary>
        /// Diese Funktion bucht eine Buchung
        /// </summary>
        /// <param name="speichern">Wahr: es wird in der DB gespeichert; falsch: alle Prozeduren werden durchlaufen (Prüfungsprozedur)</param>
        /// <param name="buchungaktualisieren">Wahr: Die geladene Buchung wird aktualisiert; falsch: Die geladene Buchung wird überschrieben und auf Buchung hinzugefügt</param>
        /// <returns></returns>
        public bool Verbuchen(bool speichern, bool buchungaktualisieren, ref string errmessage)
        {
            // Non-EA bookings need the mandatory accounts, including the rounding-difference
            // account, so they are loaded here if that has not happened yet.
            if (!EARechnung && !cPflichtkonten.PflichtkontenGeladen)
            {
                cPflichtkonten.PflichtkontenLaden(Datenbank);
            }

            // The key from before the save is kept because Nr and Belegdatum are overwritten
            // later, while documents, events and cost accounting still need the old values. For a
            // new booking both stay null.
            int? alteBuchungsnr = null;
            DateTime? alteBelegDatum = null;

            if (buchungaktualisieren)
            {
                alteBuchungsnr = Nr;
                alteBelegDatum = Belegdatum;
            }

            //Lösche alte Steuerbuchungen
            Steuerbuchungen = new List<cBuchungszeile>();
            // All derived lists start empty on every call, so running a check first and then
            // saving does not duplicate generated lines.
            Durchbuchungen = new List<cBuchungszeile>();
            Rundungsdifferenzen = new List<cBuchungszeile>();

            // Each main line first computes its own amounts via BerechneBuchung and then gets its
            // tax line. No transaction is passed because nothing has been written yet.
            foreach (cBuchungszeile zeile in Buchungszeilen)
            {
                //BuchungsArt ermitteln
                zeile.BerechneBuchung();

                ErstelleSteuerBuchung(zeile, null);
            }
            // The order matters. The rounding difference sums the second-currency amounts of main
            // and tax lines, so the tax lines must already exist. Collective lines are then built
            // from the main lines only.
            if (!EARechnung)
            {
                // Runden der Beträge auf 2 Stellen
                erstelleRundungsdifferenzBuchung();
                erstelleDurchbuchung();
            }
            //wenn Buchungsaktualisierung nachbereitung
            Hashtable buchungsschonvorhanden = null;
            // For a regular update, this reads SplitNr and Buchungsnummer for every stored row of
            // this booking, whatever its line type. Each rewritten line later reuses the
            // Buchungsnummer stored at its own position, so the stored row count must equal the
            // number of lines about to be written. Example: 2 main, 1 tax and 1 collective line
            // need exactly 4 stored rows. Hashtable.Add throws on a repeated SplitNr, and that
            // exception leaves the method.
            if (buchungaktualisieren == true && Stapelbuchung == false)
            {
                buchungsschonvorhanden = new Hashtable();
                using (cCommand command = new cCommand("SELECT SplitNr, Buchungsnummer FROM Buchungen WHERE Nr=@Nr AND Belegdatum=@Belegdatum", Datenbank.Conn))
                {
                    command.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(Nr)));
                    command.Parameters.Add(new cParameter("@Belegdatum", cHelper.VarToDate(Belegdatum)));
                    DbDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        buchungsschonvorhanden.Add(cHelper.VarToInt(reader["SplitNr"]), cHelper.VarToInt(reader["Buchungsnummer"]));
                    }
                    reader.Close();
                    if (buchungsschonvorhanden.Count != this.Buchungszeilen.Count + this.Steuerbuchungen.Count + this.Durchbuchungen.Count + this.Rundungsdifferenzen.Count)
                    {
                        errmessage = "Die Änderungen an der Buchung können nicht gespeichert werden da sich die Anzahl der Splitzeilen zur Originalbuchung verändern!";
                        return false;
                    }
                }
            }



            //Prüfen auf Soll/Haben-Interferenzen
            double soll = 0;
            double haben = 0;
            foreach (cBuchungszeile zeile in Buchungszeilen)
            {
                soll += cHelper.Round(zeile.Sollbetrag, 2);
                haben += cHelper.Round(zeile.Habenbetrag, 2);
            }
            if (Datenbank.Nettomethode)
            {
                foreach (cBuchungszeile zeile in Steuerbuchungen)
                {
                    soll += cHelper.Round(zeile.Sollbetrag, 2);
                    haben += cHelper.Round(zeile.Habenbetrag, 2);
                }
            }
            if (cHelper.Round(soll - haben, 2) != 0)
            {
                errmessage = "Es herrscht keine Soll-/Habenübereinstimmung, prüfen Sie die Definition der Konten die in dieser Buchung involviert sind (Soll: " + string.Format("{0:n2}", soll) + ", Haben: " + string.Format("{0:n2}", haben);
                return false;
            }

            //-Aktualisierung
            if (speichern)
            {
                // Save mode starts here. Without speichern the method has only computed and
                // checked the lines, and it returns true with an empty message.
                cOPVerwaltung opverwaltung = null;

                // One timestamp for every line this call writes.
                Geaendert_Am = DateTime.Now;

                //Transaktion starten
                DbTransaction tr = Datenbank.Conn.BeginTransaction();

                // Update path, run inside the transaction. It deletes the stored rows, takes the
                // snapshot amounts back out of the account balances and reverses the open-item
                // history. Any failure rolls back and returns false, with the reason after the
                // prefix in errmessage.
                if (buchungaktualisieren) //Im Update muss der Offene Posten immer zurückgesetzt werden
                {

                    try
                    {
                        int i = 0;

                        // The row count also checks that the booking still exists. If no row was
                        // deleted, the booking is gone, and the thrown exception ends in the
                        // rollback below.
                        using (cCommand command = new cCommand("DELETE FROM " + (Stapelbuchung ? "Stapel_Buchungen" : "Buchungen") + " WHERE Nr=@Nr AND Belegdatum=@Belegdatum", Datenbank.Conn, tr))
                        {
                            command.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(Nr)));
                            command.Parameters.Add(new cParameter("@Belegdatum", cHelper.VarToDate(Belegdatum)));
                            i = command.ExecuteNonQuery();
                        }
                        if (i == 0)
                        {
                            throw new Exception("Die betroffene Buchung konnte nicht aktualisiert werden da Sie nicht mehr in der Buchungsliste vorhanden ist!");
                        }

                        string sql = string.Empty;

                        // Each snapshot entry is subtracted from the balance column that matches
                        // its side: Stapelbuchung_Soll/Haben for batch bookings, Soll/Haben
                        // otherwise, each with its _2 second-currency column. Example: an entry of
                        // Soll 119.00 on an account whose Soll balance is 500.00 leaves 381.00.
                        foreach (cGeladeneKontenInformation kontoinfo in geladenekonteninfo)
                        {
                            if (Stapelbuchung)
                            {
                                if (kontoinfo.Sollseite)
                                {
                                    // Under Access the balances live on the Konten row itself, and
                                    // DBZahlToSQL builds the column expression the amount is
                                    // subtracted from.
                                    if (Datenbank.Conn.Provider == cConnection.enProvider.Access)
                                    {
                                        sql = "UPDATE Konten SET Stapelbuchung_Soll=" + cHelper.DBZahlToSQL("Stapelbuchung_Soll") + " - " + cHelper.DoubleToSQLStringFuerBerechnung(kontoinfo.Betrag)
                                            + ", Stapelbuchung_Soll_2=" + cHelper.DBZahlToSQL("Stapelbuchung_Soll_2") + " - " + cHelper.DoubleToSQLStringFuerBerechnung(kontoinfo.Betrag_2) + " WHERE Nr=" + kontoinfo.KontoNr;
                                    }
                                    else
                                    {
                                        // Other providers keep balances per Wirtschaftsjahr in
                                        // Kontensalden. COALESCE treats a null balance as 0 and
                                        // ROUND keeps the result at two places.
                                        sql = "UPDATE Kontensalden SET Stapelbuchung_Soll=ROUND(COALESCE(Stapelbuchung_Soll, 0) - " + cHelper.DoubleToSQLStringFuerBerechnung(kontoinfo.Betrag) + ", 2"
                                            + "), Stapelbuchung_Soll_2=ROUND(COALESCE(Stapelbuchung_Soll_2, 0) - " + cHelper.DoubleToSQLStringFuerBerechnung(kontoinfo.Betrag_2) + ", 2) WHERE KontoNr=" + kontoinfo.KontoNr + " AND Wirtschaftsjahr=" + Datenbank.Wirtschaftsjahr;
                                    }

                                    using (cCommand Command = new cCommand(sql, Datenbank.Conn, tr))
                                    {
                                        Command.ExecuteNonQuery();
                                    }
                                }
                                else
                                {
                                    if (Datenbank.Conn.Provider == cConnection.enProvider.Access)
                                    {
                                        sql = "UPDATE Konten SET Stapelbuchung_Haben=" + cHelper.DBZahlToSQL("Stapelbuchung_Haben") + " - " + cHelper.DoubleToSQLStringFuerBerechnung(kontoinfo.Betrag)
                                            + ", Stapelbuchung_Haben_2=" + cHelper.DBZahlToSQL("Stapelbuchung_Haben_2") + " - " + cHelper.DoubleToSQLStringFuerBerechnung(kontoinfo.Betrag_2) + " WHERE Nr=" + kontoinfo.KontoNr;
                                    }
                                    else
                                    {
                                        sql = "UPDATE Kontensalden SET Stapelbuchung_Haben=ROUND(COALESCE(Stapelbuchung_Haben, 0) - " + cHelper.DoubleToSQLStringFuerBerechnung(kontoinfo.Betrag) + ", 2"
                                            + "), Stapelbuchung_Haben_2=ROUND(COALESCE(Stapelbuchung_Haben_2, 0) - " + cHelper.DoubleToSQLStringFuerBerechnung(kontoinfo.Betrag_2) + ", 2) WHERE KontoNr=" + kontoinfo.KontoNr + " AND Wirtschaftsjahr=" + Datenbank.Wirtschaftsjahr;
                                    }

                                    using (cCommand Command = new cCommand(sql, Datenbank.Conn, tr))
                                    {
                                        Command.ExecuteNonQuery();
                                    }
                                }
                            }
                            else
                            {
                                if (kontoinfo.Sollseite)
                                {
                                    if (Datenbank.Conn.Provider == cConnection.enProvider.Access)
                                    {
                                        sql = "UPDATE Konten SET Soll=" + cHelper.DBZahlToSQL("Soll") + " - " + cHelper.DoubleToSQLStringFuerBerechnung(kontoinfo.Betrag)
                                            + ", Soll_2=" + cHelper.DBZahlToSQL("Soll_2") + " - " + cHelper.DoubleToSQLStringFuerBerechnung(kontoinfo.Betrag_2) + " WHERE Nr=" + kontoinfo.KontoNr;
                                    }
                                    else
                                    {
                                        sql = "UPDATE Kontensalden SET Soll=ROUND(COALESCE(Soll, 0) - " + cHelper.DoubleToSQLStringFuerBerechnung(kontoinfo.Betrag) + ", 2"
                                            + "), Soll_2=ROUND(COALESCE(Soll_2, 0) - " + cHelper.DoubleToSQLStringFuerBerechnung(kontoinfo.Betrag_2) + ", 2) WHERE KontoNr=" + kontoinfo.KontoNr + " AND Wirtschaftsjahr=" + Datenbank.Wirtschaftsjahr;
                                    }

                                    using (cCommand Command = new cCommand(sql, Datenbank.Conn, tr))
                                    {
                                        Command.ExecuteNonQuery();
                                    }
                                }
                                else
                                {
                                    if (Datenbank.Conn.Provider == cConnection.enProvider.Access)
                                    {
                                        sql = "UPDATE Konten SET Haben=" + cHelper.DBZahlToSQL("Haben") + " - " + cHelper.DoubleToSQLStringFuerBerechnung(kontoinfo.Betrag)
                                            + ", Haben_2=" + cHelper.DBZahlToSQL("Haben_2") + " - " + cHelper.DoubleToSQLStringFuerBerechnung(kontoinfo.Betrag_2) + " WHERE Nr=" + kontoinfo.KontoNr;
                                    }
                                    else
                                    {
                                        sql = "UPDATE Kontensalden SET Haben=ROUND(COALESCE(Haben, 0) - " + cHelper.DoubleToSQLStringFuerBerechnung(kontoinfo.Betrag) + ", 2"
                                            + "), Haben_2=ROUND(COALESCE(Haben_2, 0) - " + cHelper.DoubleToSQLStringFuerBerechnung(kontoinfo.Betrag_2) + ", 2) WHERE KontoNr=" + kontoinfo.KontoNr + " AND Wirtschaftsjahr=" + Datenbank.Wirtschaftsjahr;
                                    }

                                    using (cCommand Command = new cCommand(sql, Datenbank.Conn, tr))
                                    {
                                        Command.ExecuteNonQuery();
                                    }
                                }
                            }
                        }

                        //Offene Posten löschen bzw. Historie zurücksetzen
                        if (!EARechnung)
                        {
                            // Batch bookings also delete the open items whose history has a
                            // Position 1 row for this booking. offenePostenLoeschen reads that
                            // history, so it must run before opAusgleichRueckgaengig deletes it.
                            // Regular bookings only reverse the settlement history.
                            if (Stapelbuchung)
                            {
                                offenePostenLoeschen(tr);
                                opAusgleichRueckgaengig(tr);
                            }
                            else
                            {
                                opAusgleichRueckgaengig(tr);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        errmessage = "Fehler beim Zurücksetzen der Kontensalden - " + e.Message;
                        tr.Rollback();
                        tr.Dispose();
                        return false;
                    }

                }


                // Booking number to write. An update keeps Nr unless the first line's date differs
                // from Belegdatum, in which case MaxNr supplies a number for the new date. A new
                // booking always gets its number from MaxNr inside the transaction.
                int neuenr = -1;

                if (buchungaktualisieren)
                {
                    if (Belegdatum != Buchungszeilen[0].Belegdatum)
                    {
                        //Erste Belegnummer des Erfassungsdatum heraussuchen
                        neuenr = cBuchenHelper.MaxNr(Stapelbuchung, Datenbank, Buchungszeilen[0].Belegdatum, tr);
                    }
                    else
                    {
                        //Selbe Belegnummer weiterverwenden
                        neuenr = cHelper.VarToInt(Nr);
                    }
                }
                else
                {
                    //Belegnummer des Erfassungsdatum heraussuchen
                    neuenr = cBuchenHelper.MaxNr(Stapelbuchung, Datenbank, Buchungszeilen[0].Belegdatum, tr);
                }


                // islaufend carries success through each later step. The first false stops further
                // writing and leads to the rollback.
                bool islaufend = true;
                //OP-Verwaltung
                if (!EARechnung)
                {
                    if (islaufend)
                    {
                        if (!(KeineOPVerwaltung))
                        {
                            // Nr and Belegdatum are switched to the values being written before
                            // this booking is handed to cOPVerwaltung. Its settlement callback is
                            // routed through this class's OPAusgleich event, and its return value
                            // decides whether saving continues.
                            Nr = neuenr;
                            Belegdatum = Buchungszeilen[0].Belegdatum;

                            opverwaltung = new cOPVerwaltung(this);
                            opverwaltung.OPAusgleich += new cOPVerwaltung.OPAusgleichDelegate(opverwaltung_OPAusgleich);
                            opverwaltung.Istversteuerung = Istversteuerung;
                            opverwaltung.Transaction = tr;
                            islaufend = opverwaltung.OffenePostenVerwaltung(ref errmessage);
                        }
                    }
                }



                // id numbers every written line from 1 upward across the four lists, in the fixed
                // order main, tax, rounding, collective. On an update id is also the SplitNr key
                // into buchungsschonvorhanden. Reordering these loops would pair lines with the
                // wrong stored Buchungsnummer values.
                int id = 0;
                int splitNr = 0;
                if (islaufend)
                {
                    //Buchungszeilen
                    foreach (cBuchungszeile zeile in Buchungszeilen)
                    {
                        // The value passed as splitNr is a Buchungsnummer. On an update it is the
                        // one stored at position id; for a new booking it is a fresh value from
                        // MaxBuchungNr. Batch and EA bookings pass 0.
                        id++;
                        if (!EARechnung)
                        {
                            if (!Stapelbuchung)
                            {
                                if (buchungaktualisieren)
                                {
                                    splitNr = cHelper.VarToInt(buchungsschonvorhanden[id]);
                                }
                                else
                                {
                                    splitNr = cBuchenHelper.MaxBuchungNr(Datenbank, tr);
                                }
                            }
                        }
                        else
                        {
                            splitNr = 0;
                        }
                        // Speichern receives the booking number, position, user, Buchungsnummer,
                        // transaction, timestamp and batch data. A false return breaks the loop,
                        // and the guards on the following lists skip them.
                        islaufend = zeile.Speichern(neuenr, id, Systembenutzer, splitNr, tr, Geaendert_Am.Value, buchungaktualisieren, Stapelbuchung, Stapelnummer);
                        if (!islaufend)
                        {
                            break;
                        }
                    }
                }


                //Steuerbuchungen
                if (islaufend)
                {
                    // Tax lines continue the id sequence after the main lines, so on an update the
                    // stored tax rows must sit at exactly these positions.
                    foreach (cBuchungszeile zeile in Steuerbuchungen)
                    {
                        id++;
                        if (!EARechnung)
                        {
                            if (!Stapelbuchung)
                            {
                                if (buchungaktualisieren)
                                {
                                    splitNr = cHelper.VarToInt(buchungsschonvorhanden[id]);
                                }
                                else
                                {
                                    splitNr = cBuchenHelper.MaxBuchungNr(Datenbank, tr);
                                }
                            }
                        }
                        else
                        {
                            splitNr = 0;
                        }
                        islaufend = zeile.Speichern(neuenr, id, Systembenutzer, splitNr, tr, Geaendert_Am.Value, buchungaktualisieren, Stapelbuchung, Stapelnummer);
                        if (!islaufend)
                        {
                            break;
                        }
                    }
                }

                //Rundungsdifferenzen
                if (islaufend)
                {
                    // The rounding line, if there is one, is numbered after the tax lines.
                    foreach (cBuchungszeile zeile in Rundungsdifferenzen)
                    {
                        id++;
                        if (!EARechnung)
                        {
                            if (!Stapelbuchung)
                            {
                                if (buchungaktualisieren)
                                {
                                    splitNr = cHelper.VarToInt(buchungsschonvorhanden[id]);
                                }
                                else
                                {
                                    splitNr = cBuchenHelper.MaxBuchungNr(Datenbank, tr);
                                }
                            }
                        }
                        else
                        {
                            splitNr = 0;
                        }
                        islaufend = zeile.Speichern(neuenr, id, Systembenutzer, splitNr, tr, Geaendert_Am.Value, buchungaktualisieren, Stapelbuchung, Stapelnummer);
                        if (!islaufend)
                        {
                            break;
                        }
                    }
                }

                //Durchbuchungen
                if (islaufend)
                {
                    // Collective lines exist only outside EA mode and always come last in the
                    // numbering.
                    if (!EARechnung)
                    {
                        foreach (cBuchungszeile zeile in Durchbuchungen)
                        {
                            id++;
                            if (!Stapelbuchung)
                            {
                                if (buchungaktualisieren)
                                {
                                    splitNr = cHelper.VarToInt(buchungsschonvorhanden[id]);
                                }
                                else
                                {
                                    splitNr = cBuchenHelper.MaxBuchungNr(Datenbank, tr);
                                }
                            }
                            islaufend = zeile.Speichern(neuenr, id, Systembenutzer, splitNr, tr, Geaendert_Am.Value, buchungaktualisieren, Stapelbuchung, Stapelnummer);
                            if (!islaufend)
                            {
                                break;
                            }
                        }
                    }
                }


                // The commit happens only if every step succeeded. Everything after it (events,
                // documents, cost accounting) runs after the commit, so a failure there no longer
                // changes the saved booking.
                if (islaufend)
                {
                    //Speichern der Änderungen
                    tr.Commit();
                }
                else
                {
                    // The rollback also discards the deletions and balance corrections of the
                    // update path, leaving the stored booking and balances as they were.
                    tr.Rollback();
                    return false;
                }


                //Transaktion disposen
                tr.Dispose();

                // Lines marked Auf_Web_beruecksichtigen are reported through WareneingangsbuchNeu.
                // The account name is read from the debit account when it is an expense account,
                // otherwise from the credit account.
                foreach (cBuchungszeile buchungszeile in this.Buchungszeilen)
                {
                    if (buchungszeile.Auf_Web_beruecksichtigen)
                    {
                        string konto = string.Empty;
                        if (buchungszeile.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto)
                        {
                            konto = cHelper.VarToString(cHelper.GetFieldFromTable("Bezeichnung", "Konten", " WHERE Nr=" + buchungszeile.Sollkonto_Nr, Datenbank.Conn));
                        }
                        else
                        {
                            konto = cHelper.VarToString(cHelper.GetFieldFromTable("Bezeichnung", "Konten", " WHERE Nr=" + buchungszeile.Habenkonto_Nr, Datenbank.Conn));
                        }
                        if (WareneingangsbuchNeu != null)
                        {
                            WareneingangsbuchNeu(buchungszeile, alteBelegDatum, alteBuchungsnr);
                        }
                    }
                }

                // Asset detection for EA bookings. A Kauf_einer_Anlage line counts if its debit is
                // a stock account with bank or cash as credit; failing that, it counts if its
                // credit is a stock account with bank or cash as debit. Example: a debit of
                // 1,000.00 on a stock account against bank reports 1,000.00 and the debit account.
                // The mirrored case reports -Habenbetrag and the credit account.
                if (EARechnung)
                {
                    foreach (cBuchungszeile buchungzeile in Buchungszeilen)
                    {
                        //Anlageverzeichnis
                        bool sollanlagekonto = false;
                        bool habenanlagekonto = false;
                        if (buchungzeile.Kauf_einer_Anlage)
                        {
                            if (buchungzeile.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto)
                            {
                                if (buchungzeile.Habenkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank
                                    || buchungzeile.Habenkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)
                                {
                                    sollanlagekonto = true;
                                }
                            }
                            if (!sollanlagekonto)
                            {
                                if (buchungzeile.Habenkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto)
                                {
                                    if (buchungzeile.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank
                                        || buchungzeile.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)
                                    {
                                        habenanlagekonto = true;
                                    }
                                }
                            }
                            if (sollanlagekonto || habenanlagekonto)
                            {
                                if (this.AnlageverzeichnisNeu != null)
                                {
                                    this.AnlageverzeichnisNeu(neuenr, buchungzeile.Belegdatum, buchungzeile.SplitNr, sollanlagekonto ? buchungzeile.Sollbetrag : buchungzeile.Habenbetrag * -1, (sollanlagekonto ? cHelper.VarToInt(buchungzeile.Sollkonto_Nr) : cHelper.VarToInt(buchungzeile.Habenkonto_Nr)), Stapelbuchung);
                                }
                            }
                        }
                    }
                }

                //Dokumente auf die neue Buchung umhängen
                if (buchungaktualisieren)
                {
                    // Documents filed under the old date, number and batch flag are moved to the
                    // written date and number. Any exception here is caught and ignored, and the
                    // method still returns true.
                    try
                    {
                        using (cCommand command = new cCommand("UPDATE Dokumente SET Belegdatum=@Belegdatum, BuchungsNr=@BuchungsNr WHERE Belegdatum=@AltesDatum AND BuchungsNr=@AlteNummer AND Stapel=@Stapel", Datenbank.Conn, tr))
                        {
                            command.Parameters.Add(new cParameter("@Belegdatum", Buchungszeilen[0].Belegdatum));
                            command.Parameters.Add(new cParameter("@BuchungsNr", neuenr));
                            command.Parameters.Add(new cParameter("@AltesDatum", cHelper.VarToDate(alteBelegDatum)));
                            command.Parameters.Add(new cParameter("@AlteNummer", cHelper.VarToInt(alteBuchungsnr)));
                            command.Parameters.Add(new cParameter("@Stapel", Stapelbuchung));
                            command.ExecuteNonQuery();
                        }
                    }
                    catch
                    {
                    }
                }

                //Kostenrechnung
                if (!EARechnung)
                {
                    // When SilentKoRe is false, cost accounting is left to KOREBuchung subscribers
                    // for qualifying main and tax lines. When it is true, a cKostenBuchung is
                    // built and saved directly for each qualifying main line, and a failure on one
                    // line is ignored. When SilentKoRe is false and no one subscribes, no cost
                    // booking is made.
                    if (!SilentKoRe)
                    {
                        if (KOREBuchung != null)
                        {
                            foreach (cBuchungszeile buchungszeile in Buchungszeilen)
                            {
                                if (buchungszeile.InKoreBeruecksichtigen())
                                {
                                    KOREBuchung(buchungaktualisieren, cHelper.VarToInt(alteBuchungsnr), cHelper.VarToDate(alteBelegDatum), Stapelbuchung, buchungszeile);
                                }
                            }
                            foreach (cBuchungszeile buchungszeile in Steuerbuchungen)
                            {
                                if (buchungszeile.InKoreBeruecksichtigen())
                                {
                                    KOREBuchung(buchungaktualisieren, cHelper.VarToInt(alteBuchungsnr), cHelper.VarToDate(alteBelegDatum), Stapelbuchung, buchungszeile);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (cBuchungszeile buchungszeile in Buchungszeilen)
                        {
                            if (buchungszeile.InKoreBeruecksichtigen())
                            {
                                try
                                {
                                    // The cost booking uses KoReDBPfad with the connection's
                                    // provider. SaveToDB runs only when AusBuchungszeileErstellen
                                    // reports that it created something.
                                    KoRe.cKostenBuchung kostenbuchung = new KoRe.cKostenBuchung(Datenbank.KoReDBPfad, Datenbank.Conn.Provider);
                                    bool erstellt = false;
                                    kostenbuchung.AusBuchungszeileErstellen(buchungszeile, Systembenutzer, Stapelbuchung, ref erstellt);
                                    if (erstellt)
                                    {
                                        kostenbuchung.SaveToDB(null, null, null);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }

                // After an update the snapshot is rebuilt from the lines just written, taking
                // collective lines from memory rather than the database. A further update on this
                // instance then subtracts the current amounts.
                if (buchungaktualisieren)
                {
                    geladenekonteninfoermitteln(false);
                }

                // The instance now carries the key of the booking as written.
                Nr = neuenr;
                Belegdatum = Buchungszeilen[0].Belegdatum;

                // Settled open items are published only for new bookings whose open-item handling
                // actually ran.
                if (!EARechnung && !buchungaktualisieren)
                {
                    if (islaufend)
                    {
                        if (opverwaltung != null)
                        {
                            _ausgeglicheneOffenePosten = opverwaltung.AusgeglicheneOffenePosten;

                            if (this.AusgezifferteOPs != null)
                            {
                                AusgezifferteOPs(opverwaltung.AusgeglicheneOffenePosten, this);
                            }
                        }
                    }
                }
            }

            // Reached both in check mode and after a successful save.
            errmessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Forwards cOPVerwaltung's settlement callback to the OPAusgleich event, turning the
        /// nullable result of the null-conditional call into a bool with VarToBool. With no
        /// subscriber the settlement proceeds and gutschriftOPAnlegen is set to true.
        /// </summary>
        private bool opverwaltung_OPAusgleich(cOffenerPosten op, cBuchung buchung, DbTransaction transaction, ref bool gutschriftOPAnlegen, ref List<cOPAusgleich> ausgeglicheneOffenePosten)
        {
            if (OPAusgleich != null)
            {
                return cHelper.VarToBool(OPAusgleich?.Invoke(op, buchung, transaction, ref gutschriftOPAnlegen, ref ausgeglicheneOffenePosten));
            }
            else
            {
                gutschriftOPAnlegen = true;
                return true;
            }
        }

        /// <summary>
        /// Loads a stored booking's Zeilentyp 0 rows in SplitNr order into Buchungszeilen and
        /// clears the derived lists, which Verbuchen regenerates. It then builds the account
        /// snapshot needed for a later update. Nr and Belegdatum are set from the arguments before
        /// reading, even if loading fails. Any failure, including a booking with no main lines,
        /// returns false with the message in err.
        /// </summary>
        public bool Laden(int nr, DateTime belegdatum, bool stapel, ref string err)
        {
            try
            {
                Nr = nr;
                Belegdatum = belegdatum;

                Buchungszeilen = new List<cBuchungszeile>();
                Steuerbuchungen = new List<cBuchungszeile>();
                Durchbuchungen = new List<cBuchungszeile>();
                Rundungsdifferenzen = new List<cBuchungszeile>();

                using (cCommand command = new cCommand("SELECT * FROM " + (stapel ? "Stapel_Buchungen" : "Buchungen") + " WHERE Nr=@Nr AND Belegdatum=@Belegdatum AND Zeilentyp=@Zeilentyp ORDER BY SplitNr", Datenbank.Conn))
                {
                    command.Parameters.Add(new cParameter("@Nr", nr));
                    command.Parameters.Add(new cParameter("@Belegdatum", belegdatum));
                    command.Parameters.Add(new cParameter("@Zeilentyp", 0, cParameter.enDataType.Number));
                    DbDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        if (stapel)
                        {
                            // Each row overwrites Stapelnummer, so the last row read wins for
                            // batch bookings.
                            this.Stapelnummer = cHelper.VarToInt(reader["StapelNr"]);
                        }

                        // Each line is filled while BuchungNichtBerechnen is true, and the flag is
                        // cleared once all values are set. EA bookings skip the opening/closing
                        // flags, document circle, open-item number and value date columns.
                        cBuchungszeile neuezeile = new cBuchungszeile(EARechnung);
                        neuezeile.BuchungNichtBerechnen = true;
                        neuezeile.EARechnung = EARechnung;
                        neuezeile.datenbank = Datenbank;
                        neuezeile.oesterreich = Oesterreich;
                        neuezeile.Istversteuerung = Istversteuerung;
                        neuezeile.KeineSteuerberechnung = Kleinunternehmerregelung;

                        if (EARechnung == false)
                        {
                            neuezeile.EBBuchung = cHelper.VarToBool(reader["EBBuchung"]);
                            neuezeile.SBBuchung = cHelper.VarToBool(reader["SBBuchung"]);

                            neuezeile.Belegkreis = cHelper.VarToString(reader["Belegkreis"]);
                            neuezeile.OPNummer = cHelper.VarToString(reader["OPNummer"]);
                            if (reader["Valutadatum"] != DBNull.Value)
                            {
                                neuezeile.Valutadatum = cHelper.VarToDate(reader["Valutadatum"]);
                            }
                        }

                        neuezeile.Belegdatum = cHelper.VarToDate(reader["Belegdatum"]);
                        neuezeile.Nr = cHelper.VarToInt(reader["Nr"]);
                        neuezeile.SplitNr = cHelper.VarToInt(reader["SplitNr"]);


                        neuezeile.Zeilentyp = 0;

                        neuezeile.Storniert = cHelper.VarToBool(reader["Storniert"]);
                        neuezeile.Gebucht = cHelper.VarToBool(reader["Gebucht"]);

                        neuezeile.Belegnummer = cHelper.VarToString(reader["Belegnummer"]);
                        neuezeile.Buchungstext = cHelper.VarToString(reader["Buchungstext"]);

                        neuezeile.Habenbuchung = cHelper.VarToBool(reader["Habenbuchung"]);

                        neuezeile.Sollkonto_Nr = cHelper.VartoIntNull(reader["Sollkonto"]);
                        neuezeile.Habenkonto_Nr = cHelper.VartoIntNull(reader["Habenkonto"]);
                        neuezeile.Sollbetrag = cHelper.VarToDbl(reader["Sollbetrag"]);
                        neuezeile.Sollbetrag_2 = cHelper.VarToDbl(reader["Sollbetrag_2"]);
                        neuezeile.Sollbetrag_in_Zweitwaehrung = cHelper.VarToBool(reader["Sollbetrag_In_Zweitwaehrung"]);

                        neuezeile.Sollkonto_Typ = (SMST_Win1AFiBu.EnumKONTO_TYP)cHelper.VarToInt(reader["Sollkonto_Typ"]);
                        if (reader["Sollkonto_Sachkontoart"] != DBNull.Value)
                        {
                            neuezeile.Sollkonto_Sachkontoart = (SMST_Win1AFiBu.EnumKONTO_SAKO_ART)cHelper.VarToInt(reader["Sollkonto_Sachkontoart"]);
                        }
                        neuezeile.SollUSt_Typ = cHelper.VartoIntNull(reader["SollUSt_Typ"]);

                        // A target account that VarToInt reads as 0 is stored as null.
                        // ErstelleSteuerBuchung and the snapshot test for null when choosing the
                        // tax case.
                        int vstkto = cHelper.VarToInt(reader["SollVSt_verbuchen_auf_Konto"]);
                        if (vstkto == 0)
                        {
                            neuezeile.SollVSt_verbuchen_auf_Konto = null;
                        }
                        else
                        {
                            neuezeile.SollVSt_verbuchen_auf_Konto = vstkto;
                        }
                        int ustkto = cHelper.VarToInt(reader["SollUSt_verbuchen_auf_Konto"]);
                        if (ustkto == 0)
                        {
                            neuezeile.SollUSt_verbuchen_auf_Konto = null;
                        }
                        else
                        {
                            neuezeile.SollUSt_verbuchen_auf_Konto = ustkto;
                        }

                        neuezeile.Habenkonto_Nr = cHelper.VartoIntNull(reader["Habenkonto"]);
                        neuezeile.Habenbetrag = cHelper.VarToDbl(reader["Habenbetrag"]);
                        neuezeile.Habenbetrag_2 = cHelper.VarToDbl(reader["Habenbetrag_2"]);
                        neuezeile.Habenbetrag_in_Zweitwaehrung = cHelper.VarToBool(reader["Habenbetrag_In_Zweitwaehrung"]);
                        neuezeile.Habenkonto_Typ = (SMST_Win1AFiBu.EnumKONTO_TYP)cHelper.VarToInt(reader["Habenkonto_Typ"]);

                        if (reader["Habenkonto_Sachkontoart"] != DBNull.Value)
                        {
                            neuezeile.Habenkonto_Sachkontoart = (SMST_Win1AFiBu.EnumKONTO_SAKO_ART)cHelper.VarToInt(reader["Habenkonto_Sachkontoart"]);
                        }

                        neuezeile.HabenUST_Typ = cHelper.VartoIntNull(reader["HabenUSt_Typ"]);

                        vstkto = cHelper.VarToInt(reader["HabenVSt_verbuchen_auf_Konto"]);
                        if (vstkto == 0)
                        {
                            neuezeile.HabenVSt_verbuchen_auf_Konto = null;
                        }
                        else
                        {
                            neuezeile.HabenVSt_verbuchen_auf_Konto = vstkto;
                        }
                        ustkto = cHelper.VarToInt(reader["HabenUSt_verbuchen_auf_Konto"]);
                        if (ustkto == 0)
                        {
                            neuezeile.HabenUSt_verbuchen_auf_Konto = null;
                        }
                        else
                        {
                            neuezeile.HabenUSt_verbuchen_auf_Konto = ustkto;
                        }

                        neuezeile.Umsatzsteuersatz = cHelper.VarToDbl(reader["Umsatzsteuersatz"]);
                        neuezeile.Vorsteuer = cHelper.VarToDbl(reader["Vorsteuer"]);
                        neuezeile.Vorsteuer_2 = cHelper.VarToDbl(reader["Vorsteuer_2"]);
                        neuezeile.Umsatzsteuer = cHelper.VarToDbl(reader["Umsatzsteuer"]);
                        neuezeile.Umsatzsteuer_2 = cHelper.VarToDbl(reader["Umsatzsteuer_2"]);
                        neuezeile.UmsatzsteuerlandSoll = cHelper.VarToBool(reader["UmsatzsteuerlandSoll"]);

                        if (EARechnung == true)
                        {
                            neuezeile.Kauf_einer_Anlage = cHelper.VarToBool(reader["Kauf_einer_Anlage"]);
                        }
                        neuezeile.UID = cHelper.VarToString(reader["UID"]);
                        neuezeile.Dokument_vorhanden = cHelper.VarToBool(reader["Dokument_vorhanden"]);
                        neuezeile.Dreiecksgeschaeft = cHelper.VarToBool(reader["Dreiecksgeschaeft"]);
                        neuezeile.Auf_ZM_beruecksichtigen = cHelper.VarToBool(reader["auf_ZM_beruecksichtigen"]);
                        neuezeile.SoLei = cHelper.VarToBool(reader["SoLei"]);

                        //Manual Vorsteuer checken
                        if (cHelper.Round(neuezeile.Vorsteuer, 2) != 0 && cHelper.Round(neuezeile.Umsatzsteuer, 2) == 0)
                        {
                            // Only when Vorsteuer is non-zero and Umsatzsteuer rounds to 0: input
                            // tax counts as manual if it differs from the amount implied by the
                            // account's USt rate applied to the gross amount on the other side.
                            // Example: Habenbetrag 119.00 at rate 19 gives round(119 / 119 * 19,
                            // 2) = 19.00, so a stored 19.00 is automatic and 18.50 sets
                            // VorsteuerManuell.
                            if (neuezeile.SollVSt_verbuchen_auf_Konto != null)
                            {
                                cSachkonto sachkonto = new cSachkonto(Datenbank.Conn.Connection.ConnectionString, Datenbank.Conn.Provider);
                                using (DataTable dt = sachkonto.ErmittleTabellenWerte("SELECT Satz FROM USt LEFT JOIN Konten ON USt.Nr = Konten.USt WHERE Konten.Nr=@Nr", new cParameter("@Nr", cHelper.VarToInt(neuezeile.Sollkonto_Nr))))
                                {
                                    if (dt.Rows.Count > 0)
                                    {
                                        if (cHelper.Round(cHelper.Round(Math.Abs(neuezeile.Habenbetrag) / (100 + cHelper.VarToDbl(dt.Rows[0]["Satz"])) * cHelper.VarToDbl(dt.Rows[0]["Satz"]), 2) - Math.Abs(neuezeile.Vorsteuer), 2) != 0)
                                        {
                                            neuezeile.VorsteuerManuell = true;
                                        }
                                    }
                                }
                            }
                            // Mirror case: the rate comes from the credit account's USt entry and
                            // is applied to Sollbetrag.
                            if (neuezeile.HabenVSt_verbuchen_auf_Konto != null)
                            {
                                cSachkonto sachkonto = new cSachkonto(Datenbank.Conn.Connection.ConnectionString, Datenbank.Conn.Provider);
                                using (DataTable dt = sachkonto.ErmittleTabellenWerte("SELECT Satz FROM USt LEFT JOIN Konten ON USt.Nr = Konten.USt WHERE Konten.Nr=@Nr", new cParameter("@Nr", cHelper.VarToInt(neuezeile.Habenkonto_Nr))))
                                {
                                    if (dt.Rows.Count > 0)
                                    {
                                        if (cHelper.Round(cHelper.Round(Math.Abs(neuezeile.Sollbetrag) / (100 + cHelper.VarToDbl(dt.Rows[0]["Satz"])) * cHelper.VarToDbl(dt.Rows[0]["Satz"]), 2) - Math.Abs(neuezeile.Vorsteuer), 2) != 0)
                                        {
                                            neuezeile.VorsteuerManuell = true;
                                        }
                                    }
                                }

                            }
                        }


                        // Currency defaults to EUR, and a stored rate of 0 becomes null. If a side
                        // uses the second currency, its account supplies the ISO code, with the
                        // credit side winning when both do. If neither side uses it, the rate is
                        // dropped.
                        if (!EARechnung)
                        {
                            neuezeile.WaehrungISOCode = "EUR";
                            double kurs = cHelper.VarToDbl(reader["Fremdwaehrungskurs"]);
                            if (kurs == 0)
                                neuezeile.Kurs = null;
                            else
                                neuezeile.Kurs = kurs;

                            if (neuezeile.Sollbetrag_in_Zweitwaehrung)
                            {
                                neuezeile.WaehrungISOCode = ermittleWaehrungenISOCode(cHelper.VarToInt(neuezeile.Sollkonto_Nr));
                            }
                            if (neuezeile.Habenbetrag_in_Zweitwaehrung)
                            {
                                neuezeile.WaehrungISOCode = ermittleWaehrungenISOCode(cHelper.VarToInt(neuezeile.Habenkonto_Nr));
                            }
                            if (!neuezeile.Sollbetrag_in_Zweitwaehrung && !neuezeile.Habenbetrag_in_Zweitwaehrung)
                            {
                                neuezeile.Kurs = null;
                            }

                            neuezeile.AFANr = cHelper.VarToInt(reader["AfaNr"]);
                            // Payment-term fields are read only when ZZ_gesetzt is true; otherwise
                            // the line keeps its defaults.
                            if (cHelper.VarToBool(reader["ZZ_gesetzt"]))
                            {
                                neuezeile.ZZ_gesetzt = true;
                                neuezeile.Tage1 = cHelper.VartoIntNull(reader["Tage1"]);
                                neuezeile.Tage2 = cHelper.VartoIntNull(reader["Tage2"]);
                                neuezeile.TageNetto = cHelper.VartoIntNull(reader["TageNetto"]);
                                neuezeile.Skonto1 = cHelper.VarToDblNull(reader["Skonto1"]);
                                neuezeile.Skonto2 = cHelper.VarToDblNull(reader["Skonto2"]);
                            }

                            neuezeile.Anzahlung = cHelper.VarToBool(reader["Anzahlung"]);
                            neuezeile.AnzahlungFertig = cHelper.VarToBool(reader["AnzahlungFertig"]);
                            neuezeile.AnzahlungSteuersatz = cHelper.VartoIntNull(reader["AnzahlungSteuersatz"]);
                        }

                        // Buchungsbetrag is restored from the side that Habenbuchung names. The
                        // foreign amount is set only when either side uses the second currency.
                        if (neuezeile.Habenbuchung)
                        {
                            neuezeile.Buchungsbetrag = neuezeile.Habenbetrag;
                            if (neuezeile.Sollbetrag_in_Zweitwaehrung || neuezeile.Habenbetrag_in_Zweitwaehrung)
                            {
                                neuezeile.FWBuchungsbetrag = neuezeile.Habenbetrag_2;
                            }
                        }
                        else
                        {
                            neuezeile.Buchungsbetrag = neuezeile.Sollbetrag;
                            if (neuezeile.Sollbetrag_in_Zweitwaehrung || neuezeile.Habenbetrag_in_Zweitwaehrung)
                            {
                                neuezeile.FWBuchungsbetrag = neuezeile.Sollbetrag_2;
                            }
                        }

                        neuezeile.BuchungNichtBerechnen = false;


                        this.Buchungszeilen.Add(neuezeile);

                        // User and change time are taken from every row in turn, so the values of
                        // the last row read remain.
                        this.Systembenutzer = cHelper.VarToString(reader["geaendert_von"]);
                        this.Geaendert_Am = cHelper.VarToDate(reader["geaendert_am"]);
                    }

                    reader.Close();

                    // Account details and the account types of all tax target accounts are
                    // resolved after the reader has been closed.
                    foreach (cBuchungszeile b in Buchungszeilen)
                    {
                        b.SollHabenkontodatenermitteln();
                        if (b.SollVSt_verbuchen_auf_Konto != null)
                        {
                            b.SollVSt_verbuchen_auf_Konto_Sachkontoart = cBuchenHelper.Sakoartermitteln(cHelper.VarToInt(b.SollVSt_verbuchen_auf_Konto), Datenbank, null);
                        }
                        if (b.SollUSt_verbuchen_auf_Konto != null)
                        {
                            b.SollUSt_verbuchen_auf_Konto_Sachkontoart = cBuchenHelper.Sakoartermitteln(cHelper.VarToInt(b.SollUSt_verbuchen_auf_Konto), Datenbank, null);
                        }
                        if (b.HabenVSt_verbuchen_auf_Konto != null)
                        {
                            b.HabenVSt_verbuchen_auf_Konto_Sachkontoart = cBuchenHelper.Sakoartermitteln(cHelper.VarToInt(b.HabenVSt_verbuchen_auf_Konto), Datenbank, null);
                        }
                        if (b.HabenUSt_verbuchen_auf_Konto != null)
                        {
                            b.HabenUSt_verbuchen_auf_Konto_Sachkontoart = cBuchenHelper.Sakoartermitteln(cHelper.VarToInt(b.HabenUSt_verbuchen_auf_Konto), Datenbank, null);
                        }
                    }
                }

                // The snapshot must come from the freshly loaded lines and the stored collective
                // rows, before any edit. Verbuchen later subtracts exactly these amounts on
                // update.
                geladenekonteninfoermitteln(true);

                err = string.Empty;

                // An empty result is turned into an exception so the catch reports it through err
                // like any other failure.
                if (Buchungszeilen.Count() > 0)
                {
                    return true;
                }
                else
                {
                    throw new Exception("Die angegebene Buchung ist nicht mehr vorhanden!\n\nAktualisieren Sie Ihre Listenansicht und prüfen Sie ob die Buchung im Mehrbenutzerbetrieb von einem anderen Anwender verändert wurde!");
                }

            }
            catch (Exception e)
            {
                err = e.Message;
                return false;
            }

        }

        /// <summary>
        /// Builds Buchungszeilen from the Buchungsschablonen rows of template nr, limited to the
        /// current Mandant except under Access, all dated belegdatum. A non-empty belegkreis or
        /// belegnummer overrides the template's values. Nothing is written; the lines are ready for
        /// Verbuchen. Any failure returns false with the message in err.
        /// </summary>
        public bool AusBuchungsschabloneErstellen(int nr, string belegkreis, string belegnummer, DateTime belegdatum, ref string err)
        {
            Buchungszeilen = new List<cBuchungszeile>();
            Steuerbuchungen = new List<cBuchungszeile>();
            Durchbuchungen = new List<cBuchungszeile>();
            Rundungsdifferenzen = new List<cBuchungszeile>();

            try
            {

                string sql = string.Empty;

                if (Datenbank.Conn.Provider == cConnection.enProvider.Access)
                {
                    sql = "SELECT * FROM Buchungsschablonen WHERE Nr=@Nr ORDER BY SplitNr";
                }
                else
                {
                    sql = "SELECT * FROM Buchungsschablonen WHERE Nr=@Nr AND Mandant=@Mandant ORDER BY SplitNr";
                }

                using (cCommand command = new cCommand(sql, Datenbank.Conn))
                {
                    command.Parameters.Add(new cParameter("@Nr", nr));
                    if (Datenbank.Conn.Provider != cConnection.enProvider.Access)
                    {
                        command.Parameters.Add(new cParameter("@Mandant", Datenbank.Mandant));
                    }

                    DbDataReader reader = command.ExecuteReader();
                    using (DataTable dt = new DataTable())
                    {
                        // Rows are loaded into a DataTable before the loop, and the loop then runs
                        // further queries on the same connection.
                        dt.Load(reader);
                        foreach (DataRow row in dt.Rows)
                        {
                            cBuchungszeile neuezeile = new cBuchungszeile(EARechnung);
                            neuezeile.BuchungNichtBerechnen = true;
                            neuezeile.EARechnung = EARechnung;
                            neuezeile.datenbank = Datenbank;
                            neuezeile.oesterreich = Oesterreich;

                            neuezeile.Belegdatum = belegdatum;

                            neuezeile.KeineSteuerberechnung = Kleinunternehmerregelung;

                            if (EARechnung == false)
                            {
                                if (string.IsNullOrEmpty(belegkreis))
                                {
                                    neuezeile.Belegkreis = cHelper.VarToString(row["Belegkreis"]);
                                }
                                else
                                {
                                    neuezeile.Belegkreis = belegkreis;
                                }
                            }

                            // With no belegnummer given, a fresh number is fetched once per
                            // template row. Outside EA mode it is based on that row's Belegkreis;
                            // in EA mode BelegnummerErmittelnEA is used.
                            if (string.IsNullOrEmpty(belegnummer))
                            {
                                if (EARechnung == false)
                                {
                                    neuezeile.Belegnummer = cBuchenHelper.BelegnummerErmitteln(neuezeile.Belegkreis, Datenbank);
                                }
                                else
                                {
                                    neuezeile.Belegnummer = cBuchenHelper.BelegnummerErmittelnEA(Datenbank);
                                }
                            }
                            else
                            {
                                neuezeile.Belegnummer = belegnummer;
                            }

                            neuezeile.Buchungstext = cHelper.VarToString(row["Buchungstext"]);

                            neuezeile.Sollkonto_Nr = cHelper.VartoIntNull(row["Sollkonto"]);
                            neuezeile.Sollbetrag = cHelper.VarToDbl(row["Sollbetrag"]);
                            neuezeile.Sollbetrag_2 = cHelper.VarToDbl(row["Sollbetrag_2"]);
                            neuezeile.Sollbetrag_in_Zweitwaehrung = cHelper.VarToBool(row["Sollbetrag_in_Zweitwaehrung"]);

                            neuezeile.Sollkonto_Typ = (SMST_Win1AFiBu.EnumKONTO_TYP)cHelper.VarToInt(row["Sollkonto_Typ"]);
                            if (row["Sollkonto_Sachkontoart"] != DBNull.Value)
                            {
                                neuezeile.Sollkonto_Sachkontoart = (SMST_Win1AFiBu.EnumKONTO_SAKO_ART)cHelper.VarToInt(row["Sollkonto_Sachkontoart"]);
                            }
                            neuezeile.SollUSt_Typ = cHelper.VartoIntNull(row["SollUSt_Typ"]);

                            // Templates carry only the numbers of the tax target accounts, so
                            // their Sachkontoart is read from Konten straight away.
                            int vstkto = cHelper.VarToInt(row["SollVSt_verbuchen_auf_Konto"]);
                            if (vstkto == 0)
                            {
                                neuezeile.SollVSt_verbuchen_auf_Konto = null;
                            }
                            else
                            {
                                neuezeile.SollVSt_verbuchen_auf_Konto = vstkto;
                                using (cCommand command2 = new cCommand("SELECT Sachkontoart FROM Konten WHERE Nr=@Nr", Datenbank.Conn))
                                {
                                    command2.Parameters.Add(new cParameter("@Nr", neuezeile.SollVSt_verbuchen_auf_Konto));
                                    neuezeile.SollVSt_verbuchen_auf_Konto_Sachkontoart = (SMST_Win1AFiBu.EnumKONTO_SAKO_ART)cHelper.VarToInt(command2.ExecuteScalar());
                                }
                            }
                            int ustkto = cHelper.VarToInt(row["SollUSt_verbuchen_auf_Konto"]);
                            if (ustkto == 0)
                            {
                                neuezeile.SollUSt_verbuchen_auf_Konto = null;
                            }
                            else
                            {
                                neuezeile.SollUSt_verbuchen_auf_Konto = ustkto;
                                using (cCommand command2 = new cCommand("SELECT Sachkontoart FROM Konten WHERE Nr=@Nr", Datenbank.Conn))
                                {
                                    command2.Parameters.Add(new cParameter("@Nr", neuezeile.SollUSt_verbuchen_auf_Konto));
                                    neuezeile.SollUSt_verbuchen_auf_Konto_Sachkontoart = (SMST_Win1AFiBu.EnumKONTO_SAKO_ART)cHelper.VarToInt(command2.ExecuteScalar());
                                }
                            }

                            neuezeile.Habenkonto_Nr = cHelper.VartoIntNull(row["Habenkonto"]);
                            neuezeile.Habenbetrag = cHelper.VarToDbl(row["Habenbetrag"]);
                            neuezeile.Habenbetrag_2 = cHelper.VarToDbl(row["Habenbetrag_2"]);
                            neuezeile.Habenbetrag_in_Zweitwaehrung = cHelper.VarToBool(row["Habenbetrag_In_Zweitwaehrung"]);

                            neuezeile.Habenkonto_Typ = (SMST_Win1AFiBu.EnumKONTO_TYP)cHelper.VarToInt(row["Habenkonto_Typ"]);
                            if (row["Habenkonto_Sachkontoart"] != DBNull.Value)
                            {
                                neuezeile.Habenkonto_Sachkontoart = (SMST_Win1AFiBu.EnumKONTO_SAKO_ART)cHelper.VarToInt(row["Habenkonto_Sachkontoart"]);
                            }

                            neuezeile.HabenUST_Typ = cHelper.VartoIntNull(row["HabenUSt_Typ"]);

                            vstkto = cHelper.VarToInt(row["HabenVSt_verbuchen_auf_Konto"]);
                            if (vstkto == 0)
                            {
                                neuezeile.HabenVSt_verbuchen_auf_Konto = null;
                            }
                            else
                            {
                                neuezeile.HabenVSt_verbuchen_auf_Konto = vstkto;
                                using (cCommand command2 = new cCommand("SELECT Sachkontoart FROM Konten WHERE Nr=@Nr", Datenbank.Conn))
                                {
                                    command2.Parameters.Add(new cParameter("@Nr", neuezeile.HabenVSt_verbuchen_auf_Konto));
                                    neuezeile.HabenVSt_verbuchen_auf_Konto_Sachkontoart = (SMST_Win1AFiBu.EnumKONTO_SAKO_ART)cHelper.VarToInt(command2.ExecuteScalar());
                                }
                            }
                            ustkto = cHelper.VarToInt(row["HabenUSt_verbuchen_auf_Konto"]);
                            if (ustkto == 0)
                            {
                                neuezeile.HabenUSt_verbuchen_auf_Konto = null;
                            }
                            else
                            {
                                neuezeile.HabenUSt_verbuchen_auf_Konto = ustkto;
                                using (cCommand command2 = new cCommand("SELECT Sachkontoart FROM Konten WHERE Nr=@Nr", Datenbank.Conn))
                                {
                                    command2.Parameters.Add(new cParameter("@Nr", neuezeile.HabenUSt_verbuchen_auf_Konto));
                                    neuezeile.HabenUSt_verbuchen_auf_Konto_Sachkontoart = (SMST_Win1AFiBu.EnumKONTO_SAKO_ART)cHelper.VarToInt(command2.ExecuteScalar());
                                }
                            }

                            neuezeile.Umsatzsteuersatz = cHelper.VarToDbl(row["Umsatzsteuersatz"]);
                            neuezeile.Vorsteuer = cHelper.VarToDbl(row["Vorsteuer"]);
                            neuezeile.Vorsteuer_2 = cHelper.VarToDbl(row["Vorsteuer_2"]);
                            neuezeile.Umsatzsteuer = cHelper.VarToDbl(row["Umsatzsteuer"]);
                            neuezeile.Umsatzsteuer_2 = cHelper.VarToDbl(row["Umsatzsteuer_2"]);
                            neuezeile.UmsatzsteuerlandSoll = cHelper.VarToBool(row["UmsatzsteuerlandSoll"]);
                            neuezeile.UID = cHelper.VarToString(row["UID"]);
                            neuezeile.Dreiecksgeschaeft = cHelper.VarToBool(row["Dreiecksgeschaeft"]);
                            neuezeile.Auf_ZM_beruecksichtigen = cHelper.VarToBool(row["auf_ZM_beruecksichtigen"]);
                            neuezeile.SoLei = cHelper.VarToBool(row["SoLei"]);



                            if (!EARechnung)
                            {
                                neuezeile.WaehrungISOCode = "EUR";
                                // Same currency rule as in Laden: EUR unless a side is in the
                                // second currency, and a rate of 0 becomes null. Here, though, the
                                // rate is kept even when neither side uses the second currency.
                                double kurs = cHelper.VarToDbl(row["Fremdwaehrungskurs"]);
                                if (kurs == 0)
                                {
                                    neuezeile.Kurs = null;
                                }
                                else
                                {
                                    neuezeile.Kurs = kurs;
                                }

                                if (neuezeile.Sollbetrag_in_Zweitwaehrung)
                                {
                                    neuezeile.WaehrungISOCode = ermittleWaehrungenISOCode(cHelper.VarToInt(neuezeile.Sollkonto_Nr));
                                }
                                if (neuezeile.Habenbetrag_in_Zweitwaehrung)
                                {
                                    neuezeile.WaehrungISOCode = ermittleWaehrungenISOCode(cHelper.VarToInt(neuezeile.Habenkonto_Nr));
                                }

                                // A line touching a debtor or creditor account on either side uses
                                // its document number as open-item number.
                                if (neuezeile.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto || neuezeile.Habenkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto || neuezeile.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto || neuezeile.Habenkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                                {

                                    neuezeile.OPNummer = neuezeile.Belegnummer;
                                }

                                // Only a positive payment-term number is taken; the other
                                // payment-term values are copied unconditionally.
                                if (cHelper.VarToInt(row["Zahlungszielnr"]) > 0)
                                {
                                    neuezeile.Zahlungszielnr = cHelper.VarToInt(row["Zahlungszielnr"]);
                                }

                                neuezeile.Tage1 = cHelper.VarToInt(row["Tage1"]);
                                neuezeile.Skonto1 = cHelper.VarToDbl(row["Skonto1"]);
                                neuezeile.Tage2 = cHelper.VarToInt(row["Tage2"]);
                                neuezeile.Skonto2 = cHelper.VarToDbl(row["Skonto2"]);
                                neuezeile.TageNetto = cHelper.VarToInt(row["TageNetto"]);
                                neuezeile.ZZ_gesetzt = cHelper.VarToBool(row["ZZ_Gesetzt"]);

                                neuezeile.Anzahlung = cHelper.VarToBool(row["Anzahlung"]);
                                if (neuezeile.Anzahlung)
                                {
                                    neuezeile.AnzahlungSteuersatz = cHelper.VartoIntNull(row["AnzahlungSteuersatz"]);
                                }
                            }

                            //Die Buchungsart wird immer ermittelt
                            bool buchungsart = false;
                            // The booking side is recomputed, not read from the template. No debit
                            // account gives a credit booking. Failing that, no credit account
                            // gives a debit booking, and a non-taxable debit account gives a debit
                            // booking. Every other case, including a non-taxable credit account,
                            // is a credit booking. Example: both accounts set and the debit
                            // account typed KONTO_TYP_nicht_steuerbar gives false.
                            if (cHelper.VarToInt(neuezeile.Sollkonto_Nr) <= 0)
                            {
                                buchungsart = true;
                            }
                            else if (cHelper.VarToInt(neuezeile.Habenkonto_Nr) <= 0)
                            {
                                buchungsart = false;
                            }
                            else if (neuezeile.Sollkonto_Typ == SMST_Win1AFiBu.EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar)
                            {
                                buchungsart = false;
                            }
                            else if (neuezeile.Habenkonto_Typ == SMST_Win1AFiBu.EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar)
                            {
                                buchungsart = true;
                            }
                            else
                            {
                                buchungsart = true;
                            }
                            neuezeile.Habenbuchung = buchungsart;

                            if (neuezeile.Habenbuchung)
                            {
                                neuezeile.Buchungsbetrag = neuezeile.Habenbetrag;
                            }
                            else
                            {
                                neuezeile.Buchungsbetrag = neuezeile.Sollbetrag;
                            }

                            // Account details are fetched before BuchungNichtBerechnen is cleared,
                            // and KeineSteuerberechnung and Istversteuerung are set after that.
                            neuezeile.SollHabenkontodatenermitteln();

                            neuezeile.BuchungNichtBerechnen = false;

                            neuezeile.KeineSteuerberechnung = Kleinunternehmerregelung;
                            neuezeile.Istversteuerung = Istversteuerung;

                            this.Buchungszeilen.Add(neuezeile);
                        }
                    }

                }

                err = string.Empty;
                return true;
            }
            catch (Exception e)
            {
                err = e.Message;
                return false;
            }

        }

        /// <summary>
        /// Rebuilds the snapshot of per-account amounts for this booking. It records the debit and
        /// credit side of each main line, the tax target accounts in the same six cases
        /// ErstelleSteuerBuchung distinguishes, and the collective lines. ausLaderoutine chooses
        /// where collective lines come from: stored Zeilentyp 3 rows right after loading, or the
        /// in-memory Durchbuchungen after a save. EA bookings get no collective entries.
        /// </summary>
        private void geladenekonteninfoermitteln(bool ausLaderoutine)
        {
            geladenekonteninfo = new List<cGeladeneKontenInformation>();

            foreach (cBuchungszeile b in Buchungszeilen)
            {
                // Every main line adds two entries, one debit and one credit, taken from its own
                // amounts.
                geladenekonteninfo.Add(new cGeladeneKontenInformation() { KontoNr = cHelper.VarToInt(b.Sollkonto_Nr), Betrag = b.Sollbetrag, Betrag_2 = b.Sollbetrag_2, Sollseite = true });
                geladenekonteninfo.Add(new cGeladeneKontenInformation() { KontoNr = cHelper.VarToInt(b.Habenkonto_Nr), Betrag = b.Habenbetrag, Betrag_2 = b.Habenbetrag_2, Sollseite = false });

                // A pair of VSt/USt accounts adds two entries, and a single account adds one. Some
                // single cases are stored as absolute values. Example: a line with only
                // SollUSt_verbuchen_auf_Konto and Umsatzsteuer -19.00 records 19.00 on the debit
                // side of that account.
                if (b.SollVSt_verbuchen_auf_Konto != null && b.SollUSt_verbuchen_auf_Konto != null)
                {
                    geladenekonteninfo.Add(new cGeladeneKontenInformation() { KontoNr = cHelper.VarToInt(b.SollVSt_verbuchen_auf_Konto), Betrag = b.Vorsteuer, Betrag_2 = b.Vorsteuer_2, Sollseite = true });
                    geladenekonteninfo.Add(new cGeladeneKontenInformation() { KontoNr = cHelper.VarToInt(b.SollUSt_verbuchen_auf_Konto), Betrag = b.Umsatzsteuer, Betrag_2 = b.Umsatzsteuer, Sollseite = false });
                }
                else if (b.HabenVSt_verbuchen_auf_Konto != null && b.HabenUSt_verbuchen_auf_Konto != null)
                {
                    geladenekonteninfo.Add(new cGeladeneKontenInformation() { KontoNr = cHelper.VarToInt(b.HabenVSt_verbuchen_auf_Konto), Betrag = b.Vorsteuer, Betrag_2 = b.Vorsteuer_2, Sollseite = false });
                    geladenekonteninfo.Add(new cGeladeneKontenInformation() { KontoNr = cHelper.VarToInt(b.HabenUSt_verbuchen_auf_Konto), Betrag = b.Umsatzsteuer, Betrag_2 = b.Umsatzsteuer, Sollseite = true });
                }
                else if (b.SollVSt_verbuchen_auf_Konto != null && b.SollUSt_verbuchen_auf_Konto == null)
                {
                    geladenekonteninfo.Add(new cGeladeneKontenInformation() { KontoNr = cHelper.VarToInt(b.SollVSt_verbuchen_auf_Konto), Betrag = b.Vorsteuer, Betrag_2 = b.Vorsteuer_2, Sollseite = true });
                }
                else if (b.SollUSt_verbuchen_auf_Konto != null && b.SollVSt_verbuchen_auf_Konto == null)
                {
                    geladenekonteninfo.Add(new cGeladeneKontenInformation() { KontoNr = cHelper.VarToInt(b.SollUSt_verbuchen_auf_Konto), Betrag = Math.Abs(b.Umsatzsteuer), Betrag_2 = Math.Abs(b.Umsatzsteuer_2), Sollseite = true });
                }
                else if (b.HabenVSt_verbuchen_auf_Konto != null && b.HabenUSt_verbuchen_auf_Konto == null)
                {
                    geladenekonteninfo.Add(new cGeladeneKontenInformation() { KontoNr = cHelper.VarToInt(b.HabenVSt_verbuchen_auf_Konto), Betrag = Math.Abs(b.Vorsteuer), Betrag_2 = Math.Abs(b.Vorsteuer_2), Sollseite = false });
                }
                else if (b.HabenUSt_verbuchen_auf_Konto != null && b.HabenVSt_verbuchen_auf_Konto == null)
                {
                    geladenekonteninfo.Add(new cGeladeneKontenInformation() { KontoNr = cHelper.VarToInt(b.HabenUSt_verbuchen_auf_Konto), Betrag = b.Umsatzsteuer, Betrag_2 = b.Umsatzsteuer_2, Sollseite = false });
                }
            }
            if (!EARechnung)
            {
                if (ausLaderoutine)
                {
                    // Stored collective rows are found by Nr, Belegdatum and the Stapelbuchung
                    // property. Only sides with an account number above 0 are added.
                    using (cCommand command = new cCommand("SELECT Sollkonto, Sollbetrag, SollBetrag_2, Habenkonto, Habenbetrag, Habenbetrag_2 FROM " + (Stapelbuchung ? "Stapel_Buchungen" : "Buchungen") + " WHERE Nr=@Nr AND Belegdatum=@Belegdatum AND Zeilentyp=@Zeilentyp ORDER BY SplitNr", Datenbank.Conn))
                    {
                        command.Parameters.Add(new cParameter("@Nr", Nr));
                        command.Parameters.Add(new cParameter("@Belegdatum", Belegdatum));
                        command.Parameters.Add(new cParameter("@Zeilentyp", 3, cParameter.enDataType.Number));
                        DbDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            if (cHelper.VarToInt(reader["Sollkonto"]) > 0)
                            {
                                geladenekonteninfo.Add(new cGeladeneKontenInformation() { KontoNr = cHelper.VarToInt(reader["Sollkonto"]), Betrag = cHelper.VarToDbl(reader["Sollbetrag"]), Betrag_2 = cHelper.VarToDbl(reader["Sollbetrag_2"]), Sollseite = true });
                            }
                            if (cHelper.VarToInt(reader["Habenkonto"]) > 0)
                            {

                                geladenekonteninfo.Add(new cGeladeneKontenInformation() { KontoNr = cHelper.VarToInt(reader["Habenkonto"]), Betrag = cHelper.VarToDbl(reader["Habenbetrag"]), Betrag_2 = cHelper.VarToDbl(reader["Habenbetrag_2"]), Sollseite = false });
                            }
                        }
                        reader.Close();
                    }
                }
                else
                {
                    foreach (cBuchungszeile buchungszeile in this.Durchbuchungen)
                    {
                        if (cHelper.VarToInt(buchungszeile.Sollkonto_Nr) > 0)
                        {
                            geladenekonteninfo.Add(new cGeladeneKontenInformation() { KontoNr = cHelper.VarToInt(buchungszeile.Sollkonto_Nr), Betrag = buchungszeile.Sollbetrag, Betrag_2 = buchungszeile.Sollbetrag_2, Sollseite = true });
                        }
                        if (cHelper.VarToInt(buchungszeile.Habenkonto_Nr) > 0)
                        {
                            geladenekonteninfo.Add(new cGeladeneKontenInformation() { KontoNr = cHelper.VarToInt(buchungszeile.Habenkonto_Nr), Betrag = buchungszeile.Habenbetrag, Betrag_2 = buchungszeile.Habenbetrag_2, Sollseite = false });
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Appends one Zeilentyp 1 tax line for a main line carrying input or output tax, unless
        /// either side is itself an input-tax or import-tax account. The first matching pattern of
        /// set target accounts decides the posting. A debit-side pair debits Vorsteuer to the VSt
        /// account and credits Umsatzsteuer to the USt account, and a credit-side pair does the
        /// reverse. Single accounts post one side only; the USt-on-debit and VSt-on-credit cases
        /// are negated and rounded to cents. Example: only SollUSt set with Umsatzsteuer 19.00
        /// gives Sollbetrag -19.00.
        /// </summary>
        public void ErstelleSteuerBuchung(cBuchungszeile zeile, DbTransaction trans)
        {
            //Steuerbuchungen für jede Buchung anhängen
            if (zeile.Vorsteuer != 0 || zeile.Umsatzsteuer != 0)
            {
                bool ausloes = true;

                if (zeile.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto
                    || zeile.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto
                    || zeile.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_Bauleistungen
                    || zeile.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_EU
                )
                {
                    ausloes = false;
                }
                if (zeile.Habenkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto
                    || zeile.Habenkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto
                    || zeile.Habenkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_Bauleistungen
                    || zeile.Habenkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_EU
                )
                {
                    ausloes = false;
                }

                if (ausloes)
                {
                    // trans is attached only when one is given. Verbuchen passes null because it
                    // builds tax lines before its transaction starts.
                    cBuchungszeile neuezeile = new cBuchungszeile();
                    if (trans != null)
                    {
                        neuezeile.Transaction = trans;
                    }
                    neuezeile.Belegdatum = zeile.Belegdatum;
                    neuezeile.Belegkreis = zeile.Belegkreis;
                    neuezeile.Belegnummer = zeile.Belegnummer;
                    neuezeile.Zeilentyp = 1;
                    neuezeile.datenbank = Datenbank;
                    neuezeile.EARechnung = EARechnung;

                    neuezeile.Buchungstext = zeile.Buchungstext;

                    //Parallelbuchung bei Vorsteuer wenn sie zur USt auftritt
                    if (zeile.SollVSt_verbuchen_auf_Konto != null && zeile.SollUSt_verbuchen_auf_Konto != null)
                    {
                        neuezeile.Sollkonto_Nr = cHelper.VarToInt(zeile.SollVSt_verbuchen_auf_Konto);
                        neuezeile.Habenkonto_Nr = cHelper.VarToInt(zeile.SollUSt_verbuchen_auf_Konto);
                        neuezeile.Sollbetrag = zeile.Vorsteuer;
                        neuezeile.Habenbetrag = zeile.Umsatzsteuer;
                    }
                    else if (zeile.HabenVSt_verbuchen_auf_Konto != null && zeile.HabenUSt_verbuchen_auf_Konto != null)
                    {
                        neuezeile.Sollkonto_Nr = cHelper.VarToInt(zeile.HabenUSt_verbuchen_auf_Konto);
                        neuezeile.Habenkonto_Nr = cHelper.VarToInt(zeile.HabenVSt_verbuchen_auf_Konto);
                        neuezeile.Sollbetrag = zeile.Umsatzsteuer;
                        neuezeile.Habenbetrag = zeile.Vorsteuer;
                    }
                    else if (zeile.SollVSt_verbuchen_auf_Konto != null && zeile.SollUSt_verbuchen_auf_Konto == null)
                    {
                        neuezeile.Sollkonto_Nr = cHelper.VarToInt(zeile.SollVSt_verbuchen_auf_Konto);
                        neuezeile.Sollbetrag = zeile.Vorsteuer;
                    }
                    else if (zeile.SollUSt_verbuchen_auf_Konto != null && zeile.SollVSt_verbuchen_auf_Konto == null)
                    {
                        neuezeile.Sollkonto_Nr = cHelper.VarToInt(zeile.SollUSt_verbuchen_auf_Konto);
                        neuezeile.Sollbetrag = cHelper.Round(zeile.Umsatzsteuer * -1, 2);
                    }
                    else if (zeile.HabenVSt_verbuchen_auf_Konto != null && zeile.HabenUSt_verbuchen_auf_Konto == null)
                    {
                        neuezeile.Habenkonto_Nr = cHelper.VarToInt(zeile.HabenVSt_verbuchen_auf_Konto);
                        neuezeile.Habenbetrag = cHelper.Round(zeile.Vorsteuer * -1, 2);
                    }
                    else if (zeile.HabenUSt_verbuchen_auf_Konto != null && zeile.HabenVSt_verbuchen_auf_Konto == null)
                    {
                        neuezeile.Habenkonto_Nr = cHelper.VarToInt(zeile.HabenUSt_verbuchen_auf_Konto);
                        neuezeile.Habenbetrag = zeile.Umsatzsteuer;
                    }

                    // Outside EA mode, berechneFremdwaehrung derives the second-currency amounts.
                    // In EA mode they are copied from the base amounts.
                    if (EARechnung == false)
                    {
                        neuezeile.berechneFremdwaehrung();
                    }
                    else
                    {
                        //Währungen in EA sind immer Euro
                        neuezeile.Sollbetrag_2 = neuezeile.Sollbetrag;
                        neuezeile.Habenbetrag_2 = neuezeile.Habenbetrag;
                        neuezeile.Vorsteuer_2 = neuezeile.Vorsteuer;
                        neuezeile.Umsatzsteuer_2 = neuezeile.Umsatzsteuer;
                    }

                    Steuerbuchungen.Add(neuezeile);
                }
            }
        }

        /// <summary>
        /// Balances the second-currency totals. It sums Sollbetrag_2 and Habenbetrag_2 over main
        /// and tax lines and rounds the difference to cents. If the difference is non-zero, it adds
        /// one Zeilentyp 2 line on the mandatory rounding account, numbered like the first main
        /// line. Only the _2 amounts are set. Example: totals of 119.00 and 118.99 give
        /// Sollbetrag_2 0.01; totals of 118.99 and 119.00 give Habenbetrag_2 -0.01.
        /// </summary>
        private void erstelleRundungsdifferenzBuchung()
        {
            if (EARechnung)
            {
                return;
            }

            double soll = 0;
            double haben = 0;
            double dif = 0;

            foreach (cBuchungszeile zeile in Buchungszeilen)
            {
                soll += zeile.Sollbetrag_2;
                haben += zeile.Habenbetrag_2;
            }
            foreach (cBuchungszeile zeile in Steuerbuchungen)
            {
                soll += zeile.Sollbetrag_2;
                haben += zeile.Habenbetrag_2;
            }

            dif = cHelper.Round(soll - haben, 2);
            if (dif != 0)
            {
                cBuchungszeile neuezeile = new cBuchungszeile();
                neuezeile.datenbank = Datenbank;
                neuezeile.Zeilentyp = 2;
                // The rounding line takes EBBuchung, date, document circle and number from the
                // first main line.
                neuezeile.EBBuchung = Buchungszeilen[0].EBBuchung;
                neuezeile.EARechnung = EARechnung;
                neuezeile.Belegdatum = Buchungszeilen[0].Belegdatum;
                neuezeile.Belegkreis = Buchungszeilen[0].Belegkreis;
                neuezeile.Belegnummer = Buchungszeilen[0].Belegnummer;


                if (dif > 0)
                {
                    neuezeile.Sollbetrag_2 = dif;
                    neuezeile.Sollkonto_Nr = cPflichtkonten.Rundungsdifferenzen;
                    neuezeile.Habenbetrag_2 = 0;
                    neuezeile.Habenkonto_Nr = null;
                }
                else
                {
                    neuezeile.Habenbetrag_2 = dif;
                    neuezeile.Sollbetrag_2 = 0;
                    neuezeile.Habenkonto_Nr = cPflichtkonten.Rundungsdifferenzen;
                    neuezeile.Sollkonto_Nr = null;
                }

                Rundungsdifferenzen.Add(neuezeile);
            }
        }

        /// <summary>
        /// Builds the lines that repeat personal-account postings on each account's collective
        /// account, Konten.DBKontoNr. A side qualifies if it is a debtor account, or a creditor
        /// account not flagged KrediSachkonto. Because &amp;&amp; binds tighter than ||, the flag
        /// only affects the creditor tests. A missing collective account throws, and the exception
        /// leaves Verbuchen.
        /// </summary>
        private void erstelleDurchbuchung()
        {
            List<cBuchungszeile> sammelbuchungslist = new List<cBuchungszeile>();

            foreach (cBuchungszeile zeile in Buchungszeilen)
            {
                if (zeile.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto || zeile.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto && !zeile.Sollkonto_KrediSachkonto || zeile.Habenkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto || zeile.Habenkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto && !zeile.Habenkonto_KrediSachkonto)
                {
                    cBuchungszeile neuezeile = new cBuchungszeile();

                    neuezeile.EBBuchung = zeile.EBBuchung;
                    neuezeile.Belegdatum = zeile.Belegdatum;
                    neuezeile.Belegkreis = zeile.Belegkreis;
                    neuezeile.Belegnummer = zeile.Belegnummer;
                    neuezeile.datenbank = Datenbank;
                    neuezeile.EARechnung = false;

                    //Soll
                    if (zeile.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto || zeile.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto && !zeile.Sollkonto_KrediSachkonto)
                    {
                        int sammelkontoid = sammelkontoermitteln(cHelper.VarToInt(zeile.Sollkonto_Nr));
                        if (sammelkontoid == 0)
                        {
                            throw new Exception("Buchung " + zeile.Belegnummer + ": Das Personenkonto im Soll der Buchung besitzt kein Durchbuchungskonto!");
                        }
                        neuezeile.Sollkonto_Nr = sammelkontoid;
                        neuezeile.Sollbetrag = zeile.Sollbetrag;
                        neuezeile.Sollbetrag_2 = zeile.Sollbetrag_2;
                    }
                    //Haben
                    if (zeile.Habenkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto || zeile.Habenkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto && !zeile.Habenkonto_KrediSachkonto)
                    {
                        int sammelkontoid = sammelkontoermitteln(cHelper.VarToInt(zeile.Habenkonto_Nr));
                        if (sammelkontoid == 0)
                        {
                            throw new Exception("Buchung " + zeile.Belegnummer + ": Das Personenkonto im Haben der Buchung besitzt kein Durchbuchungskonto!");
                        }
                        neuezeile.Habenkonto_Nr = sammelkontoid;
                        neuezeile.Habenbetrag = zeile.Habenbetrag;
                        neuezeile.Habenbetrag_2 = zeile.Habenbetrag_2;
                    }
                    // When both sides are personal accounts, the line is rewritten as collective
                    // against collective. If both map to the same collective account, the amounts
                    // cancel, and continue skips the line. Example: two debtors sharing one
                    // collective account produce no line.
                    if (zeile.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto || zeile.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto && !zeile.Sollkonto_KrediSachkonto)
                    {
                        if (zeile.Habenkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto || zeile.Habenkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto && !zeile.Habenkonto_KrediSachkonto)
                        {
                            int sollkontoid = sammelkontoermitteln(cHelper.VarToInt(zeile.Sollkonto_Nr));
                            int habenkontoid = sammelkontoermitteln(cHelper.VarToInt(zeile.Habenkonto_Nr));

                            if (sollkontoid == habenkontoid)
                            {
                                continue;
                            }
                            neuezeile.Sollkonto_Nr = sollkontoid;
                            neuezeile.Habenkonto_Nr = habenkontoid;
                            neuezeile.Sollbetrag = zeile.Sollbetrag;
                            neuezeile.Habenbetrag = zeile.Habenbetrag;
                        }
                    }

                    // Only lines with at least one collective account are kept, each completed by
                    // BerechneBuchung.
                    if (neuezeile.Sollkonto_Nr != null || neuezeile.Habenkonto_Nr != null)
                    {
                        neuezeile.Buchungstext = "Sammelbuchung";
                        neuezeile.Zeilentyp = 3;
                        neuezeile.BerechneBuchung();

                        sammelbuchungslist.Add(neuezeile);
                    }
                }
            }

            //Komprimieren der Sammelbuchungen
            if (sammelbuchungslist.Count == 1)
            {
                //Wenn genau eine Zeile vorhanden ist, braucht man nichts optimieren
                Durchbuchungen.Add(sammelbuchungslist[0]);
            }
            else if (sammelbuchungslist.Count > 1)
            {
                //gleiche Konten zusammenziehen
                List<cBuchungszeile> opt_sammelbuchungsliste = new List<cBuchungszeile>();

                // Merging step. A line joins an existing one if its debit account (or its credit
                // account when it has no debit) already appears on either side there. Amounts are
                // then added and rounded to cents. Example: debtor invoices of 100.00 and 50.00 on
                // the same collective account become one line of 150.00. Merged lines take date
                // and numbers from the first collective line and are recalculated before they
                // replace Durchbuchungen.
                foreach (cBuchungszeile zeile in sammelbuchungslist)
                {
                    cBuchungszeile bestehendezeile = null;
                    if (zeile.Sollkonto_Nr != null)
                    {
                        bestehendezeile = opt_sammelbuchungsliste.Find(x => x.Sollkonto_Nr == zeile.Sollkonto_Nr || x.Habenkonto_Nr == zeile.Sollkonto_Nr);
                    }
                    else
                    {
                        bestehendezeile = opt_sammelbuchungsliste.Find(x => x.Habenkonto_Nr == zeile.Habenkonto_Nr || x.Sollkonto_Nr == zeile.Habenkonto_Nr);
                    }

                    if (bestehendezeile == null)
                    {
                        bestehendezeile = new cBuchungszeile();

                        bestehendezeile.Belegdatum = sammelbuchungslist[0].Belegdatum;
                        bestehendezeile.Belegkreis = sammelbuchungslist[0].Belegkreis;
                        bestehendezeile.Belegnummer = sammelbuchungslist[0].Belegnummer;
                        bestehendezeile.datenbank = Datenbank;
                        bestehendezeile.EARechnung = false;

                        bestehendezeile.Buchungstext = "Sammelbuchung";
                        bestehendezeile.Zeilentyp = 3;

                        opt_sammelbuchungsliste.Add(bestehendezeile);
                    }

                    if (zeile.Sollkonto_Nr != null)
                    {
                        bestehendezeile.Sollkonto_Nr = zeile.Sollkonto_Nr;
                        bestehendezeile.Sollbetrag = cHelper.Round(bestehendezeile.Sollbetrag + zeile.Sollbetrag, 2);
                        bestehendezeile.Sollbetrag_2 = cHelper.Round(bestehendezeile.Sollbetrag_2 + zeile.Sollbetrag_2, 2);
                    }

                    if (zeile.Habenkonto_Nr != null)
                    {
                        bestehendezeile.Habenkonto_Nr = zeile.Habenkonto_Nr;
                        bestehendezeile.Habenbetrag = cHelper.Round(bestehendezeile.Habenbetrag + zeile.Habenbetrag, 2);
                        bestehendezeile.Habenbetrag_2 = cHelper.Round(bestehendezeile.Habenbetrag_2 + zeile.Habenbetrag_2, 2);
                    }
                }

                foreach (cBuchungszeile b in opt_sammelbuchungsliste)
                {
                    b.BerechneBuchung();
                }
                Durchbuchungen.Clear();
                Durchbuchungen.AddRange(opt_sammelbuchungsliste);
            }
        }

        /// <summary>
        /// Looks up the collective account stored in Konten.DBKontoNr for an account; callers treat
        /// 0 as having no collective account.
        /// </summary>
        private int sammelkontoermitteln(int kontonr)
        {
            using (cCommand command = new cCommand("SELECT DBKontoNr FROM Konten WHERE Nr=@Kontonr", Datenbank.Conn))
            {
                command.Parameters.Add(new cParameter("@Kontonr", kontonr));
                int i = cHelper.VarToInt(command.ExecuteScalar());
                return i;
            }
        }

        /// <summary>
        /// Reverses the open-item settlements recorded for this booking, first for debtors, then
        /// for creditors. For each item, the booking's summed Aenderung_Ausstand is taken back out
        /// of Ausstand and the item's exchange-rate evaluation rows are deleted; then the booking's
        /// history rows are removed. It uses Nr, Belegdatum and Stapelbuchung as loaded, so it runs
        /// before Verbuchen overwrites them.
        /// </summary>
        private void opAusgleichRueckgaengig(DbTransaction trans)
        {
            string debideb_op = string.Empty, debideb_op_hist = string.Empty;

            for (int i = 0; i <= 1; i++)
            {
                if (i == 0)
                {
                    debideb_op = "Debitoren_OP";
                    debideb_op_hist = "Debitoren_OP_Historie";
                }
                else
                {
                    debideb_op = "Kreditoren_OP";
                    debideb_op_hist = "Kreditoren_OP_Historie";
                }
                // One row per open item, with the total change this booking made to its Ausstand.
                using (cCommand command = new cCommand("SELECT OPNr, SUM(Aenderung_Ausstand) AS AenderungAusstand FROM " + debideb_op_hist + " WHERE Buchung_Nummer = @BuchungNr AND Buchung_Datum = @BuchungDatum AND Stapelbuchung = @Stapelbuchung GROUP BY OPNr", Datenbank.Conn, trans))
                {
                    command.Parameters.Add(new cParameter("@BuchungNr", cHelper.VarToInt(Nr)));
                    command.Parameters.Add(new cParameter("@BuchungDatum", cHelper.VarToDate(Belegdatum)));
                    command.Parameters.Add(new cParameter("@Stapelbuchung", Stapelbuchung));
                    using (cDataAdapter dataAdapter = new cDataAdapter(command))
                    {
                        using (DataSet dataSet = new DataSet())
                        {
                            dataAdapter.Fill(dataSet);

                            foreach (DataRow row in dataSet.Tables[0].Rows)
                            {
                                //Ausstand
                                //Die Änderungen müssen rückgängig gemacht werden (Menge - Änderung)
                                using (cCommand command1 = new cCommand("SELECT * FROM " + debideb_op + " WHERE Nr=@Nr", Datenbank.Conn, trans))
                                {
                                    command1.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(row["OPNr"]), cParameter.enDataType.Number));
                                    using (cDataAdapter dataAdapter1 = new cDataAdapter(command1))
                                    {
                                        using (new cCommandBuilder(dataAdapter1))
                                        {
                                            using (DataSet dataSet1 = new DataSet())
                                            {
                                                dataAdapter1.Fill(dataSet1);

                                                //Der OP kann inzwischen gelöscht sein
                                                if (dataSet1.Tables[0].Rows.Count > 0)
                                                {
                                                    DataRow row1 = dataSet1.Tables[0].Rows[0];
                                                    // Example: history changes of -100.00 and -19.00 sum
                                                    // to -119.00, so an Ausstand of 0.00 becomes 0 -
                                                    // (-119.00) = 119.00. The command builder writes the
                                                    // changed row back within the transaction. If the
                                                    // item no longer exists, it is skipped.
                                                    row1["Ausstand"] = cHelper.Round(cHelper.VarToDbl(row1["Ausstand"]) + cHelper.VarToDbl(row["AenderungAusstand"]) * -1, 2);
                                                    dataAdapter1.Update(dataSet1);
                                                }
                                            }
                                        }
                                    }
                                }


                                //OP-Verwaltung in FremdW anpassen
                                using (cCommand command1 = new cCommand("DELETE FROM " + (i == 0 ? "Debitoren_Kurse_Bewertung" : "Kreditoren_Kurse_Bewertung") + " WHERE OPNr=@OPNr", Datenbank.Conn, trans))
                                {
                                    command1.Parameters.Add(new cParameter("@OPNr", cHelper.VarToInt(row["OPNr"])));
                                    command1.ExecuteNonQuery();
                                }
                            }

                        }
                    }
                }


                // History rows are deleted only after their sums have been read for this table.
                using (cCommand command = new cCommand("DELETE FROM " + debideb_op_hist + " WHERE Buchung_Nummer = @BuchungNr AND Buchung_Datum = @BuchungDatum AND Stapelbuchung = @Stapelbuchung", Datenbank.Conn, trans))
                {
                    command.Parameters.Add(new cParameter("@BuchungNr", cHelper.VarToInt(Nr)));
                    command.Parameters.Add(new cParameter("@BuchungDatum", cHelper.VarToDate(Belegdatum)));
                    command.Parameters.Add(new cParameter("@Stapelbuchung", Stapelbuchung));
                    command.ExecuteNonQuery();
                }


            }

        }

        /// <summary>
        /// Used for batch bookings on update. For debtor and creditor tables, it finds items whose
        /// history has a Position 1 row for this booking and batch flag, and deletes those whose
        /// StapelOP equals Stapelbuchung. It reads the history, so it must run before
        /// opAusgleichRueckgaengig removes it.
        /// </summary>
        private void offenePostenLoeschen(DbTransaction trans)
        {
            string debideb_op = string.Empty, debideb_op_hist = string.Empty;

            for (int i = 0; i <= 1; i++)
            {
                if (i == 0)
                {
                    debideb_op = "Debitoren_OP";
                    debideb_op_hist = "Debitoren_OP_Historie";
                }
                else
                {
                    debideb_op = "Kreditoren_OP";
                    debideb_op_hist = "Kreditoren_OP_Historie";
                }


                using (cCommand command = new cCommand("SELECT OPNr FROM " + debideb_op_hist + " WHERE [Position] = 1 AND Stapelbuchung=@Stapelbuchung AND Buchung_Nummer=@BuchungNummer AND Buchung_Datum=@BuchungDatum", Datenbank.Conn, trans))
                {
                    command.Parameters.Add(new cParameter("@Stapelbuchung", this.Stapelbuchung));
                    command.Parameters.Add(new cParameter("@BuchungNummer", this.Nr));
                    command.Parameters.Add(new cParameter("@BuchungDatum", cHelper.VarToDate(Belegdatum), cParameter.enDataType.Date));
                    using (cDataAdapter dataAdapter = new cDataAdapter(command))
                    {
                        using (DataSet dataSet = new DataSet())
                        {
                            dataAdapter.Fill(dataSet);
                            foreach (DataRow row in dataSet.Tables[0].Rows)
                            {
                                using (cCommand command1 = new cCommand("DELETE FROM " + debideb_op + " WHERE StapelOP=@StapelOP AND Nr=@Nr", Datenbank.Conn, trans))
                                {
                                    command1.Parameters.Add(new cParameter("@StapelOP", Stapelbuchung));
                                    command1.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(row["OPNr"])));
                                    command1.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Kursdifferenz-Verbuchen
        /// </summary>
        /// <param name="personenkonto"></param>
        /// <param name="wert"></param>
        /// <param name="trans"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool KursgewinnVerlustBuchungszeile(int personenkonto, double wert, DbTransaction trans, ref string msg)
        {
            //Aktuelle Belegkreis, Belegnummer und Buchungsdatum übernehmen

            cBuchungszeile zeile = new cBuchungszeile();
            // Adds an exchange gain or loss line to Buchungszeilen, copying date, document circle
            // and number from the first line. A positive wert debits the personal account and
            // credits the gain account. Zero or negative wert debits the loss account and credits
            // the personal account. Returns false with msg if the mandatory account needed is 0,
            // or if there is no collective line.
            zeile.Transaction = trans;
            zeile.oesterreich = Oesterreich;
            zeile.Belegdatum = Buchungszeilen[0].Belegdatum;
            zeile.Belegkreis = Buchungszeilen[0].Belegkreis;
            zeile.Belegnummer = Buchungszeilen[0].Belegnummer;
            zeile.datenbank = Datenbank;
            zeile.EARechnung = false;
            zeile.EBBuchung = false;

            if (wert > 0)
            {
                if (cPflichtkonten.Kursgewinne == 0)
                {
                    msg = "Es wurde kein Pflichtkonto für das Verbuchen von Kursgewinnen hinterlegt!";
                    return false;
                }
                // The text is the first line's text with the kind prefixed and cut to 255
                // characters; with no text, only the kind is used.
                string b = Buchungszeilen[0].Buchungstext;
                if (string.IsNullOrEmpty(b))
                {
                    zeile.Buchungstext = "Kursgewinn";
                }
                else
                {
                    b = "Kursgewinn " + b;
                    if (b.Length > 255)
                    {
                        b = b.Substring(0, 255);
                    }
                    zeile.Buchungstext = b;
                }
                zeile.Sollkonto_Nr = personenkonto;
                zeile.Habenkonto_Nr = cPflichtkonten.Kursgewinne;
            }
            else
            {
                if (cPflichtkonten.Kursverluste == 0)
                {
                    msg = "Es wurde kein Pflichtkonto für das Verbuchen von Kursverlusten hinterlegt!";
                    return false;
                }
                string b = Buchungszeilen[0].Buchungstext;
                if (string.IsNullOrEmpty(b))
                {
                    zeile.Buchungstext = "Kursverlust";
                }
                else
                {
                    b = "Kursverlust " + b;
                    if (b.Length > 255)
                    {
                        b = b.Substring(0, 255);
                    }
                    zeile.Buchungstext = b;
                }
                zeile.Sollkonto_Nr = cPflichtkonten.Kursverluste;
                zeile.Habenkonto_Nr = personenkonto;
            }

            // Only Buchungsbetrag is set, as the absolute value. The collective line is then
            // adjusted directly below.
            zeile.Buchungsbetrag = Math.Abs(wert);
            Buchungszeilen.Add(zeile);

            //Durchbuchung überarbeiten
            if (Durchbuchungen.Count > 0)
            {
                // Durchbuchungen[0] is adjusted on whichever side holds its account. The rounded
                // amount is added if the personal account sits on that same side, otherwise
                // subtracted. Example: wert -5.10 with a debit-side collective line credits the
                // personal account, so Sollbetrag and Sollbetrag_2 drop by 5.10.
                if (cHelper.VarToInt(Durchbuchungen[0].Sollkonto_Nr) != 0)
                {
                    if (zeile.Sollkonto_Nr == personenkonto)
                    {
                        Durchbuchungen[0].Sollbetrag += cHelper.Round(Math.Abs(wert), 2);
                        Durchbuchungen[0].Sollbetrag_2 += cHelper.Round(Math.Abs(wert), 2);
                    }
                    else
                    {
                        Durchbuchungen[0].Sollbetrag -= cHelper.Round(Math.Abs(wert), 2);
                        Durchbuchungen[0].Sollbetrag_2 -= cHelper.Round(Math.Abs(wert), 2);
                    }
                }
                else
                {
                    if (zeile.Habenkonto_Nr == personenkonto)
                    {
                        Durchbuchungen[0].Habenbetrag += cHelper.Round(Math.Abs(wert), 2);
                        Durchbuchungen[0].Habenbetrag_2 += cHelper.Round(Math.Abs(wert), 2);
                    }
                    else
                    {
                        Durchbuchungen[0].Habenbetrag -= cHelper.Round(Math.Abs(wert), 2);
                        Durchbuchungen[0].Habenbetrag_2 -= cHelper.Round(Math.Abs(wert), 2);
                    }
                }
            }
            else
            {
                // The new line has already been added to Buchungszeilen when this is reached.
                msg = "Es wurde kein Sammelkonto für diese Buchung definiert!";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the ISO code of the account's currency via Konten.Waehrungennr, falling back to
        /// EUR for account 0 or when no code is found.
        /// </summary>
        private string ermittleWaehrungenISOCode(int kontonr)
        {
            if (kontonr == 0)
            {
                return "EUR";
            }

            using (cCommand command = new cCommand("SELECT Waehrungen.ISOCode FROM Waehrungen INNER JOIN Konten ON Waehrungen.Nr = Konten.Waehrungennr WHERE Konten.Nr=@Kontonr", Datenbank.Conn))
            {
                command.Parameters.Add(new cParameter("@Kontonr", kontonr));
                string s = cHelper.VarToString(command.ExecuteScalar());
                if (string.IsNullOrEmpty(s))
                {
                    s = "EUR";
                }
                return s;
            }
        }


        /// <summary>
        /// belegdatumGeladen and nrGeladen are the key from before the save, and both are null for
        /// a new booking.
        /// </summary>
        public delegate void WareneingangsbuchNeuDelegate(cBuchungszeile buchungszeile, DateTime? belegdatumGeladen, int? nrGeladen);
        /// <summary>
        /// sollbetrag carries the negated Habenbetrag when the asset is on the credit side, and
        /// kontonr is the asset-side account.
        /// </summary>
        public delegate void AnlageverzeichnisNeuDelegate(int buchungnr, DateTime belegdatum, int splitnr, double sollbetrag, int kontonr, bool stapel);
        public delegate void AusgeziffertOPsDelegate(List<cOPAusgleich> offenePosten, cBuchung buchung);
        /// <summary>
        /// altebuchungsnr and altesbelegdatum are the pre-save key after conversion with VarToInt
        /// and VarToDate.
        /// </summary>
        public delegate void KOREBuchungDelegate(bool buchungbearbeiten, int altebuchungsnr, DateTime altesbelegdatum, bool stapelbuchung, cBuchungszeile buchungszeile);
        /// <summary>
        /// The handler's return value and the ref arguments go back to cOPVerwaltung.
        /// gutschriftOPAnlegen and the list of settled items may be changed by the handler.
        /// </summary>
        public delegate bool OPAusgleichDelegate(cOffenerPosten op, cBuchung buchung, DbTransaction transaction, ref bool gutschriftOPAnlegen, ref List<cOPAusgleich> ausgeglicheneOffenePosten);
    }
}
