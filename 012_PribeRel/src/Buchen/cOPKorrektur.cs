/*
 * Reverses the effect of one booking on debtor and creditor open items, either by deleting the
 * booking or by cancelling it with a storno history entry. OPKorrigieren chooses the path: a
 * deleted batch booking goes to opLoeschen, and every other case goes to opKorrektur. Both read
 * the booking's summed history changes per open item and history position into
 * cOPAusstandkorrektur objects, then write the restored outstanding amount back to the open item.
 * All commands run on Conn inside Transaction, so the caller decides on commit or rollback. For
 * Stornieren, BuchungNrStorno and BuchungDatumStorno must be set before the call.
 */
using QuavoLix;
using RalvaFen;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace PribeRel.Buchen
{
    /// <summary>
    /// Set it up through the properties or the full constructor. No member checks them, so Conn,
    /// Transaction and, for a storno, the storno number and date must be filled in before
    /// OPKorrigieren is called.
    /// </summary>
    internal sealed class cOPKorrektur
    {
        /// <summary>
        /// Buchungsnummer der zu korrigierenden Buchung.
        /// </summary>
        public int BuchungNr { get; set; }

        /// <summary>
        /// Buchungsdatum der zu korrigierenden Buchung.
        /// </summary>
        public DateTime BuchungDatum { get; set; }

        /// <summary>
        /// Optional: Buchungsnummer der Stornobuchung (wird benötigt, wenn <see cref="Aktion"/> = <see cref="enAktion.Stornieren"/>).
        /// </summary>
        public int? BuchungNrStorno { get; set; }

        /// <summary>
        /// Optional: Buchungsdatum der Stornobuchung (wird benötigt, wenn <see cref="Aktion"/> = <see cref="enAktion.Stornieren"/>).
        /// </summary>
        public DateTime? BuchungDatumStorno { get; set; }

        /// <summary>
        /// Optional: Gibt an, ob es sich bei der zu korrigierenden Buchung um einen Stapelbuchung handelt.
        /// </summary>
        public bool Stapelbuchung { get; set; }

        /// <summary>
        /// Transaction.
        /// </summary>
        public DbTransaction Transaction { get; set; }

        /// <summary>
        /// Datenbank-Verbindung.
        /// </summary>
        public cConnection Conn { get; set; }

        /// <summary>
        /// Benutzer, der die Aktualisierung ausführt.
        /// </summary>
        public string Systembenutzer { get; set; }

        /// <summary>
        /// Korrekturaktion (Löschen oder Stornieren).
        /// </summary>
        public enAktion Aktion { get; set; }

        /// <summary>
        /// <para>true, wenn die Soll- und/oder Haben-Konten einen Steuersatz haben (ungleich 0 %</para>
        /// <para>Default: false.</para>
        /// </summary>
        public bool Istversteuerung { get; set; }

        /// <summary>
        /// Klasse Constructor.
        /// </summary>
        public cOPKorrektur()
        {
            
        }

        /// <summary>
        /// Klasse Constructor.
        /// </summary>
        /// <param name="aktion">Korrekturaktion</param>
        /// <param name="buchungnr">Buchungsnummer (zu korrigierende Buchung)</param>
        /// <param name="buchungdatum">Buchungsdatum (zu korrigierende Buchung)</param>
        /// <param name="buchungnrStorno">Buchungsnummer der Stornobuchung</param>
        /// <param name="buchungdatumStorno">Buchungsdatum der Stornobuchung</param>
        /// <param name="stapelbuchung">Zu korrigierende Buchung ist Stapelbuchung</param>
        /// <param name="trans">Transaction</param>
        /// <param name="conn">Datenbank-Verbindung</param>
        /// <param name="systembenutzer">Systembenutzer</param>
        /// <param name="istversteuerung">Sind die betroffenen Konten versteuert?</param>
        public cOPKorrektur(enAktion aktion, int buchungnr, DateTime buchungdatum, int? buchungnrStorno, DateTime? buchungdatumStorno, bool stapelbuchung, DbTransaction trans, cConnection conn, string systembenutzer, bool istversteuerung)
        {
            // Copies each argument unchanged into its property. The storno number and date may be
            // null when aktion is Loeschen, because only the storno branches of opKorrektur read
            // them.
            this.Aktion = aktion;
            this.BuchungNr = buchungnr;
            this.BuchungDatum = buchungdatum;
            this.BuchungNrStorno = buchungnrStorno;
            this.BuchungDatumStorno = buchungdatumStorno;
            this.Stapelbuchung = stapelbuchung;
            this.Transaction = trans;
            this.Conn = conn;
            this.Systembenutzer = systembenutzer;
            this.Istversteuerung = istversteuerung;
        }

        /// <summary>
        /// Korrektur ausführen.
        /// </summary>
        public void OPKorrigieren()
        {
            // Stapelbuchung löschen (keine storno)
            if (this.Aktion == enAktion.Loeschen && this.Stapelbuchung)
            {
                // Deleted batch bookings take a separate path that removes the open items the
                // batch created together with its history rows; no storno entry is written for
                // them.
                this.opLoeschen();
                return;
            }

            // nur normale Buchungen -> löschen
            // alle normalen Buchungen -> stornieren
            this.opKorrektur();
        }

        /// <summary>
        /// Ausstände ändern und Historie-Einträge löschen.
        /// </summary>
        private void opKorrektur()
        {
            // Both names are reassigned in every pass and again for every collected item, so their
            // starting value never reaches a query.
            string strTabelle = string.Empty, strTabelleHistorie = string.Empty;

            cOPKorrektur.cOPAusstandkorrektur.enOPTyp opTyp = cOPAusstandkorrektur.enOPTyp.OP_Debitor;

            List<cOPKorrektur.cOPAusstandkorrektur> myList = null;

            // Corrections from both tables are collected before any change is written, so every
            // read sees the balances as they were before this correction.
            myList = new List<cOPKorrektur.cOPAusstandkorrektur>();

            // Debitoren- und Kreditoren-Historie durchlaufen
            for (int i = 0; i <= 1; i++)
            {
                // Pass 0 handles the debtor tables and pass 1 the creditor tables. opTyp tags each
                // collected item so that the write loop below can choose the matching tables
                // again.
                switch (i)
                {
                    case 0:
                        strTabelle = "Debitoren_OP";
                        strTabelleHistorie = "Debitoren_OP_Historie";
                        opTyp = cOPAusstandkorrektur.enOPTyp.OP_Debitor;
                        break;
                    case 1:
                        strTabelle = "Kreditoren_OP";
                        strTabelleHistorie = "Kreditoren_OP_Historie";
                        opTyp = cOPAusstandkorrektur.enOPTyp.OP_Kreditor;
                        break;
                }

                // Sums the booking's changes per open item and history position and joins the open
                // item's current Ausstand. Only history rows with Stapelbuchung false are matched
                // on this path.
                using (cCommand cmd = new cCommand("SELECT SUM(" + strTabelleHistorie + ".Aenderung_Ausstand) AS AenderungAusstand, " + strTabelle + ".Nr, " + strTabelle + ".Ausstand, " + strTabelleHistorie + ".[Position] FROM " + strTabelleHistorie + " INNER JOIN " + strTabelle + " ON " + strTabelleHistorie + ".OPNr=" + strTabelle + ".Nr WHERE " + strTabelleHistorie + ".Buchung_Nummer=@BuchungNummer AND " + strTabelleHistorie + ".Buchung_Datum=@BuchungDatum AND " + strTabelleHistorie + ".Stapelbuchung=@Stapelbuchung GROUP BY " + strTabelle + ".Nr, " + strTabelle + ".Ausstand, " + strTabelleHistorie + ".[Position]", this.Conn, this.Transaction))
                {
                    cmd.Parameters.Add(new cParameter("@BuchungNummer", this.BuchungNr));
                    cmd.Parameters.Add(new cParameter("@BuchungDatum", this.BuchungDatum));
                    cmd.Parameters.Add(new cParameter("@Stapelbuchung", false));

                    DbDataReader dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        // New balance = current balance minus the booking's summed change, rounded
                        // to two places. For example, Ausstand 100 after a change recorded as -30
                        // gives 100 - (-30) = 130. Several positions of one item give several
                        // rows, each computed from the same Ausstand read here.
                        myList.Add(new cOPAusstandkorrektur()
                        {
                            AusstandAlt = cHelper.VarToDbl(dr["Ausstand"]),
                            AusstandNeu = cHelper.Round(cHelper.VarToDbl(dr["Ausstand"]) + cHelper.VarToDbl(dr["AenderungAusstand"]) * (-1), 2),
                            OPTyp = opTyp,
                            OPNr = cHelper.VarToInt(dr["Nr"]),
                            Position = cHelper.VarToInt(dr["Position"])
                        });
                    }
                    dr.Close();
                }
            }

            // Ausstände ändern
            foreach (cOPKorrektur.cOPAusstandkorrektur corrObjekt in myList)
            {
                // The tables are derived again from the item's type, because the names left over
                // from the collection loop belong to the creditor pass.
                strTabelle = corrObjekt.OPTyp == cOPKorrektur.cOPAusstandkorrektur.enOPTyp.OP_Debitor ? "Debitoren_OP" : "Kreditoren_OP";
                strTabelleHistorie = corrObjekt.OPTyp == cOPKorrektur.cOPAusstandkorrektur.enOPTyp.OP_Debitor ? "Debitoren_OP_Historie" : "Kreditoren_OP_Historie";

                // Bewertung löschen
                using (cCommand cmd = new cCommand("DELETE FROM " + (corrObjekt.OPTyp == cOPKorrektur.cOPAusstandkorrektur.enOPTyp.OP_Debitor ? "Debitoren_Kurse_Bewertung" : "Kreditoren_Kurse_Bewertung") + " WHERE OPNr=@OPNr", this.Conn, this.Transaction))
                {
                    // Removes every currency valuation row of this open item from the debtor or
                    // creditor valuation table before its outstanding amount changes.
                    cmd.Parameters.Add(new cParameter("@OPNr", corrObjekt.OPNr));

                    cmd.ExecuteNonQuery();
                }

                // Writes the restored balance together with the change timestamp and
                // Systembenutzer, for both Loeschen and Stornieren.
                using (cCommand cmd = new cCommand("UPDATE " + strTabelle + " SET Ausstand=@Ausstand, geaendert_am=@GeaendertAm, geaendert_von=@GeaendertVon WHERE Nr=@Nr", this.Conn, this.Transaction))
                {
                    cmd.Parameters.Add(new cParameter("@Ausstand", corrObjekt.AusstandNeu));
                    cmd.Parameters.Add(new cParameter("@GeaendertAm", cHelper.NowOLEDBCompliant()));
                    cmd.Parameters.Add(new cParameter("@GeaendertVon", this.Systembenutzer));
                    cmd.Parameters.Add(new cParameter("@Nr", corrObjekt.OPNr));

                    cmd.ExecuteNonQuery();
                }

                // On deletion the booking's history rows are removed, and so is the open item
                // itself once no history refers to it.
                if (this.Aktion == enAktion.Loeschen)
                {
                    // Historie-Eintrag löschen
                    using (cCommand cmd = new cCommand("DELETE FROM " + strTabelleHistorie + " WHERE Buchung_Nummer=@BuchungNr AND Buchung_Datum=@Buchungdatum AND Stapelbuchung=@Stapelbuchung", this.Conn, this.Transaction))
                    {
                        // This matches by booking number and date only, not by OPNr. The first
                        // item of a table therefore already removes all of the booking's non-batch
                        // rows there, and later items of the same table find nothing left to
                        // delete.
                        cmd.Parameters.Add(new cParameter("@BuchungNr", this.BuchungNr));
                        cmd.Parameters.Add(new cParameter("@Buchungdatum", this.BuchungDatum));
                        cmd.Parameters.Add(new cParameter("@Stapelbuchung", false));

                        cmd.ExecuteNonQuery();
                    }

                    // Historie auf leer überprüfen
                    int myResult = 0;
                    // Counts the history rows that still refer to this item after the delete
                    // above.
                    using (cCommand cmd = new cCommand("SELECT COUNT(OPNr) AS myCounter FROM " + strTabelleHistorie + " WHERE OPNr=@OPNr", this.Conn, this.Transaction))
                    {
                        cmd.Parameters.Add(new cParameter("@OPNr", corrObjekt.OPNr));
                        myResult = cHelper.VarToInt(cmd.ExecuteScalar());
                    }

                    // An item with no history left, such as one that only the deleted booking
                    // touched, is removed. An item with other bookings keeps its row with the
                    // updated Ausstand.
                    if (myResult == 0)
                    {
                        // OP löschen
                        using (cCommand cmd = new cCommand("DELETE FROM " + strTabelle + " WHERE Nr=@Nr", this.Conn, this.Transaction))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", corrObjekt.OPNr));

                            cmd.ExecuteNonQuery();
                        }
                    }
                }

                // EXTRA KORRIGIEREN
                // Real-Ausstand ermitteln
                double doubleVST = 0,
                       doubleNetto = 0,
                       doubleSteuer = 0,
                       doubleSkonto = 0;

                int intKontoNr = 0;

                int intNextPos = 0;

                // höchste derzeitige Position ermitteln
                using (cCommand cmd = new cCommand("SELECT MAX([Position]) FROM " + strTabelleHistorie + " WHERE OPNr=@OPNr", this.Conn, this.Transaction))
                {
                    cmd.Parameters.Add(new cParameter("@OPNr", corrObjekt.OPNr));
                    // The storno entry is appended after the item's highest history position; for
                    // example, positions 1 to 3 give 4. This lookup runs for both actions, but
                    // only the storno branches below write at this position.
                    intNextPos = cHelper.VarToInt(cmd.ExecuteScalar()) + 1;
                }

                // Without tax, the storno row carries only the reversing change and leaves
                // account, net, tax, discount and rate empty.
                if (this.Aktion == enAktion.Stornieren && this.Istversteuerung == false)
                {
                    using (cCommand cmd = new cCommand("INSERT INTO " + strTabelleHistorie + " (OPNr, [Position], Stapelbuchung, Buchung_Nummer, Buchung_Datum, Aenderung_Ausstand, Aenderung_Datum, Bezeichnung, KontoNr, Nettobetrag, Steuerbetrag, Skontobetrag, Umsatzsteuersatz) VALUES (@OPNr, @Position, @Stapelbuchung, @Buchung_Nummer, @Buchung_Datum, @Aenderung_Ausstand, @Aenderung_Datum, @Bezeichnung, @KontoNr, @Nettobetrag, @Steuerbetrag, @Skontobetrag, @Umsatzsteuersatz)", this.Conn, this.Transaction))
                    {
                        cmd.Parameters.Add(new cParameter("@OPNr", corrObjekt.OPNr));
                        cmd.Parameters.Add(new cParameter("@Position", intNextPos));
                        cmd.Parameters.Add(new cParameter("@Stapelbuchung", false));
                        // Value throws InvalidOperationException when the storno number or date is
                        // null, so Stornieren requires both.
                        cmd.Parameters.Add(new cParameter("@Buchung_Nummer", this.BuchungNrStorno.Value));
                        cmd.Parameters.Add(new cParameter("@Buchung_Datum", this.BuchungDatumStorno.Value));
                        // The change is new minus old balance, the exact opposite of the booking's
                        // summed change; in the example above, 130 - 100 = 30.
                        cmd.Parameters.Add(new cParameter("@Aenderung_Ausstand", cHelper.Round(corrObjekt.AusstandNeu - corrObjekt.AusstandAlt, 2)));
                        cmd.Parameters.Add(new cParameter("@Aenderung_Datum", this.BuchungDatumStorno.Value));
                        cmd.Parameters.Add(new cParameter("@Bezeichnung", "Stornobuchung"));
                        cmd.Parameters.Add(new cParameter("@KontoNr", DBNull.Value));
                        cmd.Parameters.Add(new cParameter("@Nettobetrag", DBNull.Value));
                        cmd.Parameters.Add(new cParameter("@Steuerbetrag", DBNull.Value));
                        cmd.Parameters.Add(new cParameter("@Skontobetrag", DBNull.Value));
                        cmd.Parameters.Add(new cParameter("@Umsatzsteuersatz", DBNull.Value));

                        cmd.ExecuteNonQuery();
                    }
                }

                // With tax, the reversing change is split into net and tax using the item's tax
                // rate, and the account, payment flag and discount of the original history row.
                if (this.Aktion == enAktion.Stornieren && this.Istversteuerung == true)
                {
                    bool blnZahlung = true;

                    string strTabelleOP_Steuersaetze = corrObjekt.OPTyp == cOPKorrektur.cOPAusstandkorrektur.enOPTyp.OP_Debitor ? "Debitoren_OP_Steuersaetze" : "Kreditoren_OP_Steuersaetze";

                    // Steuersatz ermitteln
                    using (cCommand cmd = new cCommand("SELECT USt.Satz FROM USt INNER JOIN " + strTabelleOP_Steuersaetze + " ON USt.Nr=" + strTabelleOP_Steuersaetze + ".UStNummer WHERE OPNummer=@OPNummer", this.Conn, this.Transaction))
                    {
                        cmd.Parameters.Add(new cParameter("@OPNummer", corrObjekt.OPNr));
                        // The rate is in percent and comes from USt, joined through the item's tax
                        // rate table. The value read here is applied to the whole change.
                        doubleVST = cHelper.VarToDbl(cmd.ExecuteScalar());
                    }

                    using (cCommand cmd = new cCommand("SELECT KontoNr, Zahlung, Skontobetrag FROM " + strTabelleHistorie + " WHERE OPNr=@OPNr AND [Position]=@Pos", this.Conn, this.Transaction))
                    {
                        cmd.Parameters.Add(new cParameter("@OPNr", corrObjekt.OPNr));
                        // Reads the history row at the position the booking used, to copy its
                        // account, payment flag and discount into the storno row.
                        cmd.Parameters.Add(new cParameter("@Pos", corrObjekt.Position));
                        DbDataReader dr = cmd.ExecuteReader();
                        // If that row is missing, KontoNr and the discount stay 0 and Zahlung
                        // stays true.
                        if (dr.HasRows)
                        {
                            dr.Read();
                            intKontoNr = cHelper.VarToInt(dr["KontoNr"]);
                            blnZahlung = cHelper.VarToBool(dr["Zahlung"]);
                            doubleSkonto = cHelper.VarToDbl(dr["Skontobetrag"]);
                        }
                        dr.Close();
                    }

                    // Net = (change - discount) / (1 + rate/100) and tax = net * rate/100, both
                    // rounded to cents. For example, change 30, discount 0 and rate 19 give 30 /
                    // 1.19 = 25.21 and 25.21 * 0.19 = 4.79.
                    doubleNetto = cHelper.Round((corrObjekt.AusstandNeu - corrObjekt.AusstandAlt - doubleSkonto) / (1 + (doubleVST / 100)), 2);
                    doubleSteuer = cHelper.Round(doubleNetto * (doubleVST / 100), 2);

                    using (cCommand cmd = new cCommand("INSERT INTO " + strTabelleHistorie + " (OPNr, [Position], Stapelbuchung, Buchung_Nummer, Buchung_Datum, Aenderung_Ausstand, Aenderung_Datum, Bezeichnung, KontoNr, Nettobetrag, Steuerbetrag, Skontobetrag, Umsatzsteuersatz, Zahlung) VALUES (@OPNr, @Position, @Stapelbuchung, @Buchung_Nummer, @Buchung_Datum, @Aenderung_Ausstand, @Aenderung_Datum, @Bezeichnung, @KontoNr, @Nettobetrag, @Steuerbetrag, @Skontobetrag, @Umsatzsteuersatz, @Zahlung)", this.Conn, this.Transaction))
                    {
                        cmd.Parameters.Add(new cParameter("@OPNr", corrObjekt.OPNr));
                        cmd.Parameters.Add(new cParameter("@Position", intNextPos));
                        cmd.Parameters.Add(new cParameter("@Stapelbuchung", false));
                        cmd.Parameters.Add(new cParameter("@Buchung_Nummer", this.BuchungNrStorno.Value));
                        cmd.Parameters.Add(new cParameter("@Buchung_Datum", this.BuchungDatumStorno.Value));
                        cmd.Parameters.Add(new cParameter("@Aenderung_Ausstand", cHelper.Round(corrObjekt.AusstandNeu - corrObjekt.AusstandAlt, 2)));
                        cmd.Parameters.Add(new cParameter("@Aenderung_Datum", this.BuchungDatumStorno.Value));
                        cmd.Parameters.Add(new cParameter("@Bezeichnung", "Stornobuchung"));
                        cmd.Parameters.Add(new cParameter("@KontoNr", intKontoNr, cParameter.enDataType.Number));
                        cmd.Parameters.Add(new cParameter("@Nettobetrag", doubleNetto, cParameter.enDataType.FloatingPointNumber));
                        cmd.Parameters.Add(new cParameter("@Steuerbetrag", doubleSteuer, cParameter.enDataType.FloatingPointNumber));
                        // The discount has already been taken out of the net amount above, so the
                        // storno row stores a discount of 0 next to the full reversing change.
                        cmd.Parameters.Add(new cParameter("@Skontobetrag", 0, cParameter.enDataType.FloatingPointNumber));
                        cmd.Parameters.Add(new cParameter("@Umsatzsteuersatz", doubleVST, cParameter.enDataType.FloatingPointNumber));
                        cmd.Parameters.Add(new cParameter("@Zahlung", blnZahlung));

                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Ausstände ändern und Historie-Einträge löschen.
        /// </summary>
        private void opLoeschen()
        {
            // Uses the same two passes as opKorrektur, but each pass collects and writes its own
            // table before moving on. History rows are matched with the Stapelbuchung property
            // instead of false.
            string strTabelle = string.Empty, strTabelleHistorie = string.Empty;

            // Debitoren- und Kreditoren-Historie durchlaufen
            for (int i = 0; i <= 1; i++)
            {
                switch (i)
                {
                    case 0:
                        strTabelle = "Debitoren_OP";
                        strTabelleHistorie = "Debitoren_OP_Historie";
                        break;
                  
                    case 1:
                        strTabelle = "Kreditoren_OP";
                        strTabelleHistorie = "Kreditoren_OP_Historie";
                        break;
                }

                // A new list in each pass keeps debtor items out of the creditor write loop.
                List<cOPKorrektur.cOPAusstandkorrektur> myList = new List<cOPKorrektur.cOPAusstandkorrektur>();

                using (cCommand cmd = new cCommand("SELECT SUM(" + strTabelleHistorie + ".Aenderung_Ausstand) AS AenderungAusstand, " + strTabelle + ".Nr, " + strTabelle + ".Ausstand, " + strTabelleHistorie + ".[Position] FROM " + strTabelleHistorie + " INNER JOIN " + strTabelle + " ON " + strTabelleHistorie + ".OPNr=" + strTabelle + ".Nr WHERE " + strTabelleHistorie + ".Buchung_Nummer=@BuchungNummer AND " + strTabelleHistorie + ".Buchung_Datum=@BuchungDatum AND " + strTabelleHistorie + ".Stapelbuchung=@Stapelbuchung GROUP BY " + strTabelle + ".Nr, " + strTabelle + ".Ausstand, " + strTabelleHistorie + ".[Position]", this.Conn, this.Transaction))
                {
                    cmd.Parameters.Add(new cParameter("@BuchungNummer", this.BuchungNr));
                    cmd.Parameters.Add(new cParameter("@BuchungDatum", this.BuchungDatum));
                    cmd.Parameters.Add(new cParameter("@Stapelbuchung", this.Stapelbuchung));

                    DbDataReader dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        // Same formula as opKorrektur: restored Ausstand = current balance minus
                        // the summed change, rounded to two places. The type comes from the pass
                        // index.
                        myList.Add(new cOPKorrektur.cOPAusstandkorrektur() { AusstandAlt = cHelper.VarToDbl(dr["Ausstand"]), AusstandNeu = cHelper.Round(cHelper.VarToDbl(dr["Ausstand"]) + cHelper.VarToDbl(dr["AenderungAusstand"]) * (-1), 2), OPTyp = i == 0 ? cOPKorrektur.cOPAusstandkorrektur.enOPTyp.OP_Debitor : cOPKorrektur.cOPAusstandkorrektur.enOPTyp.OP_Kreditor, OPNr = cHelper.VarToInt(dr["Nr"]), Position = cHelper.VarToInt(dr["Position"]) });
                    }
                    dr.Close();
                }

                // Ausstände ändern
                foreach (cOPKorrektur.cOPAusstandkorrektur corrObjekt in myList)
                {
                    // Only the balance and the change stamp are written here. Deleting items and
                    // history follows after all balances of this table are updated.
                    using (cCommand cmd = new cCommand("UPDATE " + strTabelle + " SET Ausstand=@Ausstand, geaendert_am=@GeaendertAm, geaendert_von=@GeaendertVon WHERE Nr=@Nr", this.Conn, this.Transaction))
                    {
                        cmd.Parameters.Add(new cParameter("@Ausstand", corrObjekt.AusstandNeu));
                        cmd.Parameters.Add(new cParameter("@GeaendertAm", cHelper.NowOLEDBCompliant()));
                        cmd.Parameters.Add(new cParameter("@GeaendertVon", this.Systembenutzer));
                        cmd.Parameters.Add(new cParameter("@Nr", corrObjekt.OPNr));

                        cmd.ExecuteNonQuery();
                    }
                }

                // OP löschen
                using (cCommand cmd = new cCommand("SELECT OPNr FROM " + strTabelleHistorie + " WHERE [Position]=@Pos AND Stapelbuchung=@Stapelbuchung AND Buchung_Nummer=@BuchungNummer AND Buchung_Datum=@BuchungDatum", this.Conn, this.Transaction))
                {
                    // Open items whose position 1 history row belongs to this batch booking were
                    // opened by it, so these are the items deleted. This lookup must run before
                    // the history delete below, which removes the rows it depends on.
                    cmd.Parameters.Add(new cParameter("@Pos", 1));
                    cmd.Parameters.Add(new cParameter("@Stapelbuchung", true));
                    cmd.Parameters.Add(new cParameter("@BuchungNummer", this.BuchungNr));
                    cmd.Parameters.Add(new cParameter("@BuchungDatum", this.BuchungDatum, cParameter.enDataType.Date));

                    DbDataReader dr = cmd.ExecuteReader();
                    DataTable myTable = new DataTable();
                    // Loading into a DataTable lets the reader be closed before the delete
                    // commands are created on the same connection and transaction.
                    myTable.Load(dr);
                    dr.Close();

                    foreach (DataRow myRow in myTable.Rows)
                    {
                        using (cCommand cmd2 = new cCommand("DELETE FROM " + strTabelle + " WHERE Nr=@Nr", this.Conn, this.Transaction))
                        {
                            cmd2.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(myRow["OPNr"])));

                            cmd2.ExecuteNonQuery();
                        }
                    }
                }

                // Historie-Eintrag löschen
                using (cCommand cmd = new cCommand("DELETE FROM " + strTabelleHistorie + " WHERE Stapelbuchung=@Stapelbuchung AND Buchung_Nummer=@BuchungNummer AND Buchung_Datum=@BuchungDatum", this.Conn, this.Transaction))
                {
                    // Removes every history row of this batch booking in the current table,
                    // including the position 1 rows read above.
                    cmd.Parameters.Add(new cParameter("@Stapelbuchung", true));
                    cmd.Parameters.Add(new cParameter("@BuchungNummer", this.BuchungNr));
                    cmd.Parameters.Add(new cParameter("@BuchungDatum", this.BuchungDatum, cParameter.enDataType.DateTime));

                    cmd.ExecuteNonQuery();
                };
            }
        }

        /// <summary>
        /// Art der Korrekturbuchung.
        /// </summary>
        public enum enAktion
        {
            /// <summary>
            /// Die Buchung löschen.
            /// </summary>
            Loeschen = 0,

            /// <summary>
            /// Die Buchung stornieren.
            /// </summary>
            Stornieren = 1,
        }

        /// <summary>
        /// Eine Einheit einer Ausstand-Korrektur.
        /// </summary>
        internal sealed class cOPAusstandkorrektur
        {
            /// <summary>
            /// Alten Ausstand.
            /// </summary>
            public double AusstandAlt { get; set; }

            /// <summary>
            /// Neuen Ausstand.
            /// </summary>
            public double AusstandNeu { get; set; }

            /// <summary>
            /// Typ des offenen Postens.
            /// </summary>
            public enOPTyp OPTyp { get; set; }

            /// <summary>
            /// Nummer des offenen Postens.
            /// </summary>
            public int OPNr { get; set; }

            /// <summary>
            /// Position des offenen Postens.
            /// </summary>
            public int Position { get; set; }

            /// <summary>
            /// Typ des offenen Postens.
            /// </summary>
            public enum enOPTyp
            {
                /// <summary>
                /// Debitor.
                /// </summary>
                OP_Debitor = 1,

                /// <summary>
                /// Kreditor.
                /// </summary>
                OP_Kreditor = 2
            }
        }
    }
}
