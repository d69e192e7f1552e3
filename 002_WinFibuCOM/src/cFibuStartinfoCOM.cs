using System;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace WinFibuCOM
{
	/// <summary>
	/// How the accounting was last started on this machine: SQL Server or Access mode, the
	/// server and database or the Access files, and the company and fiscal year that were open.
	/// A host reads it to set up cWinFibuCOM the same way. It is kept in Startinfo.json in the
	/// accounting's per-user folder, next to Arbeitsverzeichnisse.json.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class cFibuStartinfoCOM
	{
		[JsonProperty]
		public bool SQLServerBetrieb { get; set; }
		[JsonProperty]
		public string SQLServer { get; set; }
		[JsonProperty]
		public string SQLDatenbank { get; set; }
		[JsonProperty]
		public string AccessProgrammdatenbank { get; set; }
		[JsonProperty]
		public string AccessMandantendatenbank { get; set; }
		[JsonProperty]
		public int MandantNr { get; set; }
		[JsonProperty]
		public int SQLWirtschaftsjahrNr { get; set; }
		[JsonProperty]
		public string Systembenutzer { get; set; }

		/// <summary>
		/// False when the accounting has not been started here yet (no start info stored).
		/// </summary>
		public bool Vorhanden { get; set; }

		public static string Datei
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Win1A-FiBu", "Startinfo.json"); }
		}

		/// <summary>
		/// Reads the stored start info; without a file everything stays empty and Vorhanden false.
		/// </summary>
		public void Laden()
		{
			Vorhanden = File.Exists(Datei);
			if (Vorhanden)
				JsonConvert.PopulateObject(File.ReadAllText(Datei), this);
		}
	}
}
