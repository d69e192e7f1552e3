/*
 * Keeps one cost-accounting booking (header row in Kosten_Buchungen plus its split positions in
 * Kosten_Buchungen_Positionen) and keeps the Soll/Haben balances of the cost centres and cost
 * objects it touches in step with it. LoadFromDB reads the header and positions and snapshots the
 * loaded positions and account kinds. SaveToDB and DeleteFromDB use that snapshot or the current
 * positions to take old amounts out of the balances before new ones go in, all inside one
 * transaction. AusBuchungszeileErstellen builds a new booking and its positions from a financial
 * booking line. Under SQL Server every query and balance is scoped by Mandant and Wirtschaftsjahr;
 * under Access they are not.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using RalvaFen;
using System.Threading.Tasks;
using System.Data.Common;
using System.Collections.Specialized;
using PribeRel.Buchen;
using static PribeRel.SMST_Win1AFiBu;

namespace PribeRel.KoRe
{
	/// <summary>
	/// Persistable object whose IsFeld properties map to Kosten_Buchungen columns and whose
	/// DisplayInGrid attributes set the grid columns; positions are handled by hand in the
	/// overridden load, save and delete methods.
	/// </summary>
	public class cKostenBuchung : cDatabaseObject
	{
		#region "Private Fields"

		/// <summary>
		/// Positions exactly as read by LoadFromDB; SaveToDB reverses these amounts before posting
		/// the current Positionen, so edits do not count twice in the balances.
		/// </summary>
		private List<cKostenBuchungPosition> positionenGeladen;
		/// <summary>
		/// Soll account kind at load time, used with positionenGeladen to decide on which side the
		/// old amounts are reversed even if SollkontoSachkontoart has since changed.
		/// </summary>
		private int? sollkontoSachkontoartGeladen;
		/// <summary>
		/// Haben account kind at load time; only stored here, the reversal in SaveToDB reads the
		/// Soll value alone.
		/// </summary>
		private int? habenkontoSachkontartGeladen;
		
		
		/// <summary>
		/// Identifier handed to the base class through ObjectGUID in the constructor.
		/// </summary>
		private const string objectGUID = "{96D32AB7-7905-43B5-9718-BA5A55734F18}"; 

		#endregion

		#region "Public Properties"

		[IsFeld(true), IsPrimaryKey(true), IsAutoWertFeld(true), DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
		public int Nr { get; set; }
		[IsFeld(true), DisplayInGrid(Columnname = "Manuell", ColumnCaption = "Manuell", Visible = false, VisibleIndex = -1)]
		public bool Manuell { get; set; }
		[IsFeld(true)]
		public int? BuchungNr { get; set; }
		[IsFeld(true)]
		public int? SplitNr { get; set; }
		[IsFeld(true), DisplayInGrid(ColumnCaption = "Belegdatum", Columnname = "Belegdatum", Visible = true, VisibleIndex = 2, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date, SortOrder = cGridDisplayColumn.enSortOrder.Descending, SortIndex = 0)]
		public DateTime? Belegdatum { get; set; }
		[IsFeld(true), DisplayInGrid(ColumnCaption = "Stapelbuchung", Columnname = "Stapel", Visible = true, VisibleIndex = 3, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
		public bool Stapel { get; set; }
		[IsFeld(true)]
		public int? SchabloneNr { get; set; }
		[IsFeld(true), DisplayInGrid(ColumnCaption = "Belegkreis", Columnname = "Belegkreis", Visible = true, VisibleIndex = 0)]
		public string Belegkreis { get; set; }
		[IsFeld(true), DisplayInGrid(ColumnCaption = "Belegnummer", Columnname = "Belegnummer", Visible = true, VisibleIndex = 1)]
		public string Belegnummer { get; set; }
		[IsFeld(true), DisplayInGrid(ColumnCaption = "Buchungstext", Columnname = "Buchungstext", Visible = true, VisibleIndex = 4)]
		public string Buchungstext { get; set; }
		[IsFeld(true)]
		public int? SollkontoNr { get; set; }
		[IsFeld(true), DisplayInGrid(ColumnCaption = "Sollkontonummer", Columnname = "Sollkontonummer", Visible = true, VisibleIndex = 6)]
		public string Sollkontonummer { get; set; }
		[IsFeld(true), DisplayInGrid(ColumnCaption = "Sollkontobezeichnung", Columnname = "Sollkontobezeichnung", Visible = true, VisibleIndex = 7)]
		public string Sollkontobezeichnung { get; set; }
		[IsFeld(true)]
		public int? SollkontoSachkontoart { get; set; }
		[IsFeld(true)]
		public int? SollkontoGemeinkostenart { get; set; }
		[IsFeld(true)]
		public int? HabenkontoNr { get; set; }
		[IsFeld(true), DisplayInGrid(ColumnCaption = "Habenkontonummer", Columnname = "Habenkontonummer", Visible = true, VisibleIndex = 8)]
		public string Habenkontonummer { get; set; }
		[IsFeld(true), DisplayInGrid(ColumnCaption = "Habenkontobezeichnung", Columnname = "Habenkontobezeichnung", Visible = true, VisibleIndex = 9)]
		public string Habenkontobezeichnung { get; set; }
		[IsFeld(true)]
		public int? HabenkontoSachkontoart { get; set; }
		[IsFeld(true)]
		public int? HabenkontoGemeinkostenart { get; set; }
		[IsFeld(true), DisplayInGrid(ColumnCaption = "Betrag", Columnname = "Betrag", Visible = true, VisibleIndex = 5, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
		public double Betrag { get; set; }
		[IsFeld(true), DisplayInGrid(ColumnCaption = "geändert am", Columnname = "geaendert_am", Visible = true, VisibleIndex = 10, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.DateTime), DataType(DataType = cParameter.enDataType.Text)]
		public DateTime Geaendert_am { get; set; }
		[IsFeld(true), DisplayInGrid(ColumnCaption = "geändert von", Columnname = "geaendert_von", Visible = true, VisibleIndex = 11)]
		public string Geaendert_von { get; set; }
		[IsFeld(true)]
		public string Anmerkung { get; set; }
		[IsFeld(true), DisplayInGrid(Columnname = "KoReBelegdatum", ColumnCaption = "KoRe-Belegdatum", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date, SortOrder = cGridDisplayColumn.enSortOrder.Descending, SortIndex = 0, Visible = true, VisibleIndex = 2)]
		public DateTime? KoReBelegdatum { get; set; }
		/// <summary>
		/// Mandant and Wirtschaftsjahr are mapped only for SQL Server; the Access table created by
		/// DatenbanktabelleErstellen has no such columns.
		/// </summary>
		[IsFeld(true, datenbanktyp: IsFeldAttribute.enDatabaseType.SQLServer)]
		public int? Mandant { get; set; }
		[IsFeld(true, datenbanktyp: IsFeldAttribute.enDatabaseType.SQLServer)]
		public int? Wirtschaftsjahr { get; set; }
		/// <summary>
		/// Not an IsFeld property, so the base class does not persist it; the positions live in
		/// their own table and are written in SaveToDB.
		/// </summary>
		public List<cKostenBuchungPosition> Positionen { get; set; }

		#endregion

		#region "Festgelegte Werte"

		/// <summary>
		/// Only one member exists, so ValidateObject has no failure result to return.
		/// </summary>
		public enum enValidation
		{
			OK,
		}

		#endregion

		#region "Standard Methods"

		#region "Create New Object"

		/// <summary>
		/// Sets table name, dialog texts and connection data for the base class and starts with an
		/// empty position list, so AusBuchungszeileErstellen can append to it right away.
		/// </summary>
		public cKostenBuchung(string connectionstring, cConnection.enProvider provider)
		{
			ConnectionString = connectionstring;
			Provider = provider;
			Tabellenname = "Kosten_Buchungen";
			ObjectGUID = objectGUID;
			DisplayMember = "";
			ValueMember = "";
			NeuSpeichernText = "Soll die neue Kostenbuchung gespeichert werden?";
			AenderungenSpeichernText = "Sollen die Änderungen der aktuellen Kostenbuchung gespeichert werden?";
			NeuFormText = "Kostenbuchung neu";
			BearbeitenFormText = "Kostenbuchung bearbeiten";
			LoeschenFrageText = "Kostenbuchung löschen?";
			LoeschenFrageTextMehrfach = "Markierte Kostenbuchungen löschen?";
			
			Positionen = new List<cKostenBuchungPosition>();
		}

		#endregion

		#region "Load from Database"

		/// <summary>
		/// Loads the header through the base class, then the positions by KostenNr in PositionNr
		/// order. When conn is null a connection is opened here and disposed at the end; a given
		/// connection is left open for the caller.
		/// </summary>
		public override bool LoadFromDB(cConnection conn, ListDictionary where)
		{
			bool triggerConnectionClose = false;

			if (conn == null)
			{
				triggerConnectionClose = true;
				conn = new cConnection(Provider, ConnectionString);
				conn.Open();
			}

			base.LoadFromDB(conn, where);

			#region "Positionen laden"

			// Both lists are rebuilt, so a second load does not append to the first one; they hold
			// the same position objects.
			Positionen = new List<cKostenBuchungPosition>();
			positionenGeladen = new List<cKostenBuchungPosition>();
			// Snapshot taken after the base load has filled the header properties.
			sollkontoSachkontoartGeladen = cHelper.VarToInt(SollkontoSachkontoart);
			habenkontoSachkontartGeladen = cHelper.VarToInt(HabenkontoSachkontoart);

			using (cCommand cmd = new cCommand("SELECT * FROM Kosten_Buchungen_Positionen WHERE KostenNr=@KostenNr ORDER BY PositionNr", conn))
			{
				cmd.Parameters.Add(new cParameter("@KostenNr", Nr));

				DbDataReader dr = cmd.ExecuteReader();

				while (dr.Read())
				{
					cKostenBuchungPosition kbp = new cKostenBuchungPosition(ConnectionString, Provider);

					kbp.Nr = cHelper.VarToInt(dr["Nr"]);
					kbp.KostenNr = Nr;
					kbp.PositionNr = cHelper.VarToInt(dr["PositionNr"]);
					kbp.Betrag = cHelper.VarToDbl(dr["Betrag"]);
					kbp.Fix = cHelper.VarToBool(dr["Fix"]);
					kbp.KostenstelleNr = cHelper.VartoIntNull(dr["KostenstelleNr"]);
					kbp.KostentraegerNr = cHelper.VartoIntNull(dr["KostentraegerNr"]);
					kbp.Anmerkung = cHelper.VarToString(dr["Anmerkung"]);

					Positionen.Add(kbp);
					positionenGeladen.Add(kbp);
				}

				dr.Close();
			}

			#endregion

			if (triggerConnectionClose)
			{
				conn.Dispose();
			}

			return true;
		}

		#endregion

		#region "Save to Database"

		/// <summary>
		/// Always opens a new connection from ConnectionString for its own transaction, replacing
		/// the conn argument. The header is saved first, then all stored positions are deleted and
		/// the current ones written again, and the balances are adjusted: loaded amounts go out
		/// negated, current amounts go in. Example: a position of 40.00 on cost centre 7 changed to
		/// 55.00 adds -40.00 and then +55.00, a net +15.00.
		/// </summary>
		public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
		{
			// True when the object came from the database, which is when old positions exist to be
			// reversed; also passed on to UpdateGridView.
			bool istNeu = Geladen;

			using (conn = new cConnection(Provider, ConnectionString))
			{
				conn.Open();
				transaction = conn.BeginTransaction();

				base.SaveToDB(conn, transaction, null);

				try
				{
					// Positions are replaced wholesale rather than updated row by row, so removed
					// positions disappear without tracking them.
					using (cCommand cmd = new cCommand("DELETE FROM Kosten_Buchungen_Positionen WHERE KostenNr=@KostenNr", conn, transaction))
					{
						cmd.Parameters.Add(new cParameter("@KostenNr", Nr));
						cmd.ExecuteNonQuery();
					}

					double sollbetrag = 0;
					double habenbetrag = 0;

					// Reversal only makes sense for a loaded booking, since positionenGeladen is
					// filled solely in LoadFromDB.
					if (istNeu)
					{
						foreach (cKostenBuchungPosition kbpOld in positionenGeladen)
						{
							#region "Des Sollkonto Sachkontoart ist Aufwand oder haben soll Betrag"

							// Soll account kind 3 or 4 puts the amount on the Soll side of the
							// balance, any other kind on the Haben side; the amount is negated to
							// take it back out.
							if (sollkontoSachkontoartGeladen.Value == 3 || sollkontoSachkontoartGeladen.Value == 4)
							{
								sollbetrag = cHelper.Round((kbpOld.Betrag * -1),2);
							}
							else
							{
								habenbetrag = cHelper.Round((kbpOld.Betrag * -1),2); 
							}

							#endregion

							if (cHelper.VarToInt(kbpOld.KostenstelleNr) > 0)
							{
								aktualisiereKostenstelleSaldo(cHelper.VarToInt(kbpOld.KostenstelleNr), sollbetrag, habenbetrag, conn, transaction);
							}

							if (cHelper.VarToInt(kbpOld.KostentraegerNr) > 0)
							{
								aktualisiereKostentraegerSaldo(cHelper.VarToInt(kbpOld.KostentraegerNr), sollbetrag, habenbetrag, conn, transaction);
							}
						}
					}

					foreach (cKostenBuchungPosition kbp in Positionen)
					{
						// Sets the foreign key from the header Nr, which the base save has already
						// handled.
						kbp.KostenNr = Nr;

						kbp.SaveToDB(conn, transaction);

						// Reset per position so an amount from the previous position or from the
						// reversal loop does not leak to the other side.
						sollbetrag = 0;
						habenbetrag = 0;

						#region "Des Sollkonto Sachkontoart ist Aufwand oder haben soll Betrag

						// Same side choice as in the reversal, but from the current
						// SollkontoSachkontoart and without negation.
						if (cHelper.VarToInt(SollkontoSachkontoart) == 3 || cHelper.VarToInt(SollkontoSachkontoart) == 4)
						{
							sollbetrag = kbp.Betrag; 
						}
						else
						{
                            habenbetrag = kbp.Betrag; 
						}

						#endregion

						// Positions with no cost centre or cost object (VarToInt not above zero)
						// leave those balances untouched.
						if (cHelper.VarToInt(kbp.KostenstelleNr) > 0)
						{
							aktualisiereKostenstelleSaldo(cHelper.VarToInt(kbp.KostenstelleNr), sollbetrag, habenbetrag, conn, transaction);
						}

						if (cHelper.VarToInt(kbp.KostentraegerNr) > 0)
						{
							aktualisiereKostentraegerSaldo(cHelper.VarToInt(kbp.KostentraegerNr), sollbetrag, habenbetrag, conn, transaction);
						}
					}

					// The grid is only refreshed after a successful commit; on any error the whole
					// save, balances included, is rolled back and the exception rethrown wrapped
					// with its message.
					transaction.Commit();

					if (gridview != null)
					{
						UpdateGridView(istNeu, gridview);
					}
				}
				catch (Exception ex)
				{
					transaction.Rollback();
					throw new Exception(ex.Message, ex);
				}
			}

			return true;
		}

		/// <summary>
		/// Adds sollbetrag and habenbetrag to one cost centre's balance. Access keeps the balance
		/// on the Kostenstellen row itself and needs that row to exist; SQL Server keeps one row
		/// per cost centre and Wirtschaftsjahr in Kostenstellensalden and inserts it when missing.
		/// Stapel selects the batch columns instead of Soll/Haben. Example: Soll 150.00 plus
		/// sollbetrag 25.50 becomes 175.50.
		/// </summary>
		private void aktualisiereKostenstelleSaldo(int kostenstelleNr, double sollbetrag, double habenbetrag, cConnection conn, DbTransaction transaction)
		{
			string sqlstring = string.Empty;

			if (Provider == cConnection.enProvider.Access)
			{
				if (Stapel)
				{
					sqlstring = "SELECT Nr, Stapelbuchung_Soll, Stapelbuchung_Haben FROM Kostenstellen WHERE Nr=@Nr";
				}
				else
				{
					sqlstring = "SELECT Nr, Soll, Haben FROM Kostenstellen WHERE Nr=@Nr";
				}
			}
			else
			{
				if (Stapel) 
				{
					sqlstring = "SELECT Nr, KostenstelleNr, Wirtschaftsjahr, Stapelbuchung_Soll, Stapelbuchung_Haben FROM Kostenstellensalden WHERE KostenstelleNr=@Nr AND Wirtschaftsjahr=@Wirtschaftsjahr";
				}
				else
				{
					sqlstring = "SELECT Nr, KostenstelleNr, Wirtschaftsjahr, Soll, Haben FROM Kostenstellensalden WHERE KostenstelleNr=@Nr AND Wirtschaftsjahr=@Wirtschaftsjahr";
				}
			}

			using (cCommand cmd = new cCommand(sqlstring, conn, transaction))
			{
				cmd.Parameters.Add(new cParameter("@Nr", kostenstelleNr, cParameter.enDataType.Number));

				if (Provider == cConnection.enProvider.SQLServer)
				{
					cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr));
				}

				// The command builder derives INSERT and UPDATE statements from the SELECT, which
				// is why the select lists Nr and only the columns being changed.
				using (cDataAdapter da =  new cDataAdapter(cmd))
				using (cCommandBuilder cb = new  cCommandBuilder(da))
				using (DataSet ds = new DataSet())
				{
					da.Fill(ds);

					DataRow dr = null;

					if (Provider == cConnection.enProvider.Access)
					{
						// Rows[0] throws when the cost centre row is missing, so under Access the
						// cost centre must already exist.
						dr = ds.Tables[0].Rows[0];
					}
					else
					{
						if (ds.Tables[0].Rows.Count > 0)
						{
							dr = ds.Tables[0].Rows[0];
						}
						else
						{
							// A new row is only detached here; it is added to the table after the
							// amounts are set, further down.
							dr = ds.Tables[0].NewRow();
							dr["KostenstelleNr"] = kostenstelleNr;
							dr["Wirtschaftsjahr"] = Wirtschaftsjahr;
						}
					}

					if (Stapel)
					{
						// Null columns read as 0 through VarToDbl, so a fresh row starts from the
						// posted amount.
						dr["Stapelbuchung_Soll"] = cHelper.Round(cHelper.VarToDbl(dr["Stapelbuchung_Soll"]) + sollbetrag, 2);
						dr["Stapelbuchung_Haben"] = cHelper.Round(cHelper.VarToDbl(dr["Stapelbuchung_Haben"]) + habenbetrag, 2);
					}
					else
					{
						dr["Soll"] = cHelper.Round(cHelper.VarToDbl(dr["Soll"]) + sollbetrag, 2);
						dr["Haben"] = cHelper.Round(cHelper.VarToDbl(dr["Haben"]) + habenbetrag, 2);
					}

					if (Provider == cConnection.enProvider.SQLServer)
					{
						// Rows.Count is still 0 only when the row above was created new, so this
						// adds it exactly once before da.Update writes it as an INSERT.
						if (ds.Tables[0].Rows.Count == 0)
						{
							ds.Tables[0].Rows.Add(dr);
						}
					}

					da.Update(ds);
				}
			}
		}

		/// <summary>
		/// Same procedure as aktualisiereKostenstelleSaldo, for a cost object: the Kostentraeger
		/// row under Access, or Kostentraegersalden per Wirtschaftsjahr under SQL Server, with the
		/// same Stapel column choice and insert of a missing yearly row.
		/// </summary>
		private void aktualisiereKostentraegerSaldo(int kostentraegerNr, double sollbetrag, double habenbetrag, cConnection conn, DbTransaction transaction)
		{
			string sqlstring = string.Empty;

			if (Provider == cConnection.enProvider.Access)
			{
				if (Stapel) 
				{
					sqlstring = "SELECT Nr, Stapelbuchung_Soll, Stapelbuchung_Haben FROM Kostentraeger WHERE Nr=@Nr";
				}
				else
				{
					sqlstring = "SELECT Nr, Soll, Haben FROM Kostentraeger WHERE Nr=@Nr";
				}
			}
			else
			{
				if (Stapel)
				{
					sqlstring = "SELECT Nr, Wirtschaftsjahr, KostentraegerNr, Stapelbuchung_Soll, Stapelbuchung_Haben FROM Kostentraegersalden WHERE KostentraegerNr=@Nr AND Wirtschaftsjahr=@Wirtschaftsjahr";
				}
				else
				{
					sqlstring = "SELECT Nr, Wirtschaftsjahr, KostentraegerNr, Soll, Haben FROM Kostentraegersalden WHERE KostentraegerNr=@Nr AND Wirtschaftsjahr=@Wirtschaftsjahr";
				}
			}

			using (cCommand cmd = new cCommand(sqlstring, conn, transaction))
			{
				cmd.Parameters.Add(new cParameter("@Nr", kostentraegerNr, cParameter.enDataType.Number));

				if (Provider == cConnection.enProvider.SQLServer)
				{
					cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr));
				}

				using (cDataAdapter da =  new cDataAdapter(cmd))
				using (cCommandBuilder cb = new  cCommandBuilder(da))
				using (DataSet ds = new DataSet())
				{
					da.Fill(ds);

					DataRow dr = null;

					if (Provider == cConnection.enProvider.Access)
					{
						// Under Access the cost object row has to exist; an empty result throws
						// here.
						dr = ds.Tables[0].Rows[0];
					}
					else
					{
						if (ds.Tables[0].Rows.Count > 0)
						{
							dr = ds.Tables[0].Rows[0];
						}
						else
						{
							dr = ds.Tables[0].NewRow();
							dr["KostentraegerNr"] = kostentraegerNr;
							dr["Wirtschaftsjahr"] = Wirtschaftsjahr;
						}
					}

					if (Stapel)
					{
						dr["Stapelbuchung_Soll"] = cHelper.Round(cHelper.VarToDbl(dr["Stapelbuchung_Soll"]) + sollbetrag, 2);
						dr["Stapelbuchung_Haben"] = cHelper.Round(cHelper.VarToDbl(dr["Stapelbuchung_Haben"]) + habenbetrag, 2);
					}
					else
					{
						dr["Soll"] = cHelper.Round(cHelper.VarToDbl(dr["Soll"]) + sollbetrag, 2);
						dr["Haben"] = cHelper.Round(cHelper.VarToDbl(dr["Haben"]) + habenbetrag, 2);
					}

					if (Provider == cConnection.enProvider.SQLServer)
					{
						// Adds the row only when it was created new above, so da.Update inserts it
						// instead of updating.
						if (ds.Tables[0].Rows.Count == 0)
						{
							ds.Tables[0].Rows.Add(dr);
						}
					}

					da.Update(ds);
				}
			}
		}

		#endregion

		#region "Delete from Database"
		/// <summary>
		/// Opens its own connection and transaction, replacing the conn argument. For each position
		/// the amount is taken back out of the cost centre and cost object balances by negating it,
		/// then the position is deleted; the header is deleted last and everything is committed
		/// together or rolled back.
		/// </summary>
		public override bool DeleteFromDB(cConnection conn, DbTransaction transaction = null)
		{
			using (conn = new cConnection(Provider, ConnectionString))
			{
				conn.Open();

				try
				{
					transaction = conn.BeginTransaction();

					double sollbetrag = 0;
					double habenbetrag = 0;

					foreach (cKostenBuchungPosition kbp in Positionen)
					{
						// Automatic bookings use the same Soll kind 3 or 4 rule as SaveToDB;
						// manual ones put the amount on the Soll side whenever a Soll account kind
						// is set at all.
						if (Manuell == false)
						{
							if (SollkontoSachkontoart.Value == 3 || SollkontoSachkontoart.Value == 4)
							{
								sollbetrag = cHelper.Round((kbp.Betrag * -1),2);
							}
							else
							{
								habenbetrag = cHelper.Round((kbp.Betrag * -1),2);
							}
						}
						else
						{
							if (SollkontoSachkontoart.HasValue)
							{
								sollbetrag = cHelper.Round((kbp.Betrag * -1),2);
							}
							else
							{
								habenbetrag = cHelper.Round((kbp.Betrag * -1),2);
							}
						}

						if (cHelper.VarToInt(kbp.KostenstelleNr) > 0)
						{
							aktualisiereKostenstelleSaldo(cHelper.VarToInt(kbp.KostenstelleNr), sollbetrag, habenbetrag, conn, transaction);
						}

						if (cHelper.VarToInt(kbp.KostentraegerNr) > 0)
						{
							aktualisiereKostentraegerSaldo(cHelper.VarToInt(kbp.KostentraegerNr), sollbetrag, habenbetrag, conn, transaction);
						}

						// Each position row is deleted right after its balance reversal, inside
						// the same transaction.
						kbp.DeleteFromDB(conn, transaction);
					}

					base.DeleteFromDB(conn, transaction);

					transaction.Commit();
				}
				catch (Exception ex)
				{
					transaction.Rollback();
					throw new Exception(ex.Message, ex);
				}

				return true;
			}
		}
		#endregion

		#region "Validate Fields"

		/// <summary>
		/// Always reports OK; there are no field checks.
		/// </summary>
		public override object ValidateObject()
		{
			return enValidation.OK;
		}
		#endregion

		#region "Update Database Object"
		/// <summary>
		/// Nothing to migrate for any version; always reports success.
		/// </summary>
		public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
		{
			return true;
		}
		#endregion
		#endregion

		#region "Benutzerdefinierte Methoden"
		/// <summary>
		/// Fills this booking from a financial booking line: account data is read from the
		/// Sachkonto table for both accounts, header fields copied, then positions are built from
		/// the one side whose account kind is Aufwandskonto or Ertragskonto while the other side is
		/// neither. If both or neither side has such a kind, no positions are created, Betrag stays
		/// as it was and automatik is left unchanged.
		/// </summary>
		public void AusBuchungszeileErstellen(cBuchungszeile buchungszeile, string geaendertVon, bool stapel, ref bool automatik)
		{
			cSachkonto sk = new cSachkonto(buchungszeile.datenbank.Connectionstring, Provider);

			ListDictionary lstWhere = new ListDictionary();
			lstWhere.Add("Nr", cHelper.VarToInt(buchungszeile.Sollkonto_Nr));

			// Rows[0] is read further down without a count check, so both account numbers must
			// exist in the Sachkonto table.
			DataTable dtSollkonto = sk.ErmittleTabellenWerte(lstWhere, new string[] {"Kontonummer", "Bezeichnung", "Gemeinkostenart", "KostenstelleGuid", "KostentraegerGuid", "KoReFix", "SchabloneGuid", "KoReAutomatik"});

			lstWhere = new ListDictionary();
			lstWhere.Add("Nr", cHelper.VarToInt(buchungszeile.Habenkonto_Nr));

			DataTable dtHabenkonto = sk.ErmittleTabellenWerte(lstWhere, new string[] {"Kontonummer", "Bezeichnung", "Gemeinkostenart", "KostenstelleGuid", "KostentraegerGuid", "KoReFix", "SchabloneGuid", "KoReAutomatik"});

			Stapel = stapel;
			BuchungNr = buchungszeile.Nr;
			SplitNr = buchungszeile.SplitNr;
			Belegdatum = buchungszeile.Belegdatum;
			// KoReBelegdatum starts equal to the financial Belegdatum.
			KoReBelegdatum = buchungszeile.Belegdatum;
			Belegkreis = buchungszeile.Belegkreis;
			Belegnummer = buchungszeile.Belegnummer;
			Buchungstext = buchungszeile.Buchungstext;
			SollkontoNr = cHelper.VarToInt(buchungszeile.Sollkonto_Nr);
			Sollkontonummer = cHelper.VarToString(dtSollkonto.Rows[0]["Kontonummer"]);
			Sollkontobezeichnung = cHelper.VarToString(dtSollkonto.Rows[0]["Bezeichnung"]);
			// The enum value is stored as its integer, which is what the 3/4 checks in SaveToDB
			// and DeleteFromDB compare against.
			SollkontoSachkontoart = (int) buchungszeile.Sollkonto_Sachkontoart;
			SollkontoGemeinkostenart = cHelper.VarToInt(dtSollkonto.Rows[0]["Gemeinkostenart"]);
			HabenkontoNr = cHelper.VarToInt(buchungszeile.Habenkonto_Nr);
			Habenkontonummer = cHelper.VarToString(dtHabenkonto.Rows[0]["Kontonummer"]);
			Habenkontobezeichnung = cHelper.VarToString(dtHabenkonto.Rows[0]["Bezeichnung"]);
			HabenkontoGemeinkostenart = cHelper.VarToInt(dtHabenkonto.Rows[0]["Gemeinkostenart"]);
			HabenkontoSachkontoart = (int) buchungszeile.Habenkonto_Sachkontoart;
			Geaendert_am = DateTime.Now;
			Geaendert_von = geaendertVon;

			// Only SQL Server rows carry Mandant and Wirtschaftsjahr; they must be set before
			// positions are built, because the lookups there copy Mandant.
			if (Provider == cConnection.enProvider.SQLServer)
			{
				Mandant = buchungszeile.datenbank.Mandant;
				Wirtschaftsjahr = buchungszeile.datenbank.Wirtschaftsjahr;
			}

			if ((buchungszeile.Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto && buchungszeile.Habenkonto_Sachkontoart != EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto && buchungszeile.Habenkonto_Sachkontoart != EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto)
				|| (buchungszeile.Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto && buchungszeile.Habenkonto_Sachkontoart != EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto && buchungszeile.Habenkonto_Sachkontoart != EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto))
			{
				// The Soll account decides: its automatic flag, the Soll amount, and its default
				// cost centre, cost object and template feed the positions.
				automatik = cHelper.VarToBool(dtSollkonto.Rows[0]["KoReAutomatik"]);

				Betrag = buchungszeile.Sollbetrag;

				positionsAufteilungAusBuchungErstellen(cHelper.VarToString(dtSollkonto.Rows[0]["KostenstelleGuid"]), cHelper.VarToString(dtSollkonto.Rows[0]["KostentraegerGuid"]), cHelper.VarToBool(dtSollkonto.Rows[0]["KoReFix"]), cHelper.VarToString(dtSollkonto.Rows[0]["SchabloneGuid"]), ref automatik);
			}
			else if ((buchungszeile.Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto && buchungszeile.Sollkonto_Sachkontoart != EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto && buchungszeile.Sollkonto_Sachkontoart != EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto)
				|| (buchungszeile.Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto && buchungszeile.Sollkonto_Sachkontoart != EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto && buchungszeile.Sollkonto_Sachkontoart != EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto))
			{
				// Mirror case: the Haben account supplies flag, amount and defaults.
				automatik = cHelper.VarToBool(dtHabenkonto.Rows[0]["KoReAutomatik"]);

				Betrag = buchungszeile.Habenbetrag;

				positionsAufteilungAusBuchungErstellen(cHelper.VarToString(dtHabenkonto.Rows[0]["KostenstelleGuid"]), cHelper.VarToString(dtHabenkonto.Rows[0]["KostentraegerGuid"]), cHelper.VarToBool(dtHabenkonto.Rows[0]["KoReFix"]), cHelper.VarToString(dtHabenkonto.Rows[0]["SchabloneGuid"]), ref automatik);
			}
		}

		/// <summary>
		/// Builds positions from a template and/or from default cost centre and cost object GUIDs.
		/// Both parts run when both are given, in which case a further position with PositionNr 1
		/// and the full Betrag is appended after the template positions. When only GUIDs are given
		/// a single position carries the whole Betrag.
		/// </summary>
		private void positionsAufteilungAusBuchungErstellen(string kostenstelleGUID, string kostentraegerGUID, bool fix, string schabloneGUID, ref bool automatik)
		{
			if (!String.IsNullOrEmpty(schabloneGUID))
			{
				// The template is loaded by SchabloneGuid and scoped by this booking's Mandant;
				// its Automatik value later overrides the account's flag.
				cKostenaufteilungsschema ks = new cKostenaufteilungsschema(ConnectionString, Provider);

				ks.Mandant = Mandant;

				ListDictionary lstWhere = new ListDictionary();
				lstWhere.Add("SchabloneGuid", schabloneGUID);
				ks.LoadFromDB(null, lstWhere);

				int positionNr = 1;

				double sumationsbetrag = 0;

				foreach (cKostenaufteilungsschemaPosition ksp in ks.Positionen)
				{
					// Running total of the rounded shares, used below to find the rounding
					// difference; Anteil is read as a percentage of Betrag.
					sumationsbetrag = cHelper.Round(sumationsbetrag + (Betrag / 100) * ksp.Anteil, 2);


					cKostenBuchungPosition kbp = new cKostenBuchungPosition(ConnectionString, Provider);

					kbp.PositionNr = positionNr;
					kbp.Betrag = cHelper.Round((Betrag / 100) * ksp.Anteil, 2);
					kbp.Fix = ksp.Fix;
					kbp.KostenstelleNr = ksp.KostenstelleNr;
					kbp.KostentraegerNr = ksp.KostentraegerNr;
					kbp.Anmerkung = ksp.Anmerkung;

					Positionen.Add(kbp);

					positionNr += 1;
				}

                // The rounding difference goes onto the last position so the positions add up to
                // Betrag. Example: Betrag 100.00 with three shares of 33.33 gives 33.33 each and a
                // total of 99.99; the remaining 0.01 makes the last position 33.34.
                if(cHelper.Round(Betrag - sumationsbetrag, 2) != 0)
				{
					double Rest = Math.Abs(cHelper.Round(Betrag - sumationsbetrag, 2));

					// A positive difference is added, a negative one subtracted via its absolute
					// value, so Rest keeps the sign handling here.
					if(cHelper.Round(Betrag - sumationsbetrag, 2) > 0)
					{
						Positionen[Positionen.Count - 1].Betrag = cHelper.Round((Positionen[Positionen.Count - 1].Betrag + Rest), 2);
					}
					else
					{
						Positionen[Positionen.Count - 1].Betrag = cHelper.Round((Positionen[Positionen.Count - 1].Betrag - Rest), 2);
					}
				}

				automatik = ks.Automatik;
			}

			if (!String.IsNullOrEmpty(kostenstelleGUID) || !String.IsNullOrEmpty(kostentraegerGUID))
			{
				int? kostenstelleNr;
				kostenstelleNr = null;

				int? kostentraegerNr;
				kostentraegerNr = null;

				if (!String.IsNullOrEmpty(kostenstelleGUID))
				{
					cKostenstelle ks = new cKostenstelle(ConnectionString, Provider);

					ks.Mandant = Mandant;

					ListDictionary lstWhere = new ListDictionary();
					lstWhere.Add("KostenstelleGuid", kostenstelleGUID);
					// GUIDs are turned into record numbers; Rows[0] requires that the GUID exists
					// for this Mandant's lookup.
					kostenstelleNr = cHelper.VartoIntNull(ks.ErmittleTabellenWerte(lstWhere, new string[] {"Nr"}).Rows[0]["Nr"]);
				}

				if (!String.IsNullOrEmpty(kostentraegerGUID))
				{
					cKostentraeger kt = new cKostentraeger(ConnectionString, Provider);

					kt.Mandant = Mandant;

					ListDictionary lstWhere = new ListDictionary();
					lstWhere.Add("KostentraegerGuid", kostentraegerGUID);
					kostentraegerNr = cHelper.VartoIntNull(kt.ErmittleTabellenWerte(lstWhere, new string[] {"Nr"}).Rows[0]["Nr"]);
				}

				cKostenBuchungPosition kbp = new cKostenBuchungPosition(ConnectionString, Provider);

				kbp.PositionNr = 1;
				kbp.Betrag = Betrag;
				kbp.Fix = fix;
				kbp.KostenstelleNr = kostenstelleNr;
				kbp.KostentraegerNr = kostentraegerNr;

				Positionen.Add(kbp);
			}
		}

		/// <summary>
		/// Lists the distinct Belegkreis values already used, in ascending order; under SQL Server
		/// only those of the current Mandant and Wirtschaftsjahr.
		/// </summary>
		public List<string> VorhandeneBelegkreise()
		{
			List<string> lstBelegkreise = new List<string>();

			using (cConnection conn = new cConnection(Provider, ConnectionString))
			{
				conn.Open();

				string sql = string.Empty;

				if (Provider == cConnection.enProvider.Access)
				{
					sql = "SELECT DISTINCT Belegkreis FROM Kosten_Buchungen ORDER BY Belegkreis ASC";
				}
				else
				{
					sql = "SELECT DISTINCT Belegkreis FROM Kosten_Buchungen WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr ORDER BY Belegkreis ASC";
				}

				using (cCommand cmd = new cCommand(sql, conn))
				{
					if (Provider == cConnection.enProvider.SQLServer)
					{
						cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
						cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr));
					}

					DbDataReader dr = cmd.ExecuteReader();

					while (dr.Read())
					{
						lstBelegkreise.Add(cHelper.VarToString(dr[0]));
					}

					dr.Close();
				}
			}

			return lstBelegkreise;
		}

		/// <summary>
		/// Proposes the next document number in a Belegkreis from the number of its latest booking
		/// by Belegdatum. The trailing digits are incremented and padded to the old length, the
		/// leading part kept. Example: "RE0099" splits into "RE" and "0099", 99+1 = 100, padded to
		/// 4 digits gives "RE0100"; "99" gives "100". No earlier number or "0" gives "001", and a
		/// number with no trailing digit is returned unchanged.
		/// </summary>
		public string koreBelegnummerErmitteln(string belegkreis)
		{
			string belegnummer = string.Empty;

			using (cConnection conn = new cConnection(Provider, ConnectionString))
			{
				conn.Open();

				using (cCommand cmd = new cCommand("SELECT TOP 1 Belegnummer FROM Kosten_Buchungen WHERE Belegkreis=@Belegkreis ORDER BY Belegdatum DESC", conn))
				{
					cmd.Parameters.Add(new cParameter("@Belegkreis", belegkreis));

					belegnummer = cHelper.VarToString(cmd.ExecuteScalar());
				}

				if (String.IsNullOrEmpty(belegnummer))
				{
					return "001";
				}
				else
				{
					string output = String.Empty;

					if(belegnummer.Length > 0 && belegnummer != "0")
					{
						string vordereNullen = belegnummer;

						string endzahl = "";

						
						// Walks back from the end, moving one digit at a time from vordereNullen
						// into endzahl, and stops at the first character that is not a digit; the
						// i == 0 step is skipped because vordereNullen is empty by then.
						for(int i = belegnummer.Length; i >= 0; i--)
						{
							if (vordereNullen.Length > 0)
							{
								string tmp = vordereNullen.Substring(i - 1, 1);

								if (tmp != "0" && tmp != "1" && tmp != "2" && tmp != "3" && tmp != "4" && tmp != "5" && tmp != "6" && tmp != "7" && tmp != "8" && tmp != "9")
								{
									break;
								}

								vordereNullen = belegnummer.Substring(0, i - 1);
								endzahl = belegnummer.Substring(i - 1);
							}
						}

						if(endzahl.Length > 0)
						{
							string nummerOhneFuehrendeNull = (int.Parse(endzahl) + 1).ToString();

							// Pads only when the incremented number is shorter than the old digit
							// run; when it grew longer, for example "9" to "10", it is appended
							// unpadded.
							if (belegnummer.Length - vordereNullen.Length - nummerOhneFuehrendeNull.Length > 0)
							{
								output = vordereNullen + nummerOhneFuehrendeNull.PadLeft(belegnummer.Length - vordereNullen.Length, '0');
							}
							else
							{
								output = vordereNullen + nummerOhneFuehrendeNull;
							}
						}
						else
						{
							output = vordereNullen;
						}
					}
					else if(belegnummer == "0")
					{
						output = "001";
					}

					return output;
				}
			}
		}

		/// <summary>
		/// Opens its own connection to check whether a KoRe booking already exists for a financial
		/// booking; the other overload reuses the caller's connection.
		/// </summary>
		public bool ZuBuchungVorhanden(int buchungnr, DateTime belegdatum, int splitnr, bool stapel)
		{
			using (cConnection conn = new cConnection(Provider, ConnectionString))
			{
				conn.Open();

				return zubuchungvorhanden(buchungnr, belegdatum, splitnr, stapel, conn);
			}
		}

		public bool ZuBuchungVorhanden(int buchungnr, DateTime belegdatum, int splitnr, bool stapel, cConnection conn)
		{
			return zubuchungvorhanden(buchungnr, belegdatum, splitnr, stapel, conn);
		}

		/// <summary>
		/// Matches on BuchungNr, SplitNr, Belegdatum and Stapel together, so the same financial
		/// booking may exist once as batch and once as regular booking.
		/// </summary>
		private bool zubuchungvorhanden(int buchungnr, DateTime belegdatum, int splitnr, bool stapel, cConnection conn)
		{
			using (cCommand cmd = new cCommand("SELECT COUNT(Nr) AS myCounter FROM " + this.Tabellenname + " WHERE BuchungNr=@BuchungNr AND SplitNr=@SplitNr AND Belegdatum=@Belegdatum AND Stapel=@Stapel", conn))
			{
				cmd.Parameters.Add(new cParameter("@BuchungNr", buchungnr));
				cmd.Parameters.Add(new cParameter("@SplitNr", splitnr));
				cmd.Parameters.Add(new cParameter("@Belegdatum", belegdatum));
				cmd.Parameters.Add(new cParameter("@Stapel", stapel));

				if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Creates the header table with provider-specific types; only the SQL Server version has
		/// the required Mandant and Wirtschaftsjahr columns.
		/// </summary>
		public override void DatenbanktabelleErstellen(cConnection conn)
		{
			string strSql = string.Empty;

			if (Provider == cConnection.enProvider.Access)
			{
				strSql = "CREATE TABLE [Kosten_Buchungen] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Manuell] Bit NOT NULL, [BuchungNr] Long, [SplitNr] Long, [Belegdatum] DateTime, [Stapel] Bit NOT NULL, [SchabloneNr] Long, [Belegnummer] VarChar(20), [Buchungstext] VarChar(255), [SollkontoNr] Long, [Sollkontonummer] VarChar(10), [Sollkontobezeichnung] VarChar(100), [SollkontoSachkontoart] Long, [SollkontoGemeinkostenart] Long, [HabenkontoNr] Long, [Habenkontonummer] VarChar(10), [Habenkontobezeichnung] VarChar(100), [HabenkontoSachkontoart] Long, [HabenkontoGemeinkostenart] Long, [Betrag] Double, [geaendert_am] DateTime, [geaendert_von] VarChar(50), [Belegkreis] VarChar(10), [Anmerkung] VarChar(255), [KoReBelegdatum] DateTime)";
			}
			else
			{
				strSql = "CREATE TABLE [Kosten_Buchungen] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Manuell] Bit NOT NULL, [BuchungNr] int, [SplitNr] int, [Belegdatum] DateTime, [Stapel] Bit NOT NULL, [SchabloneNr] int, [Belegnummer] nvarchar(20), [Buchungstext] nvarchar(255), [SollkontoNr] int, [Sollkontonummer] nvarchar(10), [Sollkontobezeichnung] nvarchar(100), [SollkontoSachkontoart] int, [SollkontoGemeinkostenart] int, [HabenkontoNr] int, [Habenkontonummer] nvarchar(10), [Habenkontobezeichnung] nvarchar(100), [HabenkontoSachkontoart] int, [HabenkontoGemeinkostenart] int, [Betrag] float, [geaendert_am] DateTime, [geaendert_von] nvarchar(50), [Belegkreis] nvarchar(10), [Anmerkung] nvarchar(255), [KoReBelegdatum] DateTime, [Mandant] int NOT NULL, [Wirtschaftsjahr] int NOT NULL)";
			}

			using (cCommand cmd = new cCommand(strSql, conn))
			{
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Under SQL Server every grid query is limited to the current Mandant and Wirtschaftsjahr.
		/// A non-empty where is extended with AND, so it must already contain its WHERE keyword;
		/// values missing on this object go in as 0 through VarToInt.
		/// </summary>
		public override System.Data.DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
		{
			if (Provider == cConnection.enProvider.SQLServer)
			{
				if (string.IsNullOrEmpty(where))
				{
					where = " WHERE " + Tabellenname + ".Mandant=" + cHelper.VarToInt(Mandant) + " AND " + Tabellenname + ".Wirtschaftsjahr=" + cHelper.VarToInt(Wirtschaftsjahr);
				}
				else
				{
					where += " AND " + Tabellenname + ".Mandant=" + cHelper.VarToInt(Mandant) + " AND " + Tabellenname + ".Wirtschaftsjahr=" + cHelper.VarToInt(Wirtschaftsjahr);
				}
			}

			return base.TableView(where, orderby, parameter);
		}

		/// <summary>
		/// Async twin of TableView with the same Mandant and Wirtschaftsjahr filter before
		/// delegating to the base class.
		/// </summary>
		public override async Task<System.Data.DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
		{
			if (Provider == cConnection.enProvider.SQLServer)
			{
				if (string.IsNullOrEmpty(where))
				{
					where = " WHERE " + Tabellenname + ".Mandant=" + cHelper.VarToInt(Mandant) + " AND " + Tabellenname + ".Wirtschaftsjahr=" + cHelper.VarToInt(Wirtschaftsjahr);
				}
				else
				{
					where += " AND " + Tabellenname + ".Mandant=" + cHelper.VarToInt(Mandant) + " AND " + Tabellenname + ".Wirtschaftsjahr=" + cHelper.VarToInt(Wirtschaftsjahr);
				}
			}

			return await base.TableViewAsync(where, orderby, parameter);
		}
		#endregion
	}
}
