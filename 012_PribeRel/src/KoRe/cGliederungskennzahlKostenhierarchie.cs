/*
 * Maps entries of the shared Gliederungskennzahlen table to one record type, limited to rows whose
 * GKZ_Auswertung_Typ equals GKZAuswertungTypKostenhierarchie. The constructor sets the connection,
 * the table name and the dialog texts. The property attributes say which fields are stored and how
 * they appear in grids and dropdowns. ValidateObject checks a record before saving and can query
 * the table for a duplicate GKZNr. TableView builds the read query, adding the type filter and, on
 * SQL Server, a Mandant filter. RowView reuses TableView to load the single row for the current
 * Nr.
 */
namespace PribeRel.KoRe
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Text;

    using QuavoLix.Core;
    using QuavoLix.UI.Grid;
    using RalvaFen;

    public class cGliederungskennzahlKostenhierarchie : cDatabaseObject
    {
        #region Constructors

        /// <summary>
        /// Dropdowns show GKZNr as the visible text and use Nr as the key value. The German strings
        /// are the confirmation prompts and form captions used for new, edit and delete actions.
        /// </summary>
        public cGliederungskennzahlKostenhierarchie(string connectionstring, cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;

            this.Tabellenname = "Gliederungskennzahlen";

            ObjectGUID = objectGUID;
            DisplayMember = "GKZNr";
            ValueMember = "Nr";

            NeuSpeichernText = "Soll die neue Gliederungskennzahl Kostenhierarchie gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen der aktuellen Gliederungskennzahl Kostenhierarchie gespeichert werden?";

            NeuFormText = "Gliederungskennzahl Kostenhierarchie neu";
            BearbeitenFormText = "Gliederungskennzahl Kostenhierarchie bearbeiten";

            LoeschenFrageText = "Gliederungskennzahl Kostenhierarchie löschen?";
            LoeschenFrageTextMehrfach = "Markierte Gliederungskennzahlen Kostenhierarchie löschen?";
        }

        #endregion

        #region Public variables

        /// <summary>
        /// This fixed type value filters the duplicate check and every TableView query, so rows
        /// with other GKZ_Auswertung_Typ values in the same table are not counted or listed.
        /// </summary>
        public const int GKZAuswertungTypKostenhierarchie = 4;

        /// <summary>
        /// Nr is the primary key but, unlike Nr in cKalkulatorischeKosten, it carries no
        /// IsAutoWertFeld attribute.
        /// </summary>
        [IsFeld(true), IsPrimaryKey(true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true)]
        public int Nr { get; set; }

        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "GKZNr", ColumnCaption = "Nummer", Visible = true, VisibleIndex = 1, SortIndex = 1, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        [DisplayInGrid(Columnname = "GKZNr", ColumnCaption = "Nummer", Visible = true, VisibleIndex = 1, SortIndex = 1, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        public int GKZNr { get; set; }

        /// <summary>
        /// Stored, but hidden from grid and dropdown. Queries filter on the constant rather than on
        /// this property.
        /// </summary>
        [IsFeld(true)]
        public int GKZ_Auswertung_Typ { get; set; }

        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2)]
        [DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2)]
        public string Bezeichnung { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "geaendert_am", ColumnCaption = "Geändert am", Visible = true, VisibleIndex = 5, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.DateTime)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime Geaendert_am { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "geaendert_von", ColumnCaption = "Geändert von", Visible = true, VisibleIndex = 6)]
        public string Geaendert_von { get; set; }

        /// <summary>
        /// Mandant is optional and marked for the JALROZAFiBu database only; on SQL Server it
        /// scopes lookups to one client.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Checks run in a fixed order. An empty or null Bezeichnung is reported before any
        /// database access. The uniqueness query runs only after that check passes.
        /// </summary>
        public override object ValidateObject()
        {
            if (string.IsNullOrEmpty(Bezeichnung))
            {
                return enValidation.KeineBezeichnung;
            }

            // The duplicate lookup runs only while Geladen is false. When Geladen is true, an
            // unchanged GKZNr is not reported as already present.
            if (!Geladen)
            {
                using (cConnection conn = new cConnection(Provider, this.ConnectionString))
                {
                    conn.Open();

                    string sql = string.Empty;
                    // On Access the count covers the whole table for this type. On SQL Server it
                    // is also narrowed to the current Mandant.
                    if (Provider == cConnection.enProvider.Access)
                    {
                        sql = "SELECT COUNT(Nr) FROM " + Tabellenname + " WHERE GKZ_Auswertung_Typ=@AuswertungTyp AND GKZNr=@GKZNr";
                    }
                    else
                    {
                        sql = "SELECT COUNT(Nr) FROM " + Tabellenname + " WHERE GKZ_Auswertung_Typ=@AuswertungTyp AND GKZNr=@GKZNr AND Mandant=@Mandant";
                    }

                    using (cCommand cmd = new cCommand(sql, conn))
                    {
                        cmd.Parameters.Add(new cParameter("@AuswertungTyp", GKZAuswertungTypKostenhierarchie));
                        cmd.Parameters.Add(new cParameter("@GKZNr", GKZNr));

                        // Adds @Mandant only for SQL Server, because only that SQL text contains
                        // the placeholder.
                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        // Any count above zero means another row of this type already uses GKZNr.
                        // Example: GKZNr 10 already stored with type 4 gives count 1, which
                        // returns NummerBereitsVorhanden.
                        if (QuavoLix.cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
                        {
                            return enValidation.NummerBereitsVorhanden;
                        }
                    }
                }
            }

            return enValidation.OK;
        }

        /// <summary>
        /// Reports success without running any statement for the given version.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }

        /// <summary>
        /// The where text is appended directly after the table name, so it must begin with "
        /// WHERE". The type filter is then joined to it with AND. The parameter list is not passed
        /// to the command here.
        /// </summary>
        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT Nr, GKZNr, GKZ_Auswertung_Typ, Bezeichnung, geaendert_am, geaendert_von FROM " + Tabellenname);
            if (!string.IsNullOrEmpty(where))
            {
                // Example: where " WHERE GKZNr=5", Mandant 3 on SQL Server, orderby " ORDER BY
                // GKZNr" gives "... FROM Gliederungskennzahlen WHERE GKZNr=5 AND
                // GKZ_Auswertung_Typ=4 AND Gliederungskennzahlen.Mandant=3 ORDER BY GKZNr".
                sql.Append(where + " AND GKZ_Auswertung_Typ=" + GKZAuswertungTypKostenhierarchie);
            }
            else
            {
                sql.Append(" WHERE GKZ_Auswertung_Typ=" + GKZAuswertungTypKostenhierarchie);
            }

            if (Provider == cConnection.enProvider.SQLServer)
            {
                // With a null Mandant no client filter is added, so rows of every Mandant for this
                // type are returned.
                if (Mandant != null)
                {
                    sql.Append(" AND " + Tabellenname + ".Mandant=" + QuavoLix.cHelper.VarToInt(Mandant));
                }
            }

            if (!string.IsNullOrEmpty(orderby))
            {
                // Appended last, so orderby must carry its own " ORDER BY" keyword.
                sql.Append(orderby);
            }

            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();

                using (cCommand cmd = new cCommand(sql.ToString(), conn))
                {
                    using (cDataAdapter da = new cDataAdapter(cmd))
                    {
                        using (DataSet ds = new DataSet())
                        {
                            da.Fill(ds);

                            return ds.Tables[0];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For Nr 12 the query ends "WHERE Nr=12 AND GKZ_Auswertung_Typ=4". A row with that Nr but
        /// another type yields an empty table.
        /// </summary>
        public override DataTable RowView()
        {
            return TableView(" WHERE Nr=" + Nr, string.Empty, null);
        }

        #endregion

        #region private & protected variables

        /// <summary>
        /// Assigned to ObjectGUID in the constructor.
        /// </summary>
        private const string objectGUID = "{D9C3D79C-9E57-4F89-9F01-20C3DD232908}";

        #endregion

        #region Nested types

        /// <summary>
        /// ValidateObject returns these values boxed as object. Callers compare against them to
        /// decide whether saving may proceed.
        /// </summary>
        public enum enValidation
        {
            OK,
            KeineBezeichnung,
            NummerBereitsVorhanden,
        }

        #endregion
    }
}
