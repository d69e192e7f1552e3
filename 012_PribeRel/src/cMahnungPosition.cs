/*
 * Represents one item row of a Mahnung record, stored in the table Mahnungen_Positionen and
 * identified by Mahnungennr together with Position. The constructor sets the connection, table
 * name, object GUID and the prompt and form texts. ValidateObject checks the fields.
 * DatenbanktabelleErstellen creates the table in the syntax of the chosen provider. SaveToDB
 * inserts the row. SaveToDB does not call ValidateObject itself, so callers should validate before
 * saving.
 */
using System;
using System.Data.Common;
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using RalvaFen;

namespace PribeRel
{
	public class cMahnungPosition : cDatabaseObject
	{
		/// <summary>
		/// Fixed identifier, assigned to ObjectGUID in the constructor.
		/// </summary>
		private const string objectGUID = "{5D63F082-4B30-48F8-9F8C-684F02EC7E27}";

		/// <summary>
		/// Mahnungennr and Position are both marked PrimaryKeyField, so they form a composite key,
		/// and both are hidden in the grid.
		/// </summary>
		[IsFeldAttribute(true)]
		[DisplayInGrid(ColumnCaption = "Mahnungennr", Columnname = "Mahnungennr", Visible = false, VisibleIndex = -1, PrimaryKeyField = true)]
		public int Mahnungennr { get; set; }


		[IsFeldAttribute(true)]
		[DisplayInGrid(ColumnCaption = "Position", Columnname = "Position", Visible = false, VisibleIndex = -1, PrimaryKeyField = true)]
		public int Position { get; set; }

		[IsFeldAttribute(true)]
		[DisplayInGrid(ColumnCaption = "Rechnungs.-Nr", Columnname = "Rechnungsnr", Visible = true, VisibleIndex = 1, SortIndex = 1, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
		public string Rechnungsnr {get; set;}

		/// <summary>
		/// The grid sorts by Rechnungsdatum first (SortIndex 0) and then by Rechnungsnr (SortIndex
		/// 1).
		/// </summary>
		[IsFeldAttribute(true)]
		[DisplayInGrid(ColumnCaption = "Rechnungsdatum", Columnname = "Rechnungsdatum", Visible = true, VisibleIndex = 2, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
		public DateTime Rechnungsdatum {get; set;}

		/// <summary>
		/// Nullable; SaveToDB writes null as a database NULL.
		/// </summary>
		[IsFeldAttribute(true)]
		[DisplayInGrid(ColumnCaption = "Fälligkeitsdatum", Columnname = "Valutadatum", Visible = true, VisibleIndex = 3, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
		public DateTime? Valutadatum {get; set;}

		[IsFeldAttribute(true)]
		[DisplayInGrid(ColumnCaption = "Betrag", Columnname = "Betrag", Visible = true, VisibleIndex = 4, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
		public double Betrag {get; set;}

		/// <summary>
		/// Stored in the table, but it has no DisplayInGrid attribute, so it gets no grid column.
		/// </summary>
		[IsFeldAttribute(true)]
		public int Debitoren_OPNr {get; set;}

	   [IsFeldAttribute(true)]
		[DisplayInGrid(ColumnCaption = "Mahnstufe", Columnname = "Mahnstufe", Visible = true, VisibleIndex = 5, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 0)]
		public int Mahnstufe {get; set;}
		/// <summary>
		/// This property has no IsFeldAttribute. It is not written by SaveToDB and has no column in
		/// the created table.
		/// </summary>
		public DateTime? ZuletztGemahnt { get; set; }

		/// <summary>
		/// Result type returned by ValidateObject, where OK means every check passed.
		/// </summary>
		public enum enValidation
		{
			OK,
			LeereRechnungsnummer,
			MahnstufeKleinerNull,
			MahnstufeGroesserHundert,
			BetragIstNull
		}

		public cMahnungPosition(string connectionstring, cConnection.enProvider provider)
		{
			ConnectionString = connectionstring;
			Provider = provider;
			Tabellenname = "Mahnungen_Positionen";
			ObjectGUID = objectGUID;

			NeuSpeichernText = "Soll die neue Mahnungsposition gespeichert werden?";
			AenderungenSpeichernText = "Sollen die Änderungen an der aktuellen Mahnungsposition gespeichert werden?";
			NeuFormText = "Mahnung Position neu";
			BearbeitenFormText = "Mahnung Position bearbeiten";
			LoeschenFrageText = "Mahnungsposition löschen?";
			LoeschenFrageTextMehrfach = "Markierte Positionen löschen?";


			DisplayMember = "";
			ValueMember = "";

		}

		/// <summary>
		/// Checks run in this order and the first failure is returned. For example, an empty
		/// Rechnungsnr together with Betrag 0 yields LeereRechnungsnummer. Mahnstufe must lie
		/// between 0 and 100 inclusive, and Betrag fails only when it is exactly 0.
		/// </summary>
		public override object ValidateObject()
		{
			if (string.IsNullOrEmpty(Rechnungsnr)) return enValidation.LeereRechnungsnummer;
			if (Betrag == 0) return enValidation.BetragIstNull;
			if (Mahnstufe < 0) return enValidation.MahnstufeKleinerNull;
			if (Mahnstufe > 100) return enValidation.MahnstufeGroesserHundert;

			return enValidation.OK;
		}

		/// <summary>
		/// Reports success for every version without changing the table.
		/// </summary>
		public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
		{
			return true;
		}

		/// <summary>
		/// Access gets Long, Double and VarChar; every other provider gets int, float and nvarchar.
		/// The extra ValutadatumEingabe column is never filled by SaveToDB.
		/// </summary>
		public override void DatenbanktabelleErstellen(cConnection conn)
		{
			string sql = string.Empty;
			if (Provider == cConnection.enProvider.Access)
			{
				sql = "CREATE TABLE [Mahnungen_Positionen] ([Mahnungennr] Long, [Position] Long, [Rechnungsnr] VarChar(50), [Rechnungsdatum] DateTime, [Valutadatum] DateTime, [Betrag] Double, [Debitoren_OPNr] Long, [Mahnstufe] Long, [ValutadatumEingabe] DateTime)";
			}
			else
			{
				sql = "CREATE TABLE [Mahnungen_Positionen] ([Mahnungennr] int, [Position] int, [Rechnungsnr] nvarchar(50), [Rechnungsdatum] DateTime, [Valutadatum] DateTime, [Betrag] float, [Debitoren_OPNr] int, [Mahnstufe] int, [ValutadatumEingabe] DateTime)";
			}

			using (var cmd = new cCommand(sql, conn))
			{
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Always inserts a new row and never updates an existing one. It returns true unless
		/// ExecuteNonQuery throws, in which case the exception propagates to the caller.
		/// </summary>
		public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
		{
			using (var cmd = new cCommand("INSERT INTO Mahnungen_Positionen(Mahnungennr, [Position], Rechnungsnr, Rechnungsdatum, Valutadatum, Betrag, Debitoren_OPNr, Mahnstufe) " +
			                              "VALUES(@Mahnungennr, @Pos, @Rechnungsnr, @Rechnungsdatum, @Valutadatum, @Betrag, @Debitoren_OPNr, @Mahnstufe)", conn))
			{
				// Attaching the caller's transaction lets this insert commit or roll back together
				// with other statements.
				if (transaction != null) cmd.Transaction = transaction;

				cmd.Parameters.Add(new cParameter("@Mahnungennr", Mahnungennr));
				cmd.Parameters.Add(new cParameter("@Pos", Position));
				cmd.Parameters.Add(new cParameter("@Rechnungsnr", Rechnungsnr));
				cmd.Parameters.Add(new cParameter("@Rechnungsdatum", Rechnungsdatum));
				// A null Valutadatum is converted to DBNull.Value so that the parameter writes SQL
				// NULL.
				if (Valutadatum == null)
					cmd.Parameters.Add(new cParameter("@Valutadatum", DBNull.Value));
				else
					cmd.Parameters.Add(new cParameter("@Valutadatum", Valutadatum));
				cmd.Parameters.Add(new cParameter("@Betrag", Betrag));
				cmd.Parameters.Add(new cParameter("@Debitoren_OPNr", Debitoren_OPNr));
				cmd.Parameters.Add(new cParameter("@Mahnstufe", Mahnstufe));

				cmd.ExecuteNonQuery();
			}

			return true;
		}

	}
}
