/*
 * Holds the database choice and login settings for a service window and turns them into connection
 * strings. CheckDatabaseDataComplete checks the fields that the selected DatabaseType needs and
 * sets DatabaseDataComplete. Only when the data is complete does it call CreateConnectionString,
 * which fills DatabaseConnectionString. For Access it also fills a variant whose password is
 * upper-cased. Set DatabaseType and its fields before checking, because a null string field makes
 * a Length test throw.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace DorteDor.ServiceWindow
{
    public class ServiceWindowData
    {
        /// <summary>
        /// CheckDatabaseDataComplete sets this, and true means the connection strings were just
        /// rebuilt from the current fields.
        /// </summary>
        public bool DatabaseDataComplete;
        public bool LoginDataApproved;
        public ServiceSecurityLevels SecurityLevel;
        public Guid? CurrentStateGUID;

        public ServiceDatabaseType DatabaseType;
        public string DatabaseAccessFileName;
        public string DatabaseSqlServer;
        public string DatabaseSqlName;
        public string DatabaseSqlUser;
        public string DatabaseSqlPassword;
        public string DatabaseConnectionString;
        /// <summary>
        /// Filled only for Access, and for SQL it keeps whatever it held before.
        /// </summary>
        public string DatabaseConnectionStringPasswordUpperCase;

        public void CreateConnectionString()
        {
            if (DatabaseType == ServiceDatabaseType.Access)
            {
                var connectionStringBuilder = new OleDbConnectionStringBuilder();
                connectionStringBuilder.Provider = "Microsoft.Jet.OLEDB.4.0";
                connectionStringBuilder.DataSource = DatabaseAccessFileName;
                connectionStringBuilder.Add("Jet OLEDB:Database Password", "<ACCESS_DATABASE_PASSWORD>");
                DatabaseConnectionString = connectionStringBuilder.ToString();
                // Emptying the builder lets the second string be rebuilt from scratch, so it
                // differs from the first only in the upper-cased password.
                connectionStringBuilder.Clear();
                connectionStringBuilder.Provider = "Microsoft.Jet.OLEDB.4.0";
                connectionStringBuilder.DataSource = DatabaseAccessFileName;
                connectionStringBuilder.Add("Jet OLEDB:Database Password", "<ACCESS_DATABASE_PASSWORD>".ToUpper());
                DatabaseConnectionStringPasswordUpperCase = connectionStringBuilder.ToString();
            }
            else if (DatabaseType == ServiceDatabaseType.SQL)
            {
                var connectionStringBuilder = new SqlConnectionStringBuilder();
                connectionStringBuilder.DataSource = DatabaseSqlServer;
                connectionStringBuilder.InitialCatalog = DatabaseSqlName;
                connectionStringBuilder.UserID = DatabaseSqlUser;
                // Null and empty both become an empty string, so the builder's Password is never
                // given null.
                if (string.IsNullOrEmpty(DatabaseSqlPassword))
                {
                    connectionStringBuilder.Password = string.Empty;
                }
                else
                {
                    connectionStringBuilder.Password = DatabaseSqlPassword;
                }

                // Lets several result sets be open at once on one connection.
                connectionStringBuilder.MultipleActiveResultSets = true;
                DatabaseConnectionString = connectionStringBuilder.ToString();
            }
        }
        public bool CheckDatabaseDataComplete()
        {
            if (DatabaseType == ServiceDatabaseType.Access)
            {
                if (DatabaseAccessFileName.Length > 0)
                {
                    DatabaseDataComplete = true;
                }
                else
                {
                    DatabaseDataComplete = false;
                }
            }
            else if (DatabaseType == ServiceDatabaseType.SQL)
            {
                // The password is not checked, so SQL data counts as complete without one.
                if ((DatabaseSqlServer.Length > 0) && (DatabaseSqlName.Length > 0) && (DatabaseSqlUser.Length > 0))
                {
                    DatabaseDataComplete = true;
                }
                else
                {
                    DatabaseDataComplete = false;
                }
            }
            else
            {
                // For any other type no connection string is built, so previously built strings
                // remain.
                DatabaseDataComplete = false;
            }

            if (DatabaseDataComplete) { CreateConnectionString(); }
            return DatabaseDataComplete;
        }
    }
}
