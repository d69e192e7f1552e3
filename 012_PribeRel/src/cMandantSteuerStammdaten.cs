using System;
using System.Data.Common;
using System.Data.SqlClient;
using RalvaFen;
using QuavoLix;
using QuavoLix.Core;
using QuavoLix.UI.Grid;

namespace PribeRel
{
    /// <summary>
    /// Tax master data of one client company, one row per record in table SteuerStammdaten keyed by
    /// the auto-increment Nr and linked to the client by MandantNr.
    /// </summary>
    public class cMandantSteuerStammdaten : cDatabaseObject
    {
        /// <summary>
        /// Identifies this object type to the cDatabaseObject base; it must stay the same for an
        /// existing table.
        /// </summary>
        private const string objectGUID = "{C8B067E3-720C-4CB4-8BEA-4B76425A5A14}";

        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: True</para>
        ///     <para>Feldtyp: Long (Datenbank: int)</para>
        ///     <para>Am Objekt ist der Automatikwert gesetzt</para>
        /// </summary>
        [IsFeldAttribute(true)]
        [IsPrimaryKeyAttribute(true)]
        [IsAutoWertFeldAttribute(true)]
        public int Nr { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: Long (Datenbank: int)</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public int MandantNr { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(4), nvarchar(4))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string VersicherungsnummerE1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: DateTime</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public DateTime? GeburtsdatumE1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(50), nvarchar(50))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string FamiliennameE1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(50), nvarchar(50))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string VornameE1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(20), nvarchar(20))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string TitelE1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: Long (Datenbank: int)</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public int EinkunftsartE1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(20), nvarchar(20))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string ÖNACE1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(20), nvarchar(20))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string BKZE1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: Long (Datenbank: int)</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public int EinkunftsartE6 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(20), nvarchar(20))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string ÖNACEE6 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(20), nvarchar(20))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string BKZE6 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: Long (Datenbank: int)</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public int UnternehmensartK1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: Long (Datenbank: int)</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public int UnternehmensEinordnungK1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(20), nvarchar(20))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string ÖNACEK1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(20), nvarchar(20))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string BKZK1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: Long (Datenbank: int)</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public int Geschlecht { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: Long (Datenbank: int)</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public int Personenstand { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: DateTime</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public DateTime? VerwitwetSeit { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: Boolean (Datenbank: Bit)</para>
        ///     <para>Das Feld ist erforderlich</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public bool E1Kleinbetrieb { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(9), nvarchar(9))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string SteuernummerUebermittler { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: Boolean (Datenbank: Bit)</para>
        ///     <para>Das Feld ist erforderlich</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public bool WohnanschriftE1Verwenden { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(255), nvarchar(255))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string StrasseWohnanschriftE1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(5), nvarchar(5))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string HausnummerWohnanschriftE1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(5), nvarchar(5))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string StiegeWohnanschriftE1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(5), nvarchar(5))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string TuernummerWohnanschriftE1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(5), nvarchar(5))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string LandWohnanschriftE1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(255), nvarchar(255))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string OrtWohnanschriftE1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(5), nvarchar(5))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string PLZWohnanschriftE1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(20), nvarchar(20))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string TelefonnummerWohnanschriftE1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(255), nvarchar(255))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string PartnerFamiliennameE1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(255), nvarchar(255))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string PartnerVornameE1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(30), nvarchar(30))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string PartnerAkadTitelE1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: DateTime</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public DateTime? PartnerGeburtsdatumE1 { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(4), nvarchar(4))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        public string PartnerSozialversicherungsnummerE1 { get; set; }


        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="connectionstring">Datenbankverbindung</param>
        /// <param name="provider">Provider</param>
        public cMandantSteuerStammdaten(string connectionstring, cConnection.enProvider provider)
        {
            // The base class reads connection, provider, table name and GUID, so all must be set
            // before any load, save or table creation.
            this.ConnectionString = connectionstring;
            this.Provider = provider;
            // Must match the table name used in both CREATE TABLE statements below.
            this.Tabellenname = "SteuerStammdaten";
            this.ObjectGUID = objectGUID;
            // No display or value member is set, so this object offers no default list binding.
            this.DisplayMember = "";
            this.ValueMember = "";
        }


        /// <summary>
        /// Diese Aktion muß überschrieben werden und überprüft den Inhalt der Felder des Objektes auf Korrektheit.
        /// </summary>
        /// <returns></returns>
        public override object ValidateObject()
        {
            // No field is checked; every record passes validation, including one with an empty
            // MandantNr or overlong strings.
            return enValidation.OK;
        }


        /// <summary>
        /// Diese Routine erstellt eine leere Tabelle für dieses Objekt (bei Bedarf auch mehrere).
        /// Es muß vor dem Erstellen der Tabelle überprüft werden, ob die Tabelle bereits vorhanden ist.
        /// </summary>
        /// <param name="conn">Datenbankverbindung</param>
        /// <returns></returns>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            // Per the summary, the caller has to make sure the table does not exist yet; running
            // this twice fails on the second CREATE TABLE.
            string sql = string.Empty;

            // The Access branch uses Long and VarChar types while the else branch uses SQL Server
            // int and nvarchar; the column list and lengths in both must be kept in step with the
            // properties and with each other.
            if (this.Provider == cConnection.enProvider.Access)
            {
                // Column lengths here match the lengths noted on the properties; longer values are
                // not cut on the .NET side.
                sql =
                "CREATE TABLE [SteuerStammdaten] (" +
                    "[Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                    "[MandantNr] Long, " +
                    "[VersicherungsnummerE1] VarChar(4), " +
                    "[GeburtsdatumE1] DateTime, " +
                    "[FamiliennameE1] VarChar(50), " +
                    "[VornameE1] VarChar(50), " +
                    "[TitelE1] VarChar(20), " +
                    "[EinkunftsartE1] Long, " +
                    "[ÖNACE1] VarChar(20), " +
                    "[BKZE1] VarChar(20), " +
                    "[EinkunftsartE6] Long, " +
                    "[ÖNACEE6] VarChar(20), " +
                    "[BKZE6] VarChar(20), " +
                    "[UnternehmensartK1] Long, " +
                    "[UnternehmensEinordnungK1] Long, " +
                    "[ÖNACEK1] VarChar(20), " +
                    "[BKZK1] VarChar(20), " +
                    "[Geschlecht] Long, " +
                    "[Personenstand] Long, " +
                    "[VerwitwetSeit] DateTime, " +
                    "[E1Kleinbetrieb] Bit NOT NULL, " +
                    "[SteuernummerUebermittler] VarChar(9), " +
                    "[WohnanschriftE1Verwenden] Bit NOT NULL, " +
                    "[StrasseWohnanschriftE1] VarChar(255), " +
                    "[HausnummerWohnanschriftE1] VarChar(5), " +
                    "[StiegeWohnanschriftE1] VarChar(5), " +
                    "[TuernummerWohnanschriftE1] VarChar(5), " +
                    "[LandWohnanschriftE1] VarChar(5), " +
                    "[OrtWohnanschriftE1] VarChar(255), " +
                    "[PLZWohnanschriftE1] VarChar(5), " +
                    "[TelefonnummerWohnanschriftE1] VarChar(20), " +
                    "[PartnerFamiliennameE1] VarChar(255), " +
                    "[PartnerVornameE1] VarChar(255), " +
                    "[PartnerAkadTitelE1] VarChar(30), " +
                    "[PartnerGeburtsdatumE1] DateTime, " +
                    "[PartnerSozialversicherungsnummerE1] VarChar(4)" +
                ")";
            }
            else
            {
                // Only E1Kleinbetrieb and WohnanschriftE1Verwenden are NOT NULL, matching their
                // non-nullable bool properties; all other columns accept NULL.
                sql =
                "CREATE TABLE [SteuerStammdaten] (" +
                    "[Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                    "[MandantNr] int, " +
                    "[VersicherungsnummerE1] nvarchar(4), " +
                    "[GeburtsdatumE1] DateTime, " +
                    "[FamiliennameE1] nvarchar(50), " +
                    "[VornameE1] nvarchar(50), " +
                    "[TitelE1] nvarchar(20), " +
                    "[EinkunftsartE1] int, " +
                    "[ÖNACE1] nvarchar(20), " +
                    "[BKZE1] nvarchar(20), " +
                    "[EinkunftsartE6] int, " +
                    "[ÖNACEE6] nvarchar(20), " +
                    "[BKZE6] nvarchar(20), " +
                    "[UnternehmensartK1] int, " +
                    "[UnternehmensEinordnungK1] int, " +
                    "[ÖNACEK1] nvarchar(20), " +
                    "[BKZK1] nvarchar(20), " +
                    "[Geschlecht] int, " +
                    "[Personenstand] int, " +
                    "[VerwitwetSeit] DateTime, " +
                    "[E1Kleinbetrieb] Bit NOT NULL, " +
                    "[SteuernummerUebermittler] nvarchar(9), " +
                    "[WohnanschriftE1Verwenden] Bit NOT NULL, " +
                    "[StrasseWohnanschriftE1] nvarchar(255), " +
                    "[HausnummerWohnanschriftE1] nvarchar(5), " +
                    "[StiegeWohnanschriftE1] nvarchar(5), " +
                    "[TuernummerWohnanschriftE1] nvarchar(5), " +
                    "[LandWohnanschriftE1] nvarchar(5), " +
                    "[OrtWohnanschriftE1] nvarchar(255), " +
                    "[PLZWohnanschriftE1] nvarchar(5), " +
                    "[TelefonnummerWohnanschriftE1] nvarchar(20), " +
                    "[PartnerFamiliennameE1] nvarchar(255), " +
                    "[PartnerVornameE1] nvarchar(255), " +
                    "[PartnerAkadTitelE1] nvarchar(30), " +
                    "[PartnerGeburtsdatumE1] DateTime, " +
                    "[PartnerSozialversicherungsnummerE1] nvarchar(4)" +
                ")";
            }

            // Runs on the given connection without a transaction, so the table is created
            // immediately.
            using (cCommand cmd = new cCommand(sql, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Diese Routine aktualisiert eine bestehende Tabelle bezüglich spalten und indizies.
        /// Es muß der Parameter Version zur Überprüfung ob Felder zu erstellen sind mittels der Switch Anweisung hinzugefügt werden.
        /// </summary>
        /// <param name="conn">Datenbankverbindung</param>
        /// <param name="trans">Datenbank Transaktionsobjekt</param>
        /// <param name="version">Versionsnummer der Datenbank</param>
        /// <returns></returns>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            // No schema changes are registered for any version; new columns need a case added
            // here, otherwise existing databases never receive them.
            return true;
        }

        /// <summary>
        /// Only value OK exists, so ValidateObject cannot report a failure through it.
        /// </summary>
        public enum enValidation
        {
            OK
        }
    }
}
