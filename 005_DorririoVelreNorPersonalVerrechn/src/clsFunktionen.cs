/*
 * Extension helpers that turn decimals and dates into text with fixed separators, pretty-print XML
 * documents or elements into indented strings, make text usable as a file name, and map month
 * numbers to German month names. Each formatter clones the current culture's format info and
 * overrides only the separator it needs. The thread's culture stays unchanged, while other culture
 * details still come from it.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
namespace Dorririo.VelreNor.PersonalVerrechnung.KommSt
{
    static class clsFunktionen
    {
        public static string fmtDec(this decimal value )
        {
            System.Globalization.NumberFormatInfo myNumberFormat = (System.Globalization.NumberFormatInfo)System.Globalization.NumberFormatInfo.CurrentInfo.Clone();
            myNumberFormat.NumberDecimalSeparator = ".";
            // "#0.00" always gives at least one integer digit and exactly two decimals with no
            // grouping, e.g. 1234.5 becomes "1234.50" and 0.456 becomes "0.46".
            return value.ToString("#0.00", myNumberFormat);
        }
        public static string fmtDatum(this DateTime value)
        {
            System.Globalization.DateTimeFormatInfo myDateTimeFormat = (System.Globalization.DateTimeFormatInfo)System.Globalization.DateTimeFormatInfo.CurrentInfo.Clone();
            myDateTimeFormat.DateSeparator = "-";
            // In a custom format, "/" is replaced by DateSeparator, so the result is
            // year-month-day joined by hyphens.
            return value.ToString("yyyy/MM/dd", myDateTimeFormat);
        }
        public static string fmtUhrzeit(this DateTime value)
        {
            System.Globalization.DateTimeFormatInfo myDateTimeFormat = (System.Globalization.DateTimeFormatInfo)System.Globalization.DateTimeFormatInfo.CurrentInfo.Clone();
            myDateTimeFormat.TimeSeparator = ":";
            // HH is the 24-hour clock, and each ":" is replaced by TimeSeparator, fixed here to a
            // colon.
            return value.ToString("HH:mm:ss", myDateTimeFormat);
        }
        public static string fmtJahrMonat(this DateTime value)
        {
            System.Globalization.DateTimeFormatInfo myDateTimeFormat = (System.Globalization.DateTimeFormatInfo)System.Globalization.DateTimeFormatInfo.CurrentInfo.Clone();
            myDateTimeFormat.DateSeparator = "-";
            return value.ToString("yyyy/MM", myDateTimeFormat);
        }
       
        public static string toMLString(this XmlDocument value)
        {
            StringBuilder strb = new StringBuilder();
            XmlWriterSettings xws = new XmlWriterSettings();
            xws.Indent = true;
            XmlWriter xw = XmlWriter.Create(strb, xws);
            value.WriteTo(xw);
            // Closing flushes the writer into the StringBuilder; reading it earlier could return
            // incomplete text.
            xw.Close();
            return strb.ToString();
        }
        public static string toMLString(this XmlElement value)
        {
            StringBuilder strb = new StringBuilder();
            XmlWriterSettings xws = new XmlWriterSettings();
            xws.Indent = true;
            XmlWriter xw = XmlWriter.Create(strb, xws);
            value.WriteTo(xw);
            xw.Close();
            return strb.ToString();
        }

        public static string toDateiName(this string value)
        {
            foreach (char c in Path.GetInvalidPathChars())
            {
                value = value.Replace(c, '_');
            }
            // The file-name set also contains the path separator '/', so "a/b" becomes "a_b"; a
            // null input throws on the first Replace.
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                value = value.Replace(c, '_');
            }
            return value;
        }
        public static string toMonatsBezeichnung(this int value, bool bKurz = false)
        {
            string[] ssmon = new string[] { "Jan", "Feb", "März", "Apr", "Mai", "Juni", "Juli", "Aug", "Sept", "Okt", "Nov", "Dez" };
            string[] slmon = new string[] { "Januar", "Februar", "März", "April", "Mai", "Juni", "Juli", "August", "September", "Oktober", "November", "Dezember" };
            // value must be 1 to 12, or the index throws; e.g. 9 gives "September", or "Sept" when
            // bKurz is true.
            return !bKurz ? slmon[value - 1] : ssmon[value - 1];
        }
    }
}
