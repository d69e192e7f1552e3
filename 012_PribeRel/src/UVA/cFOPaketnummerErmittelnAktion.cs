/*
 * Produces a package number by incrementing a counter stored in the Mandant settings, adding it to
 * the current OLE Automation date value rounded by cHelper.Round, and saving the counter back.
 */
using QuavoLix;
using System;
using PribeRel.Settings;
using RalvaFen;

namespace PribeRel.UVA
{
	public sealed class cFOPaketnummerErmittelnAktion
	{
		public string FOPaketnummerErmitteln(string mandantconnectionstring, cConnection.enProvider provider)
		{
			cMandantSettings s = new cMandantSettings();
			s.MandantConnectionString = mandantconnectionstring;
			s.Provider = provider;
			s.Section = "FOPaketNr";
			s.Version = 1;
			// The counter is registered with default 0 before loading, so the first call adds 1. A
			// rounded date of 45000 with a stored 7 gives "45008".
			s.AddSetting_Int("PaketNr", 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_mandant_alle);
			s.LoadFromDB();

			int paketnr = s.GetSetting_Int("PaketNr");
			paketnr++;

			string rslt = (cHelper.Round(DateTime.Now.ToOADate(), 0) + paketnr).ToString();
			s.ChangeSetting_Int("PaketNr", paketnr);
			s.SaveToDB();

			return rslt;
		}
	}
}
