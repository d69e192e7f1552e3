/*
 * Holds one suggested general ledger account as plain settable properties with no logic of its
 * own. The tax assignments are nullable ints, so an unset value stays distinct from zero. The
 * flags Vorhanden and Aktualisieren and the text Meldung carry per-row status alongside the
 * account data.
 */
namespace PribeRel.ImportExport
{
    /// <summary>
    /// Every property starts at its type default: Nr is 0, the strings are null, the nullable ints
    /// have no value and each bool is false, so a new instance reports not present and not to be
    /// updated.
    /// </summary>
    public sealed class cEUFibuSachkontovorschlag
    {
        /// <summary>Nummer.</summary>
        public int Nr { get; set; }
        /// <summary>Konto.</summary>
        public string Kontonummer { get; set; }
        /// <summary>Bezeichnung.</summary>
        public string Bezeichnung { get; set; }
       /// <summary>Sachkontoart.</summary>
        public int? Sachkontoart { get; set; }
        /// <summary>Typ.</summary>
        public int? Typ { get; set; }
        /// <summary>USt.</summary>
        public int? USt { get; set; }
        /// <summary>VSt verbuchen auf Konto.</summary>
        public int? VSt_verbuchen_auf_Konto { get; set; }
        /// <summary>USt verbuchen auf Konto.</summary>
        public int? USt_verbuchen_auf_Konto { get; set; }
        /// <summary>Umsatzsteuerland.</summary>
        public int? Umsatzsteuerland { get; set; }
        /// <summary>Umsatzsteuerkennzahl.</summary>
        public int? Umsatzsteuerkennzahl { get; set; }
        /// <summary>Zahllastkonto.</summary>
        public bool Zahllastkonto { get; set; }
        /// <summary>Verrechnungskonto Finanzamt.</summary>
        public bool Verrechnungskonto_FA { get; set; }
        /// <summary>Bereits im Kontenrahmen?</summary>
        public bool Vorhanden { get; set; }
        /// <summary>Datensatz aktualisieren?</summary>
        public bool Aktualisieren { get; set; }
        /// <summary>Meldung.</summary>
        public string Meldung { get; set; }
    }
}
