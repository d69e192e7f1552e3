/*
 * Each instance is one row of the Kreditoren_OP_Historie table for an OPNr: a running Position,
 * booking number and dates, a change amount, a text, and optional account, amounts and flags.
 * ErmittlePosition reads the highest Position stored for the current OPNr and adds one. It
 * therefore has to run after OPNr is set and before Position is assigned for SaveToDB. SaveToDB
 * always inserts a new row and never updates one. Validation and schema upgrade accept everything,
 * so the values that are set are written as given.
 */
using QuavoLix;
using QuavoLix.Core;
using RalvaFen;
using System;
using System.Data.Common;


namespace PribeRel
{
    /// <summary>
    /// No property is marked IsPrimaryKey; Position only numbers the entries within one OPNr.
    /// </summary>
    public class cKreditoren_OP_Historie : cDatabaseObject
    {
        public enum enValidation
        {
            OK = 0
        }

        /// <summary>
        /// Handed to the base class as ObjectGUID in the constructor; cLand and cLieferant each
        /// carry a different value.
        /// </summary>
        private const string objectGUID = "{B3ED7EC2-A3AB-425D-B94A-574165F1513F}";

        [IsFeld(true)]
        public int OPNr { get; set; }

        [IsFeld(true)]
        public int Position { get; set; }

        [IsFeld(true)]
        public bool Stapelbuchung { get; set; }

        [IsFeld(true)]
        public int? Buchung_Nummer { get; set; }

        [IsFeld(true), DataType(DataType = cParameter.enDataType.Date)]
        public DateTime? Buchung_Datum { get; set; }

        [IsFeld(true), DataType(DataType = cParameter.enDataType.Date)]
        public DateTime? Aenderung_Datum { get; set; }

        /// <summary>
        /// Non-nullable, so SaveToDB always sends a number here, 0 when it was never set.
        /// </summary>
        [IsFeld(true)]
        public double Aenderung_Ausstand { get; set; }

        [IsFeld(true)]
        public string Bezeichnung { get; set; }

        [IsFeld(true)]
        public int? KontoNr { get; set; }

        [IsFeld(true)]
        public double? Nettobetrag { get; set; }

        [IsFeld(true)]
        public double? Steuerbetrag { get; set; }

        [IsFeld(true)]
        public double? Skontobetrag { get; set; }

        [IsFeld(true)]
        public double? Umsatzsteuersatz { get; set; }

        [IsFeld(true)]
        public bool? Zahlung { get; set; }


        public const string OPHistorie_manuell = "manuell";
        public const string OPHistorie_geloescht = "gelöscht";
        public const string OPHistorie_verrechnet = "verrechnet";
        public const string OPHistorie_wiederhergestellt = "wiederhergestellt";
        public const string OPHistorie_bereinigt = "bereinigt";

        /// <summary>
        /// DisplayMember and ValueMember stay empty here, whereas cLand and cLieferant name a
        /// display column and a key column.
        /// </summary>
        public cKreditoren_OP_Historie(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;
            Tabellenname = "Kreditoren_OP_Historie";
            ObjectGUID = objectGUID;

            DisplayMember = string.Empty;
            ValueMember = string.Empty;
        }

        public override object ValidateObject()
        {
            return enValidation.OK;
        }

        /// <summary>
        /// Reports success for every version without running any statement.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }

        /// <summary>
        /// One INSERT per call; no existing row with the same OPNr and Position is looked up or
        /// replaced, and the result is true whenever ExecuteNonQuery does not throw.
        /// </summary>
        public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
        {
            using (cCommand cmd = new cCommand("INSERT INTO " + Tabellenname + "(OPNr, [Position], Stapelbuchung, Buchung_Nummer, Buchung_Datum, Aenderung_Ausstand, Aenderung_Datum, Bezeichnung, KontoNr, Nettobetrag, Steuerbetrag, Skontobetrag, Umsatzsteuersatz, Zahlung) VALUES (@OPNr, @Pos, @Stapelbuchung, @Buchung_Nummer, @Buchung_Datum, @Aenderung_Ausstand, @Aenderung_Datum, @Bezeichnung, @KontoNr, @Nettobetrag, @Steuerbetrag, @Skontobetrag, @Umsatzsteuersatz, @Zahlung)", conn))
            {
                // With a transaction the command joins it, so ErmittlePosition and this insert can
                // share the same uncommitted rows; without one it runs on conn alone.
                if (transaction != null)
                    cmd.Transaction = transaction;

                // Parameters are added in the same order as the placeholders in the VALUES list,
                // so binding by position gives the same mapping as binding by name; keep both in
                // step when adding a column. @Pos feeds the bracketed [Position] column.
                cmd.Parameters.Add(new cParameter("@OPNr", OPNr));
                cmd.Parameters.Add(new cParameter("@Pos", Position));
                cmd.Parameters.Add(new cParameter("@Stapelbuchung", Stapelbuchung));

                // Each nullable property without a value is sent as DBNull.Value, which stores SQL
                // NULL: KontoNr = null writes NULL, KontoNr = 4711 writes 4711.
                if (Buchung_Nummer != null)
                    cmd.Parameters.Add(new cParameter("@Buchung_Nummer", Buchung_Nummer));
                else
                    cmd.Parameters.Add(new cParameter("@Buchung_Nummer", DBNull.Value));

                if (Buchung_Datum != null)
                    cmd.Parameters.Add(new cParameter("@Buchung_Datum", Buchung_Datum, cParameter.enDataType.Date));
                else
                    cmd.Parameters.Add(new cParameter("@Buchung_Datum", DBNull.Value));

                cmd.Parameters.Add(new cParameter("@Aenderung_Ausstand", Aenderung_Ausstand));
                cmd.Parameters.Add(new cParameter("@Aenderung_Datum", Aenderung_Datum, cParameter.enDataType.Date));
                cmd.Parameters.Add(new cParameter("@Bezeichnung", Bezeichnung));

                if (KontoNr != null)
                    cmd.Parameters.Add(new cParameter("@KontoNr", KontoNr));
                else
                    cmd.Parameters.Add(new cParameter("@KontoNr", DBNull.Value));

                if (Nettobetrag != null)
                    cmd.Parameters.Add(new cParameter("@Nettobetrag", Nettobetrag));
                else
                    cmd.Parameters.Add(new cParameter("@Nettobetrag", DBNull.Value));

                if (Steuerbetrag != null)
                    cmd.Parameters.Add(new cParameter("@Steuerbetrag", Steuerbetrag));
                else
                    cmd.Parameters.Add(new cParameter("@Steuerbetrag", DBNull.Value));

                if (Skontobetrag != null)
                    cmd.Parameters.Add(new cParameter("@Skontobetrag", Skontobetrag));
                else
                    cmd.Parameters.Add(new cParameter("@Skontobetrag", DBNull.Value));

                if (Umsatzsteuersatz != null)
                    cmd.Parameters.Add(new cParameter("@Umsatzsteuersatz", Umsatzsteuersatz));
                else
                    cmd.Parameters.Add(new cParameter("@Umsatzsteuersatz", DBNull.Value));

                if (Zahlung != null)
                    cmd.Parameters.Add(new cParameter("@Zahlung", Zahlung));
                else
                    cmd.Parameters.Add(new cParameter("@Zahlung", DBNull.Value));

                cmd.ExecuteNonQuery();
            }

            return true;
        }

        /// <summary>
        /// Next free Position for the current OPNr. For example, with positions 1, 2 and 3 stored
        /// for OPNr 17, MAX gives 3 and the result is 4. OPNr must be set first, since it is the
        /// only filter.
        /// </summary>
        public int ErmittlePosition(cConnection conn, DbTransaction transaction)
        {
            using (cCommand cmd = new cCommand("SELECT MAX([Position]) FROM " + Tabellenname + " WHERE OPNr=@OPNr", conn))
            {
                if (transaction != null)
                    cmd.Transaction = transaction;

                cmd.Parameters.Add(new cParameter("@OPNr", OPNr));

                // With no rows for the OPNr, MAX yields NULL, and the result is whatever
                // cHelper.VarToInt returns for that, plus one.
                return cHelper.VarToInt(cmd.ExecuteScalar()) + 1;
            }
        }
    }
}
