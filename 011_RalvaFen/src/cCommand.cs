/*
 * Wraps a provider-neutral DbCommand so callers can run SQL against a cConnection with parameters
 * described as cParameter objects. The DbCommand is created from the connection, either by the
 * constructors that take one or when Connection is first set, and CommandText is kept in a field
 * so it can be set before then. Each Execute method and AddParameterToDBCommand clear the
 * DbCommand's parameters and rebuild them from Parameters through the connection's Factory. Only
 * ExecuteNonQuery and AddParameterToDBCommand apply DataType and size.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;


namespace RalvaFen
{
    public sealed class cCommand : IDisposable
    {
        public List<cParameter> Parameters { get; set; }
        /// <summary>
        /// Stays null after the parameterless constructor until Connection is set, so Transaction,
        /// the Execute methods and Dispose need a connection assigned first.
        /// </summary>
        private DbCommand cmd;
        private cConnection dbconnection;

        DbTransaction _transaction;

        private cConnection _connection;

        /// <summary>
        /// Setting this writes straight through to the DbCommand, so Connection must already be
        /// assigned.
        /// </summary>
        public DbTransaction Transaction
        {
            set
            {
                _transaction = value;
                cmd.Transaction = _transaction;
            }
            get
            {
                return _transaction;
            }
        }

        public cConnection Connection
        {
            get
            {
                return _connection;
            }
            set
            {
                _connection = value;
                dbconnection = _connection;

                // The first assignment creates the DbCommand from the underlying connection and
                // copies any CommandText stored earlier; later assignments only rebind the
                // existing command to the new connection.
                if (cmd == null)
                {
                    cmd = dbconnection.Connection.CreateCommand();
                    cmd.CommandText = CommandText; 
                }
                else
                {
                    cmd.Connection = _connection.Connection;
                }

            }
        }



        public DbCommand Command { get { return cmd; } }

        public string CommandText
        {
            set
            {
                commandtext = value;
                // Before a DbCommand exists the text is only stored; the Connection setter pushes
                // it across when the command is created.
                if (cmd!=null)
                {
                    cmd.CommandText = commandtext;
                }
            }
            get
            {
                return commandtext;
            }
        }

        private string commandtext = "";

        public cCommand()
        {
            Parameters = new List<cParameter>();
        }

        public cCommand(string commandText, cConnection connection)
        {
            _connection = connection;
            Parameters = new List<cParameter>();
            commandtext = commandText;
            dbconnection = connection;
            
            cmd = dbconnection.Connection.CreateCommand();
            cmd.CommandText = commandText;
        }

        /// <summary>
        /// Same as the two-argument constructor but enlists the DbCommand in an existing
        /// transaction, which providers such as SqlClient require while the connection has one
        /// open.
        /// </summary>
        public cCommand(string commandText, cConnection connection, DbTransaction transaction)
        {
            _connection = connection;
            Parameters = new List<cParameter>();
            commandtext = commandText;
            dbconnection = connection;

            cmd = dbconnection.Connection.CreateCommand();
            cmd.CommandText = commandText;
            cmd.Transaction = transaction;

        }

        /// <summary>
        /// Binds Parameters onto the DbCommand without running it, so a data adapter can use the
        /// command as its select command.
        /// </summary>
        public void AddParameterToDBCommand()
        {
            cmd.Parameters.Clear();
            foreach (cParameter _param in Parameters)
            {

                // Parameters come from the connection's factory so they have the provider's
                // concrete type, matching the DbCommand they are added to.
                DbParameter dbparam = dbconnection.Factory.CreateParameter();

                dbparam.ParameterName = _param.Parametername;
                dbparam.Value = _param.Parametervalue;
                // Default leaves DbType unset so the provider infers it from the value; a size of
                // 0 likewise leaves Size at the provider default.
                if (_param.DataType != cParameter.enDataType.Default)
                {
                    dbparam.DbType = getDBType(_param.DataType);
                }
                if (_param.ParameterSize != 0)
                {
                    dbparam.Size = _param.ParameterSize;
                }
                cmd.Parameters.Add(dbparam);
            }
        }

        /// <summary>
        /// Rebinds Parameters the same way as AddParameterToDBCommand, then returns the provider's
        /// affected-row count.
        /// </summary>
        public int ExecuteNonQuery()
        {
            cmd.Parameters.Clear();
            foreach (cParameter _param in Parameters)
            {

                DbParameter dbparam = dbconnection.Factory.CreateParameter();

                dbparam.ParameterName = _param.Parametername;
                dbparam.Value = _param.Parametervalue;
                if (_param.DataType != cParameter.enDataType.Default)
                {
                    dbparam.DbType = getDBType(_param.DataType);
                }
                if (_param.ParameterSize != 0)
                {
                    dbparam.Size = _param.ParameterSize;
                }
                cmd.Parameters.Add(dbparam);
            }
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Maps the library's type names onto DbType; for example Memo and Text both become String,
        /// DateOLEDB becomes DateTime and Number becomes Int32, while any unlisted value falls back
        /// to String.
        /// </summary>
        private DbType getDBType(cParameter.enDataType internalType)
        {
            switch (internalType)
            {
                case cParameter.enDataType.Bool:
                    return DbType.Boolean;
                case cParameter.enDataType.Date:
                    return DbType.Date;
                case cParameter.enDataType.DateTime:
                    return DbType.DateTime;
                case cParameter.enDataType.DateOLEDB:
                    return DbType.DateTime;
                case cParameter.enDataType.FloatingPointNumber:
                    return DbType.Double;
                case cParameter.enDataType.Memo:
                    return DbType.String;
                case cParameter.enDataType.Number:
                    return DbType.Int32;
                case cParameter.enDataType.Text:
                    return DbType.String;
                case cParameter.enDataType.Default:
                    return DbType.String;
                case cParameter.enDataType.Binary:
                    return DbType.Binary;
                default:
                    return DbType.String;
            }
        }
        /// <summary>
        /// Copies only the name and value of each parameter, so the provider infers every type;
        /// returns the first column of the first row.
        /// </summary>
        public object ExecuteScalar()
        {
            
            cmd.Parameters.Clear();
            foreach (cParameter _param in this.Parameters)
            {
                
                DbParameter dbparam = dbconnection.Factory.CreateParameter();
                
                dbparam.ParameterName = _param.Parametername;
                dbparam.Value = _param.Parametervalue;
                cmd.Parameters.Add(dbparam);
            }
            return cmd.ExecuteScalar();

        }

        /// <summary>
        /// The caller owns the returned reader and should dispose it; parameters are bound by name
        /// and value only, as in ExecuteScalar.
        /// </summary>
        public DbDataReader ExecuteReader()
        {

            cmd.Parameters.Clear();
            foreach (cParameter _param in this.Parameters)
            {
                DbParameter dbparam = dbconnection.Factory.CreateParameter();

                dbparam.ParameterName = _param.Parametername;
                dbparam.Value = _param.Parametervalue;
                cmd.Parameters.Add(dbparam);
            }

            return cmd.ExecuteReader();



        }
        /// <summary>
        /// Awaits the provider's asynchronous reader; the parameter binding before it runs
        /// synchronously.
        /// </summary>
        public async Task<DbDataReader> ExecuteReaderAsync()
        {

            cmd.Parameters.Clear();
            foreach (cParameter _param in this.Parameters)
            {
                DbParameter dbparam = dbconnection.Factory.CreateParameter();

                dbparam.ParameterName = _param.Parametername;
                dbparam.Value = _param.Parametervalue;
                cmd.Parameters.Add(dbparam);
            }
            
            return await cmd.ExecuteReaderAsync();

        }
        /// <summary>
        /// Disposes only the DbCommand; the cConnection is left for its owner to close.
        /// </summary>
        public void Dispose()
        {

            cmd.Dispose();

        }
    }
}
