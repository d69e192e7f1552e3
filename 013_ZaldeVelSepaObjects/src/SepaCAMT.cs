using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace ZaldeVel.SepaObjects
{
    /// <summary>
    /// COM-visible entry point that reads a camt.054 notification file (debit/credit notices)
    /// into one SepaCMT54Message per transaction; the twin of SepaCAMT053.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SepaCAMT
    {
        [System.Runtime.InteropServices.ComVisible(true)]
        [System.Runtime.InteropServices.DispId(49)]
        public SepaCMT54Message[] ReadFileCAMT54_RB60(string camtFile)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(camtFile);

            XmlElement root = doc.DocumentElement;
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("ab", root.NamespaceURI);

            List<SepaCMT54Message> result = new List<SepaCMT54Message>();

            foreach (XmlNode ntfctn in root.SelectNodes("ab:BkToCstmrDbtCdtNtfctn/ab:Ntfctn", ns))
            {
                XmlNode acct = ntfctn.SelectSingleNode("ab:Acct", ns);

                foreach (XmlNode ntry in ntfctn.SelectNodes("ab:Ntry", ns))
                {
                    // Incoming payments (CRDT) name the payer as debtor, outgoing ones the payee as creditor
                    string party = Text(ntry, "ab:CdtDbtInd", ns) == "DBIT" ? "Cdtr" : "Dbtr";

                    XmlNodeList details = ntry.SelectNodes("ab:NtryDtls/ab:TxDtls", ns);
                    List<XmlNode> txList = new List<XmlNode>();
                    foreach (XmlNode tx in details)
                    {
                        txList.Add(tx);
                    }
                    if (txList.Count == 0)
                    {
                        txList.Add(null);
                    }

                    foreach (XmlNode tx in txList)
                    {
                        SepaCMT54Message msg = new SepaCMT54Message();

                        if (acct != null)
                        {
                            msg.AccountOwnerName = Text(acct, "ab:Ownr/ab:Nm", ns);
                            msg.AccountOwnerIBAN = Text(acct, "ab:Id/ab:IBAN", ns);
                            msg.AccountOwnerBIC = Text(acct, "ab:Svcr/ab:FinInstnId/ab:BIC", ns) ?? Text(acct, "ab:Svcr/ab:FinInstnId/ab:BICFI", ns);
                        }

                        XmlNode amt = (tx == null ? null : tx.SelectSingleNode("ab:AmtDtls/ab:TxAmt/ab:Amt", ns)) ?? ntry.SelectSingleNode("ab:Amt", ns);
                        if (amt != null)
                        {
                            msg.Amount = double.Parse(amt.InnerText, CultureInfo.InvariantCulture);
                            XmlAttribute ccy = amt.Attributes["Ccy"];
                            msg.Currency = (ccy == null ? null : ccy.Value);
                        }

                        string date = Text(ntry, "ab:BookgDt/ab:Dt", ns) ?? Text(ntry, "ab:BookgDt/ab:DtTm", ns);
                        if (date != null)
                        {
                            msg.BookingDate = DateTime.Parse(date, CultureInfo.InvariantCulture);
                        }
                        date = Text(ntry, "ab:ValDt/ab:Dt", ns) ?? Text(ntry, "ab:ValDt/ab:DtTm", ns);
                        if (date != null)
                        {
                            msg.ValueDate = DateTime.Parse(date, CultureInfo.InvariantCulture);
                        }

                        msg.PaymentId = Text(ntry, "ab:AcctSvcrRef", ns);
                        msg.RemittanceInformation = Text(ntry, "ab:AddtlNtryInf", ns);

                        if (tx != null)
                        {
                            // The bank's reference of the single transaction identifies it best
                            msg.PaymentId = Text(tx, "ab:Refs/ab:AcctSvcrRef", ns) ?? Text(tx, "ab:Refs/ab:TxId", ns) ?? msg.PaymentId;

                            msg.PaymentIdentification = Text(tx, "ab:Refs/ab:EndToEndId", ns);
                            if (string.IsNullOrEmpty(msg.PaymentIdentification) || msg.PaymentIdentification == "NOTPROVIDED")
                            {
                                msg.PaymentIdentification = Text(tx, "ab:RmtInf/ab:Strd/ab:CdtrRefInf/ab:Ref", ns) ?? msg.PaymentIdentification;
                            }
                            msg.RemittanceInformation = Text(tx, "ab:RmtInf/ab:Ustrd", ns) ?? msg.RemittanceInformation;

                            msg.PaymentAccountName = Text(tx, "ab:RltdPties/ab:" + party + "/ab:Nm", ns);
                            msg.PaymentAccountIBAN = Text(tx, "ab:RltdPties/ab:" + party + "Acct/ab:Id/ab:IBAN", ns);
                            msg.PaymentAccountBankAccountNumber = Text(tx, "ab:RltdPties/ab:" + party + "Acct/ab:Id/ab:Othr/ab:Id", ns);
                            msg.PaymentAccountCountry = Text(tx, "ab:RltdPties/ab:" + party + "/ab:PstlAdr/ab:Ctry", ns);
                            XmlNodeList adrLines = tx.SelectNodes("ab:RltdPties/ab:" + party + "/ab:PstlAdr/ab:AdrLine", ns);
                            if (adrLines.Count > 0)
                            {
                                msg.PaymentAccountAdressLine1 = adrLines[0].InnerText;
                            }
                            if (adrLines.Count > 1)
                            {
                                msg.PaymentAccountAdressLine2 = adrLines[1].InnerText;
                            }
                            msg.PaymentAccountBIC = Text(tx, "ab:RltdAgts/ab:" + party + "Agt/ab:FinInstnId/ab:BIC", ns) ?? Text(tx, "ab:RltdAgts/ab:" + party + "Agt/ab:FinInstnId/ab:BICFI", ns);
                            msg.PaymentAccountNationalBIC = Text(tx, "ab:RltdAgts/ab:" + party + "Agt/ab:FinInstnId/ab:ClrSysMmbId/ab:MmbId", ns);
                        }

                        result.Add(msg);
                    }
                }
            }

            return result.ToArray();
        }

        private static string Text(XmlNode parent, string xpath, XmlNamespaceManager ns)
        {
            XmlNode node = parent.SelectSingleNode(xpath, ns);
            return (node == null ? null : node.InnerText);
        }
    }
}
