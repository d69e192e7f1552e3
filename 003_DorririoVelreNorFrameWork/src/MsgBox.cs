/*
 * Wraps MessageBox.Show so every dialog uses cProjekt.Bezeichnung as its caption, makes the first
 * button the default, and passes an empty help file path together with the optional keyword
 * pHlpContext. Info_anzeigen shows an OK box and Frage_anzeigen returns the Yes, No or Cancel
 * choice. The two Fehler_anzeigen overloads show an exception message with a warning icon, one of
 * them with a leading text.
 */
using System;
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork
{
    static public class MsgBox
    {
        static public void Info_anzeigen(string pText, string pHlpContext = "")
        {
            MessageBox.Show(pText, cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, 0, "", HelpNavigator.KeywordIndex, pHlpContext);
        }
        //---------------------------------------------------------------------------------------------------------------
        static public DialogResult Frage_anzeigen(string pText, string pHlpContext = "")
        {
            return MessageBox.Show(pText, cProjekt.Bezeichnung, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, 0, "", HelpNavigator.KeywordIndex, pHlpContext);
        }
        //---------------------------------------------------------------------------------------------------------------
        static public void Fehler_anzeigen(Exception ex, string pHlpContext = "")
        {
            MessageBox.Show(ex.Message, cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0, "", HelpNavigator.KeywordIndex, pHlpContext);
        }
        //---------------------------------------------------------------------------------------------------------------
        static public void Fehler_anzeigen(string pText, Exception ex, string pHlpContext = "")
        {
            // The caller's text and the exception message are joined by CR LF, so they appear on
            // separate lines.
            MessageBox.Show(pText + "\r\n" + ex.Message, cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0, "", HelpNavigator.KeywordIndex, pHlpContext);
        }
        //---------------------------------------------------------------------------------------------------------------
    }
}
