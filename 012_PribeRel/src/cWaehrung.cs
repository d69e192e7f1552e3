using QuavoLix;
using RalvaFen;
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Data;
using System.Collections.Specialized;

namespace PribeRel
{
    /// <summary>
    ///     Klasse für die Behandlung von Waehrungen!
    /// </summary>
    public class cWaehrung : cDatabaseObject
    {
        /// <summary>
        ///     textuelle Beschreibung der Validierungsergebnisse!
        /// </summary>
        public enum enValidation
        {
            /// <summary>
            ///     Währung ist korrekt.
            /// </summary>
            OK,
            /// <summary>
            ///     Währung hat keinen ISOCode!
            /// </summary>
            KeinISOCode,
            /// <summary>
            ///     Währung hat keine Bezeichnung!
            /// </summary>
            KeineBezeichnung,
            /// <summary>
            ///     Es wurde kein Kurs angegeben!
            /// </summary>
            KeineKurse,
            /// <summary>
            ///     ES wurden doppelte Kurse für einen Tag gefunden!
            /// </summary>
            KursMitDatumVorhanden,
            /// <summary>
            ///     Es wurede ein doppelter ISOCode gefunden!
            /// </summary>
            ISOCodeVorhanden
        }

        /// <summary>
        /// !!Unbedingt eine neue GUID erstellen wenn der Name geändert wurde!!
        /// </summary>
        private const string objectGUID = "{185B9A0E-6D8F-40AC-9D8B-07D8477AF96E}";

        /// <summary>
        ///     Nummer der Währung. Wird in der Datenbank als PRIMARY KEY verwendet!
        /// </summary>
        [IsFeld(true), IsPrimaryKey(true),
        DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1),
        DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }

        /// <summary>
        ///     ISO Code der Währung (Beispiel EUR)
        /// </summary>
        [IsFeld(true),
        DisplayInDropdown(Columnname = "ISOCode", ColumnCaption = "ISOCode", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending),
        DisplayInGrid(Columnname = "ISOCode", ColumnCaption = "ISOCode", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        public string ISOCode { get; set; }

        /// <summary>
        ///     Bezeichnung der Währung (Beispiel: Euro)
        /// </summary>
        [IsFeld(true),
        DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2),
        DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2)]
        public string Bezeichnung { get; set; }

        /// <summary>
        ///     Flag, kennzeichnet ob die Währung als Grundwährung (normalerweise Euro) gekennzeichnet ist!
        /// </summary>
        [IsFeld(true)]
        public bool Unloeschbar { get; set; }

        /// <summary>
        ///     Datum der letzten Änderung!
        /// </summary>
        [IsFeld(true),
        DisplayInGrid(Columnname = "geaendert_am", ColumnCaption = "Geändert am", Visible = true, VisibleIndex = 3, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.DateTime),
        DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime Geaendert_am { get; set; }

        /// <summary>
        ///     Benutzername des Users welcher die letzte Änderung gemacht hat!
        /// </summary>
        [IsFeld(true),
        DisplayInGrid(Columnname = "geaendert_von", ColumnCaption = "Geändert von", Visible = true, VisibleIndex = 4)]
        public string Geaendert_von { get; set; }

        /// <summary>
        ///     Kurse der Währung!
        /// </summary>
        [SerializeToJson(true)]
        public List<cWaehrungKurs> Kurse { get; set; }

        /// <summary>
        /// Mandant dieser Währung!
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        /// <summary>
        /// Initialisiert ein neues Objekt der Klasse cWaehrung.
        /// </summary>
        /// <param name="connectionstring">ConnectionString für die Datenbank!</param>
        /// <param name="provider">Provider für die Datenbank!</param>
        public cWaehrung(string connectionstring, cConnection.enProvider provider)
        {
            // The base class builds its SQL from Tabellenname, and ObjectGUID must stay unique to
            // this class, so these assignments have to keep matching the table created in
            // DatenbanktabelleErstellen.
            ConnectionString = connectionstring;
            Provider = provider;

            Tabellenname = "Waehrungen";

            ObjectGUID = objectGUID;

            NeuSpeichernText = "Soll die neue Währung gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen der aktuellen Währung gespeichert werden?";

            NeuFormText = "Währung neu";
            BearbeitenFormText = "Währung bearbeiten";

            LoeschenFrageText = "Währung löschen?";
            LoeschenFrageTextMehrfach = "Markierte Währungen löschen?";

            DisplayMember = "ISOCode";
            ValueMember = "Nr";

            // Each relation ties Nr to the Waehrungennr column of another table and carries the
            // message shown when a delete is refused because that table still references the
            // currency.
            Relations.Add(new cDatabaseRelation()
            {
                PrimaryFeld = "Nr",
                Fremdtabelle = "Debitoren_OP",
                FremdtabelleFeld = "Waehrungennr",
                MeldungLoeschen = "Die Währung kann nicht gelöscht werden da Sie noch in den Debitoren OP's verwendet wird!"
            });

            Relations.Add(new cDatabaseRelation()
            {
                PrimaryFeld = "Nr",
                Fremdtabelle = "Kreditoren_OP",
                FremdtabelleFeld = "Waehrungennr",
                MeldungLoeschen = "Die Währung kann nicht gelöscht werden da Sie noch in den Kreditoren OP's verwendet wird!"
            });

            Relations.Add(new cDatabaseRelation()
            {
                PrimaryFeld = "Nr",
                Fremdtabelle = "EDIFACT_Ueberweisung",
                FremdtabelleFeld = "Waehrungennr",
                MeldungLoeschen = "Die Währung kann nicht gelöscht werden da Sie noch in den SEPA Überweisungen verwendet wird!"
            });

            Relations.Add(new cDatabaseRelation()
            {
                PrimaryFeld = "Nr",
                Fremdtabelle = "Konten",
                FremdtabelleFeld = "Waehrungennr",
                MeldungLoeschen = "Die Währung kann nicht gelöscht werden da Sie noch in den Konten verwendet wird!"
            });

            // Kurse starts as an empty list so ValidateObject and SaveToDB can read Count and
            // iterate without a null check.
            Kurse = new List<cWaehrungKurs>();
        }

        /// <summary>
        ///     Validiert die Daten der Währung!
        /// </summary>
        /// <returns>cWaehrung.enValidation</returns>
        public override object ValidateObject()
        {
            if (string.IsNullOrEmpty(ISOCode))
            {
                return enValidation.KeinISOCode;
            }
            if (string.IsNullOrEmpty(Bezeichnung))
            {
                return enValidation.KeineBezeichnung;
            }
            // The duplicate ISO code check runs only for objects that were not loaded. A loaded
            // currency already has its own row, so the count would always be at least 1 and would
            // wrongly report ISOCodeVorhanden.
            if (Geladen == false)
            {
                using (cConnection conn = new cConnection(Provider, ConnectionString))
                {
                    conn.Open();
                    string stmt = string.Empty;
                    // OLEDB tables have no Mandant column, so an ISO code must be unique across
                    // the whole table there. On SQL Server it only has to be unique within one
                    // tenant, which matches the unique index in DatenbanktabelleErstellen.
                    if (Provider == cConnection.enProvider.Access)
                    {
                        stmt = "SELECT COUNT(Nr) FROM " + Tabellenname + " WHERE ISOCode=@ISOCode";
                    }
                    else
                    {
                        stmt = "SELECT COUNT(Nr) FROM " + Tabellenname + " WHERE ISOCode=@ISOCode AND Mandant=@Mandant";
                    }
                    using (cCommand cmd = new cCommand(stmt, conn))
                    {
                        cmd.Parameters.Add(new cParameter("@ISOCode", ISOCode));
                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }
                        if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
                        {
                            return enValidation.ISOCodeVorhanden;
                        }
                    }
                }
            }
            // A currency must have at least one rate before it can be saved.
            if (Kurse.Count == 0)
            {
                return enValidation.KeineKurse;
            }
            else
            {
                foreach (cWaehrungKurs kurs in Kurse)
                {
                    // Dates are compared as whole DateTime values. Two rates with Gueltig_ab
                    // 2020-01-01 00:00 give a count of 2 and return KursMitDatumVorhanden, but the
                    // same day with different times does not. Every rate counts itself, so a count
                    // of 1 means it is unique.
                    if (Kurse.FindAll(x => x.Gueltig_ab == kurs.Gueltig_ab).Count() > 1)
                    {
                        return enValidation.KursMitDatumVorhanden;
                    }
                }
            }
            return enValidation.OK;
        }

        /// <summary>
        ///     Führt die Updates an oder in der Datenbank durch (wird vom cUpdate Objekt aufgerufen)
        /// </summary>
        /// <param name="conn">Eine bestehende und OFFENE Verbindung zur Datenbank.</param>
        /// <param name="trans">Falls in einer Transaktion gearbeitet wird, der gefüllte Transaktions Parameter. Ansonsten NULL</param>
        /// <param name="version">Version zu der die Datenbank geupdatet werden soll!</param>
        /// <returns>TRUE wenn die Updates erfolgreich durchgeführt wurden, FALSE wenn nicht</returns>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }

        /// <summary>
        ///     Erstellt die neue Tabelle in der Datenbank!
        /// </summary>
        /// <param name="conn">Eine bestehende und OFFENE Verbindung zur Datenbank.</param>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            // The table and its unique index are created in one transaction, so either both exist
            // or neither does.
            DbTransaction trans = conn.BeginTransaction();
            try
            {
                string stmt = string.Empty;
                if (Provider == cConnection.enProvider.Access)
                {
                    // Nr is Short or smallint in the database, so it only holds values up to 32767
                    // even though the property is an int.
                    stmt = "CREATE TABLE [Waehrungen] ([Nr] Short PRIMARY KEY, [ISOCode] VarChar(3), [Bezeichnung] VarChar(50), [unloeschbar] Bit NOT NULL, [geaendert_am] DateTime, [geaendert_von] VarChar(35))";
                }
                else
                {
                    stmt = "CREATE TABLE [Waehrungen] ([Nr] smallint PRIMARY KEY, [ISOCode] nvarchar(3), [Bezeichnung] nvarchar(50), [unloeschbar] Bit NOT NULL, [geaendert_am] DateTime, [geaendert_von] nvarchar(35), [Mandant] int NOT NULL)";
                }
                using (cCommand cmd = new cCommand(stmt, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                if (Provider == cConnection.enProvider.Access)
                {
                    // The OLEDB index covers ISOCode alone and rejects NULL. The SQL Server index
                    // covers ISOCode and Mandant together, so each tenant can use the same code
                    // once.
                    stmt = "CREATE UNIQUE INDEX [Index_ISOCode] ON [Waehrungen] ([ISOCode]) WITH DISALLOW NULL";
                }
                else
                {
                    stmt = "CREATE UNIQUE INDEX [Index_ISOCode] ON [Waehrungen] ([ISOCode], [Mandant])";
                }
                using (cCommand cmd = new cCommand(stmt, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                trans.Commit();
            }
            catch (Exception _exp)
            {
                trans.Rollback();
                // The original exception is kept as the inner exception after the rollback.
                throw new Exception(_exp.Message, _exp);
            }

        }

        /// <summary>
        ///     Löscht den Datensatz aus der Datenbank. Hier wird geprüft ob die Währung löschbar ist oder nicht.
        ///     Sollte die Währung nicht löschbar sein, wird eine Exception geworfen.
        /// </summary>
        /// <param name="conn">Eine bestehende und OFFENE Verbindung zur Datenbank. Wenn NULL, dann wird eine neue intern erstellt!</param>
        /// <param name="transaction">Falls in einer Transaktion gearbeitet wird, der gefüllte Transaktions Parameter. Ansonsten NULL</param>
        /// <returns>TRUE wenn der Datensatz gelöscht wurde, sonst FALSE!</returns>
        public override bool DeleteFromDB(cConnection conn, DbTransaction transaction = null)
        {
            // The base currency is refused here, before the base delete checks the relations.
            if (Unloeschbar == true)
            {
                throw new Exception("Die Grundwährung " + this.Bezeichnung + " kann nicht gelöscht werden!");
            }
            return base.DeleteFromDB(conn, transaction);
        }

        /// <summary>
        ///     Lädt das Objekt mit den vorgegebenen Filter aus der Datenbank.
        /// </summary>
        /// <param name="conn">Eine bestehende und OFFENE Verbindung zur Datenbank. Wenn NULL, dann wird eine neue intern erstellt!</param>
        /// <param name="where">Liste mit den Where-Bedingungen als Key ohne WHERE "Felder aus der Tabelle" = "Wert" (Beispiel: Position, 1)</param>
        /// <returns>TRUE wenn erfolgreich geladen, FALSE bei einem Fehler</returns>
        public override bool LoadFromDB(cConnection conn, ListDictionary where)
        {
            bool createdconnection = false;
            // The cast to object compares references, so any == operator overloaded on cConnection
            // is bypassed.
            if ((object)conn == null)
            {
                conn = new cConnection(Provider, ConnectionString);
                conn.Open();
                createdconnection = true;
            }
            // Rates are loaded only when the currency itself loaded. Kurse is replaced, not
            // appended to, so loading again never duplicates entries.
            bool returnvalue = base.LoadFromDB(conn, where);
            if (returnvalue == true)
            {
                Kurse = new List<cWaehrungKurs>();
                // Newest first, so after a load Kurse[0] holds the rate with the latest
                // Gueltig_ab.
                using (cCommand cmd = new cCommand("SELECT gueltig_ab, Kurs FROM Waehrungen_Kurse WHERE Waehrungennr=@Nr ORDER BY gueltig_ab DESC", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Nr", Nr));
                    DbDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        Kurse.Add(new cWaehrungKurs(ConnectionString, Provider)
                        {
                            Waehrungennr = Nr,
                            Gueltig_ab = cHelper.VarToDate(reader["gueltig_ab"]),
                            Kurs = cHelper.VarToDbl(reader["Kurs"])
                        });
                    }
                    reader.Close();
                }
            }
            // Only a connection opened by this method is closed. A connection passed in by the
            // caller stays open.
            if (createdconnection == true)
            {
                conn.Close();
                conn.Dispose();
            }
            return returnvalue;
        }

        /// <summary>
        ///     Speichert die Änderungen des Objekts in der Datenbank!
        /// </summary>
        /// <param name="conn">Eine bestehende und OFFENE Verbindung zur Datenbank. Wenn NULL, dann wird eine neue intern erstellt!</param>
        /// <param name="transaction">Falls in einer Transaktion gearbeitet wird, der gefüllte Transaktions Parameter. Ansonsten NULL</param>
        /// <param name="gridview">GridView mit dem das aktuelle Objekt bestückt werden soll!</param>
        /// <returns>TRUE wenn die Änderungen gespeichert wurden. FALSE bei einem Fehler!</returns>
        public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
        {
            // Geladen is captured before the base save because UpdateGridView needs to know
            // whether the object was new or already existed before saving.
            bool _geladen = Geladen;

            bool createdconnection = false;
            if ((object)conn == null)
            {
                conn = new cConnection(Provider, ConnectionString);
                conn.Open();
                createdconnection = true;
            }

            try
            {
                bool returnvalue = base.SaveToDB(conn, transaction);
                if (returnvalue == true)
                {
                    //  Hintergrund: Falls ein Kurs historisch gemacht wurden soll muss der Kurs einmal gelöscht und eine neuer Kurs angelegt werden.
                    using (transaction = conn.BeginTransaction())
                    {
                        try
                        {
                            // All stored rates of this currency are deleted and Kurse is written
                            // back in full, so Kurse becomes the complete set. A rate removed from
                            // the list disappears from the table, and an edited date shows up as a
                            // new row.
                            using (cCommand delcmd = new cCommand("DELETE FROM Waehrungen_Kurse WHERE Waehrungennr=@Waehrungennr", conn, transaction))
                            {
                                delcmd.Parameters.Add(new cParameter("@Waehrungennr", Nr));
                                delcmd.ExecuteNonQuery();
                            }
                            foreach (cWaehrungKurs k in Kurse)
                            {
                                // Geladen is reset so that each rate is saved as a new row, which
                                // matches the table that was just emptied for this currency.
                                k.Geladen = false;
                                // Rates of a new currency only get their currency number once the
                                // base save has assigned Nr, so it is set here on every save.
                                k.Waehrungennr = Nr;
                                k.SaveToDB(conn, transaction!=null ? transaction : null);
                            }
                            transaction.Commit();
                        }
                        catch (Exception _exp)
                        {
                            transaction.Rollback();
                            throw new Exception(_exp.Message, _exp);
                        }
                    }
                }
                // The grid is updated only after both the currency and its rates have been stored.
                if (gridview!=null)
                {
                    UpdateGridView(_geladen, gridview);
                }
                return returnvalue;
            }
            catch (Exception _exp)
            {
                throw new Exception(_exp.Message, _exp);
            }
            finally
            {
                // This runs on success and on failure, so a connection created here is always
                // released.
                if (createdconnection == true)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        ///     Ruft den letzten Kurs zur Währung ab!
        /// </summary>
        /// <param name="waehrungnr">Nr. der entsprechenden Währung.</param>
        /// <returns>Double. Vom letzten Änderungsdatum bis zu heute nach Datum sortiert. Sollte es keinen Kurs geben, wird 0 zurückgeliefert.</returns>
        public double AktuellenKursZuWaehrungErmitteln(int waehrungnr)
        {
            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                // TOP 1 with gueltig_ab DESC returns the rate with the latest date stored,
                // whatever that date is. When there is no rate, the documented result is 0.
                using (cCommand cmd = new cCommand("SELECT TOP 1 Kurs FROM Waehrungen_Kurse WHERE Waehrungennr=@Nr ORDER BY Waehrungen_Kurse.gueltig_ab DESC", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Nr", waehrungnr));
                    return cHelper.VarToDbl(cmd.ExecuteScalar());
                }
            }
        }

        /// <summary>
        ///     Ruft den letzten Kurs zur Währung ab!
        /// </summary>
        /// <param name="isocode">ISOCode der entsprechenden Währung.</param>
        /// <returns>Double. Vom letzten Änderungsdatum bis zu heute nach Datum sortiert. Sollte es keinen Kurs geben, wird 0 zurückgeliefert.</returns>
        public double AktuellenKursZuWaehrungErmitteln(string isocode)
        {
            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                // This overload filters by ISOCode only, with no Mandant condition, so on SQL
                // Server the result can come from any tenant that uses this code.
                using (cCommand cmd = new cCommand("SELECT TOP 1 (Waehrungen_Kurse.Kurs) FROM Waehrungen INNER JOIN Waehrungen_Kurse ON Waehrungen.Nr = Waehrungen_Kurse.Waehrungennr WHERE Waehrungen.ISOCode=@ISOCode ORDER BY Waehrungen_Kurse.gueltig_ab DESC", conn))
                {
                    cmd.Parameters.Add(new cParameter("@ISOCode", isocode));
                    return cHelper.VarToDbl(cmd.ExecuteScalar());
                }
            }
        }

        /// <summary>
        ///     Ruft den letzten Kurs zur Währung ab!
        /// </summary>
        /// <param name="conn">Eine bestehende und OFFENE Verbindung zur Datenbank.</param>
        /// <param name="isocode">ISOCode der entsprechenden Währung.</param>
        /// <returns>Double. Vom letzten Änderungsdatum bis zu heute nach Datum sortiert. Sollte es keinen Kurs geben, wird 0 zurückgeliefert.</returns>
        public double AktuellenKursZuWaehrungErmitteln(cConnection conn, string isocode)
        {
            string stmt = string.Empty;
            // Like ValidateObject, only SQL Server filters by Mandant, because OLEDB tables have
            // no such column.
            if (Provider == cConnection.enProvider.Access)
            {
                stmt = "SELECT TOP 1 (Waehrungen_Kurse.Kurs) FROM Waehrungen INNER JOIN Waehrungen_Kurse ON Waehrungen.Nr = Waehrungen_Kurse.Waehrungennr WHERE Waehrungen.ISOCode=@ISOCode ORDER BY Waehrungen_Kurse.gueltig_ab DESC";
            }
            else
            {
                stmt = "SELECT TOP 1 (Waehrungen_Kurse.Kurs) FROM Waehrungen INNER JOIN Waehrungen_Kurse ON Waehrungen.Nr = Waehrungen_Kurse.Waehrungennr WHERE Waehrungen.ISOCode=@ISOCode AND Waehrungen.Mandant=@Mandant ORDER BY Waehrungen_Kurse.gueltig_ab DESC";
            }
            using (cCommand cmd = new cCommand(stmt, conn))
            {
                cmd.Parameters.Add(new cParameter("@ISOCode", isocode));
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                }
                return cHelper.VarToDbl(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        ///     Erfasst einen neuen Kurs zu einer Währung. Falls bereits ein Kurs vorhanden ist, wird dieser überschrieben.
        ///     Multiwährungsfähig!
        /// </summary>
        /// <param name="kurs">Double, Kurs der Währung</param>
        /// <param name="datum">Datum ab welchem der Kurs gültig ist</param>
        /// <param name="isocode">ISOCode für welchen der Kurs erfasst werden soll!</param>
        public void NeuenKursZuWaehrungErfassen(double kurs, DateTime datum, string isocode)
        {
            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                // The connection is opened here and disposed when the using block ends.
                this.neuenkurserfassen(conn, kurs, datum, isocode);
            }
        }

        /// <summary>
        ///     Erfasst einen neuen Kurs zu einer Währung. Falls bereits ein Kurs vorhanden ist, wird dieser überschrieben.
        ///     Multiwährungsfähig!
        /// </summary>
        /// <param name="conn">Eine bestehende und OFFENE Verbindung zur Datenbank.</param>
        /// <param name="kurs">Double, Kurs der Währung</param>
        /// <param name="datum">Datum ab welchem der Kurs gültig ist</param>
        /// <param name="isocode">ISOCode für welchen der Kurs erfasst werden soll!</param>
        public void NeuenKursZuWaehrungErfassen(cConnection conn, double kurs, DateTime datum, string isocode)
        {
            neuenkurserfassen(conn, kurs, datum, isocode);
        }

        /// <summary>
        ///     Erfasst einen neuen Kurs zu einer Währung. Falls bereits ein Kurs vorhanden ist, wird dieser überschrieben.
        ///     Multiwährungsfähig!
        /// </summary>
        /// <param name="conn">Eine bestehende und OFFENE Verbindung zur Datenbank.</param>
        /// <param name="kurs">Double, Kurs der Währung</param>
        /// <param name="datum">Datum ab welchem der Kurs gültig ist</param>
        /// <param name="isocode">ISOCode für welchen der Kurs erfasst werden soll!</param>
        private void neuenkurserfassen(cConnection conn, double kurs, DateTime datum, string isocode)
        {
            // The currency is looked up by ISOCode only, without Mandant. A result of 0 is read as
            // "not found", so a currency with Nr 0 cannot receive rates through this path.
            int waehrungnr = 0;
            using (cCommand cmd = new cCommand("SELECT Nr FROM Waehrungen WHERE ISOCode=@ISOCode", conn))
            {
                cmd.Parameters.Add(new cParameter("@ISOCode", isocode));
                waehrungnr = cHelper.VarToInt(cmd.ExecuteScalar());
            }

            if (waehrungnr == 0)
            {
                throw new Exception("Es konnte keine Währung mit dem ISOCode " + isocode + " in der Tabelle Währungen gefunden werden!");
            }

            int zeilen = 0;
            // Update first and insert only when no row matched, so each currency and date keeps a
            // single rate. For example, entering 1.1 and then 1.2 for the same date leaves only
            // 1.2.
            using (cCommand cmd = new cCommand("UPDATE Waehrungen_Kurse SET Kurs=@Kurs WHERE Waehrungennr=@Waehrungennr AND gueltig_ab=@gueltigab", conn))
            {
                cmd.Parameters.Add(new cParameter("@Kurs", kurs));
                cmd.Parameters.Add(new cParameter("@Waehrungennr", waehrungnr));
                cmd.Parameters.Add(new cParameter("@gueltigab", datum));
                zeilen = cmd.ExecuteNonQuery();
            }
            if (zeilen == 0)
            {
                using (cCommand cmd = new cCommand("INSERT INTO Waehrungen_Kurse (Waehrungennr, gueltig_ab, Kurs) VALUES (@Waehrungennr, @gueltig_ab, @Kurs)", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Waehrungennr", waehrungnr));
                    cmd.Parameters.Add(new cParameter("@gueltig_ab", datum));
                    cmd.Parameters.Add(new cParameter("@Kurs", kurs));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        ///     Ermittelt den ISOC Code aus der Nummer der entsprechenden Währung.
        /// </summary>
        /// <param name="waehrungnr">Nr. der entsprechenden Währung.</param>
        /// <returns>ISOCode der Währung.</returns>
        public string ISOCodeErmitteln(int waehrungnr)
        {
            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                // When no currency has this Nr, the result is whatever VarToString makes of the
                // empty scalar.
                using (cCommand cmd = new cCommand("SELECT ISOCode FROM Waehrungen WHERE Nr=@Nr", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Nr", waehrungnr));
                    return cHelper.VarToString(cmd.ExecuteScalar());
                }
            }
        }

        ///     <inheritdoc cref="cDatabaseObject.TableView(string, string, List{cParameter})"/>
        public override DataTable TableView(string where, string orderby, System.Collections.Generic.List<cParameter> parameter = null)
        {
            // On SQL Server every table view is limited to the current tenant. The condition is
            // appended to a given filter or becomes the whole filter when none is given.
            if (Provider == cConnection.enProvider.SQLServer)
            {
                if (string.IsNullOrEmpty(where))
                {
                    where = " WHERE " + this.Tabellenname + ".Mandant=" + this.Mandant;
                }
                else
                {
                    where += " AND " + this.Tabellenname + ".Mandant=" + this.Mandant;
                }
            }
            return base.TableView(where, orderby, parameter);
        }

    }
}
