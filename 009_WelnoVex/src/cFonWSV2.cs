/*
 * Wraps generated SOAP client proxies for login, file upload, databox retrieval and UID checks
 * behind a COM-visible class. LoginToSession stores the session id, tid and benid on success and
 * sets bolSessionLogin. Every public method that talks to a service, apart from LoginToSession and
 * CheckUID, first checks that flag and returns a local no_session code when it is false; otherwise
 * it sends the three stored values with its request. Each call builds a new service proxy and
 * assigns it the system web proxy, and integer result codes from the services are cast straight
 * into the enums below. The BUMI, protocol and Bescheid methods list entries with a type filter
 * and then fetch each entry's content through the detail methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using WelnoVex;
using System.Runtime.InteropServices;
using System.Net;

namespace WelnoVex
{
    [ComVisible(true)]
    public class cFonWSV2 : IDisposable
    {
        /// <summary>
        /// Sent as the hersteller value at login; GetHersteller picks this constant or the next one
        /// according to the briteniaclient flag.
        /// </summary>
        private const string UID_Quaviro = "<HERSTELLER_UID_1>";
        private const string UID_Britenia = "<HERSTELLER_UID_2>";

        /// <summary>
        /// Created in the constructor and used for login and logout; Dispose sets it to null, after
        /// which either call throws a NullReferenceException.
        /// </summary>
        private WelnoVex.sessionService.sessionService session;
        /// <summary>
        /// Set only by a successful LoginToSession; the upload, logout and databox methods test it
        /// before calling a service.
        /// </summary>
        private Boolean bolSessionLogin = false;

        /// <summary>
        /// Filled together with strTid and strBenId on a successful login and passed with each
        /// later request.
        /// </summary>
        private String strSessionId = String.Empty;
        private String strTid = String.Empty;
        private String strBenId = String.Empty; 

        //constructors
        public cFonWSV2()
        {
            session = new WelnoVex.sessionService.sessionService();
        }

        public void Dispose()
        {
            session = null;
        }


        //return codes
        [ComVisible(true)]
        public enum enSessionLoginReturnCodes
        {
            /// <summary>
            /// Apart from no_session, which is produced locally when no login has succeeded, these
            /// come straight from the login or logout result; a code not listed still casts and
            /// shows as its number.
            /// </summary>
            ok = 0,
            session_expired = -1,
            noconnection_maintainancework = -2,
            technical_failure = -3,
            logindata_invalid = -4,
            userlocked_aftermultiplefailure = -5,
            userlocked = -6,
            user_invalidwebserviceuser = -7,
            no_session = -8
        }

        [ComVisible(true)]
        public enum enUploadReturnCodes
        {
            /// <summary>
            /// no_session and error_reading_file are produced locally; the other values come from
            /// the upload service.
            /// </summary>
            ok = 0,
            session_expired = -1,
            noconnection_maintainancework = -2,
            technical_failure = -3,
            parser_error = -4,
            missing_rights = -5,
            no_session = -6,
            error_reading_file = -7
            
        }

        [ComVisible(true)]
        public enum enDataboxReturnCodes
        {
            /// <summary>
            /// Only no_session is produced locally; the other values are the databox service result
            /// cast directly.
            /// </summary>
            ok = 0,
            session_expired = -1,
            noconnection_maintainancework = -2,
            technical_failure = -3,
            noDateperiodgiven = -4,
            datePeriodInvalid31DaysInPast = -5,
            datePeriodInvalid7DaysInFuture = -6,
            no_session = -7
        }

        [ComVisible(true)]
        public enum enUploadSubmissionType
        {
            U30, JAHR_ERKL, L1,
            KOM, SB, Item108,
            Item108AB, U13, JAB,
            IVF, RZ , DUE,
            UEB, FVAN, ZEAN,
            SBS, KOMU, EUST,
            TVW, SBZ, BIL,
            VAT, VATAB, BET,
            LFH, FPH, NOVA,
            STAB, KA1, KDUEB
        }

        [ComVisible(true)]
        public enum enUploadSubmissionProductionType
        {
            T, P
        }

        [ComVisible(true)]
        public enum enUIDServiceReturnCodes
        {
            ok = 0,
            session_expired = -1,
            noconnection_maintainancework = -2,
            technical_failure = -3,
            missinguserrights = -4,
            invalidPurchaserUID = 1,
            wrongPurchaserUID = 4,
            invalidSubscriberUID = 5,
            memberStateDisallowRequest = 10,
            subscriberUIDDoesNotStartWithATU = 101,
            OnlyLevelOneRequestAllowed = 103,
            memberStateNotReachable = 1511
        }

        //private methods
        private string GetHersteller(bool briteniaclient)
        {
            string result = string.Empty;
            if (briteniaclient)
            {
                
                result = UID_Britenia; 
            }
            else
            {
                result = UID_Quaviro;
            }
            return result;
        }

        /// <summary>
        /// Builds a fresh system proxy for each call and authenticates to it with the default
        /// network credentials of the current security context.
        /// </summary>
        private System.Net.IWebProxy GetDefaultProxy()
        {
            System.Net.IWebProxy netWebProxy = System.Net.WebRequest.GetSystemWebProxy();

            netWebProxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
            return netWebProxy;
        }


        /// <summary>
        /// Returns the service code cast to the enum; only code 0 stores the session values and
        /// sets the flag, so a failed login leaves an earlier stored session in place. sessionid
        /// and msg come from the service whatever the result.
        /// </summary>
        [ComVisible(true)]
        public enSessionLoginReturnCodes LoginToSession(String tid, String benid, String pin, bool briteniaclient, out String sessionid, out String msg)
        {
            
            // SecurityProtocol is process-wide, so this switches every later connection in the
            // application domain to TLS 1.2, not only this class; the other methods do not set it
            // again.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            int ret;
            string hersteller = this.GetHersteller(briteniaclient);

            session.Proxy = GetDefaultProxy();
            
            sessionid = session.login(tid, benid, pin, hersteller, out ret, out msg);


            if (ret == 0) //login success
            {
                this.strSessionId = sessionid;
                this.strTid = tid;
                this.strBenId = benid;

                this.bolSessionLogin = true;
            }

            return (enSessionLoginReturnCodes)ret;
        }

        /// <summary>
        /// Sends the stored tid, benid and session id to logout and casts its code; the local flag
        /// and stored values are not changed here.
        /// </summary>
        [ComVisible(true)]
        public enSessionLoginReturnCodes LogOutFromSession(out String msg)
        {
            if (!this.bolSessionLogin)
            {
                msg = "Keine gültige Session";
                return enSessionLoginReturnCodes.no_session;
            }

            return (enSessionLoginReturnCodes)session.logout(this.strTid, this.strBenId, this.strSessionId, out msg);

        }

        /// <summary>
        /// Reads the whole file into a string and passes it to the same upload call that
        /// UploadDataString uses.
        /// </summary>
        [ComVisible(true)]
        public enUploadReturnCodes UploadDataFile(enUploadSubmissionType datatype, enUploadSubmissionProductionType art, String file, out String msg)
        {
            if (!bolSessionLogin)
            {
                msg = "Keine Session vorhanden";
                return enUploadReturnCodes.no_session;
            }

            string strFile = string.Empty;
            try
            {
                // Encoding.Default decodes with the system's ANSI code page, so characters arrive
                // unchanged only if the file is in that encoding.
                using (StreamReader sr = new StreamReader(file, System.Text.Encoding.Default))
                {
                    strFile = sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return enUploadReturnCodes.error_reading_file;
            }

            WelnoVex.uploadService.fileuploadService fus = new WelnoVex.uploadService.fileuploadService();

            fus.Proxy = GetDefaultProxy();
            
            return (enUploadReturnCodes)fus.upload(this.strTid, this.strBenId, this.strSessionId, (WelnoVex.uploadService.fileuploadRequestArt)datatype, (WelnoVex.uploadService.fileuploadRequestUebermittlung)art, strFile, out msg);

        }

        /// <summary>
        /// Sends data unchanged as the upload payload and skips the file read.
        /// </summary>
        [ComVisible(true)]
        public enUploadReturnCodes UploadDataString(enUploadSubmissionType datatype, enUploadSubmissionProductionType art, String data, out String msg)
        {
            if (!bolSessionLogin)
            {
                msg = "Keine Session vorhanden";
                return enUploadReturnCodes.no_session;
            }

         
            WelnoVex.uploadService.fileuploadService fus = new WelnoVex.uploadService.fileuploadService();

            fus.Proxy = GetDefaultProxy();

            return (enUploadReturnCodes)fus.upload(this.strTid, this.strBenId, this.strSessionId, (WelnoVex.uploadService.fileuploadRequestArt)datatype, (WelnoVex.uploadService.fileuploadRequestUebermittlung)art, data, out msg);
        }

        /// <summary>
        /// Lists entries with filter "M", then downloads each entry whose anbringen is "BUMI" as a
        /// string and keeps it when cBUMI.ParseBumiXML returns true. The array has one slot per
        /// BUMI entry, and successful ones are packed at the front, so three entries with the
        /// second failing give [a, c, null]. returnCode is ok even when entries fail, and msg holds
        /// the last detail call's message.
        /// </summary>
        public cBUMI[] RetrieveBUMI(Boolean usePeriod, DateTime periodFrom, DateTime periodTo, out String msg, out enDataboxReturnCodes returnCode)
        {
            if (!bolSessionLogin)
            {
                msg = "Keine Session vorhanden";
                returnCode = enDataboxReturnCodes.no_session;
                return null;
            }

            WelnoVex.databoxService.databoxService dbs = new WelnoVex.databoxService.databoxService();
            dbs.Proxy = GetDefaultProxy();

            WelnoVex.databoxService.databoxListEntry[] dbl = null;
            int ret = dbs.getDatabox(this.strTid, this.strBenId, this.strSessionId, "M", periodFrom, usePeriod, periodTo, usePeriod, out msg, out dbl);
  
            if(ret == 0)
            {
                cBUMI[] entry = new cBUMI[dbl.Where(x => x.anbringen == "BUMI").Count()];
                int entrycount = 0;

                for (int i = 0; i <= dbl.GetUpperBound(0); i++)
                {
                    if (dbl[i].anbringen == "BUMI")
                    {
                        enDataboxReturnCodes retx;
                        String xml = this.RetrieveDataboxDetailAsString(dbl[i].applkey, out msg, out retx);

                        if (retx == enDataboxReturnCodes.ok)
                        {
                            cBUMI tmp = new cBUMI();
                            if (tmp.ParseBumiXML(xml))
                            {
                                entry[entrycount] = tmp;
                                entrycount++;
                            }
                        }
                    }

                }

                returnCode = enDataboxReturnCodes.ok;
                return entry;

            }

            returnCode = (enDataboxReturnCodes)ret;
            return null;
        }

        /// <summary>
        /// Lists every entry with an empty type filter and copies the fields one to one into
        /// cDataboxListEntry, ts_zust going to tsZust; no content is downloaded. An empty listing
        /// gives an empty array, since GetUpperBound(0) + 1 is 0.
        /// </summary>
        [ComVisible(true)]
        public cDataboxListEntry[] RetrieveDataboxContent(Boolean usePeriod, DateTime periodFrom, DateTime periodTo, out String msg, out enDataboxReturnCodes returnCode)
        {
            if (!bolSessionLogin)
            {
                msg = "Keine Session vorhanden";
                returnCode = enDataboxReturnCodes.no_session;
                return null;
            }

            WelnoVex.databoxService.databoxService dbs = new WelnoVex.databoxService.databoxService();
            dbs.Proxy = GetDefaultProxy();

            WelnoVex.databoxService.databoxListEntry[] dbl = null;
            int ret = dbs.getDatabox(this.strTid, this.strBenId, this.strSessionId, string.Empty, periodFrom, usePeriod, periodTo, usePeriod, out msg, out dbl);

            if (ret == 0)
            {
                cDataboxListEntry[] entry = new cDataboxListEntry[dbl.GetUpperBound(0) + 1];
                for (int i = 0; i <= dbl.GetUpperBound(0); i++)
                {
                    entry[i] = new cDataboxListEntry();
                    entry[i].anbringen = dbl[i].anbringen;
                    entry[i].appl = dbl[i].appl;
                    entry[i].applkey = dbl[i].applkey;
                    entry[i].datbesch = dbl[i].datbesch;
                    entry[i].erltyp = dbl[i].erltyp;
                    entry[i].fileart = dbl[i].fileart;
                    entry[i].filebez = dbl[i].filebez;
                    entry[i].name = dbl[i].name;
                    entry[i].stnr = dbl[i].stnr;
                    entry[i].tsZust = dbl[i].ts_zust;
                }

                returnCode = (enDataboxReturnCodes)ret;
                return entry;

            }

            returnCode = (enDataboxReturnCodes)ret;
            return null;
        }
        /// <summary>
        /// Returns one cDataboxProtocollEntry per listed "P" entry, in list order, even when its
        /// download fails; such an entry carries only DatumZustellung. Each downloaded entry is
        /// parsed and saved into protocollTargetDir, and msg is overwritten by every detail call.
        /// </summary>
        public cDataboxProtocollEntry[] RetrieveDataboxProtocolls(Boolean usePeriod, DateTime periodFrom, DateTime periodTo, String protocollTargetDir, out String msg, out enDataboxReturnCodes returnCode)
        {
            if (!bolSessionLogin)
            {
                msg = "Keine Session vorhanden";
                returnCode = enDataboxReturnCodes.no_session;
                return null;
            }


            WelnoVex.databoxService.databoxService dbs = new WelnoVex.databoxService.databoxService();
            dbs.Proxy = GetDefaultProxy();
            WelnoVex.databoxService.databoxListEntry[] dbl = null;


            int ret = dbs.getDatabox(this.strTid, this.strBenId, this.strSessionId, "P", periodFrom, usePeriod, periodTo, usePeriod, out msg, out dbl);

            if (ret == 0)
            {
                cDataboxProtocollEntry[] entry = new cDataboxProtocollEntry[dbl.GetUpperBound(0) + 1];
                for (int i = 0; i <= dbl.GetUpperBound(0); i++)
                {
                    entry[i] = new cDataboxProtocollEntry();


                    enDataboxReturnCodes retx;
                    String xml = this.RetrieveDataboxDetailAsString(dbl[i].applkey, out msg, out retx);

                    if (retx == enDataboxReturnCodes.ok)
                    {
                        string xmlEnd = string.Empty;
                        // ".xml" is appended unless the name already ends with it in any letter
                        // case, e.g. "P123" becomes "P123.xml" while "P123.XML" is kept.
                        if (!dbl[i].filebez.ToLower().EndsWith(".xml"))
                        {
                            xmlEnd = ".xml";
                        }
                        else
                        {
                            xmlEnd = string.Empty;
                        }

                        entry[i].ParseAndSaveXML(System.IO.Path.Combine(protocollTargetDir, dbl[i].filebez + xmlEnd), xml);
                    }

                    // Taken from the list entry's datbesch whether or not the download or parse
                    // succeeded.
                    entry[i].DatumZustellung = dbl[i].datbesch;

                }

                returnCode = (enDataboxReturnCodes)ret;
                return entry;

            }




            returnCode = (enDataboxReturnCodes)ret;
            return null;

        }

        /// <summary>
        /// Lists "B" entries and writes each entry's decoded content to targetDir under its
        /// unchanged filebez. Only entries written with code 0 are added, so the list can be
        /// shorter than the listing and is empty rather than null when none succeed. null is
        /// returned only for a missing session or a failed listing.
        /// </summary>
        public List<cBescheid> RetrieveBescheide(Boolean usePeriod, DateTime periodFrom, DateTime periodTo, String targetDir, out String msg, out enDataboxReturnCodes returnCode)
        {
            if (!bolSessionLogin)
            {
                msg = "Keine Session vorhanden";
                returnCode = enDataboxReturnCodes.no_session;
                return null;
            }
            List<cBescheid> rt = new List<cBescheid>();

            WelnoVex.databoxService.databoxService dbs = new WelnoVex.databoxService.databoxService();
            dbs.Proxy = GetDefaultProxy();
            WelnoVex.databoxService.databoxListEntry[] dbl = null;
            int ret = dbs.getDatabox(this.strTid, this.strBenId, this.strSessionId, "B", periodFrom, usePeriod, periodTo, usePeriod, out msg, out dbl);

            if (ret == 0)
            {


                for (int i = 0; i <= dbl.GetUpperBound(0); i++)
                {
                    cBescheid bescheid = new cBescheid(dbl[i]);

                    string targetFilename = System.IO.Path.Combine(targetDir, dbl[i].filebez);

                    int rt2 = (int)this.RetrieveDataboxDetailAsFile(dbl[i].applkey, targetFilename, out msg);

                    if (rt2 == 0)
                    {
                        bescheid.Dateiname = targetFilename;
                        rt.Add(bescheid);
                    }

                }

                returnCode = (enDataboxReturnCodes)ret;
                return rt;

            }

            returnCode = (enDataboxReturnCodes)ret;
            return null;
        }

        /// <summary>
        /// Fetches one entry by applkey, decodes its Base64 payload and writes the raw bytes to
        /// filename, replacing any existing file through FileMode.Create. A non-zero service code
        /// writes nothing, while invalid Base64 or an unwritable path throws instead of returning a
        /// code.
        /// </summary>
        [ComVisible(true)]
        public enDataboxReturnCodes RetrieveDataboxDetailAsFile(String applkey, String filename, out String msg)
        {
            if (!bolSessionLogin)
            {
                msg = "Keine Session vorhanden";
                return enDataboxReturnCodes.no_session;
            }


            WelnoVex.databoxService.databoxService dbs = new WelnoVex.databoxService.databoxService();
            dbs.Proxy = GetDefaultProxy();
            String strAppl = string.Empty;
            int ret = dbs.getDataboxEntry(this.strTid, this.strBenId, this.strSessionId, applkey, out msg, out strAppl);

            if (ret == 0)
            {
             

                byte[] decArr = Convert.FromBase64String(strAppl);

                FileStream outStream = new FileStream(filename, FileMode.Create);
                outStream.Write(decArr, 0, decArr.Length);
                outStream.Close();
                outStream.Dispose();

                return (enDataboxReturnCodes)ret;
            }

            return (enDataboxReturnCodes)ret;
        }


        /// <summary>
        /// Returns the decoded bytes, not Base64 text; null for any non-zero code.
        /// </summary>
        [ComVisible(true)]
        public byte[] RetrieveDataboxDetailAsBase64(String applkey, out String msg, out enDataboxReturnCodes returnCode)
        {
            if (!bolSessionLogin)
            {
                msg = "Keine Session vorhanden";
                returnCode = enDataboxReturnCodes.no_session;
                return null;
            }
            
            WelnoVex.databoxService.databoxService dbs = new WelnoVex.databoxService.databoxService();
            dbs.Proxy = GetDefaultProxy();
            String strAppl = string.Empty;
            int ret = dbs.getDataboxEntry(this.strTid, this.strBenId, this.strSessionId, applkey, out msg, out strAppl);

            if (ret == 0)
            {
                byte[] decArr = Convert.FromBase64String(strAppl);

                returnCode = (enDataboxReturnCodes)ret;
                return decArr;
            }

            returnCode = (enDataboxReturnCodes)ret;
            return null;
        }

        /// <summary>
        /// RetrieveBUMI and RetrieveDataboxProtocolls use this to get entry content as text; on
        /// failure it returns an empty string rather than null, so callers go by returnCode.
        /// </summary>
        [ComVisible(true)]
        public String RetrieveDataboxDetailAsString(String applkey, out String msg, out enDataboxReturnCodes returnCode)
        {
            if (!bolSessionLogin)
            {
                msg = "Keine Session vorhanden";
                returnCode = enDataboxReturnCodes.no_session;
                return string.Empty;
            }

            WelnoVex.databoxService.databoxService dbs = new WelnoVex.databoxService.databoxService();
            dbs.Proxy = GetDefaultProxy();

            String strAppl = string.Empty;
            int ret = dbs.getDataboxEntry(this.strTid, this.strBenId, this.strSessionId, applkey, out msg, out strAppl);

            if (ret == 0)
            {
                byte[] decArr = Convert.FromBase64String(strAppl);

                // Bytes are read as UTF-8, then HTML entities are decoded, e.g. &amp; becomes &.
                string decod = WebUtility.HtmlDecode(System.Text.Encoding.UTF8.GetString(decArr));

                returnCode = (enDataboxReturnCodes)ret;
                return decod;
            }

            returnCode = (enDataboxReturnCodes)ret;
            return string.Empty;
        }


        /// <summary>
        /// Skips the login flag check and sends the stored session values as they are, which are
        /// empty before any login. A level of 1 requests Item1 and any other value, including 0 or
        /// 3, requests Item2. Company name and address lines are copied only when the code is 0 and
        /// level is exactly 2, so level 3 queries the second level yet returns no address.
        /// </summary>
        [ComVisible(true)]
        public cUIDCheckReturnValue CheckUID(String subscriberUID, String purchaserUID, int level)
        {
            cUIDCheckReturnValue returnvalue = new cUIDCheckReturnValue();

            string message = String.Empty;
            string companyName = String.Empty;
            string adressLine1 = String.Empty;
            string adressLine2 = String.Empty;
            string adressLine3 = String.Empty;
            string adressLine4 = String.Empty;
            string adressLine5 = String.Empty;
            string adressLine6 = String.Empty;

            WelnoVex.uidService.uidAbfrageService uidab = new WelnoVex.uidService.uidAbfrageService();
            uidab.Proxy = GetDefaultProxy();

            
            WelnoVex.uidService.uidAbfrageServiceRequestStufe stufe;
            if (level == 1)
            {
                stufe = WelnoVex.uidService.uidAbfrageServiceRequestStufe.Item1;
            }
            else
            {
                stufe = WelnoVex.uidService.uidAbfrageServiceRequestStufe.Item2;
            }

            int rc = uidab.uidAbfrage(this.strTid, this.strBenId, this.strSessionId, subscriberUID, purchaserUID, stufe, out message, out companyName, out adressLine1, out adressLine2, out adressLine3, out adressLine4, out adressLine5, out adressLine6);

            if (rc == 0)
            {
                returnvalue.errorMessage = string.Empty;
                returnvalue.returnCode = (enUIDServiceReturnCodes)rc;

                if (level == 2)
                {
                    returnvalue.companyName = companyName;
                    returnvalue.adressLine1 = adressLine1;
                    returnvalue.adressLine2 = adressLine2;
                    returnvalue.adressLine3 = adressLine3;
                    returnvalue.adressLine4 = adressLine4;
                    returnvalue.adressLine5 = adressLine5;
                    returnvalue.adressLine6 = adressLine6;
                }
            }
            else
            {
                returnvalue.errorMessage = message;
                returnvalue.returnCode = (enUIDServiceReturnCodes)rc;
            }

            return returnvalue;
        }

    }
    

}
