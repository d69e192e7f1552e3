using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using RalvaFen;
using Xunit;

namespace Tests.RalvaFen
{
    /// <summary>RalvaFen's jobs on its SQL Server branch, against the SQL Server stand-in.</summary>
    public class RalvaFenTests
    {
        private static cConnection Verbinden(string datenbank, string createTable)
        {
            cConnection conn = new cConnection(cConnection.enProvider.SQLServer, SqlServerStandIn.ConnectionString(datenbank));
            conn.Open();
            new cCommand("DROP TABLE IF EXISTS [Konten]", conn).ExecuteNonQuery();
            new cCommand(createTable, conn).ExecuteNonQuery();
            return conn;
        }

        private const string Konten = "CREATE TABLE [Konten] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Kontonummer] nvarchar(20), [Bezeichnung] nvarchar(255), [Inaktiv] Bit NOT NULL, [Saldo] money, [Angelegt] DateTime)";

        [Fact]
        public void Connection_commits_and_rolls_back_a_transaction()
        {
            using (cConnection conn = Verbinden("RalvaFen_Transaktion", Konten))
            {
                Assert.Equal(ConnectionState.Open, conn.Connection.State);
                Assert.IsType<SqlConnection>(conn.Connection);

                DbTransaction trans = conn.BeginTransaction();
                new cCommand("INSERT INTO [Konten] ([Kontonummer], [Inaktiv]) VALUES ('2000', 0)", conn, trans).ExecuteNonQuery();
                trans.Rollback();
                trans = conn.BeginTransaction();
                new cCommand("INSERT INTO [Konten] ([Kontonummer], [Inaktiv]) VALUES ('3000', 0)", conn, trans).ExecuteNonQuery();
                trans.Commit();

                Assert.Equal("3000", new cCommand("SELECT Kontonummer FROM Konten", conn).ExecuteScalar());
                Assert.Equal(1, new cCommand("SELECT COUNT(*) FROM Konten", conn).ExecuteScalar());
            }
        }

        [Fact]
        public void Command_runs_text_with_parameters_as_nonquery_scalar_and_reader()
        {
            using (cConnection conn = Verbinden("RalvaFen_Command", Konten))
            {
                DateTime angelegt = new DateTime(2024, 3, 31, 12, 30, 0);
                cCommand insert = new cCommand("INSERT INTO Konten (Kontonummer, Bezeichnung, Inaktiv, Saldo, Angelegt) VALUES (@Kontonummer, @Bezeichnung, @Inaktiv, @Saldo, @Angelegt)", conn);
                insert.Parameters.Add(new cParameter("@Kontonummer", "2700", cParameter.enDataType.Text, 20));
                insert.Parameters.Add(new cParameter("@Bezeichnung", "Kassa"));
                insert.Parameters.Add(new cParameter("@Inaktiv", true, cParameter.enDataType.Bool));
                insert.Parameters.Add(new cParameter("@Saldo", 1234.56m));
                insert.Parameters.Add(new cParameter("@Angelegt", angelegt, cParameter.enDataType.DateTime));
                Assert.Equal(1, insert.ExecuteNonQuery());

                cCommand scalar = new cCommand("SELECT Bezeichnung FROM Konten WHERE Kontonummer=@Kontonummer", conn);
                scalar.Parameters.Add(new cParameter("@Kontonummer", "2700"));
                Assert.Equal("Kassa", scalar.ExecuteScalar());

                cCommand select = new cCommand("SELECT Nr, Inaktiv, Saldo, Angelegt FROM Konten WHERE Angelegt<=@Stichtag", conn);
                select.Parameters.Add(new cParameter("@Stichtag", angelegt));
                using (DbDataReader reader = select.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal(1, reader["Nr"]);
                    Assert.Equal(true, reader["Inaktiv"]);
                    Assert.Equal(1234.56m, reader["Saldo"]);
                    Assert.Equal(angelegt, reader["Angelegt"]);
                    Assert.False(reader.Read());
                }
            }
        }

        [Fact]
        public void Command_sends_each_declared_data_type_as_its_provider_type()
        {
            using (cConnection conn = Verbinden("RalvaFen_Datentypen", "CREATE TABLE [Konten] ([Nr] int, [Datum] DateTime, [Betrag] float, [Anmerkung] nvarchar(max), [Dokument] varbinary(max))"))
            {
                cCommand insert = new cCommand("INSERT INTO Konten (Nr, Datum, Betrag, Anmerkung, Dokument) VALUES (@Nr, @Datum, @Betrag, @Anmerkung, @Dokument)", conn);
                insert.Parameters.Add(new cParameter("@Nr", 7, cParameter.enDataType.Number));
                insert.Parameters.Add(new cParameter("@Datum", new DateTime(2024, 12, 31, 18, 0, 0), cParameter.enDataType.Date));
                insert.Parameters.Add(new cParameter("@Betrag", 0.1, cParameter.enDataType.FloatingPointNumber));
                insert.Parameters.Add(new cParameter("@Anmerkung", new string('a', 5000), cParameter.enDataType.Memo));
                insert.Parameters.Add(new cParameter("@Dokument", new byte[] { 1, 2, 3 }, cParameter.enDataType.Binary));
                Assert.Equal(1, insert.ExecuteNonQuery());

                using (DbDataReader reader = new cCommand("SELECT * FROM Konten", conn).ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal(7, reader["Nr"]);
                    // SqlClient sends DbType.Date as datetime, so the time of day is kept
                    Assert.Equal(new DateTime(2024, 12, 31, 18, 0, 0), reader["Datum"]);
                    Assert.Equal(0.1, reader["Betrag"]);
                    Assert.Equal(5000, ((string)reader["Anmerkung"]).Length);
                    Assert.Equal(new byte[] { 1, 2, 3 }, reader["Dokument"]);
                }
            }
        }

        [Fact]
        public void DataAdapter_fills_and_updates_through_the_command_builder()
        {
            using (cConnection conn = Verbinden("RalvaFen_Adapter", Konten))
            {
                new cCommand("INSERT INTO Konten (Kontonummer, Bezeichnung, Inaktiv) VALUES ('2800', 'Bank', 0)", conn).ExecuteNonQuery();

                cCommand select = new cCommand();
                select.CommandText = "SELECT * FROM Konten WHERE Inaktiv=@Inaktiv";
                select.Connection = conn;
                select.Parameters.Add(new cParameter("@Inaktiv", false));
                cDataAdapter adapter = new cDataAdapter(select);
                using (new cCommandBuilder(adapter, "[", "]"))
                {
                    DataSet ds = new DataSet();
                    Assert.Equal(1, adapter.Fill(ds));
                    DataTable tabelle = ds.Tables[0];
                    Assert.Equal("Nr", tabelle.PrimaryKey[0].ColumnName);

                    tabelle.Rows[0]["Bezeichnung"] = "Bank Austria";
                    DataRow neu = tabelle.NewRow();
                    neu["Kontonummer"] = "2810";
                    neu["Bezeichnung"] = "Sparbuch";
                    neu["Inaktiv"] = false;
                    tabelle.Rows.Add(neu);
                    Assert.Equal(2, adapter.Update(ds));
                }

                using (DbDataReader reader = new cCommand("SELECT Kontonummer, Bezeichnung FROM Konten ORDER BY Kontonummer", conn).ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal("Bank Austria", reader["Bezeichnung"]);
                    Assert.True(reader.Read());
                    Assert.Equal("Sparbuch", reader["Bezeichnung"]);
                }
            }
        }

        [Fact]
        public void Function_finds_the_highest_number_or_DBNull_for_an_empty_table()
        {
            using (cConnection conn = Verbinden("RalvaFen_Function", Konten))
            {
                DbTransaction trans = conn.BeginTransaction();
                Assert.Equal(DBNull.Value, cFunction.ErmittleMaxNrZuTabelle(conn, "Konten", "Nr", trans));
                for (int i = 0; i < 3; i++)
                {
                    new cCommand("INSERT INTO Konten (Kontonummer, Inaktiv) VALUES ('4000', 0)", conn, trans).ExecuteNonQuery();
                }
                Assert.Equal(3, cFunction.ErmittleMaxNrZuTabelle(conn, "Konten", "Nr", trans));
                trans.Commit();
            }
        }

        [Fact]
        public void Command_on_a_missing_table_throws_SqlException_with_the_server_message()
        {
            using (cConnection conn = Verbinden("RalvaFen_Fehler", Konten))
            {
                SqlException fehler = Assert.Throws<SqlException>(() => new cCommand("SELECT * FROM Buchungen", conn).ExecuteReader());
                Assert.Contains("Invalid object name 'Buchungen'", fehler.Message);

                // the connection stays usable after the error
                Assert.Equal(0, new cCommand("SELECT COUNT(*) FROM Konten", conn).ExecuteScalar());
            }
        }
    }
}
