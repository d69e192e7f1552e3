/*
 * Declares the dual COM interface of the mail item wrapper, fixing its GUID and dispatch IDs for
 * late- and early-bound clients.
 */
using System;

using System.Runtime.InteropServices;



namespace RALBETO.Common.Interop.Mail

{

    [Guid(cMapiMailItem.InterfaceGuid)]

    [InterfaceType(ComInterfaceType.InterfaceIsDual)]

    public interface IcMapiMailItem

    {

        /// <summary>
        /// Must be called first: the implementation creates its inner item here, and every other
        /// member uses it.
        /// </summary>
        [DispId(0)]
        void Initialize(cMapiSession session);



        [DispId(1)]
        void AddRecipient(cMapiMailItem.enumRecipientType type, string recipient);



        [DispId(2)]
        void AddAttachment(string attachmentPath);



        [DispId(3)]
        bool Send(bool display);



        [DispId(4)]
        string Subject { get; set; }



        [DispId(5)]
        string Text { get; set; }



        /// <summary>
        /// An integer for COM; the implementation maps it to a message text type by value.
        /// </summary>
        [DispId(6)]
        int TextType { get; set; }

    }

}
