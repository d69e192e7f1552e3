/*
 * Computes the Kennziffer figures for the AT and DE forms from posting tables in one or more
 * databases and returns them as a list of cUVAKennziffer entries. Each public method opens one
 * cConnection per connection string, loads the country record with ISO code AT or DE to get its
 * Nr, and then asks private helpers for one Kennziffer at a time. Every helper runs parameterised
 * SUM queries over Buchungen and, when stapelbuchungen is set, also Stapel_Buchungen, on every
 * connection, and adds the results into a cKennzifferBerechnen rounded to two decimals. Under SQL
 * Server each query gets a Mandant clause from mandantenEinschraenkungSQLServer; under Access none
 * is added. Two side results, the Stapel_Buchungen check and the ZM hint, are left in fields that
 * callers read through the properties after a run.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Collections.Specialized;
using RalvaFen;

namespace PribeRel.UVA
{
    /// <summary>
    /// Holds the provider and Mandant used by every query plus the two result flags, so one
    /// instance can run either country calculation. _stapelbuchungenInUVAZeitraum is only ever set
    /// to true in this class and never cleared, so once any run finds matching Stapel_Buchungen
    /// rows it stays true for later runs on the same instance. _zmHinweis is reassigned on each AT
    /// run.
    /// </summary>
    public class cUVAErmittelnAktion
    {
        /// <summary>
        /// Set to true by either public method as soon as one connection holds at least one
        /// Stapel_Buchungen row dated inside the period that meets that method's count condition.
        /// </summary>
        private bool _stapelbuchungenInUVAZeitraum;
        /// <summary>
        /// Read-only view of the Stapel_Buchungen flag; it carries information only after
        /// UVAErmittelnAT or UVAErmittelnDE has run on this instance.
        /// </summary>
        public bool StapelbuchungenInUVAZeitraum
        {
            get
            {
                return _stapelbuchungenInUVAZeitraum;
            }
        }

        /// <summary>
        /// Written only by UVAErmittelnAT from a count query over Buchungen; true when any
        /// connection returns a count above zero. UVAErmittelnDE does not touch it, so after a DE
        /// run it keeps whatever an earlier AT run left.
        /// </summary>
        private bool _zmHinweis;
        /// <summary>
        /// Read-only view of the ZM hint; meaningful after UVAErmittelnAT.
        /// </summary>
        public bool ZMHinweis
        {
            get
            {
                return _zmHinweis;
            }
        }

        /// <summary>
        /// Chooses the SQL text branch in every query builder below: the Access branch adds no
        /// Mandant clause, while the SQL Server branch appends one built by
        /// mandantenEinschraenkungSQLServer.
        /// </summary>
        private cConnection.enProvider _provider;
        /// <summary>
        /// Client number written literally into every SQL Server query and added as a Mandant
        /// filter for the country lookup; Access queries ignore it.
        /// </summary>
        private int _mandant;

        /// <summary>
        /// Stores provider and Mandant only; no connection is opened until one of the calculation
        /// methods runs, and each run opens its own.
        /// </summary>
        public cUVAErmittelnAktion(cConnection.enProvider provider, int mandant)
        {
            _provider = provider;
            _mandant = mandant;
        }

        /// <summary>
        /// Opens one connection per connection string, sets both flags, loads the AT country record
        /// and then fills the list in a fixed order; every figure sums all connections and, when
        /// stapelbuchungen is true, Stapel_Buchungen as well. Most negative results are clamped to
        /// zero and flagged Minuswert, and their value is moved into the Steuer of Kennziffer 90
        /// (variable kz) or the Betrag of Kennziffer 67; those two entries are listed first but
        /// keep changing until the end. Needs at least one connection string.
        /// </summary>
        public List<cUVAKennziffer> UVAErmittelnAT(string[] connectionstring, DateTime von, DateTime bis, bool stapelbuchungen, bool abschlussbuchungenNICHTberuecksichtigen, bool istversteuerung, bool nettomethode = true)
        {
            // The array gets one slot per connection string; GetUpperBound(0) + 1 is the length,
            // so two strings give conn[0] and conn[1]. Each connection is opened here and stays
            // open for every query below until the disposal loop at the end of the method.
            cConnection[] conn = new cConnection[connectionstring.GetUpperBound(0) + 1];
            for (int i = 0; i <= conn.GetUpperBound(0); i++)
            {
                conn[i] = new cConnection(_provider, connectionstring[i]);
                conn[i].Open();
            }

            // Entries appear in the order of the Add calls below, so callers see a fixed order;
            // Kennziffer 25 and 38 are present only for periods ending in 2015 or earlier, which
            // changes the count of entries.
            List<cUVAKennziffer> l = new List<cUVAKennziffer>();

            // Checks each database in turn; the break inside leaves this loop at the first
            // connection that reports any matching row, so later databases are not queried once
            // the flag is set.
            for (int i = 0; i <= conn.GetUpperBound(0); i++)
            {
                string cmdtext = string.Empty;
                // With istversteuerung false only Stapel_Buchungen rows carrying a non-zero
                // Vorsteuer or Umsatzsteuer count; with istversteuerung true (else branch) every
                // Stapel_Buchungen row dated in the period counts.
                if (istversteuerung == false)
                {
                    // The Access text has no Mandant condition; the SQL Server text ends with one,
                    // for example Stapel_Buchungen.Mandant = 3 when the Mandant is 3.
                    if (_provider == cConnection.enProvider.Access)
                    {
                        cmdtext = "SELECT COUNT(Nr) FROM Stapel_Buchungen WHERE ";
                        cmdtext += "(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ";
                        cmdtext += "(Vorsteuer<>@Vorsteuer OR Umsatzsteuer<>@Umsatzsteuer)";
                    }
                    else
                    {
                        cmdtext = "SELECT COUNT(Nr) FROM Stapel_Buchungen WHERE ";
                        cmdtext += "(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ";
                        cmdtext += "(Vorsteuer<>@Vorsteuer OR Umsatzsteuer<>@Umsatzsteuer) AND ";
                        cmdtext += mandantenEinschraenkungSQLServer("Stapel_Buchungen");
                    }
                    using (cCommand cmd = new cCommand(cmdtext, conn[i]))
                    {
                        // The period bounds are inclusive on both ends: rows dated exactly on von
                        // or on bis are counted.
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                        // Both tax columns are compared with 0 and joined by OR, so a row with
                        // Vorsteuer 0 and Umsatzsteuer 19.00 still counts, while a row with both
                        // at 0 does not.
                        cmd.Parameters.Add(new cParameter("@Vorsteuer", 0));
                        cmd.Parameters.Add(new cParameter("@Umsatzsteuer", 0));

                        // COUNT always yields one value; any result above zero marks the period as
                        // having Stapel_Buchungen rows and ends the connection loop.
                        int res = cHelper.VarToInt(cmd.ExecuteScalar());
                        if (res > 0)
                        {
                            _stapelbuchungenInUVAZeitraum = true;
                            break;
                        }
                    }
                }
                else
                {
                    // Same Access/SQL Server split as above, but without any condition on the tax
                    // columns.
                    if (_provider == cConnection.enProvider.Access)
                    {
                        cmdtext = "SELECT COUNT(Nr) FROM Stapel_Buchungen WHERE ";
                        cmdtext += "(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum)";
                    }
                    else
                    {
                        cmdtext = "SELECT COUNT(Nr) FROM Stapel_Buchungen WHERE ";
                        cmdtext += "(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ";
                        cmdtext += mandantenEinschraenkungSQLServer("Stapel_Buchungen");
                    }
                    using (cCommand cmd = new cCommand(cmdtext, conn[i]))
                    {
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));

                        // Same early exit as the branch above: the first connection with a count
                        // above zero sets the flag and stops the loop.
                        int res = cHelper.VarToInt(cmd.ExecuteScalar());
                        if (res > 0)
                        {
                            _stapelbuchungenInUVAZeitraum = true;
                            break;
                        }
                    }
                }
            }

            // ZM hint query over Buchungen only, never Stapel_Buchungen. It counts rows where a
            // side with Sachkontoart 3 or 5 sits on an account not flagged nicht_auf_ZM and that
            // side faces Sachkontoart 11, 12, 1 or 0 with its USt_Typ at 1. Elsewhere in this
            // class 3, 11, 12, 1 and 0 are bound under the names SakoErtragskonto,
            // SakoDebitorenkonto, Kreditorenkonto, SakoBank and SakoKassa.
            string sql = string.Empty;

            if (_provider == cConnection.enProvider.Access)
            {
                // Konten is joined twice: as Konten for the Sollkonto and as Konten_1 for the
                // Habenkonto, so each side's nicht_auf_ZM flag is read from its own account. With
                // the LEFT JOIN a missing account yields NULL, which never equals the false
                // parameter, so that side cannot satisfy its condition.
                sql = "SELECT COUNT(Buchungen.Nr) FROM (Buchungen LEFT JOIN Konten ON Buchungen.Sollkonto=Konten.Nr) ";
                sql += "LEFT JOIN Konten AS Konten_1 ON Buchungen.Habenkonto= Konten_1.Nr WHERE ";
                sql += "(Buchungen.Belegdatum >=@Von AND Buchungen.Belegdatum <=@Bis) AND ";
                // First AND group: at least one side must be a Sachkontoart 3 or 5 account whose
                // nicht_auf_ZM flag equals the bound false value.
                sql += "(((Buchungen.Sollkonto_Sachkontoart=3 OR ";
                sql += "Buchungen.Sollkonto_Sachkontoart=5) AND ";
                sql += "Konten.nicht_auf_ZM=@KontenZM) OR ";
                sql += "((Buchungen.Habenkonto_Sachkontoart=3 OR ";
                sql += "Buchungen.Habenkonto_Sachkontoart=5) AND ";
                sql += "Konten_1.nicht_auf_ZM=@Konten1ZM)) AND ";
                // Second AND group: either Soll is 3 or 5 against a Haben of 11, 12, 1 or 0 with
                // SollUSt_Typ 1, or the mirror case with Haben 3 or 5 against Soll 11, 12, 1 or 0
                // and HabenUSt_Typ 1. Both groups must hold for a row to count.
                sql += "(((Buchungen.Sollkonto_Sachkontoart=3 OR ";
                sql += "Buchungen.Sollkonto_Sachkontoart=5) AND ";
                sql += "(Buchungen.Habenkonto_Sachkontoart=11 OR ";
                sql += "Buchungen.Habenkonto_Sachkontoart=12 OR ";
                sql += "Buchungen.Habenkonto_Sachkontoart=1 OR ";
                sql += "Buchungen.Habenkonto_Sachkontoart=0) AND ";
                sql += "Buchungen.SollUSt_Typ=1) OR ";
                sql += "((Buchungen.Sollkonto_Sachkontoart=11 OR ";
                sql += "Buchungen.Sollkonto_Sachkontoart=12 OR ";
                sql += "Buchungen.Sollkonto_Sachkontoart=1 OR ";
                sql += "Buchungen.Sollkonto_Sachkontoart=0) AND ";
                sql += "(Buchungen.Habenkonto_Sachkontoart=3 OR ";
                sql += "Buchungen.Habenkonto_Sachkontoart=5) AND ";
                sql += "Buchungen.HabenUSt_Typ=1))";
            }
            else
            {
                // SQL Server variant; it differs only by placing the Mandant condition first in
                // the WHERE clause.
                sql = "SELECT COUNT(Buchungen.Nr) FROM (Buchungen LEFT JOIN Konten ON Buchungen.Sollkonto=Konten.Nr) ";
                sql += "LEFT JOIN Konten AS Konten_1 ON Buchungen.Habenkonto= Konten_1.Nr WHERE ";
                sql += mandantenEinschraenkungSQLServer("Buchungen") + " AND ";
                sql += "(Buchungen.Belegdatum >=@Von AND Buchungen.Belegdatum <=@Bis) AND ";
                sql += "(((Buchungen.Sollkonto_Sachkontoart=3 OR ";
                sql += "Buchungen.Sollkonto_Sachkontoart=5) AND ";
                sql += "Konten.nicht_auf_ZM=@KontenZM) OR ";
                sql += "((Buchungen.Habenkonto_Sachkontoart=3 OR ";
                sql += "Buchungen.Habenkonto_Sachkontoart=5) AND ";
                sql += "Konten_1.nicht_auf_ZM=@Konten1ZM)) AND ";
                sql += "(((Buchungen.Sollkonto_Sachkontoart=3 OR ";
                sql += "Buchungen.Sollkonto_Sachkontoart=5) AND ";
                sql += "(Buchungen.Habenkonto_Sachkontoart=11 OR ";
                sql += "Buchungen.Habenkonto_Sachkontoart=12 OR ";
                sql += "Buchungen.Habenkonto_Sachkontoart=1 OR ";
                sql += "Buchungen.Habenkonto_Sachkontoart=0) AND ";
                sql += "Buchungen.SollUSt_Typ=1) OR ";
                sql += "((Buchungen.Sollkonto_Sachkontoart=11 OR ";
                sql += "Buchungen.Sollkonto_Sachkontoart=12 OR ";
                sql += "Buchungen.Sollkonto_Sachkontoart=1 OR ";
                sql += "Buchungen.Sollkonto_Sachkontoart=0) AND ";
                sql += "(Buchungen.Habenkonto_Sachkontoart=3 OR ";
                sql += "Buchungen.Habenkonto_Sachkontoart=5) AND ";
                sql += "Buchungen.HabenUSt_Typ=1))";
            }
            // The flag is overwritten for each connection and the loop stops at the first one
            // reporting a count above zero, so it ends true if any database matches and false only
            // when every database reports zero.
            for (int i = 0; i <= conn.GetUpperBound(0); i++)
            {
                using (cCommand cmd = new cCommand(sql, conn[i]))
                {
                    cmd.Parameters.Add(new cParameter("@Von", von));
                    cmd.Parameters.Add(new cParameter("@Bis", bis));
                    // Both nicht_auf_ZM parameters are false, so only accounts not flagged for
                    // exclusion qualify.
                    cmd.Parameters.Add(new cParameter("@KontenZM", false));
                    cmd.Parameters.Add(new cParameter("@Konten1ZM", false));

                    // The ternary maps the count to a bool: a count of 0 gives false, a count of 3
                    // gives true.
                    _zmHinweis = (cHelper.VarToInt(cmd.ExecuteScalar()) > 0) ? true : false;
                    if (_zmHinweis)
                    {
                        break;
                    }
                }
            }

            // The country record is read through conn[0] only; its Nr is then used as the
            // Umsatzsteuerland filter in every query against every connection. With an empty
            // connectionstring array the loops above run zero times and connectionstring[0] here
            // throws.
            cLand land = new cLand(connectionstring[0], _provider);
            // Column/value pairs handed to LoadFromDB as lookup criteria: ISOCode always, Mandant
            // only under SQL Server.
            ListDictionary wherefieldsandvalues = new ListDictionary();
            wherefieldsandvalues.Add("ISOCode", "AT");
            // Only the SQL Server branch adds a Mandant criterion to the country lookup; the
            // Access branch filters on the ISO code alone.
            if (_provider == cConnection.enProvider.SQLServer)
            {
                wherefieldsandvalues.Add("Mandant", _mandant);
            }
            land.LoadFromDB(conn[0], wherefieldsandvalues);

            // Kennziffer 90. Its Steuer is never assigned directly, only increased below: it
            // collects the tax of every Umsatzsteuer figure that came out negative and, at the
            // very end, the balance of Kennzahl 90 accounts. It is added to the list here and code
            // further down keeps writing to kz after this Add.
            cUVAKennziffer kz = new cUVAKennziffer();
            kz.Kennziffer = 90;
            l.Add(kz);

            // Kennziffer 67, filled only by adjustments: negative Vorsteuer figures are subtracted
            // from its Betrag (so a result of −50 raises it by 50), a positive Kennziffer 62
            // result is subtracted, and the Kennzahl 67 balance is added at the end.
            cUVAKennziffer kz_67 = new cUVAKennziffer();
            kz_67.Kennziffer = 67;
            l.Add(kz_67);

            // 11 - Umsätze aus der Erbringung von im Inland steuerbaren sonstigen Leistungen und Umsätze im Sinn des § 1 Abs. 1 Z 5 UStG 1994
            cUVAKennziffer kz_11 = new cUVAKennziffer();
            kz_11.Kennziffer = 11;
            // Haben-minus-Soll balance of postings on accounts with Umsatzsteuerkennzahl 11, with
            // no rate or tax-type filter; only the helper's Nettobetrag is used.
            kz_11.Betrag = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Umsatzsteuer(conn, von, bis, stapelbuchungen, land.Nr, 11, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            // Clamp used for base figures that carry no tax to pass on: a value below zero becomes
            // 0 and Minuswert marks it, and nothing is moved to another Kennziffer.
            if (kz_11.Betrag < 0)
            {
                kz_11.Betrag = 0;
                kz_11.Minuswert = true;
            }
            l.Add(kz_11);

            // 17 - Steuerschuldumkehr
            cUVAKennziffer kz_17 = new cUVAKennziffer();
            kz_17.Kennziffer = 17;
            // Reverse-charge sales helper for Kennzahl 17 with rate 0 bound as a value, so only
            // postings at Umsatzsteuersatz 0 and USt_Typ 1 count; only the net part is kept.
            kz_17.Betrag = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 17, 0, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            if (kz_17.Betrag < 0)
            {
                kz_17.Betrag = 0;
                kz_17.Minuswert = true;
            }
            l.Add(kz_17);

            // 22 - in der angegebenen Steuer enthaltene Umsatzsteuer, die nach den §§ 12, 16 oder 23 UStG 1994 berichtigt
            cUVAKennziffer kz_22 = new cUVAKennziffer();
            kz_22.Kennziffer = 22;
            // Sales at rate 20 for Kennzahl 22 through the helper that branches on
            // istversteuerung; nettomethode decides whether the stored amounts are treated as net
            // or gross. The whole result is kept in kz_Berechnet so its Steuer can be passed on
            // below.
            cKennzifferBerechnen kz_Berechnet = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung(conn, von, bis, stapelbuchungen, land.Nr, 22, 20, abschlussbuchungenNICHTberuecksichtigen, istversteuerung, nettomethode);
            // Betrag holds only the net; the tax part stays in kz_Berechnet and is used only when
            // the net is negative.
            kz_22.Betrag = kz_Berechnet.Nettobetrag;
            if (kz_22.Betrag < 0)
            {
                kz_22.Betrag = 0;
                kz_22.Minuswert = true;
                // A negative net is shown as zero but its tax is not dropped: it is added to
                // Kennziffer 90's Steuer. If the helper returned Steuer −200, KZ 90 Steuer drops
                // by 200.
                kz.Steuer = cHelper.Round(kz.Steuer + kz_Berechnet.Steuer, 2);
            }
            l.Add(kz_22);

            // 29 - Umsätze aus Lieferungen im Inland, sonstigen Leistungen: zu 20% (ab 1.7.2020 7% bzw. im Zeitraum 1.7.2020 bis 31.12.2021 zu 5%)
            cUVAKennziffer kz_29 = new cUVAKennziffer();
            kz_29.Kennziffer = 29;
            // Same pattern with rate 10 under Kennzahl 29; kz_Berechnet is reused so the new
            // result replaces the one from Kennziffer 22.
            kz_Berechnet = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung(conn, von, bis, stapelbuchungen, land.Nr, 29, 10, abschlussbuchungenNICHTberuecksichtigen, istversteuerung, nettomethode);
            kz_29.Betrag = kz_Berechnet.Nettobetrag;
            if (kz_29.Betrag < 0)
            {
                kz_29.Betrag = 0;
                kz_29.Minuswert = true;
                kz.Steuer = cHelper.Round(kz.Steuer + kz_Berechnet.Steuer, 2);
            }
            l.Add(kz_29);

            // 25 - Umsätze aus Lieferungen im Inland, sonstigen Leistungen: zu 10% (in den Zeiträumen 1.7.2020 - 31.12.2021 bzw. ab 1.1.2016: 14%)
            if (bis.Year <= 2015) // bis 31.12.2015
            {
                // Built only when the period ends in 2015 or earlier; from 2016 on the list has no
                // Kennziffer 25 entry at all rather than a zero one.
                cUVAKennziffer kz_25 = new cUVAKennziffer();
                kz_25.Kennziffer = 25;
                // Rate 12 for Kennzahl 25, using the same istversteuerung and nettomethode
                // settings as 22 and 29.
                kz_Berechnet = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung(conn, von, bis, stapelbuchungen, land.Nr, 25, 12, abschlussbuchungenNICHTberuecksichtigen, istversteuerung, nettomethode);
                kz_25.Betrag = kz_Berechnet.Nettobetrag;
                if (kz_25.Betrag < 0)
                {
                    kz_25.Betrag = 0;
                    kz_25.Minuswert = true;
                    kz.Steuer = cHelper.Round(kz.Steuer + kz_Berechnet.Steuer, 2);
                }
                l.Add(kz_25);
            }

            // 30 - abgezogene Umsatzsteuer auf unentgeltliche Wertabgaben, § 22 Abs. 2 UStG gesondert
            //      aufzeichnen (z.B. Sachentnahmen oder zur Erfüllung der Anzeigepflicht im Sinne des § 30 Abs. 2a EStG 1988) -> Anmerkung:
            //      KZ erledigt Kennziffer 21 im Konnektor

            // 37 - - Umsätze aus Lieferungen im Inland, sonstigen Leistungen: zu 20% (in den Zeiträumen 1.7.2020 - 31.12.2021 bzw. ab 1.1.2016: 19%), Eigenverbrauch (§ 1 Abs. 1 Z 2 lit. a und b)
            cUVAKennziffer kz_37 = new cUVAKennziffer();
            kz_37.Kennziffer = 37;
            // Rate 19 under Kennzahl 37, with the caller's nettomethode passed through.
            kz_Berechnet = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung(conn, von, bis, stapelbuchungen, land.Nr, 37, 19, abschlussbuchungenNICHTberuecksichtigen, istversteuerung, nettomethode);
            kz_37.Betrag = kz_Berechnet.Nettobetrag;
            if (kz_37.Betrag < 0)
            {
                kz_37.Betrag = 0;
                kz_37.Minuswert = true;
                kz.Steuer = cHelper.Round(kz.Steuer + kz_Berechnet.Steuer, 2);
            }
            l.Add(kz_37);

            // 56 - Die auf den Summenzeilen 00 - 37 ausgewiesene Normalbesteuerung enthält folgende Umsätze nach der Durchschnittssatzbesteuerung nach § 22 UStG 1994
            cUVAKennziffer kz_56 = new cUVAKennziffer();
            kz_56.Kennziffer = 56;
            // Kennziffer 56 stores the Haben-minus-Soll balance of Kennzahl 56 accounts as its
            // Steuer, not its Betrag. When negative, that balance itself, not a separate tax
            // figure, is added to Kennziffer 90's Steuer.
            kz_Berechnet = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Umsatzsteuer(conn, von, bis, stapelbuchungen, land.Nr, 56, abschlussbuchungenNICHTberuecksichtigen);
            kz_56.Steuer = kz_Berechnet.Nettobetrag;
            if (kz_56.Steuer < 0)
            {
                kz_56.Steuer = 0;
                kz_56.Minuswert = true;
                kz.Steuer = cHelper.Round(kz.Steuer + kz_Berechnet.Nettobetrag, 2);
            }
            l.Add(kz_56);

            // 18 - innergemeinschaftliche Erwerbe nach § 1 Abs. 1 Z 5 UStG 1994
            cUVAKennziffer kz_18 = new cUVAKennziffer();
            kz_18.Kennziffer = 18;
            // Same reverse-charge helper as Kennziffer 17, for Kennzahl 18 at rate 0.
            kz_18.Betrag = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 18, 0, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            if (kz_18.Betrag < 0)
            {
                kz_18.Betrag = 0;
                kz_18.Minuswert = true;
            }
            l.Add(kz_18);

            // 83 - Vorsteuern NICHT in Vorsteuerkonten verbucht
            cUVAKennziffer kz_83 = new cUVAKennziffer();
            kz_83.Kennziffer = 83;
            // Uses the transfer helper with eUSt set, so only postings between a Sachkontoart 10
            // account (bound as EUStKonto) and a Sachkontoart 0, 1, 2, 12 or 10 account count, and
            // the opposite account must not be flagged Zahllastkonto. For this Kennzahl the helper
            // returns Soll minus Haben.
            kz_83.Betrag = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Vorsteuer(conn, von, bis, stapelbuchungen, land.Nr, 83, true, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            if (kz_83.Betrag < 0)
            {
                // Negative Vorsteuer is moved to Kennziffer 67 before being zeroed: subtracting
                // −50 raises KZ 67 by 50.
                kz_67.Betrag = cHelper.Round(kz_67.Betrag - kz_83.Betrag, 2);
                kz_83.Betrag = 0;
                kz_83.Minuswert = true;
            }
            l.Add(kz_83);

            // 01 - sonstige Leistungen von ausländischen Unternehmern, für die der Leistungsempfänger gemäß § 19 Abs. 1 2. Satz UStG 1994 die Steuer schuldet
            cUVAKennziffer kz_01 = new cUVAKennziffer();
            kz_01.Kennziffer = 1;
            // Kennziffer 1 is taken from accounts flagged Eigenverbrauch with no Kennzahl filter
            // (null), so every such account of the country contributes whatever its
            // Umsatzsteuerkennzahl; nettomethode false subtracts the tax from each side first.
            kz_01.Betrag = ermittle_Nettobetrag_Eigenverbrauch(conn, von, bis, stapelbuchungen, land.Nr, null, abschlussbuchungenNICHTberuecksichtigen, nettomethode).Nettobetrag;
            if (kz_01.Betrag < 0)
            {
                kz_01.Betrag = 0;
                kz_01.Minuswert = true;
            }
            l.Add(kz_01);

            // 21 - Umsätze, für die die Steuer nach § 19 Abs. 1 zweiter Satz zweiter Halbsatz UStG 1994 vom Leistungsempfänger zu entrichten ist (bestimmte Bauleistungen)
            cUVAKennziffer kz_21 = new cUVAKennziffer();
            kz_21.Kennziffer = 21;
            // Kennziffern 21, 12, 15, 19, 16 and 20 below each take the plain Haben-minus-Soll
            // balance of accounts carrying that Kennzahl, with no rate or tax-type filter;
            // negatives are zeroed and flagged only.
            kz_21.Betrag = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Umsatzsteuer(conn, von, bis, stapelbuchungen, land.Nr, 21, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            if (kz_21.Betrag < 0)
            {
                kz_21.Betrag = 0;
                kz_21.Minuswert = true;
            }
            l.Add(kz_21);

            // 12 - Umsätze aus der Lieferung von Gegenständen (auch Werklieferungen und Umsätze im Sinn des § 3a Abs. 4 UStG 1994)
            cUVAKennziffer kz_12 = new cUVAKennziffer();
            kz_12.Kennziffer = 12;
            // Kennzahl 12 balance, handled exactly like 21.
            kz_12.Betrag = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Umsatzsteuer(conn, von, bis, stapelbuchungen, land.Nr, 12, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            if (kz_12.Betrag < 0)
            {
                kz_12.Betrag = 0;
                kz_12.Minuswert = true;
            }
            l.Add(kz_12);

            // 15 - Umsätze aus der Erbringung von sonstigen Leistungen
            cUVAKennziffer kz_15 = new cUVAKennziffer();
            kz_15.Kennziffer = 15;
            // Kennzahl 15 balance.
            kz_15.Betrag = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Umsatzsteuer(conn, von, bis, stapelbuchungen, land.Nr, 15, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            if (kz_15.Betrag < 0)
            {
                kz_15.Betrag = 0;
                kz_15.Minuswert = true;
            }
            l.Add(kz_15);

            // 19 - Umsätze (ausgenommen neue Fahrzeuge und neue Luftfahrzeuge), für die die Steuer nach § 19 Abs. 1 zweiter Satz UStG 1994 vom Leistungsempfänger zu entrichten ist
            cUVAKennziffer kz_19 = new cUVAKennziffer();
            kz_19.Kennziffer = 19;
            // Kennzahl 19 balance.
            kz_19.Betrag = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Umsatzsteuer(conn, von, bis, stapelbuchungen, land.Nr, 19, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            if (kz_19.Betrag < 0)
            {
                kz_19.Betrag = 0;
                kz_19.Minuswert = true;
            }
            l.Add(kz_19);

            // 16 - sonstige Leistungen: im Inland steuerbare sonstige Leistungen
            cUVAKennziffer kz_16 = new cUVAKennziffer();
            kz_16.Kennziffer = 16;
            // Kennzahl 16 balance.
            kz_16.Betrag = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Umsatzsteuer(conn, von, bis, stapelbuchungen, land.Nr, 16, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            if (kz_16.Betrag < 0)
            {
                kz_16.Betrag = 0;
                kz_16.Minuswert = true;
            }
            l.Add(kz_16);

            // 20 - Umsätze, für die die Steuer nach § 19 Abs. 1 erster Satz vierter Teilstrich oder fünfter Teilstrich UStG 1994 vom Leistungsempfänger zu entrichten ist, ausgenommen neue Lkw
            cUVAKennziffer kz_20 = new cUVAKennziffer();
            kz_20.Kennziffer = 20;
            // Kennzahl 20 balance.
            kz_20.Betrag = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Umsatzsteuer(conn, von, bis, stapelbuchungen, land.Nr, 20, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            if (kz_20.Betrag < 0)
            {
                kz_20.Betrag = 0;
                kz_20.Minuswert = true;
            }
            l.Add(kz_20);

            // 32 - Vorsteuern aus innergemeinschaftlichen Erwerben sonstiger Leistungen nach § 12 Abs. 1 Z 2 UStG 1994
            //      und Einfuhrumsatzsteuer nach § 4 des Einfuhrumsatzsteuergesetzes von ausserhalb des Gemeinschaftsgebietes gelieferten Gegenständen
            cUVAKennziffer kz_32 = new cUVAKennziffer();
            kz_32.Kennziffer = 32;
            // Only the Vorsteuer part of reverse-charge postings (tax type 3) on Kontotyp 0
            // accounts with Kennzahl 32 is kept, at any rate (null). Soll rows add and Haben rows
            // subtract.
            kz_32.Steuer = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, null, 32, true, abschlussbuchungenNICHTberuecksichtigen).Steuer;
            if (kz_32.Steuer < 0)
            {
                // A negative sum is both subtracted from KZ 67's Betrag and added to KZ 90's
                // Steuer: −40 raises KZ 67 by 40 and lowers KZ 90 Steuer by 40. Betrag and Steuer
                // of KZ 32 are then both zeroed.
                kz_67.Betrag = cHelper.Round(kz_67.Betrag - kz_32.Steuer, 2);
                kz.Steuer = cHelper.Round(kz.Steuer + kz_32.Steuer, 2);
                kz_32.Betrag = 0;
                kz_32.Steuer = 0;
                kz_32.Minuswert = true;
            }
            l.Add(kz_32);

            // 44 - Vorsteuern aus dem übrigen Gemeinschaftsgebiet
            cUVAKennziffer kz_44 = new cUVAKennziffer();
            kz_44.Kennziffer = 44;
            // Kennziffer 44 follows the same reverse-charge Vorsteuer pattern as 32, including the
            // double move of a negative value.
            kz_44.Steuer = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, null, 44, true, abschlussbuchungenNICHTberuecksichtigen).Steuer;
            if (kz_44.Steuer < 0)
            {
                kz_67.Betrag = cHelper.Round(kz_67.Betrag - kz_44.Steuer, 2);
                kz.Steuer = cHelper.Round(kz.Steuer + kz_44.Steuer, 2);
                kz_44.Betrag = 0;
                kz_44.Steuer = 0;
                kz_44.Minuswert = true;
            }
            l.Add(kz_44);

            // 48 - Vorsteuern gemäß § 19 Abs. 1 zweiter Satz und dritter Satz UStG 1994
            cUVAKennziffer kz_48 = new cUVAKennziffer();
            kz_48.Kennziffer = 48;
            // Kennziffer 48, same pattern again.
            kz_48.Steuer = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, null, 48, true, abschlussbuchungenNICHTberuecksichtigen).Steuer;
            if (kz_48.Steuer < 0)
            {
                kz_67.Betrag = cHelper.Round(kz_67.Betrag - kz_48.Steuer, 2);
                kz.Steuer = cHelper.Round(kz.Steuer + kz_48.Steuer, 2);
                kz_48.Betrag = 0;
                kz_48.Steuer = 0;
                kz_48.Minuswert = true;
            }
            l.Add(kz_48);

            // 57 - Vorsteuern auf Grund der Rechnungserteilung nach § 11 Abs. 12 und 14 UStG 1994
            cUVAKennziffer kz_57 = new cUVAKennziffer();
            kz_57.Kennziffer = 57;
            // Kennziffer 57 is the sum of two runs over Kennzahl 57: this one with tax type 1
            // (reverseChargeBauleistungen false) and the next with tax type 3.
            kz_57.Steuer = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, null, 57, false, abschlussbuchungenNICHTberuecksichtigen).Steuer;
            // The type-3 run is added onto the type-1 result and rounded; only the combined value
            // decides the negative handling below.
            kz_57.Steuer = cHelper.Round(kz_57.Steuer + ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, null, 57, true, abschlussbuchungenNICHTberuecksichtigen).Steuer, 2);
            if (kz_57.Steuer < 0)
            {
                kz_67.Betrag = cHelper.Round(kz_67.Betrag - kz_57.Steuer, 2);
                kz.Steuer = cHelper.Round(kz.Steuer + kz_57.Steuer, 2);
                kz_57.Betrag = 0;
                kz_57.Steuer = 0;
                kz_57.Minuswert = true;
            }
            l.Add(kz_57);

            // 76 - Vorsteuerberichtigung gemäß § 12 Abs. 10 ff. UStG 1994
            cUVAKennziffer kz_76 = new cUVAKennziffer();
            kz_76.Kennziffer = 76;
            // Kennziffer 76 adds the net of ordinary Vorsteuer postings (Soll or Ist basis per
            // istversteuerung, any rate) to the net of tax-type-1 Vorsteuer postings, both for
            // Kennzahl 76. A negative total is simply zeroed, without Minuswert and without moving
            // anything to KZ 67.
            kz_76.Betrag = cHelper.Round(ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung(conn, von, bis, stapelbuchungen, land.Nr, null, 76, abschlussbuchungenNICHTberuecksichtigen, istversteuerung).Nettobetrag + ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, null, 76, false, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag, 2);
            if (kz_76.Betrag < 0)
            {
                kz_76.Betrag = 0;
            }
            l.Add(kz_76);

            // 77 - Vorsteuerberichtigung gemäß § 16 UStG 1994
            cUVAKennziffer kz_77 = new cUVAKennziffer();
            kz_77.Kennziffer = 77;
            // Same construction for Kennziffer 77.
            kz_77.Betrag = cHelper.Round(ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung(conn, von, bis, stapelbuchungen, land.Nr, null, 77, abschlussbuchungenNICHTberuecksichtigen, istversteuerung).Nettobetrag + ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, null, 77, false, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag, 2);
            if (kz_77.Betrag < 0)
            {
                kz_77.Betrag = 0;
            }
            l.Add(kz_77);

            // 06 - Umsätze für die die Steuer nach § 10 Abs. 3 und 4 UStG 1994 für einen 13%igen Steuersatz ermittelt wurde (Mineralöl, Salz, Sand)
            cUVAKennziffer kz_06 = new cUVAKennziffer();
            kz_06.Kennziffer = 6;
            // Kennziffern 6, 52, 38, 7 and 9 pass nettomethode as true regardless of the caller's
            // flag, unlike 22, 29, 25 and 37 which pass the caller's value through.
            kz_Berechnet = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung(conn, von, bis, stapelbuchungen, land.Nr, 6, 13, abschlussbuchungenNICHTberuecksichtigen, istversteuerung, true);
            kz_06.Betrag = kz_Berechnet.Nettobetrag;
            if (kz_06.Betrag < 0)
            {
                kz_06.Betrag = 0;
                kz_06.Minuswert = true;
                kz.Steuer = cHelper.Round(kz.Steuer + kz_Berechnet.Steuer, 2);
            }
            l.Add(kz_06);

            // 52 - Umsätze für die die Steuer nach § 24 Abs. 3b UStG 1994 von der Bemessungsgrundlage berechnet wurde (Vermietung & Verpachtung)
            cUVAKennziffer kz_52 = new cUVAKennziffer();
            kz_52.Kennziffer = 52;
            // Rate 10 under Kennzahl 52; negatives carry their tax to KZ 90 like the other sales
            // figures.
            kz_Berechnet = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung(conn, von, bis, stapelbuchungen, land.Nr, 52, 10, abschlussbuchungenNICHTberuecksichtigen, istversteuerung, true);
            kz_52.Betrag = kz_Berechnet.Nettobetrag;
            if (kz_52.Betrag < 0)
            {
                kz_52.Betrag = 0;
                kz_52.Minuswert = true;
                kz.Steuer = cHelper.Round(kz.Steuer + kz_Berechnet.Steuer, 2);
            }
            l.Add(kz_52);

            // 38 - Umsätze für die die Steuer nach § 10 Abs. 3 und 4 UStG 1994 für einen 8%igen Steuersatz ermittelt wurde
            if (bis.Year <= 2015) // bis 31.12.2015
            {
                // Like Kennziffer 25, only present for periods ending in 2015 or earlier.
                cUVAKennziffer kz_38 = new cUVAKennziffer();
                kz_38.Kennziffer = 38;
                // Rate 8 under Kennzahl 38.
                kz_Berechnet = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung(conn, von, bis, stapelbuchungen, land.Nr, 38, 8, abschlussbuchungenNICHTberuecksichtigen, istversteuerung, true);
                kz_38.Betrag = kz_Berechnet.Nettobetrag;
                if (kz_38.Betrag < 0)
                {
                    kz_38.Betrag = 0;
                    kz_38.Minuswert = true;
                    kz.Steuer = cHelper.Round(kz.Steuer + kz_Berechnet.Steuer, 2);
                }
                l.Add(kz_38);
            }

            // 07 - Umsätze für die die Steuer nach § 10 Abs. 3 und 4 UStG 1994 für einen 7%igen Steuersatz ermittelt wurde
            cUVAKennziffer kz_07 = new cUVAKennziffer();
            kz_07.Kennziffer = 7;
            // Rate 7 under Kennzahl 7.
            kz_Berechnet = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung(conn, von, bis, stapelbuchungen, land.Nr, 7, 7, abschlussbuchungenNICHTberuecksichtigen, istversteuerung, true);
            kz_07.Betrag = kz_Berechnet.Nettobetrag;
            if (kz_07.Betrag < 0)
            {
                kz_07.Betrag = 0;
                kz_07.Minuswert = true;
                kz.Steuer = cHelper.Round(kz.Steuer + kz_Berechnet.Steuer, 2);
            }
            l.Add(kz_07);

            // The entry is created and listed in every run, but its Betrag is filled only for
            // periods ending between 1 July 2020 and 31 December 2021 inclusive.
            cUVAKennziffer kz_09 = new cUVAKennziffer();
            kz_09.Kennziffer = 9;
            // 09 - Umsätze für die die Steuer nach § 10 Abs. 3 und Abs. 3a UStG 1994 für einen 5%igen Steuersatz ermittelt wurde
            if (bis >= new DateTime(2020, 7, 01) && bis <= new DateTime(2021, 12, 31))
            {
                // The window test uses only bis: a period from June to July 2020 qualifies because
                // it ends on or after 1 July 2020, while one ending on 30 June 2020 does not.
                kz_Berechnet = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung(conn, von, bis, stapelbuchungen, land.Nr, 9, 5, abschlussbuchungenNICHTberuecksichtigen, istversteuerung, true);
                kz_09.Betrag = kz_Berechnet.Nettobetrag;
                if (kz_09.Betrag < 0)
                {
                    kz_09.Betrag = 0;
                    kz_09.Minuswert = true;
                    kz.Steuer = cHelper.Round(kz.Steuer + kz_Berechnet.Steuer, 2);
                }
            }
            // 09 - Miete da Vermietung und Verpachtung einer unbebauten Grundstückfläche zum Abstellen von Kraftfahrzeugen dient, die nicht unter § 10 Abs. 3 Z 25 UStG 1994 fällt
            //      oder an Unternehmen, deren Haupttätigkeit in der Vermietung und Verpachtung von Wohnungen liegt, der Energieversorgung, der Abwasserentsorgung oder der Telekommunikation liegt
            //      und an Unternehmen, die nach § 5 Postmarktgesetz, BGBl. I Nr. 123/1997, eine Post- oder Postdienstleistung bereitstellen oder zur Nutzung überlassen.
            else if (bis >= new DateTime(2022, 1, 1) && bis <= new DateTime(2022, 1, 31))
            {
                // For a period ending in January 2022 with istversteuerung true, rate-5 sales
                // under Kennzahl 9 are still computed, but only their tax is added to KZ 90;
                // kz_09.Betrag is not assigned in this branch. With istversteuerung false this
                // window adds nothing.
                if (istversteuerung == true)
                {
                    kz_Berechnet = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung(conn, von, bis, stapelbuchungen, land.Nr, 9, 5, abschlussbuchungenNICHTberuecksichtigen, istversteuerung, true);
                    kz.Steuer = cHelper.Round(kz.Steuer + kz_Berechnet.Steuer, 2);
                }
            }
            // Listed in every case, whether or not either branch ran.
            l.Add(kz_09);

            // 71 - Vorsteuern aus der Einfuhr von Gegenständen aus dem übrigen Ausland
            cUVAKennziffer kz_71 = new cUVAKennziffer();
            kz_71.Kennziffer = 71;
            // Transfer helper without the eUSt filter: every posting whose opposite account is not
            // flagged Zahllastkonto counts. Negatives are zeroed and flagged but, unlike 83, not
            // moved to KZ 67.
            kz_71.Betrag = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Vorsteuer(conn, von, bis, stapelbuchungen, land.Nr, 71, false, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            if (kz_71.Betrag < 0)
            {
                kz_71.Betrag = 0;
                kz_71.Minuswert = true;
            }
            l.Add(kz_71);

            // 72 - in KZ 32 enthaltene Vorsteuerbeträge, die nach § 12 Abs. 12 UStG 1994 bzw. § 16 Abs. 1 UStG berichtigt wurden (mit 20%)
            cUVAKennziffer kz_72 = new cUVAKennziffer();
            kz_72.Kennziffer = 72;
            // Tax-type-1 Vorsteuer postings on Kennzahl 72 at rate 20; Betrag keeps the net. The
            // whole result stays in kz_Berechnet for the negative case.
            kz_Berechnet = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 20, 72, false, abschlussbuchungenNICHTberuecksichtigen);
            kz_72.Betrag = kz_Berechnet.Nettobetrag;
            if (kz_72.Betrag < 0)
            {
                // The test is on the net, but what moves is the helper's Steuer: it is subtracted
                // from KZ 67 and added to KZ 90's Steuer. A net of −1000 with Steuer −200 raises
                // KZ 67 by 200 and lowers KZ 90 Steuer by 200.
                kz_67.Betrag = cHelper.Round(kz_67.Betrag - kz_Berechnet.Steuer, 2);
                kz.Steuer = cHelper.Round(kz.Steuer + kz_Berechnet.Steuer, 2);
                kz_72.Betrag = 0;
                kz_72.Minuswert = true;
            }
            l.Add(kz_72);

            // 73 - in KZ 32 enthaltene Vorsteuerbeträge, die nach § 12 Abs. 12 UStG 1994 bzw. § 16 Abs. 1 UStG berichtigt wurden (mit 10%)
            cUVAKennziffer kz_73 = new cUVAKennziffer();
            kz_73.Kennziffer = 73;
            // Same for Kennzahl 73 at rate 10.
            kz_Berechnet = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 10, 73, false, abschlussbuchungenNICHTberuecksichtigen);
            kz_73.Betrag = kz_Berechnet.Nettobetrag;
            if (kz_73.Betrag < 0)
            {
                kz_67.Betrag = cHelper.Round(kz_67.Betrag - kz_Berechnet.Steuer, 2);
                kz.Steuer = cHelper.Round(kz.Steuer + kz_Berechnet.Steuer, 2);
                kz_73.Betrag = 0;
                kz_73.Minuswert = true;
            }
            l.Add(kz_73);

            // 8 - in KZ 32 enthaltene Vorsteuerbeträge, die nach § 12 Abs. 12 UStG 1994 bzw. § 16 Abs. 1 UStG berichtigt wurden (mit 13%)
            cUVAKennziffer kz_08 = new cUVAKennziffer();
            kz_08.Kennziffer = 8;
            // Same for Kennzahl 8 at rate 13.
            kz_Berechnet = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 13, 8, false, abschlussbuchungenNICHTberuecksichtigen);
            kz_08.Betrag = kz_Berechnet.Nettobetrag;
            if (kz_08.Betrag < 0)
            {
                kz_67.Betrag = cHelper.Round(kz_67.Betrag - kz_Berechnet.Steuer, 2);
                kz.Steuer = cHelper.Round(kz.Steuer + kz_Berechnet.Steuer, 2);
                kz_08.Betrag = 0;
                kz_08.Minuswert = true;
            }
            l.Add(kz_08);

            // 88 - in KZ 32 enthaltene Vorsteuerbeträge, die nach § 12 Abs. 12 UStG 1994 bzw. § 16 Abs. 1 UStG berichtigt wurden (mit 19%)
            cUVAKennziffer kz_88 = new cUVAKennziffer();
            kz_88.Kennziffer = 88;
            // Same for Kennzahl 88 at rate 19.
            kz_Berechnet = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 19, 88, false, abschlussbuchungenNICHTberuecksichtigen);
            kz_88.Betrag = kz_Berechnet.Nettobetrag;
            if (kz_88.Betrag < 0)
            {
                kz_67.Betrag = cHelper.Round(kz_67.Betrag - kz_Berechnet.Steuer, 2);
                kz.Steuer = cHelper.Round(kz.Steuer + kz_Berechnet.Steuer, 2);
                kz_88.Betrag = 0;
                kz_88.Minuswert = true;
            }
            l.Add(kz_88);

            // 10 - in KZ 32 enthaltene Vorsteuerbeträge, die nach § 12 Abs. 12 UStG 1994 bzw. § 16 Abs. 1 UStG berichtigt wurden (mit 5%)
            cUVAKennziffer kz_10 = new cUVAKennziffer();
            kz_10.Kennziffer = 10;
            // Kennziffer 10 at rate 5 is computed only for periods ending inside the same 2020/21
            // window used for Kennziffer 9; otherwise the entry stays listed with no values
            // assigned.
            if (bis >= new DateTime(2020, 7, 01) && bis <= new DateTime(2021, 12, 31))
            {
                kz_Berechnet = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 5, 10, false, abschlussbuchungenNICHTberuecksichtigen);
                kz_10.Betrag = kz_Berechnet.Nettobetrag;
                if (kz_10.Betrag < 0)
                {
                    kz_67.Betrag = cHelper.Round(kz_67.Betrag - kz_Berechnet.Steuer, 2);
                    kz.Steuer = cHelper.Round(kz.Steuer + kz_Berechnet.Steuer, 2);
                    kz_10.Betrag = 0;
                    kz_10.Minuswert = true;
                }
            }
            // Added whether or not its values were filled.
            l.Add(kz_10);

            // 65 - Vorsteuerschlüsselzahl 199 = Aktivierung Dreieckserwerb
            //      Im Jahr 2018: In KZ 32 und 44 enthaltene Vorsteuerbeträge, die gemäß Unternehmensreorganisations-
            //      Gesetz, BGBl. I Nr. 22/2015, nicht abzugsfähig sind
            cUVAKennziffer kz_65 = new cUVAKennziffer();
            // Kennziffer 65 is listed before it is computed; its Betrag is built below from the
            // nets of Kennzahlen 72, 73, 8, 88 and, in the 2020/21 window, 10, each multiplied by
            // its own rate.
            kz_65.Kennziffer = 65;
            l.Add(kz_65);

            // Set once at least one rate product has been added to KZ 65.
            bool anyMinusBaZP = false;

            // Repeats the Kennzahl 72 query; its net times 0.20 is added only when the rounded
            // product is positive. A net of 1000 adds 200, while a net of −500 gives −100 and is
            // skipped.
            cKennzifferBerechnen kzBerechnen = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 20, 72, false, abschlussbuchungenNICHTberuecksichtigen);
            if (cHelper.Round(kzBerechnen.Nettobetrag * 0.20, 2) > 0)
            {
                anyMinusBaZP = true;
                kz_65.Betrag = cHelper.Round(kz_65.Betrag + kzBerechnen.Nettobetrag * 0.20, 2);
            }

            // Rate 0.1 for Kennzahl 73: a net of 500 adds 50, so together with the example above
            // KZ 65 would hold 250.
            kzBerechnen = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 10, 73, false, abschlussbuchungenNICHTberuecksichtigen);
            if (cHelper.Round(kzBerechnen.Nettobetrag * 0.1, 2) > 0)
            {
                anyMinusBaZP = true;
                kz_65.Betrag = cHelper.Round(kz_65.Betrag + kzBerechnen.Nettobetrag * 0.1, 2);
            }

            // Rate 0.13 for Kennzahl 8, added under the same positive-only rule.
            kzBerechnen = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 13, 8, false, abschlussbuchungenNICHTberuecksichtigen);
            if (cHelper.Round(kzBerechnen.Nettobetrag * 0.13, 2) > 0)
            {
                anyMinusBaZP = true;
                kz_65.Betrag = cHelper.Round(kz_65.Betrag + kzBerechnen.Nettobetrag * 0.13, 2);
            }

            // Rate 0.19 for Kennzahl 88, same rule.
            kzBerechnen = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 19, 88, false, abschlussbuchungenNICHTberuecksichtigen);
            if (cHelper.Round(kzBerechnen.Nettobetrag * 0.19, 2) > 0)
            {
                anyMinusBaZP = true;
                kz_65.Betrag = cHelper.Round(kz_65.Betrag + kzBerechnen.Nettobetrag * 0.19, 2);
            }

            if (bis >= new DateTime(2020, 7, 01) && bis <= new DateTime(2021, 12, 31))
            {
                // Rate 0.05 for Kennzahl 10, only inside the 2020/21 window.
                kzBerechnen = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 5, 10, false, abschlussbuchungenNICHTberuecksichtigen);
                if (cHelper.Round(kzBerechnen.Nettobetrag * 0.05, 2) > 0)
                {
                    anyMinusBaZP = true;
                    kz_65.Betrag = cHelper.Round(kz_65.Betrag + kzBerechnen.Nettobetrag * 0.05, 2);
                }
            }

            if (anyMinusBaZP == true && kz_65.Betrag < 0)
            {
                kz_65.Betrag = 0;
            }
            // From a positive total the non-deductible reverse-charge Vorsteuer is taken off: the
            // Soll-side sum for Kennzahlen 72, 73, 8 and 88 (selector 65) is subtracted and the
            // Haben-side sum for the wider selector 99 is added. With 250, a Soll-side 30 and a
            // Haben-side 5 the result is 225.
            if (kz_65.Betrag > 0)
            {
                kz_65.Betrag = cHelper.Round(kz_65.Betrag - ermittleNichtAbzugsfaehigeVorsteuer_IG(conn, von, bis, stapelbuchungen, land.Nr, 65, false, false, abschlussbuchungenNICHTberuecksichtigen) + ermittleNichtAbzugsfaehigeVorsteuer_IG(conn, von, bis, stapelbuchungen, land.Nr, 99, false, true, abschlussbuchungenNICHTberuecksichtigen), 2);
                // If the correction drives the total below zero, the remainder moves to KZ 67 (−20
                // raises it by 20) and KZ 65 becomes zero, without Minuswert.
                if (kz_65.Betrag < 0)
                {
                    kz_67.Betrag = cHelper.Round(kz_67.Betrag - kz_65.Betrag, 2);
                    kz_65.Betrag = 0;
                }
            }

            // 60 - Vorsteuern NICHT in Vorsteuerkonten verbucht
            cUVAKennziffer kz_60 = new cUVAKennziffer();
            kz_60.Kennziffer = 60;
            // Adds the Steuer of ordinary Vorsteuer postings on Kennzahl 60 accounts (any rate,
            // Soll or Ist basis) to the net of postings onto Vorsteuer-type accounts with Kennzahl
            // 60.
            kz_60.Betrag = cHelper.Round(ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung(conn, von, bis, stapelbuchungen, land.Nr, null, 60, abschlussbuchungenNICHTberuecksichtigen, istversteuerung).Steuer + ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_auf_Vorsteuerkonto(conn, von, bis, stapelbuchungen, land.Nr, 60, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag, 2);
            if (kz_60.Betrag < 0)
            {
                // A negative sum moves to KZ 67: −20 raises KZ 67 by 20 and KZ 60 is zeroed and
                // flagged.
                kz_67.Betrag = cHelper.Round(kz_67.Betrag - kz_60.Betrag, 2);
                kz_60.Betrag = 0;
                kz_60.Minuswert = true;
            }
            l.Add(kz_60);

            // 61 - Vorsteuern (ohne innergem. Erwerbe) NICHT in Vorsteuerkonten verbucht
            cUVAKennziffer kz_61 = new cUVAKennziffer();
            kz_61.Kennziffer = 61;
            // Kennziffer 61 uses the eUSt-filtered transfer helper for Kennzahl 61 and handles
            // negatives like 83.
            kz_61.Betrag = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Vorsteuer(conn, von, bis, stapelbuchungen, land.Nr, 61, true, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            if (kz_61.Betrag < 0)
            {
                kz_67.Betrag = cHelper.Round(kz_67.Betrag - kz_61.Betrag, 2);
                kz_61.Betrag = 0;
                kz_61.Minuswert = true;
            }
            l.Add(kz_61);

            // Kennziffern 66, 82, 87 and 89 each start from the final Steuer of 57, 48, 44 and 32,
            // which is already zero when that figure was negative. The Soll-side non-deductible
            // reverse-charge Vorsteuer (tax type 3) of the same Kennzahl is subtracted, and the
            // Haben-side part is added only when the source was not flagged Minuswert. From 300
            // with Soll 40 and Haben 10 the result is 270; negative results become zero.
            cUVAKennziffer kz_66 = new cUVAKennziffer();
            kz_66.Kennziffer = 66;
            l.Add(kz_66);
            // Start value is KZ 57's Steuer after its negative handling above, so the order of
            // these blocks matters.
            kz_66.Betrag = kz_57.Steuer;
            kz_66.Betrag = cHelper.Round(kz_66.Betrag - ermittleNichtAbzugsfaehigeVorsteuer_IG(conn, von, bis, stapelbuchungen, land.Nr, 57, true, false, abschlussbuchungenNICHTberuecksichtigen), 2);
            // Haben-side amount is added only when KZ 57 was not negative.
            if (kz_57.Minuswert == false)
            {
                kz_66.Betrag = cHelper.Round(kz_66.Betrag + ermittleNichtAbzugsfaehigeVorsteuer_IG(conn, von, bis, stapelbuchungen, land.Nr, 57, true, true, abschlussbuchungenNICHTberuecksichtigen), 2);
            }
            if (kz_66.Betrag < 0)
            {
                kz_66.Betrag = 0;
            }

            // Same scheme on Kennziffer 48's Steuer.
            cUVAKennziffer kz_82 = new cUVAKennziffer();
            kz_82.Kennziffer = 82;
            l.Add(kz_82);
            kz_82.Betrag = kz_48.Steuer;
            kz_82.Betrag = cHelper.Round(kz_82.Betrag - ermittleNichtAbzugsfaehigeVorsteuer_IG(conn, von, bis, stapelbuchungen, land.Nr, 48, true, false, abschlussbuchungenNICHTberuecksichtigen), 2);
            if (kz_48.Minuswert == false)
            {
                kz_82.Betrag = cHelper.Round(kz_82.Betrag + ermittleNichtAbzugsfaehigeVorsteuer_IG(conn, von, bis, stapelbuchungen, land.Nr, 48, true, true, abschlussbuchungenNICHTberuecksichtigen), 2);
            }
            if (kz_82.Betrag < 0)
            {
                kz_82.Betrag = 0;
            }

            // Same scheme on Kennziffer 44's Steuer.
            cUVAKennziffer kz_87 = new cUVAKennziffer();
            kz_87.Kennziffer = 87;
            l.Add(kz_87);
            kz_87.Betrag = kz_44.Steuer;
            kz_87.Betrag = cHelper.Round(kz_87.Betrag - ermittleNichtAbzugsfaehigeVorsteuer_IG(conn, von, bis, stapelbuchungen, land.Nr, 44, true, false, abschlussbuchungenNICHTberuecksichtigen), 2);
            if (kz_44.Minuswert == false)
            {
                kz_87.Betrag = cHelper.Round(kz_87.Betrag + ermittleNichtAbzugsfaehigeVorsteuer_IG(conn, von, bis, stapelbuchungen, land.Nr, 44, true, true, abschlussbuchungenNICHTberuecksichtigen), 2);
            }
            if (kz_87.Betrag < 0)
            {
                kz_87.Betrag = 0;
            }

            // Same scheme on Kennziffer 32's Steuer.
            cUVAKennziffer kz_89 = new cUVAKennziffer();
            kz_89.Kennziffer = 89;
            l.Add(kz_89);
            kz_89.Betrag = kz_32.Steuer;
            kz_89.Betrag = cHelper.Round(kz_89.Betrag - ermittleNichtAbzugsfaehigeVorsteuer_IG(conn, von, bis, stapelbuchungen, land.Nr, 32, true, false, abschlussbuchungenNICHTberuecksichtigen), 2);
            if (kz_32.Minuswert == false)
            {
                kz_89.Betrag = cHelper.Round(kz_89.Betrag + ermittleNichtAbzugsfaehigeVorsteuer_IG(conn, von, bis, stapelbuchungen, land.Nr, 32, true, true, abschlussbuchungenNICHTberuecksichtigen), 2);
            }
            if (kz_89.Betrag < 0)
            {
                kz_89.Betrag = 0;
            }

            // 64 - Vorsteuern gemäß § 12 Abs. 14 UStG 1994 (Kleinunternehmer und Kleinlandwirte, zB für den Erwerb eines PKWs, wobei eine Abzugsmöglichkeit besteht.)
            cUVAKennziffer kz_64 = new cUVAKennziffer();
            kz_64.Kennziffer = 64;
            // Transfer helper without eUSt for Kennzahl 64; a negative result moves to KZ 67 and
            // is flagged.
            kz_64.Betrag = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Vorsteuer(conn, von, bis, stapelbuchungen, land.Nr, 64, false, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            if (kz_64.Betrag < 0)
            {
                kz_67.Betrag = cHelper.Round(kz_67.Betrag - kz_64.Betrag, 2);
                kz_64.Betrag = 0;
                kz_64.Minuswert = true;
            }
            l.Add(kz_64);

            // 62 - Einfuhrumsatzsteuer nach § 12 Abs. 1 Z 2 lit. b UStG 1994
            cUVAKennziffer kz_62 = new cUVAKennziffer();
            kz_62.Kennziffer = 62;
            // The test is reversed here: a positive result is what moves to KZ 67 (subtracting 30
            // lowers KZ 67 by 30) and gets flagged, while zero or negative results are reported as
            // their absolute value, so −30 becomes 30.
            kz_62.Betrag = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Vorsteuer(conn, von, bis, stapelbuchungen, land.Nr, 62, false, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            if (kz_62.Betrag > 0)
            {
                kz_67.Betrag = cHelper.Round(kz_67.Betrag - kz_62.Betrag, 2);
                kz_62.Betrag = 0;
                kz_62.Minuswert = true;
            }
            else
            {
                kz_62.Betrag = Math.Abs(kz_62.Betrag);
            }
            l.Add(kz_62);

            // 63 - Einbehaltene Steuer § 14 Abs. 4 UStG 1994
            cUVAKennziffer kz_63 = new cUVAKennziffer();
            kz_63.Kennziffer = 63;
            // Taken as the helper returns it, with no clamping; for Kennzahl 63 the helper uses
            // Haben minus Soll instead of Soll minus Haben.
            kz_63.Betrag = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Vorsteuer(conn, von, bis, stapelbuchungen, land.Nr, 63, false, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_63);

            // Final adjustments: KZ 67 receives the Kennzahl 67 transfer balance on top of every
            // value moved there above, and KZ 90's Steuer receives the Haben-minus-Soll balance of
            // Kennzahl 90 accounts. Both run last so every earlier adjustment is already included.
            kz_67.Betrag = cHelper.Round(kz_67.Betrag + ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Vorsteuer(conn, von, bis, stapelbuchungen, land.Nr, 67, false, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag, 2);
            kz.Steuer = cHelper.Round(kz.Steuer + ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Umsatzsteuer(conn, von, bis, stapelbuchungen, land.Nr, 90, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag, 2);

            // Every connection opened at the start is disposed here, after the last query.
            for (int i = 0; i <= conn.GetUpperBound(0); i++)
            {
                conn[i].Dispose();
            }

            return l;
        }

        /// <summary>
        /// Builds the DE list with the same connection and country setup as the AT method, using
        /// ISO code DE. Figures are not clamped or moved between entries: each keeps the helper's
        /// signed result. Several Kennziffern come in pairs where the second takes the tax part of
        /// the first's helper call. kz039Value is copied unchanged into Kennziffer 39, and only the
        /// Stapel_Buchungen flag is set.
        /// </summary>
        public List<cUVAKennziffer> UVAErmittelnDE(string[] connectionstring, DateTime von, DateTime bis, bool stapelbuchungen, bool abschlussbuchungenNICHTberuecksichtigen, bool istversteuerung, double kz039Value)
        {
            List<cUVAKennziffer> l = new List<cUVAKennziffer>();

            // One opened connection per connection string; with an empty array the later
            // connectionstring[0] lookup throws.
            cConnection[] conn = new cConnection[connectionstring.GetUpperBound(0) + 1];
            for (int i = 0; i <= conn.GetUpperBound(0); i++)
            {
                conn[i] = new cConnection(_provider, connectionstring[i]);
                conn[i].Open();
            }

            // Country record read through conn[0]; its Nr filters every query below against every
            // connection.
            cLand land = new cLand(connectionstring[0], _provider);
            ListDictionary wherefieldsandvalues = new ListDictionary();
            wherefieldsandvalues.Add("ISOCode", "DE");
            if (_provider == cConnection.enProvider.SQLServer)
            {
                wherefieldsandvalues.Add("Mandant", _mandant);
            }
            land.LoadFromDB(conn[0], wherefieldsandvalues);

            // Stapel_Buchungen check with the non-zero-tax condition regardless of
            // istversteuerung; it stops at the first connection with a count above zero.
            for (int i = 0; i <= conn.GetUpperBound(0); i++)
            {
                string cmdtext = string.Empty;
                if (_provider == cConnection.enProvider.Access)
                {
                    cmdtext = "SELECT COUNT(Nr) FROM Stapel_Buchungen WHERE ";
                    cmdtext += "(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ";
                    cmdtext += "(Vorsteuer<>@Vorsteuer OR Umsatzsteuer<>@Umsatzsteuer)";
                }
                else
                {
                    cmdtext = "SELECT COUNT(Nr) FROM Stapel_Buchungen WHERE ";
                    cmdtext += "(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ";
                    cmdtext += "(Vorsteuer<>@Vorsteuer OR Umsatzsteuer<>@Umsatzsteuer) AND ";
                    cmdtext += mandantenEinschraenkungSQLServer("Stapel_Buchungen");
                }
                using (cCommand cmd = new cCommand(cmdtext, conn[i]))
                {
                    cmd.Parameters.Add(new cParameter("@Startdatum", von));
                    cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                    cmd.Parameters.Add(new cParameter("@Vorsteuer", 0));
                    cmd.Parameters.Add(new cParameter("@Umsatzsteuer", 0));

                    int res = cHelper.VarToInt(cmd.ExecuteScalar());
                    if (res > 0)
                    {
                        _stapelbuchungenInUVAZeitraum = true;
                        break;
                    }
                }
            }

            // 95 - Steuer mit 19 % U-Sätze
            cKennzifferBerechnen kzBerechnen = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG_Andere(conn, von, bis, stapelbuchungen, land.Nr, 95, abschlussbuchungenNICHTberuecksichtigen);
            // Kennziffer 95 takes the net and Kennziffer 98 the Vorsteuer of tax-type-1 postings
            // on Kontotyp 0 accounts with Kennzahl 95 whose rate is outside the excluded set; the
            // helper picks that set from the period end.
            cUVAKennziffer kz = new cUVAKennziffer();
            kz.Kennziffer = 95;
            kz.Betrag = kzBerechnen.Nettobetrag;
            l.Add(kz);

            // Reuses the same result; its Steuer is the Vorsteuer sum of that call.
            cUVAKennziffer kz_98 = new cUVAKennziffer();
            kz_98.Kennziffer = 98;
            kz_98.Steuer = kzBerechnen.Steuer;
            l.Add(kz_98);

            // 54 - abziehbare Vorsteuer (§ 15 Abs. 1 Satz 1 Nr. 1 UStG) aus Leistungen im Sinne des § 13b Abs. 1 Satz 1 Nr. 1, 2 und 5 UStG für im Inland steuerpflichtige Umsätze“
            cUVAKennziffer kz_54 = new cUVAKennziffer();
            kz_54.Kennziffer = 54;
            // Kennzahl 54 at rate 16 with tax type 1; only the net is used.
            kz_54.Betrag = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 16, 54, false, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag; // Leistungen im Sinne des § 13b Abs. 1 Satz 1 Nr. 1 und 2. UStG -> Kennziffernnummer braucht man -> Vorsteuer wird mit 16 gerechnet
            l.Add(kz_54);

            // 55 - abziehbare Vorsteuer (§ 15 Abs. 1 Satz 1 Nr. 2 UStG) aus Leistungen im Sinne des § 13b Abs. 2 Satz 1 Nr. 4 UStG für im Inland steuerpflichtige Umsätze
            cUVAKennziffer kz_55 = new cUVAKennziffer();
            kz_55.Kennziffer = 55;
            // Also queries Kennzahl 54, this time at rate 7, so KZ 55 holds the rate-7 part of the
            // Kennzahl 54 accounts.
            kz_55.Betrag = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 7, 54, false, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag; // Leistungen im Sinne des § 13b Abs. 2 Satz 1 Nr. 4 UStG -> Kennziffernnummer braucht man nicht -> 7 wird mit KZ 16, 15 errechnet und kommt deswegen zuletzt (dadurch wird der Rest ausgefiltert)
            l.Add(kz_55);

            // 57 - übrige Steuerbeträge nach § 15 Abs. 1 Satz 1, § 15a UStG -> Einstellung einer unternehmerischen oder nichtunternehmerischen oder anderen nicht
            //      steuerbaren oder steuerfreien Verwendung eines Gegenstandes, der bisher für andere Zwecke verwendet wurde
            cUVAKennziffer kz_57 = new cUVAKennziffer();
            kz_57.Kennziffer = 57;
            // One call for Kennzahl 57 feeds two entries: net into KZ 57, Vorsteuer into KZ 58's
            // Betrag.
            kzBerechnen = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG_Andere(conn, von, bis, stapelbuchungen, land.Nr, 57, abschlussbuchungenNICHTberuecksichtigen);
            kz_57.Betrag = kzBerechnen.Nettobetrag;
            l.Add(kz_57);
            // KZ 58 - Vorsteuerbeträge zu KZ 57 nach § 15 Abs. 1 Satz 1 UStG
            cUVAKennziffer kz_58 = new cUVAKennziffer();
            kz_58.Kennziffer = 58;
            kz_58.Betrag = kzBerechnen.Steuer;
            l.Add(kz_58);

            // 46 - Leistungen im Sinne des § 13b Abs. 1 UStG, für die der Leistungsempfänger die Steuer nach § 13b Abs. 5 Satz 1 UStG schuldet
            kzBerechnen = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, null, 46, true, abschlussbuchungenNICHTberuecksichtigen);
            // KZ 46 and its partner 47 come from one reverse-charge (tax type 3) Vorsteuer run for
            // Kennzahl 46 at any rate: 46 gets the net, 47 the Vorsteuer, both written to Betrag.
            // The pairs 52/53, 73/74, 78/79 and 84/85 below follow the same layout.
            cUVAKennziffer kz_46 = new cUVAKennziffer();
            kz_46.Kennziffer = 46;
            kz_46.Betrag = kzBerechnen.Nettobetrag;
            l.Add(kz_46);
            // KZ 47 - Zu KZ 46 vorhandene Vorsteuerbeträge
            cUVAKennziffer kz_47 = new cUVAKennziffer();
            kz_47.Kennziffer = 47;
            kz_47.Betrag = kzBerechnen.Steuer;
            l.Add(kz_47);

            // 52 - Leistungen im Sinne des § 13b Abs. 2 Nr. 3 UStG, für die der Leistungsempfänger die Steuer nach § 13b Abs. 5 Satz 1 UStG schuldet
            kzBerechnen = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, null, 52, true, abschlussbuchungenNICHTberuecksichtigen);
            // Pair 52/53 from the Kennzahl 52 run.
            cUVAKennziffer kz_52 = new cUVAKennziffer();
            kz_52.Kennziffer = 52;
            kz_52.Betrag = kzBerechnen.Nettobetrag;
            l.Add(kz_52);
            // KZ 53 - Zu KZ 52 vorhandene Vorsteuerbeträge
            cUVAKennziffer kz_53 = new cUVAKennziffer();
            kz_53.Kennziffer = 53;
            kz_53.Betrag = kzBerechnen.Steuer;
            l.Add(kz_53);

            // 73 - Lieferungen sicherungsübereigneter Gegenstände durch den Sicherungsgeber im Sinne des § 13b Abs. 2 Nr. 2 UStG
            kzBerechnen = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, null, 73, true, abschlussbuchungenNICHTberuecksichtigen);
            // Pair 73/74 from the Kennzahl 73 run.
            cUVAKennziffer kz_73 = new cUVAKennziffer();
            kz_73.Kennziffer = 73;
            kz_73.Betrag = kzBerechnen.Nettobetrag;
            l.Add(kz_73);
            // KZ 74 - Zu KZ 73 vorhandene Vorsteuerbeträge
            cUVAKennziffer kz_74 = new cUVAKennziffer();
            kz_74.Kennziffer = 74;
            kz_74.Betrag = kzBerechnen.Steuer;
            l.Add(kz_74);

            // 78 - Leistungen im Sinne des § 13b Abs. 2 Nr. 7 UStG, für die der Leistungsempfänger die Steuer nach § 13b Abs. 5 Satz 1 UStG schuldet
            kzBerechnen = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, null, 78, true, abschlussbuchungenNICHTberuecksichtigen);
            // Pair 78/79 from the Kennzahl 78 run.
            cUVAKennziffer kz_78 = new cUVAKennziffer();
            kz_78.Kennziffer = 78;
            kz_78.Betrag = kzBerechnen.Nettobetrag;
            l.Add(kz_78);
            // KZ 79 - Zu KZ 78 vorhandene Vorsteuerbeträge
            cUVAKennziffer kz_79 = new cUVAKennziffer();
            kz_79.Kennziffer = 79;
            kz_79.Betrag = kzBerechnen.Steuer;
            l.Add(kz_79);

            // 84 - Lieferungen/Leistungen im Sinne des § 13b Abs. 2 Nr. 8 Buchstabe a und b UStG, für die der Leistungsempfänger die Steuer nach § 13b Abs. 5 Satz 1 UStG schuldet
            kzBerechnen = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, null, 84, true, abschlussbuchungenNICHTberuecksichtigen);
            // Pair 84/85 from the Kennzahl 84 run.
            cUVAKennziffer kz_84 = new cUVAKennziffer();
            kz_84.Kennziffer = 84;
            kz_84.Betrag = kzBerechnen.Nettobetrag;
            l.Add(kz_84);
            // KZ 85 - Zu KZ 84 vorhandene Vorsteuerbeträge
            cUVAKennziffer kz_85 = new cUVAKennziffer();
            kz_85.Kennziffer = 85;
            kz_85.Betrag = kzBerechnen.Steuer;
            l.Add(kz_85);

            // 41 - Treuhandeinnahmen, die gemäß § 13c UStG für Rechnung des leistenden Unternehmers vom Treugeber oder Treuhänder einbehalten und an das FA abgeführt werden.
            cUVAKennziffer kz_41 = new cUVAKennziffer();
            // Kennziffern 41, 44, 32, 49 and 43 use the reverse-charge sales helper at rate 0 for
            // their own Kennzahl and keep only the net, sign included.
            kz_41.Kennziffer = 41;
            kz_41.Betrag = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 41, 0, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_41);

            // 44 - in der Summe 12 (falls in Kennziffer 12 enthalten) enthaltene, nach § 13a Abs. UStG geschuldete Steuerbeträge
            cUVAKennziffer kz_44 = new cUVAKennziffer();
            kz_44.Kennziffer = 44;
            kz_44.Betrag = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 44, 0, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_44);

            // 32 - in der Summe 12 (falls in Kennziffer 12 enthalten) enthaltene, im Inland entstandene Steuerbeträge aus der Ausstellung von Rechnungen, in denen das Entgelt gesondert ausgewiesen ist an einen anderen Leistungsempfänger als einem Unternehmer für dessen unternehmerischer Tätigkeit oder einer juristischen Person, die nicht Unternehmer ist, für sein Unternehmen
            cUVAKennziffer kz_32 = new cUVAKennziffer();
            kz_32.Kennziffer = 32;
            kz_32.Betrag = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 32, 0, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_32);

            // 49 - in KZ 26 (falls in Kennziffer 26 enthalten) enthaltene Steuerbeträge gemäß § 4 Abschn. 2a Abs. 3 Satz 3 Umsatzsteuer-Durchführungsverordnung.
            cUVAKennziffer kz_49 = new cUVAKennziffer();
            kz_49.Kennziffer = 49;
            kz_49.Betrag = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 49, 0, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_49);

            // 43 - in der Summe 24 (falls in Kennziffer 24 enthalten) enthaltene sonstige Leistungen anderer Unternehmer nach § 3a Abs. 2 i. V. m. § 13b UStG in Steuerschuld des Leistungsempfängers
            cUVAKennziffer kz_43 = new cUVAKennziffer();
            kz_43.Kennziffer = 43;
            kz_43.Betrag = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 43, 0, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_43);

            // 48 - in KZ 23 (falls in Kennziffer 23 enthalten) enthaltene Steuerbeträge gemäß § 24 Abs. 1 Nr. 5 UStG
            cUVAKennziffer kz_48 = new cUVAKennziffer();
            kz_48.Kennziffer = 48;
            // Kennzahl 48 at rate 0 through the sales helper that branches on istversteuerung,
            // with nettomethode passed as true.
            kz_48.Betrag = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung(conn, von, bis, stapelbuchungen, land.Nr, 48, 0, abschlussbuchungenNICHTberuecksichtigen, istversteuerung, true).Nettobetrag;
            l.Add(kz_48);

            // 81 - gemäß § 24 Absatz 1 Satz 2 UStG im Kalendervierteljahr für jedes Halbkalenderjahr von der auf den 2.Juli 2020 folgenden 16. Kalenderwochen bis zur 05. Kalenderwoche des nachfolgenden Kalenderjahres im Inland steuerpflichtige Umsätze für jedes von § 12 Absatz 2 Nr. 5 Satzteil 2 UStG betroffene Getreide zu einem Steuersatz von 19%
            cUVAKennziffer kz_81 = new cUVAKennziffer();
            kz_81.Kennziffer = 81;
            // Kennziffern 81, 51, 86 and 87 use the same helper at rates 19, 16, 7 and 0 under
            // their own Kennzahl.
            kz_81.Betrag = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung(conn, von, bis, stapelbuchungen, land.Nr, 81, 19, abschlussbuchungenNICHTberuecksichtigen, istversteuerung, true).Nettobetrag;
            l.Add(kz_81);

            // 51 - gemäß § 24 Absatz 1 Satz 2 UStG im Kalendervierteljahr für jedes Halbkalenderjahr von der auf den 2.Juli 2020 folgenden 16. Kalenderwochen bis zur 05. Kalenderwoche des nachfolgenden Kalenderjahres im Inland steuerpflichtige Umsätze für jedes von § 12 Absatz 2 Nr. 5 Satzteil 2 UStG betroffene Getreide zu einem Steuersatz von 16%
            cUVAKennziffer kz_51 = new cUVAKennziffer();
            kz_51.Kennziffer = 51;
            kz_51.Betrag = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung(conn, von, bis, stapelbuchungen, land.Nr, 51, 16, abschlussbuchungenNICHTberuecksichtigen, istversteuerung, true).Nettobetrag;
            l.Add(kz_51);

            // 86 - gemäß § 24 Absatz 1 Satz 2 UStG im Kalendervierteljahr für jedes Halbkalenderjahr von der auf den 2.Juli 2020 folgenden 16. Kalenderwochen bis zur 05. Kalenderwoche des nachfolgenden Kalenderjahres im Inland steuerpflichtige Umsätze für jedes von § 12 Absatz 2 Nr. 5 Satzteil 2 UStG betroffene Getreide zu einem Steuersatz von 7%
            cUVAKennziffer kz_86 = new cUVAKennziffer();
            kz_86.Kennziffer = 86;
            kz_86.Betrag = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung(conn, von, bis, stapelbuchungen, land.Nr, 86, 7, abschlussbuchungenNICHTberuecksichtigen, istversteuerung, true).Nettobetrag;
            l.Add(kz_86);

            // 87 - gemäß § 24 Absatz 1 Satz 2 UStG im Kalendervierteljahr für jedes Halbkalenderjahr von der auf den 2.Juli 2020 folgenden 16. Kalenderwochen bis zur 05. Kalenderwoche des nachfolgenden Kalenderjahres im Inland steuerpflichtige Umsätze für jedes von § 12 Absatz 2 Nr. 5 Satzteil 2 UStG betroffene Getreide zu einem Steuersatz von 0%
            cUVAKennziffer kz_87 = new cUVAKennziffer();
            kz_87.Kennziffer = 87;
            kz_87.Betrag = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung(conn, von, bis, stapelbuchungen, land.Nr, 87, 0, abschlussbuchungenNICHTberuecksichtigen, istversteuerung, true).Nettobetrag;
            l.Add(kz_87);

            // 35 - Leistungen im Sinne des § 13b Abs. 1 Satz 1 Nr. 3 i. V. m. Satz 2 und Leistungen im Sinne des § 13b Abs. 1 Satz 1 Nr. 5 UStG, für die die Europäische Kommission eine Durchschnittsmarge gemäß § 25a Abs. 7 UStG bewilligt hat und diese gegenüber der Finanzverwaltung in der zutreffenden Höhe verwendet wird, und für die der Leistungsempfänger die Steuer nach § 13b Abs. 5 Satz 1 UStG schuldet
            cUVAKennziffer kz_35 = new cUVAKennziffer();
            kz_35.Kennziffer = 35;
            // One call to the DE_Andere helper for Kennzahl 35: net into KZ 35's Betrag, tax into
            // KZ 36's Steuer. That helper leaves out rates 19, 7 and 0 and tax types 3 and 1.
            cKennzifferBerechnen kzUSt = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung_DE_Andere(conn, von, bis, stapelbuchungen, land.Nr, 35, abschlussbuchungenNICHTberuecksichtigen);
            kz_35.Betrag = kzUSt.Nettobetrag;
            l.Add(kz_35);
            //KZ 36 - Bemessungsgrundlage zu KZ 35 (saldiert)
            cUVAKennziffer kz_36 = new cUVAKennziffer();
            kz_36.Kennziffer = 36;
            kz_36.Steuer = kzUSt.Steuer;
            l.Add(kz_36);

            // 77 - Innergemeinschaftliche Lieferungen neuer Fahrzeuge an Abnehmer ohne USt-IdNr sowie neuer Fahrzeuge,sowie neuer Fahrzeuge außerhalb eines Unternehmens (§ 2a UStG)
            cUVAKennziffer kz_77 = new cUVAKennziffer();
            kz_77.Kennziffer = 77;
            // Kennzahl 77 through the reverse-charge sales helper at rate 0.
            kz_77.Betrag = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 77, 0, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_77);

            // 76 - sonstige Leistung nach § 3a Abs. 4 Satz 1 UStG in Steuerschuld des Leistungsempfängers als Steuerschuldner nach § 27 Abs. 1 Satz 1 UStG
            cUVAKennziffer kz_76 = new cUVAKennziffer();
            kz_76.Kennziffer = 76;
            // Kennzahl 76 with no rate filter (null), so every rate counts; KZ 76 gets the net and
            // KZ 80 the tax, both as Betrag.
            kzBerechnen = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung(conn, von, bis, stapelbuchungen, land.Nr, 76, null, abschlussbuchungenNICHTberuecksichtigen, istversteuerung, true);
            kz_76.Betrag = kzBerechnen.Nettobetrag;
            l.Add(kz_76);
            // KZ 80 - Zu KZ 76 vorhandene Bemessungsgrundlage
            cUVAKennziffer kz_80 = new cUVAKennziffer();
            kz_80.Kennziffer = 80;
            kz_80.Betrag = kzBerechnen.Steuer;
            l.Add(kz_80);


            // 91 - zur Aktivierung des IG-Erwerbs, positiv im Monat des Entstehung und negativ im Monat Rechnungseingang oder 10. Tag den Folgemonat (Zeitraum)
            cUVAKennziffer kz_91 = new cUVAKennziffer();
            kz_91.Kennziffer = 91;
            // Transfer helper without the eUSt filter for Kennzahl 91, stored as Betrag.
            kz_91.Betrag = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Vorsteuer(conn, von, bis, stapelbuchungen, land.Nr, 91, false, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_91);

            // 89 - im Inland steuerbare EU-Lieferungen
            cUVAKennziffer kz_89 = new cUVAKennziffer();
            kz_89.Kennziffer = 89;
            // Kennziffern 89, 97, 93 and 90 take the net of tax-type-1 Vorsteuer postings at rates
            // 19, 16, 7 and 0 for their own Kennzahl.
            kz_89.Betrag = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 19, 89, false, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_89);

            // 97 - im Inland steuerbare EU-Lieferungen
            cUVAKennziffer kz_97 = new cUVAKennziffer();
            kz_97.Kennziffer = 97;
            kz_97.Betrag = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 16, 97, false, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_97);

            // 93 - im Inland steuerbare EU-Lieferungen
            cUVAKennziffer kz_93 = new cUVAKennziffer();
            kz_93.Kennziffer = 93;
            kz_93.Betrag = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 7, 93, false, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_93);

            // 90 - EU-Lieferungen, die nach den Durchfuhrverordnungen zum UStG steuerfrei sind
            cUVAKennziffer kz_90 = new cUVAKennziffer();
            kz_90.Kennziffer = 90;
            kz_90.Betrag = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 0, 90, false, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_90);

            // 94 - Nicht steuerbare Lieferungen von Gegenständen oder nicht steuerbare sonstige Leistungen an Unternehmen in anderen EU-Ländern
            cUVAKennziffer kz_94 = new cUVAKennziffer();
            kz_94.Kennziffer = 94;
            // KZ 94 gets the net and KZ 96 the Vorsteuer of the same rate-19 run for Kennzahl 94.
            kzBerechnen = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(conn, von, bis, stapelbuchungen, land.Nr, 19, 94, false, abschlussbuchungenNICHTberuecksichtigen);
            kz_94.Betrag = kzBerechnen.Nettobetrag;
            l.Add(kz_94);
            //KZ 96 - Vorsteuerberichtigung bei im Inland steuerbaren EU-Lieferungen
            cUVAKennziffer kz_96 = new cUVAKennziffer();
            kz_96.Kennziffer = 96;
            kz_96.Betrag = kzBerechnen.Steuer;
            l.Add(kz_96);

            // 21 - Umsätze, für die die Steuer nach § 13b Abs. 1 Satz 1 Nr. 1 UStG vom Leistungsempfänger geschuldet wird
            kz = new cUVAKennziffer();
            // The kz variable is reused for a new entry; the Kennziffer 95 object added earlier
            // stays in the list as it was.
            kz.Kennziffer = 21;
            kz.Betrag = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Umsatzsteuer(conn, von, bis, stapelbuchungen, land.Nr, 21, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz);

            // 60 - Vorsteuerbeträgen, die nicht in den Vorsteuerbeträgen aus anderen Rechnungen im Sinne des § 15 Absatz 1 Satz 1 Nummer 1 UStG (ohne Vorsteuerbeträge zu Zeile 50 und 51) enthalten sind und bei der Ermittlung der mit den Zeilen 50, 51 und 57 anzumeldenden Vorsteuerbeträge weder nach § 66 Abs. 1a Satz 1 EStDV pauschaliert noch nach der Durchschnittssatzbesteuerung nach § 23 oder § 23a UStG abziehbar sind
            cUVAKennziffer kz_60 = new cUVAKennziffer();
            kz_60.Kennziffer = 60;
            // Kennziffern 60, 45, 42 and 68 take the Haben-minus-Soll balance of accounts with
            // that Kennzahl as Betrag; 65 and 69 below take the same kind of balance as Steuer.
            kz_60.Betrag = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Umsatzsteuer(conn, von, bis, stapelbuchungen, land.Nr, 60, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_60);

            // 45 - Vorsteuerbeträgen aus Leistungen im Sinne des § 13b Abs. 1 Satz 1 Nr. 1 bis 4 und Abs. 2 UStG und im Inland nicht steuerbaren Umsätzen, die nicht in den Vorsteuerbeträgen der Zeile 60 enthalten sind und bei der Ermittlung der mit den Zeilen 50, 51 und 57 anzumeldenden Vorsteuerbeträge weder nach § 66 Abs. 1a Satz 1 EStDV pauschaliert noch nach der Durchschnittssatzbesteuerung nach § 23 oder § 23a UStG abziehbar sind
            cUVAKennziffer kz_45 = new cUVAKennziffer();
            kz_45.Kennziffer = 45;
            kz_45.Betrag = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Umsatzsteuer(conn, von, bis, stapelbuchungen, land.Nr, 45, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_45);

            // 42 - Vorsteuerbeträgen aus Leistungen anderer Unternehmer nach § 3a Abs. 2 UStG, aus der Einfuhr und dem nicht unter den Zeilen 60 und 45 erfassten Erwerb in anderen Mitgliedstaaten, die nicht in den Vorsteuerbeträgen der Zeilen 60 und 45 enthalten sind und bei der Ermittlung der mit den Zeilen 50, 51 und 57 anzumeldenden Vorsteuerbeträge weder nach § 66 Abs. 1a Satz 1 EStDV pauschaliert noch nach der Durchschnittssatzbesteuerung nach § 23 oder § 23a UStG abziehbar sind
            cUVAKennziffer kz_42 = new cUVAKennziffer();
            kz_42.Kennziffer = 42;
            kz_42.Betrag = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Umsatzsteuer(conn, von, bis, stapelbuchungen, land.Nr, 42, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_42);

            // 68 - Vorsteuerbeträgen, die nach § 66 Absatz 1a Satz 1 EStDV pauschaliert werden
            cUVAKennziffer kz_68 = new cUVAKennziffer();
            kz_68.Kennziffer = 68;
            kz_68.Betrag = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Umsatzsteuer(conn, von, bis, stapelbuchungen, land.Nr, 68, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_68);

            // KZ 65 - Korrekturbetrag für das vorangegangene Kalenderjahr (§ 45 der UStDV). Dieser ist in der letzten Voranmeldung für ein Kalenderjahr entweder der ersten Voranmeldung (positives Vorzeichen) oder der letzten Voranmeldung (negatives Vorzeichen) des laufenden Jahres anzugeben.
            cUVAKennziffer kz_65 = new cUVAKennziffer();
            kz_65.Kennziffer = 65;
            // Same balance as above, stored in Steuer.
            kz_65.Steuer = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Umsatzsteuer(conn, von, bis, stapelbuchungen, land.Nr, 65, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_65);

            // KZ 66 - einzubeziehende besondere Steuerbeträge für einen vorangegangenen Besteuerungszeitraum im Sinne des § 44 UStDV. Diese sind im Rahmen der Regelung der §§ 16a, 16c bis 16e und 16g UStG von Unternehmern nach § 16c Abs. 2 Satz 2, § 16d Abs. 1 Satz 3 UStG jeweils in der ersten Voranmeldung für ein Kalenderjahr anzugeben; § 518 AO gilt sinngemäß. Nach § 16c Abs. 2 Satz 3 UStG in der letzten Voranmeldung für ein Kalenderjahr § 518 AO gilt sinngemäß.
            cUVAKennziffer kz_66 = new cUVAKennziffer();
            kz_66.Kennziffer = 66;
            // Adds the Steuer of ordinary Vorsteuer postings on Kennzahl 66 (Soll or Ist basis) to
            // the net of postings onto Vorsteuer-type accounts for that Kennzahl, the same
            // construction KZ 60 uses in the AT method.
            kz_66.Steuer = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung(conn, von, bis, stapelbuchungen, land.Nr, null, 66, abschlussbuchungenNICHTberuecksichtigen, istversteuerung).Steuer + ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_auf_Vorsteuerkonto(conn, von, bis, stapelbuchungen, land.Nr, 66, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_66);

            // 61 - Im Inland steuerpflichtige Lieferungen, sonstige Leistungen.. (mit 7% USt)
            cUVAKennziffer kz_61 = new cUVAKennziffer();
            // KZ 61 and KZ 67 are listed with no values assigned.
            kz_61.Kennziffer = 61;
            l.Add(kz_61);

            // 62 - Vorsteuer (KZ 60) (SteuerNr. die an die Finanzbehörde gestellt werden muss)
            cUVAKennziffer kz_62 = new cUVAKennziffer();
            kz_62.Kennziffer = 62;
            // Transfer helper with the eUSt filter for Kennzahl 62; 63, 64 and 59 below use it
            // without, and all four store the result in Steuer.
            kz_62.Steuer = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Vorsteuer(conn, von, bis, stapelbuchungen, land.Nr, 62, true, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_62);

            // 67 - Im Inland steuerpflichtige Lieferungen, sonstige Leistungen.. (mit 19% USt)
            cUVAKennziffer kz_67 = new cUVAKennziffer();
            kz_67.Kennziffer = 67;
            l.Add(kz_67);

            // 63 - Weitere Vorsteuerbeträge aus Rechnungen von anderen Unternehmen
            cUVAKennziffer kz_63 = new cUVAKennziffer();
            kz_63.Kennziffer = 63;
            // For Kennzahl 63 the helper returns Haben minus Soll, the opposite sign of every
            // other Kennzahl.
            kz_63.Steuer = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Vorsteuer(conn, von, bis, stapelbuchungen, land.Nr, 63, false, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_63);

            // 64 - Vorsteuerbeträge aus dem innergemeinschaftlichen Erwerb von Gegenständen
            //      und aus Erwerben im Sinne des § 13b Absatz 1 Satz 1 Nr. 1 bis 5
            cUVAKennziffer kz_64 = new cUVAKennziffer();
            kz_64.Kennziffer = 64;
            kz_64.Steuer = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Vorsteuer(conn, von, bis, stapelbuchungen, land.Nr, 64, false, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_64);

            // 59 - Einfuhrumsatzsteuer, die in einem Zollverfahren nach dem 5. Abschnitt erhoben wird, soweit sie nach § 15 Abs. 1 Satz 1 Nr. 2 UStG abziehbar ist
            cUVAKennziffer kz_59 = new cUVAKennziffer();
            kz_59.Kennziffer = 59;
            kz_59.Steuer = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Vorsteuer(conn, von, bis, stapelbuchungen, land.Nr, 59, false, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_59);

            // 69 - Vorsteuerbänge aus sonstigen Leistungn nach § 13b Absatz 1 Satz 1 Nr.. des Umsatzsteuergesetzes UStG (Löschung der SH als Schuldner in Rechnung gestellten USt.)
            cUVAKennziffer kz_69 = new cUVAKennziffer();
            kz_69.Kennziffer = 69;
            kz_69.Steuer = ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Umsatzsteuer(conn, von, bis, stapelbuchungen, land.Nr, 69, abschlussbuchungenNICHTberuecksichtigen).Nettobetrag;
            l.Add(kz_69);

            // 83 - Verbleibender Betrag zugunsten des Unternehmers
            cUVAKennziffer kz_83 = new cUVAKennziffer();
            kz_83.Kennziffer = 83;
            // Net of the sales helper for Kennzahl 83 with no rate filter, stored as Steuer.
            kz_83.Steuer = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung(conn, von, bis, stapelbuchungen, land.Nr, 83, null, abschlussbuchungenNICHTberuecksichtigen, istversteuerung, true).Nettobetrag;
            l.Add(kz_83);

            // 39 - Anmeldung der Sondervorauszahlung für Dauerfristverlängerung.
            cUVAKennziffer kz_39 = new cUVAKennziffer();
            kz_39.Kennziffer = 39;
            // Taken from the caller, not from the database.
            kz_39.Steuer = kz039Value;
            l.Add(kz_39);

            return l;
        }

        #region Helper

        /// <summary>
        /// Sums sales on accounts of the given country whose rate is not 19, 7 or 0 and whose tax
        /// type is neither 3 nor 1 (bound as UStTypBauleistungen and UStTypEGSteuersatz). For each
        /// connection and table, Haben-side rows add Habenbetrag and Soll-side rows subtract
        /// Sollbetrag, while Umsatzsteuer is added from both. Haben 1000/160 and Soll 200/32 give
        /// net 800, tax 192, gross 992.
        /// </summary>
        private cKennzifferBerechnen ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung_DE_Andere(cConnection[] conn, DateTime von, DateTime bis, bool stapelbuchungen, int land, int? kennziffer, bool abschlussbuchungenNICHTberuecksichtigen)
        {
            cKennzifferBerechnen Res = new cKennzifferBerechnen();

            // Outer loop over connections, inner loop over tables; every connection/table pair
            // adds into the same Res.
            for (int i = 0; i <= conn.GetUpperBound(0); i++)
            {
                int loop = 0;
                // Loop count picks the tables: 1 runs only Buchungen (j = 0), 2 adds
                // Stapel_Buchungen as j = 1.
                if (stapelbuchungen) { loop = 2; } else { loop = 1; }
                for (int j = 0; j < loop; j++)
                {
                    string tabelle = j == 0 ? "Buchungen" : "Stapel_Buchungen";

                    StringBuilder sql = new StringBuilder();
                    sql.Append("SELECT SUM(Habenbetrag) AS myHabenbetrag, SUM(Umsatzsteuer) AS myUmsatzsteuer FROM ");
                    sql.Append(tabelle);
                    sql.Append(" INNER JOIN Konten ON ");
                    sql.Append(tabelle);
                    sql.Append(".Habenkonto=Konten.Nr WHERE ");
                    // Haben-side rows: either not marked Habenbuchung, or a Habenbuchung without a
                    // Sollkonto; the account joined is the Habenkonto, so country and Kennzahl
                    // come from it.
                    sql.Append("(Habenbuchung=@HabenbuchungFalse OR ");
                    sql.Append("(Habenbuchung=@HabenbuchungTrue AND Sollkonto IS NULL)) AND ");
                    sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
                    // The EBBuchung filter is added only for Buchungen (j == 0); Stapel_Buchungen
                    // rows are not filtered on it. SBBuchung rows are excluded only when the
                    // caller asks to ignore them.
                    if (j == 0)
                        sql.Append("EBBuchung=@EBBuchung AND ");
                    if (abschlussbuchungenNICHTberuecksichtigen)
                        sql.Append("SBBuchung=@SBBuchung AND ");
                    sql.Append("Umsatzsteuersatz NOT IN (19,7,0) AND ");                // Abweichungen bei den Umsatzsteuersätzen
                    // Postings whose two sides share the same account type are skipped.
                    sql.Append("Habenkonto_Typ<>Sollkonto_Typ AND ");
                    sql.Append("HabenUSt_Typ<>@UStTypBauleistungen AND ");
                    sql.Append("HabenUSt_Typ<>@UStTypEGSteuersatz AND ");
                    sql.Append("Konten.Umsatzsteuerland=@Land");
                    // A null kennziffer drops the Kennzahl filter, so every account of the country
                    // counts.
                    if (kennziffer != null)
                        sql.Append(" AND Konten.Umsatzsteuerkennzahl=@Kennziffer");
                    // SQL Server appends a clause such as Buchungen.Mandant = 3; Access queries
                    // run without a Mandant filter.
                    if (_provider == cConnection.enProvider.SQLServer)
                        sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                    using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                    {
                        cmd.Parameters.Add(new cParameter("@HabenbuchungFalse", false));
                        cmd.Parameters.Add(new cParameter("@HabenbuchungTrue", true));
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                        if (j == 0)
                            cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                        // Rows of tax type 3 or 1 are left out; those types are what the _IG
                        // helpers select.
                        cmd.Parameters.Add(new cParameter("@UStTypBauleistungen", 3));
                        cmd.Parameters.Add(new cParameter("@UStTypEGSteuersatz", 1));
                        cmd.Parameters.Add(new cParameter("@Land", land));
                        if (kennziffer != null)
                            cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));

                        DbDataReader rd = cmd.ExecuteReader();
                        // An aggregate without GROUP BY always returns one row, so HasRows is true
                        // even when nothing matched; the sums are then NULL and go through
                        // cHelper.VarToDbl.
                        if (rd.HasRows)
                        {
                            rd.Read();
                            Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + cHelper.VarToDbl(rd["myHabenbetrag"]), 2);
                            Res.Steuer = cHelper.Round(Res.Steuer + cHelper.VarToDbl(rd["myUmsatzsteuer"]), 2);
                            // Gross is recomputed from the running net and tax after every read
                            // instead of being summed on its own.
                            Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                        }
                        rd.Close();
                    }
                    // Soll-side mirror: Habenbuchung rows, or non-Habenbuchung rows without a
                    // Habenkonto, joined on the Sollkonto.
                    sql = new StringBuilder();
                    sql.Append("SELECT SUM(Sollbetrag) AS mySollbetrag, SUM(Umsatzsteuer) AS myUmsatzsteuer FROM ");
                    sql.Append(tabelle);
                    sql.Append(" INNER JOIN Konten ON ");
                    sql.Append(tabelle);
                    sql.Append(".Sollkonto=Konten.Nr WHERE ");
                    sql.Append("(Habenbuchung=@HabenbuchungTrue OR ");
                    sql.Append("(Habenbuchung=@HabenbuchungFalse AND Habenkonto IS NULL)) AND ");
                    sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
                    if (j == 0)
                        sql.Append("EBBuchung=@EBBuchung AND ");
                    if (abschlussbuchungenNICHTberuecksichtigen)
                        sql.Append("SBBuchung=@SBBuchung AND ");
                    sql.Append("Umsatzsteuersatz NOT IN (19,7,0) AND ");                // Abweichungen bei den Umsatzsteuersätzen
                    sql.Append("Habenkonto_Typ<>Sollkonto_Typ AND ");
                    sql.Append("SollUSt_Typ<>@UStTypBauleistungen AND ");
                    sql.Append("SollUSt_Typ<>@UStTypEGSteuersatz AND ");
                    sql.Append("Konten.Umsatzsteuerland=@Land");
                    if (kennziffer != null)
                        sql.Append(" AND Konten.Umsatzsteuerkennzahl=@Kennziffer");
                    if (_provider == cConnection.enProvider.SQLServer)
                        sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                    using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                    {
                        cmd.Parameters.Add(new cParameter("@HabenbuchungTrue", true));
                        cmd.Parameters.Add(new cParameter("@HabenbuchungFalse", false));
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                        if (j == 0)
                            cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                        cmd.Parameters.Add(new cParameter("@UStTypBauleistungen", 3));
                        cmd.Parameters.Add(new cParameter("@UStTypEGSteuersatz", 1));
                        cmd.Parameters.Add(new cParameter("@Land", land));
                        if (kennziffer != null)
                            cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));
                        DbDataReader rd = cmd.ExecuteReader();
                        if (rd.HasRows)
                        {
                            rd.Read();
                            // The Soll side lowers the net; the tax is added just like the Haben
                            // side's.
                            Res.Nettobetrag = cHelper.Round(Res.Nettobetrag - cHelper.VarToDbl(rd["mySollbetrag"]), 2);
                            Res.Steuer = cHelper.Round(Res.Steuer + cHelper.VarToDbl(rd["myUmsatzsteuer"]), 2);
                            Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                        }
                        rd.Close();
                    }
                }
            }
            // Bruttobetrag reflects the last recomputation, net plus tax.
            return Res;
        }

        /// <summary>
        /// Returns only a net figure: per connection and table, the Habenbetrag of postings whose
        /// Habenkonto carries the Kennzahl minus the Sollbetrag of postings whose Sollkonto carries
        /// it. No tax type, rate or Habenbuchung filter applies. Haben 1000 and Soll 250 give 750;
        /// Steuer and Bruttobetrag are never assigned here.
        /// </summary>
        private cKennzifferBerechnen ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Umsatzsteuer(cConnection[] conn, DateTime von, DateTime bis, bool stapelbuchungen, int land, int kennziffer, bool abschlussbuchungenNICHTberuecksichtigen)
        {
            cKennzifferBerechnen Res = new cKennzifferBerechnen();

            for (int i = 0; i <= conn.GetUpperBound(0); i++)
            {
                int loop = 0;
                if (stapelbuchungen) { loop = 2; } else { loop = 1; }
                for (int j = 0; j < loop; j++)
                {
                    string tabelle = j == 0 ? "Buchungen" : "Stapel_Buchungen";

                    StringBuilder sql = new StringBuilder();
                    sql.Append("SELECT SUM(Habenbetrag) FROM ");
                    sql.Append(tabelle);
                    sql.Append(" INNER JOIN Konten ON ");
                    sql.Append(tabelle);
                    sql.Append(".Habenkonto=Konten.Nr WHERE ");
                    sql.Append("(Belegdatum>=@Startdatum AND Belegdatum <= @Enddatum) AND ");
                    if (j == 0)
                        sql.Append("EBBuchung=@EBBuchung AND ");
                    if (abschlussbuchungenNICHTberuecksichtigen)
                        sql.Append("SBBuchung=@SBBuchung AND ");
                    // The country filter uses the Nr of the record loaded by the calling method.
                    sql.Append(" Konten.Umsatzsteuerland=@Umsatzsteuerland AND ");
                    sql.Append("Konten.Umsatzsteuerkennzahl=@Kennziffer");
                    if (_provider == cConnection.enProvider.SQLServer)
                        sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                    using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                    {
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                        if (j == 0)
                            cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                        cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                        cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));
                        // ExecuteScalar returns the single SUM, which is rounded into the running
                        // net.
                        Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + cHelper.VarToDbl(cmd.ExecuteScalar()), 2);
                    }

                    // Second query with the same filters on the Soll side; a posting whose two
                    // accounts both carry the Kennzahl is counted once per side.
                    sql = new StringBuilder();
                    sql.Append("SELECT SUM(Sollbetrag) FROM ");
                    sql.Append(tabelle);
                    sql.Append(" INNER JOIN Konten ON ");
                    sql.Append(tabelle);
                    sql.Append(".Sollkonto = Konten.Nr WHERE ");
                    sql.Append("(Belegdatum >= @Startdatum AND Belegdatum <= @Enddatum) AND ");
                    if (j == 0)
                        sql.Append("EBBuchung=@EBBuchung AND ");
                    if (abschlussbuchungenNICHTberuecksichtigen)
                        sql.Append("SBBuchung = @SBBuchung AND ");
                    sql.Append(" Konten.Umsatzsteuerland = @Umsatzsteuerland AND ");
                    sql.Append("Konten.Umsatzsteuerkennzahl = @Kennziffer");
                    if (_provider == cConnection.enProvider.SQLServer)
                        sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                    using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                    {
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                        if (j == 0)
                            cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                        cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                        cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));
                        // Soll amounts are subtracted, giving Haben minus Soll overall.
                        Res.Nettobetrag = cHelper.Round(Res.Nettobetrag - cHelper.VarToDbl(cmd.ExecuteScalar()), 2);
                    }
                }
            }
            return Res;
        }

        /// <summary>
        /// Sales sum restricted to tax type 1 on the side whose account carries the Kennzahl. Per
        /// table, Sollkonto-joined type-1 rows subtract Habenbetrag and Umsatzsteuer,
        /// Habenkonto-joined type-1 rows add Sollbetrag and Umsatzsteuer, and two further queries
        /// limited to rows with a null Habenkonto repeat the subtract and add steps. A null
        /// steuersatz drops the rate filter; the AT and DE callers pass 0, so only rate-0 postings
        /// count there.
        /// </summary>
        private cKennzifferBerechnen ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung_IG(cConnection[] conn, DateTime von, DateTime bis, bool stapelbuchungen, int land, int kennziffer, double? steuersatz, bool abschlussbuchungenNICHTberuecksichtigen)
        {
            cKennzifferBerechnen Res = new cKennzifferBerechnen();

            for (int i = 0; i <= conn.GetUpperBound(0); i++)
            {
                int loop = 0;
                if (stapelbuchungen) { loop = 2; } else { loop = 1; }
                for (int j = 0; j < loop; j++)
                {
                    string tabelle = j == 0 ? "Buchungen" : "Stapel_Buchungen";

                    StringBuilder sql = new StringBuilder();
                    sql.Append("SELECT SUM(Habenbetrag) AS myHabenbetrag, SUM(Umsatzsteuer) AS myUmsatzsteuer FROM ");
                    sql.Append(tabelle);
                    sql.Append(" INNER JOIN Konten ON ");
                    sql.Append(tabelle);
                    sql.Append(".Sollkonto=Konten.Nr WHERE ");
                    sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
                    if (j == 0)
                        sql.Append("EBBuchung=@EBBuchung AND ");
                    if (abschlussbuchungenNICHTberuecksichtigen)
                        sql.Append("SBBuchung=@SBBuchung AND ");
                    if (steuersatz != null)
                        sql.Append("Umsatzsteuersatz=@Umsatzsteuersatz AND ");
                    // Joined on the Sollkonto while summing Habenbetrag; country and Kennzahl come
                    // from the Soll account.
                    sql.Append("Habenkonto_Typ<>Sollkonto_Typ AND SollUSt_Typ=@SollUStTyp AND Konten.Umsatzsteuerland=@Umsatzsteuerland AND Konten.Umsatzsteuerkennzahl=@Kennziffer");
                    if (_provider == cConnection.enProvider.SQLServer)
                        sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                    using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                    {
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                        if (j == 0)
                            cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                        if (steuersatz != null)
                            cmd.Parameters.Add(new cParameter("@Umsatzsteuersatz", steuersatz));
                        // Tax type fixed at 1 through the SollUStTyp parameter.
                        cmd.Parameters.Add(new cParameter("@SollUStTyp", 1));
                        cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                        cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));
                        DbDataReader rd = cmd.ExecuteReader();
                        if (rd.HasRows)
                        {
                            rd.Read();
                            // These rows reduce both net and tax.
                            Res.Nettobetrag = cHelper.Round(Res.Nettobetrag - cHelper.VarToDbl(rd["myHabenbetrag"]), 2);
                            Res.Steuer = cHelper.Round(Res.Steuer - cHelper.VarToDbl(rd["myUmsatzsteuer"]), 2);
                            Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                        }
                        rd.Close();
                    }

                    sql = new StringBuilder();
                    sql.Append("SELECT SUM(Sollbetrag) AS mySollbetrag, SUM(Umsatzsteuer) AS myUmsatzsteuer FROM ");
                    sql.Append(tabelle);
                    sql.Append(" INNER JOIN Konten ON ");
                    sql.Append(tabelle);
                    // Joined on the Habenkonto while summing Sollbetrag; tax type 1 is checked on
                    // the Haben side.
                    sql.Append(".Habenkonto=Konten.Nr WHERE ");
                    sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
                    if (j == 0)
                        sql.Append("EBBuchung=@EBBuchung AND ");
                    if (abschlussbuchungenNICHTberuecksichtigen)
                        sql.Append("SBBuchung=@SBBuchung AND ");
                    if (steuersatz != null)
                        sql.Append("Umsatzsteuersatz=@Umsatzsteuersatz AND ");
                    sql.Append("Sollkonto_Typ<>Habenkonto_Typ AND HabenUSt_Typ=@HabenUStTyp AND Konten.Umsatzsteuerland=@Umsatzsteuerland AND Konten.Umsatzsteuerkennzahl=@Kennziffer");
                    if (_provider == cConnection.enProvider.SQLServer)
                        sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                    using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                    {
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                        if (j == 0)
                            cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                        if (steuersatz != null)
                            cmd.Parameters.Add(new cParameter("@Umsatzsteuersatz", steuersatz));
                        cmd.Parameters.Add(new cParameter("@HabenUStTyp", 1));
                        cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                        cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));
                        DbDataReader rd = cmd.ExecuteReader();
                        if (rd.HasRows)
                        {
                            rd.Read();
                            // These rows increase net and tax: a first query of 300/60 and this
                            // one of 1000/200 give net 700 and tax 140.
                            Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + cHelper.VarToDbl(rd["mySollbetrag"]), 2);
                            Res.Steuer = cHelper.Round(Res.Steuer + cHelper.VarToDbl(rd["myUmsatzsteuer"]), 2);
                            Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                        }
                        rd.Close();
                    }

                    sql = new StringBuilder();
                    sql.Append("SELECT SUM(Sollbetrag) AS mySollbetrag, SUM(Umsatzsteuer) AS myUmsatzsteuer FROM ");
                    sql.Append(tabelle);
                    sql.Append(" INNER JOIN Konten ON ");
                    sql.Append(tabelle);
                    sql.Append(".Sollkonto=Konten.Nr WHERE ");
                    sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
                    if (j == 0)
                        sql.Append("EBBuchung=@EBBuchung AND ");
                    if (abschlussbuchungenNICHTberuecksichtigen)
                        sql.Append("SBBuchung=@SBBuchung AND ");
                    if (steuersatz != null)
                        sql.Append(" Umsatzsteuersatz=@Umsatzsteuersatz AND ");
                    // Limited to Soll-side rows with Habenbuchung false and no Habenkonto.
                    sql.Append("(Habenbuchung=@Habenbuchung AND Habenkonto IS NULL) AND SollUSt_Typ=@SollUStTyp AND Konten.Umsatzsteuerland=@Umsatzsteuerland AND Konten.Umsatzsteuerkennzahl=@Kennziffer");
                    if (_provider == cConnection.enProvider.SQLServer)
                        sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                    using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                    {
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                        if (j == 0)
                            cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                        if (steuersatz != null)
                            cmd.Parameters.Add(new cParameter("@Umsatzsteuersatz", steuersatz));
                        cmd.Parameters.Add(new cParameter("@Habenbuchung", false));
                        cmd.Parameters.Add(new cParameter("@SollUStTyp", 1));
                        cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                        cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));
                        DbDataReader rd = cmd.ExecuteReader();
                        if (rd.HasRows)
                        {
                            rd.Read();
                            // Subtracts like the first query.
                            Res.Nettobetrag = cHelper.Round(Res.Nettobetrag - cHelper.VarToDbl(rd["mySollbetrag"]), 2);
                            Res.Steuer = cHelper.Round(Res.Steuer - cHelper.VarToDbl(rd["myUmsatzsteuer"]), 2);
                            Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                        }
                        rd.Close();
                    }

                    sql = new StringBuilder();
                    sql.Append("SELECT SUM(Habenbetrag) AS myHabenbetrag, SUM(Umsatzsteuer) AS myUmsatzsteuer FROM ");
                    sql.Append(tabelle);
                    sql.Append(" INNER JOIN Konten ON ");
                    sql.Append(tabelle);
                    sql.Append(".Habenkonto=Konten.Nr WHERE ");
                    sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
                    if (j == 0)
                        sql.Append("EBBuchung=@EBBuchung AND ");
                    if (abschlussbuchungenNICHTberuecksichtigen)
                        sql.Append("SBBuchung=@SBBuchung AND ");
                    if (steuersatz != null)
                        sql.Append(" Umsatzsteuersatz=@Umsatzsteuersatz AND ");
                    sql.Append("(Habenbuchung=@Habenbuchung AND Habenkonto IS NULL) AND HabenUSt_Typ=@HabenUStTyp AND Konten.Umsatzsteuerland=@Umsatzsteuerland AND Konten.Umsatzsteuerkennzahl=@Kennziffer");
                    if (_provider == cConnection.enProvider.SQLServer)
                        sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                    using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                    {
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                        if (j == 0)
                            cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                        if (steuersatz != null)
                            cmd.Parameters.Add(new cParameter("@Umsatzsteuersatz", steuersatz));
                        cmd.Parameters.Add(new cParameter("@Habenbuchung", true));
                        cmd.Parameters.Add(new cParameter("@HabenUStTyp", 1));
                        cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                        cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));
                        DbDataReader rd = cmd.ExecuteReader();
                        if (rd.HasRows)
                        {
                            rd.Read();
                            // Adds like the second query.
                            Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + cHelper.VarToDbl(rd["myHabenbetrag"]), 2);
                            Res.Steuer = cHelper.Round(Res.Steuer + cHelper.VarToDbl(rd["myUmsatzsteuer"]), 2);
                            Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                        }
                        rd.Close();
                    }
                }
            }
            return Res;
        }

        /// <summary>
        /// Sales for one Kennzahl and an optional rate. With istversteuerung true, each
        /// connection/table pair is delegated to the Istversteuerung helper and summed; otherwise
        /// two queries per pair, with Haben-side rows adding and Soll-side rows subtracting. Tax
        /// types 3 and 1 are excluded.
        /// </summary>
        private cKennzifferBerechnen ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung(cConnection[] conn, DateTime von, DateTime bis, bool stapelbuchungen, int land, int kennziffer, double? steuersatz, bool abschlussbuchungenNICHTberuecksichtigen, bool istversteuerung, bool nettomethode = true)
        {
            cKennzifferBerechnen Res = new cKennzifferBerechnen();

            for (int i = 0; i <= conn.GetUpperBound(0); i++)
            {
                int loop = 0;
                if (stapelbuchungen) { loop = 2; } else { loop = 1; }
                for (int j = 0; j < loop; j++)
                {
                    string tabelle = j == 0 ? "Buchungen" : "Stapel_Buchungen";

                    if (istversteuerung == true)
                    {
                        cKennzifferBerechnen temp;
                        // The table name is passed on so the helper can choose its Stapelbuchung
                        // flag and EBBuchung filter; conn[i] is one connection, not the array.
                        temp = ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung_Istversteuerung(conn[i], von, bis, stapelbuchungen, land, kennziffer, steuersatz, abschlussbuchungenNICHTberuecksichtigen, tabelle);

                        // Each pair's Ist result is added and gross rebuilt from the running
                        // totals.
                        Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + temp.Nettobetrag, 2);
                        Res.Steuer = cHelper.Round(Res.Steuer + temp.Steuer, 2);
                        Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);

                    }
                    else
                    {
                        StringBuilder sql = new StringBuilder();
                        sql.Append("SELECT SUM(Habenbetrag) AS myHabenbetrag, SUM(Umsatzsteuer) AS myUmsatzsteuer FROM ");
                        sql.Append(tabelle);
                        sql.Append(" INNER JOIN Konten ON ");
                        sql.Append(tabelle);
                        sql.Append(".Habenkonto=Konten.Nr WHERE ");
                        // Haben side: rows not marked Habenbuchung, or Habenbuchung rows without a
                        // Sollkonto.
                        sql.Append("((Habenbuchung=@Habenbuchung) OR (Habenbuchung=@HabenbuchungTrue AND Sollkonto IS NULL)) AND ");
                        sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
                        // Without a rate the filter is left out, so all rates of the Kennzahl
                        // count.
                        if (steuersatz != null)
                            sql.Append("Umsatzsteuersatz=@Umsatzsteuersatz AND ");
                        sql.Append("(Habenkonto_Typ<>Sollkonto_Typ) AND HabenUSt_Typ<>@UstTypBauleistungen AND HabenUSt_Typ<>@UstTypEGSteuersatz AND ");
                        sql.Append("Konten.Umsatzsteuerland=@Umsatzsteuerland AND Konten.Umsatzsteuerkennzahl=@Kennziffer");
                        // Here the EBBuchung and SBBuchung conditions follow the Kennzahl
                        // condition; the rows selected are the same as with the other order.
                        if (j == 0)
                            sql.Append(" AND EBBuchung=@EBBuchung");
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            sql.Append(" AND SBBuchung=@SBBuchung");
                        if (_provider == cConnection.enProvider.SQLServer)
                            sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                        using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                        {
                            cmd.Parameters.Add(new cParameter("@Habenbuchung", false));
                            cmd.Parameters.Add(new cParameter("@HabenbuchungTrue", true));
                            cmd.Parameters.Add(new cParameter("@Startdatum", von));
                            cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                            if (steuersatz != null)
                                cmd.Parameters.Add(new cParameter("@Umsatzsteuersatz", steuersatz));
                            cmd.Parameters.Add(new cParameter("@UstTypBauleistungen", 3));
                            cmd.Parameters.Add(new cParameter("@UstTypEGSteuersatz", 1));
                            cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                            cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));
                            if (j == 0)
                                cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                            if (abschlussbuchungenNICHTberuecksichtigen)
                                cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                            DbDataReader rd = cmd.ExecuteReader();
                            if (rd.HasRows)
                            {
                                rd.Read();
                                // Net method adds Habenbetrag to the net and rebuilds gross as net
                                // plus tax. Gross method adds Habenbetrag to gross and derives
                                // net, so 120 with tax 20 gives net 100.
                                if (nettomethode == true)
                                {
                                    Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + cHelper.VarToDbl(rd["myHabenbetrag"]), 2);
                                    Res.Steuer = cHelper.Round(Res.Steuer + cHelper.VarToDbl(rd["myUmsatzsteuer"]), 2);
                                    Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                                }
                                else
                                {
                                    Res.Bruttobetrag = cHelper.Round(Res.Bruttobetrag + cHelper.VarToDbl(rd["myHabenbetrag"]), 2);
                                    Res.Steuer = cHelper.Round(Res.Steuer + cHelper.VarToDbl(rd["myUmsatzsteuer"]), 2);
                                    Res.Nettobetrag = cHelper.Round(Res.Bruttobetrag - Res.Steuer, 2);
                                }
                            }
                            rd.Close();
                        }
                        sql = new StringBuilder();
                        sql.Append("SELECT SUM(Sollbetrag) AS mySollbetrag, SUM(Umsatzsteuer) AS myUmsatzsteuer FROM ");
                        sql.Append(tabelle);
                        sql.Append(" INNER JOIN Konten ON ");
                        sql.Append(tabelle);
                        sql.Append(".Sollkonto=Konten.Nr WHERE ");
                        // Soll side: Habenbuchung rows, or non-Habenbuchung rows without a
                        // Habenkonto.
                        sql.Append("((Habenbuchung=@HabenbuchungTrue) OR (Habenbuchung=@HabenbuchungFalse AND Habenkonto IS NULL)) AND ");
                        sql.Append("Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum AND ");
                        if (steuersatz != null)
                            sql.Append("Umsatzsteuersatz=@Umsatzsteuersatz AND ");
                        sql.Append("Habenkonto_Typ<>Sollkonto_Typ  AND SollUSt_Typ<>@UstTypBauleistungen AND SollUSt_Typ<>@UstTypEGSteuersatz AND ");
                        sql.Append("Konten.Umsatzsteuerland=@Umsatzsteuerland AND Konten.Umsatzsteuerkennzahl=@Kennziffer");
                        if (j == 0)
                            sql.Append(" AND EBBuchung=@EBBuchung");
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            sql.Append(" AND SBBuchung=@SBBuchung");
                        if (_provider == cConnection.enProvider.SQLServer)
                            sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                        using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                        {
                            cmd.Parameters.Add(new cParameter("@HabenbuchungTrue", true));
                            cmd.Parameters.Add(new cParameter("@HabenbuchungFalse", false));
                            cmd.Parameters.Add(new cParameter("@Startdatum", von));
                            cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                            if (steuersatz != null)
                                cmd.Parameters.Add(new cParameter("@Umsatzsteuersatz", steuersatz));
                            cmd.Parameters.Add(new cParameter("@UstTypBauleistungen", 3));
                            cmd.Parameters.Add(new cParameter("@UstTypEGSteuersatz", 1));
                            cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                            cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));
                            if (j == 0)
                                cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                            if (abschlussbuchungenNICHTberuecksichtigen)
                                cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                            DbDataReader rd = cmd.ExecuteReader();
                            if (rd.HasRows)
                            {
                                rd.Read();
                                // On the Soll side the net method subtracts Sollbetrag from net
                                // and the gross method from gross, deriving net again as gross
                                // minus tax; tax is added in both.
                                if (nettomethode == true)
                                {
                                    Res.Nettobetrag = cHelper.Round(Res.Nettobetrag - cHelper.VarToDbl(rd["mySollbetrag"]), 2);
                                    Res.Steuer = cHelper.Round(Res.Steuer + cHelper.VarToDbl(rd["myUmsatzsteuer"]), 2);
                                    Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                                }
                                else
                                {
                                    Res.Bruttobetrag = cHelper.Round(Res.Bruttobetrag - cHelper.VarToDbl(rd["mySollbetrag"]), 2);
                                    Res.Steuer = cHelper.Round(Res.Steuer + cHelper.VarToDbl(rd["myUmsatzsteuer"]), 2);
                                    Res.Nettobetrag = cHelper.Round(Res.Bruttobetrag - Res.Steuer, 2);
                                }
                            }
                            rd.Close();
                        }
                    }
                }
            }
            return Res;
        }

        /// <summary>
        /// Istversteuerung sales for one connection and table: rows of Debitoren_OP_Historie marked
        /// as Zahlung and dated by Aenderung_Datum, plus direct postings on an income account
        /// (Sachkontoart 3, bound as SakoErtragskonto). Four posting queries follow: Haben income
        /// against bank or cash, Haben income against anything but bank, cash or debitor, and the
        /// two Soll mirrors, which subtract the net.
        /// </summary>
        private cKennzifferBerechnen ermittle_Umsatzsteuer_fuer_Umsatzsteuervoranmeldung_Istversteuerung(cConnection conn, DateTime von, DateTime bis, bool stapelbuchungen, int land, int kennziffer, double? steuersatz, bool abschlussbuchungenNICHTberuecksichtigen, string tabelle)
        {
            cKennzifferBerechnen Res = new cKennzifferBerechnen();

            StringBuilder sql = new StringBuilder();
            // Both sums are multiplied by −1 in SQL, so stored values of −100 net and −20 tax come
            // back as 100 and 20.
            sql.Append("SELECT SUM(Debitoren_OP_Historie.Nettobetrag) * -1 AS mySumNettobetrag, SUM(Debitoren_OP_Historie.Steuerbetrag) * -1 AS mySumSteuerbetrag FROM Konten ");
            sql.Append("INNER JOIN Debitoren_OP_Historie ON Konten.Nr = Debitoren_OP_Historie.KontoNr WHERE ");
            // Only rows marked Zahlung count, and Stapelbuchung must match the table: false for
            // Buchungen, true for Stapel_Buchungen.
            sql.Append("Aenderung_Datum>=@Startdatum AND Aenderung_Datum<=@Enddatum AND Konten.Umsatzsteuerland=@Umsatzsteuerland AND Zahlung=@ZahlungTrue AND Stapelbuchung=@Stapelbuchung");
            if (steuersatz != null)
                sql.Append(" AND Umsatzsteuersatz=@Steuersatz");
            sql.Append(" AND Konten.Umsatzsteuerkennzahl=@Kennziffer");
            // The Mandant filter is attached to Konten here, since the history table is not named
            // in the clause.
            if (_provider == cConnection.enProvider.SQLServer)
                sql.Append(" AND " + mandantenEinschraenkungSQLServer("Konten"));

            using (cCommand cmd = new cCommand(sql.ToString(), conn))
            {
                cmd.Parameters.Add(new cParameter("@Startdatum", von));
                cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                cmd.Parameters.Add(new cParameter("@ZahlungTrue", true));
                // Equals on the table name: Buchungen maps to false, any other name to true.
                cmd.Parameters.Add(new cParameter("@Stapelbuchung", (tabelle.Equals("Buchungen") ? false : true)));
                if (steuersatz != null)
                    cmd.Parameters.Add(new cParameter("@Steuersatz", steuersatz));
                cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));
                DbDataReader rd = cmd.ExecuteReader();
                if (rd.HasRows)
                {
                    rd.Read();
                    // Adds the already negated history sums.
                    Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + cHelper.VarToDbl(rd["mySumNettobetrag"]), 2);
                    Res.Steuer = cHelper.Round(Res.Steuer + cHelper.VarToDbl(rd["mySumSteuerbetrag"]), 2);
                    Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                }
                rd.Close();
            }

            sql = new StringBuilder();
            sql.Append("SELECT SUM(Habenbetrag) AS myHabenbetrag, SUM(Umsatzsteuer) AS myUmsatzsteuer FROM ");
            sql.Append(tabelle);
            sql.Append(" INNER JOIN Konten ON ");
            sql.Append(tabelle);
            sql.Append(".Habenkonto=Konten.Nr WHERE ");
            sql.Append("(Habenbuchung=@HabenbuchungFalse OR (Habenbuchung=@HabenbuchungTrue AND Sollkonto IS NULL)) AND ");
            sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
            if (steuersatz != null)
                sql.Append("Umsatzsteuersatz=@Steuersatz AND ");
            sql.Append("HabenUSt_Typ<>@UStTypBauleistungen AND HabenUSt_Typ<>@UStTypEGSteuersatz AND ");
            // Soll side Sachkontoart 1 or 0 (bound as SakoBank and SakoKassa) with Haben side
            // income (3).
            sql.Append("(Sollkonto_Sachkontoart=@SakoBank OR Sollkonto_Sachkontoart=@SakoKassa) AND ");
            sql.Append("Habenkonto_Sachkontoart=@SakoErtragskonto AND Konten.Umsatzsteuerland=@Umsatzsteuerland AND Konten.Umsatzsteuerkennzahl=@Kennziffer");
            // The EBBuchung filter follows the table name here, not a loop index.
            if (tabelle.Equals("Buchungen"))
                sql.Append(" AND EBBuchung=@EBBuchung");
            if (_provider == cConnection.enProvider.SQLServer)
                sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));
            using (cCommand cmd = new cCommand(sql.ToString(), conn))
            {
                cmd.Parameters.Add(new cParameter("@HabenbuchungFalse", false));
                cmd.Parameters.Add(new cParameter("@HabenbuchungTrue", true));
                cmd.Parameters.Add(new cParameter("@Startdatum", von));
                cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                if (steuersatz != null)
                    cmd.Parameters.Add(new cParameter("@Steuersatz", steuersatz));
                cmd.Parameters.Add(new cParameter("@UStTypBauleistungen", 3));
                cmd.Parameters.Add(new cParameter("@UStTypEGSteuersatz", 1));
                cmd.Parameters.Add(new cParameter("@SakoBank", 1));
                cmd.Parameters.Add(new cParameter("@SakoKassa", 0));
                cmd.Parameters.Add(new cParameter("@SakoErtragskonto", 3));
                cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));
                if (tabelle.Equals("Buchungen"))
                    cmd.Parameters.Add(new cParameter("@EBBuchung", false));

                DbDataReader rd = cmd.ExecuteReader();
                if (rd.HasRows)
                {
                    rd.Read();
                    // Direct income postings against bank or cash add to net and tax.
                    Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + cHelper.VarToDbl(rd["myHabenbetrag"]), 2);
                    Res.Steuer = cHelper.Round(Res.Steuer + cHelper.VarToDbl(rd["myUmsatzsteuer"]), 2);
                    Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                }
                rd.Close();
            }

            sql = new StringBuilder();
            sql.Append("SELECT SUM(Habenbetrag) AS myHabenbetrag, SUM(Umsatzsteuer) AS myUmsatzsteuer FROM ");
            sql.Append(tabelle);
            sql.Append(" INNER JOIN Konten ON ");
            sql.Append(tabelle);
            sql.Append(".Habenkonto=Konten.Nr WHERE ");
            sql.Append("(Habenbuchung=@HabenbuchungFalse OR (Habenbuchung=@HabenbuchungTrue AND Sollkonto IS NULL)) AND ");
            sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
            if (steuersatz != null)
                sql.Append("Umsatzsteuersatz=@Umsatzsteuersatz AND ");
            sql.Append("HabenUSt_Typ<>@UStTypBauleistungen AND HabenUSt_Typ<>@UStTypEGSteuersatz AND ");
            // Soll side is none of bank, cash or debitor (11), so postings against a debitor
            // account are not taken here; only the Debitoren_OP_Historie query above covers those.
            sql.Append("(Sollkonto_Sachkontoart<>@SakoBank AND Sollkonto_Sachkontoart<>@SakoKasse AND Sollkonto_Sachkontoart<>@SakoDebitorenkonto) AND ");
            sql.Append("Habenkonto_Sachkontoart=@SakoErtragskonto AND Konten.Umsatzsteuerland=@Umsatzsteuerland AND Konten.Umsatzsteuerkennzahl=@Kennziffer");
            if (tabelle.Equals("Buchungen"))
                sql.Append(" AND EBBuchung=@EBBuchung");
            if (_provider == cConnection.enProvider.SQLServer)
                sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));
            using (cCommand cmd = new cCommand(sql.ToString(), conn))
            {
                cmd.Parameters.Add(new cParameter("@HabenbuchungFalse", false));
                cmd.Parameters.Add(new cParameter("@HabenbuchungTrue", true));
                cmd.Parameters.Add(new cParameter("@Startdatum", von));
                cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                if (steuersatz != null)
                    cmd.Parameters.Add(new cParameter("@Umsatzsteuersatz", steuersatz));
                cmd.Parameters.Add(new cParameter("@UStTypBauleistungen", 3));
                cmd.Parameters.Add(new cParameter("@UStTypEGSteuersatz", 1));
                cmd.Parameters.Add(new cParameter("@SakoBank", 1));
                cmd.Parameters.Add(new cParameter("@SakoKasse", 0));
                cmd.Parameters.Add(new cParameter("@SakoDebitorenkonto", 11));
                cmd.Parameters.Add(new cParameter("@SakoErtragskonto", 3));
                cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));
                if (tabelle.Equals("Buchungen"))
                    cmd.Parameters.Add(new cParameter("@EBBuchung", false));

                DbDataReader rd = cmd.ExecuteReader();
                if (rd.HasRows)
                {
                    rd.Read();
                    // Adds like the bank/cash query.
                    Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + cHelper.VarToDbl(rd["myHabenbetrag"]), 2);
                    Res.Steuer = cHelper.Round(Res.Steuer + cHelper.VarToDbl(rd["myUmsatzsteuer"]), 2);
                    Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                }
                rd.Close();
            }

            sql = new StringBuilder();
            sql.Append("SELECT SUM(Sollbetrag) AS mySollbetrag, SUM(Umsatzsteuer) AS myUmsatzsteuer FROM ");
            sql.Append(tabelle);
            sql.Append(" INNER JOIN Konten ON ");
            sql.Append(tabelle);
            sql.Append(".Sollkonto=Konten.Nr WHERE ");
            sql.Append("(Habenbuchung=@HabenbuchungTrue OR (Habenbuchung=@HabenbuchungFalse AND Habenkonto IS NULL)) AND ");
            sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
            if (steuersatz != null)
                sql.Append("Umsatzsteuersatz=@Steuersatz AND ");
            // Soll-side mirror of the bank/cash query: income on the Soll side against bank or
            // cash on the Haben side.
            sql.Append("SollUSt_Typ<>@UStTypBauleistungen AND SollUSt_Typ<>@UStTypEGSteuersatz AND Sollkonto_Sachkontoart=@SakoErtragskonto AND ");
            sql.Append("(Habenkonto_Sachkontoart=@SakoBank OR Habenkonto_Sachkontoart=@SakoKassa) AND Konten.Umsatzsteuerland=@Umsatzsteuerland AND Konten.Umsatzsteuerkennzahl=@Kennziffer");
            if (tabelle.Equals("Buchungen"))
                sql.Append(" AND EBBuchung=@EBBuchung");
            if (_provider == cConnection.enProvider.SQLServer)
                sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

            using (cCommand cmd = new cCommand(sql.ToString(), conn))
            {
                cmd.Parameters.Add(new cParameter("@HabenbuchungTrue", true));
                cmd.Parameters.Add(new cParameter("@HabenbuchungFalse", false));
                cmd.Parameters.Add(new cParameter("@Startdatum", von));
                cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                if (steuersatz != null)
                    cmd.Parameters.Add(new cParameter("@Steuersatz", steuersatz));
                cmd.Parameters.Add(new cParameter("@UStTypBauleistungen", 3));
                cmd.Parameters.Add(new cParameter("@UStTypEGSteuersatz", 1));
                cmd.Parameters.Add(new cParameter("@SakoErtragskonto", 3));
                cmd.Parameters.Add(new cParameter("@SakoBank", 1));
                cmd.Parameters.Add(new cParameter("@SakoKassa", 0));
                cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));
                if (tabelle.Equals("Buchungen"))
                    cmd.Parameters.Add(new cParameter("@EBBuchung", false));

                DbDataReader rd = cmd.ExecuteReader();
                if (rd.HasRows)
                {
                    rd.Read();
                    // Subtracts the Sollbetrag from net while the tax is added.
                    Res.Nettobetrag = cHelper.Round(Res.Nettobetrag - cHelper.VarToDbl(rd["mySollbetrag"]), 2);
                    Res.Steuer = cHelper.Round(Res.Steuer + cHelper.VarToDbl(rd["myUmsatzsteuer"]), 2);
                    Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                }
                rd.Close();
            }

            sql = new StringBuilder();
            sql.Append("SELECT SUM(Sollbetrag) AS mySollbetrag, SUM(Umsatzsteuer) AS myUmsatzsteuer ");
            sql.Append("FROM ");
            sql.Append(tabelle);
            sql.Append(" INNER JOIN Konten ON ");
            sql.Append(tabelle);
            sql.Append(".Sollkonto=Konten.Nr WHERE ");
            sql.Append("(Habenbuchung=@HabenbuchungTrue OR (Habenbuchung=@HabenbuchungFalse AND Habenkonto IS NULL)) AND ");
            sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
            if (steuersatz != null)
                sql.Append("Umsatzsteuersatz=@Steuersatz AND ");
            sql.Append("SollUSt_Typ<>@UStTypBauleistungen AND SollUSt_Typ<>@UStTypEGSteuersatz AND ");
            // Soll-side mirror of the non-bank query, leaving out bank, cash and debitor on the
            // Haben side.
            sql.Append("Sollkonto_Sachkontoart=@SakoErtragskonto AND (Habenkonto_Sachkontoart<>@SakoBank AND Habenkonto_Sachkontoart<>@SakoKassa AND Habenkonto_Sachkontoart<>@SakoDebitor) AND ");
            sql.Append("Konten.Umsatzsteuerland=@Umsatzsteuerland AND Konten.Umsatzsteuerkennzahl=@Kennziffer");
            // Column qualified as Buchungen.EBBuchung; reached only when tabelle is Buchungen.
            if (tabelle.Equals("Buchungen"))
                sql.Append(" AND Buchungen.EBBuchung=@EBBuchung");
            if (_provider == cConnection.enProvider.SQLServer)
                sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

            using (cCommand cmd = new cCommand(sql.ToString(), conn))
            {
                cmd.Parameters.Add(new cParameter("@HabenbuchungTrue", true));
                cmd.Parameters.Add(new cParameter("@HabenbuchungFalse", false));
                cmd.Parameters.Add(new cParameter("@Startdatum", von));
                cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                if (steuersatz != null)
                    cmd.Parameters.Add(new cParameter("@Steuersatz", steuersatz));
                cmd.Parameters.Add(new cParameter("@UStTypBauleistungen", 3));
                cmd.Parameters.Add(new cParameter("@UStTypEGSteuersatz", 1));
                cmd.Parameters.Add(new cParameter("@SakoErtragskonto", 3));
                cmd.Parameters.Add(new cParameter("@SakoBank", 1));
                cmd.Parameters.Add(new cParameter("@SakoKassa", 0));
                cmd.Parameters.Add(new cParameter("@SakoDebitor", 11));
                cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));
                if (tabelle.Equals("Buchungen"))
                    cmd.Parameters.Add(new cParameter("@EBBuchung", false));

                DbDataReader rd = cmd.ExecuteReader();
                if (rd.HasRows)
                {
                    rd.Read();
                    Res.Nettobetrag = cHelper.Round(Res.Nettobetrag - cHelper.VarToDbl(rd["mySollbetrag"]), 2);
                    Res.Steuer = cHelper.Round(Res.Steuer + cHelper.VarToDbl(rd["myUmsatzsteuer"]), 2);
                    Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                }
                rd.Close();
            }

            // Res holds the history amounts plus the four posting queries for this one table.
            return Res;
        }


        /// <summary>
        /// Balance of one Kennzahl over postings with both accounts present (INNER JOINs), so rows
        /// missing either account are not counted. The Haben query reads country and Kennzahl from
        /// the Haben account, the Soll query from the Soll account. eUSt narrows each side to
        /// Sachkontoart 10 against 0, 1, 2, 12 or 10; in every case the opposite account must not
        /// be flagged Zahllastkonto.
        /// </summary>
        private cKennzifferBerechnen ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_Vorsteuer(cConnection[] conn, DateTime von, DateTime bis, bool stapelbuchungen, int land, int? kennziffer, bool eUSt, bool abschlussbuchungenNICHTberuecksichtigen)
        {
            cKennzifferBerechnen Res = new cKennzifferBerechnen();

            for (int i = 0; i <= conn.GetUpperBound(0); i++)
            {
                int loop = 0;
                if (stapelbuchungen) { loop = 2; } else { loop = 1; }
                for (int j = 0; j < loop; j++)
                {
                    string tabelle = j == 0 ? "Buchungen" : "Stapel_Buchungen";

                    string addSql = string.Empty;
                    if (eUSt == true)
                    {
                        // With eUSt the Haben side must be Sachkontoart 10 and the Soll side 0, 1,
                        // 2, 12 or 10, the values bound below as EUStKonto, Kassakonto, Bankkonto,
                        // Bestandskonto, Kreditorenkonto and EUStKonto2.
                        addSql = " AND Habenkonto_Sachkontoart=@EUStKonto AND ((Sollkonto_Sachkontoart=@Kassakonto OR Sollkonto_Sachkontoart=@Bankkonto OR Sollkonto_Sachkontoart=@Bestandskonto OR Sollkonto_Sachkontoart=@Kreditorenkonto OR Sollkonto_Sachkontoart=@EUStKonto2) AND Konten_Soll.Zahllastkonto=@ZahllastkontoFalse)";
                    }
                    else
                    {
                        // Without eUSt only the Zahllast check on the Soll account remains.
                        addSql = " AND Konten_Soll.Zahllastkonto=@ZahllastkontoFalse";
                    }

                    StringBuilder sql = new StringBuilder();
                    // Konten is joined twice, as Konten_Soll and Konten_Haben, so the Zahllast
                    // flag of one side and the Kennzahl of the other can be tested in one row.
                    sql.Append("SELECT SUM(Habenbetrag) AS myHabenbetrag FROM (");
                    sql.Append(tabelle);
                    sql.Append(" INNER JOIN Konten AS Konten_Soll ON ");
                    sql.Append(tabelle);
                    sql.Append(".Sollkonto = Konten_Soll.Nr) INNER JOIN ");
                    sql.Append("Konten AS Konten_Haben ON ");
                    sql.Append(tabelle);
                    sql.Append(".Habenkonto = Konten_Haben.Nr WHERE ");
                    sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
                    if (j == 0)
                        sql.Append("EBBuchung=@EBBuchung AND ");
                    if (abschlussbuchungenNICHTberuecksichtigen)
                        sql.Append("SBBuchung=@SBBuchung AND ");
                    // The Haben account decides country and Kennzahl in this query.
                    sql.Append("Konten_Haben.Umsatzsteuerland=@Umsatzsteuerland AND ");
                    if (kennziffer != null)
                        sql.Append("Konten_Haben.Umsatzsteuerkennzahl=@Kennziffer ");
                    sql.Append(addSql);
                    if (_provider == cConnection.enProvider.SQLServer)
                        sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                    using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                    {
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                        if (j == 0)
                            cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                        cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                        if (kennziffer != null)
                            cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));
                        if (eUSt == true)
                        {
                            cmd.Parameters.Add(new cParameter("@EUStKonto", 10));
                            cmd.Parameters.Add(new cParameter("@Kassakonto", 0));
                            cmd.Parameters.Add(new cParameter("@Bankkonto", 1));
                            cmd.Parameters.Add(new cParameter("@Bestandskonto", 2));
                            cmd.Parameters.Add(new cParameter("@Kreditorenkonto", 12));
                            cmd.Parameters.Add(new cParameter("@EUStKonto2", 10));
                            cmd.Parameters.Add(new cParameter("@ZahllastkontoFalse", false));
                        }
                        else
                        {
                            cmd.Parameters.Add(new cParameter("@ZahllastkontoFalse", false));
                        }
                        // Sign rule: for Kennzahl 63 Haben adds and Soll subtracts; for every
                        // other or null Kennzahl Haben subtracts and Soll adds. With Haben 500 and
                        // Soll 100, Kennzahl 63 gives 400 and any other gives −400.
                        if (kennziffer != null)
                        {
                            if (cHelper.VarToInt(kennziffer) == 63)
                            {
                                Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + cHelper.VarToDbl(cmd.ExecuteScalar()), 2);
                            }
                            else
                            {
                                Res.Nettobetrag = cHelper.Round(Res.Nettobetrag - cHelper.VarToDbl(cmd.ExecuteScalar()), 2);
                            }
                        }
                        else
                        {
                            Res.Nettobetrag = cHelper.Round(Res.Nettobetrag - cHelper.VarToDbl(cmd.ExecuteScalar()), 2);
                        }
                    }

                    // Same filters mirrored for the Soll side; the Zahllast check now applies to
                    // the Haben account.
                    if (eUSt == true)
                    {
                        addSql = " AND Sollkonto_Sachkontoart=@EUStKonto AND ((Habenkonto_Sachkontoart=@Kassakonto OR Habenkonto_Sachkontoart=@Bankkonto OR Habenkonto_Sachkontoart=@Bestandskonto OR Habenkonto_Sachkontoart=@Kreditorenkonto OR Habenkonto_Sachkontoart=@EUStKonto2) AND Konten_Haben.Zahllastkonto=@ZahllastkontoFalse)";
                    }
                    else
                    {
                        addSql = " AND Konten_Haben.Zahllastkonto=@ZahllastkontoFalse";
                    }

                    sql = new StringBuilder();
                    sql.Append("SELECT SUM(Sollbetrag) AS mySollbetrag FROM (");
                    sql.Append(tabelle);
                    sql.Append(" INNER JOIN Konten AS Konten_Soll ON ");
                    sql.Append(tabelle);
                    sql.Append(".Sollkonto = Konten_Soll.Nr) INNER JOIN ");
                    sql.Append("Konten AS Konten_Haben ON ");
                    sql.Append(tabelle);
                    sql.Append(".Habenkonto = Konten_Haben.Nr WHERE ");
                    sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
                    if (j == 0)
                        sql.Append("EBBuchung=@EBBuchung AND ");
                    if (abschlussbuchungenNICHTberuecksichtigen)
                        sql.Append("SBBuchung=@SBBuchung AND ");
                    // The Soll account decides country and Kennzahl here.
                    sql.Append("Konten_Soll.Umsatzsteuerland=@Umsatzsteuerland AND ");
                    if (kennziffer != null)
                        sql.Append("Konten_Soll.Umsatzsteuerkennzahl=@Kennziffer ");
                    sql.Append(addSql);
                    if (_provider == cConnection.enProvider.SQLServer)
                        sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                    using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                    {
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                        if (j == 0)
                            cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                        cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                        if (kennziffer != null)
                            cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));
                        if (eUSt == true)
                        {
                            cmd.Parameters.Add(new cParameter("@EUStKonto", 10));
                            cmd.Parameters.Add(new cParameter("@Kassakonto", 0));
                            cmd.Parameters.Add(new cParameter("@Bankkonto", 1));
                            cmd.Parameters.Add(new cParameter("@Bestandskonto", 2));
                            cmd.Parameters.Add(new cParameter("@Kreditorenkonto", 12));
                            cmd.Parameters.Add(new cParameter("@EUStKonto2", 10));
                            cmd.Parameters.Add(new cParameter("@ZahllastkontoFalse", false));
                        }
                        else
                        {
                            cmd.Parameters.Add(new cParameter("@ZahllastkontoFalse", false));
                        }
                        if (kennziffer != null)
                        {
                            // Opposite sign of the Haben query for the same Kennzahl.
                            if (cHelper.VarToInt(kennziffer) == 63)
                            {
                                Res.Nettobetrag = cHelper.Round(Res.Nettobetrag - cHelper.VarToDbl(cmd.ExecuteScalar()), 2);
                            }
                            else
                            {
                                Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + cHelper.VarToDbl(cmd.ExecuteScalar()), 2);
                            }
                        }
                        else
                        {
                            Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + cHelper.VarToDbl(cmd.ExecuteScalar()), 2);
                        }
                    }
                }
            }
            return Res;

        }

        /// <summary>
        /// Balance of accounts flagged Eigenverbrauch: Haben adds and Soll subtracts, and with
        /// nettomethode false each side's Umsatzsteuer is removed first. Haben 120 with tax 20 and
        /// Soll 60 with tax 10 give 60 in net mode and 100 − 50 = 50 in gross mode. A null
        /// kennziffer takes every Eigenverbrauch account of the country.
        /// </summary>
        private cKennzifferBerechnen ermittle_Nettobetrag_Eigenverbrauch(cConnection[] conn, DateTime von, DateTime bis, bool stapelbuchungen, int land, int? kennziffer, bool abschlussbuchungenNICHTberuecksichtigen, bool nettomethode = true)
        {
            cKennzifferBerechnen Res = new cKennzifferBerechnen();

            for (int i = 0; i <= conn.GetUpperBound(0); i++)
            {
                int loop = 0;
                if (stapelbuchungen) { loop = 2; } else { loop = 1; }
                for (int j = 0; j < loop; j++)
                {
                    string tabelle = j == 0 ? "Buchungen" : "Stapel_Buchungen";

                    StringBuilder sql = new StringBuilder();
                    sql.Append("SELECT SUM(Habenbetrag) AS myHabenbetrag, SUM(Umsatzsteuer) AS myUSt FROM ");
                    sql.Append(tabelle);
                    sql.Append(" INNER JOIN Konten ON ");
                    sql.Append(tabelle);
                    sql.Append(".Habenkonto=Konten.Nr WHERE ");
                    sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
                    if (j == 0)
                        sql.Append("EBBuchung=@EBBuchung AND ");
                    if (abschlussbuchungenNICHTberuecksichtigen)
                        sql.Append("SBBuchung=@SBBuchung AND ");
                    if (kennziffer != null)
                        sql.Append("Konten.Umsatzsteuerkennzahl=@Kennziffer AND ");
                    // Only accounts with Eigenverbrauch equal to true qualify.
                    sql.Append("Konten.Eigenverbrauch=@Eigenverbrauch AND Konten.Umsatzsteuerland=@Umsatzsteuerland");
                    if (_provider == cConnection.enProvider.SQLServer)
                        sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                    using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                    {
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                        if (j == 0)
                            cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                        if (kennziffer != null)
                            cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));
                        cmd.Parameters.Add(new cParameter("@Eigenverbrauch", true));
                        cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));

                        DbDataReader rd = cmd.ExecuteReader();
                        if (rd.HasRows)
                        {
                            rd.Read();
                            if (nettomethode == true)
                            {
                                Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + cHelper.VarToDbl(rd["myHabenbetrag"]), 2);
                            }
                            else
                            {
                                // Gross mode: Habenbetrag minus its Umsatzsteuer.
                                Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + cHelper.VarToDbl(rd["myHabenbetrag"]) - cHelper.VarToDbl(rd["myUSt"]), 2);
                            }

                        }
                        rd.Close();
                    }
                    sql = new StringBuilder();
                    sql.Append("SELECT SUM(Sollbetrag) AS mySollbetrag, SUM(Umsatzsteuer) AS myUSt FROM ");
                    sql.Append(tabelle);
                    sql.Append(" INNER JOIN Konten ON ");
                    sql.Append(tabelle);
                    sql.Append(".Sollkonto=Konten.Nr WHERE ");
                    sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
                    if (j == 0)
                        sql.Append("EBBuchung=@EBBuchung AND ");
                    if (abschlussbuchungenNICHTberuecksichtigen)
                        sql.Append("SBBuchung=@SBBuchung AND ");
                    if (kennziffer != null)
                        sql.Append("Konten.Umsatzsteuerkennzahl=@Kennziffer AND ");
                    sql.Append("Konten.Eigenverbrauch=@Eigenverbrauch AND Konten.Umsatzsteuerland=@Umsatzsteuerland");
                    if (_provider == cConnection.enProvider.SQLServer)
                        sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                    using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                    {
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                        if (j == 0)
                            cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                        if (kennziffer != null)
                            cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));
                        cmd.Parameters.Add(new cParameter("@Eigenverbrauch", true));
                        cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));

                        DbDataReader rd = cmd.ExecuteReader();
                        if (rd.HasRows)
                        {
                            rd.Read();
                            if (nettomethode == true)
                            {
                                Res.Nettobetrag = cHelper.Round(Res.Nettobetrag - cHelper.VarToDbl(rd["mySollbetrag"]), 2);
                            }
                            else
                            {
                                // Gross mode on the Soll side: Sollbetrag minus its tax is
                                // subtracted, written as −Sollbetrag + Umsatzsteuer.
                                Res.Nettobetrag = cHelper.Round(Res.Nettobetrag - cHelper.VarToDbl(rd["mySollbetrag"]) + cHelper.VarToDbl(rd["myUSt"]), 2);
                            }
                        }
                        rd.Close();
                    }
                }
            }
            return Res;
        }

        /// <summary>
        /// Vorsteuer figures on Kontotyp 0 accounts: the tax type is 3 when
        /// reverseChargeBauleistungen is set, else 1. Soll rows add Sollbetrag and Vorsteuer; Haben
        /// rows subtract Habenbetrag and Vorsteuer. Soll 1000/200 and Haben 100/20 give net 900,
        /// tax 180, gross 1080. A null steuersatz or kennziffer drops that filter.
        /// </summary>
        private cKennzifferBerechnen ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG(cConnection[] conn, DateTime von, DateTime bis, bool stapelbuchungen, int land, double? steuersatz, int? kennziffer, bool reverseChargeBauleistungen, bool abschlussbuchungenNICHTberuecksichtigen)
        {
            cKennzifferBerechnen Res = new cKennzifferBerechnen();

            for (int i = 0; i <= conn.GetUpperBound(0); i++)
            {
                int loop = 0;
                if (stapelbuchungen) { loop = 2; } else { loop = 1; }
                for (int j = 0; j < loop; j++)
                {
                    string tabelle = j == 0 ? "Buchungen" : "Stapel_Buchungen";

                    StringBuilder sql = new StringBuilder();
                    sql.Append("SELECT SUM(Sollbetrag) AS mySollbetrag, SUM(Vorsteuer) AS myVorsteuer FROM ");
                    sql.Append(tabelle);
                    sql.Append(" INNER JOIN Konten ON ");
                    sql.Append(tabelle);
                    sql.Append(".Sollkonto=Konten.Nr WHERE ");
                    sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
                    if (j == 0)
                        sql.Append("EBBuchung=@EBBuchung AND ");
                    if (abschlussbuchungenNICHTberuecksichtigen)
                        sql.Append("SBBuchung=@SBBuchung AND ");
                    if (steuersatz != null)
                        sql.Append("Umsatzsteuersatz=@Umsatzsteuersatz AND ");
                    // One parameter carries type 3 or type 1, chosen below from
                    // reverseChargeBauleistungen.
                    sql.Append("SollUSt_Typ=@BauleistungenOderEGSteuersatz AND ");
                    sql.Append("Sollkonto_Typ=@SollkontoTyp AND ");
                    sql.Append("Habenkonto_Typ<>Sollkonto_Typ AND Konten.Umsatzsteuerland=@Umsatzsteuerland");

                    if (kennziffer != null)
                        sql.Append(" AND Konten.Umsatzsteuerkennzahl=@Kennziffer");
                    if (_provider == cConnection.enProvider.SQLServer)
                        sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                    using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                    {
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                        if (j == 0)
                            cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                        if (steuersatz != null)
                            cmd.Parameters.Add(new cParameter("@Umsatzsteuersatz", steuersatz));
                        if (reverseChargeBauleistungen == true)
                        {
                            cmd.Parameters.Add(new cParameter("@BauleistungenOderEGSteuersatz", 3));
                        }
                        else
                        {
                            cmd.Parameters.Add(new cParameter("@BauleistungenOderEGSteuersatz", 1));
                        }
                        // Sollkonto_Typ must be 0 and differ from Habenkonto_Typ.
                        cmd.Parameters.Add(new cParameter("@SollkontoTyp", 0));
                        cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                        if (kennziffer != null)
                            cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));

                        DbDataReader rd = cmd.ExecuteReader();
                        if (rd.HasRows)
                        {
                            rd.Read();
                            // Soll rows raise net and tax.
                            Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + cHelper.VarToDbl(rd["mySollbetrag"]), 2);
                            Res.Steuer = cHelper.Round(Res.Steuer + cHelper.VarToDbl(rd["myVorsteuer"]), 2);
                            Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                        }
                        rd.Close();
                    }
                    sql = new StringBuilder();
                    sql.Append("SELECT SUM(Habenbetrag) AS myHabenbetrag, SUM(Vorsteuer) AS myVorsteuer FROM ");
                    sql.Append(tabelle);
                    sql.Append(" INNER JOIN Konten ON ");
                    sql.Append(tabelle);
                    sql.Append(".Habenkonto=Konten.Nr WHERE ");
                    sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
                    if (j == 0)
                        sql.Append("EBBuchung=@EBBuchung AND ");
                    if (abschlussbuchungenNICHTberuecksichtigen)
                        sql.Append("SBBuchung=@SBBuchung AND ");
                    if (steuersatz != null)
                        sql.Append("Umsatzsteuersatz=@Umsatzsteuersatz AND ");
                    sql.Append("HabenUSt_Typ=@BauleistungenOderEGSteuersatz AND ");
                    sql.Append("Habenkonto_Typ=@HabenkontoTyp AND ");
                    sql.Append("Habenkonto_Typ<>Sollkonto_Typ AND Konten.Umsatzsteuerland=@Umsatzsteuerland");

                    if (kennziffer != null)
                        sql.Append(" AND Konten.Umsatzsteuerkennzahl=@Kennziffer");
                    if (_provider == cConnection.enProvider.SQLServer)
                        sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                    using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                    {
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                        if (j == 0)
                            cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                        if (steuersatz != null)
                            cmd.Parameters.Add(new cParameter("@Umsatzsteuersatz", steuersatz));
                        if (reverseChargeBauleistungen == true)
                        {
                            cmd.Parameters.Add(new cParameter("@BauleistungenOderEGSteuersatz", 3));
                        }
                        else
                        {
                            cmd.Parameters.Add(new cParameter("@BauleistungenOderEGSteuersatz", 1));
                        }
                        cmd.Parameters.Add(new cParameter("@HabenkontoTyp", 0));
                        cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                        if (kennziffer != null)
                            cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));

                        DbDataReader rd = cmd.ExecuteReader();
                        if (rd.HasRows)
                        {
                            rd.Read();
                            // Haben rows reduce net and tax.
                            Res.Nettobetrag = cHelper.Round(Res.Nettobetrag - cHelper.VarToDbl(rd["myHabenbetrag"]), 2);
                            Res.Steuer = cHelper.Round(Res.Steuer - cHelper.VarToDbl(rd["myVorsteuer"]), 2);
                            Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                        }
                        rd.Close();
                    }
                }
            }
            return Res;
        }

        /// <summary>
        /// Like the IG Vorsteuer helper with tax type fixed at 1 and Kontotyp 0, but instead of one
        /// rate it excludes a set of rates chosen from the period end: 15, 7 and 0 when bis falls
        /// in the second half of 2020, otherwise 16, 15, 7 and 0. Soll rows add, Haben rows
        /// subtract. The Kennzahl column is written unqualified here.
        /// </summary>
        private cKennzifferBerechnen ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_IG_Andere(cConnection[] conn, DateTime von, DateTime bis, bool stapelbuchungen, int land, int? kennziffer, bool abschlussbuchungenNICHTberuecksichtigen)
        {
            cKennzifferBerechnen Res = new cKennzifferBerechnen();

            for (int i = 0; i <= conn.GetUpperBound(0); i++)
            {
                int loop = 0;
                if (stapelbuchungen) { loop = 2; } else { loop = 1; }
                for (int j = 0; j < loop; j++)
                {
                    string tabelle = j == 0 ? "Buchungen" : "Stapel_Buchungen";

                    StringBuilder sql = new StringBuilder();
                    sql.Append("SELECT SUM(Sollbetrag) AS mySollbetrag, SUM(Vorsteuer) AS myVorsteuer FROM ");
                    sql.Append(tabelle);
                    sql.Append(" INNER JOIN Konten ON ");
                    sql.Append(tabelle);
                    sql.Append(".Sollkonto=Konten.Nr WHERE ");
                    sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
                    if (j == 0)
                        sql.Append("EBBuchung=@EBBuchung AND ");
                    if (abschlussbuchungenNICHTberuecksichtigen)
                        sql.Append("SBBuchung=@SBBuchung AND ");
                    // Only bis decides the rate set; a period from June to July 2020 uses the 2020
                    // set.
                    if (bis >= new DateTime(2020, 7, 1) && bis <= new DateTime(2020, 12, 31))
                    {
                        sql.Append(" Umsatzsteuersatz NOT IN (15,7,0) AND ");       // Umsatzsteuersätze -> in diesem Zeitraunm wird als USt 15% verwendet
                    }
                    else
                    {
                        sql.Append(" Umsatzsteuersatz NOT IN (16,15,7,0) AND ");    // Umsatzsteuersätze -> in alle anderen nichtverwendeten Zeiträunmen wird als USt 16% verwendet
                    }
                    sql.Append("SollUSt_Typ=@UStTypEGSteuersatz AND ");
                    sql.Append("Sollkonto_Typ=@KontoTypVorsteuer AND ");
                    sql.Append("Habenkonto_Typ<>Sollkonto_Typ AND ");
                    sql.Append("Konten.Umsatzsteuerland=@Umsatzsteuerland");
                    if (kennziffer != null)
                        sql.Append(" AND Umsatzsteuerkennzahl=@Umsatzsteuerkennzahl");
                    if (_provider == cConnection.enProvider.SQLServer)
                        sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                    using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                    {
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                        if (j == 0)
                            cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                        cmd.Parameters.Add(new cParameter("@UStTypEGSteuersatz", 1));
                        cmd.Parameters.Add(new cParameter("@KontoTypVorsteuer", 0));
                        cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                        if (kennziffer != null)
                            cmd.Parameters.Add(new cParameter("@Umsatzsteuerkennzahl", kennziffer));

                        DbDataReader rd = cmd.ExecuteReader();
                        if (rd.HasRows)
                        {
                            rd.Read();
                            // Soll rows add net and Vorsteuer.
                            Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + cHelper.VarToDbl(rd["mySollbetrag"]), 2);
                            Res.Steuer = cHelper.Round(Res.Steuer + cHelper.VarToDbl(rd["myVorsteuer"]), 2);
                            Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                        }
                        rd.Close();
                    }
                    sql = new StringBuilder();
                    sql.Append("SELECT SUM(Habenbetrag) AS myHabenbetrag, SUM(Vorsteuer) AS myVorsteuer FROM ");
                    sql.Append(tabelle);
                    sql.Append(" INNER JOIN Konten ON ");
                    sql.Append(tabelle);
                    sql.Append(".Habenkonto=Konten.Nr WHERE ");
                    sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
                    if (j == 0)
                        sql.Append("EBBuchung=@EBBuchung AND ");
                    if (abschlussbuchungenNICHTberuecksichtigen)
                        sql.Append("SBBuchung=@SBBuchung AND ");
                    if (bis >= new DateTime(2020, 7, 1) && bis <= new DateTime(2020, 12, 31))
                    {
                        sql.Append(" Umsatzsteuersatz NOT IN (15,7,0) AND ");       // Umsatzsteuersätze -> in diesem Zeitraunm wird als USt 15% verwendet
                    }
                    else
                    {
                        sql.Append(" Umsatzsteuersatz NOT IN (16,15,7,0) AND ");    // Umsatzsteuersätze -> in alle anderen nichtverwendeten Zeiträunmen wird als USt 16% verwendet
                    }
                    sql.Append("HabenUSt_Typ=@UStTypEGSteuersatz AND ");
                    sql.Append("Habenkonto_Typ=@KontoTypVorsteuer AND ");
                    sql.Append("Habenkonto_Typ<>Sollkonto_Typ AND ");
                    sql.Append("Konten.Umsatzsteuerland=@Umsatzsteuerland");
                    if (kennziffer != null)
                        sql.Append(" AND Umsatzsteuerkennzahl=@Umsatzsteuerkennzahl");
                    if (_provider == cConnection.enProvider.SQLServer)
                        sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                    using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                    {
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                        if (j == 0)
                            cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                        cmd.Parameters.Add(new cParameter("@UStTypEGSteuersatz", 1));
                        cmd.Parameters.Add(new cParameter("@KontoTypVorsteuer", 0));
                        cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                        if (kennziffer != null)
                            cmd.Parameters.Add(new cParameter("@Umsatzsteuerkennzahl", kennziffer));

                        DbDataReader rd = cmd.ExecuteReader();
                        if (rd.HasRows)
                        {
                            rd.Read();
                            // Haben rows subtract net and Vorsteuer.
                            Res.Nettobetrag = cHelper.Round(Res.Nettobetrag - cHelper.VarToDbl(rd["myHabenbetrag"]), 2);
                            Res.Steuer = cHelper.Round(Res.Steuer - cHelper.VarToDbl(rd["myVorsteuer"]), 2);
                            Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                        }
                        rd.Close();
                    }
                }
            }
            return Res;
        }

        /// <summary>
        /// Ordinary Vorsteuer on Kontotyp 0 accounts with tax types 3 and 1 excluded. With
        /// istversteuerung true each connection/table pair goes to the Istversteuerung helper;
        /// otherwise Soll rows add Sollbetrag and Vorsteuer, and Haben rows subtract Habenbetrag
        /// but add Vorsteuer.
        /// </summary>
        private cKennzifferBerechnen ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung(cConnection[] conn, DateTime von, DateTime bis, bool stapelbuchungen, int land, double? steuersatz, int? kennziffer, bool abschlussbuchungenNICHTberuecksichtigen, bool istversteuerung)
        {
            cKennzifferBerechnen Res = new cKennzifferBerechnen();

            for (int i = 0; i <= conn.GetUpperBound(0); i++)
            {
                int loop = 0;
                if (stapelbuchungen) { loop = 2; } else { loop = 1; }
                for (int j = 0; j < loop; j++)
                {
                    string tabelle = j == 0 ? "Buchungen" : "Stapel_Buchungen";

                    if (istversteuerung == true)
                    {
                        cKennzifferBerechnen temp;
                        temp = ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_Istversteuerung(conn[i], von, bis, stapelbuchungen, land, steuersatz, kennziffer, abschlussbuchungenNICHTberuecksichtigen, tabelle);

                        Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + temp.Nettobetrag, 2);
                        Res.Steuer = cHelper.Round(Res.Steuer + temp.Steuer, 2);
                        Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                    }
                    else
                    {
                        StringBuilder sql = new StringBuilder();
                        sql.Append("SELECT SUM(Sollbetrag) AS mySollbetrag, SUM(Vorsteuer) AS myVorsteuer FROM ");
                        sql.Append(tabelle);
                        sql.Append(" INNER JOIN Konten ON ");
                        sql.Append(tabelle);
                        sql.Append(".Sollkonto=Konten.Nr WHERE ");
                        // Soll side: Habenbuchung rows, or non-Habenbuchung rows without a
                        // Habenkonto.
                        sql.Append("(Habenbuchung=@HabenbuchungTrue OR (Habenbuchung=@HabenbuchungFalse AND Habenkonto IS NULL)) AND ");
                        if (j == 0)
                            sql.Append("EBBuchung=@EBBuchung AND ");
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            sql.Append("SBBuchung=@SBBuchung AND ");
                        sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
                        // The rate filter here compares the Steuersatz column, not
                        // Umsatzsteuersatz.
                        if (steuersatz != null)
                            sql.Append("Steuersatz=@Steuersatz AND ");
                        sql.Append("Habenkonto_Typ<>Sollkonto_Typ AND ");
                        sql.Append("Sollkonto_Typ=@SollkontoTypVorsteuer AND SollUSt_Typ<>@SollUstTypBauleistungen AND SollUSt_Typ<>@SollUStTypEGSteuersatz AND Konten.Umsatzsteuerland=@Umsatzsteuerland");
                        if (kennziffer != null)
                            sql.Append(" AND Konten.Umsatzsteuerkennzahl=@Kennziffer");
                        if (_provider == cConnection.enProvider.SQLServer)
                            sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                        using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                        {
                            cmd.Parameters.Add(new cParameter("@HabenbuchungTrue", true));
                            cmd.Parameters.Add(new cParameter("@HabenbuchungFalse", false));
                            if (j == 0)
                                cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                            if (abschlussbuchungenNICHTberuecksichtigen)
                                cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                            cmd.Parameters.Add(new cParameter("@Startdatum", von));
                            cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                            if (steuersatz != null)
                                cmd.Parameters.Add(new cParameter("@Steuersatz", steuersatz));
                            cmd.Parameters.Add(new cParameter("@SollkontoTypVorsteuer", 0));
                            cmd.Parameters.Add(new cParameter("@SollUStTypBauleistungen", 3));
                            cmd.Parameters.Add(new cParameter("@SollUStTypEGSteuersatz", 1));
                            cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                            if (kennziffer != null)
                                cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));

                            DbDataReader rd = cmd.ExecuteReader();
                            if (rd.HasRows)
                            {
                                rd.Read();
                                Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + cHelper.VarToDbl(rd["mySollbetrag"]), 2);
                                Res.Steuer = cHelper.Round(Res.Steuer + cHelper.VarToDbl(rd["myVorsteuer"]), 2);
                                Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                            }
                            rd.Close();
                        }
                        sql = new StringBuilder();
                        sql.Append("SELECT SUM(Habenbetrag) AS myHabenbetrag, SUM(Vorsteuer) AS myVorsteuer FROM ");
                        sql.Append(tabelle);
                        sql.Append(" INNER JOIN Konten ON ");
                        sql.Append(tabelle);
                        sql.Append(".Habenkonto=Konten.Nr WHERE ");
                        // Haben side: rows not marked Habenbuchung, or Habenbuchung rows without a
                        // Sollkonto.
                        sql.Append("(Habenbuchung=@HabenbuchungFalse OR (Habenbuchung=@HabenbuchungTrue AND Sollkonto IS NULL)) AND ");
                        if (j == 0)
                            sql.Append("EBBuchung=@EBBuchung AND ");
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            sql.Append("SBBuchung=@SBBuchung AND ");
                        sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
                        if (steuersatz != null)
                            sql.Append("Steuersatz=@Steuersatz AND ");
                        sql.Append("Habenkonto_Typ<>Sollkonto_Typ AND ");
                        sql.Append("Habenkonto_Typ=@HabenkontoTypVorsteuer AND HabenUSt_Typ<>@HabenUStTypBauleistungen AND HabenUSt_Typ<>@HabenUStTypEGSteuersatz AND Konten.Umsatzsteuerland=@Umsatzsteuerland");
                        if (kennziffer != null)
                            sql.Append(" AND Konten.Umsatzsteuerkennzahl=@Kennziffer");
                        if (_provider == cConnection.enProvider.SQLServer)
                            sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                        using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                        {
                            cmd.Parameters.Add(new cParameter("@HabenbuchungFalse", false));
                            cmd.Parameters.Add(new cParameter("@HabenbuchungTrue", true));
                            if (j == 0)
                                cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                            if (abschlussbuchungenNICHTberuecksichtigen)
                                cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                            cmd.Parameters.Add(new cParameter("@Startdatum", von));
                            cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                            if (steuersatz != null)
                                cmd.Parameters.Add(new cParameter("@Steuersatz", steuersatz));
                            cmd.Parameters.Add(new cParameter("@HabenkontoTypVorsteuer", 0));
                            cmd.Parameters.Add(new cParameter("@HabenUStTypBauleistungen", 3));
                            cmd.Parameters.Add(new cParameter("@HabenUStTypEGSteuersatz", 1));
                            cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                            if (kennziffer != null)
                                cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));

                            DbDataReader rd = cmd.ExecuteReader();
                            if (rd.HasRows)
                            {
                                rd.Read();
                                // Net falls with Haben rows while tax still rises: Soll 500/100
                                // and Haben 50/10 give net 450 and tax 110.
                                Res.Nettobetrag = cHelper.Round(Res.Nettobetrag - cHelper.VarToDbl(rd["myHabenbetrag"]), 2);
                                Res.Steuer = cHelper.Round(Res.Steuer + cHelper.VarToDbl(rd["myVorsteuer"]), 2);
                                Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                            }
                            rd.Close();
                        }
                    }
                }
            }
            return Res;
        }

        /// <summary>
        /// Istversteuerung Vorsteuer for one connection and table: rows of Kreditoren_OP_Historie
        /// marked as Zahlung, negated after reading, plus direct postings where a Kontotyp 0
        /// account of Sachkontoart 4 or 2 faces Sachkontoart 0, 1 or 2. Both direct queries add
        /// their amounts and Vorsteuer.
        /// </summary>
        private cKennzifferBerechnen ermittle_Vorsteuer_fuer_Umsatzsteuervoranmeldung_Istversteuerung(cConnection conn, DateTime von, DateTime bis, bool stapelbuchungen, int land, double? steuersatz, int? kennziffer, bool abschlussbuchungenNICHTberuecksichtigen, string tabelle)
        {
            cKennzifferBerechnen Res = new cKennzifferBerechnen();

            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT Sum(Kreditoren_OP_Historie.Nettobetrag) AS mySumNettobetrag, Sum(Kreditoren_OP_Historie.Steuerbetrag) AS mySumSteuerbetrag FROM Konten ");
            sql.Append("INNER JOIN Kreditoren_OP_Historie ON Konten.Nr=Kreditoren_OP_Historie.KontoNr WHERE ");
            // Only rows marked Zahlung and dated by Aenderung_Datum inside the period count.
            sql.Append("Aenderung_Datum>=@Startdatum AND Aenderung_Datum<=@Enddatum AND Konten.Umsatzsteuerland=@Umsatzsteuerland AND Zahlung=@ZahlungTrue AND ");
            sql.Append("Stapelbuchung=@Stapelbuchung");
            if (kennziffer != null)
                sql.Append(" AND Konten.Umsatzsteuerkennzahl=@Kennziffer");
            if (_provider == cConnection.enProvider.SQLServer)
                sql.Append(" AND " + mandantenEinschraenkungSQLServer("Konten"));

            using (cCommand cmd = new cCommand(sql.ToString(), conn))
            {
                cmd.Parameters.Add(new cParameter("@Startdatum", von));
                cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                cmd.Parameters.Add(new cParameter("@ZahlungTrue", true));
                // Stapelbuchung is false for Buchungen and true for any other table name.
                cmd.Parameters.Add(new cParameter("@Stapelbuchung", (tabelle.Equals("Buchungen") ? false : true)));
                if (kennziffer != null)
                    cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));

                DbDataReader rd = cmd.ExecuteReader();
                if (rd.HasRows)
                {
                    rd.Read();
                    // History sums are multiplied by −1 after reading: a stored −200 net becomes
                    // 200.
                    Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + cHelper.VarToDbl(rd["mySumNettobetrag"]) * -1, 2);
                    Res.Steuer = cHelper.Round(Res.Steuer + cHelper.VarToDbl(rd["mySumSteuerbetrag"]) * -1, 2);
                    Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                }
                rd.Close();
            }

            sql = new StringBuilder();
            sql.Append("SELECT SUM(Sollbetrag) AS mySollbetrag, SUM(Vorsteuer) AS myVorsteuer FROM ");
            sql.Append(tabelle);
            sql.Append(" INNER JOIN Konten ON ");
            sql.Append(tabelle);
            sql.Append(".Sollkonto=Konten.Nr WHERE ");
            sql.Append("(Habenbuchung=@HabenbuchungTrue OR (Habenbuchung=@HabenbuchungFalse AND Habenkonto IS NULL)) AND ");
            // The EBBuchung filter depends on the table name, not on a loop index.
            if (tabelle.Equals("Buchungen"))
                sql.Append("EBBuchung=@EBBuchung AND ");
            sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
            sql.Append("(Habenkonto_Typ<>Sollkonto_Typ) AND Sollkonto_Typ=@KontoTypVorsteuer AND SollUSt_Typ<>@UStTypBauleistungen AND SollUSt_Typ<>@UStTypEGSteuersatz AND ");
            // Soll account of Sachkontoart 4 or 2 (bound as Aufwandskonto and Bestandskonto)
            // against a Haben account of 0, 1 or 2 (Kassa, Bank, Bestandskonto).
            sql.Append("(Sollkonto_Sachkontoart IN (@SollSakoAufwandskonto, @SollSakoBestandskonto) AND Habenkonto_Sachkontoart IN (@HabenSakoKassa, @HabenSakoBank, @HabenSakoBestandskonto)) AND ");
            sql.Append("Konten.Umsatzsteuerland=@Umsatzsteuerland");
            if (kennziffer != null)
                sql.Append(" AND Konten.Umsatzsteuerkennzahl=@Kennziffer");
            if (_provider == cConnection.enProvider.SQLServer)
                sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

            using (cCommand cmd = new cCommand(sql.ToString(), conn))
            {
                cmd.Parameters.Add(new cParameter("@HabenbuchungTrue", true));
                cmd.Parameters.Add(new cParameter("@HabenbuchungFalse", false));
                if (tabelle.Equals("Buchungen"))
                    cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                cmd.Parameters.Add(new cParameter("@Startdatum", von));
                cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                cmd.Parameters.Add(new cParameter("@KontoTypVorsteuer", 0));
                cmd.Parameters.Add(new cParameter("@UStTypBauleistungen", 3));
                cmd.Parameters.Add(new cParameter("@UStTypEGSteuersatz", 1));
                cmd.Parameters.Add(new cParameter("@SollSakoAufwandskonto", 4));
                cmd.Parameters.Add(new cParameter("@SollSakoBestandskonto", 2));
                cmd.Parameters.Add(new cParameter("@HabenSakoKassa", 0));
                cmd.Parameters.Add(new cParameter("@HabenSakoBank", 1));
                cmd.Parameters.Add(new cParameter("@HabenSakoBestandskonto", 2));
                cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                if (kennziffer != null)
                    cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));

                DbDataReader rd = cmd.ExecuteReader();
                if (rd.HasRows)
                {
                    rd.Read();
                    Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + cHelper.VarToDbl(rd["mySollbetrag"]), 2);
                    Res.Steuer = cHelper.Round(Res.Steuer + cHelper.VarToDbl(rd["myVorsteuer"]), 2);
                    Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                }
                rd.Close();
            }

            sql = new StringBuilder();
            sql.Append("SELECT SUM(Habenbetrag) AS myHabenbetrag, SUM(Vorsteuer) AS myVorsteuer FROM ");
            sql.Append(tabelle);
            sql.Append(" INNER JOIN Konten ON ");
            sql.Append(tabelle);
            sql.Append(".Habenkonto=Konten.Nr WHERE ");
            sql.Append("(Habenbuchung=@HabenbuchungFalse OR (Habenbuchung=@HabenbuchungTrue AND Sollkonto IS NULL)) AND ");
            if (tabelle.Equals("Buchungen"))
                sql.Append("EBBuchung=@EBBuchung AND ");
            sql.Append("Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum AND Habenkonto_Typ<>Sollkonto_Typ AND ");
            sql.Append("Habenkonto_Typ=@KontoTypVorsteuer AND HabenUSt_Typ<>@UStTypBauleistungen AND HabenUSt_Typ<>@UStTypEGSteuersatz AND ");
            // Mirror with the Kontotyp 0 account on the Haben side: Haben Sachkontoart 4 or 2
            // against Soll 0, 1 or 2. Its Habenbetrag is added, not subtracted.
            sql.Append("(Habenkonto_Sachkontoart IN (@HabenSakoAufwandskonto, @HabenSakoBestandskonto) AND Sollkonto_Sachkontoart IN (@SollSakoKassa, @SollSakoBank, @SollSakoBestandskonto)) AND ");
            sql.Append("Konten.Umsatzsteuerland=@Umsatzsteuerland");
            if (kennziffer != null)
                sql.Append(" AND Konten.Umsatzsteuerkennzahl=@Kennziffer");
            if (_provider == cConnection.enProvider.SQLServer)
                sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

            using (cCommand cmd = new cCommand(sql.ToString(), conn))
            {
                cmd.Parameters.Add(new cParameter("@HabenbuchungFalse", false));
                cmd.Parameters.Add(new cParameter("@HabenbuchungTrue", true));
                if (tabelle.Equals("Buchungen"))
                    cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                cmd.Parameters.Add(new cParameter("@Startdatum", von));
                cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                cmd.Parameters.Add(new cParameter("@KontoTypVorsteuer", 0));
                cmd.Parameters.Add(new cParameter("@UStTypBauleistungen", 3));
                cmd.Parameters.Add(new cParameter("@UStTypEGSteuersatz", 1));
                cmd.Parameters.Add(new cParameter("@HabenSakoAufwandskonto", 4));
                cmd.Parameters.Add(new cParameter("@HabenSakoBestandskonto", 2));
                cmd.Parameters.Add(new cParameter("@SollSakoKassa", 0));
                cmd.Parameters.Add(new cParameter("@SollSakoBank", 1));
                cmd.Parameters.Add(new cParameter("@SollSakoBestandskonto", 2));
                cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                if (kennziffer != null)
                    cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));

                DbDataReader rd = cmd.ExecuteReader();
                if (rd.HasRows)
                {
                    rd.Read();
                    Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + cHelper.VarToDbl(rd["myHabenbetrag"]), 2);
                    Res.Steuer = cHelper.Round(Res.Steuer + cHelper.VarToDbl(rd["myVorsteuer"]), 2);
                    Res.Bruttobetrag = cHelper.Round(Res.Nettobetrag + Res.Steuer, 2);
                }
                rd.Close();
            }
            // Res holds the history sums plus both direct queries for this one table.
            return Res;
        }

        /// <summary>
        /// Net of postings touching accounts of Sachkontoart 6, 8 or 15 (bound as VSTKonto,
        /// VSTKontoEU and VSTKontoBauleistungen), read from the side on that account. LEFT JOINs
        /// keep rows whose opposite account is missing. Haben-side amounts subtract and Soll-side
        /// amounts add.
        /// </summary>
        private cKennzifferBerechnen ermittle_Nettobetrag_fuer_Umsatzsteuervoranmeldung_Umbuchung_auf_Vorsteuerkonto(cConnection[] conn, DateTime von, DateTime bis, bool stapelbuchungen, int land, int? kennziffer, bool abschlussbuchungenNICHTberuecksichtigen)
        {
            cKennzifferBerechnen Res = new cKennzifferBerechnen();

            for (int i = 0; i <= conn.GetUpperBound(0); i++)
            {
                int loop = 0;
                if (stapelbuchungen) { loop = 2; } else { loop = 1; }
                for (int j = 0; j < loop; j++)
                {
                    string tabelle = j == 0 ? "Buchungen" : "Stapel_Buchungen";

                    StringBuilder sql = new StringBuilder();
                    sql.Append("SELECT SUM(Habenbetrag) AS mySum FROM (");
                    sql.Append(tabelle);
                    sql.Append(" LEFT JOIN Konten AS Konten_Soll ON ");
                    sql.Append(tabelle);
                    sql.Append(".Sollkonto = Konten_Soll.Nr) ");
                    sql.Append("LEFT JOIN Konten AS Konten_Haben ON ");
                    sql.Append(tabelle);
                    sql.Append(".Habenkonto = Konten_Haben.Nr WHERE ");
                    sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
                    if (j == 0)
                        sql.Append("EBBuchung=@EBBuchung AND ");
                    if (abschlussbuchungenNICHTberuecksichtigen)
                        sql.Append("SBBuchung=@SBBuchung AND ");
                    // The Haben account must be of Sachkontoart 6, 8 or 15 and belong to the given
                    // country.
                    sql.Append("Habenkonto_Sachkontoart IN (@VSTKonto,@VSTKontoEU,@VSTKontoBauleistungen) AND ");
                    sql.Append("Konten_Haben.Umsatzsteuerland=@Umsatzsteuerland AND ");
                    // Excludes rows on a Sachkontoart 6 account whose opposite account exists, is
                    // stock (2) or flagged KrediSachkonto, and is flagged Zahllastkonto or
                    // Verrechnungskonto_FA. With a missing Soll account the last part fails, the
                    // whole AND is false, and NOT keeps the row.
                    sql.Append("NOT (Habenkonto_Sachkontoart=@VSTKonto2 AND (Konten_Soll.Sachkontoart=@Bestandskonto OR Konten_Soll.KrediSachkonto=@KrediSachkonto) AND ");
                    sql.Append("(Konten_Soll.Zahllastkonto=@Zahllastkonto OR Konten_Soll.Verrechnungskonto_FA=@VerrechnungskontoFA) AND NOT Konten_Soll.Nr IS NULL) ");

                    if (kennziffer != null)
                        sql.Append(" AND Konten_Haben.Umsatzsteuerkennzahl=@Kennziffer");
                    if (_provider == cConnection.enProvider.SQLServer)
                        sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                    using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                    {
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                        if (j == 0)
                            cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                        cmd.Parameters.Add(new cParameter("@VSTKonto", 6));
                        cmd.Parameters.Add(new cParameter("@VSTKontoEU", 8));
                        cmd.Parameters.Add(new cParameter("@VSTKontoBauleistungen", 15));
                        cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                        cmd.Parameters.Add(new cParameter("@VSTKonto2", 6));
                        cmd.Parameters.Add(new cParameter("@Bestandskonto", 2));
                        cmd.Parameters.Add(new cParameter("@KrediSachkonto", true));
                        cmd.Parameters.Add(new cParameter("@Zahllastkonto", true));
                        cmd.Parameters.Add(new cParameter("@VerrechnungskontoFA", true));
                        if (kennziffer != null)
                            cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));

                        // Haben side lowers the result and the Soll side raises it: Soll 800 and
                        // Haben 300 give 500.
                        Res.Nettobetrag = cHelper.Round(Res.Nettobetrag - cHelper.VarToDbl(cmd.ExecuteScalar()), 2);
                    }

                    sql = new StringBuilder();
                    sql.Append("SELECT SUM(Sollbetrag) AS mySum FROM (");
                    sql.Append(tabelle);
                    sql.Append(" LEFT JOIN Konten AS Konten_Soll ON ");
                    sql.Append(tabelle);
                    sql.Append(".Sollkonto = Konten_Soll.Nr) ");
                    sql.Append("LEFT JOIN Konten AS Konten_Haben ON ");
                    sql.Append(tabelle);
                    sql.Append(".Habenkonto = Konten_Haben.Nr WHERE ");
                    sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
                    if (j == 0)
                        sql.Append("EBBuchung=@EBBuchung AND ");
                    if (abschlussbuchungenNICHTberuecksichtigen)
                        sql.Append("SBBuchung=@SBBuchung AND ");
                    // Soll-side mirror, with the exclusion now tested against the Haben account.
                    sql.Append("Sollkonto_Sachkontoart IN (@VSTKonto,@VSTKontoEU,@VSTKontoBauleistungen) AND ");
                    sql.Append("Konten_Soll.Umsatzsteuerland=@Umsatzsteuerland AND ");
                    sql.Append("NOT (Sollkonto_Sachkontoart=@VSTKonto2 AND (Konten_Haben.Sachkontoart=@Bestandskonto OR Konten_Haben.KrediSachkonto=@KrediSachkonto) AND ");
                    sql.Append("(Konten_Haben.Zahllastkonto=@Zahllastkonto OR Konten_Haben.Verrechnungskonto_FA=@VerrechnungskontoFA) AND NOT Konten_Haben.Nr IS NULL) ");

                    if (kennziffer != null)
                        sql.Append(" AND Konten_Soll.Umsatzsteuerkennzahl=@Kennziffer");
                    if (_provider == cConnection.enProvider.SQLServer)
                        sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                    using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                    {
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                        if (j == 0)
                            cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                        if (abschlussbuchungenNICHTberuecksichtigen)
                            cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                        cmd.Parameters.Add(new cParameter("@VSTKonto", 6));
                        cmd.Parameters.Add(new cParameter("@VSTKontoEU", 8));
                        cmd.Parameters.Add(new cParameter("@VSTKontoBauleistungen", 15));
                        cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                        cmd.Parameters.Add(new cParameter("@VSTKonto2", 6));
                        cmd.Parameters.Add(new cParameter("@Bestandskonto", 2));
                        cmd.Parameters.Add(new cParameter("@KrediSachkonto", true));
                        cmd.Parameters.Add(new cParameter("@Zahllastkonto", true));
                        cmd.Parameters.Add(new cParameter("@VerrechnungskontoFA", true));
                        if (kennziffer != null)
                            cmd.Parameters.Add(new cParameter("@Kennziffer", kennziffer));

                        Res.Nettobetrag = cHelper.Round(Res.Nettobetrag + cHelper.VarToDbl(cmd.ExecuteScalar()), 2);
                    }
                }
            }
            return Res;
        }

        /// <summary>
        /// Returns the Vorsteuer booked onto accounts flagged Nicht_Abziehbar_ReverseCharge. Per
        /// connection it first loads those account numbers, then for each account and table sums
        /// Vorsteuer of Kontotyp 0 postings with tax type 3 or 1 whose VSt_verbuchen_auf_Konto
        /// column points at that account and whose own account matches the Kennzahl selector. The
        /// number of queries grows with the number of flagged accounts.
        /// </summary>
        private double ermittleNichtAbzugsfaehigeVorsteuer_IG(cConnection[] conn, DateTime von, DateTime bis, bool stapelbuchungen, int land, int kennziffer, bool reverseChargeBauleistungen, bool habenseite, bool abschlussbuchungenNICHTberuecksichtigen)
        {
            double Res = 0;

            for (int i = 0; i <= conn.GetUpperBound(0); i++)
            {
                // A fresh DataTable per connection, since account numbers are read per database.
                DataTable dt = new DataTable();

                string cmdtext = string.Empty;
                if (_provider == cConnection.enProvider.Access)
                {
                    cmdtext = "SELECT Nr FROM Konten WHERE Nicht_Abziehbar_ReverseCharge=@Nicht_Abziehbar_ReverseCharge";
                }
                else
                {
                    cmdtext = "SELECT Nr FROM Konten WHERE Nicht_Abziehbar_ReverseCharge=@Nicht_Abziehbar_ReverseCharge AND " + mandantenEinschraenkungSQLServer("Konten");
                }

                using (cCommand cmd = new cCommand(cmdtext, conn[i]))
                {
                    cmd.Parameters.Add(new cParameter("@Nicht_Abziehbar_ReverseCharge", true));

                    DbDataReader rd = cmd.ExecuteReader();
                    // The reader is loaded into the DataTable and closed before the per-account
                    // queries reuse the same connection.
                    dt.Load(rd);
                    rd.Close();
                }

                // Kennzahl selector: on the Soll side 65 stands for 72, 73, 8 and 88, and 99 adds
                // 57, 48, 44 and 32 to those; on the Haben side only 99 is expanded, so 65 there
                // matches Kennzahl 65 itself. Any other value is matched literally, with the int
                // written into the SQL text.
                string kzSQL = string.Empty;
                if (habenseite == false)
                {
                    if (kennziffer == 65)
                    {
                        kzSQL = "(Konten.Umsatzsteuerkennzahl=72 OR Konten.Umsatzsteuerkennzahl=73 OR Konten.Umsatzsteuerkennzahl=8 OR Konten.Umsatzsteuerkennzahl=88)";
                    }
                    else if (kennziffer == 99)
                    {
                        kzSQL = "(Konten.Umsatzsteuerkennzahl=72 OR Konten.Umsatzsteuerkennzahl=73 Or Konten.Umsatzsteuerkennzahl=8 OR Konten.Umsatzsteuerkennzahl=88 OR Konten.Umsatzsteuerkennzahl=57 OR Konten.Umsatzsteuerkennzahl=48 OR Konten.Umsatzsteuerkennzahl=44 OR Konten.Umsatzsteuerkennzahl=32)";
                    }
                    else
                    {
                        kzSQL = "Konten.Umsatzsteuerkennzahl=" + kennziffer.ToString();
                    }
                }
                else
                {
                    if (kennziffer == 99)
                    {
                        kzSQL = "(Konten.Umsatzsteuerkennzahl=72 OR Konten.Umsatzsteuerkennzahl=73 Or Konten.Umsatzsteuerkennzahl=8 OR Konten.Umsatzsteuerkennzahl=88 OR Konten.Umsatzsteuerkennzahl=57 OR Konten.Umsatzsteuerkennzahl=48 OR Konten.Umsatzsteuerkennzahl=44 OR Konten.Umsatzsteuerkennzahl=32)";
                    }
                    else
                    {
                        kzSQL = "Konten.Umsatzsteuerkennzahl=" + kennziffer.ToString();
                    }
                }

                int loop = 0;
                if (stapelbuchungen) { loop = 2; } else { loop = 1; }
                StringBuilder sql = null;
                // One query per flagged account and table; with no flagged accounts the loop does
                // not run and the result stays 0.
                foreach (DataRow dr in dt.Rows)
                {
                    for (int j = 0; j < loop; j++)
                    {
                        string tabelle = j == 0 ? "Buchungen" : "Stapel_Buchungen";

                        if (habenseite == false)
                        {
                            sql = new StringBuilder();
                            sql.Append("SELECT SUM(Vorsteuer) AS mySum FROM ");
                            sql.Append(tabelle);
                            sql.Append(" INNER JOIN Konten ON ");
                            sql.Append(tabelle);
                            sql.Append(".Sollkonto=Konten.Nr WHERE ");
                            sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
                            if (j == 0)
                                sql.Append("EBBuchung=@EBBuchung AND ");
                            if (abschlussbuchungenNICHTberuecksichtigen)
                                sql.Append("SBBuchung=@SBBuchung AND ");
                            // Soll side: the account joined is the Sollkonto and the match is on
                            // SollVSt_verbuchen_auf_Konto.
                            sql.Append("SollUSt_Typ=@SollUSt_Typ AND Sollkonto_Typ=@Sollkonto_Typ AND Habenkonto_Typ<>Sollkonto_Typ AND Konten.Umsatzsteuerland=@Umsatzsteuerland AND ");
                            sql.Append(tabelle);
                            sql.Append(".SollVSt_verbuchen_auf_Konto=@Konto AND ");
                            sql.Append(kzSQL);
                            if (_provider == cConnection.enProvider.SQLServer)
                                sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                            using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                            {
                                cmd.Parameters.Add(new cParameter("@Startdatum", von));
                                cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                                if (j == 0)
                                    cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                                if (abschlussbuchungenNICHTberuecksichtigen)
                                    cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                                if (reverseChargeBauleistungen == true)
                                {
                                    cmd.Parameters.Add(new cParameter("@SollUSt_Typ", 3));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new cParameter("@SollUSt_Typ", 1));
                                }
                                cmd.Parameters.Add(new cParameter("@Sollkonto_Typ", 0));
                                cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                                // The account number comes from the loaded row, converted with
                                // cHelper.VarToInt.
                                cmd.Parameters.Add(new cParameter("@Konto", cHelper.VarToInt(dr["Nr"])));

                                DbDataReader rd = cmd.ExecuteReader();
                                // The single aggregate row is read and added to the running total.
                                while (rd.Read())
                                {
                                    Res = cHelper.Round(Res + cHelper.VarToDbl(rd["mySum"]), 2);
                                }
                                rd.Close();
                            }
                        }
                        else
                        {
                            // Haben side returns two rows through UNION ALL: the signed sum of
                            // rows whose SollVSt_verbuchen_auf_Konto matches, and the absolute sum
                            // of rows whose HabenVSt_verbuchen_auf_Konto matches. Values of −15
                            // and −40 give −15 + 40 = 25.
                            sql = new StringBuilder();
                            sql.Append("SELECT SUM(Vorsteuer) AS mySum FROM ");
                            sql.Append(tabelle);
                            sql.Append(" INNER JOIN Konten ON ");
                            sql.Append(tabelle);
                            sql.Append(".Habenkonto=Konten.Nr WHERE ");
                            sql.Append("(Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND ");
                            if (j == 0)
                                sql.Append("EBBuchung=@EBBuchung AND ");
                            if (abschlussbuchungenNICHTberuecksichtigen)
                                sql.Append("SBBuchung=@SBBuchung AND ");
                            sql.Append("HabenUSt_Typ=@HabenUst_Typ AND Habenkonto_Typ=@Habenkontotyp AND Habenkonto_Typ<>Sollkonto_Typ AND Konten.Umsatzsteuerland=@Umsatzsteuerland AND ");
                            sql.Append(tabelle);
                            sql.Append(".SollVSt_verbuchen_auf_Konto=@Konto AND ");
                            sql.Append(kzSQL);
                            if (_provider == cConnection.enProvider.SQLServer)
                                sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));
                            sql.Append(" UNION ALL ");
                            sql.Append("SELECT ABS(SUM(Vorsteuer)) AS mySum FROM ");
                            sql.Append(tabelle);
                            sql.Append(" INNER JOIN Konten ON ");
                            sql.Append(tabelle);
                            sql.Append(".Habenkonto=Konten.Nr WHERE ");
                            // Every placeholder in the second SELECT has its own name with suffix
                            // 2, and each gets its own parameter below.
                            sql.Append("(Belegdatum>=@Startdatum2 AND Belegdatum<=@Enddatum2) AND ");
                            if (j == 0)
                                sql.Append("EBBuchung=@EBBuchung2 AND ");
                            if (abschlussbuchungenNICHTberuecksichtigen)
                                sql.Append("SBBuchung=@SBBuchung2 AND ");
                            sql.Append("HabenUSt_Typ=@HabenUSt_Typ2 AND Habenkonto_Typ=@Habenkonto_Typ2 AND Habenkonto_Typ<>Sollkonto_Typ AND Konten.Umsatzsteuerland=@Umsatzsteuerland2 AND ");
                            sql.Append(tabelle);
                            sql.Append(".HabenVSt_verbuchen_auf_Konto=@Konto2 AND ");
                            sql.Append(kzSQL);
                            if (_provider == cConnection.enProvider.SQLServer)
                                sql.Append(" AND " + mandantenEinschraenkungSQLServer(tabelle));

                            using (cCommand cmd = new cCommand(sql.ToString(), conn[i]))
                            {
                                cmd.Parameters.Add(new cParameter("@Startdatum", von));
                                cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                                if (j == 0)
                                    cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                                if (abschlussbuchungenNICHTberuecksichtigen)
                                    cmd.Parameters.Add(new cParameter("@SBBuchung", false));
                                if (reverseChargeBauleistungen == true)
                                {
                                    cmd.Parameters.Add(new cParameter("@HabenUSt_Typ", 3));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new cParameter("@HabenUSt_Typ", 1));
                                }
                                cmd.Parameters.Add(new cParameter("@Habenkontotyp", 0));
                                cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", land));
                                cmd.Parameters.Add(new cParameter("@Konto", cHelper.VarToInt(dr["Nr"])));
                                cmd.Parameters.Add(new cParameter("@Startdatum2", von));
                                cmd.Parameters.Add(new cParameter("@Enddatum2", bis));
                                if (j == 0)
                                    cmd.Parameters.Add(new cParameter("@EBBuchung2", false));
                                if (abschlussbuchungenNICHTberuecksichtigen)
                                    cmd.Parameters.Add(new cParameter("@SBBuchung2", false));
                                if (reverseChargeBauleistungen == true)
                                {
                                    cmd.Parameters.Add(new cParameter("@HabenUSt_Typ2", 3));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new cParameter("@HabenUSt_Typ2", 1));
                                }
                                cmd.Parameters.Add(new cParameter("@Habenkonto_Typ2", 0));
                                cmd.Parameters.Add(new cParameter("@Umsatzsteuerland2", land));
                                cmd.Parameters.Add(new cParameter("@Konto2", cHelper.VarToInt(dr["Nr"])));

                                DbDataReader rd = cmd.ExecuteReader();
                                while (rd.Read())
                                {
                                    // Both UNION rows pass through this loop and are added.
                                    Res = cHelper.Round(Res + cHelper.VarToDbl(rd["mySum"]), 2);
                                }
                                rd.Close();
                            }
                        }
                    }
                }
            }
            // The total spans every connection, flagged account and table.
            return Res;
        }



        /// <summary>
        /// Builds the Mandant condition for SQL Server queries: tabelle Buchungen with Mandant 3
        /// gives Buchungen.Mandant = 3. The number is written into the text rather than bound as a
        /// parameter, and each caller adds the surrounding AND.
        /// </summary>
        private string mandantenEinschraenkungSQLServer(string tabelle)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(tabelle);
            sql.Append(".Mandant = ");
            sql.Append(_mandant.ToString());
            return sql.ToString();
        }

        #endregion
    }
}
