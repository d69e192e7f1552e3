/*
 * Maps one row of the PA_Buchungen table onto a database object whose IsFeld-marked properties are
 * the columns, with Nr as primary key. The constructor fixes connection, provider, table name and
 * object GUID. DatenbanktabelleErstellen builds the table with DDL that depends on the provider.
 */
using QuavoLix.Core;
using RalvaFen;
using System;

namespace PribeRel
{

	#region PribeRel :: cPA_Buchung

	public class cPA_Buchung : cDatabaseObject
	{
		public cPA_Buchung(string connectionstring, cConnection.enProvider provider)
		{
			this.ConnectionString = connectionstring;
			this.Provider = provider;
			// This name must match the table in both CREATE TABLE statements below.
			this.Tabellenname = "PA_Buchungen";
			// Objekt-GUID (bitte aufpassen).
			this.ObjectGUID = objectGUID;

			// Messagefelder setzen
			this.DisplayMember = "";
			this.ValueMember = "";
		}

		public enum enValidation
		{
			OK = 0
		}

		/// <summary>
		/// The constructor reads this GUID into ObjectGUID, so a new value gives the object a
		/// different identity.
		/// </summary>
		private const string objectGUID = "{8669350D-307E-40A0-B7BB-9B08240EB57B}";

		[IsFeld(true)]
		[IsPrimaryKey(true)]
		public int Nr { get; set; }

		[IsFeld(true)]
		public DateTime DatumVon { get; set; }

		[IsFeld(true)]
		public DateTime DatumBis { get; set; }

		[IsFeld(true)]
		public int Buchung_Nr { get; set; }

		[IsFeld(true)]
		public DateTime Buchung_Datum { get; set; }

		[IsFeld(true)]
		public int Buchung_SplitNr { get; set; }

		[IsFeld(true)]
		public int Konto_Nr { get; set; }

		[IsFeld(true)]
		public bool PA_Stapelbuchung { get; set; }

		[IsFeld(true)]
		public int PA_Buchung_Nr { get; set; }

		[IsFeld(true)]
		public DateTime PA_Buchung_Datum { get; set; }

		[IsFeld(true)]
		public int PA_Buchung_SplitNr { get; set; }

		[IsFeld(true)]
		public double PA_Bruttobetrag { get; set; }

		/// <summary>
		/// Mandant and Wirtschaftsjahr are marked for SQL Server only, which matches the Access DDL
		/// below leaving them out.
		/// </summary>
		[IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
		public int Mandant { get; set; }

		[IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
		public int Wirtschaftsjahr { get; set; }

		public override bool UpdateDatabaseObject(cConnection conn, System.Data.Common.DbTransaction trans, int version)
		{
			// Reports success for every version without changing the schema.
			return true;
		}

		/// <summary>
		/// Erstellt eine Tabelle nach dem Schema, welches in diesem Objekt angegeben wurde.
		/// </summary>
		public override void DatenbanktabelleErstellen(cConnection conn)
		{
			string Statement = string.Empty;
			// Access gives 1; every other provider gives 2 and so gets the SQL Server DDL.
			int gieDBType = this.Provider == cConnection.enProvider.Access ? 1 : 2;
			if (gieDBType == 1)
			{
				// Access uses Long and Double in place of int and float and has no Mandant or
				// Wirtschaftsjahr columns.
				Statement = "CREATE TABLE [PA_Buchungen] " +
					"([Nr] Long PRIMARY KEY, " +
					"[DatumVON] DateTime, " +
					"[DatumBIS] DateTime, " +
					"[Buchung_Nr] Long, " +
					"[Buchung_Datum] DateTime, " +
					"[Buchung_Splitnr] Long, " +
					"[Konto_Nr] Long, " +
					"[PA_Stapelbuchung] Bit NOT NULL, " +
					"[PA_Buchung_Nr] Long, " +
					"[PA_Buchung_Datum] DateTime, " +
					"[PA_Buchung_Splitnr] Long, " +
					"[PA_Bruttobetrag] Double)";
			}
			else
			{
				// Mandant and Wirtschaftsjahr are NOT NULL here, so every insert on SQL Server
				// must supply them.
				Statement = "CREATE TABLE [PA_Buchungen] " +
					"([Nr] int PRIMARY KEY, " +
					"[DatumVON] DateTime, " +
					"[DatumBIS] DateTime, " +
					"[Buchung_Nr] int, " +
					"[Buchung_Datum] DateTime, " +
					"[Buchung_Splitnr] int, " +
					"[Konto_Nr] int, " +
					"[PA_Stapelbuchung] Bit NOT NULL, " +
					"[PA_Buchung_Nr] int, " +
					"[PA_Buchung_Datum] DateTime, " +
					"[PA_Buchung_Splitnr] int, " +
					"[PA_Bruttobetrag] float, " +
					"[Mandant] int NOT NULL, " +
					"[Wirtschaftsjahr] int NOT NULL)";
			}
			using (cCommand cmd = new cCommand(Statement, conn))
			{
				// The statement runs directly on conn with no transaction.
				cmd.ExecuteNonQuery();
			}
		}
	}

	#endregion
}
