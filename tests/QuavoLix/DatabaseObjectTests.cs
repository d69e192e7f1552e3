using System;
using System.Collections.Specialized;
using System.Data;
using RalvaFen;
using Xunit;

namespace Tests.QuavoLix
{
    /// <summary>cDatabaseObject's jobs on the SQL Server branch, against the SQL Server stand-in.</summary>
    public class DatabaseObjectTests
    {
        /// <summary>A fresh database with the tables of cTestKunde and cTestRechnung, created by the entities themselves.</summary>
        internal static string NeueDatenbank(string name)
        {
            string cs = SqlServerStandIn.ConnectionString(name);
            using (cConnection conn = new cConnection(cConnection.enProvider.SQLServer, cs))
            {
                conn.Open();
                new cCommand("DROP TABLE IF EXISTS [Rechnungen]", conn).ExecuteNonQuery();
                new cCommand("DROP TABLE IF EXISTS [Kunden]", conn).ExecuteNonQuery();
                new cTestKunde(cs, cConnection.enProvider.SQLServer).DatenbanktabelleErstellen(conn);
                new cTestRechnung(cs, cConnection.enProvider.SQLServer).DatenbanktabelleErstellen(conn);
            }
            return cs;
        }

        internal static cTestKunde NeuerKunde(string cs, string name, double umsatz)
        {
            cTestKunde kunde = new cTestKunde(cs, cConnection.enProvider.SQLServer) { Name = name, Umsatz = umsatz, Angelegt = new DateTime(2024, 5, 17, 9, 30, 15, 250) };
            kunde.SaveToDB();
            return kunde;
        }

        private static cTestKunde Laden(string cs, int nr)
        {
            cTestKunde kunde = new cTestKunde(cs, cConnection.enProvider.SQLServer);
            ListDictionary where = new ListDictionary();
            where.Add("Nr", nr);
            kunde.LoadFromDB(null, where);
            return kunde;
        }

        [Fact]
        public void Entity_is_saved_loaded_changed_and_deleted()
        {
            string cs = NeueDatenbank("QuavoLix_Kunde");

            cTestKunde huber = NeuerKunde(cs, "Huber", 99.5);
            cTestKunde maier = NeuerKunde(cs, "Maier", 7.25);
            Assert.Equal(1, huber.Nr);
            Assert.Equal(2, maier.Nr);

            cTestKunde geladen = Laden(cs, 2);
            Assert.True(geladen.Geladen);
            Assert.Equal("Maier", geladen.Name);
            Assert.Equal(7.25, geladen.Umsatz);
            Assert.Equal(new DateTime(2024, 5, 17, 9, 30, 15), geladen.Angelegt);

            geladen.Name = "Maier-Berger";
            geladen.SaveToDB();
            Assert.Equal("Maier-Berger", Laden(cs, 2).Name);
            Assert.Equal("Huber", Laden(cs, 1).Name);

            Assert.True(geladen.DeleteFromDB(null));
            Assert.False(Laden(cs, 2).Geladen);
            Assert.True(Laden(cs, 1).Geladen);
        }

        [Fact]
        public void Table_is_listed_by_TableView_and_ErmittleTabellenWerte()
        {
            string cs = NeueDatenbank("QuavoLix_Liste");
            NeuerKunde(cs, "Zeller", 10);
            NeuerKunde(cs, "Huber", 20);
            cTestKunde kunde = new cTestKunde(cs, cConnection.enProvider.SQLServer);

            DataTable tabelle = kunde.TableView();
            Assert.Equal(new[] { "Nr", "Name", "Umsatz" }, new[] { tabelle.Columns[0].ColumnName, tabelle.Columns[1].ColumnName, tabelle.Columns[2].ColumnName });
            Assert.Equal(2, tabelle.Rows.Count);

            ListDictionary where = new ListDictionary();
            where.Add("Name", "Huber");
            DataTable werte = kunde.ErmittleTabellenWerte(where, "Nr", "Umsatz");
            Assert.Single(werte.Rows);
            Assert.Equal(2, werte.Rows[0]["Nr"]);
            Assert.Equal(20.0, werte.Rows[0]["Umsatz"]);

            DataTable sortiert = kunde.ErmittleTabellenWerte(" ORDER BY Name", null, "Name");
            Assert.Equal("Huber", sortiert.Rows[0]["Name"]);
        }

        [Fact]
        public void Auto_value_key_is_read_back_after_insert()
        {
            string cs = NeueDatenbank("QuavoLix_Autowert");
            cTestRechnung erste = new cTestRechnung(cs, cConnection.enProvider.SQLServer) { KundeNr = 5 };
            erste.SaveToDB();
            cTestRechnung zweite = new cTestRechnung(cs, cConnection.enProvider.SQLServer) { KundeNr = 6 };
            zweite.SaveToDB();

            Assert.Equal(1, erste.Nr);
            Assert.Equal(2, zweite.Nr);
            ListDictionary where = new ListDictionary();
            where.Add("Nr", zweite.Nr);
            Assert.Equal(6, zweite.ErmittleTabellenWerte(where, "KundeNr").Rows[0]["KundeNr"]);
        }

        [Fact]
        public void Delete_is_refused_while_a_related_row_exists()
        {
            string cs = NeueDatenbank("QuavoLix_Relation");
            cTestKunde kunde = NeuerKunde(cs, "Huber", 20);
            new cTestRechnung(cs, cConnection.enProvider.SQLServer) { KundeNr = kunde.Nr }.SaveToDB();

            Exception ex = Assert.Throws<Exception>(() => kunde.DeleteFromDB(null));

            Assert.Equal("Der Kunde hat noch Rechnungen.", ex.Message);
            Assert.True(Laden(cs, kunde.Nr).Geladen);
        }
    }
}
