using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace WinFibuCOM
{
	/// <summary>
	/// A batch booking handed in by the host. StapelNr 0 posts into the standard batch.
	/// </summary>
	[ComVisible(true),
	Guid("E0D86355-EBAE-46BE-BF33-C143FAF8CC86"),
	ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
	public class cBuchungCOM
	{
		public int StapelNr { get; set; }
		public List<cBuchungszeileCOM> Buchungszeilen { get; set; } = new List<cBuchungszeileCOM>();
	}
}
