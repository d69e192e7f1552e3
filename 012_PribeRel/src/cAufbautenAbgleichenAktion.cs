/*
 * Brings one Jahresabschluss_Aufbau into the current database and aligns related data with a
 * previous-year database. AufbauAbgleichen first loads or creates the target structure by
 * Bezeichnung and Typ. It then copies every Gliederungskennzahlen row of that type from the
 * previous-year database, rebuilds the target's positions from the given aufbau with each position
 * remapped to the current database's Nr, and saves the structure. Finally it walks the
 * previous-year accounts and lets kontoAktualisieren set the Gliederungskennzahl references of
 * each matching account. Progress and errors are collected as text, and Provider,
 * Connectionstring, Systembenuzter and Vorjahresdatenbank must be set before the call.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using QuavoLix;
using RalvaFen;
using static PribeRel.SMST_Win1AFiBu;

namespace PribeRel
{
    public sealed class cAufbautenAbgleichenAktion
    {
        /// <summary>
        /// A failed AufbauAbgleichen sets this, and nothing in this class clears it, so it stays
        /// true for later calls on the same instance.
        /// </summary>
        private bool _fehlerAufgetreten;

        public cConnection.enProvider Provider { get; set; }

        public string Connectionstring { get; set; }

        /// <summary>
        /// Written as geaendert_von on every copied Gliederungskennzahlen row and as Geaendert_von
        /// on a newly created structure.
        /// </summary>
        public string Systembenuzter { get; set; }

        /// <summary>
        /// Passed to cHelper.BuildConnectionString to open the previous-year database, which
        /// supplies the Gliederungskennzahlen and the account assignments.
        /// </summary>
        public string Vorjahresdatenbank { get; set; }
        public bool FehlerAufgetreten
        {
            get
            {
                return this._fehlerAufgetreten;
            }
        }
        /// <summary>
        /// Runs the same work on a thread-pool thread. The provider exception surfaces when the
        /// task is awaited; all other errors arrive as log text in the result.
        /// </summary>
        public Task<string> AufbauAbgleichenAsync(cJahresabschluss_Aufbau aufbau)
        {
            return Task.Run(() => AufbauAbgleichen(aufbau));
        }

        /// <summary>
        /// Returns the log text. Only the provider check throws; every later exception is caught,
        /// logged and flagged, so callers must read FehlerAufgetreten or the text to learn of a
        /// failure.
        /// </summary>
        public string AufbauAbgleichen(cJahresabschluss_Aufbau aufbau)
        {
            if (this.Provider == cConnection.enProvider.SQLServer)
            {
                // This is thrown before the try block, so unlike later errors it is not logged and
                // reaches the caller directly.
                throw new Exception("Diese Funktion ist nur im Access Betrieb möglich!");
            }
            StringBuilder protokoll = new StringBuilder();
            try
            {
                using (cConnection conn = new cConnection(this.Provider, this.Connectionstring))
                {
                    conn.Open();
                    var zielAufbau = new cJahresabschluss_Aufbau(this.Connectionstring, this.Provider);
                    // A result of 0 is treated as "no structure with this name and type exists".
                    int nr = 0;
                    using (cCommand cmd = new cCommand("SELECT Nr AS myCounter FROM Jahresabschluss_Aufbau WHERE Bezeichnung=@Bezeichnung AND [Typ]=@Aufbautyp", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Bezeichnung", aufbau.Bezeichnung));
                        cmd.Parameters.Add(new cParameter("@Aufbautyp", aufbau.Typ));
                        nr = cHelper.VarToInt(cmd.ExecuteScalar());
                    }
                    // If several structures match, ExecuteScalar gives only one Nr.
                    if (nr != 0) 
                    { 
                        protokoll.Append("Bearbeite Aufbau " + aufbau.Bezeichnung);
                        protokoll.Append(Environment.NewLine);
                        var criteria = new System.Collections.Specialized.ListDictionary();
                        criteria.Add("Nr", nr);
                        // An existing structure is loaded in full by its key, so its header fields
                        // stay as they were; only its positions are replaced below.
                        zielAufbau.LoadFromDB(null, criteria);
                    }
                    else
                    {
                        protokoll.Append("Aufbau " + aufbau.Bezeichnung + " wird neu angelegt");
                        protokoll.Append(Environment.NewLine);
                        zielAufbau.Typ = aufbau.Typ;
                        zielAufbau.Bezeichnung = aufbau.Bezeichnung;
                        zielAufbau.Unloeschbar = false;
                        zielAufbau.Geaendert_am = DateTime.Now;
                        zielAufbau.Geaendert_von = this.Systembenuzter;
                    }
                    // Positions are cleared for both new and existing structures and rebuilt from
                    // the given aufbau further down.
                    zielAufbau.Positionen.Clear();
                    using (cConnection conn2 = new cConnection(this.Provider, cHelper.BuildConnectionString(Vorjahresdatenbank)))
                    {
                        conn2.Open();
                        using (cCommand cmd = new cCommand("SELECT * FROM Gliederungskennzahlen WHERE GKZ_Auswertung_Typ=@Auswertungtyp", conn2))
                        {
                            cmd.Parameters.Add(new cParameter("@Auswertungtyp", aufbau.Typ));

                            var dt = new DataTable();
                            var r = cmd.ExecuteReader();
                            // All rows are loaded into memory so the reader can be closed before
                            // the commands for each row run.
                            dt.Load(r);
                            r.Close();
                            foreach (DataRow row in dt.Rows)
                            {
                                // The matching row in the current database is found by GKZNr plus
                                // type rather than by Nr, because new rows get Nr values from this
                                // database's own numbering (see below).
                                using (cCommand cmd2 = new cCommand("SELECT * FROM Gliederungskennzahlen WHERE GKZNr=@GKZNr AND GKZ_Auswertung_Typ=@AuswertungTyp", conn))
                                {
                                    cmd2.Parameters.Add(new cParameter("@GKZNr", cHelper.VarToInt(row["GKZNr"]), cParameter.enDataType.Number));
                                    cmd2.Parameters.Add(new cParameter("@AuswertungTyp", aufbau.Typ, cParameter.enDataType.Number));
                                    using (cDataAdapter da = new cDataAdapter(cmd2))
                                    {
                                        using (cCommandBuilder cb = new cCommandBuilder(da))
                                        {
                                            using (var ds = new DataSet())
                                            {
                                                bool create = false;
                                                // With the command builder attached, da.Update turns
                                                // the changed or added row into an UPDATE or INSERT.
                                                da.Fill(ds);
                                                DataRow createRow = null;
                                                if (ds.Tables[0].Rows.Count == 0)
                                                {
                                                    create = true;
                                                    createRow = ds.Tables[0].NewRow();
                                                }
                                                else
                                                {
                                                    create = false;
                                                    createRow = ds.Tables[0].Rows[0];
                                                }
                                                // A new row gets the table's highest Nr plus one, so
                                                // a maximum of 57 gives 58. Because da.Update runs
                                                // inside the loop, the next new row sees 58 and gets
                                                // 59. Existing rows keep their Nr, so references to
                                                // them from Konten and from positions stay valid.
                                                if (create) { createRow["Nr"] = cHelper.ErmittleMaxNrZuTabelle(conn, "Gliederungskennzahlen", "Nr") + 1; }
                                                createRow["GKZNr"] = row["GKZNr"];
                                                createRow["GKZ_Auswertung_Typ"] = row["GKZ_Auswertung_Typ"];
                                                createRow["Bezeichnung"] = row["Bezeichnung"];
                                                createRow["Aktiva"] = row["Aktiva"];
                                                createRow["Passiva"] = row["Passiva"];
                                                createRow["JABGKZ"] = row["JABGKZ"];
                                                createRow["EBilanzGKZ"] = row["EBilanzGKZ"];
                                                // The change stamp is set on every copied row, even
                                                // when no other column changed.
                                                createRow["geaendert_am"] = cHelper.NowOLEDBCompliant();
                                                createRow["geaendert_von"] = this.Systembenuzter;
                                                if (create) 
                                                {
                                                    protokoll.Append("Gliederung " + cHelper.VarToString(createRow["Bezeichnung"]) + " wurde neu erstellt");
                                                    protokoll.Append(Environment.NewLine);
                                                    // Only a new row has to be added to the table; an
                                                    // existing row is already in it and is updated in
                                                    // place.
                                                    ds.Tables[0].Rows.Add(createRow); 
                                                }
                                                da.Update(ds);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    //jetzt die Positionen aktualisieren
                    foreach (cJahresabschluss_Aufbau_Position position in aufbau.Positionen)
                    {
                        // Each position is cloned so the given aufbau is left unchanged; only the
                        // clone gets the remapped number.
                        var neuePosition = (cJahresabschluss_Aufbau_Position)position.Clone();
                        using (cCommand cmd = new cCommand("SELECT Nr FROM Gliederungskennzahlen WHERE GKZNr=@GKZNr AND GKZ_Auswertung_Typ=@Auswertungtyp", conn))
                        {
                            cmd.Parameters.Add(new cParameter("@GKZNr", neuePosition.GKZNr));
                            cmd.Parameters.Add(new cParameter("@AuswertungTyp", aufbau.Typ));
                            // The loop above has just created or updated every row of this type,
                            // so this lookup points the clone at the current database's Nr instead
                            // of the previous year's.
                            neuePosition.GliederungskennzahlNr = cHelper.VarToInt(cmd.ExecuteScalar());
                        }
                        zielAufbau.Positionen.Add(neuePosition);
                    }
                    // The structure and its rebuilt positions are saved before any account is
                    // touched.
                    zielAufbau.SaveToDB(null, null, null);

                    using (var dt = new DataTable())
                    {
                        using (cConnection conn2 = new cConnection(this.Provider, cHelper.BuildConnectionString(Vorjahresdatenbank)))
                        {
                            conn2.Open();
                            // The three left joins turn each account's Soll, Haben and KER
                            // references from Nr into GKZNr, the key matched across databases; a
                            // reference with no assignment comes back null. Sachkontoart 11 and 12
                            // are excluded.
                            using (cCommand cmd = new cCommand("SELECT Kontonummer, Sachkontoart, Gliederungskennzahlen.GKZNr AS SollGKZ, Gliederungskennzahlen_1.GKZNr AS HabenGKZ, Gliederungskennzahlen_2.GKZNr AS KERGKZ FROM ((Konten LEFT JOIN Gliederungskennzahlen ON Konten.Gliederungskennzahl_Soll = Gliederungskennzahlen.Nr) LEFT JOIN Gliederungskennzahlen AS Gliederungskennzahlen_1 ON Konten.Gliederungskennzahl_Haben = Gliederungskennzahlen_1.Nr) LEFT JOIN Gliederungskennzahlen AS Gliederungskennzahlen_2 ON Konten.Gliederungskennzahl_KER = Gliederungskennzahlen_2.Nr WHERE Sachkontoart NOT IN (11, 12) ORDER BY Kontonummer", conn2))
                            {
                                var r = cmd.ExecuteReader();
                                dt.Load(r);
                                r.Close();
                            }
                        }
                        foreach (DataRow row in dt.Rows)
                        {
                            // Type 2 updates only the listed balance-sheet account kinds, type 1
                            // only income and expense accounts, and type 3 every account read; any
                            // other type changes no account.
                            switch (aufbau.Typ)
                            {
                                case 2: //Bilanz
                                    switch (cHelper.VarToInt(row["Sachkontoart"]))
                                    {
                                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse:
                                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank:
                                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto:
                                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto:
                                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto:
                                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_EU:
                                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_EU:
                                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto:
                                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorensammelkonto:
                                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorensammelkonto:
                                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_Bauleistungen:
                                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_Bauleistungen:
                                            // The previous-year values are passed as GKZNr and the
                                            // update runs on the current connection conn;
                                            // kontoAktualisieren translates the numbers.
                                            this.kontoAktualisieren(cHelper.VarToString(row["Kontonummer"]), cHelper.VartoIntNull(row["SollGKZ"]), cHelper.VartoIntNull(row["HabenGKZ"]), cHelper.VartoIntNull(row["KERGKZ"]), (EnumKONTO_SAKO_ART)cHelper.VarToInt(row["Sachkontoart"]), conn, aufbau.Typ);
                                            break;
                                    }
                                    break;
                                case 1: // GuV-Rechnung
                                    EnumKONTO_SAKO_ART sakoArt = (EnumKONTO_SAKO_ART)cHelper.VarToInt(row["Sachkontoart"]);
                                    switch (sakoArt)
                                    {
                                        case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto:
                                        case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto:
                                            this.kontoAktualisieren(cHelper.VarToString(row["Kontonummer"]), cHelper.VartoIntNull(row["SollGKZ"]), cHelper.VartoIntNull(row["HabenGKZ"]), cHelper.VartoIntNull(row["KERGKZ"]), (EnumKONTO_SAKO_ART)cHelper.VarToInt(row["Sachkontoart"]), conn, aufbau.Typ);
                                            break;
                                    }
                                    break;
                                case 3:
                                    this.kontoAktualisieren(cHelper.VarToString(row["Kontonummer"]), cHelper.VartoIntNull(row["SollGKZ"]), cHelper.VartoIntNull(row["HabenGKZ"]), cHelper.VartoIntNull(row["KERGKZ"]), (EnumKONTO_SAKO_ART)cHelper.VarToInt(row["Sachkontoart"]), conn, aufbau.Typ);
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message goes into the log instead of being rethrown. This method does not
                // undo changes that were written before the failure.
                protokoll.Append("Fehler beim Abgleichen des Aufbaus " + aufbau.Bezeichnung + ": " + ex.Message);
                _fehlerAufgetreten = true;
                protokoll.Append(Environment.NewLine);
            }
            return protokoll.ToString();
        }

        /// <summary>
        /// Updates one account in the current database, but only if its Sachkontoart there equals
        /// the previous-year kind passed in; otherwise nothing happens. The GKZNr values are
        /// translated into current Nr values by GKZNr plus type. Types 1 and 2 rewrite Soll and
        /// Haben, and type 3 rewrites only KER.
        /// </summary>
        private void kontoAktualisieren(string kontonummer, int? sollkontoGKZ, int? habenkontoGKZ, int? kerGKZ, EnumKONTO_SAKO_ART sakoArt, cConnection conn, int aufbautyp)
        {
            EnumKONTO_SAKO_ART aktuelleSakoArt;
            using (cCommand cmd = new cCommand("SELECT Sachkontoart FROM Konten WHERE Kontonummer=@Kontonummer", conn))
            {
                cmd.Parameters.Add(new cParameter("@Kontonummer", kontonummer));
                aktuelleSakoArt = (EnumKONTO_SAKO_ART)cHelper.VarToInt(cmd.ExecuteScalar());
            }
            if (aktuelleSakoArt == sakoArt)
            {
                switch (aufbautyp)
                {
                    case 2: // Bilanz
                    case 1: // GuV
                        // Both start as null, so a previous-year reference with no value clears
                        // the column instead of keeping the old value.
                        int? gkzSoll = null;
                        int? gkzHaben = null;
                        if (sollkontoGKZ.HasValue)
                        {
                            using (cCommand cmd = new cCommand("SELECT Nr FROM Gliederungskennzahlen WHERE GKZNr=@GKNZr AND GKZ_Auswertung_Typ=@AuswertungTyp", conn))
                            {
                                cmd.Parameters.Add(new cParameter("@GKZNr", sollkontoGKZ));
                                cmd.Parameters.Add(new cParameter("@AuswertungTyp", aufbautyp));
                                gkzSoll = cHelper.VartoIntNull(cmd.ExecuteScalar());
                            }
                        }
                        if (habenkontoGKZ.HasValue)
                        {
                            using (cCommand cmd = new cCommand("SELECT Nr FROM Gliederungskennzahlen WHERE GKZNr=@GKZNr AND GKZ_Auswertung_Typ=@AuswertungTyp", conn))
                            {
                                cmd.Parameters.Add(new cParameter("@GKZNr", habenkontoGKZ));
                                cmd.Parameters.Add(new cParameter("@AuswertungTyp", aufbautyp));
                                gkzHaben = cHelper.VartoIntNull(cmd.ExecuteScalar());
                            }
                        }
                        // Both columns are always written together, and a missing number on either
                        // side is stored as DBNull. Parameters are added in the order they appear
                        // in the SQL text.
                        using (cCommand cmd = new cCommand("UPDATE Konten SET Gliederungskennzahl_Soll=@GKZSoll, Gliederungskennzahl_Haben=@GKZHaben WHERE Kontonummer=@Kontonummer", conn))
                        {
                            if (gkzSoll.HasValue)
                            {
                                cmd.Parameters.Add(new cParameter("@GKZSoll", gkzSoll.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new cParameter("@GKZSoll", DBNull.Value));
                            }
                            if (gkzHaben.HasValue)
                            {
                                cmd.Parameters.Add(new cParameter("@GKZHaben", gkzHaben.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new cParameter("@GKZHaben", DBNull.Value));
                            }
                            cmd.Parameters.Add(new cParameter("@Kontonummer", kontonummer));
                            cmd.ExecuteNonQuery();
                        }
                        break;
                    // For type 3 structures KER is the only column changed; Soll and Haben stay as
                    // they are.
                    case 3:
                        int? gkzKer = null;
                        if (kerGKZ.HasValue)
                        {
                            using (cCommand cmd = new cCommand("SELECT Nr FROM Gliederungskennzahlen WHERE GKZNr=@GKZNr AND GKZ_Auswertung_Typ=@AuswertungTyp", conn))
                            {
                                cmd.Parameters.Add(new cParameter("@GKZNr", kerGKZ));
                                cmd.Parameters.Add(new cParameter("@AuswertungTyp", aufbautyp));
                                gkzKer = cHelper.VartoIntNull(cmd.ExecuteScalar());
                            }
                        }
                        using (cCommand cmd = new cCommand("UPDATE Konten SET Gliederungskennzahl_KER=@GKZKER WHERE Kontonummer=@Kontonummer", conn))
                        {
                            if (kerGKZ.HasValue)
                            {
                                cmd.Parameters.Add(new cParameter("@GKZKER", gkzKer.Value));
                            }
                            else
                            {
                                // Without a previous-year KER number the column is cleared.
                                cmd.Parameters.Add(new cParameter("@GKZKER", DBNull.Value));
                            }
                            cmd.Parameters.Add(new cParameter("@Kontonummer", kontonummer));
                            cmd.ExecuteNonQuery();
                        }
                        break;
                    // Any other structure type leaves the account unchanged.
                    default:
                        break;
                }
            }
        }
    }
}
