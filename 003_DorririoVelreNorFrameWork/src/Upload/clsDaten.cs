namespace Dorririo.VelreNor.FrameWork.Upload
{
    /// <summary>
    /// The tags of the upload settings XML (dsXML/tblXML: servers and paths, dsXML/tblMailAdressen:
    /// recipients) and where that XML is read from.
    /// </summary>
    public static class clsDaten
    {
        /// <summary>
        /// Address the settings file "&lt;program key&gt;.xml" is read from: a URL or a folder. Setting
        /// "Upload.EinstellungenAdresse" of the host's configuration.
        /// </summary>
        public static string EinstellungenAdresse = System.Configuration.ConfigurationManager.AppSettings["Upload.EinstellungenAdresse"] ?? "http://www.nordwerk.example/download/AppNews/";

        public const string tblXML = "tblXML";
        public const string tblMailAdressen = "tblMailAdressen";

        public const string fldReihenfolge = "Reihenfolge";
        public const string fldBezeichnung = "Bezeichnung";
        public const string fldMailAdresse = "MailAdresse";

        public const string fldServer = "Server";
        public const string fldBenutzer = "Benutzer";
        public const string fldKennwort = "Kennwort";
        public const string fldLinkPfad = "LinkPfad";
        public const string fldSecureLinkPfad = "SecureLinkPfad";
        public const string fldHTTPLinkPfad = "HTTPLinkPfad";
        public const string fldHTTPSSLLinkPfad = "HTTPSSLLinkPfad";
        public const string fldHTTPServer = "HTTPServer";
        public const string fldHTTPSSLServer = "HTTPSSLServer";
        public const string fldEMailPfad = "EMailPfad";
    }
}
