using System.Runtime.InteropServices;

namespace WinFibuCOM
{
	[ComVisible(true),
	Guid("980E7569-8CDB-4577-B299-DE988F931C68"),
	ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
	public class cKostenstelleCOM
	{
		public string Nummer { get; set; }
		public string Kuerzel { get; set; }
		public string Bezeichnung { get; set; }
	}
}
