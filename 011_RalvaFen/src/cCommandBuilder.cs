/*
 * Attaches a provider-specific DbCommandBuilder to a cDataAdapter so the adapter's Update can
 * write changed rows back, with insert and update statements generated from the adapter's select
 * command.
 */
using System;
using System.Data;
using System.Data.Common;

namespace RalvaFen
{
    public sealed class cCommandBuilder : IDisposable
    {
        cDataAdapter _adapter;
        public cCommandBuilder(cDataAdapter adapter, string quotePrefix, string quoteSuffix)
        {
            
            _adapter = adapter;
            // AddWithKey makes Fill load primary-key information along with the data.
            _adapter.Adapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
            DbCommandBuilder _builder = adapter.Command.Connection.Factory.CreateCommandBuilder();
            if (!String.IsNullOrEmpty(quotePrefix))
            {
                _builder.QuotePrefix = quotePrefix;
            }
            if (!String.IsNullOrEmpty(quoteSuffix))
            {
                _builder.QuoteSuffix = quoteSuffix;
            }
            _builder.DataAdapter = _adapter.Adapter;
            // Forces generation now, which reads the select command's schema, so a query returning
            // no key or unique column fails here instead of at Update.
            _builder.GetUpdateCommand();
            _builder.GetInsertCommand();
        }
        public cCommandBuilder(cDataAdapter adapter)
        {
            _adapter = adapter;
            _adapter.Adapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
            DbCommandBuilder _builder = adapter.Command.Connection.Factory.CreateCommandBuilder();
            _builder.DataAdapter = _adapter.Adapter;
            _builder.GetUpdateCommand();
            _builder.GetInsertCommand();
        }
        /// <summary>
        /// Disposes the wrapped adapter, not its command or connection.
        /// </summary>
        public void Dispose()
        {
            _adapter.Dispose();
        }
    }
}
