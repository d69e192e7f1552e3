using System;
using WelnoVex;
using WelnoVex.registrierkassenService;
using Xunit;

namespace Tests.WelnoVex
{
    [Collection("FinanzOnline")]
    public class CashRegisterTests
    {
        private static cCashRegister Kasse()
        {
            return new cCashRegister { tid = FinanzOnlineServer.Tid, benid = FinanzOnlineServer.BenId, pass = FinanzOnlineServer.Pin };
        }

        [Fact]
        public void Register_cash_register_and_report_its_failure()
        {
            string kassenId = "KASSE-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            cCashRegisterReturnValue r = Kasse().RegisterCashRegister("1001", "Filiale 1", kassenId, "", "AESSCHLUESSEL==", art_uebermittlung.T);
            Assert.True(r.ActionSuccess, r.ActionResultMessage);
            Assert.Equal("1001", r.PaketNr);

            r = Kasse().ReportFailureCashRegister("1002", "", kassenId, cCashRegister.BegruendungscodesAusfall.Sonstiger_Grund, DateTime.Now.AddHours(-1), art_uebermittlung.T);
            Assert.True(r.ActionSuccess, r.ActionResultMessage);

            // A second registration of the same register is refused by the service.
            r = Kasse().RegisterCashRegister("1003", "", kassenId, "", "AESSCHLUESSEL==", art_uebermittlung.T);
            Assert.False(r.ActionSuccess);
            Assert.Contains(kassenId, r.ActionResultMessage);
        }

        [Fact]
        public void Register_signature_unit()
        {
            string serial = Guid.NewGuid().ToString("N").Substring(0, 12);
            cCashRegisterReturnValue r = Kasse().RegisterSignatureUnit("2001", "", art_se.SIGNATURKARTE, cCashRegister.VDA.TestAccess, serial, true, art_uebermittlung.T);
            Assert.True(r.ActionSuccess, r.ActionResultMessage);
        }

        [Fact]
        public void Failure_report_errors()
        {
            // Unknown register: the service's message comes back.
            cCashRegisterReturnValue r = Kasse().ReportFailureCashRegister("3001", "", "UNBEKANNT", cCashRegister.BegruendungscodesAusfall.Diebstahl_oder_sonstiger_Verlust, DateTime.Now.AddHours(-1), art_uebermittlung.T);
            Assert.False(r.ActionSuccess);
            Assert.Contains("nicht registriert", r.ActionResultMessage);

            // A start in the future is refused before any login.
            r = Kasse().ReportFailureCashRegister("3002", "", "UNBEKANNT", cCashRegister.BegruendungscodesAusfall.Diebstahl_oder_sonstiger_Verlust, DateTime.Now.AddDays(1), art_uebermittlung.T);
            Assert.False(r.ActionSuccess);
            Assert.Equal("Der Beginn des Ausfalls kann nicht in der Zukunft liegen", r.ActionResultMessage);

            // A wrong PIN ends at the login.
            var k = Kasse();
            k.pass = "falsch";
            r = k.RegisterCashRegister("3003", "", "K9", "", "X", art_uebermittlung.T);
            Assert.False(r.ActionSuccess);
            Assert.Equal("ungültige Logindaten", r.ActionResultMessage);
        }
    }
}
