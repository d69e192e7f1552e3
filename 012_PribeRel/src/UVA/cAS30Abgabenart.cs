/*
 * Holds a tax type code (Abgabenart), a period text and an amount, next to a fixed catalogue of
 * tax types that Abgabenarten builds. Kuerzel joins the two by searching that catalogue for the
 * entry whose AA equals the stored Abgabenart and returning that entry's Kuerzel. Abgabenart has
 * to be set to one of the catalogue's AA values before Kuerzel is read.
 */
using System;
using System.Collections.Generic;

namespace PribeRel.UVA
{
	public class cAS30Abgabenart
	{
		/// <summary>
		/// Builds a new list on every call, so a caller may change the result without touching
		/// other callers. Entries keep this order, and because lookups use List.Find, the first of
		/// any equal entries is the one found.
		/// </summary>
		public List<cAbgabenart> Abgabenarten()
		{
			return new List<cAbgabenart>() { 
				new cAbgabenart("EL", "Elektrizitätsabgabe", "27"),
				new cAbgabenart("GA", "Erdgasabgabe", "28"),
				new cAbgabenart("SI", "Sicherheitsbeitrag", "26"),
				new cAbgabenart("KR", "Kraftfahrzeugsteuer", "57"),
				new cAbgabenart("KU", "Kammerumlage", "40"),
				new cAbgabenart("KB", "Kapitalertragssteuer auf Zinsen", "11"),
				new cAbgabenart("L", "Lohnsteuer", "12"),
				new cAbgabenart("DB", "Dienstgebeberbeitrag", "45"),
				new cAbgabenart("DZ", "Zuschlag zum DB", "47"),
				new cAbgabenart("N", "Normverbrauchsabgabe", "18"),
				new cAbgabenart("E", "(Anzahlung) Einkommenssteuer", "13"),
				new cAbgabenart("K", "(Anzahlung) Körperschaftssteuer", "30"),
				new cAbgabenart("WA", "Werbeabgabe", "24"),
				new cAbgabenart("U", "Umsatzsteuer", "00"),
				new cAbgabenart("BE", "Einkommenssteuer", "14"),
				new cAbgabenart("KA", "Kapitalertragssteuer", "15"),
				new cAbgabenart("AA", "Aufsichtsratsabgabe", "16"),
				new cAbgabenart("BK", "Körperschaftssteuer", "31"),
				new cAbgabenart("AZ", "Abgabe von Zuwendungen", "34"),
				new cAbgabenart("GEB", "Gebühren", "400"),
				new cAbgabenart("GZ", "Gebühren/Zulassung", "401"),
				new cAbgabenart("GMO", "Geb. Glücksspielmonopol", "405"),
				new cAbgabenart("WZ", "Wettgebührenzuschläge", "406"),
				new cAbgabenart("VS", "Versicherungssteuer", "460"),
				new cAbgabenart("FS", "Feuerschutzsteuer", "461"),
				new cAbgabenart("MVS", "Motorbez. Versicherungssteuer", "462"),
				new cAbgabenart("SP", "Spielbankabgabe", "465"),
				new cAbgabenart("KO", "Konzessionsabgabe", "466"),
				new cAbgabenart("EU", "Einfuhrumsatzsteuer", "07"),
				new cAbgabenart("KOH", "Kohleabgabe", "21"),
				new cAbgabenart("IE", "Immobilienertragssteuer", "113"),
				new cAbgabenart("GA", "Erdgasabgabe", "28"),
				new cAbgabenart("KC", "Kapitalertragsteuer/Wertsteigerung und Derivate", "115"),
				new cAbgabenart("STS", "Sonderbeitrag zur Stabilitätsabgabe", "164"),
				new cAbgabenart("", "Digitalsteuer", "124"),
				new cAbgabenart("", "Abzugsteuer für Leitungsrechte", "179"),
				new cAbgabenart("UM", "Umsatzsteuer MOSS", "200"),
				new cAbgabenart("IOSS", "Umsatzsteuer IOSS", "204"),
				new cAbgabenart("EU-OSS", "Umsatzsteuer EU-OSS", "205"),
				new cAbgabenart("KY", "Kapitalertragsteuer/Kryptowährung", "122"),
				new cAbgabenart("KYV", "Kapitalertragsteuer/Kryptowährung-Vergütung", "123"),
				new cAbgabenart("EKS", "Energiekrisenbeitrag/Strom", "125"),
				new cAbgabenart("EKF", "Energiekrisenbeitrag/Fossil", "126")
			};
		}

		/// <summary>
		/// Rebuilds the whole catalogue on every read. When nothing matches, List.Find yields the
		/// default of cAbgabenart, so reading Kuerzel then depends on that default.
		/// </summary>
		public string Kuerzel { get { return Abgabenarten().Find(x => x.AA.Equals(Abgabenart)).Kuerzel; } }
		public string Abgabenart { get; set; }
		public string Zeitraum { get; set; }
		public double Betrag { get; set; }
	}
}
