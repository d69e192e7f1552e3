using System.Runtime.InteropServices;

namespace WinFibuCOM
{
	[ComVisible(true),
	Guid("07BB840E-4C50-4CF1-9720-5EB3DE6F8A4C"),
	ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
	public class cKostentraegerCOM
	{
		public string Nummer { get; set; }
		public string Kuerzel { get; set; }
		public string Bezeichnung { get; set; }
	}
}
