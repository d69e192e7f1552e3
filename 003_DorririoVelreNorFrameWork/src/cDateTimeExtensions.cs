/*
 * DateTime helpers that move a date to a weekday in its week or to the start or end of its month
 * or year, and that encode it as a year-month number. A small wrapper class renders a date as
 * month name plus year.
 */
using System;
using System.Data.SqlTypes;
using System.Globalization;

namespace Dorririo.VelreNor.FrameWork
{
    public static class cDateTimeExtensions
    {
        /// <summary>
        /// Uses only the date part and treats Sunday as day 0, so the result lies in the
        /// Sunday-to-Saturday week of the reference date: from a Wednesday (3), Monday (1) is 2
        /// days back and Friday (5) is 2 days ahead.
        /// </summary>
        public static DateTime Wochentag_Datum(this DateTime referenceDate, System.DayOfWeek dayOfWeek, CultureInfo culture = null)
        {
            if (culture == null) culture = CultureInfo.CurrentCulture;
            referenceDate = referenceDate.Date;
            if (dayOfWeek == referenceDate.DayOfWeek)
                return referenceDate;

            if (dayOfWeek < referenceDate.DayOfWeek)
                return referenceDate.AddDays((int)dayOfWeek - (int)referenceDate.DayOfWeek);
            else
                return referenceDate.AddDays((int)dayOfWeek - (int)referenceDate.DayOfWeek);
        }
        public static int Tage_im_Monat(this DateTime referenceDate)
        {
            return DateTime.DaysInMonth(referenceDate.Year, referenceDate.Month);
        }
        public static DateTime MonatsBeginn(this DateTime referenceDate)
        {
            return new DateTime(referenceDate.Year, referenceDate.Month, 1);
        }
        /// <summary>
        /// The day comes from DaysInMonth, so February gives 28 or 29 by leap year, and the time of
        /// day is dropped.
        /// </summary>
        public static DateTime MonatsEnde(this DateTime referenceDate)
        {
            return new DateTime(referenceDate.Year, referenceDate.Month, DateTime.DaysInMonth(referenceDate.Year, referenceDate.Month));
        }
        public static bool bMonatsEnde(this DateTime referenceDate)
        {
            return DateTime.DaysInMonth(referenceDate.Year, referenceDate.Month) == referenceDate.Day;
        }
        public static DateTime JahresBeginn(this DateTime referenceDate)
        {
            return new DateTime(referenceDate.Year, 1, 1);
        }
        public static DateTime JahresEnde(this DateTime referenceDate)
        {

            return new DateTime(referenceDate.Year, 12, 31);
        }
        /// <summary>
        /// Yields year*100 + month, a six-digit yyyymm number; toDate in the object extensions
        /// reads values of this form back as the first of that month.
        /// </summary>
        public static Int32 LongDatum(this DateTime referenceDate)
        {
            return referenceDate.Year * 100 + referenceDate.Month;
        }

        public static clDatumText DatumText(this DateTime referenceDate)
        {
            return new clDatumText(referenceDate);

        }
    }
    public class clDatumText
    {
        private DateTime Datum = cKonst.cDatum.Null;

        public clDatumText(DateTime pDatum)
        {
            Datum = pDatum;
        }

        /// <summary>
        /// Joins the name that cKonst.cDatum.MonatName returns for the month number with a space
        /// and the year.
        /// </summary>
        public string Monat_Jahr
        {
            get { return cKonst.cDatum.MonatName(Datum.Month) + " " + Datum.Year.ToString(); }
        }
    }
}
