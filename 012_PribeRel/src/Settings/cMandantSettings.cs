/*
 * Keeps an in-memory list of typed settings for one Section and keeps it in step with the Settings
 * table of the client database. Callers first register every key with its default value, field
 * type and validity scope through the AddSetting methods. They then set the connection, Section,
 * BenutzerNr, MandantNr and Version and call LoadFromDB, which overwrites the registered defaults
 * with stored values and deletes stored rows that no longer fit. GetSetting and ChangeSetting work
 * only on registered keys: an unknown key gives a type default on read and is ignored on change.
 * SaveToDB writes only the entries whose Value differs from OldValue, updating the row of the
 * entry's scope or inserting one when no row matched.
 */
using QuavoLix;
using RalvaFen;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PribeRel.Settings
{
    public class cMandantSettings
    {
        /// <summary>
        /// Gültigkeit Benutzer und Mandant
        /// Benutzer = aktuell
        /// Mandant  = aktuell
        /// </summary>
        public enum enGueltigkeit
        {
            /// <summary>
            /// These numbers are stored in the Gueltigkeit column and compared on load, so
            /// renumbering them makes existing rows mismatch, and LoadFromDB then deletes those
            /// rows.
            /// </summary>
            SettingGueltigkeit_Benutzer_UND_Mandant = 1,
            /// <summary>
            /// Gültigkeit Benutzer und Mandant alle
            /// Benutzer = aktuell
            /// Mandant  = alle
            /// </summary>
            SettingGueltigkeit_Benutzer_UND_Mandant_alle = 2,
            /// <summary>
            /// Gültigkeit Benutzer und Mandant alle
            /// Benutzer = alle
            /// Mandant  = aktuell
            /// </summary>
            SettingGueltigkeit_Benutzer_alle_UND_Mandant = 3,
            /// <summary>
            /// Gültigkeit Benutzer und Mandant alle
            /// Benutzer = alle
            /// Mandant  = alle gültig
            /// </summary>
            SettingGueltigkeit_Benutzer_alle_UND_mandant_alle = 4
        }

        /// <summary>
        /// Stored by its number in the Feldtyp column and used in the UPDATE filter; it also
        /// decides how Value is converted on load and compared on save, so these numbers must stay
        /// stable.
        /// </summary>
        private enum enFeldtyp
        {
            FeldTyp_Bool = 1,
            FeldTyp_Int = 2,
            FeldTyp_Double = 3,
            FeldTyp_String = 4,
            FeldTyp_Date = 5,
        }

        /// <summary>
        /// One registered setting: Value is the current value and OldValue the value given at
        /// registration or last loaded, and SaveToDB writes the entry only when the two differ.
        /// </summary>
        private class tMySettings
        {
            public string? Key { get; set; }
            public object? Value { get; set; }
            public object? OldValue { get; set; }
            public enGueltigkeit Gueltigkeit { get; set; }
            public enFeldtyp FeldTyp { get; set; }
        }

        /// <summary>
        /// Every lookup takes the first entry whose Key equals the requested key exactly
        /// (case-sensitive), so if a key is added twice, Get, Change and LoadFromDB use only the
        /// first entry, while SaveToDB goes through both.
        /// </summary>
        private List<tMySettings> settings;

        /// <summary>
        /// Mandantendatenbank
        /// </summary>
        public string? Mandantdatenbank { get; set; }

        public string? MandantConnectionString { get; set; }
        public cConnection.enProvider Provider { get; set; }
        public string? Section { get; set; }

        /// <summary>
        /// These fill the Benutzer and Mandant columns according to the scope; a 0 in those columns
        /// stands for all users or all clients, so 0 should not be used here for a real user or
        /// client.
        /// </summary>
        public int BenutzerNr { get; set; }
        public int MandantNr { get; set; }

        /// <summary>
        /// Version der Einstellungen
        /// </summary>
        public int Version { get; set; }

        public cMandantSettings()
        {
            settings = new List<tMySettings>();
        }

        /// <summary>
/// add bool value
/// </summary>
/// <param name="key">Schlüssel</param>
/// <param name="value">Wert</param>
/// <param name="gueltigkeit">Gültigkeit</param>
        public void AddSetting_Bool(string key, bool value, enGueltigkeit gueltigkeit)
        {
            // Bool values are kept as the text "Wahr" or "Falsch", the same text that is written
            // to and read from the table, while OldValue here holds the bool itself.
            settings.Add(new tMySettings
            {
                Key = key,
                Value = (value ? "Wahr" : "Falsch"),
                OldValue = value,
                Gueltigkeit = gueltigkeit,
                FeldTyp = enFeldtyp.FeldTyp_Bool
            });
        }

/// <summary>
/// add date value
/// </summary>
/// <param name="key">Schlüssel</param>
/// <param name="value">Wert</param>
/// <param name="gueltigkeit">Gültigkeit</param>
        public void AddSetting_Date(string key, DateTime value, enGueltigkeit gueltigkeit)
        {
            // The date keeps its time part in memory, but SaveToDB writes a changed date only as
            // short date text.
            settings.Add(new tMySettings
            {
                Key = key,
                Value = value,
                OldValue = value,
                Gueltigkeit = gueltigkeit,
                FeldTyp = enFeldtyp.FeldTyp_Date
            });
        }

/// <summary>
/// add int value
/// </summary>
/// <param name="key">Schlüssel</param>
/// <param name="value">Wert</param>
/// <param name="gueltigkeit">Gültigkeit</param>
        public void AddSetting_Int(string key, int value, enGueltigkeit gueltigkeit)
        {
            settings.Add(new tMySettings
            {
                Key = key,
                Value = value,
                OldValue = value,
                Gueltigkeit = gueltigkeit,
                FeldTyp = enFeldtyp.FeldTyp_Int
            });
        }

/// <summary>
/// add double value
/// </summary>
/// <param name="key">schlüssel</param>
/// <param name="value">wert</param>
/// <param name="gueltigkeit">gültigkeit</param>
        public void AddSetting_Dbl(string key, double value, enGueltigkeit gueltigkeit)
        {
            settings.Add(new tMySettings
            {
                Key = key,
                Value = value,
                OldValue = value,
                Gueltigkeit = gueltigkeit,
                FeldTyp = enFeldtyp.FeldTyp_Double
            });
        }

/// <summary>
/// add string value
/// </summary>
/// <param name="key">schlüssel</param>
/// <param name="value">wert</param>
/// <param name="gueltigkeit">Gültigkeit</param>
        public void AddSetting_Str(string key, string value, enGueltigkeit gueltigkeit)
        {
            settings.Add(new tMySettings
            {
                Key = key,
                Value = value,
                OldValue = value,
                Gueltigkeit = gueltigkeit,
                FeldTyp = enFeldtyp.FeldTyp_String
            });
        }

        /// <summary>
        /// change bool value
        /// </summary>
        /// <param name="key">Schlüssel</param>
        /// <param name="value">Wert</param>
        public void ChangeSetting_Bool(string key, bool value)
        {
            // Only Value is replaced; OldValue keeps the registered or loaded value so SaveToDB
            // can detect the change, and a key that was never added is ignored without error.
            tMySettings? setting = settings.FirstOrDefault(x => x.Key.Equals(key));
            if (setting is not null)
            {
                setting.Value = (value ? "Wahr" : "Falsch"); 
            }
        }

        /// <summary>
        /// change date value
        /// </summary>
        /// <param name="key">Schlüssel</param>
        /// <param name="value">Wert</param>
        public void ChangeSetting_Date(string key, DateTime value)
        {
            // Without an earlier AddSetting_Date for this key nothing is stored, and later reads
            // return the fallback date of GetSetting_Date.
            tMySettings? setting = settings.FirstOrDefault(x => x.Key.Equals(key));
            if (setting is not null)
            {
                setting.Value = value;
            }
        }

        /// <summary>
        /// change int value
        /// </summary>
        /// <param name="key">Schlüssel</param>
        /// <param name="value">Wert</param>
        public void ChangeSetting_Int(string key, int value)
        {
            // An int is stored boxed in Value; SaveToDB compares it after conversion with
            // VarToInt.
            tMySettings? setting = settings.FirstOrDefault(x => x.Key.Equals(key));
            if (setting is not null)
            {
                setting.Value = value;
            }
        }

        /// <summary>
        /// change double value
        /// </summary>
        /// <param name="key">schlüssel</param>
        /// <param name="value">wert</param>
        public void ChangeSetting_Dbl(string key, double value)
        {
            // Any new double, even one that differs from the old value only in its last digit,
            // counts as a change in SaveToDB, because SaveToDB compares with ==.
            tMySettings? setting = settings.FirstOrDefault(x => x.Key.Equals(key));
            if (setting is not null)
            {
                setting.Value = value;
            }
        }

        /// <summary>
        /// change string value
        /// </summary>
        /// <param name="key">schlüssel</param>
        /// <param name="value">wert</param>
        public void ChangeSetting_Str(string key, string value)
        {
            // Strings are compared case-sensitively on save, so changing only the case of the text
            // causes a write.
            tMySettings? setting = settings.FirstOrDefault(x => x.Key.Equals(key));
            if (setting is not null)
            {
                setting.Value = value;
            }
        }

        /// <summary>
        /// get bool value
        /// </summary>
        /// <param name="key">Schlüssel</param>
        /// <returns>bool</returns>
        public bool GetSetting_Bool(string key)
        {
            tMySettings? setting = settings.FirstOrDefault(x => x.Key.Equals(key));
            if (setting is not null)
            {
                // True only for the exact text "Wahr"; "Falsch", any other text and an empty value
                // all give false.
                if (!cHelper.VarToString(setting.Value).Equals("Wahr"))
                {
                    return false;
                }
                return true;
            }
            // A missing key gives false, the same result as a stored "Falsch", so callers cannot
            // tell the two apart.
            return false;
        }

        /// <summary>
        /// get date value
        /// </summary>
        /// <param name="key">Schlüssel</param>
        /// <returns>Datum</returns>
        public DateTime GetSetting_Date(string key)
        {
            tMySettings? setting = settings.FirstOrDefault(x => x.Key.Equals(key));
            if (setting is not null)
            {
                return cHelper.VarToDate(setting.Value);
            }
            // For a key that was never added, the result is the OLE Automation base date (OADate
            // 0), not DateTime.MinValue, so a check for "unset" has to compare with that value.
            return DateTime.FromOADate(0);
        }

        /// <summary>
        /// get int value
        /// </summary>
        /// <param name="key">Schlüssel</param>
        /// <returns>int</returns>
        public int GetSetting_Int(string key)
        {
            tMySettings? setting = settings.FirstOrDefault(x => x.Key.Equals(key));
            if (setting is not null)
            {
                return cHelper.VarToInt(setting.Value);
            }
            // A missing key and a stored 0 look the same to the caller.
            return 0;
        }

        /// <summary>
        /// get double value
        /// </summary>
        /// <param name="key">Schlüssel</param>
        /// <returns>double</returns>
        public double GetSetting_Dbl(string key)
        {
            tMySettings? setting = settings.FirstOrDefault(x => x.Key.Equals(key));
            if (setting is not null)
            {
                return cHelper.VarToDbl(setting.Value);
            }
            // As with ints, a missing key and a stored 0.0 cannot be told apart.
            return 0.0;
        }

        /// <summary>
        /// get string value
        /// </summary>
        /// <param name="key">Schlüssel</param>
        /// <returns>string</returns>
        public string GetSetting_Str(string key)
        {
            tMySettings? setting = settings.FirstOrDefault(x => x.Key.Equals(key));
            if (setting is not null)
            {
                return cHelper.VarToString(setting.Value);
            }
            // A missing key gives an empty string, the same as a stored empty text.
            return String.Empty;
        }

        /// <summary>
        /// save settings
        /// </summary>
        public void SaveToDB()
        {
            cConnection? conn = null;

            using (conn = new cConnection(Provider, MandantConnectionString))
            {
                conn.Open();

                foreach (tMySettings setting in settings)
                {
                    // Starts as changed; each case clears the flag when old and new values are
                    // equal after conversion to the field type.
                    bool valueHasChanged = true;

                    switch (setting.FeldTyp)
                    {
                        case enFeldtyp.FeldTyp_String:
                            // OldValue is converted to text and compared exactly with Value, so a
                            // difference in case alone counts as a change.
                            if (cHelper.VarToString(setting.OldValue).Equals(setting.Value))
                            {
                                valueHasChanged = false;
                            }
                            break;
                        case enFeldtyp.FeldTyp_Bool:
                            // Both sides go through VarToString, so the text loaded from the table
                            // and the "Wahr"/"Falsch" set by ChangeSetting_Bool are compared as
                            // text.
                            if (cHelper.VarToString(setting.OldValue).Equals(cHelper.VarToString(setting.Value)))
                            {
                                valueHasChanged = false;
                            }
                            break;
                        case enFeldtyp.FeldTyp_Double:
                            // Doubles are compared with ==, so any difference, however small,
                            // causes a write.
                            if (cHelper.VarToDbl(setting.OldValue) == cHelper.VarToDbl(setting.Value))
                            {
                                valueHasChanged = false;
                            }
                            break;
                        case enFeldtyp.FeldTyp_Int:
                            if (cHelper.VarToInt(setting.OldValue) == cHelper.VarToInt(setting.Value))
                            {
                                valueHasChanged = false;
                            }
                            break;
                        case enFeldtyp.FeldTyp_Date:
                            // Both sides are converted with VarToDate before the comparison, so a
                            // date loaded from text and a DateTime set by ChangeSetting_Date can
                            // be compared.
                            if (cHelper.VarToDate(setting.Value) == cHelper.VarToDate(setting.OldValue))
                            {
                                valueHasChanged = false;
                            }
                            break;
                    }
                    if (valueHasChanged)
                    {
                        int rows = 0;

                        // An empty clause comes only from a Gueltigkeit outside the four defined
                        // values, and such a setting is then skipped without any write.
                        string sql = getsqlUpdateGueltigkeit(setting.Gueltigkeit);

                        if (!string.IsNullOrEmpty(sql))
                        {
                            // A row counts as the same setting only when section, key, scope
                            // columns, field type, version and validity all match; if any of these
                            // differs, no row is updated and the insert below adds a new one.
                            using (cCommand command = new cCommand("UPDATE Settings SET Wert=@Wert WHERE Abschnitt=@Abschnitt AND Schluessel=@Schluessel AND " + sql + " AND Feldtyp=@Feldtyp AND Version=@Version AND Gueltigkeit=@Gueltigkeit", conn))
                            {
                                if (setting.FeldTyp == enFeldtyp.FeldTyp_Date)
                                {
                                    // Dates are written as the short date text of the current
                                    // culture, and LoadFromDB reads them back through VarToDate.
                                    command.Parameters.Add(new cParameter("@Wert", cHelper.VarToDate(setting.Value).ToShortDateString()));
                                }
                                else
                                {
                                    command.Parameters.Add(new cParameter("@Wert", setting.Value!));
                                }
                                command.Parameters.Add(new cParameter("@Abschnitt", Section!));
                                command.Parameters.Add(new cParameter("@Schluessel", setting.Key!));
                                command.Parameters.Add(new cParameter("@Feldtyp", (int)setting.FeldTyp));
                                command.Parameters.Add(new cParameter("@Version", Version));
                                command.Parameters.Add(new cParameter("@Gueltigkeit", (int)setting.Gueltigkeit));
                                rows = command.ExecuteNonQuery();
                            }

                            // No row was updated, so a new one is inserted with scope numbers that
                            // match the clause used in the UPDATE, and the next save will find it.
                            if (rows == 0)
                            {
                                // Value not exists
                                int benutzerNr = 0;
                                int mandantNr = 0;

                                // Both numbers start at 0 and are replaced by the case that
                                // matches the scope; for example, BenutzerNr 5 and MandantNr 3
                                // with Benutzer_UND_Mandant_alle give benutzerNr 5 and mandantNr
                                // 0.
                                getsqlInsertGueltigkeit(setting.Gueltigkeit, ref benutzerNr, ref mandantNr);

                                using (cCommand command = new cCommand("INSERT INTO Settings (Abschnitt, Schluessel, Wert, Benutzer, Mandant, Version, Feldtyp, Gueltigkeit) VALUES (@Abschnitt, @Schluessel, @Wert, @Benutzer, @Mandant, @Version, @Feldtyp, @Gueltigkeit)", conn))
                                {
                                    command.Parameters.Add(new cParameter("@Abschnitt", Section!));
                                    command.Parameters.Add(new cParameter("@Schluessel", setting.Key!));
                                    command.Parameters.Add(new cParameter("@Wert", setting.Value!));
                                    command.Parameters.Add(new cParameter("@Benutzer", benutzerNr));
                                    command.Parameters.Add(new cParameter("@Mandant", mandantNr));
                                    command.Parameters.Add(new cParameter("@Version", Version));
                                    command.Parameters.Add(new cParameter("@Feldtyp", (int)setting.FeldTyp));
                                    command.Parameters.Add(new cParameter("@Gueltigkeit", (int)setting.Gueltigkeit));
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }

                conn.Close();
            }
        }

        /// <summary>
        /// hole sql update statement der gültigkeit
        /// </summary>
        /// <param name="gueltigkeit"></param>
        /// <returns></returns>
        private string getsqlUpdateGueltigkeit(enGueltigkeit gueltigkeit)
        {
            // Builds the WHERE fragment that picks the scope columns; 0 means all. For example,
            // BenutzerNr 5, MandantNr 3 and Benutzer_alle_UND_Mandant give "(Benutzer = 0 AND
            // Mandant = 3)". The values are ints, so only digits are concatenated.
            switch (gueltigkeit)
            {
                case enGueltigkeit.SettingGueltigkeit_Benutzer_UND_Mandant:
                    return "(Benutzer=" + BenutzerNr + " AND Mandant=" + MandantNr + ")";

                case enGueltigkeit.SettingGueltigkeit_Benutzer_UND_Mandant_alle:
                    return "(Benutzer=" + BenutzerNr + " AND Mandant=0)";

                case enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant:
                    return "(Benutzer = 0 AND Mandant = " + MandantNr + ")";

                case enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_mandant_alle:
                    return "(Benutzer=0 AND Mandant=0)";

                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// hole sql insert statement der gültigkeit
        /// </summary>
        /// <param name="gueltigkeit"></param>
        /// <returns></returns>
        private void getsqlInsertGueltigkeit(enGueltigkeit gueltigkeit, ref int benutzerNr, ref int mandantNr)
        {
            // Must stay in step with getsqlUpdateGueltigkeit; otherwise an inserted row would not
            // match the next UPDATE, and every save of a changed value would add another row.
            switch (gueltigkeit)
            {
                case enGueltigkeit.SettingGueltigkeit_Benutzer_UND_Mandant:
                    benutzerNr = BenutzerNr;
                    mandantNr = MandantNr;
                    break;

                case enGueltigkeit.SettingGueltigkeit_Benutzer_UND_Mandant_alle:
                    benutzerNr = BenutzerNr;
                    mandantNr = 0;
                    break;

                case enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant:
                    benutzerNr = 0;
                    mandantNr = MandantNr;
                    break;

                case enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_mandant_alle:
                    benutzerNr = 0;
                    mandantNr = 0;
                    break;
            }
        }

        /// <summary>
        /// lade settings
        /// </summary>
        public void LoadFromDB()
        {
            cConnection? conn = null;

            // Row numbers are collected while reading and deleted only after the reader is closed,
            // because the deletes use the same connection.
            List<int> settings2delete = new List<int>();

            using (conn = new cConnection(Provider, MandantConnectionString))
            {
                conn.Open();

                // Gültigkeit Benutzer und Mandant 
                // Benutzer = aktuell
                // Mandant  = aktuell

                // ODER 

                // Gültigkeit Benutzer und Mandant alle
                // Benutzer = aktuell
                // Mandant  = alle

                // ODER

                // Gültigkeit Benutzer und Mandant alle
                // Benutzer = alle
                // Mandant  = aktuell

                // ODER

                // Gültigkeit Benutzer und Mandant alle
                // Benutzer = alle
                // Mandant  = alle gültig

                using (cCommand command = new cCommand("SELECT * FROM Settings WHERE Abschnitt=@Abschnitt AND ((Benutzer=@Benutzer AND Mandant=@Mandant) OR (Benutzer=0 AND Mandant=0) OR (Benutzer=0 AND Mandant=@Mandant1) OR (Benutzer=@Benutzer1 AND Mandant=0))", conn))
                {
                    // Benutzer and Mandant are each passed twice under different names, so every
                    // placeholder in the query has its own parameter.
                    command.Parameters.Add(new cParameter("@Abschnitt", Section!));
                    command.Parameters.Add(new cParameter("@Benutzer", BenutzerNr));
                    command.Parameters.Add(new cParameter("@Mandant", MandantNr));
                    command.Parameters.Add(new cParameter("@Mandant1", MandantNr));
                    command.Parameters.Add(new cParameter("@Benutzer1", BenutzerNr));
                    System.Data.Common.DbDataReader datareader = command.ExecuteReader();

                    while (datareader.Read())
                    {
                        // Rows of any other Version are deleted, so raising Version drops all
                        // stored values of this section at the next load, across all four scopes
                        // the query returns.
                        if (cHelper.VarToInt(datareader["Version"]) == Version)
                        {
                            // aktuelle Version
                            string key = cHelper.VarToString(datareader["Schluessel"]);

                            tMySettings? setting = settings.FirstOrDefault(x => x.Key.Equals(key));

                            if (setting is null)
                            {
                                // A row whose key was not registered before the load is deleted,
                                // so keys must be added before LoadFromDB, or their stored values
                                // are lost.
                                settings2delete.Add(cHelper.VarToInt(datareader["Nr"]));
                            }
                            else
                            {
                                // A row stored under a different validity from the registered one
                                // is deleted as well; for example, a key now registered with scope
                                // 2 removes its old scope-1 row. If several rows pass, the last
                                // row read sets the value.
                                if (cHelper.VarToInt(datareader["Gueltigkeit"]) == (int)setting.Gueltigkeit)
                                {
                                    // Value and OldValue receive the same converted value, so a
                                    // loaded setting counts as unchanged until a ChangeSetting
                                    // call.
                                    switch (setting.FeldTyp)
                                    {
                                        case enFeldtyp.FeldTyp_Bool:
                                            // Bools stay as text here, matching the
                                            // "Wahr"/"Falsch" that AddSetting_Bool and
                                            // ChangeSetting_Bool store.
                                            setting.Value = cHelper.VarToString(datareader["Wert"]);
                                            setting.OldValue = cHelper.VarToString(datareader["Wert"]);
                                            break;
                                        case enFeldtyp.FeldTyp_Date:
                                            setting.Value = cHelper.VarToDate(datareader["Wert"]);
                                            setting.OldValue = cHelper.VarToDate(datareader["Wert"]);
                                            break;
                                        case enFeldtyp.FeldTyp_Double:
                                            setting.Value = cHelper.VarToDbl(datareader["Wert"]);
                                            setting.OldValue = cHelper.VarToDbl(datareader["Wert"]);
                                            break;
                                        case enFeldtyp.FeldTyp_Int:
                                            setting.Value = cHelper.VarToInt(datareader["Wert"]);
                                            setting.OldValue = cHelper.VarToInt(datareader["Wert"]);
                                            break;
                                        case enFeldtyp.FeldTyp_String:
                                            setting.Value = cHelper.VarToString(datareader["Wert"]);
                                            setting.OldValue = cHelper.VarToString(datareader["Wert"]);
                                            break;
                                    }
                                }
                                else
                                {
                                    settings2delete.Add(cHelper.VarToInt(datareader["Nr"]));
                                }
                            }
                        }
                        else
                        {
                            settings2delete.Add(cHelper.VarToInt(datareader["Nr"]));
                        }
                    }
                    datareader.Close();
                }

                // Each collected row is removed on its own, by its Nr.
                foreach (int nr in settings2delete)
                {
                    using (cCommand command = new cCommand("DELETE FROM Settings WHERE Nr=@Nr", conn))
                    {
                        command.Parameters.Add(new cParameter("@Nr", nr));
                        command.ExecuteNonQuery();
                    }
                }

                conn.Close();
            }
        }
    }
}
