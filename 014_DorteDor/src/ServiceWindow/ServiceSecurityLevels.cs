namespace DorteDor.ServiceWindow
{
    /// <summary>
    /// Sicherheitsstufe des Servicefensters; der Zugangscode ergibt die Stufen 1 bis 5 (ServiceWindowLogin).
    /// </summary>
    public enum ServiceSecurityLevels
    {
        NoLevel = 0,
        ResetSaPassword = 1,
        SelectVisible = 2,
        SelectInvisible = 3,
        All = 4,
        BackupFtpUpload = 5
    }
}
