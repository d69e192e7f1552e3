using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;
using ZaldeVel.SepaObjects;

namespace Tests.SepaObjects
{
    public class SepaObjectsTests : IDisposable
    {
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "sepa_" + Guid.NewGuid().ToString("N"));

        public SepaObjectsTests()
        {
            Directory.CreateDirectory(m_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }

        // Texts of all elements of one local name, whatever namespace the writer gave them.
        private static string[] Values(string file, string name)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc.SelectNodes("//*[local-name()='" + name + "']").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        [Theory]
        [InlineData("ToFile")]
        [InlineData("ToFileRB60")]
        [InlineData("ToFileRB71")]
        public void CreditTransfer_writes_pain001(string writer)
        {
            SepaCreditTransfer sepa = new SepaCreditTransfer();
            sepa.SenderId = "RLNWATWW";
            DateTime date = new DateTime(2026, 3, 2);
            sepa.AddBatch("B1", date, "Muster GmbH", "AT611904300234573201", "RLNWATWW", "RE-2026-1", "EUR", 10.1, "Lieferant Eins", "AT483200000012345864", "RLNWATWWXXX", "Rechnung 1");
            sepa.AddBatch("B2", date, "Muster GmbH", "AT611904300234573201", "RLNWATWW", "", "EUR", 20.2, "Lieferant Zwei", "DE89370400440532013000", "", "Rechnung 2");
            string file = Path.Combine(m_Folder, writer + ".xml");

            bool ok = writer == "ToFile" ? sepa.ToFile(file) : writer == "ToFileRB60" ? sepa.ToFileRB60(file) : sepa.ToFileRB71(file);

            Assert.True(ok);
            Assert.Equal(new[] { "2" }, Values(file, "NbOfTxs"));
            Assert.Equal(new[] { "30.30" }, Values(file, "CtrlSum"));
            Assert.Single(Values(file, "PmtInf"));
            Assert.Equal(new[] { "2026-03-02" }, Values(file, "ReqdExctnDt"));
            Assert.Equal(new[] { "10.10", "20.20" }, Values(file, "InstdAmt"));
            Assert.Contains("Lieferant Zwei", Values(file, "Nm"));
            Assert.Contains("DE89370400440532013000", Values(file, "IBAN"));
        }

        [Fact]
        public void CreditTransfer_tax_payment_carries_category_TAXS()
        {
            SepaCreditTransfer sepa = new SepaCreditTransfer();
            sepa.AddBatchWithPaymentCategoryCode("B1", new DateTime(2026, 2, 15), "Muster GmbH", "AT611904300234573201", "RLNWATWW", "", "EUR", 1234.5,
                "Finanzamt Österreich", "AT830100000005504374", "BUNDATWW", "UVA 01/2026", "TAXS");
            string file = Path.Combine(m_Folder, "taxs.xml");

            Assert.True(sepa.ToFileRB71(file));
            // CtgyPurp/Cd at batch level and Purp/Cd at payment level
            Assert.Equal(new[] { "TAXS", "TAXS" }, Values(file, "CtgyPurp").Concat(Values(file, "Purp")).ToArray());
            Assert.Equal(new[] { "UVA 01/2026" }, Values(file, "Ustrd"));
            Assert.Equal(new[] { "1234.50" }, Values(file, "InstdAmt"));
            Assert.Equal(new[] { "NOTPROVIDED" }, Values(file, "EndToEndId"));
        }

        [Theory]
        [InlineData("ToFile", SepaDirectDebitSequenceType.FRST, false, "DE89370400440532013000", "CORE")]
        [InlineData("ToFileRB60", SepaDirectDebitSequenceType.RCUR, true, "DE89370400440532013000", "B2B")]
        [InlineData("ToFileRB71", SepaDirectDebitSequenceType.FNAL, false, "DE89370400440532013000", "CORE")]
        [InlineData("ToFileRB71", SepaDirectDebitSequenceType.OOFF, true, "AT483200000012345864", "B2B")]
        [InlineData("ToFileRB71", SepaDirectDebitSequenceType.RCUR, false, "AT483200000012345864", "COR1")]
        public void DirectDebit_writes_pain008(string writer, SepaDirectDebitSequenceType sequenceType, bool b2b, string debtorIBAN, string localInstrument)
        {
            SepaDirectDebit sepa = new SepaDirectDebit();
            sepa.B2B = b2b;
            sepa.AddBatch("B1", new DateTime(2026, 4, 1), "Verein Muster", "AT611904300234573201", "RLNWATWW", "E2E-1", "EUR", 45,
                "Mitglied Eins", debtorIBAN, "RLNWATWWXXX", "Beitrag 2026", "MANDAT-7", new DateTime(2025, 12, 1), "AT12ZZZ00000000001", sequenceType);
            string file = Path.Combine(m_Folder, writer + ".xml");

            bool ok = writer == "ToFile" ? sepa.ToFile(file) : writer == "ToFileRB60" ? sepa.ToFileRB60(file) : sepa.ToFileRB71(file);

            Assert.True(ok);
            Assert.Equal(new[] { "DD" }, Values(file, "PmtMtd"));
            Assert.Equal(new[] { sequenceType.ToString() }, Values(file, "SeqTp"));
            Assert.Equal(localInstrument, Values(file, "LclInstrm").Single());
            Assert.Equal(new[] { "2026-04-01" }, Values(file, "ReqdColltnDt"));
            Assert.Equal(new[] { "MANDAT-7" }, Values(file, "MndtId"));
            Assert.Equal(new[] { "2025-12-01" }, Values(file, "DtOfSgntr"));
            Assert.Equal(new[] { "45.00" }, Values(file, "InstdAmt"));
            Assert.Contains("AT12ZZZ00000000001", Values(file, "Id"));
            Assert.Contains(debtorIBAN, Values(file, "IBAN"));
        }

        [Fact]
        public void Names_lose_characters_outside_the_SEPA_set_and_an_empty_debit_file_is_refused()
        {
            SepaCreditTransfer sepa = new SepaCreditTransfer();
            sepa.AddBatch("B1", new DateTime(2026, 3, 2), "Müller & Söhne <GmbH>", "AT611904300234573201", "RLNWATWW", "R#1", "EUR", 5, "Jörg_Maier; KG", "AT483200000012345864", "", "");
            string file = Path.Combine(m_Folder, "names.xml");

            Assert.True(sepa.ToFileRB71(file));
            Assert.Equal(new[] { "Müller & Söhne GmbH", "JrgMaier KG" }, Values(file, "Nm"));
            Assert.Equal(new[] { "R1" }, Values(file, "EndToEndId"));

            string debitFile = Path.Combine(m_Folder, "empty.xml");
            Assert.False(new SepaDirectDebit().ToFile(debitFile));
            Assert.False(File.Exists(debitFile));
        }

        [Fact]
        public void CAMT053_statement_is_read()
        {
            string file = Path.Combine(m_Folder, "camt053.xml");
            File.WriteAllText(file,
@"<?xml version=""1.0"" encoding=""UTF-8""?>
<Document xmlns=""urn:iso:std:iso:20022:tech:xsd:camt.053.001.02"">
 <BkToCstmrStmt>
  <Stmt>
   <Id>STMT-12</Id><LglSeqNb>12</LglSeqNb><CreDtTm>2026-03-03T08:00:00</CreDtTm>
   <Acct><Id><IBAN>AT611904300234573201</IBAN></Id><Ccy>EUR</Ccy><Ownr><Nm>Muster GmbH</Nm></Ownr>
    <Svcr><FinInstnId><BIC>RLNWATWW</BIC><Nm>Raiffeisenbank</Nm></FinInstnId></Svcr></Acct>
   <Bal><Tp><CdOrPrtry><Cd>PRCD</Cd></CdOrPrtry></Tp><Amt Ccy=""EUR"">1000.00</Amt><Dt><Dt>2026-03-02</Dt></Dt></Bal>
   <Bal><Tp><CdOrPrtry><Cd>CLBD</Cd></CdOrPrtry></Tp><Amt Ccy=""EUR"">1089.50</Amt><Dt><Dt>2026-03-03</Dt></Dt></Bal>
   <Ntry><Amt Ccy=""EUR"">89.50</Amt><CdtDbtInd>CRDT</CdtDbtInd><BookgDt><Dt>2026-03-03</Dt></BookgDt><ValDt><Dt>2026-03-03</Dt></ValDt>
    <NtryDtls><TxDtls><Refs><EndToEndId>RE-2026-7</EndToEndId><TxId>TX7</TxId></Refs><AmtDtls><TxAmt><Amt Ccy=""EUR"">89.50</Amt></TxAmt></AmtDtls>
     <RltdPties><Dbtr><Nm>Kunde Sieben</Nm></Dbtr><DbtrAcct><Id><IBAN>AT483200000012345864</IBAN></Id></DbtrAcct></RltdPties>
     <RmtInf><Ustrd>Rechnung 7</Ustrd></RmtInf></TxDtls></NtryDtls></Ntry>
  </Stmt>
 </BkToCstmrStmt>
</Document>");
            string err = null;

            SepaAccountStatement statement = new SepaCAMT053().ReadFileCAMT53_RB60(file, ref err);

            Assert.Null(err);
            SepaCMT53Message msg = statement.Messages.Single();
            Assert.Equal("12", msg.SequenceNumber);
            Assert.Equal("AT611904300234573201", msg.Account.IBAN);
            Assert.Equal(1000.0, msg.Account.OpeningBalance);
            Assert.Equal(1089.5, msg.Account.CloseBalance);
            SepaCAMT53BookingLine line = msg.BookingLines.Single();
            Assert.False(line.Debit);
            SepaCAMT53BookingLineDetail detail = line.Details.Single();
            Assert.Equal("RE-2026-7", detail.PaymentIdentification);
            Assert.Equal("Kunde Sieben", detail.DebitAccountName);
            Assert.Equal("Rechnung 7", detail.Bookingtext);
            Assert.Equal("EUR", detail.Currency);
        }

        [Fact]
        public void CAMT054_notification_gives_one_message_per_payment()
        {
            string file = Path.Combine(m_Folder, "camt054.xml");
            File.WriteAllText(file,
@"<?xml version=""1.0"" encoding=""UTF-8""?>
<Document xmlns=""urn:iso:std:iso:20022:tech:xsd:camt.054.001.02"">
 <BkToCstmrDbtCdtNtfctn>
  <Ntfctn>
   <Id>N-1</Id>
   <Acct><Id><IBAN>AT611904300234573201</IBAN></Id><Ownr><Nm>Muster GmbH</Nm></Ownr><Svcr><FinInstnId><BIC>RLNWATWW</BIC></FinInstnId></Svcr></Acct>
   <Ntry><Amt Ccy=""EUR"">150.00</Amt><CdtDbtInd>CRDT</CdtDbtInd><BookgDt><Dt>2026-03-04</Dt></BookgDt><ValDt><Dt>2026-03-05</Dt></ValDt>
    <AcctSvcrRef>ENTRY-1</AcctSvcrRef>
    <NtryDtls>
     <TxDtls><Refs><AcctSvcrRef>PAY-1</AcctSvcrRef><EndToEndId>RE-1</EndToEndId></Refs><AmtDtls><TxAmt><Amt Ccy=""EUR"">100.00</Amt></TxAmt></AmtDtls>
      <RltdPties><Dbtr><Nm>Kunde Eins</Nm><PstlAdr><Ctry>AT</Ctry><AdrLine>Hauptplatz 1</AdrLine><AdrLine>4020 Linz</AdrLine></PstlAdr></Dbtr>
       <DbtrAcct><Id><IBAN>AT483200000012345864</IBAN></Id></DbtrAcct></RltdPties>
      <RltdAgts><DbtrAgt><FinInstnId><BIC>RLNWATWWXXX</BIC></FinInstnId></DbtrAgt></RltdAgts>
      <RmtInf><Ustrd>Rechnung 1</Ustrd></RmtInf></TxDtls>
     <TxDtls><Refs><AcctSvcrRef>PAY-2</AcctSvcrRef><EndToEndId>NOTPROVIDED</EndToEndId></Refs><AmtDtls><TxAmt><Amt Ccy=""EUR"">50.00</Amt></TxAmt></AmtDtls>
      <RltdPties><Dbtr><Nm>Kunde Zwei</Nm></Dbtr></RltdPties>
      <RmtInf><Strd><CdtrRefInf><Ref>RF18539007547034</Ref></CdtrRefInf></Strd></RmtInf></TxDtls>
    </NtryDtls></Ntry>
  </Ntfctn>
 </BkToCstmrDbtCdtNtfctn>
</Document>");

            SepaCMT54Message[] messages = new SepaCAMT().ReadFileCAMT54_RB60(file);

            Assert.Equal(2, messages.Length);
            SepaCMT54Message first = messages[0];
            Assert.Equal("PAY-1", first.PaymentId);
            Assert.Equal("RE-1", first.PaymentIdentification);
            Assert.Equal(100.0, first.Amount);
            Assert.Equal("EUR", first.Currency);
            Assert.Equal(new DateTime(2026, 3, 4), first.BookingDate);
            Assert.Equal(new DateTime(2026, 3, 5), first.ValueDate);
            Assert.Equal("AT611904300234573201", first.AccountOwnerIBAN);
            Assert.Equal("RLNWATWW", first.AccountOwnerBIC);
            Assert.Equal("Kunde Eins", first.PaymentAccountName);
            Assert.Equal("AT483200000012345864", first.PaymentAccountIBAN);
            Assert.Equal("RLNWATWWXXX", first.PaymentAccountBIC);
            Assert.Equal("4020 Linz", first.PaymentAccountAdressLine2);
            Assert.Equal("Rechnung 1", first.RemittanceInformation);
            // A payment without IBAN is still read; 012 decides what to do with it
            Assert.Equal("PAY-2", messages[1].PaymentId);
            Assert.Equal("RF18539007547034", messages[1].PaymentIdentification);
            Assert.Null(messages[1].PaymentAccountIBAN);
        }
    }
}
