/*
 * Maps one row of the Anzahlungskonten table, which holds an AnzahlungsartNr together with
 * KontoNr, Anzahlungskonto, UStSatz and a change stamp, and creates that table on demand. The
 * provider stored by the constructor decides in DatenbanktabelleErstellen whether Access or SQL
 * Server column types are used. No rows are seeded.
 */
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using RalvaFen;
using System;
using System.Data.Common;

namespace PribeRel
{
    public class cAnzahlungskonto : cDatabaseObject
    {
        private const string objectGUID = "{57D5E175-549E-4222-B25C-3DA65730D26F}";

        [IsFeldAttribute(true)]
        [IsPrimaryKey(true)]
        [IsAutoWertFeld(true)]
        public Int32 Nr { get; set; }

        /// <summary>
        /// Holds an Nr of the Anzahlungsarten table. Neither schema declares a foreign key, so the
        /// database does not check the value.
        /// </summary>
        [IsFeldAttribute(true)]
        public Int32 AnzahlungsartNr { get; set; }

        [IsFeldAttribute(true)]
        public Int32 KontoNr { get; set; }

        [IsFeldAttribute(true)]
        public Int32 Anzahlungskonto { get; set; }

        [IsFeldAttribute(true)]
        public Int32 UStSatz { get; set; }

        /// <summary>
        /// Hidden in grids (Visible false, VisibleIndex -1) but shown as date and time when made
        /// visible. The DataType attribute marks it with the DateTime parameter type.
        /// </summary>
        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "geaendert_am", ColumnCaption = "geändert am", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.DateTime)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime Geaendert_am { get; set; }

        /// <summary>
        /// Both schemas cap geaendert_von at 35 characters.
        /// </summary>
        [IsFeldAttribute(true)]
        public String Geaendert_von { get; set; }

        /// <summary>
        /// Only the SQL Server schema has a Mandant column, declared NOT NULL.
        /// </summary>
        [IsFeldAttribute(true, QuavoLix.Core.IsFeldAttribute.enDatabaseType.SQLServer)]
        public Int32? Mandant { get; set; }

        #region Constructors
        public cAnzahlungskonto(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;

            Tabellenname = "Anzahlungskonten";

            ObjectGUID = objectGUID;

            DisplayMember = "";
            ValueMember = "";

        }
        public enum enValidation
        {
            OK,
        }
        #endregion
        #region Methods
        public override object ValidateObject()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reports success for every version without running a command.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }

        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            string strSQL = string.Empty;

            if (Provider == cConnection.enProvider.Access)
            {
                // Access uses Long and VarChar where SQL Server uses int and nvarchar. Apart from
                // Mandant, the columns match.
                strSQL = "CREATE TABLE [Anzahlungskonten] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [AnzahlungsartNr] Long, [KontoNr] Long, [geaendert_am] DateTime, [geaendert_von] VarChar(35), [Anzahlungskonto] Long, [UStSatz] Long)";
            }
            else
            {
                strSQL = "CREATE TABLE [Anzahlungskonten] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [AnzahlungsartNr] int, [KontoNr] int, [geaendert_am] DateTime, [geaendert_von] nvarchar(35), [Anzahlungskonto] int, [UStSatz] int, [Mandant] int NOT NULL)";
            }

            using (cCommand cmd = new cCommand(strSQL, conn))
            {
                cmd.ExecuteNonQuery();

            }
        }
        #endregion
    }
}
