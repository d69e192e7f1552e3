using System;
using System.Runtime.InteropServices;

namespace WinFibuCOM
{
	[ComVisible(true),
	Guid("C4AC99BE-7E6C-4A05-8E32-C09F8B392E23"),
	ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
	public class cWirtschaftsjahrCOM
	{
		public DateTime Von { get; set; }
		public DateTime Bis { get; set; }
		public string AccessDatenbank { get; set; }
		public int SQLServerbetriebWirtschaftsjahrNr { get; set; }
	}
}
