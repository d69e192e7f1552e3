/*
 * Exposes a mail item to COM clients by forwarding each call to an inner mail item from the
 * RALBETO.Common.Mail library. A caller passes an initialized cMapiSession to Initialize, which
 * builds the inner item on that session's component. Recipients, attachments, subject, text and
 * text type are then set, and Send transmits the item, optionally showing it first. All other
 * members dereference the inner item, so using them before Initialize throws a
 * NullReferenceException.
 */
using System;

using System.Runtime.InteropServices;



using RALBETO.Common.Mail;

using RALBETO.Common.Mail.ApplicationInterop;



namespace RALBETO.Common.Interop.Mail

{
    [Guid(cMapiMailItem.ClsGuid)]

    [ClassInterface(ClassInterfaceType.None)]

    public class cMapiMailItem :  IcMapiMailItem
    {

        /// <summary>
        /// Class and interface GUIDs, referenced by the Guid attributes here and on IcMapiMailItem,
        /// fix the COM identity.
        /// </summary>
        public const string ClsGuid = "ACD3CBC0-F5D2-4905-9415-CD87279EC797";

        public const string InterfaceGuid = "2CA7DABF-45DF-491D-8F3A-A8BB6FDDE2A3";



        private RALBETO.Common.Mail.cMapiMailItem _mapiMailItem;



        public void Initialize(cMapiSession session)

        {

            // Uses the session's internal component, which is set only once that session's own
            // Initialize has run.
            _mapiMailItem = new RALBETO.Common.Mail.cMapiMailItem(session._session);

        }



        public void AddRecipient(cMapiMailItem.enumRecipientType type, string recipient)

        {

            // An integer from COM matching none of the three values adds nothing.
            switch (type)

            {

                case enumRecipientType.to:

                    _mapiMailItem.RecipientsTo.Add(recipient);

                    break;



                case enumRecipientType.bcc:

                    _mapiMailItem.RecipientsBcc.Add(recipient);

                    break;



                case enumRecipientType.cc:

                    _mapiMailItem.RecipientsCc.Add(recipient);

                    break;

            }

        }



        public void AddAttachment(string attachmentPath)

        {

            // Only the file path is given; the second argument is passed as null.
            _mapiMailItem.Attachments.Add(new RALBETO.Common.Mail.cMapiMailItem.cMailAttachment(attachmentPath, (string)null));

        }



        public bool Send(bool display)

        {

            // Display is set on every send, so the choice from an earlier call does not carry
            // over.
            _mapiMailItem.Display = display;

            return _mapiMailItem.Send();

        }



        public string Subject

        {

            get { return _mapiMailItem.Subject; }

            set { _mapiMailItem.Subject = value; }

        }



        public string Text

        {

            get { return _mapiMailItem.Text; }

            set { _mapiMailItem.Text = value; }

        }



        public int TextType

        {

            get { return (int)_mapiMailItem.TextType; }

            // Converts through the decimal string, so 1 parses as the enum value 1; Enum.Parse
            // also accepts numbers the enum does not define.
            set { _mapiMailItem.TextType = (MessageTextTypeEnum)Enum.Parse(typeof(MessageTextTypeEnum), Convert.ToString(value)); }

        }



        /// <summary>
        /// Member order gives to=0, cc=1, bcc=2, the integers COM callers pass to AddRecipient.
        /// </summary>
        public enum enumRecipientType

        {

            to,

            cc,

            bcc

        }

    }



}
