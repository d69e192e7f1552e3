/*
 * Wraps a license service for a host program. StartSession picks a usable program id and version,
 * checks per-module counters through RemoteGateway, and may open frmZenviRa dialogs to obtain or
 * activate licenses. It then registers a session and starts a 10-second timer that reports machine
 * details until StopSession. When LS_ProgramConfig.xml sits beside the assembly, StartSession
 * instead resolves the program id and version from that XML and sets _NoClient; after that, module
 * checks read the XML and the service-backed queries return empty values. Failures are reported as
 * return values and by invoking ExitProgram with a message text, and most message boxes appear
 * only when UseInterface is true. An empty ServiceHostName means the local Windows service is
 * used; otherwise calls go to that remote host.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using System.Xml;
using Embedded;

namespace ZenviRa
{
    /// <summary>
    /// Holds the state of a single license session: chosen program id, version, module list,
    /// heartbeat timer and failure count, all shared between StartSession, the timer callbacks and
    /// StopSession.
    /// </summary>
    public class ZenviRa
    {
        /// <summary>
        /// Signature of ExitProgram handlers; the string is the message text passed along with each
        /// exit notification.
        /// </summary>
        public delegate void ExitEventHandler(string exitMessage);

        /// <summary>
        /// Period of the heartbeat timer in milliseconds; both the Windows Forms timer and the
        /// threading timer use it, so a running session reports to the service every 10 seconds.
        /// </summary>
        private const int TIMERINTERVAL = 10000; //ms
        /// <summary>
        /// Consecutive heartbeat failures tolerated. Once m_ErrorCounter exceeds it, that is after
        /// the fourth failure in a row, the next tick checks the service before reporting again.
        /// </summary>
        private const int TIMERERRORCOUNT = 3;

        /// <summary>
        /// Empty or null means the local service is used. Otherwise calls go to this host, and
        /// several flows show a message instead of opening a license dialog.
        /// </summary>
        private string _ServiceHostname;
        /// <summary>
        /// Set to true by the constructor; false suppresses most dialogs and makes StartSession
        /// fail where it would otherwise ask the user.
        /// </summary>
        private bool _UseInterface;
        /// <summary>
        /// Program id chosen by StartSession; also used by IsModuleActive in shared-client mode and
        /// by every heartbeat.
        /// </summary>
        private string _ProgramID;
        /// <summary>
        /// Session id answered by RemoteGateway.ReportMachineInfo; when it is empty, no heartbeat
        /// timer is started.
        /// </summary>
        private string _SessionID;
        /// <summary>
        /// Backing delegate for ExitProgram. Failing paths invoke it directly, so a handler must be
        /// attached before StartSession or the license methods run.
        /// </summary>
        private ExitEventHandler _ExitProgram;

        /// <summary>
        /// Version used for all service calls. StartSession overwrites it from the caller, the
        /// config file, the license form or the minor-99 probe.
        /// </summary>
        private int _Major;
        private int _Minor;
        /// <summary>
        /// Set only by the shared-client branch of StartSession. While true, IsModuleActive reads
        /// LS_ProgramConfig.xml, and StopSession, GetCustomerKey and GetDemoEndDate return early.
        /// </summary>
        private bool _NoClient = false;

        /// <summary>
        /// Heartbeat timer used when UseInterface is true; its Tick runs on the UI thread, which
        /// needs a running message loop.
        /// </summary>
        private System.Windows.Forms.Timer m_Timer = null;
        /// <summary>
        /// Heartbeat timer used without interface; its callbacks run on thread-pool threads.
        /// </summary>
        private System.Threading.Timer m_SyncObjTimer = null;
        /// <summary>
        /// Vendor remembered by StartSession for the heartbeat report and the timer's caption
        /// lookup.
        /// </summary>
        private string m_Vendor = string.Empty;
        /// <summary>
        /// Modules found active at the end of StartSession; each heartbeat sends this list.
        /// </summary>
        private List<string> m_ModuleIds = new List<string>();
        /// <summary>
        /// Number of consecutive failed heartbeat reports; it is reset by any successful report or
        /// a successful service check.
        /// </summary>
        private int m_ErrorCounter;

        public ZenviRa()
        {
            _UseInterface = true;
        }

        public string ServiceHostName
        {
            get => _ServiceHostname;
            set => _ServiceHostname = value;
        }

        public bool UseInterface
        {
            get => _UseInterface;
            set => _UseInterface = value;
        }

        public string ProgrammId
        {
            get => _ProgramID;
            set => _ProgramID = value;
        }

        /// <summary>
        /// Read-only for callers. After StartSession it may differ from the minor passed in,
        /// because the config, the license form or the minor-99 probe can replace it.
        /// </summary>
        public int Major => _Major;

        public int Minor => _Minor;

        public string SessionId
        {
            get => _SessionID;
            set => _SessionID = value;
        }

        /// <summary>
        /// Add and remove use a compare-exchange retry loop. Each reads the current delegate,
        /// builds the combined or reduced delegate, and swaps it in only if the field still holds
        /// the value read. If another thread changed it in between, the loop retries with the newer
        /// value, so no subscription is lost and no lock is needed.
        /// </summary>
        public event ExitEventHandler ExitProgram
        {
            add
            {
                ExitEventHandler exit = _ExitProgram;
                ExitEventHandler previous;
                do
                {
                    previous = exit;
                    ExitEventHandler combination = (ExitEventHandler)Delegate.Combine(previous, value);
                    exit = Interlocked.CompareExchange(ref _ExitProgram, combination, previous);
                } while ((object)exit != (object)previous);
            }
            remove
            {
                ExitEventHandler exit = _ExitProgram;
                ExitEventHandler previous;
                do
                {
                    previous = exit;
                    ExitEventHandler removal = (ExitEventHandler)Delegate.Remove(previous, value);
                    exit = Interlocked.CompareExchange(ref _ExitProgram, removal, previous);
                } while ((object)exit != (object)previous);
            }
        }

        /// <summary>
        /// Prepares a licensed run; prgIds and moduleIds are pipe-separated lists. It returns false
        /// after a failure, usually raising ExitProgram first. It returns true once the checks
        /// pass, and then starts the heartbeat only if the service answers with a session id.
        /// </summary>
        public bool StartSession(string vendor, string prgIds, int major, int minor, string moduleIds, string identifier, string sessionId)
        {
            string caption;
            // Shared-client branch: taken only when the XML config lies beside the assembly and
            // lists one of the ids with this major. If none matches, the normal service path below
            // runs.
            if (IsSharedClient()) // Client OM wird verwendet, prüfen ob Client im Installationsverzeichnis vorhanden ist
            {
                // prgIds auflösen, es wird die prgId verwendet, deren Major in der Konfiguration passt.
                string prgId_ = getPrgIDdependOnMajorFromConfig(prgIds, major);
                if (!string.IsNullOrEmpty(prgId_))
                {
                    _ProgramID = prgId_;
                    Version version = getMajorMinorFromConfig(prgId_);
                    _Major = version.Major;
                    _Minor = version.Minor;

                    // Switches the other public methods into config-file mode; in this mode no
                    // timer or service session is created.
                    _NoClient = true;

                    return true;
                }
            }

            _Major = major;
            _Minor = minor;

            m_Vendor = vendor;

            caption = string.Empty;
            // The message-box caption is chosen by comparing the lower-cased vendor with two
            // message texts; any other vendor gets an empty caption.
            if (vendor.ToLower() == Messages.Get(411))
            {
                caption = Messages.Get(1292);
            }
            else if (vendor.ToLower() == Messages.Get(588))
            {
                caption = Messages.Get(1349);
            }

            // Fails before any service call when the local service cannot be brought up or the
            // remote host is unreachable.
            if (!CheckTALTANORService())
            {
                if(UseInterface) MessageBox.Show(Messages.Get(3870), caption);
                _ExitProgram(Messages.Get(3870));
                return false;
            }

            try
            {
                RemoteGateway.Ping(ServiceHostName);

                // Keine gültigen ProgrammIds rausfiltern
                List<string> prgIds_ = new List<string>();

                // Both lists come from pipe-separated strings. For example, "A|B" yields ["A",
                // "B"], and an empty string yields one empty entry, so moduleIds_[0] exists for
                // any non-null input.
                List<string> moduleIds_ = new List<string>(moduleIds.Split('|'));
                List<string> programIDs_ = new List<string>(prgIds.Split('|'));

                // Keeps only program ids for which the service returns a non-empty status name,
                // preserving their order; the selection below tries them in that order.
                for (int i = 0; i < programIDs_.Count; i++)
                {
                    string muaName = RemoteGateway.RequestStatus(vendor, programIDs_[i], ServiceHostName);
                    if (!string.IsNullOrEmpty(muaName))
                    {
                        prgIds_.Add(programIDs_[i]);
                    }
                }

                // Die PrgId welche verwendet werden soll
                _ProgramID = getPrgIDdependOnMajor(vendor, prgIds_, moduleIds_, _Major, _Minor, identifier);

                // Applies only with an identifier, for the vendor matching message 588, and when
                // no program id was found. The service then judges the raw pipe strings, and a
                // rejection ends the session.
                if (!string.IsNullOrEmpty(identifier))
                {
                    if (vendor.ToLower() == Messages.Get(588))
                    {
                        if (string.IsNullOrEmpty(_ProgramID))
                        {
                            if (!RemoteGateway.IsCommandAccepted(vendor, prgIds, _Major, _Minor, moduleIds, identifier, ServiceHostName))
                            {
                                if (UseInterface)
                                {
                                    DialogResult test = MessageBox.Show(Messages.Get(4232) + identifier + Messages.Get(4257));
                                }
                                _ExitProgram(Messages.Get(4232) + identifier + Messages.Get(4257));
                                return false;
                            }
                        }
                    }
                }

                // wurde noch keine Lizenzen gefunden, dann an die Oberfläche übergeben
                if (string.IsNullOrEmpty(_ProgramID))
                {
                    // Still no license: without interface the session fails; with interface the
                    // user is asked through the license form.
                    if (!UseInterface)
                    {
                        _ExitProgram(Messages.Get(4384));
                        return false;
                    }

                    // User Dialog antriggern
                    if (!string.IsNullOrEmpty(ServiceHostName))
                    {
                        // With a remote host the user is told and ExitProgram is raised, and
                        // execution then continues into the license form below.
                        MessageBox.Show(Messages.Get(4564) + ServiceHostName + Messages.Get(4718));
                        _ExitProgram(Messages.Get(4564) + ServiceHostName + Messages.Get(4718));
                    }

                    // The form's result replaces program id and version; if its ProgramId is
                    // empty, the check just below fails the session.
                    LicenseFormResult dummy = frmZenviRa.ShowZenviRaForm(vendor, prgIds_, moduleIds_, _Major, _Minor, identifier, ServiceHostName, frmZenviRa.LicenseFormAction.GetLicenses);
                    _ProgramID = dummy.ProgramId;
                    _Major = dummy.Major;
                    _Minor = dummy.Minor;
                }

                if (string.IsNullOrEmpty(_ProgramID))
                {
                    _ExitProgram(Messages.Get(4727));
                    return false;
                }

                // The first module decides the path. If it is not active, the service is notified,
                // and the call returns true as long as QueryCount is non-zero. On that path it
                // skips the counter checks, session registration and timer below.
                if (!IsModuleActive(vendor, _ProgramID, _Major, _Minor, moduleIds_[0], identifier))
                {
                    RemoteGateway.SendNotice(vendor, _ProgramID, _Major, _Minor, ServiceHostName);

                    if (RemoteGateway.QueryCount(vendor, _ProgramID, _Major, _Minor, ServiceHostName) == 0)
                    {
                        if (UseInterface)
                        {
                            DialogResult result = MessageBox.Show(Messages.Get(4857), caption);
                        }
                        _ExitProgram(Messages.Get(4857));
                        return false;
                    }

                    return true;
                }

                // Es standen noch Counter zur Verfügung -> prüfen
                bool StartIsOk = false;
                // Two retry loops follow. The first repeats until every module passes
                // ConfirmUpdate. The second repeats until every module passes ConfirmDelete or a
                // positive remaining count is found. A license dialog between rounds lets the
                // service change the outcome.
                bool ConnectionIsOk = false;
                // Lowest remaining count across all modules and all rounds, ignoring -1. It starts
                // at int.MaxValue so the first real value wins; for example, QueryNumber results
                // 12, -1 and 5 give 5.
                int MinCounter = int.MaxValue;
                while (!StartIsOk)
                {
                    bool flg = true;

                    // Every module is checked even after one fails, so MinCounter covers them all.
                    for (int i = 0; i < moduleIds_.Count; i++)
                    {
                        if (!RemoteGateway.ConfirmUpdate(vendor, _ProgramID, _Major, _Minor, moduleIds_[i], identifier, ServiceHostName))
                        {
                            flg = false;
                        }

                        int rest = RemoteGateway.QueryNumber(vendor, _ProgramID, _Major, _Minor, moduleIds_[i], identifier, ServiceHostName);
                        // The non-short-circuit & evaluates both comparisons; -1 is excluded from
                        // the minimum.
                        if ((rest != -1) & (rest < MinCounter))
                            MinCounter = rest;
                    }

                    StartIsOk = flg;

                    // Kein Start möglich
                    if (!StartIsOk)
                    {
                        if (!UseInterface)
                        {
                            _ExitProgram(Messages.Get(4922));
                            return false;
                        }

                        // frage ob eine neue Lizenz angefordert werden soll
                        if ((MessageBox.Show(Messages.Get(5072), caption, MessageBoxButtons.YesNo)) == DialogResult.Yes)
                        {
                            // After the user agrees, the form is opened for the current program
                            // only and the loop checks all modules again; declining raises
                            // ExitProgram.
                            List<string> programIDs__ = new List<string>();
                            programIDs__.Add(_ProgramID);
                            LicenseFormResult dummy = frmZenviRa.ShowZenviRaForm(vendor, programIDs__, moduleIds_, _Major, _Minor, identifier, ServiceHostName, frmZenviRa.LicenseFormAction.GetLicenses);
                        }
                        else
                        {
                            _ExitProgram(Messages.Get(4922));
                            return false;
                        }
                    }

                    // Warns when 14 or fewer remain. The singular text is used for exactly 1, and
                    // the remote variant names the host. While MinCounter is still int.MaxValue,
                    // for example when every module returned -1, nothing is shown.
                    if (MinCounter <= 14)
                    {
                        if (UseInterface)
                        {
                            if (!string.IsNullOrEmpty(ServiceHostName))
                            {
                                if (MinCounter == 1)
                                {
                                    DialogResult dummy = MessageBox.Show(Messages.Get(5195) + MinCounter.ToString() + Messages.Get(5238) + ServiceHostName + Messages.Get(94));
                                }
                                else
                                {
                                    DialogResult dummy = MessageBox.Show(Messages.Get(5195) + MinCounter.ToString() + Messages.Get(5372) + ServiceHostName + Messages.Get(94));
                                }
                            }
                            else
                            {
                                if (MinCounter == 1)
                                {
                                    DialogResult dummy = MessageBox.Show(Messages.Get(5195) + MinCounter.ToString() + Messages.Get(5512));
                                }
                                else
                                {
                                    DialogResult dummy = MessageBox.Show(Messages.Get(5195) + MinCounter.ToString() + Messages.Get(5658));
                                }
                            }
                        }
                    }
                }

                while (!ConnectionIsOk)
                {
                    bool flg = true;
                    // RestCounter starts at 100 and is lowered only by FetchCount of modules that
                    // fail ConfirmDelete, so it stays 100 when all modules pass.
                    int RestCounter = 100;

                    for (int i = 0; i < moduleIds_.Count; i++)
                    {
                        if (!RemoteGateway.ConfirmDelete(vendor, _ProgramID, _Major, _Minor, moduleIds_[i], identifier, ServiceHostName))
                        {
                            flg = false;
                            int tmp = RemoteGateway.FetchCount(vendor, _ProgramID, _Major, _Minor, moduleIds_[i], identifier, ServiceHostName);
                            if (tmp < RestCounter)
                                RestCounter = tmp;
                        }
                    }

                    // A zero count keeps the loop running unless a branch below returns. For
                    // example, counts 30 and 0 give RestCounter 0, so another round happens only
                    // after the user activates licenses locally.
                    ConnectionIsOk = flg || (RestCounter > 0);

                    if (!flg)
                    {
                        string StrMessage = "";
                        // Zero left: locally the user may activate licenses and retry; with a
                        // remote host, or without interface, the session fails.
                        if (RestCounter == 0)
                        {
                            if (UseInterface)
                            {
                                StrMessage = Messages.Get(5800);
                                if (string.IsNullOrEmpty(ServiceHostName))
                                {
                                    if (MessageBox.Show(StrMessage, caption, MessageBoxButtons.YesNo) == DialogResult.Yes)
                                    {
                                        List<string> programIDs__ = new List<string>();
                                        programIDs__.Add(_ProgramID);
                                        LicenseFormResult dummy = frmZenviRa.ShowZenviRaForm(vendor, programIDs__, moduleIds_, _Major, _Minor, identifier, ServiceHostName, frmZenviRa.LicenseFormAction.ActivateLicenses);
                                        continue;
                                    }
                                    else
                                    {
                                        _ExitProgram(Messages.Get(6106));
                                        return false;
                                    }
                                }
                                else
                                {
                                    StrMessage = Messages.Get(6173) + ServiceHostName + Messages.Get(6481);
                                    if (UseInterface)
                                    {
                                        DialogResult dummy2 = MessageBox.Show(StrMessage);
                                    }
                                    _ExitProgram(StrMessage);
                                    return false;
                                }
                            }
                            else
                            {
                                _ExitProgram(Messages.Get(6106));
                                return false;
                            }
                        }
                        else
                        {
                            // 1 to 20 left: the warning is built from parts with singular or
                            // plural wording. ConnectionIsOk is already true here, so each
                            // continue ends the loop rather than re-checking. A local Yes opens
                            // the activation form first.
                            if (RestCounter <= 20)
                            {
                                if (UseInterface)
                                {
                                    StrMessage = Messages.Get(6496) + RestCounter.ToString() + Messages.Get(6619);
                                    if (RestCounter == 1)
                                    {
                                        StrMessage = StrMessage + Messages.Get(6622);
                                    }
                                    else
                                    {
                                        StrMessage = StrMessage + Messages.Get(6629);
                                    }
                                    StrMessage = StrMessage + Messages.Get(6638);

                                    if (string.IsNullOrEmpty(ServiceHostName))
                                    {
                                        StrMessage = StrMessage + Messages.Get(7144);
                                        if (MessageBox.Show(StrMessage, caption, MessageBoxButtons.YesNo) == DialogResult.Yes)
                                        {
                                            List<string> programIDs__ = new List<string>();
                                            programIDs__.Add(_ProgramID);
                                            LicenseFormResult dummy = frmZenviRa.ShowZenviRaForm(vendor, programIDs__, moduleIds_, _Major, _Minor, identifier, ServiceHostName, frmZenviRa.LicenseFormAction.ActivateLicenses);
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        StrMessage = StrMessage + Messages.Get(7237) + ServiceHostName + Messages.Get(6481);
                                        DialogResult result = MessageBox.Show(StrMessage);
                                        continue;
                                    }
                                }
                            }
                            else
                            {
                                // 21 to 40 left: a shorter notice is shown, again with an optional
                                // local activation form. Above 40, or without interface, the loop
                                // ends without a message.
                                if (RestCounter <= 40)
                                {
                                    if (UseInterface)
                                    {
                                        StrMessage = Messages.Get(7336);

                                        if (string.IsNullOrEmpty(ServiceHostName))
                                        {
                                            StrMessage = StrMessage + Messages.Get(7144);
                                            if (MessageBox.Show(StrMessage, caption, MessageBoxButtons.YesNo) == DialogResult.Yes)
                                            {
                                                List<string> programIDs__ = new List<string>();
                                                programIDs__.Add(_ProgramID);
                                                LicenseFormResult dummy = frmZenviRa.ShowZenviRaForm(vendor, programIDs__, moduleIds_, _Major, _Minor, identifier, ServiceHostName, frmZenviRa.LicenseFormAction.ActivateLicenses);
                                            }
                                        }
                                        else
                                        {
                                            StrMessage = StrMessage + Messages.Get(7237) + ServiceHostName + Messages.Get(6481);
                                            DialogResult dummy = MessageBox.Show(StrMessage);
                                            continue;
                                        }
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                }

                // Aus der Liste der ModIds, die im Programm von Bedeutung sind nur die heraususchen die er wirklich verwendet
                List<string> moduleIds__ = new List<string>();
                // Only modules still active after the checks are registered and sent with each
                // heartbeat.
                foreach (string strModuleIds__ in moduleIds_)
                {
                    if (IsModuleActive(vendor, _ProgramID, _Major, _Minor, strModuleIds__, identifier))
                    {
                        moduleIds__.Add(strModuleIds__);
                    }
                }

                // Session registrieren und Sync-Timer starten
                _SessionID = sessionId;
                m_ModuleIds = moduleIds__;

                // The passed session id is sent along and replaced by the service's answer. An
                // empty answer leaves the session without a heartbeat, though StartSession still
                // returns true.
                _SessionID = RemoteGateway.ReportMachineInfo(vendor, _ProgramID, _Major, _Minor, moduleIds__, _SessionID, ServiceHostName);

                if (!string.IsNullOrEmpty(_SessionID))
                {
                    // Timer falls wir eine Oberfläche haben, sonst Threading-Timer
                    if (UseInterface)
                    {
                        m_Timer = new System.Windows.Forms.Timer();
                        m_Timer.Tick += new EventHandler(TimerFunc);
                        m_Timer.Interval = TIMERINTERVAL;
                        m_Timer.Start();
                    }
                    else
                    {
                        // The threading timer fires first after 200 ms and then every
                        // TIMERINTERVAL, with a null state.
                        m_SyncObjTimer = new System.Threading.Timer(new System.Threading.TimerCallback(_TimerFunc), null, 200, TIMERINTERVAL);
                    }
                    // Starts the new session with a zero failure count.
                    m_ErrorCounter = 0;
                }
            }
            catch (Exception exp)
            {
                // Any exception in the service path, including from RemoteGateway, shows a message
                // box with its text and returns false without raising ExitProgram.
                DialogResult dummy = MessageBox.Show(Messages.Get(7750) + exp.Message, caption);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Answers whether one module is licensed for the given program and version. In
        /// shared-client mode it ignores vendor, prgId and version, and looks the module up under
        /// _ProgramID in the XML config. Otherwise it first verifies the service, raising
        /// ExitProgram on failure, and then asks RemoteGateway.SubmitRecord.
        /// </summary>
        public bool IsModuleActive(string vendor, string prgId, int major, int minor, string moduleId, string identifier)
        {
            // Für alle Produkte mit Konfigdatei
            if (_NoClient)
            {
                return checkAktiveLicenceInClientConfigIsInvalid(_ProgramID, moduleId);
            }

            // Jetzt weiter in der normalen Verarbeitung
            string caption = string.Empty;
            if (vendor.ToLower() == Messages.Get(411))
            {
                caption = Messages.Get(1292);
            }
            else if (vendor.ToLower() == Messages.Get(588))
            {
                caption = Messages.Get(1349);
            }

            if (!CheckTALTANORService())
            {
                if (UseInterface)
                {
                    DialogResult dummy = MessageBox.Show(Messages.Get(3870), caption);
                }
                _ExitProgram(Messages.Get(3870));
                return false;
            }

            return RemoteGateway.SubmitRecord(vendor, prgId, major, minor, moduleId, identifier, ServiceHostName);
        }

        /// <summary>
        /// Ends a service-backed session: notifies the service with the given id and stops
        /// whichever heartbeat timer was started; in shared-client mode it does nothing.
        /// </summary>
        public void StopSession(string sessdionId)
        {
            // Für alle Produkte mit Konfigdatei
            if (_NoClient)
            {
                return;
            }

            // Jetzt weiter in der normalen Verarbeitung
            RemoteGateway.Notify(sessdionId, ServiceHostName);

            if (m_Timer != null)
                m_Timer.Enabled = false;

            if (m_SyncObjTimer != null)
            {
                // Change(-1, -1) sets both due time and period to infinite, which halts further
                // callbacks without disposing the timer.
                _ = m_SyncObjTimer.Change(-1, -1);
            }
        }

        /// <summary>
        /// Returns the customer key stored by the service, or an empty string in shared-client
        /// mode.
        /// </summary>
        public string GetCustomerKey(string vendor)
        {
            // Für alle Produkte mit Konfigdatei
            if (_NoClient)
            {
                return string.Empty;
            }

            // Jetzt weiter in der normalen Verarbeitung
            return RemoteGateway.GetRegistryValue(vendor, ServiceHostName);
        }

        /// <summary>
        /// Returns the demo end date from the service, or null in shared-client mode.
        /// </summary>
        public DateTime? GetDemoEndDate(string vendor, string prgId, int major, int minor)
        {
            // Für alle Produkte mit Konfigdatei
            if (_NoClient)
            {
                return null;
            }

            // Jetzt weiter in der normalen Verarbeitung
            return RemoteGateway.QueryDate(vendor, prgId, major, minor, ServiceHostName);
        }
        /// <summary>
        /// Extra Methode für DLM, da der DLM-Client ja nun noch nich gestartet werden sondern nur günstige Initialen Licenzen geholt werden soll.
        /// </summary>
        /// <param name="vendor"></param>
        /// <param name="prgId"></param>
        /// <param name="major"></param>
        /// <param name="minor"></param>
        /// <param name="moduleIds"></param>
        /// <returns></returns>
        public bool GetInitialLicenses(string vendor, string prgId, int major, int minor, string moduleIds)
        {
            // Unlike StartSession, this service check uses the fixed caption from message 1349
            // whatever the vendor.
            if (!CheckTALTANORService())
            {
                if (UseInterface)
                    MessageBox.Show(Messages.Get(3870), Messages.Get(1349));
                _ExitProgram(Messages.Get(3870));
                return false;
            }

            RemoteGateway.Ping(ServiceHostName);

            // Prüfen ob die erste Lizenz schon vorab aktiv ist?
            List<string> moduleIds_ = new List<string>(moduleIds.Split('|'));
            // Only the first module decides whether licenses must be fetched; without interface
            // nothing is checked and true is returned.
            string StrKey = moduleIds_[0];

            bool ret = true;
            if (UseInterface)
            {
                if (!IsModuleActive(vendor, prgId, major, minor, StrKey, string.Empty))
                {
                    string customerKey = RemoteGateway.GetRegistryValue(vendor, ServiceHostName);
                    string pin = RemoteGateway.GetRegistryBackupValue(vendor, ServiceHostName);

                    List<string> prgIds_ = new List<string>();
                    prgIds_.Add(prgId);

                    // Adds every module the service lists for this program and version, skipping
                    // ids already present, so the form requests the full set. For example,
                    // requested A|B and a service list B|C give A, B, C.
                    List<string> moduleIds__ = new List<string>(RemoteGateway.QueryTotals(vendor, prgId, major, minor, ServiceHostName).Split('|'));
                    foreach (string strMod in moduleIds__)
                    {
                        if (!(moduleIds_.Contains(strMod)))
                        {
                            moduleIds_.Add(strMod);
                        }
                    }

                    // Locally the form is shown and the first module is checked again. With a
                    // remote host licenses cannot be fetched here, so the user is told and the
                    // call fails.
                    if (string.IsNullOrEmpty(ServiceHostName))
                    {
                        LicenseFormResult dummy = frmZenviRa.ShowZenviRaForm(vendor, prgIds_, moduleIds_, major, minor, string.Empty, ServiceHostName, frmZenviRa.LicenseFormAction.GetLicenses);
                        if (!IsModuleActive(vendor, prgId, major, minor, StrKey, string.Empty))
                        {
                            DialogResult result = MessageBox.Show(Messages.Get(4384), Messages.Get(1349));
                            _ExitProgram(Messages.Get(4384));
                            return false;
                        }
                        return true;
                    }
                    else
                    {
                        DialogResult result = MessageBox.Show(Messages.Get(7880) + ServiceHostName + Messages.Get(94), Messages.Get(1349));
                        _ExitProgram(Messages.Get(7880) + ServiceHostName + Messages.Get(94));
                        return false;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Fetches licenses without dialogs. When the first module is inactive or renewLicenses is
        /// set, it validates customer key and pin and submits a batch request for all modules to
        /// the local service. It then checks the first module again. Afterwards, if valid
        /// credentials are available, every module failing ConfirmDelete is submitted through
        /// SubmitBatchRecords.
        /// </summary>
        public bool GetServiceLicenses(string vendor, string prgId, int major, int minor, string moduleIds, string customerKey, string pin, bool renewLicenses = false)
        {
            // Returns false without raising ExitProgram when the service is unavailable.
            if (!CheckTALTANORService())
                return false;

            RemoteGateway.Ping(ServiceHostName);

            // Prüfen ob die erste Lizenz schon vorab aktiv ist?
            List<string> moduleIds_ = new List<string>(moduleIds.Split('|'));
            string StrKey = moduleIds_[0];

            bool ret = true;

            // Ist die erste Licenz noch nicht aktiv, dann auf Lizenzanforderung gehen
            bool isModuleActive = IsModuleActive(vendor, prgId, major, minor, StrKey, string.Empty);
            if (!isModuleActive || renewLicenses)
            {
                // Wenn keine Kundennummern vorgegeben sind, dann versuchen die Kundennummer aus der Konfiguration zu holen
                if (string.IsNullOrEmpty(customerKey) || string.IsNullOrEmpty(pin))
                {
                    // Both values are replaced together from the service's stored configuration
                    // when either is missing.
                    customerKey = RemoteGateway.GetRegistryValue(vendor, ServiceHostName);
                    pin = RemoteGateway.GetRegistryBackupValue(vendor, ServiceHostName);
                }

                // Es gibt immer nur eine einzige PrgId
                List<string> prgIds_ = new List<string>();
                prgIds_.Add(prgId);

                // Only a local service can fetch here; with a remote host this block is skipped
                // and the method continues to the record submission below.
                if (string.IsNullOrEmpty(ServiceHostName))
                {
                    // Credentials must be exactly 8 and 4 characters long and accepted by
                    // IsStatusOk. A failure returns false only when the module is inactive, so
                    // when renewing an active license the batch is still submitted.
                    if (customerKey.Length != 8 || pin.Length != 4)
                    {
                        if (!isModuleActive)
                        {
                            return false;
                        }
                    }

                    if (!RemoteGateway.IsStatusOk(vendor, customerKey, pin, ServiceHostName))
                    {
                        if (!isModuleActive)
                        {
                            return false;
                        }
                    }

                    string result = RemoteGateway.SubmitBatch(vendor, prgId, major, minor, moduleIds_, customerKey, pin, ServiceHostName);

                    // Success is judged by checking the first module again after the batch
                    // request.
                    if (!IsModuleActive(vendor, prgId, major, minor, StrKey, string.Empty))
                    {
                        return false;
                    }

                    ret = true;
                }
            }

            // Repeats the fallback because the block above may have been skipped, for example for
            // an active module without renewal.
            if (string.IsNullOrEmpty(customerKey) || string.IsNullOrEmpty(pin))
            {
                customerKey = RemoteGateway.GetRegistryValue(vendor, ServiceHostName);
                pin = RemoteGateway.GetRegistryBackupValue(vendor, ServiceHostName);
            }

            // Modules that still fail ConfirmDelete are collected and sent in one
            // SubmitBatchRecords call; nothing is sent when all pass or the credentials are
            // invalid. The return value is true once this point is reached, whatever that call
            // answers.
            if (customerKey.Length == 8 && pin.Length == 4)
            {
                if (RemoteGateway.IsStatusOk(vendor, customerKey, pin, ServiceHostName))
                {
                    List<string> newModuleIds_ = new List<string>();
                    foreach (string key in moduleIds_)
                    {
                        if (!RemoteGateway.ConfirmDelete(vendor, prgId, major, minor, key, string.Empty, ServiceHostName))
                        {
                            newModuleIds_.Add(key);
                        }
                    }
                    if (newModuleIds_.Count > 0)
                    {
                        string result = RemoteGateway.SubmitBatchRecords(vendor, prgId, major, minor, newModuleIds_, customerKey, pin, ServiceHostName);
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Abruf einer Cloud Lizenzkonfiguration.
        /// </summary>
        /// <param name="vendor"></param>
        /// <param name="prgIds"></param>
        /// <param name="customerKey"></param>
        /// <param name="pin"></param>
        /// <returns></returns>
        public string GetCloudLicenseConfig(string vendor, string prgIds, string customerKey, string pin)
        {
            // Returns an empty string when the service is unavailable; otherwise it returns the
            // service's answer as is.
            if (!CheckTALTANORService())
                return string.Empty;

            string licenseConfig = string.Empty;

            return RemoteGateway.FetchSummary(vendor, prgIds, customerKey, pin, ServiceHostName);
        }

        /// <summary>
        /// Heartbeat for non-interface mode, run on a thread-pool thread. After more than
        /// TIMERERRORCOUNT consecutive failures it checks the service, raising ExitProgram on
        /// failure and resetting the count otherwise. Exceptions from the report only increase the
        /// counter. For example, four failing ticks bring the counter to 4, so the fifth tick
        /// checks the service first.
        /// </summary>
        private void _TimerFunc(object state)
        {
            // Überlauf unserer Fehlerzählers
            if (m_ErrorCounter > TIMERERRORCOUNT)
            {
                if (!CheckTALTANORService())
                {
                    _ExitProgram(Messages.Get(8084));
                    return;
                }
                m_ErrorCounter = 0;
            }

            try
            {
                string Message = RemoteGateway.ReportMachineDetails(m_Vendor, _ProgramID, _Major, _Minor, m_ModuleIds, _SessionID, ServiceHostName);
                m_ErrorCounter = 0;
                // A non-empty reply from ReportMachineDetails is passed to ExitProgram as the
                // message text.
                if (Message.Trim() != string.Empty)
                {
                    _ExitProgram(Message);
                }
            }
            catch
            {
                m_ErrorCounter++;
            }
        }

        /// <summary>
        /// Heartbeat for interface mode, running on the UI thread. It counts failures like
        /// _TimerFunc, but a failed service check also disables the timer and shows a
        /// vendor-specific caption. A non-empty reply is shown in a message box before ExitProgram
        /// is raised.
        /// </summary>
        private void TimerFunc(object sender, EventArgs e)
        {
            // Überlauf unserer Fehlerzählers
            if (m_ErrorCounter > TIMERERRORCOUNT)
            {
                if (!CheckTALTANORService())
                {
                    // Disabled before the message box, whose modal loop keeps pumping messages and
                    // would otherwise let further ticks run while it is open.
                    m_Timer.Enabled = false;

                    string caption = string.Empty;
                    if (m_Vendor.ToLower() == Messages.Get(411))
                    {
                        caption = Messages.Get(1292);
                    }
                    else if (m_Vendor.ToLower() == Messages.Get(588))
                    {
                        caption = Messages.Get(1349);
                    }

                    if (UseInterface)
                        MessageBox.Show(Messages.Get(8084), caption);
                    _ExitProgram(Messages.Get(8084));
                    return;
                }
                m_ErrorCounter = 0;
            }

            try
            {
                string Message = RemoteGateway.ReportMachineDetails(m_Vendor, _ProgramID, _Major, _Minor, m_ModuleIds, _SessionID, ServiceHostName);
                m_ErrorCounter = 0;
                if (Message.Trim() != string.Empty)
                {
                    if (UseInterface)
                        MessageBox.Show(Message);
                    _ExitProgram(Message);
                }
            }
            catch
            {
                m_ErrorCounter++;
            }
        }

        /// <summary>
        /// Diese Methode findet heraus, welche PrgId verwendet wird.
        /// Für den ersten Vendor wird zuerst mit Minor 99 geprüft, danach mit dem übergebenen Major und Minor.
        /// </summary>
        /// <param name="vendor"></param>
        /// <param name="prgIds"></param>
        /// <param name="moduleIds"></param>
        /// <param name="major"></param>
        /// <param name="minor"></param>
        /// <param name="identifier"></param>
        /// <returns></returns>
        private string getPrgIDdependOnMajor(string vendor, List<string> prgIds, List<string> moduleIds, int major, int minor, string identifier)
        {
            // Returns the first id in list order whose first module is active, or an empty string
            // when none is; only moduleIds[0] is tested.
            string zw = string.Empty;
            foreach (string prgId in prgIds)
            {
                // For the vendor matching message 411, minor 99 is tried first. On success, 99 is
                // stored in _Minor, so the later counter checks and the heartbeat use it. The
                // probe reads the _Major field, which StartSession has set to the same value as
                // major.
                if (vendor.ToLower() == Messages.Get(411))
                {
                    if (IsModuleActive(vendor, prgId, _Major, 99, moduleIds[0], identifier))
                    {
                        _Minor = 99;
                        return prgId;
                    }
                }

                if (IsModuleActive(vendor, prgId, major, minor, moduleIds[0], identifier))
                {
                    return prgId;
                }
            }
            return zw;
        }

        /// <summary>
        /// Prüft, ob der Lizenzdienst läuft bzw. der Server erreichbar ist
        /// </summary>
        /// <returns></returns>
        private bool CheckTALTANORService()
        {
            // With a host name only reachability is tested; the local branches below try to bring
            // up the Windows service.
            if (!string.IsNullOrEmpty(ServiceHostName))
            {
                return RemoteGateway.IsHostReachable(ServiceHostName);
            }

            // Erstmal prüfen ob's nen Dienst gibt?
            ServiceController sc = new ServiceController("LS-SunOne_Server");
            // Status queries the service control manager; if the named service does not exist,
            // this throws InvalidOperationException, which propagates out of this method.
            if (sc.Status == ServiceControllerStatus.Running)
            {
                return true;
            }

            // Falls aber AutoStart Option nicht zieht, dann starten wir zusätzlich die lsService.exe
            string ls_App = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "LS", "lsService.exe");
            // If the helper executable exists, it is run with /N and awaited. The state is then
            // read from a new controller, because ServiceController caches the status it first
            // read. Any exception counts as not running.
            if (System.IO.File.Exists(ls_App))
            {
                try
                {
                    string cmd = "/N";
                    using (Process proc = Process.Start(new ProcessStartInfo(ls_App, cmd)))
                    {
                        proc.WaitForExit();
                    }

                    // Nochmal prüfen
                    sc = new ServiceController("LS-SunOne_Server");
                    return (sc.Status == ServiceControllerStatus.Running);
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                try
                {
                    // Without the helper, the service is started directly and given one second to
                    // reach Running; WaitForStatus throws on timeout, and that is caught and
                    // reported as false.
                    TimeSpan Timeout = TimeSpan.FromMilliseconds(1000);
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running, Timeout);
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Für den Shared Client, prüfen ob neben der DLL im Produktverzeichnis nun die Datei LS_ProgramConfig.xml im Programmverzeichnis liegt.
        /// Dann werden die Lizenzen im Client und nicht im Dienst geprüft
        /// </summary>
        /// <returns></returns>
        private bool IsSharedClient()
        {
            // True only when LS_ProgramConfig.xml exists in the directory of the assembly
            // containing this class, where the three config readers also load it from; any
            // exception yields false.
            bool ret = false;
            try
            {
                if (System.IO.File.Exists(Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(this.GetType()).Location) + "\\LS_ProgramConfig.xml"))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return ret;
        }

        // Die PrgId aus der lokalen Konfiguration, deren Major zum übergebenen Major passt
        private string getPrgIDdependOnMajorFromConfig(string prgIds, int major)
        {
            System.Xml.XmlDocument doc;

            System.Xml.XmlNodeList props;

            string ret = string.Empty;
            try
            {
                string strPrgId_local_client_config_file;
                strPrgId_local_client_config_file = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(this.GetType()).Location);
                strPrgId_local_client_config_file = strPrgId_local_client_config_file + "\\LS_ProgramConfig.xml";

                // liegt denn schon die Datei im lokalen Verzeichis?
                if (System.IO.File.Exists(strPrgId_local_client_config_file))
                {
                    doc = new System.Xml.XmlDocument();

                    // Konfigurationsdaten lokal holen
                    doc.Load(strPrgId_local_client_config_file);

#pragma warning disable CA1806 // Do not ignore method results
                    string id = string.Empty;
                    props = doc.SelectNodes("/ls/licenseConfiguration/programs/program");
#pragma warning restore CA1806 // Do not ignore method results

                    // Program elements are scanned in document order, and each is compared with
                    // every id in the pipe-separated list. The first element whose id is listed
                    // and whose vendorVersion major equals major wins. For example, ids "A|B" with
                    // elements A major 3 then B major 4, and major 4, give "B".
                    foreach (System.Xml.XmlNode node in props)
                    {
                        // Check PrgId
                        foreach (string str1 in prgIds.Split('|'))
                        {
                            if (str1 == node.Attributes["id"].Value)
                            {
                                // Check Major of PrgId vs. Major
                                System.Xml.XmlNode version = node.SelectSingleNode("vendorVersion");
                                // A missing vendorVersion element or attribute, or a non-numeric
                                // major, throws; the catch below then ends the whole search with
                                // an empty string.
                                int tmp = int.Parse(version.Attributes["major"].Value);
                                if (tmp == major)
                                {
                                    return str1;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return ret;
            }
            return ret;
        }

        /// <summary>
        /// Reads major and minor from vendorVersion of the first program element with the given id.
        /// It returns null when the file or element is absent or parsing fails; StartSession reads
        /// Major and Minor from the result right away.
        /// </summary>
        private Version getMajorMinorFromConfig(string prgId)
        {
            Version ret = null;
            try
            {
                string strPrgId_local_client_config_file;
                strPrgId_local_client_config_file = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(this.GetType()).Location);
                strPrgId_local_client_config_file = strPrgId_local_client_config_file + "\\LS_ProgramConfig.xml";

                // liegt denn schon die Datei im lokalen Verzeichis?
                if (System.IO.File.Exists(strPrgId_local_client_config_file))
                {
                    // Konfigurationsdaten lokal holen
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    doc.Load(strPrgId_local_client_config_file);

#pragma warning disable CA1806 // Do not ignore method results
                    string id = string.Empty;
                    System.Xml.XmlNodeList props = doc.SelectNodes("/ls/licenseConfiguration/programs/program");
#pragma warning restore CA1806 // Do not ignore method results

                    foreach (System.Xml.XmlNode node in props)
                    {
                        // Check PrgId
                        if (prgId == node.Attributes["id"].Value)
                        {
                            System.Xml.XmlNode version = node.SelectSingleNode("vendorVersion");
                            ret = new Version(int.Parse(version.Attributes["major"].Value), int.Parse(version.Attributes["minor"].Value));

                            return ret;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return ret;
            }
            return ret;
        }

        /// <summary>
        /// Gucken ob das angeforderte Modul im Client (im Programmverzeichnis / EXE) vorhanden ist
        /// </summary>
        /// <param name="prgId"></param>
        /// <param name="moduleId"></param>
        /// <returns></returns>
        private bool checkAktiveLicenceInClientConfigIsInvalid(string prgId, string moduleId)
        {
            // Bei vorhandensein von LS_ProgramConfig.xml im Programmverzeichnis, zusätlich noch direkt die VAriablen kontrollieren
            bool ret = false;
            // Returns true only when a program element with id prgId has a licenseGroup/feature
            // child whose id equals moduleId. A missing file, no match or any exception gives
            // false.
            try
            {
                string strFileInfosConfig = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(this.GetType()).Location);
                strFileInfosConfig = strFileInfosConfig + "\\LS_ProgramConfig.xml";

                if (System.IO.File.Exists(strFileInfosConfig))
                {
                    // Konfigurationsdaten lokal holen
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    doc.Load(strFileInfosConfig);

#pragma warning disable CA1806 // Do not ignore method results
                    string id = string.Empty;
                    System.Xml.XmlNodeList vendorNodeList = doc.SelectNodes("/ls/licenseConfiguration/programs/program");
#pragma warning restore CA1806 // Do not ignore method results

                    foreach (System.Xml.XmlNode vendorNode in vendorNodeList)
                    {
                        // The loop continues after a matching program that lacks the feature, so a
                        // later element with the same id is still searched.
                        if (prgId == vendorNode.Attributes["id"].Value)
                        {
                            // Jetzt prüfen, ob das Modul präsent ist!?
                            System.Xml.XmlNodeList modNodes = vendorNode.SelectNodes("licenseGroup/feature");
                            foreach (System.Xml.XmlNode modNode in modNodes)
                            {
                                if (modNode.Attributes["id"].Value == moduleId)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return ret;
        }
    }
}
