/*
 * Deletes one booking, normal or batch, identified by number and document date, in three phases.
 * Loeschen first reads all split rows without a transaction, then refuses or warns based on stored
 * flags, linked private-share bookings and, unless allowed, a resulting negative cash balance. It
 * then opens one transaction, removes dependent data (depreciation, VAT, documents, web, open
 * items, private share, SEPA), deletes the booking rows, reverses the account totals and commits.
 * After the commit it adjusts the document-number counter and deletes cost-accounting bookings,
 * each step with its own error handling, and reports through Protokoll and the error and hint
 * counters.
 */
using QuavoLix;
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Collections.Specialized;
using System.IO;

using RalvaFen;

namespace PribeRel.Buchen
{
	/// <summary>
	/// Löscht die angegebene Buchung
	/// </summary>
	public class cBuchungLoeschenAktion: IDisposable
	{
		/// <summary>
		/// Main connection, created and opened only in Loeschen and used by most helpers, so those
		/// helpers run only within a Loeschen call.
		/// </summary>
		private cConnection			conn;
		private cConnection			koreConn;

		/// <summary>
		/// Together with Belegdatum identifies the booking; every split row that shares both values
		/// is deleted.
		/// </summary>
		public int				Nr {get;set;}
		public DateTime			Belegdatum {get;set;}
		/// <summary>
		/// Chooses Stapel_Buchungen instead of Buchungen, supplies the value for every Stapel
		/// column filter and switches balance updates to the Stapelbuchung_ columns.
		/// </summary>
		public bool				Stapelbuchung {get;set;}
		public string			Systembenutzer {get;set;}
		public cConnection.enProvider	Provider {get;set;}
		public string			ConnectionString {get;set;}
		public bool			KoReAktiv {get;set;}
		public string			ConnectionStringKoRe {get;set;}
		public bool			Istversteuerung {get;set;}
		/// <summary>
		/// When false, Loeschen refuses the deletion if removing a row would leave an account
		/// checked by pruefeKassensaldo below zero.
		/// </summary>
		public bool			NegativenKassensaldoZulassen {get;set;}
		/// <summary>
		/// Entries in the external Access file at AfaDatenbank are removed only when this is set
		/// and the path is not empty.
		/// </summary>
		public bool			AfaSchnittstelleAktiv {get;set;}
		public string			AfaDatenbank {get;set;}
		/// <summary>
		/// Folder of attached files: resolved next to the database file for Access and used as
		/// given otherwise. If it is empty, no files are deleted, except on SQL Server when
		/// Mandant.Dokumentenstorage is nonzero.
		/// </summary>
		public string			DokumentePfadGUID {get;set;}

		/// <summary>
		/// Mandant.Nr and Wirtschaftsjahr narrow the document-number queries on SQL Server;
		/// Wirtschaftsjahr also selects the Kontensalden row for non-Access providers.
		/// </summary>
		public cMandant	Mandant {get;set;}
		public int		Wirtschaftsjahr {get;set;}

		/// <summary>
		/// Collects messages across calls and is never cleared, so reusing one instance appends to
		/// its earlier output.
		/// </summary>
		public System.Text.StringBuilder	Protokoll {get;private set;}
		public int				AnzahlFehler {get;private set;}
		public int				AnzahlHinweise {get;private set;}
		/// <summary>
		/// Belegkreis followed by Belegnummer of the first row, e.g. "A" and "17" give "A17"; if
		/// reading fails before it is set, it appends nothing to messages.
		/// </summary>
		public string				Belegnummer {get;private set;}

		public cBuchungLoeschenAktion()
		{
			Protokoll = new StringBuilder();
		}

		public cBuchungLoeschenAktion(int nr, DateTime belegdatum, bool stapelbuchung):this()
		{
			Nr = nr;
			Belegdatum = belegdatum;
			Stapelbuchung = stapelbuchung;
		}

		/// <summary>
		/// Returns true only when the transaction committed; later counter or cost-accounting
		/// failures do not change the result. Connections stay open on every path, so callers must
		/// call Dispose.
		/// </summary>
		public bool	Loeschen()
		{
			string	sql = string.Empty;
			DataTable	tbl = new DataTable();
			DataRow	row = null;
			// This local Nr shadows the property and is set from the stored row, and every
			// statement after the read uses it.
			int		Nr = 0;
			DateTime? 	belegdatum = null;

			// The table name is concatenated into the SQL, so it is limited to these two literals.
			string	buchungstabelle = Stapelbuchung?"Stapel_Buchungen":"Buchungen";

			try
			{
				conn = new cConnection(Provider, ConnectionString);
				conn.Open();

				if(this.KoReAktiv)
				{
					this.koreConn = new cConnection(this.Provider, this.ConnectionStringKoRe);
					this.koreConn.Open();
				}

				//Buchung einlesen
				using(cCommand command = new cCommand("SELECT * FROM " + buchungstabelle + " WHERE Nr=@Nr AND Belegdatum=@Belegdatum ORDER BY SplitNr ASC"
					, conn))
				{
					command.Parameters.Add(new cParameter("@Nr", this.Nr));
					command.Parameters.Add(new cParameter("@Belegdatum", this.Belegdatum));

					using(cDataAdapter	da = new cDataAdapter(command))
					{
						da.Fill(tbl);
					}
				}

				//prüfen ob die Buchung gelöscht werden darf
				if(tbl.Rows.Count == 0)
					throw new Exception("Die zugrundeliegende Buchung für die Löschenoperation wurde nicht in der Datenbank gefunden! Aktualisieren Sie die Listenansicht!\r\n");

				// Rows are ordered by SplitNr, so Rows[0] is the lowest split and supplies the
				// flags and the document number for the whole booking.
				row = tbl.Rows[0];
				Nr = cHelper.VarToInt(row["Nr"]);
				belegdatum = cHelper.VarToDate(row["Belegdatum"]);

				this.Belegnummer = cHelper.VarToString(row["Belegkreis"]) + cHelper.VarToString(row["Belegnummer"]);

				// The EB and cancellation checks apply only to normal bookings. An EB booking
				// returns false without an exception, while a cancelled one only adds a hint and
				// continues.
				if(!Stapelbuchung)
				{
					if(cHelper.VarToBool(row["EBBuchung"]))
					{
						Protokoll.Append("Die zu löschende Buchung " + cHelper.VarToString(row["Belegkreis"]) + cHelper.VarToString(row["Belegnummer"]) + " ist eine EB-Buchung und kann somit nicht gelöscht werden!\r\n");
						AnzahlFehler++;
						return false;
					}

					if(cHelper.VarToBool(row["Storniert"]))
					{
						Protokoll.Append("Die zu löschende Buchung " + cHelper.VarToString(row["Belegkreis"]) + cHelper.VarToString(row["Belegnummer"]) + " zu einem früheren Zeitpunkt storniert, bitte prüfen Sie ob Sie die Stornobuchung ebenfalls löschen müssen.\r\n");
						AnzahlHinweise++;
					}
				}

				// This only produces a hint: it counts private-share bookings created from each
				// split with Zeilentyp 0 through their Buchung_* columns.
				foreach(DataRow r in tbl.Rows)
				{
					if(cHelper.VarToInt(r["Zeilentyp"])==0)
					{
						using(cCommand command = new cCommand("SELECT COUNT(Nr) FROM PA_Buchungen WHERE Buchung_Nr=@Nr and Buchung_Datum=@Datum AND Buchung_SplitNr=@SplitNr AND PA_Stapelbuchung=@Stapelbuchung", conn))
						{
							command.Parameters.Add(new cParameter("@Nr", Nr));
							command.Parameters.Add(new cParameter("@Datum", belegdatum));
							command.Parameters.Add(new cParameter("@SplitNr", cHelper.VarToInt(r["SplitNr"])));
							command.Parameters.Add(new cParameter("@Stapelbuchung", Stapelbuchung));

							if(cHelper.VarToInt(command.ExecuteScalar())>0)
							{
								Protokoll.Append("Auf Basis der zu löschenden Buchung " + cHelper.VarToString(row["Belegkreis"]) + cHelper.VarToString(row["Belegnummer"]) + " wurde eine Privatanteil Buchung erstellt, bitte prüfen Sie ob Sie die Privatanteilbuchung ebenfalls löschen müssen.\n");
								AnzahlHinweise++;
							}
						}
					}
				}

				// The down-payment flag is read from the first row only and yields a hint, not an
				// error.
				if(cHelper.VarToBool(row["Anzahlung"]))
				{
					Protokoll.Append("Der zu löschenden Buchung " + cHelper.VarToString(row["Belegkreis"]) + cHelper.VarToString(row["Belegnummer"]) + " liegt ein Anzahlungsgeschäftsfall zugrunde!\r\n");
					AnzahlHinweise++;
				}


				//prüfen ob nach dem Löschen ein negativer Sollbestand für eine Kasse vorhanden ist
				if(!NegativenKassensaldoZulassen)
				{
					// Each row with Zeilentyp 0 is checked once per side whose Sachkontoart is 0.
					// A failing side throws, which the catch below turns into an error entry and a
					// false result. These reads use conn without a transaction.
					foreach(DataRow r in tbl.Rows)
					{
						if(cHelper.VarToInt(r["Zeilentyp"])==0)
						{
							if(cHelper.VarToInt(r["Sollkonto_Sachkontoart"])==0)
							{
								if(!this.pruefeKassensaldo(cHelper.VarToInt(r["Sollkonto"]), cHelper.VarToDbl(r["Sollbetrag"]), 0)) throw new Exception("Die Buchung " + cHelper.VarToString(r["Belegkreis"]) + cHelper.VarToString(r["Belegnummer"]) + " kann nicht gelöscht werden da nach dem Löschen ein negativer Kassensaldo entstehen würde!\r\n");
							}
							if(cHelper.VarToInt(r["Habenkonto_Sachkontoart"])==0)
							{
								if(!this.pruefeKassensaldo(cHelper.VarToInt(r["Habenkonto"]), 0, cHelper.VarToDbl(r["Habenbetrag"]))) throw new Exception("Die Buchung " + cHelper.VarToString(r["Belegkreis"]) + cHelper.VarToString(r["Belegnummer"]) + " kann nicht gelöscht werden da nach dem Löschen ein negativer Kassensaldo entstehen würde!\r\n");
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Validation failures land here before anything has been written.
				AnzahlFehler++;
				Protokoll.Append(Belegnummer);
				Protokoll.Append(": ");
				Protokoll.Append(ex.Message);
				return false;
			}

			// Everything up to Commit runs in this transaction, except the Afa file delete and the
			// file removals in dokumenteLoeschen; those act outside it and a Rollback does not
			// undo them.
			DbTransaction	trans = conn.BeginTransaction();
			try
			{
				if(this.AfaSchnittstelleAktiv && !string.IsNullOrEmpty(this.AfaDatenbank))
				{
					// Rows of any Zeilentyp with a nonzero AfaNr are removed from the external
					// file. An error here throws and rolls back the main transaction.
					foreach(DataRow r in tbl.Rows)
					{
						if(cHelper.VarToInt(r["AfaNr"]) != 0)
						{
							this.afaAnlagegutLoeschen(cHelper.VarToInt(r["AfaNr"]));
						}
					}
				}

				//Afa-Daten löschen
				foreach(DataRow r in tbl.Rows)
				{
					// Depreciation rows are matched per split, while AFABuchungen below is cleared
					// for all splits of the booking in one statement.
					if(cHelper.VarToInt(r["Zeilentyp"])==0)
					{
						sql = "DELETE FROM AFA WHERE Belegdatum=@Belegdatum AND BuchungNr=@BuchungNr AND SplitNr=@SplitNr AND Stapel=@Stapel";
						using(cCommand command = new cCommand(sql, this.conn, trans))
						{
							command.Parameters.Add(new cParameter("@Belegdatum", belegdatum));
							command.Parameters.Add(new cParameter("@BuchungNr", Nr));
							command.Parameters.Add(new cParameter("@SplitNr", cHelper.VarToInt(r["SplitNr"])));
							command.Parameters.Add(new cParameter("@Stapel", this.Stapelbuchung));
							command.ExecuteNonQuery();
						}
					}
				}

				sql = "DELETE FROM AFABuchungen WHERE Belegdatum=@Belegdatum AND BuchungNr=@BuchungNr AND Stapelbuchung=@Stapel";
				using(cCommand command = new cCommand(sql, this.conn, trans))
				{
					command.Parameters.Add(new cParameter("@Belegdatum", belegdatum));
					command.Parameters.Add(new cParameter("@BuchungNr", Nr));
					command.Parameters.Add(new cParameter("@Stapel", this.Stapelbuchung));
					command.ExecuteNonQuery();
				}

				//VAT-Daten löschen
				sql = "DELETE FROM VAT_Stammdaten WHERE BuchungNr=@Nr AND BuchungDatum=@Belegdatum AND Stapel=@Stapel";
				// VAT master data, VAT items and tax-liability transfers are removed for all
				// splits, matched by number, date and Stapel.
				using(cCommand command = new cCommand(sql, this.conn, trans))
				{
					command.Parameters.Add(new cParameter("@Nr", Nr));
					command.Parameters.Add(new cParameter("@Belegdatum", belegdatum));
					command.Parameters.Add(new cParameter("@Stapel", this.Stapelbuchung));
					command.ExecuteNonQuery();
				}

				sql = "DELETE FROM VAT_Gegenstaende WHERE BuchungNr=@Nr AND BuchungDatum=@Belegdatum AND Stapel=@Stapel";
				using(cCommand command = new cCommand(sql, this.conn, trans))
				{
					command.Parameters.Add(new cParameter("@Nr", Nr));
					command.Parameters.Add(new cParameter("@Belegdatum", belegdatum));
					command.Parameters.Add(new cParameter("@Stapel", this.Stapelbuchung));
					command.ExecuteNonQuery();
				}

				sql = "DELETE FROM Umbuchungen_Zahllastkonto WHERE Nr=@Nr AND Belegdatum=@Belegdatum AND Stapelbuchung=@Stapel";
				using(cCommand command = new cCommand(sql, this.conn, trans))
				{
					command.Parameters.Add(new cParameter("@Nr", Nr));
					command.Parameters.Add(new cParameter("@Belegdatum", belegdatum));
					command.Parameters.Add(new cParameter("@Stapel", this.Stapelbuchung));
					command.ExecuteNonQuery();
				}

				//Dokument-Daten löschen
				this.dokumenteLoeschen(Nr, belegdatum.Value, trans);

				//Buchungen im Web löschen
				using(cCommand command = new cCommand("DELETE FROM WEB WHERE Belegdatum=@Belegdatum AND Belegnummer=@Nr AND Stapel=@Stapel", this.conn, trans))
				{
					// Web rows are matched by putting the booking number into their Belegnummer
					// column.
					command.Parameters.Add(new cParameter("@Belegdatum", belegdatum));
					command.Parameters.Add(new cParameter("@Nr", Nr));
					command.Parameters.Add(new cParameter("@Stapel", this.Stapelbuchung));
					command.ExecuteNonQuery();
				}

				//im OP-Raster auslöschen
				cOPKorrektur	OPKorrektur = new cOPKorrektur();
				// cOPKorrektur receives the same connection and transaction and the Loeschen
				// action for this booking.
				OPKorrektur.Aktion = cOPKorrektur.enAktion.Loeschen;
				OPKorrektur.BuchungDatum = belegdatum.Value;
				OPKorrektur.BuchungNr = Nr;
				OPKorrektur.Conn = this.conn;
				OPKorrektur.Istversteuerung = this.Istversteuerung;
				OPKorrektur.Stapelbuchung = this.Stapelbuchung;
				OPKorrektur.Systembenutzer = this.Systembenutzer;
				OPKorrektur.Transaction = trans;
				OPKorrektur.OPKorrigieren();

				//Privatanteilbuchung löschen
				sql = "DELETE FROM PA_Buchungen WHERE PA_Buchung_Datum=@Belegdatum AND PA_Buchung_Nr=@BuchungNr AND PA_Stapelbuchung=@Stapelbuchung";
				// Removes rows matched through the PA_Buchung_* columns. The rows counted earlier
				// through the Buchung_* columns are a different match and remain unless they also
				// match here.
				using(cCommand command = new cCommand(sql, this.conn, trans))
				{
					command.Parameters.Add(new cParameter("@Belegdatum", belegdatum));
					command.Parameters.Add(new cParameter("@BuchungNr", Nr));
					command.Parameters.Add(new cParameter("@Stapelbuchung", this.Stapelbuchung));
					command.ExecuteNonQuery();
				}

				//Sepaüberweisungsdaten löschen
				this.sepaUeberweisungLoeschen(Nr, belegdatum.Value, trans);

				//Buchung löschen
				using(cCommand command = new cCommand("DELETE FROM " + buchungstabelle + " WHERE Nr=@Nr AND Belegdatum=@Belegdatum", conn, trans))
				{
					// Deletes all split rows at once; tbl still holds them in memory for the
					// balance reversal that follows.
					command.Parameters.Add(new cParameter("@Nr", Nr));
					command.Parameters.Add(new cParameter("@Belegdatum", belegdatum));
					command.ExecuteNonQuery();
				}

				//Konten zurücksetzen
				this.kontendatenZuruecksetzen(tbl, trans);

				// After Commit the deletion stands; the steps below can no longer roll it back,
				// and their failures do not make Loeschen return false.
				trans.Commit();
				trans.Dispose();


				// Runs without the transaction and ignores any error. If the counter equals the
				// deleted Belegnummer, it moves to the highest Belegnummer left in Buchungen or
				// Stapel_Buchungen for that Belegkreis, or its row is deleted when none is left.
				// E.g. counter "17", deleted "17", highest remaining "16" sets the counter to
				// "16".
				try
				{
					//Belegkreisnummer korrigieren falls notwendig
					string belegkreis = cHelper.VarToString(tbl.Rows[0]["Belegkreis"]);
					string belegnummer = cHelper.VarToString(tbl.Rows[0]["Belegnummer"]);
					string letzteBelegnummer = string.Empty;

					// Access filters only by Belegkreis; other providers also filter by Mandant
					// and Wirtschaftsjahr.
					if(conn.Provider == cConnection.enProvider.Access)
						sql = "SELECT letzte_Belegnummer FROM Belegkreis_Nummern WHERE Belegkreis=@Belegkreis";
					else
						sql = "SELECT letzte_Belegnummer FROM Belegkreis_Nummern WHERE Belegkreis=@Belegkreis AND Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";

					using(cCommand command = new cCommand(sql, this.conn))
					{
						command.Parameters.Add(new cParameter("@Belegkreis", belegkreis));
						if(conn.Provider == cConnection.enProvider.SQLServer)
						{
							command.Parameters.Add(new cParameter("@Mandant", this.Mandant.Nr));
							command.Parameters.Add(new cParameter("@Wirtschaftsjahr", this.Wirtschaftsjahr));
						}

						letzteBelegnummer = cHelper.VarToString(command.ExecuteScalar());
					}

					//wenn gelöschte Buchung die letzte Buchung war ist die letzte Belegnummer zu holen sonst nichts zu tun
					if(letzteBelegnummer.Equals(belegnummer))
					{
						string	neueletzteBelegnummer = string.Empty;
						if(conn.Provider == cConnection.enProvider.Access)
							sql = "SELECT Belegnummer FROM Buchungen WHERE Belegkreis=@BelegkreisBuchungen ORDER BY Belegnummer DESC UNION ALL SELECT Belegnummer FROM Stapel_Buchungen WHERE Belegkreis=@BelegkreisStapelbuchungen ORDER BY Belegnummer DESC";
						else
							sql = "(SELECT Belegnummer FROM Buchungen WHERE Belegkreis=@BelegkreisBuchungen AND Mandant=@MandantBuchungen AND Wirtschaftsjahr=@WirtschaftsjahrBuchungen) UNION ALL (SELECT Belegnummer FROM Stapel_Buchungen WHERE Belegkreis=@BelegkreisStapelbuchungen AND Mandant=@MandantStapelbuchungen AND Wirtschaftsjahr=@WirtschaftsjahrStapelbuchungen) ORDER BY Belegnummer DESC";

						using(cCommand command = new cCommand(sql, this.conn))
						{
							command.Parameters.Add(new cParameter("@BelegkreisBuchungen", belegkreis));
							if(conn.Provider == cConnection.enProvider.SQLServer)
							{
								command.Parameters.Add(new cParameter("@MandantBuchungen", this.Mandant.Nr));
								command.Parameters.Add(new cParameter("@WirtschaftsjahrBuchungen", this.Wirtschaftsjahr));
							}
							command.Parameters.Add(new cParameter("@BelegkreisStapelbuchungen", belegkreis));
							if(conn.Provider == cConnection.enProvider.SQLServer)
							{
								command.Parameters.Add(new cParameter("@MandantStapelbuchungen", this.Mandant.Nr));
								command.Parameters.Add(new cParameter("@WirtschaftsjahrStapelbuchungen", this.Wirtschaftsjahr));
							}

							// Only the first row of the descending result is read; if there are no
							// rows, neueletzteBelegnummer stays empty and the counter row is
							// deleted.
							using(DbDataReader dr = command.ExecuteReader())
							{
								if(dr.HasRows)
								{
									dr.Read();
									neueletzteBelegnummer = cHelper.VarToString(dr[0]);
								}
								dr.Close();
							}
						}

						//wenn keine Buchung mehr vorhanden ist muß der Satz in der Tabelle gelöscht werden
						if(string.IsNullOrEmpty(neueletzteBelegnummer))
						{
							if(conn.Provider == cConnection.enProvider.Access)
								sql = "DELETE FROM Belegkreis_Nummern WHERE Belegkreis=@Belegkreis";
							else
								sql = "DELETE FROM Belegkreis_Nummern WHERE Belegkreis=@Belegkreis AND Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";

							using(cCommand command = new cCommand(sql, this.conn))
							{
								command.Parameters.Add(new cParameter("@Belegkreis", belegkreis));
								if(conn.Provider == cConnection.enProvider.SQLServer)
								{
									command.Parameters.Add(new cParameter("@Mandant", this.Mandant.Nr));
									command.Parameters.Add(new cParameter("@Wirtschaftsjahr", this.Wirtschaftsjahr));
								}

							 command.ExecuteNonQuery();
							}
						}
						else
						{
							if(conn.Provider == cConnection.enProvider.Access)
								sql = "UPDATE Belegkreis_Nummern SET letzte_Belegnummer=@letzteBelegnummer WHERE Belegkreis=@Belegkreis";
							else
								sql = "UPDATE Belegkreis_Nummern SET letzte_Belegnummer=@letzteBelegnummer WHERE Belegkreis=@Belegkreis AND Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";

							using(cCommand command = new cCommand(sql, this.conn))
							{
								command.Parameters.Add(new cParameter("@letzteBelegnummer", neueletzteBelegnummer));
								command.Parameters.Add(new cParameter("@Belegkreis", belegkreis));
								if(conn.Provider == cConnection.enProvider.SQLServer)
								{
									command.Parameters.Add(new cParameter("@Mandant", this.Mandant.Nr));
									command.Parameters.Add(new cParameter("@Wirtschaftsjahr", this.Wirtschaftsjahr));
								}

								command.ExecuteNonQuery();
							}
						}
					}
				}
				catch
				{}


				//Kore-Kostenbuchungen löschen
				if(KoReAktiv)
				{
					// Cost-accounting bookings are deleted per split with Zeilentyp 0, using the
					// stored Nr, SplitNr and Belegdatum. The first failure stops the loop and is
					// only logged, without raising AnzahlFehler.
					try
					{
						foreach(DataRow r in tbl.Rows)
						{
							if(cHelper.VarToInt(r["Zeilentyp"])==0)
							{
								this.koreBuchungLoeschen(cHelper.VarToInt(r["Nr"]), cHelper.VarToInt(r["SplitNr"]), cHelper.VarToDate(r["Belegdatum"]));
							}
						}
					}
					catch (Exception ex)
					{
						Protokoll.Append(Stapelbuchung?"Stapelbuchung ":"Buchung ");
						Protokoll.Append(Belegnummer);
						Protokoll.Append("Fehler beim Löschen der Kore Buchung - ");
						Protokoll.Append(ex.Message);
						Protokoll.Append("\r\n");
					}
				}


				Protokoll.Append(Stapelbuchung?"Stapelbuchung ":"Buchung ");
				Protokoll.Append(Belegnummer);
				Protokoll.Append(" wurde erfolgreich gelöscht!");
				return true;
			}
			catch(Exception ex)
			{
				// Reached only before Commit, since the post-commit steps catch their own errors.
				// The log entry includes the stack trace.
				trans.Rollback();
				AnzahlFehler++;
				Protokoll.Append(Belegnummer);
				Protokoll.Append(": ");
				Protokoll.Append(ex.Message);
				Protokoll.Append(", ");
				Protokoll.Append(ex.StackTrace.ToString());
				Protokoll.Append("\r\n");
				return false;
			}
		}

		/// <summary>
		/// Opens its own Access connection to AfaDatenbank and deletes the Anlage rows whose lfnr
		/// equals afanr. A missing file is skipped silently, and any error is rethrown with the
		/// original exception as inner exception.
		/// </summary>
		private void afaAnlagegutLoeschen(int afanr)
		{
			//Die Einträge in der Accessdatenbank löschen
			try
			{
				if(File.Exists(this.AfaDatenbank))
				{
					using(cConnection connAfa = new cConnection(cConnection.enProvider.Access, cHelper.BuildConnectionStringWithoutPassword(this.AfaDatenbank)))
					{
						connAfa.Open();
						using(cCommand command = new cCommand("DELETE * FROM Anlage WHERE lfnr=@Nr", connAfa))
						{
							command.Parameters.Add(new cParameter("@Nr", afanr));
							command.ExecuteNonQuery();
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Fehler beim Löschen des Anlageguts in der Win1A-Afa Schnittstellendatenbank " + ex.Message, ex);
			}
		}

		/// <summary>
		/// Reverses the booking's effect on account totals. For every row, not only those with
		/// Zeilentyp 0, each side with an account number above 0 gets its amount and _2 amount
		/// negated and rounded to two places. E.g. Sollbetrag 50 on account 1200 adds -50 to Soll
		/// (or Stapelbuchung_Soll) of 1200.
		/// </summary>
		private void kontendatenZuruecksetzen(DataTable tblBuchung, DbTransaction trans)
		{
			try
			{
				string	felddatenSoll = this.Stapelbuchung?"Stapelbuchung_Soll":"Soll";
				string	felddatenHaben = this.Stapelbuchung?"Stapelbuchung_Haben":"Haben";

				foreach(DataRow row in tblBuchung.Rows)
				{
					if(cHelper.VarToInt(row["Sollkonto"]) > 0)
						this.aktualisiereKontensaldo(felddatenSoll, cHelper.Round(cHelper.VarToDbl(row["Sollbetrag"])*-1, 2), cHelper.Round(cHelper.VarToDbl(row["Sollbetrag_2"]) * -1, 2), cHelper.VarToInt(row["Sollkonto"]), trans);
					if(cHelper.VarToInt(row["Habenkonto"]) > 0)
						this.aktualisiereKontensaldo(felddatenHaben, cHelper.Round(cHelper.VarToDbl(row["Habenbetrag"])*-1, 2), cHelper.Round(cHelper.VarToDbl(row["Habenbetrag_2"])*-1, 2), cHelper.VarToInt(row["Habenkonto"]), trans);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Fehler beim Löschen der Buchungsdaten " + ex.Message, ex);
			}
		}

		/// <summary>
		/// Adds betrag to feld and betrag2 to feld + "_2" ("Soll" gives "Soll_2") for one account;
		/// the values are formatted into the SQL text rather than passed as parameters. Access
		/// updates Konten by Nr through cHelper.DBZahlToSQL, while other providers update the
		/// Kontensalden row of the Wirtschaftsjahr and round both to two places.
		/// </summary>
		private void aktualisiereKontensaldo(string feld, double betrag, double betrag2, int konto, DbTransaction trans)
		{
			string	feldzweitebuchungskreis = feld + "_2";
			string	sql = string.Empty;

			if(conn.Provider == cConnection.enProvider.Access)
			{
				sql = "UPDATE Konten SET "
					+ feld + "=" + cHelper.DBZahlToSQL(feld) + " + " + cHelper.DoubleToSQLStringFuerBerechnung(betrag) + ", "
					+ feldzweitebuchungskreis + "=" + cHelper.DBZahlToSQL(feldzweitebuchungskreis) + " + " + cHelper.DoubleToSQLStringFuerBerechnung(betrag2) + " WHERE Nr=" + konto.ToString();
			}
			else
			{
				sql = "UPDATE Kontensalden SET "
					+ feld + "=ROUND(" + feld + " + " + cHelper.DoubleToSQLStringFuerBerechnung(betrag) + ", 2), "
					+ feldzweitebuchungskreis + "=ROUND(" + feldzweitebuchungskreis + " + " + cHelper.DoubleToSQLStringFuerBerechnung(betrag2) + ", 2) "
					+ "WHERE KontoNr=" + konto.ToString() + " AND Wirtschaftsjahr=" + this.Wirtschaftsjahr.ToString();
			}


			using(cCommand command = new cCommand(sql, conn, trans))
			{
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Loads the cost-accounting booking matching number, split, date and Stapel through
		/// ConnectionStringKoRe, and deletes it only if loading set a nonzero Nr.
		/// </summary>
		private void koreBuchungLoeschen(int buchungnr, int splitnr, DateTime belegdatum)
		{
			ListDictionary 	coll = new ListDictionary();
			coll.Add("BuchungNr", buchungnr);
			coll.Add("SplitNr", splitnr);
			coll.Add("Belegdatum", belegdatum);
			coll.Add("Stapel", this.Stapelbuchung);

			KoRe.cKostenBuchung	koreBuchung = new KoRe.cKostenBuchung(this.ConnectionStringKoRe, this.Provider);
			koreBuchung.LoadFromDB(null, coll);

			if(koreBuchung.Nr != 0)
				koreBuchung.DeleteFromDB(null, null);
		}

		/// <summary>
		/// Deletes the files first, then their Dokumente rows inside trans, and returns early
		/// without any change when no document path applies. Deleted files are not restored if the
		/// transaction later rolls back. Errors are rethrown with the message only, without the
		/// inner exception.
		/// </summary>
		private void dokumenteLoeschen(int buchungnr, DateTime belegdatum, DbTransaction trans)
		{
			try
			{
				//Rechte prüfen
				if(this.Provider == cConnection.enProvider.SQLServer)
				{
					if(cHelper.VarToInt(this.Mandant.Dokumentenstorage)==0 && string.IsNullOrEmpty(this.DokumentePfadGUID))
						return;
				}
				else
				{
					if(string.IsNullOrEmpty(this.DokumentePfadGUID))
						return;
				}

				//Pfad zu den Dokument bestimmen
				string	pfadDokumente = string.Empty;
				if(this.Provider == cConnection.enProvider.Access)
				{
					// For Access the folder is resolved next to the database file named by the
					// connection's DataSource.
					System.IO.FileInfo	f = new System.IO.FileInfo(this.conn.Connection.DataSource);
					pfadDokumente = System.IO.Path.Combine(f.Directory.FullName, this.DokumentePfadGUID);
				}
				else
				{
					pfadDokumente = this.DokumentePfadGUID;
				}

				//Datensätze ermitteln
				using(cCommand command = new cCommand("SELECT Dateiname FROM Dokumente WHERE Belegdatum=@Belegdatum AND BuchungsNr=@BuchungsNr AND Stapel=@Stapel", this.conn, trans))
				{
					command.Parameters.Add(new cParameter("@Belegdatum", belegdatum));
					command.Parameters.Add(new cParameter("@BuchungsNr", buchungnr));
					command.Parameters.Add(new cParameter("@Stapel", this.Stapelbuchung));

					using(DbDataReader dr = command.ExecuteReader())
					{
						while(dr.Read())
						{
							string	pfad = System.IO.Path.Combine(pfadDokumente, cHelper.VarToString(dr["Dateiname"]));
							if(File.Exists(pfad))
							{
								// Attributes are reset first because File.Delete fails on
								// read-only files.
								File.SetAttributes(pfad, FileAttributes.Normal);
								File.Delete(pfad);
							}
						}

						dr.Close();
					}
				}

				//Datensätze löschen
				using(cCommand command = new cCommand("DELETE FROM Dokumente WHERE Belegdatum=@Belegdatum AND BuchungsNr=@BuchungsNr AND Stapel=@Stapel", this.conn, trans))
				{
					command.Parameters.Add(new cParameter("@Belegdatum", belegdatum));
					command.Parameters.Add(new cParameter("@BuchungsNr", buchungnr));
					command.Parameters.Add(new cParameter("@Stapel", this.Stapelbuchung));
					command.ExecuteNonQuery();
				}
			}
			catch(Exception ex)
			{
				throw new Exception("Fehler beim Löschen der an die Buchung zugeordneten Dokumente " + ex.Message);
			}
		}

		/// <summary>
		/// ExecuteScalar returns only the first matching Nr, so at most one transfer order is
		/// deleted per call; with no match the id is 0 and nothing is deleted.
		/// </summary>
		private void sepaUeberweisungLoeschen(int buchungnr, DateTime belegdatum, DbTransaction trans)
		{
			//Prüfen ob Sepa Ueberweisungsauftrag vorhanden ist
			int	id = 0;
			using(cCommand command = new cCommand("SELECT Nr FROM Edifact_Ueberweisung WHERE BuchungNr=@Buchungnr AND BuchungDatum=@BuchungDatum AND StapelEDI=@Stapel", this.conn, trans))
			{
				command.Parameters.Add(new cParameter("@Buchungnr", buchungnr));
				command.Parameters.Add(new cParameter("@BuchungDatum", belegdatum));
				command.Parameters.Add(new cParameter("@Stapel", this.Stapelbuchung));
				id = cHelper.VarToInt(command.ExecuteScalar());
			}

			//Auftrag löschen
			if(id > 0)
			{
				using(cCommand command = new cCommand("DELETE FROM Edifact_Ueberweisung WHERE Nr=@Nr", this.conn, trans))
				{
					command.Parameters.Add(new cParameter("@Nr", id));
					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Returns whether the account balance stays at or above zero once this row's amounts are
		/// removed. The balance is Anfangssoll + Soll - Anfangshaben - Haben, plus the
		/// Stapelbuchung_ columns for batch bookings, and a missing account row counts as 0.
		/// Removing a debit of 150 from a balance of 100 gives -50 and false; removing a credit
		/// adds it back.
		/// </summary>
		private bool pruefeKassensaldo(int kassenkonto, double sollbetrag, double habenbetrag)
		{
			sollbetrag = cHelper.Round(sollbetrag*-1, 2);
			habenbetrag = cHelper.Round(habenbetrag*-1, 2);

			//Anfangssaldo + Soll - Haben
			double	betrag = 0;

			string	sql = string.Empty;
			if(conn.Provider == cConnection.enProvider.Access)
				sql = "SELECT Anfangshaben, Haben, Anfangssoll, Soll, Stapelbuchung_Haben, Stapelbuchung_Soll FROM Konten WHERE Nr=@Nr"; 
			else
				sql = "SELECT Anfangshaben, Haben, Anfangssoll, Soll, Stapelbuchung_Haben, Stapelbuchung_Soll FROM Kontensalden WHERE KontoNr=@Nr AND Wirtschaftsjahr=@Wirtschaftsjahr";

			using(cCommand command = new cCommand(sql, conn))
			{
				command.Parameters.Add(new cParameter("@Nr", kassenkonto));

				if(conn.Provider == cConnection.enProvider.SQLServer)
				{
					command.Parameters.Add(new cParameter("@Wirtschaftsjahr", this.Wirtschaftsjahr));
				}

				using(DbDataReader dr = command.ExecuteReader())
				{
					if(dr.HasRows)
					{
						dr.Read();

						betrag = cHelper.Round(cHelper.VarToDbl(dr["Anfangssoll"]) 
							+ cHelper.VarToDbl(dr["Soll"]) 
							- cHelper.VarToDbl(dr["Anfangshaben"]) 
							- cHelper.VarToDbl(dr["Haben"]), 2);

						if(this.Stapelbuchung)
						{
							betrag = cHelper.Round(betrag
								+ cHelper.VarToDbl(dr["Stapelbuchung_Soll"]) 
								- cHelper.VarToDbl(dr["Stapelbuchung_Haben"]),2);
						}
					}
					dr.Close();
				}
			}

			if(cHelper.Round(betrag+sollbetrag-habenbetrag, 2) < 0)
				return false;

			return true;
		}

		/// <summary>
		/// conn exists only after Loeschen has run, so Dispose must follow a Loeschen call.
		/// </summary>
		public void Dispose()
		{
			this.conn.Dispose();
			if(this.KoReAktiv)
			{
				this.koreConn.Dispose();
			}
		}
	}
}
