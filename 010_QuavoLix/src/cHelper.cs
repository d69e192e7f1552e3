using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Globalization;
using System.Windows.Forms;
using QuavoLix.UI;
using RalvaFen;

namespace QuavoLix
{
    public sealed class cHelper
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

        #region Konvertierungen
        /// <summary>
        /// Wandelt einen Objektwert in Double um ohne Exceptions zu werfen
        /// </summary>
        public static double VarToDbl(object value)
        {
            if (value == DBNull.Value || value == null)
            {
                return 0;
            }
            double dVal = 0;
            double.TryParse(value.ToString(), out dVal);
            return dVal;
        }

        /// <summary>
        /// Wandelt einen Objektwert in Short um ohne Exceptions zu werfen
        /// </summary>
        public static short VarToShort(object value)
        {
            if (value == DBNull.Value || value == null)
            {
                return 0;
            }
            short sVal = 0;
            short.TryParse(value.ToString(), out sVal);
            return sVal;
        }

        /// <summary>
        /// Wandelt einen Objektwert in int? um, null bzw. DBNull ergeben null
        /// </summary>
        public static int? VartoIntNull(object value)
        {
            if (value == DBNull.Value || value == null)
            {
                return null;
            }
            return VarToInt(value);
        }

        /// <summary>
        /// Wandelt einen Objektwert in short? um, null bzw. DBNull ergeben null
        /// </summary>
        public static short? VarToShortNull(object value)
        {
            if (value == DBNull.Value || value == null)
            {
                return null;
            }
            return VarToShort(value);
        }

        /// <summary>
        /// Wandelt einen Objektwert in double? um, null bzw. DBNull ergeben null
        /// </summary>
        public static double? VarToDblNull(object value)
        {
            if (value == DBNull.Value || value == null)
            {
                return null;
            }
            return VarToDbl(value);
        }

        /// <summary>
        /// Wandelt einen Objektwert in bool? um, null bzw. DBNull ergeben null
        /// </summary>
        public static bool? VarToBoolNull(object value)
        {
            if (value == DBNull.Value || value == null)
            {
                return null;
            }
            return VarToBool(value);
        }

        /// <summary>
        /// Wandelt einen Objektwert in DateTime? um, null bzw. DBNull ergeben null
        /// </summary>
        public static DateTime? VarToDateNull(object value)
        {
            if (value == DBNull.Value || value == null)
            {
                return null;
            }
            return VarToDate(value);
        }

        /// <summary>
        /// Kaufmännisches Runden auf die angegebenen Nachkommastellen
        /// </summary>
        public static double Round(double value, int nachkommastellen)
        {
            return (double)Math.Round((decimal)value, nachkommastellen, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Prüft ob ein Text eine Zahl ist
        /// </summary>
        public static bool IsNumeric(string value)
        {
            double dVal;
            return double.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out dVal);
        }

        /// <summary>
        /// Aktuelle Zeit ohne Millisekunden
        /// </summary>
        public static DateTime NowOLEDBCompliant()
        {
            return DateOLEDBCompliant(DateTime.Now);
        }

        /// <summary>
        /// Baut eine Adresszeile aus den nicht leeren Adressteilen, z.B. "Firma, Zusatz, Straße, A-1010 Wien"
        /// </summary>
        public static string ErstelleAdresszeilenString(string firmenname, string zusatz, string strasse, string land, string plz, string ort)
        {
            List<string> teile = new List<string>();
            foreach (string teil in new string[] { firmenname, zusatz, strasse })
            {
                if (!string.IsNullOrWhiteSpace(teil))
                    teile.Add(teil.Trim());
            }
            string plzOrt = ((string.IsNullOrWhiteSpace(land) ? "" : land.Trim() + "-") + (plz ?? "").Trim() + " " + (ort ?? "").Trim()).Trim();
            if (plzOrt.Length > 0 && plzOrt != "-")
                teile.Add(plzOrt);
            return string.Join(", ", teile);
        }

        /// <summary>
        /// Liefert true für UVA-Kennzahlen, deren Steuer als Gegenkennzahl auch Vorsteuer ist
        /// (Reverse Charge, Steuerschuld, innergemeinschaftlicher Erwerb)
        /// </summary>
        public static bool IsUVAKZSpezial(int kennzahl, bool oesterreich)
        {
            if (oesterreich)
                return Array.IndexOf(new int[] { 57, 48, 32, 44, 8, 10, 72, 73, 75, 88 }, kennzahl) >= 0;
            return Array.IndexOf(new int[] { 46, 84, 73, 52, 89, 97, 93, 95 }, kennzahl) >= 0;
        }
        #endregion

        #region SQL-Formatierung
        /// <summary>
        /// Ein Feld in einer Berechnung, NULL zählt als 0
        /// </summary>
        public static string DBZahlToSQL(string feld, cConnection.enProvider provider = cConnection.enProvider.Access)
        {
            if (provider == cConnection.enProvider.Access)
                return "IIf(IsNull(" + feld + "), 0, " + feld + ")";
            return "ISNULL(" + feld + ", 0)";
        }

        /// <summary>
        /// Zahl als SQL-Text mit Dezimalpunkt
        /// </summary>
        public static string FormatDoubleToDatenbankString(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Zahl als SQL-Text für eine Berechnung, negative Zahlen in Klammern (z.B. "Haben - (-5.5)")
        /// </summary>
        public static string DoubleToSQLStringFuerBerechnung(double value)
        {
            if (value < 0)
                return "(" + FormatDoubleToDatenbankString(value) + ")";
            return FormatDoubleToDatenbankString(value);
        }

        /// <summary>
        /// Datum als SQL-Literal
        /// </summary>
        public static string FormatDateTimeToDatenbankString(DateTime value, cConnection.enProvider provider = cConnection.enProvider.Access)
        {
            if (provider == cConnection.enProvider.Access)
                return value.ToString("#MM/dd/yyyy HH:mm:ss#", CultureInfo.InvariantCulture);
            return value.ToString("'yyyy-MM-ddTHH:mm:ss'", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Wahrheitswert als SQL-Literal (Access: -1/0, SQL Server: 1/0)
        /// </summary>
        public static string BoolToDatenbankBool(bool value, cConnection.enProvider provider)
        {
            if (!value)
                return "0";
            return provider == cConnection.enProvider.Access ? "-1" : "1";
        }
        #endregion

        #region Connectionstrings
        private const string pwMandantendatenbank = "<MANDANTENDATENBANK_PASSWORT>";
        private const string pwProgrammdatenbank = "<PROGRAMMDATENBANK_PASSWORT>";

        /// <summary>
        /// ConnectionString zu einer Access-Datenbank mit Kennwort
        /// </summary>
        public static string AccessConnectionstring(string datenbank, string kennwort)
        {
            return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + datenbank + ";Jet OLEDB:Database Password=" + kennwort;
        }

        /// <summary>
        /// ConnectionString zu einer Access-Programmdatenbank
        /// </summary>
        public static string BuildConnectionString(string datenbank)
        {
            return AccessConnectionstring(datenbank, pwProgrammdatenbank);
        }

        /// <summary>
        /// ConnectionString zu einer Access-Mandantendatenbank
        /// </summary>
        public static string BuildMandantConnectionString(string datenbank)
        {
            return AccessConnectionstring(datenbank, pwMandantendatenbank);
        }

        /// <summary>
        /// ConnectionString zu einer Access-Datenbank ohne Kennwort
        /// </summary>
        public static string BuildConnectionStringWithoutPassword(string datenbank)
        {
            return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + datenbank;
        }

        /// <summary>
        /// ConnectionString zu einer SQL Server-Datenbank, ohne Benutzer mit Windows-Anmeldung
        /// </summary>
        public static string SqlConnectionstring(string server, string datenbank, string benutzer, string kennwort)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder["Data Source"] = server;
            builder["Initial Catalog"] = datenbank;
            if (string.IsNullOrEmpty(benutzer))
            {
                builder["Integrated Security"] = "SSPI";
            }
            else
            {
                builder["User ID"] = benutzer;
                builder["Password"] = kennwort;
            }
            return builder.ConnectionString;
        }
        #endregion

        #region Datenbankabfragen
        /// <summary>
        /// Ermittelt den MAX-Wert eines Feldes einer Tabelle, 0 bei einer leeren Tabelle
        /// </summary>
        public static int ErmittleMaxNrZuTabelle(cConnection conn, string tabelle, string feld, DbTransaction trans = null)
        {
            return VarToInt(cFunction.ErmittleMaxNrZuTabelle(conn, tabelle, feld, trans));
        }

        /// <summary>
        /// Liest den Wert eines Feldes der ersten Zeile, where z.B. " WHERE Nr=5"
        /// </summary>
        public static object GetFieldFromTable(string feld, string tabelle, string where, cConnection conn, DbTransaction trans = null)
        {
            using (cCommand cmd = new cCommand("SELECT " + feld + " FROM " + tabelle + where, conn, trans))
            {
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Prüft ob die Tabelle in der Datenbank existiert
        /// </summary>
        public static bool TableExist(string tabelle, cConnection conn, DbTransaction trans = null)
        {
            if (conn.Provider == cConnection.enProvider.Access)
            {
                return ((OleDbConnection)conn.Connection).GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, tabelle, "TABLE" }).Rows.Count > 0;
            }
            using (cCommand cmd = new cCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME=@Tabelle", conn, trans))
            {
                cmd.Parameters.Add(new cParameter("@Tabelle", tabelle));
                return VarToInt(cmd.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// Prüft ob die Tabelle in der Datenbank existiert (eigene Verbindung)
        /// </summary>
        public static bool TableExist(string tabelle, string connectionstring, cConnection.enProvider provider)
        {
            using (cConnection conn = new cConnection(provider, connectionstring))
            {
                conn.Open();
                return TableExist(tabelle, conn);
            }
        }

        /// <summary>
        /// Prüft ob die Spalte in der Tabelle existiert
        /// </summary>
        public static bool ColumnExist(string tabelle, string spalte, cConnection conn, DbTransaction trans = null)
        {
            if (conn.Provider == cConnection.enProvider.Access)
            {
                return ((OleDbConnection)conn.Connection).GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, tabelle, spalte }).Rows.Count > 0;
            }
            using (cCommand cmd = new cCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=@Tabelle AND COLUMN_NAME=@Spalte", conn, trans))
            {
                cmd.Parameters.Add(new cParameter("@Tabelle", tabelle));
                cmd.Parameters.Add(new cParameter("@Spalte", spalte));
                return VarToInt(cmd.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// Prüft ob die Spalte in der Tabelle existiert (eigene Verbindung)
        /// </summary>
        public static bool ColumnExist(string tabelle, string spalte, string connectionstring, cConnection.enProvider provider)
        {
            using (cConnection conn = new cConnection(provider, connectionstring))
            {
                conn.Open();
                return ColumnExist(tabelle, spalte, conn);
            }
        }

        /// <summary>
        /// Erstellt eine Fremdschlüssel-Beziehung von tabelle.feld auf fremdtabelle.fremdfeld,
        /// wahlweise mit Aktualisierungs- und Löschweitergabe
        /// </summary>
        public static void BeziehungErstellen(string name, string tabelle, string fremdtabelle, string feld, string fremdfeld,
            bool aktualisierungsweitergabe, bool loeschweitergabe, cConnection conn, DbTransaction trans = null)
        {
            string sql = "ALTER TABLE [" + tabelle + "] ADD CONSTRAINT [" + name + "] FOREIGN KEY ([" + feld + "]) REFERENCES [" + fremdtabelle + "] ([" + fremdfeld + "])";
            if (aktualisierungsweitergabe)
                sql += " ON UPDATE CASCADE";
            if (loeschweitergabe)
                sql += " ON DELETE CASCADE";
            using (cCommand cmd = new cCommand(sql, conn, trans))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Löscht die Einstellungen eines Mandanten aus allen Tabellen der Einstellungendatenbank, die eine Spalte Mandant haben
        /// </summary>
        public static void LoeschenEinstellungen(string einstellungenConnectionstring, string connectionstring, cConnection.enProvider provider, int mandant)
        {
            using (cConnection conn = new cConnection(provider, einstellungenConnectionstring))
            {
                conn.Open();
                List<string> tabellen = new List<string>();
                if (provider == cConnection.enProvider.Access)
                {
                    foreach (DataRow row in ((OleDbConnection)conn.Connection).GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" }).Rows)
                        tabellen.Add(VarToString(row["TABLE_NAME"]));
                }
                else
                {
                    using (cCommand cmd = new cCommand("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES", conn))
                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                            tabellen.Add(VarToString(reader[0]));
                    }
                }
                foreach (string tabelle in tabellen)
                {
                    if (ColumnExist(tabelle, "Mandant", conn))
                    {
                        using (cCommand cmd = new cCommand("DELETE FROM [" + tabelle + "] WHERE Mandant=@Mandant", conn))
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", mandant));
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
        }
        #endregion
    }
}
