/*
 * Pushes one fixed asset from the bookkeeping side into a separate Access depreciation database,
 * or removes it from there. The caller first fills the public properties, then calls Anlegen or
 * Loeschen. Anlegen opens a single Access connection and first makes sure the supplier, the
 * expense account, the asset account and, with cost accounting active, the cost centre exist
 * there. Missing entries are created from the bookkeeping data, and their keys are kept in private
 * fields. It then inserts or updates the Anlage row, reading those fields and the loaded creditor.
 * Loeschen checks the file and the row before deleting.
 */
using QuavoLix;
using System;
using System.Data;
using System.IO;
using System.Collections.Specialized;

using RalvaFen;
using PribeRel.KoRe;

namespace PribeRel.Buchen
{
    public class cAfASchnittstelleAktion
    {
        #region Felder

        /// <summary>
        /// Filled by afaStammdatenErfassen and read by afaAnlagegutErfassen for the supplier name
        /// and street, so the two must run in that order.
        /// </summary>
        private cKreditor kreditor;
        /// <summary>
        /// Keys inside the depreciation database, not the bookkeeping numbers. They are set during
        /// Anlegen and keep their values on the instance between calls.
        /// </summary>
        private int afaLieferantNr;
        private int afaKontoNr;
        private int afaKostenstelleNr;
        private int afaAnlagekontoNr;

        #endregion

        #region Properties

        public cConnection.enProvider Provider { get; set; }

        public string Connectionstring { get; set; }

        public string KoreConnectionstring { get; set; }

        public bool KoreAktiv { get; set; }

        public string AfADatenbank { get; set; }

        public int AfaNr { get; set; }

        public string InventarNr { get; set; }

        public string Bezeichnung { get; set; }

        public DateTime? Anschaffungsdatum { get; set; }

        public DateTime? Inbetriebnahmedatum { get; set; }

        public string Anlagekonto { get; set; }

        public string AfAKonto { get; set; }

        public string Kostenstelle { get; set; }

        public int? Standort { get; set; }

        public string Lieferant { get; set; }

        public int AfAArt { get; set; }

        public double Kosten { get; set; }

        public double Nutzungsdauer { get; set; }

        public double AFASatz { get; set; }

        public string Bemerkung { get; set; }

        public string SystembenutzerBezeichnung { get; set; }

        #endregion

        #region Konstruktor

        public cAfASchnittstelleAktion()
        {
        }

        #endregion

        /// <summary>
        /// Fails with an exception, not a return value, when the path is empty, the file is
        /// missing, or no Anlage row has lfNr equal to AfaNr.
        /// </summary>
        public void Loeschen()
        {
            if (string.IsNullOrEmpty(this.AfADatenbank))
            {
                throw new Exception("Das Anlagegut in der AfA konnte nicht gelöscht werden da keine AfA Datei angegeben wurde!");
            }
            else if (!File.Exists(this.AfADatenbank))
            {
                throw new Exception("Das Anlagegut in der AfA konnte nicht gelöscht werden da die angegebene AfA Datei nicht gefunden werden konnte!");
            }

            // Always opens as Access, whatever Provider holds, because Provider describes the
            // bookkeeping database only.
            using (cConnection conn = new cConnection(cConnection.enProvider.Access, cHelper.BuildConnectionStringWithoutPassword(this.AfADatenbank)))
            {
                conn.Open();

                using (cCommand comm = new cCommand("SELECT COUNT(lfNr) FROM Anlage WHERE lfNr=@Nr", conn))
                {
                    comm.Parameters.Add(new cParameter("@Nr", this.AfaNr));

                    // A count of 0 means there is nothing to delete, and it is reported as an
                    // error rather than ignored.
                    if (cHelper.VarToInt(comm.ExecuteScalar()) == 0)
                    {
                        throw new Exception("Das Anlagegut in der Afa konnte nicht gelöscht werden da die betroffene Anlage nicht in der angegebenen AfA Datei gefunden wurde");
                    }
                }
                using (cCommand comm = new cCommand("DELETE * FROM Anlage WHERE lfNr=@Nr", conn))
                {
                    comm.Parameters.Add(new cParameter("@Nr", this.AfaNr));

                    comm.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Neither AfADatenbank nor the file is checked here, unlike in Loeschen. The master-data
        /// step must come first because the asset row uses the keys it sets.
        /// </summary>
        public void Anlegen()
        {
            using (cConnection conn = new cConnection(cConnection.enProvider.Access, cHelper.BuildConnectionStringWithoutPassword(this.AfADatenbank)))
            {
                conn.Open();

                this.afaStammdatenErfassen(conn);
                this.afaAnlagegutErfassen(conn);
            }
        }

        #region Private

        private void afaAnlagegutErfassen(cConnection connAfa)
        {
            // Stays 0 if the Einstellungen query returns nothing that converts to a number.
            double dblErinnerungswert = 0;

            using (cCommand commAfa2 = new cCommand("SELECT ErinnerungswertEuro FROM Einstellungen", connAfa))
            {
                dblErinnerungswert = cHelper.VarToDbl(commAfa2.ExecuteScalar());
            }

            // Loads the existing row for AfaNr so that the same code path can either update it or
            // start a new one.
            using (cCommand commAfa = new cCommand("SELECT * FROM Anlage WHERE Lfnr=@Lfnr", connAfa))
            {
                commAfa.Parameters.Add(new cParameter("@Lfnr", AfaNr));

                using (cDataAdapter adaAfa = new cDataAdapter(commAfa))
                {
                    // The command builder derives the INSERT and UPDATE commands that
                    // adaAfa.Update needs from this SELECT.
                    using (cCommandBuilder comBuild = new cCommandBuilder(adaAfa))
                    {
                        using (DataSet dstAfa = new DataSet())
                        {
                            adaAfa.Fill(dstAfa);

                            DataRow drAnlage = null;

                            if (dstAfa.Tables[0].Rows.Count == 0)
                            {
                                // NewRow only builds a detached row, so the table still has 0 rows
                                // until it is added further down.
                                drAnlage = dstAfa.Tables[0].NewRow();
                            }
                            else
                            {
                                drAnlage = dstAfa.Tables[0].Rows[0];
                            }

                            drAnlage["InventarNr"] = InventarNr;
                            drAnlage["Bezeichnung"] = Bezeichnung;
                            drAnlage["Buchart"] = "AK";
                            drAnlage["LieferantenName"] = kreditor.Firmenname;
                            drAnlage["LieferantenAdresse"] = kreditor.Strasse;
                            drAnlage["Lieferant"] = this.afaLieferantNr;
                            // The three parallel columns get the same unsigned amount, and the
                            // sign goes to NegativAbschreibung. For example, Kosten -1200 writes
                            // 1200 to each column and sets NegativAbschreibung to true.
                            drAnlage["Kosten_H"] = Math.Abs(this.Kosten);
                            drAnlage["Kosten_S"] = Math.Abs(this.Kosten);
                            drAnlage["Kosten_K"] = Math.Abs(this.Kosten);

                            if (Kosten < 0)
                            {
                                drAnlage["NegativAbschreibung"] = true;
                            }
                            else
                            {
                                drAnlage["NegativAbschreibung"] = false;
                            }

                            // Anschaffungsdatum must be set: reading .Value of a null DateTime?
                            // throws InvalidOperationException.
                            drAnlage["AnschaffungAm"] = this.Anschaffungsdatum.Value;
                            // Without an in-service date, the acquisition date is used for both
                            // columns.
                            if (this.Inbetriebnahmedatum == null)
                            {
                                drAnlage["InbetriebnahmeAm"] = this.Anschaffungsdatum.Value;
                            }
                            else
                            {
                                drAnlage["InbetriebnahmeAm"] = this.Inbetriebnahmedatum.Value;
                            }

                            // As with costs, useful life, method and rate are copied unchanged
                            // into all three parallel column sets.
                            drAnlage["Nutzungsdauer_H"] = this.Nutzungsdauer;
                            drAnlage["Nutzungsdauer_S"] = this.Nutzungsdauer;
                            drAnlage["Nutzungsdauer_K"] = this.Nutzungsdauer;

                            drAnlage["AfAArt_H"] = this.AfAArt;
                            drAnlage["AfAArt_S"] = this.AfAArt;
                            drAnlage["AfAArt_K"] = this.AfAArt;

                            drAnlage["AfASatz_H"] = this.AFASatz;
                            drAnlage["AfASatz_S"] = this.AFASatz;
                            drAnlage["AfASatz_K"] = this.AFASatz;


                            // Keys found or created by afaStammdatenErfassen. afaKostenstelleNr
                            // keeps its earlier value (0 on a fresh instance) when no cost centre
                            // was processed.
                            drAnlage["Konto"] = this.afaAnlagekontoNr;
                            drAnlage["Kostenstelle"] = this.afaKostenstelleNr;
                            drAnlage["Erinnerungswert_H"] = dblErinnerungswert;
                            drAnlage["Erinnerungswert_S"] = dblErinnerungswert;
                            drAnlage["Erinnerungswert_K"] = dblErinnerungswert;
                            drAnlage["DiffSteuerbilanz"] = true;
                            drAnlage["DiffKalkbilanz"] = true;
                            drAnlage["Standort"] = this.Standort;
                            drAnlage["EU_Eingabe"] = -1;
                            drAnlage["GeändertVon"] = SystembenutzerBezeichnung;
                            drAnlage["GeändertAm"] = cHelper.NowOLEDBCompliant();
                            drAnlage["Sollkonto"] = this.afaKontoNr;

                            drAnlage["Bemerkung"] = this.Bemerkung;

                            // Still 0 only for the detached new row, so an existing row is never
                            // added twice.
                            if (dstAfa.Tables[0].Rows.Count == 0)
                            {
                                dstAfa.Tables[0].Rows.Add(drAnlage);
                            }

                            // Writes either an INSERT for the new row or an UPDATE for the loaded
                            // one through the builder's commands.
                            adaAfa.Update(dstAfa);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each of the four blocks follows the same pattern: look up the entry in the depreciation
        /// database, and only if the result is 0, read its name from the bookkeeping side, insert
        /// it, and take MAX of the key column as its key.
        /// </summary>
        private void afaStammdatenErfassen(cConnection connAfa)
        {
            bool lieferantVorhanden = true;

            using (cCommand comm = new cCommand("SELECT COUNT(Nr) FROM Lieferant WHERE Kontonummer=@Kontonummer", connAfa))
            {
                comm.Parameters.Add(new cParameter("@Kontonummer", Lieferant));

                // The result of the COUNT query is stored directly as afaLieferantNr, and 0 marks
                // the supplier as absent.
                this.afaLieferantNr = cHelper.VarToInt(comm.ExecuteScalar());

                if (this.afaLieferantNr == 0)
                {
                    lieferantVorhanden = false;
                }
            }

            // The creditor is loaded even when the supplier already exists, because
            // afaAnlagegutErfassen reads its name and street.
            this.kreditor = new cKreditor(Connectionstring, Provider);

            ListDictionary ld = new ListDictionary();
            ld.Add("Kontonummer", Lieferant);

            this.kreditor.LoadFromDB(null, ld);

            if (!lieferantVorhanden)
            {
                // Copies the creditor's contact data into the depreciation database's supplier
                // table.
                using (cCommand comm = new cCommand("INSERT INTO Lieferant (Name, Anschrift, Ort, Telefon, Telefax, eMail, Kontonummer) VALUES (@Name, @Anschrift, @Ort, @Telefon, @Telefax, @eMail, @Kontonummer)", connAfa))
                {
                    comm.Parameters.Add(new cParameter("@Name", kreditor.Firmenname));
                    comm.Parameters.Add(new cParameter("@Anschrift", kreditor.Strasse));
                    comm.Parameters.Add(new cParameter("@Ort", kreditor.Ort));
                    comm.Parameters.Add(new cParameter("@Telefon", kreditor.Telefon));
                    comm.Parameters.Add(new cParameter("@Telefax", kreditor.Fax));
                    comm.Parameters.Add(new cParameter("@eMail", kreditor.EMailadresse));
                    comm.Parameters.Add(new cParameter("@Kontonummer", kreditor.Kontonummer));
                    

                    comm.ExecuteNonQuery();
                }

                // Reads the largest Nr after the insert and uses it as the new supplier's key.
                using (cCommand comm = new cCommand("SELECT MAX(Nr) FROM Lieferant", connAfa))
                {
                    this.afaLieferantNr = cHelper.VarToInt(comm.ExecuteScalar());
                }
            }

            bool kontoVorhanden = true;

            using (cCommand comm = new cCommand("SELECT COUNT(ID) FROM Sollkonto WHERE Nummer=@Nummer", connAfa))
            {
                // The account text is converted to an integer, because the depreciation database
                // keys accounts by numeric Nummer.
                comm.Parameters.Add(new cParameter("@Nummer", cHelper.VarToInt(AfAKonto)));

                this.afaKontoNr = cHelper.VarToInt(comm.ExecuteScalar());

                if (this.afaKontoNr == 0)
                {
                    kontoVorhanden = false;
                }
            }

            if (!kontoVorhanden)
            {
                cSachkonto afSachk = new cSachkonto(Connectionstring, Provider);

                ld = new ListDictionary();
                ld.Add("Kontonummer", AfAKonto);

                // Reads the account name from the bookkeeping chart of accounts using the text
                // form of AfAKonto, and takes the first returned row.
                string strBezeichnung = cHelper.VarToString(afSachk.ErmittleTabellenWerte(ld, new string[] { "Bezeichnung" }).Rows[0]["Bezeichnung"]);

                using (cCommand comm = new cCommand("INSERT INTO Sollkonto (Nummer, Bezeichnung) VALUES (@Nummer, @Bezeichnung)", connAfa))
                {
                    comm.Parameters.Add(new cParameter("@Name", cHelper.VarToInt(AfAKonto)));
                    comm.Parameters.Add(new cParameter("@Anschrift", strBezeichnung));

                    comm.ExecuteNonQuery();
                }

                // As with the supplier, the highest ID after the insert becomes afaKontoNr, which
                // is later written to Sollkonto of the asset.
                using (cCommand comm = new cCommand("SELECT MAX(ID) FROM Sollkonto", connAfa))
                {
                    this.afaKontoNr = cHelper.VarToInt(comm.ExecuteScalar());
                }
            }

            bool anlagekontoVorhanden = true;

            // Asset accounts live in the Konto table under key Lfnr, separate from the expense
            // accounts in Sollkonto.
            using (cCommand comm = new cCommand("SELECT COUNT(Lfnr) FROM Konto WHERE Nummer=@Nummer", connAfa))
            {
                comm.Parameters.Add(new cParameter("@Nummer", cHelper.VarToInt(Anlagekonto)));

                this.afaAnlagekontoNr = cHelper.VarToInt(comm.ExecuteScalar());

                if (this.afaAnlagekontoNr == 0)
                {
                    anlagekontoVorhanden = false;
                }
            }

            if (!anlagekontoVorhanden)
            {
                cSachkonto afaAnlageSachk = new cSachkonto(this.Connectionstring, this.Provider);

                ld = new ListDictionary();
                ld.Add("Kontonummer", this.Anlagekonto);

                string strAnlageKontoBezeichnung = cHelper.VarToString(afaAnlageSachk.ErmittleTabellenWerte(ld, new string[] { "Bezeichnung" }).Rows[0]["Bezeichnung"]);

                using (cCommand comm = new cCommand("INSERT INTO Konto (Nummer, Bezeichnung) VALUES (@Nummer, @Bezeichnung)", connAfa))
                {
                    comm.Parameters.Add(new cParameter("@Nummer", cHelper.VarToInt(Anlagekonto)));
                    comm.Parameters.Add(new cParameter("@Bezeichnung", strAnlageKontoBezeichnung));

                    comm.ExecuteNonQuery();
                }

                // The highest Lfnr becomes afaAnlagekontoNr, written to the Konto column of the
                // asset row.
                using (cCommand comm = new cCommand("SELECT MAX(Lfnr) FROM Konto", connAfa))
                {
                    this.afaAnlagekontoNr = cHelper.VarToInt(comm.ExecuteScalar());
                }
            }

            // Cost centres are synchronised only with cost accounting active and a non-empty
            // Kostenstelle. Otherwise afaKostenstelleNr is left unchanged.
            if (this.KoreAktiv && !string.IsNullOrEmpty(Kostenstelle))
            {
                bool kostenstellenVorhanden = true;

                using (cCommand comm = new cCommand("SELECT COUNT(Lfnr) FROM Kostenstellen WHERE Nummer=@Nummer", connAfa))
                {
                    comm.Parameters.Add(new cParameter("@Nummer", cHelper.VarToInt(Kostenstelle)));

                    this.afaKostenstelleNr = cHelper.VarToInt(comm.ExecuteScalar());

                    if (this.afaKostenstelleNr == 0)
                    {
                        kostenstellenVorhanden = false;
                    }
                }

                if (!kostenstellenVorhanden)
                {
                    // Uses KoreConnectionstring, not Connectionstring, because cost centre names
                    // come from the cost accounting database.
                    cKostenstelle afaKosten = new cKostenstelle(KoreConnectionstring, Provider);

                    ld = new ListDictionary();
                    ld.Add("Nummer", Kostenstelle);

                    string strKostenBez = cHelper.VarToString(afaKosten.ErmittleTabellenWerte(ld, new string[] { "Bezeichnung" }).Rows[0]["Bezeichnung"]);

                    using (cCommand comm = new cCommand("INSERT INTO Kostenstellen (Bezeichnung, Nummer) VALUES (@Bezeichnung, @Nummer)", connAfa))
                    {
                        comm.Parameters.Add(new cParameter("@Bezeichnung", strKostenBez));
                        comm.Parameters.Add(new cParameter("@Nummer", cHelper.VarToInt(Kostenstelle)));

                        comm.ExecuteNonQuery();
                    }

                    // The highest Lfnr becomes afaKostenstelleNr, written to the Kostenstelle
                    // column of the asset row.
                    using (cCommand comm = new cCommand("SELECT MAX(Lfnr) FROM Kostenstellen", connAfa))
                    {
                        this.afaKostenstelleNr = cHelper.VarToInt(comm.ExecuteScalar());
                    }
                }
            }
        }

        #endregion
    }
}
