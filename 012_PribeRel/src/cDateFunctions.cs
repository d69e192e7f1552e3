/*
 * Static helpers for working with a date range given as a start and end (von/bis): finding the
 * year a month number falls in, converting between Austrian German month names and numbers,
 * splitting the gap between two dates into years, months and days, quarter lookups, the current
 * week number, range checks, and a database lookup of a range number. The methods share no state
 * and can be called in any order.
 */
using QuavoLix;
using System;

namespace PribeRel
{
    public class cDateFunctions
    {
        /// <summary>
        /// Same logic as the DateTime overload below, with the range read from db.EinstellungVon
        /// and db.EinstellungBis.
        /// </summary>
        public static int GetYearToMonth(int month, SMSDatenbank db)
        {
            if (db.EinstellungVon.Year == db.EinstellungBis.Year)
            {
                return db.EinstellungBis.Year;
            }

            for (int i = db.EinstellungVon.Month; i <= 12; i++)
            {
                if (i == month)
                {
                    return db.EinstellungVon.Year;
                }
            }

            for (int i = 1; i <= db.EinstellungBis.Month; i++)
            {
                if (i == month)
                {
                    return db.EinstellungBis.Year;
                }
            }

            return db.EinstellungBis.Year;
        }

        /// <summary>
        /// Assigns a month number to a year in a range that crosses at most one year boundary. For
        /// von = Jul 2023 and bis = Jun 2024, month 9 is found by the first loop (7..12) and gives
        /// 2023. Month 3 is found by the second loop (1..6) and gives 2024. A month in neither
        /// span, such as 5 for Jul 2023 to Mar 2024, falls through to bis.Year. When both dates
        /// share a year, the month is ignored.
        /// </summary>
        public static int GetYearToMonth(int month, DateTime von, DateTime bis)
        {
            if (von.Year == bis.Year)
            {
                return bis.Year;
            }

            for (int i = von.Month; i <= 12; i++)
            {
                if (i == month)
                {
                    return von.Year;
                }
            }

            for (int i = 1; i <= bis.Month; i++)
            {
                if (i == month)
                {
                    return bis.Year;
                }
            }

            return bis.Year;
        }

        /// <summary>
        /// Uses the Austrian "Jänner" for January. Any value outside 1 to 12 gives an empty string.
        /// </summary>
        public static string Getmonthname(int month)
        {
            switch (month)
            {
                case 1:
                    return "Jänner";
                case 2:
                    return "Februar";
                case 3:
                    return "März";
                case 4:
                    return "April";
                case 5:
                    return "Mai";
                case 6:
                    return "Juni";
                case 7:
                    return "Juli";
                case 8:
                    return "August";
                case 9:
                    return "September";
                case 10:
                    return "Oktober";
                case 11:
                    return "November";
                case 12:
                    return "Dezember";
            }

            return string.Empty;
        }
        /// <summary>
        /// Inverse of Getmonthname: an exact, case-sensitive match on those names. Any other text,
        /// including null, gives 0.
        /// </summary>
        public static int Getmonthnumber(string month)
        {
            switch (month)
            {
                case "Jänner":
                    return 1;
                case "Februar":
                    return 2;
                case "März":
                    return 3;
                case "April":
                    return 4;
                case "Mai":
                    return 5;
                case "Juni":
                    return 6;
                case "Juli":
                    return 7;
                case "August":
                    return 8;
                case "September":
                    return 9;
                case "Oktober":
                    return 10;
                case "November":
                    return 11;
                case "Dezember":
                    return 12;
            }

            return 0;
        }

        /// <summary>
        /// Swaps the dates so d1 is the later one, then counts whole months and borrows days when
        /// the later day-of-month is smaller.
        /// </summary>
        public static void TimeSpanToDate(DateTime d1, DateTime d2, out int years, out int months, out int days)
        {
            if (d1 < d2)
            {
                DateTime d3 = d2; d2 = d1; d1 = d3;
            }
            months = 12 * (d1.Year - d2.Year) + (d1.Month - d2.Month);
            if (d1.Day < d2.Day)
            {
                months--;
                // Worked example: d2 = 31 Jan 2024 and d1 = 1 Mar 2024 give months 2, reduced to
                // 1. Days are then 31 - 31 + 1 = 1, so the result is 0 years, 1 month and 1 day.
                days = DateTime.DaysInMonth(d2.Year, d2.Month) - d2.Day + d1.Day;
            }
            else
            {
                days = d1.Day - d2.Day;
            }
            // Integer division splits the month total, so 14 months become 1 year and 2 months.
            years = months / 12;
            months = months - (years * 12);
        }


        /// <summary>
        /// Maps months 1-3, 4-6, 7-9 and 10-12 to quarters 1 to 4.
        /// </summary>
        public static int QuartalZuDatum(DateTime datum)
        {
            if (datum.Month >= 1 && datum.Month <= 3)
            {
                return 1;
            }
            else if (datum.Month >= 4 && datum.Month <= 6)
            {
                return 2;
            }
            else if (datum.Month >= 7 && datum.Month <= 9)
            {
                return 3;
            }
            else if (datum.Month >= 10 && datum.Month <= 12)
            {
                return 4;
            }


            return -1;
        }

        /// <summary>
        /// Returns the last calendar day of the quarter containing monat in year jahr, for example
        /// 30 Jun for monat 5. A month outside 1 to 12 gives null.
        /// </summary>
        public static DateTime? LetzterTagDesQuartals(int jahr , int monat)
        {
            if (monat >= 1 && monat <= 3)
            {
                return new DateTime(jahr, 3, DateTime.DaysInMonth(jahr, 3));
            }
            else if (monat >= 4 && monat <= 6)
            {
                return new DateTime(jahr, 6, DateTime.DaysInMonth(jahr, 6)); 
            }
            else if (monat >= 7 && monat <= 9)
            {
                return new DateTime(jahr, 9, DateTime.DaysInMonth(jahr, 9)); 
            }
            else if (monat >= 10 && monat <= 12)
            {
                return new DateTime(jahr, 12, DateTime.DaysInMonth(jahr, 12));
            }

            return null;
        }


        /// <summary>
        /// Uses the current thread's culture calendar, with weeks starting on Monday and week 1
        /// being the first week that has at least four days in the new year.
        /// </summary>
        public static int GetCurrentWeekNumber()
        {
            return cHelper.VarToInt(System.Threading.Thread.CurrentThread.CurrentCulture.Calendar.GetWeekOfYear(DateTime.Now, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday));
        }

        /// <summary>
        /// Both ends are inclusive, so a dt exactly equal to einstellungBis, including its time
        /// part, counts as inside.
        /// </summary>
        public static bool DatumInnerhalbWirtschaftsjahr(DateTime dt, DateTime einstellungVon, DateTime einstellungBis)
        {
            if (dt >= einstellungVon && dt <= einstellungBis)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// True only when the whole period zrVon..zrBis lies within the range, with both ends
        /// inclusive.
        /// </summary>
        public static bool ZeitraumInnerhalbWirtschaftsjahr(DateTime zrVon, DateTime zrBis, DateTime einstellungVon, DateTime einstellungBis)
        {
            if (zrVon >= einstellungVon && zrBis <= einstellungBis)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds the Nr of the Wirtschaftsjahre row for this mandant whose inclusive Von..Bis
        /// contains datum. ExecuteScalar yields the first column of the first row, and
        /// cHelper.VartoIntNull converts it into the nullable result.
        /// </summary>
        public static int? WirtschaftsjahrNrZuDatumSQLServer(DateTime datum, int mandant, RalvaFen.cConnection conn)
        {
            using (RalvaFen.cCommand cmd = new RalvaFen.cCommand("SELECT Nr FROM Wirtschaftsjahre WHERE Mandant=@Mandant AND (@Datum BETWEEN Von AND Bis)", conn))
            {
                cmd.Parameters.Add(new RalvaFen.cParameter("@Mandant", mandant));
                cmd.Parameters.Add(new RalvaFen.cParameter("@Datum", datum));

                return cHelper.VartoIntNull(cmd.ExecuteScalar()); 
            }
        }
    }
}
