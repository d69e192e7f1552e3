using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Common;

namespace DorteDor.SupportRequest.Anonymize
{
    /// <summary>
    /// Anonymizes a fixed set of columns in the same way, whether the data is in Access files or in
    /// SQL Server.
    /// </summary>
    public class cAnonymize_LagerFakt : cAnonymizeBase
    {
        Dictionary<string, Dictionary<string, string>> anonymizeFields = new Dictionary<string, Dictionary<string, string>>();

        internal override void AnonymizeDatabaseFiles(int programmId, List<string> databaseFiles)
        {
            foreach (string file in databaseFiles)
            {

                using (var dbConn = getAccessConnection(database: file, password: "<lagerfakt-database-password>"))
                {
                    dbConn.Open();
                    anonimze(dbConn);
                    dbConn.Close();
                }
            }
        }

        internal override void AnonymizeSqlDatabase(int programmId, string server, string database, string user, string password)
        {
            using (var dbConn = getSQLServerConnection(server, database, user, password))
            {
                dbConn.Open();
                anonimze(dbConn);
                dbConn.Close();
            }
            // Pooled connections would otherwise keep the database in use after anonymization.
            System.Data.SqlClient.SqlConnection.ClearAllPools();
        }

        /// <summary>
        /// Most tables share one set of person columns. Document tables add delivery address and
        /// contact person copies. Any column a table lacks fails on its own and is skipped inside
        /// anonymizeTable.
        /// </summary>
        private void anonimze(System.Data.Common.DbConnection dbConn)
        {
            anonymizeTable(dbConn, "Kunden", "Titel", "Vorname", "Nachname", "Strasse", "TelNummer1", "TelNummer2", "Fax", "EMailadresse");
            anonymizeTable(dbConn, "Kunden_Lieferadressen", "Titel", "Vorname", "Nachname", "Strasse", "TelNummer1", "TelNummer2", "Fax", "EMailadresse");
            anonymizeTable(dbConn, "Kundenansprechpartner", "Titel", "Vorname", "Nachname", "Strasse", "TelNummer1", "TelNummer2", "Fax", "EMailadresse");
            anonymizeTable(dbConn, "Lieferanten", "Titel", "Vorname", "Nachname", "Strasse", "TelNummer1", "TelNummer2", "Fax", "EMailadresse");
            anonymizeTable(dbConn, "Lieferantenansprechpartner", "Titel", "Vorname", "Nachname", "Strasse", "TelNummer1", "TelNummer2", "Fax", "EMailadresse");
            anonymizeTable(dbConn, "Hersteller", "Titel", "Vorname", "Nachname", "Strasse", "TelNummer1", "TelNummer2", "Fax", "EMailadresse");
            anonymizeTable(dbConn, "Adressen", "Titel", "Vorname", "Nachname", "Strasse", "TelNummer1", "TelNummer2", "Fax", "EMailadresse");
            anonymizeTable(dbConn, "Adressenansprechpartner", "Titel", "Vorname", "Nachname", "Strasse", "TelNummer1", "TelNummer2", "Fax", "EMailadresse");
            anonymizeTable(dbConn, "Vertreter", "Titel", "Vorname", "Nachname", "Strasse", "TelNummer1", "TelNummer2", "Fax", "EMailadresse");
            anonymizeTable(dbConn, "Systembenutzer", "Titel", "Vorname", "Nachname", "Strasse", "TelNummer1", "TelNummer2", "Fax", "EMailadresse");
            anonymizeTable(dbConn, "Filialen", "Titel", "Vorname", "Nachname", "Strasse", "TelNummer1", "TelNummer2", "Fax", "EMailadresse");
            anonymizeTable(dbConn, "Benutzer_Lieferadressen", "Titel", "Vorname", "Nachname", "Strasse", "TelNummer1", "TelNummer2", "Fax", "EMailadresse");
            anonymizeTable(dbConn, "Benutzer", "Titel", "Vorname", "Nachname", "Strasse", "TelNummer1", "TelNummer2", "Fax", "EMailadresse");
            // Documents store their own copy of the address data, so each one is cleared
            // separately from the master records.
            anonymizeTable(dbConn, "Angebot", "Titel", "Vorname", "Nachname", "Strasse", "Lieferadresse_Titel", "Lieferadresse_Vorname", "Lieferadresse_Nachname", "Lieferadresse_Strasse", "Lieferadresse_TelNummer1", "Lieferadresse_TelNummer2", "Lieferadresse_Fax", "Lieferadresse_EMailadresse", "Ansprechpartner_Titel", "Ansprechpartner_Vorname", "Ansprechpartner_Nachname", "Ansprechpartner_Strasse", "Ansprechpartner_Emailadresse", "Ansprechpartner_TelNummer1", "Ansprechpartner_TelNummer2", "Ansprechpartner_Fax"); 
            anonymizeTable(dbConn, "Auftrag", "Titel", "Vorname", "Nachname", "Strasse", "Lieferadresse_Titel", "Lieferadresse_Vorname", "Lieferadresse_Nachname", "Lieferadresse_Strasse", "Lieferadresse_TelNummer1", "Lieferadresse_TelNummer2", "Lieferadresse_Fax", "Lieferadresse_EMailadresse", "Ansprechpartner_Titel", "Ansprechpartner_Vorname", "Ansprechpartner_Nachname", "Ansprechpartner_Strasse", "Ansprechpartner_Emailadresse", "Ansprechpartner_TelNummer1", "Ansprechpartner_TelNummer2", "Ansprechpartner_Fax");
            anonymizeTable(dbConn, "Gutschrift", "Titel", "Vorname", "Nachname", "Strasse", "Lieferadresse_Titel", "Lieferadresse_Vorname", "Lieferadresse_Nachname", "Lieferadresse_Strasse", "Lieferadresse_TelNummer1", "Lieferadresse_TelNummer2", "Lieferadresse_Fax", "Lieferadresse_EMailadresse", "Ansprechpartner_Titel", "Ansprechpartner_Vorname", "Ansprechpartner_Nachname", "Ansprechpartner_Strasse", "Ansprechpartner_Emailadresse", "Ansprechpartner_TelNummer1", "Ansprechpartner_TelNummer2", "Ansprechpartner_Fax");
            anonymizeTable(dbConn, "Lieferschein", "Titel", "Vorname", "Nachname", "Strasse", "Lieferadresse_Titel", "Lieferadresse_Vorname", "Lieferadresse_Nachname", "Lieferadresse_Strasse", "Lieferadresse_TelNummer1", "Lieferadresse_TelNummer2", "Lieferadresse_Fax", "Lieferadresse_EMailadresse", "Ansprechpartner_Titel", "Ansprechpartner_Vorname", "Ansprechpartner_Nachname", "Ansprechpartner_Strasse", "Ansprechpartner_Emailadresse", "Ansprechpartner_TelNummer1", "Ansprechpartner_TelNummer2", "Ansprechpartner_Fax");
            anonymizeTable(dbConn, "Rechnung", "Titel", "Vorname", "Nachname", "Strasse", "Lieferadresse_Titel", "Lieferadresse_Vorname", "Lieferadresse_Nachname", "Lieferadresse_Strasse", "Lieferadresse_TelNummer1", "Lieferadresse_TelNummer2", "Lieferadresse_Fax", "Lieferadresse_EMailadresse", "Ansprechpartner_Titel", "Ansprechpartner_Vorname", "Ansprechpartner_Nachname", "Ansprechpartner_Strasse", "Ansprechpartner_Emailadresse", "Ansprechpartner_TelNummer1", "Ansprechpartner_TelNummer2", "Ansprechpartner_Fax");

            anonymizeTable(dbConn, "Bestellung", "Titel", "Vorname", "Nachname", "Strasse", "Lieferadresse_Titel", "Lieferadresse_Vorname", "Lieferadresse_Nachname", "Lieferadresse_Strasse", "Lieferadresse_TelNummer1", "Lieferadresse_TelNummer2", "Lieferadresse_Fax", "Lieferadresse_EMailadresse", "Ansprechpartner_Titel", "Ansprechpartner_Vorname", "Ansprechpartner_Nachname", "Ansprechpartner_Strasse", "Ansprechpartner_Emailadresse", "Ansprechpartner_TelNummer1", "Ansprechpartner_TelNummer2", "Ansprechpartner_Fax");
            // Has no delivery address columns, only the main address and contact person.
            anonymizeTable(dbConn, "Lieferantenanfrage", "Titel", "Vorname", "Nachname", "Strasse", "Ansprechpartner_Titel", "Ansprechpartner_Vorname", "Ansprechpartner_Nachname", "Ansprechpartner_Strasse", "Ansprechpartner_Emailadresse", "Ansprechpartner_TelNummer1", "Ansprechpartner_TelNummer2", "Ansprechpartner_Fax");
            anonymizeTable(dbConn, "Lieferantengutschrift", "Titel", "Vorname", "Nachname", "Strasse", "Lieferadresse_Titel", "Lieferadresse_Vorname", "Lieferadresse_Nachname", "Lieferadresse_Strasse", "Lieferadresse_TelNummer1", "Lieferadresse_TelNummer2", "Lieferadresse_Fax", "Lieferadresse_EMailadresse", "Ansprechpartner_Titel", "Ansprechpartner_Vorname", "Ansprechpartner_Nachname", "Ansprechpartner_Strasse", "Ansprechpartner_Emailadresse", "Ansprechpartner_TelNummer1", "Ansprechpartner_TelNummer2", "Ansprechpartner_Fax");
            anonymizeTable(dbConn, "Lieferantenlieferschein", "Titel", "Vorname", "Nachname", "Strasse", "Lieferadresse_Titel", "Lieferadresse_Vorname", "Lieferadresse_Nachname", "Lieferadresse_Strasse", "Lieferadresse_TelNummer1", "Lieferadresse_TelNummer2", "Lieferadresse_Fax", "Lieferadresse_EMailadresse", "Ansprechpartner_Titel", "Ansprechpartner_Vorname", "Ansprechpartner_Nachname", "Ansprechpartner_Strasse", "Ansprechpartner_Emailadresse", "Ansprechpartner_TelNummer1", "Ansprechpartner_TelNummer2", "Ansprechpartner_Fax");
            anonymizeTable(dbConn, "Lieferantenrechnung", "Titel", "Vorname", "Nachname", "Strasse", "Lieferadresse_Titel", "Lieferadresse_Vorname", "Lieferadresse_Nachname", "Lieferadresse_Strasse", "Lieferadresse_TelNummer1", "Lieferadresse_TelNummer2", "Lieferadresse_Fax", "Lieferadresse_EMailadresse", "Ansprechpartner_Titel", "Ansprechpartner_Vorname", "Ansprechpartner_Nachname", "Ansprechpartner_Strasse", "Ansprechpartner_Emailadresse", "Ansprechpartner_TelNummer1", "Ansprechpartner_TelNummer2", "Ansprechpartner_Fax");
            // Only name and street columns are cleared here.
            anonymizeTable(dbConn, "Wareneingang", "Titel", "Vorname", "Nachname", "Strasse");
            anonymizeTable(dbConn, "Warenausgang", "Titel", "Vorname", "Nachname", "Strasse");

        }

        /// <summary>
        /// Nothing in this class calls this method, so anonymizeFields stays empty.
        /// </summary>
        private void addAnonymizeField(string tableName, string fieldName)
        {
            tableName = tableName.ToLower();
            fieldName = fieldName.ToLower();

            if (!anonymizeFields.ContainsKey(tableName))
                anonymizeFields.Add(tableName, new Dictionary<string, string>());

            if (!anonymizeFields[tableName].ContainsKey(fieldName))
                anonymizeFields[tableName].Add(fieldName, fieldName);
        }

    }
}
