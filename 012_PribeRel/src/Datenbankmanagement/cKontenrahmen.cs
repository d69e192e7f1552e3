/*
 * Copies a chart of accounts and its base data into a production database, taken either from a
 * template database or from another client, and then writes the client's first Einstellungen row.
 * KontenrahmenUebernehmen runs INSERT ... IN statements on the template connection, so rows keep
 * their template Nr values and later steps rely on that. KontenrahmenUebernehmenSQL reads rows
 * into memory and gives them new Nr values above the target maximum, stamped with the client. It
 * then rebinds references by natural keys such as Kontonummer, ISOCode, Bezeichnung and GKZNr.
 * ProgrammdatenbankEinstellungen looks accounts up in the target, so it needs the accounts copied
 * first.
 */
using QuavoLix;
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Text;
using RalvaFen;

namespace PribeRel.Datenbankmanagement {
    /// <summary>
    /// The class holds no fields, and every method opens its own connections from the strings it is
    /// given, so one instance can serve several clients in turn. The public entry points are the
    /// two copy methods and ProgrammdatenbankEinstellungen. The private helpers patch references
    /// after a copy or translate between an account's internal Nr and its Kontonummer.
    /// </summary>
    public class cKontenrahmen {
        /// <summary>
        /// For a predefined frame, the integer value is written directly into
        /// Einstellungen.Kontenrahmen: SKR_03 is stored as 2, SKR_04 as 3 and RLG_Klein as 4.
        /// UebernahmeFremdMandant (0) marks a copy from an existing client. In that case the stored
        /// frame number comes from that client's own settings, and many branches in this class test
        /// for this value to choose the data source.
        /// </summary>
        public enum enKontenrahmen {
            SKR_03 = 2,
            SKR_04 = 3,
            RLG_Klein = 4,
            UebernahmeFremdMandant = 0
        }

        /// <summary>
        /// Produktivdatenbank mit Kontenrahmen befüllen
        /// </summary>
        /// <param name="connectionstring">Produktivdatenbank</param>
        /// <param name="provider">Provider der Produktivdatenbank</param>
        /// <param name="kontenrahmenAuswahl">gewählter Kontenrahmen</param>
        /// <param name="kontenrahmenDatenbank">Pfad der Datenbank des Kontenrahmens (Access)</param>
        /// <param name="mandant">Produktivmandant für den der Kontenrahmen übernommen wird</param>
        /// <param name="nurPflichtkonten">Nur Pflichtfelder der Konten übernehmen (österreichische Version)</param>
        /// <param name="personenkontenUebernehmen">Personenkonten übernehmen</param>
        /// <param name="systembenutzerBezeichnung">Bezeichnung des Systembenutzers</param>
        public void KontenrahmenUebernehmen(string connectionstring, cConnection.enProvider provider, enKontenrahmen kontenrahmenAuswahl, string kontenrahmenDatenbank, cMandant mandant, bool nurPflichtkonten, bool personenkontenUebernehmen, string systembenutzerBezeichnung) {
            // Kontenrahmen aus Mandant übernehmen -> Kein Steuerfrei möglich
            if(mandant.Steuerfrei && kontenrahmenAuswahl == enKontenrahmen.UebernahmeFremdMandant)
                throw new Exception("Bei der Übernahme eines Kontenrahmen aus einem bestehenden Mandanten kann die Option 'Steuerfrei' nicht verwendet werden!");

            //Quelle
            using(cConnection dbquelle = new cConnection(cConnection.enProvider.Access, cHelper.BuildConnectionString(kontenrahmenDatenbank))) {
                // The template file is opened before the target and stays open for the whole copy,
                // because every INSERT ... IN statement below runs on this connection, not on the
                // target. The tax-free check above runs before either connection is opened, so a
                // rejected call writes nothing. No transaction spans the copies, so a failure part
                // way through leaves the tables already copied in place.
                dbquelle.Open();
                
                // Ziel
                using(cConnection dbref = new cConnection(provider, connectionstring)) {
                
                //*** Grunddaten Kontenrahmen (Kontenrahmen(Quelle) -> Mandant) ***
                    dbref.Open();

                    // Gliederungskennzahlen
                    string fields = "Nr,GKZNr,GKZ_Auswertung_Typ,Bezeichnung,Aktiva,Passiva,JABGKZ,EBilanzGKZ";

                    // The text built here reads INSERT INTO Gliederungskennzahlen (Nr,...) IN
                    // "<target DataSource>"SELECT Nr,... FROM Gliederungskennzahlen. Run on the
                    // template connection, the IN clause sends every template row into the
                    // database named by the target's DataSource in one statement, with Nr
                    // included. Template key values therefore survive unchanged. Konten and
                    // Jahresabschluss_Aufbau_Positionen, copied later, refer to these Nr values,
                    // which is why this table comes first.
                    StringBuilder sqlsbGLieder = new StringBuilder();
                    sqlsbGLieder.Append("INSERT INTO Gliederungskennzahlen (");
                    sqlsbGLieder.Append(fields);
                    sqlsbGLieder.Append(") IN ");
                    sqlsbGLieder.Append("\"");
                    sqlsbGLieder.Append(dbref.Connection.DataSource);
                    sqlsbGLieder.Append("\"");
                    sqlsbGLieder.Append("SELECT ");
                    sqlsbGLieder.Append(fields);
                    sqlsbGLieder.Append(" FROM Gliederungskennzahlen");
                    // Executed on dbquelle, not dbref: the source engine reads its own table and
                    // writes into the database named after IN.
                    using(cCommand dbCmd = new cCommand(sqlsbGLieder.ToString(), dbquelle)) {
                        dbCmd.ExecuteNonQuery();
                    }

                    // Länder
                    fields = "Nr,ISOCode,Bezeichnung";

                    // Countries are copied the same way. The kept Nr values are what
                    // Konten.Umsatzsteuerland points at once the accounts arrive.
                    StringBuilder sqlsbLaender = new StringBuilder();
                    sqlsbLaender.Append("INSERT INTO Laender (");
                    sqlsbLaender.Append(fields);
                    sqlsbLaender.Append(") IN ");
                    sqlsbLaender.Append("\"");
                    sqlsbLaender.Append(dbref.Connection.DataSource);
                    sqlsbLaender.Append("\"");
                    sqlsbLaender.Append("SELECT ");
                    sqlsbLaender.Append(fields);
                    sqlsbLaender.Append(" FROM Laender");
                    using(cCommand dbCmd = new cCommand(sqlsbLaender.ToString(), dbquelle)) {
                        dbCmd.ExecuteNonQuery();
                    }

                    // USt
                    fields = "Nr,Bezeichnung,Satz,Typ,EVB";

                    // Tax codes are copied with Nr, Bezeichnung, Satz, Typ and EVB only. The
                    // ErhalteneSkonti and GewaehrteSkonti account links are not part of this list.
                    // ustTabelleSkontiAktualisieren writes them from the template by Nr after all
                    // Konten rows exist.
                    StringBuilder sqlsbUST = new StringBuilder();
                    sqlsbUST.Append("INSERT INTO USt (");
                    sqlsbUST.Append(fields);
                    sqlsbUST.Append(") IN ");
                    sqlsbUST.Append("\"");
                    sqlsbUST.Append(dbref.Connection.DataSource);
                    sqlsbUST.Append("\"");
                    sqlsbUST.Append("SELECT ");
                    sqlsbUST.Append(fields);
                    sqlsbUST.Append(" FROM USt");
                    using(cCommand dbCmd = new cCommand(sqlsbUST.ToString(), dbquelle)) {
                        dbCmd.ExecuteNonQuery();
                    }

                    // Jahresabschluss_Aufbau
                    fields = "Nr,Typ,Bezeichnung,unloeschbar";

                    // Layouts are copied before their positions because each position carries the
                    // Aufbaunr of its layout.
                    StringBuilder sqlsbJabschlussAufbau = new StringBuilder();
                    sqlsbJabschlussAufbau.Append("INSERT INTO Jahresabschluss_Aufbau (");
                    sqlsbJabschlussAufbau.Append(fields);
                    sqlsbJabschlussAufbau.Append(") IN ");
                    sqlsbJabschlussAufbau.Append("\"");
                    sqlsbJabschlussAufbau.Append(dbref.Connection.DataSource);
                    sqlsbJabschlussAufbau.Append("\"");
                    sqlsbJabschlussAufbau.Append("SELECT ");
                    sqlsbJabschlussAufbau.Append(fields);
                    sqlsbJabschlussAufbau.Append(" FROM Jahresabschluss_Aufbau");
                    using(cCommand dbCmd = new cCommand(sqlsbJabschlussAufbau.ToString(), dbquelle)) {
                        dbCmd.ExecuteNonQuery();
                    }

                    // Jahresabschluss_Aufbau_Pos
                    fields = "Aufbaunr,[Position],Bezeichnung,Ebene,GKZNr,Formelinhalt,Formelbezeichnung,immer_drucken,neue_Seite,Gliederung,b100_Prozent";

                    // Positions keep Aufbaunr and GKZNr exactly as stored in the template. This
                    // matches only because both parent tables were copied with unchanged Nr
                    // values. The square brackets quote the Position column name in the SQL text.
                    StringBuilder sqlsbJabschlussAufbauPos = new StringBuilder();
                    sqlsbJabschlussAufbauPos.Append("INSERT INTO Jahresabschluss_Aufbau_Positionen (");
                    sqlsbJabschlussAufbauPos.Append(fields);
                    sqlsbJabschlussAufbauPos.Append(") IN ");
                    sqlsbJabschlussAufbauPos.Append("\"");
                    sqlsbJabschlussAufbauPos.Append(dbref.Connection.DataSource);
                    sqlsbJabschlussAufbauPos.Append("\"");
                    sqlsbJabschlussAufbauPos.Append("SELECT ");
                    sqlsbJabschlussAufbauPos.Append(fields);
                    sqlsbJabschlussAufbauPos.Append(" FROM Jahresabschluss_Aufbau_Positionen");
                    using(cCommand dbCmd = new cCommand(sqlsbJabschlussAufbauPos.ToString(), dbquelle)) {
                        dbCmd.ExecuteNonQuery();
                    }
                //*** Ende Grunddaten ***

                //*** Grunddaten ***
                    // Währung -> wird nur bei Übernahme aus Mandant übertragen, sonst wird Euro hinzugefügt
                    if(kontenrahmenAuswahl == enKontenrahmen.UebernahmeFremdMandant) {
                        // Currencies are copied from the source, Nr included, only for a client
                        // copy. For a predefined frame the target instead gets a single Euro row,
                        // created through cWaehrung.
                        string fieldsWaehrungen = "Nr,ISOCode,Bezeichnung,unloeschbar";

                        StringBuilder sqlsbWaehrung = new StringBuilder();
                        sqlsbWaehrung.Append("INSERT INTO Waehrungen (");
                        sqlsbWaehrung.Append(fieldsWaehrungen);
                        sqlsbWaehrung.Append(") IN ");
                        sqlsbWaehrung.Append("\"");
                        sqlsbWaehrung.Append(dbref.Connection.DataSource);
                        sqlsbWaehrung.Append("\"");
                        sqlsbWaehrung.Append("SELECT ");
                        sqlsbWaehrung.Append(fieldsWaehrungen);
                        sqlsbWaehrung.Append(" FROM Waehrungen");
                        using(cCommand dbCmd = new cCommand(sqlsbWaehrung.ToString(), dbquelle)) {
                            dbCmd.ExecuteNonQuery();
                        }
                    }
                    else {
                        // Euro hinzufügen
                        cWaehrung werA = new cWaehrung(dbref.Connection.ConnectionString, dbref.Provider) {
                                                                                                              ISOCode = "EUR",
                                                                                                              Bezeichnung = "Euro",
                                                                                                              Unloeschbar = true,
                                                                                                              Geaendert_am = DateTime.Now,
                                                                                                              Geaendert_von = systembenutzerBezeichnung
                                                                                                          };
                        // Saved through the already open target connection dbref, so the Euro row
                        // goes to the same database as the copies above.
                        werA.SaveToDB(dbref);
                    }

                    // Stapel
                    string sqlCmdStapel = "INSERT INTO Stapel (Nr, Bezeichnung, unloeschbar, geaendert_am, geaendert_von) VALUES (@Nr, @Bezeichnung, @unloeschbar, @geaendert_am, @geaendert_von)";

                    // Five default batches are written with the fixed Nr values 1 to 5, so this
                    // method expects a target whose Stapel table does not yet use those numbers.
                    // Each insert gets its own command, with parameters added in the order of the
                    // placeholders in the statement text. All five are marked unloeschbar.
                    using(cCommand dbCmd = new cCommand(sqlCmdStapel, dbref)) {
                        dbCmd.Parameters.Add(new cParameter("@Nr", 1));
                        dbCmd.Parameters.Add(new cParameter("@Bezeichnung", "Standardstapel"));
                        dbCmd.Parameters.Add(new cParameter("@unloeschbar", true));
                        // The timestamp comes from cHelper.NowOLEDBCompliant here. The SQL Server
                        // path further down passes DateTime.Now instead.
                        dbCmd.Parameters.Add(new cParameter("@geaendert_am", cHelper.NowOLEDBCompliant()));
                        dbCmd.Parameters.Add(new cParameter("@gaendert_von", systembenutzerBezeichnung));
                        dbCmd.ExecuteNonQuery();
                    }

                    // Batch 2 uses the same statement and values as batch 1 except for Nr and
                    // Bezeichnung.
                    using(cCommand dbCmd = new cCommand(sqlCmdStapel, dbref)) {
                        dbCmd.Parameters.Add(new cParameter("@Nr", 2));
                        dbCmd.Parameters.Add(new cParameter("@Bezeichnung", "Ausgleich Debitoren-OP"));
                        dbCmd.Parameters.Add(new cParameter("@unloeschbar", true));
                        dbCmd.Parameters.Add(new cParameter("@geaendert_am", cHelper.NowOLEDBCompliant()));
                        dbCmd.Parameters.Add(new cParameter("@gaendert_von", systembenutzerBezeichnung));

                        dbCmd.ExecuteNonQuery();
                    }

                    // Batch 3 has the same shape as batch 2.
                    using(cCommand dbCmd = new cCommand(sqlCmdStapel, dbref)) {
                        dbCmd.Parameters.Add(new cParameter("@Nr", 3));
                        dbCmd.Parameters.Add(new cParameter("@Bezeichnung", "Ausgleich Kreditoren-OP"));
                        dbCmd.Parameters.Add(new cParameter("@unloeschbar", true));
                        dbCmd.Parameters.Add(new cParameter("@geaendert_am", cHelper.NowOLEDBCompliant()));
                        dbCmd.Parameters.Add(new cParameter("@gaendert_von", systembenutzerBezeichnung));
                        dbCmd.ExecuteNonQuery();
                    }

                    // Batch 4 is the only recurring one, so it needs the longer statement with
                    // Wiederkehrend, Intervall_Typ and Intervall_Wert. Both interval values are 1.
                    string sqlCmdStapelWiederkehrend = "INSERT INTO Stapel (Nr, Bezeichnung, unloeschbar, Wiederkehrend, Intervall_Typ, Intervall_Wert, geaendert_am, geaendert_von) VALUES (@Nr, @Bezeichnung, @unloeschbar, @Wiederkehrend, @Intervall_Typ, @Intervall_Wert, @geaendert_am, @geaendert_von)";
                    using(cCommand dbCmd = new cCommand(sqlCmdStapelWiederkehrend, dbref)) {
                        dbCmd.Parameters.Add(new cParameter("@Nr", 4));
                        dbCmd.Parameters.Add(new cParameter("@Bezeichnung", "Wiederkehrend"));
                        dbCmd.Parameters.Add(new cParameter("@unloeschbar", true));
                        dbCmd.Parameters.Add(new cParameter("@Wiederkehrend", true));
                        dbCmd.Parameters.Add(new cParameter("@Intervall_Typ", 1));
                        dbCmd.Parameters.Add(new cParameter("@Intervall_Wert", 1));
                        dbCmd.Parameters.Add(new cParameter("@geaendert_am", cHelper.NowOLEDBCompliant()));
                        dbCmd.Parameters.Add(new cParameter("@gaendert_von", systembenutzerBezeichnung));
                        dbCmd.ExecuteNonQuery();
                    }

                    // Batch 5 reuses the plain statement and closes the fixed sequence 1 to 5.
                    using(cCommand dbCmd = new cCommand(sqlCmdStapel, dbref)) {
                        dbCmd.Parameters.Add(new cParameter("@Nr", 5));
                        dbCmd.Parameters.Add(new cParameter("@Bezeichnung", "Abschlussbuchungen"));
                        dbCmd.Parameters.Add(new cParameter("@unloeschbar", true));
                        dbCmd.Parameters.Add(new cParameter("@geaendert_am", cHelper.NowOLEDBCompliant()));
                        dbCmd.Parameters.Add(new cParameter("@gaendert_von", systembenutzerBezeichnung));
                        dbCmd.ExecuteNonQuery();
                    }
                //*** Ende Grunddaten ***

                //*** Grunddaten bestehender Mandant ***
                    if(kontenrahmenAuswahl == enKontenrahmen.UebernahmeFremdMandant && personenkontenUebernehmen) {
                        // Banken nur bei Mandant
                        fields = "Nr,Bezeichnung,Strasse,PLZ,Ort,Land,BIC";

                        // Banks, Zessionsvermerke and Zahlungsziele are copied only when a client
                        // is the source and personal accounts are wanted. In every other case
                        // these three tables stay empty in the target. Nr values are kept here
                        // too, like in the other INSERT ... IN copies.
                        StringBuilder sqlsbBanken = new StringBuilder();
                        sqlsbBanken.Append("INSERT INTO Banken (");
                        sqlsbBanken.Append(fields);
                        sqlsbBanken.Append(") IN ");
                        sqlsbBanken.Append("\"");
                        sqlsbBanken.Append(dbref.Connection.DataSource);
                        sqlsbBanken.Append("\"");
                        sqlsbBanken.Append("SELECT ");
                        sqlsbBanken.Append(fields);
                        sqlsbBanken.Append(" FROM Banken");
                        using(cCommand dbCmd = new cCommand(sqlsbBanken.ToString(), dbquelle)) {
                            dbCmd.ExecuteNonQuery();
                        }

                        // Zessionsvermerke nur bei Mandant
                        fields = "Nr,Bezeichnung,Zessionsvermerk_1,Zessionsvermerk_2,Zessionsvermerk_3";

                        // Zessionsvermerke are copied with all three text columns and their Nr.
                        StringBuilder sqlsbZessionsvermerke = new StringBuilder();
                        sqlsbZessionsvermerke.Append("INSERT INTO Zessionsvermerke (");
                        sqlsbZessionsvermerke.Append(fields);
                        sqlsbZessionsvermerke.Append(") IN ");
                        sqlsbZessionsvermerke.Append("\"");
                        sqlsbZessionsvermerke.Append(dbref.Connection.DataSource);
                        sqlsbZessionsvermerke.Append("\"");
                        sqlsbZessionsvermerke.Append("SELECT ");
                        sqlsbZessionsvermerke.Append(fields);
                        sqlsbZessionsvermerke.Append(" FROM Zessionsvermerke");
                        using(cCommand dbCmd = new cCommand(sqlsbZessionsvermerke.ToString(), dbquelle)) {
                            dbCmd.ExecuteNonQuery();
                        }

                        // Zahlungsziele nur bei Mandant
                        fields = "Nr,Bezeichnung,Tage1,Skonto1,Tage2,Skonto2,TageNetto,Mahnsperre,StandardDebitor,StandardKreditor";

                        // Zahlungsziele keep their Nr, so the ZahlungszielNr of copied personal
                        // accounts still points at the right row.
                        StringBuilder sqlsbZahlungsziele = new StringBuilder();
                        sqlsbZahlungsziele.Append("INSERT INTO Zahlungsziele (");
                        sqlsbZahlungsziele.Append(fields);
                        sqlsbZahlungsziele.Append(") IN ");
                        sqlsbZahlungsziele.Append("\"");
                        sqlsbZahlungsziele.Append(dbref.Connection.DataSource);
                        sqlsbZahlungsziele.Append("\"");
                        sqlsbZahlungsziele.Append("SELECT ");
                        sqlsbZahlungsziele.Append(fields);
                        sqlsbZahlungsziele.Append(" FROM Zahlungsziele");
                        using(cCommand dbCmd = new cCommand(sqlsbZahlungsziele.ToString(), dbquelle)) {
                            dbCmd.ExecuteNonQuery();
                        }
                    }

                    // Fields abhängig von Version
                    string erg = string.Empty;
                    // Chooses the Konten column list used on both sides of the INSERT ... SELECT.
                    // Only an Austrian client without nurPflichtkonten gets GKZ_K1, GKZ_E6a and
                    // Nicht_abziehbar_ReverseCharge. An Austrian client with nurPflichtkonten gets
                    // the same shorter list as every non-Austrian client. Example:
                    // Oesterreichische_Version true and nurPflichtkonten false give 23 columns;
                    // every other combination gives 20.
                    if(mandant.Oesterreichische_Version) {
                        if(!nurPflichtkonten) {
                            erg = "Nr,Kontonummer,Bezeichnung,USt,Typ,Sachkontoart,VSt_verbuchen_auf_Konto,USt_verbuchen_auf_Konto,Umsatzsteuerland,Umsatzsteuerkennzahl,Gliederungskennzahl_Soll,Gliederungskennzahl_Haben,Gliederungskennzahl_KER,Kontonummer_Schnittstelle,Eigenverbrauch,Zahllastkonto,Verrechnungskonto_FA,GKZ_E1a,GKZ_E1b,GKZ_E1c,GKZ_K1,GKZ_E6a,Nicht_abziehbar_ReverseCharge";
                        }
                        else {
                            erg = "Nr,Kontonummer,Bezeichnung,USt,Typ,Sachkontoart,VSt_verbuchen_auf_Konto,USt_verbuchen_auf_Konto,Umsatzsteuerland,Umsatzsteuerkennzahl,Gliederungskennzahl_Soll,Gliederungskennzahl_Haben,Gliederungskennzahl_KER,Kontonummer_Schnittstelle,Eigenverbrauch,Zahllastkonto,Verrechnungskonto_FA,GKZ_E1a,GKZ_E1b,GKZ_E1c";
                        }
                    }
                    else {
                        erg = "Nr,Kontonummer,Bezeichnung,USt,Typ,Sachkontoart,VSt_verbuchen_auf_Konto,USt_verbuchen_auf_Konto,Umsatzsteuerland,Umsatzsteuerkennzahl,Gliederungskennzahl_Soll,Gliederungskennzahl_Haben,Gliederungskennzahl_KER,Kontonummer_Schnittstelle,Eigenverbrauch,Zahllastkonto,Verrechnungskonto_FA,GKZ_E1a,GKZ_E1b,GKZ_E1c";
                    }

                    // Konten welche KEIN Debitoren- oder Kreditorenkonto sind
                    StringBuilder sqlsbKonten = new StringBuilder();
                    // First pass: accounts whose VSt and USt posting references are both NULL,
                    // leaving out debtor and creditor accounts. Together with the second pass it
                    // inserts every non-personal account exactly once, split by whether the
                    // account points at a posting account.
                    sqlsbKonten.Append("INSERT INTO Konten (");
                    sqlsbKonten.Append(erg);
                    sqlsbKonten.Append(") IN ");
                    sqlsbKonten.Append("\"");
                    sqlsbKonten.Append(dbref.Connection.DataSource);
                    sqlsbKonten.Append("\"");
                    sqlsbKonten.Append("SELECT ");
                    sqlsbKonten.Append(erg);
                    sqlsbKonten.Append(" FROM Konten WHERE (VSt_verbuchen_auf_Konto IS NULL AND USt_verbuchen_auf_Konto IS NULL) AND Sachkontoart NOT IN (@Kreditorenkonto, @Debitorenkonto)");
                    using(cCommand dbCmd = new cCommand(sqlsbKonten.ToString(), dbquelle)) {
                        // The filter values are the enum members cast to int, so they must equal
                        // the numbers stored in the template's Sachkontoart column.
                        dbCmd.Parameters.Add(new cParameter("@Kreditorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto));
                        dbCmd.Parameters.Add(new cParameter("@Debitorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto));
                        dbCmd.ExecuteNonQuery();
                    }

                    // Konten welche KEIN Debitoren- oder Kreditorenkonto sind
                    StringBuilder sqlsbKonten2 = new StringBuilder();
                    // Second pass: the exact complement of the first WHERE, still leaving out
                    // personal accounts. Because it runs second, any referenced account that has
                    // no posting reference of its own is already in the target when the account
                    // pointing at it is inserted. Rows keep their template Nr, so the stored
                    // references still match.
                    sqlsbKonten2.Append("INSERT INTO Konten (");
                    sqlsbKonten2.Append(erg);
                    sqlsbKonten2.Append(") IN ");
                    sqlsbKonten2.Append("\"");
                    sqlsbKonten2.Append(dbref.Connection.DataSource);
                    sqlsbKonten2.Append("\"");
                    sqlsbKonten2.Append("SELECT ");
                    sqlsbKonten2.Append(erg);
                    sqlsbKonten2.Append(" FROM Konten WHERE NOT (VSt_verbuchen_auf_Konto IS NULL AND USt_verbuchen_auf_Konto IS NULL) AND Sachkontoart NOT IN (@Kreditorenkonto, @Debitorenkonto)");
                    using(cCommand dbCmd = new cCommand(sqlsbKonten2.ToString(), dbquelle)) {
                        dbCmd.Parameters.Add(new cParameter("@Kreditorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto));
                        dbCmd.Parameters.Add(new cParameter("@Debitorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto));
                        dbCmd.ExecuteNonQuery();
                    }

                    // Personal accounts cannot go through INSERT ... IN because their balance
                    // columns must be reset. They are read into memory, edited, and written
                    // through a data adapter instead.
                    if(personenkontenUebernehmen) {
                        DataSet ds = new DataSet();
                        // SELECT * reads every column of the template's debtor and creditor
                        // accounts. The positional ItemArray copy below depends on this column
                        // order.
                        using(cCommand dbCmd = new cCommand("SELECT * FROM Konten WHERE Sachkontoart IN (@Debitorenkonto, @Kreditorenkonto)", dbquelle)) {
                            dbCmd.Parameters.Add(new cParameter("@Debitorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto));
                            dbCmd.Parameters.Add(new cParameter("@Kreditorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto));

                            using(cDataAdapter da = new cDataAdapter(dbCmd)) {
                                da.Fill(ds);
                            }
                        }

                        // Debitoren- und Kreditorenkonten, Bilanzkonto umwandeln -> OPVerwaltung darf nicht auf 0 gesetzt werden!
                        using(cCommand dbCmd = new cCommand("SELECT * FROM Konten WHERE Sachkontoart IN (@Debitorenkonto, @Kreditorenkonto)", dbref)) {
                            // The same query against the target returns the target's own debtor
                            // and creditor accounts. Its main role is to give Datensatz the
                            // target's Konten schema, so rows can be added to it and the command
                            // builder can derive an INSERT. Here the parameters are typed as
                            // Number, unlike on the source side.
                            dbCmd.Parameters.Add(new cParameter("@Debitorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto, cParameter.enDataType.Number));
                            dbCmd.Parameters.Add(new cParameter("@Kreditorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto, cParameter.enDataType.Number));

                            using(cDataAdapter da = new cDataAdapter(dbCmd)) {
                                using(new cCommandBuilder(da)) {
                                    using(DataSet Datensatz = new DataSet()) {
                                        da.Fill(Datensatz);

                                        // All sixteen balance fields are zeroed in the in-memory
                                        // source rows: previous year, opening, current and batch
                                        // amounts, each with its _2 twin. Every other column,
                                        // OPVerwaltung included, is carried over as read, which is
                                        // what the note above asks for.
                                        foreach(DataRow dttabelleDatenrow in ds.Tables[0].Rows) {
                                            dttabelleDatenrow["Vorjahressoll"] = 0;
                                            dttabelleDatenrow["Vorjahressoll_2"] = 0;
                                            dttabelleDatenrow["Vorjahreshaben"] = 0;
                                            dttabelleDatenrow["Vorjahreshaben_2"] = 0;
                                            dttabelleDatenrow["Anfangssoll"] = 0;
                                            dttabelleDatenrow["Anfangssoll_2"] = 0;
                                            dttabelleDatenrow["Anfangshaben"] = 0;
                                            dttabelleDatenrow["Anfangshaben_2"] = 0;
                                            dttabelleDatenrow["Haben"] = 0;
                                            dttabelleDatenrow["Haben_2"] = 0;
                                            dttabelleDatenrow["Stapelbuchung_Haben"] = 0;
                                            dttabelleDatenrow["Stapelbuchung_Haben_2"] = 0;
                                            dttabelleDatenrow["Soll"] = 0;
                                            dttabelleDatenrow["Soll_2"] = 0;
                                            dttabelleDatenrow["Stapelbuchung_Soll"] = 0;
                                            dttabelleDatenrow["Stapelbuchung_Soll_2"] = 0;

                                            // A DataRow belongs to a single table, so only its
                                            // values are copied, through ItemArray, into a new row
                                            // of the target table. The copy is by position. It
                                            // works only while the template and target Konten
                                            // tables return the same columns in the same order.
                                            Datensatz.Tables[0].Rows.Add(dttabelleDatenrow.ItemArray);
                                        }

                                        // Update writes only rows whose state changed, and here
                                        // those are the rows added in the loop. It uses the INSERT
                                        // the builder derived from the target SELECT, so rows the
                                        // target already had are left as they are.
                                        da.Update(Datensatz);
                                    }
                                }
                            }
                        }
                    }

                    // Konten_zusatzfelder
                    fields = "KontoNr, SoLei, Dreiecksgeschaeft, GKZ_Win1A_Analyse, GKZ_Win1A_Analyse_Haben, GKZ_CashTrends_Soll, GKZ_CashTrends_Haben, GKZ_Diagnose_Soll, GKZ_Diagnose_Haben";

                    // Extra account fields are copied last with KontoNr kept. This lines up
                    // because every Konten row above, personal accounts included, kept its
                    // template Nr.
                    StringBuilder sqlsbKontenzusatzfelder = new StringBuilder();
                    sqlsbKontenzusatzfelder.Append("INSERT INTO Konten_Zusatzfelder (");
                    sqlsbKontenzusatzfelder.Append(fields);
                    sqlsbKontenzusatzfelder.Append(") IN ");
                    sqlsbKontenzusatzfelder.Append("\"");
                    sqlsbKontenzusatzfelder.Append(dbref.Connection.DataSource);
                    sqlsbKontenzusatzfelder.Append("\"");
                    sqlsbKontenzusatzfelder.Append("SELECT ");
                    sqlsbKontenzusatzfelder.Append(fields);
                    sqlsbKontenzusatzfelder.Append(" FROM Konten_Zusatzfelder");
                    using(cCommand dbCmd = new cCommand(sqlsbKontenzusatzfelder.ToString(), dbquelle)) {
                        dbCmd.ExecuteNonQuery();
                    }

                    // USt Tabelle (Skonti) für Access aktualisieren, da IDNummer fix vorgegeben
                    ustTabelleSkontiAktualisieren(connectionstring, provider, dbquelle);

                    //** Aktualisieren Steuerfrei mit Steuerbehandlung für eigene Länder
                    if(mandant.Steuerfrei) {
                        // Runs after every copy because it rewrites the Konten rows just inserted.
                        // The client-copy case never gets here, since a tax-free client with that
                        // choice was rejected at the start.
                        kontenrahmenSteuerfreiSetzen(connectionstring, provider, kontenrahmenAuswahl, mandant.Oesterreichische_Version, mandant.Nr);
                    }
                }
            }
        }

        /// <summary>
        /// SQL Server variant of the copy. The source is the Access template for a predefined
        /// frame, or for a client copy the target database itself, read through the rows of client
        /// mandantKontenrahmenuebernahme. Tables are handled in this order: key figures, layouts,
        /// countries, tax codes, currencies and batches, then accounts in two transactions, then
        /// skonto links, personal accounts and the tax-free rewrite. For a client copy
        /// mandantKontenrahmenuebernahme must have a value: it filters the source queries and is
        /// read with .Value.
        /// </summary>
        public void KontenrahmenUebernehmenSQL(string connectionstring, cConnection.enProvider provider, enKontenrahmen kontenrahmenAuswahl, string kontenrahmenDatenbank, cMandant mandant, bool personenkontenUebernehmen, string systembenutzerBezeichnung,int? mandantKontenrahmenuebernahme) {
            string qelleCon = string.Empty;
            cConnection.enProvider db;

            // A predefined frame reads the Access file at kontenrahmenDatenbank. A client copy
            // reuses the target's connection string with the SQL Server provider, so source and
            // target are one database and only the Mandant filter keeps the two clients apart.
            if(kontenrahmenAuswahl != enKontenrahmen.UebernahmeFremdMandant) {
                qelleCon = cHelper.BuildConnectionString(kontenrahmenDatenbank);
                db = cConnection.enProvider.Access;
            }
            else {
                qelleCon = connectionstring;
                db = cConnection.enProvider.SQLServer;
            }

            //Quelle
            using(cConnection dbquelle = new cConnection(db, qelleCon)) {
                // This source connection stays open until the method ends. All source reads use
                // it, and so does the personal-account bulk copy at the end, which writes through
                // it.
                dbquelle.Open();

                //*** Grunddaten Kontenrahmen (Kontenrahmen(Quelle) -> Mandant) ***
                    // Gliederungskennzahlen
                    string cmd = string.Empty;
                    // Nr is not selected, because target numbers are assigned below. On the SQL
                    // Server source only the source client's rows are read, while the Access
                    // template is read whole.
                    if(db == cConnection.enProvider.Access) {
                        cmd = "SELECT GKZNr, GKZ_Auswertung_Typ, Bezeichnung, Aktiva, Passiva, JABGKZ, EBilanzGKZ FROM Gliederungskennzahlen";
                    }
                    else {
                        cmd = "SELECT GKZNr, GKZ_Auswertung_Typ, Bezeichnung, Aktiva, Passiva, JABGKZ, EBilanzGKZ FROM Gliederungskennzahlen WHERE Mandant=@Mandant";
                    }

                    using(cCommand cKontexport = new cCommand(cmd, dbquelle)) {
                        if(db == cConnection.enProvider.SQLServer) {
                            cKontexport.Parameters.Add(new cParameter("@Mandant", mandantKontenrahmenuebernahme));
                        }

                        using(cDataAdapter dar = new cDataAdapter(cKontexport)) {
                            using(DataSet dtKontExp = new DataSet()) {
                                // A fresh target connection is used for numbering and for the bulk
                                // copy. Its underlying connection is cast to SqlConnection, so
                                // this path works only with a SQL Server target; any other
                                // provider fails at the cast.
                                using(cConnection conn = new cConnection(provider, connectionstring)) {
                                    conn.Open();
                                    dar.Fill(dtKontExp);
                                    // The four columns missing from the SELECT are appended to the
                                    // in-memory table so the bulk copy can map them by name.
                                    dtKontExp.Tables[0].Columns.Add("Nr", typeof(int));
                                    dtKontExp.Tables[0].Columns.Add("Mandant", typeof(int));
                                    dtKontExp.Tables[0].Columns.Add("geaendert_am", typeof(DateTime));
                                    dtKontExp.Tables[0].Columns.Add("geaendert_von", typeof(string));

                                    // New keys continue from the target's current highest Nr
                                    // across all clients. Example: a maximum of 40 and three
                                    // source rows give Nr 41, 42 and 43. Nothing locks the table
                                    // between reading the maximum and the bulk insert.
                                    int maxnr = cHelper.ErmittleMaxNrZuTabelle(conn, "Gliederungskennzahlen", "Nr");
                                    foreach(DataRow dtr in dtKontExp.Tables[0].Rows) {
                                        maxnr++;
                                        dtr["Nr"] = maxnr;
                                        dtr["Mandant"] = mandant.Nr;
                                        dtr["geaendert_am"] = DateTime.Now;
                                        dtr["geaendert_von"] = systembenutzerBezeichnung;
                                    }

                                    // No options and no transaction are passed to SqlBulkCopy, so
                                    // the rows are written independently of any transaction in
                                    // this method.
                                    using(System.Data.SqlClient.SqlBulkCopy bulkcopy = new System.Data.SqlClient.SqlBulkCopy((System.Data.SqlClient.SqlConnection)conn.Connection)) {
                                        bulkcopy.DestinationTableName = "Gliederungskennzahlen";

                                        // Columns are mapped name to name. Every column of the
                                        // in-memory table, including the four added above, must
                                        // exist in Gliederungskennzahlen under the same name.
                                        foreach(DataColumn dc in dtKontExp.Tables[0].Columns) {
                                            bulkcopy.ColumnMappings.Add(new System.Data.SqlClient.SqlBulkCopyColumnMapping(dc.ColumnName, dc.ColumnName));
                                        }

                                        bulkcopy.WriteToServer(dtKontExp.Tables[0]);
                                    }
                                }
                            }
                        }
                    }

                    // Jahresabschluss Aufbau
                    DataTable dtJAufbau = new DataTable();

                    cmd = string.Empty;
                    if(db == cConnection.enProvider.Access) {
                        // Layouts are not bulk copied. Each one becomes a cJahresabschluss_Aufbau
                        // that is saved with its positions, and its source Nr is needed only to
                        // find those positions.
                        cmd = "SELECT Nr, Typ, Bezeichnung FROM Jahresabschluss_Aufbau";
                    }
                    else {
                        cmd = "SELECT Nr, Typ, Bezeichnung FROM Jahresabschluss_Aufbau WHERE Mandant=@Mandant";
                    }

                    using(cCommand dbCmd = new cCommand(cmd, dbquelle)) {
                        if(db == cConnection.enProvider.SQLServer) {
                            dbCmd.Parameters.Add(new cParameter("@Mandant", mandantKontenrahmenuebernahme));
                        }
                        DbDataReader dbSchritt1 = dbCmd.ExecuteReader();
                        // The reader is drained into dtJAufbau at once, so dbquelle is free for
                        // the position queries inside the loop.
                        dtJAufbau.Load(dbSchritt1);
                    }

                    foreach(DataRow dtrAufbau in dtJAufbau.Rows) {
                        // Each layout gets the target client, the current user and time, and
                        // Unloeschbar true whatever the source holds. No Nr is taken from the
                        // source row.
                        cJahresabschluss_Aufbau JAufbau = new cJahresabschluss_Aufbau(connectionstring, provider);
                        JAufbau.Typ = cHelper.VarToInt(dtrAufbau["Typ"]);
                        JAufbau.Bezeichnung = cHelper.VarToString(dtrAufbau["Bezeichnung"]);
                        JAufbau.Unloeschbar = true;
                        JAufbau.Geaendert_am = DateTime.Now;
                        JAufbau.Geaendert_von = systembenutzerBezeichnung;
                        JAufbau.Mandant = mandant.Nr;

                        // The LEFT JOIN swaps the position's internal reference for the code GKZNr
                        // of its Gliederungskennzahl, so the link can be resolved again in the
                        // target, where the Nr values differ. A position without a reference comes
                        // back with NULL and is still kept. Rows are ordered by Position, so
                        // positions are added in sequence.
                        using(cCommand dbCmd = new cCommand("SELECT Aufbaunr, [Position], Jahresabschluss_Aufbau_Positionen.Bezeichnung, Gliederungskennzahlen.GKZNr, Ebene, Formelbezeichnung, Formelinhalt, immer_drucken, neue_Seite, Gliederung, b100_Prozent FROM Jahresabschluss_Aufbau_Positionen LEFT JOIN Gliederungskennzahlen ON Jahresabschluss_Aufbau_Positionen.GKZNr = Gliederungskennzahlen.Nr WHERE Aufbaunr=@Aufbaunr ORDER BY [Position]", dbquelle)) {
                            dbCmd.Parameters.Add(new cParameter("@Aufbaunr", cHelper.VarToInt(dtrAufbau["Nr"])));
                            DbDataReader dbSchritt1 = dbCmd.ExecuteReader();
                            while(dbSchritt1.Read()) {
                                cJahresabschluss_Aufbau_Position JPosition = new cJahresabschluss_Aufbau_Position();
                                JPosition.Position = cHelper.VarToInt(dbSchritt1["Position"]);
                                // The position's Bezeichnung column is stored in the Nummerierung
                                // property.
                                JPosition.Nummerierung = cHelper.VarToString(dbSchritt1["Bezeichnung"]);

                                // Ermittle Gliederungskennzahl -> Neue Kontenrahmendatenbank vorraussetzung
                                if(cHelper.VarToInt(dbSchritt1["GKZNr"]) != 0) {
                                    // Only positions with a nonzero code look up their target key
                                    // figure. The match is by code, by the layout's Typ as
                                    // GKZ_Auswertung_Typ, and by the target client. This is why
                                    // Gliederungskennzahlen is bulk copied before the layouts. The
                                    // lookup opens its own target connection once for each such
                                    // position.
                                    using(cConnection conn = new cConnection(provider, connectionstring)) {
                                        conn.Open();
                                        using(cCommand cdbSch = new cCommand("SELECT Nr FROM Gliederungskennzahlen WHERE GKZNr=@GKZNr AND GKZ_Auswertung_Typ=@GKZ_Auswertung_Typ AND Mandant=@Mandant", conn)) {
                                            cdbSch.Parameters.Add(new cParameter("@GKZNr", cHelper.VarToInt(dbSchritt1["GKZNr"])));
                                            cdbSch.Parameters.Add(new cParameter("@GKZ_Auswertung_Typ", JAufbau.Typ));
                                            cdbSch.Parameters.Add(new cParameter("@Mandant", mandant.Nr));

                                            JPosition.GliederungskennzahlNr = cHelper.VarToInt(cdbSch.ExecuteScalar());
                                        }
                                    }
                                }

                                JPosition.Ebene = cHelper.VarToInt(dbSchritt1["Ebene"]);
                                JPosition.Formelbezeichnung = cHelper.VarToString(dbSchritt1["Formelbezeichnung"]);
                                JPosition.Formelinhalt = cHelper.VarToString(dbSchritt1["Formelinhalt"]);
                                JPosition.Immer_drucken = cHelper.VarToBool(dbSchritt1["immer_drucken"]);
                                JPosition.Neue_Seite = cHelper.VarToBool(dbSchritt1["neue_Seite"]);
                                JPosition.Gliederung = cHelper.VarToInt(dbSchritt1["Gliederung"]);
                                JPosition.B100_Prozent = cHelper.VarToBool(dbSchritt1["b100_Prozent"]);

                                // Positions are only collected in the layout's Positionen list
                                // here. Nothing reaches the target until the layout is saved.
                                JAufbau.Positionen.Add(JPosition);
                            }
                            // Closed before the next layout opens a new reader on dbquelle.
                            dbSchritt1.Close();
                        }

                        // SaveToDB receives null instead of an open connection. It is called once
                        // per layout, after all of that layout's positions have been read.
                        JAufbau.SaveToDB(null);
                    }

                    // Länder
                    if(db == cConnection.enProvider.Access) {
                        // Countries follow the key-figure pattern: ISOCode and Bezeichnung are
                        // read, Nr above the target maximum plus Mandant and audit columns are
                        // added, then the rows are bulk copied. Accounts later find their country
                        // again by ISOCode.
                        cmd = "SELECT ISOCode,Bezeichnung FROM Laender";
                    }
                    else {
                        cmd = "SELECT ISOCode,Bezeichnung FROM Laender WHERE Mandant=@Mandant";
                    }

                    using(cCommand cKontexport = new cCommand(cmd, dbquelle)) {
                        if(db == cConnection.enProvider.SQLServer) {
                            cKontexport.Parameters.Add(new cParameter("@Mandant", mandantKontenrahmenuebernahme));
                        }

                        using(cDataAdapter dar = new cDataAdapter(cKontexport)) {
                            using(DataSet dtKontExp = new DataSet()) {
                                using(cConnection conn = new cConnection(provider, connectionstring)) {
                                    conn.Open();
                                    dar.Fill(dtKontExp);
                                    dtKontExp.Tables[0].Columns.Add("Nr", typeof(int));
                                    dtKontExp.Tables[0].Columns.Add("Mandant", typeof(int));
                                    dtKontExp.Tables[0].Columns.Add("geaendert_am", typeof(DateTime));
                                    dtKontExp.Tables[0].Columns.Add("geaendert_von", typeof(string));

                                    int maxnr = cHelper.ErmittleMaxNrZuTabelle(conn, "Laender", "Nr");
                                    foreach(DataRow dtr in dtKontExp.Tables[0].Rows) {
                                        maxnr++;
                                        dtr["Nr"] = maxnr;
                                        dtr["Mandant"] = mandant.Nr;
                                        dtr["geaendert_am"] = DateTime.Now;
                                        dtr["geaendert_von"] = systembenutzerBezeichnung;
                                    }

                                    using(System.Data.SqlClient.SqlBulkCopy bulkcopy = new System.Data.SqlClient.SqlBulkCopy((System.Data.SqlClient.SqlConnection)conn.Connection)) {
                                        bulkcopy.DestinationTableName = "Laender";

                                        foreach(DataColumn dc in dtKontExp.Tables[0].Columns) {
                                            bulkcopy.ColumnMappings.Add(new System.Data.SqlClient.SqlBulkCopyColumnMapping(dc.ColumnName, dc.ColumnName));
                                        }

                                        // Same bulk write as for the key figures, with columns
                                        // mapped by name into Laender.
                                        bulkcopy.WriteToServer(dtKontExp.Tables[0]);
                                    }
                                }
                            }
                        }
                    }

                    // USt
                    if(db == cConnection.enProvider.Access) {
                        // Tax codes receive new Nr values, so the template's references to them no
                        // longer apply. Accounts find their tax code again by Bezeichnung, and
                        // ustTabelleSkontiaktualisierenSQLServer matches by Bezeichnung as well.
                        // Duplicate names within one client bind to whichever row a lookup returns
                        // first.
                        cmd = "SELECT Bezeichnung, Satz, Typ FROM USt";
                    }
                    else {
                        cmd = "SELECT Bezeichnung, Satz, Typ FROM USt WHERE Mandant=@Mandant";
                    }

                    using(cCommand cKontexport = new cCommand(cmd, dbquelle)) {
                        if(db == cConnection.enProvider.SQLServer) {
                            cKontexport.Parameters.Add(new cParameter("@Mandant", mandantKontenrahmenuebernahme));
                        }

                        using(cDataAdapter dar = new cDataAdapter(cKontexport)) {
                            using(DataSet dtKontExp = new DataSet()) {
                                using(cConnection conn = new cConnection(provider, connectionstring)) {
                                    conn.Open();
                                    dar.Fill(dtKontExp);
                                    dtKontExp.Tables[0].Columns.Add("Nr", typeof(int));
                                    dtKontExp.Tables[0].Columns.Add("Mandant", typeof(int));
                                    dtKontExp.Tables[0].Columns.Add("geaendert_am", typeof(DateTime));
                                    dtKontExp.Tables[0].Columns.Add("geaendert_von", typeof(string));
                                    // The two down-payment rate columns are not in the source
                                    // SELECT. They are added here and set to 0 for every row.
                                    dtKontExp.Tables[0].Columns.Add("AnzahlungssatzDebitor", typeof(int));
                                    dtKontExp.Tables[0].Columns.Add("AnzahlungssatzKreditor", typeof(int));

                                    int maxnr = cHelper.ErmittleMaxNrZuTabelle(conn, "USt", "Nr");
                                    foreach(DataRow dtr in dtKontExp.Tables[0].Rows) {
                                        maxnr++;
                                        dtr["Nr"] = maxnr;
                                        dtr["Mandant"] = mandant.Nr;
                                        dtr["geaendert_am"] = DateTime.Now;
                                        dtr["geaendert_von"] = systembenutzerBezeichnung;
                                        dtr["AnzahlungssatzDebitor"] = 0;
                                        dtr["AnzahlungssatzKreditor"] = 0;
                                    }

                                    using(System.Data.SqlClient.SqlBulkCopy bulkcopy = new System.Data.SqlClient.SqlBulkCopy((System.Data.SqlClient.SqlConnection)conn.Connection)) {
                                        bulkcopy.DestinationTableName = "USt";

                                        foreach(DataColumn dc in dtKontExp.Tables[0].Columns) {
                                            bulkcopy.ColumnMappings.Add(new System.Data.SqlClient.SqlBulkCopyColumnMapping(dc.ColumnName, dc.ColumnName));
                                        }

                                        // After this write the target client has its own tax
                                        // codes, but their skonto and EVB links are still unset
                                        // until the update helper runs.
                                        bulkcopy.WriteToServer(dtKontExp.Tables[0]);
                                    }
                                }
                            }
                        }
                    }

                    // Waehrung
                    if(db == cConnection.enProvider.Access) {
                        // Euro hinzufügen
                        cWaehrung werA = new cWaehrung(connectionstring, provider) {
                                                                                       ISOCode = "EUR",
                                                                                       Bezeichnung = "Euro",
                                                                                       Unloeschbar = true,
                                                                                       Geaendert_am = DateTime.Now,
                                                                                       Geaendert_von = systembenutzerBezeichnung,
                                                                                       Mandant = mandant.Nr
                                                                                   };
                        // With the Access template as source, a single Euro currency is created
                        // for the target client, because the template's currencies are not copied
                        // on this path.
                        werA.SaveToDB(null);
                    }
                    else {
                        DataTable dtbl = new DataTable();

                        // For a client copy, every currency Nr of the source client is collected
                        // first, and each one is then loaded, re-stamped and saved in turn.
                        using(cCommand dbCmd = new cCommand("SELECT Nr FROM Waehrungen WHERE Mandant=@Mandant", dbquelle)) {
                            dbCmd.Parameters.Add(new cParameter("@Mandant", mandantKontenrahmenuebernahme));
                            DbDataReader dbSchritt1 = dbCmd.ExecuteReader();

                            dtbl.Load(dbSchritt1);
                            dbSchritt1.Close();
                        }

                        foreach(DataRow dtr in dtbl.Rows) {
                            cWaehrung wae = new cWaehrung(connectionstring, provider);
                            ListDictionary keys = new ListDictionary();
                            keys.Add("Nr", cHelper.VarToInt(dtr["Nr"]));
                            // The source currency is loaded through dbquelle by its Nr alone.
                            // Geladen is then cleared, and Mandant and the audit fields are
                            // overwritten before saving.
                            wae.LoadFromDB(dbquelle, keys);
                            wae.Geladen = false;
                            wae.Mandant = mandant.Nr;
                            wae.Geaendert_am = DateTime.Now;
                            wae.Geaendert_von = systembenutzerBezeichnung;
                            wae.SaveToDB(null);
                        }
                    }

                    // Stapel
                    using(cConnection conn = new cConnection(provider, connectionstring)) {
                        // The five default batches get Nr values one above the current maximum.
                        // The maximum is read again before every insert, so each insert sees the
                        // one before it. Example: a maximum of 12 gives 13, 14, 15, 16 and 17.
                        // Every batch carries the target Mandant and StapelBelegkreisVerwenden
                        // false.
                        conn.Open();
                        string sqlCmdStapel = "INSERT INTO Stapel (Nr, Bezeichnung, unloeschbar, wiederkehrend, geaendert_am, geaendert_von, StapelBelegkreisVerwenden, Mandant) VALUES (@Nr, @Bezeichnung, @unloeschbar, @wiederkehrend, @geaendert_am, @geaendert_von, @StapelBelegkreisVerwenden, @Mandant)";

                        using(cCommand dbCmd = new cCommand(sqlCmdStapel, conn)) {
                            // ErmittleMaxNrZuTabelle runs while the parameters are being built,
                            // immediately before this insert executes.
                            dbCmd.Parameters.Add(new cParameter("@Nr", cHelper.ErmittleMaxNrZuTabelle(conn, "Stapel", "Nr") + 1));
                            dbCmd.Parameters.Add(new cParameter("@Bezeichnung", "Standardstapel"));
                            dbCmd.Parameters.Add(new cParameter("@unloeschbar", true));
                            dbCmd.Parameters.Add(new cParameter("@wiederkehrend", false));
                            dbCmd.Parameters.Add(new cParameter("@geaendert_am", DateTime.Now));
                            dbCmd.Parameters.Add(new cParameter("@geaendert_von", systembenutzerBezeichnung));
                            dbCmd.Parameters.Add(new cParameter("@StapelBelegkreisVerwenden", false));
                            dbCmd.Parameters.Add(new cParameter("@Mandant", mandant.Nr));
                            dbCmd.ExecuteNonQuery();
                        }

                        using(cCommand dbCmd = new cCommand(sqlCmdStapel, conn)) {
                            dbCmd.Parameters.Add(new cParameter("@Nr", cHelper.ErmittleMaxNrZuTabelle(conn, "Stapel", "Nr") + 1));
                            dbCmd.Parameters.Add(new cParameter("@Bezeichnung", "Ausgleich Debitoren-OP"));
                            dbCmd.Parameters.Add(new cParameter("@unloeschbar", true));
                            dbCmd.Parameters.Add(new cParameter("@wiederkehrend", false));
                            dbCmd.Parameters.Add(new cParameter("@geaendert_am", DateTime.Now));
                            dbCmd.Parameters.Add(new cParameter("@geaendert_von", systembenutzerBezeichnung));
                            dbCmd.Parameters.Add(new cParameter("@StapelBelegkreisVerwenden", false));
                            dbCmd.Parameters.Add(new cParameter("@Mandant", mandant.Nr));
                            dbCmd.ExecuteNonQuery();
                        }

                        using(cCommand dbCmd = new cCommand(sqlCmdStapel, conn)) {
                            dbCmd.Parameters.Add(new cParameter("@Nr", cHelper.ErmittleMaxNrZuTabelle(conn, "Stapel", "Nr") + 1));
                            dbCmd.Parameters.Add(new cParameter("@Bezeichnung", "Ausgleich Kreditoren-OP"));
                            dbCmd.Parameters.Add(new cParameter("@unloeschbar", true));
                            dbCmd.Parameters.Add(new cParameter("@wiederkehrend", false));
                            dbCmd.Parameters.Add(new cParameter("@geaendert_am", DateTime.Now));
                            dbCmd.Parameters.Add(new cParameter("@geaendert_von", systembenutzerBezeichnung));
                            dbCmd.Parameters.Add(new cParameter("@StapelBelegkreisVerwenden", false));
                            dbCmd.Parameters.Add(new cParameter("@Mandant", mandant.Nr));
                            dbCmd.ExecuteNonQuery();
                        }

                        string sqlCmdStapelWiederkehrend = "INSERT INTO Stapel (Nr, Bezeichnung, unloeschbar, Wiederkehrend, Intervall_Typ, Intervall_Wert, geaendert_am, geaendert_von, StapelBelegkreisVerwenden, Mandant) VALUES (@Nr, @Bezeichnung, @unloeschbar, @Wiederkehrend, @Intervall_Typ, @Intervall_Wert, @geaendert_am, @geaendert_von, @StapelBelegkreisVerwenden, @Mandant)";
                        // The recurring batch needs the statement with the interval columns.
                        // Intervall_Typ and Intervall_Wert are both 1, matching the Access path.
                        using(cCommand dbCmd = new cCommand(sqlCmdStapelWiederkehrend, conn)) {
                            dbCmd.Parameters.Add(new cParameter("@Nr", cHelper.ErmittleMaxNrZuTabelle(conn, "Stapel", "Nr") + 1));
                            dbCmd.Parameters.Add(new cParameter("@Bezeichnung", "Wiederkehrend"));
                            dbCmd.Parameters.Add(new cParameter("@unloeschbar", true));
                            dbCmd.Parameters.Add(new cParameter("@Wiederkehrend", true));
                            dbCmd.Parameters.Add(new cParameter("@Intervall_Typ", 1));
                            dbCmd.Parameters.Add(new cParameter("@Intervall_Wert", 1));
                            dbCmd.Parameters.Add(new cParameter("@geaendert_am", DateTime.Now));
                            dbCmd.Parameters.Add(new cParameter("@geaendert_von", systembenutzerBezeichnung));
                            dbCmd.Parameters.Add(new cParameter("@StapelBelegkreisVerwenden", false));
                            dbCmd.Parameters.Add(new cParameter("@Mandant", mandant.Nr));
                            dbCmd.ExecuteNonQuery();
                        }

                        using(cCommand dbCmd = new cCommand(sqlCmdStapel, conn)) {
                            dbCmd.Parameters.Add(new cParameter("@Nr", cHelper.ErmittleMaxNrZuTabelle(conn, "Stapel", "Nr") + 1));
                            dbCmd.Parameters.Add(new cParameter("@Bezeichnung", "Abschlussbuchungen"));
                            dbCmd.Parameters.Add(new cParameter("@unloeschbar", true));
                            dbCmd.Parameters.Add(new cParameter("@wiederkehrend", false));
                            dbCmd.Parameters.Add(new cParameter("@geaendert_am", DateTime.Now));
                            dbCmd.Parameters.Add(new cParameter("@geaendert_von", systembenutzerBezeichnung));
                            dbCmd.Parameters.Add(new cParameter("@StapelBelegkreisVerwenden", false));
                            dbCmd.Parameters.Add(new cParameter("@Mandant", mandant.Nr));
                            dbCmd.ExecuteNonQuery();
                        }
                    }
                //*** Ende Grunddaten ***

                //*** Grunddaten bestehender Mandant ***
                    cmd = "SELECT Konten.Kontonummer, Konten.Bezeichnung AS Kontenbezeichnung, Konten.Typ, Konten.Sachkontoart, UST.Bezeichnung AS UStBezeichnung, Konten_1.Kontonummer AS VstVerbuchenAufKonto, Konten_2.Kontonummer AS UStVerbuchenAufKonto, Laender.ISOCode AS UStLand, Konten.Umsatzsteuerkennzahl, Konten.Eigenverbrauch, Konten.Zahllastkonto, Konten.Verrechnungskonto_FA, Konten.nicht_auf_ZM, Gliederungskennzahlen.GKZNr AS SollGKZ, Gliederungskennzahlen_1.GKZNr AS HabenGKZ, Gliederungskennzahlen_2.GKZNr AS KERGKZ, " + (mandant.Oesterreichische_Version ? "Konten.GKZ_E1a, Konten.GKZ_E1b, Konten.GKZ_E1c, Konten.GKZ_K1, Konten.GKZ_E6a, Konten.Nicht_abziehbar_ReverseCharge, " : "") + "SoLei, Dreiecksgeschaeft, GKZ_Win1A_Analyse, GKZ_Win1A_Analyse_Haben, GKZ_CashTrends_Soll, GKZ_CashTrends_Haben, GKZ_Diagnose_Soll, GKZ_Diagnose_Haben FROM (((((((Konten LEFT JOIN UST ON Konten.USt = UST.Nr) LEFT JOIN Konten AS Konten_1 ON Konten.VSt_verbuchen_auf_Konto = Konten_1.Nr) LEFT JOIN Konten AS Konten_2 ON Konten.USt_verbuchen_auf_Konto = Konten_2.Nr) LEFT JOIN Laender ON Konten.Umsatzsteuerland = Laender.Nr) LEFT JOIN Gliederungskennzahlen ON Konten.Gliederungskennzahl_Soll = Gliederungskennzahlen.Nr) LEFT JOIN Gliederungskennzahlen AS Gliederungskennzahlen_1 ON Konten.Gliederungskennzahl_Haben = Gliederungskennzahlen_1.Nr) LEFT JOIN Gliederungskennzahlen AS Gliederungskennzahlen_2 ON Konten.Gliederungskennzahl_KER = Gliederungskennzahlen_2.Nr) LEFT JOIN Konten_Zusatzfelder ON Konten.Nr = Konten_Zusatzfelder.KontoNr " + (db == cConnection.enProvider.SQLServer ? " WHERE Konten.Mandant=@Mandant AND Konten.Sachkontoart NOT IN (@Debitorenkonto, @Kreditorenkonto) " : "") + "ORDER BY Konten.Kontonummer";

                    // The query above flattens each account's references into natural keys: tax
                    // code Bezeichnung, Kontonummer of the VSt and USt posting accounts, country
                    // ISOCode, and the GKZNr codes for Soll, Haben and KER. Konten_Zusatzfelder is
                    // joined in. The Austrian columns appear only for an Austrian client. Only the
                    // SQL Server source is limited to the source client and to non-personal
                    // accounts; from the Access template every account is read. Rows come ordered
                    // by Kontonummer.
                    DataTable dtexp = new DataTable();

                    using(cCommand dbquellCmd = new cCommand(cmd, dbquelle)) {
                        if(db == cConnection.enProvider.SQLServer) {
                            dbquellCmd.Parameters.Add(new cParameter("@Mandant", mandantKontenrahmenuebernahme));
                            dbquellCmd.Parameters.Add(new cParameter("@Debitorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto));
                            dbquellCmd.Parameters.Add(new cParameter("@Kreditorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto));
                        }

                        // The reader is loaded completely into dtexp and disposed, so both target
                        // passes below iterate the same snapshot.
                        using(DbDataReader dbSchritt1 = dbquellCmd.ExecuteReader()) {
                            dtexp.Load(dbSchritt1);
                        }
                    }

                    // Pass one inserts every account and its Konten_Zusatzfelder row in one
                    // transaction, with all reference columns left out. The target Nr of
                    // referenced accounts, tax codes and key figures is known only once every row
                    // exists. Any exception rolls back the whole pass and is rethrown wrapped,
                    // with the original kept as the inner exception.
                    using(cConnection dlTarget = new cConnection(provider, connectionstring)) {
                        dlTarget.Open();
                        DbTransaction trans = dlTarget.BeginTransaction();

                        try {
                            foreach(DataRow dtr in dtexp.Rows) {
                                // The maximum is read inside the transaction, so it sees the rows
                                // this loop has already inserted. Example: a target maximum of 500
                                // gives 501 to the first account and 502 to the second. The same
                                // value becomes KontoNr of the account's extra-fields row.
                                int newKontoNr = cHelper.ErmittleMaxNrZuTabelle(dlTarget, "Konten", "Nr", trans) + 1;

                                // The Austrian statement adds six columns. The parameter block
                                // below adds the same six under the same condition, so the two
                                // must be changed together.
                                if(mandant.Oesterreichische_Version) {
                                    cmd = "INSERT INTO Konten (Nr, Kontonummer, Bezeichnung, Typ, Sachkontoart, Umsatzsteuerkennzahl, Eigenverbrauch, Zahllastkonto, Verrechnungskonto_FA, nicht_auf_ZM, KrediSachkonto, GKZ_E1a, GKZ_E1b, GKZ_E1c, GKZ_K1, GKZ_E6a, Nicht_abziehbar_ReverseCharge, geaendert_am, geaendert_von, Mandant) VALUES (@Nr, @Kontonummer, @Bezeichnung, @Typ, @Sachkontoart, @Umsatzsteuerkennzahl, @Eigenverbrauch, @Zahllastkonto, @Verrechnungskonto_FA, @nicht_auf_ZM, @KrediSachkonto, @GKZ_E1a, @GKZ_E1b, @GKZ_E1c, @GKZ_K1, @GKZ_E6a, @Nicht_abziehbar_ReverseCharge, @geaendert_am, @geaendert_von, @Mandant)";
                                }
                                else {
                                    cmd = "INSERT INTO Konten (Nr, Kontonummer, Bezeichnung, Typ, Sachkontoart, Umsatzsteuerkennzahl, Eigenverbrauch, Zahllastkonto, Verrechnungskonto_FA, nicht_auf_ZM, KrediSachkonto, geaendert_am, geaendert_von, Mandant) VALUES (@Nr, @Kontonummer, @Bezeichnung, @Typ, @Sachkontoart, @Umsatzsteuerkennzahl, @Eigenverbrauch, @Zahllastkonto, @Verrechnungskonto_FA, @nicht_auf_ZM, @KrediSachkonto, @geaendert_am, @geaendert_von, @Mandant)";
                                }

                                // Both inserts for one account run on dlTarget inside trans and
                                // commit or roll back together with all other accounts.
                                using(cCommand dbCmd = new cCommand(cmd, dlTarget, trans)) {
                                    dbCmd.Parameters.Add(new cParameter("@Nr", newKontoNr));
                                    dbCmd.Parameters.Add(new cParameter("@Kontonummer", cHelper.VarToString(dtr["Kontonummer"])));
                                    dbCmd.Parameters.Add(new cParameter("@Bezeichnung", cHelper.VarToString(dtr["Kontenbezeichnung"])));
                                    dbCmd.Parameters.Add(new cParameter("@Typ", cHelper.VarToInt(dtr["Typ"])));

                                    dbCmd.Parameters.Add(new cParameter("@Sachkontoart", cHelper.VarToInt(dtr["Sachkontoart"])));
                                    // Umsatzsteuerkennzahl is passed exactly as read, so a NULL in
                                    // the source stays NULL in the target.
                                    dbCmd.Parameters.Add(new cParameter("@Umsatzsteuerkennzahl", dtr["Umsatzsteuerkennzahl"]));
                                    dbCmd.Parameters.Add(new cParameter("@Eigenverbrauch", cHelper.VarToBool(dtr["Eigenverbrauch"])));
                                    dbCmd.Parameters.Add(new cParameter("@Zahllastkonto", cHelper.VarToBool(dtr["Zahllastkonto"])));
                                    dbCmd.Parameters.Add(new cParameter("@Verrechnungskonto_FA", cHelper.VarToBool(dtr["Verrechnungskonto_FA"])));
                                    dbCmd.Parameters.Add(new cParameter("@nicht_auf_ZM", cHelper.VarToBool(dtr["Zahllastkonto"]))); // !Absicht Zahllastkonto!
                                    // KrediSachkonto is not read from the source and is written as
                                    // false for every account.
                                    dbCmd.Parameters.Add(new cParameter("@KrediSachkonto", false));

                                    if(mandant.Oesterreichische_Version) {
                                        dbCmd.Parameters.Add(new cParameter("@GKZ_E1a", cHelper.VarToString(dtr["GKZ_E1a"])));
                                        dbCmd.Parameters.Add(new cParameter("@GKZ_E1b", cHelper.VarToString(dtr["GKZ_E1b"])));
                                        dbCmd.Parameters.Add(new cParameter("@GKZ_E1c", cHelper.VarToString(dtr["GKZ_E1c"])));
                                        dbCmd.Parameters.Add(new cParameter("@GKZ_K1", cHelper.VarToString(dtr["GKZ_K1"])));
                                        dbCmd.Parameters.Add(new cParameter("@GKZ_E6a", cHelper.VarToString(dtr["GKZ_E6a"])));
                                        dbCmd.Parameters.Add(new cParameter("@Nicht_abziehbar_ReverseCharge", cHelper.VarToBool(dtr["Nicht_abziehbar_ReverseCharge"])));
                                    }

                                    dbCmd.Parameters.Add(new cParameter("@geaendert_am", DateTime.Now));
                                    dbCmd.Parameters.Add(new cParameter("@geaendert_von", systembenutzerBezeichnung));
                                    dbCmd.Parameters.Add(new cParameter("@Mandant", mandant.Nr));

                                    dbCmd.ExecuteNonQuery();
                                }

                                #region Zusatzfelder
                                    // Each account gets exactly one extra-fields row, keyed by its
                                    // new Nr. Because of the LEFT JOIN, accounts without such a
                                    // row in the source arrive with NULL values, which the VarTo
                                    // helpers convert. MOSS and the other three flags that are not
                                    // in the source are written as false.
                                    cmd = "INSERT INTO Konten_Zusatzfelder (KontoNr, SoLei, Dreiecksgeschaeft, GKZ_Win1A_Analyse, GKZ_Win1A_Analyse_Haben, GKZ_CashTrends_Soll, GKZ_CashTrends_Haben, GKZ_Diagnose_Soll, GKZ_Diagnose_Haben, MOSS, Auf_WEB_beruecksichtigen, KUVStAnlagevermoegen, BestandskontoNullSaldoBilanz) VALUES (@KontoNr, @SoLei, @Dreiecksgeschaeft, @GKZ_Win1A_Analyse, @GKZ_Win1A_Analyse_Haben, @GKZ_CashTrends_Soll, @GKZ_CashTrends_Haben, @GKZ_Diagnose_Soll, @GKZ_Diagnose_Haben, @MOSS, @Auf_WEB_beruecksichtigen, @KUVStAnlagevermoegen, @BestandskontoNullSaldoBilanz)";

                                    using(cCommand dbCmd = new cCommand(cmd, dlTarget, trans)) {
                                        dbCmd.Parameters.Add(new cParameter("@KontoNr", newKontoNr));
                                        dbCmd.Parameters.Add(new cParameter("@SoLei", cHelper.VarToBool(dtr["SoLei"])));
                                        dbCmd.Parameters.Add(new cParameter("@Dreiecksgeschaeft", cHelper.VarToBool(dtr["Dreiecksgeschaeft"])));
                                        dbCmd.Parameters.Add(new cParameter("@GKZ_Win1A_Analyse", cHelper.VarToString(dtr["GKZ_Win1A_Analyse"])));
                                        dbCmd.Parameters.Add(new cParameter("@GKZ_Win1A_Analyse_Haben", cHelper.VarToString(dtr["GKZ_Win1A_Analyse_Haben"])));
                                        dbCmd.Parameters.Add(new cParameter("@GKZ_CashTrends_Soll", cHelper.VarToString(dtr["GKZ_CashTrends_Soll"])));
                                        dbCmd.Parameters.Add(new cParameter("@GKZ_CashTrends_Haben", cHelper.VarToString(dtr["GKZ_CashTrends_Haben"])));
                                        dbCmd.Parameters.Add(new cParameter("@GKZ_Diagnose_Soll", cHelper.VarToString(dtr["GKZ_Diagnose_Soll"])));
                                        dbCmd.Parameters.Add(new cParameter("@GKZ_Diagnose_Haben", cHelper.VarToString(dtr["GKZ_Diagnose_Haben"])));
                                        dbCmd.Parameters.Add(new cParameter("@MOSS", false));
                                        dbCmd.Parameters.Add(new cParameter("@Auf_WEB_beruecksichtigen", false));
                                        dbCmd.Parameters.Add(new cParameter("@KUVStAnlagevermoegen", false));
                                        dbCmd.Parameters.Add(new cParameter("@BestandskontoNullSaldoBilanz", false));
                                        dbCmd.ExecuteNonQuery();
                                    }
                                #endregion
                            }

                            // Commits only after every account and extra-fields row has been
                            // inserted.
                            trans.Commit();
                        }
                        catch(Exception ex) {
                            // Rolls back both kinds of inserts before the wrapped exception leaves
                            // the method.
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                    //*** Ende Grunddaten ***

                    //*** Update Kontenverweise Ziel ***
                    using(cConnection dlTarget = new cConnection(provider, connectionstring)) {
                        // Pass two, in its own transaction, fills the reference columns of the
                        // accounts just inserted. Each target key is found by natural key within
                        // the target client. A key that is empty in the source or has no match in
                        // the target becomes NULL. The UPDATE finds its account by Kontonummer and
                        // Mandant.
                        dlTarget.Open();
                        DbTransaction trans = dlTarget.BeginTransaction();

                        try {
                            foreach(DataRow dtr in dtexp.Rows) {
                                // Aktualisieren Stammdatenfelder (Nur bei Mandant)
                                cmd = "UPDATE Konten SET Umsatzsteuerland=@Umsatzsteuerland, USt=@USt, VSt_verbuchen_auf_Konto=@VSt_verbuchen_auf_Konto, USt_verbuchen_auf_Konto=@USt_verbuchen_auf_Konto, Gliederungskennzahl_Soll=@Gliederungskennzahl_Soll, Gliederungskennzahl_Haben=@Gliederungskennzahl_Haben, Gliederungskennzahl_KER=@Gliederungskennzahl_KER WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant";
                                using(cCommand dbCmd = new cCommand(cmd, dlTarget, trans)) {
                                    // Country: the source ISOCode is looked up in the target
                                    // client's Laender, and the first matching Nr is used.
                                    if(cHelper.VarToString(dtr["UStLand"]).Length > 0) {
                                        cLand lnd = new cLand(connectionstring, provider);
                                        ListDictionary keysLand = new ListDictionary();
                                        keysLand.Add("ISOCode", cHelper.VarToString(dtr["UStLand"]));
                                        keysLand.Add("Mandant", mandant.Nr);

                                        DataTable dtLand = lnd.ErmittleTabellenWerte(keysLand, new string[] {"Nr"});

                                        if(dtLand.Rows.Count > 0) {
                                            // VartoIntNull is used here so that a NULL Nr stays
                                            // null rather than becoming a number.
                                            dbCmd.Parameters.Add(new cParameter("@Umsatzsteuerland", cHelper.VartoIntNull(dtLand.Rows[0]["Nr"])));
                                        }
                                        else {
                                            dbCmd.Parameters.Add(new cParameter("@Umsatzsteuerland", DBNull.Value));
                                        }
                                    }
                                    else {
                                        dbCmd.Parameters.Add(new cParameter("@Umsatzsteuerland", DBNull.Value));
                                    }

                                    // Tax code: matched by Bezeichnung, since the copied tax codes
                                    // received new numbers.
                                    if(cHelper.VarToString(dtr["UStBezeichnung"]).Length > 0) {
                                        cUSt ust = new cUSt(connectionstring, provider);
                                        ListDictionary keysUSt = new ListDictionary();
                                        keysUSt.Add("Bezeichnung", cHelper.VarToString(dtr["UStBezeichnung"]));
                                        keysUSt.Add("Mandant", mandant.Nr);

                                        DataTable dtUSt = ust.ErmittleTabellenWerte(keysUSt, new string[] {"Nr"});

                                        if(dtUSt.Rows.Count > 0) {
                                            dbCmd.Parameters.Add(new cParameter("@USt", cHelper.VarToInt(dtUSt.Rows[0]["Nr"])));
                                        }
                                        else {
                                            dbCmd.Parameters.Add(new cParameter("@USt", DBNull.Value));
                                        }
                                    }
                                    else {
                                        dbCmd.Parameters.Add(new cParameter("@USt", DBNull.Value));
                                    }

                                    // VSt posting account: matched by Kontonummer among the target
                                    // client's accounts, all of which exist after pass one.
                                    if(cHelper.VarToString(dtr["VStVerbuchenAufKonto"]).Length > 0) {
                                        cSachkonto sk = new cSachkonto(connectionstring, provider);
                                        ListDictionary keysvst = new ListDictionary();
                                        keysvst.Add("Kontonummer", cHelper.VarToString(dtr["VStVerbuchenAufKonto"]));
                                        keysvst.Add("Mandant", mandant.Nr);

                                        DataTable dtvst = sk.ErmittleTabellenWerte(keysvst, new string[] {"Nr"});

                                        if(dtvst.Rows.Count > 0) {
                                            dbCmd.Parameters.Add(new cParameter("@VSt_verbuchen_auf_Konto", cHelper.VartoIntNull(dtvst.Rows[0]["Nr"])));
                                        }
                                        else {
                                            dbCmd.Parameters.Add(new cParameter("@VSt_verbuchen_auf_Konto", DBNull.Value));
                                        }
                                    }
                                    else {
                                        dbCmd.Parameters.Add(new cParameter("@VSt_verbuchen_auf_Konto", DBNull.Value));
                                    }

                                    // USt posting account: same lookup as for the VSt account.
                                    if(cHelper.VarToString(dtr["UStVerbuchenAufKonto"]).Length > 0) {
                                        cSachkonto ustve = new cSachkonto(connectionstring, provider);
                                        ListDictionary keysust = new ListDictionary();
                                        keysust.Add("Kontonummer", cHelper.VarToString(dtr["UStVerbuchenAufKonto"]));
                                        keysust.Add("Mandant", mandant.Nr);

                                        DataTable dtust = ustve.ErmittleTabellenWerte(keysust, new string[] {"Nr"});

                                        if(dtust.Rows.Count > 0) {
                                            dbCmd.Parameters.Add(new cParameter("@USt_verbuchen_auf_Konto", cHelper.VartoIntNull(dtust.Rows[0]["Nr"])));
                                        }
                                        else {
                                            dbCmd.Parameters.Add(new cParameter("@USt_verbuchen_auf_Konto", DBNull.Value));
                                        }
                                    }
                                    else {
                                        dbCmd.Parameters.Add(new cParameter("@USt_verbuchen_auf_Konto", DBNull.Value));
                                    }

                                    if(cHelper.VarToString(dtr["SollGKZ"]).Length > 0) {
                                        // The Soll key figure is looked up as a GuV figure for
                                        // expense and revenue accounts, and as a Bilanz figure for
                                        // every other account kind. The lookup includes the
                                        // evaluation type because the same code can exist once per
                                        // type. Example: an Aufwandskonto with SollGKZ 120 takes
                                        // the Nr of the target client's GuV figure 120, not its
                                        // Bilanz figure 120.
                                        if(cHelper.VarToInt(dtr["Sachkontoart"]) == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto || cHelper.VarToInt(dtr["Sachkontoart"]) == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto) {
                                            cGliederungskennzahlGuV gkz = new cGliederungskennzahlGuV(connectionstring, provider);
                                            ListDictionary keysgkz = new ListDictionary();
                                            keysgkz.Add("GKZNr", cHelper.VarToString(dtr["SollGKZ"]));
                                            keysgkz.Add("Mandant", mandant.Nr);
                                            keysgkz.Add("GKZ_Auswertung_Typ", cGliederungskennzahlGuV.GKZAuswertungTypGuV);

                                            DataTable dtgkz = gkz.ErmittleTabellenWerte(keysgkz, new string[] {"Nr"});

                                            if(dtgkz.Rows.Count > 0) {
                                                dbCmd.Parameters.Add(new cParameter("@Gliederungskennzahl_Soll", cHelper.VartoIntNull(dtgkz.Rows[0]["Nr"])));
                                            }
                                            else {
                                                dbCmd.Parameters.Add(new cParameter("@Gliederungskennzahl_Soll", DBNull.Value));
                                            }
                                        }
                                        else {
                                            cGliederungskennzahlBilanz gkz = new cGliederungskennzahlBilanz(connectionstring, provider);
                                            ListDictionary keysgkz = new ListDictionary();
                                            keysgkz.Add("GKZNr", cHelper.VarToString(dtr["SollGKZ"]));
                                            keysgkz.Add("Mandant", mandant.Nr);
                                            keysgkz.Add("GKZ_Auswertung_Typ", cGliederungskennzahlBilanz.GKZAuswertungTypBilanz);

                                            DataTable dtgkz = gkz.ErmittleTabellenWerte(keysgkz, new string[] {"Nr"});

                                            if(dtgkz.Rows.Count > 0) {
                                                dbCmd.Parameters.Add(new cParameter("@Gliederungskennzahl_Soll", cHelper.VartoIntNull(dtgkz.Rows[0]["Nr"])));
                                            }
                                            else {
                                                dbCmd.Parameters.Add(new cParameter("@Gliederungskennzahl_Soll", DBNull.Value));
                                            }
                                        }
                                    }
                                    else {
                                        dbCmd.Parameters.Add(new cParameter("@Gliederungskennzahl_Soll", DBNull.Value));
                                    }

                                    if(cHelper.VarToString(dtr["HabenGKZ"]).Length > 0) {
                                        // The Haben key figure follows the same GuV-or-Bilanz rule
                                        // as the Soll figure.
                                        if(cHelper.VarToInt(dtr["Sachkontoart"]) == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto || cHelper.VarToInt(dtr["Sachkontoart"]) == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto) {
                                            cGliederungskennzahlGuV gkz = new cGliederungskennzahlGuV(connectionstring, provider);
                                            ListDictionary keysgkz = new ListDictionary();
                                            keysgkz.Add("GKZNr", cHelper.VarToString(dtr["HabenGKZ"]));
                                            keysgkz.Add("Mandant", mandant.Nr);
                                            keysgkz.Add("GKZ_Auswertung_Typ", cGliederungskennzahlGuV.GKZAuswertungTypGuV);

                                            DataTable dtgkz = gkz.ErmittleTabellenWerte(keysgkz, new string[] {"Nr"});

                                            if(dtgkz.Rows.Count > 0) {
                                                dbCmd.Parameters.Add(new cParameter("@Gliederungskennzahl_Haben", cHelper.VartoIntNull(dtgkz.Rows[0]["Nr"])));
                                            }
                                            else {
                                                dbCmd.Parameters.Add(new cParameter("@Gliederungskennzahl_Haben", DBNull.Value));
                                            }
                                        }
                                        else {
                                            cGliederungskennzahlBilanz gkz = new cGliederungskennzahlBilanz(connectionstring, provider);
                                            ListDictionary keysgkz = new ListDictionary();
                                            keysgkz.Add("GKZNr", cHelper.VarToString(dtr["HabenGKZ"]));
                                            keysgkz.Add("Mandant", mandant.Nr);
                                            keysgkz.Add("GKZ_Auswertung_Typ", cGliederungskennzahlBilanz.GKZAuswertungTypBilanz);

                                            DataTable dtgkz = gkz.ErmittleTabellenWerte(keysgkz, new string[] {"Nr"});

                                            if(dtgkz.Rows.Count > 0) {
                                                dbCmd.Parameters.Add(new cParameter("@Gliederungskennzahl_Haben", cHelper.VartoIntNull(dtgkz.Rows[0]["Nr"])));
                                            }
                                            else {
                                                dbCmd.Parameters.Add(new cParameter("@Gliederungskennzahl_Haben", DBNull.Value));
                                            }
                                        }
                                    }
                                    else {
                                        dbCmd.Parameters.Add(new cParameter("@Gliederungskennzahl_Haben", DBNull.Value));
                                    }

                                    // The KER figure is looked up with the KER evaluation type
                                    // whatever the account kind.
                                    if(cHelper.VarToString(dtr["KERGKZ"]).Length > 0) {
                                        cGliederungskennzahlKER gkz = new cGliederungskennzahlKER(connectionstring, provider);
                                        ListDictionary keysgkz = new ListDictionary();
                                        keysgkz.Add("GKZNr", cHelper.VarToString(dtr["KERGKZ"]));
                                        keysgkz.Add("Mandant", mandant.Nr);
                                        keysgkz.Add("GKZ_Auswertung_Typ", cGliederungskennzahlKER.GKZAuswertungTypKER);

                                        DataTable dtgkz = gkz.ErmittleTabellenWerte(keysgkz, new string[] {"Nr"});

                                        if(dtgkz.Rows.Count > 0) {
                                            dbCmd.Parameters.Add(new cParameter("@Gliederungskennzahl_KER", cHelper.VartoIntNull(dtgkz.Rows[0]["Nr"])));
                                        }
                                        else {
                                            dbCmd.Parameters.Add(new cParameter("@Gliederungskennzahl_KER", DBNull.Value));
                                        }
                                    }
                                    else {
                                        dbCmd.Parameters.Add(new cParameter("@Gliederungskennzahl_KER", DBNull.Value));
                                    }

                                    // The WHERE parameters are added last, after all SET values,
                                    // matching their position in the statement.
                                    dbCmd.Parameters.Add(new cParameter("@Kontonummer", cHelper.VarToString(dtr["Kontonummer"])));
                                    dbCmd.Parameters.Add(new cParameter("@Mandant", mandant.Nr));
                                    // Each UPDATE touches only rows of the target client with this
                                    // Kontonummer. An account number that occurs twice there would
                                    // receive the same references twice.
                                    dbCmd.ExecuteNonQuery();
                                }
                            }

                            trans.Commit();
                        }
                        catch(Exception ex) {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                //*** Ende Grunddaten bestehender Mandant ***

                    // Ust Tabelle (Skonti) aktualisieren, da IDNummer fix vorgegeben
                    ustTabelleSkontiaktualisierenSQLServer(connectionstring, provider, dbquelle, mandant.Nr);

                // Personenkonten übernehmen bei Mandanten
                if(kontenrahmenAuswahl == enKontenrahmen.UebernahmeFremdMandant && personenkontenUebernehmen) {
                    // Personenkonten übernehmen
                    DataTable dtPK = new DataTable();
                    // Personal accounts are copied only for a client copy with
                    // personenkontenUebernehmen, so source and target are the same database here.
                    // Every column is read, so whole rows can be bulk inserted once their key
                    // columns have been rewritten.
                    using(cCommand cmdPK = new cCommand("SELECT * FROM Konten WHERE Sachkontoart IN (@Debitorenkonto, @Kreditorenkonto) AND Mandant=@Mandant", dbquelle)) {
                        cmdPK.Parameters.Add(new cParameter("@Debitorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto));
                        cmdPK.Parameters.Add(new cParameter("@Kreditorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto));
                        cmdPK.Parameters.Add(new cParameter("@Mandant", mandantKontenrahmenuebernahme));

                        using(cDataAdapter daPK = new cDataAdapter(cmdPK)) {
                            // All matching source rows are held in dtPK before any of them is
                            // changed.
                            daPK.Fill(dtPK);
                        }
                    }

                    // The maximum is read on dbquelle, which in this branch is the target database
                    // too. New numbers therefore follow the highest account Nr there, which now
                    // includes the accounts inserted above. Example: a maximum of 880 gives 881,
                    // 882 and so on.
                    int maxNrTarget = cHelper.ErmittleMaxNrZuTabelle(dbquelle, "Konten", "Nr");

                    foreach(DataRow dtr in dtPK.Rows) {
                        maxNrTarget++;

                        // The linked account is translated in two steps: source Nr to Kontonummer
                        // within the source client, then Kontonummer to Nr within the target
                        // client. Example: DBKontoNr 57 whose Kontonummer is 1400 in the source
                        // becomes the Nr of account 1400 in the target client.
                        string kontonummerOption = ermittleKontonummer(cHelper.VarToInt(dtr["DBKontoNr"]), dbquelle, mandantKontenrahmenuebernahme.Value);
                        dtr["DBKontoNr"] = ermittleKontoNr(kontonummerOption, dbquelle, mandant.Nr);
                        // Payment terms are not copied on this path, so the link is cleared.
                        dtr["ZahlungszielNr"] = DBNull.Value;

                        // A currency link is remapped through its ISOCode: the source currency's
                        // code is read, then the currency with that code in the target client is
                        // looked up. If the target has none, the row's Fremdwaehrung is set to
                        // false instead. A zero link is not touched.
                        if(cHelper.VarToInt(dtr["WaehrungenNr"]) != 0) {
                            string isocode = string.Empty;

                            using(cCommand cmdWahl = new cCommand("SELECT ISOCode FROM Waehrungen WHERE Nr=@Nr", dbquelle)) {
                                cmdWahl.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(dtr["WaehrungenNr"])));
                                // The source currency is looked up by Nr alone, without a Mandant
                                // filter.
                                isocode = cHelper.VarToString(cmdWahl.ExecuteScalar());
                            }

                            int waellandNr = 0;

                            using(cCommand cmdWahl = new cCommand("SELECT Nr FROM Waehrungen WHERE ISOCode=@ISOCode AND Mandant=@Mandant", dbquelle)) {
                                cmdWahl.Parameters.Add(new cParameter("@ISOCode", isocode));
                                cmdWahl.Parameters.Add(new cParameter("@Mandant", mandant.Nr));

                                waellandNr = cHelper.VarToInt(cmdWahl.ExecuteScalar());
                            }

                            if(waellandNr != 0) {
                                // The name differs in case from WaehrungenNr. DataRow looks up
                                // columns by name without regard to case when the match is
                                // unambiguous, so this writes the same column.
                                dtr["Waehrungennr"] = waellandNr;
                            }
                            else {
                                dtr["Fremdwaehrung"] = false;
                            }
                        }

                        // Nr, Mandant and the audit columns are overwritten last, so the bulk copy
                        // inserts new rows for the target client instead of repeating the source
                        // keys.
                        dtr["Nr"] = maxNrTarget;
                        dtr["Mandant"] = mandant.Nr;
                        dtr["geaendert_am"] = DateTime.Now;
                        dtr["geaendert_von"] = systembenutzerBezeichnung;
                    }

                    // The bulk copy goes through the source connection, which is the same SQL
                    // Server database here. Every column from SELECT * is mapped by name.
                    using(System.Data.SqlClient.SqlBulkCopy bulkcopy = new System.Data.SqlClient.SqlBulkCopy((System.Data.SqlClient.SqlConnection)dbquelle.Connection)) {
                        bulkcopy.DestinationTableName = "Konten";

                        foreach(DataColumn dc in dtPK.Columns) {
                            bulkcopy.ColumnMappings.Add(new System.Data.SqlClient.SqlBulkCopyColumnMapping(dc.ColumnName, dc.ColumnName));
                        }

                        // All personal accounts are written in this one call, after every row has
                        // been rewritten.
                        bulkcopy.WriteToServer(dtPK);
                    }
                }

                //** Aktualisieren Steuerfrei mit Steuerbehandlung für eigene Länder
                if(mandant.Steuerfrei) {
                    // Runs last, so it sees all accounts of the target client. This method does
                    // not reject a client copy for a tax-free client. For a non-Austrian client
                    // copied from another client, no tax-code branch in
                    // kontenrahmenSteuerfreiSetzen matches, so only the four tax reference columns
                    // are cleared.
                    kontenrahmenSteuerfreiSetzen(connectionstring, provider, kontenrahmenAuswahl, mandant.Oesterreichische_Version, mandant.Nr);
                }
            }
        }
        
        /// <summary>
        /// USt-Tabelle mit neuer NR updaten (für ACCESS Datenbanken)
        /// </summary>
        /// <param name="connectionstring">Verbindung zur zu updatenden Datenbank</param>
        /// <param name="connKontenrahmen">Verbindung zur als Kontenrahmen verwendeten Datenbank</param>
        private void ustTabelleSkontiAktualisieren(string connectionstring, cConnection.enProvider provider, cConnection connKontenrahmen) {
            // Connection zur aktuellen Datenbank
            using(cConnection conn = new cConnection(provider, connectionstring)) {
                // Reads the template's USt rows on connKontenrahmen and writes their
                // ErhalteneSkonti, GewaehrteSkonti and EVB account Nr into the target row with the
                // same Nr. This relies on the INSERT ... IN copies keeping USt and Konten numbers
                // identical in template and target. The target has its own connection, because the
                // template reader stays open while the updates run.
                conn.Open();

                // Laden der Werte mit Refeferenzen zu den Konten
                using(cCommand cmd = new cCommand("SELECT Nr, ErhalteneSkonti, GewaehrteSkonti, EVB FROM USt", connKontenrahmen)) {
                    DbDataReader rdr = cmd.ExecuteReader();

                    while(rdr.Read()) {
                        // A zero link is skipped, leaving whatever the target row already holds.
                        // Each nonzero link gets its own single-column UPDATE, so one USt row can
                        // cause up to three statements.
                        if(cHelper.VarToInt(rdr["ErhalteneSkonti"]) != 0) {
                            using(cCommand cmdUPD = new cCommand("UPDATE USt SET ErhalteneSkonti=@erhalteneSkonti WHERE Nr=@Nr", conn)) {
                                cmdUPD.Parameters.Add(new cParameter("@erhalteneSkonti", cHelper.VarToInt(rdr["ErhalteneSkonti"])));
                                cmdUPD.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(rdr["Nr"])));
                                cmdUPD.ExecuteNonQuery();
                            }
                        }

                        if(cHelper.VarToInt(rdr["GewaehrteSkonti"]) != 0) {
                            using(cCommand cmdUPD = new cCommand("UPDATE USt SET GewaehrteSkonti=@gewaehrteSkonti WHERE Nr=@Nr", conn)) {
                                cmdUPD.Parameters.Add(new cParameter("@gewaehrteSkonti", cHelper.VarToInt(rdr["GewaehrteSkonti"])));
                                cmdUPD.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(rdr["Nr"])));
                                cmdUPD.ExecuteNonQuery();
                            }
                        }

                        if(cHelper.VarToInt(rdr["EVB"]) != 0) {
                            using(cCommand cmdUPD = new cCommand("UPDATE USt SET EVB=@EVB WHERE Nr=@Nr", conn)) {
                                cmdUPD.Parameters.Add(new cParameter("@EVB", cHelper.VarToInt(rdr["EVB"])));
                                cmdUPD.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(rdr["Nr"])));
                                cmdUPD.ExecuteNonQuery();
                            }
                        }
                    }
                    rdr.Close();
                }
            }
        }
        
        /// <summary>
        /// SQL Server counterpart of the skonto update. Tax codes and accounts got new numbers in
        /// the target, so links are carried over by natural keys. The source query resolves each
        /// USt row's three account links to a Kontonummer. The target account is found by
        /// Kontonummer within client mandant, and the target USt row by Bezeichnung within that
        /// client. The source query has no Mandant filter, so every USt row it returns is matched
        /// by Bezeichnung.
        /// </summary>
        private void ustTabelleSkontiaktualisierenSQLServer(string connectionstring, cConnection.enProvider provider, cConnection connKontenrahmen, int mandant) {
            // Connection zur aktuellen Datenbank
            using(cConnection conn = new cConnection(provider, connectionstring)) {
                conn.Open();

                // Laden der Werte mit Refeferenzen zu den Konten
                using(cCommand cmd = new cCommand("SELECT UST.Nr, UST.Bezeichnung, UST.ErhalteneSkonti, UST.GewaehrteSkonti, UST.EVB, Konten.Kontonummer AS ErhalteneSkontiKontonummer, Konten_1.Kontonummer AS GewaehrteSkontiKontonummer, Konten_2.Kontonummer AS EVBKontonummer FROM((UST LEFT JOIN Konten ON UST.ErhalteneSkonti = Konten.Nr) LEFT JOIN Konten AS Konten_1 ON UST.GewaehrteSkonti = Konten_1.Nr) LEFT JOIN Konten AS Konten_2 ON UST.EVB = Konten_2.Nr", connKontenrahmen)) {
                    DbDataReader rdr = cmd.ExecuteReader();

                    while(rdr.Read()) {
                        // A link is written only when the source link is nonzero and the target
                        // client has an account with that Kontonummer. Otherwise the target column
                        // keeps what the bulk copy left. Example: the source link points at
                        // account 3736 and the target's 3736 has Nr 912, so the target tax code
                        // with the same Bezeichnung gets 912.
                        if(cHelper.VarToInt(rdr["ErhalteneSkonti"]) != 0) {
                            int nr = 0;

                            // This lookup runs on conn, the target connection, while the source
                            // reader is still open on connKontenrahmen.
                            using(cCommand cmdSkonto = new cCommand("SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant", conn)) {
                                cmdSkonto.Parameters.Add(new cParameter("@Kontonummer", cHelper.VarToString(rdr["ErhalteneSkontiKontonummer"])));
                                cmdSkonto.Parameters.Add(new cParameter("@Mandant", mandant));
                                nr = cHelper.VarToInt(cmdSkonto.ExecuteScalar());
                            }

                            if(nr != 0) {
                                using(cCommand cmdUPD = new cCommand("UPDATE USt SET ErhalteneSkonti=@erhalteneSkonti WHERE Bezeichnung=@Bezeichnung AND Mandant=@Mandant", conn)) {
                                    cmdUPD.Parameters.Add(new cParameter("@erhalteneSkonti", nr));
                                    cmdUPD.Parameters.Add(new cParameter("@Bezeichnung", cHelper.VarToString(rdr["Bezeichnung"])));
                                    cmdUPD.Parameters.Add(new cParameter("@Mandant", mandant));
                                    cmdUPD.ExecuteNonQuery();
                                }
                            }
                        }

                        // Granted skonto uses the same two-step mapping as received skonto.
                        if(cHelper.VarToInt(rdr["GewaehrteSkonti"]) != 0) {
                            int nr = 0;

                            using(cCommand cmdSkonto = new cCommand("SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant", conn)) {
                                cmdSkonto.Parameters.Add(new cParameter("@Kontonummer", cHelper.VarToString(rdr["GewaehrteSkontiKontonummer"])));
                                cmdSkonto.Parameters.Add(new cParameter("@Mandant", mandant));
                                nr = cHelper.VarToInt(cmdSkonto.ExecuteScalar());
                            }

                            if(nr != 0) {
                                using(cCommand cmdUPD = new cCommand("UPDATE USt SET GewaehrteSkonti=@gewaehrteSkonti WHERE Bezeichnung=@Bezeichnung AND Mandant=@Mandant", conn)) {
                                    cmdUPD.Parameters.Add(new cParameter("@gewaehrteSkonti", nr));
                                    cmdUPD.Parameters.Add(new cParameter("@Bezeichnung", cHelper.VarToString(rdr["Bezeichnung"])));
                                    cmdUPD.Parameters.Add(new cParameter("@Mandant", mandant));
                                    cmdUPD.ExecuteNonQuery();
                                }
                            }
                        }

                        // EVB uses the same two-step mapping.
                        if(cHelper.VarToInt(rdr["EVB"]) != 0) {
                            int nr = 0;

                            using(cCommand cmdSkonto = new cCommand("SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant", conn)) {
                                cmdSkonto.Parameters.Add(new cParameter("@Kontonummer", cHelper.VarToString(rdr["EVBKontonummer"])));
                                cmdSkonto.Parameters.Add(new cParameter("@Mandant", mandant));
                                nr = cHelper.VarToInt(cmdSkonto.ExecuteScalar());
                            }

                            if(nr != 0) {
                                using(cCommand cmdUPD = new cCommand("UPDATE USt SET EVB=@EVB WHERE Bezeichnung=@Bezeichnung AND Mandant=@Mandant", conn)) {
                                    cmdUPD.Parameters.Add(new cParameter("@EVB", nr));
                                    cmdUPD.Parameters.Add(new cParameter("@Bezeichnung", cHelper.VarToString(rdr["Bezeichnung"])));
                                    cmdUPD.Parameters.Add(new cParameter("@Mandant", mandant));
                                    cmdUPD.ExecuteNonQuery();
                                }
                            }

                        }
                    }
                    rdr.Close();
                }
            }
        }

        /// <summary>
        /// Steuerkennzahlen auf steuerfrei ändern (Für Kanzlei Steuerfrei Abrechnung)
        /// </summary>
        /// <param name="connectionstring">Connection zur Produktivdatenbank</param>
        /// <param name="kontenrahmenAuswahl">gewählter Kontenrahmen</param>
        private void kontenrahmenSteuerfreiSetzen(string connectionstring, cConnection.enProvider provider, enKontenrahmen kontenrahmenAuswahl, bool oesterreich, int mandantnr) {
            // Rewrites the accounts of a tax-free client: tax codes are mapped to replacement
            // codes through a fixed table chosen by frame and country version, and the posting
            // accounts, country and tax figure are cleared. Changes go back through a command
            // builder in a single Update call, so the SELECT must include the key column Nr.
            using(cConnection conn = new cConnection(provider, connectionstring)) {
                string cmd = string.Empty;
                // On Access the whole Konten table is read; on SQL Server only client mandantnr's
                // accounts are read.
                if(provider == cConnection.enProvider.Access) {
                    cmd = "SELECT Nr, Typ, USt, VSt_Verbuchen_auf_Konto, USt_Verbuchen_auf_Konto, Umsatzsteuerland, Umsatzsteuerkennzahl FROM Konten";
                }
                else {
                    cmd = "SELECT Nr, Typ, USt, VSt_Verbuchen_auf_Konto, USt_Verbuchen_auf_Konto, Umsatzsteuerland, Umsatzsteuerkennzahl FROM Konten WHERE Mandant=@Mandant";
                }

                using(cCommand dbCmd = new cCommand(cmd, conn)) {
                    if(provider == cConnection.enProvider.SQLServer) {
                        dbCmd.Parameters.Add(new cParameter("@Mandant", mandantnr));
                    }

                    using(cDataAdapter da = new cDataAdapter(dbCmd)) {
                        using(cCommandBuilder cb = new cCommandBuilder(da)) {
                            using(DataSet Datensatz = new DataSet()) {
                                da.Fill(Datensatz);

                                // Every row goes through both steps: the code mapping, which may
                                // leave it unchanged, and then the unconditional clearing.
                                foreach(DataRow dataRow in Datensatz.Tables[0].Rows) {
                                    // Austrian frame: the mapping applies to every account
                                    // regardless of Typ. Codes 1, 6, 7, 14, 15, 19, 22 and 25
                                    // become 9; 2, 3, 13, 16, 21 and 24 become 10; 4, 8, 11, 17,
                                    // 18, 20, 23 and 26 become 12. Any other value stays. Example:
                                    // an account with USt 14 ends up with USt 9.
                                    if(oesterreich) {
                                        // Österreichischer Kontenrahmen [Eine Steuerbehandlung für alle Mandanten steht fest]
                                        switch(cHelper.VarToInt(dataRow["USt"])) {
                                            case 1:
                                            case 6:
                                            case 7:
                                            case 14:
                                            case 15:
                                            case 19:
                                            case 22:
                                            case 25:
                                                dataRow["USt"] = 9;
                                                break;
                                            case 2:
                                            case 3:
                                            case 13:
                                            case 16:
                                            case 21:
                                            case 24:
                                                dataRow["USt"] = 10;
                                                break;
                                            case 4:
                                            case 8:
                                            case 11:
                                            case 17:
                                            case 18:
                                            case 20:
                                            case 23:
                                            case 26:
                                                dataRow["USt"] = 12;
                                                break;
                                        }
                                    }
                                    else {
                                        // German frames skip accounts of Typ nicht_steuerbar.
                                        // SKR_03 maps 2, 3, 10 and 11 to 1, and 7 to 6; 6 is
                                        // written back unchanged. Example: a taxable account with
                                        // USt 10 ends up with 1, while one with USt 5 keeps 5.
                                        if(kontenrahmenAuswahl == enKontenrahmen.SKR_03) {
                                            if(cHelper.VarToInt(dataRow["Typ"]) != (int)SMST_Win1AFiBu.EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar) {
                                                switch(cHelper.VarToInt(dataRow["USt"])) {
                                                    case 2:
                                                    case 3:
                                                    case 10:
                                                    case 11:
                                                        dataRow["USt"] = 1;
                                                        break;
                                                    case 6:
                                                    case 7:
                                                        dataRow["USt"] = 6;
                                                        break;
                                                }
                                            }
                                        }
                                        else if(kontenrahmenAuswahl == enKontenrahmen.SKR_04) {
                                            // SKR_04 maps 1, 2 and 8 to 9, and 3, 4, 5, 10 and 11
                                            // to 7. RLG_Klein and a non-Austrian client copy have
                                            // no branch here and keep their codes.
                                            if(cHelper.VarToInt(dataRow["Typ"]) != (int)SMST_Win1AFiBu.EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar) {
                                                switch(cHelper.VarToInt(dataRow["USt"])) {
                                                    case 1:
                                                    case 2:
                                                    case 8:
                                                        dataRow["USt"] = 9;
                                                        break;
                                                    case 3: //Fehler in SKR 04: falscher Steuersatz
                                                    case 4: //Fehler in SKR 04: falscher Steuersatz
                                                    case 5: //Fehler in SKR 04: falscher Steuersatz
                                                    case 10: //Fehler in SKR 04: falscher Steuersatz
                                                    case 11: //Fehler in SKR 04: falscher Steuersatz
                                                        dataRow["USt"] = 7;
                                                        break;
                                                }
                                            }
                                        }
                                    }

                                    // These four columns are cleared for every account in every
                                    // branch, including accounts of Typ nicht_steuerbar and codes
                                    // left unchanged above.
                                    dataRow["Vst_Verbuchen_auf_Konto"] = DBNull.Value;
                                    dataRow["USt_Verbuchen_auf_Konto"] = DBNull.Value;
                                    dataRow["Umsatzsteuerland"] = DBNull.Value;
                                    dataRow["Umsatzsteuerkennzahl"] = DBNull.Value;
                                }

                                // Writes back every row modified in the loop through the commands
                                // the builder derived from the SELECT.
                                da.Update(Datensatz);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Grundparametrisierung für die Programmdatenbank durchführen
        /// </summary>
        /// <param name="connectionstring">Connection zur Produktivdatenbank</param>
        /// <param name="wjVon">Wirtschaftsjahr Von</param>
        /// <param name="wjBis">Wirtschaftsjahr Bis</param>
        /// <param name="kontenrahmenAuswahl">gewählter Kontenrahmen</param>
        /// <param name="kontenrahmenDatenbank">Datenbank des Kontenrahmens</param>
        public void ProgrammdatenbankEinstellungen(string connectionstring, cConnection.enProvider provider, DateTime wjVon, DateTime wjBis, enKontenrahmen kontenrahmenAuswahl, string kontenrahmenDatenbank, bool istversteuerung, bool eaMandant, int mandantnr, int? wirtschaftsjahrnr, int? mandantKontenrahmenuebernahme, bool nettomethode = true) {
            // Ermitteln Waehrung und Pflichtkonten
            int? pflichtkonto_1 = null,
                 pflichtkonto_2 = null,
                 pflichtkonto_3 = null,
                 pflichtkonto_4 = null,
                 pflichtkonto_5 = null,
                 pflichtkonto_6 = null,
                 pflichtkonto_7 = null,
                 pflichtkonto_8 = null,
                 pflichtkonto_9 = null,
                 rundungskonto = null,
                 VSt_nichtFaellign_konto = null,
                 USt_nichtFaelligkonto = null;

            // Creates the client's settings row. The block below fills twelve account links, the
            // currency and the frame number from one of three sources: the template file's
            // Einstellungen for an Access client copy, the source client's newest Einstellungen
            // remapped into the target for a SQL Server client copy, or fixed account numbers per
            // predefined frame. Links that stay null are written as NULL. Accounts and currencies
            // must already exist in the target, because they are looked up there.
            int waehrung = 0, kontenrahmen = 0;

            // Both sides are cast to int before comparing, which gives the same result as
            // comparing the enum values directly.
            if((int)kontenrahmenAuswahl == (int)enKontenrahmen.UebernahmeFremdMandant) {
                // Access client copy: Einstellungen is read from the file named by
                // kontenrahmenDatenbank, and its account and currency Nr values are used
                // unchanged, matching the INSERT ... IN copy that kept template numbers. Only the
                // first row is read. Without a row every link stays null, and currency and frame
                // stay 0.
                if(provider == cConnection.enProvider.Access) {
                    using(cConnection con = new cConnection(provider, cHelper.BuildConnectionString(kontenrahmenDatenbank))) {
                        con.Open();

                        using(cCommand dbCmd = new cCommand("SELECT Kontenrahmen, Waehrung, Rundungsdifferenzen_verbuchen_auf_Konto, Pflichtkonto_1, Pflichtkonto_2, Pflichtkonto_3, Pflichtkonto_4, Pflichtkonto_5, Pflichtkonto_6, Pflichtkonto_7, Pflichtkonto_8, Pflichtkonto_9, Pflichtkonto_USt_nicht_Faellig, Pflichtkonto_VSt_nicht_Faellig FROM Einstellungen", con)) {
                            DbDataReader dbSchritt1 = dbCmd.ExecuteReader();
                            // HasRows guards the single Read, so an empty Einstellungen table
                            // leaves all values at their defaults instead of failing.
                            if(dbSchritt1.HasRows) {
                                dbSchritt1.Read();

                                pflichtkonto_1 = cHelper.VartoIntNull(dbSchritt1["Pflichtkonto_1"]);
                                pflichtkonto_2 = cHelper.VartoIntNull(dbSchritt1["Pflichtkonto_2"]);
                                pflichtkonto_3 = cHelper.VartoIntNull(dbSchritt1["Pflichtkonto_3"]);
                                pflichtkonto_4 = cHelper.VartoIntNull(dbSchritt1["Pflichtkonto_4"]);
                                pflichtkonto_5 = cHelper.VartoIntNull(dbSchritt1["Pflichtkonto_5"]);
                                pflichtkonto_6 = cHelper.VartoIntNull(dbSchritt1["Pflichtkonto_6"]);
                                pflichtkonto_7 = cHelper.VartoIntNull(dbSchritt1["Pflichtkonto_7"]);
                                rundungskonto = cHelper.VartoIntNull(dbSchritt1["Rundungsdifferenzen_verbuchen_auf_Konto"]);
                                pflichtkonto_8 = cHelper.VartoIntNull(dbSchritt1["Pflichtkonto_8"]);
                                pflichtkonto_9 = cHelper.VartoIntNull(dbSchritt1["Pflichtkonto_9"]);
                                VSt_nichtFaellign_konto = cHelper.VartoIntNull(dbSchritt1["Pflichtkonto_VSt_nicht_Faellig"]);
                                USt_nichtFaelligkonto = cHelper.VartoIntNull(dbSchritt1["Pflichtkonto_USt_nicht_Faellig"]);

                                waehrung = cHelper.VarToInt(dbSchritt1["Waehrung"]);
                                kontenrahmen = cHelper.VarToInt(dbSchritt1["Kontenrahmen"]);
                            }
                            dbSchritt1.Close();
                        }
                    }
                }
                else {
                    // SQL Server client copy: the source client's settings rows are sorted newest
                    // Wirtschaftsjahr first, and the first row is used. At least one settings row
                    // must exist for that client, because Rows[0] throws on an empty table.
                    using(cConnection con = new cConnection(provider, connectionstring)) {
                        con.Open();

                        DataTable dttableWahl = new DataTable();
                        // This query and all lookups below run on the target connection string,
                        // which in a client copy also holds the source client.
                        using(cCommand dbCmd = new cCommand("SELECT Kontenrahmen, Waehrung, Rundungsdifferenzen_verbuchen_auf_Konto, Pflichtkonto_1, Pflichtkonto_2, Pflichtkonto_3, Pflichtkonto_4, Pflichtkonto_5, Pflichtkonto_6, Pflichtkonto_7, Pflichtkonto_8, Pflichtkonto_9, Pflichtkonto_USt_nicht_Faellig, Pflichtkonto_VSt_nicht_Faellig FROM Einstellungen WHERE Mandant=@Mandant ORDER BY Wirtschaftsjahr DESC", con)) {
                            dbCmd.Parameters.Add(new cParameter("@Mandant", mandantKontenrahmenuebernahme));
                            
                            DbDataReader dbSchritt1 = dbCmd.ExecuteReader();
                            dttableWahl.Load(dbSchritt1);

                            dbSchritt1.Close();
                        }

                        // Every value below is taken from this one newest settings row.
                        DataRow ermittelteWerte = dttableWahl.Rows[0];
                            
                        //1. Ermitteln des Strings des Konto (über cSachkonto!)
                            string pf1 = ermittleKontonummer(cHelper.VarToInt(ermittelteWerte["Pflichtkonto_1"]), con, (int)mandantKontenrahmenuebernahme);
                            // Each source link becomes its Kontonummer in the source client and is
                            // turned back into a Nr in the target client further down. The local
                            // names are offset: pf8 holds the rounding account, pf9 and pf10 hold
                            // Pflichtkonto_8 and Pflichtkonto_9, pf11 the VSt and pf12 the USt
                            // not-due account. Example: Pflichtkonto_1 Nr 57 is account 9800 in
                            // the source; if the target's 9800 has Nr 1203, pflichtkonto_1 becomes
                            // 1203.
                            string pf2 = ermittleKontonummer(cHelper.VarToInt(ermittelteWerte["Pflichtkonto_2"]), con, (int)mandantKontenrahmenuebernahme);
                            string pf3 = ermittleKontonummer(cHelper.VarToInt(ermittelteWerte["Pflichtkonto_3"]), con, (int)mandantKontenrahmenuebernahme);
                            string pf4 = ermittleKontonummer(cHelper.VarToInt(ermittelteWerte["Pflichtkonto_4"]), con, (int)mandantKontenrahmenuebernahme);
                            string pf5 = ermittleKontonummer(cHelper.VarToInt(ermittelteWerte["Pflichtkonto_5"]), con, (int)mandantKontenrahmenuebernahme);
                            string pf6 = ermittleKontonummer(cHelper.VarToInt(ermittelteWerte["Pflichtkonto_6"]), con, (int)mandantKontenrahmenuebernahme);
                            string pf7 = ermittleKontonummer(cHelper.VarToInt(ermittelteWerte["Pflichtkonto_7"]), con, (int)mandantKontenrahmenuebernahme);
                            string pf8 = ermittleKontonummer(cHelper.VarToInt(ermittelteWerte["Rundungsdifferenzen_verbuchen_auf_Konto"]), con, (int)mandantKontenrahmenuebernahme);
                            string pf9 = ermittleKontonummer(cHelper.VarToInt(ermittelteWerte["Pflichtkonto_8"]), con, (int)mandantKontenrahmenuebernahme);
                            string pf10 = ermittleKontonummer(cHelper.VarToInt(ermittelteWerte["Pflichtkonto_9"]), con, (int)mandantKontenrahmenuebernahme);
                            string pf11 = ermittleKontonummer(cHelper.VarToInt(ermittelteWerte["Pflichtkonto_VSt_nicht_Faellig"]), con, (int)mandantKontenrahmenuebernahme);
                            string pf12 = ermittleKontonummer(cHelper.VarToInt(ermittelteWerte["Pflichtkonto_USt_nicht_Faellig"]), con, (int)mandantKontenrahmenuebernahme);

                        //2. Ermitteln der KontoNr im Mandant
                            pflichtkonto_1 = ermittleKontoNr(pf1, con, mandantnr);
                            // A Kontonummer with no match in the target client yields null, which
                            // is stored as NULL in the settings.
                            pflichtkonto_2 = ermittleKontoNr(pf2, con, mandantnr);
                            pflichtkonto_3 = ermittleKontoNr(pf3, con, mandantnr);
                            pflichtkonto_4 = ermittleKontoNr(pf4, con, mandantnr);
                            pflichtkonto_5 = ermittleKontoNr(pf5, con, mandantnr);
                            pflichtkonto_6 = ermittleKontoNr(pf6, con, mandantnr);
                            pflichtkonto_7 = ermittleKontoNr(pf7, con, mandantnr);
                            rundungskonto = ermittleKontoNr(pf8, con, mandantnr);
                            pflichtkonto_8 = ermittleKontoNr(pf9, con, mandantnr);
                            pflichtkonto_9 = ermittleKontoNr(pf10, con, mandantnr);
                            VSt_nichtFaellign_konto = ermittleKontoNr(pf11, con, mandantnr);
                            USt_nichtFaelligkonto = ermittleKontoNr(pf12, con, mandantnr);

                        //3. Währung übernehmen
                            string isocode = string.Empty;
                            // The currency is matched by ISOCode, because the copied currencies
                            // have new numbers in the target client.
                            using(cCommand dbCmd = new cCommand("SELECT ISOCode FROM Waehrungen WHERE Nr=@Nr", con)) {
                                dbCmd.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(ermittelteWerte["Waehrung"])));

                                isocode = cHelper.VarToString(dbCmd.ExecuteScalar());
                            }

                            // The second lookup limits the match to the target client, so a
                            // currency with the same ISOCode in another client is never picked.
                            using(cCommand dbCmd = new cCommand("SELECT Nr FROM Waehrungen WHERE ISOCode=@ISOCode AND Mandant=@Mandant", con)) {
                                dbCmd.Parameters.Add(new cParameter("@ISOCode", isocode));
                                dbCmd.Parameters.Add(new cParameter("@Mandant", mandantnr));

                                waehrung = cHelper.VarToInt(dbCmd.ExecuteScalar());
                            }

                            // The frame number comes from the source settings, because
                            // kontenrahmenAuswahl is 0 in this branch.
                            kontenrahmen = cHelper.VarToInt(ermittelteWerte["Kontenrahmen"]);
                    }
                }
            }
            else {
                // Kontenrahmen -> Vordefinierter
                kontenrahmen = (int)kontenrahmenAuswahl;

                // Connection zur neuen Datenbank
                using(cConnection conn = new cConnection(provider, connectionstring)) {
                    // Predefined frame: the stored frame number is the enum value (2, 3 or 4), and
                    // accounts are looked up by fixed Kontonummer values in the target.
                    conn.Open();
                    // On SQL Server the currency is the target client's first currency row; after
                    // KontenrahmenUebernehmenSQL with a predefined frame, that is the Euro row it
                    // created. Other providers use the fixed Nr 1.
                    if(provider == cConnection.enProvider.SQLServer) {
                        //3. Währung
                            using(cCommand dbCmd = new cCommand("SELECT Nr FROM Waehrungen WHERE Mandant=@Mandant", conn)) {
                                // ExecuteScalar returns the first column of the first row, so if
                                // the client has several currencies, whichever comes first is
                                // taken.
                                dbCmd.Parameters.Add(new cParameter("@Mandant", mandantnr));

                                waehrung = cHelper.VarToInt(dbCmd.ExecuteScalar());
                            }
                    }
                    else {
                        waehrung = 1;
                    }

                    //4. + 6. + 8. Pflichtkonten (Bei allen gleich)
                        pflichtkonto_1 = pflichtkonto_2 = pflichtkonto_3 = ermittleKontoNr("9800", conn, mandantnr);

                    //1. Alle Konten mit Automatik Konto wie 9800 befüllen
                        switch(kontenrahmenAuswahl) {
                            // Per-frame accounts, in addition to the first three links, which
                            // every frame takes from account 9800. RLG_Klein also sets
                            // Pflichtkonto_8, Pflichtkonto_9 and, with istversteuerung, the two
                            // not-due accounts. SKR_03 and SKR_04 leave those null. Any number
                            // missing in the target client leaves its link null.
                            case enKontenrahmen.RLG_Klein:
                                    //4. + 6. + 8. Pflichtkonten bei RLG Kanzlei
                                        pflichtkonto_4 = ermittleKontoNr("8410", conn, mandantnr); // USD: ACCESS bei RLG hat eine 1
                                        pflichtkonto_5 = ermittleKontoNr("7795", conn, mandantnr); // WKR: ACCESS bei RLG hat eine 1
                                        pflichtkonto_6 = ermittleKontoNr("9895", conn, mandantnr); // WKR GuV: ACCESS bei RLG hat eine 1
                                        pflichtkonto_7 = ermittleKontoNr("9890", conn, mandantnr); // WKR SBK: ACCESS bei RLG hat eine 1

                                        pflichtkonto_8 = ermittleKontoNr("2070", conn, mandantnr); // Abzugsfähige Vorsteuer
                                        pflichtkonto_9 = ermittleKontoNr("3370", conn, mandantnr); // Nur abzugsfähige Umsatzsteuer
                                        rundungskonto = ermittleKontoNr("8490", conn, mandantnr); // Rundungsdifferenzen verbuchen auf Konto

                                        // The two not-due links are filled only with
                                        // istversteuerung; otherwise they stay null and are stored
                                        // as NULL.
                                        if(istversteuerung) {
                                            VSt_nichtFaellign_konto = ermittleKontoNr("2511", conn, mandantnr); // VSt nicht faellig
                                            USt_nichtFaelligkonto = ermittleKontoNr("3511", conn, mandantnr); // USt nicht faellig
                                        }
                                break;
                            // SKR_03 shares 9895 and 9890 with RLG_Klein and differs in the other
                            // numbers.
                            case enKontenrahmen.SKR_03:
                                    //4. + 6. + 8. Pflichtkonten bei SKR 03
                                        pflichtkonto_4 = ermittleKontoNr("2660", conn, mandantnr); // USD: SKR 03 neue Datenbank hat keine 1
                                        pflichtkonto_5 = ermittleKontoNr("2150", conn, mandantnr); // WKR: SKR 03 neue Datenbank hat keine 1
                                        pflichtkonto_6 = ermittleKontoNr("9895", conn, mandantnr); // WKR GuV: SKR 03 neue Datenbank hat keine 1
                                        pflichtkonto_7 = ermittleKontoNr("9890", conn, mandantnr); // WKR SBK: SKR 03 neue Datenbank hat keine 1

                                        rundungskonto = ermittleKontoNr("2990", conn, mandantnr); // Rundungsdifferenzen verbuchen auf Konto
                                break;
                            // SKR_04 also shares 9895 and 9890 and uses its own numbers for the
                            // remaining links.
                            case enKontenrahmen.SKR_04:
                                    //4. + 6. + 8. Pflichtkonten bei SKR 04
                                        pflichtkonto_4 = ermittleKontoNr("4840", conn, mandantnr); // USD: SKR 04 neue Datenbank hat keine 1
                                        pflichtkonto_5 = ermittleKontoNr("6880", conn, mandantnr); // WKR: SKR 04 neue Datenbank hat keine 1
                                        pflichtkonto_6 = ermittleKontoNr("9895", conn, mandantnr); // WKR GuV: neue Datenbank hat keine 1
                                        pflichtkonto_7 = ermittleKontoNr("9890", conn, mandantnr); // WKR SBK: neue Datenbank hat keine 1

                                        rundungskonto = ermittleKontoNr("7990", conn, mandantnr); // Rundungsdifferenzen verbuchen
                                break;
                            // The client-copy value never reaches this switch, so the default case
                            // covers only any other value. All links except the first three then
                            // stay null.
                            default:
                                // nichts tun -> Jeweilige Kontenrahmen-DB mit Neuerungen
                                break;
                        }
                }
            }

            // Einstellungen INSERT
            StringBuilder sb = new StringBuilder();
            // The column list and the VALUES list are built in parallel and must stay in the same
            // order. SQL Server adds Mandant and Wirtschaftsjahr, while other providers add the
            // fiscal-year dates Von and Bis instead. Column names starting with a digit are
            // bracketed in the column list.
            sb.Append("INSERT INTO Einstellungen (");
            if(provider == cConnection.enProvider.SQLServer) {
                sb.Append("Mandant, Wirtschaftsjahr, ");
            }
            sb.Append("Waehrung, ");
            if(provider == cConnection.enProvider.Access) {
                sb.Append("Von, Bis, ");
            }
            sb.Append("Nettomethode, Eroeffnungsbuchungen_anzeigen, Kontenrahmen, Rundungsdifferenzen_verbuchen_auf_Konto, ");
            sb.Append("Pflichtkonto_1, Pflichtkonto_2, Pflichtkonto_3, Pflichtkonto_4, Pflichtkonto_5, Pflichtkonto_6, Pflichtkonto_7, ");
            sb.Append("Pflichtkonto_8, Pflichtkonto_9, Mahngebuehren_Mahnstufe_1, Mahngebuehren_Mahnstufe_2, Mahngebuehren_Mahnstufe_3, ");
            sb.Append("Mahngebuehren_Mahnstufe_4, Mahngebuehren_Mahnstufe_5, Mahngebuehren_Mahnstufe_6, Mahngebuehren_Mahnstufe_7, Mahngebuehren_Mahnstufe_8, Mahngebuehren_Mahnstufe_9, ");
            sb.Append("[2teMahnung_nach], weitereMahnung_nach, MaxMahnstufe, Verzugszinsen, Strenge_OPVerwaltung, OPVerwaltung, Debitorenkontonr_automat, Kreditorenkontonr_automat, ");
            sb.Append("EDIFACT_Kontonummer_VON, EDIFACT_Kontonummer_BIS, EDIFACT_Belegnummer_VON, EDIFACT_Belegnummer_BIS, ");
            sb.Append("Mahnstufe_drucken_mit_Sonstige, Mahnstufe_drucken_mit_1, Mahnstufe_drucken_mit_2, Mahnstufe_drucken_mit_3, ");
            sb.Append("[1teMahnung_nach], Pflichtkonto_USt_nicht_faellig, Belegkreis_Abschlussbuchung, MahnlaufLoeschen_Monate, Pflichtkonto_VST_Nicht_faellig)");
            sb.Append(" VALUES (");
            if(provider == cConnection.enProvider.SQLServer) {
                sb.Append("@Mandant, @Wirtschaftsjahr, ");
            }
            sb.Append("@Waehrung, ");
            if(provider == cConnection.enProvider.Access) {
                sb.Append("@Von, @Bis, ");
            }
            sb.Append("@Nettomethode, @Eroeffnungsbuchungen_anzeigen, @Kontenrahmen, @Rundungsdifferenzen_verbuchen_auf_Konto, ");
            sb.Append("@Pflichtkonto_1, @Pflichtkonto_2, @Pflichtkonto_3, @Pflichtkonto_4, @Pflichtkonto_5, @Pflichtkonto_6, @Pflichtkonto_7, ");
            sb.Append("@Pflichtkonto_8, @Pflichtkonto_9, @Mahngebuehren_Mahnstufe_1, @Mahngebuehren_Mahnstufe_2, @Mahngebuehren_Mahnstufe_3, ");
            sb.Append("@Mahngebuehren_Mahnstufe_4, @Mahngebuehren_Mahnstufe_5, @Mahngebuehren_Mahnstufe_6, @Mahngebuehren_Mahnstufe_7, @Mahngebuehren_Mahnstufe_8, @Mahngebuehren_Mahnstufe_9, ");
            sb.Append("@2teMahnung_nach, @weitereMahnung_nach, @MaxMahnstufe, @Verzugszinsen, @Strenge_OPVerwaltung, @OPVerwaltung, @Debitorenkontonr_automat, @Kreditorenkontonr_automat, ");
            sb.Append("@EDIFACT_Kontonummer_VON, @EDIFACT_Kontonummer_BIS, @EDIFACT_Belegnummer_VON, @EDIFACT_Belegnummer_BIS, ");
            sb.Append("@Mahnstufe_drucken_mit_Sonstige, @Mahnstufe_drucken_mit_1, @Mahnstufe_drucken_mit_2, @Mahnstufe_drucken_mit_3, ");
            sb.Append("@1teMahnung_nach, @Pflichtkonto_USt_nicht_faellig, @Belegkreis_Abschlussbuchung, @MahnlaufLoeschen_Monate, @Pflichtkonto_VST_Nicht_faellig)");

            using(cConnection conn = new cConnection(provider, connectionstring)) {
                // A new connection is opened only for this insert. The lookup connections above
                // are already closed.
                conn.Open();

                using(cCommand dbCmd = new cCommand(sb.ToString(), conn)) {
                    // Parameters are added in the same order as the placeholders, under the same
                    // provider conditions as in the statement text.
                    if(provider == cConnection.enProvider.SQLServer) {
                        dbCmd.Parameters.Add(new cParameter("@Mandant", mandantnr));
                        dbCmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", wirtschaftsjahrnr));
                    }
                    dbCmd.Parameters.Add(new cParameter("@Waehrung", waehrung));
                    if(provider == cConnection.enProvider.Access) {
                        dbCmd.Parameters.Add(new cParameter("@Von", wjVon));
                        dbCmd.Parameters.Add(new cParameter("@Bis", wjBis));
                    }
                    dbCmd.Parameters.Add(new cParameter("@Nettomethode", nettomethode));
                    dbCmd.Parameters.Add(new cParameter("@Eroeffnungsbuchungen_anzeigen", true));
                    dbCmd.Parameters.Add(new cParameter("@Kontenrahmen", kontenrahmen));
                    // Each nullable link is passed as its value or as DBNull.Value, so a link not
                    // found above is stored as NULL rather than 0.
                    if(rundungskonto.HasValue) {
                        dbCmd.Parameters.Add(new cParameter("@Rundungsdifferenzen_verbuchen_auf_Konto", rundungskonto));
                    }
                    else {
                        dbCmd.Parameters.Add(new cParameter("@Rundungsdifferenzen_verbuchen_auf_Konto", DBNull.Value));
                    }
                    if(pflichtkonto_1.HasValue) {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_1", pflichtkonto_1));
                    }
                    else {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_1", DBNull.Value));
                    }
                    if(pflichtkonto_2.HasValue) {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_2", pflichtkonto_2));
                    }
                    else {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_2", DBNull.Value));
                    }
                    if(pflichtkonto_3.HasValue) {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_3", pflichtkonto_3));
                    }
                    else {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_3", DBNull.Value));
                    }
                    if(pflichtkonto_4.HasValue) {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_4", pflichtkonto_4));
                    }
                    else {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_4", DBNull.Value));
                    }
                    if(pflichtkonto_5.HasValue) {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_5", pflichtkonto_5));
                    }
                    else {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_5", DBNull.Value));
                    }
                    if(pflichtkonto_6.HasValue) {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_6", pflichtkonto_6));
                    }
                    else {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_6", DBNull.Value));
                    }
                    if(pflichtkonto_7.HasValue) {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_7", pflichtkonto_7));
                    }
                    else {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_7", DBNull.Value));
                    }
                    if(pflichtkonto_8.HasValue) {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_8", pflichtkonto_8));
                    }
                    else {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_8", DBNull.Value));
                    }
                    if(pflichtkonto_9.HasValue) {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_9", pflichtkonto_9));
                    }
                    else {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_9", DBNull.Value));
                    }
                    // Fixed defaults for a new client: all nine dunning fees are 0, the dunning
                    // intervals are 14, MaxMahnstufe is 9 and Verzugszinsen is 6.
                    dbCmd.Parameters.Add(new cParameter("@Mahngebuehren_Mahnstufe_1", 0));
                    dbCmd.Parameters.Add(new cParameter("@Mahngebuehren_Mahnstufe_2", 0));
                    dbCmd.Parameters.Add(new cParameter("@Mahngebuehren_Mahnstufe_3", 0));
                    dbCmd.Parameters.Add(new cParameter("@Mahngebuehren_Mahnstufe_4", 0));
                    dbCmd.Parameters.Add(new cParameter("@Mahngebuehren_Mahnstufe_5", 0));
                    dbCmd.Parameters.Add(new cParameter("@Mahngebuehren_Mahnstufe_6", 0));
                    dbCmd.Parameters.Add(new cParameter("@Mahngebuehren_Mahnstufe_7", 0));
                    dbCmd.Parameters.Add(new cParameter("@Mahngebuehren_Mahnstufe_8", 0));
                    dbCmd.Parameters.Add(new cParameter("@Mahngebuehren_Mahnstufe_9", 0));
                    dbCmd.Parameters.Add(new cParameter("@2teMahnung_nach", 14));
                    dbCmd.Parameters.Add(new cParameter("@weitereMahnung_nach", 14));
                    dbCmd.Parameters.Add(new cParameter("@MaxMahnstufe", 9));
                    dbCmd.Parameters.Add(new cParameter("@Verzugszinsen", 6));
                    // With eaMandant both open-item settings are off; every other client gets
                    // strict and normal open-item management switched on.
                    if(!eaMandant) {
                        dbCmd.Parameters.Add(new cParameter("@Strenge_OPVerwaltung", true));
                        dbCmd.Parameters.Add(new cParameter("@OPVerwaltung", true));
                    }
                    else {
                        dbCmd.Parameters.Add(new cParameter("@Strenge_OPVerwaltung", false));
                        dbCmd.Parameters.Add(new cParameter("@OPVerwaltung", false));
                    }
                    // Automatic debtor and creditor numbering is enabled for every client. The
                    // EDIFACT ranges are fixed at 1 to 12 for account numbers and 8 to 12 for
                    // document numbers.
                    dbCmd.Parameters.Add(new cParameter("@Debitorenkontonr_automat", true));
                    dbCmd.Parameters.Add(new cParameter("@Kreditorenkontonr_automat", true));
                    dbCmd.Parameters.Add(new cParameter("@EDIFACT_Kontonummer_VON", 1));
                    dbCmd.Parameters.Add(new cParameter("@EDIFACT_Kontonummer_BIS", 12));
                    dbCmd.Parameters.Add(new cParameter("@EDIFACT_Belegnummer_VON", 8));
                    dbCmd.Parameters.Add(new cParameter("@EDIFACT_Belegnummer_BIS", 12));
                    // The four Mahnstufe_drucken_mit fields all start with the text (Standard).
                    dbCmd.Parameters.Add(new cParameter("@Mahnstufe_drucken_mit_Sonstige", "(Standard)"));
                    dbCmd.Parameters.Add(new cParameter("@Mahnstufe_drucken_mit_1", "(Standard)"));
                    dbCmd.Parameters.Add(new cParameter("@Mahnstufe_drucken_mit_2", "(Standard)"));
                    dbCmd.Parameters.Add(new cParameter("@Mahnstufe_drucken_mit_3", "(Standard)"));
                    dbCmd.Parameters.Add(new cParameter("@1teMahnung_nach", 14));
                    if(USt_nichtFaelligkonto.HasValue) {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_USt_nicht_faellig", USt_nichtFaelligkonto));
                    }
                    else {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_USt_nicht_faellig", DBNull.Value));
                    }
                    // Belegkreis_Abschlussbuchung is SB and MahnlaufLoeschen_Monate is 2 for every
                    // new client.
                    dbCmd.Parameters.Add(new cParameter("@Belegkreis_Abschlussbuchung", "SB"));
                    dbCmd.Parameters.Add(new cParameter("@MahnlaufLoeschen_Monate", 2));
                    if(VSt_nichtFaellign_konto.HasValue) {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_VSt_nicht_faellig", VSt_nichtFaellign_konto));
                    }
                    else {
                        dbCmd.Parameters.Add(new cParameter("@Pflichtkonto_VSt_nicht_faellig", DBNull.Value));
                    }

                    // Inserts the settings row. Nothing in this method checks whether one already
                    // exists for this client and year.
                    dbCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Ermittelt den KontoKey anhand der Konto-Nummer, bei keiner Übereinstimmung null
        /// </summary>
        /// <param name="kontonummer">Zu ermittelnde Kontonummer</param>
        /// <param name="conn">Verbindung zum Kontenrahmen</param>
        private int? ermittleKontoNr(string kontonummer, cConnection conn, int mandantnr) {
            // Looks up an account's internal Nr from its Kontonummer. The Mandant key is added
            // only on SQL Server; an Access file holds one account set, so there the number alone
            // decides. The first row found wins, and no match gives null. Example: Kontonummer
            // 9800 for client 7 returns that client's Nr for 9800.
            ListDictionary keys = new ListDictionary();
            keys.Add("Kontonummer", kontonummer);
            if(conn.Provider == cConnection.enProvider.SQLServer) keys.Add("Mandant", mandantnr);

            // The query runs on the connection passed in. In the client copy this can be the
            // source connection, which points at the same database.
            DataTable dt = new cSachkonto(conn.Connection.ConnectionString, conn.Provider).ErmittleTabellenWerte(conn, keys, new string[] {"Nr"});
            if(dt.Rows.Count > 0) {
                // Only Nr is requested, and the first row's value is converted with VarToInt.
                return cHelper.VarToInt(dt.Rows[0]["Nr"]);
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Inverse of ermittleKontoNr: returns the Kontonummer of the account with internal Nr
        /// kontonr, limited to client mandantnr on SQL Server. With no match it returns
        /// String.Empty, and callers pass the result straight on to ermittleKontoNr.
        /// </summary>
        private string ermittleKontonummer(int kontonr, cConnection conn, int mandantnr) {
            ListDictionary keys = new ListDictionary();
            keys.Add("Nr", kontonr);
            if(conn.Provider == cConnection.enProvider.SQLServer) keys.Add("Mandant", mandantnr);

            DataTable dt = new cSachkonto(conn.Connection.ConnectionString, conn.Provider).ErmittleTabellenWerte(conn, keys, new string[] {"Kontonummer"});
            // The first matching row decides. On Access the Nr alone identifies the account,
            // because no Mandant key is added there.
            if(dt.Rows.Count > 0) {
                return cHelper.VarToString(dt.Rows[0]["Kontonummer"]);
            }
            else {
                return String.Empty;
            }
        }
    }
}
