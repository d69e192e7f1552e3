/*
 * Maps one history row of an open receivables item to the table Debitoren_OP_Historie and writes
 * it there. The constructor binds the object to a connection string, provider and table name, and
 * that table name is used by both SQL statements. ErmittlePosition returns the next free Position
 * for the current OPNr, so callers set OPNr, take that value into Position and then call SaveToDB.
 * Passing the same transaction to both calls makes the MAX query see rows already inserted earlier
 * in that transaction. Each SaveToDB call inserts one new row and never updates an existing one.
 */
using QuavoLix;
using System;

using static PribeRel.SMST_Win1AFiBu;
using RalvaFen;
using QuavoLix.Core;

namespace PribeRel
{
    /// <summary>
    /// Each property marked with IsFeldAttribute corresponds to a column written by SaveToDB; a new
    /// property only reaches the database if it is also added to the INSERT column list and given a
    /// parameter there.
    /// </summary>
    public class cDebitoren_OP_Historie : cDatabaseObject
    {
        /// <summary>
        /// Single-member result type returned by ValidateObject.
        /// </summary>
        public enum enValidation
        {
            OK
        }

        /// <summary>
        /// Public text constants for kinds of history entry; the spelling and case, such as
        /// "Buchung" beside "manuell" and the umlaut in "gelöscht", are part of each value.
        /// </summary>
        public const string OPHistorie_manuell        = "manuell";
        public const string OPHistorie_geloescht      = "gelöscht";
        public const string OPHistorie_verrechnet     = "verrechnet";
        public const string OPHistorie_wiederhergestellt = "wiederhergestellt";
        public const string OPHistorie_bereinigt      = "bereinigt";
        public const string OPHistorie_buchung        = "Buchung";
        public const string OPHistorie_stapelbuchung  = "Stapelbuchung";

        /// <summary>
        /// Fixed identifier handed to the base class through ObjectGUID in the constructor.
        /// </summary>
        private const string objectGUID = "{D287A7B9-31A4-46E1-B4DF-EC30B49B07B7}";

        /***********************************
		 * Definition der Eigenschaften (Properties)
		 ***********************************/

        /// <summary>
        /// Nummer des offenen Postens
        /// </summary>
        [IsFeldAttribute(true)]
        public int OPNr { get; set; }

        /// <summary>
        /// Position
        /// </summary>
        [IsFeldAttribute(true)]
        public int Position { get; set; }

        /// <summary>
        /// Änderung erfolgte durch Stapelbuchung
        /// </summary>
        [IsFeldAttribute(true)]
        public bool Stapelbuchung { get; set; }

        /// <summary>
        /// Nummer der Buchung, bei der die Änderung durchgeführt wurde
        /// </summary>
        [IsFeldAttribute(true)]
        public int? Buchung_Nummer { get; set; }

        /// <summary>
        /// Buchungsdatum bei dem die Änderung durchgeführt wurde
        /// </summary>
        [IsFeldAttribute(true)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime? Buchung_Datum { get; set; }

        /// <summary>
        /// Zeitpunkt, wann OP geändert wurde.
        /// </summary>
        [IsFeldAttribute(true)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime? Aenderung_Datum { get; set; }

        /// <summary>
        /// Änderung im Ausstand
        /// </summary>
        [IsFeldAttribute(true)]
        public double Aenderung_Ausstand { get; set; }

        /// <summary>
        /// Bezeichnung des Offenen Postens
        /// </summary>
        [IsFeldAttribute(true)]
        public string Bezeichnung { get; set; }

        /// <summary>
        /// Kontonummer
        /// </summary>
        [IsFeldAttribute(true)]
        public int? KontoNr { get; set; }

        /// <summary>
        /// Nettobetrag
        /// </summary>
        [IsFeldAttribute(true)]
        public double? Nettobetrag { get; set; }

        /// <summary>
        /// Steuerbetrag
        /// </summary>
        [IsFeldAttribute(true)]
        public double? Steuerbetrag { get; set; }

        /// <summary>
        /// Skontobetrag
        /// </summary>
        [IsFeldAttribute(true)]
        public double? Skontobetrag { get; set; }

        /// <summary>
        /// Umsatzsteuersatz
        /// </summary>
        [IsFeldAttribute(true)]
        public double? Umsatzsteuersatz { get; set; }

        /// <summary>
        /// Zahlung bei Änderung
        /// </summary>
        [IsFeldAttribute(true)]
        public bool? Zahlung { get; set; }

        #region Konstruktoren

        /// <summary>
        /// Only stores settings; no connection is opened here, so SaveToDB and ErmittlePosition
        /// need an already opened cConnection.
        /// </summary>
        public cDebitoren_OP_Historie(string connectionstring, cConnection.enProvider provider)
        {
            // Der Tabelle Connectionstring und Provider zuweisen
            this.ConnectionString = connectionstring;
            // Tabellenname, set below, is concatenated into both SQL statements, so it must hold
            // the exact table name.
            this.Provider = provider;

            // Name der Datenbanktabelle setzen
            this.Tabellenname = "Debitoren_OP_Historie";

            // GUID übergeben
            this.ObjectGUID = objectGUID;

            // Felder die für DropDown-Menü benutzt werden sollen
            this.DisplayMember = string.Empty;
            // Empty display and value members mean no column is offered for a dropdown list.
            this.ValueMember = string.Empty;

        }

        #endregion

        #region DBFunctions
        /// <summary>
		/// Prüfen, ob das Objekt und seine Zusammenhänge gültig sind
		/// </summary>
		public override Object ValidateObject()
        {
            // No property is checked; every instance is reported as OK.
            return cDebitoren_OP_Historie.enValidation.OK;
        }

        /// <summary>
        /// Das Datenbankobjekt in die Version aktualisieren
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, System.Data.Common.DbTransaction trans, int version)
        {
            // Returns true for any version without touching the database.
            return true;
        }

        /// <summary>
        /// Die OP-Historie in der Datenbank speichern
        /// </summary>
        /// <param name="conn">Geöffnete Datenbankverbindung</param>
        /// <param name="transaction">Datenbanktransaction</param>
        /// <param name="gridview">GridView-Objekt (default null)</param>
        /// <returns>true, wenn erfolgreich</returns>
        public override bool SaveToDB(cConnection conn, System.Data.Common.DbTransaction transaction = null, object gridview = null)
        {
            // The column list and the VALUES list are matched by position, so both must keep the
            // same order; the parameter @Pos feeds the column [Position].
            using (cCommand command = new cCommand("" +
                "INSERT INTO " + this.Tabellenname + "(OPNr, [Position], Stapelbuchung, Buchung_Nummer, Buchung_Datum, Aenderung_Ausstand, Aenderung_Datum, Bezeichnung, KontoNr, Nettobetrag, Steuerbetrag, Skontobetrag, Umsatzsteuersatz, Zahlung) " +
                "VALUES (@OPNr, @Pos, @Stapelbuchung, @Buchung_Nummer, @Buchung_Datum, @Aenderung_Ausstand, @Aenderung_Datum, @Bezeichnung, @KontoNr, @Nettobetrag, @Steuerbetrag, @Skontobetrag, @Umsatzsteuersatz, @Zahlung)", conn))
            {
                // Transaction setzen falls angegeben
                if (transaction != null)
                {
                    // Without a transaction the insert runs on the connection alone; with one it
                    // is committed or rolled back along with the caller's other statements.
                    command.Transaction = transaction;
                }

                // OPNr, Position and Stapelbuchung are non-nullable and are always written, with 0
                // or false if never set.
                command.Parameters.Add(new cParameter("@OPNr", this.OPNr));
                command.Parameters.Add(new cParameter("@Pos", this.Position));
                command.Parameters.Add(new cParameter("@Stapelbuchung", this.Stapelbuchung));
                // Each nullable property follows the same pattern: its value when set, otherwise
                // DBNull.Value so the column receives SQL NULL rather than a default number.
                if (this.Buchung_Nummer.HasValue)
                {
                    command.Parameters.Add(new cParameter("@Buchung_Nummer", this.Buchung_Nummer));
                }
                else
                {
                    command.Parameters.Add(new cParameter("@Buchung_Nummer", DBNull.Value));
                }

                if (this.Buchung_Datum.HasValue)
                {
                    // The date is passed with the DateTime data type explicitly, as the attribute
                    // on Buchung_Datum also declares.
                    command.Parameters.Add(new cParameter("@Buchung_Datum", this.Buchung_Datum, cParameter.enDataType.DateTime));
                }
                else
                {
                    command.Parameters.Add(new cParameter("@Buchung_Datum", DBNull.Value));
                }

                // Aenderung_Ausstand is a plain double, so an unset value is stored as 0, not
                // NULL.
                command.Parameters.Add(new cParameter("@Aenderung_Ausstand", this.Aenderung_Ausstand));
                command.Parameters.Add(new cParameter("@Aenderung_Datum", this.Aenderung_Datum, cParameter.enDataType.DateTime));
                command.Parameters.Add(new cParameter("@Bezeichnung", this.Bezeichnung));

                if (this.KontoNr.HasValue)
                {
                    command.Parameters.Add(new cParameter("@KontoNr", this.KontoNr));
                }
                else
                {
                    command.Parameters.Add(new cParameter("@KontoNr", DBNull.Value));
                }

                if (this.Nettobetrag.HasValue)
                {
                    command.Parameters.Add(new cParameter("@Nettobetrag", this.Nettobetrag));
                }
                else
                {
                    command.Parameters.Add(new cParameter("@Nettobetrag", DBNull.Value));
                }

                if (this.Steuerbetrag.HasValue)
                {
                    command.Parameters.Add(new cParameter("@Steuerbetrag", this.Steuerbetrag));
                }
                else
                {
                    command.Parameters.Add(new cParameter("@Steuerbetrag", DBNull.Value));
                }

                if (this.Skontobetrag.HasValue)
                {
                    command.Parameters.Add(new cParameter("@Skontobetrag", this.Skontobetrag));
                }
                else
                {
                    command.Parameters.Add(new cParameter("@Skontobetrag", DBNull.Value));
                }

                if (this.Umsatzsteuersatz.HasValue)
                {
                    command.Parameters.Add(new cParameter("@Umsatzsteuersatz", this.Umsatzsteuersatz));
                }
                else
                {
                    command.Parameters.Add(new cParameter("@Umsatzsteuersatz", DBNull.Value));
                }

                if (this.Zahlung.HasValue)
                {
                    command.Parameters.Add(new cParameter("@Zahlung", this.Zahlung));
                }
                else
                {
                    command.Parameters.Add(new cParameter("@Zahlung", DBNull.Value));
                }

                // Exactly one row is inserted per call; calling twice with the same OPNr and
                // Position inserts two rows.
                command.ExecuteNonQuery();
            }

            // The row count from ExecuteNonQuery is not checked; true comes back whenever the call
            // returns.
            return true;
        }

        /// <summary>
        /// Nächste Postion ermitteln
        /// </summary>
        /// <param name="conn">Geöffnete Datenbankverbindung</param>
        /// <param name="transaction">Datenbanktransaction</param>
        /// <returns>Die Positionsnummer</returns>
        public int ErmittlePosition(cConnection conn, System.Data.Common.DbTransaction transaction)
        {
            // Position der letzten Aktivität aus der Datenbank abfragen
            using (cCommand command = new cCommand("SELECT MAX([Position]) FROM " + this.Tabellenname + " WHERE OPNr=@OPNr", conn))
            {
                // Transaction setzen falls angegeben
                if (transaction != null)
                {
                    // Using the caller's transaction lets MAX count rows inserted earlier in it,
                    // e.g. when several history rows for one item are written in one booking.
                    command.Transaction = transaction;
                }

                // The result is one more than the highest stored Position for this OPNr, e.g.
                // positions 1, 2 and 3 already stored give 4.
                command.Parameters.Add(new cParameter("@OPNr", this.OPNr));

                // Letzte Position + 1 zurückgeben
                return cHelper.VarToInt(command.ExecuteScalar()) + 1;
            }
        }
        #endregion
    }
}
