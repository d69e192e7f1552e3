using System;
using System.Data;
using System.Text;
using QuavoLix.Core;
using RalvaFen;

namespace PribeRel
{
    /// <summary>
    /// Klasse repräsentiert die Planwerte eines Sachkontos aus dem Sachkontenplan des Unternehmens
    /// </summary>
    public class cSachkontoPlanwerte : cDatabaseObject
    {
        #region Enums
        /// <summary>
        /// Überprüfung eines Datensatzes auf Konsistenz und Vollständigkeit der Daten
        /// </summary>
        public enum enValidation
        {
            /// <summary>
            /// Kein Problem festgestellt, Datensatz gültig
            /// </summary>
            OK
        }
        #endregion

        /// <summary>
        /// GUID der Klasse in der Datenbank
        /// </summary>
        private const string objectGUID = "{882A98E7-1E65-4E79-8E4F-5DDEFAF181AA}";

        #region Felddefinitionen
        /// <summary>
        /// Das Konto ist Primärschlüssel, genau so wird es in der Datenbank abgelegt
        /// </summary>
        [IsFeldAttribute(true)]
        public Int32 Konto { get; set; }

        /// <summary>
        /// Sollwert oder Habenwert
        /// </summary>
        [IsFeldAttribute(true)]
        public Boolean Sollbetraege { get; set; }

        /// <summary>
        /// Planwert Monat 1
        /// </summary>
        [IsFeldAttribute(true)]
        public double Planwert_1 { get; set; }

        /// <summary>
        /// Planwert Monat 2
        /// </summary>
        [IsFeldAttribute(true)]
        public double Planwert_2 { get; set; }

        /// <summary>
        /// Planwert Monat 3
        /// </summary>
        [IsFeldAttribute(true)]
        public double Planwert_3 { get; set; }

        /// <summary>
        /// Planwert Monat 4
        /// </summary>
        [IsFeldAttribute(true)]
        public double Planwert_4 { get; set; }

        /// <summary>
        /// Planwert Monat 5
        /// </summary>
        [IsFeldAttribute(true)]
        public double Planwert_5 { get; set; }

        /// <summary>
        /// Planwert Monat 6
        /// </summary>
        [IsFeldAttribute(true)]
        public double Planwert_6 { get; set; }
        /// <summary>
        /// Planwert Monat 7
        /// </summary>
        [IsFeldAttribute(true)]
        public double Planwert_7 { get; set; }
        /// <summary>
        /// Planwert Monat 8
        /// </summary>
        [IsFeldAttribute(true)]
        public double Planwert_8 { get; set; }
        /// <summary>
        /// Planwert Monat 9
        /// </summary>
        [IsFeldAttribute(true)]
        public double Planwert_9 { get; set; }
        /// <summary>
        /// Planwert Monat 10
        /// </summary>
        [IsFeldAttribute(true)]
        public double Planwert_10 { get; set; }
        /// <summary>
        /// Planwert Monat 11
        /// </summary>
        [IsFeldAttribute(true)]
        public double Planwert_11 { get; set; }
        /// <summary>
        /// Planwert Monat 12
        /// </summary>
        [IsFeldAttribute(true)]
        public double Planwert_12 { get; set; }

        /// <summary>
        /// Nur Für Jahr
        /// </summary>
        [IsFeldAttribute(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public Int32? Wirtschaftsjahr { get; set; }
        #endregion

        #region Konstruktor
        /// <summary>
        /// Konstruktor der Klasse Sachkonto
        /// </summary>
        /// <param name="connectionstring">Absoluter Verbindungsstring für den Datenbankzugriff</param>
        /// <param name="provider">zu verwendender Datenbankprovider</param>
        public cSachkontoPlanwerte(string connectionstring, cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;
            // The table name must equal the one in the CREATE TABLE statements, because SaveToDB
            // builds its SELECT from this property.
            this.Tabellenname = "Konten_Planwerte";

            // GUID des Datenbankobjektes
            this.ObjectGUID = objectGUID;

            // Definition der anzuzeigenden Eigenschaft im Datenbankobjekt
            this.DisplayMember = string.Empty;

            // Definition der in der Datenbank als Primärschlüssel
            this.ValueMember = string.Empty;
        }
        #endregion

        #region Methoden
        /// <summary>
        /// Verifizieren, dass alle Daten des Datensatzes vollständig und gültig sind. Diese Routine ist wichtig, um fehlerhafte
        /// oder fehlende Daten zu erkennen!
        /// </summary>
        /// <returns>Gültigkeitswert des gerade angezeigten Datensatzes im Dialog</returns>
        public override object ValidateObject()
        {
            // No rule is checked here, so every record counts as valid; the account check happens
            // only in SaveToDB.
            return enValidation.OK;
        }

        /// <summary>
        /// Aktualisieren des Datenbankobjektes in der Datenbank. Die Version zeigt die letzte Version der Anwendung aus der
        /// Datenbank.
        /// </summary>
        /// <param name="conn">Verbindung zur Datenbank</param>
        /// <param name="version">letzte Version in der Datenbank</param>
        /// <param name="trans">optionaler DB-Transaktions-Parameter</param>
        /// <returns>true=Aktualisierung erfolgreich durchgeführt, false=Fehler bei der Aktualisierung</returns>
        public override bool UpdateDatabaseObject(RalvaFen.cConnection conn, System.Data.Common.DbTransaction trans, int version)
        {
            // No schema changes exist for any version, so updating always reports success without
            // touching the database.
            return true;
        }

        /// <summary>
        /// Erstellen der Datenbanktabelle in der Datenbankdatei
        /// </summary>
        public override void DatenbanktabelleErstellen(RalvaFen.cConnection conn)
        {
            // Erstellung der Tabelle in der Datenbank
            StringBuilder sb = new StringBuilder();
            // access
            if (this.Provider == cConnection.enProvider.Access)
            {
                // access
                sb.Append("CREATE TABLE [Konten_Planwerte] ([Konto] Long PRIMARY KEY, [Sollbetraege] Bit NOT NULL, [Planwert_1] Double, [Planwert_2] Double, ");
                sb.Append("[Planwert_3] Double, [Planwert_4] Double, [Planwert_5] Double, [Planwert_6] Double, [Planwert_7] Double, [Planwert_8] Double, ");
                sb.Append("[Planwert_9] Double, [Planwert_10] Double, [Planwert_11] Double, [Planwert_12] Double)");
            }
            else
            {
                // SQL Server
                sb.Append("CREATE TABLE [Konten_Planwerte] ([Konto] int NOT NULL, [Sollbetraege] Bit NOT NULL, [Planwert_1] float, [Planwert_2] float, ");
                sb.Append("[Planwert_3] float, [Planwert_4] float, [Planwert_5] float, [Planwert_6] float, [Planwert_7] float, [Planwert_8] float, ");
                // Only SQL Server gets the fiscal year column, as NOT NULL and part of the
                // composite primary key, which matches the SqlServer-only field attribute on
                // Wirtschaftsjahr.
                sb.Append("[Planwert_9] float, [Planwert_10] float, [Planwert_11] float, [Planwert_12] float, [Wirtschaftsjahr] int NOT NULL CONSTRAINT [pk_Planwerte] PRIMARY KEY([Konto], [Wirtschaftsjahr]))");
            }
            // The table is created without existence check; calling this again on an existing
            // table lets the database raise an error.
            using (RalvaFen.cCommand myCommand = new RalvaFen.cCommand(sb.ToString(), conn))
            {
                myCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Speichern des Datenbankobjektes in die Tabelle. Hier ist eine Besonderheit, weil ich es mir angewöhnt habe die
        /// DataSets zu nutzen
        /// </summary>
        /// <param name="conn">gültige Datenbankverbindung</param>
        /// <param name="transaction">optionaler Parameter: Transaktion wird bereits extern verwaltet. Wird eine Transaktion übergeben, so wird sie für den Befehl verwendet.</param>
        /// <param name="gridview">optionaler Parameter, wird hier nicht verwendet</param>
        /// <returns>ergebnis ist erfolgreich verlaufen oder nicht</returns>
        public override bool SaveToDB(RalvaFen.cConnection conn, System.Data.Common.DbTransaction transaction = null,
            object gridview = null)
        {
            // Account 0 counts as "not set", since Int32 defaults to 0 and cannot be null; saving
            // without an account is rejected before any database access.
            if (this.Konto == 0)
            {
                throw new Exception("Kein Konto angegeben beim Speichern von Daten in die Tabelle Konten_Planwerte");
            }

            string sql = string.Empty;
            if (this.Provider == RalvaFen.cConnection.enProvider.Access)
            {
                // Access has no fiscal year column, so there the account number alone identifies
                // the row and at most one planning record per account exists.
                sql = "SELECT * FROM " + this.Tabellenname + " WHERE Konto=@Konto";
            }
            else
            {
                // On SQL Server the key is (Konto, Wirtschaftsjahr), so the same account can hold
                // one row per fiscal year.
                sql = "SELECT * FROM " + this.Tabellenname + " WHERE Konto=@Konto AND Wirtschaftsjahr=@Wirtschaftsjahr";
            }
            using (var myCommand = new RalvaFen.cCommand(sql, conn))
            {
                // Without an external transaction the command runs on the connection alone; with
                // one, the SELECT and the following Update take part in it.
                if (transaction != null)
                {
                    myCommand.Transaction = transaction;
                }
                // The account is passed as a 64-bit parameter although the column is a 32-bit
                // integer; the values fit because Konto is an Int32.
                myCommand.Parameters.Add(new RalvaFen.cParameter("@Konto", this.Konto, RalvaFen.cParameter.enDataType.Number));
                if (this.Provider == RalvaFen.cConnection.enProvider.SQLServer)
                {
                    // On SQL Server the row key includes the fiscal year, so Wirtschaftsjahr must
                    // be set before saving; a null value makes .Value throw
                    // InvalidOperationException before any query runs.
                    myCommand.Parameters.Add(new RalvaFen.cParameter("@Wirtschaftsjahr", this.Wirtschaftsjahr.Value, RalvaFen.cParameter.enDataType.Number));
                }
                using (RalvaFen.cDataAdapter myDataAdapter = new RalvaFen.cDataAdapter(myCommand))
                {
                    // The command builder derives the INSERT and UPDATE statements from the
                    // SELECT; it needs the primary key columns in the selected table, which the
                    // CREATE TABLE statements define.
                    using (new RalvaFen.cCommandBuilder(myDataAdapter))
                    {
                        using (DataSet myDataset = new DataSet())
                        {
                            myDataAdapter.Fill(myDataset);
                            // eine neue Zeile erzeugen
                            System.Data.DataRow neu = null;
                            // An empty result means no row exists for this key yet, so a detached
                            // row is created and only added to the table further down.
                            if (myDataset.Tables[0].Rows.Count == 0)
                            {
                                neu = myDataset.Tables[0].NewRow();
                            }
                            else
                            {
                                // The key columns are unique, so at most one row can come back and
                                // the first one is the row to overwrite.
                                neu = myDataset.Tables[0].Rows[0];
                            }
                            // All columns are written in both cases, so an update replaces every
                            // stored value, including months that are still 0.
                            neu["Konto"] = this.Konto;
                            neu["Sollbetraege"] = this.Sollbetraege;
                            neu["Planwert_1"] = this.Planwert_1;
                            neu["Planwert_2"] = this.Planwert_2;
                            neu["Planwert_3"] = this.Planwert_3;
                            neu["Planwert_4"] = this.Planwert_4;
                            neu["Planwert_5"] = this.Planwert_5;
                            neu["Planwert_6"] = this.Planwert_6;
                            neu["Planwert_7"] = this.Planwert_7;
                            neu["Planwert_8"] = this.Planwert_8;
                            neu["Planwert_9"] = this.Planwert_9;
                            neu["Planwert_10"] = this.Planwert_10;
                            neu["Planwert_11"] = this.Planwert_11;
                            neu["Planwert_12"] = this.Planwert_12;
                            if (this.Provider == RalvaFen.cConnection.enProvider.SQLServer)
                            {
                                // The nullable year is boxed as is; a null would reach the NOT
                                // NULL column, which the earlier .Value access already rules out
                                // on SQL Server.
                                neu["Wirtschaftsjahr"] = this.Wirtschaftsjahr;
                            }
                            // The count is checked again instead of remembering the first check,
                            // because the new row is only attached here; an existing row is
                            // already part of the table and is updated in place.
                            if (myDataset.Tables[0].Rows.Count == 0)
                            {
                                myDataset.Tables[0].Rows.Add(neu);
                            }
                            // Änderungen in die Datentabelle schreiben lassen
                            myDataAdapter.Update(myDataset);
                        }
                    }
                }
            }
            // Returns true whenever no exception occurs; failures reach the caller as exceptions,
            // not as false.
            return true;
        }
        #endregion
    }
}
