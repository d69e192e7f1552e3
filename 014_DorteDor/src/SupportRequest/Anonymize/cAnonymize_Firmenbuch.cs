using System;
using System.Collections.Generic;
using System.Data.OleDb;

namespace DorteDor.SupportRequest.Anonymize
{
    public class cAnonymize_Firmenbuch : cAnonymizeBase
    {
        internal override void AnonymizeDatabaseFiles(int programmId, List<string> databaseFiles)
        {
            foreach (string file in databaseFiles)
            {

                // Opens this product's files with an empty database password.
                using (var dbConn = getAccessConnection(database: file, password: String.Empty))
                {
                    dbConn.Open();

                    doAnon(dbConn);

                    dbConn.Close();
                }
            }
        }

        private void doAnon(System.Data.Common.DbConnection conn)
        {
            anonymizeTable(conn, "AllgAngabenUnterzeichnende", "Vorname", "Nachname", "Titel");
            anonymizeTable(conn, "AllgemeineAngabenBankbilanz", "Vor_Nachname", "Sozialversicherungsnummer");
            using (var updCmd = conn.CreateCommand())
            {
                // Only the appendix text stored under this one XML tag is replaced. Other appendix
                // texts are left as they are. This command has no try/catch, so a missing table
                // throws out of the routine.
                updCmd.CommandText = "UPDATE OffenzulegenderAnhang SET EText='xxx' WHERE XMLTag='HGB_Form_3_18_1'";
                updCmd.ExecuteNonQuery();
            }

        }

        internal override void AnonymizeSqlDatabase(int programmId, string server, string database, string user, string password)
        {

        }




    }
}
