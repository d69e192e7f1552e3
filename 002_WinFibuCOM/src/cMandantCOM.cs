using System.Runtime.InteropServices;

namespace WinFibuCOM
{
	/// <summary>
	/// One company as MandantenErmitteln hands it to the host.
	/// </summary>
	[ComVisible(true),
	Guid("561F3527-4A41-4BC5-841A-1215E3276624"),
	ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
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
}
