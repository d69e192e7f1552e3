/*
 * Reads an ISO 20022 camt.053 statement file into a SepaAccountStatement with one SepaCMT53Message
 * per Stmt element. Each message gets a SepaCAMT53Account, which carries the opening and closing
 * balances, and an array of SepaCAMT53BookingLine entries, each holding at least one
 * SepaCAMT53BookingLineDetail. A missing file, root element or BkToCstmrStmt element returns null
 * with a German text in errMessage. Malformed XML, dates or amounts raise exceptions from
 * XmlDocument.Load, DateTime.Parse or double.Parse that reach the caller. Absent optional elements
 * leave defaults: null strings, 0 amounts and DateTime.MinValue dates.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace ZaldeVel.SepaObjects
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SepaCAMT053
	{

        [System.Runtime.InteropServices.ComVisible(true)]
		[System.Runtime.InteropServices.DispId(46)]
        public SepaAccountStatement ReadFileCAMT53_RB60(string camtFile, ref string errMessage)
        {
            // File.Exists also returns false for a null, empty or inaccessible path, so those
            // cases get the same message instead of an exception from Load.
            if (!File.Exists(camtFile))
            {
                errMessage = "Die angegebene Datei kann nicht gefunden werden!";
                return null;
            }

            XmlDocument doc = new XmlDocument();
            // With no resolver the loader does not fetch external DTDs or entities referenced by
            // the file.
            doc.XmlResolver = null;
            doc.Load(camtFile);

            XmlElement root = doc.DocumentElement;

            if (root == null)
            {
                errMessage = "Die angegebene Datei ist keine gültige CAMT053 Datei!";
                return null;
            }

            XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(doc.NameTable);
            // Every query below uses prefix ab bound to the root element's own namespace URI, so
            // no camt.053 version is hard-coded; elements in any other namespace do not match and
            // read as absent.
            xmlnsManager.AddNamespace("ab", root.NamespaceURI);

            SepaAccountStatement result = new SepaAccountStatement();
            XmlNode node;

            // Index into result.Messages; the array is sized to the Stmt count and each iteration
            // fills one slot, so all slots are filled in document order.
            int messageCounter = 0;

            XmlNode stmtNode = root.SelectSingleNode("ab:BkToCstmrStmt", xmlnsManager);

            if (stmtNode == null)
            {
                errMessage = "Die angegebene Datei ist keine gültige CAMT053 Datei!";
                return null;
            }

            XmlNodeList stmtNodesList = stmtNode.SelectNodes("ab:Stmt", xmlnsManager);

            result.Messages = new SepaCMT53Message[stmtNodesList.Count];

            foreach (XmlNode stmtNodeFor in stmtNodesList)
            {
                SepaCMT53Message msg = new SepaCMT53Message();
                SepaCAMT53Account account = new SepaCAMT53Account();

                node = stmtNodeFor.SelectSingleNode("ab:CreDtTm", xmlnsManager);

                if (node != null)
                {
                    // DateTime.Parse uses the current culture; an ISO 8601 timestamp parses on any
                    // culture, and one carrying a UTC offset is converted to local time.
                    msg.CreationDateTime = DateTime.Parse(node.InnerText);
                }

                node = stmtNodeFor.SelectSingleNode("ab:Id", xmlnsManager);
                
                if (node != null)
                {
                    msg.ID = node.InnerText;
                }


                node = stmtNodeFor.SelectSingleNode("ab:LglSeqNb", xmlnsManager);
                
                if (node != null)
                {
                    // Kept as raw text rather than a number, so leading zeros survive.
                    msg.SequenceNumber = node.InnerText;
                }


                // The account object is attached even when Acct is absent, so msg.Account is never
                // null; its fields then stay null.
                XmlNode acctNode = stmtNodeFor.SelectSingleNode("ab:Acct", xmlnsManager);

                if (acctNode != null)
                {
                    node = acctNode.SelectSingleNode("ab:Id/ab:IBAN", xmlnsManager);

                    if (node != null)
                    {
                        account.IBAN = node.InnerText;
                    }

                    node = acctNode.SelectSingleNode("ab:Ccy", xmlnsManager);

                    if (node != null)
                    {
                        account.Currency = node.InnerText;
                    }

                    node = acctNode.SelectSingleNode("ab:Ownr/ab:Nm", xmlnsManager);

                    if (node != null)
                    {
                        account.Caption = node.InnerText;
                    }

                    node = acctNode.SelectSingleNode("ab:Svcr/ab:FinInstnId/ab:Nm", xmlnsManager);

                    if (node != null)
                    {
                        account.BankCaption = node.InnerText;
                    }

                    node = acctNode.SelectSingleNode("ab:Svcr/ab:FinInstnId/ab:BIC", xmlnsManager);

                    if (node != null)
                    {
                        account.BIC = node.InnerText;
                    }
                }


                // Attaching before the balance loop still works because the loop writes into this
                // same account instance.
                msg.Account = account;

                // Only balances with type code PRCD or CLBD are read and any other code is
                // skipped; if a code appears twice, the later Bal element wins.
                foreach (XmlNode balNode in stmtNodeFor.SelectNodes("ab:Bal", xmlnsManager))
                {
                    node = balNode.SelectSingleNode("ab:Tp/ab:CdOrPrtry/ab:Cd", xmlnsManager);

                    if (node != null)
                    {
                        // When the else-if is tested, node still holds the Cd element, because
                        // only the PRCD branch reassigns it.
                        if(node.InnerText=="PRCD")
                        {
                            node = balNode.SelectSingleNode("ab:Amt", xmlnsManager);

                            if (node != null)
                            {
                                // The invariant culture makes "1234.56" parse as 1234.56 whatever
                                // the machine's decimal separator; the Amt currency attribute is
                                // not read here.
                                account.OpeningBalance = double.Parse(node.InnerText, CultureInfo.InvariantCulture);
                            }


                            // Only a plain date under Dt/Dt is read; a balance dated with Dt/DtTm
                            // leaves the date at DateTime.MinValue.
                            node = balNode.SelectSingleNode("ab:Dt/ab:Dt", xmlnsManager);

                            if (node != null)
                            {
                                account.BankstatementFrom = DateTime.Parse(node.InnerText);
                            }

                        }
                        else if (node.InnerText == "CLBD")
                        {
                            node = balNode.SelectSingleNode("ab:Amt", xmlnsManager);

                            if (node != null)
                            {
                                account.CloseBalance = double.Parse(node.InnerText, CultureInfo.InvariantCulture);
                            }


                            node = balNode.SelectSingleNode("ab:Dt/ab:Dt", xmlnsManager);

                            if (node != null)
                            {
                                account.BankstatementTo = DateTime.Parse(node.InnerText);
                            }

                        }

                    }
                }


                int n = 0;

                // The array length equals the Ntry count and n fills it in document order.
                XmlNodeList ntryList = stmtNodeFor.SelectNodes("ab:Ntry", xmlnsManager);
                msg.BookingLines = new SepaCAMT53BookingLine[ntryList.Count];

                foreach (XmlNode ntryNode in ntryList)
                {
                    SepaCAMT53BookingLine line = new SepaCAMT53BookingLine();

                    node = ntryNode.SelectSingleNode("ab:Amt", xmlnsManager);

                    if (node != null)
                    {
                        // The entry amount is unsigned; its direction is kept separately in Debit.
                        line.Amount = double.Parse(node.InnerText, CultureInfo.InvariantCulture);
                    }


                    node = ntryNode.SelectSingleNode("ab:CdtDbtInd", xmlnsManager);

                    if (node != null)
                    {
                        // Only the exact text DBIT gives true; CRDT, any other value or an absent
                        // CdtDbtInd all give false, so a credit and a missing indicator look the
                        // same.
                        line.Debit = (node.InnerText == "DBIT" ? true : false);
                    }


                    node = ntryNode.SelectSingleNode("ab:BookgDt/ab:Dt", xmlnsManager);

                    if (node != null)
                    {
                        line.BookingDate = DateTime.Parse(node.InnerText);
                    }


                    node = ntryNode.SelectSingleNode("ab:ValDt/ab:Dt", xmlnsManager);

                    if (node != null)
                    {
                        line.ValueDate = DateTime.Parse(node.InnerText);
                    }

                    node = ntryNode.SelectSingleNode("ab:AddtlNtryInf", xmlnsManager);
                    if (node != null)
                    {
                        line.AddlNtryInf = node.InnerText;
                    }

                    int detailCounter = 0;

                    // Only the first NtryDtls of an entry is read; TxDtls under any later NtryDtls
                    // are ignored.
                    XmlNode ntryDetailsNode = ntryNode.SelectSingleNode("ab:NtryDtls", xmlnsManager);

                    if (ntryDetailsNode != null)
                    {
                        XmlNodeList detailList = ntryDetailsNode.SelectNodes("ab:TxDtls", xmlnsManager);
                        // Details ends up as one detail per TxDtls, or a single detail when
                        // NtryDtls has no TxDtls, or a single detail with the entry's AcctSvcrRef
                        // when NtryDtls is absent; each line therefore leaves with at least one
                        // detail.
                        line.Details = new SepaCAMT53BookingLineDetail[detailList.Count];

                        if (detailList.Count > 0)
                        {

                            foreach (XmlNode nDetail in detailList)
                            {

                                SepaCAMT53BookingLineDetail detail = new SepaCAMT53BookingLineDetail();

                                // PaymentIdentification takes EndToEndId first; if that is missing
                                // or has empty text, the structured creditor reference is used
                                // instead.
                                node = nDetail.SelectSingleNode("ab:Refs/ab:EndToEndId", xmlnsManager);

                                if (node != null)
                                {
                                    detail.PaymentIdentification = node.InnerText;
                                }

                                if (string.IsNullOrEmpty(detail.PaymentIdentification))
                                {
                                    node = nDetail.SelectSingleNode("ab:RmtInf/ab:Strd/ab:CdtrRefInf/ab:Ref", xmlnsManager);

                                    if (node != null)
                                    {
                                        detail.PaymentIdentification = node.InnerText;
                                    }
                                }

                                node = nDetail.SelectSingleNode("ab:Refs/ab:TxId", xmlnsManager);

                                if (node != null)
                                {
                                    detail.TransactionIdentification = node.InnerText;
                                }


                                // Same fallback for TransactionIdentification: TxId first, then
                                // the account servicer reference inside Refs.
                                if (string.IsNullOrEmpty(detail.TransactionIdentification))
                                {
                                    node = nDetail.SelectSingleNode("ab:Refs/ab:AcctSvcrRef", xmlnsManager);

                                    if (node != null)
                                    {
                                        detail.TransactionIdentification = node.InnerText;
                                    }
                                }

                                // A transaction without its own TxAmt inherits the entry amount,
                                // so an entry with 250.00 and no TxAmt gives the detail 250.00.
                                node = nDetail.SelectSingleNode("ab:AmtDtls/ab:TxAmt/ab:Amt", xmlnsManager);

                                if (node != null)
                                {
                                    detail.Amount = double.Parse(node.InnerText, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    detail.Amount = line.Amount;
                                }

                                // node is here either the TxAmt Amt element or null, so Currency
                                // is set only when TxAmt exists; the first attribute is taken by
                                // position, not by name.
                                if (node != null && node.Attributes.Count > 0)
                                {
                                    XmlAttribute attr = node.Attributes[0];
                                    detail.Currency = attr.InnerText;
                                }

                                // Without RltdPties, all four party fields stay null; only IBAN
                                // account identifiers are read, so other account id forms also
                                // leave the IBAN fields null.
                                XmlNode relPartyNode = nDetail.SelectSingleNode("ab:RltdPties", xmlnsManager);

                                if (relPartyNode != null)
                                {
                                    node = relPartyNode.SelectSingleNode("ab:Dbtr/ab:Nm", xmlnsManager);

                                    if (node != null)
                                    {
                                        detail.DebitAccountName = node.InnerText;
                                    }

                                    node = relPartyNode.SelectSingleNode("ab:DbtrAcct/ab:Id/ab:IBAN", xmlnsManager);

                                    if (node != null)
                                    {
                                        detail.DebitAccountIBAN = node.InnerText;
                                    }

                                    node = relPartyNode.SelectSingleNode("ab:Cdtr/ab:Nm", xmlnsManager);

                                    if (node != null)
                                    {
                                        detail.CreditAccountName = node.InnerText;
                                    }

                                    node = relPartyNode.SelectSingleNode("ab:CdtrAcct/ab:Id/ab:IBAN", xmlnsManager);

                                    if (node != null)
                                    {
                                        detail.CreditAccountIBAN = node.InnerText;
                                    }
                                }

                                // Only the first Ustrd element is taken.
                                node = nDetail.SelectSingleNode("ab:RmtInf/ab:Ustrd", xmlnsManager);

                                if (node != null)
                                {
                                    detail.Bookingtext = node.InnerText;
                                }

                                line.Details[detailCounter] = detail;
                                detailCounter++;
                            }
                        }
                        else
                        {
                            // NtryDtls exists but holds no TxDtls: the zero-length array from
                            // above is replaced by one detail carrying only the entry amount.
                            line.Details = new SepaCAMT53BookingLineDetail[1];
                            SepaCAMT53BookingLineDetail detail = new SepaCAMT53BookingLineDetail();
                            detail.Amount = line.Amount;
                            line.Details[0] = detail;
                        }
                    }
                    else
                    {
                        // Without NtryDtls, the single detail gets the entry amount and, since it
                        // is newly created, the entry-level AcctSvcrRef as its
                        // TransactionIdentification.
                        line.Details = new SepaCAMT53BookingLineDetail[1];
                        SepaCAMT53BookingLineDetail detail = new SepaCAMT53BookingLineDetail();
                        detail.Amount = line.Amount;

                        if (string.IsNullOrEmpty(detail.TransactionIdentification))
                        {
                            node = ntryNode.SelectSingleNode("ab:AcctSvcrRef", xmlnsManager);

                            if (node != null)
                            {
                                detail.TransactionIdentification = node.InnerText;
                            }
                        }
                        line.Details[0] = detail;
                    }

                    msg.BookingLines[n] = line;
                    n++;
                }


                result.Messages[messageCounter] = msg;
                messageCounter++;
            }

            // result.Messages is a zero-length array, not null, when BkToCstmrStmt holds no Stmt.
            return result;
        }
    }
}
