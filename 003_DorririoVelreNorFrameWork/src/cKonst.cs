/*
 * Collects shared constants: line break strings, a null character, a default font, format strings
 * for numbers, currency, dates and percentages, German month and weekday names, two fixed dates
 * and four fixed colors. The format methods build custom numeric format strings in which commas
 * group thousands and zeros force digits. A count of decimal places of zero or less produces a
 * format with no decimal part.
 */
using System;
using System.Drawing;

namespace Dorririo.VelreNor.FrameWork
{
    static public class cKonst
    {
        public const string Zeilenumbruch = "\r\n";
        public const string vbCr = "\r";
        public const string vbLf = "\n";
        public const string vbCrLf = "\r\n";

        public static Char NullChar = Convert.ToChar(0);

        /// <summary>
        /// One Font instance is shared by every user of this field, so no user may dispose it.
        /// </summary>
        public static Font StandardSchrift = new Font("Tahoma", 8.25f);

        public static class cFormate
        {
            static public string Zahlen(int pKommastellen = 2)
            {
                // Example: Zahlen(2) yields "###,###,###,###,###,##0.00", so 1234.5 formats as
                // 1,234.50, using the current culture's separators.
                if (pKommastellen > 0)
                    return "###,###,###,###,###,##0." + new string('0', pKommastellen);
                else
                    return "###,###,###,###,###,##0";
            }
            //--------------------------------------------------------------------------------
            static public string Währung(int pKommastellen = 2)
            {
                // The euro sign is quoted, so it is written as a literal after a space.
                if (pKommastellen > 0)
                    return "###,###,###,###,###,##0." + new string('0', pKommastellen) + " '€'";
                else
                    return "###,###,###,###,###,##0 '€'";
            }
            //--------------------------------------------------------------------------------
            static public string Datum
            {
                get
                {
                    return "dd.MM.yyyy";
                }
            }
            //--------------------------------------------------------------------------------
            static public string Prozent(int pKommastellen = 2)
            {
                // The percent sign is quoted as a literal, so the value is not multiplied by 100:
                // 12.5 formats as 12.50 %.
                if (pKommastellen > 0)
                    return "##0." + new string('0', pKommastellen) + " '%'";
                else
                    return "0 '%'";
            }
            //--------------------------------------------------------------------------------
        }

        public static class cDatum
        {
            public static string MonatName(int pMonat)
            {
                // pMonat runs from 1 to 12; any other value throws IndexOutOfRangeException.
                return new string[] { "Jänner", "Februar", "März", "April", "Mai", "Juni", "Juli", "August", "September", "Oktober", "November", "Dezember" }[pMonat - 1];
            }
            //--------------------------------------------------------------------------------
            public static string MonatName_Kurz(int pMonat)
            {
                return new string[] { "Jan", "Feb", "Mar", "Apr", "Mai", "Jun", "Jul", "Aug", "Sep", "Okt", "Nov", "Dez" }[pMonat - 1];
            }
            //--------------------------------------------------------------------------------
            public static string TagName(DayOfWeek pTag)
            {
                // DayOfWeek numbers Sunday as 0, which is why the list starts with Sunday.
                return new string[] { "Sonntag", "Montag", "Dienstag", "Mittwoch", "Donnerstag", "Freitag", "Samstag" }[(int)pTag];
            }
            //--------------------------------------------------------------------------------
            public static string TagName_Kurz(DayOfWeek pTag)
            {
                return new string[] { "So", "Mo", "Di", "Mi", "Do", "Fr", "Sa" }[(int)pTag];
            }
            //--------------------------------------------------------------------------------
            public static DateTime Null = new DateTime(1899, 12, 30);
            public static DateTime Laufend = new DateTime(2100, 12, 31);
            //--------------------------------------------------------------------------------
        }

        public static class cFarben
        {
            public static class Quaviro
            {
                public static Color DunkelRot = Color.FromArgb(139, 3, 4);
                public static Color DunkelBlau = Color.FromArgb(0, 85, 143);
                public static Color HellRot = Color.FromArgb(237, 217, 218);
                public static Color HellBlau = Color.FromArgb(205, 239, 251);
            }
            //--------------------------------------------------------------------------------            
        }
    }
}
