/*
 * Exposes the bookkeeping data layer to COM clients. Callers first set the connection properties:
 * Access file paths or SQL Server settings, plus the client number and the fiscal year. They then
 * call lookup methods that turn DataTable rows into COM transfer objects, or call
 * BuchungVerbuchen, which validates and posts a batch booking and can also write cost-accounting
 * entries. Every data access picks its provider from SQLServerBetrieb and gets its connection
 * string from connectionstringErmitteln or koreConnectionstringermitteln. In SQL Server mode one
 * database holds all clients, so queries add a Mandant filter; in Access mode the client and
 * program data sit in separate files. The cached flag _koreaktiv is recomputed only when
 * AccessProgrammdatenbank or SQLWirtschaftsjahrNr is set, so provider, connection and client
 * settings must already be in place before those setters run.
 */
using System;
using System.Collections.Generic;
using RalvaFen;
using System.Data;
using System.Data.Common;
using System.Collections;
using PribeRel;
using PribeRel.KoRe;
using PribeRel.Buchen;
using System.Collections.Specialized;
using System.Text;
using System.Runtime.InteropServices;
using QuavoLix;

namespace WinFibuCOM
{
	/// <summary>
	/// COM-visible with a fixed GUID; ClassInterfaceType.None means COM clients reach the class
	/// only through the iWinFiBuCom interface.
	/// </summary>
	[ComVisible(true),
	Guid("DFB40778-5947-405E-8F5D-A55F9E87F3FD"),
	ClassInterfaceAttribute(ClassInterfaceType.None)]

	public class cWinFibuCOM : iWinFiBuCom
	{
		/// <summary>
		/// Passwords handed to cHelper.AccessConnectionstring, the first for the client database
		/// and the second for the program database; SQL Server mode uses SQLBenutzer/SQLKennwort
		/// instead.
		/// </summary>
		const string pwMandantendatenbank = "<MANDANTENDATENBANK_PASSWORT>";
		const string pwProgrammdatenbank = "<PROGRAMMDATENBANK_PASSWORT>";

		string _accessprogrammdatenbank = string.Empty;

		public string AccessMandantendatenbank { get; set; }

		public string AccessProgrammdatenbank 
		{
			get { return _accessprogrammdatenbank; }
			set
			{
				_accessprogrammdatenbank = value;
				// Querying here opens a connection with the current SQLServerBetrieb, paths and,
				// in SQL mode, MandantNr and SQLWirtschaftsjahrNr, so those must be set first or
				// the cached flag reflects the wrong database.
				_koreaktiv = kostenrechnungAktiv();
			}
		}

		/// <summary>
		/// Setting this does not refresh _koreaktiv; after switching clients, set
		/// SQLWirtschaftsjahrNr (or AccessProgrammdatenbank) again so KoreAktiv matches the new
		/// client.
		/// </summary>
		public int MandantNr { get; set; }

		/// <summary>
		/// Decides in BuchungVerbuchen whether a cost-accounting connection is attached and cost
		/// bookings are written after the ledger posting.
		/// </summary>
		bool _koreaktiv;
		public bool KoreAktiv
		{
			get { return _koreaktiv; }
		}

		int _wirtschaftsjahrnr = 0;

		public int SQLWirtschaftsjahrNr
		{
			get { return _wirtschaftsjahrnr; }
			set
			{
				// In SQL mode the fiscal-year number is part of the KoreAktiv query, so the flag
				// is re-read for the new year right away.
				_wirtschaftsjahrnr = value;
				_koreaktiv = kostenrechnungAktiv();
			}
		}

		/// <summary>
		/// Chooses the cost-accounting path in BuchungVerbuchen: true derives one cost booking per
		/// posted line, false uses only the Kostenaufteilungen supplied on each COM line.
		/// </summary>
		public bool KoreKostenaufteilungAusWinFiBuVerwenden { get; set; }

		public bool SQLServerBetrieb { get; set; }

		public string SQLServer { get; set; }

		public string SQLDatenbank { get; set; }

		public string SQLBenutzer { get; set; }

		public string SQLKennwort { get; set; }

		public string Systembenutzer { get; set; }

		public cWinFibuCOM()
		{

		}

		/// <summary>
		/// Methode zur Rückgabe aller Mandanten als ArrayList mit cMandantCOM-Objekten.
		/// </summary>
		public ArrayList MandantenErmitteln()
		{
			// Passing true selects the client database; in SQL mode both choices return the same
			// SQL Server connection string.
			cMandant mandant = new cMandant(connectionstringErmitteln(true), SQLServerBetrieb ? cConnection.enProvider.SQLServer : cConnection.enProvider.Access);

			// Only Nr is fetched, sorted by Kurzbez; each row then gets its own full LoadFromDB,
			// so the result keeps Kurzbez order at the cost of one extra load per client.
			using (DataTable dtMandanten = mandant.ErmittleTabellenWerte(" ORDER BY Kurzbez", null, new string[] { "Nr" }))
			{
				ArrayList retVal = new ArrayList();
				foreach (DataRow dr in dtMandanten.Rows)
				{
					cMandant mandantDetail = new cMandant(connectionstringErmitteln(true), SQLServerBetrieb ? cConnection.enProvider.SQLServer : cConnection.enProvider.Access);
					ListDictionary listDictionary = new ListDictionary();
					listDictionary.Add("Nr", cHelper.VarToInt(dr["Nr"]));
					mandantDetail.LoadFromDB(null, listDictionary);
					cMandantCOM cmandant = new cMandantCOM();
					cmandant.MandantNr = mandantDetail.Nr;
					cmandant.Matchcode = mandantDetail.Kurzbez;
					cmandant.Firmenname = mandantDetail.Firmenname;
					cmandant.Zusatz = mandantDetail.Zusatz;
					cmandant.Strasse = mandantDetail.StrasseKomplett();
					cmandant.PLZ = mandantDetail.PLZ;
					cmandant.Ort = mandantDetail.Ort;
					cmandant.Steuernummer = mandantDetail.SteuernummerKomplettOhneSonderzeichen();
					cmandant.Telefon = mandantDetail.Telefon;
					cmandant.Fax = mandantDetail.Fax;
					cmandant.Mobil = mandantDetail.Mobil;
					cmandant.EMail = mandantDetail.EMailadresse;
					cmandant.UID = mandantDetail.UID;
					
					// Without a tax-office object the four FA fields keep the defaults of
					// cMandantCOM.
					if (mandantDetail.FinanzamtObjekt != null)
					{
						cmandant.Finanzamt = mandantDetail.FinanzamtObjekt.Finanzamt;
						cmandant.FAPLZ = mandantDetail.FinanzamtObjekt.Plz;
						cmandant.FAOrt = mandantDetail.FinanzamtObjekt.Ort;
						cmandant.FAStrasse = mandantDetail.FinanzamtObjekt.Strasse;
					}

					retVal.Add(cmandant);
				}

				return retVal;
			}
		}

		public ArrayList WirtschaftsjahreErmitteln(int mandantNr)
		{
			// Access keeps each fiscal year as its own database file, while SQL Server keeps them
			// as rows, hence two separate readers.
			if (!SQLServerBetrieb)
			{
				return wirtschaftsjahreZuMandantErmittelnAccess(mandantNr);
			}
			else
			{
				return wirtschaftsjahreZuMandantErmittelnSQLServer(mandantNr);
			}
		}

		/// <summary>
		/// Methode zur Rückgabe aller Stapel als ArrayList mit cStapelCOM-Objekten.
		/// </summary>
		public ArrayList StapelErmitteln(bool inklusiveWiederkehrenderStapel)
		{
			cStapel stapel = new cStapel(connectionstringErmitteln(false), SQLServerBetrieb ? cConnection.enProvider.SQLServer : cConnection.enProvider.Access);

			ListDictionary listDictionaryErmitteln = new ListDictionary();

			// The filter is added only when recurring batches are excluded; with true, no
			// Wiederkehrend condition is applied.
			if (!inklusiveWiederkehrenderStapel)
			{
				listDictionaryErmitteln.Add("Wiederkehrend", false);
			}

			if (SQLServerBetrieb)
			{
				// SQL Server holds batches of all clients in one table, so the client number
				// restricts the result.
				listDictionaryErmitteln.Add("Mandant", MandantNr);
			}

			using (DataTable dtStapel = stapel.ErmittleTabellenWerte(listDictionaryErmitteln, new string[] { "Nr", "Bezeichnung", "Wiederkehrend", "Unloeschbar" }))
			{
				ArrayList retVal = new ArrayList();
				foreach (DataRow dr in dtStapel.Rows)
				{
					cStapelCOM stapelCOM = new cStapelCOM();
					stapelCOM.StapelNr = cHelper.VarToInt(dr["Nr"]);
					stapelCOM.Bezeichnung = cHelper.VarToString(dr["Bezeichnung"]);
					stapelCOM.WiederkehrenderStapel = cHelper.VarToBool(dr["Wiederkehrend"]);

					// A batch counts as the standard batch only if it is undeletable and its name
					// equals "standardstapel" ignoring case.
					if (cHelper.VarToBool(dr["Unloeschbar"]) && cHelper.VarToString(dr["Bezeichnung"]).ToLower().Equals("standardstapel"))
					{
						stapelCOM.Standardstapel = true;
					}
					
					retVal.Add(stapelCOM);
				}

				return retVal;
			}
		}

		public ArrayList KostenstellenErmitteln()
		{
			ArrayList retVal = new ArrayList();

			// Any exception is swallowed, so the caller gets whatever was collected before the
			// failure, possibly an empty list.
			try
			{
				// The cost-accounting connection: the shared SQL Server database, or in Access
				// mode the kore_ file next to the program database.
				cKostenstelle kostenstelle = new cKostenstelle(koreConnectionstringermitteln(), SQLServerBetrieb ? cConnection.enProvider.SQLServer : cConnection.enProvider.Access);
				ListDictionary listDictionaryErmitteln = new ListDictionary();

				if (SQLServerBetrieb)
				{
					listDictionaryErmitteln.Add("Mandant", MandantNr);
				}

				// Only cost centres not flagged Inaktiv are returned.
				listDictionaryErmitteln.Add("Inaktiv", false);

				using (DataTable dtKostenstellen = kostenstelle.ErmittleTabellenWerte(listDictionaryErmitteln, new string[] { "Nummer", "Kuerzel", "Bezeichnung" }))
				{
					foreach (DataRow dr in dtKostenstellen.Rows)
					{
						cKostenstelleCOM kostestelleCOM = new cKostenstelleCOM();
						kostestelleCOM.Nummer = cHelper.VarToString(dr["Nummer"]);
						kostestelleCOM.Kuerzel = cHelper.VarToString(dr["Kuerzel"]);
						kostestelleCOM.Bezeichnung = cHelper.VarToString(dr["Bezeichnung"]);

						retVal.Add(kostestelleCOM);
					}
				}
			}
			catch
			{

			}

			return retVal;
		}

		public ArrayList KostentraegerErmitteln()
		{
			ArrayList retVal = new ArrayList();

			// Same pattern as KostenstellenErmitteln: failures are swallowed and a partial or
			// empty list comes back.
			try
			{
				cKostentraeger kostentraeger = new cKostentraeger(koreConnectionstringermitteln(), SQLServerBetrieb ? cConnection.enProvider.SQLServer : cConnection.enProvider.Access);
				ListDictionary listDictionaryErmitteln = new ListDictionary();

				if (SQLServerBetrieb)
				{
					listDictionaryErmitteln.Add("Mandant", MandantNr);
				}

				listDictionaryErmitteln.Add("Inaktiv", false);

				using (DataTable dtKostentraeger = kostentraeger.ErmittleTabellenWerte(listDictionaryErmitteln, new string[] { "Nummer", "Kuerzel", "Bezeichnung" }))
				{
					foreach (DataRow dr in dtKostentraeger.Rows)
					{
						cKostentraegerCOM kostetstraegerCOM = new cKostentraegerCOM();
						kostetstraegerCOM.Nummer = cHelper.VarToString(dr["Nummer"]);
						kostetstraegerCOM.Kuerzel = cHelper.VarToString(dr["Kuerzel"]);
						kostetstraegerCOM.Bezeichnung = cHelper.VarToString(dr["Bezeichnung"]);

						retVal.Add(kostetstraegerCOM);
					}
				}
			}
			catch
			{

			}

			return retVal;
		}

		public ArrayList KontenErmitteln(bool ertragskonten, bool aufwandskonten, bool bestandskonten, bool vorsteuerkonten, bool ustkonten, bool zahlungsmittelkonten, bool sammelkonten)
		{
			ArrayList retVal = new ArrayList();

			try
			{
				cSachkonto sachkonto = new cSachkonto(connectionstringErmitteln(false), SQLServerBetrieb ? cConnection.enProvider.SQLServer : cConnection.enProvider.Access);

				List<cParameter> parameters = new List<cParameter>();

				StringBuilder stringBuilder = new StringBuilder();
				// Each selected flag appends a named placeholder followed by ", " and adds the
				// matching account-type parameter, building the IN list step by step.
				stringBuilder.Append("SELECT Kontonummer, Bezeichnung FROM Konten WHERE Sachkontoart IN (");

				if (ertragskonten)
				{
					stringBuilder.Append("@Ertragskonto, ");
					parameters.Add(new cParameter("@Ertragskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto));
				}
				if (aufwandskonten)
				{
					stringBuilder.Append("@Aufwandkonto, ");
					parameters.Add(new cParameter("@Aufwandkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto));
				}
				if (bestandskonten)
				{
					stringBuilder.Append("@Bestandskonto, ");
					parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto));
				}
				if (vorsteuerkonten)
				{
					stringBuilder.Append("@Vorsteuerkonto, ");
					// The input-tax flag pulls in three account types: plain,
					// construction-services and EU input tax.
					parameters.Add(new cParameter("@Vorsteuerkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto));
					stringBuilder.Append("@VorsteuerkontoBauleistungen, ");
					parameters.Add(new cParameter("@VorsteuerkontoBauleistungen", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_Bauleistungen));
					stringBuilder.Append("@VorsteuerkontoEU, ");
					parameters.Add(new cParameter("@VorsteuerkontoEU", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_EU));
				}
				if (ustkonten)
				{
					// The output-tax flag likewise covers the plain, construction-services and EU
					// variants.
					stringBuilder.Append("@Umsatzsteuerkonto, ");
					parameters.Add(new cParameter("@Umsatzsteuerkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto));
					stringBuilder.Append("@UmsatzsteuerkontoBauleistungen, ");
					parameters.Add(new cParameter("@UmsatzsteuerkontoBauleistungen", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_Bauleistungen));
					stringBuilder.Append("@UmsatzsteuerkontoEU, ");
					parameters.Add(new cParameter("@UmsatzsteuerkontoEU", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_EU));
				}
				if (zahlungsmittelkonten)
				{
					stringBuilder.Append("@Kasse, ");
					parameters.Add(new cParameter("@Kasse", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse));
					stringBuilder.Append("@Bank, ");
					parameters.Add(new cParameter("@Bank", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank));
				}
				if (sammelkonten)
				{
					stringBuilder.Append("@KrediSammelkonto, ");
					parameters.Add(new cParameter("@KrediSammelkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorensammelkonto));
					stringBuilder.Append("@DebiSammelkonto, ");
					parameters.Add(new cParameter("@DebiSammelkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorensammelkonto));
				}

				// Strips the trailing ", " of the last placeholder. Example: only ertragskonten
				// gives "IN (@Ertragskonto, ", which becomes "IN (@Ertragskonto)". With every flag
				// false the " (" is removed instead, the query fails, and the catch returns an
				// empty list.
				stringBuilder = stringBuilder.Remove(stringBuilder.Length - 2, 2);
				stringBuilder.Append(")");

				if (SQLServerBetrieb)
				{
					// The client filter is added after the IN list is closed, so it stays outside
					// the parentheses.
					stringBuilder.Append(" AND Mandant=@Mandant");
					parameters.Add(new cParameter("@Mandant", this.MandantNr));
				}

				stringBuilder.Append(" ORDER BY Kontonummer");

				using (DataTable dtKonten = sachkonto.ErmittleTabellenWerte(stringBuilder.ToString(), parameters.ToArray()))
				{
					foreach (DataRow dr in dtKonten.Rows)
					{
						cSachkontoCOM konto = new cSachkontoCOM();
						konto.Kontonummer = cHelper.VarToString(dr["Kontonummer"]);
						konto.Bezeichnung = cHelper.VarToString(dr["Bezeichnung"]);
						retVal.Add(konto);
					}
				}
			}
			catch (Exception)
			{
			}

			return retVal;
		}

		/// <summary>
		/// Methode zum verbuchen eines cBuchungCOM-Objektes als Stapelbuchung.
		/// </summary>
		public cBuchenStatusCOM BuchungVerbuchen(cBuchungCOM buchungCOM)
		{
			// Every early return sets Fehlermeldung and Verbucht=false on this object; exceptions
			// outside the cost-accounting blocks are not caught and reach the COM caller.
			cBuchenStatusCOM buchenStatusCOM = new cBuchenStatusCOM();

			string connString = connectionstringErmitteln(false);

			using (SMSDatenbank datenbank = new SMSDatenbank())
			{
				datenbank.Connectionstring = connString;
				datenbank.Conn = new cConnection(SQLServerBetrieb ? cConnection.enProvider.SQLServer : cConnection.enProvider.Access, connString);
				// This one open connection is used for the period read, account-type lookups and
				// the posting itself via datenbank.
				datenbank.Conn.Open();

				if (SQLServerBetrieb)
				{
					datenbank.Mandant = MandantNr;
					datenbank.Wirtschaftsjahr = SQLWirtschaftsjahrNr;

					// Loads the bounds of the selected fiscal year; they are used below to reject
					// any line whose Belegdatum falls outside them.
					using (cCommand command = new cCommand("SELECT Von, Bis FROM Wirtschaftsjahre WHERE Nr=@Nr", datenbank.Conn))
					{
						command.Parameters.Add(new cParameter("@Nr", SQLWirtschaftsjahrNr));
						DbDataReader dataReader = command.ExecuteReader();

						if (dataReader.HasRows)
						{
							dataReader.Read();
							datenbank.EinstellungVon = cHelper.VarToDate(dataReader["Von"]);
							datenbank.EinstellungBis = cHelper.VarToDate(dataReader["Bis"]);
						}

						dataReader.Close();
					}

					if (this._koreaktiv)
					{
						// In SQL mode the cost-accounting tables share the main database, so the
						// same connection is reused.
						datenbank.KoreConn = datenbank.Conn;
					}
				}
				else
				{
					// The Access program database has no year key; the bounds come from the first
					// row of Einstellungen.
					using (cCommand command = new cCommand("SELECT Von, Bis FROM Einstellungen", datenbank.Conn))
					{
						DbDataReader dataReader = command.ExecuteReader();

						if (dataReader.HasRows)
						{
							dataReader.Read();
							datenbank.EinstellungVon = cHelper.VarToDate(dataReader["Von"]);
							datenbank.EinstellungBis = cHelper.VarToDate(dataReader["Bis"]);
						}

						dataReader.Close();
					}

					if (this._koreaktiv)
					{
						// Access keeps cost accounting in a separate file, so a second connection
						// is created for it.
						datenbank.KoreConn = new cConnection(cConnection.enProvider.Access, koreConnectionstringermitteln());
					}
				}

				int stapelNr = 0;

				//Wenn im Aufruf die Stapelnummer 0 mit angegeben wird, dann muss der Standardstapel verwendet werden
				if (buchungCOM.StapelNr == 0)
				{
					// standardStapelErmitteln falls back to 1 when no matching batch exists.
					stapelNr = standardStapelErmitteln();
				}
				else
				{
					stapelNr = buchungCOM.StapelNr;
				}

				//Überprüfen, ob der übergebene Stapel ein korrekter Stapel ist, wenn nein, dann Exit
				if (stapelNr == 0)
				{
					buchenStatusCOM.Fehlermeldung = "Es konnte kein korrekter Stapel ermittelt werden!";
					buchenStatusCOM.Verbucht = false;
					return buchenStatusCOM;
				}

				cBuchung buchung = new cBuchung(datenbank);

				buchung.Stapelbuchung = true;
				buchung.Oesterreich = true;

				buchung.Stapelnummer = stapelNr;
				// The booking header takes its date from the first line, so an empty
				// Buchungszeilen collection throws here before anything is posted.
				buchung.Belegdatum = buchungCOM.Buchungszeilen[0].Belegdatum;
				buchung.Systembenutzer = this.Systembenutzer;

				buchung.Buchungszeilen = new List<cBuchungszeile>();

				//durchlaufen aller Buchungszeilen
				foreach (cBuchungszeileCOM bcom in buchungCOM.Buchungszeilen)
				{
					// Both accounts are resolved before validation; the first failed check returns
					// without calling Verbuchen, so nothing from the batch is posted.
					DataRow soll = this.kontodatenErmitteln(bcom.Sollkonto);
					DataRow haben = this.kontodatenErmitteln(bcom.Habenkonto);

					//prüfen, ob das Belegdatum in den Wirtschaftsjahrgrenzen liegt.
					if (bcom.Belegdatum < datenbank.EinstellungVon || bcom.Belegdatum > datenbank.EinstellungBis)
					{
						buchenStatusCOM.Fehlermeldung = string.Format("Das Belegdatum {0} liegt nicht innerhalb des ausgewählten Wirtschafsjahres!", bcom.Belegdatum.ToShortDateString());
						buchenStatusCOM.Verbucht = false;
						return buchenStatusCOM;
					}

					//prüfen, ob es das Konto überhaupt gibt
					if (soll == null)
					{
						buchenStatusCOM.Fehlermeldung = string.Format("Das Sollkonto {0} ist im ausgewählten Mandanten nicht vorhanden!", bcom.Sollkonto);
						buchenStatusCOM.Verbucht = false;
						return buchenStatusCOM;
					}

					//prüfen, ob es das Konto überhaupt gibt
					if (haben == null)
					{
						buchenStatusCOM.Fehlermeldung = string.Format("Das Habenkonto {0} ist im ausgewählten Mandanten nicht vorhanden!", bcom.Habenkonto);
						buchenStatusCOM.Verbucht = false;
						return buchenStatusCOM;
					}
					
					cBuchungszeile buchungszeile = new cBuchungszeile();
					buchungszeile.datenbank = datenbank;
					buchungszeile.oesterreich = true;
					buchungszeile.Buchungstext = bcom.Buchungstext;
					buchungszeile.Belegdatum = bcom.Belegdatum;
					buchungszeile.Belegkreis = bcom.Belegkreis;
					buchungszeile.Belegnummer = bcom.Belegnummer;

					// The line stores the accounts' internal Nr keys, not the Kontonummer strings
					// the caller passed.
					buchungszeile.Sollkonto_Nr = cHelper.VarToInt(soll["Nr"]);
					buchungszeile.Habenkonto_Nr = cHelper.VarToInt(haben["Nr"]);


					/*
					 * Der Steuersatz darf nur dann gesetzt werden dürfen, wenn weder das Soll noch Haben-Konto
					 * ein Steuerkonto ist
					 */
					int sanoArtSoll = sakoArtErmitteln(buchungszeile.Sollkonto_Nr, datenbank.Conn);
					// The tax rate is copied only when neither account has the plain UST_Konto
					// type; the construction-services and EU output-tax types do not block it
					// here.
					int sakoArtHaben = sakoArtErmitteln(buchungszeile.Habenkonto_Nr, datenbank.Conn);

					if (bcom.SteuersatzGesetzt && !sanoArtSoll.Equals((int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto) && !sakoArtHaben.Equals((int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto))
					{
						buchungszeile.Umsatzsteuersatz = bcom.Steuersatz;
					}

					//buchungzeilen hinzufügen
					buchungszeile.Buchungsbetrag = bcom.Betrag;

					//wird der Betrag erst nachher hinzugefügt, sind die Beträge noch groß 0, da die Buchungen sonst in die Zeile
					//zuvor übergeben werden.
					buchung.Buchungszeilen.Add(buchungszeile);

				}
				
				string fehler = String.Empty;

				// Verbuchen's own error text is passed back unchanged, and no cost-accounting
				// entries are written when it fails.
				if (!buchung.Verbuchen(true, false, ref fehler))
				{
					buchenStatusCOM.Fehlermeldung = fehler;
					buchenStatusCOM.Verbucht = false;
					return buchenStatusCOM;
				}
				else
				{
					// The ledger status is set before cost accounting so that a later
					// cost-accounting failure still reports the ledger posting as done.
					buchenStatusCOM.Fehlermeldung = string.Empty;
					buchenStatusCOM.Verbucht = true;
				}

				if (this._koreaktiv)
				{
					// Both paths run only after a successful ledger posting; a failure in either
					// sets only KoreVerbucht and FehlermeldungKoRe.
					if (KoreKostenaufteilungAusWinFiBuVerwenden)
					{
						/*
						 * Wenn die Kostenrechnung aktiv ist, wird die Kostenrechnung in COM ebenfalls befüllt.
						 * ACHTUNG: dabei wird einfach über Buchungszeile 1:1 eine Kostenbuchung erstellt, nichts anderes.
						 */

						try
						{
							// Iterates the posted lines, so each one gets its own cost booking
							// derived by AusBuchungszeileErstellen.
							foreach (cBuchungszeile bzeile in buchung.Buchungszeilen)
							{
								cKostenBuchung kobuch = new cKostenBuchung(koreConnectionstringermitteln(), SQLServerBetrieb ? cConnection.enProvider.SQLServer : cConnection.enProvider.Access);
								kobuch.Geaendert_am = DateTime.Now;
								kobuch.Geaendert_von = this.Systembenutzer;
								kobuch.Anmerkung = String.Empty;
								

								if (SQLServerBetrieb)
								{
									kobuch.Mandant = this.MandantNr;
									kobuch.Wirtschaftsjahr = this.SQLWirtschaftsjahrNr;
								}

								bool eskontomanuell = false;
								kobuch.AusBuchungszeileErstellen(bzeile, this.Systembenutzer, true, ref eskontomanuell);
								// A cost booking is saved only when the derivation produced at
								// least one position.
								if (kobuch.Positionen.Count > 0)
								{
									kobuch.SaveToDB(null);
								}
							}

							buchenStatusCOM.KoreVerbucht = true;
							buchenStatusCOM.FehlermeldungKoRe = string.Empty;							
						}
						catch (Exception e)
						{
							buchenStatusCOM.KoreVerbucht = false;
							buchenStatusCOM.FehlermeldungKoRe = e.Message;
						}
						// Returns before the closing block; Verbucht and Fehlermeldung were
						// already set after Verbuchen.
						return buchenStatusCOM;
					}
					else
					{
						/*
						* Wenn die Kostenrechnung aktiv ist, wird die Kostenrechnung in COM ebenfalls befüllt.
						*/
						try
						{
							//gehen alle buchungszeilen in der COM-Schnittstelle durch.
							//Pro Buchungszeile wird der ensrpechende BuchungszeilenDS aus buchung.Buchungszeilen geholt.
							//Danach wird eine cKostenBuchungsobjekt anhand des DataSets erstellt.
							//Dann wird überprüft, ob Kostenaufteilungen vorhanden sind.
							//Danach wird dann das cKostenbuchungsobjekt weiter mit den Sätzen gefüllt und anschließend gespeichert.
							for (int i = 0; i < buchungCOM.Buchungszeilen.Count; i++)
							{
								// Pairs COM line i with buchung.Buchungszeilen[i] by index, which
								// requires Verbuchen to keep the number and order of lines; lines
								// without Kostenaufteilungen get no cost booking.
								if (buchungCOM.Buchungszeilen[i].Kostenaufteilungen.Count > 0)
								{
									DataRow soll = this.kontodatenErmitteln(buchungCOM.Buchungszeilen[i].Sollkonto);
									DataRow haben = this.kontodatenErmitteln(buchungCOM.Buchungszeilen[i].Habenkonto);

									cBuchungszeile bzeile = buchung.Buchungszeilen[i];
									cKostenBuchung kobuch = new cKostenBuchung(koreConnectionstringermitteln(), SQLServerBetrieb ? cConnection.enProvider.SQLServer : cConnection.enProvider.Access);
									kobuch.Mandant = this.MandantNr;

									if (SQLServerBetrieb)
									{
										kobuch.Wirtschaftsjahr = this.SQLWirtschaftsjahrNr;
									}

									bool eskontomanuell = false;
									kobuch.AusBuchungszeileErstellen(bzeile, this.Systembenutzer, true, ref eskontomanuell);
									kobuch.Geaendert_am = DateTime.Now;
									kobuch.Geaendert_von = this.Systembenutzer;

									// Positions are numbered 1, 2, 3 in the order of the supplied
									// splits.
									int posnr = 1;
									foreach (cKostenaufteilungCOM kostaufteilung in buchungCOM.Buchungszeilen[i].Kostenaufteilungen)
									{
										int? kostenstellenNr = kostenstelleErmitteln(kostaufteilung.Kostenstelle);
										int? kostentraegerNr = null;

										// An empty cost-object code leaves the key null. An
										// unknown code also yields null without an error, unlike
										// an unknown cost centre.
										if (!string.IsNullOrEmpty(kostaufteilung.Kostentraeger))
										{
											kostentraegerNr = kostentraegerErmitteln(kostaufteilung.Kostentraeger);
										}

										if (kostenstellenNr != null)
										{
											cKostenBuchungPosition kobuchposition = new cKostenBuchungPosition(koreConnectionstringermitteln(), SQLServerBetrieb ? cConnection.enProvider.SQLServer : cConnection.enProvider.Access);
											kobuchposition.PositionNr = posnr;
											kobuchposition.Betrag = kostaufteilung.Betrag;
											kobuchposition.Fix = kostaufteilung.Fix;
											kobuchposition.KostenstelleNr = kostenstellenNr;
											kobuchposition.KostentraegerNr = kostentraegerNr;
											kobuchposition.Anmerkung = kostaufteilung.Anmerkung;											
											kobuch.Positionen.Add(kobuchposition);
											posnr++;
										}
										else
										{
											// Aborts the rest of the cost accounting. Cost
											// bookings already saved for earlier lines stay, and
											// the ledger posting is still reported as successful.
											buchenStatusCOM.FehlermeldungKoRe = string.Format("Die angegebene Kostenstelle {0} ist nicht vorhanden", kostaufteilung.Kostenstelle);
											buchenStatusCOM.KoreVerbucht = false;
											return buchenStatusCOM;
										}
									}

									kobuch.SaveToDB(null);
								}
							}
							
							/*
							 * Wenn alles erfolgreich gespeichert wurde, dann die Verbuchung mit true
							 * deklarieren und alle Fehler auf leer setzen.
							 * WinFIBU-Daten wurden gesichert und Kostenrechnung wurde ebenfalls gesichert.
							 */
							buchenStatusCOM.KoreVerbucht = true;
							buchenStatusCOM.FehlermeldungKoRe = string.Empty;							
						}
						catch (Exception e)
						{
							buchenStatusCOM.KoreVerbucht = false;
							buchenStatusCOM.FehlermeldungKoRe = e.Message;
						}
					}
				}

				/*
				 * Wenn alles erfolgreich gespeichert wurde, dann die Verbuchung mit true
				 * deklarieren und alle Fehler auf leer setzen.
				 * WinFIBU-Daten wurden gesichert. Somit wird mit true geantwortet
				 */
				buchenStatusCOM.Verbucht = true;
				buchenStatusCOM.Fehlermeldung = string.Empty;
				return buchenStatusCOM;
			}
		}

		/// <summary>
		/// Reads the account type for an internal account Nr over the caller's open connection; the
		/// scalar is converted by cHelper.VarToInt.
		/// </summary>
		private int sakoArtErmitteln(int? konto, cConnection conn)
		{
			using (cCommand com = new cCommand("SELECT Sachkontoart FROM Konten WHERE Nr=@Nr", conn))
			{
				com.Parameters.Add(new cParameter("@Nr", konto));
				return cHelper.VarToInt(com.ExecuteScalar());
			}
		}

		/// <summary>
		/// Methode zur Prüfung, ob sich die gewünschte Mandantendatenbank mit der .NET.-COM-Schnittstelle vertagen.
		/// Die Schnittstelle wird benötigt, sobald das Feld Version_FiBu.Nr > 64 ist.
		/// Bei SQL-Server wird immer true zurückgeliefert, da es nur diese Version gibt.
		/// </summary>
		public bool MandantendatenbankVersionNETFaehig()
		{
			try
			{
				if (SQLServerBetrieb)
				{
					// SQL Server mode counts as compatible without checking any version table.
					return true;
				}
				else
				{
					using (cConnection conn = new cConnection(cConnection.enProvider.Access, cHelper.AccessConnectionstring(this.AccessMandantendatenbank, pwMandantendatenbank)))
					{
						conn.Open();

						using (cCommand com = new cCommand("SELECT Nr FROM Version_FiBu", conn))
						{
							// Example: a stored Nr of 65 returns true, and 64 returns false.
							if (cHelper.VarToInt(com.ExecuteScalar()) > 64)
							{
								return true;
							}
							else
							{
								return false;
							}
						}
					}
				}
			}
			catch 
			{
				// Any failure, such as a missing file or an unopenable database, is reported as
				// not compatible rather than thrown.
				return false;				
			}
		}

		/// <summary>
		/// Maps a cost-centre code to its internal Nr using the first matching row, or null when
		/// none matches; the lookup is not limited to active entries.
		/// </summary>
		private int? kostenstelleErmitteln(string kostenstelleNummer)
		{
			cKostenstelle kostenstelle = new cKostenstelle(koreConnectionstringermitteln(), SQLServerBetrieb ? cConnection.enProvider.SQLServer : cConnection.enProvider.Access);

			ListDictionary listDictionaryErmitteln = new ListDictionary();
			listDictionaryErmitteln.Add("Nummer", kostenstelleNummer);

			using (DataTable dtKostenstellen = kostenstelle.ErmittleTabellenWerte(listDictionaryErmitteln, new string[] { "Nr" }))
			{
				if (dtKostenstellen.Rows.Count > 0)
				{
					return cHelper.VarToInt(dtKostenstellen.Rows[0]["Nr"]);
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Same lookup as kostenstelleErmitteln, applied to cost objects.
		/// </summary>
		private int? kostentraegerErmitteln(string kostentraegerNummer)
		{
			cKostentraeger kostentraeger = new cKostentraeger(koreConnectionstringermitteln(), SQLServerBetrieb ? cConnection.enProvider.SQLServer : cConnection.enProvider.Access);

			ListDictionary listDictionaryErmitteln = new ListDictionary();
			listDictionaryErmitteln.Add("Nummer", kostentraegerNummer);

			using (DataTable dtKostenstellen = kostentraeger.ErmittleTabellenWerte(listDictionaryErmitteln, new string[] { "Nr" }))
			{
				if (dtKostenstellen.Rows.Count > 0)
				{
					return cHelper.VarToInt(dtKostenstellen.Rows[0]["Nr"]);
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Returns the first account row for a Kontonummer, limited to the current client in SQL
		/// mode, or null when the client has no such account.
		/// </summary>
		private DataRow kontodatenErmitteln(string kontonummer)
		{
			cSachkonto sachkonto = new cSachkonto(connectionstringErmitteln(false), SQLServerBetrieb ? cConnection.enProvider.SQLServer : cConnection.enProvider.Access);

			ListDictionary sachlist = new ListDictionary();
			sachlist.Add("Kontonummer", kontonummer);

			if (SQLServerBetrieb)
			{
				sachlist.Add("Mandant", MandantNr);
			}

			using (DataTable dtKonten = sachkonto.ErmittleTabellenWerte(sachlist, new string[] {"Nr", "Kontonummer", "Bezeichnung", "Gemeinkostenart", "Sachkontoart"}))
			{
				if (dtKonten.Rows.Count > 0)
				{
					return dtKonten.Rows[0];
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Methode zur Ermittlung des Standardstapels für den gewählten Mandanten.
		/// </summary>
		private int standardStapelErmitteln()
		{
			cStapel stapel = new cStapel(connectionstringErmitteln(false), SQLServerBetrieb ? cConnection.enProvider.SQLServer : cConnection.enProvider.Access);

			ListDictionary listDictionaryErmitteln = new ListDictionary();
			// Matches the batch named "Standardstapel" that is flagged undeletable, the same pair
			// StapelErmitteln uses to mark the standard batch.
			listDictionaryErmitteln.Add("Bezeichnung", "Standardstapel");
			listDictionaryErmitteln.Add("Unloeschbar", true);

			if (SQLServerBetrieb)
			{
				listDictionaryErmitteln.Add("Mandant", MandantNr);
			}

			using (DataTable dt = stapel.ErmittleTabellenWerte(listDictionaryErmitteln, new string[] { "Nr" }))
			{
				if (dt.Rows.Count > 0)
				{
					return cHelper.VarToInt(dt.Rows[0]["Nr"]);
				}
				else
				{
					// With no matching batch, batch number 1 is returned instead of 0.
					return 1;
				}
			}
		}

		private ArrayList wirtschaftsjahreZuMandantErmittelnAccess(int mandantNr)
		{
			// Reached only when SQLServerBetrieb is false, so this always uses the Access client
			// database.
			cMandant mandant = new cMandant(connectionstringErmitteln(true), SQLServerBetrieb ? cConnection.enProvider.SQLServer : cConnection.enProvider.Access);

			ListDictionary ld = new ListDictionary();
			ld.Add("Nr", mandantNr);

			// The client must be loaded by Nr first, because WirtschaftsjahreErmitteln works on
			// the loaded client.
			mandant.LoadFromDB(null, ld);

			List<cMandant.structWirtschaftsjahr> wiJa = mandant.WirtschaftsjahreErmitteln();

			ArrayList retVal = new ArrayList();

			foreach (cMandant.structWirtschaftsjahr wj in wiJa)
			{
				cWirtschaftsjahrCOM wjcom = new cWirtschaftsjahrCOM();
				wjcom.Von = wj.WJVon;
				wjcom.Bis = wj.WJBis;
				// Each Access fiscal year carries the path of its own database;
				// SQLServerbetriebWirtschaftsjahrNr is left unset here.
				wjcom.AccessDatenbank = wj.Datenbank;
				retVal.Add(wjcom);
			}

			return retVal;
		}

		private ArrayList wirtschaftsjahreZuMandantErmittelnSQLServer(int mandantNr)
		{
			// cWirtschaftsjahr is built directly on the SQL Server connection, and setting Mandant
			// limits TableView to that client's years.
			cWirtschaftsjahr wirtschaftsjahr = new cWirtschaftsjahr(cHelper.SqlConnectionstring(SQLServer, SQLDatenbank, SQLBenutzer, SQLKennwort), cConnection.enProvider.SQLServer);
			wirtschaftsjahr.Mandant = mandantNr;

			using (DataTable dtWirtschaftsjahre = wirtschaftsjahr.TableView(string.Empty, string.Empty))
			{
				ArrayList retVal = new ArrayList(); 

				foreach (DataRow dr in dtWirtschaftsjahre.Rows)
				{
					cWirtschaftsjahrCOM wjcom = new cWirtschaftsjahrCOM();
					wjcom.Von = cHelper.VarToDate(dr["Von"]);
					wjcom.Bis = cHelper.VarToDate(dr["Bis"]);
					// SQL Server years have no database file; callers select them through
					// SQLServerbetriebWirtschaftsjahrNr instead.
					wjcom.AccessDatenbank = string.Empty;
					wjcom.SQLServerbetriebWirtschaftsjahrNr = cHelper.VarToInt(dr["Nr"]);
					retVal.Add(wjcom);
				}

				return retVal;
			}
		}

		private string koreConnectionstringermitteln()
		{
			if (SQLServerBetrieb)
			{
				return cHelper.SqlConnectionstring(SQLServer, SQLDatenbank, SQLBenutzer, SQLKennwort);
			}
			else
			{
				// Derives the cost-accounting file from the program database. Example:
				// ...\Fibu_X.mdb becomes ...\kore_x.mdb in the same folder. The whole name is
				// lower-cased before "fibu_" is replaced, and the connection string is built with
				// an empty password.
				System.IO.FileInfo f = new System.IO.FileInfo(this.AccessProgrammdatenbank);
				return cHelper.AccessConnectionstring(System.IO.Path.Combine(f.Directory.FullName, f.Name.ToLower().Replace("fibu_", "kore_")), string.Empty);
			}
		}

		/// <summary>
		/// The mandantdb flag matters only in Access mode, where true selects the client database
		/// and false the program database, each with its own password.
		/// </summary>
		private string connectionstringErmitteln(bool mandantdb)
		{
			if (SQLServerBetrieb)
			{
				return cHelper.SqlConnectionstring(SQLServer, SQLDatenbank, SQLBenutzer, SQLKennwort);
			}
			else
			{
				if (mandantdb)
				{
					return cHelper.AccessConnectionstring(this.AccessMandantendatenbank, pwMandantendatenbank);
				}
				else
				{
					return cHelper.AccessConnectionstring(this.AccessProgrammdatenbank, pwProgrammdatenbank);
				}
			}
		}

		/// <summary>
		/// Reads the KoreAktiv setting from Einstellungen, keyed by client and fiscal year in SQL
		/// mode; in Access mode it reads the single Einstellungen table of the program database.
		/// </summary>
		private bool kostenrechnungAktiv()
		{
			using (cConnection conn = new cConnection(SQLServerBetrieb ? cConnection.enProvider.SQLServer : cConnection.enProvider.Access, connectionstringErmitteln(false)))
			{
				conn.Open();

				string sql = string.Empty;
				if (SQLServerBetrieb)
				{
					sql = "SELECT KoreAktiv FROM Einstellungen WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
				}
				else
				{
					sql = "SELECT KoreAktiv FROM Einstellungen";
				}

				using (cCommand com = new cCommand(sql, conn))
				{
					if (SQLServerBetrieb)
					{
						com.Parameters.Add(new cParameter("@Mandant", MandantNr));
						com.Parameters.Add(new cParameter("@Wirtschaftsjahr", SQLWirtschaftsjahrNr));
					}

					return cHelper.VarToBool(com.ExecuteScalar());
				}
			}
		}


		/// <summary>
		/// Totals debit and credit bookings in the inclusive date range for every account mapped to
		/// the given figure code of the chosen external program, and returns debit minus credit.
		/// </summary>
		public double SchnittstelleSaldoHolen(string kennzahl, WinFibuComEnums.EnumSchnittstellenProgramm programm, DateTime von, DateTime bis, ref double soll, ref double haben)
		{
			cKonten_Zusatzfelder zusfelder = new cKonten_Zusatzfelder(connectionstringErmitteln(false), SQLServerBetrieb ? cConnection.enProvider.SQLServer : cConnection.enProvider.Access);

			ListDictionary list = new ListDictionary();

			// The program selects which pair of mapping columns to match; the same kennzahl is
			// supplied for both the debit and credit column.
			switch (programm)
			{
				case WinFibuComEnums.EnumSchnittstellenProgramm.WinAnalyse:
					list.Add("GKZ_Win1A_Analyse", kennzahl);
					list.Add("GKZ_Win1A_Analyse_Haben", kennzahl);
					break;

				case WinFibuComEnums.EnumSchnittstellenProgramm.WinDiagnose:
					list.Add("GKZ_Diagnose_Soll", kennzahl);
					list.Add("GKZ_Diagnose_Haben", kennzahl);
					break;

				case WinFibuComEnums.EnumSchnittstellenProgramm.CashTrends:
					list.Add("GKZ_CashTrends_Soll", kennzahl);
					list.Add("GKZ_CashTrends_Haben", kennzahl);
					break;
			}

			using (DataTable table = zusfelder.ErmittleTabellenWerte(list, new string[] { "KontoNr" }))
			{
				// One connection is opened for all accounts and reused by both sums in each
				// iteration.
				using (cConnection conn = new cConnection(SQLServerBetrieb ? cConnection.enProvider.SQLServer : cConnection.enProvider.Access, connectionstringErmitteln(false)))
				{
					conn.Open();

					foreach (DataRow dr in table.Rows)
					{
						using (cCommand com = new cCommand("SELECT SUM(Sollbetrag) FROM Buchungen WHERE Sollkonto=@Sollkonto AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum)", conn))
						{
							com.Parameters.Add(new cParameter("@Sollkonto", cHelper.VarToInt(dr["KontoNr"])));
							com.Parameters.Add(new cParameter("@Startdatum", von));
							com.Parameters.Add(new cParameter("@Enddatum", bis));
							// Sums are added to the values already in soll and haben, not reset.
							// Example: starting at 0, debits of 150.00 and 30.00 on two accounts
							// and a credit of 40.00 give soll 180.00, haben 40.00, and a return
							// value of 140.00.
							soll = cHelper.Round(soll + cHelper.VarToDbl(com.ExecuteScalar()), 2);
						}

						using (cCommand com = new cCommand("SELECT SUM(Habenbetrag) FROM Buchungen WHERE Habenkonto=@Habenkonto AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum)", conn))
						{
							com.Parameters.Add(new cParameter("@Habenkonto", cHelper.VarToInt(dr["KontoNr"])));
							com.Parameters.Add(new cParameter("@Startdatum", von));
							com.Parameters.Add(new cParameter("@Enddatum", bis));
							haben = cHelper.Round(haben + cHelper.VarToDbl(com.ExecuteScalar()), 2);
						}
					}
				}
			}

			// The result is rounded again to two decimals, like the running totals.
			return cHelper.Round(soll - haben, 2);
		}

		public cFibuStartinfoCOM FibuStartInfoErmitteln()
		{
			// The start info object fills itself through Laden; this method only creates it and
			// passes it back.
			cFibuStartinfoCOM startinfo = new cFibuStartinfoCOM();
			startinfo.Laden();
			return startinfo;
		}

	}
}
