/*
 * Exposes a ZenviRa instance to COM clients. Initialize creates and configures it, and every later
 * method and property forwards to it, so calling anything else first throws. StartSession records
 * the vendor and identifier, and IsModuleActive later reuses them with the program id and version
 * held by the wrapped object. StartSession and GetInitialLicenses raise HideSplash before the call
 * and ShowSplash after it. ExitProgram from the wrapped object is relayed to COM sinks inside the
 * same bracket.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenviRa.Interop
{
    [Guid(cZenviRa.ClsGuid)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IZenviRaEvents))]
    public class cZenviRa : IZenviRa
    {
        #region Fields

        public const string ClsGuid = "E9D2EA2C-D3A3-4103-8076-29EDED09C526";
        public const string InterfaceGuid = "28E0BCF9-8684-4D59-BD26-079FAE95F908";
        public const string EventInterfaceGuid = "68F3BFE6-031D-4DBD-91FD-AC621D0AA735";

        /// <summary>
        /// Stays null until Initialize assigns it.
        /// </summary>
        internal ZenviRa _zenviRa;

        internal string _vendor;

        internal string _identifier;

        #endregion

        #region Constructor

        public cZenviRa()
        {
        }

        #endregion

        #region Public Methods

        public void Initialize(string serviceHostName, bool hasUserInterface)
        {
            // Each call builds a fresh instance, so settings from an earlier Initialize are not
            // carried over.
            _zenviRa = new ZenviRa();
            // Subscribing here lets exit requests from the wrapped object reach COM hosts through
            // _zenviRa_ExitProgram.
            _zenviRa.ExitProgram += new ZenviRa.ExitEventHandler(_zenviRa_ExitProgram);
            _zenviRa.ServiceHostName = serviceHostName;
            _zenviRa.UseInterface = hasUserInterface;
        }

        /// <summary>
        /// Requires Initialize to have run first, since _zenviRa is only created there; otherwise
        /// this throws a NullReferenceException. The vendor and identifier are kept for later
        /// IsModuleActive calls.
        /// </summary>
        public bool StartSession(string vendor, string prgIds, int major, int minor, string moduleIds, string identifier, string sessionId)
        {
            // With no COM sink attached the event is null, and the null-conditional call raises
            // nothing.
            this.HideSplash?.Invoke();

            _vendor = vendor;
            _identifier = identifier;
            bool result = _zenviRa.StartSession(vendor, prgIds, major, minor, moduleIds, identifier, sessionId);

            this.ShowSplash?.Invoke();

            return result;
        }

        public void StopSession()
        {
            // Passes the wrapped object's own SessionId, not the sessionId given to StartSession.
            _zenviRa.StopSession(_zenviRa.SessionId);
        }

        public bool IsModuleActive(string moduleId)
        {
            // The vendor and identifier come from the last StartSession and are null if none has
            // run.
            return _zenviRa.IsModuleActive(_vendor, _zenviRa.ProgrammId, _zenviRa.Major, _zenviRa.Minor, moduleId, _identifier);
        }

        public bool GetInitialLicenses(string vendor, string prgId, int major, int minor, string moduleIds)
        {
            this.HideSplash?.Invoke();

            bool result = _zenviRa.GetInitialLicenses(vendor, prgId, major, minor, moduleIds);

            this.ShowSplash?.Invoke();

            return result;
        }

        public bool IsModuleActiveInitial(string vendor, string prgId, int major, int minor, string moduleId)
        {
            // Uses an empty identifier instead of the stored one, so no prior StartSession is
            // needed, though Initialize still is.
            return _zenviRa.IsModuleActive(vendor, prgId, major, minor, moduleId, string.Empty);
        }

        #endregion

        #region Public Events

        public event ExitProgramDelegate ExitProgram;

        public event HideSplashDelegate HideSplash;

        public event ShowSplashDelegate ShowSplash;

        #endregion

        #region Delegates

        /// <summary>
        /// The delegates stay hidden from COM; hosts bind to the events through IZenviRaEvents.
        /// </summary>
        [ComVisible(false)]
        public delegate void ExitProgramDelegate(string message);

        [ComVisible(false)]
        public delegate void HideSplashDelegate();

        [ComVisible(false)]
        public delegate void ShowSplashDelegate();

        #endregion

        #region Private Events

        [ComVisible(false)]
        void _zenviRa_ExitProgram(string exitMessage)
        {
            // Uses the same Hide, then act, then Show order as the session calls, so hosts see one
            // consistent bracket.
            this.HideSplash?.Invoke();
            this.ExitProgram?.Invoke(exitMessage);
            this.ShowSplash?.Invoke();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Like every getter below, this throws NullReferenceException until Initialize creates
        /// _zenviRa.
        /// </summary>
        public string ServiceHostName
        {
            get { return _zenviRa.ServiceHostName; }
        }

        public bool UseInterface
        {
            get { return _zenviRa.UseInterface; }
        }

        public string ProgrammId
        {
            get { return _zenviRa.ProgrammId; }
        }

        public int Major
        {
            get { return _zenviRa.Major; }
        }

        public int Minor
        {
            get { return _zenviRa.Minor; }
        }

        public string SessionId
        {
            get { return _zenviRa.SessionId; }
        }

        #endregion
    }
}
