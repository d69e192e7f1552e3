/*
 * Represents a cost allocation header in Umlagen together with its positions from
 * Umlagen_Positionen. LoadFromDB reads the header through the base class and then fills Positionen
 * from a join with Kostenstellen, so each position carries its cost centre name. SaveToDB writes
 * the header and all positions in one transaction: it deletes every stored position of the
 * allocation, then saves the in-memory list anew. ValidateObject demands a name and at least one
 * position. On SQL Server, Mandant is a real column, and TableView restricts listings to the
 * current Mandant.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using RalvaFen;

namespace PribeRel.KoRe
{
	public class cKostenUmlage : cDatabaseObject
	{
		/// <summary>
		/// Returned by ValidateObject, which checks the name before the positions.
		/// </summary>
		public enum enValidation
		{
			OK,
			KeineBezeichnung,
			KeineAufteilung
		}

		private const string objectGUID = "{19DC9339-FDA9-4E4F-8AD1-B5BE63A6793F}";

		/// <summary>
		/// Berechnungsart is held as a plain int, not this enum, so the explicit numbers 1 to 4 are
		/// what it should be compared with.
		/// </summary>
		public enum enBerechnungsart
		{
			Formel = 1,
			Wert = 2,
			Prozent = 3,
			Einheit = 4
		}

		[IsFeld(true), IsPrimaryKey(true), IsAutoWertFeld(true)]
		[DisplayInDropdown(Columnname = "Nr", PrimaryKeyField = true, Visible = false, VisibleIndex = -1)]
		[DisplayInGrid(Columnname = "Nr", PrimaryKeyField = true, Visible = false, VisibleIndex = -1)]
		public int Nr { get; set; }

		[IsFeld(true)]
		[DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1)]
		[DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1)]
		public string Bezeichnung { get; set; }

		[IsFeld(true)]
		public int Berechnungsart { get; set; }

		[IsFeld(true)]
		public int KostenstelleNr { get; set; }

		[IsFeld(true)]
		public double Gesamt { get; set; }

		[IsFeld(true)] 
		[DataType(DataType = cParameter.enDataType.DateTime), DisplayInGrid(Columnname = "geaendert_am", ColumnCaption = "geändert am", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date, VisibleIndex = 2, Visible = false)]
		public DateTime Geaendert_am { get; set; }

		[IsFeld(true)] [DisplayInGrid(Columnname = "geaendert_von", ColumnCaption = "geändert von", VisibleIndex = 3, Visible = false)]
		public string Geaendert_von { get; set; }

		/// <summary>
		/// Mandant is mapped only for SQL Server; the Access table script has no Mandant column.
		/// </summary>
		[IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
		public int? Mandant { get; set; }

		/// <summary>
		/// Positionen has no IsFeld, so it is not a column of Umlagen; LoadFromDB fills it and
		/// SaveToDB writes it.
		/// </summary>
		public List<cKostenUmlagePosition> Positionen { get; set; }

		public cKostenUmlage(string connectionstring, cConnection.enProvider provider)
		{
			ConnectionString = connectionstring;
			Provider = provider;

			Tabellenname = "Umlagen";
			ObjectGUID = objectGUID;

			DisplayMember = "Nr";
			ValueMember = "Bezeichnung";

			NeuSpeichernText = "Soll die neue Umlage gespeichert werden?";
			AenderungenSpeichernText = "Sollen die Änderungen an der aktuellen Umlage gespeichert werden?";
			NeuFormText = "Umlage neu";
			BearbeitenFormText = "Umlage bearbeiten";
			LoeschenFrageText = "Umlage löschen?";
			LoeschenFrageTextMehrfach = "Markierte Umlagen löschen?";

		  // Starting with an empty list lets ValidateObject read Count on a new, unloaded object.
		  Positionen = new List<cKostenUmlagePosition>();
		}

		public override object ValidateObject()
		{
			// A null or empty name is reported first, so an object lacking both a name and
			// positions returns KeineBezeichnung.
			if (string.IsNullOrEmpty(Bezeichnung))
			{
				return enValidation.KeineBezeichnung;
			}

			if (Positionen.Count == 0)
			{
				return enValidation.KeineAufteilung;
			}

			return enValidation.OK;
		}

		public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
		{
			return true;
		}

		public override bool LoadFromDB(cConnection conn, ListDictionary where)
		{
			// This flag records whether the method opened the connection itself, so only a
			// connection it created is closed at the end.
			var ownconn = false;

			if (conn == null)
			{
				conn = new cConnection(Provider, ConnectionString);
				conn.Open();
				ownconn = true;
			}

			// The list is reset before loading, so a repeated load does not append to old
			// positions, and a failed header load leaves it empty.
			Positionen = new List<cKostenUmlagePosition>();

			// Positions are read only when the base load succeeds, yet the method returns true
			// either way.
			if (base.LoadFromDB(conn, where))
			{
				// The INNER JOIN skips positions whose KostenstelleNr has no Kostenstellen row.
				// Because SaveToDB deletes all positions of the allocation, such rows would be
				// removed on the next save.
				var strsql = "SELECT Umlagen_Positionen.Nr AS PosNr, UmlageNr, KostenstelleNr, Wert, Kostenstellen.Bezeichnung FROM Umlagen_Positionen ";
				strsql += "INNER JOIN Kostenstellen ON Umlagen_Positionen.KostenstelleNr = Kostenstellen.Nr ";
				strsql += "WHERE UmlageNr=@Nr";

				using (var cmdstm = new cCommand(strsql, conn))
				{
					cmdstm.Parameters.Add(new cParameter("@Nr", Nr));

					var reader = cmdstm.ExecuteReader();

					while (reader.Read())
					{
						// UmlageNr is taken from this header's Nr, not from the reader.
						Positionen.Add(new cKostenUmlagePosition(ConnectionString, Provider)
						{
							Nr = cHelper.VarToInt(reader["PosNr"]),
							UmlageNr = Nr,
							KostenstelleNr = cHelper.VarToInt(reader["KostenstelleNr"]),
							Wert = cHelper.VarToDbl(reader["Wert"]),
							KostenstelleBezeichnung = cHelper.VarToString(reader["Bezeichnung"])
						});
					}

					reader.Close();
				}
			}

			if (ownconn)
			{
				conn.Close();
				conn.Dispose();
			}

			return true;
		}

		public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
		{
			// Geladen is captured before saving and handed to UpdateGridView afterwards.
			var geladen = Geladen;

			// The passed conn and transaction are replaced by a new connection and a new
			// transaction, so the save always runs in its own transaction.
			using (conn = new cConnection(Provider, ConnectionString))
			{
				conn.Open();

				transaction = conn.BeginTransaction();

				try
				{
					base.SaveToDB(conn, transaction);

					// Positions are replaced as a whole. For example, with 3 rows stored and 2 in
					// the list, 2 rows with fresh Nr values remain after the commit.
					using (var cmdstm = new cCommand("DELETE FROM Umlagen_Positionen WHERE UmlageNr=@UmlageNr", conn, transaction))
					{
						cmdstm.Parameters.Add(new cParameter("@UmlageNr", Nr));

						cmdstm.ExecuteNonQuery();
					}

					foreach (var pos in Positionen)
					{
						// Each position is marked as not loaded, since its old row was just
						// deleted. Its UmlageNr is set from Nr as it stands after base.SaveToDB.
						pos.Geladen = false;
						pos.UmlageNr = Nr;

						pos.SaveToDB(conn, transaction);
					}

					transaction.Commit();
				}
				catch (Exception ex)
				{
					// The rollback undoes the header write, the delete and the inserts together,
					// and the original exception is kept as the inner exception.
					transaction.Rollback();

					throw new Exception(ex.Message, ex);
				}
			}

			// The grid is updated only after a commit; after an exception this line is not
			// reached.
			UpdateGridView(geladen, gridview);

			return true;
		}

		public override void DatenbanktabelleErstellen(cConnection conn)
		{
			string strsql;

			if (Provider == cConnection.enProvider.Access)
			{
				strsql = "CREATE TABLE [Umlagen] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, ";
				strsql += "[Bezeichnung] VarChar(50), ";
				strsql += "[Berechnungsart] Long, ";
				strsql += "[KostenstelleNr] Long, ";
				strsql += "[Gesamt] Double, ";
				strsql += "[geaendert_am] DateTime, ";
				strsql += "[geaendert_von] VarChar(50))";
			}
			else
			{
				strsql = "CREATE TABLE [Umlagen] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, ";
				strsql += "[Bezeichnung] nvarchar(50), ";
				strsql += "[Berechnungsart] int, ";
				strsql += "[KostenstelleNr] int, ";
				strsql += "[Gesamt] float, ";
				strsql += "[geaendert_am] DateTime, ";
				strsql += "[geaendert_von] nvarchar(50), ";
				// Only the SQL Server table has Mandant, declared NOT NULL.
				strsql += "[Mandant] int NOT NULL)";
			}

			using (var cmdstm = new cCommand(strsql, conn))
			{
				cmdstm.ExecuteNonQuery();
			}
		}

		public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
		{
			if (Provider == cConnection.enProvider.SQLServer)
			{
				// For example, with Mandant 5 an empty where becomes " WHERE Umlagen.Mandant=5",
				// and " WHERE x=1" becomes " WHERE x=1 AND Umlagen.Mandant=5", so a non-empty
				// where must already contain WHERE.
				if (string.IsNullOrEmpty(where))
				{
					where = " WHERE " + Tabellenname + ".Mandant=" + Mandant.ToString();
				}
				else
				{
					where += " AND " + Tabellenname + ".Mandant=" + Mandant.ToString();
				}
			}

			return base.TableView(where, orderby, parameter);
		}
	}
}
