using System.Collections.Generic;
using System.Data.OleDb;

namespace DorteDor.SupportRequest.Anonymize
{
    public class cAnonymize_Abfertigung : cAnonymizeBase
    {
        /// <summary>
        /// Fixed password used to open this product's Access files.
        /// </summary>
        private const string password = "<abfertigung-database-password>";

        /// <summary>
        /// Each file is opened, anonymized and closed one at a time. An exception in one file stops
        /// the loop and leaves the later files untouched.
        /// </summary>
        internal override void AnonymizeDatabaseFiles(int programmId, List<string> databaseFiles)
        {
            foreach (string file in databaseFiles)
            {
                using (var dbConn = getAccessConnection(database: file, password: password))
                {
                    dbConn.Open();
                    doAnon(dbConn);
                    dbConn.Close();
                }
            }
        }

        private void doAnon(System.Data.Common.DbConnection conn)
        {
            anonymizeTable(conn, "Mitarbeiter", "Name", "Strasse", "PLZOrt");
            anonymizeTable(conn, "Dateimanager", "Klientname");
        }

        /// <summary>
        /// This product is handled only through its database files, so the SQL variant does
        /// nothing.
        /// </summary>
        internal override void AnonymizeSqlDatabase(int programmId, string server, string database, string user, string password)
        {
            
        }




    }
}
