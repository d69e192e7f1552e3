/*
 * Maps one yearly manual depreciation amount to a row of the AFA_DetailManuell table. The
 * constructor fixes the table name, object identifier, connection data and the dialog texts the
 * base class shows. ValidateObject rejects an entry with a zero amount. DatenbanktabelleErstellen
 * builds the CREATE TABLE statement in the dialect of the chosen provider.
 */
using System;

using QuavoLix.Core;
using RalvaFen;
using PribeRel.Buchen;
using PribeRel.AFA;

namespace PribeRel.AFA
{
    /// <summary>
    /// Each instance stands for one row keyed by Nr, linking the amount for year AFAJahr to the
    /// record given by AFAGuid.
    /// </summary>
    public class cAFA_DetailManuell : cDatabaseObject
    {
        #region Enums

        public enum enValidation
        {
            OK,
            AbschreibungNull
        }

        #endregion

        private const string objectGUID = "{EA28E79F-64D5-4D0E-9EBA-E3E7F4505710}";

        #region Properties

        [IsFeldAttribute(true), IsPrimaryKeyAttribute(true)]
        public int Nr { get; set; }

        [IsFeldAttribute(true)]
        public Guid AFAGuid { get; set; }

        [IsFeldAttribute(true)]
        public int AFAJahr { get; set; }

        [IsFeldAttribute(true)]
        public double Abschreibung_lfd_Jahr { get; set; }

        /// <summary>
        /// Carries no IsFeldAttribute, and the created table has no column for it.
        /// </summary>
        public double Prozent { get; set; }

        #endregion

        #region Konstruktor

        public cAFA_DetailManuell(string connectionstring, cConnection.enProvider provider)
        {
            Tabellenname = "AFA_DetailManuell";
            ObjectGUID = objectGUID;
            ConnectionString = connectionstring;
            Provider = provider;
            NeuSpeichernText = "Soll die neue Abschreibung gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen der aktuellen Abschreibung gespeichert werden?";
            NeuFormText = "Abschreibung neu";
            BearbeitenFormText = "Abschreibung bearbeiten";
            LoeschenFrageText = "Abschreibung löschen?";
            LoeschenFrageTextMehrfach = "Markierte Abschreibungen löschen?";
        }

        #endregion

        #region Methoden

        /// <summary>
        /// Returns an enValidation value boxed as object. Only an amount of exactly 0 is flagged,
        /// so negative amounts pass as OK.
        /// </summary>
        public override object ValidateObject()
        {
            if (this.Abschreibung_lfd_Jahr == 0)
            {
                return enValidation.AbschreibungNull;
            }

            return enValidation.OK;
        }

        
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            string strCreate = string.Empty;

            // Both branches create the same four columns, matching the properties marked
            // IsFeldAttribute. Access gets Long/GUID/double and every other provider gets
            // int/UNIQUEIDENTIFIER/float.
            if (Provider == cConnection.enProvider.Access)
            {
                strCreate = "CREATE TABLE " + Tabellenname + " ([Nr] Long PRIMARY KEY, [AFAGuid] GUID NOT NULL, [AFAJahr] Long, [Abschreibung_lfd_Jahr] double)";
            }
            else
            {
                strCreate = "CREATE TABLE " + Tabellenname + " ([Nr] int PRIMARY KEY, [AFAGuid] UNIQUEIDENTIFIER NOT NULL, [AFAJahr] int, [Abschreibung_lfd_Jahr] float)";
            }

            // Runs on the connection passed in by the caller; this method neither opens nor closes
            // it.
            using (cCommand comm = new cCommand(strCreate, conn))
            {
                comm.ExecuteNonQuery();
            }
        }

        #endregion
    }
}
