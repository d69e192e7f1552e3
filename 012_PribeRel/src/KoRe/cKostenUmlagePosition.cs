/*
 * Maps one row of Umlagen_Positionen: the value of an allocation assigned to one cost centre,
 * linked to its header through UmlageNr. cKostenUmlage builds these objects in LoadFromDB and
 * saves them in SaveToDB; this class only creates its table per provider and does no migration.
 */
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using RalvaFen;
using System;
using System.Data.Common;

namespace PribeRel.KoRe
{
	public class cKostenUmlagePosition : cDatabaseObject
	{
		private const string objectGUID = "{7464BC7E-FEAB-4E76-A106-2B2AA743FF8E}";

		[IsFeld(true)]
		[IsPrimaryKey(true)]
		[IsAutoWertFeld(true)]
		[DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, VisibleIndex = -1)]
		public int Nr { get; set; }

		[IsFeld(true)]
		public int UmlageNr { get; set; }

		[IsFeld(true)]
		public int KostenstelleNr { get; set; }

		/// <summary>
		/// Wert is stored as Double or float and shown in the grid with two decimal places.
		/// </summary>
		[IsFeld(true)]
		[DisplayInGrid(Columnname = "Wert", ColumnCaption = "Wert", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, VisibleIndex = 2, Nachkommastellen = 2)]
		public double Wert { get; set; }

		/// <summary>
		/// KostenstelleBezeichnung has no IsFeld, so it is not stored; cKostenUmlage.LoadFromDB
		/// fills it from the Kostenstellen join, and the grid shows it as the first column.
		/// </summary>
		[DisplayInGrid(Columnname = "KostenstelleBezeichnung", ColumnCaption = "Kostenstelle", VisibleIndex = 1)]
		public string KostenstelleBezeichnung { get; set; }

		public cKostenUmlagePosition(string connectionstring, cConnection.enProvider provider)
		{
			ConnectionString = connectionstring;
			Provider = provider;

			Tabellenname = "Umlagen_Positionen";
			ObjectGUID = objectGUID;

			DisplayMember = string.Empty;
			ValueMember = string.Empty;
		}

		public enum enValidation
		{
			OK
		}

		public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
		{
			// Returns true for any version without running SQL, so the table is never altered
			// here.
			return true;
		}

		public override void DatenbanktabelleErstellen(cConnection conn)
		{
			string strsql = string.Empty;

			// Only Access gets Long and Double columns; every other provider gets int and float.
			if (Provider == cConnection.enProvider.Access)
			{
				strsql = "CREATE TABLE [Umlagen_Positionen] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, ";
				strsql += "[UmlageNr] Long, ";
				strsql += "[KostenstelleNr] Long, ";
				strsql += "[Wert] Double)";
			}
			else
			{
				strsql = "CREATE TABLE [Umlagen_Positionen] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, ";
				strsql += "[UmlageNr] int, ";
				strsql += "[KostenstelleNr] int, ";
				strsql += "[Wert] float)";
			}
			using (var cmdstm = new cCommand(strsql, conn))
			{
				cmdstm.ExecuteNonQuery();
			}
		}
	}
}
