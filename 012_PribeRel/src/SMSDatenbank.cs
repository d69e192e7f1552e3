/*
 * Holds the open connections to one client database together with the fiscal year bounds read from
 * its settings, and answers whether a date or a period falls inside that year.
 * AktuelleDBVorbereiten builds each instance: it opens Conn, opens KoreConn when a second
 * connection string is given, and, if asked, fills EinstellungVon, EinstellungBis and
 * Nettomethode. For Access it also records the file path in DBPfad.
 * ErmittleDatenbankZuPeriodeAccess and ErmittleDatenbankZuDatum scan the sibling year files
 * through DBPfad, which is set only for Access. The caller owns every returned instance and
 * disposes it to close both connections.
 */
using System;
using System.Data.Common;
using QuavoLix;
using QuavoLix.Core;
using QuavoLix.UI;
using QuavoLix.UI.Grid;
using RalvaFen;
using System.Timers;
using System.Net.Http;
using Newtonsoft.Json;
using System.Security.Principal;
using System.Runtime.Remoting;

namespace PribeRel
{
    public sealed class SMSDatenbank : IDisposable
    {
        /// <summary>
        /// Main connection, opened as soon as the instance is built.
        /// </summary>
        public cConnection Conn { get; set; }
        /// <summary>
        /// Second connection for cost accounting; stays null when no connection string was passed
        /// for it.
        /// </summary>
        public cConnection KoreConn { get; set; }

        /// <summary>
        /// Inclusive bounds of the fiscal year. They stay DateTime.MinValue unless settings are
        /// loaded or ErmittleDatenbankZuDatum assigns them.
        /// </summary>
        public DateTime EinstellungVon { get; set; }
        public DateTime EinstellungBis { get; set; }

        /// <summary>
        /// Set only for Access, from the Data Source of the connection string.
        /// ErmittleDatenbankZuDatum searches the directory of this file.
        /// </summary>
        public string DBPfad { get; set; }
        public string KoReDBPfad { get; set; }
        public string Connectionstring { get; set; }
        public int FirmaNr { get; set; }

        /// <summary>
        /// Prüft, ob sich ein Datum innerhalb des Wirtschaftsjahres befindet.
        /// </summary>
        public bool DatumInnerhalbWirtschaftsjahr(DateTime dt)
        {
            // Without a main connection every date counts as outside the year, whatever the bounds
            // hold.
            if (Conn == null)
                return false;

            // Both ends are inclusive and the time part counts. With Bis stored as 2023-12-31
            // 00:00, the value 2023-12-31 00:00 is inside, but 2023-12-31 10:00 is outside.
            if (dt >= EinstellungVon && dt <= EinstellungBis)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Prüft, ob ein Zeitraum innerhalb des Wirtschaftsjahres liegt.
        /// </summary>
        public bool ZeitraummInnerhalbAktDB(DateTime von, DateTime bis)
        {
            // Unlike the single-date check, Conn is not tested here. A period from 2023-12-01 to
            // 2024-01-31 against a 2023 year returns false because bis lies past EinstellungBis.
            if (von >= EinstellungVon && bis <= EinstellungBis)
                return true;
            else
                return false;
        }

        /// <summary>
        /// On SQL Server these two values key the settings queries. The Access paths in this class
        /// pass null for both.
        /// </summary>
        public int? Mandant { get; set; }
        public int? Wirtschaftsjahr { get; set; }
        
        /// <summary>
        /// Nettomethode = true, Bruttomethode = false
        /// </summary>
        public bool Nettomethode { get; set; } = true;

        /// <summary>
        /// Opens a client's database for one fiscal year: the main connection, the cost-accounting
        /// connection when one is given, and with einstellungenLaden the year bounds and the
        /// posting method from its settings.
        /// </summary>
        public static SMSDatenbank AktuelleDBVorbereiten(string connectionstring, string koreConnectionstring, cConnection.enProvider provider, int? mandant, int? wirtschaftsjahr, bool einstellungenLaden)
        {
            SMSDatenbank db = new SMSDatenbank();
            db.Connectionstring = connectionstring;
            db.Mandant = mandant;
            db.Wirtschaftsjahr = wirtschaftsjahr;
            // The connection opens immediately. If Open throws, the exception reaches the caller
            // and no instance is returned.
            db.Conn = new cConnection(provider, connectionstring);
            db.Conn.Open();
            // Access connection strings name the database file as Data Source. That path is what
            // the year-file search starts from.
            if (provider == cConnection.enProvider.Access)
                db.DBPfad = cHelper.VarToString(new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connectionstring }["Data Source"]);
            // A null or empty cost-accounting string leaves KoreConn null, so Dispose skips it.
            if (!string.IsNullOrEmpty(koreConnectionstring))
            {
                db.KoreConn = new cConnection(provider, koreConnectionstring);
                db.KoreConn.Open();
            }
            if (einstellungenLaden)
            {
                // An Access file holds the settings of one year, so its Einstellungen table is
                // read without a filter and only the first row is used.
                if (provider == cConnection.enProvider.Access)
                {
                    using (cCommand cmd = new cCommand("SELECT Von, Bis, Nettomethode FROM Einstellungen", db.Conn))
                    using (DbDataReader dr = cmd.ExecuteReader())
                    {
                        // With no settings row, the bounds keep their defaults and Nettomethode
                        // stays true.
                        if (dr.Read())
                        {
                            db.EinstellungVon = cHelper.VarToDate(dr["Von"]);
                            db.EinstellungBis = cHelper.VarToDate(dr["Bis"]);
                            db.Nettomethode = cHelper.VarToBool(dr["Nettomethode"]);
                        }
                    }
                }
                else
                {
                    // SQL Server keeps several clients and years in one database. The bounds
                    // therefore come from Wirtschaftsjahre, matched by year number and client.
                    using (cCommand cmd = new cCommand("SELECT Von, Bis FROM Wirtschaftsjahre WHERE Nr=@Wirtschaftsjahr AND Mandant=@Mandant", db.Conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", wirtschaftsjahr));
                        cmd.Parameters.Add(new cParameter("@Mandant", mandant));
                        using (DbDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                db.EinstellungVon = cHelper.VarToDate(dr["Von"]);
                                db.EinstellungBis = cHelper.VarToDate(dr["Bis"]);
                            }
                        }
                    }
                    // The posting method is read by a separate query keyed on the same client and
                    // year pair.
                    using (cCommand cmd = new cCommand("SELECT Nettomethode FROM Einstellungen WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr", db.Conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Mandant", mandant));
                        cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", wirtschaftsjahr));
                        db.Nettomethode = cHelper.VarToBool(cmd.ExecuteScalar());
                    }
                }
            }
            return db;
        }

        /// <summary>
        /// Access keeps one database file per fiscal year (fibu_*.mdb) next to the open one: opens
        /// the one whose year contains datum, or returns null when none does.
        /// </summary>
        public static SMSDatenbank ErmittleDatenbankZuDatum(SMSDatenbank programmdatenbank, cConnection.enProvider provider, DateTime datum, bool einstellungenLaden)
        {
            // Every .mdb file in the directory of the open database is examined, including the
            // open file itself.
            foreach (System.IO.FileInfo fi in new System.IO.FileInfo(programmdatenbank.DBPfad).Directory.GetFiles("*.mdb"))
            {
                // Only files whose name before the first underscore is "fibu", in any letter case,
                // are considered. "FIBU_2023.mdb" passes; "fibu.mdb" is skipped because its first
                // part is "fibu.mdb".
                if (!fi.Name.Split('_')[0].ToLower().Equals("fibu"))
                    continue;
                DateTime von, bis;
                // A short-lived connection reads only the bounds. It is closed before the matching
                // file is opened again for real.
                using (cConnection conn = new cConnection(provider, cHelper.BuildConnectionString(fi.FullName)))
                {
                    conn.Open();
                    using (cCommand cmd = new cCommand("SELECT Von, Bis FROM Einstellungen", conn))
                    using (DbDataReader dr = cmd.ExecuteReader())
                    {
                        // A file with an empty Einstellungen table is skipped. The continue still
                        // disposes the reader and the connection through the using blocks.
                        if (!dr.Read())
                            continue;
                        von = cHelper.VarToDate(dr["Von"]);
                        bis = cHelper.VarToDate(dr["Bis"]);
                    }
                }
                // The first file in directory order whose inclusive range contains datum wins.
                if (datum >= von && datum <= bis)
                {
                    // Opened without a cost-accounting connection and with null client and year.
                    // The scanned bounds are then written over whatever loading the settings
                    // produced.
                    SMSDatenbank db = AktuelleDBVorbereiten(cHelper.BuildConnectionString(fi.FullName), string.Empty, provider, null, null, einstellungenLaden);
                    db.EinstellungVon = von;
                    db.EinstellungBis = bis;
                    return db;
                }
            }
            return null;
        }

        /// <summary>
        /// The database that holds the period von to bis: the open one when the period lies in its
        /// fiscal year, otherwise the year file found for von.
        /// </summary>
        public static SMSDatenbank ErmittleDatenbankZuPeriodeAccess(SMSDatenbank aktuelleDb, DateTime von, DateTime bis, cConnection.enProvider provider, bool einstellungenLaden)
        {
            // The result is either aktuelleDb itself, a new instance the caller must dispose, or
            // null when no year file covers von.
            if (aktuelleDb.ZeitraummInnerhalbAktDB(von, bis))
                return aktuelleDb;
            // Only von decides the lookup. bis is not checked against the year that is found.
            return ErmittleDatenbankZuDatum(aktuelleDb, provider, von, einstellungenLaden);
        }

        /// <summary>
        /// Disposes whichever connections exist and swallows any exception, so Dispose itself never
        /// throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (Conn != null)
                    Conn.Dispose();

                if (KoreConn != null)
                    KoreConn.Dispose();
            }
            catch
            {
            }
        }
    }
}
