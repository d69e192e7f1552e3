/*
 * Wraps the registrierkassenService rkdb web service and a cFonWSV2 session login into one object
 * that submits single-record packages and reports each outcome as a cCashRegisterReturnValue. The
 * packages cover registering a cash register or signature unit, reporting their failure,
 * decommissioning or recommissioning, and checking a receipt. Every public operation follows one
 * cycle: log in to obtain a session ID stored on the instance, build a request carrying tid, benid
 * and that ID, send it, fold the response's error or verification entries into the result, and log
 * out in a finally block. The file also holds COM-visible classes that parse a BUMI XML document
 * into balances and booking lines, plus a plain property bag for list entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelnoVex
{
    public class cCashRegister
    {
        /// <summary>
        /// Written by LoginToCashRegisterService through the out parameter, read by every request
        /// and by the logout guard; it starts empty so logout refuses before any login, and all
        /// operations on one instance share this single value.
        /// </summary>
        private string sessionID = string.Empty;

        /// <summary>
        /// tid and benid go to the login and are also copied into each request; together with pass
        /// and briteniaclient they must be set before any public operation, since the parameterless
        /// constructor assigns none of them.
        /// </summary>
        public string tid { get; set; }
        public string benid { get; set; }
        public string pass { get; set; }
        /// <summary>
        /// Passed unchanged as the fourth argument of LoginToSession.
        /// </summary>
        public bool briteniaclient { get; set; }

        /// <summary>
        /// Chooses the code string that RegisterSignatureUnit writes into vda_id; each of the three
        /// members maps to its own fixed short code.
        /// </summary>
        public enum VDA { ATrust, GlobalTrust, TestAccess }
        /// <summary>
        /// The explicit integers are what reach the service, because the reporting methods cast the
        /// chosen member to int: Sonstiger_Grund is sent as 99,
        /// Planmaessige_Ausserbetriebnahme_Signatureinheit as 6, and the numbers 3 and 4 have no
        /// member.
        /// </summary>
        public enum BegruendungscodesAusfall { Diebstahl_oder_sonstiger_Verlust = 1, Signatur_Siegelerstellung_unmoeglich_fehlerhaft = 2, Kasse_Erfassung_oder_Belegerstellung_nicht_korrekt_moeglich = 5, Planmaessige_Ausserbetriebnahme_Signatureinheit = 6, Ausserbetriebnahme_Signatureinheit_irreparabler_Ausfall = 7, Sonstiger_Grund = 99 };

        /// <summary>
        /// Sets nothing, so sessionID starts empty and the credential properties stay null until
        /// the caller assigns them.
        /// </summary>
        public cCashRegister(){}

        /// <summary>
        /// Maps a failed login or logout code to a German text for ActionResultMessage; any code
        /// without a case, including ok, yields an empty string, so a failure can come back with no
        /// message at all.
        /// </summary>
        private string GetErrorMessageForLogin(cFonWSV2.enSessionLoginReturnCodes code)
        {
            switch (code)
            {
                case cFonWSV2.enSessionLoginReturnCodes.logindata_invalid:
                    return ("ungültige Logindaten");
                case cFonWSV2.enSessionLoginReturnCodes.no_session:
                    return ("keine gültige Sitzung beim Login");
                case cFonWSV2.enSessionLoginReturnCodes.noconnection_maintainancework:
                    return ("kein Verbindung aufgrund von Wartungsarbeiten möglich");
                case cFonWSV2.enSessionLoginReturnCodes.technical_failure:
                    return ("technisches Gebrechen");
                case cFonWSV2.enSessionLoginReturnCodes.user_invalidwebserviceuser:
                    return ("der angegebene Benutzer ist kein gültiger Webservicebenutzer");
                case cFonWSV2.enSessionLoginReturnCodes.userlocked:
                    return ("der angegebene Benutzer ist gesperrt");
                case cFonWSV2.enSessionLoginReturnCodes.userlocked_aftermultiplefailure:
                    return ("der angegebene Benutzer ist nach mehreren fehlgeschlagenen Anmeldeversuche gesperrt");
                default:
                    return string.Empty;
            }
        }

        #region registrierkassenService private Methoden

        /// <summary>
        /// Used only by SalesReceiptCheck: marks the result failed for each verification entry of
        /// the first result element whose state is anything but Item0, joining their detailed
        /// messages with ", ". It never sets ActionSuccess to true, so a response with no results
        /// or only Item0 entries leaves the login outcome as it was.
        /// </summary>
        private void parseServerVerificationResult(WelnoVex.registrierkassenService.rkdbResponse resp, ref cCashRegisterReturnValue retValue)
        {
            // Only the first result element is examined; any further elements are ignored.
            if (resp.result.Count() > 0)
            {
                foreach (WelnoVex.registrierkassenService.verificationResult ct in resp.result[0].verificationResultList)
                {
                    if (ct.verificationState != WelnoVex.registrierkassenService.verificationState.Item0)
                    {
                        retValue.ActionSuccess = false;
                        if (string.IsNullOrEmpty(retValue.ActionResultMessage))
                        {
                            retValue.ActionResultMessage = ct.verificationResultDetailedMessage;
                        }
                        else
                        {
                            retValue.ActionResultMessage = retValue.ActionResultMessage + ", " + ct.verificationResultDetailedMessage;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Response reader for every operation except the receipt check: each rkdbMessage of the
        /// first result element whose rc is not "0" sets ActionSuccess false and appends its msg.
        /// For messages rc "0"/"A", rc "12"/"B" and rc "7"/"C" the result ends failed with "B, C".
        /// It can only turn success into failure, never the reverse.
        /// </summary>
        private void parseServerReturnValue(WelnoVex.registrierkassenService.rkdbResponse resp, ref cCashRegisterReturnValue retValue)
        {
            if (resp.result.Count() > 0)
            {
                foreach (WelnoVex.registrierkassenService.rkdbMessage rm in resp.result[0].rkdbMessage)
                {
                    // This is a string comparison, so an rc of "00" or " 0" counts as an error.
                    if (rm.rc != "0")
                    {
                        retValue.ActionSuccess = false;
                        if (string.IsNullOrEmpty(retValue.ActionResultMessage))
                        {
                            retValue.ActionResultMessage = rm.msg;
                        }
                        else
                        {
                            retValue.ActionResultMessage = retValue.ActionResultMessage + ", " + rm.msg;
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Opens a session through a fresh cFonWSV2 and stores the returned ID in sessionID; every
        /// public operation calls this first, so each operation runs in its own session.
        /// </summary>
        public cCashRegisterReturnValue LoginToCashRegisterService()
        {
            cCashRegisterReturnValue retValue = new cCashRegisterReturnValue();
            string strErrorText = string.Empty;

            cFonWSV2 ws = new cFonWSV2();

            cFonWSV2.enSessionLoginReturnCodes enRc = ws.LoginToSession(tid, benid, pass, briteniaclient, out sessionID, out strErrorText);

            // Only the ok code counts as success; every other code fails, even one that
            // GetErrorMessageForLogin turns into an empty message.
            if (enRc != cFonWSV2.enSessionLoginReturnCodes.ok)
            {
                retValue.ActionSuccess = false;
                retValue.ActionResultMessage = GetErrorMessageForLogin(enRc);
            }
            else
            {
                retValue.ActionSuccess = true;
            }

            return retValue;
        }

        /// <summary>
        /// Refuses with its own message when no session ID has been stored; otherwise asks a fresh
        /// cFonWSV2 to end the session and maps a non-ok code through the same message table. The
        /// operations call it from finally blocks and discard its result, so a failed logout never
        /// changes what they report.
        /// </summary>
        public cCashRegisterReturnValue LogoutFromCashRegisterService()
        {
            if (string.IsNullOrEmpty(sessionID))
            {
                return new cCashRegisterReturnValue() { ActionSuccess = false, ActionResultMessage = "Keine gültige Session ID" };
            }

            cCashRegisterReturnValue retValue = new cCashRegisterReturnValue();
            string strErrorText = string.Empty;

            cFonWSV2 ws = new cFonWSV2();

            cFonWSV2.enSessionLoginReturnCodes enRc = ws.LogOutFromSession(out strErrorText);

            if (enRc != cFonWSV2.enSessionLoginReturnCodes.ok)
            {
                retValue.ActionSuccess = false;
                retValue.ActionResultMessage = GetErrorMessageForLogin(enRc);
            }
            else
            {
                retValue.ActionSuccess = true;
            }

            return retValue;
        }
                
        #region registrierkassenService nach außen freigegebene Methoden

        /// <summary>
        /// Sends one registrierung_kasse record. It logs in, stamps SatzNr "1" and the package
        /// number on the result, and stops early if login failed. Otherwise it builds and sends the
        /// request, and the finally block logs out once the try has been entered, even after an
        /// exception. kundeninfo and fastnr are only assigned when non-empty.
        /// </summary>
        public cCashRegisterReturnValue RegisterCashRegister(string paket_nr, string kundeninfo, string kassenidentifikationsummer, string anmerkung, string benutzerschluessel, WelnoVex.registrierkassenService.art_uebermittlung art, string fastnr = "")
        {
            cCashRegisterReturnValue retValue = new cCashRegisterReturnValue();
            retValue.ActionSuccess = true;

            // The login result replaces the object created just above, so the outcome and any
            // login message come from LoginToCashRegisterService.
            retValue = LoginToCashRegisterService();
            // Set before the login check so even a failed login reports which package and record
            // it concerns.
            retValue.SatzNr = "1";
            retValue.PaketNr = paket_nr;

            if (!retValue.ActionSuccess)
            {
                // Returning here skips the try/finally, so no logout is attempted when no session
                // was opened.
                return retValue;
            }

            try
            {
                // Request nesting: rkdbRequest holds tid, benid, session ID and transfer kind;
                // rkdb holds the package number, optional fastnr, creation time and an Items array
                // with the single record.
                WelnoVex.registrierkassenService.rkdbService rks = new WelnoVex.registrierkassenService.rkdbService();
                WelnoVex.registrierkassenService.rkdbRequest rkr = new WelnoVex.registrierkassenService.rkdbRequest();
                WelnoVex.registrierkassenService.rkdb rkdb = new WelnoVex.registrierkassenService.rkdb();
                WelnoVex.registrierkassenService.registrierung_kasse reg = new WelnoVex.registrierkassenService.registrierung_kasse();

                rkr.tid = tid;
                rkr.benid = benid;
                // The session ID from the login above authenticates the request alongside tid and
                // benid.
                rkr.id = sessionID;
                if (!string.IsNullOrEmpty(fastnr))
                {
                    rkdb.fastnr = fastnr;
                }
                rkdb.paket_nr = paket_nr;
                // Creation time is the local clock at the moment the request is built.
                rkdb.ts_erstellung = DateTime.Now;
                reg.anmerkung = anmerkung;
                reg.benutzerschluessel = benutzerschluessel;
                reg.kassenidentifikationsnummer = kassenidentifikationsummer;
                if (!string.IsNullOrEmpty(kundeninfo))
                {
                    reg.kundeninfo = kundeninfo;
                }
                // Matches SatzNr "1" on the result: each package carries exactly one record.
                reg.satznr = "1";
                rkdb.Items = new object[1];
                rkdb.Items[0] = reg;
                rkr.rkdb = rkdb;
                rkr.art_uebermittlung = art;

                // A transport or service fault throws here and lands in the catch below.
                WelnoVex.registrierkassenService.rkdbResponse resp = rks.rkdb(rkr);

                this.parseServerReturnValue(resp, ref retValue);
            }
            catch (Exception ex)
            {
                // Any exception while building, sending or reading the request turns the result
                // into a failure whose message is only the exception text, replacing earlier
                // messages.
                retValue.ActionSuccess = false;
                retValue.ActionResultMessage = ex.Message;
            }
            finally
            {
                // Runs after success, a server-reported error and an exception alike; its return
                // value is dropped.
                LogoutFromCashRegisterService();
            }

            return retValue;
        }

        /// <summary>
        /// Registers a signature unit with the same login, send and logout cycle as
        /// RegisterCashRegister, carrying the unit kind, a VDA code and a certificate serial number
        /// inside a registrierung_se record.
        /// </summary>
        public cCashRegisterReturnValue RegisterSignatureUnit(string paket_nr, string kundeninfo, WelnoVex.registrierkassenService.art_se art_se, cCashRegister.VDA vda_id, string zertifikat, bool zertIsHex, WelnoVex.registrierkassenService.art_uebermittlung art,string fastnr="")
        {
            cCashRegisterReturnValue retValue = new cCashRegisterReturnValue();
            retValue.ActionSuccess = true;

            retValue = LoginToCashRegisterService();
            retValue.SatzNr = "1";
            retValue.PaketNr = paket_nr;

            if (!retValue.ActionSuccess)
            {
                return retValue;
            }

            try
            {
                WelnoVex.registrierkassenService.rkdbService rks = new WelnoVex.registrierkassenService.rkdbService();
                WelnoVex.registrierkassenService.rkdbRequest rkr = new WelnoVex.registrierkassenService.rkdbRequest();
                WelnoVex.registrierkassenService.rkdb rkdb = new WelnoVex.registrierkassenService.rkdb();
                WelnoVex.registrierkassenService.registrierung_se se = new WelnoVex.registrierkassenService.registrierung_se();

                rkr.tid = tid;
                rkr.benid = benid;
                rkr.id = sessionID;
                if (!string.IsNullOrEmpty(fastnr))
                {
                    rkdb.fastnr = fastnr;
                }
                rkdb.paket_nr = paket_nr;
                rkdb.ts_erstellung = DateTime.Now;
                se.satznr = "1";
                if (!string.IsNullOrEmpty(kundeninfo))
                {
                    se.kundeninfo = kundeninfo;
                }

                se.art_se = art_se;
                string s = string.Empty;
                // A value outside the three members leaves s empty, and that empty string is then
                // sent as vda_id.
                switch (vda_id)
                {
                    case cCashRegister.VDA.ATrust:
                        s = "AT1"; break;
                    case cCashRegister.VDA.GlobalTrust:
                        s = "AT2"; break;
                    case cCashRegister.VDA.TestAccess:
                        s = "AT9"; break;
                }
                se.vda_id = s;

                WelnoVex.registrierkassenService.zertifikatsseriennummer zert = new WelnoVex.registrierkassenService.zertifikatsseriennummer();
                zert.hex = zertIsHex;
                // Both flags follow zertIsHex; under the Specified convention of generated
                // serializer proxies, false leaves the hex flag out of the request rather than
                // sending it as false.
                zert.hexSpecified = zertIsHex;
                // ToString on a string returns the same text; a null zertifikat throws here, and
                // the catch reports that as a failure.
                zert.Value = zertifikat.ToString();

                se.Item = zert;
                rkdb.Items = new object[1];
                rkdb.Items[0] = se;
                rkr.rkdb = rkdb;
                rkr.art_uebermittlung = art;

                WelnoVex.registrierkassenService.rkdbResponse resp = rks.rkdb(rkr);

                this.parseServerReturnValue(resp, ref retValue);
            }
            catch (Exception ex)
            {
                retValue.ActionSuccess = false;
                retValue.ActionResultMessage = ex.Message;
            }
            finally
            {
                LogoutFromCashRegisterService();
            }

            return retValue;
        }

        /// <summary>
        /// Reports a signature unit failure starting at beginn_ausfall with a reason code,
        /// identifying the unit by certificate serial number. The date check comes before the
        /// login, so an invalid date opens no session.
        /// </summary>
        public cCashRegisterReturnValue ReportFailureSignatureUnit(string paket_nr, string kundeninfo, string zertseriennummer, bool zertseriennummerIsHex, cCashRegister.BegruendungscodesAusfall begruendung, DateTime beginn_ausfall, WelnoVex.registrierkassenService.art_uebermittlung art, string fastnr="")
        {
            cCashRegisterReturnValue retValue = new cCashRegisterReturnValue();

            // Only a start strictly after now is rejected; the current instant or any past time
            // passes. At 10:00 a start of 10:05 the same day returns failure without contacting
            // the service.
            if (beginn_ausfall > DateTime.Now)
            {
                retValue.ActionResultMessage = "Der Beginn des Ausfalls kann nicht in der Zukunft liegen";
                retValue.ActionSuccess = false;
                return retValue;
            }

            retValue.ActionSuccess = true;

            retValue = LoginToCashRegisterService();
            retValue.SatzNr = "1";
            retValue.PaketNr = paket_nr;

            if (!retValue.ActionSuccess)
            {
                return retValue;
            }

            try
            {
                WelnoVex.registrierkassenService.rkdbService rks = new WelnoVex.registrierkassenService.rkdbService();
                WelnoVex.registrierkassenService.rkdbRequest rkr = new WelnoVex.registrierkassenService.rkdbRequest();
                WelnoVex.registrierkassenService.rkdb rkdb = new WelnoVex.registrierkassenService.rkdb();
                WelnoVex.registrierkassenService.ausfall_se se = new WelnoVex.registrierkassenService.ausfall_se();
                WelnoVex.registrierkassenService.ausfall af = new WelnoVex.registrierkassenService.ausfall();

                rkr.tid = tid;
                rkr.benid = benid;
                rkr.id = sessionID;
                if (!string.IsNullOrEmpty(fastnr))
                {
                    rkdb.fastnr = fastnr;
                }
                rkdb.paket_nr = paket_nr;
                rkdb.ts_erstellung = DateTime.Now;
                se.satznr = "1";
                if (!string.IsNullOrEmpty(kundeninfo))
                {
                    se.kundeninfo = kundeninfo;
                }

                WelnoVex.registrierkassenService.zertifikatsseriennummer zert = new WelnoVex.registrierkassenService.zertifikatsseriennummer();
                zert.Value = zertseriennummer;
                zert.hexSpecified = zertseriennummerIsHex;
                zert.hex = zertseriennummerIsHex;

                se.Item = zert;
                af.beginn_ausfall = beginn_ausfall;
                // The enum's explicit number is sent, e.g. Diebstahl_oder_sonstiger_Verlust
                // becomes 1.
                af.begruendung = (int)begruendung;
                // The ausfall record holding start and reason is what se.Item holds when the
                // request is sent; the serial number travels in the separate
                // zertifikatsseriennummer field set next.
                se.Item = af;
                se.zertifikatsseriennummer = zert;
                rkdb.Items = new object[1];
                rkdb.Items[0] = se;
                rkr.rkdb = rkdb;
                rkr.art_uebermittlung = art;

                WelnoVex.registrierkassenService.rkdbResponse resp = rks.rkdb(rkr);

                this.parseServerReturnValue(resp, ref retValue);
            }
            catch (Exception ex)
            {
                retValue.ActionSuccess = false;
                retValue.ActionResultMessage = ex.Message;
            }
            finally
            {
                LogoutFromCashRegisterService();
            }

            return retValue;
        }

        /// <summary>
        /// Decommissions a signature unit: the ausfall_se record carries an ausserbetriebnahme item
        /// with only a reason code, so there is no date and no date check.
        /// </summary>
        public cCashRegisterReturnValue ReportOutOfServiceSignatureUnit(string paket_nr, string kundeninfo, string zertseriennummer, bool zertseriennummerIsHex, cCashRegister.BegruendungscodesAusfall begruendung, WelnoVex.registrierkassenService.art_uebermittlung art, string fastnr="")
        {
            cCashRegisterReturnValue retValue = new cCashRegisterReturnValue();
            retValue.ActionSuccess = true;

            retValue = LoginToCashRegisterService();
            retValue.SatzNr = "1";
            retValue.PaketNr = paket_nr;

            if (!retValue.ActionSuccess)
            {
                return retValue;
            }

            try
            {
                WelnoVex.registrierkassenService.rkdbService rks = new WelnoVex.registrierkassenService.rkdbService();
                WelnoVex.registrierkassenService.rkdbRequest rkr = new WelnoVex.registrierkassenService.rkdbRequest();
                WelnoVex.registrierkassenService.rkdb rkdb = new WelnoVex.registrierkassenService.rkdb();
                WelnoVex.registrierkassenService.ausfall_se se = new WelnoVex.registrierkassenService.ausfall_se();
                WelnoVex.registrierkassenService.ausserbetriebnahme ab = new WelnoVex.registrierkassenService.ausserbetriebnahme();
                
                rkr.tid = tid;
                rkr.benid = benid;
                rkr.id = sessionID;
                if (!string.IsNullOrEmpty(fastnr))
                {
                    rkdb.fastnr = fastnr;
                }
                rkdb.paket_nr = paket_nr;
                rkdb.ts_erstellung = DateTime.Now;
                se.satznr = "1";
                if (!string.IsNullOrEmpty(kundeninfo))
                {
                    se.kundeninfo = kundeninfo;
                }

                WelnoVex.registrierkassenService.zertifikatsseriennummer zert = new WelnoVex.registrierkassenService.zertifikatsseriennummer();
                zert.Value = zertseriennummer;
                zert.hex = zertseriennummerIsHex;
                zert.hexSpecified = zertseriennummerIsHex;
                // Cast to the enum's number, e.g.
                // Ausserbetriebnahme_Signatureinheit_irreparabler_Ausfall is sent as 7.
                ab.begruendung = (int)begruendung;
                se.Item = ab;
                se.zertifikatsseriennummer = zert;
                rkdb.Items = new object[1];
                rkdb.Items[0] = se;
                rkr.rkdb = rkdb;
                rkr.art_uebermittlung = art;

                WelnoVex.registrierkassenService.rkdbResponse resp = rks.rkdb(rkr);

                this.parseServerReturnValue(resp, ref retValue);
            }
            catch (Exception ex)
            {
                retValue.ActionSuccess = false;
                retValue.ActionResultMessage = ex.Message;
            }
            finally
            {
                LogoutFromCashRegisterService();
            }

            return retValue;
        }

        /// <summary>
        /// Reports a signature unit back in service as of ende_ausfall through a
        /// wiederinbetriebnahme_se record with the certificate serial; unlike the failure report,
        /// this date is not compared with the clock.
        /// </summary>
        public cCashRegisterReturnValue ReportRecomissioningSignatureUnit(string paket_nr, string kundeninfo, string zertseriennummer, bool zertseriennummerIsHex, DateTime ende_ausfall, WelnoVex.registrierkassenService.art_uebermittlung art, string fastnr="")
        {
            cCashRegisterReturnValue retValue = new cCashRegisterReturnValue();
            retValue.ActionSuccess = true;

            retValue = LoginToCashRegisterService();
            retValue.SatzNr = "1";
            retValue.PaketNr = paket_nr;

            if (!retValue.ActionSuccess)
            {
                return retValue;
            }

            try
            {
                WelnoVex.registrierkassenService.rkdbService rks = new WelnoVex.registrierkassenService.rkdbService();
                WelnoVex.registrierkassenService.rkdbRequest rkr = new WelnoVex.registrierkassenService.rkdbRequest();
                WelnoVex.registrierkassenService.rkdb rkdb = new WelnoVex.registrierkassenService.rkdb();
                WelnoVex.registrierkassenService.wiederinbetriebnahme_se se = new WelnoVex.registrierkassenService.wiederinbetriebnahme_se();
                
                rkr.tid = tid;
                rkr.benid = benid;
                rkr.id = sessionID;
                if (!string.IsNullOrEmpty(fastnr))
                {
                    rkdb.fastnr = fastnr;
                }
                rkdb.paket_nr = paket_nr;
                rkdb.ts_erstellung = DateTime.Now;
                se.satznr = "1";
                // kundeninfo is assigned as given here, so null or an empty string reaches the
                // record instead of being skipped as in the other operations.
                se.kundeninfo = kundeninfo;
                se.ende_ausfall = ende_ausfall;

                WelnoVex.registrierkassenService.zertifikatsseriennummer zert = new WelnoVex.registrierkassenService.zertifikatsseriennummer();
                zert.Value = zertseriennummer;
                zert.hex = zertseriennummerIsHex;
                zert.hexSpecified = zertseriennummerIsHex;
                se.zertifikatsseriennummer = zert;
                rkdb.Items = new object[1];
                rkdb.Items[0] = se;
                rkr.rkdb = rkdb;
                rkr.art_uebermittlung = art;

                WelnoVex.registrierkassenService.rkdbResponse resp = rks.rkdb(rkr);

                this.parseServerReturnValue(resp, ref retValue);
            }
            catch (Exception ex)
            {
                retValue.ActionSuccess = false;
                retValue.ActionResultMessage = ex.Message;
            }
            finally
            {
                LogoutFromCashRegisterService();
            }

            return retValue;
        }

        /// <summary>
        /// Reports a cash register failure: the same future-date guard as the signature unit
        /// variant, then an ausfall_kasse record naming the register by kassenidentifikationsnummer
        /// with an ausfall item holding start and reason.
        /// </summary>
        public cCashRegisterReturnValue ReportFailureCashRegister(string paket_nr, string kundeninfo, string kassenidentifikationsnummer, cCashRegister.BegruendungscodesAusfall begruendung, DateTime beginn_ausfall, WelnoVex.registrierkassenService.art_uebermittlung art, string fastnr="")
        {
            cCashRegisterReturnValue retValue = new cCashRegisterReturnValue();

            if (beginn_ausfall > DateTime.Now)
            {
                retValue.ActionResultMessage = "Der Beginn des Ausfalls kann nicht in der Zukunft liegen";
                retValue.ActionSuccess = false;
                return retValue;
            }

            retValue.ActionSuccess = true;

            retValue = LoginToCashRegisterService();
            retValue.SatzNr = "1";
            retValue.PaketNr = paket_nr;

            if (!retValue.ActionSuccess)
            {
                return retValue;
            }

            try
            {
                WelnoVex.registrierkassenService.rkdbService rks = new WelnoVex.registrierkassenService.rkdbService();
                WelnoVex.registrierkassenService.rkdbRequest rkr = new WelnoVex.registrierkassenService.rkdbRequest();
                WelnoVex.registrierkassenService.rkdb rkdb = new WelnoVex.registrierkassenService.rkdb();
                WelnoVex.registrierkassenService.ausfall_kasse ak = new WelnoVex.registrierkassenService.ausfall_kasse();
                WelnoVex.registrierkassenService.ausfall af = new WelnoVex.registrierkassenService.ausfall();

                rkr.tid = tid;
                rkr.benid = benid;
                rkr.id = sessionID;
                if (!string.IsNullOrEmpty(fastnr))
                {
                    rkdb.fastnr = fastnr;
                }
                rkdb.paket_nr = paket_nr;
                rkdb.ts_erstellung = DateTime.Now;
                ak.satznr = "1";
                ak.kassenidentifikationsnummer = kassenidentifikationsnummer;
                if (!string.IsNullOrEmpty(kundeninfo))
                {
                    ak.kundeninfo = kundeninfo;
                }
                // Start and reason travel inside the ausfall item attached to the register record,
                // not on the record itself.
                af.beginn_ausfall = beginn_ausfall;
                af.begruendung = (int)begruendung;

                ak.Item = af;
                rkdb.Items = new object[1];
                rkdb.Items[0] = ak;
                rkr.rkdb = rkdb;
                rkr.art_uebermittlung = art;

                WelnoVex.registrierkassenService.rkdbResponse resp = rks.rkdb(rkr);

                this.parseServerReturnValue(resp, ref retValue);
            }
            catch (Exception ex)
            {
                retValue.ActionSuccess = false;
                retValue.ActionResultMessage = ex.Message;
            }
            finally
            {
                LogoutFromCashRegisterService();
            }

            return retValue;
        }

        /// <summary>
        /// Decommissions a cash register: an ausfall_kasse record with an ausserbetriebnahme item
        /// carrying only the reason code; no date is involved.
        /// </summary>
        public cCashRegisterReturnValue ReportOutOfServiceCashRegister(string paket_nr, string kundeninfo, string kassenidentifikationsnummer, cCashRegister.BegruendungscodesAusfall begruendung, WelnoVex.registrierkassenService.art_uebermittlung art, string fastnr="")
        {
            cCashRegisterReturnValue retValue = new cCashRegisterReturnValue();
            retValue.ActionSuccess = true;

            retValue = LoginToCashRegisterService();
            retValue.SatzNr = "1";
            retValue.PaketNr = paket_nr;

            if (!retValue.ActionSuccess)
            {
                return retValue;
            }

            try
            {
                WelnoVex.registrierkassenService.rkdbService rks = new WelnoVex.registrierkassenService.rkdbService();
                WelnoVex.registrierkassenService.rkdbRequest rkr = new WelnoVex.registrierkassenService.rkdbRequest();
                WelnoVex.registrierkassenService.rkdb rkdb = new WelnoVex.registrierkassenService.rkdb();
                WelnoVex.registrierkassenService.ausfall_kasse ak = new WelnoVex.registrierkassenService.ausfall_kasse();
                WelnoVex.registrierkassenService.ausserbetriebnahme ab = new WelnoVex.registrierkassenService.ausserbetriebnahme();

                rkr.tid = tid;
                rkr.benid = benid;
                rkr.id = sessionID;
                if (!string.IsNullOrEmpty(fastnr))
                {
                    rkdb.fastnr = fastnr;
                }
                rkdb.paket_nr = paket_nr;
                rkdb.ts_erstellung = DateTime.Now;
                ak.satznr = "1";
                ak.kassenidentifikationsnummer = kassenidentifikationsnummer;
                if (!string.IsNullOrEmpty(kundeninfo))
                {
                    ak.kundeninfo = kundeninfo;
                }
                ab.begruendung = (int)begruendung;

                ak.Item = ab;
                rkdb.Items = new object[1];
                rkdb.Items[0] = ak;
                rkr.rkdb = rkdb;
                rkr.art_uebermittlung = art;

                WelnoVex.registrierkassenService.rkdbResponse resp = rks.rkdb(rkr);

                this.parseServerReturnValue(resp, ref retValue);
            }
            catch (Exception ex)
            {
                retValue.ActionSuccess = false;
                retValue.ActionResultMessage = ex.Message;
            }
            finally
            {
                LogoutFromCashRegisterService();
            }

            return retValue;
        }

        /// <summary>
        /// Recommissions a cash register as of ende_ausfall through a wiederinbetriebnahme_kasse
        /// record; like the signature unit version it copies kundeninfo unconditionally and does
        /// not check the date.
        /// </summary>
        public cCashRegisterReturnValue ReportRecomissioningCashRegister(string paket_nr, string kundeninfo, string kassenidentifikationsnummer, DateTime ende_ausfall, WelnoVex.registrierkassenService.art_uebermittlung art, string fastnr="")
        {
            cCashRegisterReturnValue retValue = new cCashRegisterReturnValue();
            retValue.ActionSuccess = true;

            retValue = LoginToCashRegisterService();
            retValue.SatzNr = "1";
            retValue.PaketNr = paket_nr;

            if (!retValue.ActionSuccess)
            {
                return retValue;
            }

            try
            {
                WelnoVex.registrierkassenService.rkdbService rks = new WelnoVex.registrierkassenService.rkdbService();
                WelnoVex.registrierkassenService.rkdbRequest rkr = new WelnoVex.registrierkassenService.rkdbRequest();
                WelnoVex.registrierkassenService.rkdb rkdb = new WelnoVex.registrierkassenService.rkdb();
                WelnoVex.registrierkassenService.wiederinbetriebnahme_kasse wk = new WelnoVex.registrierkassenService.wiederinbetriebnahme_kasse();
                
                rkr.tid = tid;
                rkr.benid = benid;
                rkr.id = sessionID;
                if (!string.IsNullOrEmpty(fastnr))
                {
                    rkdb.fastnr = fastnr;
                }
                rkdb.paket_nr = paket_nr;
                rkdb.ts_erstellung = DateTime.Now;
                wk.satznr = "1";
                wk.kundeninfo = kundeninfo;
                wk.ende_ausfall = ende_ausfall;
                wk.kassenidentifikationsnummer = kassenidentifikationsnummer;

                rkdb.Items = new object[1];
                rkdb.Items[0] = wk;
                rkr.rkdb = rkdb;
                rkr.art_uebermittlung = art;

                WelnoVex.registrierkassenService.rkdbResponse resp = rks.rkdb(rkr);

                this.parseServerReturnValue(resp, ref retValue);
            }
            catch (Exception ex)
            {
                retValue.ActionSuccess = false;
                retValue.ActionResultMessage = ex.Message;
            }
            finally
            {
                LogoutFromCashRegisterService();
            }

            return retValue;
        }

        /// <summary>
        /// Submits one receipt string for checking in a belegpruefung record. It is the only
        /// operation that reads the response through parseServerVerificationResult, so failure
        /// comes from verification states rather than rkdbMessage return codes.
        /// </summary>
        public cCashRegisterReturnValue SalesReceiptCheck(string paket_nr, string kundeninfo, string beleg, WelnoVex.registrierkassenService.art_uebermittlung art, string fastnr="")
        {
            cCashRegisterReturnValue retValue = new cCashRegisterReturnValue();
            retValue.ActionSuccess = true;

            retValue = LoginToCashRegisterService();
            retValue.SatzNr = "1";
            retValue.PaketNr = paket_nr;

            if (!retValue.ActionSuccess)
            {
                return retValue;
            }

            try
            {
                WelnoVex.registrierkassenService.rkdbService rks = new WelnoVex.registrierkassenService.rkdbService();
                WelnoVex.registrierkassenService.rkdbRequest rkr = new WelnoVex.registrierkassenService.rkdbRequest();
                WelnoVex.registrierkassenService.rkdb rkdb = new WelnoVex.registrierkassenService.rkdb();

                rkr.tid = tid;
                rkr.benid = benid;
                rkr.id = sessionID;
                if (!string.IsNullOrEmpty(fastnr))
                {
                    rkdb.fastnr = fastnr;
                }
                rkdb.paket_nr = paket_nr;
                rkdb.ts_erstellung = DateTime.Now;

                WelnoVex.registrierkassenService.belegpruefung bp = new WelnoVex.registrierkassenService.belegpruefung();
                bp.beleg = beleg;
                if (!string.IsNullOrEmpty(kundeninfo))
                {
                    bp.kundeninfo = kundeninfo;
                }
                bp.satznr = "1";
                rkdb.Items = new object[1];
                rkdb.Items[0] = bp;
                rkr.rkdb = rkdb;
                rkr.art_uebermittlung = art;

                WelnoVex.registrierkassenService.rkdbResponse resp = rks.rkdb(rkr);

                // rkdbMessage entries of this response are not examined here, only the
                // verification list.
                this.parseServerVerificationResult(resp, ref retValue);
            }
            catch (Exception ex)
            {
                retValue.ActionSuccess = false;
                retValue.ActionResultMessage = ex.Message;
            }
            finally
            {
                LogoutFromCashRegisterService();
            }

            return retValue;
        }

        #endregion
    }

    /// <summary>
    /// COM-visible holder for a parsed BUMI document: ParseBumiXML fills the header properties and
    /// the booking line list, and GetBuchungszeilenInArray hands the lines to COM callers as an
    /// array.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class cBUMI
    {
        /// <summary>
        /// Null until ParseBumiXML reaches the booking section; each parse that gets there replaces
        /// it with a new list rather than appending.
        /// </summary>
        private List<cBumiBuchungszeile> Buchungszeilen;

        public string FastNr { get; set; }

        /// <summary>
        /// Filled from ASALDO; keeps its previous value, 0 at first, when the element is missing.
        /// </summary>
        public double Anfangsaldo { get; set; }

        public double Endsaldo { get; set; }

        public string BumiNr { get; set; }

        #region publicMethoden für BUMI

        /// <summary>
        /// Copies the lines into a new array in list order so COM clients receive an array rather
        /// than a generic list; the array holds references to the same line objects. Returns null,
        /// not an empty array, when no parse has reached the booking section.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public cBumiBuchungszeile[] GetBuchungszeilenInArray()
        {
            if (Buchungszeilen != null)
            {
                int idx = 0;
                cBumiBuchungszeile[] rval = new cBumiBuchungszeile[Buchungszeilen.Count];
                foreach (cBumiBuchungszeile b in Buchungszeilen)
                {
                    rval[idx] = b;
                    idx++;
                }
                return rval;
            }
            return null;
        }

        /// <summary>
        /// Loads the string and continues only if the root DOKUMENT element carries exactly one
        /// attribute whose value is BUMI; the attribute's name is not checked. Header fields and
        /// booking lines are then read with fixed paths. Any exception, such as malformed XML or an
        /// unparseable number or date, yields false.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool ParseBumiXML(string xmlstring)
        {
            try
            {
                System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
                System.Xml.XmlNode nd = null;

                xml.LoadXml(xmlstring);

                // The path is relative to the document node, so it only matches when DOKUMENT is
                // the root element.
                nd = xml.SelectSingleNode("DOKUMENT");
                if (nd == null)
                {
                    //kein DOKUMENT Tag, also keine gültige BUMI Datei.
                    return false;
                }

                // Zero attributes and two or more attributes both reject the document.
                if ((nd.Attributes.Count == 1))
                {
                    if (nd.Attributes[0].Value != "BUMI")
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

                // A missing header element leaves the matching property at the value from any
                // earlier parse on this instance.
                nd = xml.SelectSingleNode("DOKUMENT/OB");
                if (nd != null)
                {
                    FastNr = nd.InnerText;
                }

                nd = xml.SelectSingleNode("DOKUMENT/BUMINR");
                if (nd != null)
                {
                    BumiNr = nd.InnerText;
                }

                nd = xml.SelectSingleNode("DOKUMENT/ASALDO");
                if (nd != null)
                {
                    //aus dem xml kommt es als invariant decimal split
                    Anfangsaldo = double.Parse(nd.InnerText.Replace(".", ","));
                }

                nd = xml.SelectSingleNode("DOKUMENT/ESALDO");
                if (nd != null)
                {
                    //aus dem xml kommt es als invariant decimal split
                    Endsaldo = double.Parse(nd.InnerText.Replace(".", ","));
                }

                // Each BUCHUNGEN element groups BUCHUNG children; a document without
                // LISTEBUCHUNGEN yields an empty list and still returns true.
                System.Xml.XmlNodeList nodelist = xml.SelectNodes("DOKUMENT/LISTEBUCHUNGEN/BUCHUNGEN");
                Buchungszeilen = new List<cBumiBuchungszeile>();
                foreach (System.Xml.XmlNode nlist in nodelist)
                {
                    System.Xml.XmlNodeList nl2 = nlist.SelectNodes("BUCHUNG");
                    foreach (System.Xml.XmlNode nn in nl2)
                    {
                        cBumiBuchungszeile bsz = new cBumiBuchungszeile();

                        // TAG is looked up under the BUCHUNGEN group, not the BUCHUNG, so every
                        // line of one group gets the same date; a group without TAG leaves
                        // Buchungsdatum at DateTime.MinValue.
                        nd = nlist.SelectSingleNode("TAG");
                        if (nd != null)
                        {
                            // A date pattern in string.Format does not reshape a string argument,
                            // so DateTime.Parse reads the TAG text as it stands under the current
                            // culture.
                            bsz.Buchungsdatum = DateTime.Parse(string.Format("{0:dd.MM.yyyy}", nd.InnerText));
                        }

                        nd = nn.SelectSingleNode("BTEXT");
                        if (nd != null)
                        {
                            bsz.Buchungstext = nd.InnerText;
                        }

                        nd = nn.SelectSingleNode("BBETR");
                        if (nd != null)
                        {
                            // For example BBETR 12.50 becomes 12,50, which parses as 12.5 where
                            // the comma is the decimal separator.
                            bsz.Betrag = double.Parse(nd.InnerText.Replace(".", ","));
                        }
                        // A BUCHUNG without BTEXT or BBETR is still added, with null text or a
                        // zero amount.
                        Buchungszeilen.Add(bsz);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion
    }

    /// <summary>
    /// Plain data for one booking line; unset fields keep their defaults of DateTime.MinValue, null
    /// and 0.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class cBumiBuchungszeile
    {
        public DateTime Buchungsdatum { get; set; }
        public string Buchungstext { get; set; }
        public double Betrag { get; set; }
    }

    /// <summary>
    /// Independent auto-properties with no validation or parsing; both DateTime fields read
    /// DateTime.MinValue until assigned.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class cDataboxListEntry
    {
        public string anbringen { get; set; }
        public string appl { get; set; }
        public string applkey { get; set; }
        public DateTime datbesch { get; set; }
        public string erltyp { get; set; }
        public string fileart { get; set; }
        public string filebez { get; set; }
        public string name { get; set; }
        public string stnr { get; set; }
        public DateTime tsZust { get; set; }


    }
}
