/*
 * Saves the lines of Buchung as a booking template called SchabloneName. All lines share the next
 * free template number and are told apart by SplitNr, counting from 1. A connection and a
 * transaction are opened here for the number lookup. On success it commits and clears errmessage;
 * on any exception it rolls back, puts the message into errmessage and returns false.
 */
using QuavoLix;
using RalvaFen;

namespace PribeRel.Buchen
{
    public class cSchabloneAusBuchungAktion
    {
        public cConnection.enProvider Provider { get; set; }

        public string Connectionstring { get; set; }

        public string KoreConnectionstring { get; set; }

        public bool KoreAktiv { get; set; }

        public string SchabloneName { get; set; }

        public cSystembenutzer Systembenutzer { get; set; }

        public cWirtschaftsjahr Wirtschaftsjahr { get; set; }

        public cMandant Mandant { get; set; }

        public cBuchung Buchung { get; set; }

        public bool SchabloneAnlegen(ref string errmessage)
        {
            using (cConnection conn = new cConnection(Provider, Connectionstring))
            {
                conn.Open();
                System.Data.Common.DbTransaction trans = conn.BeginTransaction();

                try
                {
                    int iSplitNr = 1;

                    // größte Nr in Schablonen-Tabelle
                    int iNr = cHelper.ErmittleMaxNrZuTabelle(conn, "Buchungsschablonen", "Nr", trans) + 1;

                    foreach (cBuchungszeile bz in Buchung.Buchungszeilen)
                    {
                        // SplitNr is written onto the caller's booking lines, so they keep the new
                        // numbering after the call.
                        bz.SplitNr = iSplitNr;

                        bz.BerechneBuchung();

                        // Each entry is built with the connection string and provider rather than
                        // with conn.
                        cBuchungsschablone entry = new cBuchungsschablone(Connectionstring, Provider) { Mandant = Mandant.Nr, Nr = iNr };
                        entry.AusBuchungszeileErstellen(bz, SchabloneName);
                        entry.SaveToDB(null, null, (object)null);

                        iSplitNr++;
                    }

                    trans.Commit();
                    errmessage = string.Empty;
                    return true;
                }
                catch (System.Exception ex)
                {
                    trans.Rollback();
                    errmessage = ex.Message;
                    return false;
                }
            }
        }
    }
}
