/*
 * Maps one position of a booking template, linked to its template through SchabloneNr and holding
 * Anteil, optional KostenstelleNr and KostentraegerNr, Fix, Anmerkung and Betrag. The constructor
 * chooses the table name by provider. DatenbanktabelleErstellen builds that same table with Access
 * or SQL Server column types.
 */
using System;
using System.Data.Common;

using QuavoLix.Core;
using RalvaFen;


namespace PribeRel.KoRe
{
	public class cKostenBuchungSchablonePosition : cDatabaseObject
	{
		private const string objectGUID = "{46858BE3-A50B-4CB0-80E9-CB92C7692530}";

		[IsFeld(true)]
		[IsPrimaryKey(true)]
		[IsAutoWertFeld(true)]
		public int Nr { get; set; }
		[IsFeld(true)]
		public int SchabloneNr { get; set; }
		[IsFeld(true)]
		public int PositionNr { get; set; }
		/// <summary>
		/// Held as Double on Access and float on SQL Server, as is Betrag.
		/// </summary>
		[IsFeld(true)]
		public double Anteil { get; set; }
		/// <summary>
		/// Nullable, and the created columns accept NULL.
		/// </summary>
		[IsFeld(true)]
		public int? KostenstelleNr { get; set; }
		[IsFeld(true)]
		public int? KostentraegerNr { get; set; }
		[IsFeld(true)]
		public bool Fix { get; set; }
		[IsFeld(true)]
		public string Anmerkung { get; set; }
		[IsFeld(true)]
		public double Betrag { get; set; }


		public cKostenBuchungSchablonePosition(string connectionstring, cConnection.enProvider provider)
        {
			ConnectionString = connectionstring;
            Provider = provider;

			// Provider must be set before this check. Access uses "Buchungsschablonen_Positionen"
			// and every other provider uses "Kostenbuchungschablonen_Positionen".
			if (Provider == cConnection.enProvider.Access)
            {
                Tabellenname = "Buchungsschablonen_Positionen";
            }
			else
			{
				Tabellenname = "Kostenbuchungschablonen_Positionen";
			}

            ObjectGUID = objectGUID;

            DisplayMember = string.Empty;
            ValueMember = string.Empty;
        }


        public override object ValidateObject()
        {
			throw new NotImplementedException();
        }

        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
			return true;
        }

        /// <summary>
        /// The table names written here must match those chosen in the constructor, or later reads
        /// and writes through Tabellenname would target a table that was never created.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            string strSQL = string.Empty;

            if (Provider == cConnection.enProvider.Access)
            {
                strSQL += " CREATE TABLE [" + "Buchungsschablonen_Positionen" + "] (";
				strSQL += " [" + "Nr" + "] Long NOT NULL IDENTITY(1,1) PRIMARY KEY,";
				strSQL += " [" + "SchabloneNr" + "] Long,";
				strSQL += " [" + "PositionNr" + "] Long,";
				strSQL += " [" + "Anteil" + "] Double,";
                strSQL += " [" + "KostenstelleNr" + "] Long,";
                strSQL += " [" + "KostentraegerNr" + "] Long,";
				// Fix is the only column besides Nr declared NOT NULL, matching the non-nullable
				// bool property.
				strSQL += " [" + "Fix" + "] Bit NOT NULL,";
				strSQL += " [" + "Anmerkung" + "] VarChar(255),";
				strSQL += " [" + "Betrag" + "] Double";
				strSQL += ")";
			}
            else
            {
				strSQL += " CREATE TABLE [" + "Kostenbuchungschablonen_Positionen" + "] (";
				strSQL += " [" + "Nr" + "] int NOT NULL IDENTITY(1,1) PRIMARY KEY,";
				strSQL += " [" + "SchabloneNr" + "] int,";
				strSQL += " [" + "PositionNr" + "] int,";
				strSQL += " [" + "Anteil" + "] float,";
				strSQL += " [" + "KostenstelleNr" + "] int,";
				strSQL += " [" + "KostentraegerNr" + "] int,";
				strSQL += " [" + "Fix" + "] Bit NOT NULL,";
				strSQL += " [" + "Anmerkung" + "] nvarchar(255),";
				strSQL += " [" + "Betrag" + "] float";
				strSQL += ")";
			}

			using (cCommand cmdCreateTable = new cCommand(strSQL, conn))
			{
				cmdCreateTable.ExecuteNonQuery();
			}
        }

		public enum enValidation { OK }
	}
}
