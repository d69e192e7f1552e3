using QuavoLix;
using RalvaFen;
using QuavoLix.Core;
using System;
using System.Data.Common;

namespace PribeRel
{
    /// <summary>
    ///     Klasse für die Behandlung von Waehrungskursen!
    /// </summary>
    public class cWaehrungKurs : cDatabaseObject
    {
        /// <summary>
        ///     textuelle Aufzählung der Validierungsresultate!
        /// </summary>
        public enum enValidation
        {
            /// <summary>
            ///     WährungsKursO bjekt ist OK!
            /// </summary>
            OK,
            /// <summary>
            ///     Es wurde ein Kursdatum doppelt gefunden!
            /// </summary>
            KursMitDatumVorhanden,
            /// <summary>
            ///     Kurs,wert darf nicht NULL sein.
            /// </summary>
            KursNullNichtErlaubt

        }

        /// <summary>
        /// !!Unbedingt eine neue GUID erstellen wenn der Name geändert wurde!!
        /// </summary>
        private const string objectGUID = "{6B528F35-4204-4CC0-8103-1B150BCF215C}";

        /// <summary>
        ///     Nummer der Währung zu welcher der neue Kurs angegeben wird
        /// </summary>
        [IsFeld(true),
        SerializeToJson(true)]
        public int Waehrungennr { get; set; }

        /// <summary>
        ///     Datum ab welchem der Kurs gültig ist!
        /// </summary>
        [IsFeld(true),
        DataType(DataType = cParameter.enDataType.Date),
        SerializeToJson(true)]
        public DateTime Gueltig_ab { get; set; }

        /// <summary>
        ///     Der Kurs ab dem angegebenen Datum!
        /// </summary>
        [IsFeld(true),
        SerializeToJson(true)]
        public double Kurs { get; set; }

        /// <summary>
        /// Initialisiert ein neues Objekt der Klasse cWaehrungKurs.
        /// </summary>
        /// <param name="connectionstring">ConnectionString für die Datenbank!</param>
        /// <param name="provider">Provider für die Datenbank!</param>
        public cWaehrungKurs(string connectionstring, cConnection.enProvider provider)
        {
            // The base class builds its SQL from Tabellenname, and ObjectGUID must stay unique to
            // this class.
            ConnectionString = connectionstring;
            Provider = provider;

            Tabellenname = "Waehrungen_Kurse";

            ObjectGUID = objectGUID;

            // Rates have no display or value member, so they are not meant for dropdown binding.
            DisplayMember = string.Empty;
            ValueMember = string.Empty;
        }

        /// <summary>
        ///     Validiert die Daten des Kurses!
        /// </summary>
        /// <returns>cWaehrungKurs.enValidation</returns>
        public override object ValidateObject()
        {
            // A rate of exactly 0 is rejected. The comparison is exact, so a very small non-zero
            // value passes.
            if (this.Kurs == 0)
            {
                return enValidation.KursNullNichtErlaubt;
            }
            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                // Only stored rows are checked for the same currency and date. Unsaved rates in
                // the same list are checked by cWaehrung.ValidateObject instead.
                using (cCommand cmd = new cCommand("SELECT COUNT(Waehrungennr) FROM Waehrungen_Kurse WHERE Waehrungennr=@Waehrungennr AND gueltig_ab=@gueltig_ab", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Waehrungennr", Waehrungennr));
                    cmd.Parameters.Add(new cParameter("@gueltig_ab", Gueltig_ab));

                    if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
                    {
                        return enValidation.KursMitDatumVorhanden;
                    }
                }
            }
            return enValidation.OK;
        }

        /// <summary>
        ///     Führt die Updates an oder in der Datenbank durch (wird vom cUpdate Objekt aufgerufen)
        /// </summary>
        /// <param name="conn">Eine bestehende und OFFENE Verbindung zur Datenbank.</param>
        /// <param name="trans">Falls in einer Transaktion gearbeitet wird, der gefüllte Transaktions Parameter. Ansonsten NULL</param>
        /// <param name="version">Version zu der die Datenbank geupdatet werden soll!</param>
        /// <returns>TRUE wenn die Updates erfolgreich durchgeführt wurden, FALSE wenn nicht</returns>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }

        /// <summary>
        ///     Erstellt die Datenbanktabelle entsprechen den vorgegebenen Datenstrukturen!
        /// </summary>
        /// <param name="conn">Eine bestehende und OFFENE Verbindung zur Datenbank.</param>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            // This table gets no primary key, no index and no transaction. One rate per currency
            // and date is kept only by validation and by the update-then-insert step in cWaehrung.
            string stmt = string.Empty;
            if (Provider == cConnection.enProvider.Access)
            {
                // Waehrungennr uses the same Short or smallint type as Waehrungen.Nr, so the two
                // columns join directly.
                stmt = "CREATE TABLE [Waehrungen_Kurse] ([Waehrungennr] Short, [gueltig_ab] DateTime, [Kurs] Double)";
            }
            else
            {
                stmt = "CREATE TABLE [Waehrungen_Kurse] ([Waehrungennr] smallint, [gueltig_ab] DateTime, [Kurs] float)";
            }
            using (cCommand cmd = new cCommand(stmt, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

    }

}
