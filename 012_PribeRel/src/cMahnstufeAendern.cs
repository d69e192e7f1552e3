/*
 * Changes the dunning level (Mahnstufe) of a list of Debitoren_OP rows and returns a text log of
 * the changes. For each id, one row is read into a DataSet, its level is set, lowered or raised,
 * the last-dunned date is optionally cleared, and the row is written back through the adapter. All
 * rows share one open connection. A failure on one row is written into the log and the loop moves
 * on to the next id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RalvaFen;
using System.Data;
using QuavoLix;

namespace PribeRel
{
    sealed class cMahnstufeProtokollInfo
    {
        public int Mahnstufe { get; set; }
        public int AnzahlMahnungen { get; set; }
        public double SummeMahnbetrag { get; set; }
    }
    public sealed class cMahnstufeAendernAktion
    {
        /// <summary>
        /// Selects how the wert argument of MahnstufeAendern is applied to the stored level.
        /// </summary>
        public enum enMahnstufeAktion
        {
            Erhoehen,
            Verringern,
            Setzen
        }

        /// <summary>
        /// Returns one log line per changed row plus any error messages; the string is empty when
        /// debitorenOPs is empty or none of the ids match a row.
        /// </summary>
        public string MahnstufeAendern(cMahnstufeAendernAktion.enMahnstufeAktion aktion,
            int wert, bool mahndatumZuruecksetzen,
            List<int> debitorenOPs,
            RalvaFen.cConnection.enProvider provider, string connectionstring)
        {
            StringBuilder protokollString = new StringBuilder();
            // The connection is opened once and disposed after the last id, so every row is
            // handled over the same connection.
            using (cConnection c = new cConnection(provider, connectionstring))
            {
                c.Open();
                foreach (int debitorenOPNr in debitorenOPs)
                {
                    // Each id has its own try, so an exception on one row neither stops the loop
                    // nor leaves the method.
                    try
                    {
                        using (var Command = new RalvaFen.cCommand("SELECT Nr, Mahnstufe, zuletzt_gemahnt, Belegdatum, OPNummer FROM Debitoren_OP WHERE Debitoren_OP.Nr=@Nr", c))
                        {
                            Command.Parameters.Add(new RalvaFen.cParameter("@Nr", debitorenOPNr, RalvaFen.cParameter.enDataType.Number));
                            using (var DataAdapter = new RalvaFen.cDataAdapter(Command))
                            {
                                // The builder is disposed only after DataAdapter.Update has run,
                                // so it exists for the whole read-and-write of this row.
                                using (var builder = new RalvaFen.cCommandBuilder(DataAdapter))
                                {
                                    using (var DataSet = new DataSet())
                                    {
                                        DataAdapter.Fill(DataSet);
                                        // Ids without a matching row are skipped with no write and
                                        // no log entry; only the first returned row is changed.
                                        if (DataSet.Tables[0].Rows.Count > 0)
                                        {
                                            int mahnstufe = cHelper.VarToInt(DataSet.Tables[0].Rows[0]["Mahnstufe"]);
                                            // Setzen assigns wert as given, while the other two
                                            // cases clamp the result to 0..99.
                                            switch (aktion)
                                            {
                                                case enMahnstufeAktion.Setzen:
                                                    mahnstufe = wert;
                                                    break;
                                                case enMahnstufeAktion.Verringern:
                                                    // Verringern only acts on a positive level; e.g.
                                                    // level 2 minus wert 5 gives -3, which is raised to
                                                    // 0.
                                                    if (mahnstufe > 0)
                                                    {
                                                        mahnstufe -= wert;
                                                        if (mahnstufe < 0)
                                                        {
                                                            mahnstufe = 0;
                                                        }
                                                    }
                                                    break;
                                                case enMahnstufeAktion.Erhoehen:
                                                    // Erhoehen only acts below 99; e.g. 97 plus 5 gives
                                                    // 102, capped to 99, while a level already at 99 or
                                                    // above stays unchanged.
                                                    if (mahnstufe < 99)
                                                    {
                                                        mahnstufe += wert;
                                                        if (mahnstufe > 99)
                                                        {
                                                            mahnstufe = 99;
                                                        }
                                                    }
                                                    break;
                                            }
    
                                            DataSet.Tables[0].Rows[0]["Mahnstufe"] = mahnstufe;
                                            // Clearing zuletzt_gemahnt stores a database NULL
                                            // rather than a date.
                                            if (mahndatumZuruecksetzen)
                                            {
                                                DataSet.Tables[0].Rows[0]["zuletzt_gemahnt"] = DBNull.Value;
                                            }
                                            // Update sends the edited row back to Debitoren_OP;
                                            // the log line below is only appended after this call
                                            // returns without an exception.
                                            DataAdapter.Update(DataSet);
                                            // Log line format: "<OPNummer> vom <Belegdatum as
                                            // short date>, Mahnstufe auf <new level> gesetzt"
                                            // followed by a line break.
                                            protokollString.Append(cHelper.VarToString(DataSet.Tables[0].Rows[0]["OPNummer"]));
                                            protokollString.Append(" vom ");
                                            protokollString.Append(cHelper.VarToDate(DataSet.Tables[0].Rows[0]["Belegdatum"]).ToShortDateString());
                                            protokollString.Append(", Mahnstufe auf ");
                                            protokollString.Append(mahnstufe.ToString());
                                            protokollString.Append(" gesetzt");
                                            protokollString.Append(Environment.NewLine);
                                        }
                                    }
                                }
                            }
                        }   
                    }
                    catch (Exception ex)
                    {
                        // The error text is appended without a trailing line break, so the next
                        // entry continues on the same line.
                        protokollString.Append("Fehler beim Verändern der Mahnstufe " + ex.Message);      
                    }
                }
            }
            return protokollString.ToString();
        }
    }
}
