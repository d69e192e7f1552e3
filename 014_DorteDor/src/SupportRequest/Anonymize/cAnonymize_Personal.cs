using System.Collections.Generic;

namespace DorteDor.SupportRequest.Anonymize
{
    public class cAnonymize_Personal : cAnonymizeBase
    {
        internal override void AnonymizeDatabaseFiles(int programmId, List<string> databaseFiles)
        {
            foreach (string file in databaseFiles)
            {
                using (var dbConn = getAccessConnection(database: file, password: "<personal-database-password>"))
                {
                    dbConn.Open();
                    anonimze(dbConn);
                    dbConn.Close();
                }
            }
        }

        private void anonimze(System.Data.Common.DbConnection dbConn)
        {
            anonymizeTable(dbConn, "Mitarbeiter", "Familienname", "Vorname", "Adresse", "PLZ", "Ort", "Telefon", "Handy", "Fax", "EMail", "VersNr");
            anonymizeTable(dbConn, "Mitarbeiter_Bankverbindung", "Bank", "BIC", "IBAN");
            anonymizeTable(dbConn, "Mitarbeiter_Kinder", "Vorname", "Nachname", "VersNr");
        }
    }
}
