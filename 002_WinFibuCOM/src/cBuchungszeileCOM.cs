using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace WinFibuCOM
{
	/// <summary>
	/// One line of a cBuchungCOM; accounts are given by their account number.
	/// </summary>
	[ComVisible(true),
	Guid("8E98C9EF-E0B2-4ED0-AB14-A47240194FEA"),
	ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
	public class cBuchungszeileCOM
	{
		public string Sollkonto { get; set; }
		public string Habenkonto { get; set; }
		public DateTime Belegdatum { get; set; }
		public string Belegkreis { get; set; }
		public string Belegnummer { get; set; }
		public string Buchungstext { get; set; }
		public double Betrag { get; set; }
		public bool SteuersatzGesetzt { get; set; }
		public double Steuersatz { get; set; }
		public List<cKostenaufteilungCOM> Kostenaufteilungen { get; set; } = new List<cKostenaufteilungCOM>();
	}
}
