/*
 * Computes the profit-and-loss result (GuV) for a date range by summing booking amounts with SQL
 * aggregates. ErmittleGuVZuZeitpunkt runs six SUM queries on Buchungen and, when requested, again
 * on Stapel_Buchungen, adding the totals from both tables together. For the gross method it also
 * calls the two private helpers, which compute corrections from accounts flagged AFAKonto and
 * Zahllastkonto. The rounded income and expense totals are stored in fields exposed as Ertraege
 * and Aufwaende, so those properties hold values only after ErmittleGuVZuZeitpunkt has run on the
 * instance.
 */
using QuavoLix;
using RalvaFen;
using QuavoLix.Core;
using System;
using System.Data;
using System.Data.Common;

namespace PribeRel
{
	/// <summary>
	/// Diese Klasse ermittelt den GuV per Stichtag
	/// </summary>
	public sealed class cGuVZuZeitpunktAktion
	{
		/// <summary>
		/// Set at the end of each ErmittleGuVZuZeitpunkt call, and 0 until the first call.
		/// </summary>
		private double _ertraege;
		private double _aufwaende;

		public double Ertraege
		{
			get
			{
                return this._ertraege;
			}
		}

		public double Aufwaende
		{
			get
			{
                return this._aufwaende;
			}
		}

		/// <summary>
		/// Belegdatum is compared inclusively at both ends of the range. conn is used as passed in,
		/// without being opened here. The Konten.Mandant filter is appended only for SQL Server
		/// connections. When abschlussbuchungen is false, only rows with SBBuchung = false are
		/// counted. The return value is income minus expenses plus the gross-method corrections,
		/// rounded to 2 places.
		/// </summary>
		public double ErmittleGuVZuZeitpunkt(cConnection conn, DateTime beginndatum, DateTime endedatum, bool stapelbuchungen, bool abschlussbuchungen, int mandant, bool nettomethode = true)
		{
			string s = string.Empty;

			cCommand cmd;

			// Accumulators for one or two table passes. Each pass adds to them rather than
			// overwriting them.
			double ertraege = 0;
			double verbindlichkeiten_aufloesung = 0;

			double forderungen_aufloesung = 0;
			double aufwaende = 0;
			double nicht_abziehbar_ReverseCharge_Ertraege = 0;
			double nicht_abziehbar_ReverseCharge_Aufwaende = 0;

			// a and b stay 0 under the net method; under the gross method they collect the two
			// corrections.
			double a = 0;
            double b = 0;
            int zaehler;

            //=========================================================================
            // Unterbilanzkonten
            //=========================================================================
            if (stapelbuchungen)
            {
                // Two passes cover Buchungen and then Stapel_Buchungen; one pass covers Buchungen
                // only.
                zaehler = 2;
            }
            else 
            {
                zaehler = 1;
            }

            for (int i = 1; i <= zaehler; i++)
			{
                string tabelle2 = i == 1 ? "Buchungen" : "Stapel_Buchungen";

                //=========================================================================
                // Ertraege Habenkonto
                //=========================================================================

                s = "SELECT SUM(" + tabelle2 + ".Habenbetrag) FROM Konten INNER JOIN " + tabelle2 + " ON Konten.Nr = " + tabelle2 + ".Habenkonto WHERE Konten.Sachkontoart=" + ((int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto).ToString() + " AND " + tabelle2 + ".Zeilentyp = " + ((int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Buchung).ToString() + " AND (" + tabelle2 + ".Belegdatum>=@Beginn AND " + tabelle2 + ".Belegdatum<=@Ende)";

				// mandant is written into the SQL text as an integer literal, not passed as a
				// parameter.
				if (conn.Provider == cConnection.enProvider.SQLServer)
				{
					s += " AND Konten.Mandant=" + mandant.ToString();
				}

				if (!abschlussbuchungen)
				{
					s += " AND " + tabelle2 + ".SBBuchung=@SBBuchungfalse";
				}

				// Parameters are added in placeholder order: @Beginn, @Ende, and @SBBuchungfalse
				// only when that filter was appended.
				cmd = new cCommand(s, conn);
				cmd.Parameters.Add(new cParameter("@Beginn", beginndatum));
				cmd.Parameters.Add(new cParameter("@Ende", endedatum));
				if (!abschlussbuchungen)
				{
					cmd.Parameters.Add(new cParameter("@SBBuchungfalse", false));
				}
                // Credit amounts on income accounts with Zeilentyp Buchung form the gross income.
                ertraege += cHelper.VarToDbl(cmd.ExecuteScalar());


                //=========================================================================
                // Ertraege Sollkonto
                //=========================================================================

                s = "SELECT SUM(" + tabelle2 + ".Sollbetrag) FROM Konten INNER JOIN " + tabelle2 + " ON Konten.Nr = " + tabelle2 + ".Sollkonto WHERE Konten.Sachkontoart=" + ((int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto).ToString() + " AND " + tabelle2 + ".Zeilentyp = " + ((int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Buchung).ToString() + " AND (" + tabelle2 + ".Belegdatum>=@Beginn AND " + tabelle2 + ".Belegdatum<=@Ende)";

				if (conn.Provider == cConnection.enProvider.SQLServer)
				{
					s += " AND Konten.Mandant=" + mandant.ToString();
				}

				if (!abschlussbuchungen)
				{
					s += " AND " + tabelle2 + ".SBBuchung=@SBBuchungfalse";
				}

				cmd = new cCommand(s, conn);
				cmd.Parameters.Add(new cParameter("@Beginn", beginndatum));
				cmd.Parameters.Add(new cParameter("@Ende", endedatum));
				if (!abschlussbuchungen)
				{
					cmd.Parameters.Add(new cParameter("@SBBuchungfalse", false));
				}
                // Debit amounts on income accounts reduce income; this total is subtracted from
                // ertraege in the result.
                verbindlichkeiten_aufloesung += cHelper.VarToDbl(cmd.ExecuteScalar());

				//=========================================================================
				// Aufwaende Habenkonto
				//=========================================================================

				s = "SELECT SUM(" + tabelle2 + ".Habenbetrag) FROM Konten INNER JOIN " + tabelle2 + " ON Konten.Nr = " + tabelle2 + ".Habenkonto WHERE Konten.Sachkontoart=" + ((int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto).ToString() + " AND " + tabelle2 + ".Zeilentyp = " + ((int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Buchung).ToString() + " AND (" + tabelle2 + ".Belegdatum>=@Beginn AND " + tabelle2 + ".Belegdatum<=@Ende)";

				if (conn.Provider == cConnection.enProvider.SQLServer)
				{
					s += " AND Konten.Mandant=" + mandant.ToString();
				}

				if (!abschlussbuchungen)
				{
					s += " AND " + tabelle2 + ".SBBuchung=@SBBuchungfalse";
				}

				cmd = new cCommand(s, conn);
				cmd.Parameters.Add(new cParameter("@Beginn", beginndatum));
				cmd.Parameters.Add(new cParameter("@Ende", endedatum));
				if (!abschlussbuchungen)
				{
					cmd.Parameters.Add(new cParameter("@SBBuchungfalse", false));
				}
                // Credit amounts on expense accounts reduce expenses; this total is subtracted
                // from aufwaende in the result.
                forderungen_aufloesung += cHelper.VarToDbl(cmd.ExecuteScalar());


                //=========================================================================
                // Aufwaende Sollkonto
                //=========================================================================

                s = "SELECT SUM(" + tabelle2 + ".Sollbetrag) FROM Konten INNER JOIN " + tabelle2 + " ON Konten.Nr = " + tabelle2 + ".Sollkonto WHERE Konten.Sachkontoart=" + ((int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto).ToString() + " AND " + tabelle2 + ".Zeilentyp = " + ((int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Buchung).ToString() + " AND (" + tabelle2 + ".Belegdatum>=@Beginn AND " + tabelle2 + ".Belegdatum<=@Ende)";

				if (conn.Provider == cConnection.enProvider.SQLServer)
				{
					s += " AND Konten.Mandant=" + mandant.ToString();
				}

				if (!abschlussbuchungen)
				{
					s += " AND " + tabelle2 + ".SBBuchung=@SBBuchungfalse";
				}

				cmd = new cCommand(s, conn);
				cmd.Parameters.Add(new cParameter("@Beginn", beginndatum));
				cmd.Parameters.Add(new cParameter("@Ende", endedatum));
				if (!abschlussbuchungen)
				{
					cmd.Parameters.Add(new cParameter("@SBBuchungfalse", false));
				}
                aufwaende += cHelper.VarToDbl(cmd.ExecuteScalar());

				//=========================================================================
				// Aufwaende Sollkonto Nicht Abziehbar Reverse Charge
				//=========================================================================

				s = "SELECT SUM(" + tabelle2 + ".Sollbetrag) FROM Konten INNER JOIN " + tabelle2 + " ON Konten.Nr = " + tabelle2 + ".Sollkonto WHERE Konten.Sachkontoart=" + ((int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto).ToString() + " AND Konten.Nicht_abziehbar_ReverseCharge=@NichtAbziehbarReverseCharge AND " + tabelle2 + ".Zeilentyp = " + ((int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Steuer).ToString() + " AND (" + tabelle2 + ".Belegdatum>=@Beginn And " + tabelle2 + ".Belegdatum <= @Ende)";

				if (conn.Provider == cConnection.enProvider.SQLServer)
				{
					s += " AND Konten.Mandant=" + mandant.ToString();
				}

				if (!abschlussbuchungen)
				{
					s += " AND " + tabelle2 + ".SBBuchung=@SBBuchungfalse";
				}

				// These two queries use Zeilentyp Steuer instead of Buchung and only expense
				// accounts flagged Nicht_abziehbar_ReverseCharge, so they collect the tax lines on
				// those accounts. @NichtAbziehbarReverseCharge is added first because it comes
				// first in the SQL.
				cmd = new cCommand(s, conn);
				cmd.Parameters.Add(new cParameter("@NichtAbziehbarReverseCharge", true));
				cmd.Parameters.Add(new cParameter("@Beginn", beginndatum));
				cmd.Parameters.Add(new cParameter("@Ende", endedatum));
				if (!abschlussbuchungen)
				{
					cmd.Parameters.Add(new cParameter("@SBBuchungfalse", false));
				}
				nicht_abziehbar_ReverseCharge_Aufwaende += cHelper.VarToDbl(cmd.ExecuteScalar());

				//=========================================================================
				// Ertraege Habenkonto Nicht Abziehbar Reverse Charge
				//=========================================================================

				s = "SELECT SUM(" + tabelle2 + ".Habenbetrag) FROM Konten INNER JOIN " + tabelle2 + " ON Konten.Nr = " + tabelle2 + ".Habenkonto WHERE Konten.Sachkontoart=" + ((int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto).ToString() + " AND Konten.Nicht_abziehbar_ReverseCharge=@NichtAbziehbarReverseCharge AND " + tabelle2 + ".Zeilentyp = " + ((int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Steuer).ToString() + " AND (" + tabelle2 + ".Belegdatum>=@Beginn And " + tabelle2 + ".Belegdatum <= @Ende)";

				if (conn.Provider == cConnection.enProvider.SQLServer)
				{
					s += " AND Konten.Mandant=" + mandant.ToString();
				}

				if (!abschlussbuchungen)
				{
					s += " AND " + tabelle2 + ".SBBuchung=@SBBuchungfalse";
				}

				cmd = new cCommand(s, conn);
				cmd.Parameters.Add(new cParameter("@NichtAbziehbarReverseCharge", true));
				cmd.Parameters.Add(new cParameter("@Beginn", beginndatum));
				cmd.Parameters.Add(new cParameter("@Ende", endedatum));
				if (!abschlussbuchungen)
				{
					cmd.Parameters.Add(new cParameter("@SBBuchungfalse", false));
				}
				// Credit side of the same tax lines, again on expense accounts. This total is
				// added to income.
				nicht_abziehbar_ReverseCharge_Ertraege += cHelper.VarToDbl(cmd.ExecuteScalar());


				// Under the gross method, both corrections are computed for each table and added
				// to a and b.
				if (!nettomethode)
				{
					// Vorsteueranteile, welche in der Bruttomethode direkt verbucht worden sind, 
					// auf die ANlagekonten buchen (= Minderung von Aufwänden)

					a += bruttomethodeBezahlteVstAnlagekauf(tabelle2, conn, beginndatum, endedatum, mandant);

					// Umsatzsteueranteile, welche in der Bruttomethode direkt verbucht worden sind, 
					// auf das Zahllastkonto buchen (= Erträge) (Beachte: Dieses Konto liegt dann im Soll)

					b += bruttomethodeUStZahllast(tabelle2, conn, beginndatum, endedatum, mandant);
				}
			}

			// Ergebnis in Klassenvariable schreiben
			_ertraege = cHelper.Round(ertraege - verbindlichkeiten_aufloesung + nicht_abziehbar_ReverseCharge_Ertraege, 2);
			// Both properties are rounded to 2 places and leave out the gross-method corrections a
			// and b.
			_aufwaende = cHelper.Round(aufwaende - forderungen_aufloesung - nicht_abziehbar_ReverseCharge_Aufwaende, 2);

            // Worked example: ertraege 1000, verbindlichkeiten_aufloesung 100, aufwaende 600,
            // forderungen_aufloesung 50, reverse-charge Aufwaende 20, reverse-charge Ertraege 10,
            // a = b = 0 gives 1000 - 100 - 550 - 20 + 10 = 340.
            return cHelper.Round(ertraege - verbindlichkeiten_aufloesung - (aufwaende - forderungen_aufloesung) - nicht_abziehbar_ReverseCharge_Aufwaende + nicht_abziehbar_ReverseCharge_Ertraege + a + b, 2);
		}

		/// <summary>
		/// Builds a correction from the accounts flagged AFAKonto. For each one it subtracts
		/// SUM(Vorsteuer) - SUM(Umsatzsteuer) of the rows where the account is the Sollkonto, then
		/// of the rows where it is the Habenkonto, rounding after each step. Example: one such
		/// account with Vorsteuer 190 and Umsatzsteuer 0 on its debit rows yields -190. Mandant
		/// limits only the account list; the booking sums also ignore Zeilentyp and SBBuchung.
		/// </summary>
		private double bruttomethodeBezahlteVstAnlagekauf(string tabelle, cConnection conn, DateTime von, DateTime bis, int mandant)
		{
			string s = string.Empty;

			DataTable tblAnlagekonten = null;
			s = "SELECT Nr FROM Konten WHERE AFAKonto=@AFAKonto";
			if (conn.Provider == cConnection.enProvider.SQLServer)
			{
				s += " AND Mandant=@Mandant";
			}

			using (cCommand cmd = new cCommand(s, conn))
			{
				cmd.Parameters.Add(new cParameter("@AFAKonto", true));
				if (conn.Provider == cConnection.enProvider.SQLServer)
				{
					cmd.Parameters.Add(new cParameter("@Mandant", mandant));
				}
				var reader = cmd.ExecuteReader();
				tblAnlagekonten = new DataTable();
				// The account numbers are buffered in a DataTable and the reader is closed before
				// the per-account queries run on the same connection.
				tblAnlagekonten.Load(reader);
				reader.Close();
			}

			double betrag = 0;
			foreach (DataRow r in tblAnlagekonten.Rows)
			{
                using (cCommand cmd = new cCommand("SELECT SUM(Vorsteuer) - SUM(Umsatzsteuer) FROM " + tabelle + " WHERE Sollkonto=@Sollkonto AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum)", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Sollkonto", cHelper.VarToInt(r["Nr"])));
                    cmd.Parameters.Add(new cParameter("@Startdatum", von));
                    cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                    betrag = cHelper.Round(betrag - cHelper.VarToDbl(cmd.ExecuteScalar()), 2);
                }

				using (cCommand cmd = new cCommand("SELECT SUM(Vorsteuer) - SUM(Umsatzsteuer) FROM " + tabelle + " WHERE Habenkonto=@Habenkonto AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum)", conn))
				{
                    cmd.Parameters.Add(new cParameter("@Habenkonto", cHelper.VarToInt(r["Nr"])));
					cmd.Parameters.Add(new cParameter("@Startdatum", von));
					cmd.Parameters.Add(new cParameter("@Enddatum", bis));
					betrag = cHelper.Round(betrag - cHelper.VarToDbl(cmd.ExecuteScalar()), 2);
				}
			}

			return betrag;
		}

		/// <summary>
		/// Nets the accounts flagged Zahllastkonto: debit totals are added and credit totals
		/// subtracted, rounding after each step. Example: Sollbetrag 500 and Habenbetrag 300 on one
		/// such account give 200. As in the other helper, Mandant limits only the account list.
		/// </summary>
		private double bruttomethodeUStZahllast(string tabelle, cConnection conn, DateTime von, DateTime bis, int mandant)
		{
			string s = string.Empty;

			DataTable tblZahllastkonten = null;
			s = "SELECT Nr FROM Konten WHERE Zahllastkonto=@Zahllastkonto";
			if (conn.Provider == cConnection.enProvider.SQLServer)
			{
				s += " AND Mandant=@Mandant";
			}

			using (cCommand cmd = new cCommand(s, conn))
			{
                cmd.Parameters.Add(new cParameter("@Zahllastkonto", true));
				if (conn.Provider == cConnection.enProvider.SQLServer)
				{
					cmd.Parameters.Add(new cParameter("@Mandant", mandant));
				}
				var reader = cmd.ExecuteReader();
				tblZahllastkonten = new DataTable();
				tblZahllastkonten.Load(reader);
				reader.Close();
			}

			double betrag = 0;
			foreach (DataRow r in tblZahllastkonten.Rows)
			{
				using (cCommand cmd = new cCommand("SELECT SUM(Sollbetrag) FROM " + tabelle + " WHERE Sollkonto=@Sollkonto AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum)", conn))
				{
                    cmd.Parameters.Add(new cParameter("@Sollkonto", cHelper.VarToInt(r["Nr"])));
					cmd.Parameters.Add(new cParameter("@Startdatum", von));
					cmd.Parameters.Add(new cParameter("@Enddatum", bis));
					betrag = cHelper.Round(betrag + cHelper.VarToDbl(cmd.ExecuteScalar()), 2);
				}

				using (cCommand cmd = new cCommand("SELECT SUM(Habenbetrag) FROM " + tabelle + " WHERE Habenkonto=@Habenkonto AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum)", conn))
				{
                    cmd.Parameters.Add(new cParameter("@Habenkonto", cHelper.VarToInt(r["Nr"])));
					cmd.Parameters.Add(new cParameter("@Startdatum", von));
					cmd.Parameters.Add(new cParameter("@Enddatum", bis));
					betrag = cHelper.Round(betrag - cHelper.VarToDbl(cmd.ExecuteScalar()), 2);
				}			
			}

			return betrag;
		}
	}
}
