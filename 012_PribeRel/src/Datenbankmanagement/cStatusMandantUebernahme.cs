/*
 * Holds the outcome of one tenant takeover: whether it succeeded and, as plain text, the error
 * message.
 */
namespace PribeRel.Datenbankmanagement
{
    public sealed class cStatusMandantUebernahme
    {

        public bool Uebernommen { get; set; }

        public string Fehlermeldung { get; set; }


        public cStatusMandantUebernahme(bool uebernommen, string fehlermeldung)
        {
            Uebernommen = uebernommen;
            Fehlermeldung = fehlermeldung;
        }
    }
}
