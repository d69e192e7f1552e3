using System;
using System.Collections.Generic;
using System.Linq;
using RALBETO.Common.Mail.ApplicationInterop;

namespace RALBETO.Common.Mail
{
    /// <summary>
    /// Mail session run in the proxy program: the caller's instance forwards every member there, the
    /// proxy's instance hands the messages to the mail program behind MAPI.
    /// </summary>
    public class cMailComponent : cProxyComponent
    {
        private bool _useExtendedMapi;
        private IntPtr _parentWindowHandle = IntPtr.Zero;

        public bool HasExtendedMapi
        {
            get
            {
                if (IsProxyClient) return (bool)CallProxy("get_HasExtendedMapi");
                return MailHost.Mailprogramm.HasExtendedMapi;
            }
        }

        public bool UseExtendedMapi
        {
            get
            {
                if (IsProxyClient) return (bool)CallProxy("get_UseExtendedMapi");
                return _useExtendedMapi;
            }
            set
            {
                if (IsProxyClient) CallProxy("set_UseExtendedMapi", value);
                else _useExtendedMapi = value;
            }
        }

        public IntPtr ParentWindowHandle
        {
            get
            {
                if (IsProxyClient) return (IntPtr)CallProxy("get_ParentWindowHandle");
                return _parentWindowHandle;
            }
            set
            {
                if (IsProxyClient) CallProxy("set_ParentWindowHandle", value);
                else _parentWindowHandle = value;
            }
        }

        /// <summary>
        /// Sends one message; a null list counts as empty.
        /// </summary>
        public bool SendMailLegacy(string subject, string text, List<string> to, List<string> bcc, List<string> cc, List<string> attachments, bool displayBeforeSend)
        {
            if (IsProxyClient) return (bool)CallProxy("SendMailLegacy", subject, text, to, bcc, cc, attachments, displayBeforeSend);

            cMapiMailItem item = new cMapiMailItem(this);
            item.Subject = subject;
            item.Text = text;
            if (to != null) item.RecipientsTo.AddRange(to);
            if (bcc != null) item.RecipientsBcc.AddRange(bcc);
            if (cc != null) item.RecipientsCc.AddRange(cc);
            if (attachments != null) item.Attachments.AddRange(attachments.Select(a => new cMapiMailItem.cMailAttachment(a, (string)null)));
            item.Display = displayBeforeSend;
            return SendMail(item);
        }

        public bool SendMail(cMapiMailItem item)
        {
            if (IsProxyClient) return (bool)CallProxy("SendMail", item);

            return MailHost.Mailprogramm.Senden(item.Subject, item.Text, item.TextType == MessageTextTypeEnum.Html,
                item.RecipientsTo, item.RecipientsCc, item.RecipientsBcc,
                item.Attachments.Select(a => new KeyValuePair<string, string>(a.Path, a.DisplayName)), item.Display);
        }
    }
}
