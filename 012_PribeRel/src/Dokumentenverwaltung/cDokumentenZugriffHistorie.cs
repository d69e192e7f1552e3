/*
 * Stores one access event for a document in DokumentenZugriffHistorie: the document Nr, the access
 * type as text, the time, the user and the client. Saving and loading go through cDatabaseObject.
 * This class supplies the table name, the grid column metadata, the CREATE statement and a list
 * view that joins Dokumente to show titles.
 */
using QuavoLix.Core;
using RalvaFen;
using QuavoLix.UI.Grid;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace PribeRel.Dokumentenverwaltung
{
    public class cDokumentenZugriffHistorie : cDatabaseObject
    {
        private const string objectGUID = "{E89F6310-F242-4617-9D97-44B596E766B1}";

        /// <summary>
        /// These are the exact ZugriffTyp texts that are stored. Any filter on ZugriffTyp must
        /// compare against these same strings.
        /// </summary>
        public const string Zugrifftyp_hinzugefuegt = "hinzugefügt";
        public const string Zugrifftyp_geoffnet = "geöffnet";
        public const string Zugrifftyp_geloescht = "gelöscht";
        public const string Zugrifftyp_uebernommen = "übernommen";

        [IsFeldAttribute(true), IsPrimaryKeyAttribute(true), IsAutoWertFeldAttribute(true), DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }
        [IsFeldAttribute(true)]
        public int DokumentNr { get; set; }
        [IsFeldAttribute(true), DisplayInGrid(Columnname = "ZugriffTyp", ColumnCaption = "Zugrifftyp", Visible = true, VisibleIndex = 1)]
        public string ZugriffTyp { get; set; }
        [IsFeldAttribute(true), DisplayInGrid(Columnname = "ZugriffAm", ColumnCaption = "Zugriff am", Visible = true, VisibleIndex = 3, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.DateTime), DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime ZugriffAm { get; set; }
        [IsFeldAttribute(true), DisplayInGrid(Columnname = "ZugriffVon", ColumnCaption = "Zugriff von", Visible = true, VisibleIndex = 4)]
        public string ZugriffVon { get; set; }
        [IsFeldAttribute(true)]
        public int Mandant { get; set; }

        public cDokumentenZugriffHistorie(string connectionstring, cConnection.enProvider provider)
        {
            Tabellenname = "DokumentenZugriffHistorie";
            ObjectGUID = objectGUID;
            ConnectionString = connectionstring;
            Provider = provider;
        }

        public override object ValidateObject()
        {
            // Returns null for every object.
            return null;
        }

        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            // There are no schema steps, so every version succeeds without any change.
            return true;
        }

        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            try
            {
                // The statement uses IDENTITY and nvarchar whatever the Provider is. ZugriffVon is
                // limited to 35 characters.
                string sql = "CREATE TABLE [" + Tabellenname + "] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [DokumentNr] int NOT NULL, [ZugriffTyp] nvarchar(255), [ZugriffAm] DateTime, [ZugriffVon] nvarchar(35), [Mandant] int NOT NULL)";
                using (cCommand command = new cCommand(sql, conn))
                {
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the original exception as
                // InnerException.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// The where, orderby and parameter arguments are not used. The result covers all clients,
        /// ordered by Titel, ZugriffAm and ZugriffVon. The inner join leaves out history rows whose
        /// DokumentNr has no row in Dokumente.
        /// </summary>
        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                using (cCommand command = new cCommand("SELECT [" + Tabellenname + "].Nr, ZugriffTyp, ZugriffAm, ZugriffVon, Titel FROM " + Tabellenname + " INNER JOIN Dokumente ON DokumentNr=Dokumente.Nr ORDER BY Titel, ZugriffAm, ZugriffVon", conn))
                {
                    var reader = command.ExecuteReader();
                    using (DataTable table = new DataTable())
                    {
                        table.Load(reader);
                        reader.Close();
                        return table;
                    }
                }
            }
        }

        /// <summary>
        /// Delegates to the base class, so it does not use the join query of TableView.
        /// </summary>
        public override async Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
        {
            return await base.TableViewAsync(where, orderby, parameter);
        }
    }
}
