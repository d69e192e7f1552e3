/*
 * Gathers the UVA code figures for a period and passes them, together with client, tax office and
 * representative data, to a cNETStarterU1 object for the U1 display. KennziffernErmitteln, or its
 * async wrapper, must run first and finish, because SteuererklaerungAnzeigen iterates the stored
 * list.
 */
using PribeRel.Steuererklaerungen;
using PribeRel.UVA;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PribeRel.Steuererklaerungen
{
    public sealed class cU1
    {
        /// <summary>
        /// Filled only by KennziffernErmitteln and read by SteuererklaerungAnzeigen. It stays null
        /// until the first call, and each later call replaces it.
        /// </summary>
        List<cUVAKennziffer> uvaKennziffern;

        public async Task KennziffernErmittelnAsync(string connectionstring, RalvaFen.cConnection.enProvider provider, DateTime von, DateTime bis, bool istversteuerung, int mandant)
        {
            // Runs the synchronous method on a thread-pool task. Callers should await it before
            // showing the return, since the list is assigned inside the task.
            await Task.Run(() => { this.KennziffernErmitteln(connectionstring, provider, von, bis, istversteuerung, mandant); });
        }

        public void KennziffernErmitteln(string connectionstring, RalvaFen.cConnection.enProvider provider, DateTime von, DateTime bis, bool istversteuerung, int mandant)
        {
            cUVAErmittelnAktion u = new cUVAErmittelnAktion(provider, mandant);
            // Passes the single connection string as a one-element array, with istversteuerung in
            // its position among the fixed flags.
            uvaKennziffern = u.UVAErmittelnAT(new string[] { connectionstring }, von, bis, false, false, istversteuerung, true);
        }

        public void SteuererklaerungAnzeigen(cMandant mandant, int jahr, DateTime von, DateTime bis, string steuerGUID, string programmPfad, string datenPfad,
            string hilfeDatei, string finanzonlinePfad, string finanzaemterDatei, string basisPDF, string steuernummerUebermittler, string programmTitel,
            string steuerlicheVertretung1, string steuerlicheVertretung2, string steuerlicheVertretung3)
        {
            ZalsaNix.cNETStarterU1 dll = new ZalsaNix.cNETStarterU1();
            dll.SteuerGUID = steuerGUID;
            dll.MatchcodeMandant = mandant.Kurzbez;
            dll.Datenpfad = datenPfad;
            dll.HelpFile = hilfeDatei;
            dll.FinanzaemterDatei = finanzaemterDatei;
            dll.Finanzonlinepfad = finanzonlinePfad;
            dll.AppTitle = programmTitel;
            dll.BasisPDF = basisPDF;
            dll.SteuernummerUebermittler = steuernummerUebermittler;
            dll.BezeichnungUnternehmen = mandant.Firmenname;
            // The parts are joined with single spaces and only the outer ends are trimmed. Empty
            // middle parts leave double spaces: Strasse "Gasse", Hausnummer "5", empty Stiege and
            // Tuernummer "3" give "Gasse 5  3".
            dll.Strasse = (mandant.Strasse + " " + mandant.Hausnummer + " " + mandant.Stiege + " " + mandant.Tuernummer).Trim();
            dll.PLZOrt = (mandant.PLZ + " " + mandant.Ort).Trim();
            dll.Telefon = mandant.Telefon;
            dll.Finanzamt1 = mandant.FinanzamtObjekt.Finanzamt;
            dll.Finanzamt2 = mandant.FinanzamtObjekt.Strasse;
            // Unlike PLZOrt this is not trimmed, so an empty Plz leaves a leading space.
            dll.Finanzamt3 = mandant.FinanzamtObjekt.Plz + " " + mandant.FinanzamtObjekt.Ort;
            dll.FAGrossbetriebe = mandant.FinanzamtObjekt.FamtGrossbetrieb;
            // The two flags are always opposite, derived from the same FamtGrossbetrieb value.
            dll.FAOesterreich = !mandant.FinanzamtObjekt.FamtGrossbetrieb;
            dll.SteuerlicheVertretung1 = steuerlicheVertretung1;
            dll.SteuerlicheVertretung2 = steuerlicheVertretung2;
            dll.SteuerlicheVertretung3 = steuerlicheVertretung3;
            dll.Steuernummer = mandant.SteuernummerKomplettOhneSonderzeichen();

            // Every stored code is added, with its amount, tax and minus flag, before U1Anzeigen
            // runs.
            foreach (cUVAKennziffer k in uvaKennziffern)
            {
                dll.AddKZ(k.Kennziffer, k.Betrag, k.Steuer, k.Minuswert);
            }

            dll.U1Anzeigen(von, bis, jahr);
        }


    }
}
