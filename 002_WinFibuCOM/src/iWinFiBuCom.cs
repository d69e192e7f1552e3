using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace WinFibuCOM
{
	/// <summary>
	/// The COM face of cWinFibuCOM: everything a host sets and calls.
	/// </summary>
	[ComVisible(true),
	Guid("B434CC49-4917-494A-BE8F-9509BFAA4605")]
	public interface iWinFiBuCom
	{
		string AccessMandantendatenbank { get; set; }
		string AccessProgrammdatenbank { get; set; }
		int MandantNr { get; set; }
		bool KoreAktiv { get; }
		int SQLWirtschaftsjahrNr { get; set; }
		bool KoreKostenaufteilungAusWinFiBuVerwenden { get; set; }
		bool SQLServerBetrieb { get; set; }
		string SQLServer { get; set; }
		string SQLDatenbank { get; set; }
		string SQLBenutzer { get; set; }
		string SQLKennwort { get; set; }
		string Systembenutzer { get; set; }

		ArrayList MandantenErmitteln();
		ArrayList WirtschaftsjahreErmitteln(int mandantNr);
		ArrayList StapelErmitteln(bool inklusiveWiederkehrenderStapel);
		ArrayList KostenstellenErmitteln();
		ArrayList KostentraegerErmitteln();
		ArrayList KontenErmitteln(bool ertragskonten, bool aufwandskonten, bool bestandskonten, bool vorsteuerkonten, bool ustkonten, bool zahlungsmittelkonten, bool sammelkonten);
		cBuchenStatusCOM BuchungVerbuchen(cBuchungCOM buchungCOM);
		bool MandantendatenbankVersionNETFaehig();
		double SchnittstelleSaldoHolen(string kennzahl, WinFibuComEnums.EnumSchnittstellenProgramm programm, DateTime von, DateTime bis, ref double soll, ref double haben);
		cFibuStartinfoCOM FibuStartInfoErmitteln();
	}
}
