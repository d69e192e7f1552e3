/*
 * Creates an unopened database connection for one of two providers through DbProviderFactories and
 * exposes the factory, which cCommand, cDataAdapter and cCommandBuilder use to create matching
 * provider objects. Open, Close and BeginTransaction pass straight to the underlying DbConnection.
 * A static helper asks the Jet engine to refresh its cache through late-bound COM calls.
 */
using System;
using System.Data.Common;
using System.Reflection;

namespace RalvaFen
{
    public sealed class cConnection : IDisposable
    {
        public enum enProvider
        {
            Access,
            SQLServer
        }
        public string Providername { get; private set; }

        private DbConnection _conn;

        private DbProviderFactory _factory;
        private enProvider _provider;

        public DbConnection Connection
        {
            get
            {
                return _conn;
            }
        }
        public DbProviderFactory Factory
        {
            get
            {
                return _factory;
            }
        }
        public enProvider Provider
        {
            get
            {
                return _provider;
            }
        }
        public cConnection(cConnection.enProvider provider, string connectionString)
        {
            _provider = provider;
            // Any value other than Access selects SqlClient.
            if (provider == enProvider.Access)
            {
                Providername = "System.Data.OleDb";
            }
            else
            {
                Providername = "System.Data.SqlClient";
            }
            // GetFactory throws if the invariant name is not registered with the runtime.
            _factory = DbProviderFactories.GetFactory(Providername);
            _conn = _factory.CreateConnection();
            _conn.ConnectionString = connectionString;
        }
        public void Open()
        {
            _conn.Open();
        }
        public void Close()
        {
            _conn.Close();
        }
        public void Dispose()
        {
            _conn.Close();
            _conn.Dispose();
        }
        /// <summary>
        /// The connection must be open first, and the returned transaction has to be handed to each
        /// cCommand meant to run inside it.
        /// </summary>
        public DbTransaction BeginTransaction()
        {
            return _conn.BeginTransaction();
        }
        public static void RefreshOledbDatabaseCache(string connectionString)
        {
            // Both COM objects are late-bound through their ProgIDs, so the components must be
            // registered on the machine; Open receives the connection string, empty user and
            // password, and an options value of 0.
            Type connType = Type.GetTypeFromProgID("ADODB.Connection");
            object conn = Activator.CreateInstance(connType);
            connType.InvokeMember("Open", BindingFlags.InvokeMethod, null, conn, new object[] { connectionString, string.Empty, string.Empty, 0 });
            try
            {
                Type engineType = Type.GetTypeFromProgID("JRO.JetEngine");
                object engine = Activator.CreateInstance(engineType);
                engineType.InvokeMember("RefreshCache", BindingFlags.InvokeMethod, null, engine, new object[] { conn });
            }
            finally
            {
                // Runs even if creating the engine or refreshing its cache throws, so the ADO
                // connection is always closed.
                connType.InvokeMember("Close", BindingFlags.InvokeMethod, null, conn, new object[] { });
            }
        }
    }
}
