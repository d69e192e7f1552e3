/*
 * Changes the document date, the document number or both of one batch booking in Stapel_Buchungen,
 * identified by its booking number and old date. When the date changes, every table that
 * references the booking by number and date is moved along with it. All work on the main
 * connection runs in one transaction in a fixed order: derive the new booking number, decide
 * whether the open-item number follows the document number, classify the account types, update the
 * booking row, then update the dependent tables. Any exception rolls the transaction back and is
 * rethrown. The cost-accounting database is updated afterwards on its own connection, outside that
 * transaction, and only after the commit has succeeded.
 */
using QuavoLix;
using System;

namespace PribeRel.Buchen
{

    /// <summary>
    /// Holds no fields, so each call opens and disposes its own connections.
    /// </summary>
    public sealed class cBelegnummerBelegdatumAendernAktion
    {

        /// <summary>
        /// buchungsnr and belegdatum locate the row. A null belegdatumNeu keeps the date, and a
        /// null or empty belegnummerNeu keeps the document number. If neither changes, the row
        /// still gets its Geaendert_Am and Geaendert_Von stamp.
        /// </summary>
        public void Aendern(int buchungsnr, DateTime belegdatum, string connectionstring, RalvaFen.cConnection.enProvider provider, DateTime? belegdatumNeu, string belegnummerNeu, string systembenutzer, bool koreAktiv, string koreConnectionstring)
        {
            // Stays 0 unless a new date is given; the cost-accounting step at the end checks this
            // value again.
            int buchungsnrNeu = 0;
            string strSQL = string.Empty;

            // The using block disposes the connection after either the commit or the rollback.
            using (var con = new RalvaFen.cConnection(provider, connectionstring))
            {
                con.Open();
                // Every command on con below is given tra, so all statements commit or roll back
                // together.
                var tra = con.BeginTransaction();
                try
                {
                    // Booking numbers count per date, so a new date needs a fresh number.
                    if (belegdatumNeu != null)
                    {
                        using (var cmd = new RalvaFen.cCommand("SELECT MAX(Nr) FROM Stapel_Buchungen WHERE Belegdatum=@Belegdatum", con, tra))
                        {
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Belegdatum", belegdatumNeu.Value));
                            // The new number is one above the highest number already on the target
                            // date. Example: rows 1 to 7 exist on the new date, so this row
                            // becomes 8. Moving to the same date still renumbers the row to MAX+1.
                            buchungsnrNeu = cHelper.VarToInt(cmd.ExecuteScalar()) + 1;
                        }
                    }

                    // The open-item number is rewritten only when a new document number is given
                    // and the booking touches an account of type 11 or 12 on either side.
                    bool opnrAendern = false;
                    if (!string.IsNullOrEmpty(belegnummerNeu))
                    {
                        using (var cmd = new RalvaFen.cCommand("SELECT COUNT(Nr) FROM Stapel_Buchungen WHERE Belegdatum=@Belegdatum AND Nr=@Nr AND (Sollkonto_Sachkontoart IN (11, 12) OR Habenkonto_Sachkontoart IN (11, 12))", con, tra))
                        {
                            // Queried with the old date and number, because the row has not been
                            // changed yet.
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Belegdatum", belegdatum));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Nr", buchungsnr));
                            if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
                            {
                                opnrAendern = true;
                            }
                        }
                    }

                    // Set when any matching row has Soll type 11 with Haben type 3, or Soll type 4
                    // or 2 with Haben type 12. It is used only on a date change, to also update
                    // the open-item tables.
                    bool debitorEinkaufskonto = false;
                    using (var cmd = new RalvaFen.cCommand("SELECT Sollkonto_Sachkontoart, Habenkonto_Sachkontoart FROM Stapel_Buchungen WHERE Belegdatum=@Belegdatum AND Nr=@Nr", con, tra))
                    {
                        cmd.Parameters.Add(new RalvaFen.cParameter("@Belegdatum", belegdatum));
                        cmd.Parameters.Add(new RalvaFen.cParameter("@Nr", buchungsnr));
                        var reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            if ((cHelper.VarToInt(reader["Sollkonto_Sachkontoart"]) == 11 && cHelper.VarToInt(reader["Habenkonto_Sachkontoart"]) == 3) ||
                                ((cHelper.VarToInt(reader["Sollkonto_Sachkontoart"]) == 4 || cHelper.VarToInt(reader["Sollkonto_Sachkontoart"]) == 2) && cHelper.VarToInt(reader["Habenkonto_Sachkontoart"]) == 12))
                            {
                                debitorEinkaufskonto = true;
                            }
                        }
                        // Closed explicitly before the next command runs on the same connection
                        // and transaction.
                        reader.Close();
                    }

                    // Each optional fragment ends with ", ", and the Geaendert columns always
                    // follow, so the SET list never ends with a stray comma. Example: a
                    // number-only change with an open item gives "SET Belegnummer=@Belegnummer,
                    // OPNummer=@OPNummer, Geaendert_Am=..., Geaendert_Von=...".
                    strSQL = "UPDATE Stapel_Buchungen SET ";
                    if (belegdatumNeu != null)
                    {
                        strSQL += "Nr=@NrNeu, Belegdatum=@Belegdatum, ";
                    }
                    if (!string.IsNullOrEmpty(belegnummerNeu))
                    {
                        strSQL += "Belegnummer=@Belegnummer, ";
                        if (opnrAendern)
                        {
                            strSQL += "OPNummer=@OPNummer, ";
                        }
                    }
                    strSQL += "Geaendert_Am=@GeaendertAm, Geaendert_Von=@GeaendertVon";

                    // The old date has its own @BelegdatumAlt name because @Belegdatum already
                    // carries the new date in the SET part.
                    strSQL += " WHERE Nr=@Nr AND Belegdatum=@BelegdatumAlt";
                    using (var cmd = new RalvaFen.cCommand(strSQL, con, tra))
                    {
                        // Parameters are added in the same order their placeholders appear in the
                        // SQL. A provider that binds by position depends on this, so keep the
                        // order when adding columns. The statements below follow the same rule.
                        if (belegdatumNeu != null)
                        {
                            cmd.Parameters.Add(new RalvaFen.cParameter("@NrNeu", buchungsnrNeu));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Belegdatum", belegdatumNeu.Value));
                        }
                        if (!string.IsNullOrEmpty(belegnummerNeu))
                        {
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Belegnummer", belegnummerNeu));
                            if (opnrAendern)
                            {
                                cmd.Parameters.Add(new RalvaFen.cParameter("@OPNummer", belegnummerNeu));
                            }
                        }
                        cmd.Parameters.Add(new RalvaFen.cParameter("@GeaendertAm", cHelper.NowOLEDBCompliant()));
                        cmd.Parameters.Add(new RalvaFen.cParameter("@GeaendertVon", systembenutzer));
                        cmd.Parameters.Add(new RalvaFen.cParameter("@Nr", buchungsnr));
                        cmd.Parameters.Add(new RalvaFen.cParameter("@BelegdatumAlt", belegdatum));
                        cmd.ExecuteNonQuery();
                    }

                    // Dependent tables change only on a date change; a number-only change leaves
                    // them alone. Each update matches old date, old number and a true batch flag,
                    // so only references to batch bookings move.
                    if (belegdatumNeu != null)
                    {
                        // Runs the same steps once for the debtor history table and once for the
                        // creditor history table.
                        for (int i = 0; i <= 1; i++) // 0=Debitoren_OP_Historie, 1=Kreditoren_OP_Historie
                        {
                            var tabelle = (i == 0) ? "Debitoren_OP_Historie" : "Kreditoren_OP_Historie";
                            strSQL = "UPDATE " + tabelle + " SET Buchung_Datum=@Belegdatum, Buchung_Nummer=@Buchungnr WHERE Buchung_Datum=@BelegdatumAlt AND Buchung_Nummer=@NrAlt AND Stapelbuchung=@Stapelbuchung";
                            using (var cmd = new RalvaFen.cCommand(strSQL, con, tra))
                            {
                                cmd.Parameters.Add(new RalvaFen.cParameter("@Belegdatum", belegdatumNeu.Value));
                                cmd.Parameters.Add(new RalvaFen.cParameter("@Buchungnr", buchungsnrNeu));
                                cmd.Parameters.Add(new RalvaFen.cParameter("@BelegdatumAlt", belegdatum));
                                cmd.Parameters.Add(new RalvaFen.cParameter("@NrAlt", buchungsnr));
                                cmd.Parameters.Add(new RalvaFen.cParameter("@Stapelbuchung", true));
                                cmd.ExecuteNonQuery();
                            }

                            // Looks up the history row by the new date and number, so it must run
                            // after the history update just above it.
                            if (debitorEinkaufskonto)
                            {
                                int opnr = 0;
                                using (var cmd = new RalvaFen.cCommand("SELECT OPNr FROM " + tabelle + " WHERE Buchung_Datum=@Belegdatum AND Buchung_Nummer=@Buchungnr AND Stapelbuchung=@Stapelbuchung", con, tra))
                                {
                                    cmd.Parameters.Add(new RalvaFen.cParameter("@Belegdatum", belegdatumNeu.Value));
                                    cmd.Parameters.Add(new RalvaFen.cParameter("@Buchungnr", buchungsnrNeu));
                                    cmd.Parameters.Add(new RalvaFen.cParameter("@Stapelbuchung", true));
                                    opnr = cHelper.VarToInt(cmd.ExecuteScalar());
                                }

                                // An open item is updated only when the history row supplied a
                                // nonzero OPNr.
                                if (opnr != 0)
                                {
                                    var tabelle2 = (i == 0) ? "Debitoren_OP" : "Kreditoren_OP";
                                    // The open item always takes the new date. Belegnummer and
                                    // OPNummer are set whenever a new number is given, independent
                                    // of opnrAendern.
                                    strSQL = "UPDATE " + tabelle2 + " SET Belegdatum=@Belegdatum ";
                                    if (!string.IsNullOrEmpty(belegnummerNeu))
                                    {
                                        strSQL += ", Belegnummer=@Belegnummer, OPNummer=@OPNummer ";
                                    }
                                    strSQL += "WHERE Nr=@OPNr";
                                    using (var cmd = new RalvaFen.cCommand(strSQL, con, tra))
                                    {
                                        cmd.Parameters.Add(new RalvaFen.cParameter("@Belegdatum", belegdatumNeu.Value));
                                        if (!string.IsNullOrEmpty(belegnummerNeu))
                                        {
                                            cmd.Parameters.Add(new RalvaFen.cParameter("@Belegnummer", belegnummerNeu));
                                            cmd.Parameters.Add(new RalvaFen.cParameter("@OPNummer", belegnummerNeu));
                                        }
                                        cmd.Parameters.Add(new RalvaFen.cParameter("@OPNr", opnr));
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }

                        }

                        // Moves transfer records linked to this batch booking (StapelEDI true) to
                        // the new number and date.
                        strSQL = "UPDATE EDIFACT_Ueberweisung SET BuchungNr=@BuchungNr, BuchungDatum=@Belegdatum WHERE Buchungdatum=@BelegdatumAlt AND Buchungnr=@NrAlt AND StapelEDI=@Stapelbuchung";
                        using (var cmd = new RalvaFen.cCommand(strSQL, con, tra))
                        {
                            cmd.Parameters.Add(new RalvaFen.cParameter("@BuchungNr", buchungsnrNeu));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Belegdatum", belegdatumNeu));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@BelegdatumAlt", belegdatum));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@NrAlt", buchungsnr));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Stapelbuchung", true));
                            cmd.ExecuteNonQuery();
                        }

                        // Moves the PA_Buchungen entries of this batch booking to the new date and
                        // number.
                        strSQL = "UPDATE PA_Buchungen SET PA_Buchung_Datum=@Belegdatum, PA_Buchung_Nr=@BuchungNr WHERE PA_Buchung_Datum=@BelegdatumAlt AND PA_Buchung_Nr=@NrAlt AND PA_Stapelbuchung=@Stapelbuchung";
                        using (var cmd = new RalvaFen.cCommand(strSQL, con, tra))
                        {
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Belegdatum", belegdatumNeu));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@BuchungNr", buchungsnrNeu));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@BelegdatumAlt", belegdatum));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@NrAlt", buchungsnr));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Stapelbuchung", true));
                            cmd.ExecuteNonQuery();
                        }

                        // Moves documents attached to the batch booking.
                        strSQL = "UPDATE Dokumente SET BuchungsNr=@BuchungsNrNeu, Belegdatum=@Belegdatum WHERE BuchungsNr=@BuchungsNrAlt AND Belegdatum=@BelegdatumAlt AND Stapel=@Stapel";
                        using (var cmd = new RalvaFen.cCommand(strSQL, con, tra))
                        {
                            cmd.Parameters.Add(new RalvaFen.cParameter("@BuchungsNrNeu", buchungsnrNeu));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Belegdatum", belegdatumNeu));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@BuchungsNrAlt", buchungsnr));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@BelegdatumAlt", belegdatum));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Stapel", true));
                            cmd.ExecuteNonQuery();
                        }

                        // In WEB the booking number is matched and written in the Belegnummer
                        // column, not a booking-number column.
                        strSQL = "UPDATE WEB SET Belegnummer=@BuchungNrNeu, Belegdatum=@Belegdatum WHERE Belegnummer=@BuchungNrAlt AND Belegdatum=@BelegdatumAlt AND Stapel=@Stapel";
                        using (var cmd = new RalvaFen.cCommand(strSQL, con, tra))
                        {
                            cmd.Parameters.Add(new RalvaFen.cParameter("@BuchungNrNeu", buchungsnrNeu));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Belegdatum", belegdatumNeu));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@BuchungNrAlt", buchungsnr));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@BelegdatumAlt", belegdatum));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Stapel", true));
                            cmd.ExecuteNonQuery();
                        }

                        // Moves asset depreciation entries that point to the batch booking.
                        strSQL = "UPDATE AFA SET BuchungNr=@BuchungNrNeu, Belegdatum=@Belegdatum WHERE BuchungNr=@BuchungNrAlt AND Belegdatum=@BelegdatumAlt AND Stapel=@Stapel";
                        using (var cmd = new RalvaFen.cCommand(strSQL, con, tra))
                        {
                            cmd.Parameters.Add(new RalvaFen.cParameter("@BuchungNrNeu", buchungsnrNeu));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Belegdatum", belegdatumNeu));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@BuchungNrAlt", buchungsnr));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@BelegdatumAlt", belegdatum));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Stapel", true));
                            cmd.ExecuteNonQuery();
                        }

                        // Umbuchungen_Zahllastkonto
                        using (var cmd = new RalvaFen.cCommand("UPDATE Umbuchungen_Zahllastkonto SET Nr=@NrNeu, Belegdatum=@Belegdatum WHERE Stapelbuchung=@StapelbuchungTrue AND Nr=@NrAlt AND Belegdatum=@BelegdatumAlt", con, tra))
                        {
                            cmd.Parameters.Add(new RalvaFen.cParameter("@NrNeu", buchungsnrNeu));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Belegdatum", belegdatumNeu));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@StapelbuchungTrue", true));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@NrAlt", buchungsnr));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@BelegdatumAlt", belegdatum));
                            cmd.ExecuteNonQuery();
                        }

                    }
                    // The commit is reached only if every statement above has succeeded.
                    tra.Commit();
                }
                catch (Exception ex)
                {
                    // Undoes all changes made so far, including the booking row. The new exception
                    // keeps the original message and carries the original as its inner exception.
                    tra.Rollback();
                    throw new Exception(ex.Message, ex);
                }
            }

            // Reached only after a successful commit, because the catch block always rethrows.
            if (belegdatumNeu != null)
            {
                //Kostenrechnungsdatenbank aktualisieren
                if (koreAktiv && buchungsnrNeu != 0)
                {
                    // Uses a separate connection without a transaction. If this update fails, the
                    // committed main changes stay in place.
                    using (var con = new RalvaFen.cConnection(provider, koreConnectionstring))
                    {
                        con.Open();
                        // Cost bookings are matched by old number and date only, with no batch
                        // flag.
                        using (var cmd = new RalvaFen.cCommand("UPDATE Kosten_Buchungen SET BuchungNr=@BuchungNr, Belegdatum=@Belegdatum WHERE BuchungNr=@BuchungNrAlt AND Belegdatum=@BelegdatumAlt", con))
                        {
                            cmd.Parameters.Add(new RalvaFen.cParameter("@BuchungNr", buchungsnrNeu));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Belegdatum", belegdatumNeu));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@BuchungNrAlt", buchungsnr));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@BelegdatumAlt", belegdatum));
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
        }
    }
}
