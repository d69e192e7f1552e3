/*
 * Carries one progress report for a tenant takeover: a display text plus the step it belongs to,
 * from MandantErstellen through KoReBuchungen.
 */
namespace PribeRel.Datenbankmanagement
{
    public sealed class cMandantenUebernahmeProgress
    {
        public enum enProgressStep
        {
            MandantErstellen,
            Stammdaten,
            Sachkonten,
            Personenkonten,
            Einstellungen,
            OffenePosten,
            Buchungen,
            Dokumente,
            Kostenstellen,
            Kostentraeger,
            KoReSonstigeStammdaten,
            KoReBuchungen
        }

        public string Progress { get; set; }

        public enProgressStep Step { get; set; }


        public cMandantenUebernahmeProgress()
        {
        }

        public cMandantenUebernahmeProgress(string progress, enProgressStep step)
        {
            Progress = progress;
            Step = step;
        }


        /// <summary>
        /// Returns only the text, so any control or log that shows the object through ToString
        /// displays the message without the step.
        /// </summary>
        public override string ToString()
        {
            return Progress;
        }
    }
}
