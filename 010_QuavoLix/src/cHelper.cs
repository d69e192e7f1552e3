using System;
using System.Windows.Forms;
using QuavoLix.UI;

namespace QuavoLix
{
    internal sealed class cHelper
    {
        /// <summary>
        /// wandelt einen Objektwert in einen String um ohne Exceptions zu werfen
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string VarToString(object value)
        {
            // DBNull is checked alongside null so that database reads and missing values both give
            // an empty string rather than "DBNull".
            if (value == DBNull.Value)
                return string.Empty;
            if (value == null)
                return string.Empty;
            return value.ToString();
        }
        /// <summary>
        /// Wandelt einen Objektwert in DateTime um ohne Exceptions zu werfen
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime VarToDate(object value) 
        {
            // Null and DBNull return the OLE Automation base date, 30.12.1899 00:00, not
            // DateTime.MinValue; callers that test for "no date" must compare against
            // DateTime.FromOADate(0).
            if (value == null)
            { return DateTime.FromOADate(0); }
            if (value == DBNull.Value)
            { return DateTime.FromOADate(0); }
            DateTime dt;
            // If parsing fails, dt holds DateTime.MinValue, so unparsable text returns a different
            // value than null or DBNull. Parsing uses the current culture.
            DateTime.TryParse(value.ToString(), out dt);
            return dt;
        }
        /// <summary>
        /// Wandelt einen Objektwert in Integer um ohne Exceptions zu werfen
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int VarToInt(object value)
        {
            if (value == DBNull.Value)
            {
                return 0;
            }
            if (value == null)
            {
                return 0;
            }
            int iVal = 0;
            // Parsing goes through ToString, so a boxed double such as 3.5 or text beyond Int32
            // range yields 0 instead of being truncated or clamped.
            int.TryParse(value.ToString(), out iVal);
            return iVal;
        }
        /// <summary>
        /// Wandelt einen Objektwert in bool um ohne Exceptions zu werfen
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool VarToBool(object value)
        {
            if (value == DBNull.Value)
            {
                return false;
            }
            if (value == null)
            {
                return false;
            }
            bool bVal = false;
            // bool.TryParse accepts only "True"/"False" in any casing; a boxed numeric 1 or the
            // text "1" returns false.
            bool.TryParse(value.ToString(), out bVal);
            return bVal;
        }
        /// <summary>
        /// Wandelt einen Objektwert in Float umohne Exceptions zu werfen
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static float VarToFloat(object value)
        {
            if (value == DBNull.Value)
            {
                return 0;
            }
            if (value == null)
            {
                return 0;
            }
            float dVal = 0;
            // Parsing uses the current culture, so with a German culture "1.5" is read with "." as
            // a group separator rather than a decimal point.
            float.TryParse(value.ToString(), out dVal);
            return dVal;
        }
        /// <summary>
        /// Stellt fest, ob ein Datum OLEDB-konform ist und wandelt es um, wenn nicht
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime DateOLEDBCompliant(DateTime date)
        {
            //zurücksetzen der millisekunden, falls vorhanden
            date = new DateTime(date.Year, date.Month, date.Day
                               , date.Hour, date.Minute, date.Second
                               , date.Kind);

            // Milliseconds and ticks below one second are dropped while Kind is kept; for example
            // 12:30:45.678 becomes 12:30:45.000.
            return date;
        }
        /// <summary>
        /// Darstellen einer Fehlermeldung
        /// </summary>
        /// <param name="msg"></param>
        public static void ShowErrorMessage(string msg)
        {
            MessageBox.Show(msg, "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        /// <summary>
        /// Darstellen einer Fehlermeldung
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="ex"></param>
        public static void ShowErrorMessage(string msg, Exception ex)
        {
            // The dialog is disposed after closing because it is modal and created per call.
            using (frmErrorMessagebox _frm = new frmErrorMessagebox())
            {
                _frm.Fehlermeldung = msg;
                _frm.BehandelteException = ex;
                _frm.ShowDialog();
            }
        }
        /// <summary>
        /// ShowQuestionMessage
        /// </summary>
        public static DialogResult ShowQuestionMessage(string msg)
        {
            // Only DialogResult.Yes or DialogResult.No can be returned, since the dialog offers
            // only these two buttons.
            return MessageBox.Show(msg, "Frage", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
        /// <summary>
        /// Zeigt den Mauszeiger als Sanduhr
        /// </summary>
        /// <param name="show"></param>
        public static void WaitCursor(bool show)
        {
            // Cursor.Current applies only until the next mouse message or the end of the current
            // event handling, so each show=true should be paired with show=false.
            if (show) { System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor; }
            else { System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default; }
        }
    }
}
