using System;
using System.Collections.Specialized;
using System.IO;
using PribeRel;
using PribeRel.Datenbankmanagement;
using PribeRel.StatistikAustria;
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
    

        [Fact]
        public void Company_database_created_upgraded_with_administrator_and_tax_offices()
        {
            SqlServerStandIn.ConnectionString("master");
            string programmverzeichnis = Path.Combine(SqlServerStandIn.DataFolder, "Programm");
            Directory.CreateDirectory(programmverzeichnis);
            File.WriteAllText(Path.Combine(programmverzeichnis, "Finanzaemter.txt"),
                "Land;Nummer;Finanzamt;Bezirk;Strasse;Plz;Ort;Telefon;Mobil;Fax;Mail;IBAN;BIC;Bank;Grossbetrieb\r\n" +
                "AT;3;Wien 3/6/7/11/15 Schwechat Gerasdorf;Wien;Marxergasse 4;1030;Wien;;;;;;;;\r\n");

            cSQLServer sqlServer = new cSQLServer();
            sqlServer.Programmverzeichnis = programmverzeichnis;
            sqlServer.CreateSQLDatabase("127.0.0.1," + SqlServerStandIn.Port, "sa", "sa", "PribeRel_Firma");

            string cs = SqlServerStandIn.ConnectionString("PribeRel_Firma");
            using (cConnection conn = new cConnection(cConnection.enProvider.SQLServer, cs))
            {
                conn.Open();
                Assert.Equal(59, global::QuavoLix.cHelper.VarToInt(new cCommand("SELECT Nr FROM Version", conn).ExecuteScalar()));
                Assert.True(global::QuavoLix.cHelper.TableExist("Konten", conn));
                Assert.True(global::QuavoLix.cHelper.ColumnExist("Mandanten", "EAMandant", conn));
            }

            cSystembenutzer administrator = new cSystembenutzer(cs, cConnection.enProvider.SQLServer);
            ListDictionary where = new ListDictionary();
            where.Add("Bezeichnung", cSQLServer.LoginName);
            administrator.LoadFromDB(null, where);
            Assert.True(administrator.Systemadministrator);

            cFinanzamt finanzamt = new cFinanzamt(cs, cConnection.enProvider.SQLServer);
            where = new ListDictionary();
            where.Add("Nummer", 3);
            finanzamt.LoadFromDB(null, where);
            Assert.Equal("Marxergasse 4", finanzamt.Strasse);
            Assert.Equal("1030", finanzamt.Plz);
        }
    
        [Fact]
        public void StatistikAustria_balance_list_layout_read_with_the_codes_that_have_accounts()
        {
            string cs = SqlServerStandIn.ConnectionString("PribeRel_StatAustria");
            using (cConnection conn = new cConnection(cConnection.enProvider.SQLServer, cs))
            {
                conn.Open();
                new cStatAustriaKontenzuweisung(cs, cConnection.enProvider.SQLServer).DatenbanktabelleErstellen(conn);
            }
            cStatAustriaKontenzuweisung zuweisung = new cStatAustriaKontenzuweisung(cs, cConnection.enProvider.SQLServer);
            zuweisung.Kontonr = 12;
            zuweisung.Gliederung = "EHBAU";
            zuweisung.Mandant = 1;
            zuweisung.SaveToDB(null);

            var kennziffern = new cStatAustriaKennziffer().ErmittleKennziffernAusXML(cs, cConnection.enProvider.SQLServer, 1);

            Assert.True(kennziffern.Find(k => k.Kennziffer == "EHBAU").KontenVorhanden);
            Assert.Equal("Erträge", kennziffern.Find(k => k.Kennziffer == "EHBAU").Gruppe);
            Assert.False(kennziffern.Find(k => k.Kennziffer == "ELAND").KontenVorhanden);
            Assert.False(new cStatAustriaKennziffer().ErmittleKennziffernAusXML(cs, cConnection.enProvider.SQLServer, 2).Find(k => k.Kennziffer == "EHBAU").KontenVorhanden);
            Assert.True(kennziffern.Find(k => k.Kennziffer == "UMSATZ").IsSumme);
            Assert.Equal("Passiva", kennziffern.Find(k => k.Kennziffer == "EKPAI").Gruppe);
        }
    }
}
