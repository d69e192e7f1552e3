/*
 * Represents one line of a SEPA transfer or debit batch as a database object stored in the table
 * EDIFACT_Ueberweisung_Positionen. The constructor sets the connection, table name, object GUID
 * and dialog texts for the base class. ValidateObject checks the required values before saving,
 * DatenbanktabelleErstellen creates the table for Access or the other provider, and SaveToDB
 * writes the current values as one new row. Properties marked IsFeld map to columns; the derived
 * ones are not written by SaveToDB.
 */
using QuavoLix;
using Newtonsoft.Json;
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using RalvaFen;
using System;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace PribeRel.SEPA
{
    public class cSEPAUeberweisungPosition : cDatabaseObject
    {
        #region Enums

        /// <summary>
        /// Results of ValidateObject; OK is 0 and every other value names the first missing item
        /// found.
        /// </summary>
        public enum enValidation
        {
            OK = 0,
            KeinEmpfaenger = 1,
            KeineReferenznummer = 2,
            KeinBetrag = 3,
            KeineMandatreferenz = 4,
        }

        /// <summary>
        /// The two SEPA direct debit schemes; EinzugVerfahren holding this value is not stored by
        /// SaveToDB.
        /// </summary>
        public enum enEinzugVerfahren
        {
            Core = 0,
            B2B = 1
        }

        #endregion

        private const string objectGUID = "{7D009001-7BC8-459C-A7E1-E35D8EA9AE2B}";

        #region Felder

        /// <summary>
        /// Ueberweisungnr and Position together form the key of a line; both stay hidden in the
        /// grid.
        /// </summary>
        [IsFeld(true), DisplayInGrid(ColumnCaption = "Ueberweisungnr", Columnname = "Ueberweisungnr", Visible = false, VisibleIndex = -1, PrimaryKeyField = true)]
        public int Ueberweisungnr { get; set; }

        [IsFeld(true), DisplayInGrid(ColumnCaption = "Position", Columnname = "Position", Visible = false, VisibleIndex = -1, PrimaryKeyField = true)]
        public int Position { get; set; }

        [IsFeld(true)]
        public int Empfaengernr { get; set; }

        /// <summary>
        /// The grid shows Empfaenger, Verwendungszweck, Kundendaten and Betrag in that order by
        /// VisibleIndex 1 to 4, with Betrag at two decimals.
        /// </summary>
        [IsFeld(true), DisplayInGrid(ColumnCaption = "Betrag", Columnname = "Betrag", Visible = true, VisibleIndex = 4, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Betrag { get; set; }

        [IsFeld(true)]
        public string Referenznummer_Auftraggeber { get; set; }

        /// <summary>
        /// Shown in the grid under the caption Verwendungszweck.
        /// </summary>
        [IsFeld(true), DisplayInGrid(ColumnCaption = "Verwendungszweck", Columnname = "Referenznummer_Empfaenger", Visible = true, VisibleIndex = 2)]
        public string Referenznummer_Empfaenger { get; set; }

        [IsFeld(true), DisplayInGrid(ColumnCaption = "Kundendaten", Columnname = "Kundendaten", Visible = true, VisibleIndex = 3)]
        public string Kundendaten { get; set; }

        [IsFeld(true), DataType(DataType = cParameter.enDataType.Number)]
        public int? Buchungnr { get; set; }

        [IsFeld(true), DataType(DataType = cParameter.enDataType.Number)]
        public int? BuchungSplitnr { get; set; }

        [IsFeld(true), DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime? Buchungdatum { get; set; }

        /// <summary>
        /// Any value here, including 0, makes Mandatreferenz required in ValidateObject; null
        /// leaves it optional.
        /// </summary>
        [IsFeld(true), DataType(DataType = cParameter.enDataType.Number)]
        public int? Einzugsart { get; set; }

        [IsFeld(true)]
        public string Mandatreferenz { get; set; }

        [IsFeld(true), DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime? UnterzeichnungsdatumMandat { get; set; }

        #endregion

        #region Abgeleitete Felder

        /// <summary>
        /// Derived fields carry no IsFeld attribute and are left out of the insert in SaveToDB.
        /// </summary>
        [DisplayInGrid(ColumnCaption = "Empfaenger", Columnname = "Empfaenger", Visible = true, VisibleIndex = 1)]
        public string Empfaenger { get; set; }

        public string Empfaengername { get; set; }
        public string EmpfaengerIBAN { get; set; }
        public string EmpfaengerBIC { get; set; }

        public bool ExportedToBatch { get; set; }

        public enEinzugVerfahren EinzugVerfahren { get; set; } 

        #endregion
        
        #region Konstruktor

        /// <summary>
        /// Sets only base-class configuration; the field properties keep their defaults, so a new
        /// instance fails validation with KeinEmpfaenger until Empfaengernr is set.
        /// </summary>
        public cSEPAUeberweisungPosition(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;
            Tabellenname = "EDIFACT_Ueberweisung_Positionen";
            ObjectGUID = objectGUID;
            DisplayMember = string.Empty;
            ValueMember = string.Empty;
            NeuSpeichernText = "Soll die neue SEPA-Überweisungsposition gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen an der aktuellen SEPA-Überweisungsposition gespeichert werden?";
            NeuFormText = "SEPA-Überweisung Position neu";
            BearbeitenFormText = "SEPA-Überweisung Position bearbeiten";
            LoeschenFrageText = "SEPA-Überweisungsposition löschen?";
            LoeschenFrageTextMehrfach = "Markierte SEPA-Überweisungspositionen löschen?";
        } 

        #endregion

        /// <summary>
        /// Checks run in a fixed order and the first failure wins: with Empfaengernr 0 and Betrag 0
        /// the result is KeinEmpfaenger, not KeinBetrag.
        /// </summary>
        public override object ValidateObject()
        {
            if (Empfaengernr == 0)
                return enValidation.KeinEmpfaenger;

            if (string.IsNullOrEmpty(Referenznummer_Empfaenger))
                return enValidation.KeineReferenznummer;

            // Exact comparison with zero, so only a zero amount fails and negative amounts pass.
            if (Betrag == 0)
                return enValidation.KeinBetrag;

            if (Einzugsart.HasValue && string.IsNullOrEmpty(Mandatreferenz))
                return enValidation.KeineMandatreferenz;

            return enValidation.OK;
        }

        /// <summary>
        /// No upgrade steps exist for this table; every version reports success without touching
        /// the database.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }

        /// <summary>
        /// Builds one CREATE TABLE statement in the dialect of the configured provider and runs it
        /// on the given connection.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            StringBuilder sb = new StringBuilder();

            // Access gets Long, Short, Double and VarChar; the other branch uses int, smallint,
            // float and nvarchar for the same thirteen columns.
            if (Provider == cConnection.enProvider.Access)
            {
                // Position is a 16-bit column in both dialects, so values above 32767 do not fit
                // although the property is an int; Kundendaten and Mandatreferenz allow 50
                // characters, the reference numbers 255.
                sb.Append("CREATE TABLE [EDIFACT_Ueberweisung_Positionen] ([Ueberweisungnr] Long, [Position] Short, [Empfaengernr] Long, [Betrag] Double, ");
                sb.Append("[Referenznummer_Auftraggeber] VarChar(255), [Referenznummer_Empfaenger] VarChar(255), [Kundendaten] VarChar(50), [Buchungnr] Long, ");
                sb.Append("[BuchungSplitnr] Long, 	[Buchungdatum] DateTime, [Einzugsart] Long, [Mandatreferenz] VarChar(50), [UnterzeichnungsdatumMandat] DateTime)");
            }
            else
            {
                sb.Append("CREATE TABLE [EDIFACT_Ueberweisung_Positionen] ([Ueberweisungnr] int, [Position] smallint, [Empfaengernr] int, [Betrag] float, ");
                sb.Append("[Referenznummer_Auftraggeber] nvarchar(255), [Referenznummer_Empfaenger] nvarchar(255), [Kundendaten] nvarchar(50), [Buchungnr] int, ");
                sb.Append("[BuchungSplitnr] int, [Buchungdatum] DateTime, [Einzugsart] int, [Mandatreferenz] nvarchar(50), [UnterzeichnungsdatumMandat] DateTime)");
            }

            using (cCommand comm = new cCommand(sb.ToString(), conn))
            {
                comm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Always inserts a new row and returns true; it never updates, so saving the same
        /// Ueberweisungnr and Position twice adds a second row unless the database enforces the
        /// key.
        /// </summary>
        public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
        {
            // Square brackets quote Position as an identifier; the parameters below follow the
            // order of the VALUES placeholders, which should be kept when columns change.
            using (cCommand comm = new cCommand("INSERT INTO EDIFACT_Ueberweisung_Positionen(Ueberweisungnr, [Position], Empfaengernr, Betrag, " +
                                                "Referenznummer_Auftraggeber, Referenznummer_Empfaenger, Kundendaten, Buchungnr, BuchungSplitnr, Buchungdatum, Einzugsart, Mandatreferenz, UnterzeichnungsdatumMandat) " +
                                                "VALUES (@Ueberweisungnr, @Pos, @Empfaengernr, @Betrag, @Referenz_Auftrag, @Referenz_Empfang, @Kundendaten, @Buchungnr, @BuchungSplitnr, @Buchungdatum, @Einzugsart, @Mandatreferenz, @Unterzeichnungsdatum)", conn))
            {
                // With a transaction the insert joins the caller's transaction; without one it
                // runs on its own.
                if (transaction != null)
                    comm.Transaction = transaction;
                comm.Parameters.Add(new cParameter("@Ueberweisungnr", Ueberweisungnr));
                comm.Parameters.Add(new cParameter("@Pos", Position));
                comm.Parameters.Add(new cParameter("@Empfaengernr", Empfaengernr));
                comm.Parameters.Add(new cParameter("@Betrag", Betrag));
                comm.Parameters.Add(new cParameter("@Referenz_Auftrag", cHelper.VarToString(Referenznummer_Auftraggeber)));
                comm.Parameters.Add(new cParameter("@Referenz_Empfang", cHelper.VarToString(Referenznummer_Empfaenger)));
                comm.Parameters.Add(new cParameter("@Kundendaten", cHelper.VarToString(Kundendaten)));
                // Each nullable value goes out as DBNull.Value when empty so the column receives
                // NULL; Buchungnr alone passes through cHelper.VarToInt.
                if (Buchungnr == null)
                    comm.Parameters.Add(new cParameter("@Buchungnr", DBNull.Value));
                else
                    comm.Parameters.Add(new cParameter("@Buchungnr", cHelper.VarToInt(Buchungnr)));
                if (BuchungSplitnr == null)
                    comm.Parameters.Add(new cParameter("@BuchungSplitnr", DBNull.Value));
                else
                    comm.Parameters.Add(new cParameter("@BuchungSplitnr", BuchungSplitnr));
                if (Buchungdatum == null)
                    comm.Parameters.Add(new cParameter("@Buchungdatum", DBNull.Value));
                else
                    comm.Parameters.Add(new cParameter("@Buchungdatum", Buchungdatum));
                if (Einzugsart == null)
                    comm.Parameters.Add(new cParameter("@Einzugsart", DBNull.Value));
                else
                    comm.Parameters.Add(new cParameter("@Einzugsart", Einzugsart));
                // Passed through cHelper.VarToString rather than mapped to DBNull like the
                // nullable fields.
                comm.Parameters.Add(new cParameter("@Mandatreferenz", cHelper.VarToString(Mandatreferenz)));
                if (UnterzeichnungsdatumMandat == null)
                    comm.Parameters.Add(new cParameter("@Unterzeichnungsdatum", DBNull.Value));
                else
                    comm.Parameters.Add(new cParameter("@Unterzeichnungsdatum", UnterzeichnungsdatumMandat));
                comm.ExecuteNonQuery();
            }

            return true;
        }
    }
}
