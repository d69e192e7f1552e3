using System;
using System.Collections.Generic;
using RALBETO.Common.Mail.ApplicationInterop;

namespace RALBETO.Common.Mail
{
    /// <summary>
    /// One message, sent through the session it was made for.
    /// </summary>
    [Serializable]
    public class cMapiMailItem
    {
        [NonSerialized]
        private cMailComponent _session;

        public cMapiMailItem(cMailComponent session)
        {
            _session = session;
            RecipientsTo = new List<string>();
            RecipientsCc = new List<string>();
            RecipientsBcc = new List<string>();
            Attachments = new List<cMailAttachment>();
        }

        public List<string> RecipientsTo { get; private set; }
        public List<string> RecipientsCc { get; private set; }
        public List<string> RecipientsBcc { get; private set; }
        public List<cMailAttachment> Attachments { get; private set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public MessageTextTypeEnum TextType { get; set; }

        /// <summary>
        /// Shows the message in the mail program instead of sending it directly.
        /// </summary>
        public bool Display { get; set; }

        public bool Send()
        {
            return _session.SendMail(this);
        }

        [Serializable]
        public class cMailAttachment
        {
            /// <summary>
            /// A null display name shows the file's name.
            /// </summary>
            public cMailAttachment(string path, string displayName)
            {
                Path = path;
                DisplayName = displayName;
            }

            public string Path { get; private set; }
            public string DisplayName { get; private set; }
        }
    }
}
