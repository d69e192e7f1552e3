/*
 * Copies the tax code columns (GKZ_*) of the Konten table from the previous year's Access database
 * into the currently selected one. The previous year's file is found from the current file name,
 * which has the form prefix_year with an extension. Its rows are read completely into a DataTable
 * and that connection is closed before the current database is updated row by row by Kontonummer.
 * Callers get an empty string on success and an error text otherwise.
 */
using QuavoLix;
using RalvaFen;
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Threading.Tasks;

namespace PribeRel.Jahreswechsel
{
    public class cJahresabgleichSteuerkennzahlenAktionAccess
    {
        /// <summary>
        /// Runs the synchronous version on a thread-pool task, so failures normally arrive as the
        /// returned message text rather than as a faulted task.
        /// </summary>
        public async Task<string> SteuerkennzahlenAbgleichenAsync(string connectionstring)
        {
            return await Task.Run(() =>
            {
                return SteuerkennzahlenAbgleichen(connectionstring);
            });
        }

        public string SteuerkennzahlenAbgleichen(string connectionstring)
        {
            try
            {
                //Hier geht es nun darum, dass ich auf Basis der aktuell ausgewählten Mandanten (48_2022.mdb) den Dateiname aufteilen muss in _ und . (48 und 2022)
                //und von dem 2022 eins runterrechnen um auf das Jahr des vorherigen Mandanten zu kommen.

                string path = string.Empty;
                using (cConnection conn = new cConnection(cConnection.enProvider.Access, connectionstring))
                {
                    // This connection is never opened; it only reads DataSource, the path of the
                    // current database file.
                    path = conn.Connection.DataSource;
                }
                FileInfo fi = new FileInfo(path);
                string[] splittet = fi.Name.Split('_');
                // With "48_2022.mdb", splittet is ["48", "2022.mdb"] and removing ".mdb" leaves
                // 2022, so newpath ends in "48_2021.mdb". A name without an underscore makes
                // splittet[1] throw, which ends up as the returned message.
                int jahr = cHelper.VarToInt(splittet[1].ToLower().Replace(fi.Extension.ToLower(), ""));
                jahr = jahr - 1;
                string newpath = Path.Combine(fi.Directory.FullName, splittet[0] + "_" + jahr.ToString() + fi.Extension);

                // This exception is caught below and turned into the returned message, like every
                // other failure.
                if (!File.Exists(newpath))
                {
                    throw new Exception("Die Vorjahresdatenbank konnte nicht ermittelt werden!");
                }

                //Verbindung zur Vorjahresdatenbank
                string vorjahrConnectionstring = cHelper.BuildConnectionString(newpath);

                DataTable dtSteuerkennzahlen = new DataTable();
                using (cConnection conn = new cConnection(cConnection.enProvider.Access, vorjahrConnectionstring))
                {
                    conn.Open();
                    // Accounts whose Sachkontoart is 11 or 12 (debtor and creditor accounts) are
                    // not read, so their tax codes stay unchanged.
                    using (cCommand cmd = new cCommand("SELECT Kontonummer, GKZ_E1a, GKZ_E1b, GKZ_E1c, GKZ_K1, GKZ_E6a FROM Konten WHERE Sachkontoart NOT IN (@Debitorenkonto, @Kreditorenkonto)", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Debitorenkonto", 11));
                        cmd.Parameters.Add(new cParameter("@Kreditorenkonto", 12));

                        DbDataReader reader = cmd.ExecuteReader();
                        dtSteuerkennzahlen.Load(reader);
                        reader.Close();
                    }
                }

                using (cConnection conn = new cConnection(cConnection.enProvider.Access, connectionstring))
                {
                    conn.Open();

                    foreach (DataRow dr in dtSteuerkennzahlen.Rows)
                    {
                        // Each row gets its own command. A Kontonummer missing in the current
                        // database updates nothing and raises no error.
                        using (cCommand cmd = new cCommand("Update Konten SET GKZ_E1a=@GKZE1a, GKZ_E1b=@GKZE1b, GKZ_E1c=@GKZE1c, GKZ_K1=@GKZK1, GKZ_E6a=@GKZE6a WHERE Kontonummer=@Kontonummer", conn))
                        {
                            cmd.Parameters.Add(new cParameter("@GKZE1a", cHelper.VarToString(dr["GKZ_E1a"])));
                            cmd.Parameters.Add(new cParameter("@GKZE1b", cHelper.VarToString(dr["GKZ_E1b"])));
                            cmd.Parameters.Add(new cParameter("@GKZE1c", cHelper.VarToString(dr["GKZ_E1c"])));
                            cmd.Parameters.Add(new cParameter("@GKZK1", cHelper.VarToString(dr["GKZ_K1"])));
                            cmd.Parameters.Add(new cParameter("@GKZE6a", cHelper.VarToString(dr["GKZ_E6a"])));
                            cmd.Parameters.Add(new cParameter("@Kontonummer", cHelper.VarToString(dr["Kontonummer"])));

                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return "Fehler beim Abgleichen der Steuerkennzahlen: " + ex.Message;
            }
            // An empty string means success. Every failure returns a non-empty text starting with
            // the prefix above.
            return string.Empty;
        }
    }
}
