using System.Runtime.InteropServices;
using Microsoft.Win32;
using QuavoLix;

namespace WinFibuCOM
{
	/// <summary>
	/// What the accounting program was last started with, so that a host can set up cWinFibuCOM
	/// the same way: the database mode, the databases and the company and fiscal year in use.
	/// </summary>
	[ComVisible(true),
	Guid("379C7A45-350D-4165-B93F-134816F41CFA"),
	ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
	public class cFibuStartinfoCOM
	{
		const string schluessel = @"Software\VB and VBA Program Settings\Win1A-FiBu\Einstellungen";

		public bool SQLServerBetrieb { get; set; }
		public string SQLServer { get; set; }
		public string SQLDatenbank { get; set; }
		public string AccessMandantendatenbank { get; set; }
		public string AccessProgrammdatenbank { get; set; }
		public int MandantNr { get; set; }
		public int SQLWirtschaftsjahrNr { get; set; }

		/// <summary>
		/// Reads the start settings from the program's settings key of the current user. Without
		/// the key every value keeps its default.
		/// </summary>
		public void Laden()
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(schluessel, false))
			{
				if (key == null)
				{
					return;
				}

				SQLServerBetrieb = cHelper.VarToBool(key.GetValue("SQLServerBetrieb"));
				SQLServer = cHelper.VarToString(key.GetValue("SQLServer"));
				SQLDatenbank = cHelper.VarToString(key.GetValue("SQLDatenbank"));
				AccessMandantendatenbank = cHelper.VarToString(key.GetValue("AccessMandantendatenbank"));
				AccessProgrammdatenbank = cHelper.VarToString(key.GetValue("AccessProgrammdatenbank"));
				MandantNr = cHelper.VarToInt(key.GetValue("MandantNr"));
				SQLWirtschaftsjahrNr = cHelper.VarToInt(key.GetValue("SQLWirtschaftsjahrNr"));
			}
		}
	}
}
