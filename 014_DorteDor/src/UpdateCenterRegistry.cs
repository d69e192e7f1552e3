using System;
using Microsoft.Win32;

namespace DorteDor
{
	/// <summary>
	/// Einstellungen der Update-Suche in der Registry (HKCU\Software\manager-software\UpdateCenter):
	/// "AutomaticSearch" ("1" automatisch, "0" manuell) und "SearchTime" (Index des Suchintervalls).
	/// </summary>
	public static class UpdateCenterRegistry
	{
		private const string KeyPath = @"Software\manager-software\UpdateCenter";

		/// <summary>
		/// Legt den Schlüssel mit den Standardwerten an, wenn er oder ein Wert fehlt.
		/// </summary>
		public static void CheckRegistry()
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
			{
				if (key.GetValue("AutomaticSearch") == null)
					key.SetValue("AutomaticSearch", "1");
				if (key.GetValue("SearchTime") == null)
					key.SetValue("SearchTime", "0");
			}
		}

		public static string GetAutomticSearch()
		{
			return getValue("AutomaticSearch");
		}

		public static string GetSearchTime()
		{
			return getValue("SearchTime");
		}

		public static void SetAutomaticSearch(string value)
		{
			setValue("AutomaticSearch", value);
		}

		public static void SetSearchTime(string value)
		{
			setValue("SearchTime", value);
		}

		private static string getValue(string name)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath, false))
			{
				return key == null ? string.Empty : Convert.ToString(key.GetValue(name, string.Empty));
			}
		}

		private static void setValue(string name, string value)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
			{
				key.SetValue(name, value);
			}
		}
	}
}
