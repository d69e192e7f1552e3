/*
 * Manages balance-sheet classification codes (Gliederungskennzahlen) in the Gliederungskennzahlen
 * table, working only on rows whose GKZ_Auswertung_Typ equals GKZAuswertungTypBilanz. On SQL
 * Server every row also belongs to a Mandant: the table and its unique index include that column,
 * and both the duplicate check in ValidateObject and TableView filter by it. On Access no Mandant
 * column exists, so a code number must be unique per evaluation type across the whole table.
 * RowView narrows TableView to the current Nr, so all filters also apply to the single-row view.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using QuavoLix.Core;
using RalvaFen;

namespace PribeRel
{
    public class cGliederungskennzahlBilanz : cDatabaseObject
    {
        /// <summary>
        /// Type code that selects the balance-sheet rows; ValidateObject and TableView compare
        /// GKZ_Auswertung_Typ against this value.
        /// </summary>
        public const int GKZAuswertungTypBilanz = 2; // Bilanz
        //************************************************************************************************************************
        // Object GUID
        //************************************************************************************************************************
        private const string objectGUID = "{8DFC0B24-CD85-4CEF-88F1-8C73126848FF}";
        /// <summary>
        /// Results of ValidateObject; the empty-Bezeichnung check runs before the duplicate-number
        /// check.
        /// </summary>
        public enum enValidation
        {
            OK,
            KeineBezeichnung,
            NummerBereitsVorhanden
        }

        [IsFeld(true), IsPrimaryKey(true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }
        /// <summary>
        /// The code number shown to users and used as DisplayMember. It is unique together with the
        /// evaluation type (and, on SQL Server, the Mandant), as enforced by the unique index.
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "GKZNr", ColumnCaption = "Nummer", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = QuavoLix.UI.Grid.cGridDisplayColumn.enSortOrder.Ascending)]
        [DisplayInGrid(Columnname = "GKZNr", ColumnCaption = "Nummer", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = QuavoLix.UI.Grid.cGridDisplayColumn.enSortOrder.Ascending)]
        public int GKZNr { get; set; }
        /// <summary>
        /// Stored as Short/smallint. The filters in this class read it only from the database,
        /// never from this property.
        /// </summary>
        [IsFeld(true)]
        public int GKZ_Auswertung_Typ { get; set; }
        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2)]
        [DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2)]
        public string Bezeichnung { get; set; }
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Aktiva", ColumnCaption = "Aktiva", Visible = true, VisibleIndex = 3, DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool Aktiva { get; set; }
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Passiva", ColumnCaption = "Passiva", Visible = true, VisibleIndex = 4, DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool Passiva { get; set; }
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "geaendert_am", ColumnCaption = "Geändert am", Visible = true, VisibleIndex = 5, DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Date)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime Geaendert_am { get; set; }
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "geaendert_von", ColumnCaption = "Geändert von", Visible = true, VisibleIndex = 6)]
        public string Geaendert_von { get; set; }
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "JABGKZ", ColumnCaption = "GKZ Jahresabschluss Firmenbuchgericht", Visible = false, VisibleIndex = -1)]
        public string JABGKZ { get; set; }
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "EBilanzGKZ", ColumnCaption = "GKZ EBilanz", Visible = false, VisibleIndex = -1)]
        public string EBilanzGKZ { get; set; }
        /// <summary>
        /// Marked as a field only for SQL Server, matching the Access CREATE TABLE, which has no
        /// Mandant column. It is nullable on the object but NOT NULL in the SQL Server table.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        //************************************************************************************************************************
        // Konstruktor
        //************************************************************************************************************************
        public cGliederungskennzahlBilanz(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;
            // The same table can hold codes of other evaluation types, so each query below adds
            // the type filter.
            Tabellenname = "Gliederungskennzahlen";
            ObjectGUID = objectGUID;
            NeuSpeichernText = "Soll die neue Gliederungskennzahl Bilanz gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen der aktuellen Gliederungskennzahl Bilanz gespeichert werden?";
            NeuFormText = "Gliederungskennzahl Bilanz neu";
            BearbeitenFormText = "Gliederungskennzahl Bilanz bearbeiten";
            LoeschenFrageText = "Gliederungskennzahl Bilanz löschen?";
            LoeschenFrageTextMehrfach = "Markierte Gliederungskennzahlen Bilanz löschen?";
            // Dropdowns show the code number but bind to the key Nr.
            DisplayMember = "GKZNr"; // Für Dropdown
            ValueMember = "Nr"; // Für Dropdown

            // Links Nr to GKZNr in Jahresabschluss_Aufbau_Positionen; the message is the text for
            // refusing to delete a code that is still used there.
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Jahresabschluss_Aufbau_Positionen", FremdtabelleFeld = "GKZNr", MeldungLoeschen = "Die Gliederungskennzahl kann nicht gelöscht werden, da Sie in den Aufbauten noch benötigt wird!" });
        }
        //************************************************************************************************************************
        // Überprüft die Geschäftsregeln der Klasse
        //************************************************************************************************************************
        public override object ValidateObject()
        {
            // A missing Bezeichnung is reported before any database access takes place.
            if (string.IsNullOrEmpty(Bezeichnung)) return enValidation.KeineBezeichnung;

            // The duplicate check runs only for objects that were not loaded from the database. An
            // edited, loaded record is not checked against other rows here.
            if (!Geladen)
            {
                using (cConnection conn = new cConnection(Provider, ConnectionString))
                {
                    conn.Open();
                    string strSql = string.Empty;
                    // Mirrors the unique index: Access counts the same GKZNr within type 2, SQL
                    // Server also requires the same Mandant. For example, an existing 100 for
                    // Mandant 3 blocks a new 100 for Mandant 3, but not one for Mandant 4.
                    if (Provider == cConnection.enProvider.Access)
                    {
                        strSql = "SELECT COUNT(Nr) FROM " + Tabellenname + " WHERE GKZ_Auswertung_Typ=@AuswertungTyp AND GKZNr=@GKZNr";
                    }
                    else
                    {
                        strSql = "SELECT COUNT(Nr) FROM " + Tabellenname + " WHERE GKZ_Auswertung_Typ=@AuswertungTyp AND GKZNr=@GKZNr AND Mandant=@Mandant";
                    }
                    
                    using (cCommand cmd = new cCommand(strSql, conn))
                    {
                        // Uses the class constant rather than the GKZ_Auswertung_Typ property, so
                        // the check always applies to balance-sheet codes.
                        cmd.Parameters.Add(new cParameter("@AuswertungTyp", GKZAuswertungTypBilanz));
                        cmd.Parameters.Add(new cParameter("@GKZNr", GKZNr));
                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }
                        // Any count above zero means the number is taken; the first match is
                        // enough.
                        if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0) return enValidation.NummerBereitsVorhanden;
                    }
                }
            }

            return enValidation.OK;
        }

        //************************************************************************************************************************
        // Aktualisiert die Datenbanktabelle vom Alt- in den Neuzustand nach Versionsupgrade
        // return: true = OK, false = Fehler
        //************************************************************************************************************************
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            // This table has no schema changes for any version, so every upgrade step reports
            // success.
            return true;
        }

        //************************************************************************************************************************
        // Erstellt die Tabelle in der Datenbank nach Parametern der Klassen-Eigenschaften
        //************************************************************************************************************************
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            // Creating the table and its unique index share one transaction, so a failing index
            // leaves no half-created table behind.
            var trans = conn.BeginTransaction();
            try
            {
                string strSql;
                if (Provider == cConnection.enProvider.Access)
                {
                    // On Access, Aktiva and Passiva are NOT NULL; the SQL Server variant leaves
                    // them nullable but adds a required Mandant column.
                    strSql = "CREATE TABLE [Gliederungskennzahlen] ([Nr] Long PRIMARY KEY, [GKZNr] Long, [GKZ_Auswertung_Typ] Short, [Bezeichnung] VarChar(150), [Aktiva] Bit NOT NULL, [Passiva] Bit NOT NULL, [geaendert_am] DateTime, [geaendert_von] VarChar(35), [JABGKZ] VarChar(25),[EBilanzGKZ] VarChar(25))";
                }
                else
                {
                    strSql = "CREATE TABLE [Gliederungskennzahlen] ([Nr] int PRIMARY KEY, [GKZNr] int, [GKZ_Auswertung_Typ] smallint, [Bezeichnung] nvarchar(150), [Aktiva] Bit, [Passiva] Bit, [geaendert_am] DateTime, [geaendert_von] nvarchar(35), [JABGKZ] nvarchar(25),[EBilanzGKZ] nvarchar(25), [Mandant] int NOT NULL)";
                }
                using (cCommand cmd = new cCommand(strSql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                if (Provider == cConnection.enProvider.Access)
                {
                    // WITH DISALLOW NULL makes Access reject rows where GKZNr or
                    // GKZ_Auswertung_Typ is null.
                    strSql = "CREATE UNIQUE INDEX [Index_GKZNr_Typ] ON [Gliederungskennzahlen] ([GKZNr], [GKZ_Auswertung_Typ]) WITH DISALLOW NULL";
                }
                else
                {
                    // Including Mandant lets each Mandant use the same code numbers independently.
                    strSql = "CREATE UNIQUE INDEX [Index_GKZNr_Typ] ON [Gliederungskennzahlen] ([GKZNr], [GKZ_Auswertung_Typ], [Mandant])";
                }
                using (cCommand cmd = new cCommand(strSql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }
                trans.Commit();
            }
            catch (Exception ex)
            {
                // Rolls back table and index together and rethrows, keeping the original exception
                // as inner exception.
                trans.Rollback();
                throw new Exception(ex.Message, ex);
            }
        }

        //************************************************************************************************************************
        // Liefert für das übergebene Objekt zurück
        //************************************************************************************************************************
        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            // Mandant is not among the selected columns, although it is used in the filter on SQL
            // Server.
            string strSql = "SELECT Nr, GKZNr, GKZ_Auswertung_Typ, Bezeichnung, Aktiva, Passiva, geaendert_am, geaendert_von, JABGKZ, EBilanzGKZ FROM " + Tabellenname;

            // A where passed in must already begin with " WHERE", because the Mandant and type
            // conditions are appended with " AND". For example, an empty where with Mandant 5
            // becomes " WHERE Gliederungskennzahlen.Mandant=5".
            if (Provider == cConnection.enProvider.SQLServer) // Mandantenbezogene Gliederungskennzahlen
            {
                if (string.IsNullOrEmpty(where))
                {
                    where = " WHERE " + Tabellenname + ".Mandant=" + Mandant.ToString();
                }
                else
                {
                    where += " AND " + Tabellenname + ".Mandant=" + Mandant.ToString();
                }
            }

            // The type filter is always added last. For example, " WHERE Nr=12" on SQL Server with
            // Mandant 5 ends as " WHERE Nr=12 AND Gliederungskennzahlen.Mandant=5 AND
            // GKZ_Auswertung_Typ=2".
            if (!string.IsNullOrEmpty(where))
            {
                strSql += where + " AND GKZ_Auswertung_Typ=" + GKZAuswertungTypBilanz.ToString();
            }
            else
            {
                strSql += " WHERE GKZ_Auswertung_Typ=" + GKZAuswertungTypBilanz.ToString();
            }

            // orderby is appended as given, so the caller must supply the leading space and the
            // ORDER BY keyword.
            if (!string.IsNullOrEmpty(orderby))
            {
                strSql += orderby;
            }

            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();

                using (cCommand cmd = new cCommand(strSql, conn))
                {
                    using (cDataAdapter adapter = new cDataAdapter(cmd))
                    {
                        using (DataSet ds = new DataSet())
                        {
                            adapter.Fill(ds);
                            // The adapter fills the result into the first table of the DataSet,
                            // and that table is what the method returns.
                            return ds.Tables[0];
                        }
                    }
                }
            }
        }

        //************************************************************************************************************************
        // Liefert die aktuelle Zeile als DataTable zurück (nur zum binden der Controls)
        //************************************************************************************************************************
        public override DataTable RowView()
        {
            // Builds on TableView, so the row is found only if it also matches the type filter
            // and, on SQL Server, the current Mandant.
            return TableView(" WHERE Nr=" + Nr.ToString(), string.Empty, null);
        }
    }
}
