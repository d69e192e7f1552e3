/*
 * Builds a SEPA credit-transfer file holding a single payment to a tax office, either as a UVA
 * payment or as a KU payment. Both public methods load the sender bank by the account's Banknr to
 * get its BIC. Each then builds a remittance text from period, amount in cents and a suffix, adds
 * one batch with category code TAXS, writes the file with ToFileRB71 and returns that result.
 */
using QuavoLix;
using ZaldeVel.SepaObjects;
using System;
using System.Linq;
using System.Text;

namespace PribeRel.SEPA
{
    public class cSEPAFinanzamtUeberweisungAktion
    {
        public enum enUeberweisungTyp
        {
            UVA,
            Kammerumlage
        }

        #region METHODS
        /// <summary>
        /// The amount sent is betrag minus gutschrift, rounded to two places, while the remittance
        /// text carries betrag itself in cents.
        /// </summary>
        public bool ExportierenUVA(string dateiname, double betrag, double gutschrift, DateTime uvaVon, DateTime uvaBis, DateTime durchfuehrungsdatum, cSachkonto bankkonto, cFinanzamt finanzamt, string steuernummer)
        {
            var sepa1 = new SepaCreditTransfer();

            cBank bank = new cBank(bankkonto.ConnectionString, bankkonto.Provider);
            System.Collections.Specialized.ListDictionary values = new System.Collections.Specialized.ListDictionary();
            values.Add("Nr", cHelper.VarToInt(bankkonto.Banknr));
            bank.LoadFromDB(null, values);

            // The loaded BIC serves both as SenderId and as the payer's BIC in the batch.
            sepa1.SenderId = bank.BIC;

            StringBuilder UVAZeitraum = new StringBuilder();

            // For a single month the text is the two-digit year plus the two-digit month, for
            // example year ending 25 and month 4 give 2504. For a range it is the first month, a
            // dash, the last month and the four-digit year, for example 01-03 followed by the
            // year.
            if (uvaVon.Month.Equals(uvaBis.Month))
            {
                UVAZeitraum.Append(uvaVon.Year.ToString().Substring(2, 2));
                UVAZeitraum.Append(string.Format("{0:0#}", uvaVon.Month));
            }
            else
            {
                UVAZeitraum.Append(string.Format("{0:0#}", uvaVon.Month));
                UVAZeitraum.Append("-");
                UVAZeitraum.Append(string.Format("{0:0#}", uvaBis.Month));
                UVAZeitraum.Append(uvaBis.Year.ToString());
            }

            UVAZeitraum.Append("+");
            // betrag 123.45 becomes 12345, so the text reads for example 2504+12345U.
            UVAZeitraum.Append(cHelper.Round(betrag * 100, 2).ToString());
            UVAZeitraum.Append("U");

            sepa1.AddBatchWithPaymentCategoryCode(toShortGuid(Guid.NewGuid()),
                           durchfuehrungsdatum,
                           bankkonto.Kontoinhaber_Zeile1,
                           bankkonto.IBAN.Replace(" ", ""),
                           bank.BIC,
                           steuernummer,
                           "EUR",
                           cHelper.Round(betrag - gutschrift, 2),
                           finanzamt.Finanzamt,
                           finanzamt.IBAN.Replace(" ", ""),
                           finanzamt.BIC,
                           UVAZeitraum.ToString(),
                           "TAXS");

            var ok = false;

            ok = sepa1.ToFileRB71(dateiname);

            return ok;

        }

        /// <summary>
        /// Uses the same steps as ExportierenUVA, except that the period comes from the month of
        /// erklaerungDatum and the suffix is KU.
        /// </summary>
        public bool ExportierenKU(string dateiname, double betrag, double gutschrift, DateTime erklaerungDatum, DateTime durchfuehrungsdatum, cSachkonto bankkonto, cFinanzamt finanzamt, string steuernummer)
        {
            var sepa1 = new SepaCreditTransfer();

            cBank bank = new cBank(bankkonto.ConnectionString, bankkonto.Provider);
            System.Collections.Specialized.ListDictionary values = new System.Collections.Specialized.ListDictionary();
            values.Add("Nr", cHelper.VarToInt(bankkonto.Banknr));
            bank.LoadFromDB(null, values);

            sepa1.SenderId = bank.BIC;

            StringBuilder UVAZeitraum = new StringBuilder();

            UVAZeitraum.Append(erklaerungDatum.Year.ToString().Substring(2, 2));
            // Only quarter-end months add a range, for example month 6 adds 04/06 after the
            // two-digit year. Any other month adds nothing, leaving only the year in front of the
            // +.
            switch (erklaerungDatum.Month)
            {
                case 3:
                    UVAZeitraum.Append("01/03");
                    break;
                case 6:
                    UVAZeitraum.Append("04/06");
                    break;
                case 9:
                    UVAZeitraum.Append("07/09");
                    break;
                case 12:
                    UVAZeitraum.Append("10/12");
                    break;
            }

            UVAZeitraum.Append("+");
            UVAZeitraum.Append(cHelper.Round(betrag * 100, 2).ToString());
            UVAZeitraum.Append("KU");

            sepa1.AddBatchWithPaymentCategoryCode(toShortGuid(Guid.NewGuid()),
                           durchfuehrungsdatum,
                           bankkonto.Kontoinhaber_Zeile1,
                           bankkonto.IBAN.Replace(" ", ""),
                           bank.BIC,
                           steuernummer,
                           "EUR",
                           cHelper.Round(betrag - gutschrift, 2),
                           finanzamt.Finanzamt,
                           finanzamt.IBAN.Replace(" ", ""),
                           finanzamt.BIC,
                           UVAZeitraum.ToString(),
                           "TAXS");

            var ok = false;

            ok = sepa1.ToFileRB71(dateiname);

            return ok;
        }
        #endregion

        /// <summary>
        /// Builds the same 22-character Base64 id as the export action, with the two padding
        /// characters of the 24-character encoding removed.
        /// </summary>
        private string toShortGuid(Guid newGuid)
        {
            string encoded = Convert.ToBase64String(newGuid.ToByteArray());
            return encoded.Substring(0, 22);
        }
    }
}
