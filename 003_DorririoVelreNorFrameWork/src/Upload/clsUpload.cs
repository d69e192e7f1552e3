/*
 * Collects files into named groups, packs some of them into password-protected zip archives and
 * opens others as streams, then sends them to a server together with a generated support text. The
 * transfer goes either through a SOAP upload service in numbered chunks or by FTP, and a mail
 * request follows in both cases. Setting ProgramKey loads the settings XML into doc, which Upload,
 * GetWSObject and FTPUpload all read, so it has to happen before Upload. Upload builds a map from
 * target name to stream and hands it to HTTPUpload or FTPUpload. Those methods report through the
 * shared Fehler field and stop on the bAbgebrochen flag, and the protected Fortschritt_* helpers
 * send progress to both the progress window and the public events.
 */
using System;
using System.IO;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Web;
using Ionic.Zip;
using Ionic.Zlib;
using System.Xml;
using Dorririo.VelreNor.FrameWork.SMSUploadService;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace Dorririo.VelreNor.FrameWork.Upload
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class clsUpload
    {
        /// <summary>
        /// Holds the program key; it stays empty until set, and it names the settings file and the
        /// first server folder level.
        /// </summary>
        private string _ProgramKey = "";
        /// <summary>
        /// Filled by the ProgramKey setter; every server path, credential and endpoint is read from
        /// it with SelectNodes(...)[0].
        /// </summary>
        XmlDocument doc = new XmlDocument();

        /// <summary>
        /// Keyed by the order number from the XML, so the SortedList keeps recipients in ascending
        /// order for Empfänger(index). A second row with the same number makes Add throw, and the
        /// setter catches that.
        /// </summary>
        public SortedList<int, struMailAdressen> MailAdressen = new SortedList<int, struMailAdressen>();
        /// <summary>
        /// Keys decide handling in Upload: an empty key or one ending in .zip is packed into one
        /// archive, "-" uploads each file under its own name, and any other key uploads each file
        /// with the mail link pointing to the key.
        /// </summary>
        public Dictionary<string, List<string>> Dateien = new Dictionary<string, List<string>>(); //<Zieldatei(ohne Pfad),Dateiname mit Pfad>
        /// <summary>
        /// An empty string means no error; bFehler and bOK are derived from its length, and both
        /// upload methods report only through it rather than by throwing.
        /// </summary>
        public string Fehler = "";

        public clsUpload()
        {
        }

        /// <summary>
        /// Goes through the property rather than the field, so the settings load and the recipient
        /// list are filled at construction.
        /// </summary>
        public clsUpload(string pProgramKey)
        {
            ProgramKey = pProgramKey;
        }

        public string ProgramKey
        {
            get { return _ProgramKey; }
            // Loads the settings XML for the key and rebuilds MailAdressen. Any failure ends up in
            // Fehler, and the progress window closes in every case.
            set
            {
                _ProgramKey = value;

                _frmFortschritt = new frmFortschritt();
                _frmFortschritt.Info_anzeigen("Verbindung wird aufgebaut", "Die Mail-Adressen der Support-Mitarbeiter der Firma Nordwerk werden abgerufen!");

                try
                {
                    // These are process-wide ServicePointManager settings and affect every later
                    // connection in the process: TLS 1.2 is forced, and the cache is revalidated
                    // so a changed settings file is fetched again.
                    System.Net.ServicePointManager.Expect100Continue = true;
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    System.Net.WebRequest.DefaultCachePolicy = new RequestCachePolicy(RequestCacheLevel.Revalidate);

                    // For key "ABC" this loads EinstellungenAdresse followed by "ABC.xml".
                    string strAdresse = clsDaten.EinstellungenAdresse + value + ".xml";

                    doc.Load(strAdresse);

                    // Starts a new list so keys from an earlier load cannot collide with the new
                    // rows in Add.
                    MailAdressen = new SortedList<int, struMailAdressen>();
                    foreach (XmlNode node in doc.SelectNodes("dsXML/tblMailAdressen"))
                    {
                        // Each tblMailAdressen row gives order, name and address, and the last two
                        // go through the Entschlüsseln extension before being stored.
                        // Convert.ToInt16 throws for text that is not a number or for values above
                        // 32767.
                        MailAdressen.Add(Convert.ToInt16(node.SelectNodes(clsDaten.fldReihenfolge)[0].InnerText), new struMailAdressen(node.SelectNodes(clsDaten.fldBezeichnung)[0].InnerText.Entschlüsseln(), node.SelectNodes(clsDaten.fldMailAdresse)[0].InnerText.Entschlüsseln()));
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is kept; rows added before the failure stay in
                    // MailAdressen.
                    Fehler = ex.Message;
                }
                finally
                {
                    _frmFortschritt.Fortschritt_Schließen();
                    _frmFortschritt = null;
                }
            }
        }

        /// <summary>
        /// Without pZip the file goes into the default archive named after the support request. A
        /// path already in the same group is ignored, but the same path may sit in several groups.
        /// </summary>
        public void Datei_hinzufügen(string pDatei, string pZip = "")
        {
            if (!Dateien.ContainsKey(pZip))
                Dateien.Add(pZip, new List<string>());

            if (!Dateien[pZip].Contains(pDatei))
                Dateien[pZip].Add(pDatei);
        }

        /// <summary>
        /// Replaces the dictionary instead of clearing it, so a caller still holding the old
        /// reference keeps the old content.
        /// </summary>
        public void Dateien_zurücksetzen()
        {
            Dateien = new Dictionary<string, List<string>>();
        }

        #region "Upload-Templates"

        public delegate void UploadTextEventHandler(string pText);

        public event UploadTextEventHandler UploadTitel;

        public event UploadTextEventHandler UploadInfo;

        public event UploadTextEventHandler UploadDebugInfo;

        public delegate void UploadStateEventHandler(int pProzent);

        public event UploadStateEventHandler UploadState;

        public delegate void UploadStateMBEventHandler(long pBytes, long pGesamtBytes, string pText);

        public event UploadStateMBEventHandler UploadStateMB;

        /// <summary>
        /// Raised once at the end of Upload, after the transfer step. It is not raised when
        /// collecting or zipping ended in an error or a cancel, because Upload returns before
        /// reaching it.
        /// </summary>
        public delegate void UploadCompletedEventHandler(bool pErfolgreich, string pFehlerMeldung = "");

        public event UploadCompletedEventHandler UploadCompleted;
        #endregion

        /// <summary>
        /// Progress window for the current phase. It is created anew for each phase and set to null
        /// after it; the Fortschritt_* helpers dereference it, so they may only run while a phase
        /// is active.
        /// </summary>
        frmFortschritt _frmFortschritt;
        /// <summary>
        /// Timestamp-based id set by Upload; it names the server folder and is passed to every
        /// service call for this request.
        /// </summary>
        public string SupportID;
        /// <summary>
        /// Set by Abbrechen or by the window's cancel event; the upload loops check it before each
        /// chunk and each file.
        /// </summary>
        public bool bAbgebrochen;

        public bool bFehler
        {
            get
            {
                return Fehler.Length > 0;
            }
        }

        public bool bOK
        {
            get
            {
                return !bFehler;
            }
        }

        /// <summary>
        /// Returns an empty string on success, the cancel text when the user cancelled, or the
        /// error text. The collecting phase runs first with its own window, then the transfer phase
        /// with a second window.
        /// </summary>
        public string Upload(
            bool bHTTP,
            bool bSSL,
            string pKundenKürzel,
            string pEmpfänger,
            string pBetreff,
            string pMailText,
            string pSystemInfo,
            bool bmitFortschrittsFenster)
        {
            // Clears any error left by the settings load or by a previous call.
            Fehler = "";
            bAbgebrochen = false;

            _frmFortschritt = new frmFortschritt();

            //Stream = Datei-Daten
            //Zip = Inhalt der Datei "FileName"
            Dictionary<string, Stream> pDateien = new Dictionary<string, Stream>();

            // Produces the form "Supportanfrage YYYY-MM-DD HH-mm-ss", which can serve as a folder
            // name because it contains no slashes or colons.
            SupportID = "Supportanfrage " + DateTime.Today.Year.ToString() + "-" + DateTime.Today.Month.ToString("00") + "-" + DateTime.Today.Day.ToString("00") + " " + DateTime.Now.Hour.ToString("00") + "-" + DateTime.Now.Minute.ToString("00") + "-" + DateTime.Now.Second.ToString("00");
            // Used for the default archive name and for the text file, for example "KD -
            // Supportanfrage ...zip".
            string FileName = pKundenKürzel + " - " + SupportID;

            string ServerZielPfad = "";

            // The two flags pick one of four path fields: HTTP+SSL, HTTP, SSL only, or neither.
            if (bHTTP & bSSL)
                ServerZielPfad = doc.SelectNodes("dsXML/tblXML/" + clsDaten.fldHTTPSSLLinkPfad)[0].InnerText.Entschlüsseln().Trim();
            else if (bHTTP)
                ServerZielPfad = doc.SelectNodes("dsXML/tblXML/" + clsDaten.fldHTTPLinkPfad)[0].InnerText.Entschlüsseln().Trim();
            else if (bSSL)
                ServerZielPfad = doc.SelectNodes("dsXML/tblXML/" + clsDaten.fldSecureLinkPfad)[0].InnerText.Entschlüsseln().Trim();
            else
                ServerZielPfad = doc.SelectNodes("dsXML/tblXML/" + clsDaten.fldLinkPfad)[0].InnerText.Entschlüsseln().Trim();

            // Replaces a fixed web prefix with a network share path, then turns every forward
            // slash into a backslash, so the links written into the mail text are Windows paths.
            ServerZielPfad = ServerZielPfad.Replace("http://192.168.202.37:83/", "\\\\sms-web\\FTP\\SupportHttpDateien\\");
            ServerZielPfad = ServerZielPfad.Replace("/", "\\");

            // The link folder mirrors the server layout ProgramKey\Kundenkürzel\SupportID\.
            ServerZielPfad = ServerZielPfad + ProgramKey + "\\" + pKundenKürzel + "\\" + SupportID + "\\";

            try
            {
                // Counts attachments across all groups so the "Anhang n" numbers in the mail text
                // run on without gaps.
                int i = 0;

                // The first link in the mail always points to the text file that Upload adds after
                // the collecting phase.
                pMailText += "\r\n\r\n";
                pMailText += "Supportanfrage: " + "\r\n";
                pMailText += "\"" + ServerZielPfad + FileName + ".txt\"";

                foreach (var item in Dateien)
                {
                    // Key check order matters: an empty key is tested first, because it has to go
                    // to the default archive rather than to the "other key" branch.
                    if (item.Key.Length == 0 || item.Key.Trim().ToLower().EndsWith(".zip"))
                    {
                        //Zip-Datei

                        string Zieldatei = item.Key.Trim();

                        if (Zieldatei.Length == 0)
                            Zieldatei = FileName + ".zip";

                        // The archive is built entirely in memory and never written to disk.
                        using (ZipFile zip = new ZipFile())
                        {
                            i += 1;

                            pMailText += "\r\n\r\n";
                            pMailText += "Anhang " + i.ToString() + ": " + "\r\n";
                            pMailText += "\"" + ServerZielPfad + Zieldatei + "\"";

                            // The password is set before AddFile because DotNetZip applies it to
                            // entries added afterwards.
                            zip.Password = "<ZIP_PASSWORD>";

                            foreach (string Datei in item.Value)
                            {
                                // Unlike the other branches there is no File.Exists check, so a
                                // missing file throws. The outer catch then ends the whole
                                // collecting phase with Fehler.
                                zip.AddFile(Datei);

                                pMailText += "\r\n" + " - " + Datei;
                            }

                            _frmFortschritt.Abbrechen += Fortschritt_Abbrechen;
                            _frmFortschritt.Anzeigen("Zip-Datei wird erstellt", "Die Dateien werden komprimiert!");

                            // The stream is not disposed here; it belongs to pDateien until the
                            // upload method closes it. After Save its position is at the end,
                            // which the upload loops reset to 0.
                            MemoryStream memoryStream = new MemoryStream();

                            zip.CompressionLevel = CompressionLevel.Level6;

                            // zip_SaveProgress shows entry names and bytes and can cancel the save
                            // through the window.
                            zip.SaveProgress += zip_SaveProgress;

                            zip.Save(memoryStream);

                            // Add throws for a target name that is already present, for example
                            // two files with the same name in the "-" group.
                            pDateien.Add(Zieldatei, memoryStream);

                            zip.Dispose();
                        }
                    }
                    else if (item.Key == "-")
                    {
                        //Alle Dateien im Root
                        foreach (string Datei in item.Value)
                        {
                            // Missing files are skipped silently and do not consume an attachment
                            // number.
                            if (System.IO.File.Exists(Datei))
                            {
                                i += 1;
                                // Each FileStream stays open until the upload method closes it
                                // after sending.
                                pDateien.Add(Path.GetFileName(Datei), new FileStream(Datei, FileMode.Open, FileAccess.Read));

                                pMailText += "\r\n\r\n";
                                pMailText += "Anhang " + i.ToString() + ": " + Datei + "\r\n";
                                pMailText += "\"" + ServerZielPfad + Path.GetFileName(Datei) + "\"";
                            }
                        }
                    }
                    else
                    {
                        //Dateien im Zielpfad 'Key' 
                        foreach (string Datei in item.Value)
                        {
                            if (System.IO.File.Exists(Datei))
                            {
                                i += 1;
                                pDateien.Add(Path.GetFileName(Datei), new FileStream(Datei, FileMode.Open, FileAccess.Read));

                                pMailText += "\r\n\r\n";
                                pMailText += "Anhang " + i.ToString() + ": " + Datei + "\r\n";
                                // The link names the group key, not the single file, so every file
                                // in this group gets the same link.
                                pMailText += "\"" + ServerZielPfad + item.Key + "\"";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Groups after the failing one are not processed; the error is returned below
                // before any transfer starts.
                Fehler = ex.Message;
            }
            finally
            {
                _frmFortschritt.Fortschritt_Schließen();
                _frmFortschritt = null;
            }

            // Cancel is checked before the error, so a cancel reports the cancel text even if an
            // error was also stored.
            if (bAbgebrochen)
                return "Der Vorgang wurde vom Anwender abgebrochen!";

            if (bFehler)
                return Fehler;

            // A fresh window is needed because the previous one was closed and set to null; the
            // Fortschritt_* helpers require it.
            _frmFortschritt = new frmFortschritt();
            _frmFortschritt.Abbrechen += Fortschritt_Abbrechen;

            // The window is always created, because the helpers use it, but it is only shown when
            // requested.
            if (bmitFortschrittsFenster)
                _frmFortschritt.Anzeigen("Supportanfrage - SystemInfo-Datei", "Die SystemInfo-Datei wird erstellt.");

            // The text file contains the recipient, the subject, the full mail text with all
            // links, a line of 80 asterisks, and then the caller's system info.
            pSystemInfo = "Empfänger: " + pEmpfänger + Environment.NewLine + Environment.NewLine +
                          "Betreff: " + pBetreff + Environment.NewLine + Environment.NewLine +
                          pMailText + Environment.NewLine + Environment.NewLine +
                          new string('*', 80) + Environment.NewLine + Environment.NewLine +
                          pSystemInfo;

            // Encoding.Default is the system ANSI code page on .NET Framework. The name
            // FileName.txt matches the first link placed in the mail text.
            pDateien.Add(FileName + ".txt", new MemoryStream(Encoding.Default.GetBytes(pSystemInfo)));

            Fortschritt_Titel("Supportanfrage senden");
            Fortschritt_Info("Die Supportanfrage wird erstellt.");

            // The SSL flag is passed on to the chosen method; HTTP uses it to select the secure
            // service endpoint.
            if (bHTTP)
                HTTPUpload(bSSL, pKundenKürzel, pEmpfänger, pBetreff, pMailText, pSystemInfo, pDateien);
            else
                FTPUpload(bSSL, pKundenKürzel, pEmpfänger, pBetreff, pMailText, pSystemInfo, pDateien);

            _frmFortschritt.Fortschritt_Schließen();
            _frmFortschritt = null;

            // Success is reported only when there was neither a cancel nor an error; Fehler is
            // passed as the message in every case.
            if (UploadCompleted != null)
                UploadCompleted(!bAbgebrochen && !bFehler, Fehler);

            if (bAbgebrochen)
                return "Vorgang wurde vom Anwender abgebrochen!";

            return Fehler;
        }

        /// <summary>
        /// Called by DotNetZip during Save. It reads the window's own cancel flag and sets
        /// e.Cancel, which stops the save.
        /// </summary>
        void zip_SaveProgress(object sender, SaveProgressEventArgs e)
        {
            if (e.CurrentEntry != null)
                _frmFortschritt.Fortschritt_Info(e.CurrentEntry.FileName);

            // Events without a byte total are skipped, which keeps the window from dividing by
            // zero.
            if (e.TotalBytesToTransfer > 0)
            {
                _frmFortschritt.Fortschritt_MB(e.BytesTransferred, e.TotalBytesToTransfer, true);
            }

            if (_frmFortschritt.bAbgebrochen)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Each stream is sent as chunks numbered from 1, and FinishSupportRequestPackage then
        /// receives the chunk count so the server can join them. A mail request is made at the end.
        /// Only the reply string "OK" counts as success for each service call.
        /// </summary>
        private void HTTPUpload(bool bSSL, string pKundenKürzel, string pEmpfänger, string pBetreff, string pMailText, string pSystemInfo, Dictionary<string, Stream> pDateien)
        {
            try
            {
                if (pDateien.Count > 0)
                {
                    Fortschritt_Titel("Upload der Datei(en)");

                    // The total covers all streams, so the percentage shows overall progress
                    // rather than progress per file.
                    long lSendbyteGesamt = 0;
                    long lSendbyte = 0;

                    foreach (System.IO.Stream item in pDateien.Values)
                    {
                        lSendbyteGesamt = lSendbyteGesamt + item.Length;
                    }
                    Fortschritt_MB(0, lSendbyteGesamt);

                    // One client serves all files and is disposed after the last one.
                    using (SMSUploadService.SMSUploadSoapClient WS = GetWSObject(bSSL))
                    {
                        // Allows each call up to 20 minutes, independent of the shorter binding
                        // timeouts.
                        WS.InnerChannel.OperationTimeout = new TimeSpan(0, 20, 0);

                        foreach (KeyValuePair<string, System.IO.Stream> Datei in pDateien)
                        {
                            // After an error or cancel, the remaining streams are only closed.
                            // Empty streams send no chunks and get no finish call.
                            if (!bFehler && !bAbgebrochen && Datei.Value.Length > 0)
                            {
                                Fortschritt_Info(Datei.Key);

                                // Chunk numbers restart at 1 for every file.
                                int iPaketNr = 0;

                                long lFileLenght = Datei.Value.Length;
                                BinaryReader BRead = new BinaryReader(Datei.Value);
                                // Needed because a zip MemoryStream is left positioned at its end
                                // by Save.
                                BRead.BaseStream.Position = 0;

                                int BufferLength = 0;

                                // Example: a 25 MB file goes out in 2 MB chunks, a 15 MB file in 1
                                // MB chunks, and a 5 MB file in ten chunks of 512 KB.
                                if (lFileLenght > 20971520) //  ~ 20 MB Datei > 2 MB
                                    BufferLength = 2097152;
                                else if (lFileLenght > 10485760) // ~ 10 - 20 MB > 1 MB
                                    BufferLength = 1048576;
                                else // < 10 MB > 512 KB
                                    BufferLength = 524288;

                                // The loop normally ends when the position reaches the length; an
                                // error or cancel leaves the file only partly sent.
                                while (!bFehler && !bAbgebrochen && BRead.BaseStream.Position != lFileLenght)
                                {
                                    // The last chunk is usually shorter than BufferLength.
                                    byte[] buffer = BRead.ReadBytes(BufferLength);
                                    iPaketNr += 1;

                                    string strError = WS.AddSupportRequestPackage(buffer, ProgramKey, pKundenKürzel, SupportID, iPaketNr);
                                    // A non-OK reply stops the loop at the next check, and its
                                    // bytes are not counted.
                                    if (strError != "OK")
                                        Fehler = strError;
                                    else
                                    {
                                        lSendbyte = lSendbyte + buffer.Length;
                                        // The 100d avoids integer division; for example, 3 MB sent
                                        // of 12 MB gives Floor(25.0) = 25.
                                        Fortschritt_Prozent((int)Math.Floor(lSendbyte * 100d / lSendbyteGesamt));
                                        Fortschritt_MB(lSendbyte, lSendbyteGesamt);
                                    }
                                }

                                _frmFortschritt.Fortschritt_Info("Upload von " + Path.GetFileName(Datei.Key) + " beendet");
                                // BinaryReader.Close also closes the underlying stream, so the
                                // following Close and Dispose calls are repeats.
                                BRead.Close();
                                BRead = null;
                                Datei.Value.Close();
                                Datei.Value.Dispose();

                                _frmFortschritt.Fortschritt_Info("Starte Zusammenfügen von " + Path.GetFileName(Datei.Key));

                                // This call also happens when the chunk loop stopped on an error
                                // or cancel. iPaketNr then counts only the chunks actually sent,
                                // and a non-OK reply replaces the earlier Fehler.
                                string strResult = WS.FinishSupportRequestPackage(ProgramKey, pKundenKürzel, SupportID.ToString(), Datei.Key, iPaketNr);

                                if (strResult != "OK")
                                    Fehler = strResult;

                                _frmFortschritt.Fortschritt_Info("Zusammenfügen von " + Path.GetFileName(Datei.Key) + " beendet.");
                            }
                            else
                            {
                                Datei.Value.Close();
                                Datei.Value.Dispose();
                            }
                        }
                    }
                }

                // The mail is requested only after every file has been sent without error.
                if (!bFehler && !bAbgebrochen)
                {
                    Fortschritt_Titel("Supportanfrage - Mail senden");
                    Fortschritt_Info("Das E-Mail der Supportanfrage wird erstellt und versendet.");

                    using (SMSUploadService.SMSUploadSoapClient WS = GetWSObject(bSSL))
                    {
                        WS.InnerChannel.OperationTimeout = new TimeSpan(0, 20, 0);

                        ArrayOfString pOmmitErrorsFrom = new ArrayOfString();
                        
                        // The server sends the mail for this SupportID; anything other than "OK"
                        // becomes the error text.
                        string strResult = WS.SendMailAfterSupportRequest(pKundenKürzel, ProgramKey, SupportID, pMailText, pBetreff, pEmpfänger, pOmmitErrorsFrom);

                        if (strResult != "OK")
                            Fehler = "Das E-Mail konnte nicht korrekt übermittelt werden:\r\n\r\n" + strResult;
                    }

                    if (!bFehler && !bAbgebrochen)
                    {
                        Fortschritt_Prozent(100);
                        Fortschritt_Info("Die Supportanfrage wurde erfolgreich übermittelt.");
                    }
                }
            }
            catch (Exception ex)
            {
                Fehler = ex.Message;
            }
            finally
            {
                // Closes every stream again, including ones already closed, and ignores errors.
                // This covers streams skipped by an exception thrown inside the loop.
                foreach (System.IO.Stream item in pDateien.Values)
                {
                    try
                    {
                        item.Close();
                        item.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Builds the binding in code, so no client configuration file is needed. The endpoint
        /// address comes from the settings, from the SSL server field or the plain server field
        /// depending on bSSL.
        /// </summary>
        private SMSUploadService.SMSUploadSoapClient GetWSObject(bool bSSL)
        {
            BasicHttpBinding _Client_HTTP_UploadService = new BasicHttpBinding()
            {
                Name = "SMSUpload",
                CloseTimeout = TimeSpan.Parse("00:01:00"),
                OpenTimeout = TimeSpan.Parse("00:01:00"),
                ReceiveTimeout = TimeSpan.Parse("00:10:00"),
                SendTimeout = TimeSpan.Parse("00:01:00"),
                AllowCookies = false,
                BypassProxyOnLocal = false,
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                MaxBufferSize = 65536,
                MaxBufferPoolSize = 524288,
                MaxReceivedMessageSize = 65536,
                MessageEncoding = WSMessageEncoding.Text,
                TextEncoding = Encoding.UTF8,
                TransferMode = TransferMode.Buffered,
                UseDefaultWebProxy = true
            };

            // These quotas and the size limits above apply to messages this client receives,
            // meaning the short reply strings, not the outgoing chunk arrays.
            _Client_HTTP_UploadService.ReaderQuotas.MaxDepth = 32;
            _Client_HTTP_UploadService.ReaderQuotas.MaxStringContentLength = 8192;
            _Client_HTTP_UploadService.ReaderQuotas.MaxArrayLength = 16384;
            _Client_HTTP_UploadService.ReaderQuotas.MaxBytesPerRead = 4096;
            _Client_HTTP_UploadService.ReaderQuotas.MaxNameTableCharCount = 16384;
            // With Transport mode, WCF requires an https endpoint address, so the SSL server field
            // must hold one.
            _Client_HTTP_UploadService.Security.Mode = bSSL ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None;
            _Client_HTTP_UploadService.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
            _Client_HTTP_UploadService.Security.Transport.ProxyCredentialType = HttpProxyCredentialType.None;
            _Client_HTTP_UploadService.Security.Transport.Realm = "";
            _Client_HTTP_UploadService.Security.Message.ClientCredentialType = BasicHttpMessageCredentialType.UserName;
            _Client_HTTP_UploadService.Security.Message.AlgorithmSuite = System.ServiceModel.Security.SecurityAlgorithmSuite.Default;
            EndpointAddress _Client_HTTP_UploadService_Address = new EndpointAddress(
                doc.SelectNodes("dsXML/tblXML/" + (bSSL ? clsDaten.fldHTTPSSLServer : clsDaten.fldHTTPServer))[0].InnerText.Entschlüsseln());

            return new SMSUploadService.SMSUploadSoapClient(_Client_HTTP_UploadService, _Client_HTTP_UploadService_Address);
        }


        /// <summary>
        /// Creates the folder levels for the request, uploads each stream as a file into the last
        /// level, then sends the mail text as GET requests to a URL. Long texts are split into
        /// several parts for this.
        /// </summary>
        private void FTPUpload(bool bSSL, string pKundenKürzel, string pEmpfänger, string pBetreff, string pMailText, string pSystemInfo, Dictionary<string, Stream> pDateien)
        {
            FtpWebRequest ftp = null;
            FtpWebResponse FTPResponse = null;

            Stream responseStream = null;

            BinaryReader BRead = null;

            try
            {
                string FTPHost = doc.SelectNodes("dsXML/tblXML/" + clsDaten.fldServer)[0].InnerText.Entschlüsseln();
                string FTPVerzeichnis = doc.SelectNodes("dsXML/tblXML/" + clsDaten.fldLinkPfad)[0].InnerText.Entschlüsseln().Trim();
                string FTPUsername = doc.SelectNodes("dsXML/tblXML/" + clsDaten.fldBenutzer)[0].InnerText.Entschlüsseln();
                string FTPPasswort = doc.SelectNodes("dsXML/tblXML/" + clsDaten.fldKennwort)[0].InnerText.Entschlüsseln();
                string SendMailURL = doc.SelectNodes("dsXML/tblXML/" + clsDaten.fldEMailPfad)[0].InnerText.Entschlüsseln().Trim();

                FTPVerzeichnis = FTPVerzeichnis + ProgramKey + "/" + pKundenKürzel + "/" + SupportID + "/";

                // MKD creates one level at a time, so each path level is requested in turn. The
                // result is ignored, so an existing folder does not stop the upload.
                FTPHost = FTPHost + ProgramKey;
                FTPCreateDirectory(FTPHost, FTPUsername, FTPPasswort);

                FTPHost = FTPHost + "/" + pKundenKürzel;
                FTPCreateDirectory(FTPHost, FTPUsername, FTPPasswort);

                FTPHost = FTPHost + "/" + SupportID;
                FTPCreateDirectory(FTPHost, FTPUsername, FTPPasswort);

                if (pDateien.Count > 0)
                {
                    Fortschritt_Titel("Upload der Datei(en)");

                    long lSendbyteGesamt = 0;
                    long lSendbyte = 0;

                    foreach (System.IO.Stream item in pDateien.Values)
                    {
                        lSendbyteGesamt = lSendbyteGesamt + item.Length;
                    }
                    Fortschritt_MB(0, lSendbyteGesamt);

                    foreach (KeyValuePair<string, System.IO.Stream> Datei in pDateien)
                    {
                        if (!bFehler && !bAbgebrochen && Datei.Value.Length > 0)
                        {
                            Fortschritt_Info(Datei.Key);

                            //Ftp-Verbindung initialisieren
                            ftp = (FtpWebRequest)WebRequest.Create(new Uri(FTPHost + "/" + Datei.Key));
                            ftp.EnableSsl = false;

                            ftp.Credentials = new NetworkCredential(FTPUsername, FTPPasswort);

                            //Dateiübertragung vorbereiten
                            ftp.Method = WebRequestMethods.Ftp.UploadFile;

                            //Dateiübertragung initialisiern
                            try
                            {
                                // On any exception the request is retried once without a proxy; a
                                // second failure falls through to the outer catch.
                                responseStream = ftp.GetRequestStream();
                            }
                            catch (Exception)
                            {
                                ftp.Proxy = null;
                                responseStream = ftp.GetRequestStream();
                            }

                            //Übertragung wird in Blöcken hochgeladen, nachdem man die einzelnen Blöcke richtig ausgelesen hat
                            long lFileLenght = Datei.Value.Length;
                            BRead = new BinaryReader(Datei.Value);
                            BRead.BaseStream.Position = 0;

                            int BufferLength = 0;

                            if (lFileLenght > 20971520) //  ~ 20 MB Datei > 2 MB
                                BufferLength = 2097152;
                            else if (lFileLenght > 10485760) // ~ 10 - 20 MB > 1 MB
                                BufferLength = 1048576;
                            else // < 10 MB > 512 KB
                                BufferLength = 524288;

                            // Uses the same chunk sizes as HTTPUpload; each chunk is written
                            // straight into the open FTP data stream.
                            while (!bFehler && !bAbgebrochen && BRead.BaseStream.Position != lFileLenght)
                            {
                                byte[] buffer = BRead.ReadBytes(BufferLength);
                                responseStream.Write(buffer, 0, buffer.Length);

                                lSendbyte = lSendbyte + buffer.Length;
                                Fortschritt_Prozent((int)Math.Floor(lSendbyte * 100d / lSendbyteGesamt));
                                Fortschritt_MB(lSendbyte, lSendbyteGesamt);
                            }

                            _frmFortschritt.Fortschritt_Info("Upload von " + Path.GetFileName(Datei.Key) + " beendet");

                            BRead.Close();
                            Datei.Value.Close();
                            Datei.Value.Dispose();

                            // Closing the request stream completes the transfer; only after that
                            // does GetResponse return the final status.
                            responseStream.Close();
                            responseStream = null;

                            FTPResponse = (FtpWebResponse)ftp.GetResponse();

                            // ClosingData (226) is the success reply after an upload. Any other
                            // code builds Fehler from the status description and the exit message,
                            // whichever are present.
                            if (FTPResponse.StatusCode != FtpStatusCode.ClosingData)
                            {
                                if (FTPResponse.StatusDescription.Length > 0 && FTPResponse.ExitMessage.Length > 0)
                                    Fehler = FTPResponse.StatusDescription + "\r\n\r\n" + FTPResponse.ExitMessage;
                                else if (FTPResponse.StatusDescription.Length > 0)
                                    Fehler = FTPResponse.StatusDescription;
                                else if (FTPResponse.ExitMessage.Length > 0)
                                    Fehler = FTPResponse.ExitMessage;
                                else
                                    Fehler = "Es trat folngender Fehler auf: " + FTPResponse.StatusCode.ToString();
                            }

                            FTPResponse.Close();
                            FTPResponse = null;
                        }
                        else
                        {
                            Datei.Value.Close();
                            Datei.Value.Dispose();
                        }
                    }
                }

                if (!bFehler && !bAbgebrochen)
                {
                    Fortschritt_Titel("Supportanfrage - Mail senden");
                    Fortschritt_Info("Das E-Mail der Supportanfrage wird erstellt und versendet.");

                    // Only the subject is URL-encoded here; the body is encoded next and then
                    // appended as the inhalt parameter.
                    string strTemp = SendMailURL + "?email=" + pEmpfänger + "&betreff=" + HttpUtility.UrlEncode(pBetreff);
                    pMailText = HttpUtility.UrlEncode(pMailText);

                    // The budget subtracts the base URL, "&inhalt=", the encoded part suffix and
                    // 10 spare characters from 2092. Example: a 300-character base leaves 2092 -
                    // 300 - 8 - 15 - 10 = 1759, where "+-+Teil+99%2f99" has 15 characters.
                    int iMaxLengthOverall = 2092;
                    int iRemainingLenth = iMaxLengthOverall - strTemp.Length - "&inhalt=".Length - HttpUtility.UrlEncode(" - Teil 99/99").Length - 10;

                    List<string> MailTexte = new List<string>();
                    // Each part prefers to end just after an encoded line break, or else after an
                    // encoded space, when that lies within the last 200 characters. Otherwise it
                    // is cut at the limit. The match works because HttpUtility.UrlEncode writes
                    // lowercase hex.
                    while (pMailText.Length > iRemainingLenth)
                    {
                        string TempText = "";
                        TempText = pMailText.Substring(0, iRemainingLenth);

                        if (TempText.LastIndexOf("%0d%0a") > (iRemainingLenth - 200))
                            TempText = TempText.Substring(0, TempText.LastIndexOf("%0d%0a") + "%0d%0a".Length);
                        else if (TempText.LastIndexOf("+") > (iRemainingLenth - 200))
                            TempText = TempText.Substring(0, TempText.LastIndexOf("+") + 1);

                        pMailText = pMailText.Substring(TempText.Length);

                        MailTexte.Add(TempText);
                    }

                    // The remainder fits the limit and is always added, so there is at least one
                    // part, even for an empty text.
                    MailTexte.Add(pMailText);

                    for (int i = 0; i < MailTexte.Count; i++)
                    {
                        if (MailTexte.Count > 1)
                            Fortschritt_Info("Das E-Mail (Teil " + (i + 1).ToString() + " von " + MailTexte.Count.ToString() + ") der Supportanfrage wird erstellt und versendet.");

                        // For several parts the encoded " - Teil i/n" is appended to the subject
                        // value, which directly precedes inhalt; for example, the second of three
                        // parts gets "+-+Teil+2%2f3".
                        string strResult = strTemp + (MailTexte.Count > 1 ? HttpUtility.UrlEncode(" - Teil " + (i + 1).ToString() + "/" + MailTexte.Count.ToString()) : "") + "&inhalt=" + MailTexte[i];

                        System.Net.WebRequest WebRequest = System.Net.WebRequest.Create(strResult);
                        WebRequest.Credentials = CredentialCache.DefaultCredentials;
                        // GetResponse throws WebException for 4xx and 5xx replies, which land in
                        // the catch below; the status check handles other non-OK replies.
                        HttpWebResponse WebResponse = (HttpWebResponse)WebRequest.GetResponse();

                        if (WebResponse.StatusCode != HttpStatusCode.OK)
                        {
                            Fehler = "Das E-Mail konnte nicht korrekt übermittelt werden:" + "\r\n\r\n";

                            if (WebResponse.StatusDescription.Length > 0)
                                Fehler += WebResponse.StatusDescription;
                            else if (WebResponse.StatusDescription.Length > 0)
                                Fehler += WebResponse.StatusDescription;
                            else
                                Fehler += WebResponse.ToString();

                            WebResponse.Close();

                            // Stops at the first failed part; parts sent before it are not
                            // recalled.
                            break;
                        }

                        WebResponse.Close();
                    }

                    if (!bFehler && !bAbgebrochen)
                    {
                        Fortschritt_Prozent(100);
                        Fortschritt_Info("Die Supportanfrage wurde erfolgreich übermittelt.");
                    }
                }
            }
            catch (WebException excWeb)
            {
                Fehler = excWeb.Message;
            }
            catch (Exception exc)
            {
                Fehler = exc.Message;
            }
            finally
            {
                // Releases whatever the try left open when it stopped early. Every cleanup call
                // swallows its own exception so the remaining steps still run.
                if (ftp != null)
                {
                    try
                    {
                        ftp.Abort();
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        ftp = null;
                    }
                }

                if (FTPResponse != null)
                {
                    try
                    {
                        FTPResponse.Close();
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        FTPResponse = null;
                    }
                }

                if (responseStream != null)
                {
                    try
                    {
                        responseStream.Close();
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        responseStream = null;
                    }
                }

                if (BRead != null)
                {
                    try
                    {
                        BRead.Close();
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        BRead = null;
                    }
                }

                // Closes all streams, including ones skipped because of an error or cancel.
                foreach (System.IO.Stream item in pDateien.Values)
                {
                    try
                    {
                        item.Close();
                        item.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Lists the directory. A 550 reply (ActionNotTakenFileUnavailable) means it does not
        /// exist; success or any other FTP error counts as existing.
        /// </summary>
        private Boolean FTPDirectoryExists(string directory, string username, string password)
        {
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(directory);
                request.Credentials = new NetworkCredential(username, password);
                request.Method = WebRequestMethods.Ftp.ListDirectory;

                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                FtpWebResponse response = (FtpWebResponse)ex.Response;

                if (response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    return false;
                }

                return true;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the reply status is CommandOK; any exception, such as a refused
        /// MKD, gives false rather than propagating.
        /// </summary>
        private Boolean FTPCreateDirectory(string directory, string username, string password)
        {
            try
            {
                FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(directory);
                ftpRequest.Credentials = new NetworkCredential(username, password);
                // KeepAlive false makes each request open and close its own control connection.
                ftpRequest.UsePassive = true;
                ftpRequest.UseBinary = true;
                ftpRequest.KeepAlive = false;

                ftpRequest.Method = WebRequestMethods.Ftp.MakeDirectory;

                FtpWebResponse response = (FtpWebResponse)ftpRequest.GetResponse();

                return response.StatusCode == FtpStatusCode.CommandOK;
            }
            catch (WebException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region Collection Steuerung

        /// <summary>
        /// This and the helpers below update the window and then raise the matching event, so hosts
        /// without the window still get progress; _frmFortschritt must be non-null.
        /// </summary>
        protected void Fortschritt_Titel(string pTitel)
        {
            _frmFortschritt.Fortschritt_Titel(pTitel);

            if (UploadTitel != null)
                UploadTitel(pTitel);
        }

        protected void Fortschritt_Info(string pInfo)
        {
            _frmFortschritt.Fortschritt_Info(pInfo);

            if (UploadInfo != null)
                UploadInfo(pInfo);
        }

        /// <summary>
        /// The window formats the byte text, and the event receives that same text.
        /// </summary>
        protected void Fortschritt_MB(long pBytes, long pBytesGesamt, bool bProzent = false)
        {
            string Rückgabetext = _frmFortschritt.Fortschritt_MB(pBytes, pBytesGesamt, bProzent);

            if (UploadStateMB != null)
                UploadStateMB(pBytes, pBytesGesamt, Rückgabetext);
        }

        protected void Fortschritt_Prozent(int pProzent)
        {
            _frmFortschritt.Fortschritt_Prozent(pProzent);

            if (UploadState != null)
                UploadState(pProzent);
        }

        /// <summary>
        /// Wired to the window's cancel event. The upload loops see the flag at their next check;
        /// the window is closed at once.
        /// </summary>
        protected void Fortschritt_Abbrechen(object sender, EventArgs e)
        {
            bAbgebrochen = true;
            _frmFortschritt.Fortschritt_Schließen();
        }

        /// <summary>
        /// Write-only, so COM clients can push debug text that is raised as UploadDebugInfo.
        /// </summary>
        public string SetUploadInfo
        {
            set
            {
                if (UploadDebugInfo != null)
                    UploadDebugInfo(value);
            }
        }
        #endregion

        /// <summary>
        /// Opens the settings editor for the given key; the editor's changes are not loaded into
        /// doc here.
        /// </summary>
        public void XMLDatei_Bearbeiten(string pProgramKey = "")
        {
            frmEinstellungen frmEinstellungen = new frmEinstellungen();
            frmEinstellungen.Anzeigen(pProgramKey);
        }

        public int Empfänger_Count
        {
            get
            {
                return this.MailAdressen.Count;
            }
        }

        /// <summary>
        /// Index 0 is the recipient with the lowest order number; each call copies the values, and
        /// an index out of range throws IndexOutOfRangeException.
        /// </summary>
        public struMailAdressen Empfänger(int Index)
        {
            return MailAdressen.Values.ToArray<struMailAdressen>()[Index];
        }

        /// <summary>
        /// Only sets the flag, without closing the window, so running loops stop at their next
        /// check.
        /// </summary>
        public void Abbrechen()
        {
            bAbgebrochen = true;
        }
    }
}
