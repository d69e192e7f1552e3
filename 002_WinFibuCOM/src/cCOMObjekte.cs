using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace WinFibuCOM
{
	/// <summary>
	/// A company as cWinFibuCOM.MandantenErmitteln hands it to the host, with its tax office.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
	public class cMandantCOM
	{
		public int MandantNr { get; set; }
		public string Matchcode { get; set; }
		public string Firmenname { get; set; }
		public string Zusatz { get; set; }
		public string Strasse { get; set; }
		public string PLZ { get; set; }
		public string Ort { get; set; }
		public string Steuernummer { get; set; }
		public string Telefon { get; set; }
		public string Fax { get; set; }
		public string Mobil { get; set; }
		public string EMail { get; set; }
		public string UID { get; set; }
		public string Finanzamt { get; set; }
		public string FAPLZ { get; set; }
		public string FAOrt { get; set; }
		public string FAStrasse { get; set; }
	}

	/// <summary>
	/// A fiscal year: its dates, and either its Access database or its number in SQL Server mode.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
	public class cWirtschaftsjahrCOM
	{
		public DateTime Von { get; set; }
		public DateTime Bis { get; set; }
		public string AccessDatenbank { get; set; }
		public int SQLServerbetriebWirtschaftsjahrNr { get; set; }
	}

	/// <summary>
	/// A batch (Stapel) bookings can be posted into.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
	public class cStapelCOM
	{
		public int StapelNr { get; set; }
		public string Bezeichnung { get; set; }
		public bool WiederkehrenderStapel { get; set; }
		public bool Standardstapel { get; set; }
	}

	[ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
	public class cKostenstelleCOM
	{
		public string Nummer { get; set; }
		public string Kuerzel { get; set; }
		public string Bezeichnung { get; set; }
	}

	[ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
	public class cKostentraegerCOM
	{
		public string Nummer { get; set; }
		public string Kuerzel { get; set; }
		public string Bezeichnung { get; set; }
	}

	[ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
	public class cSachkontoCOM
	{
		public string Kontonummer { get; set; }
		public string Bezeichnung { get; set; }
	}

	/// <summary>
	/// A booking the host posts: its batch (0 = the standard batch) and its lines.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
	public class cBuchungCOM
	{
		public cBuchungCOM()
		{
			Buchungszeilen = new List<cBuchungszeileCOM>();
		}

		public int StapelNr { get; set; }
		public List<cBuchungszeileCOM> Buchungszeilen { get; set; }
	}

	/// <summary>
	/// One booking line; accounts by number, with its cost-accounting split.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
	public class cBuchungszeileCOM
	{
		public cBuchungszeileCOM()
		{
			Kostenaufteilungen = new List<cKostenaufteilungCOM>();
		}

		public DateTime Belegdatum { get; set; }
		public string Belegkreis { get; set; }
		public string Belegnummer { get; set; }
		public string Buchungstext { get; set; }
		public string Sollkonto { get; set; }
		public string Habenkonto { get; set; }
		public double Betrag { get; set; }
		public bool SteuersatzGesetzt { get; set; }
		public double Steuersatz { get; set; }
		public List<cKostenaufteilungCOM> Kostenaufteilungen { get; set; }
	}

	/// <summary>
	/// The part of a line's amount that goes to one cost centre (and cost object).
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
	public class cKostenaufteilungCOM
	{
		public string Kostenstelle { get; set; }
		public string Kostentraeger { get; set; }
		public double Betrag { get; set; }
		public bool Fix { get; set; }
		public string Anmerkung { get; set; }
	}

	/// <summary>
	/// The result of BuchungVerbuchen: posted or not with the reason, and the same for cost accounting.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
	public class cBuchenStatusCOM
	{
		public bool Verbucht { get; set; }
		public string Fehlermeldung { get; set; }
		public bool KoreVerbucht { get; set; }
		public string FehlermeldungKoRe { get; set; }
	}

	public static class WinFibuComEnums
	{
		/// <summary>
		/// The analysis program whose key columns in Konten_Zusatzfelder SchnittstelleSaldoHolen reads.
		/// </summary>
		public enum EnumSchnittstellenProgramm
		{
			WinAnalyse,
			WinDiagnose,
			CashTrends
		}
	}
}
