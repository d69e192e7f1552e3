using System.Data;
using System.Threading.Tasks;
using QuavoLix.UI.Grid;
using QuavoLix.Core;
using RalvaFen;
using System.Collections.Generic;

namespace PribeRel;

/// <summary>
/// Klasse für die Datentabelle: Buchungstexte
/// Diese Klasse enthält alle Datenfelder, Validierungen und Methoden, die direkt mit der Datenbanktabelle verknüpft sind.
/// </summary>
public class cBuchungstext : cDatabaseObject
{
    private const string objectGUID = "{398ACA0F-F803-48EC-94D8-3AE3243AC499}";

    public enum enValidation
    {
        OK,
        /// <summary>
        /// Returned when the text is null or empty; whitespace-only text is not rejected.
        /// </summary>
        TextlaengeNull,
    }

    [IsFeld(true)]
    [IsPrimaryKey(true)]
    [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
    public int Nr { get; set; }

    [IsFeld(true)]
    [DisplayInGrid(Columnname = "Buchungstext", ColumnCaption = "Buchungstext", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
    public string Buchungstext { get; set; }


    [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
    public int? Mandant { get; set; }



    public cBuchungstext(string connectionstring, cConnection.enProvider provider)
    {
        this.ConnectionString = connectionstring;
        this.Provider = provider;

        Tabellenname = "Buchungstexte";
        ObjectGUID = objectGUID;
        // DisplayMember and ValueMember bind dropdowns to the text shown and the Nr stored.
        DisplayMember = "Buchungstext";
        ValueMember = "Nr";

        NeuSpeichernText = "Soll der neue Buchungstext gespeichert werden?";
        AenderungenSpeichernText = "Sollen die Änderungen des aktuellen Buchungstext gespeichert werden?";
        NeuFormText = "Buchungstext neu";
        BearbeitenFormText = "Buchungstext bearbeiten";
        LoeschenFrageText = "Buchungstext löschen?";
        LoeschenFrageTextMehrfach = "Markierte Buchungstexte löschen?";
    }

    public override object ValidateObject()
    {
        if (string.IsNullOrEmpty(Buchungstext))
        {
            return enValidation.TextlaengeNull;
        }

        return enValidation.OK;
    }

    /// <summary>
    /// Gibt die Tabellenansicht der Buchungstextsdaten zurueck.
    /// </summary>
    /// <param name="where">Die WHERE-Bedingung, die die Daten filtert.</param>
    /// <param name="orderby">Die Sortierbedingung.</param>
    /// <param name="parameter">Liste der zu verwendenden Parameter.</param>
    /// <returns>Die Tabellenansicht der Buchungstextsdaten.</returns>
    public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
    {
        // On SQL Server the client filter is added before the base view runs, so texts of other
        // clients never appear. Mandant is concatenated into the SQL as literal text.
        if (this.Provider == cConnection.enProvider.SQLServer)
        {
            if (string.IsNullOrEmpty(where))
            {
                where = " WHERE " + Tabellenname + ".Mandant=" + Mandant.ToString();
            }
            else
            {
                where = where + " AND " + Tabellenname + ".Mandant=" + Mandant.ToString();
            }
        }
        return base.TableView(where, orderby, parameter);
    }

    /// <summary>
    /// Gibt die Tabellenansicht der Buchungstextsdaten zurueck asynchron zurueck.
    /// </summary>
    /// <param name="where">Die WHERE-Bedingung, die die Daten filtert.</param>
    /// <param name="orderby">Die Sortierbedingung.</param>
    /// <param name="parameter">Liste der zu verwendenden Parameter.</param>
    /// <returns>Die Tabellenansicht der Buchungstextsdaten.</returns>
    public override Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
    {
        // Unlike TableView, the async path adds no Mandant filter, so on SQL Server it returns
        // texts of every client.
        return base.TableViewAsync(where, orderby, parameter);
    }

    /// <summary>
    /// The Buchungstexte table has no structural updates for any version.
    /// </summary>
    public override bool UpdateDatabaseObject(cConnection conn, System.Data.Common.DbTransaction trans, int version)
    {
        return true;
    }

    /// <summary>
    /// Erstellt die Datenbanktabelle für Buchungstexte basierend auf der aktuellen Datenbankverbindung.
    /// Diese Methode erstellt eine Verknüpfung, je nach Provider (MSAccess oder MSSQL), mit der Datenbankstruktur.
    /// </summary>
    /// <param name="conn">Die Datenbankverbindung, die für die Erstellung der Tabelle verwendet wird.</param>
    public override void DatenbanktabelleErstellen(cConnection conn)
    {
        string sql = string.Empty;

        // The column sets differ by provider: only SQL Server gets Mandant, as NOT NULL. Neither
        // schema declares a primary key on Nr.
        if (this.Provider == cConnection.enProvider.SQLServer)
        {
            sql = "CREATE TABLE [Buchungstexte] ([Nr] int, [Buchungstext] nvarchar(255), [Mandant] int NOT NULL)";
        }
        else
        {
            sql = "CREATE TABLE [Buchungstexte] ([Nr] Long, [Buchungstext] VarChar(255))";
        }

        // Runs without a transaction; on failure the exception goes straight to the caller.
        using (cCommand cmd = new cCommand(sql, conn))
        {
            cmd.ExecuteNonQuery();
        }
    }
}
