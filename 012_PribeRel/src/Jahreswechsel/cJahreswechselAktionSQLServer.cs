/*
 * Performs the year-end changeover for one client (Mandant). It creates the new fiscal year's
 * record, copies the old year's settings row, and posts opening entries (EB-Buchungen) for the
 * selected kinds of account. It then writes each account's old opening-plus-movement totals into
 * the new year's Vorjahr columns, and can also carry over plan values and cost-centre/cost-unit
 * balances. Jahreswechsel runs these steps in a fixed order: the new year's number from the first
 * step is the target of every later write, while the Wirtschaftsjahr property stays the source
 * year for every read. Steps report errors by appending to Protokolltext and setting
 * FehlerAufgetreten instead of throwing, and only the first two steps can stop the run.
 */
using QuavoLix;
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalvaFen;

namespace PribeRel.Jahreswechsel
{
    /// <summary>
    /// cJahreswechselAktionSQLServer
    /// </summary> 
    public sealed class cJahreswechselAktionSQLServer
    {
        #region internal fields ...

        /// <summary>
        /// Created only when PlanwerteEintragen is set, just before plan values are copied, so that
        /// its progress texts can be passed on through this class's ReportProgress event.
        /// </summary>
        private cJahreswechselHelper helper;
        /// <summary>
        /// Number of the fiscal year created by neuesWirtschaftsjahr. It stays 0 until that step
        /// succeeds, and every later step uses it as the year that receives settings, bookings and
        /// balances.
        /// </summary>
        private Int32 _wirtschaftsjahrNrNeu;
        
        #endregion internal fields

        #region public properties ...

        /// <summary>
        /// Selects the balance-sheet accounts, bank, cash and the tax account kinds for opening
        /// entries. It also turns on the profit/loss carry-forward booking, but only while
        /// NurZahlungsmittelkontenEroeffnen is false.
        /// </summary>
        public bool BestandskontenEroeffnen { get; set; }

        /// <summary>
        /// When set, it takes precedence over BestandskontenEroeffnen: only bank and cash accounts
        /// are selected and no profit/loss carry-forward is booked.
        /// </summary>
        public bool NurZahlungsmittelkontenEroeffnen { get; set; }

        /// <summary>
        /// Adds debtor accounts to the selection. Their opening entries use
        /// PflichtkontoSaldovortragDebitoren as the counter account.
        /// </summary>
        public bool DebitorenEroeffnen { get; set; }

        /// <summary>
        /// Adds creditor accounts to the selection. Their opening entries use
        /// PflichtkontoSaldovortragKreditoren as the counter account.
        /// </summary>
        public bool KreditorenEroeffnen { get; set; }

        /// <summary>
        /// When set, Jahreswechsel hands plan-value copying to cJahreswechselHelper after the
        /// balances have been carried over.
        /// </summary>
        public bool PlanwerteEintragen { get; set; }

        /// <summary>
        /// When set, cost-centre and cost-unit balances are carried over as the last step of
        /// Jahreswechsel.
        /// </summary>
        public Boolean KoreAktiv { get; set; }

        /// <summary>
        /// Verbindungsstring zur Datenbank
        /// </summary>
        public string Connectionstring { get; set; }

        /// <summary>
        /// Datenbank-Provider
        /// </summary>
        public cConnection.enProvider Provider { get; set; }

        /// <summary>
        /// Wirtschaftsjahr
        /// </summary>
        public Int32 Wirtschaftsjahr { get; set; }

        /// <summary>
        /// Pflichtkonto Ergebnisvortrag
        /// </summary>
        public Int32 PflichtkontoErgebnisvortrag { get; set; }

        /// <summary>
        /// Pflichtkonto Jahresgewinn-/-verlust
        /// </summary>
        public Int32 PflichtkontoJahresgewinnVerlust { get; set; }

        /// <summary>
        /// Pflichtkonto Saldovortrag Bestandskonten
        /// </summary>
        public Int32 PflichtkontoSaldovortragBestandskonto { get; set; }

        /// <summary>
        /// Pflichtkonto Saldovortrag Kreditoren
        /// </summary>
        public Int32 PflichtkontoSaldovortragKreditoren { get; set; }

        /// <summary>
        /// Pflichtkonto Saldovortrag Debitoren
        /// </summary>
        public Int32 PflichtkontoSaldovortragDebitoren { get; set; }

        /// <summary>
        /// Systembenutzer
        /// </summary>
        public string Systembenutzer { get; set; }

        /// <summary>
        /// Österreichische Version
        /// </summary>
        public bool OesterreichischeVersion { get; set; }

        /// <summary>
        /// Protokolltext
        /// </summary>
        public System.Text.StringBuilder Protokolltext { get; set; }

        /// <summary>
        /// Mandant
        /// </summary>
        public cMandant Mandant { get; set; }

        /// <summary>
        /// Wirtschaftsjahr Von
        /// </summary>
        public DateTime WJNeuVon
        {
            // Start of the new fiscal year. It is stored on the new year record and is also the
            // document date of every opening booking.
            get;
            set;
        }

        /// <summary>
        /// Wirtschaftsjahr Bis
        /// </summary>
        public DateTime WJNeuBis
        {
            // End of the new fiscal year. It is only written to the new year record.
            get;
            set;
        }

        /// <summary>
        /// Fehler aufgetreten
        /// </summary>
        public bool FehlerAufgetreten
        {
            // Set to true by any step that logs an error. Nothing in this class resets it,
            // including Jahreswechsel, so a caller running several changeovers on one instance
            // sees errors from earlier runs too.
            get;
            set;
        }

        public Boolean SaldenNeuBerechnen { get; set; } = true;

        /// <summary>
        /// Read-only view of the new year's number. It gives 0 until Jahreswechsel has created the
        /// year.
        /// </summary>
        public Int32 WirtschaftsjahrNrNeu
        {
            get
            {
                return _wirtschaftsjahrNrNeu;
            }
        }


        #endregion public properties

        #region public methods ...

        /// <summary>
        /// Jahreswechsel
        /// </summary>
        public void Jahreswechsel()
        {
            // A fresh log is started for each run. The private steps append to it, so they depend
            // on this line having run first.
            Protokolltext = new System.Text.StringBuilder();
            // Later steps need the new year's number, so the run stops if it couldn't be created.
            // The reason is already in Protokolltext.
            if (!neuesWirtschaftsjahr())
            {
                return;
            }
            // A missing settings copy also ends the run, before any booking is made.
            if (!einstellungenKopieren())
            {
                return;
            }
            // Opening bookings are posted before the Vorjahr columns are filled. Failed bookings
            // are logged and don't stop the remaining steps.
            ebBuchungenErstellen();
            vorjahressaldenAktualisieren();

            if (PlanwerteEintragen)
            {
                helper = new cJahreswechselHelper();
                helper.ReportProgress += new cJahreswechselHelper.ReportProgressDelegate(helper_ReportProgress);


                // The helper gets the connection string, a date one year before the new start, the
                // old and new year numbers, the client number and the shared log. Its messages
                // land in the same Protokolltext.
                helper.PlanwerteUebernehmenSQLServer(this.Connectionstring, this.WJNeuVon.AddYears(-1), this.Wirtschaftsjahr, this._wirtschaftsjahrNrNeu, this.Mandant.Nr, Protokolltext);
            }
            if (KoreAktiv)
            {
                koreSalden();
            }
        }

        /// <summary>
        /// Stapelbuchungsprüfung
        /// </summary>
        /// <returns></returns>
        public bool StapelbuchungPruefung()
        {
            // Checks whether the source year still has batch bookings for this client. It returns
            // true only when their count is 0, and it does not touch Protokolltext or
            // FehlerAufgetreten.
            using (cConnection connection = new cConnection(Provider, Connectionstring))
            {
                connection.Open();

                using (cCommand command = new cCommand("SELECT COUNT(Nr) AS myCounter FROM Stapel_Buchungen WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr", connection))
                {
                    command.Parameters.Add(new cParameter("@Mandant", Mandant.Nr));
                    command.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr));
                    // VarToInt turns the scalar COUNT result into an integer. Any non-zero count
                    // makes the check fail.
                    if (cHelper.VarToInt(command.ExecuteScalar()) != 0)
                    {
                        return false;
                    }
                    return true;
                }
            }
        }

        #endregion public methods
        #region events ...

        /// <summary>
        /// Raised with short status texts such as "EB-Buchung" plus an account number. Each raise
        /// is skipped when no handler is attached.
        /// </summary>
        public event ReportProgressDelegate ReportProgress;
        public delegate void ReportProgressDelegate(string text);

        #endregion events

        #region private methods ...

        /// <summary>
        /// Relays progress texts from cJahreswechselHelper to this class's own subscribers.
        /// </summary>
        private void helper_ReportProgress(string text)
        {
            ReportProgress?.Invoke(text);
        }

        /// <summary>
        /// Vorjahressalden aktualisieren
        /// </summary>
        private void vorjahressaldenAktualisieren()
        {
            ReportProgress?.Invoke("Vorjahressalden Konteninformation aktualisieren ...");
            using (cConnection conn = new cConnection(Provider, Connectionstring))
            {
                conn.Open();

                // Selects every balance row of the source year with no client filter. The rows are
                // loaded into a DataTable and the reader is closed first, so the same connection
                // is free for the per-row updates.
                using (cCommand cmd = new cCommand("SELECT * FROM Kontensalden WHERE Wirtschaftsjahr=@Wirtschaftsjahr", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr));
                    DbDataReader reader = cmd.ExecuteReader();
                    using (DataTable tabelle = new DataTable())
                    {
                        tabelle.Load(reader);
                        reader.Close();
                        foreach (DataRow row in tabelle.Rows)
                        {
                            // Each row has its own try block: a failure on one account is logged
                            // and the loop goes on with the next.
                            try
                            {
                                Int32 counter = 0;
                                using (cCommand command = new cCommand("UPDATE Kontensalden SET Vorjahressoll=@Vorjahressoll, Vorjahressoll_2=@Vorjahressoll_2, Vorjahreshaben=@Vorjahreshaben, Vorjahreshaben_2=@Vorjahreshaben_2 WHERE KontoNr=@KontoNr AND Wirtschaftsjahr=@Wirtschaftsjahr", conn))
                                {
                                    command.Parameters.Add(new cParameter("@Vorjahressoll", cHelper.Round(cHelper.VarToDbl(row["Anfangssoll"]) + cHelper.VarToDbl(row["Soll"]), 2)));
                                    command.Parameters.Add(new cParameter("@Vorjahressoll_2", cHelper.Round(cHelper.VarToDbl(row["Anfangssoll_2"]) + cHelper.VarToDbl(row["Soll_2"]), 2)));
                                    command.Parameters.Add(new cParameter("@Vorjahreshaben", cHelper.Round(cHelper.VarToDbl(row["Anfangshaben"]) + cHelper.VarToDbl(row["Haben"]), 2)));
                                    command.Parameters.Add(new cParameter("@Vorjahreshaben_2", cHelper.Round(cHelper.VarToDbl(row["Anfangshaben_2"]) + cHelper.VarToDbl(row["Haben_2"]), 2)));
                                    command.Parameters.Add(new cParameter("@KontoNr", cHelper.VarToInt(row["KontoNr"])));
                                    // The source row is read from the old year, but the update
                                    // targets the new year's row for the same account.
                                    command.Parameters.Add(new cParameter("@Wirtschaftsjahr", WirtschaftsjahrNrNeu));
                                    counter = command.ExecuteNonQuery();
                                }
                                // ExecuteNonQuery returning 0 means the new year has no balance
                                // row for this account yet. A row with the same four values is
                                // then created through cKontensaldo instead.
                                if (counter == 0)
                                {
                                    new cKontensaldo(Connectionstring, Provider)
                                    {
                                        Vorjahressoll = cHelper.Round(cHelper.VarToDbl(row["Anfangssoll"]) + cHelper.VarToDbl(row["Soll"]), 2),
                                        Vorjahressoll_2 = cHelper.Round(cHelper.VarToDbl(row["Anfangssoll_2"]) + cHelper.VarToDbl(row["Soll_2"]), 2),
                                        Vorjahreshaben = cHelper.Round(cHelper.VarToDbl(row["Anfangshaben"]) + cHelper.VarToDbl(row["Haben"]), 2),
                                        Vorjahreshaben_2 = cHelper.Round(cHelper.VarToDbl(row["Anfangshaben_2"]) + cHelper.VarToDbl(row["Haben_2"]), 2),
                                        KontoNr = cHelper.VarToInt(row["KontoNr"]),
                                        Wirtschaftsjahr = this.WirtschaftsjahrNrNeu
                                    }.SaveToDB();
                                }
                            }
                            catch (Exception ex)
                            {
                                Protokolltext.Append("Fehler beim Aktualisieren der Vorjahressalden - " + ex.Message);
                                FehlerAufgetreten = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// KORE Salden holen
        /// </summary>
        private void koreSalden()
        {
            // A single try wraps both passes, so an error during cost centres also skips the cost
            // units. One message is logged for either case.
            try
            {
                using (cConnection conn = new cConnection(Provider, Connectionstring))
                {
                    conn.Open();
                    for (Int32 i = 0; i <= 1; i++)
                    {
                        String tblName = i == 0 ? "Kostenstellen" : "Kostentraeger";
                        String tblNameSaldo = i == 0 ? "Kostenstellensalden" : "Kostentraegersalden";
                        // Only the table names are put into the statement text; client and year go
                        // in as parameters. The joined master Nr is aliased myNr so both passes
                        // can read it under one name.
                        String statement = "SELECT " + tblName + ".Nr AS myNr, Saldo_beibehalten, Vorjahressoll, Vorjahreshaben, Haben, Soll FROM " + tblName + " INNER JOIN ";
                        if (i == 0)
                        {
                            statement += "Kostenstellensalden ON Kostenstellen.Nr = Kostenstellensalden.KostenstelleNr";
                        }
                        else
                        {
                            statement += "Kostentraegersalden ON Kostentraeger.Nr = Kostentraegersalden.KostentraegerNr";
                        }
                        statement += " WHERE " + tblName + ".Mandant=@Mandant AND " + tblNameSaldo + ".Wirtschaftsjahr=@Wirtschaftsjahr";
                        using (cCommand cmd = new cCommand(statement, conn))
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant.Nr));
                            cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr));

                            DbDataReader reader = cmd.ExecuteReader();
                            using (DataTable tabelle = new DataTable())
                            {
                                tabelle.Load(reader);
                                reader.Close();

                                Double vorjahressoll = 0.0;
                                Double vorjahreshaben = 0.0;
                                foreach (DataRow row in tabelle.Rows)
                                {
                                    // Example: Vorjahressoll 400.00 and Soll 150.255 give 550.26
                                    // (rounded to 2 places), provided Saldo_beibehalten is true.
                                    if (cHelper.VarToBool(row["Saldo_beibehalten"]))
                                    {
                                        vorjahressoll = cHelper.Round(cHelper.VarToDbl(row["Vorjahressoll"]) + cHelper.VarToDbl(row["Soll"]), 2);
                                        vorjahreshaben = cHelper.Round(cHelper.VarToDbl(row["Vorjahreshaben"]) + cHelper.VarToDbl(row["Haben"]), 2);
                                    }
                                    else
                                    {
                                        vorjahressoll = 0.0;
                                        vorjahreshaben = 0.0;
                                    }

                                    if (i == 0)
                                    {
                                        // SaveToDB is handed the open connection of this method
                                        // rather than opening its own.
                                        new KoRe.cKostenstelleSaldo(this.Connectionstring, this.Provider)
                                        {
                                            Vorjahressoll = vorjahressoll,
                                            Vorjahreshaben = vorjahreshaben,
                                            KostenstelleNr = cHelper.VarToInt(row["myNr"]),
                                            Wirtschaftsjahr = this._wirtschaftsjahrNrNeu
                                        }.SaveToDB(conn);
                                    }
                                    else
                                    {
                                        new KoRe.cKostentraegerSaldo(this.Connectionstring, this.Provider)
                                        {
                                            Vorjahressoll = vorjahressoll,
                                            Vorjahreshaben = vorjahreshaben,
                                            KostentraegerNr = cHelper.VarToInt(row["myNr"]),
                                            Wirtschaftsjahr = this._wirtschaftsjahrNrNeu
                                        }.SaveToDB(conn);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Protokolltext.Append("Fehler beim Übernehmen der KORE Salden - " + ex.Message);
                FehlerAufgetreten = true;
            }
        }

        /// <summary>
        /// neues Wirtschaftsjahr anlegen
        /// </summary>
        /// <returns></returns>
        private bool neuesWirtschaftsjahr()
        {
            try
            {
                cWirtschaftsjahr wirtschaftsjahr = new cWirtschaftsjahr(Connectionstring, Provider);
                ListDictionary lst = new ListDictionary();
                lst.Add("Nr", Wirtschaftsjahr);
                wirtschaftsjahr.LoadFromDB(null, lst);
                wirtschaftsjahr.Geladen = false;
                wirtschaftsjahr.Von = WJNeuVon;
                wirtschaftsjahr.Bis = WJNeuBis;
                wirtschaftsjahr.SaveToDB();

                _wirtschaftsjahrNrNeu = wirtschaftsjahr.Nr;

                return true;
            }
            catch (Exception ex)
            {
                Protokolltext.Append("Fehler beim Anlegen des neuen Wirtschaftsjahr Datensatzes - " + ex.Message);
                FehlerAufgetreten = true;
                return false;
            }
        }

        /// <summary>
        /// Einstellung kopieren
        /// </summary>
        /// <returns></returns>
        private bool einstellungenKopieren()
        {
            try
            {
                using (cConnection conn = new cConnection(Provider, Connectionstring))
                {
                    conn.Open();
                    using (cCommand cmd = new cCommand("SELECT * FROM Einstellungen WHERE Wirtschaftsjahr=@Wirtschaftsjahr AND Mandant=@Mandant", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr));
                        cmd.Parameters.Add(new cParameter("@Mandant", Mandant.Nr));
                        using (cDataAdapter adapter = new cDataAdapter(cmd))
                        {
                            using (cCommandBuilder cmdBuilder = new cCommandBuilder(adapter))
                            {
                                using (DataSet dataset = new DataSet())
                                {
                                    adapter.Fill(dataset);
                                    DataRow newRow = dataset.Tables[0].NewRow();
                                    // Only the first row read is used as the template. If the
                                    // source year has no settings row, this indexing throws; the
                                    // catch logs it and the run stops.
                                    DataRow oldRow = dataset.Tables[0].Rows[0];

                                    foreach (DataColumn column in dataset.Tables[0].Columns)
                                    {
                                        switch (column.ColumnName)
                                        {
                                            case "Nr":
                                            case "Buchungssperre":
                                            case "USt_VA_erfolgte_bis":
                                                break;
                                            case "Wirtschaftsjahr":
                                                newRow[column.ColumnName] = _wirtschaftsjahrNrNeu;
                                                break;
                                            default:
                                                newRow[column.ColumnName] = oldRow[column.ColumnName];
                                                break;
                                        }
                                    }
                                    dataset.Tables[0].Rows.Add(newRow);
                                    adapter.Update(dataset);
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Protokolltext.Append("Fehler beim Kopieren der Einstellungen - " + ex.Message);
                FehlerAufgetreten = true;
                return false;
            }
        }

        /// <summary>
        /// Konten für EB-Buchungen ermitteln.
        /// </summary>
        /// <returns></returns>
        private DataTable kontenFuerEBBuchungenErmitteln()
        {
            System.Text.StringBuilder myStatement = new System.Text.StringBuilder();
            myStatement.Append(" WHERE ");
            myStatement.Append("(Konten.Nr<>@GewinnVerlustvortrag AND Konten.Nr<>@PflichtkontoGewinnVerlust AND Konten.Nr<>@SaldovortragBestandskonten AND Konten.Nr<>@SaldovortragDebitor AND Konten.Nr<>@SaldovortragKreditor) AND ");

            // Example: with BestandskontenEroeffnen and DebitorenEroeffnen set, the kind filter
            // becomes "(Sachkontoart=@Bestandskonto OR … Sachkontoart=@Einfuhrumsatzsteuer OR
            // (Sachkontoart=@Debitorenkonto))", with one closing parenthesis from each of the two
            // later checks.
            if (BestandskontenEroeffnen || NurZahlungsmittelkontenEroeffnen)
            {
                if (!NurZahlungsmittelkontenEroeffnen)
                {
                    myStatement.Append("(Sachkontoart=@Bestandskonto OR Sachkontoart=@Bank OR Sachkontoart=@Kasse OR Sachkontoart=@Vorsteuer OR Sachkontoart=@Umsatzsteuer OR Sachkontoart=@VorsteuerEU OR ");
                    myStatement.Append("Sachkontoart=@UmsatzsteuerEU OR Sachkontoart=@VorsteuerBauleistungen OR Sachkontoart=@UmsatzsteuerBauleistungen OR Sachkontoart=@Einfuhrumsatzsteuer");
                }
                else
                {
                    myStatement.Append("(Sachkontoart=@Bank OR Sachkontoart=@Kasse");
                }
            }
            if (DebitorenEroeffnen)
            {
                if (BestandskontenEroeffnen || NurZahlungsmittelkontenEroeffnen)
                {
                    myStatement.Append(" OR ");
                }
                myStatement.Append(" (Sachkontoart=@Debitorenkonto");
            }
            if (KreditorenEroeffnen)
            {
                if (BestandskontenEroeffnen || NurZahlungsmittelkontenEroeffnen || DebitorenEroeffnen)
                {
                    myStatement.Append(" OR ");
                }
                myStatement.Append(" Sachkontoart=@Kreditorenkonto");
            }
            if (DebitorenEroeffnen || KreditorenEroeffnen)
            {
                myStatement.Append(")");
            }
            if (BestandskontenEroeffnen || NurZahlungsmittelkontenEroeffnen)
            {
                myStatement.Append(")");
            }

            myStatement.Append(" AND (Mandant=@Mandant AND Kontensalden.Wirtschaftsjahr=@Wirtschaftsjahr)");

            DataTable tabelle = new DataTable();

            try
            {
                using (cConnection conn = new cConnection(Provider, Connectionstring))
                {
                    conn.Open();
                    using (cCommand cmd = new cCommand("SELECT Konten.Nr, Kontonummer, Sachkontoart, Waehrungennr, Anfangshaben, Anfangshaben_2, Haben, Haben_2, Anfangssoll, Anfangssoll_2, Soll, Soll_2 FROM Konten INNER JOIN Kontensalden ON Konten.Nr=Kontensalden.KontoNr" + myStatement.ToString() + " ORDER BY Kontonummer", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@GewinnVerlustvortrag", PflichtkontoErgebnisvortrag));
                        cmd.Parameters.Add(new cParameter("@PflichtkontoGewinnVerlust", PflichtkontoJahresgewinnVerlust));
                        cmd.Parameters.Add(new cParameter("@SaldovortragBestandskonten", PflichtkontoSaldovortragBestandskonto));
                        cmd.Parameters.Add(new cParameter("@SaldovortragDebitor", PflichtkontoSaldovortragDebitoren));
                        cmd.Parameters.Add(new cParameter("@SaldovortragKreditor", PflichtkontoSaldovortragKreditoren));
                        // The parameters added here mirror the branches that built the WHERE text.
                        // A placeholder added there without its parameter here, or the other way
                        // round, makes the command fail, and the catch below turns that into a
                        // null result.
                        if (BestandskontenEroeffnen || NurZahlungsmittelkontenEroeffnen)
                        {
                            if (!NurZahlungsmittelkontenEroeffnen)
                            {
                                cmd.Parameters.Add(new cParameter("@Bestandskonto", (Int32)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto));
                                cmd.Parameters.Add(new cParameter("@Bank", (Int32)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank));
                                cmd.Parameters.Add(new cParameter("@Kasse", (Int32)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse));
                                cmd.Parameters.Add(new cParameter("@Vorsteuer", (Int32)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto));
                                cmd.Parameters.Add(new cParameter("@Umsatzsteuer", (Int32)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto));
                                cmd.Parameters.Add(new cParameter("@VorsteuerEU", (Int32)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_EU));
                                cmd.Parameters.Add(new cParameter("@UmsatzsteuerEU", (Int32)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_EU));
                                cmd.Parameters.Add(new cParameter("@VorsteuerBauleistungen", (Int32)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_Bauleistungen));
                                cmd.Parameters.Add(new cParameter("@UmsatzsteuerBauleistungen", (Int32)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_Bauleistungen));
                                cmd.Parameters.Add(new cParameter("@Einfuhrumsatzsteuer", (Int32)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto));
                            }
                            else
                            {
                                cmd.Parameters.Add(new cParameter("@Bank", (Int32)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank));
                                cmd.Parameters.Add(new cParameter("@Kasse", (Int32)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse));
                            }
                        }
                        if (DebitorenEroeffnen)
                        {
                            cmd.Parameters.Add(new cParameter("@Debitorenkonto", (Int32)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto));
                        }
                        if (KreditorenEroeffnen)
                        {
                            cmd.Parameters.Add(new cParameter("@Kreditorenkonto", (Int32)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto));
                        }
                        cmd.Parameters.Add(new cParameter("@Mandant", Mandant.Nr));
                        cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr));
                        DbDataReader reader = cmd.ExecuteReader();
                        tabelle.Load(reader);
                        reader.Close();
                    }
                }
                return tabelle;
            }
            catch (Exception ex)
            {
                Protokolltext.Append("Fehler beim Ermitteln der Konten für EB-Buchungen - " + ex.Message);
                FehlerAufgetreten = true;
                return null;
            }
        }

        /// <summary>
        /// Stores the source year's profit or loss as the Vorjahr value of
        /// PflichtkontoJahresgewinnVerlust in the new year, in both currency columns. A positive
        /// amount goes to Vorjahreshaben. Zero or a negative amount goes to Vorjahressoll as an
        /// absolute value, so -1200.50 is stored as Vorjahressoll 1200.50.
        /// </summary>
        private void gewinnVerlustSaldoVortragen(Double guv)
        {
            cKontensaldo saldo = new cKontensaldo(Connectionstring, Provider);
            if (guv > 0)
            {
                saldo.Vorjahreshaben = guv;
                saldo.Vorjahreshaben_2 = guv;
            }
            else
            {
                saldo.Vorjahressoll = Math.Abs(guv);
                saldo.Vorjahressoll_2 = Math.Abs(guv);
            }
            saldo.KontoNr = PflichtkontoJahresgewinnVerlust;
            saldo.Wirtschaftsjahr = this._wirtschaftsjahrNrNeu;
            saldo.SaveToDB();
        }

        /// <summary>
        /// EB-Buchungen erstellen
        /// </summary>
        /// <returns></returns>
        private void ebBuchungenErstellen()
        {
            Int32 lfd = 1;
            DataTable tabelle;

            try
            {
                // The carry-forward booking to the result account is only made when full
                // balance-sheet opening is selected, not with the cash-only option.
                if (BestandskontenEroeffnen && !NurZahlungsmittelkontenEroeffnen)
                {
                    using (SMSDatenbank smsdb = new SMSDatenbank())
                    {
                        smsdb.Mandant = Mandant.Nr;
                        smsdb.Wirtschaftsjahr = _wirtschaftsjahrNrNeu;

                        smsdb.Conn = new cConnection(Provider, Connectionstring);
                        smsdb.Conn.Open();

                        ReportProgress?.Invoke("EB-Buchung " + kontonummerErmitteln(PflichtkontoErgebnisvortrag, smsdb.Conn));

                        // guv is income plus expense accounts, Haben minus Soll. It is stored
                        // unchanged in the new year's balance row before the result account's own
                        // old balance is added to it below.
                        Double guv = this.gewinnVerlustAktuelleProgrammdatenbank();
                        this.gewinnVerlustSaldoVortragen(guv);

                        cKontensaldo kontosaldo = new cKontensaldo(Connectionstring, Provider);
                        Double saldoBisherZuUebertragen = kontosaldo.SaldoErmitteln(PflichtkontoErgebnisvortrag, this.Wirtschaftsjahr);
                        // Example: guv 5000.00 and a prior balance of -2000.00 give 3000.00. That
                        // is positive, so the result account is credited 3000.00 and the
                        // balance-sheet carry-forward account is debited.
                        guv = cHelper.Round(guv + saldoBisherZuUebertragen, 2);

                        PribeRel.Buchen.cBuchung BuchungNeu = new Buchen.cBuchung(smsdb);
                        BuchungNeu.Systembenutzer = this.Systembenutzer;

                        BuchungNeu.Belegdatum = this.WJNeuVon;
                        BuchungNeu.Buchungszeilen = new List<Buchen.cBuchungszeile>();
                        BuchungNeu.Systembenutzer = this.Systembenutzer;
                        BuchungNeu.Oesterreich = this.OesterreichischeVersion;
                        BuchungNeu.KeineOPVerwaltung = true;

                        Buchen.cBuchungszeile BuchungszeileNeu = new Buchen.cBuchungszeile();
                        // Daten der Zeile zuweisen
                        BuchungszeileNeu.datenbank = smsdb;
                        BuchungszeileNeu.EBBuchung = true;
                        BuchungszeileNeu.Belegdatum = this.WJNeuVon;
                        BuchungszeileNeu.Belegkreis = "EB";
                        // The "000#" format pads lfd to four digits, so 1 becomes "0001" and 12
                        // becomes "0012".
                        BuchungszeileNeu.Belegnummer = String.Format("{0:000#}", lfd); ;
                        BuchungszeileNeu.Buchungstext = "EB-Buchung";
                        BuchungszeileNeu.Buchungsbetrag = Math.Abs(guv);
                        if (guv > 0)
                        {
                            BuchungszeileNeu.Sollkonto_Nr = this.PflichtkontoSaldovortragBestandskonto;
                            BuchungszeileNeu.Habenkonto_Nr = this.PflichtkontoErgebnisvortrag;
                        }
                        else
                        {
                            BuchungszeileNeu.Sollkonto_Nr = this.PflichtkontoErgebnisvortrag;
                            BuchungszeileNeu.Habenkonto_Nr = this.PflichtkontoSaldovortragBestandskonto;
                        }

                        BuchungNeu.Buchungszeilen.Add(BuchungszeileNeu);

                        string fehlerText = String.Empty;
                        // Verbuchen reports failure through its return value and fehlerText
                        // instead of throwing. The message is logged with the account number
                        // looked up for the result account.
                        if (!BuchungNeu.Verbuchen(true, false, ref fehlerText))
                        {
                            Protokolltext.Append("Konto: " + kontonummerErmitteln(PflichtkontoErgebnisvortrag, smsdb.Conn) + ", Fehler: " + fehlerText);
                            this.FehlerAufgetreten = true;
                        }
                        else
                        {
                            Protokolltext.Append("Konto: " + kontonummerErmitteln(PflichtkontoErgebnisvortrag, smsdb.Conn) + " mit einem Saldo von " + String.Format("{0:n2}", Math.Abs(guv)) + (guv < 0 ? " S" : " H") + " eröffnet");
                            lfd++;
                        }
                        Protokolltext.Append(Environment.NewLine);

                        smsdb.Conn.Close();

                    }
                }
            }
            catch (Exception ex)
            {
                this.Protokolltext.Append("Fehler beim Erstellen der GuV Vortragsbuchung - " + ex.Message);
                this.FehlerAufgetreten = true;
                return;
            }

            // Runs only if the carry-forward block above finished without an exception, or was
            // skipped because of the flags.
            tabelle = kontenFuerEBBuchungenErmitteln();
            if (tabelle == null)
            {
                return;
            }


            Double saldo;
            foreach (DataRow Row in tabelle.Rows)
            {
                // saldo is Haben minus Soll, both including opening values. Positive means a
                // credit balance, and accounts whose balance is exactly 0 after rounding get no
                // booking. Example: Anfangshaben 0, Haben 500.00, Anfangssoll 0, Soll 200.00 give
                // 300.00.
                saldo = cHelper.Round(cHelper.VarToDbl(Row["Anfangshaben"]) + cHelper.VarToDbl(Row["Haben"]) - cHelper.VarToDbl(Row["Anfangssoll"]) - cHelper.VarToDbl(Row["Soll"]), 2);
                if (saldo != 0)
                {
                    ReportProgress?.Invoke("EB-Buchung " + cHelper.VarToString(Row["Kontonummer"]));
                    // Every account gets its own SMSDatenbank with a freshly opened connection,
                    // set to this client and the new year, and closed after its single booking.
                    using (SMSDatenbank smsdb = new SMSDatenbank())
                    {
                        smsdb.Conn = new cConnection(Provider, Connectionstring);
                        smsdb.Conn.Open();

                        smsdb.Mandant = Mandant.Nr;
                        smsdb.Wirtschaftsjahr = _wirtschaftsjahrNrNeu;

                        PribeRel.Buchen.cBuchung buchungNeu = new Buchen.cBuchung(smsdb);
                        buchungNeu.Systembenutzer = this.Systembenutzer;

                        buchungNeu.Belegdatum = this.WJNeuVon;
                        buchungNeu.Buchungszeilen = new List<Buchen.cBuchungszeile>();
                        buchungNeu.Systembenutzer = this.Systembenutzer;
                        buchungNeu.Oesterreich = this.OesterreichischeVersion;
                        buchungNeu.KeineOPVerwaltung = true;

                        Buchen.cBuchungszeile buchungszeileNeu = new Buchen.cBuchungszeile();
                        // Daten der Zeile zuweisen
                        buchungszeileNeu.datenbank = smsdb;
                        buchungszeileNeu.EBBuchung = true;
                        buchungszeileNeu.Belegdatum = this.WJNeuVon;
                        buchungszeileNeu.Belegkreis = "EB";
                        buchungszeileNeu.Belegnummer = String.Format("{0:000#}", lfd); ;
                        buchungszeileNeu.Buchungstext = "EB-Buchung";

                        // For accounts with a currency number, the rate is the ratio of the
                        // second-currency balance to the main balance, rounded to 15 places. For
                        // example, 110.00 against 100.00 gives 1.1. A zero second-currency balance
                        // leaves the rate at 1.0.
                        if (cHelper.VarToInt(Row["Waehrungennr"]) != 0)
                        {

                            Double kursMain = 1.0;
                            Double saldoMain = cHelper.Round(cHelper.VarToDbl(Row["Anfangshaben_2"]) + cHelper.VarToDbl(Row["Haben_2"]) - cHelper.VarToDbl(Row["Anfangssoll_2"]) - cHelper.VarToDbl(Row["Soll_2"]), 2);
                            if (saldoMain != 0)
                            {
                                kursMain = cHelper.Round(Math.Abs(saldoMain) / Math.Abs(saldo), 15);
                            }
                            buchungszeileNeu.Kurs = kursMain;
                        }


                        // The amount is always positive; the sign of saldo only decides the side.
                        // A credit balance is credited to the account itself against the matching
                        // carry-forward account, and a debit balance is booked the other way
                        // round.
                        buchungszeileNeu.Buchungsbetrag = Math.Abs(saldo);
                        if (saldo > 0)
                        {
                            // The carry-forward account depends on the kind of account: debtors
                            // and creditors have their own, and every other kind uses the
                            // balance-sheet one.
                            switch (cHelper.VarToInt(Row["Sachkontoart"]))
                            {
                                case (Int32)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto:
                                    buchungszeileNeu.Sollkonto_Nr = this.PflichtkontoSaldovortragDebitoren;
                                    break;
                                case (Int32)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto:
                                    buchungszeileNeu.Sollkonto_Nr = this.PflichtkontoSaldovortragKreditoren;
                                    break;
                                default:
                                    buchungszeileNeu.Sollkonto_Nr = this.PflichtkontoSaldovortragBestandskonto;
                                    break;
                            }
                            buchungszeileNeu.Habenkonto_Nr = cHelper.VarToInt(Row["Nr"]);
                        }
                        else
                        {
                            buchungszeileNeu.Sollkonto_Nr = cHelper.VarToInt(Row["Nr"]);
                            switch (cHelper.VarToInt(Row["Sachkontoart"]))
                            {
                                case (Int32)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto:
                                    buchungszeileNeu.Habenkonto_Nr = this.PflichtkontoSaldovortragDebitoren;
                                    break;
                                case (Int32)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto:
                                    buchungszeileNeu.Habenkonto_Nr = this.PflichtkontoSaldovortragKreditoren;
                                    break;
                                default:
                                    buchungszeileNeu.Habenkonto_Nr = this.PflichtkontoSaldovortragBestandskonto;
                                    break;
                            }
                        }

                        buchungNeu.Buchungszeilen.Add(buchungszeileNeu);

                        string fehlerText = String.Empty;
                        if (!buchungNeu.Verbuchen(true, false, ref fehlerText))
                        {
                            Protokolltext.Append("Konto: " + cHelper.VarToString(Row["Kontonummer"]) + ", Fehler: " + fehlerText);
                            this.FehlerAufgetreten = true;
                        }
                        else
                        {
                            // The log entry marks negative balances with " S" and all others with
                            // " H", and prints the absolute amount with two decimals.
                            Protokolltext.Append("Konto: " + cHelper.VarToString(Row["Kontonummer"]) + " mit einem Saldo von " + String.Format("{0:n2}", Math.Abs(saldo)) + (saldo < 0 ? " S" : " H") + " eröffnet");
                            lfd++;
                        }
                        Protokolltext.Append(Environment.NewLine);

                        smsdb.Conn.Close();


                    }

                }

            }
        }

        /// <summary>
        /// Kontonummer zu einer Kontonr ermitteln
        /// </summary>
        /// <param name="kontonr"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        private string kontonummerErmitteln(Int32 kontonr, cConnection conn)
        {
            cSachkonto sachkonto = new cSachkonto(this.Connectionstring, this.Provider);
            ListDictionary list = new ListDictionary();
            list.Add("Nr", kontonr);
            list.Add("Mandant", this.Mandant.Nr);
            DataTable tabelle = sachkonto.ErmittleTabellenWerte(list, new String[] { "Kontonummer" });
            if (tabelle.Rows.Count > 0)
            {
                return cHelper.VarToString(tabelle.Rows[0]["Kontonummer"]);
            }
            return String.Empty;
        }

        /// <summary>
        /// Computes the source year's result for this client from all income and expense accounts:
        /// opening plus movement on the Haben side, minus the same on the Soll side, rounded to 2
        /// places. For example, Haben totals of 80000.00 and Soll totals of 65000.00 give a profit
        /// of 15000.00. It returns 0.0 if the reader yields no row.
        /// </summary>
        private Double gewinnVerlustAktuelleProgrammdatenbank()
        {
            Double gewinnVerlust = 0.0;
            using (cConnection conn = new cConnection(Provider, Connectionstring))
            {
                conn.Open();
                using (cCommand command = new cCommand("SELECT SUM(Anfangshaben) AS sumAnfangshaben, SUM(Haben) AS sumHaben, SUM(Anfangssoll) AS sumAnfangssoll, SUM(Soll) AS sumSoll FROM Kontensalden INNER JOIN Konten ON Kontensalden.KontoNr = Konten.Nr WHERE (Konten.Sachkontoart=@Ertragskonto OR Konten.Sachkontoart=@Aufwandskonto) AND Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr", conn))
                {
                    command.Parameters.Add(new cParameter("@Ertragskonto", (Int32)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto));
                    command.Parameters.Add(new cParameter("@Aufwandskonto", (Int32)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto));
                    command.Parameters.Add(new cParameter("@Mandant", Mandant.Nr));
                    command.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr));

                    DbDataReader reader = command.ExecuteReader();
                    if (reader.HasRows)
                    {
                        reader.Read();

                        gewinnVerlust = cHelper.Round(cHelper.VarToDbl(reader["sumAnfangshaben"]) + cHelper.VarToDbl(reader["sumHaben"]) - (cHelper.VarToDbl(reader["sumAnfangssoll"]) + cHelper.VarToDbl(reader["sumSoll"])), 2);
                    }
                    reader.Close();
                }
            }

            return gewinnVerlust;
        }

        #endregion private methods
    }
}
