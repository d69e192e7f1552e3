/*
 * Computes business key figures for each given accounting database. For each database it sums
 * postings for the accounts tagged with figure codes 1 to 45, normalises the sign of each sum, and
 * derives ratios from those values, the year's profit-and-loss result and supplementary figures.
 * KennzahlenErmittelnAsync drives the flow: kennzahlenZuDatenbankErmitteln fills FData through
 * kennzahlWertErmitteln, and only then does rechnen read FData, JahresGuV and Zusatzangaben. For
 * Access, accounts and postings are queried without client or fiscal-year filters.
 * cBetrieblicheKZZusatz maps and creates the table that holds the supplementary figures.
 */
using QuavoLix;
using Newtonsoft.Json.Linq;
using QuavoLix.Core;
using RalvaFen;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace PribeRel
{
	/// <summary>
	/// Holds no state; every call builds fresh cBetrieblicheKennzahl objects, so one instance can
	/// serve repeated calls.
	/// </summary>
	public sealed class cBetrieblicheKZAktion
	{
		/// <summary>
		/// Produces one cBetrieblicheKennzahl per entry of datenbanken, in the same order; an empty
		/// list yields an empty result.
		/// </summary>
		public async Task<List<cBetrieblicheKennzahl>> KennzahlenErmittelnAsync(List<SMSDatenbank> datenbanken, bool abschlussbuchungen)
		{
			// The synchronous database work runs on the thread pool, and the databases are handled
			// one after another. An exception for any database faults the task and discards the
			// figures already computed.
			return await Task.Run(() =>
			{
				List<cBetrieblicheKennzahl> result = new List<cBetrieblicheKennzahl>();
				
				foreach (SMSDatenbank db in datenbanken)
				{
					cBetrieblicheKennzahl kennzahl = kennzahlenZuDatenbankErmitteln(db, abschlussbuchungen);
					// Built from the two dates set in kennzahlenZuDatenbankErmitteln, using the
					// current culture's short date format.
					kennzahl.WirtschaftsjahrInfo = kennzahl.WirtschaftsjahrVon.ToShortDateString() + " bis " + kennzahl.WirtschaftsjahrBis.ToShortDateString();

					// Must run after the figures are filled, because every ratio reads FData,
					// JahresGuV or Zusatzangaben.
					rechnen(kennzahl);

					result.Add(kennzahl);
				}

				return result;
			});
		}

		/// <summary>
		/// Loads the raw inputs for one database: the profit-and-loss result for the configured
		/// period, the supplementary figures, and a sign-normalised balance for each figure code 1
		/// to 45.
		/// </summary>
		private cBetrieblicheKennzahl kennzahlenZuDatenbankErmitteln(SMSDatenbank db, bool abschlussbuchungen)
		{
			cBetrieblicheKennzahl kennzahl = new cBetrieblicheKennzahl();

			// GuV zum Zeitpunkt

			cGuVZuZeitpunktAktion actionGuV = new cGuVZuZeitpunktAktion();
			// Stored for rechnen, where it feeds both Eigenkapitalverzinsung figures,
			// Gesamtkapitalrentabilität and the cash flow.
			kennzahl.JahresGuV = actionGuV.ErmittleGuVZuZeitpunkt(db.Conn, db.EinstellungVon, db.EinstellungBis, false, abschlussbuchungen, cHelper.VarToInt(db.Mandant), true);
			kennzahl.WirtschaftsjahrVon = db.EinstellungVon;
			kennzahl.WirtschaftsjahrBis = db.EinstellungBis;

			// Zusatzangaben

			kennzahl.Zusatzangaben = new cBetrieblicheKZZusatz(db.Connectionstring, db.Conn.Provider);
			// Column/value pairs that pick the supplementary row: the fixed Nr 1 in Access,
			// otherwise the client and fiscal year.
			ListDictionary items = new ListDictionary();

			if (db.Conn.Provider == cConnection.enProvider.Access)
			{
				items.Add("Nr", 1);
			}
			else
			{
				items.Add("Mandant", db.Mandant);
				items.Add("Wirtschaftsjahr", db.Wirtschaftsjahr);
			}
			
			// When the table is missing, LoadFromDB is not called and BeschaeftigtenAnzahl stays
			// zero, so rechnen skips both per-employee figures.
			if (cHelper.TableExist("BetrieblicheKZZusatz", db.Conn))
				kennzahl.Zusatzangaben.LoadFromDB(null, items);

			// Kennzahlen

			kennzahl.FData = new double[46];

			// FData has 46 slots so that figure code i is stored at FData[i]; slot 0 is never
			// written.
			for (int i = 1; i <= 45; i++)
			{
				double dSoll = 0;
				double dHaben = 0;

				kennzahlWertErmitteln(db, i, abschlussbuchungen, out dSoll, out dHaben);

				// Net balance as credit minus debit, rounded to cents; the next step splits it so
				// only one side is non-zero.
				double dSaldo = cHelper.Round(dHaben - dSoll, 2);

				// A negative net moves to the debit side as a positive amount, a zero or positive
				// net stays on the credit side. Example: debit 500, credit 200 gives a net of
				// -300, so dSoll becomes 300 and dHaben 0.
				if (dSaldo < 0)
				{
					dSoll = Math.Abs(dSaldo);
					dHaben = 0;
				}
				else
				{
					dSoll = 0;
					dHaben = dSaldo;
				}

				// Aufwände ins Soll
				if (i >= 9 && i <= 20 || (i >= 30 && i <= 34))
				{
					// For codes 9–20 and 30–34 this yields credit minus debit again: a credit of
					// 300 stays 300, a debit of 300 gives -300.
					if (dHaben != 0)
						dSaldo = dHaben;
					else if (dSoll != 0)
						dSaldo = cHelper.Round(dSoll * -1, 2);
					else
						dSaldo = 0;
				}

				// Erträge ins Haben
				if ((i >= 1 && i <= 8) || (i >= 21 && i <= 29))
				{
					// For codes 1–8 and 21–29 the sign is flipped to debit minus credit. With
					// debit 500 and credit 200, code 3 stores 300. Codes 35–45 match neither range
					// and keep credit minus debit.
					if (dSoll != 0)
						dSaldo = dSoll;
					else if (dHaben != 0)
						dSaldo = cHelper.Round(dHaben * -1, 2);
					else
						dSaldo = 0;
				}

				// FData is stored already sign-adjusted, so the formulas in rechnen add and
				// subtract these values as they stand.
				kennzahl.FData[i] = dSaldo;
			}

			return kennzahl;
		}

		/// <summary>
		/// Derives the ratios from FData. Most are percentages (quotient × 100), the Lagerdauer and
		/// Debitorenziel are in days (× 365), and the turnover and per-head figures are plain
		/// quotients, all rounded to two decimals. Each ratio is assigned only when its denominator
		/// is non-zero, otherwise it is left untouched. Example: eigenkapital 50000 and aktiva
		/// 200000 give Eigenkapitalausstattung1 = 25.
		/// </summary>
		private void rechnen(cBetrieblicheKennzahl kennzahl)
		{
			// aktiva, bilanzsumme and gesamtvermoegen below are the same sum of codes 1–8 and
			// 41–43, each used as the denominator of different ratios.
			double aktiva = 0;

			// Aktiva

			aktiva = cHelper.Round(kennzahl.FData[1] + kennzahl.FData[2] + kennzahl.FData[3] + kennzahl.FData[4] + kennzahl.FData[5] + kennzahl.FData[6] + kennzahl.FData[7] + kennzahl.FData[8] + kennzahl.FData[41] + kennzahl.FData[42] + kennzahl.FData[43], 2);

			// Betriebsleistung

			double betriebsleistung = cHelper.Round(kennzahl.FData[30] + kennzahl.FData[31] + kennzahl.FData[32] + kennzahl.FData[33] + kennzahl.FData[34], 2);

			// Bilanzsumme

			double bilanzsumme = cHelper.Round(kennzahl.FData[1] + kennzahl.FData[2] + kennzahl.FData[3] + kennzahl.FData[4] + kennzahl.FData[5] + kennzahl.FData[6] + kennzahl.FData[7] + kennzahl.FData[8] + kennzahl.FData[41] + kennzahl.FData[42] + kennzahl.FData[43], 2);
			
			// Eigenkapital

			double eigenkapital = cHelper.Round(kennzahl.FData[9] + kennzahl.FData[10] + kennzahl.FData[41], 2);

			// Fremdkapital

			double fremdkapital = cHelper.Round(kennzahl.FData[13] + kennzahl.FData[14] + kennzahl.FData[15] + kennzahl.FData[16] + kennzahl.FData[17] + kennzahl.FData[18] + kennzahl.FData[19] + kennzahl.FData[20] + kennzahl.FData[42] + kennzahl.FData[43], 2);
			
			// Langfristiges Fremdkapital

			double fremdkapitalLang = cHelper.Round(kennzahl.FData[9] + kennzahl.FData[10] + kennzahl.FData[11] + kennzahl.FData[12] + kennzahl.FData[14] + kennzahl.FData[16] + kennzahl.FData[18] + kennzahl.FData[41] + kennzahl.FData[43] - kennzahl.FData[1], 2);

			// Gesamtvermögen

			double gesamtvermoegen = cHelper.Round(kennzahl.FData[1] + kennzahl.FData[2] + kennzahl.FData[3] + kennzahl.FData[4] + kennzahl.FData[5] + kennzahl.FData[6] + kennzahl.FData[7] + kennzahl.FData[8] + kennzahl.FData[41] + kennzahl.FData[42] + kennzahl.FData[43], 2);

			// Umlaufvermögen

			double umlaufvermoegen = cHelper.Round(kennzahl.FData[2] + kennzahl.FData[3] + kennzahl.FData[4] + kennzahl.FData[5] + kennzahl.FData[6] + kennzahl.FData[7] + kennzahl.FData[8], 2);

			// Effektivverschuldung

			double effektivverschuldung = cHelper.Round(kennzahl.FData[11] + kennzahl.FData[12] + kennzahl.FData[13] + kennzahl.FData[14] + kennzahl.FData[15] + kennzahl.FData[16] + kennzahl.FData[17] + kennzahl.FData[18] + kennzahl.FData[20] - kennzahl.FData[19] - kennzahl.FData[3], 2);

			// 5 + 6 Eigenkapitalausstattung Teil 1+2

			if (aktiva != 0)
				kennzahl.Eigenkapitalausstattung1 = cHelper.Round(eigenkapital / aktiva * 100, 2);

			// The zero test here uses the rounded sum, while the division uses the unrounded one;
			// the denominator widens aktiva by codes 35 and 36. Betriebsergebnis and CashFlow
			// further down are assigned unconditionally and must be set before the ratios that
			// read them.
			if (cHelper.Round(aktiva + kennzahl.FData[35] + kennzahl.FData[36], 2) != 0)
				kennzahl.Eigenkapitalausstattung2 = cHelper.Round((eigenkapital + kennzahl.FData[11]) / (aktiva + kennzahl.FData[35] + kennzahl.FData[36]) * 100, 2);

			// 7 Anlagendeckung

			if (kennzahl.FData[1] != 0)
				kennzahl.Anlagendeckung = cHelper.Round((eigenkapital + kennzahl.FData[11] + kennzahl.FData[14] + kennzahl.FData[16] + kennzahl.FData[18]) / kennzahl.FData[1] * 100, 2);

			// 8 Vorratsdeckung

			if (kennzahl.FData[2] != 0)
				kennzahl.Vorratsdeckung = cHelper.Round(fremdkapitalLang / kennzahl.FData[2] * 100, 2);

			// 9 Finanzierung AV-Zugänge

			if (kennzahl.FData[37] != 0)
				kennzahl.FinanzierungAVZugaenge = cHelper.Round(kennzahl.FData[35] / kennzahl.FData[37] * 100, 2);

			// 13 Investitionsquote

			if (betriebsleistung != 0)
				kennzahl.Investitionsquote = cHelper.Round(kennzahl.FData[37] / betriebsleistung * 100, 2);

			// 15 Liquiditätsgrad 1

			if (cHelper.Round(kennzahl.FData[13] + kennzahl.FData[15] + kennzahl.FData[17] + kennzahl.FData[19] + kennzahl.FData[20] + kennzahl.FData[42], 2) != 0)
				kennzahl.Liquiditaetsgrad1 = cHelper.Round((kennzahl.FData[3] + kennzahl.FData[4] + kennzahl.FData[6]) / (kennzahl.FData[13] + kennzahl.FData[15] + kennzahl.FData[17] + kennzahl.FData[19] + kennzahl.FData[20] + kennzahl.FData[42]) * 100, 2);

			// 16 Liquiditätsgrad 2

			if (cHelper.Round(kennzahl.FData[13] + kennzahl.FData[15] + kennzahl.FData[17] + kennzahl.FData[19] + kennzahl.FData[20] + kennzahl.FData[42], 2) != 0)
				kennzahl.Liquiditaetsgrad2 = cHelper.Round((kennzahl.FData[3] + kennzahl.FData[4] + kennzahl.FData[6] + kennzahl.FData[2]) / cHelper.Round(kennzahl.FData[13] + kennzahl.FData[15] + kennzahl.FData[17] + kennzahl.FData[19] + kennzahl.FData[20] + kennzahl.FData[42], 2) * 100, 2);

			// 17 Durchschnittliche Lagerdauer

			if (kennzahl.FData[21] != 0)
				kennzahl.DurchschnittlicheLagerdauer = cHelper.Round(kennzahl.FData[2] / kennzahl.FData[21] * 365, 2);

			// 18 Durchschnittliches Debitorenziel

			if (cHelper.Round(kennzahl.FData[30] - kennzahl.FData[39], 2) != 0)
				kennzahl.DurchschnittlichesDebitorenziel = cHelper.Round((kennzahl.FData[4] + kennzahl.FData[5] + kennzahl.FData[36] - kennzahl.FData[40]) / (kennzahl.FData[30] - kennzahl.FData[39]) * 365, 2);

			// 20 Eigenkapitalverzinsung Teil 1

			if (cHelper.Round(kennzahl.FData[9] + kennzahl.FData[10], 2) != 0)
				kennzahl.Eigenkapitalverzinsung1 = cHelper.Round(kennzahl.JahresGuV / (kennzahl.FData[9] + kennzahl.FData[10]) * 100, 2);

			// 21 Eigenkapitalverzinsung Teil 2

			if (cHelper.Round(kennzahl.FData[9] + kennzahl.FData[10] - kennzahl.FData[41], 2) != 0)
				kennzahl.Eigenkapitalverzinsung2 = cHelper.Round(kennzahl.JahresGuV / (kennzahl.FData[9] + kennzahl.FData[10] - kennzahl.FData[41]) * 100, 2);

			// 23 Betriebsergebnis

			kennzahl.Betriebsergebnis = cHelper.Round(kennzahl.FData[30] + kennzahl.FData[31] + kennzahl.FData[32] + kennzahl.FData[33] - kennzahl.FData[21] - kennzahl.FData[22] - kennzahl.FData[23] - kennzahl.FData[24] - kennzahl.FData[26] - kennzahl.FData[27], 2);

			// 24 Eigenkapitalrentabilität

			if (eigenkapital != 0)
				kennzahl.Eigenkapitalrentabilitaet = cHelper.Round(kennzahl.Betriebsergebnis / eigenkapital * 100, 2);

			// 25 Umsatzrentabilität

			if (kennzahl.FData[30] != 0)
				kennzahl.Umsatzrentabilitaet = cHelper.Round(kennzahl.Betriebsergebnis / kennzahl.FData[30] * 100, 2);

			// 26 Gesamtkapitalrentabilität

			if (bilanzsumme != 0)
				kennzahl.Gesamtkapitalrentabilitaet = cHelper.Round((kennzahl.JahresGuV - kennzahl.FData[25]) / bilanzsumme * 100, 2);

			// 27 Durchschnittlicher FK-Zinssatz

			if (cHelper.Round(kennzahl.FData[13] + kennzahl.FData[14] + kennzahl.FData[17] + kennzahl.FData[18] + kennzahl.FData[19] + kennzahl.FData[20], 2) != 0)
				kennzahl.DurchschnittlicherFKZinssatz = cHelper.Round(kennzahl.FData[23] / (kennzahl.FData[13] + kennzahl.FData[14] + kennzahl.FData[17] + kennzahl.FData[18] + kennzahl.FData[19] + kennzahl.FData[20]) * 100, 2);

			// 30 Cash-Flow

			kennzahl.CashFlow = cHelper.Round(kennzahl.JahresGuV + kennzahl.FData[29] - kennzahl.FData[44] + kennzahl.FData[26], 2);

			// 31 Selbstfinanzierungsgrad

			if (kennzahl.FData[1] != 0)
				kennzahl.Selbstfinanzierungsgrad = cHelper.Round(kennzahl.CashFlow / kennzahl.FData[1] * 100, 2);

			// 32 Cash-Flow-Rendite

			if (bilanzsumme != 0)
				kennzahl.CashFlowRendite = cHelper.Round(kennzahl.CashFlow / bilanzsumme * 100, 2);

			// 33 Schuldentilgungskoeffizent

			if (fremdkapital != 0)
				kennzahl.Entschuldungskoeffizient = cHelper.Round(kennzahl.CashFlow / fremdkapital * 100, 2);

			// 34 Cash-Flow-Umsatzrate

			if (kennzahl.FData[30] != 0)
				kennzahl.CashFlowUmsatzrate = cHelper.Round(kennzahl.CashFlow / kennzahl.FData[30] * 100, 2);

			// 36 Materialintensität

			if (betriebsleistung != 0)
				kennzahl.Materialintensitaet = cHelper.Round(kennzahl.FData[21] / betriebsleistung * 100, 2);

			// 38 Personalintensität

			if (betriebsleistung != 0)
				kennzahl.Personalintensitaet = cHelper.Round(kennzahl.FData[22] / betriebsleistung * 100, 2);
			
			// 41 Pro-Kopf-Gesamtleistung

			if (kennzahl.Zusatzangaben.BeschaeftigtenAnzahl != 0)
				kennzahl.ProKopfGesamtleistung = cHelper.Round(betriebsleistung / kennzahl.Zusatzangaben.BeschaeftigtenAnzahl, 2);

			// 43 Finanzierungsverhältnis

			if (fremdkapital != 0)
				kennzahl.Finanzierung = cHelper.Round(eigenkapital / fremdkapital * 100, 2);

			// 44 Anlagenintensität

			if (gesamtvermoegen != 0)
				kennzahl.Anlagenintensitaet = cHelper.Round(kennzahl.FData[1] / gesamtvermoegen * 100, 2);

			// 48 Durchschnittlicher Personalaufwand

			if (kennzahl.Zusatzangaben.BeschaeftigtenAnzahl != 0)
				kennzahl.DurchschnittlicherPersonalaufwand = cHelper.Round(kennzahl.FData[22] / kennzahl.Zusatzangaben.BeschaeftigtenAnzahl, 2);

			// 49 Umlaufquote

			if (gesamtvermoegen != 0)
				kennzahl.Umlaufquote = cHelper.Round(umlaufvermoegen / gesamtvermoegen * 100, 2);

			// 51 Umschlagshäufigkeit Eigenkapital

			if (eigenkapital != 0)
				kennzahl.UmschlagshaeufigkeitEigenkapital = cHelper.Round(kennzahl.FData[30] / eigenkapital, 2);

			// 52 Umschlagshäufigkeit Gesamtkapital

			if (bilanzsumme != 0)
				kennzahl.UmschlagshaeufigkeitGesamtkapital = cHelper.Round(kennzahl.FData[30] / bilanzsumme, 2);

			// 53 Umschlagshäufigkeit Forderungen

			if (cHelper.Round(kennzahl.FData[4] + kennzahl.FData[5] + kennzahl.FData[6] + kennzahl.FData[7], 2) != 0)
				kennzahl.UmschlagshaeufigkeitForderungen = cHelper.Round(kennzahl.FData[30] / (kennzahl.FData[4] + kennzahl.FData[5] + kennzahl.FData[6] + kennzahl.FData[7]), 2);

			// 54 Eigenmittelquote

			if (bilanzsumme != 0)
				kennzahl.Eigenmittelquote = cHelper.Round((kennzahl.FData[9] + kennzahl.FData[10]) / bilanzsumme * 100, 2);
			
			// 55 Fiktive Schuldentilgungsdauer

			if (kennzahl.CashFlow != 0)
				kennzahl.FiktiveSchuldentilgungsdauer = cHelper.Round(effektivverschuldung / kennzahl.CashFlow * 100, 2);
		}

		/// <summary>
		/// Sums debits and credits for every account tagged with code kz. Each account counts only
		/// on the side that its own balance falls on.
		/// </summary>
		private void kennzahlWertErmitteln(SMSDatenbank db, int kz, bool abschlussbuchungen, out double soll, out double haben)
		{
			soll = 0;
			haben = 0;

			// Rebuilt for each query in this method; kz is an int, so only digits are inserted
			// into the text.
			string commandText = String.Empty;

			// Buffers the account rows so the reader can be closed before the per-account sum
			// queries run on the same connection.
			DataTable table = new DataTable();

			if (db.Conn.Provider == cConnection.enProvider.Access)
			{
				// The pattern has no wildcards, so LIKE matches accounts whose Soll or Haben code
				// is exactly the number kz.
				commandText = "SELECT KontoNr, GKZ_Diagnose_Soll, GKZ_Diagnose_Haben FROM Konten_Zusatzfelder WHERE GKZ_Diagnose_Soll LIKE '" + kz.ToString() + "' OR GKZ_Diagnose_Haben LIKE '" + kz.ToString() + "'";
			}
			else
			{
				// The join to Konten restricts the accounts to the database's client via @Mandant.
				commandText = "SELECT KontoNr, GKZ_Diagnose_Soll, GKZ_Diagnose_Haben FROM Konten_Zusatzfelder INNER JOIN Konten ON Konten.Nr=Konten_Zusatzfelder.KontoNr WHERE Konten.Mandant=@Mandant AND (GKZ_Diagnose_Soll LIKE '" + kz.ToString() + "' OR GKZ_Diagnose_Haben LIKE '" + kz.ToString() + "')";
			}

			// Konten holen
			using (cCommand command = new cCommand(commandText, db.Conn))
			{
				// Only the non-Access text contains @Mandant, so the parameter is added only in
				// that case.
				if (db.Conn.Provider != cConnection.enProvider.Access)
					command.Parameters.Add(new cParameter("@Mandant", db.Mandant));

				// The whole result is loaded into the table and the reader is closed right away,
				// leaving the connection free for the queries below.
				DbDataReader reader = command.ExecuteReader();
				table.Load(reader);
				reader.Close();
			}

			// Buchungen zu Konten holen
			foreach (DataRow row in table.Rows)
			{
				// Per-account totals, reset for each account; pass 0 fills dSoll and pass 1 fills
				// dHaben.
				double dSoll = 0;
				double dHaben = 0;

				// Two passes with separate SUM queries: debit postings on the account as
				// Sollkonto, then credit postings on it as Habenkonto.
				for (int i = 0; i <= 1; i++)
				{
					if (db.Conn.Provider == cConnection.enProvider.Access)
					{
						if (i == 0)
							commandText = "SELECT SUM(Sollbetrag) AS SumSoll FROM Buchungen WHERE Sollkonto=@Konto";
						else
							commandText = "SELECT SUM(Habenbetrag) AS SumHaben FROM Buchungen WHERE Habenkonto=@Konto";
					}
					else
					{
						if (i == 0)
							commandText = "SELECT SUM(Sollbetrag) AS SumSoll FROM Buchungen WHERE Sollkonto=@Konto AND Wirtschaftsjahr=@Wirtschaftsjahr";
						else
							commandText = "SELECT SUM(Habenbetrag) AS SumHaben FROM Buchungen WHERE Habenkonto=@Konto AND Wirtschaftsjahr=@Wirtschaftsjahr";
					}

					// Without abschlussbuchungen, the filter SBBuchung = false leaves out postings
					// flagged as closing entries.
					if (!abschlussbuchungen)
						commandText += " AND SBBuchung=@SBBuchung";

					using (cCommand command = new cCommand(commandText, db.Conn))
					{
						// The placeholders in the text appear as @Konto, then optionally
						// @Wirtschaftsjahr, then @SBBuchung, and the parameters follow the same
						// sequence.
						command.Parameters.Add(new cParameter("@Konto", cHelper.VarToInt(row["KontoNr"])));
						
						// The fiscal-year parameter is added only for SQL Server, while every non-Access
						// query text references it. Order matters: parameters are added in the
						// order the placeholders appear in the text.
						if (db.Conn.Provider == cConnection.enProvider.SQLServer)
							command.Parameters.Add(new cParameter("@Wirtschaftsjahr", db.Wirtschaftsjahr));

						if (!abschlussbuchungen)
							command.Parameters.Add(new cParameter("@SBBuchung", false));

						// The SUM scalar is passed through VarToDbl before it is stored.
						if (i == 0)
							dSoll = cHelper.VarToDbl(command.ExecuteScalar());
						else
							dHaben = cHelper.VarToDbl(command.ExecuteScalar());
					}
				}

				// A net debit balance counts only if the account's Soll code equals kz. Example:
				// an account with Soll code 3 and Haben code 13, debit 1000 and credit 400, nets
				// 600 and adds to code 3 only. The kz = 13 query also returns this account but
				// skips it here.
				if (cHelper.Round(dSoll - dHaben,2) > 0)
				{
					if (cHelper.VarToString(row["GKZ_Diagnose_Soll"]).Equals(kz.ToString()))
					{
						soll = cHelper.Round(soll + dSoll, 2);
						haben = cHelper.Round(haben + dHaben, 2);
					}
				}
				else
				{
					// A credit or exactly zero balance counts only if the Haben code equals kz.
					// Both sums are added, and the caller nets them.
					if (cHelper.VarToString(row["GKZ_Diagnose_Haben"]).Equals(kz.ToString()))
					{
						soll = cHelper.Round(soll + dSoll, 2);
						haben = cHelper.Round(haben + dHaben, 2);
					}
				}
			}
		}
	}

	/// <summary>
	/// One row of supplementary figures per client and fiscal year, or the single row in Access.
	/// Mandant and Wirtschaftsjahr are mapped only for SQL Server.
	/// </summary>
	public class cBetrieblicheKZZusatz : QuavoLix.Core.cDatabaseObject
	{
		/// <summary>
		/// Assigned to ObjectGUID in the constructor.
		/// </summary>
		private const string objectGUID = "{139CCE4C-3D82-4D4D-98E1-B07A0BE796B9}";

		/// <summary>
		/// Auto-numbered primary key. In Access, kennzahlenZuDatenbankErmitteln looks up the row
		/// with Nr 1.
		/// </summary>
		[IsFeldAttribute(true), IsPrimaryKeyAttribute(true), IsAutoWertFeldAttribute(true)]
		public int Nr { get; set; }

		[IsFeldAttribute(true)]
		public double Anlagenzugaenge { get; set; }

		[IsFeldAttribute(true)]
		public double BeschaeftigtenAnzahl { get; set; }
		
		[IsFeldAttribute(true)]
		public double Kassenumsaetze { get; set; }

		[IsFeldAttribute(true)]
		public double ForderungenAusLLUSt { get; set; }

		[IsFeldAttribute(true)]
		public double KorrekturpostenEK { get; set; }

		[IsFeldAttribute(true)]
		public double KorrekturpostenFKKurz { get; set; }

		[IsFeldAttribute(true)]
		public double KorrekturpostenFKLang { get; set; }
		
		[IsFeldAttribute(true)]
		public double AusserordentlicheErtrageRuecklagen { get; set; }
		
		[IsFeldAttribute(true)]
		public double SonstigeErtrageEnthalteneZinsen { get; set; }

		/// <summary>
		/// Nullable and marked for SQL Server only, matching the table layouts: only the SQL Server
		/// table has a Mandant column, and Wirtschaftsjahr below behaves the same way.
		/// </summary>
		[IsFeldAttribute(true, IsFeldAttribute.enDatabaseType.SQLServer)]
		public int? Mandant { get; set; }

		[IsFeldAttribute(true, IsFeldAttribute.enDatabaseType.SQLServer)]
		public int? Wirtschaftsjahr { get; set; }

		#region cDatabaseObject Members

		/// <summary>
		/// Has a single member, OK.
		/// </summary>
		public enum enValidation
		{ 
			OK = 0
		}

		/// <summary>
		/// Sets only the connection details and table metadata; field values come from LoadFromDB.
		/// </summary>
		public cBetrieblicheKZZusatz(string connectionstring, cConnection.enProvider provider)
		{
			this.ConnectionString = connectionstring;
			this.Provider = provider;
			// Must match the name that kennzahlenZuDatenbankErmitteln passes to TableExist and the
			// name in the CREATE TABLE statements.
			this.Tabellenname = "BetrieblicheKZZusatz";
			this.ObjectGUID = objectGUID;
			this.DisplayMember = string.Empty;
			this.ValueMember = string.Empty;
		}

		/// <summary>
		/// Creates the table with a layout for each provider, in the given connection.
		/// </summary>
		public override void DatenbanktabelleErstellen(cConnection conn)
		{
			string commandstring = string.Empty;

			// The Access layout has no Mandant or Wirtschaftsjahr column. The other layout
			// requires both to be NOT NULL, because rows are looked up by them.
			if (this.Provider == cConnection.enProvider.Access)
				commandstring = "CREATE TABLE [BetrieblicheKZZusatz] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Anlagenzugaenge] Double, [BeschaeftigtenAnzahl] Double, [Kassenumsaetze] Double, [ForderungenAusLLUSt] Double, [KorrekturpostenEK] Double, [KorrekturpostenFKKurz] Double, [KorrekturpostenFKLang] Double, [AusserordentlicheErtrageRuecklagen] Double, [SonstigeErtrageEnthalteneZinsen] Double)";
			else
				commandstring = "CREATE TABLE [BetrieblicheKZZusatz] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Anlagenzugaenge] float, [BeschaeftigtenAnzahl] float, [Kassenumsaetze] float, [ForderungenAusLLUSt] float, [KorrekturpostenEK] float, [KorrekturpostenFKKurz] float, [KorrekturpostenFKLang] float, [AusserordentlicheErtrageRuecklagen] float, [SonstigeErtrageEnthalteneZinsen] float, [Mandant] int NOT NULL, [Wirtschaftsjahr] int NOT NULL)";

			using (cCommand command = new cCommand(commandstring, conn))
			{
				command.ExecuteNonQuery();
			}
		}

		#endregion
	}
}
