using Newtonsoft.Json.Linq;
using RalvaFen;
using Xunit;

namespace Tests.QuavoLix
{
    public class JsonTests
    {
        [Fact]
        public void SerializeToJSON_writes_only_the_marked_fields()
        {
            var kunde = new cTestKunde("Data Source=127.0.0.1;Password=geheim", cConnection.enProvider.SQLServer) { Nr = 7, Name = "Huber", Umsatz = 12.5, Notiz = "intern" };

            JObject json = JObject.Parse(kunde.SerializeToJSON());

            Assert.Equal(7, (int)json["Nr"]);
            Assert.Equal("Huber", (string)json["Name"]);
            Assert.Equal(12.5, (double)json["Umsatz"]);
            Assert.Null(json["Notiz"]);
            Assert.Null(json["ConnectionString"]);
            Assert.Null(json["Tabellenname"]);
        }
    }
}
