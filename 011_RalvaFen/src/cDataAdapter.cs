/*
 * Wraps a provider DbDataAdapter whose select command is a cCommand's DbCommand, with Fill and
 * Update passed straight through.
 */
using System;
using System.Data;
using System.Data.Common;

namespace RalvaFen
{
    public sealed class cDataAdapter : IDisposable
    {
        public cCommand Command { get; set; }
        private DbDataAdapter _adapter;
        public DbDataAdapter Adapter
        {
            get
            {
                return _adapter;
            }
            set
            {
                _adapter = value;
            }
        }

        public cDataAdapter(cCommand command)
        {
            Command = command;
            _adapter = Command.Connection.Factory.CreateDataAdapter();
            // Parameters are bound before the command becomes the select command; entries added to
            // the cCommand later reach Fill only after AddParameterToDBCommand runs again.
            command.AddParameterToDBCommand();
            _adapter.SelectCommand = command.Command;
        }


        public void Dispose()
        {
            _adapter.Dispose();
        }
        /// <summary>
        /// Returns the number of rows added or refreshed.
        /// </summary>
        public int Fill(DataSet ds)
        {
            return _adapter.Fill(ds);
        }
        public int Fill(DataTable tbl)
        {
            return _adapter.Fill(tbl);
        }
        public int Update(DataSet ds)
        {
            return _adapter.Update(ds);
        }
    }
}
