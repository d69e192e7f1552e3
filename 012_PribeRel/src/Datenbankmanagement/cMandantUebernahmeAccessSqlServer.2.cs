using System;
using System.Collections.Specialized;
using System.Data;

using QuavoLix;
using RalvaFen;

namespace PribeRel.Datenbankmanagement
{
    public sealed partial class cMandantUebernahmeAccessSqlServer
    {

        /// <summary>
        /// Builds one new settings row in SQL Server from the first row of the Access Einstellungen
        /// table. The SQL Server table is filled for the current Mandant and Wirtschaftsjahr to
        /// obtain its schema. The new row is then filled column by column from the Access columns,
        /// with key translation for the currency and account columns, and the adapter writes it.
        /// Existing rows for that Mandant and year are neither changed nor checked for.
        /// </summary>
        private Boolean einstellungenAnlegen(ref string errmessage)
        {
            try
            {

                // alle Einträge der Accessdatenbank lesen
                var tblEinstellungenAccess = new DataTable();
                using (var AccessPDBConn = new cConnection(cConnection.enProvider.Access, cHelper.BuildConnectionString(AccessProgrammdatenbankConnectionstring)))
                {
                    AccessPDBConn.Open();

                    using (var AccessDBCommand = new cCommand("SELECT * FROM Einstellungen", AccessPDBConn))
                    {
                        var rdr = AccessDBCommand.ExecuteReader();
                        tblEinstellungenAccess.Load(rdr);
                        rdr.Close();
                    }
                }
                // Only the first Access row is migrated; if the Access table is empty, Rows[0]
                // throws, and the catch below turns that into a false result with the message in
                // errmessage.
                var dataaccessrow = tblEinstellungenAccess.Rows[0];


                // alle Einträge der SQLServerdatenbank lesen
                using (var SQLServerPDBConn = new cConnection(cConnection.enProvider.SQLServer, SQLServerConnectionstring))
                {
                    SQLServerPDBConn.Open();
                    // The SELECT gives ds4.Tables[0] the target columns and gives the command
                    // builder a statement to derive the write from; the only new row in ds4 is the
                    // one added below.
                    using (var ad = new cCommand("SELECT * FROM Einstellungen WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr", SQLServerPDBConn))
                    {
                        ad.Parameters.Add(new cParameter("@Mandant", _mandantNrSQLServer));
                        ad.Parameters.Add(new cParameter("@Wirtschaftsjahr", _wirtschaftsjahrNr));


                        using (var adap = new cDataAdapter(ad))
                        {
                            using (DataSet ds4 = new DataSet())
                            {
                                // The builder is never referenced by name, but adap.Update runs
                                // inside this using block, while the builder attached to adap
                                // still exists.
                                using (new cCommandBuilder(adap))
                                {
                                    adap.Fill(ds4);

                                    // r is created from the SQL Server table's schema, so any
                                    // column not assigned below keeps its default or DBNull when
                                    // the row is inserted.
                                    var r = ds4.Tables[0].NewRow();
                                    // The loop walks the Access columns, not the target ones;
                                    // columns that exist only in SQL Server are set only if a case
                                    // below or the assignments after the loop cover them.
                                    foreach (DataColumn c in tblEinstellungenAccess.Columns)
                                    {
                                        var sql = c.ColumnName;

                                        switch (sql)
                                        {
                                            // The Access value is replaced by the target year; the
                                            // same column is set again after the loop.
                                            case "Wirtschaftsjahr":
                                                r[c.ColumnName] = _wirtschaftsjahrNr;
                                                break;
                                            case "Waehrung":
                                                // Currency keys are translated through
                                                // tblWaehrungen: for an Access value 3 the filter is
                                                // "Nr=3", and that row's NrNeu becomes the target
                                                // value. With no matching row, continue moves on to
                                                // the next column and Waehrung stays unset in r.
                                                var currencyrows = tblWaehrungen.Select("Nr=" + cHelper.VarToShort(dataaccessrow["Waehrung"]));
                                                if (currencyrows.Length == 0)
                                                    continue;

                                                r["Waehrung"] = cHelper.VarToShortNull(currencyrows[0]["NrNeu"]);
                                                break;
                                            case "Rundungsdifferenzen_verbuchen_auf_Konto":
                                            case "Pflichtkonto_1":
                                            case "Pflichtkonto_2":
                                            case "Pflichtkonto_3":
                                            case "Pflichtkonto_4":
                                            case "Pflichtkonto_5":
                                            case "Pflichtkonto_6":
                                            case "Pflichtkonto_7":
                                            case "Pflichtkonto_8":
                                            case "Pflichtkonto_9":
                                            case "Pflichtkonto_10":
                                            case "Pflichtkonto_11":
                                            case "Pflichtkonto_12":
                                            case "Pflichtkonto_13":
                                            case "Pflichtkonto_USt_nicht_faellig":
                                            case "Pflichtkonto_VST_Nicht_faellig":
                                            case "Pflichtkonto_Gewinnausschuettung":
                                                // All listed account columns are translated the same
                                                // way through tblSachkonten: an Access value 1200
                                                // gives the filter "Nr=1200", and that row's NrNeu
                                                // is written. A missing match leaves the column
                                                // unset instead of failing the step.
                                                var sachkontorows = tblSachkonten.Select("Nr=" + cHelper.VarToInt(dataaccessrow[c.ColumnName]));
                                                if (sachkontorows.Length == 0)
                                                    continue;

                                                r[c.ColumnName] = cHelper.VartoIntNull(sachkontorows[0]["NrNeu"]);
                                                break;
                                            case "Umbuchen_auf_Zahllastkonto":
                                                // This column is not copied; the target always
                                                // receives an empty string.
                                                r[c.ColumnName] = string.Empty;
                                                break;
                                            case "Nr":
                                                // The Access key is never copied, so the target
                                                // row's Nr is left to SQL Server.
                                                continue;
                                            default:
                                                // Any other column is copied unchanged, but only
                                                // when a column with exactly the same name exists in
                                                // the target table (string.Equals compares ordinally
                                                // and case-sensitively). Access-only columns are
                                                // dropped silently instead of making the indexer on
                                                // r throw.
                                                var existiert = false;
                                                foreach (var _dc in ds4.Tables[0].Columns)
                                                    if (((DataColumn)_dc).ColumnName.Equals(c.ColumnName))
                                                    {
                                                        existiert = true;
                                                        break;
                                                    }

                                                if (existiert)
                                                    r[c.ColumnName] = dataaccessrow[c.ColumnName];
                                                break;
                                        }
                                    }
                                    // Set after the loop so they override whatever the Access
                                    // columns wrote; an Access column named Mandant would
                                    // otherwise carry the old client number into the new row.
                                    r["Mandant"] = _mandantNrSQLServer;
                                    r["Wirtschaftsjahr"] = _wirtschaftsjahrNr;
                                    ds4.Tables[0].Rows.Add(r);
                                    // Writes the single new row to SQL Server; a constraint
                                    // violation or type mismatch surfaces here as an exception and
                                    // leads to the false result below.
                                    adap.Update(ds4);
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // The message is prefixed with the step name and includes the stack trace, so the
                // caller can tell which migration step failed.
                errmessage = "Einstellungen anlegen: " + e.Message + Environment.NewLine + e.StackTrace;
                return false;
            }
        }


        /// <summary>
        /// Copies voucher circles and their last-used numbers. Both Access tables are read over one
        /// connection first. Then each Belegkreise row becomes a new cBelegkreis for the target
        /// client, and each Belegkreis_Nummern row is inserted directly with the target Mandant and
        /// Wirtschaftsjahr. The Access Nr of a voucher circle is not carried over, and the
        /// Belegkreis column of the number rows is written as its Access value converted to a
        /// string, without key translation.
        /// </summary>
        private Boolean belegkreiseAnlegen(ref string errmessage)
        {
            try
            {

                // alle Einträge der Accessdatenbank lesen
                DataTable tblBelegkreiseAccess = null;
                DataTable tblBelegkreisNrAccess = null;
                using (var AccessPDBConn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    AccessPDBConn.Open();

                    using (var AccessDBCommand = new cCommand("SELECT * FROM Belegkreise", AccessPDBConn))
                    {
                        var rdr = AccessDBCommand.ExecuteReader();
                        tblBelegkreiseAccess = new DataTable();
                        tblBelegkreiseAccess.Load(rdr);
                        rdr.Close();
                    }

                    using (var AccessDBCommand = new cCommand("SELECT * FROM Belegkreis_Nummern", AccessPDBConn))
                    {
                        var rdr = AccessDBCommand.ExecuteReader();
                        tblBelegkreisNrAccess = new DataTable();
                        tblBelegkreisNrAccess.Load(rdr);
                        rdr.Close();
                    }
                }


                // alle Einträge in die SQLServerdatenbank schreiben
                foreach (DataRow zeile in tblBelegkreiseAccess.Rows)
                    new cBelegkreis(SQLServerConnectionstring, cConnection.enProvider.SQLServer)
                    {
                        Bezeichnung = cHelper.VarToString(zeile["Bezeichnung"]),
                        Anmerkung = cHelper.VarToString(zeile["Anmerkung"]),
                        Mandant = _mandantNrSQLServer
                    }.SaveToDB();


                // alle Einträge in die SQLServerdatenbank schreiben
                using (var SQLServerPDBConn = new cConnection(cConnection.enProvider.SQLServer, SQLServerConnectionstring))
                {
                    SQLServerPDBConn.Open();

                    // One open SQL Server connection is shared by all inserts, while a new command
                    // with its own parameter set is created for each row and disposed after it
                    // runs.
                    foreach (DataRow zeile in tblBelegkreisNrAccess.Rows)
                    {
                        using (var ad = new cCommand("INSERT INTO Belegkreis_Nummern (Belegkreis, letzte_Belegnummer, letzte_OPNummer, Mandant, Wirtschaftsjahr) VALUES (@Belegkreis, @letzte_Belegnummer, @letzte_OPNummer, @Mandant, @Wirtschaftsjahr)", SQLServerPDBConn))
                        {
                            ad.Parameters.Add(new cParameter("@Belegkreis", cHelper.VarToString(zeile["Belegkreis"])));
                            // Both last numbers are passed as strings via VarToString, whatever
                            // their type in Access.
                            ad.Parameters.Add(new cParameter("@letzte_Belegnummer", cHelper.VarToString(zeile["letzte_Belegnummer"])));
                            ad.Parameters.Add(new cParameter("@letzte_OPNummer", cHelper.VarToString(zeile["letzte_OPNummer"])));
                            ad.Parameters.Add(new cParameter("@Mandant", _mandantNrSQLServer));
                            ad.Parameters.Add(new cParameter("@Wirtschaftsjahr", _wirtschaftsjahrNr));
                            ad.ExecuteNonQuery();
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                errmessage = "Belegkreise anlegen: " + e.Message + Environment.NewLine + e.StackTrace;
                return false;
            }
        }


        /// <summary>
        /// Copies every Access booking text to SQL Server as a new cBuchungstext for the target
        /// client; only the Buchungstext value and the Mandant are set, and no Nr mapping is kept.
        /// </summary>
        private Boolean buchungstexteAnlegen(ref string errmessage)
        {
            try
            {

                // alle Einträge der Accessdatenbank lesen
                DataTable tblBuchungstexteAccess = null;
                using (var AccessPDBConn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    AccessPDBConn.Open();

                    using (var AccessDBCommand = new cCommand("SELECT * FROM Buchungstexte", AccessPDBConn))
                    {
                        var rdr = AccessDBCommand.ExecuteReader();
                        tblBuchungstexteAccess = new DataTable();
                        tblBuchungstexteAccess.Load(rdr);
                        rdr.Close();
                    }
                }


                // alle Einträge in die SQLServerdatenbank schreiben
                foreach (DataRow zeile in tblBuchungstexteAccess.Rows)
                    new cBuchungstext(SQLServerConnectionstring, cConnection.enProvider.SQLServer)
                    {
                        Buchungstext = cHelper.VarToString(zeile["Buchungstext"]),
                        Mandant = _mandantNrSQLServer
                    }.SaveToDB();

                return true;
            }
            catch (Exception e)
            {
                errmessage = "Buchungstext anlegen: " + e.Message + Environment.NewLine + e.StackTrace;
                return false;
            }
        }


        /// <summary>
        /// Copies down-payment types and keeps the class field tblAnzahlungsarten as a translation
        /// table: each row's NrNeu receives the key the new cAnzahlungsart has after SaveToDB.
        /// anzahlungskontenAnlegen looks up AnzahlungsartNr in this table, so this method has to
        /// run before it.
        /// </summary>
        private Boolean anzahlungsartenAnlegen(ref string errmessage)
        {
            try
            {
                // alle Einträge der Accessdatenbank lesen
                using (var AccessPDBConn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    AccessPDBConn.Open();

                    using (var AccessDBCommand = new cCommand("SELECT * FROM Anzahlungsarten", AccessPDBConn))
                    {
                        var rdr = AccessDBCommand.ExecuteReader();
                        // Replaces the class field, so any mapping from an earlier call is
                        // discarded.
                        tblAnzahlungsarten = new DataTable();
                        tblAnzahlungsarten.Load(rdr);
                        rdr.Close();
                    }
                }
                // NrNeu is appended after Load, so it is DBNull for every row until the save loop
                // below fills it; a failure midway leaves the later rows without a mapping.
                tblAnzahlungsarten.Columns.Add(new DataColumn { ColumnName = "NrNeu", DataType = Type.GetType("System.Int32") });


                // alle Einträge in die SQLServerdatenbank schreiben
                foreach (DataRow zeile in tblAnzahlungsarten.Rows)
                {
                    var ad = new cAnzahlungsart(SQLServerConnectionstring, cConnection.enProvider.SQLServer);
                    ad.Debitor = cHelper.VarToBool(zeile["Debitor"]);
                    ad.Bezeichnung = cHelper.VarToString(zeile["Bezeichnung"]);
                    ad.Standard = cHelper.VarToBool(zeile["Standard"]);
                    ad.Mandant = _mandantNrSQLServer;

                    ad.SaveToDB();
                    // Read after SaveToDB, Nr holds the target key; for example, Access Nr 2 saved
                    // as 15 leaves 15 in that row's NrNeu.
                    zeile["NrNeu"] = ad.Nr;
                }

                return true;
            }
            catch (Exception e)
            {
                errmessage = "Anzahlungsarten anlegen: " + e.Message + Environment.NewLine + e.StackTrace;
                return false;
            }
        }


        /// <summary>
        /// Copies the down-payment account assignments and translates every key on the way:
        /// AnzahlungsartNr through tblAnzahlungsarten, KontoNr through tblDebitoren and then
        /// tblKreditoren, Anzahlungskonto through tblSachkonten and UStSatz through tblUSt. Rows
        /// whose KontoNr is found in neither personal-account table are skipped silently. A missing
        /// match in any of the other three tables throws at its [0] and ends the whole step with
        /// false.
        /// </summary>
        private Boolean anzahlungskontenAnlegen(ref string errmessage)
        {
            try
            {
                // alle Einträge der Accessdatenbank lesen
                var tblAccess = new DataTable();
                using (var AccessPDBConn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    AccessPDBConn.Open();

                    using (var AccessDBCommand = new cCommand("SELECT * FROM Anzahlungskonten WHERE Anzahlungskonto<>@Anzahlungskonto", AccessPDBConn))
                    {
                        // Rows whose Anzahlungskonto is 0 are excluded up front, so the Sachkonten
                        // lookup below only sees non-zero values.
                        AccessDBCommand.Parameters.Add(new cParameter("@Anzahlungskonto", 0));
                        var rdr = AccessDBCommand.ExecuteReader();
                        tblAccess.Load(rdr);
                        rdr.Close();
                    }
                }



                // alle Einträge in die SQLServerdatenbank schreiben
                using (var SQLServerPDBConn = new cConnection(cConnection.enProvider.SQLServer, SQLServerConnectionstring))
                {
                    SQLServerPDBConn.Open();

                    foreach (DataRow zeile in tblAccess.Rows)
                    {
                        using (var ad = new cCommand("INSERT INTO Anzahlungskonten (AnzahlungsartNr, KontoNr, geaendert_am, geaendert_von, Anzahlungskonto, UStSatz, Mandant) VALUES (@AnzahlungsartNr, @KontoNr, @geaendert_am, @geaendert_von, @Anzahlungskonto, @UStSatz, @Mandant)", SQLServerPDBConn))
                        {
                            // Select returns the matching rows as an array; for AnzahlungsartNr 2
                            // the filter is "Nr=2", and element 0's NrNeu is passed on. An empty
                            // array makes [0] throw IndexOutOfRangeException.
                            ad.Parameters.Add(new cParameter("@AnzahlungsartNr", tblAnzahlungsarten.Select("Nr=" + cHelper.VarToInt(zeile["AnzahlungsartNr"]))[0]["NrNeu"]));

                            // die Kontonummer muss ggf. von Debitoren oder Kreditoren übernommen werden
                            int? kontonummer = null;
                            // Debitors are searched first, so if the same Access number exists in
                            // both tblDebitoren and tblKreditoren, the debitor's new number wins
                            // and the Kreditoren table is not consulted.
                            var rows = tblDebitoren.Select("Nr=" + cHelper.VarToInt(zeile["KontoNr"]));
                            if (rows.Length != 0)
                                kontonummer = cHelper.VarToInt(rows[0]["NrNeu"]);
                            else
                            {
                                rows = tblKreditoren.Select("Nr=" + cHelper.VarToInt(zeile["KontoNr"]));
                                if (rows.Length != 0)
                                    kontonummer = cHelper.VarToInt(rows[0]["NrNeu"]);
                            }


                            // continue inside the using block still disposes the command; the row
                            // is dropped without a message.
                            if (kontonummer == null)
                                continue;

                            ad.Parameters.Add(new cParameter("@KontoNr", kontonummer));
                            // geaendert_am is filled with the current time through
                            // cHelper.NowOLEDBCompliant, and geaendert_von with
                            // Systembenutzerbezeichnung.
                            ad.Parameters.Add(new cParameter("@geaendert_am", cHelper.NowOLEDBCompliant()));
                            ad.Parameters.Add(new cParameter("@geaendert_von", Systembenutzerbezeichnung));
                            // Like the Anzahlungsart lookup, these two translations assume a
                            // match; an unmapped Sachkonto or tax rate throws here before the
                            // insert runs, which also stops the remaining rows.
                            ad.Parameters.Add(new cParameter("@Anzahlungskonto", tblSachkonten.Select("Nr=" + cHelper.VarToInt(zeile["Anzahlungskonto"]))[0]["NrNeu"]));
                            ad.Parameters.Add(new cParameter("@UStSatz", tblUSt.Select("Nr=" + cHelper.VarToInt(zeile["UStSatz"]))[0]["NrNeu"]));
                            ad.Parameters.Add(new cParameter("@Mandant", _mandantNrSQLServer));
                            ad.ExecuteNonQuery();
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                errmessage = "Anzahlungskonten anlegen: " + e.Message + Environment.NewLine + e.StackTrace;
                return false;
            }
        }

        /// <summary>
        /// Copies booking-text automation rules. Only the Nr column is read from Access; each
        /// number is then loaded as a full cBuchungstextautomatik from Access, switched to SQL
        /// Server and saved for the target client. Unlike the other steps, errmessage receives only
        /// the exception message, without the step name or stack trace.
        /// </summary>
        private Boolean buchungstextAutomatikAnlegen(ref string errmessage)
        {
            try
            {

                // alle Einträge der Accessdatenbank lesen
                DataTable tblBuchungstextautomatik = new DataTable();
                using (var AccessPDBConn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    AccessPDBConn.Open();

                    using (var AccessDBCommand = new cCommand("SELECT Nr FROM Buchungstextautomatik", AccessPDBConn))
                    {
                        var rdr = AccessDBCommand.ExecuteReader();
                        tblBuchungstextautomatik.Load(rdr);
                        rdr.Close();
                    }
                }

                foreach (DataRow r in tblBuchungstextautomatik.Rows)
                {
                    // Objekt aus der Accessdatenbank einlesen
                    var a = new cBuchungstextautomatik(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                    // The key dictionary tells LoadFromDB which record to load; here it holds the
                    // single entry Nr with the Access number.
                    var o = new System.Collections.Specialized.ListDictionary();
                    o.Add("Nr", cHelper.VarToInt(r["Nr"]));
                    a.LoadFromDB(null, o);

                    // Objekt in die SQLServerdatenbank übertragen
                    a.Mandant = _mandantNrSQLServer;
                    // The loaded object is reused for the write: Geladen is cleared and Provider
                    // and ConnectionString are switched, so SaveToDB goes to SQL Server with the
                    // data read from Access. No NrNeu mapping is kept for these rules.
                    a.Geladen = false;
                    a.Provider = cConnection.enProvider.SQLServer;
                    a.ConnectionString = SQLServerConnectionstring;
                    a.SaveToDB();
                }

                return true;
            }
            catch (Exception e)
            {
                errmessage = e.Message;
                return false;
            }
        }


        /// <summary>
        /// Loads Nr and GKZ_Auswertung_Typ of every Access Gliederungskennzahl into the class field
        /// tblGliederungskennzahlen and appends an empty NrNeu column, which gliederungenAnlegen
        /// fills as it saves each entry. There is no try block, so a failure propagates to the
        /// caller instead of producing an error message.
        /// </summary>
        private void gliederungentabelleVorbereiten()
        {
            // alle Einträge der Accessdatenbank lesen
            using (var AccessPDBConn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
            {
                AccessPDBConn.Open();

                using (var AccessDBCommand = new cCommand("SELECT Nr, GKZ_Auswertung_Typ FROM Gliederungskennzahlen", AccessPDBConn))
                {
                    var rdr = AccessDBCommand.ExecuteReader();
                    tblGliederungskennzahlen = new DataTable();
                    tblGliederungskennzahlen.Load(rdr);
                    rdr.Close();
                }

                // NrNeu stays DBNull for rows whose type is never passed to gliederungenAnlegen.
                tblGliederungskennzahlen.Columns.Add(new DataColumn { ColumnName = "NrNeu", DataType = Type.GetType("System.Int32") });
            }
        }



        /// <summary>
        /// Migrates the Gliederungskennzahlen of one evaluation type and is meant to be called once
        /// per type after gliederungentabelleVorbereiten. For each prepared row whose
        /// GKZ_Auswertung_Typ equals gliederungstyp, the switch picks the matching class and loads
        /// the full object from Access. The object is then pointed at SQL Server for the target
        /// client with a fresh change stamp and saved, and its new Nr is stored in NrNeu. A type
        /// that matches none of the four cases walks the rows but saves nothing.
        /// </summary>
        private Boolean gliederungenAnlegen(int gliederungstyp, ref string errmessage)
        {
            try
            {

                // alle Einträge der Accessdatenbank lesen
                using (var AccessPDBConn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    AccessPDBConn.Open();

                    // The row filter and the switch both use gliederungstyp, so one call handles
                    // one class only; for example, passing
                    // cGliederungskennzahlGuV.GKZAuswertungTypGuV migrates only GuV rows, each as
                    // a cGliederungskennzahlGuV.
                    foreach (DataRow r in tblGliederungskennzahlen.Rows)
                        if (cHelper.VarToInt(r["GKZ_Auswertung_Typ"]) == gliederungstyp)
                            switch (gliederungstyp)
                            {
                                case cGliederungskennzahlBilanz.GKZAuswertungTypBilanz:

                                    // Jahresergebnis-Objekt aus der Accessdatenbank einlesen
                                    var g = new cGliederungskennzahlBilanz(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                                    var o = new ListDictionary();
                                    o.Add("Nr", cHelper.VarToInt(r["Nr"]));
                                    // Here the open Access connection is handed to LoadFromDB, so
                                    // all objects in this loop are read over that one connection.
                                    g.LoadFromDB(AccessPDBConn, o);

                                    // Jahresergebnis-Objekt in die SQLServerdatenbank übertragen
                                    g.Mandant = _mandantNrSQLServer;
                                    // Switching happens after loading: changing ConnectionString
                                    // and Provider and clearing Geladen makes SaveToDB write to
                                    // SQL Server; Geaendert_am uses local time from DateTime.Now.
                                    g.ConnectionString = SQLServerConnectionstring;
                                    g.Provider = cConnection.enProvider.SQLServer;
                                    g.Geladen = false;
                                    g.Geaendert_am = DateTime.Now;
                                    g.Geaendert_von = Systembenutzerbezeichnung;
                                    g.SaveToDB();

                                    // The new key is recorded per row; aufbautenAnlegen does not
                                    // read it but looks up keys in SQL Server by GKZNr.
                                    r["NrNeu"] = g.Nr;
                                    break;

                                case cGliederungskennzahlGuV.GKZAuswertungTypGuV:

                                    // GuVObjekt aus der Accessdatenbank einlesen
                                    var j = new cGliederungskennzahlGuV(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                                    // o was declared in the first case; all sections of a switch
                                    // share one scope, so the later cases assign to the same
                                    // variable instead of declaring a new one.
                                    o = new ListDictionary();
                                    o.Add("Nr", cHelper.VarToInt(r["Nr"]));
                                    j.LoadFromDB(AccessPDBConn, o);

                                    // GuVObjekt in die SQLServerdatenbank übertragen
                                    j.Mandant = _mandantNrSQLServer;
                                    j.ConnectionString = SQLServerConnectionstring;
                                    j.Provider = cConnection.enProvider.SQLServer;
                                    j.Geladen = false;
                                    j.Geaendert_am = DateTime.Now;
                                    j.Geaendert_von = Systembenutzerbezeichnung;
                                    j.SaveToDB();

                                    r["NrNeu"] = j.Nr;
                                    break;

                                case cGliederungskennzahlKER.GKZAuswertungTypKER:

                                    // KER-Objekt aus der Accessdatenbank einlesen
                                    var ker = new cGliederungskennzahlKER(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                                    o = new ListDictionary();
                                    o.Add("Nr", cHelper.VarToInt(r["Nr"]));
                                    ker.LoadFromDB(AccessPDBConn, o);

                                    // KER-Objekt in die SQLServerdatenbank übertragen
                                    ker.Mandant = _mandantNrSQLServer;
                                    ker.ConnectionString = SQLServerConnectionstring;
                                    ker.Provider = cConnection.enProvider.SQLServer;
                                    ker.Geladen = false;
                                    ker.Geaendert_am = DateTime.Now;
                                    ker.Geaendert_von = Systembenutzerbezeichnung;
                                    ker.SaveToDB();

                                    r["NrNeu"] = ker.Nr;
                                    break;

                                case PribeRel.KoRe.cGliederungskennzahlKostenhierarchie.GKZAuswertungTypKostenhierarchie:

                                    // Kostenhierarchie-Objekt aus der Accessdatenbank einlesen
                                    var k = new PribeRel.KoRe.cGliederungskennzahlKostenhierarchie(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                                    o = new ListDictionary();
                                    o.Add("Nr", cHelper.VarToInt(r["Nr"]));
                                    k.LoadFromDB(AccessPDBConn, o);

                                    // Kostenhierarchie-Objekt in die SQLServerdatenbank übertragen
                                    k.Mandant = _mandantNrSQLServer;
                                    k.ConnectionString = SQLServerConnectionstring;
                                    k.Provider = cConnection.enProvider.SQLServer;
                                    k.Geladen = false;
                                    k.Geaendert_am = DateTime.Now;
                                    k.Geaendert_von = Systembenutzerbezeichnung;
                                    k.SaveToDB();

                                    r["NrNeu"] = k.Nr;
                                    break;
                            }
                }

                return true;
            }
            catch (Exception e)
            {
                errmessage = "Gliederungen anlegen: " + e.Message + Environment.NewLine + e.StackTrace.ToString();
                return false;
            }
        }



        /// <summary>
        /// Migrates the annual-statement layouts of one type. The numbers of all
        /// Jahresabschluss_Aufbau rows with Typ equal to aufbautyp are read, and each layout is
        /// loaded with its positions from Access. Every non-formula position gets the SQL Server
        /// key of its Gliederungskennzahl, and the layout is saved for the target client. The
        /// lookup searches the Gliederungskennzahlen already in SQL Server for the same GKZNr, type
        /// aufbautyp and Mandant, so gliederungenAnlegen must have run for this type first. A
        /// position without a match throws and ends the step with false.
        /// </summary>
        private Boolean aufbautenAnlegen(int aufbautyp, ref string errmessage)
        {
            try
            {

                // alle Einträge der Accessdatenbank lesen
                DataTable tblNummern = null;
                using (var AccessPDBConn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    AccessPDBConn.Open();

                    // Only the numbers are read here; each full layout is loaded per row through
                    // cJahresabschluss_Aufbau.
                    using (var AccessDBCommand = new cCommand("SELECT Nr FROM Jahresabschluss_Aufbau WHERE [Typ]=@Aufbautyp", AccessPDBConn))
                    {
                        AccessDBCommand.Parameters.Add(new cParameter("@Aufbautyp", aufbautyp));
                        var rdr = AccessDBCommand.ExecuteReader();
                        tblNummern = new DataTable();
                        tblNummern.Load(rdr);
                        rdr.Close();
                    }



                    // The Access connection stays open for the whole loop, although each object is
                    // loaded with a null connection argument.
                    foreach (DataRow r in tblNummern.Rows)
                    {
                        // Objekt aus der Accessdatenbank einlesen
                        var accessAbslussAufbau = new cJahresabschluss_Aufbau(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                        var o = new System.Collections.Specialized.ListDictionary();
                        o.Add("Nr", cHelper.VarToInt(r["Nr"]));
                        accessAbslussAufbau.LoadFromDB(null, o);



                        // Gliederungskennzahlen ersetzen
                        foreach (cJahresabschluss_Aufbau_Position pos in accessAbslussAufbau.Positionen)
                            if (pos.Formel == false)
                            {
                                int? gkzNr = null;
                                // A separate SQL Server connection is opened and closed for each
                                // position that needs a lookup.
                                using (var sqlserverconn = new cConnection(cConnection.enProvider.SQLServer, SQLServerConnectionstring))
                                {
                                    sqlserverconn.Open();
                                    using (var sqlservercmd = new cCommand("SELECT Nr FROM Gliederungskennzahlen WHERE GKZNr=@GKZNr AND GKZ_Auswertung_Typ=@Auswertungtyp AND Mandant=@Mandant", sqlserverconn))
                                    {
                                        // The match is made on GKZNr together with type and
                                        // client, so an entry with the same GKZNr for another
                                        // client or another type is not picked up.
                                        sqlservercmd.Parameters.Add(new cParameter("@GKZNr", cHelper.VarToInt(pos.GKZNr)));
                                        sqlservercmd.Parameters.Add(new cParameter("@Auswertungtyp", aufbautyp));
                                        sqlservercmd.Parameters.Add(new cParameter("@Mandant", _mandantNrSQLServer));
                                        // VartoIntNull turns the scalar result into a nullable
                                        // int; a result without a value triggers the exception
                                        // below.
                                        gkzNr = cHelper.VartoIntNull(sqlservercmd.ExecuteScalar());
                                    }
                                }
                                if (gkzNr.HasValue == false)
                                    throw new Exception("Die Gliederungskennzahl " + pos.Gliederungskennzahl + " im Aufbau " + accessAbslussAufbau.Bezeichnung + " konnte nicht gefunden werden");

                                // GliederungskennzahlNr is overwritten on the loaded position, so
                                // SaveToDB stores the SQL Server key instead of the Access one.
                                pos.GliederungskennzahlNr = gkzNr.Value;
                            }




                        // Objekt in die SQLServerdatenbank übertragen
                        accessAbslussAufbau.Geladen = false;
                        // Geladen was cleared on the line above; Provider, ConnectionString,
                        // Mandant and the change stamp follow, so SaveToDB(null) writes the layout
                        // to SQL Server for the target client.
                        accessAbslussAufbau.Provider = cConnection.enProvider.SQLServer;
                        accessAbslussAufbau.ConnectionString = SQLServerConnectionstring;
                        accessAbslussAufbau.Mandant = _mandantNrSQLServer;
                        accessAbslussAufbau.Geaendert_am = DateTime.Now;
                        accessAbslussAufbau.Geaendert_von = Systembenutzerbezeichnung;
                        accessAbslussAufbau.SaveToDB(null);
                    }
                }



                return true;
            }
            catch (Exception e)
            {
                errmessage = "Aufbauten anlegen: " + e.Message + Environment.NewLine + e.StackTrace.ToString();
                return false;
            }
        }


        /// <summary>
        /// Copies payment terms and keeps tblZahlungsziele as a translation table. Each Access Nr
        /// is loaded as a full cZahlungsziel and saved to SQL Server for the target client with a
        /// new change stamp. The key it receives there is stored in the row's NrNeu.
        /// </summary>
        private Boolean zahlungszieleAnlegen(ref string errmessage)
        {
            try
            {

                // alle Einträge der Accessdatenbank lesen
                using (var AccessPDBConn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    AccessPDBConn.Open();

                    using (var AccessDBCommand = new cCommand("SELECT Nr FROM Zahlungsziele", AccessPDBConn))
                    {
                        var rdr = AccessDBCommand.ExecuteReader();
                        tblZahlungsziele = new DataTable();
                        tblZahlungsziele.Load(rdr);
                        rdr.Close();
                    }
                }

                // NrNeu is added after Load and stays DBNull until the row's object has been
                // saved.
                tblZahlungsziele.Columns.Add(new DataColumn { ColumnName = "NrNeu", DataType = Type.GetType("System.Int32") });

                foreach (DataRow r in tblZahlungsziele.Rows)
                {
                    // Objekt aus der Accessdatenbank einlesen
                    var a = new cZahlungsziel(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                    var o = new System.Collections.Specialized.ListDictionary();
                    o.Add("Nr", cHelper.VarToInt(r["Nr"]));
                    a.LoadFromDB(null, o);

                    // Objekt in die SQLServerdatenbank übertragen
                    a.Provider = cConnection.enProvider.SQLServer;
                    a.ConnectionString = SQLServerConnectionstring;
                    a.Mandant = _mandantNrSQLServer;
                    a.Geaendert_am = DateTime.Now;
                    a.Geaendert_von = Systembenutzerbezeichnung;
                    a.Geladen = false;
                    a.ConnectionString = SQLServerConnectionstring;
                    a.Provider = cConnection.enProvider.SQLServer;
                    a.SaveToDB(null);

                    // For example, an Access payment term with Nr 4 saved under Nr 9 leaves 9 in
                    // NrNeu of the row with Nr 4.
                    r["NrNeu"] = a.Nr;
                }

                return true;
            }
            catch (Exception e)
            {
                errmessage = "Zahlungsziele anlegen: " + e.Message + Environment.NewLine + e.StackTrace;
                return false;
            }
        }

        /// <summary>
        /// Follows the same pattern for assignment notes: full cZessionsvermerk objects are loaded
        /// from Access by Nr, switched to SQL Server for the target client and saved.
        /// tblZessionsvermerke keeps each Access Nr with its new key in NrNeu.
        /// </summary>
        private Boolean zessionsvermerkeAnlegen(ref string errmessage)
        {
            try
            {

                // alle Einträge der Accessdatenbank lesen
                using (var AccessPDBConn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    AccessPDBConn.Open();

                    using (var AccessDBCommand = new cCommand("SELECT Nr FROM Zessionsvermerke", AccessPDBConn))
                    {
                        var rdr = AccessDBCommand.ExecuteReader();
                        tblZessionsvermerke = new DataTable();
                        tblZessionsvermerke.Load(rdr);
                        rdr.Close();
                    }
                }

                tblZessionsvermerke.Columns.Add(new DataColumn { ColumnName = "NrNeu", DataType = Type.GetType("System.Int32") });



                foreach (DataRow r in tblZessionsvermerke.Rows)
                {
                    // Objekt aus der Accessdatenbank einlesen
                    var a = new cZessionsvermerk(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                    var o = new System.Collections.Specialized.ListDictionary();
                    o.Add("Nr", cHelper.VarToInt(r["Nr"]));
                    a.LoadFromDB(null, o);

                    // Objekt in die SQLServerdatenbank übertragen
                    a.Provider = cConnection.enProvider.SQLServer;
                    a.ConnectionString = SQLServerConnectionstring;
                    a.Mandant = _mandantNrSQLServer;
                    a.Geaendert_am = DateTime.Now;
                    a.Geaendert_von = Systembenutzerbezeichnung;
                    a.Geladen = false;
                    a.ConnectionString = SQLServerConnectionstring;
                    a.SaveToDB();

                    // NrNeu is filled right after the save; if a later save throws, the rows after
                    // it keep DBNull in NrNeu.
                    r["NrNeu"] = a.Nr;
                }

                return true;
            }
            catch (Exception e)
            {
                errmessage = "Zessionsvermerke anlegen: " + e.Message + Environment.NewLine + e.StackTrace;
                return false;
            }
        }

        /// <summary>
        /// Follows the same pattern for batches: tblStapel holds every Access Stapel number, and
        /// each is loaded as a full cStapel and saved to SQL Server for the target client with a
        /// new change stamp. Its new key is then written to NrNeu.
        /// </summary>
        private Boolean stapelAnlegen(ref string errmessage)
        {
            try
            {

                // alle Einträge der Accessdatenbank lesen
                using (var AccessPDBConn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    AccessPDBConn.Open();

                    using (var AccessDBCommand = new cCommand("SELECT Nr FROM Stapel", AccessPDBConn))
                    {
                        var rdr = AccessDBCommand.ExecuteReader();
                        tblStapel = new DataTable();
                        tblStapel.Load(rdr);
                        rdr.Close();
                    }
                }



                // tblStapel is replaced by a fresh table on each call, so NrNeu only reflects the
                // latest run.
                tblStapel.Columns.Add(new DataColumn { ColumnName = "NrNeu", DataType = Type.GetType("System.Int32") });
                foreach (DataRow r in tblStapel.Rows)
                {
                    // Objekt aus der Accessdatenbank einlesen
                    var a = new cStapel(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);
                    var o = new System.Collections.Specialized.ListDictionary();
                    o.Add("Nr", cHelper.VarToInt(r["Nr"]));
                    a.LoadFromDB(null, o);

                    // Objekt in die SQLServerdatenbank übertragen
                    a.Provider = cConnection.enProvider.SQLServer;
                    a.ConnectionString = SQLServerConnectionstring;
                    a.Mandant = _mandantNrSQLServer;
                    a.Geaendert_am = DateTime.Now;
                    a.Geaendert_von = Systembenutzerbezeichnung;
                    a.Geladen = false;
                    a.ConnectionString = SQLServerConnectionstring;
                    a.SaveToDB(null);

                    r["NrNeu"] = a.Nr;
                }

                return true;
            }
            catch (Exception e)
            {
                errmessage = "Stapel anlegen: " + e.Message + Environment.NewLine + e.StackTrace;
                return false;
            }
        }
    }
}
