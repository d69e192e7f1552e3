/*
 * Builds a VAT cross-check list of cUVPEintrag rows for the period Von..Bis. It sums booking
 * amounts from Buchungen, and from Stapel_Buchungen when Stapelbuchungen is set, per account read
 * from Konten. ErstelleUmsatzsteuerverprobung first writes one Steuerkonten row per output-tax and
 * input-tax account. It then walks the accounts that carry an Umsatzsteuerkennzahl or a posting
 * link and hands each to kontoHinzufuegen, which applies sign and pairing rules and takes its
 * labels from kennzifferEintragen. With Istversteuerung, istversteuerungBeruecksichtigen appends
 * summary rows from payment bookings. The properties must be set before the call, and aktuelleDb
 * keeps the opened database so the closing finally block can reach it.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using RalvaFen;

namespace PribeRel.UVA
{
    /// <summary>
    /// Holds the settings for one run together with the code that evaluates them. An instance is
    /// configured through its properties and then ErstelleUmsatzsteuerverprobung is called. Mandant
    /// and Wirtschaftsjahr can only be set through their setters, because neither constructor takes
    /// them. Each call reassigns the aktuelleDb field, so two concurrent calls on one instance
    /// would share that field.
    /// </summary>
    public sealed class cUmsatzsteuerverprobungAktion
    {
        /// <summary>
        /// Group label for the rows produced by kontoHinzufuegen and for the USt and VSt summary
        /// rows added under Istversteuerung; in these rows Kennziffer holds a formatted code label.
        /// </summary>
        public const string UVPGruppe_UStVAKonten = "UStVA-Konten";
        /// <summary>
        /// Group label for the per-account rows of the output-tax and input-tax sections, whose
        /// Kennziffer holds descriptive text such as Umsatzsteuer or Vorsteuer instead of a code
        /// label.
        /// </summary>
        public const string UVPGruppe_Steuerkonten = "Steuerkonten";

        public DateTime Von { get; set; }
        public DateTime Bis { get; set; }
        /// <summary>
        /// When true, each sum loop runs over both Buchungen and Stapel_Buchungen and adds the two
        /// results. When false, only Buchungen is read.
        /// </summary>
        public bool Stapelbuchungen { get; set; }
        /// <summary>
        /// Only passed on to SMSDatenbank.AktuelleDBVorbereiten; the code here opens no connection
        /// of its own and uses the Conn of the prepared database objects.
        /// </summary>
        public string ConnectionString { get; set; }
        public cConnection.enProvider Provider { get; set; }
        /// <summary>
        /// Turns on the special handling of the two not-yet-due accounts in the tax-account
        /// sections, changes the account selection of the code section, and adds the summary rows
        /// from istversteuerungBeruecksichtigen.
        /// </summary>
        public bool Istversteuerung { get; set; }
        public int IstversteuerungUStNichtFaellig { get; set; }
        /// <summary>
        /// Konten.Nr of the not-yet-due input-tax account, compared with row["Nr"] in the input-tax
        /// section and bound in the input-tax part of istversteuerungBeruecksichtigen.
        /// </summary>
        public int IstversteuerungVStNichtfaellig { get; set; }
        /// <summary>
        /// When false, zero rows are removed from the tax-account sections and zero accounts are
        /// skipped in the code section. The Istversteuerung summary rows are added either way.
        /// </summary>
        public bool NullwerteDrucken { get; set; }
        /// <summary>
        /// Switches kontoHinzufuegen and kennzifferEintragen to the Austrian code tables and is
        /// passed to cHelper.IsUVAKZSpezial. When it is true, the code 63 correction section is
        /// skipped.
        /// </summary>
        public bool Oesterreich { get; set; }

        public string Firmendatenbank { get; set; }
        public int? Mandant { get; set; }
        /// <summary>
        /// Nullable, and only handed to AktuelleDBVorbereiten.
        /// </summary>
        public int? Wirtschaftsjahr { get; set; }

        /// <summary>
        /// Database prepared by the current call. It is kept as a field so the finally block can
        /// close its connection even when a later query throws.
        /// </summary>
        private SMSDatenbank aktuelleDb;

        /// <summary>
        /// Leaves every property at its default. Von, Bis, ConnectionString and Provider are read
        /// by every run and have to be set before ErstelleUmsatzsteuerverprobung is called.
        /// </summary>
        public cUmsatzsteuerverprobungAktion()
        {
        }

        public cUmsatzsteuerverprobungAktion(DateTime von, DateTime bis, bool stapelbuchungen,
            string connectionstring, cConnection.enProvider provider, bool istversteuerung, int istversteuerung_ustnichtfaellig,
            int istversteuerung_vstnichtfaellig, bool nullwertedrucken, bool oesterreich)
        {
            Von = von;
            Bis = bis;
            Stapelbuchungen = stapelbuchungen;
            ConnectionString = connectionstring;
            Provider = provider;
            Istversteuerung = istversteuerung;
            IstversteuerungUStNichtFaellig = istversteuerung_ustnichtfaellig;
            IstversteuerungVStNichtfaellig = istversteuerung_vstnichtfaellig;
            NullwerteDrucken = nullwertedrucken;
            Oesterreich = oesterreich;
        }

        /// <summary>
        /// Runs the whole evaluation and returns the collected rows. Exceptions do not propagate:
        /// any failure sets success to false and error to the exception message. The method then
        /// still returns whatever rows were gathered before the failure, unsorted. On success the
        /// array is ordered by Kontonummer.
        /// </summary>
        public cUVPEintrag[] ErstelleUmsatzsteuerverprobung(ref bool success, ref string error)
        {
            // Databases to evaluate. Each branch below adds exactly one entry, and both loops over
            // this list then run once per entry.
            List<SMSDatenbank> datenbanken = new List<SMSDatenbank>();
            // Shared result list. Every section and istversteuerungBeruecksichtigen append to it,
            // and the sections look up existing rows in it to merge amounts instead of adding
            // duplicates.
            List<cUVPEintrag> eintraege = new List<cUVPEintrag>();

            try
            {
                // Tax rate in percent for the branches that test steuersatz against 0. Those
                // branches scale Vorsteuer or Steuerbetrag by steuersatz / 100. It starts at 0
                // here.
                Double steuersatz = 0;
                // One command variable reused for every query. Commands used to fill a DataSet are
                // disposed explicitly after Fill, and the others are wrapped in using blocks.
                cCommand command = null;

                string[] tabellen;
                // Table list that every sum loop iterates. Each pass repeats its queries with the
                // table name spliced into the SQL text, so both tables must share the column names
                // used below.
                if (Stapelbuchungen)
                {
                    tabellen = new string[2] { "Buchungen", "Stapel_Buchungen" };
                }
                else
                {
                    tabellen = new string[1] { "Buchungen" };
                }


                // Prepares the current database from the connection settings, Mandant and
                // Wirtschaftsjahr; every query below runs on its Conn or on that of the period
                // database derived from it. The result is stored in the field before anything
                // else, so the finally block can close it.
                aktuelleDb = SMSDatenbank.AktuelleDBVorbereiten(ConnectionString,
                                                                   string.Empty,
                                                                   Provider,
                                                                   Mandant,
                                                                   Wirtschaftsjahr,
                                                                   true);

                // For Access, the database covering Von..Bis is located from aktuelleDb and
                // evaluated. Other providers evaluate aktuelleDb directly. The finally block
                // closes aktuelleDb and every list entry.
                if (Provider == cConnection.enProvider.Access)
                {
                    datenbanken.Add(SMSDatenbank.ErmittleDatenbankZuPeriodeAccess(aktuelleDb, Von, Bis, Provider, false));
                }
                else
                {
                    datenbanken.Add(aktuelleDb);
                }

                // Per database, the output-tax accounts are processed first and the input-tax
                // accounts second. Each produces one Steuerkonten row per account, and the
                // optional zero filter runs last.
                foreach (SMSDatenbank db in datenbanken)
                {
                    #region UVA-Konten
                    // UVA-Konten abfragen

                    if (Istversteuerung)
                    {
                        // With Istversteuerung the selection also takes the account whose Nr
                        // equals IstversteuerungUStNichtFaellig, whatever its Sachkontoart.
                        string abfrageUStKonten = string.Empty;

                        if (Provider == cConnection.enProvider.Access)
                        {
                            // Accounts of the three output-tax kinds plus the not-due account,
                            // sorted by Kontonummer. The Access text has no Mandant condition, so
                            // no @Mandant is bound for it.
                            abfrageUStKonten = "SELECT * FROM Konten WHERE (Sachkontoart=@UStKonto OR Nr=@UStNichtfaellig OR Sachkontoart=@Bauleistung OR Sachkontoart=@EU) ORDER BY Kontonummer";
                        }
                        else
                        {
                            // The same selection limited to the Mandant; the parentheses keep all
                            // OR alternatives inside that limit.
                            abfrageUStKonten = "SELECT * FROM Konten WHERE Mandant=@Mandant AND (Sachkontoart=@UStKonto OR Nr=@UStNichtfaellig OR Sachkontoart=@Bauleistung OR Sachkontoart=@EU) ORDER BY Kontonummer";
                        }

                        // Created without using, so it is disposed explicitly right after the
                        // DataSet is filled.
                        command = new cCommand(abfrageUStKonten, db.Conn);

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            // Bound for SQLServer only, to match the Mandant condition in the
                            // non-Access text.
                            command.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        // GetHashCode on an int-based enum yields its numeric value, which is the
                        // number compared with the Sachkontoart column.
                        command.Parameters.Add(new cParameter("@UStKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto.GetHashCode()));
                        command.Parameters.Add(new cParameter("@UStNichtfaellig", IstversteuerungUStNichtFaellig));
                        command.Parameters.Add(new cParameter("@Bauleistung", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_Bauleistungen.GetHashCode()));
                        command.Parameters.Add(new cParameter("@EU", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_EU.GetHashCode()));
                    }
                    else
                    {
                        // Without Istversteuerung only the three output-tax kinds are selected.
                        // The not-due account is then included only if it has one of these kinds.
                        string abfrageUStKonten = string.Empty;

                        if (Provider == cConnection.enProvider.Access)
                        {
                            abfrageUStKonten = "SELECT * FROM Konten WHERE (Sachkontoart=@UStKonto OR Sachkontoart=@Bauleistung OR Sachkontoart=@EU) ORDER BY Kontonummer";
                        }
                        else
                        {
                            abfrageUStKonten = "SELECT * FROM Konten WHERE Mandant=@Mandant AND (Sachkontoart=@UStKonto OR Sachkontoart=@Bauleistung OR Sachkontoart=@EU) ORDER BY Kontonummer";
                        }

                        command = new cCommand(abfrageUStKonten, db.Conn);

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            command.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        command.Parameters.Add(new cParameter("@UStKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto.GetHashCode()));
                        command.Parameters.Add(new cParameter("@Bauleistung", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_Bauleistungen.GetHashCode()));
                        command.Parameters.Add(new cParameter("@EU", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_EU.GetHashCode()));
                    }

                    // Loads all account rows at once and disposes the command before the
                    // per-account queries start on the same connection.
                    DataSet dsKontoArt = new DataSet();
                    cDataAdapter dataAdapter = new cDataAdapter(command);
                    dataAdapter.Fill(dsKontoArt);
                    command.Dispose();

                    // One pass per output-tax account; each pass creates or updates one
                    // Steuerkonten row unless the account is skipped below.
                    foreach (DataRow row in dsKontoArt.Tables[0].Rows)
                    {
                        #region Zahllastkonto
                        // The flag is read from the MOSS column of Konten_Zusatzfelder. A true
                        // value skips the account completely, so it gets no row at all.
                        bool zahllastkonto = false;
                        // Marks that the current query uses the not-due filter, which changes
                        // which parameters are bound.
                        bool ustnichtfaellig = false;

                        // Looks up the account by its Nr; the scalar result goes through
                        // cHelper.VarToBool to become the flag.
                        using (command = new cCommand("SELECT MOSS FROM Konten_Zusatzfelder WHERE KontoNr=@Kontonr", db.Conn))
                        {
                            command.Parameters.Add(new cParameter("@Kontonr", cHelper.VarToInt(row["Nr"])));
                            zahllastkonto = cHelper.VarToBool(command.ExecuteScalar());
                        }
                        #endregion

                        // Accounts without the flag are summed across all tables, with credits
                        // counted positive and debits negative.
                        if (!zahllastkonto)
                        {
                            #region UVAKonten abfragen
                            // UVA-Konten abfragen

                            Double sum = 0;
                            // The sum collects credits minus debits for this account across every
                            // table in tabellen. The where string is rebuilt from scratch for each
                            // query.
                            string where = string.Empty;

                            // For each table, one credit query and one debit query run, both
                            // restricted to the period and to bookings without EBBuchung.
                            for (int i = 0; i <= tabellen.GetUpperBound(0); i++)
                            {
                                where = tabellen[i] + ".Belegdatum>=@Startdatum AND " + tabellen[i] +
                                        ".Belegdatum<=@Enddatum AND Konten_Haben.Nr=" + tabellen[i] +
                                        ".Habenkonto AND Konten_Haben.Nr=@Habenkonto AND " +
                                        "NOT ((Konten_Soll.Sachkontoart=@Bestandskonto OR Konten_Soll.Sachkontoart=@Kreditorenkonto) AND (Konten_Soll.Zahllastkonto=@Zahllastkonto " +
                                        "OR Konten_Soll.Verrechnungskonto_FA=@VerrechnungskontoFA) AND NOT Konten_Soll.Nr IS NULL)";

                                // The default credit filter takes bookings in the period whose
                                // Habenkonto is this account. It excludes those whose debit
                                // account exists, is a Bestandskonto or Kreditorenkonto, and is
                                // flagged Zahllastkonto or Verrechnungskonto_FA. For the not-due
                                // account under Istversteuerung, that filter is replaced here.
                                if (Istversteuerung)
                                {
                                    // The not-due account is matched by Nr. Its replacement filter
                                    // keeps only bookings whose credit account is the not-due
                                    // account and whose Sollkonto finds no row in Konten, which
                                    // makes the LEFT JOIN yield NULL.
                                    if (cHelper.VarToInt(row["Nr"]) == IstversteuerungUStNichtFaellig)
                                    {
                                        ustnichtfaellig = true;

                                        // Access needs the function form ISNULL(column), while the
                                        // other providers use column IS NULL.
                                        if (Provider == cConnection.enProvider.Access)
                                        {
                                            where = tabellen[i] + ".Belegdatum>=@Startdatum AND " + tabellen[i] +
                                                ".Belegdatum<=@Enddatum AND (ISNULL(Konten_Soll.Nr) AND Konten_Haben.Nr=@KontoUStNichtFaellig) ";
                                        }
                                        else
                                        {
                                            where = tabellen[i] + ".Belegdatum>=@Startdatum AND " + tabellen[i] +
                                                ".Belegdatum<=@Enddatum AND (Konten_Soll.Nr IS NULL AND Konten_Haben.Nr=@KontoUStNichtFaellig) ";
                                        }
                                    }
                                }

                                where = where + " AND " + tabellen[i] + ".EBBuchung=" + (Provider == cConnection.enProvider.Access ? "FALSE" : "0");

                                // Both joins are LEFT JOINs, so bookings whose debit or credit
                                // account has no Konten row stay in the result with NULL columns;
                                // the not-due filter relies on this. The EBBuchung clause appended
                                // just before drops bookings flagged EBBuchung, written as FALSE
                                // for Access and 0 otherwise.
                                using (command = new cCommand("SELECT SUM(" + tabellen[i] + ".Habenbetrag) FROM (" + tabellen[i] + " LEFT JOIN Konten AS Konten_Soll ON " +
                                    tabellen[i] + ".Sollkonto = Konten_Soll.Nr) LEFT JOIN Konten AS Konten_Haben ON " + tabellen[i] +
                                    ".Habenkonto = Konten_Haben.Nr WHERE " + where,
                                                                db.Conn))
                                {
                                    command.Parameters.Add(new cParameter("@Startdatum", Von));
                                    command.Parameters.Add(new cParameter("@Enddatum", Bis));

                                    // The default filter uses these five parameters and the
                                    // not-due filter uses none of them, so they are bound only
                                    // when the default filter is active.
                                    if (!ustnichtfaellig)
                                    {
                                        command.Parameters.Add(new cParameter("@Habenkonto", cHelper.VarToInt(row["Nr"])));
                                        command.Parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));
                                        command.Parameters.Add(new cParameter("@Kreditorenkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto.GetHashCode()));
                                        command.Parameters.Add(new cParameter("@Zahllastkonto", true));
                                        command.Parameters.Add(new cParameter("@VerrechnungskontoFA", true));
                                    }

                                    // Besides the dates, this is the only placeholder in the
                                    // not-due filter.
                                    if (ustnichtfaellig)
                                    {
                                        command.Parameters.Add(new cParameter("@KontoUStNichtFaellig", IstversteuerungUStNichtFaellig));
                                    }
                                    // Credits for this table add to the running sum.
                                    sum = sum + cHelper.VarToDbl(command.ExecuteScalar());
                                }

                                // Reset so the debit query decides again which filter it uses.
                                ustnichtfaellig = false;
                                where = tabellen[i] + ".Belegdatum>=@Startdatum AND " + tabellen[i] +
                                    ".Belegdatum<=@Enddatum AND Konten_Soll.Nr=" + tabellen[i] +
                                    ".Sollkonto AND Konten_Soll.Nr=@Sollkonto AND " +
                                    "NOT ((Konten_Haben.Sachkontoart=@Bestandskonto OR Konten_Haben.Sachkontoart=@Kreditorenkonto) AND (Konten_Haben.Zahllastkonto=@Zahllastkonto " +
                                    "OR Konten_Haben.Verrechnungskonto_FA=@VerrechnungskontoFA) AND NOT Konten_Haben.Nr IS NULL) ";

                                // The debit side mirrors the credit side with Soll and Haben
                                // swapped. The default filter takes Sollkonto equal to this
                                // account and excludes bookings whose credit account is a flagged
                                // Bestandskonto or Kreditorenkonto. For the not-due account, only
                                // bookings without a matching credit account count.
                                if (Istversteuerung)
                                {
                                    if (cHelper.VarToInt(row["Nr"]) == IstversteuerungUStNichtFaellig)
                                    {
                                        ustnichtfaellig = true;

                                        if (Provider == cConnection.enProvider.Access)
                                        {
                                            where = tabellen[i] + ".Belegdatum>=@Startdatum AND " + tabellen[i] + ".Belegdatum<=@Enddatum AND (Konten_Soll.Nr=@KontoUStNichtFaellig AND ISNULL(Konten_Haben.Nr)) ";
                                        }
                                        else
                                        {
                                            where = tabellen[i] + ".Belegdatum>=@Startdatum AND " + tabellen[i] + ".Belegdatum<=@Enddatum AND (Konten_Soll.Nr=@KontoUStNichtFaellig AND Konten_Haben.Nr IS NULL) ";
                                        }
                                    }
                                }

                                where = where + " AND " + tabellen[i] + ".EBBuchung=" + (Provider == cConnection.enProvider.Access ? "FALSE" : "0");

                                // Sums Sollbetrag with the same LEFT JOIN shape as the credit
                                // query.
                                using (command = new cCommand("SELECT SUM(" + tabellen[i] + ".Sollbetrag) FROM (" + tabellen[i] +
                                    " LEFT JOIN Konten AS Konten_Soll ON " + tabellen[i] + ".Sollkonto=Konten_Soll.Nr) LEFT JOIN Konten AS Konten_Haben ON " +
                                    tabellen[i] + ".Habenkonto=Konten_Haben.Nr WHERE " + where, db.Conn))
                                {
                                    command.Parameters.Add(new cParameter("@Startdatum", Von));
                                    command.Parameters.Add(new cParameter("@Enddatum", Bis));

                                    if (!ustnichtfaellig)
                                    {
                                        command.Parameters.Add(new cParameter("@Sollkonto", cHelper.VarToInt(row["Nr"])));
                                        command.Parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));
                                        command.Parameters.Add(new cParameter("@Kreditorenkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto.GetHashCode()));
                                        command.Parameters.Add(new cParameter("@Zahllastkonto", true));
                                        command.Parameters.Add(new cParameter("@VerrechnungskontoFA", true));
                                    }

                                    if (ustnichtfaellig)
                                    {
                                        command.Parameters.Add(new cParameter("@KontoUStNichtFaellig", IstversteuerungUStNichtFaellig));
                                    }

                                    // Debits are subtracted. Example with Stapelbuchungen:
                                    // Buchungen credits 1,000.00 and debits 150.00, plus
                                    // Stapel_Buchungen credits 200.00 and debits 50.00, give sum =
                                    // 1,000 − 150 + 200 − 50 = 1,000.00.
                                    sum = sum - cHelper.VarToDbl(command.ExecuteScalar());
                                }
                            }
                            #endregion

                            #region UVA-Konten eintragen
                            // UVA-Konten eintragen

                            // Daten
                            cUVPEintrag elementKonto = eintraege.Where(f => f.Kontonummer.Equals(cHelper.VarToString(row["Kontonummer"])) && 
                                                                            f.Kontobezeichnung.Equals(cHelper.VarToString(row["Bezeichnung"]))).FirstOrDefault();
                            // The lookup on the line above matches on Kontonummer and Bezeichnung
                            // only. When a row with that key already exists, the new sum is added
                            // to it instead of creating a second row.
                            if (elementKonto == null)
                            {
                                // A new row carries the net sum as Betrag, the Steuerkonten group
                                // and the label Umsatzsteuer; Steuerbetrag is not set here.
                                elementKonto = new cUVPEintrag
                                {
                                    Kontonummer = cHelper.VarToString(row["Kontonummer"]),
                                    Kontobezeichnung = cHelper.VarToString(row["Bezeichnung"]),
                                    Betrag = sum,
                                    Gruppe = UVPGruppe_Steuerkonten,
                                    Kennziffer = "Umsatzsteuer"
                                };
                                // The not-due output-tax account gets its own label and the
                                // IstversteuerungZwischenkonto flag instead of the plain
                                // Umsatzsteuer label.
                                if (Istversteuerung)
                                {
                                    if (cHelper.VarToInt(row["Nr"]) == IstversteuerungUStNichtFaellig)
                                    {
                                        elementKonto.Kennziffer = "Umsatzsteuer nicht fällig (keine Auswirkung auf UVA!)";
                                        elementKonto.IstversteuerungZwischenkonto = true;
                                    }
                                }

                                eintraege.Add(elementKonto);
                            }
                            else
                            {
                                // Merging adds the new net sum to the stored Betrag and leaves the
                                // label of the first row unchanged.
                                elementKonto.Betrag = elementKonto.Betrag + sum;
                            }
                            #endregion
                        }
                    }
                    #endregion

                    #region VSt/Zahllast-Konten
                    // VSt/Zahllast-Konten abfragen

                    if (Istversteuerung)
                    {
                        // Input-tax selection: the VSt kind, the VSt Bauleistungen and VSt EU
                        // kinds, and the EUST kind. With Istversteuerung it also takes the account
                        // whose Nr equals IstversteuerungVStNichtfaellig.
                        string abfrageVStKonten = string.Empty;

                        if (Provider == cConnection.enProvider.Access)
                        {
                            abfrageVStKonten = "SELECT * FROM Konten WHERE ((Sachkontoart=@VStKonto OR Nr=@KontoVStNichtFaellig) OR Sachkontoart=@Bauleistungen OR Sachkontoart=@VStEU OR Sachkontoart=@EUST) ORDER BY Kontonummer";
                        }
                        else
                        {
                            abfrageVStKonten = "SELECT * FROM Konten WHERE Mandant=@Mandant AND ((Sachkontoart=@VStKonto OR Nr=@KontoVStNichtFaellig) OR Sachkontoart=@Bauleistungen OR Sachkontoart=@VStEU OR Sachkontoart=@EUST) ORDER BY Kontonummer";
                        }

                        // Created without using, like the output-tax selection, and disposed after
                        // Fill.
                        command = new cCommand(abfrageVStKonten, db.Conn);
                    }
                    else
                    {
                        string abfrageVStKonten = string.Empty;

                        if(Provider == cConnection.enProvider.Access)
                        {
                            abfrageVStKonten = "SELECT * FROM Konten WHERE (Sachkontoart=@VStKonto OR Sachkontoart=@Bauleistungen OR Sachkontoart=@VStEU OR Sachkontoart=@EUST) ORDER BY Kontonummer";
                        } 
                        else
                        {
                            abfrageVStKonten = "SELECT * FROM Konten WHERE Mandant=@Mandant AND (Sachkontoart=@VStKonto OR Sachkontoart=@Bauleistungen OR Sachkontoart=@VStEU OR Sachkontoart=@EUST) ORDER BY Kontonummer";
                        }

                        command = new cCommand(abfrageVStKonten, db.Conn);
                    }

                    // The parameters for both branches are bound after the branch, in the order
                    // the placeholders appear in the chosen text.
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        command.Parameters.Add(new cParameter("@Mandant", Mandant));
                    }

                    command.Parameters.Add(new cParameter("@VSTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto.GetHashCode()));

                    // Bound only with Istversteuerung, because only that text contains
                    // @KontoVStNichtFaellig.
                    if (Istversteuerung)
                    {
                        command.Parameters.Add(new cParameter("@KontoVStNichtFaellig", IstversteuerungVStNichtfaellig));
                    }

                    command.Parameters.Add(new cParameter("@Bauleistungen", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_Bauleistungen.GetHashCode()));
                    command.Parameters.Add(new cParameter("@VStEU", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_EU.GetHashCode()));
                    command.Parameters.Add(new cParameter("@EUST", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto.GetHashCode()));

                    // Loads all input-tax accounts before their per-account sums start, then
                    // releases the command.
                    DataSet dsVStKontoArt = new DataSet();
                    dataAdapter = new cDataAdapter(command);
                    dataAdapter.Fill(dsVStKontoArt);
                    command.Dispose();

                    // One pass per input-tax account. At the end, sumVSt holds credits minus
                    // debits, including the EUST-specific bookings counted separately below.
                    foreach (DataRow row in dsVStKontoArt.Tables[0].Rows)
                    {
                        #region VStKonto abfragen
                        // VStKonto abfragen

                        double sumVSt = 0;
                        // Set when this account is the not-due input-tax account. It is not reset
                        // between tables, but the account number that sets it is the same on every
                        // pass.
                        bool vstnichtfaellig = false;

                        string where = string.Empty;

                        // Each table pass runs a credit part and a debit part. Each part has a
                        // steuersatz-dependent sum and an EUST sum.
                        for (int i = 0; i <= tabellen.GetUpperBound(0); i++)
                        {
                            #region Konten mit VSt_verbuchen_auf_Konto
                            // With steuersatz 0, the credit Habenbetrag of this account is summed.
                            // Credits whose credit side is of EUST kind are left out, since the
                            // EUST query further down handles those. Flagged Bestand or Kreditor
                            // debit accounts are excluded as in the output-tax section. The
                            // booking's stored Sachkontoart is passed through cHelper.DBZahlToSQL
                            // for the provider before the comparison.
                            if (steuersatz == 0)
                            {
                                where = tabellen[i] + ".Belegdatum>=@Startdatum AND " + tabellen[i] +
                                    ".Belegdatum<=@Enddatum AND Konten_Haben.Nr=" + tabellen[i] +
                                    ".Habenkonto AND Konten_Haben.Nr=@Habenkonto AND " +
                                    cHelper.DBZahlToSQL(tabellen[i] + ".Habenkonto_Sachkontoart", Provider) + "<>@EUST AND " +
                                    "NOT ((Konten_Soll.Sachkontoart=@Bestandskonto OR Konten_Soll.Sachkontoart=@Kreditorenkonto) AND (Konten_Soll.Zahllastkonto=@Zahllastkonto " +
                                    "OR Konten_Soll.Verrechnungskonto_FA=@VerrechnungskontoFA) AND NOT Konten_Soll.Nr IS NULL)";

                                where = where + " AND " + tabellen[i] + ".EBBuchung=" + (Provider == cConnection.enProvider.Access ? "FALSE" : "0");

                                // For the not-due input-tax account, the filter becomes: credit
                                // account is that account and the debit side finds no Konten row.
                                if (Istversteuerung)
                                {
                                    if (cHelper.VarToInt(row["Nr"]) == IstversteuerungVStNichtfaellig)
                                    {
                                        vstnichtfaellig = true;

                                        if (Provider == cConnection.enProvider.Access)
                                        {
                                            where = tabellen[i] + ".Belegdatum>=@Startdatum AND " + tabellen[i] +
                                                ".Belegdatum<=@Enddatum AND (Konten_Haben.Nr=@KontoVStNichtFaellig AND ISNULL(Konten_Soll.Nr))";
                                        }
                                        else
                                        {
                                            where = tabellen[i] + ".Belegdatum>=@Startdatum AND " + tabellen[i] +
                                                ".Belegdatum<=@Enddatum AND (Konten_Haben.Nr=@KontoVStNichtFaellig AND Konten_Soll.Nr IS NULL)";
                                        }
                                    }
                                }

                                // Same LEFT JOIN shape as in the output-tax section, summing
                                // Habenbetrag.
                                using (command = new cCommand("SELECT SUM(" + tabellen[i] + ".Habenbetrag) FROM (" + tabellen[i] + " " +
                                   "LEFT JOIN Konten AS Konten_Soll ON " + tabellen[i] + ".Sollkonto=Konten_Soll.Nr) " +
                                   "LEFT JOIN Konten AS Konten_Haben ON " + tabellen[i] + ".Habenkonto=Konten_Haben.Nr WHERE " + where,
                                                            db.Conn))
                                {

                                    command.Parameters.Add(new cParameter("@Startdatum", Von));
                                    command.Parameters.Add(new cParameter("@Enddatum", Bis));

                                    // The default filter needs these parameters, while the
                                    // replacement filter needs only @KontoVStNichtFaellig besides
                                    // the dates.
                                    if (!vstnichtfaellig)
                                    {
                                        command.Parameters.Add(new cParameter("@Habenkonto", cHelper.VarToInt(row["Nr"])));
                                        command.Parameters.Add(new cParameter("@EUST", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto.GetHashCode()));
                                        command.Parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));
                                        command.Parameters.Add(new cParameter("@Kreditorenkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto.GetHashCode()));
                                        command.Parameters.Add(new cParameter("@Zahllastkonto", true));
                                        command.Parameters.Add(new cParameter("@VerrechnungskontoFA", true));
                                    }
                                    else
                                    {
                                        command.Parameters.Add(new cParameter("@KontoVStNichtFaellig", IstversteuerungVStNichtfaellig));
                                    }

                                    // Credit amounts add to sumVSt.
                                    sumVSt = sumVSt + cHelper.VarToDbl(command.ExecuteScalar());
                                }
                            }
                            else
                            {
                                where = tabellen[i] + ".Belegdatum>=@Startdatum AND " + tabellen[i] +
                                    ".Belegdatum<=@Enddatum AND Konten.Nr=" + tabellen[i] +
                                    ".HabenVSt_verbuchen_auf_Konto AND Konten.Nr=@KontoNr AND " +
                                    cHelper.DBZahlToSQL(tabellen[i] + ".Habenkonto_Sachkontoart", Provider) + "=@EUSTKonto AND " +
                                    cHelper.DBZahlToSQL(tabellen[i] + ".Habenkonto_Typ", Provider) + "<>@VStTeilabzugsfaehig";

                                where = where + " AND " + tabellen[i] + ".EBBuchung=" + (Provider == cConnection.enProvider.Access ? "FALSE" : "0");

                                // With a non-zero steuersatz, the Vorsteuer column is summed
                                // instead of the amount. Konten is joined on
                                // HabenVSt_verbuchen_auf_Konto, so bookings whose input tax is
                                // posted to this account count. This first query takes EUST-kind
                                // credits whose Habenkonto_Typ differs from the value bound as
                                // @VStTeilabzugsfaehig.
                                using (command = new cCommand("SELECT SUM(" + tabellen[i] + ".Vorsteuer) FROM " + tabellen[i] + ", " +
                                                "Konten WHERE " + where, db.Conn))
                                {
                                    command.Parameters.Add(new cParameter("@Startdatum", Von));
                                    command.Parameters.Add(new cParameter("@Enddatum", Bis));
                                    command.Parameters.Add(new cParameter("@KontoNr", cHelper.VarToInt(row["Nr"])));
                                    command.Parameters.Add(new cParameter("@EUSTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto.GetHashCode()));
                                    // The value 3 is bound here and compared with the stored
                                    // Habenkonto_Typ.
                                    command.Parameters.Add(new cParameter("@VStTeilabzugsfaehig", 3));

                                    sumVSt = sumVSt + cHelper.VarToDbl(command.ExecuteScalar());
                                }

                                where = tabellen[i] + ".Belegdatum>=@Startdatum AND " + tabellen[i] +
                                    ".Belegdatum<=@Enddatum AND Konten.Nr=" + tabellen[i] +
                                    ".HabenVSt_verbuchen_auf_Konto AND Konten.Nr=@Kontonr AND " +
                                    cHelper.DBZahlToSQL(tabellen[i] +
                                    ".Habenkonto_Sachkontoart", Provider) + "<>@EUSTKonto AND " + cHelper.DBZahlToSQL(tabellen[i] +
                                    ".Habenkonto_Typ", Provider) + "=@VStTeilabzugsfaehig";

                                where = where + " AND " + tabellen[i] + ".EBBuchung=" + (Provider == cConnection.enProvider.Access ? "FALSE" : "0");

                                // The second query takes the complementary set: non-EUST credits
                                // whose Habenkonto_Typ equals @VStTeilabzugsfaehig.
                                using (command = new cCommand("SELECT SUM(" + tabellen[i] + ".Vorsteuer) FROM " + tabellen[i] + ", " +
                                                "Konten WHERE " + where, db.Conn))
                                {
                                    command.Parameters.Add(new cParameter("@Startdatum", Von));
                                    command.Parameters.Add(new cParameter("@Enddatum", Bis));
                                    command.Parameters.Add(new cParameter("@Kontonr", cHelper.VarToInt(row["Nr"])));
                                    command.Parameters.Add(new cParameter("@EUSTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto.GetHashCode()));
                                    command.Parameters.Add(new cParameter("@VStTeilabzugsfaehig", 3));

                                    // For accounts of the VSt EU or VSt Bauleistungen kind, the
                                    // full Vorsteuer is added. For other kinds, only steuersatz
                                    // percent of it is added.
                                    if (cHelper.VarToInt(row["Sachkontoart"]) == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_EU.GetHashCode() ||
                                        cHelper.VarToInt(row["Sachkontoart"]) == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_Bauleistungen.GetHashCode())
                                    {
                                        sumVSt = sumVSt + cHelper.VarToDbl(command.ExecuteScalar());
                                    }
                                    else
                                    {
                                        // Example: a Vorsteuer total of 190.00 with steuersatz 50
                                        // adds cHelper.Round(190 × 50 / 100, 2), that is 95.00.
                                        sumVSt = sumVSt + cHelper.Round(cHelper.VarToDbl(command.ExecuteScalar()) * steuersatz / 100, 2);
                                    }
                                }
                            }

                            where = tabellen[i] + ".Belegdatum>=@Startdatum AND " + tabellen[i] +
                                ".Belegdatum<=@Enddatum AND Konten_Haben.Nr=" + tabellen[i] +
                                ".Habenkonto AND Konten_Haben.Nr=@HabenNr AND Konten_Soll.Nr=" + tabellen[i] +
                                ".Sollkonto AND " + tabellen[i] +
                                ".Habenkonto_Sachkontoart=@EUSTKonto AND (" + tabellen[i] +
                                ".Sollkonto_Sachkontoart=@Kasse OR " + tabellen[i] +
                                ".Sollkonto_Sachkontoart=@Bank OR (" + tabellen[i] +
                                ".Sollkonto_Sachkontoart=@EUSTKonto AND Konten_Haben.Umsatzsteuerkennzahl>0) OR (" + tabellen[i] +
                                ".Sollkonto_Sachkontoart=@Kreditorenkonto) OR (" + tabellen[i] +
                                ".Sollkonto_Sachkontoart=@Bestandskonto AND Konten_Soll.Verrechnungskonto_FA=@VerrechnungskontoFA))";

                            where = where + " AND " + tabellen[i] + ".EBBuchung=" + (Provider == cConnection.enProvider.Access ? "FALSE" : "0");

                            // The EUST credit part runs for every account regardless of
                            // steuersatz. It takes credits to this account whose credit side is of
                            // EUST kind and whose debit account exists and is one of these: cash,
                            // bank, creditor, a Bestandskonto flagged Verrechnungskonto_FA, or an
                            // EUST account while Konten_Haben has a positive Umsatzsteuerkennzahl.
                            using (command = new cCommand("SELECT SUM(" + tabellen[i] + ".Habenbetrag) FROM (" + tabellen[i] + " " +
                                                "LEFT JOIN Konten AS Konten_Soll ON " + tabellen[i] + ".Sollkonto=Konten_Soll.Nr) " +
                                                "LEFT JOIN Konten AS Konten_Haben ON " + tabellen[i] + ".Habenkonto=Konten_Haben.Nr WHERE " +
                                                where, db.Conn))
                            {
                                command.Parameters.Add(new cParameter("@Startdatum", Von));
                                command.Parameters.Add(new cParameter("@Enddatum", Bis));
                                command.Parameters.Add(new cParameter("@HabenNr", cHelper.VarToInt(row["Nr"])));
                                command.Parameters.Add(new cParameter("@EUSTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto.GetHashCode()));
                                // Convert.ToInt32 gives the same enum number that GetHashCode
                                // yields elsewhere.
                                command.Parameters.Add(new cParameter("@Kasse", Convert.ToInt32(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)));
                                command.Parameters.Add(new cParameter("@Bank", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank.GetHashCode()));
                                command.Parameters.Add(new cParameter("@Kreditorenkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto.GetHashCode()));
                                command.Parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));
                                command.Parameters.Add(new cParameter("@VerrechnungskontoFA", true));

                                // The EUST credits add to sumVSt.
                                sumVSt = sumVSt + cHelper.VarToDbl(command.ExecuteScalar());
                            }
                            #endregion

                            #region Konten mit VSt_verbuchen_auf_Konto
                            // Debit part with steuersatz 0: the debit Sollbetrag of this account,
                            // excluding EUST-kind debit sides and debits against a flagged Bestand
                            // or Kreditor credit account. The flags are written as TRUE or 1
                            // literals, so unlike the credit part no @Zahllastkonto or
                            // @VerrechnungskontoFA is bound.
                            if (steuersatz == 0)
                            {
                                where = tabellen[i] + ".Belegdatum>=@Startdatum AND " + tabellen[i] +
                                    ".Belegdatum<=@Enddatum AND Konten_Soll.Nr=" + tabellen[i] +
                                    ".Sollkonto AND Konten_Soll.Nr=@Sollkonto AND " +
                                    cHelper.DBZahlToSQL(tabellen[i] + ".Sollkonto_Sachkontoart", Provider) + "<>@EUSTKonto AND " +
                                    "NOT ((Konten_Haben.Sachkontoart=@Bestandskonto OR Konten_Haben.Sachkontoart=@Kreditorenkonto) AND (Konten_Haben.Zahllastkonto=" +
                                    (Provider == cConnection.enProvider.Access ? "TRUE" : "1") +
                                    " OR Konten_Haben.Verrechnungskonto_FA=" + (Provider == cConnection.enProvider.Access ? "TRUE" : "1") +
                                    ") AND NOT Konten_Haben.Nr IS NULL)";

                                where = where + " AND " + tabellen[i] + ".EBBuchung=" + (Provider == cConnection.enProvider.Access ? "FALSE" : "0");

                                // Replacement filter for the not-due input-tax account: the debit
                                // account is that account and the credit side finds no Konten row.
                                if (Istversteuerung)
                                {
                                    if (cHelper.VarToInt(row["Nr"]) == IstversteuerungVStNichtfaellig)
                                    {
                                        vstnichtfaellig = true;

                                        if (Provider == cConnection.enProvider.Access)
                                        {
                                            where = tabellen[i] + ".Belegdatum>=@Startdatum AND " + tabellen[i] + ".Belegdatum<=@Enddatum AND (Konten_Soll.Nr=@VStNichtFaellig AND ISNULL(Konten_Haben.Nr))";
                                        }
                                        else
                                        {
                                            where = tabellen[i] + ".Belegdatum>=@Startdatum AND " + tabellen[i] + ".Belegdatum<=@Enddatum AND (Konten_Soll.Nr=@VStNichtFaellig AND Konten_Haben.Nr IS NULL)";
                                        }
                                    }
                                }

                                using (command = new cCommand("SELECT SUM(" + tabellen[i] + ".Sollbetrag) FROM (" + tabellen[i] +
                                    " LEFT JOIN Konten AS Konten_Soll ON " +
                                    tabellen[i] + ".Sollkonto=Konten_Soll.Nr) LEFT JOIN Konten AS Konten_Haben ON " + tabellen[i] +
                                    ".Habenkonto=Konten_Haben.Nr WHERE " + where, db.Conn))
                                {
                                    command.Parameters.Add(new cParameter("@Startdatum", Von));
                                    command.Parameters.Add(new cParameter("@Enddatum", Bis));

                                    if (!vstnichtfaellig)
                                    {
                                        command.Parameters.Add(new cParameter("@Sollkonto", cHelper.VarToInt(row["Nr"])));
                                        // @EUSTKonto is bound here with an explicit Number data
                                        // type.
                                        command.Parameters.Add(new cParameter("@EUSTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto.GetHashCode(), cParameter.enDataType.Number));
                                        command.Parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));
                                        command.Parameters.Add(new cParameter("@Kreditorenkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto.GetHashCode()));
                                    }
                                    else
                                    {
                                        command.Parameters.Add(new cParameter("@VStNichtFaellig", IstversteuerungVStNichtfaellig));
                                    }

                                    // Debits are subtracted from sumVSt.
                                    sumVSt = sumVSt - cHelper.VarToDbl(command.ExecuteScalar());
                                }
                            }
                            else
                            {
                                where = tabellen[i] + ".Belegdatum>=@Startdatum AND " + tabellen[i] +
                                    ".Belegdatum<=@Enddatum AND Konten.Nr=" + tabellen[i] +
                                    ".SollVSt_verbuchen_auf_Konto AND Konten.Nr=@Kontonr AND " + tabellen[i] +
                                    ".Sollkonto_Sachkontoart<>@EUSTKonto AND " + tabellen[i] +
                                    ".Sollkonto_Typ<>@VStTeilabzugsfaehig";

                                where = where + " AND " + tabellen[i] + ".EBBuchung=" + (Provider == cConnection.enProvider.Access ? "FALSE" : "0");

                                // Non-zero steuersatz, debit side: Vorsteuer is joined on
                                // SollVSt_verbuchen_auf_Konto. It takes non-EUST debit sides whose
                                // Sollkonto_Typ differs from the value bound as
                                // @VStTeilabzugsfaehig, and the result is subtracted.
                                using (command = new cCommand("SELECT SUM(Vorsteuer) FROM " + tabellen[i] + ", " +
                                    "Konten WHERE " + where, db.Conn))
                                {
                                    command.Parameters.Add(new cParameter("@Startdatum", Von));
                                    command.Parameters.Add(new cParameter("@Enddatum", Bis));
                                    command.Parameters.Add(new cParameter("@Kontonr", cHelper.VarToInt(row["Nr"])));
                                    command.Parameters.Add(new cParameter("@EUSTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto.GetHashCode()));
                                    command.Parameters.Add(new cParameter("@VStTeilabzugsfaehig", 3));

                                    sumVSt = sumVSt - cHelper.VarToDbl(command.ExecuteScalar());
                                }

                                where = tabellen[i] + ".Belegdatum>=@Startdatum AND " + tabellen[i] +
                                    ".Belegdatum<=@Enddatum AND Konten.Nr=" + tabellen[i] +
                                    ".SollVSt_verbuchen_auf_Konto AND Konten.Nr=@Kontonr AND " + cHelper.DBZahlToSQL(tabellen[i] +
                                    ".Sollkonto_Sachkontoart", Provider) +
                                    "<>@EUSTKonto AND " + cHelper.DBZahlToSQL(tabellen[i] + ".Sollkonto_Typ", Provider) + "=@VStTeilabzugsfaehig";

                                where = where + " AND " + tabellen[i] + ".EBBuchung=FALSE";

                                // Second debit query: non-EUST debit sides whose Sollkonto_Typ
                                // equals that value.
                                using (command = new cCommand("SELECT SUM(Vorsteuer) FROM " + tabellen[i] + ", " +
                                    "Konten WHERE " + where, db.Conn))
                                {
                                    command.Parameters.Add(new cParameter("@Startdatum", Von));
                                    command.Parameters.Add(new cParameter("@Enddatum", Bis));
                                    command.Parameters.Add(new cParameter("@Kontonr", cHelper.VarToInt(row["Nr"])));
                                    command.Parameters.Add(new cParameter("@EUSTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto.GetHashCode()));
                                    command.Parameters.Add(new cParameter("@VStTeilabzugsfaehig", 3));

                                    // Same kind test as on the credit side. EU and Bauleistungen
                                    // accounts subtract the full Vorsteuer; the others subtract
                                    // steuersatz percent passed through cHelper.Round(…, 2).
                                    int sachkontoart = cHelper.VarToInt(row["Sachkontoart"]);
                                    if (sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_EU.GetHashCode() ||
                                        sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_Bauleistungen.GetHashCode())
                                    {
                                        sumVSt = sumVSt - cHelper.VarToDbl(command.ExecuteScalar());
                                    }
                                    else
                                    {
                                        sumVSt = sumVSt - cHelper.Round(cHelper.VarToDbl(command.ExecuteScalar()) * steuersatz / 100, 2);
                                    }
                                }
                            }

                            where = tabellen[i] + ".Belegdatum>=@Startdatum AND " + tabellen[i] +
                                ".Belegdatum<=@Enddatum AND Konten_Soll.Nr=" + tabellen[i] +
                                ".Sollkonto AND Konten_Soll.Nr=@Sollkonto AND Konten_Haben.Nr=" + tabellen[i] +
                                ".Habenkonto AND " + tabellen[i] +
                                ".Sollkonto_Sachkontoart=@EUSTKonto AND (" + tabellen[i] +
                                ".Habenkonto_Sachkontoart=@Kasse OR " + tabellen[i] +
                                ".Habenkonto_Sachkontoart=@Bank OR (" + tabellen[i] +
                                ".Habenkonto_Sachkontoart=@EUSTKonto AND Konten_Soll.Umsatzsteuerkennzahl>0)  OR (" + tabellen[i] +
                                ".Habenkonto_Sachkontoart=@Kreditorenkonto) OR (" + tabellen[i] +
                                ".Habenkonto_Sachkontoart=@Bestandskonto AND Konten_Haben.Verrechnungskonto_FA=@VerrechnungskontoFA))";

                            where = where + " AND " + tabellen[i] + ".EBBuchung=" + (Provider == cConnection.enProvider.Access ? "FALSE" : "0");

                            // EUST debit part: debits to this account whose debit side is of EUST
                            // kind. The credit side must be cash, bank, creditor, a Bestandskonto
                            // flagged Verrechnungskonto_FA, or EUST while Konten_Soll has a
                            // positive code. The total is subtracted.
                            using (command = new cCommand("SELECT SUM(" + tabellen[i] + ".Sollbetrag) FROM (" + tabellen[i] + " " +
                                                "LEFT JOIN Konten AS Konten_Soll ON " + tabellen[i] + ".Sollkonto=Konten_Soll.Nr) " +
                                                "LEFT JOIN Konten AS Konten_Haben ON " + tabellen[i] + ".Habenkonto=Konten_Haben.Nr WHERE " +
                                                where, db.Conn))
                            {
                                command.Parameters.Add(new cParameter("@Startdatum", Von));
                                command.Parameters.Add(new cParameter("@Enddatum", Bis));
                                command.Parameters.Add(new cParameter("@Sollkonto", cHelper.VarToInt(row["Nr"])));
                                command.Parameters.Add(new cParameter("@EUSTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto.GetHashCode()));
                                command.Parameters.Add(new cParameter("@Kasse", Convert.ToInt32(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)));
                                command.Parameters.Add(new cParameter("@Bank", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank.GetHashCode()));
                                command.Parameters.Add(new cParameter("@Kreditorenkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto.GetHashCode()));
                                command.Parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));
                                command.Parameters.Add(new cParameter("@VerrechnungskontoFA", true));

                                // After this subtraction, sumVSt holds the complete net for this
                                // table pass and the next table adds to it.
                                sumVSt = sumVSt - cHelper.VarToDbl(command.ExecuteScalar());
                            }
                            #endregion
                        }
                        #endregion

                        #region VStKonto eintragen

                        // VStKonto eintragen

                        // Daten
                        cUVPEintrag elementKontoVSt = eintraege.Where(f => f.Kontonummer.Equals(cHelper.VarToString(row["Kontonummer"])) && 
                                                                        f.Kontobezeichnung.Equals(cHelper.VarToString(row["Bezeichnung"]))).FirstOrDefault();
                        // Same merge rule as for output-tax rows, keyed on Kontonummer and
                        // Bezeichnung. An account returned by both account selections ends up in
                        // one row holding both sums, and its label stays the one set when the row
                        // was first created.
                        if (elementKontoVSt == null)
                        {
                            // The new row gets the Vorsteuer label and the net credit-minus-debit
                            // total as Betrag.
                            elementKontoVSt = new cUVPEintrag
                            {
                                Kontonummer = cHelper.VarToString(row["Kontonummer"]),
                                Kontobezeichnung = cHelper.VarToString(row["Bezeichnung"]),
                                Betrag = sumVSt,
                                Gruppe = UVPGruppe_Steuerkonten,
                                Kennziffer = "Vorsteuer"
                            };

                            // The not-due input-tax account gets its own label and the
                            // IstversteuerungZwischenkonto flag.
                            if (Istversteuerung)
                            {
                                if (cHelper.VarToInt(row["Nr"]) == IstversteuerungVStNichtfaellig)
                                {
                                    elementKontoVSt.Kennziffer = "Vorsteuer nicht fällig (keine Auswirkung auf UVA!)";
                                    elementKontoVSt.IstversteuerungZwischenkonto = true;
                                }
                            }

                            eintraege.Add(elementKontoVSt);
                        }
                        else
                        {
                            // Merging adds the new sum to the stored Betrag.
                            elementKontoVSt.Betrag = elementKontoVSt.Betrag + sumVSt;
                        }
                        #endregion
                    }
                    #endregion

                    // Runs at the end of each database pass, before the code section. It removes
                    // rows whose Betrag and Steuerbetrag are both exactly 0, compared unrounded.
                    // Rows added later are filtered by their own checks instead.
                    if (!NullwerteDrucken)
                    {
                        eintraege.RemoveAll(x => x.Betrag == 0 && x.Steuerbetrag == 0);
                    }
                }

                // Second pass over the same databases, covering the accounts with an
                // Umsatzsteuerkennzahl or a posting link. Each selected account can become one or
                // more UStVA-Konten rows through kontoHinzufuegen.
                foreach (SMSDatenbank db in datenbanken)
                {
                    #region KKennziffern
                    // KKennziffern abfragen

                    string abfrageKKennziffern = string.Empty;

                    // The account selection depends on Istversteuerung and, when it is set, on the
                    // year of Bis.
                    if (Istversteuerung)
                    {
                        // Up to the year in this test, the selection takes coded accounts that are
                        // not of Ertragskonto kind, plus uncoded accounts that have a USt or VSt
                        // posting link. AND binds tighter than OR, so Sachkontoart is checked only
                        // for the coded accounts.
                        if (Bis.Year <= 2012)
                        {
                            if (Provider == cConnection.enProvider.Access)
                            {
                                abfrageKKennziffern = "SELECT * FROM Konten WHERE (Umsatzsteuerkennzahl IS NOT NULL AND Sachkontoart<>@Ertragskonto OR (Umsatsteuerkennzahl IS NULL AND (USt_verbuchen_auf_Konto IS NOT NULL OR VSt_verbuchen_auf_Konto IS NOT NULL)) " + (Provider == cConnection.enProvider.SQLServer ? " AND Mandant=@Mandant " : "") + "ORDER BY Umsatzsteuerkennzahl, Kontonummer";
                            } 
                            else
                            {
                                abfrageKKennziffern = "SELECT * FROM Konten WHERE Mandant=@Mandant AND ((Umsatzsteuerkennzahl IS NOT NULL AND Sachkontoart<>@Ertragskonto OR (Umsatsteuerkennzahl IS NULL AND (USt_verbuchen_auf_Konto IS NOT NULL OR VSt_verbuchen_auf_Konto IS NOT NULL))) ORDER BY Umsatzsteuerkennzahl, Kontonummer";
                            }
                        }
                        else
                        {
                            if (Provider == cConnection.enProvider.Access)
                            {
                                // For later years, the selection takes coded accounts whose kind
                                // is not Ertrag, Aufwand or Bestand, any account carrying one of
                                // the four listed codes whatever its kind, and uncoded accounts
                                // with a posting link.
                                abfrageKKennziffern = "SELECT * FROM Konten WHERE (Umsatzsteuerkennzahl IS NOT NULL AND Sachkontoart NOT IN (@Ertragskonto, @Aufwandskonto, @Bestandskonto)) " +
                                "OR Umsatzsteuerkennzahl IN (57, 48, 44, 32) OR (Umsatzsteuerkennzahl IS NULL AND (USt_verbuchen_Auf_Konto IS NOT NULL OR VSt_verbuchen_auf_Konto IS NOT NULL)) ORDER BY Umsatzsteuerkennzahl, Kontonummer";
                            } 
                            else
                            {
                                // SQL Server variant: the whole OR list sits in parentheses after
                                // Mandant=@Mandant, so every alternative stays limited to the
                                // Mandant.
                                abfrageKKennziffern = "SELECT * FROM Konten WHERE Mandant=@Mandant AND ((Umsatzsteuerkennzahl IS NOT NULL AND Sachkontoart NOT IN (@Ertragskonto, @Aufwandskonto, @Bestandskonto)) " +
                                "OR Umsatzsteuerkennzahl IN (57, 48, 44, 32) OR (Umsatzsteuerkennzahl IS NULL AND (USt_verbuchen_Auf_Konto IS NOT NULL OR VSt_verbuchen_auf_Konto IS NOT NULL))) ORDER BY Umsatzsteuerkennzahl, Kontonummer";
                            }
                        }
                    }
                    else
                    {
                        if (Provider == cConnection.enProvider.Access)
                        {
                            // Without Istversteuerung, every coded account is taken, plus uncoded
                            // accounts with a posting link.
                            abfrageKKennziffern = "SELECT * FROM Konten WHERE (Umsatzsteuerkennzahl IS NOT NULL) OR (Umsatzsteuerkennzahl IS NULL AND (USt_verbuchen_auf_Konto IS NOT NULL OR VSt_verbuchen_auf_Konto IS NOT NULL)) ORDER BY Umsatzsteuerkennzahl, Kontonummer";
                        } 
                        else
                        {
                            abfrageKKennziffern = "SELECT * FROM Konten WHERE Mandant=@Mandant AND  ((Umsatzsteuerkennzahl IS NOT NULL) OR (Umsatzsteuerkennzahl IS NULL AND (USt_verbuchen_auf_Konto IS NOT NULL OR VSt_verbuchen_auf_Konto IS NOT NULL))) ORDER BY Umsatzsteuerkennzahl, Kontonummer";
                        }
                    }

                    // The parameters follow the chosen text: @Ertragskonto for the earlier
                    // selection; @Ertragskonto, @Aufwandskonto and @Bestandskonto for the later
                    // one; and @Mandant for SQL Server.
                    command = new cCommand(abfrageKKennziffern, db.Conn);

                    if (Istversteuerung)
                    {
                        if (Bis.Year <= 2012)
                        {
                            command.Parameters.Add(new cParameter("@Ertragskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto.GetHashCode()));

                            if (Provider == cConnection.enProvider.SQLServer)
                            {
                                command.Parameters.Add(new cParameter("@Mandant", Mandant));
                            }
                        }
                        else
                        {
                            command.Parameters.Add(new cParameter("@Ertragskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto.GetHashCode()));
                            command.Parameters.Add(new cParameter("@Aufwandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto.GetHashCode()));
                            command.Parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));

                            if (Provider == cConnection.enProvider.SQLServer)
                            {
                                command.Parameters.Add(new cParameter("@Mandant", Mandant));
                            }
                        }
                    }
                    else
                    {
                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            command.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }
                    }

                    // Reads all selected accounts and disposes the command before the per-account
                    // queries run on the same connection.
                    cDataAdapter dataAdapter = new cDataAdapter(command);
                    DataSet dsKennziffern = new DataSet();
                    dataAdapter.Fill(dsKennziffern);

                    command.Dispose();

                    // For each account, the loop sums bookings across all tables and then makes at
                    // most one call to kontoHinzufuegen.
                    foreach (DataRow row in dsKennziffern.Tables[0].Rows)
                    {
                        #region Bestimmung Habenbetrag und Steuerbetrag
                        // haben holds the net amount, steuer the tax balance, and habenBrutto the
                        // gross amount. steuerUmbuchungReKorS holds booked Umsatzsteuer for codes
                        // that cHelper.IsUVAKZSpezial accepts. sonstigeSteuerkorrektur holds the
                        // VSt-specific corrections computed further down.
                        double haben = 0;
                        double steuer = 0;
                        double steuerUmbuchungReKorS = 0;
                        double sonstigeSteuerkorrektur = 0;
                        double habenBrutto = 0;

                        string where = string.Empty;

                        // Each table adds credit and debit aggregates, the EUST amounts and, for
                        // some input-tax accounts, the correction amounts.
                        for (int i = 0; i <= tabellen.GetUpperBound(0); i++)
                        {
                            #region Umsatzsteuer und Vorsteuer Buchungen
                            where = tabellen[i] + ".Belegdatum>=@Startdatum AND " + tabellen[i] +
                                ".Belegdatum<=@Enddatum AND Konten.Nr=" + tabellen[i] +
                                ".Habenkonto AND Konten.Nr=@KontenNr AND " + tabellen[i] +
                                ".Habenkonto_Sachkontoart<>@EUSTKonto";

                            where = where + " AND " + tabellen[i] + ".EBBuchung=" + (Provider == cConnection.enProvider.Access ? "FALSE" : "0");

                            // Credit side for this account, with EUST-kind credits excluded. It
                            // returns one row with three totals: the Habenbetrag sum, Steuerbetrag
                            // as SUM(Umsatzsteuer) minus SUM(Vorsteuer), and the plain
                            // Umsatzsteuer sum.
                            using (command = new cCommand("SELECT SUM(" + tabellen[i] + ".Habenbetrag) AS SumHabenbetrag, SUM(" + tabellen[i] +
                                 ".Umsatzsteuer) - SUM(" + tabellen[i] + ".Vorsteuer) AS Steuerbetrag, SUM(" + tabellen[i] +
                                 ".Umsatzsteuer) AS SumUmsatzsteuer" + " FROM " + tabellen[i] + ", Konten WHERE " +
                                 where, db.Conn))
                            {

                                command.Parameters.Add(new cParameter("@Startdatum", Von));
                                command.Parameters.Add(new cParameter("@Enddatum", Bis));
                                command.Parameters.Add(new cParameter("@KontenNr", cHelper.VarToInt(row["Nr"])));
                                command.Parameters.Add(new cParameter("@EUSTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto.GetHashCode()));

                                // An aggregate query without GROUP BY returns one row even when no
                                // booking matches. HasRows is therefore true, and the NULL totals
                                // go through cHelper.VarToDbl.
                                DbDataReader dr = command.ExecuteReader();
                                if (dr.HasRows)
                                {
                                    dr.Read();
                                    // With Nettomethode, haben takes the summed amount and
                                    // habenBrutto is derived by adding steuer. Without it,
                                    // habenBrutto takes the summed amount and haben is derived by
                                    // subtracting steuer. Example without Nettomethode:
                                    // Habenbetrag 119.00 and Steuerbetrag 19.00 give habenBrutto
                                    // 119.00 and haben 100.00.
                                    if (db.Nettomethode)
                                    {
                                        haben = haben + cHelper.VarToDbl(dr["SumHabenbetrag"]);

                                        // Accounts of type KONTO_TYP_Vorsteuer with code 60 take
                                        // only steuersatz percent of the tax when steuersatz is
                                        // not 0. All other accounts take Steuerbetrag in full.
                                        if (cHelper.VarToInt(row["Typ"]) == SMST_Win1AFiBu.EnumKONTO_TYP.KONTO_TYP_Vorsteuer.GetHashCode() &&
                                            cHelper.VarToInt(row["Umsatzsteuerkennzahl"]) == 60 && steuersatz != 0)
                                        {
                                            // Example: a Steuerbetrag of 40.00 with steuersatz 25
                                            // adds 10.00.
                                            steuer = steuer + cHelper.Round(cHelper.VarToDbl(dr["Steuerbetrag"]) * steuersatz / 100, 2);
                                            // For codes that IsUVAKZSpezial accepts, the booked
                                            // Umsatzsteuer is also collected separately, scaled
                                            // the same way.
                                            if (cHelper.IsUVAKZSpezial(cHelper.VarToInt(row["Umsatzsteuerkennzahl"]), Oesterreich))
                                            {
                                                steuerUmbuchungReKorS = steuerUmbuchungReKorS + cHelper.Round(cHelper.VarToDbl(dr["SumUmsatzsteuer"]) * steuersatz / 100, 2);
                                            }
                                        }
                                        else
                                        {
                                            steuer = steuer + cHelper.VarToDbl(dr["Steuerbetrag"]);
                                            if (cHelper.IsUVAKZSpezial(cHelper.VarToInt(row["Umsatzsteuerkennzahl"]), Oesterreich))
                                            {
                                                steuerUmbuchungReKorS = steuerUmbuchungReKorS + cHelper.VarToDbl(dr["SumUmsatzsteuer"]);
                                            }
                                        }

                                        // Recomputed from the running totals after each query, so
                                        // after the last table it equals total haben plus total
                                        // steuer.
                                        habenBrutto = haben + steuer;
                                    }
                                    else
                                    {
                                        // In the gross case, the running gross total grows first
                                        // and haben is derived from it after the tax has been
                                        // added.
                                        habenBrutto = habenBrutto + cHelper.VarToDbl(dr["SumHabenbetrag"]);
                                        if (cHelper.VarToInt(row["Typ"]) == SMST_Win1AFiBu.EnumKONTO_TYP.KONTO_TYP_Vorsteuer.GetHashCode() &&
                                            cHelper.VarToInt(row["Umsatzsteuerkennzahl"]) == 60 && steuersatz != 0)
                                        {
                                            steuer = steuer + cHelper.Round(cHelper.VarToDbl(dr["Steuerbetrag"]) * steuersatz / 100, 2);
                                            if (cHelper.IsUVAKZSpezial(cHelper.VarToInt(row["Umsatzsteuerkennzahl"]), Oesterreich))
                                            {
                                                steuerUmbuchungReKorS = steuerUmbuchungReKorS + cHelper.Round(cHelper.VarToDbl(dr["SumUmsatzsteuer"]) * steuersatz / 100, 2);
                                            }
                                        }
                                        else
                                        {
                                            steuer = steuer + cHelper.VarToDbl(dr["Steuerbetrag"]);
                                            if (cHelper.IsUVAKZSpezial(cHelper.VarToInt(row["Umsatzsteuerkennzahl"]), Oesterreich))
                                            {
                                                steuerUmbuchungReKorS = steuerUmbuchungReKorS + cHelper.VarToDbl(dr["SumUmsatzsteuer"]);
                                            }
                                        }
                                        // haben is the running gross total minus the running tax,
                                        // so the last table's pass yields the full net.
                                        haben = habenBrutto - steuer;
                                    }
                                }
                                // The reader is closed before the next command runs on the same
                                // connection.
                                dr.Close();
                            }

                            where = tabellen[i] + ".Belegdatum>=@Startdatum AND " + tabellen[i] +
                                ".Belegdatum<=@Enddatum AND Konten.Nr=" + tabellen[i] + ".Sollkonto AND Konten.Nr=@KontoNr AND " +
                                tabellen[i] + ".Sollkonto_Sachkontoart<>@EUSTKonto";
                            where = where + " AND " + tabellen[i] + ".EBBuchung=" + (Provider == cConnection.enProvider.Access ? "FALSE" : "0");


                            // Debit side: the Sollbetrag sum, the tax as SUM(Umsatzsteuer −
                            // Vorsteuer) per booking, and the Umsatzsteuer sum.
                            using (command = new cCommand("SELECT SUM(" + tabellen[i] + ".Sollbetrag) AS SumSollbetrag, SUM(" +
                                tabellen[i] + ".Umsatzsteuer - " + tabellen[i] + ".Vorsteuer) AS Steuerbetrag, SUM(" +
                                tabellen[i] + ".Umsatzsteuer) AS SumUmsatzsteuer FROM " +
                                tabellen[i] + ", Konten WHERE " + where, db.Conn))
                            {
                                command.Parameters.Add(new cParameter("@Startdatum", Von));
                                command.Parameters.Add(new cParameter("@Enddatum", Bis));
                                command.Parameters.Add(new cParameter("@KontoNr", cHelper.VarToInt(row["Nr"])));
                                command.Parameters.Add(new cParameter("@EUSTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto.GetHashCode()));

                                DbDataReader dr = command.ExecuteReader();
                                if (dr.HasRows)
                                {
                                    dr.Read();
                                    // Debit amounts reduce haben or habenBrutto, and the tax
                                    // expression is still added to steuer. The special-code
                                    // Umsatzsteuer is subtracted from steuerUmbuchungReKorS.
                                    // Example with Nettomethode: credit 1,000.00, debit 200.00 and
                                    // a final steuer of 160.00 end at haben 800.00 and habenBrutto
                                    // 960.00.
                                    if (db.Nettomethode)
                                    {
                                        haben = haben - cHelper.VarToDbl(dr["SumSollbetrag"]);
                                        if (cHelper.VarToInt(row["Typ"]) == SMST_Win1AFiBu.EnumKONTO_TYP.KONTO_TYP_Vorsteuer.GetHashCode() &&
                                            cHelper.VarToInt(row["Umsatzsteuerkennzahl"]) == 60 && steuersatz != 0)
                                        {
                                            steuer = steuer + cHelper.Round(cHelper.VarToDbl(dr["Steuerbetrag"]) * steuersatz / 100, 2);

                                            if (cHelper.IsUVAKZSpezial(cHelper.VarToInt(row["Umsatzsteuerkennzahl"]), Oesterreich))
                                            {
                                                steuerUmbuchungReKorS = steuerUmbuchungReKorS - cHelper.Round(cHelper.VarToDbl(dr["SumUmsatzsteuer"]) * steuersatz / 100, 2);
                                            }
                                        }
                                        else
                                        {
                                            steuer = steuer + cHelper.VarToDbl(dr["Steuerbetrag"]);

                                            if (cHelper.IsUVAKZSpezial(cHelper.VarToInt(row["Umsatzsteuerkennzahl"]), Oesterreich))
                                            {
                                                steuerUmbuchungReKorS = steuerUmbuchungReKorS - cHelper.VarToDbl(dr["SumUmsatzsteuer"]);
                                            }
                                        }

                                        habenBrutto = haben + steuer;
                                    }
                                    else
                                    {
                                        habenBrutto = habenBrutto - cHelper.VarToDbl(dr["SumSollbetrag"]);
                                        if (cHelper.VarToInt(row["Typ"]) == SMST_Win1AFiBu.EnumKONTO_TYP.KONTO_TYP_Vorsteuer.GetHashCode() &&
                                            cHelper.VarToInt(row["Umsatzsteuerkennzahl"]) == 60 && steuersatz != 0)
                                        {
                                            steuer = steuer + cHelper.Round(cHelper.VarToDbl(dr["Steuerbetrag"]) * steuersatz / 100, 2);

                                            if (cHelper.IsUVAKZSpezial(cHelper.VarToInt(row["Umsatzsteuerkennzahl"]), Oesterreich))
                                            {
                                                steuerUmbuchungReKorS = steuerUmbuchungReKorS - cHelper.Round(cHelper.VarToDbl(dr["SumUmsatzsteuer"]) * steuersatz / 100, 2);
                                            }
                                        }
                                        else
                                        {
                                            steuer = steuer + cHelper.VarToDbl(dr["Steuerbetrag"]);
                                            if (cHelper.IsUVAKZSpezial(cHelper.VarToInt(row["Umsatzsteuerkennzahl"]), Oesterreich))
                                            {
                                                steuerUmbuchungReKorS = steuerUmbuchungReKorS - cHelper.VarToDbl(dr["SumUmsatzsteuer"]);
                                            }
                                        }

                                        haben = habenBrutto - steuer;
                                    }
                                }
                                // Closed before the EUST queries below reuse the connection.
                                dr.Close();
                            }

                            #region EB-Buchungsprobleme Löschung Buchung zum Abstimmen UVA + EB-Daten
                            // The next two queries add EUST-kind credits to steuer and subtract
                            // EUST-kind debits from it, as booking amounts rather than tax
                            // columns. A credit counts when its debit side is cash, bank, a
                            // creditor, a Bestandskonto flagged Verrechnungskonto_FA, or an EUST
                            // account whose code is 0 or missing.
                            if (Provider == cConnection.enProvider.Access)
                            {
                                where = tabellen[i] + ".Belegdatum >= @Startdatum AND " + tabellen[i] + ".Belegdatum <= @Enddatum AND Konten_Soll.Nr = " +
                                   tabellen[i] + ".Sollkonto AND Konten_Haben.Nr = " + tabellen[i] + ".Habenkonto AND Konten_Haben.Nr=@KontoNr AND " +
                                   tabellen[i] + ".Habenkonto_Sachkontoart=@EUSTKonto AND ((" + tabellen[i] +
                                   ".Sollkonto_Sachkontoart=@EUSTKonto AND (Konten_Soll.Umsatzsteuerkennzahl=0 OR ISNULL(Konten_Soll.Umsatzsteuerkennzahl))) OR " +
                                   tabellen[i] + ".Sollkonto_Sachkontoart=@Kreditorenkonto OR " +
                                   tabellen[i] + ".Sollkonto_Sachkontoart=@Kassa OR " +
                                   tabellen[i] + ".Sollkonto_Sachkontoart=@Bank OR (" + tabellen[i] +
                                   ".Sollkonto_Sachkontoart=@Bestandskonto AND Konten_Soll.Verrechnungskonto_FA = @VerrechnungskontoFA))";
                                where = where + " AND " + tabellen[i] + ".EBBuchung=FALSE";
                            }
                            else
                            {
                                where = tabellen[i] + ".Belegdatum >= @Startdatum AND " + tabellen[i] + ".Belegdatum <= @Enddatum AND Konten_Soll.Nr = " +
                                   tabellen[i] + ".Sollkonto AND Konten_Haben.Nr = " + tabellen[i] + ".Habenkonto AND Konten_Haben.Nr=@KontoNr AND " +
                                   tabellen[i] + ".Habenkonto_Sachkontoart=@EUSTKonto AND ((" + tabellen[i] +
                                   ".Sollkonto_Sachkontoart=@EUSTKonto AND (Konten_Soll.Umsatzsteuerkennzahl=0 OR Konten_Soll.Umsatzsteuerkennzahl IS NULL)) OR " +
                                   tabellen[i] + ".Sollkonto_Sachkontoart=@Kreditorenkonto OR " +
                                   tabellen[i] + ".Sollkonto_Sachkontoart=@Kassa OR " +
                                   tabellen[i] + ".Sollkonto_Sachkontoart=@Bank OR (" + tabellen[i] +
                                   ".Sollkonto_Sachkontoart=@Bestandskonto AND Konten_Soll.Verrechnungskonto_FA = @VerrechnungskontoFA))";
                                where = where + " AND " + tabellen[i] + ".EBBuchung=0";
                            }

                            // Comma join. The where clause ties both Konten aliases to the
                            // booking's accounts, so only bookings whose two accounts both exist
                            // count.
                            using (command = new cCommand("SELECT SUM(Habenbetrag) AS SumHabenbetrag FROM " + tabellen[i] + ", Konten as Konten_Soll, Konten as Konten_Haben WHERE " +
                                where, db.Conn))
                            {

                                command.Parameters.Add(new cParameter("@Startdatum", Von));
                                command.Parameters.Add(new cParameter("@Enddatum", Bis));
                                command.Parameters.Add(new cParameter("@KontoNr", cHelper.VarToInt(row["Nr"])));
                                command.Parameters.Add(new cParameter("@EUSTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto.GetHashCode()));
                                command.Parameters.Add(new cParameter("@Kreditorenkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto.GetHashCode()));
                                // The Kasse kind is bound under the name @Kassa, matching the
                                // placeholder in the text.
                                command.Parameters.Add(new cParameter("@Kassa", Convert.ToInt32(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)));
                                command.Parameters.Add(new cParameter("@Bank", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank.GetHashCode()));
                                command.Parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));
                                command.Parameters.Add(new cParameter("@VerrechnungskontoFA", true));

                                // The EUST credits add to steuer, not to haben.
                                steuer = steuer + cHelper.VarToDbl(command.ExecuteScalar());
                            }

                            // Mirror for debits to this account from EUST-kind debit sides, with
                            // the credit-side conditions swapped. The flag is written as TRUE for
                            // Access and 1 otherwise, so no @VerrechnungskontoFA is bound for it.
                            if (Provider == cConnection.enProvider.Access)
                            {
                                where = "Belegdatum >= @Startdatum AND Belegdatum <= @Enddatum AND Konten_Haben.Nr = Habenkonto AND Konten_Soll.Nr = Sollkonto AND Konten_Soll.Nr = @KontoNr AND (Sollkonto_Sachkontoart = @EUSTKonto) AND (" +
                                "(Habenkonto_Sachkontoart=@EUSTKonto AND (Konten_Haben.Umsatzsteuerkennzahl=0 OR ISNULL(Konten_Haben.Umsatzsteuerkennzahl))) OR Habenkonto_Sachkontoart=@Kreditorenkonto OR Habenkonto_Sachkontoart = @Kassa OR Habenkonto_Sachkontoart = @Bank OR (Habenkonto_Sachkontoart = @Bestandskonto AND Konten_Haben.Verrechnungskonto_FA = TRUE))";
                                where = where + " AND " + tabellen[i] + ".EBBuchung=FALSE";
                            }
                            else
                            {
                                where = "Belegdatum >= @Startdatum AND Belegdatum <= @Enddatum AND Konten_Haben.Nr = Habenkonto AND Konten_Soll.Nr = Sollkonto AND Konten_Soll.Nr = @KontoNr AND (Sollkonto_Sachkontoart = @EUSTKonto) AND (" +
                                "(Habenkonto_Sachkontoart=@EUSTKonto AND (Konten_Haben.Umsatzsteuerkennzahl=0 OR Konten_Haben.Umsatzsteuerkennzahl IS NULL)) OR Habenkonto_Sachkontoart=@Kreditorenkonto OR Habenkonto_Sachkontoart = @Kassa OR Habenkonto_Sachkontoart = @Bank OR (Habenkonto_Sachkontoart = @Bestandskonto AND Konten_Haben.Verrechnungskonto_FA = 1))";
                                where = where + " AND " + tabellen[i] + ".EBBuchung=0";
                            }

                            using (command = new cCommand("SELECT SUM(Sollbetrag) AS SumSollbetrag FROM " + tabellen[i] + ", Konten as Konten_Soll, Konten as Konten_Haben WHERE " +
                                where, db.Conn))
                            {
                                command.Parameters.Add(new cParameter("@Startdatum", Von));
                                command.Parameters.Add(new cParameter("@Enddatum", Bis));
                                command.Parameters.Add(new cParameter("@KontoNr", cHelper.VarToInt(row["Nr"])));
                                command.Parameters.Add(new cParameter("@EUSTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto.GetHashCode()));
                                command.Parameters.Add(new cParameter("@Kreditorenkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto.GetHashCode()));
                                command.Parameters.Add(new cParameter("@Kassa", Convert.ToInt32(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)));
                                command.Parameters.Add(new cParameter("@Bank", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank.GetHashCode()));
                                command.Parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));

                                // The EUST debits are subtracted from steuer.
                                steuer = steuer - cHelper.VarToDbl(command.ExecuteScalar());
                            }
                            #endregion
                            #endregion

                            #region KZ 46 Buchungen unter Berücksichtigung neuer VSt-KZ im Sollfeld
                            // For VSt-kind accounts with code 60 or 62, bookings against counter
                            // accounts flagged neither Zahllastkonto nor Verrechnungskonto_FA feed
                            // sonstigeSteuerkorrektur.
                            if (cHelper.VarToInt(row["Sachkontoart"]) == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto.GetHashCode())
                            {
                                if (cHelper.VarToInt(row["Umsatzsteuerkennzahl"]) == 60 || cHelper.VarToInt(row["Umsatzsteuerkennzahl"]) == 62)
                                {
                                    where = tabellen[i] + ".Belegdatum >= @Startdatum AND " + tabellen[i] + ".Belegdatum <= @Enddatum AND Konten.Nr = " + tabellen[i] + ".Habenkonto AND Konten.Nr = @KontoNr AND Konten_1.Nr = " + tabellen[i] + ".Sollkonto AND " + tabellen[i] + ".Habenkonto_Sachkontoart = @VSTKonto AND (Konten_1.Zahllastkonto = @Zahllastkonto AND Konten_1.Verrechnungskonto_FA=@VerrechnungskontoFA)";
                                    where = where + " AND " + tabellen[i] + ".EBBuchung=" + (Provider == cConnection.enProvider.Access ? "FALSE" : "0");

                                    // Credits to this account whose credit side is of VSt kind and
                                    // whose counter account, Konten_1, has both flags false, as
                                    // bound below.
                                    using (command = new cCommand("SELECT SUM(" + tabellen[i] + ".Habenbetrag) AS SumHabenbetrag FROM " +
                                        tabellen[i] + ", Konten, Konten AS Konten_1 WHERE " + where, db.Conn))
                                    {
                                        command.Parameters.Add(new cParameter("@Startdatum", Von));
                                        command.Parameters.Add(new cParameter("@Enddatum", Bis));
                                        command.Parameters.Add(new cParameter("@KontoNr", cHelper.VarToInt(row["Nr"])));
                                        command.Parameters.Add(new cParameter("@VSTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto.GetHashCode()));
                                        command.Parameters.Add(new cParameter("@Zahllastkonto", false));
                                        command.Parameters.Add(new cParameter("@VerrechnungskontoFA", false));

                                        double habenreKor = cHelper.VarToDbl(command.ExecuteScalar());
                                        // Credits add to the correction.
                                        sonstigeSteuerkorrektur = sonstigeSteuerkorrektur + habenreKor;
                                    }

                                    where = tabellen[i] + ".Belegdatum >= @Startdatum AND " + tabellen[i] + ".Belegdatum <= @Enddatum AND (Konten.Nr = " + tabellen[i] + ".Sollkonto) AND (Konten.Nr = @KontoNr) AND (Konten_1.Nr = " +
                                        tabellen[i] + ".Habenkonto) AND " + tabellen[i] + ".Sollkonto_Sachkontoart = @VSTKonto AND (Konten_1.Zahllastkonto =  @Zahllastkonto AND Konten_1.Verrechnungskonto_FA=@VerrechnungskontoFA)";
                                    where = where + " AND " + tabellen[i] + ".EBBuchung=" + (Provider == cConnection.enProvider.Access ? "FALSE" : "0");

                                    using (command = new cCommand("SELECT SUM(Sollbetrag) AS SumSollbetrag FROM " + tabellen[i] + ", Konten, " +
                                        "Konten AS Konten_1 WHERE " + where, db.Conn))
                                    {
                                        command.Parameters.Add(new cParameter("@Startdatum", Von));
                                        command.Parameters.Add(new cParameter("@Enddatum", Bis));
                                        command.Parameters.Add(new cParameter("@KontoNr", cHelper.VarToInt(row["Nr"])));
                                        command.Parameters.Add(new cParameter("@VSTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto.GetHashCode()));
                                        command.Parameters.Add(new cParameter("@Zahllastkonto", false));
                                        command.Parameters.Add(new cParameter("@VerrechnungskontoFA", false));

                                        // Debits enter negated, so the correction ends as credits
                                        // minus debits.
                                        double sollreKor = cHelper.VarToDbl(command.ExecuteScalar()) * -1;
                                        sonstigeSteuerkorrektur = sonstigeSteuerkorrektur + sollreKor;
                                    }
                                }
                            }
                            #endregion

                            #region S in Ö
                            // Applies only when Oesterreich is false. VSt-kind accounts with code
                            // 63 get the same kind of correction, here only requiring that the
                            // counter account is not a Zahllastkonto.
                            if (!Oesterreich)
                            {
                                if (cHelper.VarToInt(row["Sachkontoart"]) == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto.GetHashCode() && cHelper.VarToInt(row["Umsatzsteuerkennzahl"]) == 63)
                                {
                                    where = tabellen[i] + ".Belegdatum >= @Startdatum AND " + tabellen[i] + ".Belegdatum <= @Enddatum AND Konten.Nr = " + tabellen[i] + ".Habenkonto AND Konten.Nr = @KontoNr AND Konten_1.Nr = " + tabellen[i] + ".Sollkonto AND " + tabellen[i] + ".Habenkonto_Sachkontoart = @VSTKonto AND Konten_1.Zahllastkonto = " + (Provider == cConnection.enProvider.Access ? "FALSE" : "0");
                                    where = where + " AND " + tabellen[i] + ".EBBuchung=" + (Provider == cConnection.enProvider.Access ? "FALSE" : "0");

                                    using (command = new cCommand("SELECT SUM(Habenbetrag) AS SumHaben FROM " + tabellen[i] + ", Konten, Konten AS Konten_1 WHERE " + where, db.Conn))
                                    {
                                        command.Parameters.Add(new cParameter("@Startdatum", Von));
                                        command.Parameters.Add(new cParameter("@Enddatum", Bis));
                                        command.Parameters.Add(new cParameter("@KontoNr", cHelper.VarToInt(row["Nr"])));
                                        command.Parameters.Add(new cParameter("@VSTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto.GetHashCode()));

                                        double sumReVst = cHelper.VarToDbl(command.ExecuteScalar());
                                        // Credits to this account add to the correction.
                                        sonstigeSteuerkorrektur = sonstigeSteuerkorrektur + sumReVst;
                                    }

                                    where = tabellen[i] + ".Belegdatum >= @Startdatum AND " + tabellen[i] + ".Belegdatum <= @Enddatum AND Konten.Nr = " + tabellen[i] + ".Sollkonto AND Konten.Nr = @KontoNr AND Konten_1.Nr = " + tabellen[i] + ".Habenkonto AND " + tabellen[i] + ".Sollkonto_Sachkontoart = @VSTKonto AND Konten_1.Zahllastkonto = " + (Provider == cConnection.enProvider.Access ? "FALSE" : "0");
                                    where = where + " AND " + tabellen[i] + ".EBBuchung=" + (Provider == cConnection.enProvider.Access ? "FALSE" : "0");

                                    double sumKoVst;
                                    using (command = new cCommand("SELECT SUM(Sollbetrag) AS SumSoll FROM " + tabellen[i] + ", Konten, Konten AS Konten_1 WHERE " + where, db.Conn))
                                    {
                                        command.Parameters.Add(new cParameter("@Startdatum", Von));
                                        command.Parameters.Add(new cParameter("@Enddatum", Bis));
                                        command.Parameters.Add(new cParameter("@KontoNr", cHelper.VarToInt(row["Nr"])));
                                        command.Parameters.Add(new cParameter("@VSTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto.GetHashCode()));

                                        sumKoVst = cHelper.VarToDbl(command.ExecuteScalar());
                                        // Debits are subtracted from the correction.
                                        sonstigeSteuerkorrektur = sonstigeSteuerkorrektur - sumKoVst;
                                    }
                                }
                            }
                            #endregion
                        }
                        #endregion

                        #region Eintrag KKonto
                        // A non-zero correction replaces steuer entirely instead of being added to
                        // it. Example: steuer 12.00 from the bookings and a correction of 5.00
                        // give steuer 5.00.
                        if (cHelper.Round(sonstigeSteuerkorrektur, 2) != 0)
                        {
                            steuer = cHelper.Round(sonstigeSteuerkorrektur, 2);
                        }

                        // The special-code Umsatzsteuer is used only as a fallback when steuer
                        // rounds to 0.
                        if (cHelper.Round(steuerUmbuchungReKorS, 2) != 0 && cHelper.Round(steuer, 2) == 0)
                        {
                            steuer = cHelper.Round(steuerUmbuchungReKorS, 2);
                        }

                        // Without Nettomethode the row reports the gross amount, overwriting the
                        // net value computed in the loop.
                        if (!db.Nettomethode)
                        {
                            haben = habenBrutto;
                        }

                        // With NullwerteDrucken, every selected account is written even when all
                        // of its totals are 0.
                        if (NullwerteDrucken)
                        {
                            kontoHinzufuegen(db, cHelper.VarToString(row["Kontonummer"]), cHelper.VarToString(row["Bezeichnung"]), cHelper.VarToInt(row["Umsatzsteuerkennzahl"]), haben, steuer, ref eintraege);
                        }
                        else
                        {
                            // Otherwise, the account is written when haben, steuer or
                            // steuerUmbuchungReKorS is non-zero. These are compared unrounded, so
                            // a remainder of 0.001 keeps the account.
                            if (haben != 0 || steuer != 0 || steuerUmbuchungReKorS != 0)
                            {
                                kontoHinzufuegen(db, cHelper.VarToString(row["Kontonummer"]), cHelper.VarToString(row["Bezeichnung"]), cHelper.VarToInt(row["Umsatzsteuerkennzahl"]), haben, steuer, ref eintraege);
                            }
                        }
                        #endregion
                    }
                    #endregion
                }

                // FallIstversteuerung berücksichtigen
                if (Istversteuerung)
                {
                    // The summary rows are added once per database, after all per-account rows and
                    // after the zero filter has run.
                    foreach (SMSDatenbank db in datenbanken)
                    {
                        istversteuerungBeruecksichtigen(db, ref eintraege);
                    }
                }

                // Eintraege nach Kontonummer aufsteigend sortieren
                eintraege = eintraege.OrderBy(x => x.Kontonummer).ToList();

                // Reached only after every section and the ordering by Kontonummer have finished.
                // The ordering compares Kontonummer as text, so the USt and VSt summary rows fall
                // among the account numbers by string order.
                success = true;
                error = string.Empty;
            }
            catch (Exception ex)
            {
                // The exception message is the only failure detail passed back. The list is
                // returned as far as it got, without the ordering.
                success = false;
                error = ex.Message;
            }
            finally
            {
                // The database connections are closed whether the run succeeded or not. The list
                // entries are closed as well, which for Access covers the separately located
                // period database.
                if (aktuelleDb != null)
                {
                    if (aktuelleDb.Conn != null)
                    {
                        aktuelleDb.Conn.Close();
                        aktuelleDb.Conn.Dispose();
                    }

                    // Nested under the aktuelleDb check, so the list is only walked when
                    // preparation produced a database.
                    if (datenbanken != null)
                    {
                        for (int i = 0; i < datenbanken.Count; i++)
                        {
                            if (datenbanken[i] != null)
                            {
                                if (datenbanken[i].Conn != null)
                                {
                                    datenbanken[i].Conn.Close();
                                    datenbanken[i].Conn.Dispose();
                                }
                            }
                        }
                    }
                }
            }

            // Returned after the finally block; after a failure this holds the rows added before
            // the exception.
            return eintraege.ToArray();
        }

        /// <summary>
        /// Appends the USt summary row and, for later years, the VSt summary row. It reads bookings
        /// by the account kinds stored on each booking instead of by account. Where rows are read
        /// one by one, bookings listed in IstVersteuerung_BuchungenOhneSteuer are skipped; the
        /// SQL-side sums do not consult that table.
        /// </summary>
        private void istversteuerungBeruecksichtigen(SMSDatenbank db, ref List<cUVPEintrag> eintraege)
        {
            // haben, steuer and sonstigeSteuerkorrektur accumulate across all tables, while
            // steuerUmbuchungReKorS is reset for each table in the USt part.
            double haben = 0;
            double steuer = 0;
            double steuerUmbuchungReKorS = 0;
            double sonstigeSteuerkorrektur = 0;

            string where = string.Empty;
            string[] tabellen;

            if (Stapelbuchungen)
            {
                tabellen = new string[2] { "Buchungen", "Stapel_Buchungen" };
            }
            else
            {
                tabellen = new string[1] { "Buchungen" };
            }

            // For each table, the USt part collects payment-related amounts and the tax moved
            // between the not-due and the due output-tax accounts.
            for (int i = 0; i <= tabellen.GetUpperBound(0); i++)
            {
                // Reset so each table's posted Umsatzsteuer is added to steuer once, at the end of
                // that table's pass. Example: 3.00 in Buchungen and 2.00 in Stapel_Buchungen give
                // steuer 3.00 and then 5.00. Without the reset, the second pass would add 5.00
                // instead of 2.00.
                steuerUmbuchungReKorS = 0;

                #region Bestimmung Haben und Umsatzsteuer
                // Kreditor, Bank, Kasse, Bestand an Debitor
                where = "Belegdatum >= @Startdatum AND Belegdatum <= @Enddatum AND Sollkonto_Sachkontoart IN (@Kreditorenkonto,@Bank,@Kasse,@Bestandskonto) AND Habenkonto_Sachkontoart = @Debitorenkonto AND EBBuchung=@EBBuchung";

                // The filter uses the Sachkontoart columns stored on the booking, so no join to
                // Konten is needed and the Mandant condition applies to the booking table itself.
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    where += " AND Mandant=@Mandant";
                }

                // Rows are read one by one rather than summed in SQL, so each booking can be
                // checked against the exclusion table first.
                using (cCommand command = new cCommand("SELECT Belegdatum, Nr, Habenbetrag FROM " + tabellen[i] + " WHERE " + where, db.Conn))
                {
                    command.Parameters.Add(new cParameter("@Startdatum", Von));
                    command.Parameters.Add(new cParameter("@Enddatum", Bis));
                    command.Parameters.Add(new cParameter("@Kreditorenkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto.GetHashCode()));
                    command.Parameters.Add(new cParameter("@Bank", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank.GetHashCode()));
                    command.Parameters.Add(new cParameter("@Kasse", Convert.ToInt32(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)));
                    command.Parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));
                    command.Parameters.Add(new cParameter("@Debitorenkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto.GetHashCode()));
                    command.Parameters.Add(new cParameter("@EBBuchung", false));    // muss FALSE sein, damit EB-Buchungen ausgeschlossen werden

                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        command.Parameters.Add(new cParameter("@Mandant", Mandant));
                    }

                    DbDataReader dr = command.ExecuteReader();
                    while (dr.Read())
                    {
                        // The Habenbetrag of creditor, cash, bank or Bestand debits against a
                        // debtor counts only when the booking is not listed.
                        if (!istversteuerungBuchungOhneSteuer(cHelper.VarToDate(dr["Belegdatum"]), cHelper.VarToInt(dr["Nr"]), db))
                        {
                            sonstigeSteuerkorrektur = sonstigeSteuerkorrektur + cHelper.VarToDbl(dr["Habenbetrag"]);
                        }
                    }
                    dr.Close();
                }

                // Bank, Kasse an Ertragskonto => positiver Betrag
                where = "Belegdatum >= @Startdatum AND Belegdatum <= @Enddatum AND Sollkonto_Sachkontoart IN (@Bank,@Kasse,@Bestandskonto) AND Habenkonto_Sachkontoart = @Ertragskonto AND EBBuchung=@EBBuchung";
                
                // Cash, bank or Bestand debits against a revenue account add to haben, again
                // booking by booking.
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    where += " AND Mandant=@Mandant";
                }

                using (cCommand command = new cCommand("SELECT Belegdatum, Nr, Habenbetrag FROM " + tabellen[i] + " WHERE " + where, db.Conn))
                {
                    command.Parameters.Add(new cParameter("@Startdatum", Von));
                    command.Parameters.Add(new cParameter("@Enddatum", Bis));
                    command.Parameters.Add(new cParameter("@Bank", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank.GetHashCode()));
                    command.Parameters.Add(new cParameter("@Kasse", Convert.ToInt32(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)));
                    command.Parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));
                    command.Parameters.Add(new cParameter("@Ertragskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto.GetHashCode()));
                    command.Parameters.Add(new cParameter("@EBBuchung", false));    // muss FALSE sein, damit EB-Buchungen ausgeschlossen werden

                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        command.Parameters.Add(new cParameter("@Mandant", Mandant));
                    }

                    DbDataReader dr = command.ExecuteReader();
                    while (dr.Read())
                    {
                        if (!istversteuerungBuchungOhneSteuer(cHelper.VarToDate(dr["Belegdatum"]), cHelper.VarToInt(dr["Nr"]), db))
                        {
                            // Only unlisted bookings raise haben.
                            haben = haben + cHelper.VarToDbl(dr["Habenbetrag"]);
                        }
                    }
                    dr.Close();
                }

                // Bank, Kasse, Bestand an Ertragskonto: Umsatzsteuer
                using (cCommand command = new cCommand("SELECT SUM(Umsatzsteuer) FROM Konten INNER JOIN " + tabellen[i] +
                    " ON Konten.Nr = " + tabellen[i] + ".HabenUSt_verbuchen_auf_Konto WHERE Belegdatum >= @Startdatum and Belegdatum <= @Enddatum AND sollkonto_sachkontoart IN (@Bank,@Kasse,@Bestandskonto) " +
                    "AND habenkonto_sachkontoart=@Ertragskonto AND konten.sachkontoart=@UStkonto AND EBBuchung=@EBBuchung" + (Provider == cConnection.enProvider.SQLServer ? " AND Konten.Mandant=@Mandant" : ""), db.Conn))
                {
                    // Konten is joined on HabenUSt_verbuchen_auf_Konto, keeping bookings whose
                    // output tax is posted to a UST-kind account. Their Umsatzsteuer total goes to
                    // steuerUmbuchungReKorS, summed in SQL.
                    command.Parameters.Add(new cParameter("@Startdatum", Von));
                    command.Parameters.Add(new cParameter("@Enddatum", Bis));
                    command.Parameters.Add(new cParameter("@Bank", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank.GetHashCode()));
                    command.Parameters.Add(new cParameter("@Kasse", Convert.ToInt32(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)));
                    command.Parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));
                    command.Parameters.Add(new cParameter("@Ertragskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto.GetHashCode()));
                    command.Parameters.Add(new cParameter("@UStkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto.GetHashCode()));
                    command.Parameters.Add(new cParameter("@EBBuchung", false));    // muss FALSE sein, damit EB-Buchungen ausgeschlossen werden

                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        command.Parameters.Add(new cParameter("@Mandant", Mandant));
                    }

                    // Added to the per-table total, which is moved into steuer at the end of this
                    // pass.
                    steuerUmbuchungReKorS = steuerUmbuchungReKorS + cHelper.VarToDbl(command.ExecuteScalar());
                }

                where = "Belegdatum >= @Startdatum AND Belegdatum <= @Enddatum AND Sollkonto=@UstNichtfaellig AND Habenkonto_Sachkontoart=@Ustkonto";
                // Transfers from the not-due output-tax account (debit) to a UST-kind account
                // (credit) add their Habenbetrag to steuer.
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    where += " AND Mandant=@Mandant";
                }

                using (cCommand command = new cCommand("SELECT SUM(Habenbetrag) FROM " + tabellen[i] + " WHERE " + where, db.Conn))
                {
                    command.Parameters.Add(new cParameter("@Startdatum", Von));
                    command.Parameters.Add(new cParameter("@Enddatum", Bis));
                    command.Parameters.Add(new cParameter("@UstNichtfaellig", IstversteuerungUStNichtFaellig));
                    command.Parameters.Add(new cParameter("@Ustkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto.GetHashCode()));

                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        command.Parameters.Add(new cParameter("@Mandant", Mandant));
                    }

                    // The transferred amount raises steuer directly.
                    steuer = steuer + cHelper.VarToDbl(command.ExecuteScalar());
                }

                #endregion

                #region Bestimmung Soll und Vorsteuer

                // Debitor an Bank, Kasse => Minus
                where = "Belegdatum >= @Startdatum AND Belegdatum <= @Enddatum AND Sollkonto_Sachkontoart = @Debitorenkonto AND Habenkonto_Sachkontoart IN (@Bank,@Kasse,@Bestandskonto) AND EBBuchung=@EBBuchung";

                // Debtor debits against cash, bank or Bestand reduce sonstigeSteuerkorrektur,
                // booking by booking with the exclusion check.
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    where += " AND Mandant=@Mandant";
                }

                using (cCommand command = new cCommand("SELECT Belegdatum, Nr, Sollbetrag FROM " + tabellen[i] + " WHERE " + where, db.Conn))
                {
                    command.Parameters.Add(new cParameter("@Startdatum", Von));
                    command.Parameters.Add(new cParameter("@Enddatum", Bis));
                    command.Parameters.Add(new cParameter("@Debitorenkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto.GetHashCode()));
                    command.Parameters.Add(new cParameter("@Bank", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank.GetHashCode()));
                    command.Parameters.Add(new cParameter("@Kasse", Convert.ToInt32(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)));
                    command.Parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));
                    command.Parameters.Add(new cParameter("@EBBuchung", false));    // muss FALSE sein, damit EB-Buchungen ausgeschlossen werden

                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        command.Parameters.Add(new cParameter("@Mandant", Mandant));
                    }

                    DbDataReader dr = command.ExecuteReader();
                    while (dr.Read())
                    {
                        if (!istversteuerungBuchungOhneSteuer(cHelper.VarToDate(dr["Belegdatum"]), cHelper.VarToInt(dr["Nr"]), db))
                        {
                            sonstigeSteuerkorrektur = sonstigeSteuerkorrektur - cHelper.VarToDbl(dr["Sollbetrag"]);
                        }
                    }
                    dr.Close();
                }

                // Ertragskonto an Bank, Kasse => Minus
                where = "Belegdatum >= @Startdatum AND Belegdatum <= @Enddatum AND Sollkonto_Sachkontoart = @Ertragskonto AND Habenkonto_Sachkontoart IN (@Bank,@Kasse)";
                // Revenue debits against cash or bank reduce haben, booking by booking with the
                // exclusion check.
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    where += " AND Mandant=@Mandant";
                }

                using (cCommand command = new cCommand("SELECT Belegdatum, Nr, Sollbetrag FROM " + tabellen[i] + " WHERE " + where, db.Conn))
                {
                    command.Parameters.Add(new cParameter("@Startdatum", Von));
                    command.Parameters.Add(new cParameter("@Enddatum", Bis));
                    command.Parameters.Add(new cParameter("@Ertragskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto.GetHashCode()));
                    command.Parameters.Add(new cParameter("@Bank", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank.GetHashCode()));
                    command.Parameters.Add(new cParameter("@Kasse", Convert.ToInt32(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)));

                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        command.Parameters.Add(new cParameter("@Mandant", Mandant));
                    }

                    DbDataReader dr = command.ExecuteReader();
                    while (dr.Read())
                    {
                        if (!istversteuerungBuchungOhneSteuer(cHelper.VarToDate(dr["Belegdatum"]), cHelper.VarToInt(dr["Nr"]), db))
                        {
                            // Only unlisted bookings lower haben.
                            haben = haben - cHelper.VarToDbl(dr["Sollbetrag"]);
                        }
                    }
                    dr.Close();
                }

                // Ertragskonto an Bank, Kasse, Bestand: Umsatzsteuer
                using (cCommand command = new cCommand("SELECT SUM(Umsatzsteuer) FROM Konten INNER JOIN " + tabellen[i] +
                    " ON Konten.Nr = " + tabellen[i] + ".SollUSt_verbuchen_auf_Konto where Belegdatum >= @Startdatum AND Belegdatum <= @Enddatum And sollkonto_sachkontoart=@Ertragskonto and habenkonto_sachkontoart in (@Bank,@Kasse,@Bestandskonto) " +
                    "AND konten.sachkontoart=@USTKonto AND EBBuchung=@EBBuchung" + (Provider == cConnection.enProvider.SQLServer ? " AND Konten.Mandant=@Mandant" : ""), db.Conn))
                {
                    // The same tax query for the debit side, with Konten joined on
                    // SollUSt_verbuchen_auf_Konto; its total also goes to steuerUmbuchungReKorS.
                    command.Parameters.Add(new cParameter("@Startdatum", Von));
                    command.Parameters.Add(new cParameter("@Enddatum", Bis));
                    command.Parameters.Add(new cParameter("@Ertragskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto.GetHashCode()));
                    command.Parameters.Add(new cParameter("@Bank", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank.GetHashCode()));
                    command.Parameters.Add(new cParameter("@Kasse", Convert.ToInt32(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)));
                    command.Parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));
                    command.Parameters.Add(new cParameter("@USTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto.GetHashCode()));
                    command.Parameters.Add(new cParameter("@EBBuchung", false));    // muss FALSE sein, damit EB-Buchungen ausgeschlossen werden

                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        command.Parameters.Add(new cParameter("@Mandant", Mandant));
                    }

                    steuerUmbuchungReKorS = steuerUmbuchungReKorS + cHelper.VarToDbl(command.ExecuteScalar());
                }

                where = "Belegdatum >= @Startdatum AND Belegdatum <= @Enddatum AND Sollkonto_Sachkontoart=@USTKonto AND Habenkonto= @USTNichtFaellig";

                // Transfers back, a UST-kind debit against the not-due account, reduce steuer.
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    where += " AND Mandant=@Mandant";
                }

                using (cCommand command = new cCommand("SELECT SUM(Sollbetrag) FROM " + tabellen[i] + " WHERE " + where, db.Conn))
                {
                    command.Parameters.Add(new cParameter("@Startdatum", Von));
                    command.Parameters.Add(new cParameter("@Enddatum", Bis));
                    command.Parameters.Add(new cParameter("@USTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto.GetHashCode()));
                    command.Parameters.Add(new cParameter("@USTNichtFaellig", IstversteuerungUStNichtFaellig));

                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        command.Parameters.Add(new cParameter("@Mandant", Mandant));
                    }

                    // The returned amount lowers steuer directly.
                    steuer = steuer - cHelper.VarToDbl(command.ExecuteScalar());
                }


                // Adds this table's posted Umsatzsteuer once. Together with the reset at the start
                // of the pass, each table contributes only its own total.
                steuer = steuer + steuerUmbuchungReKorS;
                #endregion

            }

            // The USt summary row takes the rounded haben as Betrag and the rounded steuer as
            // Steuerbetrag. It is added without the NullwerteDrucken check, so it appears even
            // when both are 0.
            cUVPEintrag element = new cUVPEintrag
            {
                Kontonummer = "USt",
                Kontobezeichnung = "USt auslösende Konten (Zahlungsmittel, Privat, Umb. Kreditor)",
                Gruppe = UVPGruppe_UStVAKonten,
                Betrag = cHelper.Round(haben, 2),
                Steuerbetrag = cHelper.Round(steuer, 2),
                Kennziffer = "vereinnahmte Entgelte"
            };
            // Appended after the per-account rows and ordered later together with them.
            eintraege.Add(element);

            // vereinnahmte Vorsteuer
            if (Bis.Year > 2012)
            {
                // The input-tax part starts from zero totals, sums over all tables, and writes its
                // row once after the loop.
                haben = 0;
                sonstigeSteuerkorrektur = 0;
                steuer = 0;
                steuerUmbuchungReKorS = 0;

                for (int i = 0; i <= tabellen.GetUpperBound(0); i++)
                {
                    // Kreditor an Bank, Kasse, Bestand => Plus
                    where = "Belegdatum >= @Startdatum AND Belegdatum <= @Enddatum AND Sollkonto_Sachkontoart = @Kreditorenkonto AND Habenkonto_Sachkontoart IN (@Bank, @Kasse, @Bestandskonto) AND EBBuchung=@EBBuchung";

                    // Creditor debits against cash, bank or Bestand add to
                    // sonstigeSteuerkorrektur. They are summed in SQL, so the exclusion table is
                    // not consulted here.
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        where += " AND Mandant=@Mandant";
                    }

                    using (cCommand command = new cCommand("SELECT SUM(Sollbetrag) FROM " + tabellen[i] + " WHERE " + where, db.Conn))
                    {
                        command.Parameters.Add(new cParameter("@Startdatum", Von));
                        command.Parameters.Add(new cParameter("@Enddatum", Bis));
                        command.Parameters.Add(new cParameter("@Kreditorenkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto.GetHashCode()));
                        command.Parameters.Add(new cParameter("@Bank", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank.GetHashCode()));
                        command.Parameters.Add(new cParameter("@Kasse", Convert.ToInt32(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)));
                        command.Parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));
                        command.Parameters.Add(new cParameter("@EBBuchung", false)); // muss FALSE sein, damit EB-Buchungen ausgeschlossen werden

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            command.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        sonstigeSteuerkorrektur = sonstigeSteuerkorrektur + cHelper.VarToDbl(command.ExecuteScalar());
                    }

                    // Aufwand an Bank, Kasse, Bestand => Plus
                    where = "Belegdatum >= @Startdatum AND Belegdatum <= @Enddatum AND EBBuchung=@EBBuchung AND Sollkonto_Sachkontoart IN (@Aufwandskonto,@Bestandskonto) AND Habenkonto_Sachkontoart IN (@Bank, @Kasse, @Bestandskonto1) AND (Konten.Verrechnungskonto_FA=@VerrechnungskontoFA AND Konten.Zahllastkonto=@Zahllastkonto)" +
                        " AND (Konten_1.Verrechnungskonto_FA=@VerrechnungskontoFA1 AND Konten_1.Zahllastkonto=@Zahllastkonto1)";
                    // Expense or Bestand debits against cash, bank or Bestand add to haben when
                    // neither account is flagged Verrechnungskonto_FA or Zahllastkonto. Konten is
                    // joined on the debit account and Konten_1 on the credit account, and for SQL
                    // Server the Mandant comes from Konten.
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        where += " AND Konten.Mandant=@Mandant";
                    }

                    using (cCommand command = new cCommand("SELECT SUM(Sollbetrag) FROM (Konten INNER JOIN " + tabellen[i] + " ON Konten.Nr = " + tabellen[i] +
                        ".Sollkonto) INNER JOIN Konten AS Konten_1 ON " + tabellen[i] + ".Habenkonto = Konten_1.Nr WHERE " + where, db.Conn))
                    {
                        command.Parameters.Add(new cParameter("@Startdatum", Von));
                        command.Parameters.Add(new cParameter("@Enddatum", Bis));
                        command.Parameters.Add(new cParameter("@EBBuchung", false));
                        command.Parameters.Add(new cParameter("@Aufwandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto.GetHashCode()));
                        command.Parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));
                        command.Parameters.Add(new cParameter("@Bank", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank.GetHashCode()));
                        command.Parameters.Add(new cParameter("@Kasse", Convert.ToInt32(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)));
                        // The Bestand kind appears in both lists and is bound a second time under
                        // its own name; the two flag pairs likewise get separate names for Konten
                        // and Konten_1.
                        command.Parameters.Add(new cParameter("@Bestandskonto1", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));
                        command.Parameters.Add(new cParameter("@VerrechnungskontoFA", false));
                        command.Parameters.Add(new cParameter("@Zahllastkonto", false));
                        command.Parameters.Add(new cParameter("@VerrechnungskontoFA1", false));
                        command.Parameters.Add(new cParameter("@Zahllastkonto1", false));
                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            command.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }
                        // Summed in SQL, so these amounts raise haben without the exclusion check.
                        haben = haben + cHelper.VarToDbl(command.ExecuteScalar());
                    }

                    where = "SELECT SUM(Vorsteuer) FROM Konten INNER JOIN " + tabellen[i] + " ON Konten.Nr = " + tabellen[i] +
                        ".SollVSt_verbuchen_auf_Konto WHERE " + tabellen[i] + ".Belegdatum >= @Startdatum AND " + tabellen[i] + ".Belegdatum <= @Enddatum AND EBBuchung=@EBBuchung AND Habenkonto_sachkontoart in (@Bank,@Kasse,@Bestandskonto) and " +
                        tabellen[i] + ".Sollkonto_sachkontoart in (@Aufwandskonto, @Bestandskonto1) AND konten.sachkontoart=@VSTKonto";

                    // Although stored in where, this string is the full statement. It takes the
                    // Vorsteuer of the same kind of bookings, joined on
                    // SollVSt_verbuchen_auf_Konto to VSt-kind accounts, and adds it to
                    // steuerUmbuchungReKorS.
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        where += " AND Konten.Mandant=@Mandant";
                    }

                    using (cCommand command = new cCommand(where, db.Conn))
                    {
                        command.Parameters.Add(new cParameter("@Startdatum", Von));
                        command.Parameters.Add(new cParameter("@Enddatum", Bis));
                        command.Parameters.Add(new cParameter("@EBBuchung", false));
                        command.Parameters.Add(new cParameter("@Bank", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank.GetHashCode()));
                        command.Parameters.Add(new cParameter("@Kasse", Convert.ToInt32(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)));
                        command.Parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));
                        command.Parameters.Add(new cParameter("@Aufwandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto.GetHashCode()));
                        command.Parameters.Add(new cParameter("@Bestandskonto1", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));
                        command.Parameters.Add(new cParameter("@VSTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto.GetHashCode()));
                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            command.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }
                        steuerUmbuchungReKorS = steuerUmbuchungReKorS + cHelper.VarToDbl(command.ExecuteScalar());
                    }

                    where = "Belegdatum >= @Startdatum AND Belegdatum <= @Enddatum AND Sollkonto_Sachkontoart=@VSTKonto AND Habenkonto=@VSTNichtFaellig";
                    // VSt-kind debits against the not-due input-tax account add their amount to
                    // steuer.
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        where += " AND Mandant=@Mandant";
                    }

                    using (cCommand command = new cCommand("SELECT SUM(Sollbetrag) FROM " + tabellen[i] + " WHERE " + where, db.Conn))
                    {
                        command.Parameters.Add(new cParameter("@Startdatum", Von));
                        command.Parameters.Add(new cParameter("@Enddatum", Bis));
                        command.Parameters.Add(new cParameter("@VSTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto.GetHashCode()));
                        command.Parameters.Add(new cParameter("@VSTNichtFaellig", IstversteuerungVStNichtfaellig));

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            command.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        steuer = steuer + cHelper.VarToDbl(command.ExecuteScalar());
                    }

                    where = "Belegdatum >= @Startdatum AND Belegdatum <= @Enddatum AND Sollkonto_Sachkontoart IN (@Bank,@Kasse,@Bestandskonto) AND Habenkonto_Sachkontoart = @Kreditorenkonto AND EBBuchung=@EBBuchung";
                    // Cash, bank or Bestand debits against a creditor reduce
                    // sonstigeSteuerkorrektur, booking by booking with the exclusion check.
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        where += " AND Mandant=@Mandant";
                    }

                    using (cCommand command = new cCommand("SELECT Belegdatum, Nr, Habenbetrag FROM " + tabellen[i] + " WHERE " + where, db.Conn))
                    {
                        command.Parameters.Add(new cParameter("@Startdatum", Von));
                        command.Parameters.Add(new cParameter("@Enddatum", Bis));
                        command.Parameters.Add(new cParameter("@Bank", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank.GetHashCode()));
                        command.Parameters.Add(new cParameter("@Kasse", Convert.ToInt32(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)));
                        command.Parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));
                        command.Parameters.Add(new cParameter("@Kreditorenkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto.GetHashCode()));
                        command.Parameters.Add(new cParameter("@EBBuchung", false)); // muss FALSE sein, damit EB-Buchungen ausgeschlossen werden

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            command.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        DbDataReader dr = command.ExecuteReader();
                        while (dr.Read())
                        {
                            if (!istversteuerungBuchungOhneSteuer(cHelper.VarToDate(dr["Belegdatum"]), cHelper.VarToInt(dr["Nr"]), db))
                            {
                                sonstigeSteuerkorrektur = sonstigeSteuerkorrektur - cHelper.VarToDbl(dr["Habenbetrag"]);
                            }
                        }
                        dr.Close();
                    }

                    where = "Belegdatum >= @Startdatum AND Belegdatum <= @Enddatum AND Habenkonto_Sachkontoart IN (@Aufwandskonto,@Bestandskonto) AND Sollkonto_Sachkontoart IN (@Bank,@Kasse,@Bestandskonto1) " +
                        "AND EBBuchung=@EBBuchung AND (Konten.Verrechnungskonto_FA=@VerrechnungskontoFA AND Konten_1.Verrechnungskonto_FA=@VerrechnungskontoFA1 AND Konten.Zahllastkonto=@Zahllastkonto AND Konten_1.Zahllastkonto=@Zahllastkonto1)";

                    // Reverse of the expense case: expense or Bestand credits against cash, bank
                    // or Bestand, with both accounts unflagged, reduce haben booking by booking.
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        where += " AND Konten.Mandant=@Mandant";
                    }

                    // The booking number is selected under its own alias because the same query
                    // also joins two Konten rows, which have an Nr column of their own.
                    using (cCommand command = new cCommand("SELECT Belegdatum, " + tabellen[i] + ".Nr AS Buchungnr, " + tabellen[i] + ".Habenbetrag, Sollkonto, Habenkonto FROM (Konten INNER JOIN " + tabellen[i] + " ON Konten.Nr = " + tabellen[i] +
                        ".Sollkonto) INNER JOIN Konten AS Konten_1 ON " + tabellen[i] + ".Habenkonto = Konten_1.Nr WHERE " + where, db.Conn))
                    {
                        command.Parameters.Add(new cParameter("@Startdatum", Von));
                        command.Parameters.Add(new cParameter("@Enddatum", Bis));
                        command.Parameters.Add(new cParameter("@Aufwandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto.GetHashCode()));
                        command.Parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));
                        command.Parameters.Add(new cParameter("@Bank", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank.GetHashCode()));
                        command.Parameters.Add(new cParameter("@Kasse", Convert.ToInt32(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)));
                        command.Parameters.Add(new cParameter("@Bestandskonto1", Convert.ToInt32(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto)));
                        command.Parameters.Add(new cParameter("@EBBuchung", false));    // muss FALSE sein, damit EB-Buchungen ausgeschlossen werden
                        command.Parameters.Add(new cParameter("@VerrechnungskontoFA", false));
                        command.Parameters.Add(new cParameter("@VerrechnungskontoFA1", false));
                        command.Parameters.Add(new cParameter("@Zahllastkonto", false));
                        command.Parameters.Add(new cParameter("@Zahllastkonto1", false));

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            command.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        DbDataReader dr = command.ExecuteReader();
                        while (dr.Read())
                        {
                            if (!istversteuerungBuchungOhneSteuer(cHelper.VarToDate(dr["Belegdatum"]), cHelper.VarToInt(dr["BuchungNr"]), db))
                            {
                                haben = haben - cHelper.VarToDbl(dr["Habenbetrag"]);
                            }
                        }
                        dr.Close();
                    }

                    where = "SELECT SUM(Vorsteuer) FROM Konten INNER JOIN " + tabellen[i] + " ON Konten.Nr = " +
                        tabellen[i] + ".HabenVSt_verbuchen_auf_Konto WHERE Belegdatum >= @Startdatum AND Belegdatum <= @Enddatum AND EBBuchung=@EBBuchung AND sollkonto_sachkontoart IN (@Bank, @Kasse, @Bestandskonto) AND habenkonto_sachkontoart in (@Aufwandskonto, @Bestandskonto1)" +
                        " AND konten.sachkontoart=@VSTKonto";

                    // The Vorsteuer of those reverse bookings, joined on
                    // HabenVSt_verbuchen_auf_Konto to VSt-kind accounts, also adds to
                    // steuerUmbuchungReKorS.
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        where += " AND Konten.Mandant=@Mandant";
                    }

                    using (cCommand command = new cCommand(where, db.Conn))
                    {
                        command.Parameters.Add(new cParameter("@Startdatum", Von));
                        command.Parameters.Add(new cParameter("@Enddatum", Bis));
                        command.Parameters.Add(new cParameter("@EBBuchung", false));
                        command.Parameters.Add(new cParameter("@Bank", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank.GetHashCode()));
                        command.Parameters.Add(new cParameter("@Kasse", Convert.ToInt32(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)));
                        command.Parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));
                        command.Parameters.Add(new cParameter("@Aufwandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto.GetHashCode()));
                        command.Parameters.Add(new cParameter("@Bestandskonto1", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto.GetHashCode()));
                        command.Parameters.Add(new cParameter("@VSTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto.GetHashCode()));

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            command.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        steuerUmbuchungReKorS = steuerUmbuchungReKorS + cHelper.VarToDbl(command.ExecuteScalar());
                    }

                    where = "Belegdatum >= @Startdatum AND Belegdatum <= @Enddatum AND Habenkonto_Sachkontoart=@VSTKonto AND Sollkonto=@VSTNichtFaellig";

                    // Debits to the not-due input-tax account against a VSt-kind credit reduce
                    // steuer.
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        where += " AND Mandant=@Mandant";
                    }

                    using (cCommand command = new cCommand("SELECT SUM(Habenbetrag) FROM " + tabellen[i] + " WHERE " + where, db.Conn))
                    {
                        command.Parameters.Add(new cParameter("@Startdatum", Von));
                        command.Parameters.Add(new cParameter("@Enddatum", Bis));
                        command.Parameters.Add(new cParameter("@VSTKonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto.GetHashCode()));
                        command.Parameters.Add(new cParameter("@VSTNichtFaellig", IstversteuerungVStNichtfaellig));

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            command.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }
                        steuer = steuer - cHelper.VarToDbl(command.ExecuteScalar());
                    }
                }

                // Example: haben 1,000.00, sonstigeSteuerkorrektur 1,190.00 and steuer 190.00 give
                // haben = 1,000 + (1,190 − 190) = 2,000.00. With steuerUmbuchungReKorS 10.00,
                // steuer then becomes 200.00.
                haben = haben + (sonstigeSteuerkorrektur - steuer);
                steuer = steuer + steuerUmbuchungReKorS;

                // Both totals are negated for the VSt row and, unlike the USt row, are not
                // rounded.
                eintraege.Add(new cUVPEintrag
                {
                    Kontonummer = "VSt",
                    Kontobezeichnung = "VSt auslösende Konten (Zahlungsmittel, Umb. Debitor)",
                    Gruppe = UVPGruppe_UStVAKonten,
                    Betrag = haben * -1,
                    Steuerbetrag = steuer * -1,
                    Kennziffer = "Vorsteuer fällig"
                }
                );
            }
        }

        /// <summary>
        /// Returns true when IstVersteuerung_BuchungenOhneSteuer has at least one row with this
        /// Buchungsdatum and Buchungsnr. It is called once per booking read in
        /// istversteuerungBeruecksichtigen, and each call runs its own query on the same
        /// connection.
        /// </summary>
        private bool istversteuerungBuchungOhneSteuer(DateTime belegdatum, int buchungnr, SMSDatenbank db)
        {
            using (cCommand command = new cCommand("SELECT COUNT(Nr) FROM IstVersteuerung_BuchungenOhneSteuer WHERE Buchungsdatum=@Belegdatum AND Buchungsnr=@Buchungnr", db.Conn))
            {
                command.Parameters.Add(new cParameter("@Belegdatum", belegdatum));
                command.Parameters.Add(new cParameter("@Buchungnr", buchungnr));

                // A count of 0 means the booking is not listed and its amount is used.
                if (cHelper.VarToInt(command.ExecuteScalar()) == 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Writes one UStVA-Konten row for an account and code, merging into an existing row with
        /// the same Kontonummer, Bezeichnung and label. Depending on the code and Oesterreich, it
        /// may flip signs or move the amount into the tax column. For paired codes it calls itself
        /// once, with the negated values and gegenkz set to the original code. No target code of a
        /// pair is itself a pairing code, so the recursion stops after one level.
        /// </summary>
        private void kontoHinzufuegen(SMSDatenbank db, string kontonummer, string kontobezeichnung, int ustkz, double betrag, double steuerbetrag, ref List<cUVPEintrag> eintraege, int gegenkz = -1)
        {
            // Austrian sign and tax rules; they run before the amount move and before labelling.
            if (Oesterreich)
            {
                switch (ustkz)
                {
                    // These codes receive the account's non-deductible reverse-charge input tax on
                    // top of steuerbetrag. In paired calls they are the target side.
                    case 65:
                    case 66:
                    case 82:
                    case 87:
                    case 89:
                        steuerbetrag += nichtAbziehbareVorsteuerAusReverseCharge(kontonummer, db);
                        break;
                    // These codes are negated. Example: code 57 with 1,000.00 and 200.00 becomes
                    // −1,000.00 and −200.00 before the row is written.
                    case 8:
                    case 10:
                    case 32:
                    case 44:
                    case 48:
                    case 57:
                    case 72:
                    case 73:
                    case 75:
                    case 88:
                        betrag = betrag * -1;
                        steuerbetrag = steuerbetrag * -1;
                        break;
                }
            }
            else
            {
                // Outside Austria these codes are negated; they are also the codes that get a
                // counter row further down.
                switch (ustkz)
                {
                    case 89:
                    case 97:
                    case 93:
                    case 95:
                    case 46:
                    case 52:
                    case 73:
                    case 84:
                        betrag = betrag * -1;
                        steuerbetrag = steuerbetrag * -1;
                        break;
                }
            }

            // bei s schau ob innergem lieferung drin ist
            if (Oesterreich)
            {
                // For these Austrian codes the amount is moved into the tax column and Betrag is
                // set to 0, replacing whatever tax was passed in. Example: betrag 300.00 becomes
                // steuerbetrag 300.00 and betrag 0.
                switch (ustkz)
                {
                    case 62:
                    case 56:
                    case 63:
                    case 64:
                    case 67:
                    case 90:
                        steuerbetrag = betrag;
                        betrag = 0;
                        break;
                }
            }

            // The label comes from kennzifferEintragen; passing gegenkz makes recursive calls get
            // the target-side label.
            string formatedkz = kennzifferEintragen(ustkz, gegenkz);

            // Unlike the tax-account rows, this lookup includes the label. The same account can
            // therefore hold one row per code and another per counter code.
            cUVPEintrag elementKonto = eintraege.Where(f => f.Kontonummer.Equals(kontonummer) && f.Kontobezeichnung.Equals(kontobezeichnung) && f.Kennziffer.Equals(formatedkz)).FirstOrDefault();

            if (elementKonto == null)
            {
                // New rows store betrag and steuerbetrag passed through cHelper.Round(…, 2).
                cUVPEintrag element = new cUVPEintrag
                {
                    Kontonummer = kontonummer,
                    Kontobezeichnung = kontobezeichnung,
                    Betrag = cHelper.Round(betrag, 2),
                    Steuerbetrag = cHelper.Round(steuerbetrag, 2)
                };

                // Codes above 0 store the formatted label; a code of 0 or less gets a fixed text
                // instead.
                if (ustkz > 0)
                {
                    element.Kennziffer = formatedkz;
                }
                else
                {
                    element.Kennziffer = "Konten OHNE Kennziffer mit Steuerbehaftung";
                }

                element.Gruppe = UVPGruppe_UStVAKonten;
                eintraege.Add(element);
            }
            else
            {
                // Merging adds betrag unrounded and steuerbetrag rounded to the stored values.
                elementKonto.Betrag = elementKonto.Betrag + betrag;
                elementKonto.Steuerbetrag = elementKonto.Steuerbetrag + cHelper.Round(steuerbetrag, 2);
            }

            // Counter rows book the amount that went into this row again, negated, under the
            // paired code, so each pair shows the same value with opposite signs.
            if (Oesterreich)
            {
                if (ustkz == 57)
                {
                    // Example: code 57 with 1,000.00 and 200.00 is stored as −1,000.00/−200.00
                    // under 057 = 066. This call then passes +1,000.00/+200.00 as code 66 with
                    // gegenkz 57, which adds the reverse-charge amount and is labelled 066 = 057.
                    kontoHinzufuegen(db, kontonummer, kontobezeichnung, 66, betrag * -1, steuerbetrag * -1, ref eintraege, ustkz);
                }

                if (ustkz == 48)
                {
                    kontoHinzufuegen(db, kontonummer, kontobezeichnung, 82, betrag * -1, steuerbetrag * -1, ref eintraege, ustkz);
                }

                if (ustkz == 32)
                {
                    kontoHinzufuegen(db, kontonummer, kontobezeichnung, 89, betrag * -1, steuerbetrag * -1, ref eintraege, ustkz);
                }

                if (ustkz == 44)
                {
                    kontoHinzufuegen(db, kontonummer, kontobezeichnung, 87, betrag * -1, steuerbetrag * -1, ref eintraege, ustkz);
                }

                // All six of these codes share the counter code 65, whose label lists the sources.
                if (ustkz == 72 || ustkz == 73 || ustkz == 75 || ustkz == 88 || ustkz == 8 || ustkz == 10)
                {
                    kontoHinzufuegen(db, kontonummer, kontobezeichnung, 65, betrag * -1, steuerbetrag * -1, ref eintraege, ustkz);
                }
            }
            else
            {
                // Outside Austria, codes 89, 97, 93 and 95 pair with 61, and codes 46, 52, 73 and
                // 84 pair with 67.
                switch (ustkz)
                {
                    case 89:
                    case 97:
                    case 93:
                    case 95:
                        // Example: code 89 with 400.00 and 76.00 is stored as −400.00/−76.00 under
                        // 089 = 061. The 61 row then receives +400.00/+76.00 labelled 061 =
                        // 089+097+093+095.
                        kontoHinzufuegen(db, kontonummer, kontobezeichnung, 61, betrag * -1, steuerbetrag * -1, ref eintraege, ustkz);
                        break;
                }
                switch (ustkz)
                {
                    case 46:
                    case 52:
                    case 73:
                    case 84:
                        // Example: code 46 with 500.00 and 95.00 is stored as −500.00/−95.00. The
                        // 67 row receives +500.00/+95.00 under the shared label for all four
                        // sources.
                        kontoHinzufuegen(db, kontonummer, kontobezeichnung, 67, betrag * -1, steuerbetrag * -1, ref eintraege, ustkz);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the Kennziffer label. The format {0:0##} pads a code to at least three digits, so
        /// 8 becomes 008 and 57 becomes 057. Source codes of a pair get "source = target". Target
        /// rows, where gegenkz is set, get "target = source" or, for the shared targets, one fixed
        /// text listing all sources.
        /// </summary>
        private string kennzifferEintragen(int ustkz, int gegenkz = -1)
        {
            if (Oesterreich)
            {
                if (gegenkz > 0)
                {
                    if (ustkz == 65)
                    {
                        // The shared Austrian target 65 lists its sources; +010 is appended only
                        // when Bis lies inside the date window tested here.
                        return "065 = 072+073+088+008" + (Bis >= new DateTime(2020, 7, 1) && Bis <= new DateTime(2020, 12, 31) ? "+010" : "");
                    }
                    else
                    {
                        // Other Austrian target rows; for example, kennzifferEintragen(66, 57)
                        // returns "066 = 057".
                        return string.Format("{0:0##}", ustkz) + " = " + string.Format("{0:0##}", gegenkz);
                    }
                }
                else
                {
                    // Austrian source side. Codes without a pair return just the padded number.
                    switch (ustkz)
                    {
                        case 57:
                            return "057 = 066";
                        case 48:
                            return "048 = 082";
                        case 32:
                            return "032 = 089";
                        case 44:
                            return "044 = 087";

                        case 8:
                        case 10:
                        case 72:
                        case 73:
                        case 75:
                        case 88:
                            // Example: code 8 gives "008 = 065" and code 88 gives "088 = 065".
                            return string.Format("{0:0##}", ustkz) + " = 065";

                        default:
                            return string.Format("{0:0##}", ustkz);
                    }
                }
            }
            else
            {
                if (gegenkz > 0)
                {
                    if (ustkz == 61)
                    {
                        // The shared targets 61 and 67 get one fixed label each, so counter rows
                        // from different source codes of the same account merge into one row.
                        return "061 = 089+097+093+095";
                    }
                    else if (ustkz == 67)
                    {
                        return "067 = 052+073+084+046";
                    }
                    else
                    {
                        // Any other target code is labelled "target = source" with both numbers
                        // padded.
                        return string.Format("{0:0##}", ustkz) + " = " + string.Format("{0:0##}", gegenkz);
                    }
                }
                else
                {
                    switch (ustkz)
                    {
                        case 46:
                            return "046 = 067";
                        case 84:
                            return "084 = 067";
                        case 73:
                            return "073 = 067";
                        case 52:
                            return "052 = 067";

                        case 89:
                            return "089 = 061";
                        case 97:
                            return "097 = 061";
                        case 93:
                            return "093 = 061";
                        case 95:
                            return "095 = 061";

                        default:
                            // Codes without a pair keep just their padded number.
                            return string.Format("{0:0##}", ustkz);
                    }
                }
            }
        }

        /// <summary>
        /// Sums Vorsteuer for the given Kontonummer when the account that its
        /// VSt_verbuchen_auf_Konto points to has Nicht_abziehbar_ReverseCharge set. Debit bookings
        /// with Sollkonto_Typ 0 add and credit bookings with Habenkonto_Typ 0 subtract; EBBuchung
        /// rows are excluded. It returns 0 when the flag is not set.
        /// </summary>
        private Double nichtAbziehbareVorsteuerAusReverseCharge(string konto, SMSDatenbank db)
        {
            double steuer = 0;
            string[] tabellen;

            if (Stapelbuchungen)
            {
                tabellen = new string[2] { "Buchungen", "Stapel_Buchungen" };
            }
            else
            {
                tabellen = new string[1] { "Buchungen" };
            }

            // Runs once per table. The flag query does not depend on the table, so it gives the
            // same answer on each pass.
            for (int i = 0; i <= tabellen.GetUpperBound(0); i++)
            {
                bool nichtabziehbar = false;

                // The account is found by its Kontonummer text, not by Nr.
                using (cCommand command = new cCommand("SELECT Konten_1.Nicht_abziehbar_ReverseCharge FROM Konten INNER JOIN Konten AS Konten_1 ON " +
                     "Konten.VSt_verbuchen_auf_Konto = Konten_1.Nr WHERE Konten.Kontonummer=@Kontonummer", db.Conn))
                {
                    command.Parameters.Add(new cParameter("@Kontonummer", konto));
                    nichtabziehbar = cHelper.VarToBool(command.ExecuteScalar());
                }

                if (nichtabziehbar)
                {
                    // A shared EBBuchung condition spliced into both sum queries, with @EBBuchung
                    // bound as false.
                    string where = " AND " + tabellen[i] + ".EBBuchung=@EBBuchung";

                    using (cCommand command = new cCommand("SELECT SUM(" + tabellen[i] + ".Vorsteuer) FROM " + tabellen[i] +
                        ", Konten WHERE " + tabellen[i] + ".Belegdatum >= @Startdatum AND " + tabellen[i] + ".Belegdatum<=@Enddatum " + where + " AND " + tabellen[i] +
                        ".Sollkonto_Typ = 0 AND Konten.Kontonummer=@Kontonummer AND Konten.Nr = " + tabellen[i] + ".Sollkonto", db.Conn))
                    {
                        command.Parameters.Add(new cParameter("@Startdatum", Von));
                        command.Parameters.Add(new cParameter("@Enddatum", Bis));
                        command.Parameters.Add(new cParameter("@EBBuchung", false));
                        command.Parameters.Add(new cParameter("@Kontonummer", konto));
                        // Debit-side Vorsteuer adds to the result.
                        steuer = steuer + cHelper.VarToDbl(command.ExecuteScalar());
                    }

                    using (cCommand command = new cCommand("SELECT SUM(" + tabellen[i] + ".Vorsteuer) FROM " + tabellen[i] +
                        ", Konten WHERE " + tabellen[i] + ".Belegdatum >= @Startdatum AND " + tabellen[i] + ".Belegdatum<=@Enddatum " + where + " AND " + tabellen[i] +
                        ".Habenkonto_Typ = 0 AND Konten.Kontonummer=@Kontonummer AND Konten.Nr = " + tabellen[i] + ".Habenkonto", db.Conn))
                    {
                        command.Parameters.Add(new cParameter("@Startdatum", Von));
                        command.Parameters.Add(new cParameter("@Enddatum", Bis));
                        command.Parameters.Add(new cParameter("@EBBuchung", false));
                        command.Parameters.Add(new cParameter("@Kontonummer", konto));
                        // Credit-side Vorsteuer is subtracted.
                        steuer = steuer - cHelper.VarToDbl(command.ExecuteScalar());
                    }
                }
            }

            return steuer;
        }

        /// <summary>
        /// Reports whether any booking in the period matches type 3 on an account whose
        /// Umsatzsteuerland is 1, on either the credit or the debit side. It checks Buchungen first
        /// and, with Stapelbuchungen, Stapel_Buchungen, and stops at the first hit.
        /// </summary>
        private bool teilabzugsfaehigeVst(SMSDatenbank datenbank)
        {
            string tabelle = string.Empty;
            string where_haben = string.Empty;
            string where_soll = string.Empty;
            string sql = string.Empty;
            int anzahl = 0;

            bool istTeilabzugsfaehig = false;

            if (Stapelbuchungen)
            {
                anzahl = 2;
            }
            else
            {
                anzahl = 1;
            }

            // One pass for Buchungen and, when anzahl is 2, a second pass for Stapel_Buchungen.
            for (int i = 0; i < anzahl; i++)
            {
                if (istTeilabzugsfaehig)
                {
                    break;
                }

                if (i == 0)
                {
                    tabelle = "Buchungen";
                    // The Habenbuchung flag splits the rows. where_haben takes rows with
                    // Habenbuchung true, plus rows with it false and no Habenkonto. where_soll
                    // takes the reverse.
                    where_haben = " ((Buchungen.Habenbuchung = TRUE) OR (Buchungen.Habenbuchung = FALSE AND Buchungen.Habenkonto IS NULL)) ";
                    where_soll = " ((Buchungen.Habenbuchung = FALSE) OR (Buchungen.Habenbuchung = TRUE AND Buchungen.Sollkonto IS NULL)) ";
                }
                else
                {
                    tabelle = "Stapel_Buchungen";
                    where_haben = " ((Stapel_Buchungen.Habenbuchung = TRUE) OR (Stapel_Buchungen.Habenbuchung = FALSE AND Stapel_Buchungen.Habenkonto IS NULL)) ";
                    where_soll = " ((Stapel_Buchungen.Habenbuchung = FALSE) OR (Stapel_Buchungen.Habenbuchung = TRUE AND Stapel_Buchungen.Sollkonto IS NULL)) ";
                }

                // Counts rows matching where_soll whose Habenkonto_Typ equals the bound 3 and
                // whose credit account has Umsatzsteuerland 1.
                sql = "SELECT COUNT(*) FROM " + tabelle + ", Konten WHERE " + where_soll + " AND Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum " +
                    "AND  Habenkonto_Typ=@Habenkontotyp AND Konten.Nr=" + tabelle + ".Habenkonto AND Konten.Umsatzsteuerland=@Umsatzsteuerland";

                using (cCommand command = new cCommand(sql, datenbank.Conn))
                {
                    command.Parameters.Add(new cParameter("@Startdatum", Von));
                    command.Parameters.Add(new cParameter("@Enddatum", Bis));
                    command.Parameters.Add(new cParameter("@Habenkontotyp", 3));
                    command.Parameters.Add(new cParameter("@Umsatzsteuerland", 1));

                    // break inside the using leaves the for loop after the using has disposed the
                    // command.
                    if (cHelper.VarToInt(command.ExecuteScalar()) > 0)
                    {
                        istTeilabzugsfaehig = true;
                        break;
                    }
                }

                // The second count uses where_haben with the debit account and Sollkonto_Typ.
                sql = "SELECT COUNT(*) FROM " + tabelle + ", Konten WHERE " + where_haben + " AND Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum " +
                    "AND  Sollkonto_Typ=@Sollkontotyp AND Konten.Nr=" + tabelle + ".Sollkonto AND Konten.Umsatzsteuerland=@Umsatzsteuerland";

                using (cCommand command = new cCommand(sql, datenbank.Conn))
                {
                    command.Parameters.Add(new cParameter("@Startdatum", Von));
                    command.Parameters.Add(new cParameter("@Enddatum", Bis));
                    command.Parameters.Add(new cParameter("@Sollkontotyp", 3));
                    command.Parameters.Add(new cParameter("@Umsatzsteuerland", 1));

                    if (cHelper.VarToInt(command.ExecuteScalar()) > 0)
                    {
                        istTeilabzugsfaehig = true;
                        break;
                    }
                }
            }

            // false when no pass found a matching row.
            return istTeilabzugsfaehig;
        }
    }
}
