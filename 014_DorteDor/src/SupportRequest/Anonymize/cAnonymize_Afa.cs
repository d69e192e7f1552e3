using System.Collections.Generic;
using System.Data.OleDb;

namespace DorteDor.SupportRequest.Anonymize
{
    public class cAnonymize_Afa : cAnonymizeBase
    {
        /// <summary>
        /// Opens this product's files with an empty database password.
        /// </summary>
        internal override void AnonymizeDatabaseFiles(int programmId, List<string> databaseFiles)
        {
            foreach (string file in databaseFiles)
            {

                using (var dbConn = getAccessConnection(database: file, password: ""))
                {
                    dbConn.Open();
                    anonimze(dbConn);
                    dbConn.Close();
                }
            }
        }

        private void anonimze(System.Data.Common.DbConnection dbConn)
        {
            // Supplier contact and bank details are overwritten, along with the supplier name and
            // address copied onto each asset record.
            anonymizeTable(dbConn, "Lieferant", "Name", "Anschrift", "Ort", "Telefon", "Telefax", "eMail", "Kontonummer");
            anonymizeTable(dbConn, "Anlage", "LieferantenName", "LieferantenAdresse");
        }
    }
}
