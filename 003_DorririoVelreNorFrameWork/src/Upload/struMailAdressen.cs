namespace Dorririo.VelreNor.FrameWork.Upload
{
    /// <summary>
    /// A support staff member offered as recipient: the name shown and the mail address.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public struct struMailAdressen
    {
        public string Bezeichnung;
        public string MailAdresse;

        public struMailAdressen(string pBezeichnung, string pMailAdresse)
        {
            Bezeichnung = pBezeichnung;
            MailAdresse = pMailAdresse;
        }

        public override string ToString()
        {
            return Bezeichnung + " <" + MailAdresse + ">";
        }
    }
}
