using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.Common;

namespace DorteDor.SupportRequest.Anonymize
{
    public class cAnonymize_LohnMiniLight : cAnonymizeBase
    {
        internal override void AnonymizeDatabaseFiles(int programmId, List<string> databaseFiles)
        {
            foreach (string file in databaseFiles)
            {
                using (var dbConn = getAccessConnection(database: file, password: "<lohn-database-password>"))
                {
                    dbConn.Open();
                    anonimze(dbConn);
                    dbConn.Close();
                }
            }
        }

        /// <summary>
        /// Text columns are masked first. Number columns are then set directly, because
        /// anonymizeTable writes only the text 'X' and skips every row that is NULL.
        /// </summary>
        private void anonimze(DbConnection dbConn)
        {
            anonymizeTable(dbConn, "Mitarbeiter", "Familienname", "Familienname1", "Vorname", "Adresse", "PLZ", "Ort", "Tätigkeit", "Partner_Name", "Kind_Name", "Telefon", "Handy", "Fax", "EMail", "Internet", "Familienname2");
            anonymizeTable(dbConn, "Mitarbeiter_Bankverbindung", "Bank", "BIC", "IBAN");
            anonymizeTable(dbConn, "Mitarbeiter_Jahresdaten", "Bemerkung");
            anonymizeTable(dbConn, "Mitarbeiter_Kinder", "Vorname", "Nachname");

            DbCommand updCmd = dbConn.CreateCommand();
            // This runs without a WHERE clause, so every employee row gets the same values, NULLs
            // included. Unlike anonymizeTable, a missing column here throws and stops the routine.
            updCmd.CommandText = "UPDATE [Mitarbeiter] SET [VersNr]='9999', [Partner_VersNr]='', [Kind_VersNr]=''";
            updCmd.ExecuteNonQuery();

            updCmd.CommandText = "UPDATE [Mitarbeiter_Kinder] SET [VersNr]='9999999999'";
            updCmd.ExecuteNonQuery();

            // Jet SQL accepts DELETE *. All rows in this table are removed instead of being
            // masked.
            updCmd.CommandText = "DELETE * FROM [DFÜ_GKK]";
            updCmd.ExecuteNonQuery();

        }
    }
}
