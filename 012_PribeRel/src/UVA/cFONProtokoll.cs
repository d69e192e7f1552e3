/*
 * Maps rows of the FONProtokoll table onto a cDatabaseObject. Each property marked with
 * IsFeldAttribute is a column, and the DisplayInGrid and DisplayInDropdown attributes set the
 * caption, position, visibility and sorting used when lists are shown. The constructor supplies
 * the connection, provider and table name to the base class. DatenbanktabelleErstellen creates the
 * table in the dialect of the chosen provider. On SQL Server, TableView adds a Mandant filter so
 * that only the current Mandant's rows are listed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Principal;
using RalvaFen;
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using static QuavoLix.Core.cDatabaseObject;
using static QuavoLix.Core.IsFeldAttribute;

namespace PribeRel.UVA
{
	public class cFONProtokoll : cDatabaseObject
	{
		/// <summary>
		/// Fixed identifier that the constructor passes to the base class as ObjectGUID.
		/// </summary>
		private const string objectGUID = "{5CE6D97A-1747-47C2-8AC4-04A9DBD50828}";

		/// <summary>
		/// OK is the only value, and ValidateObject returns it unconditionally, so validation
		/// rejects no entry.
		/// </summary>
		public enum enValidation
		{
			OK = 0
		}

		[IsFeldAttribute(true)]
		[IsPrimaryKeyAttribute(true)]
		[IsAutoWertFeldAttribute(true)]
		[DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, VisibleIndex = -1, PrimaryKeyField = true)]
		[DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, VisibleIndex = -1, PrimaryKeyField = true)]
		public int Nr { get; set; }

		/// <summary>
		/// SortIndex 0 with descending order lists the newest entries first in grids and dropdowns.
		/// </summary>
		[IsFeldAttribute(true)]
		[DisplayInDropdown(Columnname = "Datum", ColumnCaption = "Datum", Visible = true, VisibleIndex = 1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Descending)]
		[DisplayInGrid(Columnname = "Datum", ColumnCaption = "Datum", Visible = true, VisibleIndex = 1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Descending)]
		public DateTime Datum { get; set; }

		[IsFeldAttribute(true)]
		[DisplayInDropdown(Columnname = "Datei", ColumnCaption = "Datei", Visible = true, VisibleIndex = 2)]
		[DisplayInGrid(Columnname = "Datei", ColumnCaption = "Datei", Visible = true, VisibleIndex = 2)]
		public string Datei { get; set; }

		[IsFeldAttribute(true)]
		[DisplayInDropdown(Columnname = "MeldeZeitraumStart", ColumnCaption = "MeldeZeitraum Start", Visible = true, VisibleIndex = 2)]
		[DisplayInGrid(Columnname = "MeldeZeitraumStart", ColumnCaption = "MeldeZeitraum Start", Visible = true, VisibleIndex = 2)]
		public string MeldeZeitraumStart { get; set; }

		[IsFeldAttribute(true)]
		[DisplayInDropdown(Columnname = "MeldeZeitraumEnde", ColumnCaption = "MeldeZeitraum Ende", Visible = true, VisibleIndex = 3)]
		[DisplayInGrid(Columnname = "MeldeZeitraumEnde", ColumnCaption = "MeldeZeitraum Ende", Visible = true, VisibleIndex = 3)]
		public string MeldeZeitraumEnde { get; set; }

		[IsFeldAttribute(true)]
		[DisplayInDropdown(Columnname = "Art", ColumnCaption = "Art", Visible = true, VisibleIndex = 4)]
		[DisplayInGrid(Columnname = "Art", ColumnCaption = "Art", Visible = true, VisibleIndex = 4)]
		public string Art { get; set; }

		[IsFeldAttribute(true)]
		[DisplayInDropdown(Columnname = "Databox", ColumnCaption = "Databox", Visible = true, VisibleIndex = 5)]
		[DisplayInGrid(Columnname = "Databox", ColumnCaption = "Databox", Visible = true, VisibleIndex = 5)]
		public string Databox { get; set; }

		[IsFeldAttribute(true)]
		[DisplayInDropdown(Columnname = "Paketnummer", ColumnCaption = "Paketnummer", Visible = true, VisibleIndex = 6)]
		[DisplayInGrid(Columnname = "Paketnummer", ColumnCaption = "Paketnummer", Visible = true, VisibleIndex = 6)]
		public string Paketnummer { get; set; }

		/// <summary>
		/// Marked as a column only for SQL Server, which matches the Access table having no Mandant
		/// column; TableView reads it to build its filter.
		/// </summary>
		[IsFeldAttribute(true, IsFeldAttribute.enDatabaseType.SQLServer)]
		public int? Mandant { get; set; }


		/// <summary>
		/// On SQL Server, set Mandant after construction, because TableView builds its filter from
		/// it.
		/// </summary>
		public cFONProtokoll(string connectionstring, cConnection.enProvider provider)
		{
			ConnectionString = connectionstring;
			Provider = provider;

			Tabellenname = "FONProtokoll";
			ObjectGUID = objectGUID;
			DisplayMember = ""; ValueMember = "";
		}

		public override object ValidateObject()
		{
			return enValidation.OK;
		}

		/// <summary>
		/// Reports success without changing anything, so every existing table version is accepted
		/// as it is.
		/// </summary>
		public override bool UpdateDatabaseObject(cConnection conn, System.Data.Common.DbTransaction trans, int version)
		{
			return true;
		}

		/// <summary>
		/// Uses two dialects: Access gets Long and VarChar columns, while SQL Server gets int and
		/// nvarchar plus a NOT NULL Mandant column. Column lengths are the same in both, for
		/// example Art holds at most 10 characters.
		/// </summary>
		public override void DatenbanktabelleErstellen(cConnection conn)
		{
			string cmdstr = string.Empty;
			if (Provider == cConnection.enProvider.Access)
			{
				cmdstr = "CREATE TABLE [FONProtokoll] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
																"[Datum] DateTime, " +
																"[Datei] VarChar(255), " +
																"[MeldeZeitraumStart] VarChar(55), " +
																"[MeldeZeitraumEnde] VarChar(55), " +
																"[Art] VarChar(10), " +
																" [Databox] VarChar(255)" +
																", [Paketnummer] VarChar(20))";
			}
			else
			{
				cmdstr = "CREATE TABLE [FONProtokoll] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
																"[Datum] DateTime, " +
																"[Datei] nvarchar(255), " +
																"[MeldeZeitraumStart] nvarchar(55), " +
																"[MeldeZeitraumEnde] nvarchar(55), " +
																"[Art] nvarchar(10), " +
																" [Databox] nvarchar(255)" +
																", [Paketnummer] nvarchar(20)" +
																", [Mandant] int NOT NULL)";
			}
			using (cCommand cmd = new cCommand(cmdstr, conn))
			{
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// On SQL Server a non-empty where must already begin with WHERE, because the Mandant
		/// condition is appended with AND. An empty where gets a new WHERE clause instead. For
		/// example, Mandant 3 with where " WHERE Art='U'" passes " WHERE Art='U' AND Mandant=3" to
		/// the base.
		/// </summary>
		public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
		{
			if (Provider == cConnection.enProvider.SQLServer)
			{
				if (string.IsNullOrEmpty(where))
				{
					where = " WHERE Mandant=" + Mandant.ToString();
				}
				else
				{
					where += " AND Mandant=" + Mandant.ToString();
				}
			}

			return base.TableView(where, orderby, parameter);
		}
	}
}
