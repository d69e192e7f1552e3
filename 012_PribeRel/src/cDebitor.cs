/*
 * Represents one debtor account stored in the Konten table and drives its whole lifecycle:
 * validation, grid listing, loading, transactional saving, deletion and a few account-level
 * helpers. The property attributes tell the base class which columns to read and write and how
 * grid and dropdown show them. LoadFromDB reads the base fields, then the Konten_Zusatz companion
 * row, keeps a clone in debitorGeladen, and adds balances, last booking dates and MaxAusstand.
 * SaveToDB writes the account, the companion row, MaxAusstand and, if watched fields changed
 * against that clone, history rows, all in one transaction, and then refreshes the clone. Where
 * Access and SQL Server differ, the SQL Server queries also filter by Mandant and balances come
 * from Kontensalden per Wirtschaftsjahr.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using RalvaFen;

namespace PribeRel
{
    /// <summary>
    /// Debtor account object built on cDatabaseObject: it sets the table, texts and relations in
    /// the constructor and overrides the load, save, delete, list and validate hooks with
    /// debtor-specific steps.
    /// </summary>
    public class cDebitor : cDatabaseObject
    {
        /// <summary>
        /// Fixed identifier handed to the base class through ObjectGUID in the constructor, so
        /// every debtor instance reports the same value.
        /// </summary>
        private const String objectGUID = "{6D8313DF-3A16-4CAE-8B04-8F1E2943D317}";

        /// <summary>
        /// Snapshot of the account as last loaded or committed, taken with Clone in LoadFromDB and
        /// after each commit in SaveToDB. checkHistorie and historie compare the current values
        /// against it, and while it is null no history is written.
        /// </summary>
        public cDebitor debitorGeladen;

        #region Konstruktor
        /// <summary>
        /// Sets up a blank, unloaded debtor: table name, connection data, dialog texts and the
        /// Kontonummer/Nr pair used as display and value members in dropdowns.
        /// </summary>
        public cDebitor(String connectionstring, cConnection.enProvider provider)
        {
            Tabellenname = "Konten";
            ObjectGUID = objectGUID;
            ConnectionString = connectionstring;
            Provider = provider;

            NeuSpeichernText = "Soll der neue Debitor gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen des aktuellen Debitors gespeichert werden?";
            NeuFormText = "Debitor neu";
            BearbeitenFormText = "Debitor bearbeiten";
            LoeschenFrageText = "Debitor löschen?";
            LoeschenFrageTextMehrfach = "Markierte Debitoren löschen?";
            DisplayMember = "Kontonummer";
            ValueMember = "Nr";

            // A companion object is created at once so that SaveToDB can set its KontoNr and save
            // it even for a new debtor that was never loaded; LoadFromDB replaces it with a
            // freshly loaded one.
            this.Konten_Zusatz = new cKonten_Zusatz(connectionstring, provider);

            // Each relation links this account's Nr to one column of another table and carries the
            // text to show for deletion. Buchungen and Stapel_Buchungen each get two entries
            // because an account can appear as either Sollkonto or Habenkonto.
            Relations.Add(new cDatabaseRelation
            {
                PrimaryFeld = "Nr",
                Fremdtabelle = "Buchungen",
                FremdtabelleFeld = "Sollkonto",
                MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es noch für Buchungen im Hauptbuch benötigt wird!"
            });
            Relations.Add(new cDatabaseRelation
            {
                PrimaryFeld = "Nr",
                Fremdtabelle = "Buchungen",
                FremdtabelleFeld = "Habenkonto",
                MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es noch für Buchungen im Hauptbuch benötigt wird!"
            });
            Relations.Add(new cDatabaseRelation
            {
                PrimaryFeld = "Nr",
                Fremdtabelle = "Stapel_Buchungen",
                FremdtabelleFeld = "Sollkonto",
                MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es noch für Buchungen im Stapel benötigt wird!"
            });
            Relations.Add(new cDatabaseRelation
            {
                PrimaryFeld = "Nr",
                Fremdtabelle = "Stapel_Buchungen",
                FremdtabelleFeld = "Habenkonto",
                MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es noch für Buchungen im Stapel benötigt wird!"
            });
            // In Debitoren_OP the column named Kontonummer holds the account's Nr, not its account
            // number text; ValidateObject queries it the same way.
            Relations.Add(new cDatabaseRelation
            {
                PrimaryFeld = "Nr",
                Fremdtabelle = "Debitoren_OP",
                FremdtabelleFeld = "Kontonummer",
                MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es noch in den Debitoren OP's benötigt wird!"
            });
            // Typ is set to 2 for every instance this constructor creates.
            Typ = 2;
        }
        #endregion

        #region Eigenschaften
        /// <summary>
        /// Primary key and ValueMember. It is hidden in both grid and dropdown, and RowView,
        /// LoadFromDB and every related-table query use it as the account key.
        /// </summary>
        [IsFeld(true),
        IsPrimaryKey(true),
        DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1),
        DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)
        ]
        public Int32 Nr { get; set; }
        /// <summary>
        /// Stored as text, but ValidateObject accepts only digits, and ErmittleNaechsteKontonummer
        /// converts it to a number to find the highest one. Grid and dropdown both sort on it
        /// ascending.
        /// </summary>
        [IsFeld(true),
        DisplayInDropdown(Columnname = "Kontonummer", ColumnCaption = "Kontonummer", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending),
        DisplayInGrid(Columnname = "Kontonummer", ColumnCaption = "Kontonummer", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        public String Kontonummer { get; set; }

        [IsFeld(true),
        DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2),
        DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2)]
        public String Bezeichnung { get; set; }

        /// <summary>
        /// tableViewData always limits the list to the debtor value of this column, so rows with
        /// another Sachkontoart never appear in the grid even when the caller's where clause
        /// matches them.
        /// </summary>
        [IsFeld(true)]
        public Int32 Sachkontoart { get; set; }

        /// <summary>
        /// Stored column; the constructor gives it 2.
        /// </summary>
        [IsFeld(true)]
        public Int32 Typ { get; set; }

        // Vorjahressaldi
        public Double Vorjahressoll { get; set; }
        /// <summary>
        /// The balance properties carry no IsFeld attribute, so the base load and save leave them
        /// alone. Only the explicit queries in LoadFromDB fill them, from Konten under Access or
        /// from Kontensalden for the set Wirtschaftsjahr otherwise.
        /// </summary>
        public Double Vorjahressoll_2 { get; set; }
        public Double Vorjahreshaben { get; set; }
        public Double Vorjahreshaben_2 { get; set; }

        // Anfangssaldi
        public Double Anfangssoll { get; set; }
        public Double Anfangssoll_2 { get; set; }
        public Double Anfangshaben { get; set; }
        public Double Anfangshaben_2 { get; set; }

        // Bewegungen im laufenden Geschäftsjahr
        public Double Haben { get; set; }
        public Double Haben_2 { get; set; }
        /// <summary>
        /// The Stapelbuchung_ amounts are kept apart from Soll and Haben; AktuellerSaldoInfoText
        /// adds them to the balance only when asked to include them.
        /// </summary>
        public Double Stapelbuchung_Haben { get; set; }
        public Double Stapelbuchung_Haben_2 { get; set; }
        public Double Soll { get; set; }
        public Double Soll_2 { get; set; }
        public Double Stapelbuchung_Soll { get; set; }
        public Double Stapelbuchung_Soll_2 { get; set; }

        /// <summary>
        /// Firmenname is the third visible column in both grid and dropdown, after Kontonummer and
        /// Bezeichnung.
        /// </summary>
        [IsFeld(true),
        DisplayInDropdown(Columnname = "Firmenname", ColumnCaption = "Firmenname", Visible = true, VisibleIndex = 3),
        DisplayInGrid(Columnname = "Firmenname", ColumnCaption = "Firmenname", Visible = true, VisibleIndex = 3)]
        public String Firmenname { get; set; }

        [IsFeld(true),
        DisplayInGrid(Columnname = "Zusatz", ColumnCaption = "Zusatz", Visible = false, VisibleIndex = -1)]
        public String Zusatz { get; set; }

        [IsFeld(true),
        DisplayInGrid(Columnname = "Strasse", ColumnCaption = "Straße", Visible = true, VisibleIndex = 4)]
        public String Strasse { get; set; }

        [IsFeld(true),
        DisplayInGrid(Columnname = "Land", ColumnCaption = "Land", Visible = true, VisibleIndex = 5)]
        public String Land { get; set; }

        [IsFeld(true),
        DisplayInGrid(Columnname = "PLZ", ColumnCaption = "PLZ", Visible = true, VisibleIndex = 6)]
        public String PLZ { get; set; }

        [IsFeld(true),
        DisplayInGrid(Columnname = "Ort", ColumnCaption = "Ort", Visible = true, VisibleIndex = 7)]
        public String Ort { get; set; }

        [IsFeld(true),
        DisplayInGrid(Columnname = "EMailadresse", ColumnCaption = "E-Mailadresse", Visible = false, VisibleIndex = -1)]
        public String EMailadresse { get; set; }

        [IsFeld(true),
        DisplayInGrid(Columnname = "Telefon", ColumnCaption = "Telefon", Visible = false, VisibleIndex = -1)]
        public String Telefon { get; set; }

        [IsFeld(true),
        DisplayInGrid(Columnname = "Mobil", ColumnCaption = "Mobil", Visible = false, VisibleIndex = -1)]
        public String Mobil { get; set; }

        [IsFeld(true),
        DisplayInGrid(Columnname = "Fax", ColumnCaption = "Fax", Visible = false, VisibleIndex = -1)]
        public String Fax { get; set; }

        [IsFeld(true),
        DisplayInGrid(Columnname = "Anmerkung", ColumnCaption = "Anmerkung", Visible = false, VisibleIndex = -1)]
        public String Anmerkung { get; set; }

        /// <summary>
        /// Unlike the other grid columns, this one names its table explicitly.
        /// </summary>
        [IsFeld(true),
        DisplayInGrid(Tablename = "Konten", Columnname = "Ansprechpartner", ColumnCaption = "Ansprechpartner", Visible = false, VisibleIndex = -1)]
        public String Ansprechpartner { get; set; }

        /// <summary>
        /// Nullable link to Zahlungsziele. When it is greater than 0, tableViewData shows the
        /// payment term's days and discounts in place of the account's own Tage/Skonto values.
        /// </summary>
        [IsFeld(true)]
        public Int32? Zahlungszielnr { get; set; }
        /// <summary>
        /// Not a stored field. The grid fills it from the joined ZZBezeichnung column, and
        /// SerializeToJSON looks it up before serializing.
        /// </summary>
        [DisplayInGrid(Columnname = "ZZBezeichnung", ColumnCaption = "Zahlungsziel", Visible = false, VisibleIndex = -1)]
        public String ZahlungszielBezeichnung { get; set; }

        /// <summary>
        /// Nullable currency link. ValidateObject compares it with the stored value and refuses a
        /// change while open items exist, and it also requires it when Fremdwaehrung is set.
        /// </summary>
        [IsFeld(true)]
        public Int16? Waehrungennr { get; set; }
        /// <summary>
        /// Display-only ISO code. The grid gets it from the Waehrungen join, and SerializeToJSON
        /// loads it through LoadJoinedObject.
        /// </summary>
        [DisplayInGrid(Columnname = "WaehrungISOCode", ColumnCaption = "Fremdwährung", Visible = false, VisibleIndex = -1)]
        public String WaehrungISOCode { get; set; }

        /// <summary>
        /// The account's own payment terms. In the grid, tableViewData replaces all five of these
        /// with the Zahlungsziele values when Zahlungszielnr &gt; 0. Example: Tage1 = 10 on the
        /// account and a payment term with Tage1 = 30 shows 30.
        /// </summary>
        [IsFeld(true),
        DisplayInGrid(Columnname = "Tage1", ColumnCaption = "ZZ1 Tage", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 0, Visible = false, VisibleIndex = -1)]
        public Int32 Tage1 { get; set; }
        [IsFeld(true),
        DisplayInGrid(Columnname = "Skonto1", ColumnCaption = "ZZ1 Skonto", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2, Visible = false, VisibleIndex = -1)]
        public Double Skonto1 { get; set; }
        [IsFeld(true),
        DisplayInGrid(Columnname = "Tage2", ColumnCaption = "ZZ2 Tage", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 0, Visible = false, VisibleIndex = -1)]
        public Int32 Tage2 { get; set; }
        [IsFeld(true),
        DisplayInGrid(Columnname = "Skonto2", ColumnCaption = "ZZ2 Skonto", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2, Visible = false, VisibleIndex = -1)]
        public Double Skonto2 { get; set; }
        [IsFeld(true),
        DisplayInGrid(Columnname = "TageNetto", ColumnCaption = "Tage Netto", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 0, Visible = false, VisibleIndex = -1)]
        public Int32 TageNetto { get; set; }

        [IsFeld(true),
        DisplayInGrid(Columnname = "UID", ColumnCaption = "UID-Nummer", Visible = false, VisibleIndex = -1)]
        public String UID { get; set; }

        /// <summary>
        /// New debtors start with dunning allowed. The grid column name is lower-case, matching the
        /// column alias in tableViewData.
        /// </summary>
        [IsFeld(true),
        DisplayInGrid(Columnname = "mahnen", ColumnCaption = "Debitor darf gemahnt werden", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean, Visible = false, VisibleIndex = -1)]
        public Boolean Mahnen { get; set; } = true;

        /// <summary>
        /// When true, ValidateObject returns KeineWaehrung if Waehrungennr converts to 0.
        /// </summary>
        [IsFeld(true)]
        public Boolean Fremdwaehrung { get; set; }

        [IsFeld(true)]
        public Int32? ZessionsvermerkNr { get; set; }

        /// <summary>
        /// Nr of the collective account this debtor is posted to. ValidateObject rejects 0, and
        /// tableViewData joins Konten a second time on it to show that account's number.
        /// </summary>
        [IsFeld(true)]
        public Int32 DBKontoNr { get; set; }
        /// <summary>
        /// Display-only number of the collective account, from the Konten1 self-join in the grid or
        /// the lookup in SerializeToJSON.
        /// </summary>
        [DisplayInGrid(Columnname = "SammelkontoKontonummer", ColumnCaption = "Sammelkonto", Visible = false, VisibleIndex = -1)]
        public String Sammelkonto { get; set; }

        [IsFeld(true),
        DisplayInGrid(Columnname = "Kontoinhaber_Zeile1", ColumnCaption = "Kontoinhaber Zeile 1", Visible = false, VisibleIndex = -1)]
        public String Kontoinhaber_Zeile1 { get; set; }

        [IsFeld(true),
        DisplayInGrid(Columnname = "Kontoinhaber_Zeile2", ColumnCaption = "Kontoinhaber Zeile 2", Visible = false, VisibleIndex = -1)]
        public String Kontoinhaber_Zeile2 { get; set; }

        [IsFeld(true),
        DisplayInGrid(Columnname = "IBAN", ColumnCaption = "IBAN", Visible = false, VisibleIndex = -1)]
        public String IBAN { get; set; }

        [IsFeld(true),
        DisplayInGrid(Columnname = "Einzug", ColumnCaption = "Einzug", Visible = false, VisibleIndex = -1)]
        public Int16 Einzug { get; set; }

        /// <summary>
        /// historie writes this value as Datum into both history rows, so the archived row carries
        /// the time of the change that replaced it.
        /// </summary>
        [IsFeld(true),
        DisplayInGrid(Columnname = "geaendert_am", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date, ColumnCaption = "geändert am", Visible = true, VisibleIndex = 15)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime Geaendert_am { get; set; }
        [IsFeld(true),
        DisplayInGrid(Columnname = "geaendert_von", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, ColumnCaption = "geändert von", Visible = true, VisibleIndex = 16)]
        public String Geaendert_von { get; set; }

        /// <summary>
        /// Nullable link to Banken. The grid, historie and SerializeToJSON each resolve it to the
        /// bank's BIC.
        /// </summary>
        [IsFeld(true)]
        public Int32? Banknr { get; set; }
        [DisplayInGrid(Columnname = "BIC", ColumnCaption = "BIC", Visible = false, VisibleIndex = -1)]
        public string BIC { get; set; }

        [IsFeld(true)]
        public Int32? EinzugVerfahren { get; set; }

        [IsFeld(true),
        DisplayInGrid(Columnname = "Einmalkonto", ColumnCaption = "Einmalkonto", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public Boolean Einmalkonto { get; set; }

        [IsFeld(true),
        DisplayInGrid(Columnname = "Buchungssperre", ColumnCaption = "Gesperrt", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public Boolean Buchungssperre { get; set; }

        [IsFeld(true)]
        public Boolean KrediSachkonto { get; set; }

        /// <summary>
        /// Marked as a field for SQL Server only. Under SQL Server, every query here that can reach
        /// other clients' rows adds a Mandant filter, and under Access none does.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public Int32? Mandant { get; set; }

        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        [Obsolete("Wird nur verwendet damit im SQL Serverbetrieb nicht NULL in der Datenbank gespeichert wird")]
        public Boolean Zahllastkonto { get; set; }

        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        [Obsolete("Wird nur verwendet damit im SQL Serverbetrieb nicht NULL in der Datenbank gespeichert wird")]
        public Boolean Verrechnungskonto_FA { get; set; }

        /// <summary>
        /// Empty until LoadFromDB runs. It then holds the latest Belegdatum from Buchungen as a
        /// short date string, or "-" when the account has no bookings.
        /// </summary>
        private String _letzteBuchung = String.Empty;
        public String LetzteBuchung
        {
            get { return _letzteBuchung; }
        }
        /// <summary>
        /// Same as _letzteBuchung but for Stapel_Buchungen.
        /// </summary>
        private String _letzteStapelbuchung = String.Empty;
        public string LetzteStapelbuchung
        {
            get { return _letzteStapelbuchung; }
        }

        /// <summary>
        /// Read by LoadFromDB from MaxAusstandDebitoren and written by saveMaxAusstand. While it is
        /// null, saving leaves any stored row unchanged.
        /// </summary>
        public Double? MaxAusstand { get; set; }

        /// <summary>
        /// Picks the Kontensalden row that LoadFromDB reads balances from when the provider is not
        /// Access. Without a value, that path reads no balances at all.
        /// </summary>
        public Int32? Wirtschaftsjahr { get; set; }

        /// <summary>
        /// Set to true to make SaveToDB skip the history step; the account, companion row and
        /// MaxAusstand are still saved.
        /// </summary>
        public Boolean HistorieUnterdruecken { get; set; }

        /// <summary>
        /// Companion record keyed by KontoNr = Nr. It is saved and deleted together with the
        /// account in the same transaction.
        /// </summary>
        public cKonten_Zusatz Konten_Zusatz { get; set; }
        #endregion

        #region Validierung
        /// <summary>
        /// ValidateObject returns one of these values boxed as Object; OK means every check it runs
        /// has passed.
        /// </summary>
        public enum enValidation
        {
            OK,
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
        /// Runs the checks in a fixed order and returns at the first failure. Required texts come
        /// first, then the database checks (number taken for new records, currency change for
        /// loaded ones), then digits only, currency present and collective account set. A
        /// non-numeric Kontonummer therefore still triggers the database queries before it is
        /// rejected.
        /// </summary>
        public override Object ValidateObject()
        {
            //Prüfen ob eine Kontonummer vorhanden ist
            if (String.IsNullOrEmpty(this.Kontonummer))
            {
                return enValidation.KeineKontonummer;
            }

            if (String.IsNullOrEmpty(this.Bezeichnung))
            {
                return enValidation.KeineBezeichnung;
            }

            //Prüfen ob diese Kontonummer bereits vorhanden ist
            if (!this.Geladen)
            {
                // Only unloaded, new records are checked for duplicates. The count does not
                // exclude the record's own Nr, so a loaded record would always find itself.
                using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
                {
                    conn.Open();

                    String strsql = String.Empty;
                    // Access has no Mandant field, so only the SQL Server query limits the count
                    // to the current client.
                    if (this.Provider == cConnection.enProvider.Access)
                    {
                        strsql = "SELECT COUNT(Nr) FROM Konten " +
                            "WHERE Kontonummer=@Kontonummer";
                    }
                    else
                    {
                        strsql = "SELECT COUNT(Nr) FROM Konten " +
                            "WHERE Kontonummer=@Kontonummer " +
                            "AND Mandant=@Mandant";
                    }
                    using (cCommand cmd = new cCommand(strsql, conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Kontonummer", this.Kontonummer));
                        // The @Mandant parameter is added only for SQL Server, matching the
                        // placeholder that only the SQL Server text contains.
                        if (this.Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                        }

                        Int32 tmp = cHelper.VarToInt(cmd.ExecuteScalar());
                        if (tmp > 0)
                        {
                            return enValidation.KontonummerVorhanden;
                        }
                    }
                }
            }

            //Prüfen ob die gewählte Währung bearbeitet werden darf
            if (Geladen)
            {
                // Holds the currency number currently stored for this account, to compare with the
                // edited value.
                Int32 bestandeWaehrungsnr = 0;
                using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
                {
                    conn.Open();

                    using (cCommand cmd = new cCommand("SELECT Waehrungennr FROM Konten WHERE Nr=@Nr", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                        bestandeWaehrungsnr = cHelper.VarToInt(cmd.ExecuteScalar());
                    }

                    // Example: stored currency 1, edited to 2, and three Debitoren_OP rows for
                    // this Nr gives WaehrungAendernOPVorhanden. With no open items the change
                    // passes. If the currency is unchanged, no open-item query runs at all.
                    if (bestandeWaehrungsnr != cHelper.VarToInt(this.Waehrungennr))
                    {
                        //prüfen ob OP's für diese Konto bestehen
                        using (cCommand cmd = new cCommand("SELECT COUNT(Nr) FROM Debitoren_OP WHERE Kontonummer=@Nr", conn))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                            if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
                            {
                                return enValidation.WaehrungAendernOPVorhanden;
                            }
                        }
                    }
                }
            }

            //Kontonummer darf nicht alphanummerisch sein, es dürfen nur Ziffern vorhanden sein
            for (Int32 i = 0; i < this.Kontonummer.Length; i++)
            {
                // Checks one character at a time, so "20a01" fails at index 2. An empty number
                // never gets here because the first check already returned.
                if (!cHelper.IsNumeric(this.Kontonummer.Substring(i, 1)))
                {
                    return enValidation.KontonummerAlphanummerisch;
                }
            }

            // A foreign-currency account must name its currency; Fremdwaehrung with Waehrungennr
            // converting to 0 is rejected.
            if (this.Fremdwaehrung && cHelper.VarToInt(this.Waehrungennr) == 0)
            {
                return enValidation.KeineWaehrung;
            }

            // Every debtor needs a collective account; 0 means none has been chosen.
            if (DBKontoNr == 0)
            {
                return enValidation.KeinSammelkonto;
            }

            return enValidation.OK;
        }
        #endregion

        #region DB Actions
        /// <summary>
        /// Returns true without touching the database, whatever version is passed.
        /// </summary>
        public override Boolean UpdateDatabaseObject(cConnection conn, DbTransaction trans, Int32 version)
        {
            return true;
        }

        /// <summary>
        /// Runs the same query as TableView on a thread-pool task. It opens its own connection from
        /// ConnectionString, so it shares nothing with a caller's open connection.
        /// </summary>
        public async override System.Threading.Tasks.Task<DataTable> TableViewAsync(String where, String orderby, List<cParameter> parameter = null)
        {
            return await System.Threading.Tasks.Task.Run(() =>
            {
                return tableViewData(where, orderby, parameter);
            });
        }

        /// <summary>
        /// Synchronous form of the grid query; both public forms call tableViewData.
        /// </summary>
        public override DataTable TableView(String where, String orderby, List<cParameter> parameter = null)
        {
            return tableViewData(where, orderby, parameter);
        }

        /// <summary>
        /// Builds the grid query as text. The caller's where must begin with " WHERE " and orderby
        /// with " ORDER BY ", because both are appended verbatim. On SQL Server a Mandant condition
        /// is added, and then the debtor Sachkontoart condition is always added. Example on SQL
        /// Server with Mandant 5 and an empty where: "... WHERE Konten.Mandant=5 AND
        /// Konten.Sachkontoart = &lt;debtor value&gt;".
        /// </summary>
        private DataTable tableViewData(String where, String orderby, List<cParameter> parameter = null)
        {
            // The joins are nested in parentheses, the form Access requires for several joins in
            // one FROM. IIF takes the payment term's values when Zahlungszielnr > 0. For a NULL
            // Zahlungszielnr the comparison is not true, so the account's own values are shown.
            String strsql = "SELECT Konten.Nr, Konten.Kontonummer, Konten.Bezeichnung, Konten.Firmenname, Konten.Zusatz, Konten.Strasse, Konten.Land, Konten.PLZ, Konten.Ort, Konten.EMailadresse, Konten.Anmerkung, Konten.Telefon, Konten.Mobil, Konten.Fax, Konten.Ansprechpartner, Zahlungsziele.Bezeichnung AS ZZBezeichnung, Waehrungen.ISOCode AS WaehrungISOCode, Konten.mahnen, Konten.Einmalkonto, Konten.Einzug," +
                            "IIF(Konten.Zahlungszielnr > 0, Zahlungsziele.Tage1, Konten.Tage1) AS Tage1, IIF(Konten.Zahlungszielnr > 0, Zahlungsziele.Tage2, Konten.Tage2) AS Tage2, IIF(Konten.Zahlungszielnr > 0, Zahlungsziele.TageNetto, Konten.TageNetto) AS TageNetto, IIF(Konten.Zahlungszielnr > 0, Zahlungsziele.Skonto1, Konten.Skonto1) AS Skonto1, IIF(Konten.Zahlungszielnr > 0, Zahlungsziele.Skonto2, Konten.Skonto2) AS Skonto2, " +
                            "Konten.UID, Konten1.Kontonummer AS SammelkontoKontonummer, Konten.Kontoinhaber_Zeile1, Konten.Kontoinhaber_Zeile2, Konten.IBAN, Banken.BIC, Konten.geaendert_am, Konten.geaendert_von, Konten.Buchungssperre " +
                            "FROM ((((Konten LEFT JOIN Zahlungsziele ON Konten.Zahlungszielnr = Zahlungsziele.Nr) " +
                            "LEFT JOIN Waehrungen ON Konten.Waehrungennr = Waehrungen.Nr) " +
                            "LEFT JOIN Konten AS Konten1 ON Konten.DBKontoNr = Konten1.Nr) " +
                            "LEFT JOIN Banken ON Konten.Banknr = Banken.Nr)";

            // The table name is given as a prefix because Konten also appears as Konten1 in the
            // self-join, and an unqualified Mandant would be ambiguous.
            if (this.Provider == cConnection.enProvider.SQLServer)
            {
                if (String.IsNullOrEmpty(where))
                {
                    where = " WHERE " + this.Tabellenname + ".Mandant=" + this.Mandant.ToString();
                }
                else
                {
                    where = where + " AND " + this.Tabellenname + ".Mandant=" + this.Mandant.ToString();
                }
            }

            // Whether the condition goes after WHERE or AND depends on whether any where text
            // exists by now, including the Mandant text just added.
            if (!String.IsNullOrEmpty(where))
            {
                strsql = strsql + where + " AND Konten.Sachkontoart = " + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto);
            }
            else
            {
                strsql = strsql + " WHERE Konten.Sachkontoart=" + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto);
            }
            // Ordering is appended after all filters, so it must not contain further conditions.
            if (!String.IsNullOrEmpty(orderby))
            {
                strsql += orderby;
            }

            using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
            {
                using (cCommand cmd = new cCommand(strsql, conn))
                {
                    // Parameters named in the caller's where text are supplied through this list;
                    // the Mandant and Sachkontoart values are embedded as text instead.
                    if (parameter != null)
                    {
                        cmd.Parameters.AddRange(parameter);
                    }

                    using (cDataAdapter da = new cDataAdapter(cmd))
                    {
                        using (DataSet ds = new DataSet())
                        {
                            da.Fill(ds);
                            // Returns the single result table filled by the adapter.
                            return ds.Tables[0];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the grid query for just this record. Nr is an integer, so it goes into the where
        /// text as a plain numeric literal.
        /// </summary>
        public override DataTable RowView()
        {
            String where = " WHERE Konten.Nr=" + this.Nr.ToString();
            return TableView(where, String.Empty);
        }

        /// <summary>
        /// Opens a connection only if none is passed and closes only that one. The base field load
        /// runs first, then the companion row; the rest runs only if both succeed. Balances, last
        /// booking dates and MaxAusstand are then read on the same connection.
        /// </summary>
        public override Boolean LoadFromDB(cConnection conn, ListDictionary where)
        {
            Boolean createdConnection = false;
            if (conn == null)
            {
                conn = new cConnection(this.Provider, this.ConnectionString);
                conn.Open();
                createdConnection = true;
            }

            Boolean result = base.LoadFromDB(conn, where);

            if (result)
            {
                // A new companion object is created on every load, so no values from a previously
                // loaded account remain.
                this.Konten_Zusatz = new cKonten_Zusatz(this.ConnectionString, this.Provider);
                ListDictionary lst = new ListDictionary();
                lst.Add("KontoNr", this.Nr);
                // Whatever Konten_Zusatz.LoadFromDB returns becomes the overall result, and a
                // false result here skips the snapshot and all later reads.
                result = this.Konten_Zusatz.LoadFromDB(conn, lst);
            }
            if (result)
            {
                // The snapshot is taken right after the stored fields are loaded and before the
                // balances are read; checkHistorie compares only field values, not balances.
                this.debitorGeladen = (cDebitor)this.Clone();
                // Under Access the balances sit on the Konten row itself. Otherwise they come from
                // Kontensalden, one row per account and Wirtschaftsjahr.
                if (Provider == cConnection.enProvider.Access)
                {
                    String strsql = "SELECT Vorjahressoll, Vorjahressoll_2, Vorjahreshaben, Vorjahreshaben_2, Anfangssoll, Anfangssoll_2, Anfangshaben, Anfangshaben_2, Haben, Haben_2, Stapelbuchung_Haben, Stapelbuchung_Haben_2, Soll, Soll_2, Stapelbuchung_Soll, Stapelbuchung_Soll_2 FROM Konten WHERE Nr=@Nr";
                    using (cCommand cmd = new cCommand(strsql, conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", this.Nr));

                        DbDataReader rd = cmd.ExecuteReader();
                        // If no row is found, the balance properties keep their current values,
                        // which are the defaults for a freshly constructed object.
                        if (rd.HasRows)
                        {
                            rd.Read();
                            Vorjahressoll = cHelper.VarToDbl(rd["Vorjahressoll"]);
                            Vorjahressoll_2 = cHelper.VarToDbl(rd["Vorjahressoll_2"]);
                            Vorjahreshaben = cHelper.VarToDbl(rd["Vorjahreshaben"]);
                            Vorjahreshaben_2 = cHelper.VarToDbl(rd["Vorjahreshaben_2"]);

                            Anfangssoll = cHelper.VarToDbl(rd["Anfangssoll"]);
                            Anfangssoll_2 = cHelper.VarToDbl(rd["Anfangssoll_2"]);
                            Anfangshaben = cHelper.VarToDbl(rd["Anfangshaben"]);
                            Anfangshaben_2 = cHelper.VarToDbl(rd["Anfangshaben_2"]);

                            Haben = cHelper.VarToDbl(rd["Haben"]);
                            Haben_2 = cHelper.VarToDbl(rd["Haben_2"]);
                            Stapelbuchung_Haben = cHelper.VarToDbl(rd["Stapelbuchung_Haben"]);
                            Stapelbuchung_Haben_2 = cHelper.VarToDbl(rd["Stapelbuchung_Haben_2"]);
                            Soll = cHelper.VarToDbl(rd["Soll"]);
                            Soll_2 = cHelper.VarToDbl(rd["Soll_2"]);
                            Stapelbuchung_Soll = cHelper.VarToDbl(rd["Stapelbuchung_Soll"]);
                            Stapelbuchung_Soll_2 = cHelper.VarToDbl(rd["Stapelbuchung_Soll_2"]);
                        }

                        rd.Close();
                    }
                }
                else
                {
                    // Without a Wirtschaftsjahr the SQL Server path skips the balance query
                    // entirely.
                    if (this.Wirtschaftsjahr.HasValue)
                    {

                        String strsql = "SELECT Vorjahressoll, Vorjahressoll_2, Vorjahreshaben, Vorjahreshaben_2, Anfangssoll, Anfangssoll_2, Anfangshaben, Anfangshaben_2, Haben, Haben_2, Stapelbuchung_Haben, Stapelbuchung_Haben_2, Soll, Soll_2, Stapelbuchung_Soll, Stapelbuchung_Soll_2 FROM Kontensalden WHERE KontoNr=@Nr AND Wirtschaftsjahr=@Wirtschaftsjahr";
                        using (cCommand cmd = new cCommand(strsql, conn))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                            cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", this.Wirtschaftsjahr.Value));

                            DbDataReader rd = cmd.ExecuteReader();
                            if (rd.HasRows)
                            {
                                rd.Read();
                                Vorjahressoll = cHelper.VarToDbl(rd["Vorjahressoll"]);
                                Vorjahressoll_2 = cHelper.VarToDbl(rd["Vorjahressoll_2"]);
                                Vorjahreshaben = cHelper.VarToDbl(rd["Vorjahreshaben"]);
                                Vorjahreshaben_2 = cHelper.VarToDbl(rd["Vorjahreshaben_2"]);

                                Anfangssoll = cHelper.VarToDbl(rd["Anfangssoll"]);
                                Anfangssoll_2 = cHelper.VarToDbl(rd["Anfangssoll_2"]);
                                Anfangshaben = cHelper.VarToDbl(rd["Anfangshaben"]);
                                Anfangshaben_2 = cHelper.VarToDbl(rd["Anfangshaben_2"]);

                                Haben = cHelper.VarToDbl(rd["Haben"]);
                                Haben_2 = cHelper.VarToDbl(rd["Haben_2"]);
                                Stapelbuchung_Haben = cHelper.VarToDbl(rd["Stapelbuchung_Haben"]);
                                Stapelbuchung_Haben_2 = cHelper.VarToDbl(rd["Stapelbuchung_Haben_2"]);
                                Soll = cHelper.VarToDbl(rd["Soll"]);
                                Soll_2 = cHelper.VarToDbl(rd["Soll_2"]);
                                Stapelbuchung_Soll = cHelper.VarToDbl(rd["Stapelbuchung_Soll"]);
                                Stapelbuchung_Soll_2 = cHelper.VarToDbl(rd["Stapelbuchung_Soll_2"]);
                            }

                            rd.Close();
                        }
                    }
                }

                // TOP 1 with a descending sort returns the latest document date on which the
                // account appears on either side. ToShortDateString formats it with the current
                // culture's short date pattern.
                using (cCommand cmd = new cCommand("SELECT TOP 1 Belegdatum FROM Buchungen WHERE Sollkonto=@Sollkonto OR Habenkonto=@Habenkonto ORDER BY Belegdatum DESC", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Sollkonto", this.Nr));
                    cmd.Parameters.Add(new cParameter("@Habenkonto", this.Nr));

                    DbDataReader dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        dr.Read();
                        _letzteBuchung = cHelper.VarToDate(dr["Belegdatum"]).ToShortDateString();
                    }
                    else
                    {
                        _letzteBuchung = "-";
                    }

                    dr.Close();
                }

                // Same lookup as for Buchungen, against the batch booking table.
                using (cCommand cmd = new cCommand("SELECT TOP 1 Belegdatum FROM Stapel_Buchungen WHERE Sollkonto=@Sollkonto OR Habenkonto=@Habenkonto ORDER BY Belegdatum DESC", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Sollkonto", this.Nr));
                    cmd.Parameters.Add(new cParameter("@Habenkonto", this.Nr));

                    DbDataReader dr = cmd.ExecuteReader();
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

                // MaxAusstandDebitoren is keyed by DebitorenKonto = Nr. The scalar goes through
                // VarToDblNull into the nullable MaxAusstand.
                using (cCommand cmd = new cCommand("SELECT MaxAusstand FROM MaxAusstandDebitoren WHERE DebitorenKonto=@KontoNr", conn))
                {
                    cmd.Parameters.Add(new cParameter("@KontoNr", this.Nr));

                    MaxAusstand = cHelper.VarToDblNull(cmd.ExecuteScalar());
                }
            }

            // A connection passed in by the caller stays open; only one opened here is closed.
            if (createdConnection)
            {
                conn.Close();
                conn.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Saves the account, the companion row, MaxAusstand and history in one transaction that it
        /// starts itself on conn, in place of any transaction argument. Each step runs only if the
        /// previous one returned true. Any exception rolls back the transaction and is rethrown.
        /// </summary>
        public override Boolean SaveToDB(cConnection conn, DbTransaction transaction = null, Object gridview = null)
        {
            // Geladen is read before anything is written, so UpdateGridView receives the state
            // from before this save.
            Boolean geladen = this.Geladen;

            Boolean createdConnection = false;
            if (conn == null)
            {
                conn = new cConnection(this.Provider, this.ConnectionString);
                conn.Open();
                createdConnection = true;
            }

            using (transaction = conn.BeginTransaction())
            {
                try
                {
                    if (base.SaveToDB(conn, transaction))
                    {
                        // KontoNr is copied from Nr only after base.SaveToDB, so the companion row
                        // gets the Nr as it stands once the account row is written.
                        Konten_Zusatz.KontoNr = this.Nr;
                        if (Konten_Zusatz.SaveToDB(conn, transaction))
                        {
                            // MaxAusstand updaten
                            if (saveMaxAusstand(conn, transaction))
                            {
                                // Historie anlegen
                                if (!HistorieUnterdruecken)
                                {
                                    // History is written inside the same transaction, so its rows
                                    // are committed or rolled back together with the account.
                                    historie(conn, transaction);
                                }
                            }
                        }
                    }
                    transaction.Commit();
                    // The snapshot is refreshed only after the commit, so the next save compares
                    // against what was just stored.
                    this.debitorGeladen = (cDebitor)this.Clone();

                    if (gridview != null)
                    {
                        UpdateGridView(geladen, gridview);
                    }
                }
                catch (Exception exc)
                {
                    // After the rollback, the original exception is rethrown wrapped, with the
                    // same message and the original as inner exception.
                    transaction.Rollback();
                    throw new Exception(exc.Message, exc);
                }
                finally
                {
                    // Runs after commit or rollback. It closes only a connection this method
                    // opened itself.
                    if (createdConnection)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            // Every path that does not throw returns true.
            return true;
        }

        /// <summary>
        /// Ermittelt die nächste freie Kontonummer für Debitoren
        /// </summary>
        public String ErmittleNaechsteKontonummer()
        {
            try
            {
                // The highest number is found after converting the text to an integer, with CLNG
                // under Access and CAST elsewhere. As text, "9" would sort above "10".
                String strsql = String.Empty;
                if (Provider == cConnection.enProvider.Access)
                {
                    strsql = "SELECT MAX(CLNG(Kontonummer)) FROM Konten WHERE Sachkontoart=@Sachkontoart";
                }
                else
                {
                    strsql = "SELECT MAX(CAST(Kontonummer AS INT)) FROM Konten WHERE Sachkontoart=@Sachkontoart AND Mandant=@Mandant";
                }

                using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
                {
                    conn.Open();

                    using (cCommand cmd = new cCommand(strsql, conn))
                    {
                        // The Sachkontoart value is passed as the literal 11; on SQL Server the
                        // result is also limited to the current Mandant.
                        cmd.Parameters.Add(new cParameter("@Sachkontoart", 11));
                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                        }

                        Int32 maxKontonummer = cHelper.VarToInt(cmd.ExecuteScalar());
                        // When the maximum converts to 0, numbering starts at "20001". Otherwise
                        // it is the maximum plus one, for example 20457 gives "20458".
                        if (maxKontonummer == 0)
                        {
                            return "20001";
                        }
                        return (maxKontonummer + 1).ToString();
                    }
                }
            }
            catch
            {
                // Any exception, including a Kontonummer that cannot be converted to a number,
                // returns an empty string instead of a number.
                return String.Empty;
            }
        }

        /// <summary>
        /// Prüft ob eine Historie anzulegen ist, und macht dies gegebenenfalls
        /// </summary>
        private void historie(cConnection conn, DbTransaction transaction)
        {
            // With no snapshot there is nothing to compare with, so no history is written; this is
            // the case when the object was neither loaded nor saved earlier.
            if (this.debitorGeladen == null)
            {
                return;
            }

            // Only a change in one of the fields checked by checkHistorie leads to history rows.
            if (!checkHistorie())
            {
                return;
            }

            //Historie öffnen und prüfen ob bereits ein aktueller Datensatz für dieses Konto existiert, ansonsten einen neuen Datensatz anlegen
            String strsql = "SELECT * FROM Debi_Kredi_Historie WHERE Kontonummer=@Kontonummer AND DSAktuell=@DSAktuell";

            // The history rows are found by Kontonummer text and DSAktuell = true. The command
            // runs on the save transaction, as a command on a connection with a pending
            // transaction must.
            using (cCommand cmd = new cCommand(strsql, conn, transaction))
            {
                cmd.Parameters.Add(new cParameter("@Kontonummer", this.Kontonummer, cParameter.enDataType.Text, 50));
                cmd.Parameters.Add(new cParameter("@DSAktuell", true, cParameter.enDataType.Bool));

                using (cDataAdapter da = new cDataAdapter(cmd))
                {
                    // The command builder derives the insert and update commands that da.Update
                    // needs from this SELECT * query.
                    using (cCommandBuilder cb = new cCommandBuilder(da))
                    {
                        using (DataSet ds = new DataSet())
                        {
                            da.Fill(ds);

                            Boolean newRow = false;
                            DataRow dRow = null;
                            // An existing current row is overwritten in place with the new values.
                            // Otherwise a new current row is created. Either way, one row flagged
                            // DSAktuell = true holds the latest state.
                            if (ds.Tables[0].Rows.Count > 0)
                            {
                                dRow = ds.Tables[0].Rows[0];
                                newRow = false;
                            }
                            else
                            {
                                dRow = ds.Tables[0].NewRow();
                                newRow = true;
                            }

                            //Aktuelle Daten speichern
                            dRow["Datum"] = this.Geaendert_am;
                            dRow["Systembenutzer"] = this.Geaendert_von;
                            // The name of the machine doing the save is written into both rows.
                            dRow["Rechnername"] = Environment.MachineName;
                            dRow["Kontonummer"] = this.Kontonummer;
                            dRow["Bezeichnung"] = this.Bezeichnung;
                            dRow["Firmenname"] = this.Firmenname;
                            dRow["Zusatz"] = this.Zusatz;
                            dRow["Strasse"] = this.Strasse;
                            dRow["Land"] = this.Land;
                            dRow["PLZ"] = this.PLZ;
                            dRow["Ort"] = this.Ort;
                            dRow["EMailadresse"] = this.EMailadresse;
                            dRow["Telefon"] = this.Telefon;
                            dRow["Mobil"] = this.Mobil;
                            dRow["Fax"] = this.Fax;
                            dRow["Anmerkung"] = this.Anmerkung;
                            dRow["Ansprechpartner"] = this.Ansprechpartner;

                            // History stores readable texts rather than keys: the payment term
                            // name, the currency ISO code, the BIC and the collective account's
                            // number are looked up within the transaction.
                            if (Zahlungszielnr != null)
                            {
                                using (cCommand cmd2 = new cCommand("SELECT Bezeichnung FROM Zahlungsziele WHERE Nr=@Nr", conn, transaction))
                                {
                                    cmd2.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(Zahlungszielnr)));
                                    dRow["Zahlungsziel"] = cHelper.VarToString(cmd2.ExecuteScalar());
                                }
                            }
                            if (this.Waehrungennr != null)
                            {
                                using (cCommand cmd2 = new cCommand("SELECT ISOCode FROM Waehrungen WHERE Nr=@Nr", conn, transaction))
                                {
                                    cmd2.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(this.Waehrungennr)));
                                    dRow["Waehrung"] = cHelper.VarToString(cmd2.ExecuteScalar());
                                }
                            }
                            dRow["mahnen"] = this.Mahnen;
                            dRow["Tage1"] = this.Tage1;
                            dRow["Skonto1"] = this.Skonto1;
                            dRow["Tage2"] = this.Tage2;
                            dRow["Skonto2"] = this.Skonto2;
                            dRow["TageNetto"] = this.TageNetto;
                            dRow["UID"] = this.UID;
                            // The Bankbezeichnung column receives the bank's BIC.
                            if (this.Banknr != null)
                            {
                                using (cCommand cmd2 = new cCommand("SELECT BIC FROM Banken WHERE Nr=@Nr", conn, transaction))
                                {
                                    cmd2.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(this.Banknr)));
                                    dRow["Bankbezeichnung"] = cHelper.VarToString(cmd2.ExecuteScalar());
                                }
                            }
                            dRow["Buchungssperre"] = this.Buchungssperre;
                            using (cCommand cmd2 = new cCommand("SELECT Kontonummer FROM Konten WHERE Nr=@Nr", conn, transaction))
                            {
                                cmd2.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(this.DBKontoNr)));
                                dRow["Sammelkonto"] = cHelper.VarToString(cmd2.ExecuteScalar());
                            }

                            dRow["IsDebi"] = -1;
                            dRow["DSAktuell"] = true;

                            if (Provider == cConnection.enProvider.SQLServer)
                            {
                                dRow["Mandant"] = this.Mandant;
                            }

                            // Only a newly created row must be added; an existing row was changed
                            // in place and is already tracked for the update.
                            if (newRow)
                            {
                                ds.Tables[0].Rows.Add(dRow);
                            }

                            //jetzt die bisherigen Daten in einer neuen Zeile eintragen, aber auf nicht aktuell setzen
                            DataRow dRow2 = ds.Tables[0].NewRow();
                            dRow2["Datum"] = this.Geaendert_am;
                            dRow2["Systembenutzer"] = this.Geaendert_von;
                            dRow2["Rechnername"] = Environment.MachineName;
                            dRow2["Kontonummer"] = this.debitorGeladen.Kontonummer;
                            dRow2["Bezeichnung"] = this.debitorGeladen.Bezeichnung;
                            dRow2["Firmenname"] = this.debitorGeladen.Firmenname;
                            dRow2["Zusatz"] = this.debitorGeladen.Zusatz;
                            dRow2["Strasse"] = this.debitorGeladen.Strasse;
                            dRow2["Land"] = this.debitorGeladen.Land;
                            dRow2["PLZ"] = this.debitorGeladen.PLZ;
                            dRow2["Ort"] = this.debitorGeladen.Ort;
                            dRow2["EMailadresse"] = this.debitorGeladen.EMailadresse;
                            dRow2["Telefon"] = this.debitorGeladen.Telefon;
                            dRow2["Mobil"] = this.debitorGeladen.Mobil;
                            dRow2["Fax"] = this.debitorGeladen.Fax;
                            dRow2["Anmerkung"] = this.debitorGeladen.Anmerkung;
                            dRow2["Ansprechpartner"] = this.debitorGeladen.Ansprechpartner;

                            if (debitorGeladen.Zahlungszielnr != null)
                            {
                                using (cCommand cmd2 = new cCommand("SELECT Bezeichnung FROM Zahlungsziele WHERE Nr=@Nr", conn, transaction))
                                {
                                    cmd2.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(debitorGeladen.Zahlungszielnr)));
                                    dRow2["Zahlungsziel"] = cHelper.VarToString(cmd2.ExecuteScalar());
                                }
                            }
                            if (debitorGeladen.Waehrungennr != null)
                            {
                                using (cCommand cmd2 = new cCommand("SELECT ISOCode FROM Waehrungen WHERE Nr=@Nr", conn, transaction))
                                {
                                    cmd2.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(debitorGeladen.Waehrungennr)));
                                    dRow2["Waehrung"] = cHelper.VarToString(cmd2.ExecuteScalar());
                                }
                            }
                            dRow2["mahnen"] = this.debitorGeladen.Mahnen;
                            dRow2["Tage1"] = debitorGeladen.Tage1;
                            dRow2["Skonto1"] = debitorGeladen.Skonto1;
                            dRow2["Tage2"] = debitorGeladen.Tage2;
                            dRow2["Skonto2"] = debitorGeladen.Skonto2;
                            dRow2["TageNetto"] = debitorGeladen.TageNetto;
                            dRow2["UID"] = debitorGeladen.UID;
                            if (debitorGeladen.Banknr != null)
                            {
                                using (cCommand cmd2 = new cCommand("SELECT BIC FROM Banken WHERE Nr=@Nr", conn, transaction))
                                {
                                    cmd2.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(debitorGeladen.Banknr)));
                                    dRow2["Bankbezeichnung"] = cHelper.VarToString(cmd2.ExecuteScalar());
                                }
                            }
                            dRow2["Buchungssperre"] = debitorGeladen.Buchungssperre;
                            using (cCommand cmd2 = new cCommand("SELECT Kontonummer FROM Konten WHERE Nr=@Nr", conn, transaction))
                            {
                                cmd2.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(debitorGeladen.DBKontoNr)));
                                dRow2["Sammelkonto"] = cHelper.VarToString(cmd2.ExecuteScalar());
                            }

                            dRow2["IsDebi"] = -1;
                            dRow2["DSAktuell"] = false;
                            if (Provider == cConnection.enProvider.SQLServer)
                            {
                                // Both rows take Mandant from the current object, not from the
                                // snapshot.
                                dRow2["Mandant"] = this.Mandant;
                            }

                            ds.Tables[0].Rows.Add(dRow2);
                            // One Update call writes the changed or new current row and the
                            // archived row together.
                            da.Update(ds);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares the current values with the snapshot one field at a time and returns true at
        /// the first difference. Strings and nullable keys are normalised through VarToString or
        /// VarToInt first. IBAN, account holder lines, Einzug, Fremdwaehrung and the balances are
        /// not compared, so changing only those writes no history.
        /// </summary>
        private Boolean checkHistorie()
        {
            //Werte prüfen
            if (!cHelper.VarToString(this.debitorGeladen.Kontonummer).Equals(cHelper.VarToString(this.Kontonummer)))
            {
                return true;
            }
            if (!cHelper.VarToString(this.debitorGeladen.Bezeichnung).Equals(cHelper.VarToString(this.Bezeichnung)))
            {
                return true;
            }
            if (!cHelper.VarToString(this.debitorGeladen.Firmenname).Equals(cHelper.VarToString(this.Firmenname)))
            {
                return true;
            }
            if (!cHelper.VarToString(this.debitorGeladen.Zusatz).Equals(cHelper.VarToString(this.Zusatz)))
            {
                return true;
            }
            if (!cHelper.VarToString(this.debitorGeladen.Strasse).Equals(cHelper.VarToString(this.Strasse)))
            {
                return true;
            }
            if (!cHelper.VarToString(this.debitorGeladen.Land).Equals(cHelper.VarToString(this.Land)))
            {
                return true;
            }
            if (!cHelper.VarToString(this.debitorGeladen.PLZ).Equals(cHelper.VarToString(this.PLZ)))
            {
                return true;
            }
            if (!cHelper.VarToString(this.debitorGeladen.Ort).Equals(cHelper.VarToString(this.Ort)))
            {
                return true;
            }
            if (!cHelper.VarToString(this.debitorGeladen.EMailadresse).Equals(cHelper.VarToString(this.EMailadresse)))
            {
                return true;
            }
            if (!cHelper.VarToString(this.debitorGeladen.Telefon).Equals(cHelper.VarToString(this.Telefon)))
            {
                return true;
            }
            if (!cHelper.VarToString(this.debitorGeladen.Mobil).Equals(cHelper.VarToString(this.Mobil)))
            {
                return true;
            }
            if (!cHelper.VarToString(this.debitorGeladen.Fax).Equals(cHelper.VarToString(this.Fax)))
            {
                return true;
            }
            if (!cHelper.VarToString(this.debitorGeladen.Anmerkung).Equals(cHelper.VarToString(this.Anmerkung)))
            {
                return true;
            }
            if (!cHelper.VarToString(this.debitorGeladen.Ansprechpartner).Equals(cHelper.VarToString(this.Ansprechpartner)))
            {
                return true;
            }
            if (cHelper.VarToInt(this.debitorGeladen.Zahlungszielnr) != cHelper.VarToInt(this.Zahlungszielnr))
            {
                return true;
            }
            if (cHelper.VarToInt(this.debitorGeladen.Waehrungennr) != cHelper.VarToInt(this.Waehrungennr))
            {
                return true;
            }
            if (this.debitorGeladen.Mahnen != this.Mahnen)
            {
                return true;
            }
            if (this.debitorGeladen.Tage1 != this.Tage1)
            {
                return true;
            }
            if (this.debitorGeladen.Skonto1 != this.Skonto1)
            {
                return true;
            }
            if (this.debitorGeladen.Tage2 != this.Tage2)
            {
                return true;
            }
            if (this.debitorGeladen.Skonto2 != this.Skonto2)
            {
                return true;
            }
            if (this.debitorGeladen.TageNetto != this.TageNetto)
            {
                return true;
            }
            // Unlike the other texts, UID is compared directly, without VarToString.
            if (this.debitorGeladen.UID != this.UID)
            {
                return true;
            }
            if (cHelper.VarToInt(this.debitorGeladen.Banknr) != cHelper.VarToInt(this.Banknr))
            {
                return true;
            }
            if (this.debitorGeladen.Buchungssperre != this.Buchungssperre)
            {
                return true;
            }
            if (this.debitorGeladen.DBKontoNr != this.DBKontoNr)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes MaxAusstand as update-then-insert. If no row exists for this Nr, the UPDATE
        /// affects 0 rows and an INSERT follows. Example: the first save with 5000 inserts a row,
        /// and later saves update it. It returns true on every path that does not throw.
        /// </summary>
        private Boolean saveMaxAusstand(cConnection conn, DbTransaction transaction)
        {
            Int32 anz = 0;
            if (this.MaxAusstand == null)
            {
                return true;
            }

            using (cCommand cmd = new cCommand("UPDATE MaxAusstandDebitoren SET MaxAusstand=@MaxAusstand WHERE DebitorenKonto=@KontoNr", conn, transaction))
            {
                cmd.Parameters.Add(new cParameter("@MaxAusstand", this.MaxAusstand));
                cmd.Parameters.Add(new cParameter("@KontoNr", this.Nr));

                anz = cmd.ExecuteNonQuery();
            }

            if (anz == 0)
            {
                using (cCommand cmd = new cCommand("INSERT INTO MaxAusstandDebitoren(DebitorenKonto, MaxAusstand) VALUES (@KontoNr, @MaxAusstand)", conn, transaction))
                {
                    cmd.Parameters.Add(new cParameter("@KontoNr", this.Nr));
                    cmd.Parameters.Add(new cParameter("@MaxAusstand", this.MaxAusstand));

                    anz = cmd.ExecuteNonQuery();
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes in its own transaction on conn: first the account through the base class, then
        /// its Konten_Zusatz and MaxAusstandDebitoren rows, both keyed by Nr. Any exception rolls
        /// back all three and is rethrown wrapped.
        /// </summary>
        public override Boolean DeleteFromDB(cConnection conn, DbTransaction transaction = null)
        {
            Boolean createdConnection = false;
            if (conn == null)
            {
                conn = new cConnection(this.Provider, this.ConnectionString);
                conn.Open();
                createdConnection = true;
            }
            String strsql = String.Empty;

            using (transaction = conn.BeginTransaction())
            {
                try
                {
                    base.DeleteFromDB(conn, transaction);

                    using (cCommand cmd = new cCommand("DELETE FROM Konten_Zusatz WHERE KontoNr=@KontoNr", conn, transaction))
                    {
                        cmd.Parameters.Add(new cParameter("@KontoNr", this.Nr));
                        cmd.ExecuteNonQuery();
                    }
                    using (cCommand cmd = new cCommand("DELETE FROM MaxAusstandDebitoren WHERE DebitorenKonto=@KontoNr", conn, transaction))
                    {
                        cmd.Parameters.Add(new cParameter("@KontoNr", this.Nr));
                        cmd.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }
                catch (Exception exc)
                {
                    transaction.Rollback();
                    throw new Exception(exc.Message, exc);
                }
                finally
                {
                    if (createdConnection)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Balance = (Anfangssoll - Anfangshaben) + (Soll - Haben), plus the batch amounts if
        /// requested, rounded to 2 places. It is shown as a positive amount with " H" when negative
        /// and " S" otherwise. Example: 100 - 0 + 250.5 - 400 = -49.5 gives "49.50 H", with the
        /// current culture's separators.
        /// </summary>
        public String AktuellerSaldoInfoText(Boolean inklStapelbuchungen)
        {
            Double saldo = cHelper.Round((Anfangssoll - Anfangshaben) + (Soll - Haben), 2);
            if (inklStapelbuchungen)
            {
                saldo = cHelper.Round(saldo + (Stapelbuchung_Soll - Stapelbuchung_Haben), 2);
            }

            String result = String.Format("{0:n2}", Math.Abs(saldo)) + (saldo < 0 ? " H" : " S");

            return result;
        }

        /// <summary>
        /// Schreibt die im angegebenen Debitoren-/Kreditorenkonto hinterlegte UID Nummer in alle Buchungen
        /// </summary>
        public String UIDNummerInBuchungenUebernehmen(cConnection conn, Int32 nr)
        {
            // Uses the caller's connection without opening it and without a transaction, so an
            // update to Buchungen stays in place even if the later Stapel_Buchungen update fails.
            String uid = String.Empty;
            String kontonummer = String.Empty;

            using (cCommand cmd = new cCommand("SELECT Kontonummer, UID FROM Konten WHERE Nr=@Nr", conn))
            {
                cmd.Parameters.Add(new cParameter("@Nr", nr));

                DataTable dt = new DataTable();
                DbDataReader rd = cmd.ExecuteReader();
                dt.Load(rd);
                rd.Close();

                // If no Konten row has this Nr, Rows[0] throws before the UID check.
                uid = cHelper.VarToString(dt.Rows[0]["UID"]);
                kontonummer = cHelper.VarToString(dt.Rows[0]["Kontonummer"]);

                if (String.IsNullOrEmpty(uid))
                {
                    // This exception is raised outside the try below, so its message reaches the
                    // caller unwrapped.
                    throw new Exception("Für das Konto " + kontonummer + " ist keine UID Nummer hinterlegt");
                }
            }
            try
            {
                // The UID is written to every booking where the account appears as Sollkonto or
                // Habenkonto, then the same is done in the batch table.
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

                return "Konto " + kontonummer + " Buchungsdaten wurden erfolgreich aktualisiert";
            }
            catch (Exception exc)
            {
                // The new exception carries the account number and the original message text.
                throw new Exception("Fehler beim Aktualisieren der Buchungsdaten für die Kontonummer " + kontonummer + " Fehler: " + exc.Message);
            }
        }

        /// <summary>
        /// Alle Daten aus aktuellem Debitorenkonto in ein Kreditorenkonto übernehmen und neues Kreditorenkonto speichern
        /// </summary>
        public cKreditor ErstelleKreditorAusDebitor(String neueKontonummer)
        {
            // Copies address, contact, bank and currency data into a new creditor. The Tage/Skonto
            // payment terms and Zahlungszielnr, Mahnen and Einzug are not copied. Sachkontoart is
            // set to 12, Geaendert_am to the current time, and Mandant is taken over.
            cKreditor k = new cKreditor(this.ConnectionString, this.Provider);
            k.Kontonummer = neueKontonummer;
            k.Firmenname = this.Firmenname;
            k.Bezeichnung = this.Bezeichnung;
            k.Ansprechpartner = this.Ansprechpartner;
            k.Strasse = this.Strasse;
            k.Land = this.Land;
            k.PLZ = this.PLZ;
            k.Ort = this.Ort;
            k.EMailadresse = this.EMailadresse;
            k.UID = this.UID;
            k.Telefon = this.Telefon;
            k.Mobil = this.Mobil;
            k.Fax = this.Fax;
            k.Anmerkung = this.Anmerkung;
            k.IBAN = this.IBAN;
            k.Banknr = this.Banknr;
            k.Kontoinhaber_Zeile1 = this.Kontoinhaber_Zeile1;
            k.Kontoinhaber_Zeile2 = this.Kontoinhaber_Zeile2;
            k.Fremdwaehrung = this.Fremdwaehrung;
            k.Waehrungennr = this.Waehrungennr;

            k.Sachkontoart = 12;
            k.Geaendert_am = DateTime.Now;
            k.Geaendert_von = this.Geaendert_von;
            k.Mandant = this.Mandant;

            Int32 dbnr = 0;
            using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();
                String strsql = String.Empty;

                if (Provider == cConnection.enProvider.Access)
                {
                    // The creditor's collective account is the first Konten row with Sachkontoart
                    // 14 (on SQL Server, within the current Mandant).
                    strsql = "SELECT TOP 1 Nr FROM Konten WHERE Sachkontoart=@Sachkontoart";
                }
                else
                {
                    strsql = "SELECT TOP 1 Nr FROM Konten WHERE Sachkontoart=@Sachkontoart AND Mandant=@Mandant";
                }
                using (cCommand cmd = new cCommand(strsql, conn))
                {
                    cmd.Parameters.Add(new cParameter("@Sachkontoart", 14));
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                    }

                    dbnr = cHelper.VarToInt(cmd.ExecuteScalar());
                }
            }

            // Without such an account nothing is saved and an exception is thrown, so no creditor
            // is created without a collective account.
            if (dbnr == 0)
            {
                throw new Exception("Es konnte kein Sammelkonto für das Erstellen des Kreditors ermittelt werden!");
            }

            k.DBKontoNr = dbnr;

            // The creditor is saved by its own SaveToDB with no connection passed; ValidateObject
            // is not called here.
            k.SaveToDB(null);

            return k;
        }

        /// <summary>
        /// Ermittelt das als "Standard" definierte Zahlungsziel in der Datenbank und setzt dieses als Standard für dieses Debitorenkonto
        /// </summary>
        public Int32? StandardzahlungszielSetzen()
        {
            // Asks cZahlungsziel for the Nr of the rows flagged StandardDebitor, within the
            // current Mandant on SQL Server, and takes the first one. With no match,
            // Zahlungszielnr is set to null, which clears any earlier choice, and null is
            // returned.
            ListDictionary lst = new ListDictionary();
            lst.Add("StandardDebitor", true);
            if (Provider == cConnection.enProvider.SQLServer)
            {
                lst.Add("Mandant", this.Mandant);
            }

            DataTable dt = new cZahlungsziel(this.ConnectionString, this.Provider).ErmittleTabellenWerte(lst, new String[] { "Nr" });
            Int32? result = null;
            if (dt.Rows.Count > 0)
            {
                result = cHelper.VartoIntNull(dt.Rows[0]["Nr"]);
            }
            Zahlungszielnr = result;
            return result;
        }

        /// <summary>
        /// Fills the display-only properties (WaehrungISOCode, Sammelkonto, BIC,
        /// ZahlungszielBezeichnung) before the base serializer runs, since they are not stored
        /// fields. Each lookup runs only when its key is non-zero; otherwise the property keeps
        /// whatever value it had.
        /// </summary>
        public override String SerializeToJSON()
        {
            using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();

                if (cHelper.VarToShort(this.Waehrungennr) != 0)
                {
                    // LoadJoinedObject follows Waehrungennr to Waehrungen.Nr, and the result is
                    // cast to cWaehrung to read its ISO code.
                    cWaehrung w = (cWaehrung)this.LoadJoinedObject(conn, "Waehrungennr", "Nr", typeof(cWaehrung));
                    this.WaehrungISOCode = w.ISOCode;
                }
                if (DBKontoNr != 0)
                {
                    using (cCommand cmd = new cCommand("SELECT Kontonummer FROM Konten WHERE Nr=@Nr", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", this.DBKontoNr));
                        this.Sammelkonto = cHelper.VarToString(cmd.ExecuteScalar());
                    }
                }
                if (cHelper.VarToInt(Banknr) != 0)
                {
                    using (cCommand cmd = new cCommand("SELECT BIC FROM Banken WHERE Nr=@Nr", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", this.Banknr));
                        this.BIC = cHelper.VarToString(cmd.ExecuteScalar());
                    }
                }
                if (cHelper.VarToInt(this.Zahlungszielnr) != 0)
                {
                    using (cCommand cmd = new cCommand("SELECT Bezeichnung FROM Zahlungsziele WHERE Nr=@Nr", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", this.Zahlungszielnr));
                        this.ZahlungszielBezeichnung = cHelper.VarToString(cmd.ExecuteScalar());
                    }
                }
            }

            // The base serializer runs after the connection is closed, once all lookups are done.
            return base.SerializeToJSON();
        }
        #endregion
    }
}
