using System.Runtime.InteropServices;

namespace WinFibuCOM
{
	/// <summary>
	/// Result of BuchungVerbuchen: the financial booking and the cost-accounting booking, each with
	/// its error text.
	/// </summary>
	[ComVisible(true),
	Guid("63380F8B-392D-48D2-9CB1-84BC8E970248"),
	ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
	public class cBuchenStatusCOM
	{
		public bool Verbucht { get; set; }
		public string Fehlermeldung { get; set; }
		public bool KoreVerbucht { get; set; }
		public string FehlermeldungKoRe { get; set; }
	}
}
