/*
 * Holds process-wide project metadata (name, company, version, file path, development mode) as
 * static members with lazy caches. When VB6Projekt holds an object, each getter reads the matching
 * property from it by name through reflection. Otherwise it falls back to the entry assembly's
 * name, file version info and location. Found values stay in the private fields, so VB6Projekt
 * must be assigned before the first read, and a setter overrides either source. Lookup exceptions
 * in these getters are swallowed and leave the cache unfilled, so the next read tries again.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork
{
    public static class cProjekt
    {
        /// <summary>
        /// Testweiser Start des Projektes.
        /// </summary>
        public static void Test()
        {
        }

        /// <summary>
        /// Projektbezeichnung
        /// </summary>
        public static string Bezeichnung
        {
            get
            {
                // The lookup runs only while the cache counts as empty; a failed lookup leaves it
                // empty, so the next read repeats the reflection call.
                if (_Bezeichnung.IsNullOrEmpty())
                {
                    try
                    {
                        if (VB6Projekt != null) _Bezeichnung = (string)VB6Projekt.GetType().InvokeMember("Bezeichnung", System.Reflection.BindingFlags.GetProperty, null, VB6Projekt, null);
                        else if (System.Reflection.Assembly.GetEntryAssembly() != null) _Bezeichnung = System.Reflection.Assembly.GetEntryAssembly().GetName().Name;
                    }
                    catch (Exception) { }
                }
                return _Bezeichnung;
            }
            set => _Bezeichnung = value;
        }

        /// <summary>
        /// Firmenname
        /// </summary>
        public static string Firma
        {
            get
            {
                if (_Firma.IsNullOrEmpty())
                {
                    try
                    {
                        if (VB6Projekt != null) _Firma = (string)VB6Projekt.GetType().InvokeMember("Firma", System.Reflection.BindingFlags.GetProperty, null, VB6Projekt, null);
                        else if (System.Reflection.Assembly.GetEntryAssembly() != null) _Firma = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetEntryAssembly().Location).CompanyName;
                    }
                    catch (Exception) { }
                }
                return _Firma;
            }
            set => _Firma = value;
        }

        /// <summary>
        /// Versionsnummer
        /// </summary>
        public static Version Version
        {
            get
            {
                // The default Version() is 0.0, so Major 0 marks the cache as unfilled, and a real
                // version with major 0 is looked up again on every read.
                if (_Version.Major == 0)
                {
                    try
                    {
                        if (VB6Projekt != null)
                        {
                            int iMajor = (int)VB6Projekt.GetType().InvokeMember("Major", System.Reflection.BindingFlags.GetProperty, null, VB6Projekt, null);
                            int iMinor = (int)VB6Projekt.GetType().InvokeMember("Minor", System.Reflection.BindingFlags.GetProperty, null, VB6Projekt, null);
                            int iRevision = (int)VB6Projekt.GetType().InvokeMember("Revision", System.Reflection.BindingFlags.GetProperty, null, VB6Projekt, null);
                            int iBuild = (int)VB6Projekt.GetType().InvokeMember("Build", System.Reflection.BindingFlags.GetProperty, null, VB6Projekt, null);
                            // System.Version takes major, minor, build, revision in that order, so
                            // the VB6 Build value goes third and Revision fourth.
                            _Version = new Version(iMajor, iMinor, iBuild, iRevision);
                        }
                        else if (System.Reflection.Assembly.GetEntryAssembly() != null)
                            _Version = new Version(System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetEntryAssembly().Location).FileVersion);
                    }
                    catch (Exception) { }
                }
                return _Version;
            }
            set => _Version = value;
        }

        /// <summary>
        /// Pfadangabe der Projektdatei
        /// </summary>
        public static string Datei
        {
            get
            {
                if (_Datei.IsNullOrEmpty())
                {
                    try
                    {
                        if (VB6Projekt != null)
                        {
                            _Datei = (string)VB6Projekt.GetType().InvokeMember("DateiPfad", System.Reflection.BindingFlags.GetProperty, null, VB6Projekt, null);
                            // DateiPfad and DateiName are joined by plain concatenation with no
                            // separator added, so "C:\Proj\" plus "App.vbp" yields
                            // "C:\Proj\App.vbp" only when DateiPfad ends with a backslash.
                            _Datei += (string)VB6Projekt.GetType().InvokeMember("DateiName", System.Reflection.BindingFlags.GetProperty, null, VB6Projekt, null);
                        }
                        else if (System.Reflection.Assembly.GetEntryAssembly() != null) _Datei = System.Reflection.Assembly.GetEntryAssembly().Location;
                        else _Datei = AppDomain.CurrentDomain.FriendlyName;
                    }
                    catch (Exception) { }
                }
                // DateiName and Pfad below read this property, so they trigger the same lazy
                // lookup, e.g. "C:\Proj\App.vbp" gives DateiName "App.vbp" and Pfad "C:\Proj".
                return _Datei;
            }
            set => _Datei = value;
        }

        /// <summary>
        /// Dateiname der Projektdatei ohne Pfad
        /// </summary>
        public static string DateiName => Path.GetFileName(Datei);

        /// <summary>
        /// Pfadangabe des Projektverzeichnisses
        /// </summary>
        public static string Pfad => Path.GetDirectoryName(Datei);

        /// <summary>
        /// A late-bound project object whose members are read by name via InvokeMember, so a
        /// missing member or a value of another type throws. In DebugModus and EntwicklungsModus
        /// that exception reaches the caller.
        /// </summary>
        public static object VB6Projekt = null;

        /// <summary>
        /// Created once when the class is initialized, so it stays the same for the lifetime of the
        /// application domain.
        /// </summary>
        public static Guid ThreadGUID = Guid.NewGuid();

        /// <summary>
        /// Prüfung ob die Anwendung in der Entwicklung oder als Installierte Anwendung läuft. (<see cref="ENUM_Entwicklungsmodus"/>)
        /// </summary>
        public static bool DebugModus
        {
            get
            {
                // An attached debugger counts as development before VB6Projekt is asked, whereas
                // EntwicklungsModus consults VB6Projekt first.
                if (System.Diagnostics.Debugger.IsAttached) return true;
                if (VB6Projekt != null) return (bool)VB6Projekt.GetType().InvokeMember("isEntwicklung", System.Reflection.BindingFlags.GetProperty, null, VB6Projekt, null);
                return false;
            }
        }

        /// <summary>
        /// Detaillierte Prüfung des Entwicklungsmodus. (<see cref="cProjekt.DebugModus"/>)
        /// </summary>
        public static ENUM_Entwicklungsmodus EntwicklungsModus
        {
            get
            {
                // When VB6Projekt is set, its answer wins even if a debugger is attached, and the
                // returned object must unbox to the enum.
                if (VB6Projekt != null)
                    return (ENUM_Entwicklungsmodus)VB6Projekt.GetType().InvokeMember("EntwicklungsModus", System.Reflection.BindingFlags.GetProperty, null, VB6Projekt, null);

                if (System.Diagnostics.Debugger.IsAttached)
                    return ENUM_Entwicklungsmodus.Pogrammierung;

                return ENUM_Entwicklungsmodus.Endverbraucher;
            }
        }

        private static string _Bezeichnung = string.Empty;
        private static string _Firma = string.Empty;
        private static Version _Version = new Version();

        public static bool bGestartet = false;

        private static string _Datei = string.Empty;

        /// <summary>
        /// Resolves to a "SMS Shared" folder under the machine's Common Program Files directory,
        /// computed once at class initialization.
        /// </summary>
        public static string SMS_Shared = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "SMS Shared");

        public static string HilfeDatei = string.Empty;
    }

}
