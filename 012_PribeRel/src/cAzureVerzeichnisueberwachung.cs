/*
 * Describes the AzureVerzeichnisueberwachung table for cDatabaseObject. Three int properties are
 * marked as table fields, with Nr as the primary key, and the constructor gives the base its table
 * name, object GUID, connection string and provider. DatenbanktabelleErstellen creates that table,
 * and its column list must match the marked properties.
 */
using QuavoLix.Core;
using RalvaFen;
using System.Data.Common;

namespace PribeRel
{
    public class cAzureVerzeichnisueberwachung : cDatabaseObject
    {
        private const string objectGUID = "{98C1066E-5734-4550-A84C-3769CECC8D97}";

        [IsFeld(true), IsPrimaryKeyAttribute(true)]
        public int Nr { get; set; }

        [IsFeld(true)]
        public int MandantNr { get; set; }

        [IsFeld(true)]
        public int Dokumentenstapel { get; set; }

        public cAzureVerzeichnisueberwachung(string connectionstring, cConnection.enProvider provider)
        {
            this.Tabellenname = "AzureVerzeichnisueberwachung";
            this.ObjectGUID = objectGUID;
            this.ConnectionString = connectionstring;
            this.Provider = provider;
        }

        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            // All three columns are NOT NULL and Nr has no automatic numbering, so every value
            // must be supplied when a row is written.
            using (var cmd = new cCommand("CREATE TABLE [" + this.Tabellenname + "] ([Nr] int NOT NULL PRIMARY KEY, [MandantNr] int NOT NULL, [Dokumentenstapel] int NOT NULL)", conn))
            {
                cmd.ExecuteNonQuery();
            }
        }
    }
}
