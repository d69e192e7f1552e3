using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;

namespace DorteDor.SupportRequest.Anonymize
{
    /// <summary>
    /// Maps a product number to the class that anonymizes that product's database. Several numbers
    /// can share one class, which then gets the number passed in as programmId.
    /// </summary>
    public static class AnonymizeFunctions
    {
        /// <summary>
        /// Filled only by the static constructor. Add throws on a duplicate key, so each product
        /// number may appear only once in the list below.
        /// </summary>
        public static Dictionary<int, Type> AnonymizeClasses;

        static AnonymizeFunctions()
        {
            AnonymizeClasses = new Dictionary<int, Type>();

            // Greenwich
            AnonymizeClasses.Add(14, typeof(cAnonymize_Greenwich));
            AnonymizeClasses.Add(15, typeof(cAnonymize_Greenwich));
            AnonymizeClasses.Add(16, typeof(cAnonymize_Greenwich));
            AnonymizeClasses.Add(17, typeof(cAnonymize_Greenwich));
            AnonymizeClasses.Add(38, typeof(cAnonymize_Greenwich));
            AnonymizeClasses.Add(10, typeof(cAnonymize_Greenwich));
            AnonymizeClasses.Add(19, typeof(cAnonymize_Greenwich));
            AnonymizeClasses.Add(20, typeof(cAnonymize_Greenwich));
            AnonymizeClasses.Add(21, typeof(cAnonymize_Greenwich));
            AnonymizeClasses.Add(22, typeof(cAnonymize_Greenwich));
            AnonymizeClasses.Add(45, typeof(cAnonymize_Greenwich));
            AnonymizeClasses.Add(48, typeof(cAnonymize_Greenwich));
            AnonymizeClasses.Add(63, typeof(cAnonymize_Greenwich));
            AnonymizeClasses.Add(550, typeof(cAnonymize_Greenwich));
            AnonymizeClasses.Add(560, typeof(cAnonymize_Greenwich));
            AnonymizeClasses.Add(250, typeof(cAnonymize_Greenwich));
            AnonymizeClasses.Add(260, typeof(cAnonymize_Greenwich));

            // Lagerfakt
            AnonymizeClasses.Add(73, typeof(cAnonymize_LagerFakt));
            AnonymizeClasses.Add(75, typeof(cAnonymize_LagerFakt));
            AnonymizeClasses.Add(68, typeof(cAnonymize_LagerFakt));
            AnonymizeClasses.Add(70, typeof(cAnonymize_LagerFakt));
            AnonymizeClasses.Add(500, typeof(cAnonymize_LagerFakt));

            // Lohn+
            AnonymizeClasses.Add(27, typeof(cAnonymize_LohnPlusProfiExpert));
            AnonymizeClasses.Add(28, typeof(cAnonymize_LohnPlusProfiExpert));
            AnonymizeClasses.Add(29, typeof(cAnonymize_LohnPlusProfiExpert));

            AnonymizeClasses.Add(25, typeof(cAnonymize_LohnMiniLight));
            AnonymizeClasses.Add(34, typeof(cAnonymize_LohnMiniLight));
            AnonymizeClasses.Add(35, typeof(cAnonymize_LohnMiniLight));

            // Firmenbuch
            AnonymizeClasses.Add(60, typeof(cAnonymize_Firmenbuch));
            AnonymizeClasses.Add(61, typeof(cAnonymize_Firmenbuch));

            // Personalverrechnung
            AnonymizeClasses.Add(24, typeof(cAnonymize_Personal));

            // Reisekosten
            AnonymizeClasses.Add(31, typeof(cAnonymize_Reisekosten));

            // Abfertigung
            AnonymizeClasses.Add(53, typeof(cAnonymize_Abfertigung));

            // AFA
            AnonymizeClasses.Add(74, typeof(cAnonymize_Afa));
        }

        /// <summary>
        /// Lets callers check whether a product can be anonymized before looking it up. A number
        /// not listed here has no anonymize routine.
        /// </summary>
        public static bool HasAnonymize(int programmId)
        {
            return AnonymizeClasses.ContainsKey(programmId);
        }
    
    }

    /// <summary>
    /// Base class for the per-product routines. The three virtual methods do nothing by default, so
    /// a subclass only overrides the sources its product uses.
    /// </summary>
    public abstract class cAnonymizeBase
    {
        internal virtual void AnonymizeDatabaseFiles(int programmId, List<string> databaseFiles)
        {
    
        }

        internal virtual void AnonymizeSqlDatabase(int programmId, string server, string database, string user, string password)
        {
    
        }

        internal virtual void AnonymizeFiles(int programmId, List<string> files)
        {
    
        }

        /// <summary>
        /// Opens nothing, it only builds an unopened Jet connection to an Access database file. The
        /// caller opens and disposes it.
        /// </summary>
        protected DbConnection getAccessConnection(string database, string password)
        {
            System.Data.OleDb.OleDbConnectionStringBuilder oConnectionStingBuilder;

            oConnectionStingBuilder = new System.Data.OleDb.OleDbConnectionStringBuilder();
            oConnectionStingBuilder.Provider = "Microsoft.Jet.OLEDB.4.0";
            oConnectionStingBuilder.DataSource = database;
            // The Jet provider expects the database password under this exact key name, so it is
            // added as a raw key rather than through a typed property.
            oConnectionStingBuilder.Add("Jet OLEDB:Database Password", password);

            return new System.Data.OleDb.OleDbConnection(oConnectionStingBuilder.ToString());
        }

        protected SqlConnection getSQLServerConnection(string server, string database, string user, string password)
        {
            System.Data.SqlClient.SqlConnectionStringBuilder sqlConnStringBuilder;

            sqlConnStringBuilder = new System.Data.SqlClient.SqlConnectionStringBuilder();
            sqlConnStringBuilder.DataSource = server;
            sqlConnStringBuilder.InitialCatalog = database;
            sqlConnStringBuilder.UserID = user;

            // A null password is turned into an empty string so the builder always gets a string
            // value.
            if (String.IsNullOrEmpty(password))
                sqlConnStringBuilder.Password = String.Empty;
            else   
                sqlConnStringBuilder.Password = password;

            // MARS lets another command run on the same connection while a reader is still open.
            sqlConnStringBuilder.MultipleActiveResultSets = true;

            return new System.Data.SqlClient.SqlConnection(sqlConnStringBuilder.ToString());
        }

        /// <summary>
        /// Overwrites every non-null value in each listed column with 'X'. NULLs stay NULL, so the
        /// data keeps its shape without keeping content.
        /// </summary>
        protected void anonymizeTable(DbConnection dbCon, string tableName, params string[] fieldNames)
        {
            DbCommand updCmd;

            foreach (string fieldName in fieldNames)
            {
                // Each column runs on its own and errors are swallowed. A column or table missing
                // from a given database version is skipped, and the remaining columns are still
                // processed.
                try
                {
                    updCmd = dbCon.CreateCommand();
                    // Closing brackets are doubled so a name can't break out of the [..] quoting.
                    // For example, a]b becomes [a]]b].
                    string safeTableName = tableName.Replace("]", "]]");
                    string safeFieldName = fieldName.Replace("]", "]]");
                    // The placeholder is a one-character string literal, so it fits only text
                    // columns. Updating a numeric or date column fails and is skipped by the
                    // catch.
                    updCmd.CommandText += "UPDATE [" + safeTableName + "] SET [" + safeFieldName + "]='X' WHERE NOT [" + safeFieldName + "] IS NULL";
                    updCmd.ExecuteNonQuery();
                }
                catch { }
            }

        }
    }
}
