/*
 * Declares the COM contract a late-bound client uses to receive this component's events,
 * dispatched by the fixed DispId numbers, plus a COM-visible enum of default choices whose members
 * take 0 through 5 in declaration order.
 */
using System.Runtime.InteropServices;

namespace Dorririo.VelreNor.PersonalVerrechnung.KommSt
{
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IKommStEvents
	{
		[DispId(1)]
		void VB6MsgBox(string pText, short pButtons, short pIcon, ref short pResult, short pDefaultButton = 0);

		[DispId(2)]
		void VB6MsgBoxLog(string pText);

		[DispId(3)]
		void FormFensterCountdownAnzeigen(ref short pResult);

		[DispId(4)]
		void DateiNameZuLang(ref string pDateiName);

		[DispId(5)]
		void DateiErstellt(string pDatei, int pMandantNr);

		[DispId(6)]
		void DateienMailen();
	} // IKommStEvents


	[ComVisible(true)]
	public enum ENUM_KommSt_DefaultAuswahl
	{
		eWebService,
		eFinanzOnline,
		eSpeichern,
		eAnzeigen,
		eDrucken,
		eDruckenAlle
	} // ENUM_KommSt_DefaultAuswahl
} // Namespace
