using System.Runtime.InteropServices;

namespace WinFibuCOM
{
	[ComVisible(true),
	Guid("108658E4-D9B7-4218-97CB-CBEA1278F7BB"),
	ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
	public class cSachkontoCOM
	{
		public string Kontonummer { get; set; }
		public string Bezeichnung { get; set; }
	}
}
