using System;
using System.Collections.Specialized;
using PribeRel;
using RalvaFen;
using Xunit;

namespace Tests.PribeRel
{
    /// <summary>PribeRel's entities on the SQL Server branch, against the SQL Server stand-in.</summary>
    public class PribeRelTests
    {
        [Fact]
        public void Waehrung_table_created_row_saved_and_loaded()
        {
            string cs = SqlServerStandIn.ConnectionString("PribeRel_Waehrung");
            using (cConnection conn = new cConnection(cConnection.enProvider.SQLServer, cs))
            {
                conn.Open();
                new cWaehrung(cs, cConnection.enProvider.SQLServer).DatenbanktabelleErstellen(conn);
                new cWaehrungKurs(cs, cConnection.enProvider.SQLServer).DatenbanktabelleErstellen(conn);
            }

            cWaehrung usd = new cWaehrung(cs, cConnection.enProvider.SQLServer);
            usd.ISOCode = "USD";
            usd.Bezeichnung = "US-Dollar";
            usd.Mandant = 1;
            usd.Geaendert_am = new DateTime(2024, 5, 2, 10, 15, 0);
            usd.Geaendert_von = "Administrator";
            Assert.True(usd.SaveToDB(null));
            Assert.Equal(1, usd.Nr);

            cWaehrung geladen = new cWaehrung(cs, cConnection.enProvider.SQLServer);
            ListDictionary where = new ListDictionary();
            where.Add("Nr", usd.Nr);
            geladen.LoadFromDB(null, where);

            Assert.Equal("USD", geladen.ISOCode);
            Assert.Equal("US-Dollar", geladen.Bezeichnung);
            Assert.Equal(1, geladen.Mandant);
            Assert.False(geladen.Unloeschbar);
            Assert.Equal(new DateTime(2024, 5, 2, 10, 15, 0), geladen.Geaendert_am);
            Assert.Equal("USD", new cWaehrung(cs, cConnection.enProvider.SQLServer).ISOCodeErmitteln(usd.Nr));
        }
    }
}
