/*
 * Maps one row of the Kosten_Buchungen_Positionen table to an object whose IsFeld properties are
 * the stored columns, with Nr as the auto-numbered key. The constructor binds the object to its
 * connection string, provider, table name and GUID. DatenbanktabelleErstellen creates the table
 * with column types chosen per provider, and UpdateDatabaseObject leaves the schema unchanged for
 * every version.
 */
using QuavoLix.Core;
using RalvaFen;
using System;
using System.Data.Common;

namespace PribeRel.KoRe
{
	public class cKostenBuchungPosition : cDatabaseObject
	{
		// ********************************************************************************************
		// Konstruktor
		// ********************************************************************************************
		#region konstruktor
		private const string objectGUID = "{808E01BE-813B-413B-BCF5-350652999173}";

		/// <summary>
		/// Nr comes from the IDENTITY(1,1) column, so the database numbers new rows 1, 2, 3 and so
		/// on.
		/// </summary>
		[IsFeld(true), IsPrimaryKey(true), IsAutoWertFeld(true)]
		public int Nr { get; set; }

		[IsFeld(true)]
		public int KostenNr { get; set; }

		[IsFeld(true)]
		public int PositionNr { get; set; }

		[IsFeld(true)]
		public double Betrag { get; set; }

		/// <summary>
		/// Fix is a non-nullable bool, and its column is Bit NOT NULL, so every stored row must
		/// have a value for it.
		/// </summary>
		[IsFeld(true)]
		public bool Fix { get; set; }

		/// <summary>
		/// These are nullable so a position can carry neither a cost centre nor a cost carrier;
		/// their columns are created without NOT NULL to match.
		/// </summary>
		[IsFeld(true)]
		public int? KostenstelleNr { get; set; }

		[IsFeld(true)]
		public int? KostentraegerNr { get; set; }

		[IsFeld(true)]
		public string Anmerkung { get; set; }

		public cKostenBuchungPosition(string connectionstring, cConnection.enProvider provider)
		{
			ConnectionString = connectionstring;
			Provider = provider;

			Tabellenname = "Kosten_Buchungen_Positionen";
			ObjectGUID = objectGUID;

			DisplayMember = "";
			ValueMember = "";
		}

		#endregion

		// ********************************************************************************************
		// ENUM
		// ********************************************************************************************
		#region ENUM

		public enum enValidation
		{
			OK
		}

		#endregion

		// ********************************************************************************************
		// DATENBANKFUNKTIONEN
		// ********************************************************************************************
		#region DATENBANKFUNKTIONEN

		public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
		{
			// Returns true for any version without running SQL, so an existing table is never
			// altered here.
			return true;
		}

		public override void DatenbanktabelleErstellen(cConnection conn)
		{
			string strsql = string.Empty;

			// Only Access gets the Long/Double/VarChar script; every other provider gets the
			// int/float/nvarchar script.
			if (Provider == cConnection.enProvider.Access)
			{
				strsql = "CREATE TABLE [Kosten_Buchungen_Positionen] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, ";
				strsql += "[KostenNr] Long, ";
				strsql += "[PositionNr] Long, ";
				strsql += "[Betrag] Double, ";
				strsql += "[Fix] Bit NOT NULL, ";
				strsql += "[KostenstelleNr] Long, ";
				strsql += "[KostentraegerNr] Long, ";
				// Anmerkung holds at most 255 characters in both schemas.
				strsql += "[Anmerkung] VarChar(255))";
			}
			else
			{
				strsql = "CREATE TABLE [Kosten_Buchungen_Positionen] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, ";
				strsql += "[KostenNr] int, ";
				strsql += "[PositionNr] int, ";
				strsql += "[Betrag] float, ";
				strsql += "[Fix] Bit NOT NULL, ";
				strsql += "[KostenstelleNr] int, ";
				strsql += "[KostentraegerNr] int, ";
				strsql += "[Anmerkung] nvarchar(255))";
			}

			// Runs on the passed connection without a transaction, and the command is disposed
			// once the statement has run.
			using (var cmdstm = new cCommand(strsql, conn))
			{
				cmdstm.ExecuteNonQuery();
			}
		}
		#endregion
	}
}
