/*
 * Maps a creditor account row of the Konten table onto cKreditor and adds the creditor-specific
 * steps of the cDatabaseObject life cycle: validation, grid and dropdown views, loading with
 * balances and last booking dates, saving and deleting together with the Konten_Zusatz row, and a
 * change history in Debi_Kredi_Historie. Most queries branch on Provider: Access statements carry
 * no Mandant filter, while SQL Server statements add Mandant and read balances per fiscal year
 * from Kontensalden. LoadFromDB and SaveToDB both refresh kreditorGeladen, the snapshot that
 * checkHistorie and historie compare the current values against on the next save. LoadFromDB,
 * SaveToDB and DeleteFromDB open and close a connection of their own when they are given null.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using RalvaFen;
using QuavoLix.Core;
using QuavoLix.UI.Grid;

namespace PribeRel
{
    /// <summary>
    /// One instance holds one creditor account; properties marked with IsFeldAttribute are the
    /// stored columns, while the balance properties, the lookup texts and the last booking dates
    /// are filled by this class's own queries in LoadFromDB and SerializeToJSON.
    /// </summary>
    public class cKreditor : cDatabaseObject
    {
        /// <summary>
        /// ValidateObject returns one of these values boxed as object; OK is 0 and every other
        /// member follows in declaration order from 1, so the order must not change if callers
        /// compare numeric values.
        /// </summary>
        public enum enValidation
        {
            OK = 0,
            KeineKontonummer,
            KontonummerAlphanummerisch,
            KontonummerVorhanden,
            KeineBezeichnung,
            KeineWaehrung,
            WaehrungGleichGrundwaehrung,
            KeinSammelkonto,
            FehlerhafteUID,
            FehlerhafterIBAN,
            WaehrungAendernOPVorhanden,
        }

        /// <summary>
        /// Assigned to ObjectGUID in the constructor; the value itself is only an identifier for
        /// this object type and carries no data.
        /// </summary>
        private string objectGUID = "{2DB43A56-2C61-48EC-8E42-5D1E222BE0CD}";

        /// <summary>
        /// Primary key of the Konten row; it is the ValueMember of the dropdown and the key that
        /// Konten_Zusatz, Kontensalden, Buchungen, Stapel_Buchungen and Kreditoren_OP refer to in
        /// this class's queries.
        /// </summary>
        [IsFeldAttribute(true)]
        [IsPrimaryKeyAttribute(true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false,
                           PrimaryKeyField = true, VisibleIndex = -1)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false,
                        PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }

        /// <summary>
        /// Kept as a string but ValidateObject accepts only digits, and ErmittleNaechsteKontonummer
        /// casts it to an integer, so a stored non-numeric value makes that lookup fail.
        /// </summary>
        [IsFeldAttribute(true)]
        [DisplayInDropdown(Columnname = "Kontonummer", ColumnCaption = "Kontonummer", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        [DisplayInGrid(Columnname = "Kontonummer", ColumnCaption = "Kontonummer", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        public string Kontonummer { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2)]
        [DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2)]
        public string Bezeichnung { get; set; }

     
        /// <summary>
        /// tableViewData filters every grid query on this column, so a row only shows up when its
        /// Sachkontoart matches the creditor value from SMST_Win1AFiBu.
        /// </summary>
        [IsFeldAttribute(true)]
        public int Sachkontoart { get; set; }

        /// <summary>
        /// The constructor sets this to 2, so a new object is saved with that value unless a caller
        /// changes it.
        /// </summary>
        [IsFeldAttribute(true)]
        public int Typ { get; set; }

        /// <summary>
        /// The balance properties have no IsFeldAttribute; LoadFromDB fills them with its own query
        /// from Konten (Access) or Kontensalden (SQL Server), and they keep their previous values
        /// when that query finds no row.
        /// </summary>
        public double Vorjahressoll { get; set; }
        public double Vorjahressoll_2 { get; set; }

        public double Vorjahreshaben { get; set; }
        public double Vorjahreshaben_2 { get; set; }

        public double Anfangssoll { get; set; }
        public double Anfangssoll_2 { get; set; }

        public double Anfangshaben { get; set; }
        public double Anfangshaben_2 { get; set; }

        public double Haben { get; set; }
        public double Haben_2 { get; set; }
        /// <summary>
        /// Included in AktuellerSaldoInfoText only when inklStapelbuchungen is true; the _2
        /// counterpart is read but not used in that calculation.
        /// </summary>
        public double Stapelbuchung_Haben { get; set; }

        public double Stapelbuchung_Haben_2 { get; set; }

        public double Soll { get; set; }
        public double Soll_2 { get; set; }
        public double Stapelbuchung_Soll { get; set; }

        public double Stapelbuchung_Soll_2 { get; set; }

        
        /// <summary>
        /// Shown in both the dropdown and the grid at position 3, after Kontonummer and
        /// Bezeichnung.
        /// </summary>
        [IsFeldAttribute(true)]
        [DisplayInDropdown(Columnname = "Firmenname", ColumnCaption = "Firmenname", Visible = true, VisibleIndex = 3)]
        [DisplayInGrid(Columnname = "Firmenname", ColumnCaption = "Firmenname", Visible = true, VisibleIndex = 3)]
        public string Firmenname { get; set; }

       
        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "Zusatz", ColumnCaption = "Zusatz", Visible = false, VisibleIndex = -1)]
        public string Zusatz { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "Strasse", ColumnCaption = "Straße", Visible = true, VisibleIndex = 4)]
        public string Strasse { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "Land", ColumnCaption = "Land", Visible = true, VisibleIndex = 5)]
        public string Land { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "PLZ", ColumnCaption = "PLZ", Visible = true, VisibleIndex = 6)]
        public string PLZ { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "Ort", ColumnCaption = "Ort", Visible = true, VisibleIndex = 7)]
        public string Ort { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "EMailadresse", ColumnCaption = "E-Mailadresse", Visible = false, VisibleIndex = -1)]
        public string EMailadresse { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "Telefon", ColumnCaption = "Telefon", Visible = false, VisibleIndex = -1)]
        public string Telefon { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "Mobil", ColumnCaption = "Mobil", Visible = false, VisibleIndex = -1)]
        public string Mobil { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "Fax", ColumnCaption = "Fax", Visible = false, VisibleIndex = -1)]
        public string Fax { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "Anmerkung", ColumnCaption = "Anmerkung", Visible = false, VisibleIndex = -1)]
        public string Anmerkung { get; set; }

        /// <summary>
        /// The only grid column here that names its table explicitly, matching the
        /// Konten.Ansprechpartner field selected in tableViewData.
        /// </summary>
        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "Ansprechpartner", Tablename = "Konten", ColumnCaption = "Ansprechpartner", Visible = false, VisibleIndex = -1)]
        public string Ansprechpartner { get; set; }

        /// <summary>
        /// Null means the account has no payment term; tableViewData then shows the account's own
        /// Tage and Skonto values, and StandardzahlungszielSetzen overwrites this property even
        /// when it finds no default.
        /// </summary>
        [IsFeldAttribute(true)]
        public int? Zahlungszielnr { get; set; }

        /// <summary>
        /// Not a stored column: the grid fills it from the ZZBezeichnung alias in tableViewData,
        /// and SerializeToJSON looks it up from Zahlungsziele before serializing.
        /// </summary>
        [DisplayInGrid(Columnname = "ZZBezeichnung", ColumnCaption = "Zahlungsziel", Visible = false, VisibleIndex = -1)]
        public string ZahlungszielBezeichnung { get; set; }

        /// <summary>
        /// Compared against the stored value in ValidateObject to block a currency change while
        /// Kreditoren_OP rows exist for the account.
        /// </summary>
        [IsFeldAttribute(true)]
        public short? Waehrungennr { get; set; }

        /// <summary>
        /// Display-only ISO code; the grid reads it from the WaehrungISOCode alias and
        /// SerializeToJSON fills it through LoadJoinedObject.
        /// </summary>
        [DisplayInGrid(Columnname = "WaehrungISOCode", ColumnCaption = "Fremdwährung", Visible = false, VisibleIndex = -1)]
        public string WaehrungISOCode { get; set; }

        /// <summary>
        /// The account's own payment days; in the grid the IIF in tableViewData replaces Tage1,
        /// Tage2, TageNetto, Skonto1 and Skonto2 with the Zahlungsziele values when Zahlungszielnr
        /// is greater than 0.
        /// </summary>
        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "Tage1", ColumnCaption = "ZZ1 Tage", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 0, Visible = false, VisibleIndex = -1)]
        public int Tage1 { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "Skonto1", ColumnCaption = "ZZ1 Skonto", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2, Visible = false, VisibleIndex = -1)]
        public double Skonto1 { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "Tage2", ColumnCaption = "ZZ2 Tage", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 0, Visible = false, VisibleIndex = -1)]
        public int Tage2 { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "Skonto2", ColumnCaption = "ZZ2 Skonto", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2, Visible = false, VisibleIndex = -1)]
        public double Skonto2 { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "TageNetto", ColumnCaption = "Tage Netto", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 0, Visible = false, VisibleIndex = -1)]
        public int TageNetto { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "UID", ColumnCaption = "UID-Nummer", Visible = false, VisibleIndex = -1)]
        public string UID { get; set; }

        /// <summary>
        /// When true, ValidateObject requires a non-zero Waehrungennr and returns KeineWaehrung
        /// otherwise.
        /// </summary>
        [IsFeldAttribute(true)]
        public bool Fremdwaehrung { get; set; }

        [IsFeldAttribute(true)]
        public int? ZessionsvermerkNr { get; set; }

        /// <summary>
        /// Nr of the collective account in Konten itself; tableViewData joins Konten a second time
        /// as Konten1 on this value, and ValidateObject rejects 0 with KeinSammelkonto.
        /// </summary>
        [IsFeldAttribute(true)]
        public int DBKontoNr { get; set; }

        /// <summary>
        /// Display-only Kontonummer of the DBKontoNr account, read from the SammelkontoKontonummer
        /// alias in the grid or by the lookup in SerializeToJSON.
        /// </summary>
        [DisplayInGrid(Columnname = "SammelkontoKontonummer", ColumnCaption = "Sammelkonto", Visible = false, VisibleIndex = -1)]

        public string Sammelkonto { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "Kontoinhaber_Zeile1", ColumnCaption = "Kontoinhaber Zeile 1", Visible = false, VisibleIndex = -1)]
        public string Kontoinhaber_Zeile1 { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "Kontoinhaber_Zeile2", ColumnCaption = "Kontoinhaber Zeile 2", Visible = false, VisibleIndex = -1)]
        public string Kontoinhaber_Zeile2 { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "IBAN", ColumnCaption = "IBAN", Visible = false, VisibleIndex = -1)]
        public string IBAN { get; set; }

        [IsFeldAttribute(true)]
        public short Einzug { get; set; }
   
        [IsFeldAttribute(true)]
        [DisplayInGrid(ColumnCaption = "geändert am", Columnname = "geaendert_am", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date, Visible = true, VisibleIndex = 15)]
        // nur zur Deserialisierung Korrekt
        [DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime Geaendert_am { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInGrid(ColumnCaption = "geändert von", Columnname = "geaendert_von", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = true, VisibleIndex = 16)]
        public string Geaendert_von { get; set; }

        /// <summary>
        /// Refers to Banken; the BIC of that row is what the grid, SerializeToJSON and the history
        /// column Bankbezeichnung show.
        /// </summary>
        [IsFeldAttribute(true)]
        public int? Banknr { get; set; }

        /// <summary>
        /// Filled from Banken.BIC by the tableViewData join or by SerializeToJSON; it is not
        /// written back as a column.
        /// </summary>
        [DisplayInGrid(Columnname = "BIC", ColumnCaption = "BIC", Visible = false, VisibleIndex = -1)]
        public string BIC { get; set; }

        [IsFeldAttribute(true)]
        public int? EinzugVerfahren { get; set; }

        [IsFeldAttribute(true)]
        [DisplayInGrid(Columnname = "Einmalkonto", ColumnCaption = "Einmalkonto", Visible = false, VisibleIndex = -1,
            DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool Einmalkonto { get; set; }

        /// <summary>
        /// Grid caption is Gesperrt, and a change to it alone is enough for checkHistorie to write
        /// a history entry.
        /// </summary>
        [IsFeldAttribute(true)]
        [DisplayInGrid(ColumnCaption = "Gesperrt", Columnname = "Buchungssperre", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean, Visible = false, VisibleIndex = -1)]
        public bool Buchungssperre { get; set; }

        /// <summary>
        /// tableViewData excludes rows where this is set unless KrediSachkontenInTableViewAnzeigen
        /// is true.
        /// </summary>
        [IsFeldAttribute(true)]
        public bool KrediSachkonto { get; set; }

        /// <summary>
        /// Marked for SQL Server only; it scopes duplicate checks, numbering, history rows and
        /// lookups to the current client, and tableViewData concatenates it into the WHERE text
        /// rather than passing it as a parameter.
        /// </summary>
        [IsFeldAttribute(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        [IsFeldAttribute(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        [Obsolete("Wird nur verwendet damit im SQL Serverbetrieb nicht NULL in der Datenbank gespeichert wird")]
        public bool Zahllastkonto { get; set; }

        [IsFeldAttribute(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        [Obsolete("Wird nur verwendet damit im SQL Serverbetrieb nicht NULL in der Datenbank gespeichert wird")]
        public bool Verrechnungskonto_FA { get; set; }

        /// <summary>
        /// Stays empty until LoadFromDB runs; afterwards it holds the latest Belegdatum from
        /// Buchungen as a short date string, or "-" when the account has no booking.
        /// </summary>
        private string _letzteBuchung = string.Empty;
        public string LetzteBuchung { get { return _letzteBuchung; } }
        private string _letzteStapelbuchung = string.Empty;
        public string LetzteStapelbuchung { get { return _letzteStapelbuchung; } }

        /// <summary>
        /// Must be set before LoadFromDB on SQL Server; without a value the balance query against
        /// Kontensalden is skipped and the balance properties are left untouched.
        /// </summary>
        public int? Wirtschaftsjahr { get; set; }

        /// <summary>
        /// Read by tableViewData; false adds the KrediSachkonto = 0 condition, true leaves it out.
        /// </summary>
        public bool KrediSachkontenInTableViewAnzeigen { get; set; }

        /// <summary>
        /// When true, SaveToDB skips historie, so the save writes no Debi_Kredi_Historie rows.
        /// </summary>
        public bool HistorieUnterdruecken { get; set; }

        /// <summary>
        /// Created in the constructor and replaced by a fresh instance on each successful
        /// LoadFromDB; SaveToDB and DeleteFromDB keep it in step with this account through KontoNr.
        /// </summary>
        public cKonten_Zusatz Konten_Zusatz { get; set; }

        // Historie
        public cKreditor kreditorGeladen;

        /// <summary>
        /// Sets up connection data, the Konten table name, the dialog texts, the dropdown members,
        /// an empty Konten_Zusatz and the relations that name tables referring to this account.
        /// </summary>
        public cKreditor(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;

            // Also used by tableViewData to qualify the Mandant column, so the filter reads
            // Konten.Mandant.
            Tabellenname = "Konten";
            ObjectGUID = objectGUID;
            
            // Frageformulare
            NeuSpeichernText = "Soll der neue Kreditor gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen des aktuellen Kreditors gespeichert werden?";
            NeuFormText = "Kreditor neu";
            BearbeitenFormText = "Kreditor bearbeiten";
            LoeschenFrageText = "Kreditor löschen?";
            LoeschenFrageTextMehrfach = "Markierte Kreditoren löschen?";

            // Dropdownbox
            DisplayMember = "Kontonummer";
            // The dropdown shows Kontonummer but hands back Nr, the value stored in referring
            // columns such as DBKontoNr.
            ValueMember = "Nr";

            // Gives a new, unloaded object a Konten_Zusatz to save; LoadFromDB later replaces it
            // with the loaded one.
            Konten_Zusatz = new cKonten_Zusatz(connectionstring, provider);

            // Relationen
            Relations.Add(new cDatabaseRelation() { PrimaryFeld = "Nr", Fremdtabelle = "Buchungen", FremdtabelleFeld = "Sollkonto", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es noch für Buchungen im Hauptbuch benötigt wird!" });
            // Each relation pairs Konten.Nr with a referring table and column plus the message
            // shown when the account cannot be deleted; a booking can refer to the account on
            // either its Soll or Haben side, hence two entries per booking table.
            Relations.Add(new cDatabaseRelation() { PrimaryFeld = "Nr", Fremdtabelle = "Buchungen", FremdtabelleFeld = "Habenkonto", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es noch für Buchungen im Hauptbuch benötigt wird!" });

            Relations.Add(new cDatabaseRelation() { PrimaryFeld = "Nr", Fremdtabelle = "Stapel_Buchungen", FremdtabelleFeld = "Sollkonto", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es noch für Buchungen im Stapel benötigt wird!" });
            Relations.Add(new cDatabaseRelation() { PrimaryFeld = "Nr", Fremdtabelle = "Stapel_Buchungen", FremdtabelleFeld = "Habenkonto", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es noch für Buchungen im Stapel benötigt wird!" });

            // In Kreditoren_OP the column named Kontonummer holds the account Nr, as the currency
            // check in ValidateObject also assumes.
            Relations.Add(new cDatabaseRelation() { PrimaryFeld = "Nr", Fremdtabelle = "Kreditoren_OP", FremdtabelleFeld = "Kontonummer", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es noch in den Kreditoren OP's benötigt wird!" });

            // default Typ liabilities
            Typ = 2;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure is returned: missing Kontonummer,
        /// missing Bezeichnung, duplicate number (only while Geladen is false), currency change
        /// with open items (only while Geladen is true), non-digit characters, missing currency,
        /// missing collective account.
        /// </summary>
        public override object ValidateObject()
        {
            if (string.IsNullOrEmpty(Kontonummer))
            {
                return enValidation.KeineKontonummer;
            }

            if (string.IsNullOrEmpty(Bezeichnung))
            {
                return enValidation.KeineBezeichnung;
            }

            // The duplicate count runs only for an object that is not Geladen, so a loaded account
            // is not reported as a duplicate of its own row.
            if (!Geladen)
            {
                using (cConnection conn = new cConnection(Provider, ConnectionString))
                {
                    conn.Open();
                    string sql = string.Empty;

                    // Access holds a single client, so there is no Mandant filter; SQL Server
                    // databases hold several clients and duplicates are checked only within the
                    // current one.
                    if (Provider == cConnection.enProvider.Access)
                    {
                        sql = "SELECT COUNT(Nr) FROM Konten WHERE Kontonummer=@Kontonummer";
                    }
                    else
                    {
                        sql = "SELECT COUNT(Nr) FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant";
                    }

                    using (cCommand cmd = new cCommand(sql, conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Kontonummer", Kontonummer));
                        if(Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        // Any count other than 0 means another Konten row in scope already uses
                        // this Kontonummer.
                        if (cHelper.VarToInt(cmd.ExecuteScalar()) == 0)
                        {
                            // ok, Kontonummer ist noch nicht vorhanden
                        }
                        else
                        {
                            return enValidation.KontonummerVorhanden;
                        }
                    }
                }
            }

            // Reads the Waehrungennr that is stored for this Nr and compares it with the current
            // property.
            if (Geladen)             
            {
                // Prüfen ob eine andere Währung eingetragen wurde und ob bereits eine OP vorhanden ist
                int currWaehrungennr = 0;

                using (cConnection conn = new cConnection(Provider, ConnectionString))
                {
                    conn.Open();
                    using (cCommand cmd = new cCommand("SELECT Waehrungennr FROM Konten WHERE Nr=@Nr", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", Nr));
                        currWaehrungennr = cHelper.VarToInt(cmd.ExecuteScalar());
                    }
                    // For example, stored 3 and now 5 with two Kreditoren_OP rows for this Nr
                    // returns WaehrungAendernOPVorhanden; with no such rows the new currency is
                    // accepted.
                    if (currWaehrungennr != cHelper.VarToInt(Waehrungennr))
                    {
                        using (cCommand cmd = new cCommand("SELECT COUNT(Nr) FROM Kreditoren_OP WHERE Kontonummer=@Nr", conn))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", Nr));
                            if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
                            {
                                // OP´s mit alter Währung vorhanden => deshalb Fehlermeldung und Abbruch des Speicherns
                                return enValidation.WaehrungAendernOPVorhanden;
                            }
                        }
                    }
                }
            }

            // Alphanumerische Kontonummer?
            for (int i = 0; i < Kontonummer.Length; i++)
            {
                // Each character is tested on its own, so "30012" passes while "300A2" stops at
                // index 3 with KontonummerAlphanummerisch; Kontonummer cannot be empty here
                // because the first check already returned.
                if (cHelper.IsNumeric(Kontonummer.Substring(i, 1)))
                {

                }
                else
                {
                    return enValidation.KontonummerAlphanummerisch;
                }
            }

            
            // Only accounts flagged Fremdwaehrung need a currency; without the flag Waehrungennr
            // may stay empty.
            if (Fremdwaehrung && cHelper.VarToInt(Waehrungennr) == 0)
            {
                return enValidation.KeineWaehrung;
            }

            // Runs last, so an account missing several values reports the earlier failure first.
            if(DBKontoNr==0)
            {
                return enValidation.KeinSammelkonto;
            }
           

            return enValidation.OK;
        }

        /// <summary>
        /// Reports success for every version without running any statement on the connection.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, System.Data.Common.DbTransaction trans, int version)
        {
           

            return true;
        }

        /// <summary>
        /// Runs the same query as TableView on a thread-pool thread; tableViewData opens its own
        /// connection, so concurrent calls do not share one.
        /// </summary>
        public override async Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
        {
            return await Task.Run(() =>
            {
                return tableViewData(where, orderby, parameter);
            });
        }

        /// <summary>
        /// Synchronous variant; RowView goes through this method.
        /// </summary>
        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            
            return tableViewData(where, orderby, parameter);
        }

        /// <summary>
        /// Builds one SELECT from a fixed column list, the caller's WHERE text, an optional Mandant
        /// condition and the creditor filter, then fills a DataTable over a new connection.
        /// </summary>
        private DataTable tableViewData (string where, string orderby, List<cParameter> parameter = null)
        {
            {
                // The aliases ZZBezeichnung, WaehrungISOCode and SammelkontoKontonummer must match
                // the Columnname values in the DisplayInGrid attributes, and the IIF columns take
                // the payment term from Zahlungsziele when Zahlungszielnr is greater than 0; a
                // null Zahlungszielnr makes the condition false and falls back to the account's
                // own values.
                string sql = "SELECT " +
                    "Konten.Nr, Konten.Kontonummer, Konten.Bezeichnung, Konten.Firmenname, Konten.Zusatz, " +
                    "Konten.Strasse, Konten.Land, Konten.PLZ, Konten.Ort, Konten.EMailadresse, Konten.Anmerkung, " +
                    "Konten.Telefon, Konten.Mobil, Konten.Fax, Konten.Ansprechpartner, Zahlungsziele.Bezeichnung AS ZZBezeichnung, Waehrungen.ISOCode AS WaehrungISOCode, Konten.Einmalkonto, " +
                    "IIF(Konten.Zahlungszielnr > 0, Zahlungsziele.Tage1, Konten.Tage1) AS Tage1, IIF(Konten.Zahlungszielnr > 0, Zahlungsziele.Tage2, Konten.Tage2) AS Tage2, " +
                    "IIF(Konten.Zahlungszielnr > 0, Zahlungsziele.TageNetto, Konten.TageNetto) AS TageNetto, IIF(Konten.Zahlungszielnr > 0, Zahlungsziele.Skonto1, Konten.Skonto1) AS Skonto1, " +
                    "IIF(Konten.Zahlungszielnr > 0, Zahlungsziele.Skonto2, Konten.Skonto2) AS Skonto2, Konten.UID, " +
                    "Konten1.Kontonummer AS SammelkontoKontonummer, Konten.Kontoinhaber_Zeile1, Konten.Kontoinhaber_Zeile2, Konten.IBAN, Banken.BIC, Konten.geaendert_am, Konten.geaendert_von, " +
                    "Konten.Buchungssperre " +
                    "FROM ((((Konten LEFT JOIN Zahlungsziele ON Konten.Zahlungszielnr = Zahlungsziele.Nr) " +
                    "LEFT JOIN Waehrungen ON Konten.Waehrungennr = Waehrungen.Nr) " +
                    "LEFT JOIN Konten AS Konten1 ON Konten.DBKontoNr = Konten1.Nr) " +
                    " LEFT JOIN Banken ON Konten.Banknr = Banken.Nr)";



                // The caller's where text must already start with WHERE; on SQL Server the client
                // condition is either the whole WHERE or appended with AND.
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    if (string.IsNullOrEmpty(where))
                    {
                        where = " WHERE " + Tabellenname + ".Mandant=" + Mandant;
                    }
                    else
                    {
                        where += " AND " + Tabellenname + ".Mandant=" + Mandant;
                    }

                }

                
                // ohne Sammelkonto!
                string krediSachkontenInTableViewAnzeigen = string.Empty;

                // The closing parenthesis is part of this text because the creditor condition
                // below opens one and leaves it open.
                if(KrediSachkontenInTableViewAnzeigen == false)
                {
                    krediSachkontenInTableViewAnzeigen = " AND Konten.KrediSachkonto = 0)";
                }
                else
                {
                    krediSachkontenInTableViewAnzeigen = ")";
                }


                // With no filter and the flag false the tail becomes WHERE
                // (Konten.Sachkontoart=value AND Konten.KrediSachkonto = 0); with a filter the
                // same bracket is joined to it by AND.
                if (!string.IsNullOrEmpty(where))
                {
                    sql += where + " AND (Konten.Sachkontoart = " + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto) + krediSachkontenInTableViewAnzeigen;
                }
                else
                {
                    sql += " WHERE (Konten.Sachkontoart=" + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto) + krediSachkontenInTableViewAnzeigen;
                }

                // Appended as is, so the caller passes the whole ORDER BY clause including its
                // leading space.
                if (!string.IsNullOrEmpty(orderby))
                {
                    sql += orderby;
                }

                using (cConnection conn = new cConnection(Provider, ConnectionString))
                {
                    conn.Open();
                    using (cCommand cmd = new cCommand(sql, conn))
                    {
                        // Parameters named in the caller's where text are added here; the Mandant
                        // value is already literal text in the SQL.
                        if (parameter != null)
                        {
                            cmd.Parameters.AddRange(parameter);
                        }

                        using (cDataAdapter adap = new cDataAdapter(cmd))
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Only the first table of the filled DataSet is returned.
                                adap.Fill(ds);
                                return ds.Tables[0];
                            }
                        }
                    }
                }

            }
           
        }

        /// <summary>
        /// Reuses the grid query limited to this Nr, so a single row comes back with the same
        /// columns and aliases as the table view.
        /// </summary>
        public override DataTable RowView()
        {
            string where = " WHERE Konten.Nr=" + Nr;
            return TableView(where, string.Empty, null);
        }

        /// <summary>
        /// After the base load succeeds it loads Konten_Zusatz, takes the kreditorGeladen snapshot,
        /// reads balances and the latest booking dates; a failed step stops the later ones and its
        /// false is returned.
        /// </summary>
        public override bool LoadFromDB(cConnection conn, ListDictionary where)
        {
            bool bNewOpenConnection = false;

            if(conn==null)
            {
                conn = new cConnection(Provider, ConnectionString);
                conn.Open();

                bNewOpenConnection = true;
            }

            // The base class fills the IsFeldAttribute properties from the row matched by where.
            bool bResult = base.LoadFromDB(conn, where);

            if(bResult)
            {
                // A new Konten_Zusatz instance is loaded by KontoNr, so a Konten_Zusatz left over
                // from an earlier load is not reused.
                Konten_Zusatz = new cKonten_Zusatz(ConnectionString, Provider);
                ListDictionary whereKonten = new ListDictionary();
                whereKonten.Add("KontoNr", Nr);
                bResult = Konten_Zusatz.LoadFromDB(conn, whereKonten);
            }

            if (bResult)
            {
                // Taken before balances and last booking dates are read; historie and
                // checkHistorie compare the values of a later save against this snapshot.
                kreditorGeladen = (cKreditor)Clone();

                // Access keeps balances directly in Konten, while SQL Server keeps them per fiscal
                // year in Kontensalden.
                if (Provider == cConnection.enProvider.Access)
                {
                    using (cCommand cmd = new cCommand("SELECT Vorjahressoll, Vorjahressoll_2, Vorjahreshaben, Vorjahreshaben_2," +
                                    "Anfangssoll, Anfangssoll_2, Anfangshaben, Anfangshaben_2, " +
                                    "Haben, Haben_2, Stapelbuchung_Haben, Stapelbuchung_Haben_2, " +
                                    "Soll, Soll_2, Stapelbuchung_Soll, Stapelbuchung_Soll_2 " +
                                    "FROM Konten WHERE Nr=@Nr", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", Nr));
                        var dr = cmd.ExecuteReader();
                        // When no balance row exists the reader is closed without touching the
                        // balance properties.
                        if (dr.HasRows)
                        {
                            dr.Read();

                            Vorjahressoll = cHelper.VarToDbl(dr["Vorjahressoll"]);
                            Vorjahressoll_2 = cHelper.VarToDbl(dr["Vorjahressoll_2"]);
                            Vorjahreshaben = cHelper.VarToDbl(dr["Vorjahreshaben"]);
                            Vorjahreshaben_2 = cHelper.VarToDbl(dr["Vorjahreshaben_2"]);

                            Anfangssoll = cHelper.VarToDbl(dr["Anfangssoll"]);
                            Anfangssoll_2 = cHelper.VarToDbl(dr["Anfangssoll_2"]);
                            Anfangshaben = cHelper.VarToDbl(dr["Anfangshaben"]);
                            Anfangshaben_2 = cHelper.VarToDbl(dr["Anfangshaben_2"]);

                            Haben = cHelper.VarToDbl(dr["Haben"]);
                            Haben_2 = cHelper.VarToDbl(dr["Haben_2"]);
                            Stapelbuchung_Haben = cHelper.VarToDbl(dr["Stapelbuchung_Haben"]);
                            Stapelbuchung_Haben_2 = cHelper.VarToDbl(dr["Stapelbuchung_Haben_2"]);

                            Soll = cHelper.VarToDbl(dr["Soll"]);
                            Soll_2 = cHelper.VarToDbl(dr["Soll_2"]);
                            Stapelbuchung_Soll = cHelper.VarToDbl(dr["Stapelbuchung_Soll"]);
                            Stapelbuchung_Soll_2 = cHelper.VarToDbl(dr["Stapelbuchung_Soll_2"]);
                        }
                        dr.Close();
                    }
                }
                else
                {
                    // Without a fiscal year the SQL Server branch reads no balances at all.
                    if (Wirtschaftsjahr.HasValue)
                    {
                        using (cCommand cmd = new cCommand("SELECT Vorjahressoll, Vorjahressoll_2, Vorjahreshaben, Vorjahreshaben_2," +
                                    "Anfangssoll, Anfangssoll_2, Anfangshaben, Anfangshaben_2, " +
                                    "Haben, Haben_2, Stapelbuchung_Haben, Stapelbuchung_Haben_2, " +
                                    "Soll, Soll_2, Stapelbuchung_Soll, Stapelbuchung_Soll_2 " +
                                    "FROM Kontensalden WHERE KontoNr=@Nr AND Wirtschaftsjahr=@Wirtschaftsjahr", conn))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", Nr));
                            cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr.Value));
                            var dr = cmd.ExecuteReader();
                            if (dr.HasRows)
                            {
                                dr.Read();

                                Vorjahressoll = cHelper.VarToDbl(dr["Vorjahressoll"]);
                                Vorjahressoll_2 = cHelper.VarToDbl(dr["Vorjahressoll_2"]);
                                Vorjahreshaben = cHelper.VarToDbl(dr["Vorjahreshaben"]);
                                Vorjahreshaben_2 = cHelper.VarToDbl(dr["Vorjahreshaben_2"]);

                                Anfangssoll = cHelper.VarToDbl(dr["Anfangssoll"]);
                                Anfangssoll_2 = cHelper.VarToDbl(dr["Anfangssoll_2"]);
                                Anfangshaben = cHelper.VarToDbl(dr["Anfangshaben"]);
                                Anfangshaben_2 = cHelper.VarToDbl(dr["Anfangshaben_2"]);

                                Haben = cHelper.VarToDbl(dr["Haben"]);
                                Haben_2 = cHelper.VarToDbl(dr["Haben_2"]);
                                Stapelbuchung_Haben = cHelper.VarToDbl(dr["Stapelbuchung_Haben"]);
                                Stapelbuchung_Haben_2 = cHelper.VarToDbl(dr["Stapelbuchung_Haben_2"]);

                                Soll = cHelper.VarToDbl(dr["Soll"]);
                                Soll_2 = cHelper.VarToDbl(dr["Soll_2"]);
                                Stapelbuchung_Soll = cHelper.VarToDbl(dr["Stapelbuchung_Soll"]);
                                Stapelbuchung_Soll_2 = cHelper.VarToDbl(dr["Stapelbuchung_Soll_2"]);
                            }
                            dr.Close();
                        }
                    }
                }

                
                // Letzte Buchung ermitteln
                using (cCommand cmd = new cCommand("SELECT TOP 1 Belegdatum FROM Buchungen WHERE Sollkonto=@Sollkonto OR Habenkonto=@Habenkonto ORDER BY Belegdatum DESC", conn))
                {
                    // The same Nr goes into both parameters because the account can appear on
                    // either side of a booking.
                    cmd.Parameters.Add(new cParameter("@Sollkonto", Nr));
                    cmd.Parameters.Add(new cParameter("@Habenkonto", Nr));
                    
                    var dr = cmd.ExecuteReader();
                    if(dr.HasRows)
                    {
                        dr.Read();
                        // TOP 1 with ORDER BY Belegdatum DESC yields the most recent voucher date,
                        // formatted by ToShortDateString in the current culture.
                        _letzteBuchung = cHelper.VarToDate(dr["Belegdatum"]).ToShortDateString();
                    }
                    else
                    {
                        // "-" marks an account without bookings, as opposed to the empty string
                        // before any load.
                        _letzteBuchung = "-";
                    }
                    dr.Close();
                }

                // Letzte Stapelbuchung ermitteln
                using (cCommand cmd = new cCommand("SELECT TOP 1 Belegdatum FROM Stapel_Buchungen WHERE Sollkonto=@Sollkonto OR Habenkonto=@Habenkonto ORDER BY Belegdatum DESC", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Sollkonto", Nr));
                    cmd.Parameters.Add(new cParameter("@Habenkonto", Nr));

                    var dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        dr.Read();
                        _letzteStapelbuchung = cHelper.VarToDate(dr["Belegdatum"]).ToShortDateString();
                    }
                    else
                    {
                        _letzteStapelbuchung = "-";
                    }
                    dr.Close();
                }
            }

            // Only a connection opened here is closed; a caller's connection stays open.
            if (bNewOpenConnection)
            {
                conn.Close();
                conn.Dispose();
            }

            return bResult;
        }

        /// <summary>
        /// Saves the account and its Konten_Zusatz in one transaction, writes history unless
        /// suppressed, commits, refreshes kreditorGeladen and updates the grid row when a grid view
        /// is passed.
        /// </summary>
        public override bool SaveToDB(cConnection conn, System.Data.Common.DbTransaction transaction = null, object gridview = null)
        {
            // Captured before the base save so UpdateGridView receives the Geladen state from
            // before this save.
            bool geladen = Geladen;
            bool bNewConnection = false;

            if (conn == null)
            {
                conn = new cConnection(Provider, ConnectionString);
                conn.Open();

                bNewConnection = true;
            }

            // The transaction argument is replaced by a new transaction on conn, so every
            // statement of this save runs inside it.
            using (transaction = conn.BeginTransaction())
            {
                try
                {
                    // If the base save returns false, Konten_Zusatz and history are skipped, yet
                    // the transaction is still committed and false is returned.
                    bool bResult = base.SaveToDB(conn, transaction);

                    // Konten Zusatz
                    if (bResult)
                    {
                        // Set after the base save so Konten_Zusatz uses the Nr that the save left
                        // on this object.
                        Konten_Zusatz.KontoNr = Nr;

                        bResult = Konten_Zusatz.SaveToDB(conn, transaction);

                        // Änderungshistorie
                        if (bResult)
                        {
                            // historie itself also returns early when there is no snapshot or no
                            // relevant change.
                            if (!HistorieUnterdruecken)
                            {
                                historie(conn, transaction);
                            }
                        }
                    }


                    // Commit runs whether bResult is true or false; only an exception leads to the
                    // rollback below.
                    transaction.Commit();

                    // The next save compares against the values that were just committed.
                    kreditorGeladen = (cKreditor)Clone();

                    if (gridview != null)
                    {
                        UpdateGridView(geladen, gridview);
                    }

                    return bResult;
                }
                catch (Exception ex)
                {

                    // Any exception from the saves or the history undoes the whole transaction and
                    // is rethrown with the same message and the original as inner exception.
                    transaction.Rollback();
                    throw new Exception(ex.Message, ex);
                }
                finally
                {
                    // Runs after success and failure alike, closing only a connection that this
                    // method opened.
                    if (bNewConnection)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the next creditor number as text: one above the highest numeric Kontonummer with
        /// Sachkontoart 12, or "30001" when none is found; any error yields an empty string.
        /// </summary>
        public string ErmittleNaechsteKontonummer()
        {
            try
            {
                string sql = string.Empty;
                if (Provider == cConnection.enProvider.Access)
                {
                    // The maximum is taken over the converted numbers, so "999" and "1000" compare
                    // as 999 and 1000 rather than as text.
                    sql = "SELECT MAX(CLNG(Kontonummer)) FROM Konten WHERE Sachkontoart=@Sachkontoart";
                }
                else
                {
                    sql = "SELECT MAX(CAST(Kontonummer AS INT)) FROM Konten WHERE Sachkontoart=@Sachkontoart AND Mandant=@Mandant";
                }

                using (cConnection conn = new cConnection(Provider, ConnectionString))
                {
                    conn.Open();
                    using (cCommand cmd = new cCommand(sql, conn))
                    {
                        // The value 12 is fixed here and is not taken from the Sachkontoart
                        // property.
                        cmd.Parameters.Add(new cParameter("@Sachkontoart", 12));
                        if(Provider==cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }
                        
                        int i = cHelper.VarToInt(cmd.ExecuteScalar());
                        // For example, a highest number of 30457 returns "30458", while a scalar
                        // that converts to 0 returns "30001".
                        if (i == 0)
                        {
                            // Erstes Kreditorenkonto
                            return "30001";
                        }
                        else
                        {
                            return (i + 1).ToString();
                        }
                    }
                }
            }
            catch
            {
                // Covers failed conversions or connection errors alike; callers must treat an
                // empty string as no number found.
                return string.Empty;
            }

        }

        

        /// <summary>
        /// Keeps one current row per Kontonummer with DSAktuell true holding the new values and
        /// adds a row with DSAktuell false holding the values from kreditorGeladen, both written
        /// through one adapter update inside the caller's transaction.
        /// </summary>
        private void historie(cConnection conn, System.Data.Common.DbTransaction transaction)
        {
            // wenn null, dann neuer Datensatz, noch keine Historie nötig
            if (kreditorGeladen == null)
            {
                return;
            }

            // prüfen ob sich die Felder die für die Änderungshistorie geändert haben bzw. ob der Datensatz gespeichert wird
            if (!checkHistorie())
            {
                // Nothing is written when none of the fields compared in checkHistorie differ from
                // the snapshot.
                return;
            }

            // aktuellen DS auf DSAktuell=0 setzen 
            using (cCommand cmd = new cCommand("SELECT TOP 1 * FROM Debi_Kredi_Historie WHERE Kontonummer=@Kontonummer AND DSAktuell=@DSAktuell", conn, transaction))
            {
                // The search uses the current Kontonummer, so after a number change no current row
                // is found and a new one is added for the new number.
                cmd.Parameters.Add(new cParameter("@Kontonummer", Kontonummer, cParameter.enDataType.Text, 50));
                cmd.Parameters.Add(new cParameter("@DSAktuell", true, cParameter.enDataType.Bool));

                using (cDataAdapter adap = new cDataAdapter(cmd))
                {
                    using (cCommandBuilder cb = new cCommandBuilder(adap))
                    {
                        using (DataSet ds = new DataSet())
                        {
                            adap.Fill(ds);

                            bool bAddnewRow = false;
                            DataRow dr = null;

                            // An existing current row is overwritten in place; otherwise a new row
                            // is built from the same table schema.
                            if (ds.Tables[0].Rows.Count > 0)
                            {
                                dr = ds.Tables[0].Rows[0];
                                bAddnewRow = false;
                            }
                            else
                            {
                                dr = ds.Tables[0].NewRow();
                                bAddnewRow = true;
                            }

                            // Both rows get the current Geaendert_am and Geaendert_von, so the
                            // old-values row is stamped with the time and user of this change.
                            dr["Datum"] = Geaendert_am;
                            dr["Systembenutzer"] = Geaendert_von;
                            dr["Rechnername"] = System.Environment.MachineName;
                            dr["Kontonummer"] = Kontonummer;
                            dr["Bezeichnung"] = Bezeichnung;
                            dr["Firmenname"] = Firmenname;
                            dr["Zusatz"] = Zusatz;
                            dr["Strasse"] = Strasse;
                            dr["Land"] = Land;
                            dr["PLZ"] = PLZ;
                            dr["Ort"] = Ort;
                            dr["EMailadresse"] = EMailadresse;
                            dr["Telefon"] = Telefon;
                            dr["Mobil"] = Mobil;
                            dr["Fax"] = Fax;
                            dr["Anmerkung"] = Anmerkung;
                            dr["Ansprechpartner"] = Ansprechpartner;

                            // The history stores the payment term's Bezeichnung, not its number;
                            // with no Zahlungszielnr the column keeps its earlier value on an
                            // existing row.
                            if (Zahlungszielnr.HasValue)
                            {
                                using (cCommand cmdWert = new cCommand("SELECT Bezeichnung FROM Zahlungsziele WHERE Nr=@Nr", conn, transaction))
                                {
                                    cmdWert.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(Zahlungszielnr)));
                                    dr["Zahlungsziel"] = cHelper.VarToString(cmdWert.ExecuteScalar());
                                }
                            }

                           
                            if (Waehrungennr.HasValue)
                            {
                                using (cCommand cmdWert = new cCommand("SELECT ISOCode FROM Waehrungen WHERE Nr=@Nr", conn, transaction))
                                {
                                    cmdWert.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(Waehrungennr)));

                                    dr["Waehrung"] = cHelper.VarToString(cmdWert.ExecuteScalar());
                                }
                            }

                            dr["Tage1"] = Tage1;
                            dr["Skonto1"] = Skonto1;
                            dr["Tage2"] = Tage2;
                            dr["Skonto2"] = Skonto2;
                            dr["TageNetto"] = TageNetto;

                            dr["UID"] = UID;

                            // The column named Bankbezeichnung receives the BIC from Banken.
                            if (Banknr.HasValue)
                            {
                                using (cCommand cmdWert = new cCommand("SELECT BIC FROM Banken WHERE Nr=@Nr", conn, transaction))
                                {
                                    cmdWert.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(Banknr)));

                                    dr["Bankbezeichnung"] = cHelper.VarToString(cmdWert.ExecuteScalar());
                                }
                            }

                            dr["Buchungssperre"] = Buchungssperre;

                            // Runs without a HasValue check because DBKontoNr is not nullable; it
                            // stores the collective account's Kontonummer.
                            using (cCommand cmdWert = new cCommand("SELECT Kontonummer FROM Konten WHERE Nr=@Nr", conn, transaction))
                            {
                                cmdWert.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(DBKontoNr)));
                                dr["Sammelkonto"] = cHelper.VarToString(cmdWert.ExecuteScalar());
                            }
                            dr["IsDebi"] = (int)0;

                            // Marks this row as the one the next save will find and overwrite.
                            dr["DSAktuell"] = true;

                            if (Provider == cConnection.enProvider.SQLServer)
                            {
                                dr["Mandant"] = Mandant;
                            }

                            // Only a new row needs adding; an existing row is already in the table
                            // and is updated by the adapter.
                            if (bAddnewRow)
                            {
                                ds.Tables[0].Rows.Add(dr);
                            }

                            // History
                            DataRow drHistory = ds.Tables[0].NewRow();
                            // The second row documents the state before the change, using the
                            // snapshot's values and the same lookups as the current row.
                            drHistory["Datum"] = Geaendert_am;
                            drHistory["Systembenutzer"] = Geaendert_von;
                            drHistory["Rechnername"] = System.Environment.MachineName;
                            // For a Kontonummer change this row keeps the old number while the
                            // current row carries the new one.
                            drHistory["Kontonummer"] = kreditorGeladen.Kontonummer;
                            drHistory["Bezeichnung"] = kreditorGeladen.Bezeichnung;
                            drHistory["Firmenname"] = kreditorGeladen.Firmenname;
                            drHistory["Zusatz"] = kreditorGeladen.Zusatz;
                            drHistory["Strasse"] = kreditorGeladen.Strasse;
                            drHistory["Land"] = kreditorGeladen.Land;
                            drHistory["PLZ"] = kreditorGeladen.PLZ;
                            drHistory["Ort"] = kreditorGeladen.Ort;
                            drHistory["EMailadresse"] = kreditorGeladen.EMailadresse;
                            drHistory["Telefon"] = kreditorGeladen.Telefon;
                            drHistory["Mobil"] = kreditorGeladen.Mobil;
                            drHistory["Fax"] = kreditorGeladen.Fax;
                            drHistory["Anmerkung"] = kreditorGeladen.Anmerkung;
                            drHistory["Ansprechpartner"] = kreditorGeladen.Ansprechpartner;

                            if (kreditorGeladen.Zahlungszielnr.HasValue)
                            {
                                using (cCommand cmdWert = new cCommand("SELECT Bezeichnung FROM Zahlungsziele WHERE Nr=@Nr", conn, transaction))
                                {
                                    cmdWert.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(kreditorGeladen.Zahlungszielnr)));
                                    drHistory["Zahlungsziel"] = cHelper.VarToString(cmdWert.ExecuteScalar());
                                }
                            }


                            if (kreditorGeladen.Waehrungennr.HasValue)
                            {
                                using (cCommand cmdWert = new cCommand("SELECT ISOCode FROM Waehrungen WHERE Nr=@Nr", conn, transaction))
                                {
                                    cmdWert.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(kreditorGeladen.Waehrungennr)));

                                    drHistory["Waehrung"] = cHelper.VarToString(cmdWert.ExecuteScalar());
                                }
                            }

                            drHistory["Tage1"] = kreditorGeladen.Tage1;
                            drHistory["Skonto1"] = kreditorGeladen.Skonto1;
                            drHistory["Tage2"] = kreditorGeladen.Tage2;
                            drHistory["Skonto2"] = kreditorGeladen.Skonto2;
                            drHistory["TageNetto"] = kreditorGeladen.TageNetto;

                            drHistory["UID"] = kreditorGeladen.UID;

                            if (kreditorGeladen.Banknr.HasValue)
                            {
                                using (cCommand cmdWert = new cCommand("SELECT BIC FROM Banken WHERE Nr=@Nr", conn, transaction))
                                {
                                    cmdWert.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(kreditorGeladen.Banknr)));

                                    drHistory["Bankbezeichnung"] = cHelper.VarToString(cmdWert.ExecuteScalar());
                                }
                            }

                            drHistory["Buchungssperre"] = kreditorGeladen.Buchungssperre;

                            using (cCommand cmdWert = new cCommand("SELECT Kontonummer FROM Konten WHERE Nr=@Nr", conn, transaction))
                            {
                                cmdWert.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(kreditorGeladen.DBKontoNr)));
                                drHistory["Sammelkonto"] = cHelper.VarToString(cmdWert.ExecuteScalar());
                            }

                            drHistory["IsDebi"] = (int)0;

                            // False keeps this row out of the DSAktuell search on later saves, so
                            // it is never overwritten.
                            drHistory["DSAktuell"] = false;

                            if (Provider == cConnection.enProvider.SQLServer)
                            {
                                drHistory["Mandant"] = Mandant;
                            }

                            ds.Tables[0].Rows.Add(drHistory);

                            // The command builder derives the INSERT and UPDATE statements from
                            // the SELECT, so added rows are inserted and the modified current row
                            // is updated.
                            adap.Update(ds);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns true at the first difference between the snapshot and the current values; the
        /// compared fields are the ones historie writes, so a change to any other property, such as
        /// IBAN, saves without a history entry.
        /// </summary>
        private bool checkHistorie()
        {
            if (!cHelper.VarToString(kreditorGeladen.Kontonummer).Equals(cHelper.VarToString(Kontonummer)))
            {
                return true;
            }

            if (!cHelper.VarToString(kreditorGeladen.Bezeichnung).Equals(cHelper.VarToString(Bezeichnung)))
            {
                return true;
            }

            if (!cHelper.VarToString(kreditorGeladen.Firmenname).Equals(cHelper.VarToString(Firmenname)))
            {
                return true;
            }

            if (!cHelper.VarToString(kreditorGeladen.Zusatz).Equals(cHelper.VarToString(Zusatz)))
            {
                return true;
            }
          
            if (!cHelper.VarToString(kreditorGeladen.Strasse).Equals(cHelper.VarToString(Strasse)))
            {
                return true;
            }

            if (!cHelper.VarToString(kreditorGeladen.Land).Equals(cHelper.VarToString(Land)))
            {
                return true;
            }

            if (!cHelper.VarToString(kreditorGeladen.PLZ).Equals(cHelper.VarToString(PLZ)))
            {
                return true;
            }

            if (!cHelper.VarToString(kreditorGeladen.Ort).Equals(cHelper.VarToString(Ort)))
            {
                return true;
            }

            if (!cHelper.VarToString(kreditorGeladen.EMailadresse).Equals(cHelper.VarToString(EMailadresse)))
            {
                return true;
            }

            if (!cHelper.VarToString(kreditorGeladen.Telefon).Equals(cHelper.VarToString(Telefon)))
            {
                return true;
            }

            if (!cHelper.VarToString(kreditorGeladen.Mobil).Equals(cHelper.VarToString(Mobil)))
            {
                return true;
            }

            if (!cHelper.VarToString(kreditorGeladen.Fax).Equals(cHelper.VarToString(Fax)))
            {
                return true;
            }

            if (!cHelper.VarToString(kreditorGeladen.Anmerkung).Equals(cHelper.VarToString(Anmerkung)))
            {
                return true;
            }

            if (!cHelper.VarToString(kreditorGeladen.Ansprechpartner).Equals(cHelper.VarToString(Ansprechpartner)))
            {
                return true;
            }

            // Nullable numbers are compared after cHelper.VarToInt on both sides rather than as
            // nullable values.
            if (cHelper.VarToInt(kreditorGeladen.Zahlungszielnr) != cHelper.VarToInt(Zahlungszielnr)) 
            {
                return true;
            }

            if (cHelper.VarToInt(kreditorGeladen.Waehrungennr) != cHelper.VarToInt(Waehrungennr))
            {
                return true;
            }

            if (kreditorGeladen.Tage1 != Tage1)
            {
                return true;
            }

            if (kreditorGeladen.Skonto1 != Skonto1)
            {
                return true;
            }

            if (kreditorGeladen.Tage2 != Tage2)
            {
                return true;
            }

            if (kreditorGeladen.Skonto2  != Skonto2)
            {
                return true;
            }

            if (kreditorGeladen.TageNetto != TageNetto)
            {
                return true;
            }

            // UID is compared with the string operator, unlike the text fields above that go
            // through cHelper.VarToString.
            if (kreditorGeladen.UID != UID)
            {
                return true;
            }

            if (cHelper.VarToInt(kreditorGeladen.Banknr) != cHelper.VarToInt(Banknr))
            {
                return true;
            }

            if (kreditorGeladen.Buchungssperre != Buchungssperre)
            {
                return true;
            }

            if (kreditorGeladen.DBKontoNr != DBKontoNr)
            {
                return true;
            }

            // Reaching this point means every tracked field equals the snapshot.
            return false;
        }

        /// <summary>
        /// Deletes the account through the base class and then its Konten_Zusatz row in one
        /// transaction, returning true after commit or rethrowing after rollback.
        /// </summary>
        public override bool DeleteFromDB(cConnection conn, System.Data.Common.DbTransaction transaction = null)
        {
            bool bNewOpenConnection = false;

            if (conn == null)
            {
                conn = new cConnection(Provider, ConnectionString);
                conn.Open();

                bNewOpenConnection = true;
            }

            string sql = string.Empty;

            using (transaction = conn.BeginTransaction())
            {
                try
                {
                    // The result of the base delete is not checked; the Konten_Zusatz delete runs
                    // next regardless.
                    base.DeleteFromDB(conn, transaction);

                    if (Provider == cConnection.enProvider.Access)
                    {
                        // Access needs a different delete statement syntax from SQL Server here.
                        sql = "DELETE * FROM Konten_Zusatz WHERE KontoNr=@KontoNr";
                    }
                    else
                    {
                        sql = "DELETE FROM Konten_Zusatz WHERE KontoNr=@KontoNr";
                    }

                    // Uses the same transaction so the account and its Konten_Zusatz row are
                    // removed together or not at all.
                    using (cCommand cmd = new cCommand(sql, conn, transaction))
                    {
                        cmd.Parameters.Add(new cParameter("@KontoNr", Nr));

                        cmd.ExecuteNonQuery();
                    }


                    // An exception before this point rolls back both deletes.
                    transaction.Commit();
                }
                catch (Exception ex)
                {

                    transaction.Rollback();
                    throw new Exception(ex.Message, ex);
                }
                finally
                {
                    if (bNewOpenConnection)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            // Reached only after a successful commit; failures leave through the rethrow.
            return true;
        }

        /// <summary>
        /// Computes the balance as opening debit minus opening credit plus debits minus credits,
        /// optionally including batch bookings, rounded to two places, and labels the absolute
        /// value S for debit or H for credit.
        /// </summary>
        public string AktuellerSaldoInfoText(bool inklStapelbuchungen)
        {
            // For example, Anfangssoll 100, Anfangshaben 0, Soll 50 and Haben 200 give -50.
            double saldo = cHelper.Round(Anfangssoll - Anfangshaben + (Soll - Haben), 2);
            if (inklStapelbuchungen)
            {
                // Batch bookings are added after the first rounding and the sum is rounded again.
                saldo = cHelper.Round(saldo + (Stapelbuchung_Soll - Stapelbuchung_Haben), 2);
            }

            // The -50 example becomes 50.00 H in an English culture; zero or a positive balance
            // gets S.
            return string.Format("{0:n2}",Math.Abs(saldo)) + (saldo < 0 ? " H" : " S");

        }

        /// <summary>
        /// Copies the UID of the account with the given nr, not of this instance, into every
        /// booking and batch booking that uses that account on either side; the caller must pass an
        /// open connection.
        /// </summary>
        public string UIDNummerInBuchungenUebernehmen(cConnection conn, int nr)
        {
            string uid = string.Empty;
            string kontonummer = string.Empty;

            // UID-Nummer ermitteln
            using (cCommand cmd = new cCommand("SELECT Kontonummer, UID FROM Konten WHERE Nr=@Nr", conn))
            {
                cmd.Parameters.Add(new cParameter("@Nr", nr));
                var dr = cmd.ExecuteReader();
                DataTable dt = new DataTable();
                dt.Load(dr);
                dr.Close();

                // Reads the first row of the result, so an nr with no Konten row raises an index
                // error here.
                uid = cHelper.VarToString(dt.Rows[0]["UID"]);
                kontonummer = cHelper.VarToString(dt.Rows[0]["Kontonummer"]);

                // An account without UID stops the method before any booking is changed.
                if (string.IsNullOrEmpty(uid))
                {
                    throw new Exception("Für das Konto " + kontonummer + " ist keine UID Nummer hinterlegt");
                }
            }

            try
            {
                // The same nr fills both Soll and Haben parameters so bookings on either side are
                // updated.
                using (cCommand cmd = new cCommand("UPDATE Buchungen SET UID=@UID WHERE Sollkonto=@Sollkonto OR Habenkonto=@Habenkonto", conn))
                {
                    cmd.Parameters.Add(new cParameter("@UID", uid));
                    cmd.Parameters.Add(new cParameter("@Sollkonto", nr));
                    cmd.Parameters.Add(new cParameter("@Habenkonto", nr));

                    cmd.ExecuteNonQuery();
                }

                using (cCommand cmd = new cCommand("UPDATE Stapel_Buchungen SET UID=@UID WHERE Sollkonto=@Sollkonto OR Habenkonto=@Habenkonto", conn))
                {
                    cmd.Parameters.Add(new cParameter("@UID", uid));
                    cmd.Parameters.Add(new cParameter("@Sollkonto", nr));
                    cmd.Parameters.Add(new cParameter("@Habenkonto", nr));
                    cmd.ExecuteNonQuery();
                }

                // The success text names the Kontonummer that was read for nr.
                return "Konto " + kontonummer + " Buchungsdaten wurden erfolgreich aktualisiert";
            }
            catch (Exception e)
            {
                // The new exception carries only the message text of the original error.
                throw new Exception("Fehler beim Aktualisieren der Buchungsdaten für die Kontonummer " + kontonummer + " Fehler: " + e.Message);
            }
        }

        /// <summary>
        /// Builds a cDebitor from this creditor's address, bank and currency data under the given
        /// number, links it to the first account with Sachkontoart 13 as collective account, saves
        /// it and returns it; it throws if no such account exists.
        /// </summary>
        public cDebitor ErstelleDebitorAusKreditor(string neueKontonummer)
        {
            // neues Objekt Debitor
            cDebitor debitorewe_neu = new cDebitor(ConnectionString, Provider);

            // Daten anpassen
            debitorewe_neu.Kontonummer = neueKontonummer;
            debitorewe_neu.Firmenname = Firmenname;
            debitorewe_neu.Bezeichnung = Bezeichnung;
            debitorewe_neu.Ansprechpartner = Ansprechpartner;
            debitorewe_neu.Strasse = Strasse;
            debitorewe_neu.Land = Land;
            debitorewe_neu.PLZ = PLZ;
            debitorewe_neu.Ort = Ort;
            debitorewe_neu.EMailadresse = EMailadresse;
            debitorewe_neu.UID = UID;
            debitorewe_neu.Telefon = Telefon;
            debitorewe_neu.Mobil = Mobil;
            debitorewe_neu.Fax = Fax;
            debitorewe_neu.Anmerkung = Anmerkung;
            debitorewe_neu.IBAN = IBAN;
            debitorewe_neu.Banknr = Banknr;
            debitorewe_neu.Kontoinhaber_Zeile1 = Kontoinhaber_Zeile1;
            debitorewe_neu.Kontoinhaber_Zeile2 = Kontoinhaber_Zeile2;
            debitorewe_neu.Fremdwaehrung = Fremdwaehrung;
            debitorewe_neu.Waehrungennr = Waehrungennr;
            // The debtor gets the fixed Sachkontoart 11 instead of copying this account's value.
            debitorewe_neu.Sachkontoart = 11;
            // The change time is the moment of creation, while the change user is copied from the
            // creditor.
            debitorewe_neu.Geaendert_am = DateTime.Now;
            debitorewe_neu.Geaendert_von = Geaendert_von; 
           
            debitorewe_neu.MaxAusstand = 0;
            debitorewe_neu.Mandant = Mandant;

            // Forderungenkonto ermitteln
            int Forderungenkonto = 0;

            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();

                string sql = string.Empty;

                if (Provider == cConnection.enProvider.Access)
                {
                    // TOP 1 without ORDER BY leaves the choice of row to the database when several
                    // accounts match.
                    sql = "SELECT TOP 1 Nr FROM Konten WHERE Sachkontoart=@Sachkontoart";
                }
                else
                {
                    sql = "SELECT TOP 1 Nr FROM Konten WHERE Sachkontoart=@Sachkontoart AND Mandant=@Mandant";
                }

                using (cCommand cmd = new cCommand(sql, conn))
                {
                    cmd.Parameters.Add(new cParameter("@Sachkontoart", 13));
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                    }
                    Forderungenkonto = cHelper.VarToInt(cmd.ExecuteScalar());
                }
            }

            // Checked before saving, so no debtor is stored without a collective account.
            if (Forderungenkonto == 0)
            {
                throw new Exception("Es konnte kein Sammelkonto für das Erstellen des Debitors ermittelt werden!");
            }

            debitorewe_neu.DBKontoNr = Forderungenkonto;
            // Passing null lets the debtor's own SaveToDB decide on the connection; the lookup
            // connection above is already closed.
            debitorewe_neu.SaveToDB(null);

            return debitorewe_neu;
        }

        /// <summary>
        /// Looks up the payment term flagged StandardKreditor, on SQL Server only within the
        /// current Mandant, assigns its Nr to Zahlungszielnr and returns it.
        /// </summary>
        public int? StandardzahlungszielSetzen()
        {
            ListDictionary where = new ListDictionary();
            where.Add("StandardKreditor", true);

            if (Provider == cConnection.enProvider.SQLServer)
            {
                where.Add("Mandant", Mandant);
            }

            // Only the Nr column is requested; when several terms are flagged, the first returned
            // row wins.
            DataTable dt = new cZahlungsziel(ConnectionString, Provider).ErmittleTabellenWerte(where, new string[] { "Nr" });

            int? result = null;
            
            if(dt.Rows.Count > 0)
            {
                result = cHelper.VartoIntNull(dt.Rows[0]["Nr"]);
            }

            // Assigned even when nothing was found, so a previous Zahlungszielnr is replaced by
            // null.
            Zahlungszielnr = result;

            return result;
        }

        /// <summary>
        /// Fills the display-only properties WaehrungISOCode, Sammelkonto, BIC and
        /// ZahlungszielBezeichnung from their referenced tables so the serialized object carries
        /// readable values next to the numbers.
        /// </summary>
        public override string SerializeToJSON()
        {
            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();

                // Währungscode
                if (cHelper.VarToShort(Waehrungennr) != 0)
                {
                    // Loads the currency object through the base helper by joining Waehrungennr to
                    // Nr and takes its ISO code.
                    cWaehrung wae = (cWaehrung)LoadJoinedObject(conn, "Waehrungennr", "Nr", typeof(cWaehrung));
                    WaehrungISOCode = wae.ISOCode;
                }

                // Sammelkonto
                if (DBKontoNr != 0)
                {
                    // Skipped when DBKontoNr is 0, leaving Sammelkonto with whatever value it held
                    // before.
                    using (cCommand cmd = new cCommand("SELECT Kontonummer FROM Konten WHERE Nr=@Nr", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", DBKontoNr));
                        Sammelkonto = cHelper.VarToString(cmd.ExecuteScalar());
                    }
                }

                // BIC
                if (cHelper.VarToInt(Banknr) != 0)
                {
                    using (cCommand cmd = new cCommand("SELECT BIC FROM Banken WHERE Nr=@Nr", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", Banknr));
                        BIC = cHelper.VarToString(cmd.ExecuteScalar());
                    }
                }

                // Zahlungsziel
                if (cHelper.VarToInt(Zahlungszielnr) != 0)
                {
                    using (cCommand cmd = new cCommand("SELECT Bezeichnung FROM Zahlungsziele WHERE Nr=@Nr", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", Zahlungszielnr));
                        ZahlungszielBezeichnung = cHelper.VarToString(cmd.ExecuteScalar());
                    }
                }

            }

            // The base serializer runs after the lookups, so the filled texts are part of the
            // output.
            return base.SerializeToJSON();
        }
    }
}
