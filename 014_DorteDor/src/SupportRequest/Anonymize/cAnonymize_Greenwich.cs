using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Common;

namespace DorteDor.SupportRequest.Anonymize
{
    /// <summary>
    /// Anonymizes by a list of table and column names, built from fixed entries plus the rows of
    /// the SupportRequest_Anonymization table in the database itself.
    /// </summary>
    public class cAnonymize_Greenwich : cAnonymizeBase
    {
        /// <summary>
        /// Keys are lower-cased table names, and each inner dictionary holds the lower-cased column
        /// names. Used as a set of fields without duplicates.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> anonymizeFields = new Dictionary<string, Dictionary<string, string>>();

        internal override void AnonymizeDatabaseFiles(int programmId, List<string> databaseFiles)
        {
            // Any failure, such as a wrong password or a locked file, is swallowed. This ends the
            // whole loop without reporting which file failed.
            try
            {
                foreach (string file in databaseFiles)
                {

                    using (var dbConn = getAccessConnection(database: file, password: "<greenwich-database-password>"))
                    {
                        dbConn.Open();
                        anonimze(dbConn);
                        dbConn.Close();
                    }
                }
            }
            catch { }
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


        internal void anonimze(DbConnection dbConn)
        {
            //Standardfelder
            addAnonymizeField("Contacts", "FirstName");
            addAnonymizeField("Contacts", "LastName");
            addAnonymizeField("Contacts", "Adress");
            addAnonymizeField("Contacts", "Phone");
            addAnonymizeField("Contacts", "AdditionalPhone");
            addAnonymizeField("Contacts", "MobilePhone");
            addAnonymizeField("Contacts", "Fax");
            addAnonymizeField("Contacts", "EMail");
            addAnonymizeField("OrderManagement_PurchaseDocuments", "Adress");
            addAnonymizeField("OrderManagement_PurchaseDocuments", "FirstName");
            addAnonymizeField("OrderManagement_PurchaseDocuments", "LastName");
            addAnonymizeField("OrderManagement_SalesDocuments", "Adress");
            addAnonymizeField("OrderManagement_SalesDocuments", "FirstName");
            addAnonymizeField("OrderManagement_SalesDocuments", "LastName");
            addAnonymizeField("PropertyManagement_Obligations", "Adress");
            addAnonymizeField("PropertyManagement_Obligations", "FirstName");
            addAnonymizeField("PropertyManagement_Obligations", "LastName");
            addAnonymizeField("TimeRecording_PeriodClosures", "Title");
            addAnonymizeField("TimeRecording_PeriodClosures", "FirstName");
            addAnonymizeField("TimeRecording_PeriodClosures", "LastName");
            addAnonymizeField("TimeRecording_PeriodClosures", "Adress");
            addAnonymizeField("TimeRecording_PeriodClosures", "Salutation");
            addAnonymizeField("TimeRecording_PeriodClosures", "LetterSalutation");

            addAnonymizeField("SyncSpiderSettings", "APIKey");
            addAnonymizeField("SyncSpiderEntities", "APIKey");


            //Sonderfelder
            addAnonymizeField("Clients", "FOPin");
            addAnonymizeField("Clients", "FOPinPOS");

            addAnonymizeField("PropertyManagement_ExternalPlatformProviders", "Secret");
            addAnonymizeField("PropertyManagement_ExternalPlatformProviders", "AdminPassword");

            addAnonymizeField("EMailAccounts", "Password");
            addAnonymizeField("EMailAccounts", "TenantId");
            addAnonymizeField("EMailAccounts", "ClientId");

            // Extra fields listed in the database are merged in after the fixed ones. Duplicates
            // collapse because both the table and column names are lower-cased.
            getAnonymizeFieldsFromView(dbConn);

            foreach (string tableName in anonymizeFields.Keys)
            {
                anonymizeTable(dbConn, tableName, anonymizeFields[tableName].Keys.ToArray<string>());
            }

            // Runs after the field updates. Its own errors are swallowed, so a database without
            // document tables still counts as done.
            anomizeDocumentManagement(dbConn);
            
        }

        /// <summary>
        /// Keeps only one document content row, empties its bytes and points every document at that
        /// row. This keeps references from Documents valid while dropping all stored file data.
        /// With an empty DocumentContents table nothing changes.
        /// </summary>
        private void anomizeDocumentManagement(DbConnection dbCon)
        {
            try
            {
                Guid? firstContentGUID = null;
                var selCmd = dbCon.CreateCommand();
                selCmd.CommandText += "SELECT TOP 1 [GUID] FROM [DocumentContents]";

                // The reader is not disposed before the next commands run on the same connection.
                // Over SQL Server this relies on MARS being enabled.
                var reader = selCmd.ExecuteReader();
                if (reader.Read())
                {
                    firstContentGUID = (Guid)reader["GUID"];
                }

                if (firstContentGUID != null)
                {
                    var delCmd = dbCon.CreateCommand();
                    delCmd.CommandText += "DELETE FROM [DocumentContents] WHERE [GUID]<>@firstContent";
                    // Uses SqlParameter, so this only works over a SqlConnection. Over an Access
                    // connection the cast fails and the catch skips the document step.
                    delCmd.Parameters.Add(new SqlParameter("@firstContent", firstContentGUID));
                    delCmd.ExecuteNonQuery();

                    var updCmdDC = dbCon.CreateCommand();
                    updCmdDC.CommandText = "UPDATE [DocumentContents] SET [Content] = CAST('' as varbinary)";
                    updCmdDC.ExecuteNonQuery();

                    var updCmdD = dbCon.CreateCommand();
                    updCmdD.CommandText += "UPDATE [Documents] SET [Content]=@firstContent";
                    updCmdD.Parameters.Add(new SqlParameter("@firstContent", firstContentGUID));
                    updCmdD.ExecuteNonQuery();
                }
            }
            catch { }
        }

        /// <summary>
        /// Lower-cases both names so that entries differing only in case count as one field.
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

        /// <summary>
        /// Reads extra table and column pairs from the database. If the table does not exist, the
        /// error is swallowed and only the fixed fields are used.
        /// </summary>
        private void getAnonymizeFieldsFromView(DbConnection dbConn)
        {
            try
            {
                DbCommand selCmd = dbConn.CreateCommand();
                selCmd.CommandText += "SELECT [TableName], [FieldName] FROM [SupportRequest_Anonymization]";

                using (var reader = selCmd.ExecuteReader())
                {
                    while (reader.Read())
                        addAnonymizeField(reader["TableName"].ToString(), reader["FieldName"].ToString());
                }
            }
            catch { }
        }
    }
}
