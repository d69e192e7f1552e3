/*
 * Holds plain field containers for three form layouts, each nested class deriving from
 * clsPDF.clsFelder and adding only public fields with defaults, with no methods or logic of its
 * own. KommSt1 carries one main municipality row, seven further numbered rows and totals. KommSt1a
 * carries twenty-three rows with a sheet number. KommSt2 carries a single row with a month.
 * Callers create an instance, assign the fields they need and hand it on. Strings start empty and
 * amounts start null, so a field never assigned stays distinguishable from one set to zero.
 */
using System;
using Dorririo.VelreNor.FrameWork.PDF;

namespace Dorririo.VelreNor.PersonalVerrechnung.KommSt
{
	/// <summary>
	/// Serves only as an outer scope grouping the three field classes. It holds no state of its
	/// own.
	/// </summary>
	public class clsKommSt_PDF
	{
		/// <summary>
		/// Nothing here links the numbered rows to the totals, so a caller filling rows must also
		/// fill the sums itself.
		/// </summary>
		public class KommSt1 : clsPDF.clsFelder
		{
			/// <summary>
			/// Like every string field in these classes, it starts as String.Empty rather than
			/// null, so reading an unassigned field never yields a null reference.
			/// </summary>
			public string FinanzamtsNr = String.Empty;

			/// <summary>
			/// The unnumbered Gemeinde, Postleitzahl and Gemeindekennziffer form the first row. The
			/// suffixes _1 to _7 that follow add seven more, giving eight rows in all.
			/// </summary>
			public string Gemeinde = String.Empty;
			public string Postleitzahl = String.Empty;
			public string Gemeindekennziffer = String.Empty;

			public string Gemeinde_1 = String.Empty;
			public string Postleitzahl_1 = String.Empty;
			public string Gemeindekennziffer_1 = String.Empty;

			public string Gemeinde_2 = String.Empty;
			public string Postleitzahl_2 = String.Empty;
			public string Gemeindekennziffer_2 = String.Empty;

			public string Gemeinde_3 = String.Empty;
			public string Postleitzahl_3 = String.Empty;
			public string Gemeindekennziffer_3 = String.Empty;

			public string Gemeinde_4 = String.Empty;
			public string Postleitzahl_4 = String.Empty;
			public string Gemeindekennziffer_4 = String.Empty;

			public string Gemeinde_5 = String.Empty;
			public string Postleitzahl_5 = String.Empty;
			public string Gemeindekennziffer_5 = String.Empty;

			public string Gemeinde_6 = String.Empty;
			public string Postleitzahl_6 = String.Empty;
			public string Gemeindekennziffer_6 = String.Empty;

			public string Gemeinde_7 = String.Empty;
			public string Postleitzahl_7 = String.Empty;
			public string Gemeindekennziffer_7 = String.Empty;

			public string Gemeinde_mit_Anschrift  = String.Empty;
			/// <summary>
			/// As an int with no initializer it starts at 0, unlike the nullable amounts, so zero
			/// and not-set cannot be told apart here.
			/// </summary>
			public int Beilagenanzahl;
			/// <summary>
			/// The nullable amounts pair by suffix with the municipality rows above: the unsuffixed
			/// field goes with the first row, _1 with the _1 row, and so on.
			/// </summary>
			public decimal? Bemessungsgrundlage;
			public decimal? Bemessungsgrundlage_1;
			public decimal? Bemessungsgrundlage_2;
			public decimal? Bemessungsgrundlage_3;
			public decimal? Bemessungsgrundlage_4;
			public decimal? Bemessungsgrundlage_5;
			public decimal? Bemessungsgrundlage_6;
			public decimal? Bemessungsgrundlage_7;
			/// <summary>
			/// Summe_Bemessungsgrundlage is a plain field and is not computed from the rows. With
			/// rows of 100.00 and 250.00 it stays null until a caller assigns 350.00.
			/// </summary>
			public decimal? Summe_Bemessungsgrundlage;
			/// <summary>
			/// DateTime.Today is read when each instance is constructed, so the date is fixed at
			/// creation time and does not advance with later use of the object.
			/// </summary>
			public DateTime Datum  = DateTime.Today;
			public decimal? Kommunalsteuer;
			public decimal? Kommunalsteuer_1;
			public decimal? Kommunalsteuer_2;
			public decimal? Kommunalsteuer_3;
			public decimal? Kommunalsteuer_4;
			public decimal? Kommunalsteuer_5;
			public decimal? Kommunalsteuer_6;
			public decimal? Kommunalsteuer_7;
			public decimal? Summe_Kommunalsteuer;
			/// <summary>
			/// This also takes the year at construction, so a form for any other year needs the
			/// field set explicitly.
			/// </summary>
			public int Kalenderjahr = DateTime.Today.Year;
			public string Steuerliche_Vertretung = String.Empty;
			public string Steuernummer_1 = String.Empty;
			public string Steuernummer_2 = String.Empty;
			public string Unternehmen = String.Empty;
		}

		/// <summary>
		/// Offers twenty-three row slots per instance, numbered with two-digit suffixes _01 to _23,
		/// unlike the plain digits in KommSt1. A caller building field names from an index must
		/// format them to match.
		/// </summary>
		public class KommSt1a : clsPDF.clsFelder
		{
			/// <summary>
			/// Entry _01 here lines up with Gemeinde_01, Postleitzahl_01, Gemeindekennziffer_01 and
			/// Kommunalsteuer_01 below, and likewise for every index up to _23.
			/// </summary>
			public decimal? Bemessungsgrundlage_01;
			public decimal? Bemessungsgrundlage_02;
			public decimal? Bemessungsgrundlage_03;
			public decimal? Bemessungsgrundlage_04;
			public decimal? Bemessungsgrundlage_05;
			public decimal? Bemessungsgrundlage_06;
			public decimal? Bemessungsgrundlage_07;
			public decimal? Bemessungsgrundlage_08;
			public decimal? Bemessungsgrundlage_09;
			public decimal? Bemessungsgrundlage_10;
			public decimal? Bemessungsgrundlage_11;
			public decimal? Bemessungsgrundlage_12;
			public decimal? Bemessungsgrundlage_13;
			public decimal? Bemessungsgrundlage_14;
			public decimal? Bemessungsgrundlage_15;
			public decimal? Bemessungsgrundlage_16;
			public decimal? Bemessungsgrundlage_17;
			public decimal? Bemessungsgrundlage_18;
			public decimal? Bemessungsgrundlage_19;
			public decimal? Bemessungsgrundlage_20;
			public decimal? Bemessungsgrundlage_21;
			public decimal? Bemessungsgrundlage_22;
			public decimal? Bemessungsgrundlage_23;
			/// <summary>
			/// Blatt starts at 1 for every new instance. More rows than twenty-three need another
			/// instance, with this value set by the caller.
			/// </summary>
			public int Blatt = 1;
			public string FinanzamtsNr = String.Empty;
			public string Gemeinde_01 = String.Empty;
			public string Gemeinde_02 = String.Empty;
			public string Gemeinde_03 = String.Empty;
			public string Gemeinde_04 = String.Empty;
			public string Gemeinde_05 = String.Empty;
			public string Gemeinde_06 = String.Empty;
			public string Gemeinde_07 = String.Empty;
			public string Gemeinde_08 = String.Empty;
			public string Gemeinde_09 = String.Empty;
			public string Gemeinde_10 = String.Empty;
			public string Gemeinde_11 = String.Empty;
			public string Gemeinde_12 = String.Empty;
			public string Gemeinde_13 = String.Empty;
			public string Gemeinde_14 = String.Empty;
			public string Gemeinde_15 = String.Empty;
			public string Gemeinde_16 = String.Empty;
			public string Gemeinde_17 = String.Empty;
			public string Gemeinde_18 = String.Empty;
			public string Gemeinde_19 = String.Empty;
			public string Gemeinde_20 = String.Empty;
			public string Gemeinde_21 = String.Empty;
			public string Gemeinde_22 = String.Empty;
			public string Gemeinde_23 = String.Empty;
			/// <summary>
			/// Municipality codes are kept as strings, so any leading zeros survive as entered.
			/// </summary>
			public string Gemeindekennziffer_01 = String.Empty;
			public string Gemeindekennziffer_02 = String.Empty;
			public string Gemeindekennziffer_03 = String.Empty;
			public string Gemeindekennziffer_04 = String.Empty;
			public string Gemeindekennziffer_05 = String.Empty;
			public string Gemeindekennziffer_06 = String.Empty;
			public string Gemeindekennziffer_07 = String.Empty;
			public string Gemeindekennziffer_08 = String.Empty;
			public string Gemeindekennziffer_09 = String.Empty;
			public string Gemeindekennziffer_10 = String.Empty;
			public string Gemeindekennziffer_11 = String.Empty;
			public string Gemeindekennziffer_12 = String.Empty;
			public string Gemeindekennziffer_13 = String.Empty;
			public string Gemeindekennziffer_14 = String.Empty;
			public string Gemeindekennziffer_15 = String.Empty;
			public string Gemeindekennziffer_16 = String.Empty;
			public string Gemeindekennziffer_17 = String.Empty;
			public string Gemeindekennziffer_18 = String.Empty;
			public string Gemeindekennziffer_19 = String.Empty;
			public string Gemeindekennziffer_20 = String.Empty;
			public string Gemeindekennziffer_21 = String.Empty;
			public string Gemeindekennziffer_22 = String.Empty;
			public string Gemeindekennziffer_23 = String.Empty;
			/// <summary>
			/// Postal codes are also strings, so a leading zero is kept and no numeric range
			/// applies.
			/// </summary>
			public string Postleitzahl_01 = String.Empty;
			public string Postleitzahl_02 = String.Empty;
			public string Postleitzahl_03 = String.Empty;
			public string Postleitzahl_04 = String.Empty;
			public string Postleitzahl_05 = String.Empty;
			public string Postleitzahl_06 = String.Empty;
			public string Postleitzahl_07 = String.Empty;
			public string Postleitzahl_08 = String.Empty;
			public string Postleitzahl_09 = String.Empty;
			public string Postleitzahl_10 = String.Empty;
			public string Postleitzahl_11 = String.Empty;
			public string Postleitzahl_12 = String.Empty;
			public string Postleitzahl_13 = String.Empty;
			public string Postleitzahl_14 = String.Empty;
			public string Postleitzahl_15 = String.Empty;
			public string Postleitzahl_16 = String.Empty;
			public string Postleitzahl_17 = String.Empty;
			public string Postleitzahl_18 = String.Empty;
			public string Postleitzahl_19 = String.Empty;
			public string Postleitzahl_20 = String.Empty;
			public string Postleitzahl_21 = String.Empty;
			public string Postleitzahl_22 = String.Empty;
			public string Postleitzahl_23 = String.Empty;
			/// <summary>
			/// These stay null until assigned, keeping an unused row apart from a row whose tax is
			/// 0.
			/// </summary>
			public decimal? Kommunalsteuer_01;
			public decimal? Kommunalsteuer_02;
			public decimal? Kommunalsteuer_03;
			public decimal? Kommunalsteuer_04;
			public decimal? Kommunalsteuer_05;
			public decimal? Kommunalsteuer_06;
			public decimal? Kommunalsteuer_07;
			public decimal? Kommunalsteuer_08;
			public decimal? Kommunalsteuer_09;
			public decimal? Kommunalsteuer_10;
			public decimal? Kommunalsteuer_11;
			public decimal? Kommunalsteuer_12;
			public decimal? Kommunalsteuer_13;
			public decimal? Kommunalsteuer_14;
			public decimal? Kommunalsteuer_15;
			public decimal? Kommunalsteuer_16;
			public decimal? Kommunalsteuer_17;
			public decimal? Kommunalsteuer_18;
			public decimal? Kommunalsteuer_19;
			public decimal? Kommunalsteuer_20;
			public decimal? Kommunalsteuer_21;
			public decimal? Kommunalsteuer_22;
			public decimal? Kommunalsteuer_23;
			/// <summary>
			/// Nothing here sums the twenty-three rows, so both totals must be filled by the
			/// caller.
			/// </summary>
			public decimal? Summe_Bemessungsgrundlage;
			public decimal? Summe_Kommunalsteuer;
			public string Steuernummer_1 = String.Empty;
			public string Steuernummer_2 = String.Empty;
		}

		/// <summary>
		/// Carries exactly one municipality row, with no numbered variants, and adds a Monat field
		/// that KommSt1 and KommSt1a lack.
		/// </summary>
		public class KommSt2 : clsPDF.clsFelder
		{
			public decimal? Bemessungsgrundlage;
			/// <summary>
			/// As in KommSt1, this takes today's date once when the object is constructed.
			/// </summary>
			public DateTime Datum  = DateTime.Today;
			public string FinanzamtsNr = String.Empty;
			public string Gemeinde = String.Empty;
			public string Gemeinde_mit_Anschrift  = String.Empty;
			public string Gemeindekennziffer = String.Empty;
			/// <summary>
			/// Monat is free text defaulting to empty. No format or range is enforced here.
			/// </summary>
			public string Monat = String.Empty;
			public string Postleitzahl = String.Empty;
			/// <summary>
			/// Kommunalsteuer is a nullable amount alongside Bemessungsgrundlage. Neither value is
			/// derived from the other in this class.
			/// </summary>
			public decimal? Kommunalsteuer;
			public string Steuerliche_Vertretung = String.Empty;
			public string Steuernummer_1 = String.Empty;
			public string Steuernummer_2 = String.Empty;
			public string Unternehmen = String.Empty;
		}
	}
}
