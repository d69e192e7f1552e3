namespace DorteDor.ServiceWindow
{
    /// <summary>
    /// Art der Datenbank, die im Servicefenster geöffnet wird.
    /// </summary>
    public enum ServiceDatabaseType
    {
        Access,
        SQL,
        AccessGeneralJetOleDb40
    }
}
