using System;
using System.Globalization;
using System.Text;

namespace ZaldeVel.SepaObjects
{
    /// <summary>
    /// Formats and character cleaning shared by the credit-transfer and direct-debit writers.
    /// </summary>
    static class SepaShared
    {
        // SEPA basic Latin character set
        private const string cSepaCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789/-?:().,'+ ";
        // Names may also carry umlauts, sharp s and ampersand
        private const string cSepaNameCharacters = cSepaCharacters + "ÄÖÜäöüß&";

        public static string GetSepaDateString(DateTime date)
        {
            return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public static string GetSepaDateTimeString(DateTime date)
        {
            return date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string GetSepaDoubleString(double amount)
        {
            return Math.Round(amount, 2).ToString("0.00", CultureInfo.InvariantCulture);
        }

        public static string GetDirectDebitSequenceString(SepaDirectDebitSequenceType sequenceType)
        {
            return sequenceType.ToString();
        }

        public static string RemoveInvalidCharacters(string text)
        {
            return Keep(text, cSepaNameCharacters);
        }

        public static string RemoveInvalidCharactersEndToEndId(string text)
        {
            return Keep(text, cSepaCharacters);
        }

        private static string Keep(string text, string allowed)
        {
            if (text == null)
            {
                return String.Empty;
            }
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (allowed.IndexOf(c) >= 0)
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
