using System.Runtime.InteropServices;

namespace WinFibuCOM
{
	[ComVisible(true),
	Guid("0FD906D1-6DA6-427D-87E2-53ACC14C8F2B"),
	ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
	public class cStapelCOM
	{
		public int StapelNr { get; set; }
		public string Bezeichnung { get; set; }
		public bool WiederkehrenderStapel { get; set; }
		public bool Standardstapel { get; set; }
	}
}
