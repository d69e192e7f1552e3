/*
 * Exposes a mail session to COM clients by wrapping a cMailComponent. Initialize creates and
 * starts the component from a proxy executable path, then applies the parent window handle and
 * extended-MAPI flag. Those two properties can be set before or after Initialize, as they are
 * cached in fields and forwarded whenever the component exists. SendMail turns semicolon-separated
 * strings into lists for the component, and Terminate disposes it.
 */
using System;


using System.Runtime.InteropServices;








using RALBETO.Common.Mail;

using RALBETO.Common.Mail.ApplicationInterop;



namespace RALBETO.Common.Interop.Mail

{
    [Guid(cMapiSession.ClsGuid)]

    [ClassInterface(ClassInterfaceType.None)]

    public class cMapiSession : IcMapiSession

    {



        public const string ClsGuid = "0DA224D7-FB91-43AA-A265-7382335F3127";

        public const string InterfaceGuid = "A3EC27DB-5CE6-4617-B2F9-B3D91C1AD479";



        /// <summary>
        /// Cached so values set before Initialize are applied once the component exists.
        /// </summary>
        private IntPtr _parentWindowHandle = IntPtr.Zero;

        private bool _useExtendedMapi= false;



        /// <summary>
        /// Internal so cMapiMailItem can build items on the same component; null until Initialize.
        /// </summary>
        internal cMailComponent _session;



        public void Terminate()

        {

            // Does nothing when Initialize never ran.
            if (_session != null) ((cProxyComponent)_session).Dispose();

        }



        public bool HasExtendedMapi()

        {

            // Needs Initialize first; before that _session is null and this throws.
            return _session.HasExtendedMapi;

        }



        public bool SendMail(string subject, string text, string to, string bcc, string cc, string attachments, bool displayBeforeSend)

        {

            // Each string is split on ';'; a null or empty argument reaches the component as null,
            // not an empty list.
            return _session.SendMailLegacy(subject, text, Common.SplitSeperatedString(to), Common.SplitSeperatedString(bcc), Common.SplitSeperatedString(cc), Common.SplitSeperatedString(attachments), displayBeforeSend);

        }



        public void Initialize(string mailProxyExecutionPath)

        {

            // Cast to cProxyComponent to reach Initialize here and Dispose in Terminate.
            _session = new cMailComponent();

            ((cProxyComponent)_session).Initialize(mailProxyExecutionPath);



            // Take over dependency objects after initialization is finidhed

            _session.ParentWindowHandle = _parentWindowHandle;

            _session.UseExtendedMapi = _useExtendedMapi;

        }



        public IntPtr ParentWindowHandle

        {

            get { return _parentWindowHandle; }

            set

            {

                _parentWindowHandle = value;

                // Forwarded now if the component exists; otherwise Initialize applies the cached
                // value.
                if (_session != null) _session.ParentWindowHandle = value;

            }

        }



        public bool UseExtendedMapi

        {

            get { return _useExtendedMapi; }

            set

            {

                _useExtendedMapi = value;

                // Same caching as ParentWindowHandle: applied now or at Initialize.
                if (_session != null) _session.UseExtendedMapi = value;

            }

        }

    }



}
