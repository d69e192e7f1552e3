using System;
using System.Windows.Forms;
using System.Reflection;
using RalvaFen;
using QuavoLix.UI.Grid;

namespace QuavoLix.Core
{
    /// <summary>
    /// Wrapperklasse eines Primärschlüssels (Spaltenname und Var auf der Klasse)
    /// zusätzlich auch, ob es ein Wert der auf der Datenbank addiert wird,
    /// bei Autowert-Feldern.
    /// </summary>
    public sealed class cDatabasePrimaryKey
    {
        /// <summary>
        /// True when the database assigns the key value, as with auto-increment fields, so
        /// PropertyValue is only known after the insert.
        /// </summary>
        public bool AutoWert { get; set; }
        public string PropertyName { get; set; }
        /// <summary>
        /// PropertyValue is typed as object, so it can hold keys of any column type.
        /// </summary>
        public Object PropertyValue { get; set; }
        /// <summary>
        /// PropInfo keeps the reflected property so the key value can be read from and written back
        /// to the object by reflection.
        /// </summary>
        public PropertyInfo PropInfo { get; set; }
    }

    /// <summary>
    /// Wrapperklasse von Spaltenname in der Datenbank Tabellename
    /// Primärschlüsselfeld da Value mit Fremdschlüssel übereinstimmt (diese Klasse)
    /// sowie Tabellename des Remote Feldes in dem Object (ist Automatisch aus Primary Attribute)
    /// </summary>
    public sealed class cDatabaseRelation
    {
        public string PrimaryFeld { get; set; }
        /// <summary>
        /// FremdtabelleFeld is the column in Fremdtabelle whose value matches PrimaryFeld of this
        /// class.
        /// </summary>
        public string FremdtabelleFeld { get; set; }
        public string Fremdtabelle { get; set; }
        /// <summary>
        /// Meldung Relation
        /// wenn nicht blank wird sie gelöscht aber dieser Text zuerst ausgegeben
        /// - wenn blank wird beim löschen auf Fremdtabelle geachtet
        /// </summary>
        public string MeldungLoeschen { get; set; }
    }
}
