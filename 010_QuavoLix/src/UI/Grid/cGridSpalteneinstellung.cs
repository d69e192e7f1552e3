namespace QuavoLix.UI.Grid
{
    /// <summary>
    /// Gespeicherte Einstellung einer Grid-Spalte eines Benutzers (Zeile der Tabelle GridSpalteneinstellungen)
    /// </summary>
    public sealed class cGridSpalteneinstellung
    {
        public string ObjectGUID { get; set; }
        public string Spalte { get; set; }
        public int Breite { get; set; }
        public bool Sichtbar { get; set; }
        public int Positionsnr { get; set; }
        public int GroupIndex { get; set; }
        public int SortIndex { get; set; }
        public int SortMode { get; set; }
        public int SortOrder { get; set; }
    }
}
