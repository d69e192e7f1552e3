/*
 * Reads a Hogast XML invoice file into a transaction object that holds one supplier and an array
 * of invoices, each with its item lines. ReadHogastFile first loads the file as an XmlDocument
 * only to check the root element, then reads the same file again into a DataSet. The DataSet
 * tables named Transaction, Address, Document and Item supply the values. The supplier is the
 * Address row whose AddressReference equals the transaction's SenderAddress, and items are
 * attached to an invoice through the Document_ID value they share with its Document row. The other
 * types are property holders filled by this method.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace PribeRel.HOGAST
{
    public sealed class cHogastLieferant
    {
        public string LieferantName { get; set; }
        public string Strasse { get; set; }
        public string PLZ { get; set; }
        public string Stadt { get; set; }
        public string Land { get; set; }
        public string UIDNummer { get; set; }
    }

    public sealed class cHogastRechnungsposition
    {
        public DateTime Bestelldatum { get; set; }
        public DateTime Lieferdatum { get; set; }
        public DateTime Liefernotiz { get; set; }
        public double Anzahl { get; set; }
        public string Einheit { get; set; }
        public string Artikelname { get; set; }
        public double Preis { get; set; }
        public double Basispreis { get; set; }
        public double Steuer { get; set; }
        public double Positionssumme { get; set; }
        public string Liefertext { get; set; }
    }

    /// <summary>
    /// One Document row of the file; Rechnungspositionen holds only the Item rows whose Document_ID
    /// matches this document, after the optional zero-price filter.
    /// </summary>
    public sealed class cHogastRechnung
    {
        public string Rechnungsnummer { get; set; }
        public DateTime Rechnungsdatum { get; set; }
        public double Gesamtsumme { get; set; }
        public int ZahlungszielTage { get; set; }
        public int NettozahlungszielTage { get; set; }
        public double Skonto { get; set; }
        /// <summary>
        /// Returns the highest index of Rechnungspositionen, one less than its length: three
        /// positions give 2, an empty array gives -1.
        /// </summary>
        public int UboundHogastRechnung()
        {
            return Rechnungspositionen.GetUpperBound(0);
        }
        public cHogastRechnungsposition[] Rechnungspositionen { get; set; }
    }
    public sealed class cHogastTransaction
    {
        public cHogastLieferant Lieferant { get; set; }
        public cHogastRechnung[] Rechnungen { get; set; }
    }
    public sealed class cHogast
    {
        /// <summary>
        /// Returns null and sets pError when the root element is not Transaction, and leaves pError
        /// untouched otherwise. Lieferant stays null when no Address row matches, and Rechnungen
        /// stays null when the file has no Document table.
        /// </summary>
        public cHogastTransaction ReadHogastFile(string pFile, bool pIgnoreNullPositions, ref string pError)
        {
            cHogastTransaction ht = new cHogastTransaction();

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the file are not fetched
            // while loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(pFile);

            // The path is relative to the document node, so this matches only a root element named
            // Transaction.
            if (xmlDoc.SelectSingleNode("Transaction") == null)
            {
                pError = "Die ausgewählte Datei ist keine korrekte Hogast XML Rechnung";
                return null;
            }

            DataSet ds = new DataSet();
            // The file is parsed a second time; the DataSet builds tables per element name, and
            // the lookups below address them by those names.
            ds.ReadXml(pFile);

            DataTable dt = ds.Tables["Transaction"];
            if (dt != null)
            {
                // Only the first Transaction row is used; its SenderAddress selects the supplier
                // address.
                int abs_ref = cHelper.VarToInt(dt.Rows[0]["SenderAddress"]);

                #region Lieferantendaten
                DataTable dta = ds.Tables["Address"];
                if (dta != null)
                {
                    //Suchen, welchen Datensatz wir benötigen
                    dta.DefaultView.RowFilter = "AddressReference=" + abs_ref.ToString();

                    // When several Address rows share the reference, the first row in the view is
                    // taken.
                    if (dta.DefaultView.Count > 0)
                    {
                        DataRow dr = dta.DefaultView[0].Row;
                        cHogastLieferant hl = new cHogastLieferant();
                        hl.LieferantName = cHelper.VarToString(dr["Name"]);
                        hl.Land = cHelper.VarToString(dr["Country"]);
                        hl.PLZ = cHelper.VarToString(dr["ZIP"]);
                        hl.Stadt = cHelper.VarToString(dr["City"]);
                        hl.Strasse = cHelper.VarToString(dr["Street"]);
                        hl.UIDNummer = cHelper.VarToString(dr["VATNumber"]);
                        ht.Lieferant = hl;
                    }
                }
                #endregion
            }

            #region Rechnungsdaten
            DataTable dtd = ds.Tables["Document"];
            if (dtd != null)
            {
                List<cHogastRechnung> hogRe = new List<cHogastRechnung>();
                foreach (DataRow dr in dtd.Rows)
                {
                    cHogastRechnung r = new cHogastRechnung();
                    r.Gesamtsumme = cHelper.VarToDbl(dr["TotalSum"]);
                    r.Rechnungsdatum = cHelper.VarToDate(dr["InvoiceDate"]);
                    r.Rechnungsnummer = cHelper.VarToString(dr["Number"]);
                    // These three columns are optional in the file; when absent, the properties
                    // keep their default of 0.
                    if (dtd.Columns["CashDiscountDays"] != null)
                        r.ZahlungszielTage = cHelper.VarToInt(dr["CashDiscountDays"]);
                    if (dtd.Columns["NetDays"] != null)
                        r.NettozahlungszielTage = cHelper.VarToInt(dr["NetDays"]);
                    if (dtd.Columns["CashDiscount"] != null)
                        r.Skonto = cHelper.VarToDbl(dr["CashDiscount"]);

                    DataView poView = new DataView(ds.Tables["Item"]);
                    poView.RowFilter = "Document_ID = " + cHelper.VarToString(dr["Document_ID"]);

                    List<cHogastRechnungsposition> rPos = new List<cHogastRechnungsposition>();
                    foreach (DataRowView drv in poView)
                    {
                        cHogastRechnungsposition rp = new cHogastRechnungsposition();
                        rp.Anzahl = cHelper.VarToDbl(drv["Amount"]);
                        rp.Basispreis = cHelper.VarToDbl(drv["PriceBase"]);
                        rp.Bestelldatum = cHelper.VarToDate(drv["OrderDate"]);
                        rp.Einheit = cHelper.VarToString(drv["Unit"]);
                        rp.Artikelname = cHelper.VarToString(drv["Name"]);
                        rp.Liefertext = cHelper.VarToString(drv["DeliveryNote"]);
                        rp.Positionssumme = cHelper.VarToDbl(drv["PositionSum"]);
                        rp.Preis = cHelper.VarToDbl(drv["Price"]);
                        rp.Steuer = cHelper.VarToDbl(drv["VAT"]);

                        // A zero-price item is skipped only when zero positions are to be ignored;
                        // item prices of 5.0, 0.0 and 2.5 keep two items.
                        if (pIgnoreNullPositions)
                        {
                            if (rp.Preis != 0d)
                                rPos.Add(rp);
                        }
                        else
                            rPos.Add(rp);
                    }

                    cHogastRechnungsposition[] pos = rPos.ToArray();
                    r.Rechnungspositionen = pos;

                    // This filter looks only at Gesamtsumme, so an invoice with a non-zero total
                    // is kept with an empty array even if all its items were dropped.
                    if (pIgnoreNullPositions)
                    {
                        if (r.Gesamtsumme != 0d)
                            hogRe.Add(r);
                    }
                    else
                        hogRe.Add(r);
                }
                cHogastRechnung[] re = hogRe.ToArray();
                ht.Rechnungen = re;
            }
            #endregion

            return ht;
        }
    }
}
