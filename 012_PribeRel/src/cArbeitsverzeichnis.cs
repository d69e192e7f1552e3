/*
 * Keeps the working-directory settings for each Mandant, stores them as a JSON list in a fixed
 * file under the user's local application data, and builds concrete folder paths from them.
 * Speichern and Laden each read the whole list and match entries by Mandant. Only properties
 * marked JsonProperty are stored, so the private fiscal-year string is never written. The
 * constructors fill that year string from a date, from the database via wirtschaftsjahrErmitteln,
 * or leave it empty. VerzeichnisErmitteln then joins Basisverzeichnis, the optional year folder
 * and one named subfolder property, and creates missing folders along the way.
 */
using QuavoLix;
using Newtonsoft.Json;
using RalvaFen;
using System.IO;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;


namespace PribeRel
{
    /// <summary>
    /// OptIn means only members with JsonProperty are serialized, so a new setting without the
    /// attribute is lost on save; Laden must also copy any new setting explicitly.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public sealed class cArbeitsverzeichnis
    {
        /// <summary>
        /// Laden sets this to false when the file is missing or no saved entry matches the Mandant;
        /// VerzeichnisErmitteln does not check it.
        /// </summary>
        [JsonProperty]
        public bool Verwenden { get; set; }

        [JsonProperty]
        public string Basisverzeichnis { get; set; }

        [JsonProperty]
        public string EigenimportExport { get; set; }
        [JsonProperty]
        public string Datenimport { get; set; }

        [JsonProperty]
        public string Bankenschnittstelle { get; set; }

        [JsonProperty]
        public string Auswertungsexport { get; set; }

        [JsonProperty]
        public string UVAZM { get; set; }

        [JsonProperty]
        public string SonstigeSteuererklaerungen { get; set; }

        [JsonProperty]
        public string Fremdbuchhaltung { get; set; }

        [JsonProperty]
        public string HOGAST { get; set; }

        [JsonProperty]
        public string Dokumentenverwaltung { get; set; }

        /// <summary>
        /// Key of an entry in the saved list: Speichern replaces entries by this number and Laden
        /// looks them up by it.
        /// </summary>
        [JsonProperty]
        public int Mandant { get; set; }

        /// <summary>
        /// When true and a year is known, VerzeichnisErmitteln puts a folder named after the year
        /// between Basisverzeichnis and the subfolder.
        /// </summary>
        [JsonProperty]
        public bool WirtschaftsjahrUnterordner { get; set; }

        /// <summary>
        /// Year as text, such as "2023", or empty when unknown; an empty value turns the year
        /// folder off even if WirtschaftsjahrUnterordner is true.
        /// </summary>
        private string wirtschaftsjahr = string.Empty;

        /// <summary>
        /// A null wj is not rejected; it is passed on as a null number.
        /// </summary>
        public cArbeitsverzeichnis(string connectionstring, cConnection.enProvider provider, cWirtschaftsjahr wj)
        {
            int? wjNr = null;
            if (wj != null)
            {
                wjNr = wj.Nr;
            }
            wirtschaftsjahrErmitteln(connectionstring, provider, wjNr);
        }
                
        public cArbeitsverzeichnis(string connectionstring, cConnection.enProvider provider, int? wj)
        {
            wirtschaftsjahrErmitteln(connectionstring, provider, wj);
        }

        /// <summary>
        /// Only the year of the end date is kept, so 31.12.2023 gives "2023".
        /// </summary>
        public cArbeitsverzeichnis(DateTime einstellungBis)
        {
            this.wirtschaftsjahr = einstellungBis.Year.ToString();
        }

        /// <summary>
        /// Used when no year is available; Json.NET also uses this public parameterless constructor
        /// when Laden and Speichern read the list back.
        /// </summary>
        public cArbeitsverzeichnis()
        {
            this.wirtschaftsjahr = string.Empty;
        }

        /// <summary>
        /// For Access, Bis is read from the Einstellungen table and wj is ignored; for other
        /// providers it is read from the Wirtschaftsjahre row whose Nr is wj. In both cases only
        /// the year of that date is kept.
        /// </summary>
        private void wirtschaftsjahrErmitteln(string connectionstring, cConnection.enProvider provider, int? wj)
        {
            try
            {
                if (provider == cConnection.enProvider.Access)
                {
                    using (cConnection conn = new cConnection(provider, connectionstring))
                    {
                        conn.Open();
                        using (cCommand cmd = new cCommand("SELECT Bis FROM Einstellungen", conn))
                        {
                            this.wirtschaftsjahr = cHelper.VarToDate(cmd.ExecuteScalar()).Year.ToString();
                        }
                    }
                }
                else
                {
                    using (cConnection conn = new cConnection(provider, connectionstring))
                    {
                        conn.Open();
                        using (cCommand cmd = new cCommand("SELECT Bis FROM Wirtschaftsjahre WHERE Nr=@Nr", conn))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(wj)));
                            this.wirtschaftsjahr = cHelper.VarToDate(cmd.ExecuteScalar()).Year.ToString();
                        }
                    }
                }
            }
            catch
            {
                // Any failure in connecting, querying or converting leaves the year empty instead
                // of throwing, so later paths fall back to Basisverzeichnis plus subfolder.
                this.wirtschaftsjahr = string.Empty;
            }
        }
        /// <summary>
        /// subverzeichnis names one of this class's public properties, and that property's value is
        /// the folder name. Example: Basisverzeichnis "C:\Daten", year "2023",
        /// WirtschaftsjahrUnterordner true, Datenimport "Import" and subverzeichnis "Datenimport"
        /// give "C:\Daten\2023\Import".
        /// </summary>
        public string VerzeichnisErmitteln(string subverzeichnis)
        {
            string ergebnis;
            ergebnis = this.Basisverzeichnis;
            if (this.WirtschaftsjahrUnterordner && !string.IsNullOrEmpty(this.wirtschaftsjahr))
            {
                ergebnis = Path.Combine(ergebnis, this.wirtschaftsjahr);
                // Creating the year folder is not guarded, so a failure here reaches the caller,
                // unlike a failure for the subfolder below.
                if (!Directory.Exists(ergebnis)) { Directory.CreateDirectory(ergebnis); }
            }
            // The lookup matches the exact, case-sensitive property name; an unknown name returns
            // the base path, including any year folder.
            PropertyInfo p = this.GetType().GetProperty(subverzeichnis);
            if (p == null) { return ergebnis; }
            // Path.Combine returns the second part unchanged when it is rooted, so an absolute
            // subfolder value replaces the base path.
            var unterverzeichnis = Path.Combine(ergebnis, cHelper.VarToString(p.GetValue(this, null)));
            if (!Directory.Exists(unterverzeichnis))
            {
                try
                {
                    Directory.CreateDirectory(unterverzeichnis);
                }
                catch
                {
                    // The fallback is the plain Basisverzeichnis, without the year folder, even if
                    // the year folder was used above.
                    return this.Basisverzeichnis;
                }
            }
            return unterverzeichnis;
        }

        public void Speichern()
        {
            // Laden builds the same path, and the two must stay identical.
            string datei = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Win1A-FiBu", "Arbeitsverzeichnisse.json");
            var l = new List<cArbeitsverzeichnis>();
            if (File.Exists(datei))
            {
                try
                {
                    using (FileStream fs = new FileStream(datei, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (StreamReader d = new StreamReader(fs))
                        {
                            // An unreadable or corrupt file is ignored and the list starts empty,
                            // so this save rewrites the file with only this entry.
                            l = JsonConvert.DeserializeObject<List<cArbeitsverzeichnis>>(d.ReadToEnd()) ?? new List<cArbeitsverzeichnis>();
                        }
                    }
                }
                catch
                {
                }
            }
            // Only the first entry with the same Mandant is removed; this entry is appended at the
            // end, so the list order changes on every save.
            var match = l.Find(x => x.Mandant.Equals(this.Mandant));
            if (match == null)
            {
                l.Add(this);
            }
            else
            {
                l.Remove(match);
                l.Add(this);
            }

            JsonSerializer serializer = new JsonSerializer();
            serializer.Formatting = Formatting.Indented;
            serializer.TypeNameHandling = TypeNameHandling.All;
            // File.Delete does nothing when the file is absent; the CreateNew mode below requires
            // that no file exists.
            File.Delete(datei);
            using (FileStream fs = new FileStream(datei, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read))
            {
                // The true argument makes the writer put a UTF-8 byte order mark at the start of
                // the file.
                Encoding utf8WithBom = new UTF8Encoding(true);
                using (StreamWriter sw = new StreamWriter(fs, utf8WithBom))
                {
                    using (JsonWriter writer = new JsonTextWriter(sw))
                    {
                        serializer.Serialize(writer, l);
                    }
                }
            }
        }

        public void Laden(int mandant)
        {
            string datei = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Win1A-FiBu", "Arbeitsverzeichnisse.json");
            // A missing file means there are no saved settings: only Verwenden is switched off,
            // and the other properties keep their current values.
            if (!File.Exists(datei))
            {
                this.Verwenden = false;
                return;
            }
            List<cArbeitsverzeichnis> l = null;
            try
            {
                using (FileStream fs = new FileStream(datei, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (StreamReader d = new StreamReader(fs))
                    {
                        l = JsonConvert.DeserializeObject<List<cArbeitsverzeichnis>>(d.ReadToEnd());
                    }
                }
            }
            catch
            {
            }
            // If the file could not be read or parsed, l stays null and nothing on this object
            // changes, not even Verwenden.
            if (l != null)
            {
                var found = l.Where(f => f.Mandant.Equals(mandant)).FirstOrDefault();
                if (found != null)
                {
                    Verwenden = found.Verwenden;
                    Basisverzeichnis = found.Basisverzeichnis;
                    this.WirtschaftsjahrUnterordner = found.WirtschaftsjahrUnterordner;
                    EigenimportExport = found.EigenimportExport;
                    Bankenschnittstelle = found.Bankenschnittstelle;
                    Auswertungsexport = found.Auswertungsexport;
                    SonstigeSteuererklaerungen = found.SonstigeSteuererklaerungen;
                    UVAZM = found.UVAZM;
                    Datenimport = found.Datenimport;
                    Fremdbuchhaltung = found.Fremdbuchhaltung;
                    this.HOGAST = found.HOGAST;
                    this.Dokumentenverwaltung = found.Dokumentenverwaltung;
                    // The filter above guarantees that the argument equals found.Mandant.
                    this.Mandant = mandant;
                }
                else
                {
                    // Only Verwenden is reset; directories set earlier on this object remain.
                    this.Verwenden = false;
                }
            }
        }

    }
}
