/*
 * Exports selected bookings from the database into one of six external accounting formats and
 * returns a readable log of what happened to each booking. BuchenAsync deletes the target file and
 * then runs the matching per-format method on a worker thread. Each per-format method opens one
 * connection, loads every split row of each selected booking, skips bookings already marked as
 * exported, and builds one cPostingRecord per booking. Each record gets a header from
 * postingHeaderErstellen and one line per row from postingLineErstellen, is handed to the
 * exporter's Post, and its booking is then marked as exported in the database. The per-run
 * settings are the public properties, which must be set before BuchenAsync is called. Run state
 * lives in two fields: an error flag read through FehlerAufgetreten and the personal-account list
 * that is carried from one booking to the next.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using RALBETOAccountingExport.Export;
using RALBETOAccountingExport.Schema;
using RalvaFen;
using static PribeRel.SMST_Win1AFiBu;

namespace PribeRel.ImportExport
{
	/// <summary>
	/// Holds the connection settings, the fiscal-year range and the format options as properties,
	/// plus two fields of run state. Nothing in the class resets the error flag, so once one run on
	/// an instance has set it, the flag stays true for every later run on that instance.
	/// </summary>
	public sealed class cBuchenFremdbuchhaltungAktion
	{
		#region Enum

		/// <summary>
		/// Picks the target format in BuchenAsync. Keine has no case there, so it only deletes the
		/// target file and returns an empty log.
		/// </summary>
		public enum enFremdbuchhaltung
		{
			Keine = 0,
			RZL = 1,
			BMD = 2,
			BMDNTCS = 3,
			DATEV = 4,
			EUFIBU = 5,
			Igel = 6
		}

		#endregion

		#region Member

		/// <summary>
		/// Set to true when a booking is skipped because it is already marked as exported, or when
		/// processing a booking throws. It is only ever set to true, never back to false.
		/// </summary>
		private bool _fehlerAufgetreten = false;
		/// <summary>
		/// Starts empty, so the first posting line of the first booking in a run gets an empty
		/// list. It is written after every posted record, whatever MELDETRADateiErstellen says, but
		/// is only copied onto lines when meldetraExportieren runs.
		/// </summary>
		private string dummUsedPersonalAccounts = string.Empty;

		#endregion

		#region Properties

		/// <summary>
		/// Provider and Connectionstring open the run's main connection. They are also used for the
		/// separate connections that taxCountryRZLExport and cZahlungsziel open.
		/// </summary>
		public cConnection.enProvider Provider { get; set; }
		public string Connectionstring { get; set; }
		/// <summary>
		/// WJVon fills FiscalYearBegin and DVOFiscalYear on every header. For DATEV, WJVon and
		/// WJBis also become the header's MinDate and MaxDate.
		/// </summary>
		public DateTime WJVon { get; set; }
		public DateTime WJBis { get; set; }
		/// <summary>
		/// Read only by bmdTaxCodeErmitteln, where it chooses "01" over "03" for expense postings
		/// that carry tax.
		/// </summary>
		public bool Istversteuerung { get; set; }
		public int Istversteuerung_VStNichtFaellig { get; set; }
		public int Istversteuerung_UStNichtFaellig { get; set; }
		/// <summary>
		/// Both DATEV numbers are copied onto every header that datevBuchen builds, and are not
		/// checked for content.
		/// </summary>
		public string DATEVBeraternummer { get; set; }
		public string DATEVMandantennummer { get; set; }
		/// <summary>
		/// When true, postingLineErstellen adds personal-account master data to every posting line
		/// through meldetraExportieren.
		/// </summary>
		public bool MELDETRADateiErstellen { get; set; }
		/// <summary>
		/// Selects "AT" rather than "DE" as the fallback country in taxCountryRZLExport when
		/// neither account has a MOSS_Land entry.
		/// </summary>
		public bool MandantOesterreich { get; set; }
		public int Mandant { get; set; }
		/// <summary>
		/// Read-only view of the run-state error flag. Callers check it after BuchenAsync to find
		/// out whether any booking was skipped or failed.
		/// </summary>
		public bool FehlerAufgetreten
		{
			get { return _fehlerAufgetreten; }
		}

		#endregion

		#region Funktionen

		/// <summary>
		/// Returns the log text that the chosen format method builds, or an empty string for a
		/// format with no case. The progress callback is called from the worker thread for each
		/// booking. Failures inside one booking are caught and logged by the format methods.
		/// Failures outside that loop, such as opening the connection, reach the caller through the
		/// awaited task.
		/// </summary>
		public async Task<string> BuchenAsync(string zieldatei, List<cFremdbuchhaltungBuchungauswahl> buchungen, enFremdbuchhaltung fremdbuchhaltung, System.IProgress<string> progress)
		{
			// Removes any earlier output so the exporter starts from a fresh target. The empty
			// catch ignores a failed delete, such as a locked file, and the export then runs
			// against whatever file is still there.
			if (System.IO.File.Exists(zieldatei))
			{
				try
				{
					System.IO.File.Delete(zieldatei);
				}
				catch { }
			}

			// Each case wraps a synchronous method in Task.Run so that the database work and file
			// writing do not block the caller. Awaiting it returns that method's log string.
			switch (fremdbuchhaltung)
			{
				case enFremdbuchhaltung.BMDNTCS:
					return await Task.Run(() =>
					{
						return bmdNTCSBuchen(zieldatei, buchungen, progress);
					});
				case enFremdbuchhaltung.BMD:
					return await Task.Run(() =>
					{
						return bmdBuchen(zieldatei, buchungen, progress);
					});
				case enFremdbuchhaltung.RZL:
					return await Task.Run(() =>
					{
						return rzlBuchen(zieldatei, buchungen, progress);
					});
				case enFremdbuchhaltung.DATEV:
					return await Task.Run(() =>
					{
						return datevBuchen(zieldatei, buchungen, progress);
					});
				case enFremdbuchhaltung.EUFIBU:
					return await Task.Run(() =>
					{
						return eufibuBuchen(zieldatei, buchungen, progress);
					});
				case enFremdbuchhaltung.Igel:
					return await Task.Run(() =>
					{
						return igelBuchen(zieldatei, buchungen, progress);
					});
			}

			return string.Empty;
		}

		/// <summary>
		/// Exports to Igel, and sets the pattern the other format methods repeat. For each booking
		/// it queries all split rows, reports progress and either posts a record or logs a skip. It
		/// also catches per-booking exceptions, so one failing booking does not stop the rest of
		/// the list.
		/// </summary>
		private string igelBuchen(string zieldatei, List<cFremdbuchhaltungBuchungauswahl> buchungen, System.IProgress<string> progress)
		{
			StringBuilder sb = new StringBuilder();
			// One exporter instance receives every record of the run. Its ExportPath is set before
			// the first Post.
			ExportIGEL export = new ExportIGEL();
			export.ExportPath = zieldatei;

			// This single connection serves the split-row query, the tax-code and MELDETRA
			// lookups, and the Gebucht update for the whole run. It is disposed when the loop
			// ends.
			using (cConnection conn = new cConnection(this.Provider, this.Connectionstring))
			{
				conn.Open();

				// Konten is joined twice: once for the debit account and once, as Konten_1, for
				// the credit account. This gives each row both account numbers, tax codes and
				// own-use flags. The INNER JOINs drop any row whose account is missing. ORDER BY
				// SplitNr makes the posting lines follow split order.
				const string sql = @"SELECT Buchungen.Nr, Belegdatum, Zeilentyp, Belegkreis, Belegnummer, OPNummer, Gebucht, Sollkonto, Habenkonto, Sollkonto_Sachkontoart, Habenkonto_Sachkontoart, ZZ_gesetzt, Buchungen.Skonto1, Buchungen.Tage1, Buchungen.Skonto2, Buchungen.Tage2, Buchungen.TageNetto, Buchungen.Zahlungszielnr, Konten.Kontonummer AS Sollkontonummer, Konten_1.Kontonummer AS Habenkontonummer, Habenbuchung, Habenbetrag, Sollbetrag, Vorsteuer, Umsatzsteuer, Buchungen.UID AS BuchungUID, auf_ZM_beruecksichtigen, Dreiecksgeschaeft, SoLei, Umsatzsteuersatz, Buchungstext, SollUSt_Typ, HabenUSt_Typ, Konten.Umsatzsteuerkennzahl AS SollUStKZ, Konten_1.Umsatzsteuerkennzahl AS HabenUStKZ, SollVSt_verbuchen_auf_Konto, HabenVSt_Verbuchen_auf_Konto, SollUSt_verbuchen_auf_Konto, HabenUSt_verbuchen_auf_Konto, Konten.Eigenverbrauch AS SollEigenverbrauch, Konten_1.Eigenverbrauch AS HabenEigenverbrauch FROM (Buchungen INNER JOIN Konten ON Buchungen.Sollkonto = Konten.Nr) INNER JOIN Konten AS Konten_1 ON Buchungen.Habenkonto = Konten_1.Nr WHERE Buchungen.Nr=@Nr AND Belegdatum=@Belegdatum AND Zeilentyp=@Zeilentyp ORDER BY SplitNr";

				// i is the 1-based position of the booking for the progress text. It advances at
				// the end of every pass, whether the booking was posted, skipped or failed.
				int i = 1;
				int count = buchungen.Count;
				foreach (var buchung in buchungen)
				{
					try
					{
						using (cCommand cmd = new cCommand(sql, conn))
						{
							cmd.Parameters.Add(new cParameter("@Nr", buchung.Nr));
							cmd.Parameters.Add(new cParameter("@Belegdatum", buchung.Belegdatum));
							cmd.Parameters.Add(new cParameter("@Zeilentyp", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Buchung));
							// The reader is drained into a DataTable and closed before any further
							// command runs. The same connection is reused for lookups while the
							// rows are processed, and it must not still have this reader open.
							DbDataReader dr = cmd.ExecuteReader();
							DataTable dt = new DataTable();
							dt.Load(dr);
							dr.Close();

							StringBuilder sbProgress = new StringBuilder();
							sbProgress.Append("Verbuche ");
							// dt.Rows[0] throws when the booking has no matching rows. That
							// exception is caught below, and because "Buchung " has not yet been
							// written, the log then shows only the error text. For example,
							// Belegkreis "ER" and Belegnummer "17" as item 3 of 10 reports
							// "Verbuche ER17 (3 von 10)".
							sbProgress.Append(cHelper.VarToString(dt.Rows[0]["Belegkreis"]));
							sbProgress.Append(cHelper.VarToString(dt.Rows[0]["Belegnummer"]));
							sbProgress.Append(" (");
							sbProgress.Append(i.ToString());
							sbProgress.Append(" von ");
							sbProgress.Append(count.ToString());
							sbProgress.Append(")");
							progress.Report(sbProgress.ToString());
							sb.Append("Buchung ");
							sb.Append(cHelper.VarToString(dt.Rows[0]["Belegkreis"]));
							sb.Append(cHelper.VarToString(dt.Rows[0]["Belegnummer"]));
							// Only the first row's Gebucht flag decides for the whole booking. An
							// already marked booking is not posted again, and counts as an error
							// for FehlerAufgetreten.
							if (!cHelper.VarToBool(dt.Rows[0]["Gebucht"]))
							{
								cPostingRecord record = new cPostingRecord();
								// Each row creates a new header and assigns it to
								// record.PostingHeader, so the record ends up carrying the header
								// built from the last split row. Every row adds exactly one
								// posting line.
								foreach (DataRow row in dt.Rows)
								{
									cPostingHeader ph = postingHeaderErstellen(row);
									record.PostingHeader = ph;
									postingLineErstellen(row, record, conn, enFremdbuchhaltung.Igel);
								}
								// Post runs before the Gebucht update. If Post throws, the booking
								// stays unmarked and is logged as an error. If the update throws
								// after Post, the booking has already been handed to the exporter.
								export.Post(record);
								// The personal-account list from the last line of this booking is
								// carried into the next booking, because meldetraExportieren copies it
								// onto every new posting line; keeping one instance per run keeps
								// that chain intact across bookings.
								dummUsedPersonalAccounts = record.GetPostingLine(record.NoOfPostingLines - 1).UsedPersonalAccounts;

								// Marks the booking as exported only after its record was posted
								// successfully. A later run then skips it through the Gebucht
								// check above.
								updateGebuchtStatus(buchung.Nr, buchung.Belegdatum, conn);
								sb.Append(" wurde nach Igel gebucht");
								sb.Append(Environment.NewLine);
							}
							else
							{
								sb.Append(" ist bereits als Exportiert gekennzeichnet");
								sb.Append(Environment.NewLine);
								// A skipped booking sets the same flag as a failure, so callers
								// cannot tell the two apart from FehlerAufgetreten alone.
								_fehlerAufgetreten = true;
							}
						}
					}
					catch (Exception ex)
					{
						// The exception message is appended to the log line already begun for this
						// booking, and the loop carries on with the next booking.
						sb.Append(" Fehler beim Verbuchen - " + ex.Message);
						sb.Append(Environment.NewLine);
						_fehlerAufgetreten = true;
					}
					i++;
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Adds personal-account master data to one posting line. If both sides are debtor or
		/// creditor accounts, the credit side wins because it is checked second. pekonr is the
		/// account's internal Nr, not its Kontonummer. For example, a debit debtor against a credit
		/// revenue account uses the debit account's Nr.
		/// </summary>
		private void meldetraExportieren(cPostingLine postingline, DataRow row, cConnection conn, enFremdbuchhaltung fremdbuchhaltung)
		{
			int pekonr = 0;
			if (cHelper.VarToInt(row["Sollkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto || cHelper.VarToInt(row["Sollkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
				pekonr = cHelper.VarToInt(row["Sollkonto"]);
			if (cHelper.VarToInt(row["Habenkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto || cHelper.VarToInt(row["Habenkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
				pekonr = cHelper.VarToInt(row["Habenkonto"]);

			// Every line receives the run's carried list, even when neither side is a personal
			// account.
			postingline.UsedPersonalAccounts = dummUsedPersonalAccounts;

			// With no personal account, pekonr stays 0, and the line keeps WriteMeldetraFile and
			// the address fields at their defaults.
			if (pekonr > 0)
			{
				// The flag is set before the lookup, so it stays true even when the query finds no
				// account row.
				postingline.WriteMeldetraFile = true;
				// LEFT JOINs keep the account row when it has no collective account (DBKontoNr) or
				// no bank. Sammelkonto and BIC then come back as null and go through VarToString.
				string sql = @"SELECT Konten.Kontonummer, Konten.Bezeichnung, Konten.Firmenname, Konten.Strasse, Konten.Land, Konten.PLZ, Konten.Ort, Konten.EMailadresse, Konten.Telefon, Konten.Mobil, Konten.Fax, Konten.Tage1, Konten.Skonto1, Konten.Tage2, Konten.Skonto2, Konten.TageNetto, Konten.UID, Konten.Sachkontoart, Banken.BIC, Konten.IBAN, Konten_1.Kontonummer AS Sammelkonto FROM (Konten LEFT JOIN Konten AS Konten_1 ON Konten.DBKontoNr = Konten_1.Nr) LEFT JOIN Banken ON Konten.Banknr = Banken.Nr WHERE Konten.Nr=@KontoNr";

				using (cCommand cmd = new cCommand(sql, conn))
				{
					cmd.Parameters.Add(new cParameter("@KontoNr", pekonr));
					DbDataReader meldetraReader = cmd.ExecuteReader();
					if (meldetraReader.HasRows)
					{
						meldetraReader.Read();

						// Overwrites the line's AccountNumber with the personal account's
						// Kontonummer.
						postingline.AccountNumber = cHelper.VarToString(meldetraReader["Kontonummer"]);
						postingline.MeldetraSummaryAccount = cHelper.VarToString(meldetraReader["Sammelkonto"]);

						postingline.PersonalAccount_VIT = cHelper.VarToString(meldetraReader["UID"]);

						postingline.CompanyName = cHelper.VarToString(meldetraReader["Firmenname"]);
						postingline.Adress = cHelper.VarToString(meldetraReader["Strasse"]);

						postingline.PostalCode = cHelper.VarToString(meldetraReader["PLZ"]);
						postingline.City = cHelper.VarToString(meldetraReader["Ort"]);
						postingline.Country = cHelper.VarToString(meldetraReader["Land"]);
						postingline.PhoneNumber = cHelper.VarToString(meldetraReader["Telefon"]);
						postingline.Fax = cHelper.VarToString(meldetraReader["Fax"]);
						postingline.EMail = cHelper.VarToString(meldetraReader["EMailadresse"]);

						postingline.IBAN = cHelper.VarToString(meldetraReader["IBAN"]);
						postingline.NationalBIC = cHelper.VarToString(meldetraReader["BIC"]);

						// For RZL, this replaces the AccountType that postingLineErstellen set
						// earlier: 5 for a debtor, 7 for every other Sachkontoart, including
						// creditors.
						if (fremdbuchhaltung == enFremdbuchhaltung.RZL)
						{
							if (cHelper.VarToInt(meldetraReader["Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto)
								postingline.AccountType = 5;
							else
								postingline.AccountType = 7;
						}

						// Only EUFIBU and the two BMD formats take the account's matchcode and
						// payment terms. DATEV and Igel receive address and bank data only.
						if (fremdbuchhaltung == enFremdbuchhaltung.EUFIBU || fremdbuchhaltung == enFremdbuchhaltung.BMD || fremdbuchhaltung == enFremdbuchhaltung.BMDNTCS)
						{
							postingline.Matchcode = cHelper.VarToString(meldetraReader["Bezeichnung"]);
							postingline.NetPaymentPeriod = cHelper.VarToInt(meldetraReader["TageNetto"]);
							postingline.DiscountInPercent1 = (decimal)cHelper.VarToDbl(meldetraReader["Skonto1"]);
							postingline.DiscountInPercent2 = (decimal)cHelper.VarToDbl(meldetraReader["Skonto2"]);
							postingline.DiscountPaymentPeriod1 = cHelper.VarToInt(meldetraReader["Tage1"]);
							postingline.DiscountPaymentPeriod2 = cHelper.VarToInt(meldetraReader["Tage2"]);
						}
					}
					// Closing the reader frees the shared connection for the next command in the
					// loop.
					meldetraReader.Close();
				}
			}
		}

		/// <summary>
		/// Same flow as igelBuchen, but with the EUFIBU exporter and EUFIBU-specific line handling.
		/// In postingLineErstellen that means no tax code is set, and MELDETRA payment terms are
		/// included.
		/// </summary>
		private string eufibuBuchen(string zieldatei, List<cFremdbuchhaltungBuchungauswahl> buchungen, System.IProgress<string> progress)
		{
			StringBuilder sb = new StringBuilder();
			// A new exporter is created for each run and collects every posted record for the
			// target path.
			ExportEUFIBU export = new ExportEUFIBU();
			export.ExportPath = zieldatei;

			using (cConnection conn = new cConnection(this.Provider, this.Connectionstring))
			{
				conn.Open();

				const string sql = @"SELECT Buchungen.Nr, Belegdatum, Zeilentyp, Belegkreis, Belegnummer, OPNummer, Gebucht, Sollkonto, Habenkonto, Sollkonto_Sachkontoart, Habenkonto_Sachkontoart, ZZ_gesetzt, Buchungen.Skonto1, Buchungen.Tage1, Buchungen.Skonto2, Buchungen.Tage2, Buchungen.TageNetto, Buchungen.Zahlungszielnr, Konten.Kontonummer AS Sollkontonummer, Konten_1.Kontonummer AS Habenkontonummer, Habenbuchung, Habenbetrag, Sollbetrag, Vorsteuer, Umsatzsteuer, Buchungen.UID AS BuchungUID, auf_ZM_beruecksichtigen, Dreiecksgeschaeft, SoLei, Umsatzsteuersatz, Buchungstext, SollUSt_Typ, HabenUSt_Typ, Konten.Umsatzsteuerkennzahl AS SollUStKZ, Konten_1.Umsatzsteuerkennzahl AS HabenUStKZ, SollVSt_verbuchen_auf_Konto, HabenVSt_Verbuchen_auf_Konto, SollUSt_verbuchen_auf_Konto, HabenUSt_verbuchen_auf_Konto, Konten.Eigenverbrauch AS SollEigenverbrauch, Konten_1.Eigenverbrauch AS HabenEigenverbrauch FROM (Buchungen INNER JOIN Konten ON Buchungen.Sollkonto = Konten.Nr) INNER JOIN Konten AS Konten_1 ON Buchungen.Habenkonto = Konten_1.Nr WHERE Buchungen.Nr=@Nr AND Belegdatum=@Belegdatum AND Zeilentyp=@Zeilentyp ORDER BY SplitNr";

				int i = 1;
				int count = buchungen.Count;
				foreach (var buchung in buchungen)
				{
					try
					{
						using (cCommand cmd = new cCommand(sql, conn))
						{
							cmd.Parameters.Add(new cParameter("@Nr", buchung.Nr));
							cmd.Parameters.Add(new cParameter("@Belegdatum", buchung.Belegdatum));
							cmd.Parameters.Add(new cParameter("@Zeilentyp", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Buchung));
							DbDataReader dr = cmd.ExecuteReader();
							DataTable dt = new DataTable();
							dt.Load(dr);
							dr.Close();

							StringBuilder sbProgress = new StringBuilder();
							sbProgress.Append("Verbuche ");
							sbProgress.Append(cHelper.VarToString(dt.Rows[0]["Belegkreis"]));
							sbProgress.Append(cHelper.VarToString(dt.Rows[0]["Belegnummer"]));
							sbProgress.Append(" (");
							sbProgress.Append(i.ToString());
							sbProgress.Append(" von ");
							sbProgress.Append(count.ToString());
							sbProgress.Append(")");
							progress.Report(sbProgress.ToString());
							sb.Append("Buchung ");
							sb.Append(cHelper.VarToString(dt.Rows[0]["Belegkreis"]));
							sb.Append(cHelper.VarToString(dt.Rows[0]["Belegnummer"]));
							if (!cHelper.VarToBool(dt.Rows[0]["Gebucht"]))
							{
								cPostingRecord record = new cPostingRecord();
								foreach (DataRow row in dt.Rows)
								{
									cPostingHeader ph = postingHeaderErstellen(row);
									record.PostingHeader = ph;
									// Passing EUFIBU to postingLineErstellen skips every TaxCode
									// branch.
									postingLineErstellen(row, record, conn, enFremdbuchhaltung.EUFIBU);
								}
								export.Post(record);
								// The personal-account carry-over works as in igelBuchen and reads
								// the last posting line, which exists because the booking had at
								// least one row.
								dummUsedPersonalAccounts = record.GetPostingLine(record.NoOfPostingLines - 1).UsedPersonalAccounts;

								updateGebuchtStatus(buchung.Nr, buchung.Belegdatum, conn);
								sb.Append(" wurde nach EUFIBU gebucht");
								sb.Append(Environment.NewLine);
							}
							else
							{
								sb.Append(" ist bereits als Exportiert gekennzeichnet");
								sb.Append(Environment.NewLine);
								_fehlerAufgetreten = true;
							}
						}
					}
					catch (Exception ex)
					{
						sb.Append(" Fehler beim Verbuchen - " + ex.Message);
						sb.Append(Environment.NewLine);
						_fehlerAufgetreten = true;
					}
					i++;
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Same flow as igelBuchen for DATEV, with two additions. It first computes the longest
		/// general-ledger account number, and it fills DATEV-specific fields on every header.
		/// </summary>
		private string datevBuchen(string zieldatei, List<cFremdbuchhaltungBuchungauswahl> buchungen, System.IProgress<string> progress)
		{
			StringBuilder sb = new StringBuilder();
			ExportDATEVCSV export = new ExportDATEVCSV();
			export.ExportPath = zieldatei;

			using (cConnection conn = new cConnection(this.Provider, this.Connectionstring))
			{
				conn.Open();

				int i = 1;
				int count = buchungen.Count;

				#region AccountLength ermitteln

				// accLength is the length of the longest Kontonummer among accounts that are
				// neither debtor nor creditor. For example, if the longest such number is "44000",
				// it is 5. It becomes SakoAccountLength on every header.
				int accLength = 0;
				string sql = string.Empty;
				// The Access query has no Mandant filter. The other query restricts the count to
				// this.Mandant, and that parameter is added only for SQLServer.
				if (this.Provider == cConnection.enProvider.Access)
					sql = "SELECT MAX(LEN(Kontonummer)) FROM Konten WHERE Sachkontoart NOT IN (@Debitorenkonto, @Kreditorenkonto)";
				else
					sql = "SELECT MAX(LEN(Kontonummer)) FROM Konten WHERE Sachkontoart NOT IN (@Debitorenkonto, @Kreditorenkonto) AND Mandant=@Mandant";

				using (cCommand cmd = new cCommand(sql, conn))
				{
					cmd.Parameters.Add(new cParameter("@Debitorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto));
					cmd.Parameters.Add(new cParameter("@Kreditorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto));
					if (this.Provider == cConnection.enProvider.SQLServer)
						cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));

					// ExecuteScalar returns the single MAX value, which VarToInt converts to an
					// int.
					accLength = cHelper.VarToInt(cmd.ExecuteScalar());
				}

				#endregion

				// Same split-row query as in the other format methods, declared after the length
				// query because sql already holds that statement.
				const string sql2 = @"SELECT Buchungen.Nr, Belegdatum, Zeilentyp, Belegkreis, Belegnummer, OPNummer, Gebucht, Sollkonto, Habenkonto, Sollkonto_Sachkontoart, Habenkonto_Sachkontoart, ZZ_gesetzt, Buchungen.Skonto1, Buchungen.Tage1, Buchungen.Skonto2, Buchungen.Tage2, Buchungen.TageNetto, Buchungen.Zahlungszielnr, Konten.Kontonummer AS Sollkontonummer, Konten_1.Kontonummer AS Habenkontonummer, Habenbuchung, Habenbetrag, Sollbetrag, Vorsteuer, Umsatzsteuer, Buchungen.UID AS BuchungUID, auf_ZM_beruecksichtigen, Dreiecksgeschaeft, SoLei, Umsatzsteuersatz, Buchungstext, SollUSt_Typ, HabenUSt_Typ, Konten.Umsatzsteuerkennzahl AS SollUStKZ, Konten_1.Umsatzsteuerkennzahl AS HabenUStKZ, SollVSt_verbuchen_auf_Konto, HabenVSt_Verbuchen_auf_Konto, SollUSt_verbuchen_auf_Konto, HabenUSt_verbuchen_auf_Konto, Konten.Eigenverbrauch AS SollEigenverbrauch, Konten_1.Eigenverbrauch AS HabenEigenverbrauch FROM (Buchungen INNER JOIN Konten ON Buchungen.Sollkonto = Konten.Nr) INNER JOIN Konten AS Konten_1 ON Buchungen.Habenkonto = Konten_1.Nr WHERE Buchungen.Nr=@Nr AND Belegdatum=@Belegdatum AND Zeilentyp=@Zeilentyp ORDER BY SplitNr";
				foreach (var buchung in buchungen)
				{
					try
					{
						using (cCommand cmd = new cCommand(sql2, conn))
						{
							cmd.Parameters.Add(new cParameter("@Nr", buchung.Nr));
							cmd.Parameters.Add(new cParameter("@Belegdatum", buchung.Belegdatum));
							cmd.Parameters.Add(new cParameter("@Zeilentyp", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Buchung));
							DbDataReader dr = cmd.ExecuteReader();
							DataTable dt = new DataTable();
							dt.Load(dr);
							dr.Close();

							StringBuilder sbProgress = new StringBuilder();
							sbProgress.Append("Verbuche ");
							sbProgress.Append(cHelper.VarToString(dt.Rows[0]["Belegkreis"]));
							sbProgress.Append(cHelper.VarToString(dt.Rows[0]["Belegnummer"]));
							sbProgress.Append(" (");
							sbProgress.Append(i.ToString());
							sbProgress.Append(" von ");
							sbProgress.Append(count.ToString());
							sbProgress.Append(")");
							progress.Report(sbProgress.ToString());
							sb.Append("Buchung ");
							sb.Append(cHelper.VarToString(dt.Rows[0]["Belegkreis"]));
							sb.Append(cHelper.VarToString(dt.Rows[0]["Belegnummer"]));
							if (!cHelper.VarToBool(dt.Rows[0]["Gebucht"]))
							{
								cPostingRecord record = new cPostingRecord();
								foreach (DataRow row in dt.Rows)
								{
									cPostingHeader ph = postingHeaderErstellen(row);

									// The flag goes by the booking's position in the list, not by
									// how many bookings were actually posted. If the last booking
									// is skipped or throws, no posted record carries
									// IsLastPosting.
									if (i == buchungen.Count)
										ph.IsLastPosting = true;
									record.PostingHeader = ph;

									// These fields are set on every row's header, because each row
									// replaces the record's header.
									ph.ClientNumber = this.DATEVMandantennummer;
									ph.ConsultantNumber = this.DATEVBeraternummer;
									ph.SakoAccountLength = accLength;
									ph.MinDate = this.WJVon;
									ph.MaxDate = this.WJBis;

									// Passing DATEV makes postingLineErstellen set
									// EUFIBUPostingType to "L" instead of a tax code.
									postingLineErstellen(row, record, conn, enFremdbuchhaltung.DATEV);
								}
								export.Post(record);
								dummUsedPersonalAccounts = record.GetPostingLine(record.NoOfPostingLines - 1).UsedPersonalAccounts;

								updateGebuchtStatus(buchung.Nr, buchung.Belegdatum, conn);
								sb.Append(" wurde nach DATEV gebucht");
								sb.Append(Environment.NewLine);
							}
							else
							{
								sb.Append(" ist bereits als Exportiert gekennzeichnet");
								sb.Append(Environment.NewLine);
								_fehlerAufgetreten = true;
							}
						}
					}
					catch (Exception ex)
					{
						sb.Append(" Fehler beim Verbuchen - " + ex.Message);
						sb.Append(Environment.NewLine);
						_fehlerAufgetreten = true;
					}
					i++;
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Same flow as igelBuchen for the BMD format. Tax codes come from bmdTaxCodeErmitteln, and
		/// MELDETRA adds payment terms.
		/// </summary>
		private string bmdBuchen(string zieldatei, List<cFremdbuchhaltungBuchungauswahl> buchungen, System.IProgress<string> progress)
		{
			StringBuilder sb = new StringBuilder();
			// One ExportBMD instance per run writes all records to the target path.
			ExportBMD export = new ExportBMD();
			export.ExportPath = zieldatei;

			using (cConnection conn = new cConnection(this.Provider, this.Connectionstring))
			{
				conn.Open();

				const string sql = @"SELECT Buchungen.Nr, Belegdatum, Zeilentyp, Belegkreis, Belegnummer, OPNummer, Gebucht, Sollkonto, Habenkonto, Sollkonto_Sachkontoart, Habenkonto_Sachkontoart, ZZ_gesetzt, Buchungen.Skonto1, Buchungen.Tage1, Buchungen.Skonto2, Buchungen.Tage2, Buchungen.TageNetto, Buchungen.Zahlungszielnr, Konten.Kontonummer AS Sollkontonummer, Konten_1.Kontonummer AS Habenkontonummer, Habenbuchung, Habenbetrag, Sollbetrag, Vorsteuer, Umsatzsteuer, Buchungen.UID AS BuchungUID, auf_ZM_beruecksichtigen, Dreiecksgeschaeft, SoLei, Umsatzsteuersatz, Buchungstext, SollUSt_Typ, HabenUSt_Typ, Konten.Umsatzsteuerkennzahl AS SollUStKZ, Konten_1.Umsatzsteuerkennzahl AS HabenUStKZ, SollVSt_verbuchen_auf_Konto, HabenVSt_Verbuchen_auf_Konto, SollUSt_verbuchen_auf_Konto, HabenUSt_verbuchen_auf_Konto, Konten.Eigenverbrauch AS SollEigenverbrauch, Konten_1.Eigenverbrauch AS HabenEigenverbrauch FROM (Buchungen INNER JOIN Konten ON Buchungen.Sollkonto = Konten.Nr) INNER JOIN Konten AS Konten_1 ON Buchungen.Habenkonto = Konten_1.Nr WHERE Buchungen.Nr=@Nr AND Belegdatum=@Belegdatum AND Zeilentyp=@Zeilentyp ORDER BY SplitNr";

				int i = 1;
				int count = buchungen.Count;
				foreach (var buchung in buchungen)
				{
					try
					{
						using (cCommand cmd = new cCommand(sql, conn))
						{
							cmd.Parameters.Add(new cParameter("@Nr", buchung.Nr));
							cmd.Parameters.Add(new cParameter("@Belegdatum", buchung.Belegdatum));
							cmd.Parameters.Add(new cParameter("@Zeilentyp", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Buchung));
							DbDataReader dr = cmd.ExecuteReader();
							DataTable dt = new DataTable();
							dt.Load(dr);
							dr.Close();

							StringBuilder sbProgress = new StringBuilder();
							sbProgress.Append("Verbuche ");
							sbProgress.Append(cHelper.VarToString(dt.Rows[0]["Belegkreis"]));
							sbProgress.Append(cHelper.VarToString(dt.Rows[0]["Belegnummer"]));
							sbProgress.Append(" (");
							sbProgress.Append(i.ToString());
							sbProgress.Append(" von ");
							sbProgress.Append(count.ToString());
							sbProgress.Append(")");
							progress.Report(sbProgress.ToString());
							sb.Append("Buchung ");
							sb.Append(cHelper.VarToString(dt.Rows[0]["Belegkreis"]));
							sb.Append(cHelper.VarToString(dt.Rows[0]["Belegnummer"]));
							if (!cHelper.VarToBool(dt.Rows[0]["Gebucht"]))
							{
								cPostingRecord record = new cPostingRecord();
								foreach (DataRow row in dt.Rows)
								{
									cPostingHeader ph = postingHeaderErstellen(row);
									record.PostingHeader = ph;
									// The BMD value selects bmdTaxCodeErmitteln for each line.
									postingLineErstellen(row, record, conn, enFremdbuchhaltung.BMD);
								}
								export.Post(record);
								dummUsedPersonalAccounts = record.GetPostingLine(record.NoOfPostingLines - 1).UsedPersonalAccounts;

								updateGebuchtStatus(buchung.Nr, buchung.Belegdatum, conn);
								sb.Append(" wurde nach BMD gebucht");
								sb.Append(Environment.NewLine);
							}
							else
							{
								sb.Append(" ist bereits als Exportiert gekennzeichnet");
								sb.Append(Environment.NewLine);
								_fehlerAufgetreten = true;
							}
						}
					}
					catch (Exception ex)
					{
						sb.Append(" Fehler beim Verbuchen - " + ex.Message);
						sb.Append(Environment.NewLine);
						_fehlerAufgetreten = true;
					}
					i++;
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Same flow as igelBuchen for BMD NTCS. Tax codes come from bmdNTCSTaxCodeErmitteln, which
		/// uses its own code table.
		/// </summary>
		private string bmdNTCSBuchen(string zieldatei, List<cFremdbuchhaltungBuchungauswahl> buchungen, System.IProgress<string> progress)
		{
			StringBuilder sb = new StringBuilder();
			// One ExportBMDNTCS instance per run writes all records to the target path.
			ExportBMDNTCS export = new ExportBMDNTCS();
			export.ExportPath = zieldatei;

			using (cConnection conn = new cConnection(this.Provider, this.Connectionstring))
			{
				conn.Open();

				const string sql = @"SELECT Buchungen.Nr, Belegdatum, Zeilentyp, Belegkreis, Belegnummer, OPNummer, Gebucht, Sollkonto, Habenkonto, Sollkonto_Sachkontoart, Habenkonto_Sachkontoart, ZZ_gesetzt, Buchungen.Skonto1, Buchungen.Tage1, Buchungen.Skonto2, Buchungen.Tage2, Buchungen.TageNetto, Buchungen.Zahlungszielnr, Konten.Kontonummer AS Sollkontonummer, Konten_1.Kontonummer AS Habenkontonummer, Habenbuchung, Habenbetrag, Sollbetrag, Vorsteuer, Umsatzsteuer, Buchungen.UID AS BuchungUID, auf_ZM_beruecksichtigen, Dreiecksgeschaeft, SoLei, Umsatzsteuersatz, Buchungstext, SollUSt_Typ, HabenUSt_Typ, Konten.Umsatzsteuerkennzahl AS SollUStKZ, Konten_1.Umsatzsteuerkennzahl AS HabenUStKZ, SollVSt_verbuchen_auf_Konto, HabenVSt_Verbuchen_auf_Konto, SollUSt_verbuchen_auf_Konto, HabenUSt_verbuchen_auf_Konto, Konten.Eigenverbrauch AS SollEigenverbrauch, Konten_1.Eigenverbrauch AS HabenEigenverbrauch FROM (Buchungen INNER JOIN Konten ON Buchungen.Sollkonto = Konten.Nr) INNER JOIN Konten AS Konten_1 ON Buchungen.Habenkonto = Konten_1.Nr WHERE Buchungen.Nr=@Nr AND Belegdatum=@Belegdatum AND Zeilentyp=@Zeilentyp ORDER BY SplitNr";

				int i = 1;
				int count = buchungen.Count;
				foreach (var buchung in buchungen)
				{
					try
					{
						using (cCommand cmd = new cCommand(sql, conn))
						{
							cmd.Parameters.Add(new cParameter("@Nr", buchung.Nr));
							cmd.Parameters.Add(new cParameter("@Belegdatum", buchung.Belegdatum));
							cmd.Parameters.Add(new cParameter("@Zeilentyp", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Buchung));
							DbDataReader dr = cmd.ExecuteReader();
							DataTable dt = new DataTable();
							dt.Load(dr);
							dr.Close();

							StringBuilder sbProgress = new StringBuilder();
							sbProgress.Append("Verbuche ");
							sbProgress.Append(cHelper.VarToString(dt.Rows[0]["Belegkreis"]));
							sbProgress.Append(cHelper.VarToString(dt.Rows[0]["Belegnummer"]));
							sbProgress.Append(" (");
							sbProgress.Append(i.ToString());
							sbProgress.Append(" von ");
							sbProgress.Append(count.ToString());
							sbProgress.Append(")");
							progress.Report(sbProgress.ToString());
							sb.Append("Buchung ");
							sb.Append(cHelper.VarToString(dt.Rows[0]["Belegkreis"]));
							sb.Append(cHelper.VarToString(dt.Rows[0]["Belegnummer"]));
							if (!cHelper.VarToBool(dt.Rows[0]["Gebucht"]))
							{
								cPostingRecord record = new cPostingRecord();
								foreach (DataRow row in dt.Rows)
								{
									cPostingHeader ph = postingHeaderErstellen(row);
									record.PostingHeader = ph;
									// The BMDNTCS value selects bmdNTCSTaxCodeErmitteln for each
									// line.
									postingLineErstellen(row, record, conn, enFremdbuchhaltung.BMDNTCS);
								}
								export.Post(record);
								dummUsedPersonalAccounts = record.GetPostingLine(record.NoOfPostingLines - 1).UsedPersonalAccounts;

								updateGebuchtStatus(buchung.Nr, buchung.Belegdatum, conn);
								sb.Append(" wurde nach BMD NTCS gebucht");
								sb.Append(Environment.NewLine);
							}
							else
							{
								sb.Append(" ist bereits als Exportiert gekennzeichnet");
								sb.Append(Environment.NewLine);
								_fehlerAufgetreten = true;
							}
						}
					}
					catch (Exception ex)
					{
						sb.Append(" Fehler beim Verbuchen - " + ex.Message);
						sb.Append(Environment.NewLine);
						_fehlerAufgetreten = true;
					}
					i++;
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Same flow as igelBuchen for RZL. It also cleans the open-item number of every header,
		/// and postingLineErstellen adds the tax country, the account type and the RZL tax code.
		/// </summary>
		private string rzlBuchen(string zieldatei, List<cFremdbuchhaltungBuchungauswahl> buchungen, System.IProgress<string> progress)
		{
			StringBuilder sb = new StringBuilder();
			var export = new ExportRZL();
			export.ExportPath = zieldatei;

			using (cConnection conn = new cConnection(this.Provider, this.Connectionstring))
			{
				conn.Open();

				const string sql = @"SELECT Buchungen.Nr, Belegdatum, Zeilentyp, Belegkreis, Belegnummer, OPNummer, Gebucht, Sollkonto, Habenkonto, Sollkonto_Sachkontoart, Habenkonto_Sachkontoart, ZZ_gesetzt, Buchungen.Skonto1, Buchungen.Tage1, Buchungen.Skonto2, Buchungen.Tage2, Buchungen.TageNetto, Buchungen.Zahlungszielnr, Konten.Kontonummer AS Sollkontonummer, Konten_1.Kontonummer AS Habenkontonummer, Habenbuchung, Habenbetrag, Sollbetrag, Vorsteuer, Umsatzsteuer, Buchungen.UID AS BuchungUID, auf_ZM_beruecksichtigen, Dreiecksgeschaeft, SoLei, Umsatzsteuersatz, Buchungstext, SollUSt_Typ, HabenUSt_Typ, Konten.Umsatzsteuerkennzahl AS SollUStKZ, Konten_1.Umsatzsteuerkennzahl AS HabenUStKZ, SollVSt_verbuchen_auf_Konto, HabenVSt_Verbuchen_auf_Konto, SollUSt_verbuchen_auf_Konto, HabenUSt_verbuchen_auf_Konto, Konten.Eigenverbrauch AS SollEigenverbrauch, Konten_1.Eigenverbrauch AS HabenEigenverbrauch FROM (Buchungen INNER JOIN Konten ON Buchungen.Sollkonto = Konten.Nr) INNER JOIN Konten AS Konten_1 ON Buchungen.Habenkonto = Konten_1.Nr WHERE Buchungen.Nr=@Nr AND Belegdatum=@Belegdatum AND Zeilentyp=@Zeilentyp ORDER BY SplitNr";

				int i = 1;
				int count = buchungen.Count;
				foreach (var buchung in buchungen)
				{
					try
					{
						using (cCommand cmd = new cCommand(sql, conn))
						{
							cmd.Parameters.Add(new cParameter("@Nr", buchung.Nr));
							cmd.Parameters.Add(new cParameter("@Belegdatum", buchung.Belegdatum));
							cmd.Parameters.Add(new cParameter("@Zeilentyp", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Buchung));
							DbDataReader dr = cmd.ExecuteReader();
							DataTable dt = new DataTable();
							dt.Load(dr);
							dr.Close();

							StringBuilder sbProgress = new StringBuilder();
							sbProgress.Append("Verbuche ");
							sbProgress.Append(cHelper.VarToString(dt.Rows[0]["Belegkreis"]));
							sbProgress.Append(cHelper.VarToString(dt.Rows[0]["Belegnummer"]));
							sbProgress.Append(" (");
							sbProgress.Append(i.ToString());
							sbProgress.Append(" von ");
							sbProgress.Append(count.ToString());
							sbProgress.Append(")");
							progress.Report(sbProgress.ToString());
							sb.Append("Buchung ");
							sb.Append(cHelper.VarToString(dt.Rows[0]["Belegkreis"]));
							sb.Append(cHelper.VarToString(dt.Rows[0]["Belegnummer"]));
							if (!cHelper.VarToBool(dt.Rows[0]["Gebucht"]))
							{
								cPostingRecord record = new cPostingRecord();
								foreach (DataRow row in dt.Rows)
								{
									cPostingHeader ph = postingHeaderErstellen(row);
									// An empty OP number is left alone. A value that
									// cHelper.IsNumeric rejects is cleared. A numeric value longer
									// than 16 characters keeps only its first 16, so a 20-digit
									// number loses its last 4 digits.
									if (!string.IsNullOrEmpty(ph.UnpaidItemNumber))
									{
										if (!cHelper.IsNumeric(ph.UnpaidItemNumber))
											ph.UnpaidItemNumber = string.Empty;
										else if (ph.UnpaidItemNumber.Length > 16)
											ph.UnpaidItemNumber = ph.UnpaidItemNumber.Substring(0, 16);
									}
									record.PostingHeader = ph;
									// The RZL value turns on the TaxCountry, AccountType and
									// third-country handling in postingLineErstellen.
									postingLineErstellen(row, record, conn, enFremdbuchhaltung.RZL);
								}
								export.Post(record);
								dummUsedPersonalAccounts = record.GetPostingLine(record.NoOfPostingLines - 1).UsedPersonalAccounts;

								updateGebuchtStatus(buchung.Nr, buchung.Belegdatum, conn);
								sb.Append(" wurde nach RZL gebucht");
								sb.Append(Environment.NewLine);
							}
							else
							{
								sb.Append(" ist bereits als Exportiert gekennzeichnet");
								sb.Append(Environment.NewLine);
								_fehlerAufgetreten = true;
							}
						}
					}
					catch (Exception ex)
					{
						sb.Append(" Fehler beim Verbuchen - " + ex.Message);
						sb.Append(Environment.NewLine);
						_fehlerAufgetreten = true;
					}
					i++;
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Builds one posting line from one split row and appends it to the record. The order of
		/// steps matters. The tax-code methods read TaxAmount, InputTaxAmount and TaxRate, so those
		/// are set first, along with the construction-services sign adjustment, before any tax code
		/// is chosen.
		/// </summary>
		private void postingLineErstellen(DataRow row, cPostingRecord record, cConnection conn, enFremdbuchhaltung fremdbuchhaltung)
		{
			// The raw Sachkontoart values are cast to the enum even when no member is named for
			// them. Later checks compare (int) values such as 0 directly.
			EnumKONTO_SAKO_ART sollSakoArt = (EnumKONTO_SAKO_ART)cHelper.VarToInt(row["Sollkonto_Sachkontoart"]);
			EnumKONTO_SAKO_ART habenSakoArt = (EnumKONTO_SAKO_ART)(EnumKONTO_SAKO_ART)cHelper.VarToInt(row["Habenkonto_Sachkontoart"]);

			// AddPostingLine appends to the record, so line order follows the split order of the
			// query.
			cPostingLine pl = record.AddPostingLine();
			// Uses the Kontonummer values from the joined Konten rows, not the internal Nr keys.
			pl.DebitAccount = cHelper.VarToString(row["Sollkontonummer"]);
			pl.CreditAccount = cHelper.VarToString(row["Habenkontonummer"]);

			// The amount comes from Habenbetrag when Habenbuchung is set, otherwise from
			// Sollbetrag. The stored sign is kept.
			if (cHelper.VarToBool(row["Habenbuchung"]))
				pl.PostingAmount = (decimal)cHelper.VarToDbl(row["Habenbetrag"]);
			else
				pl.PostingAmount = (decimal)cHelper.VarToDbl(row["Sollbetrag"]);

			// gutschriftbuchung gives the first value. An import-VAT (EUSt) account on either side
			// then forces IsCreditNote to true and zeroes the input tax, whatever the row holds.
			pl.IsCreditNote = gutschriftbuchung(row, sollSakoArt, habenSakoArt);

			if (sollSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto || habenSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto)
			{
				pl.IsCreditNote = true;
				pl.InputTaxAmount = decimal.Zero;
			}
			else
				pl.InputTaxAmount = (decimal)cHelper.VarToDbl(row["Vorsteuer"]);
			// The output tax is always taken from Umsatzsteuer, including on EUSt postings.
			pl.TaxAmount = (decimal)(decimal)cHelper.VarToDbl(row["Umsatzsteuer"]);

			pl.VIT = cHelper.VarToString(row["BuchungUID"]);
			pl.ZM = cHelper.VarToBool(row["auf_ZM_beruecksichtigen"]);
			pl.TriangularTrade = cHelper.VarToBool(row["Dreiecksgeschaeft"]);
			pl.MiscellaneousService = cHelper.VarToBool(row["SoLei"]);
			pl.TaxRate = (decimal)cHelper.VarToDbl(row["Umsatzsteuersatz"]);
			// Every ';' becomes ','. For example, "Miete; Mai" is exported as "Miete, Mai".
			pl.PostingText = cHelper.VarToString(row["Buchungstext"]).Replace(";", ",");
			// Only the debit side's UStKZ is passed. mitSteuer is true when either side names a
			// VSt account. "HabenVST_verbuchen_auf_Konto" still finds the column
			// "HabenVSt_Verbuchen_auf_Konto", because DataRow column lookup falls back to a
			// case-insensitive match.
			pl.PostingType = buchungstyp(sollSakoArt, habenSakoArt, cHelper.VarToInt(row["SollUStKZ"]), (cHelper.VarToInt(row["SollVSt_verbuchen_auf_Konto"]) > 0 || cHelper.VarToInt(row["HabenVST_verbuchen_auf_Konto"]) > 0));
			// Only debtor and creditor accounts map to a specific AccountType; all other kinds
			// give None.
			pl.DebitAccountType = kontoTypErmitteln(sollSakoArt);
			pl.CreditAccountType = kontoTypErmitteln(habenSakoArt);

			#region Sonderfälle

			// Set for every format, from the Sachkontoart combination of the two sides.
			pl.UnpaidItemType = ermittleUnpaidItemType(row);

			if (fremdbuchhaltung == enFremdbuchhaltung.RZL)
			{
				// Each RZL line looks up the country through taxCountryRZLExport, which opens its
				// own connections.
				pl.TaxCountry = taxCountryRZLExport(row);
				// RZL account type: 5 when either side is a debtor, otherwise 7 when either side
				// is a creditor; with neither, AccountType keeps its default unless
				// meldetraExportieren sets it later.
				if (pl.DebitAccountType == AccountType.Debitor || pl.CreditAccountType == AccountType.Debitor)
					pl.AccountType = 5;
				else if (pl.DebitAccountType == AccountType.Kreditor || pl.CreditAccountType == AccountType.Kreditor)
					pl.AccountType = 7;

				// The third-country flag is set when either side's UStKZ is the EUSt purchase
				// code.
				if (cHelper.VarToInt(row["SollUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_EUST_Kaufleistung || cHelper.VarToInt(row["HabenUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_EUST_Kaufleistung)
					pl.IsThirdCountryPosting = true;
			}

			// For construction services on either side, a negative input or output tax on a
			// debit-side booking (Habenbuchung false) is made positive, so -20 becomes 20.
			// Credit-side bookings keep their sign. Both flags are set true here and explicitly
			// false in every other case.
			if (cHelper.VarToInt(row["SollUSt_Typ"]) == (int)EnumUST_TYP.UST_TYP_Bauleistungen || cHelper.VarToInt(row["HabenUSt_Typ"]) == (int)EnumUST_TYP.UST_TYP_Bauleistungen)
			{
				if (!cHelper.VarToBool(row["Habenbuchung"]) && pl.InputTaxAmount < 0)
					pl.InputTaxAmount = Math.Abs(pl.InputTaxAmount);
				if (!cHelper.VarToBool(row["Habenbuchung"]) && pl.TaxAmount < 0)
					pl.TaxAmount = Math.Abs(pl.TaxAmount);

				pl.IsEGPosting = true;
				pl.NetPosting = true;
			}
			else
			{
				pl.IsEGPosting = false;
				pl.NetPosting = false;
			}

			#endregion

			// Only the BMD, BMD NTCS and RZL formats get a TaxCode. DATEV gets the fixed
			// EUFIBUPostingType "L", and EUFIBU and Igel leave both fields unset.
			if (fremdbuchhaltung == enFremdbuchhaltung.BMDNTCS)
				pl.TaxCode = bmdNTCSTaxCodeErmitteln(pl, row, conn);
			else if (fremdbuchhaltung == enFremdbuchhaltung.BMD)
				pl.TaxCode = bmdTaxCodeErmitteln(pl, row, conn);
			else if (fremdbuchhaltung == enFremdbuchhaltung.RZL)
				pl.TaxCode = rzlTaxCodeErmitteln(pl, row, conn);
			else if (fremdbuchhaltung == enFremdbuchhaltung.DATEV)
				pl.EUFIBUPostingType = "L";

			// Personal-account data is added last so that the AccountType set by MELDETRA for RZL
			// overrides the value set above.
			if (this.MELDETRADateiErstellen)
				meldetraExportieren(pl, row, conn, fremdbuchhaltung);
		}

		/// <summary>
		/// Returns RZL's numeric country code as text. The country is the MOSS_Land of the debit
		/// account, or of the credit account when the debit account has none. If neither has one,
		/// it is "AT" or "DE", depending on MandantOesterreich. For example, no entry for the debit
		/// account and "IT" for the credit account gives "9".
		/// </summary>
		private string taxCountryRZLExport(DataRow row)
		{
			string def = string.Empty;
			if (this.MandantOesterreich)
				def = "AT";
			else
				def = "DE";

			string countrykz = string.Empty;
			// At most two lookups run. The second, for the credit account, runs only when the
			// first returned an empty value. Each lookup opens and closes a new connection rather
			// than using the run's connection.
			for (int i = 0; i <= 1; i++)
			{
				if (string.IsNullOrEmpty(countrykz))
				{
					using (var conn = new cConnection(this.Provider, this.Connectionstring))
					{
						conn.Open();

						using (var cmd = new cCommand("SELECT MOSS_Land FROM Konten_Zusatzfelder WHERE KontoNr=@KontoNr", conn))
						{
							if (i == 0)
								cmd.Parameters.Add(new cParameter("@KontoNr", cHelper.VarToInt(row["Sollkonto"])));
							else
								cmd.Parameters.Add(new cParameter("@KontoNr", cHelper.VarToInt(row["Habenkonto"])));

							countrykz = cHelper.VarToString(cmd.ExecuteScalar());
						}
					}
				}
			}

			// Any non-empty MOSS_Land replaces the fallback, even a code the switch does not list.
			if (!string.IsNullOrEmpty(countrykz))
				def = countrykz;

			// The match is exact and case-sensitive. Any unlisted value, such as "at" or "US",
			// falls through to "1", the same result as "AT".
			switch (def)
			{
				case "AT":
					return "1";
				case "DE":
					return "2";
				case "BE":
					return "3";
				case "DK":
					return "4";
				case "FR":
					return "5";
				case "EL":
					return "6";
				case "GB":
					return "7";
				case "IE":
					return "8";
				case "IT":
					return "9";
				case "FI":
					return "10";
				case "LU":
					return "11";
				case "NL":
					return "12";
				case "PT":
					return "13";
				case "SE":
					return "14";
				case "ES":
					return "15";
				case "HU":
					return "16";
				case "CZ":
					return "17";
				case "CH":
					return "18";
				case "EE":
					return "19";
				case "LV":
					return "20";
				case "LT":
					return "21";
				case "SI":
					return "22";
				case "SK":
					return "23";
				case "MT":
					return "24";
				case "PL":
					return "25";
				case "CY":
					return "26";
				case "RO":
					return "27";
				case "BG":
					return "28";
				case "HR":
					return "29";
			}

			return "1";
		}

		/// <summary>
		/// Classifies the line's open-item behaviour from both Sachkontoart values, and the first
		/// matching rule wins. A debtor against an expense account, in either direction, is an
		/// Item. So is a creditor against a revenue account or against raw kind 2. A debtor
		/// credited from raw kind 1 or 0, or a creditor debited against 1 or 0, is AlwaysPaid.
		/// Everything else is None.
		/// </summary>
		private UnpaidItemType ermittleUnpaidItemType(DataRow row)
		{
			if (cHelper.VarToInt(row["Sollkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto && cHelper.VarToInt(row["Habenkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto)
				return UnpaidItemType.Item;
			if (cHelper.VarToInt(row["Sollkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto && cHelper.VarToInt(row["Habenkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto)
				return UnpaidItemType.Item;
			// Raw kind 2 is treated the same as a revenue account when it sits opposite a
			// creditor.
			if (cHelper.VarToInt(row["Sollkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto || cHelper.VarToInt(row["Sollkonto_Sachkontoart"]) == 2)
			{
				if (cHelper.VarToInt(row["Habenkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
					return UnpaidItemType.Item;
			}
			if (cHelper.VarToInt(row["Habenkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto || cHelper.VarToInt(row["Habenkonto_Sachkontoart"]) == 2)
			{
				if (cHelper.VarToInt(row["Sollkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
					return UnpaidItemType.Item;
			}

			// For example, debit kind 0 and credit debtor gives AlwaysPaid. The reverse, debit
			// debtor and credit kind 0, matches no rule and gives None.
			if (cHelper.VarToInt(row["Sollkonto_Sachkontoart"]) == 1 || cHelper.VarToInt(row["Sollkonto_Sachkontoart"]) == 0)
			{
				if (cHelper.VarToInt(row["Habenkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto)
					return UnpaidItemType.AlwaysPaid;
			}
			if (cHelper.VarToInt(row["Habenkonto_Sachkontoart"]) == 1 || cHelper.VarToInt(row["Habenkonto_Sachkontoart"]) == 0)
			{
				if (cHelper.VarToInt(row["Sollkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
					return UnpaidItemType.AlwaysPaid;
			}

			return UnpaidItemType.None;
		}

		/// <summary>
		/// Picks the BMD tax code, and the first matching rule wins. SoLei gives "77". Lines with
		/// both output and input tax and a UStKZ get a code pair chosen by the reverse-charge code
		/// and by whether the VSt account is non-deductible. UK real estate gives "17",
		/// recipient-executed gives "07" and EUSt purchase gives "77". An expense line with output
		/// tax gives "01" or "03". Everything else gives "00".
		/// </summary>
		private string bmdTaxCodeErmitteln(cPostingLine postingline, DataRow row, cConnection conn)
		{
			if (cHelper.VarToBool(row["SoLei"]))
				return "77";

			if (postingline.TaxAmount != decimal.Zero && postingline.InputTaxAmount != 0)
			{
				if (cHelper.VarToInt(row["SollUStKZ"]) != 0 || cHelper.VarToInt(row["HabenUStKZ"]) != 0)
				{
					int ustkz = 0;
					int nichtabziehbar = 0;

					// The debit side's VSt account and UStKZ are used when set; otherwise the
					// credit side's pair is used, and its account number may be 0.
					if (cHelper.VarToInt(row["SollVSt_verbuchen_auf_Konto"]) != 0)
					{
						ustkz = cHelper.VarToInt(row["SollUStKZ"]);
						nichtabziehbar = cHelper.VarToInt(row["SollVSt_verbuchen_auf_Konto"]);
					}
					else
					{
						ustkz = cHelper.VarToInt(row["HabenUStKZ"]);
						nichtabziehbar = cHelper.VarToInt(row["HabenVSt_verbuchen_auf_Konto"]);
					}

					bool nichtAbziehbar = false;
					// Reads the non-deductible reverse-charge flag of the chosen VSt account on
					// the run's connection.
					using (var cmd = new cCommand("SELECT Nicht_abziehbar_ReverseCharge FROM Konten WHERE Nr=@Nr", conn))
					{
						cmd.Parameters.Add(new cParameter("@Nr", nichtabziehbar));
						nichtAbziehbar = cHelper.VarToBool(cmd.ExecuteScalar());
					}

					// Each named code returns a non-deductible/deductible pair. For example,
					// Forderungsabtretung gives "48" for a non-deductible account and "49"
					// otherwise. A code not listed here falls through to the checks below.
					switch (ustkz)
					{
						case (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Installationsleistungen_oder_typ_sonstigelLeistung_nach_19_1a_UStG:
							if (nichtAbziehbar)
								return "28";
							else
								return "29";
						case (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Forderungsabtretung:
							if (nichtAbziehbar)
								return "48";
							else
								return "49";
						case (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Laeufende_Buchhaltung:
							if (nichtAbziehbar)
								return "68";
							else
								return "69";
						case (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Grundstuecksumsaetze:
							if (nichtAbziehbar)
								return "58";
							else
								return "59";
						case (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Verkauf_neuer_km_von_Fahrzeugen_Kleinunternehmer:
						case (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Übergabe_u_Verwertung_strafrechtl_beschlagn_Gegenständen_unbewegl_Vermögen:
						case (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Carsharing:
						case (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Österr_hocheffz_Klimatechnik:
							if (nichtAbziehbar)
								return "08";
							else
								return "09";
						// These two codes always return "09", whatever the deductibility flag
						// says.
						case (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Vermittlung_u_Vermarktung_v_Sportgroßveranstaltungen_durch_Vereine:
						case (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Lieferung_v_Edelmetallen_nicht_für_Anlagezwecke_vom_Produzenten:
							return "09";
					}
				}
			}

			// Checks either side's UStKZ and runs whether or not the block above was entered.
			if (cHelper.VarToInt(row["SollUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Vereinigtes_Königreich_Immobilien || cHelper.VarToInt(row["HabenUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Vereinigtes_Königreich_Immobilien)
				return "17";
			if (cHelper.VarToInt(row["SollUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Auszufuehren_durch_Leistungsempfaenger || cHelper.VarToInt(row["HabenUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Auszufuehren_durch_Leistungsempfaenger)
				return "07";
			if (cHelper.VarToInt(row["SollUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_EUST_Kaufleistung || cHelper.VarToInt(row["HabenUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_EUST_Kaufleistung)
				return "77";

			if (cHelper.VarToInt(row["Sollkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto || cHelper.VarToInt(row["Habenkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto)
			{
				// For example, an expense account with output tax 19 returns "01" when
				// Istversteuerung is true and "03" when it is false. An expense line without
				// output tax falls through to "00".
				if (postingline.TaxAmount != decimal.Zero)
				{
					if (Istversteuerung)
						return "01";
					else
						return "03";
				}
			}

			return "00";
		}

		/// <summary>
		/// Picks the BMD NTCS tax code through an ordered chain where the first match wins. The
		/// chain starts with triangular trade ("6") and SoLei ("77"), then the reverse-charge
		/// pairs, then UStKZ and own-use checks. After that come checks on expense and revenue
		/// accounts with a zero rate, then EUSt accounts, then the tax amounts themselves. "99" is
		/// the final fallback.
		/// </summary>
		private string bmdNTCSTaxCodeErmitteln(cPostingLine postingline, DataRow row, cConnection conn)
		{
			if (cHelper.VarToBool(row["Dreiecksgeschaeft"]))
				return "6";
			if (cHelper.VarToBool(row["SoLei"]))
				return "77";

			if (postingline.TaxAmount != decimal.Zero && postingline.InputTaxAmount != 0)
			{
				if (cHelper.VarToInt(row["SollUStKZ"]) != 0 || cHelper.VarToInt(row["HabenUStKZ"]) != 0)
				{
					int ustkz = 0;
					int nichtabziehbar = 0;

					if (cHelper.VarToInt(row["SollVSt_verbuchen_auf_Konto"]) != 0)
					{
						ustkz = cHelper.VarToInt(row["SollUStKZ"]);
						nichtabziehbar = cHelper.VarToInt(row["SollVSt_verbuchen_auf_Konto"]);
					}
					else
					{
						ustkz = cHelper.VarToInt(row["HabenUStKZ"]);
						nichtabziehbar = cHelper.VarToInt(row["HabenVSt_verbuchen_auf_Konto"]);
					}

					bool nichtAbziehbar = false;
					using (var cmd = new cCommand("SELECT Nicht_abziehbar_ReverseCharge FROM Konten WHERE Nr=@Nr", conn))
					{
						cmd.Parameters.Add(new cParameter("@Nr", nichtabziehbar));
						nichtAbziehbar = cHelper.VarToBool(cmd.ExecuteScalar());
					}

					// This uses the same structure as bmdTaxCodeErmitteln, but with NTCS numbers.
					// Forderungsabtretung gives "22"/"23", Laeufende_Buchhaltung gives "18"/"19",
					// and the group codes use single digits "8"/"9".
					switch (ustkz)
					{
						case (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Installationsleistungen_oder_typ_sonstigelLeistung_nach_19_1a_UStG:
							if (nichtAbziehbar)
								return "28";
							else
								return "29";
						case (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Forderungsabtretung:
							if (nichtAbziehbar)
								return "22";
							else
								return "23";
						case (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Laeufende_Buchhaltung:
							if (nichtAbziehbar)
								return "18";
							else
								return "19";
						case (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Grundstuecksumsaetze:
							if (nichtAbziehbar)
								return "58";
							else
								return "59";
						case (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Verkauf_neuer_km_von_Fahrzeugen_Kleinunternehmer:
						case (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Übergabe_u_Verwertung_strafrechtl_beschlagn_Gegenständen_unbewegl_Vermögen:
						case (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Carsharing:
						case (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Österr_hocheffz_Klimatechnik:
							if (nichtAbziehbar)
								return "8";
							else
								return "9";
						case (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Vermittlung_u_Vermarktung_v_Sportgroßveranstaltungen_durch_Vereine:
						case (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Lieferung_v_Edelmetallen_nicht_für_Anlagezwecke_vom_Produzenten:
							return "9";
					}
				}
			}

			// An EU sale code on either side gives "35" before any own-use check.
			if (cHelper.VarToInt(row["SollUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_69_19_1_EU_Verkauf || cHelper.VarToInt(row["HabenUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_69_19_1_EU_Verkauf)
				return "35";
			// && binds tighter than ||, so each side's UStKZ is paired with that same side's
			// own-use flag. UK real estate with own use gives "73"; without own use it reaches
			// "27" two checks later.
			if (cHelper.VarToInt(row["SollUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Vereinigtes_Königreich_Immobilien && cHelper.VarToBool(row["SollEigenverbrauch"]) || cHelper.VarToInt(row["HabenUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Vereinigtes_Königreich_Immobilien && cHelper.VarToBool(row["HabenEigenverbrauch"]))
				return "73";
			if (cHelper.VarToInt(row["SollUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Auszufuehren_durch_Leistungsempfaenger && cHelper.VarToBool(row["SollEigenverbrauch"]) || cHelper.VarToInt(row["HabenUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Auszufuehren_durch_Leistungsempfaenger && cHelper.VarToBool(row["HabenEigenverbrauch"]))
				return "73";
			if (cHelper.VarToInt(row["SollUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Vereinigtes_Königreich_Immobilien || cHelper.VarToInt(row["HabenUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Vereinigtes_Königreich_Immobilien)
				return "27";
			// Recipient-executed codes without a matching own-use flag end up here and give "7".
			if (cHelper.VarToInt(row["SollUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Auszufuehren_durch_Leistungsempfaenger || cHelper.VarToInt(row["HabenUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Auszufuehren_durch_Leistungsempfaenger)
				return "7";
			if (cHelper.VarToInt(row["SollUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_EUST_Kaufleistung || cHelper.VarToInt(row["HabenUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_EUST_Kaufleistung)
				return "5";

			if (cHelper.VarToBool(row["SollEigenverbrauch"]) && cHelper.VarToInt(row["SollUStKZ"]) != (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Vereinigtes_Königreich_Immobilien && cHelper.VarToInt(row["SollUStKZ"]) != (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Auszufuehren_durch_Leistungsempfaenger
				|| cHelper.VarToBool(row["HabenEigenverbrauch"]) && cHelper.VarToInt(row["HabenUStKZ"]) != (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Vereinigtes_Königreich_Immobilien && cHelper.VarToInt(row["HabenUStKZ"]) != (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Auszufuehren_durch_Leistungsempfaenger)
				return "12"; //Eigenverbrauch Deutschland ist nicht verwendbar, korrekt wäre die Angabe des val. Eigenverbrauch zB "31"

			if (cHelper.VarToInt(row["Sollkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto || cHelper.VarToInt(row["Habenkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto)
			{
				// The row's rate, as a double, is compared with exactly zero. An expense line with
				// a 0 rate gives "81" here.
				if (cHelper.VarToDbl(row["Umsatzsteuersatz"]) == 0f)
					return "81"; //Sonst Leistungen von Steuerfrei-Leistungen auf Steuerpflicht-Produkten

			}
			// Reached only when the rate is non-zero. A line with an expense account on both sides
			// still gives "81".
			if (cHelper.VarToInt(row["Sollkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto && cHelper.VarToInt(row["Habenkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto)
				return "81";

			if (cHelper.VarToInt(row["Sollkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto || cHelper.VarToInt(row["Habenkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto)
			{
				if (cHelper.VarToDbl(row["Umsatzsteuersatz"]) == 0f)
					return "80"; //Sonst Leistungen
			}
			// Revenue on both sides gives "80" even with a non-zero rate.
			if (cHelper.VarToInt(row["Sollkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto && cHelper.VarToInt(row["Habenkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto)
				return "80"; //Sonst Leistungen

			// An EUSt account with a UStKZ on the same side gives "2".
			if (cHelper.VarToInt(row["Sollkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto && cHelper.VarToInt(row["SollUStKZ"]) != 0)
				return "2"; //Leistungen zu Steuerfrei-Produkten - Siehe ü-160 MELDETRA / Verarbeiten von Konten mit Sachkontoart 14, 34 oder 44

			if (cHelper.VarToInt(row["Habenkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto && cHelper.VarToInt(row["HabenUStKZ"]) != 0)
				return "2"; //Leistungen zu Steuerfrei-Produkten - Siehe ü-160 MELDETRA / Verarbeiten von Konten mit Sachkontoart 14, 34 oder 44

			// A positive rate with neither tax amount set gives "12" or "1" for expense lines,
			// depending on own use, and "2" otherwise. For example, a revenue line at rate 20 with
			// both amounts 0 gives "2".
			if (postingline.TaxRate > 0m && postingline.TaxAmount == 0m && postingline.InputTaxAmount == 0m) 
			{
				//ungünstige UST-Kennziffer - buchhalterische Steuerschuld
				if (cHelper.VarToInt(row["Sollkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto || cHelper.VarToInt(row["Habenkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto)
				{
					if (cHelper.VarToBool(row["HabenEigenverbrauch"]) || cHelper.VarToBool(row["SollEigenverbrauch"]))
						return "12";
					else
						return "1";
				}
				else
					return "2";
			}
			// Output tax without input tax gives "12" or "1", depending on own use on either side.
			if (postingline.TaxAmount != 0m && postingline.InputTaxAmount == 0m)
			{
				//ungünstige UST-Kennziffer - buchhalterische Steuerschuld
				if (cHelper.VarToBool(row["HabenEigenverbrauch"]) || cHelper.VarToBool(row["SollEigenverbrauch"]))
					return "12";
				else
					return "1";
			}
			// Input tax without output tax gives "2".
			if (postingline.InputTaxAmount != 0m && postingline.TaxAmount == 0m)
				return "2"; //VSt ohne UST - entweder Innergem. Erwerbe oder andere nicht steuerbare Umsätze ---- siehe pekohandbuch übersicht12.1

			// Reached when both tax amounts are non-zero, or when both are zero and the rate is 0
			// or lower.
			return "99";
		}

		/// <summary>
		/// Picks the RZL tax code, and the first match wins. Own use on either side gives "18". An
		/// EG rate with a real-estate code on the same side gives "26", and any other EG rate gives
		/// "05". UK real estate gives "14". Construction services give "04" only when the VSt
		/// account is non-deductible. Every other line gets an empty code.
		/// </summary>
		private string rzlTaxCodeErmitteln(cPostingLine postingline, DataRow row, cConnection conn)
		{
			if (cHelper.VarToBool(row["SollEigenverbrauch"]) || cHelper.VarToBool(row["HabenEigenverbrauch"]))
				return "18";
			if (cHelper.VarToInt(row["SollUSt_Typ"]) == (int)EnumUST_TYP.UST_TYP_EG_Steuersatz && cHelper.VarToInt(row["SollUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Grundstuecksumsaetze)
				return "26";
			if (cHelper.VarToInt(row["HabenUSt_Typ"]) == (int)EnumUST_TYP.UST_TYP_EG_Steuersatz && cHelper.VarToInt(row["HabenUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Grundstuecksumsaetze)
				return "26";
			if (cHelper.VarToInt(row["SollUSt_Typ"]) == (int)EnumUST_TYP.UST_TYP_EG_Steuersatz || cHelper.VarToInt(row["HabenUSt_Typ"]) == (int)EnumUST_TYP.UST_TYP_EG_Steuersatz)
				return "05";

			if (cHelper.VarToInt(row["SollUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Vereinigtes_Königreich_Immobilien || cHelper.VarToInt(row["HabenUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Vereinigtes_Königreich_Immobilien)
				return "14";

			if (cHelper.VarToInt(row["SollUSt_Typ"]) == (int)EnumUST_TYP.UST_TYP_Bauleistungen || cHelper.VarToInt(row["HabenUSt_Typ"]) == (int)EnumUST_TYP.UST_TYP_Bauleistungen)
			{
				// The debit side's VSt account is used when set, otherwise the credit side's,
				// which may be 0.
				int nichtabziehbar = 0;

				if (cHelper.VarToInt(row["SollVSt_verbuchen_auf_Konto"]) != 0)
					nichtabziehbar = cHelper.VarToInt(row["SollVSt_verbuchen_auf_Konto"]);
				else
					nichtabziehbar = cHelper.VarToInt(row["HabenVSt_verbuchen_auf_Konto"]);

				bool nichtAbziehbar = false;
				using (var cmd = new cCommand("SELECT Nicht_abziehbar_ReverseCharge FROM Konten WHERE Nr=@Nr", conn))
				{
					cmd.Parameters.Add(new cParameter("@Nr", nichtabziehbar));
					nichtAbziehbar = cHelper.VarToBool(cmd.ExecuteScalar());
				}

				if (nichtAbziehbar) //Nur bei nicht abziehbar
					return "04";
				else
					return string.Empty;
			}

			return string.Empty;
		}

		/// <summary>
		/// Maps debtor to Debitor and creditor to Kreditor; every other Sachkontoart, including
		/// unnamed values, gives None.
		/// </summary>
		private AccountType kontoTypErmitteln(EnumKONTO_SAKO_ART sakoArt)
		{
			switch (sakoArt)
			{
				case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto:
					return AccountType.Debitor;
				case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto:
					return AccountType.Kreditor;
			}

			return AccountType.None;
		}

		/// <summary>
		/// Decides whether a line is a plain account transfer, a purchase or a revenue posting.
		/// Some combinations are always Account: the same kind on both sides, or a bank, kind 0 or
		/// an inventory account paired with an untaxed inventory account. Others are a debtor
		/// credited from bank or kind 0, or a creditor debited against them. Among the rest, an
		/// expense on either side, or an inventory account with tax, is a Purchase; everything else
		/// is Revenue.
		/// </summary>
		private PostType buchungstyp(EnumKONTO_SAKO_ART sollSakoArt, EnumKONTO_SAKO_ART habenSakoArt, int UStKennziffer, bool mitSteuer)
		{
			#region Zuerst die "immer Sachkonto" überprüfen

			if (sollSakoArt.Equals(habenSakoArt))
				return PostType.Account;

			// A VSt account on the debit side counts as a transfer only when UStKennziffer is 60
			// and the credit side is bank, kind 0 or inventory.
			if ((sollSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto && !mitSteuer) ||
				(sollSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto && UStKennziffer == 60))
			{
				if (habenSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank || (int)habenSakoArt == 0 || habenSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto)
					return PostType.Account;
			}

			if (habenSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto)
			{
				if (sollSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank || (int)sollSakoArt == 0)
					return PostType.Account;
			}

			// For example, debit bank and credit debtor returns Account here.
			if ((int)sollSakoArt == 0 || sollSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank)
			{
				if (habenSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto)
					return PostType.Account;
			}

			if (sollSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
			{
				if ((int)habenSakoArt == 0 || habenSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank)
					return PostType.Account;
			}

			#endregion

			// For example, debit revenue and credit debtor matches no transfer rule and no
			// purchase condition, so it is Revenue.
			if (sollSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto || habenSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto ||
				(sollSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto && mitSteuer) || (habenSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto && mitSteuer))
				return PostType.Purchase;
			else
				return PostType.Revenue;
		}

		/// <summary>
		/// Treats two patterns as a credit note. The first is an expense account credited against
		/// inventory, bank, kind 0 or a creditor. The second is a revenue account debited against
		/// inventory, bank, kind 0 or a debtor. For example, debit bank and credit expense returns
		/// true.
		/// </summary>
		private bool gutschriftbuchung(DataRow row, EnumKONTO_SAKO_ART sollSakoArt, EnumKONTO_SAKO_ART habenSakoArt)
		{
			if (((sollSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto || sollSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank || (int)sollSakoArt == 0 || sollSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto) && habenSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto) ||
				(sollSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto && (habenSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto || habenSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank || (int)habenSakoArt == 0 || habenSakoArt == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto)))
				return true;

			return false;
		}

		/// <summary>
		/// Builds one header from one split row. Belegnummer fills both the document number and the
		/// foreign document number. DVOFiscalYear is the year of WJVon as text.
		/// </summary>
		private cPostingHeader postingHeaderErstellen(DataRow row)
		{
			cPostingHeader postingheader = new cPostingHeader();
			postingheader.FiscalYearBegin = this.WJVon;
			postingheader.DVOFiscalYear = this.WJVon.Year.ToString();
			postingheader.DocumentNumber = cHelper.VarToString(row["Belegnummer"]);
			postingheader.ForeignDocumentNumber = cHelper.VarToString(row["Belegnummer"]);
			postingheader.DocumentDate = cHelper.VarToDate(row["Belegdatum"]);
			postingheader.DocumentNumberRange = cHelper.VarToString(row["Belegkreis"]);
			postingheader.UnpaidItemNumber = cHelper.VarToString(row["OPNummer"]);


			// Reverse charge is switched on for an EG rate or a UK-real-estate code on either
			// side. Otherwise the header keeps the default of cPostingHeader.
			if (cHelper.VarToInt(row["SollUSt_Typ"]) == (int)EnumUST_TYP.UST_TYP_EG_Steuersatz || cHelper.VarToInt(row["HabenUSt_Typ"]) == (int)EnumUST_TYP.UST_TYP_EG_Steuersatz ||
				cHelper.VarToInt(row["SollUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Vereinigtes_Königreich_Immobilien || cHelper.VarToInt(row["HabenUStKZ"]) == (int)EnumUMSATZSTEUERKENNZIFFER.KENNZIFFER_Vereinigtes_Königreich_Immobilien)
				postingheader.ReverseCharge = true;

			// Explicit terms on the booking (ZZ_gesetzt) win over a payment-term number. With
			// neither, the discount fields stay at their header defaults. The Skonto and Tage
			// columns here are the booking's own columns, not the account's.
			if (cHelper.VarToBool(row["ZZ_gesetzt"]))
			{
				postingheader.DiscountInPercent1 = (decimal)cHelper.VarToDbl(row["Skonto1"]);
				postingheader.DiscountPaymentPeriod1 = cHelper.VarToInt(row["Tage1"]);
				postingheader.DiscountInPercent2 = (decimal)cHelper.VarToDbl(row["Skonto2"]);
				postingheader.DiscountPaymentPeriod2 = cHelper.VarToInt(row["Tage2"]);
				postingheader.NetPaymentPeriod = cHelper.VarToInt(row["TageNetto"]);
			}
			else if (cHelper.VarToInt(row["Zahlungszielnr"]) > 0)
			{
				// The payment-term record is loaded by its Nr, through the class's connection
				// settings rather than the run's open connection.
				cZahlungsziel ziel = new cZahlungsziel(this.Connectionstring, this.Provider);
				System.Collections.Specialized.ListDictionary dict = new System.Collections.Specialized.ListDictionary();
				dict.Add("Nr", cHelper.VarToInt(row["Zahlungszielnr"]));
				ziel.LoadFromDB(null, dict);

				postingheader.DiscountInPercent1 = (decimal)ziel.Skonto1;
				postingheader.DiscountPaymentPeriod1 = ziel.Tage1;
				postingheader.DiscountInPercent2 = (decimal)ziel.Skonto2;
				postingheader.DiscountPaymentPeriod2 = ziel.Tage2;
				postingheader.NetPaymentPeriod = ziel.TageNetto;
			}

			return postingheader;
		}

		/// <summary>
		/// Sets Gebucht to true for every row with this Nr and Belegdatum, whatever its Zeilentyp.
		/// It runs on the run's connection right after Post, with no transaction around the two.
		/// </summary>
		private void updateGebuchtStatus(int nr, DateTime belegdatum, cConnection conn)
		{
			using (cCommand cmd = new cCommand("UPDATE Buchungen SET Gebucht=@Gebucht WHERE Nr=@Nr AND Belegdatum=@Belegdatum", conn))
			{
				cmd.Parameters.Add(new cParameter("@Gebucht", true));
				cmd.Parameters.Add(new cParameter("@Nr", nr));
				cmd.Parameters.Add(new cParameter("@Belegdatum", belegdatum));
				cmd.ExecuteNonQuery();
			}
		}

		#endregion
	}
}
