using System.Collections.Generic;

namespace DorteDor.SupportRequest.Anonymize
{
    public class cAnonymize_Reisekosten : cAnonymizeBase
    {
        internal override void AnonymizeDatabaseFiles(int programmId, List<string> databaseFiles)
        {
            foreach (string file in databaseFiles)
            {
                using (var dbConn = getAccessConnection(database: file, password: "<reisekosten-database-password>"))
                {
                    dbConn.Open();
                    anonimze(dbConn);
                    dbConn.Close();
                }
            }
        }

        private void anonimze(System.Data.Common.DbConnection dbConn)
        {
            anonymizeTable(dbConn, "Mitarbeiter", "Familienname", "Vorname", "Adresse", "PLZ", "Ort", "Telefon", "Handy", "Fax", "EMail");
            anonymizeTable(dbConn, "Mitarbeiter_Bankverbindung", "Bank", "BIC", "IBAN");
        }
    }
}
