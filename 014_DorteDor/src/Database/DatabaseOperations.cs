/*
 * Compacts and repairs a password-protected Jet (Access) database file in place, with feedback
 * shown in a Windows Forms UI. CompactAndRepairDatabase checks that the file exists and is
 * writable, then uses checkExclusiveOpenAccessDatabase to confirm that no other connection holds
 * it. It copies the file to a .bak file and has the JRO JetEngine COM object compact that copy
 * into a .rep file. The .rep result then overwrites the original and is deleted, while the .bak
 * copy is kept. Results and errors are shown in message boxes rather than returned or thrown.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Data.OleDb;
using System.Reflection;
using System.Runtime.InteropServices;


namespace DorteDor.Database
{
    /// <summary>
    /// Class to perform database maintenance operations
    /// </summary>
    public class DatabaseOperations
    {
        public static void CompactAndRepairDatabase(String accessDatabaseFilePath, String password)
        {
            try
            {
                if (!File.Exists(accessDatabaseFilePath))
                {
                    return;
                }
                Cursor.Current = Cursors.WaitCursor;
                // Pumps pending messages so the wait cursor appears before the long blocking work
                // starts on the UI thread.
                Application.DoEvents();
                String orgAccessDatabaseFilePath = accessDatabaseFilePath;
                String bakAccessDatabaseFilePath = accessDatabaseFilePath + ".bak";
                String repAccessDatabaseFilePath = accessDatabaseFilePath + ".rep";

                FileInfo ffiCheckAccess = new FileInfo(accessDatabaseFilePath);
                bool fbChkIsReadOnly = ffiCheckAccess.IsReadOnly;
                if (fbChkIsReadOnly == true)
                {
                    MessageBox.Show("Die Datenbank " + accessDatabaseFilePath + " kann nicht komprimiert und repariert werden weil sie schreibgeschützt ist.", "Datenbank reparieren und komprimieren");
                    return;
                }

                // Both connection strings point at the copies, so the compaction reads and writes
                // only the .bak and .rep files.
                String bakAccessConStr = getAccessConnectionstring(bakAccessDatabaseFilePath, password);
                String repAccessConStr = getAccessConnectionstring(repAccessDatabaseFilePath, password);

                // The exclusive open fails while any other connection holds the file, so
                // compaction runs only on a database that is not in use.
                if (checkExclusiveOpenAccessDatabase(orgAccessDatabaseFilePath, password) == true)
                {
                    // Removes .bak and .rep files left by an earlier run. File.Delete does nothing
                    // when the file is missing.
                    File.Delete(bakAccessDatabaseFilePath);
                    File.Delete(repAccessDatabaseFilePath);
                    // === BACKUP ===
                    File.Copy(orgAccessDatabaseFilePath, bakAccessDatabaseFilePath);
                    Double fiDBFileBefore = new FileInfo(bakAccessDatabaseFilePath).Length;
                    // === COMPACT && REPAIR ===
                    object dynJro = Activator.CreateInstance(Type.GetTypeFromProgID("JRO.JetEngine"));
                    object[] args = { bakAccessConStr, repAccessConStr };
                    // Late-bound reflection call, compacting from the backup into the .rep file.
                    // The original is overwritten only after this call returns without throwing.
                    dynJro.GetType().InvokeMember("CompactDatabase", BindingFlags.InvokeMethod, null, dynJro, args);
                    Marshal.ReleaseComObject(dynJro);
                    // === UPDATE Original DB ===
                    File.Copy(repAccessDatabaseFilePath, orgAccessDatabaseFilePath, true);
                    File.Delete(repAccessDatabaseFilePath);
                    // Sizes are held as Double so the MB and percentage arithmetic below uses
                    // floating-point division.
                    Double fiDBFileSizeAfter = new FileInfo(orgAccessDatabaseFilePath).Length;

                    // Example: a 10 MB file that shrinks to 4 MB gives 100 - (100 / 10485760) *
                    // 4194304 = 60, so the text reports a 60% reduction.
                    String resultText = ("Folgende Datenbank wurde erfolgreich komprimiert:\n\n" + accessDatabaseFilePath
                        + "\n\nAlte Datenbankgröße: {2} MB" +
                        "\nNeue Datenbankgröße: {3} MB " +
                        "\n\n Die Datenbankgröße wurde um {4}% verringert.")
                        .Replace("{2}", Math.Round((fiDBFileBefore / 1024 / 1024), 2).ToString())
                        .Replace("{3}", Math.Round((fiDBFileSizeAfter / 1024 / 1024), 2).ToString())
                        .Replace("{4}", Math.Round(100 - ((100 / fiDBFileBefore) * fiDBFileSizeAfter), 2).ToString());
                    Cursor.Current = Cursors.Default;
                    Application.DoEvents();
                    MessageBox.Show(resultText, "Datenbank reparieren und komprimieren");
                }
                else
                {
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show("Die Datenbank " + accessDatabaseFilePath + " kann nicht exklusiv geöffnet werden.", "Datenbank reparieren und komprimieren");
                }
            }
            catch (Exception ex)
            {
                // Catches every failure, including COM errors, and resets the cursor. Any .bak or
                // .rep file already written stays on disk.
                Cursor.Current = Cursors.Default;
                MessageBox.Show("Ein Fehler ist aufgetreten: \n" + ex.Message, "Datenbank reparieren und komprimieren");
            }
        }

        private static String getAccessConnectionstring(String database, String password)
        {
            return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + database + ";Jet OLEDB:Database Password=" + password;
        }

        /// <summary>
        /// Returns true only if Open succeeds with Mode=Share Exclusive. Any exception, such as a
        /// wrong password or a file held by another connection, yields false. The connection is
        /// closed right away so the lock is gone before copying.
        /// </summary>
        private static Boolean checkExclusiveOpenAccessDatabase(String databaseFile, String password)
        {
            String connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + databaseFile + ";Mode=Share Exclusive;Jet OLEDB:Database Password=" + password;
            OleDbConnection olecon = new OleDbConnection();
            olecon.Close();
            olecon.ConnectionString = connectionString;
            try
            {
                olecon.Open();
            }
            catch (Exception)
            {
                olecon.Close();
                return false;
            }
            olecon.Close();
            return true;
        }
    }
}
