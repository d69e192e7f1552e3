using System.Runtime.InteropServices;

namespace WinFibuCOM
{
	/// <summary>
	/// One cost-accounting split of a booking line; cost centre and cost object by their Nummer.
	/// </summary>
	[ComVisible(true),
	Guid("58787376-B492-4D73-A8EC-68542C7E083D"),
	ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
	public class cKostenaufteilungCOM
	{
		public string Kostenstelle { get; set; }
		public string Kostentraeger { get; set; }
		public double Betrag { get; set; }
		public bool Fix { get; set; }
		public string Anmerkung { get; set; }
	}
}
