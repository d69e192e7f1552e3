/*
 * Maps one position row of a formula in the Formeln_Positionen table, linked to its formula
 * through FormelNr. It has no display or value member. cBABFormel loads it by filling its fields
 * from a reader and saves it inside the formula's transaction. DatenbanktabelleErstellen builds
 * the table for Access or for SQL Server.
 */
using System;
using System.Data.Common;

using QuavoLix.Core;
using RalvaFen;


namespace PribeRel.KoRe
{
	public class cBABFormel_Position : cDatabaseObject
	{
		private const string objectGUID = "{DB405CED-E5E9-402B-91E8-9B7D2D2A4A2E}";

		[IsFeld(true)]
		[IsPrimaryKey(true)]
		[IsAutoWertFeld(true)]
		public int Nr { get; set; }

		/// <summary>
		/// Key of the owning formula. cBABFormel overwrites it with its own Nr on both load and
		/// save.
		/// </summary>
		[IsFeld(true)]
		public int FormelNr { get; set; }

		[IsFeld(true)]
		public string Bezeichnung { get; set; }

		/// <summary>
		/// Held in a text column of at most 10 characters, per the created table.
		/// </summary>
		[IsFeld(true)]
		public string Operator { get; set; }

		[IsFeld(true)]
		public int Konto { get; set; }

		[IsFeld(true)]
		public int Kostenstelle { get; set; }
		[IsFeld(true)]
		public int Einzelkosten { get; set; }
		[IsFeld(true)]
		public int Gemeinkosten { get; set; }
		[IsFeld(true)]
		public int Formel { get; set; }


		public cBABFormel_Position(string connectionstring, cConnection.enProvider provider)
		{
			ConnectionString = connectionstring;
			Provider = provider;
			Tabellenname = "Formeln_Positionen";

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
		/// Creates Formeln_Positionen with Long and VarChar columns on Access, or int and nvarchar
		/// otherwise. Apart from Nr, no column is declared NOT NULL, and there is no Mandant
		/// column.
		/// </summary>
		public override void DatenbanktabelleErstellen(cConnection conn)
		{
			string strSQL = string.Empty;

			if (Provider == cConnection.enProvider.Access)
			{
				strSQL += " CREATE TABLE [" + "Formeln_Positionen" + "] (";
				strSQL += " [" + "Nr" + "] Long NOT NULL IDENTITY(1,1) PRIMARY KEY,";
				strSQL += " [" + "FormelNr" + "] Long,";
				strSQL += " [" + "Bezeichnung" + "] VarChar(50),";
				strSQL += " [" + "Operator" + "] VarChar(10),";
				strSQL += " [" + "Konto" + "] Long,";
				strSQL += " [" + "Kostenstelle" + "] Long,";
				strSQL += " [" + "Einzelkosten" + "] Long,";
				strSQL += " [" + "Gemeinkosten" + "] Long,";
				strSQL += " [" + "Formel" + "] Long";
				strSQL += ")";
			}
			else
			{
				strSQL += " CREATE TABLE [" + "Formeln_Positionen" + "] (";
				strSQL += " [" + "Nr" + "] int NOT NULL IDENTITY(1,1) PRIMARY KEY,";
				strSQL += " [" + "FormelNr" + "] int,";
				strSQL += " [" + "Bezeichnung" + "] nvarchar(50),";
				strSQL += " [" + "Operator" + "] nvarchar(10),";
				strSQL += " [" + "Konto" + "] int,";
				strSQL += " [" + "Kostenstelle" + "] int,";
				strSQL += " [" + "Einzelkosten" + "] int,";
				strSQL += " [" + "Gemeinkosten" + "] int,";
				strSQL += " [" + "Formel" + "] int";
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
