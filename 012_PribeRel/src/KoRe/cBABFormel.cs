/*
 * Maps a formula record in the Formeln table together with its list of positions from
 * Formeln_Positionen. The constructor sets the table name, key and display members and the dialog
 * texts. ValidateObject requires a name and at least one position. LoadFromDB reads the header
 * through the base class and then fills Positionen by FormelNr. SaveToDB writes the header and
 * replaces all stored positions inside one transaction. TableView limits lists to the current
 * Mandant on SQL Server.
 */
using QuavoLix;
using System;
using System.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.Specialized;
using System.Data.Common;

using QuavoLix.Core;
using QuavoLix.UI.Grid;
using RalvaFen;


namespace PribeRel.KoRe
{
	public class cBABFormel : cDatabaseObject
	{
		private const string objectGUID = "{AB266A31-8A20-4E1A-BB70-BA176E2F4C04}";

		[IsFeld(true)]
		[IsPrimaryKey(true)]
		[IsAutoWertFeld(true)]
		[DisplayInDropdown(Columnname = "Nr", PrimaryKeyField = true, Visible = false, VisibleIndex = -1)]
		[DisplayInGrid(Columnname = "Nr", PrimaryKeyField = true, Visible = false, VisibleIndex = -1)]
		public int Nr { get; set; }

		[IsFeld(true)]
		[DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1)]
		[DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1)]
		public string Bezeichnung { get; set; }

		[IsFeld(true)]
		[DisplayInGrid(Columnname = "geaendert_am", ColumnCaption = "geändert am", Visible = false, VisibleIndex = 2, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
		[DataType(DataType = cParameter.enDataType.DateTime)]
		public DateTime Geaendert_am { get; set; }

		[IsFeld(true)]
		[DisplayInGrid(Columnname = "geaendert_von", ColumnCaption = "geändert von", Visible = false, VisibleIndex = 3)]
		public string Geaendert_von { get; set; }

		/// <summary>
		/// Only the SQL Server table has this column, and TableView filters on it there.
		/// </summary>
		[IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
		public int? Mandant { get; set; }

		/// <summary>
		/// The positions this formula owns. The list is never null after construction, and
		/// LoadFromDB replaces it before reading.
		/// </summary>
		public List<cBABFormel_Position> Positionen { get; set; }


		public cBABFormel(string connectionstring, cConnection.enProvider provider)
		{
			ConnectionString = connectionstring;
			Provider = provider;
			Tabellenname = "Formeln";

			ObjectGUID = objectGUID;

			DisplayMember = "Bezeichnung";
			ValueMember = "Nr";

			NeuSpeichernText = "Soll die neue Formel gespeichert werden?";
			AenderungenSpeichernText = "Sollen die Änderungen an der aktuellen Formel gespeichert werden?";
			NeuFormText = "Formel neu";
			BearbeitenFormText = "Formel bearbeiten";
			LoeschenFrageText = "Formel löschen?";
			LoeschenFrageTextMehrfach = "Markierte Formel löschen?";

			Positionen = new List<cBABFormel_Position>();
		}


		/// <summary>
		/// The checks run in order, so a formula with an empty name and no positions yields
		/// KeineBezeichnung, not KeinePositionen. The result is an enValidation value boxed as
		/// object.
		/// </summary>
		public override object ValidateObject()
		{
			if (string.IsNullOrEmpty(Bezeichnung))
				return enValidation.KeineBezeichnung;

			if (Positionen.Count == 0)
				return enValidation.KeinePositionen;

			return enValidation.OK;
		}
		
		public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
		{
			return true;
		}

		public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
		{
			bool vorhandenVorher;

			// Captured before the header save so that UpdateGridView learns whether this was an
			// existing record.
			vorhandenVorher = Geladen;

			// Opens a fresh connection from ConnectionString and its own transaction in place of
			// the ones passed in, so the header and its positions commit or roll back together.
			using (conn = new cConnection(Provider, ConnectionString))
			{
				conn.Open();
				transaction = conn.BeginTransaction();

				try
				{
					base.SaveToDB(conn, transaction, null);

					// Stored positions are replaced as a whole: all rows of this formula are
					// deleted, then each entry in Positionen is written again, so entries removed
					// from the list vanish from the table.
					using (cCommand cmdPosDelete = new cCommand("DELETE FROM Formeln_Positionen WHERE FormelNr=@FormelNr", conn, transaction))
					{
						cmdPosDelete.Parameters.Add(new cParameter("@FormelNr", Nr));
						cmdPosDelete.ExecuteNonQuery();
					}

					foreach (var item in Positionen)
					{
						// Each position is reset to not loaded and relinked to this formula's Nr
						// before its own SaveToDB runs in the same transaction.
						item.Geladen = false;
						item.FormelNr = Nr;
						item.SaveToDB(conn, transaction, null);
					}

					transaction.Commit();

				}
				catch (Exception ex)
				{
					// Rolls back both the header and the positions, then rethrows with the same
					// message and the original exception as the inner exception.
					transaction.Rollback();
					throw new Exception(ex.Message, ex);
				}
			}

			UpdateGridView(vorhandenVorher, gridview);

			return true;
		}

		public override bool LoadFromDB(cConnection conn, ListDictionary where)
		{
			// Tracks whether this method opened the connection itself, so that a connection passed
			// in by the caller is left open.
			bool blnConnClose = false;

			if (conn == null)
			{
				conn = new cConnection(Provider, ConnectionString);
				conn.Open();
				blnConnClose = true;
			}

			// Reset first, so a failed header load leaves an empty list rather than the positions
			// of a previously loaded formula.
			Positionen = new List<cBABFormel_Position>();

			if (base.LoadFromDB(conn, where))
            {
				// Positions come back sorted by their own Nr. Each one gets FormelNr from this
				// header's Nr, and every numeric column is converted through cHelper.VarToInt.
				using (cCommand cmdPositionen = new cCommand("SELECT * FROM Formeln_Positionen WHERE FormelNr=@Nr ORDER BY Nr", conn))
				{
					cmdPositionen.Parameters.Add(new cParameter("@Nr", Nr));
					DbDataReader dataReader = cmdPositionen.ExecuteReader();
					while (dataReader.Read())
					{
						Positionen.Add(new cBABFormel_Position(this.ConnectionString, this.Provider)
						{
							Nr = cHelper.VarToInt(dataReader["Nr"]),
							FormelNr = Nr,
							Bezeichnung = cHelper.VarToString(dataReader["Bezeichnung"]),
							Operator = cHelper.VarToString(dataReader["Operator"]),
							Konto = cHelper.VarToInt(dataReader["Konto"]),
							Kostenstelle = cHelper.VarToInt(dataReader["Kostenstelle"]),
							Einzelkosten = cHelper.VarToInt(dataReader["Einzelkosten"]),
							Gemeinkosten = cHelper.VarToInt(dataReader["Gemeinkosten"]),
							Formel = cHelper.VarToInt(dataReader["Formel"])
						});
					}
					dataReader.Close();
				}
			}

			if (blnConnClose)
			{
				conn.Close();
				conn.Dispose();
			}

			return true;
		}

		/// <summary>
		/// Creates the Formeln header table. Access uses Long and VarChar types, while SQL Server
		/// uses int and nvarchar and adds a required Mandant column.
		/// </summary>
		public override void DatenbanktabelleErstellen(cConnection conn)
        {
			string strSQL = string.Empty;

			if (Provider == cConnection.enProvider.Access)
			{
				strSQL += " CREATE TABLE [" + "Formeln" + "] (";
				strSQL += " [" + "Nr" + "] Long NOT NULL IDENTITY(1,1) PRIMARY KEY,";
				strSQL += " [" + "Bezeichnung" + "] VarChar(50),";
				strSQL += " [" + "geaendert_am" + "] DateTime,";
				strSQL += " [" + "geaendert_von" + "] VarChar(50)";
				strSQL += ")";
			}
			else
			{
				strSQL += " CREATE TABLE [" + "Formeln" + "] (";
				strSQL += " [" + "Nr" + "] int NOT NULL IDENTITY(1,1) PRIMARY KEY,";
				strSQL += " [" + "Bezeichnung" + "] nvarchar(50),";
				strSQL += " [" + "geaendert_am" + "] datetime,";
				strSQL += " [" + "geaendert_von" + "] nvarchar(50),";
				strSQL += " [" + "Mandant" + "] int NOT NULL";
				strSQL += ")";
			}

			using (cCommand cmdCreateTable = new cCommand(strSQL, conn))
			{
				cmdCreateTable.ExecuteNonQuery();
			}
		}

		public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
		{
			// On SQL Server every list is limited to the current client; the filter is appended to
			// any given WHERE clause with AND. A null Mandant yields "Mandant=" with no value.
			if (Provider == cConnection.enProvider.SQLServer)
			{
				// For example, where " WHERE Bezeichnung LIKE @b" with Mandant 3 becomes " WHERE
				// Bezeichnung LIKE @b AND Formeln.Mandant=3".
				if (string.IsNullOrEmpty(where))
					where = " WHERE " + Tabellenname + ".Mandant=" + Mandant.ToString();
				else
					where += " AND " + Tabellenname + ".Mandant=" + Mandant.ToString();
			}

			return base.TableView(where, orderby, parameter);
		}

		public override Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
		{
			throw new NotImplementedException();
		}

		public enum enValidation { OK, KeineBezeichnung, KeinePositionen }
	}
}
