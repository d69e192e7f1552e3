using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace WinFibuCOM
{
	/// <summary>
	/// COM interface of cWinFibuCOM: what the host programs (payroll, analysis tools) call to read
	/// the accounting's master data and to post batch bookings into it.
	/// </summary>
	[ComVisible(true),
	Guid("6C1F2D3A-8E47-4B59-9A61-3F2E7D8C4B10"),
	InterfaceType(ComInterfaceType.InterfaceIsDual)]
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
