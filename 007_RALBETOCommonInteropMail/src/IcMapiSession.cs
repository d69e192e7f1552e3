/*
 * Declares the dual COM interface of the mail session, with fixed dispatch IDs for late-bound
 * callers.
 */
using System;
using System.Runtime.InteropServices;



namespace RALBETO.Common.Interop.Mail

{
    [Guid(cMapiSession.InterfaceGuid)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IcMapiSession
    {
        [DispId(0)]
        bool HasExtendedMapi();

        /// <summary>
        /// Recipient and attachment arguments are each one semicolon-separated string.
        /// </summary>
        [DispId(1)]
        bool SendMail(string subject, string text, string to, string bcc, string cc, string attachments, bool displayBeforeSend);
        /// <summary>
        /// Creates the underlying component; HasExtendedMapi and SendMail need it to have run.
        /// </summary>
        [DispId(2)]
        void Initialize(string mailProxyExecutionPath);

        [DispId(3)]
        IntPtr ParentWindowHandle { get; set; }

        [DispId(4)]
        bool UseExtendedMapi { get; set; }

        [DispId(5)]
        void Terminate();
    }
}
