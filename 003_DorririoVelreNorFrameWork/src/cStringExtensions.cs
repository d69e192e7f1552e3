/*
 * String helpers modelled on the VB functions (Left, Right, Mid, padding, repeating), plus
 * reversible text encryption, file-system checks, moving items to the recycle bin and RTF-to-text
 * conversion. Encryption and decryption share one password and salt and derive key and IV in the
 * same order. In both directions the ciphertext passes through a URL-safe Base64 form.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Security.Cryptography;

namespace Dorririo.VelreNor.FrameWork
{
    public static class cStringExtensions
    {
        #region "Funktionen zum ersetzen des VB-Systems"
        /// <summary>
        /// Never pads: null, empty or shorter input comes back unchanged, e.g. "ab".Left(5) is "ab"
        /// and "abcdef".Left(3) is "abc".
        /// </summary>
        public static string Left(this string value, int len)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            else if (value.Length <= len)
                return value;
            else
                return value.Substring(0, len);
        }
        public static string Right(this string value, int len)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            else if (value.Length <= len)
                return value;
            else
                return value.Substring(value.Length - len);
        }
        /// <summary>
        /// When ignoreCase is set, the search text is escaped so it matches literally, and each $
        /// in the replacement is doubled, because Regex.Replace would otherwise read it as a group
        /// substitution.
        /// </summary>
        public static string Replace(this string value, string oldValue, string newValue, bool ignoreCase)
        {
            if (ignoreCase)
                return Regex.Replace(value, Regex.Escape(oldValue), newValue?.Replace("$", "$$"), RegexOptions.IgnoreCase);
            else
                return value.Replace(oldValue, newValue);
        }
        /// <summary>
        /// startIndex is zero-based, unlike VB Mid; a length running past the end is cut, so
        /// "Hallo".Mid(1, 10) is "allo", and a start at or beyond the end gives an empty string.
        /// </summary>
        public static string Mid(this string value, int startIndex, int len)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;

            if (startIndex > value.Length)
                return string.Empty;
            else if (startIndex + len > value.Length)
                return value.Substring(startIndex, value.Length - startIndex);
            else
                return value.Substring(startIndex, len);

        }
        public static string Mid(this string value, int startIndex)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;

            if (startIndex > value.Length)
            {
                return string.Empty;
            }
            else
            {
                return value.Substring(startIndex);
            }

        }
        /// <summary>
        /// Cuts to the leftmost len characters, then pads on the left: "abc".FillLeft(5, '0') gives
        /// "00abc", "abcdef".FillLeft(3, '0') gives "abc", and null or empty gives len fill
        /// characters.
        /// </summary>
        public static String FillLeft(this String value, int len, Char character)
        {
            string Ergebnis;
            if (string.IsNullOrEmpty(value))
            {
                Ergebnis = value;
            }
            else if (value.Length > len)
            {
                Ergebnis = value.Substring(0, len);
            }
            else
            {
                Ergebnis = value;
            }

            if (value == null)
                Ergebnis = new string(character, len);
            else if (Ergebnis.Length < len)
                Ergebnis = Ergebnis.PadLeft(len, character);

            return Ergebnis;
        }
        /// <summary>
        /// Cuts the same way as FillLeft but pads on the right, so "abc".FillRight(5, '-') gives
        /// "abc--".
        /// </summary>
        public static String FillRight(this String value, int len, Char character)
        {
            string Ergebnis;
            if (string.IsNullOrEmpty(value))
            {
                Ergebnis = value;
            }
            else if (value.Length > len)
            {
                Ergebnis = value.Substring(0, len);
            }
            else
            {
                Ergebnis = value;
            }

            if (value == null)
                Ergebnis = new string(character, len);
            else if (Ergebnis.Length < len)
                Ergebnis = Ergebnis.PadRight(len, character);

            return Ergebnis;
        }
        /// <summary>
        /// The separator, a line break by default, goes in only when text already has content, so
        /// appending to an empty string adds no leading separator.
        /// </summary>
        public static String Anfügen(this String text, string AnfügeText, string Trennzeichen = "\r\n")
        {
            if (text.Length > 0)
                text += Trennzeichen;
            text += AnfügeText;
            return text;
        }
        public static string Repeat(this Char chatToRepeat, int repeat)
        {
            return new string(chatToRepeat, repeat);
        }
        public static string Repeat(this string stringToRepeat, int repeat)
        {
            var builder = new StringBuilder(repeat * stringToRepeat.Length);
            for (var i = 0; i < repeat; i++)
            {
                builder.Append(stringToRepeat);
            }
            return builder.ToString();
        }

        #endregion

        
        #region "Wird benötig für:"

         #region "Verschlüsseln / Entschlüsseln // benötigt für NTLogin"

        /// <summary>
        /// Password for key derivation, shared by Verschlüsseln and Entschlüsseln; after changing
        /// it, Entschlüsseln can no longer read strings encrypted before the change.
        /// </summary>
        private static string _Key = "KEY_PLACEHOLDER";
        public static string Verschlüsseln(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return "";
            else
                return EncryptString(value, _Key);
        }

        private static String EncryptString(String clearText, String Password)
        {
            // Encoding.Default is used here and in DecryptString, so both sides must run with the
            // same default code page for text to round-trip.
            Byte[] clearTextBytes = Encoding.Default.GetBytes(clearText);
            // Key and IV come from the same password and salt every time, so equal plaintext
            // always yields equal ciphertext. The 32 key bytes must be taken before the 16 IV
            // bytes, exactly as DecryptString does, or the pair would differ.
            var rihn = new PasswordDeriveBytes(Password, Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));
            return ToBase64ForUrlString(EncryptString(clearTextBytes, rihn.GetBytes(32), rihn.GetBytes(16)));
        }
        private static byte[] EncryptString(byte[] clearText, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearText, 0, clearText.Length);
            // Closing the CryptoStream writes the final padded block; reading ms before this would
            // lose the last bytes.
            cs.Close();
            return ms.ToArray();
        }

        /// <summary>
        /// Null or empty gives "". Malformed Base64 raises a FormatException, and cipher bytes that
        /// do not decrypt to valid padding raise a CryptographicException; neither is caught here.
        /// </summary>
        public static string Entschlüsseln(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return "";
            else
                return DecryptString(value, _Key);
        }
        private static String DecryptString(String cipherText, String Password)
        {
            Byte[] cipherBytes = FromBase64ForUrlString(cipherText);
            var rihn = new PasswordDeriveBytes(Password, Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));
            Byte[] decryptedData = DecryptString(cipherBytes, rihn.GetBytes(32), rihn.GetBytes(16));
            return Encoding.Default.GetString(decryptedData);
        }
        private static byte[] DecryptString(byte[] cipherData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            cs.Close();
            return ms.ToArray();
        }
        /// <summary>
        /// Drops the trailing '=' padding and swaps '+' and '/' for '-' and '_', so the result can
        /// sit in URLs or file names.
        /// </summary>
        private static string ToBase64ForUrlString(Byte[] input)
        {
            var builder = new StringBuilder(Convert.ToBase64String(input).TrimEnd('='));
            builder.Replace('+', '-');
            builder.Replace('/', '_');
            return builder.ToString();
        }
        private static byte[] FromBase64ForUrlString(string base64ForUrlInput)
        {
            // Restores the padding: a length of 22 has remainder 2 and gets two '=' to reach 24. A
            // remainder of 1 never comes from ToBase64ForUrlString and makes FromBase64String
            // throw.
            var countequal = base64ForUrlInput.Length % 4 == 0 ? 0 : 4 - base64ForUrlInput.Length % 4;
            var builder = new StringBuilder(base64ForUrlInput, base64ForUrlInput.Length + countequal);
            builder.Append(string.Empty.PadRight(countequal, '='));
            builder.Replace('-', '+');
            builder.Replace('_', '/');
            return Convert.FromBase64String(builder.ToString());
        }
        #endregion
            
         #region "Datei wurde Recycelt // Benötigt für -> clPDF

        /// <summary>
        /// Decided by the name alone: any path with an extension counts as a file, so a folder with
        /// a dot in its name is treated as a file and a file without extension as a folder.
        /// </summary>
        public static bool isFile(this string Datei_oder_Pfad)
        {
            return Path.HasExtension(Datei_oder_Pfad);
        }
        public static bool Exists(this string Datei_oder_Pfad)
        {
            if (Datei_oder_Pfad.isFile())
                return File.Exists(Datei_oder_Pfad);
            else
                return Directory.Exists(Datei_oder_Pfad);
        }
        /// <summary>
        /// Mirrors the native SHFILEOPSTRUCT field for field; the sequential layout and marshalling
        /// attributes must match it for SHFileOperation to read the data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            [MarshalAs(UnmanagedType.U4)]
            public int wFunc;
            public string pFrom;
            public string pTo;
            public short fFlags;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        static extern int SHFileOperation(ref SHFILEOPSTRUCT FileOp);

        /// <summary>
        /// Verschiebt Datei oder Ordner in den Papierkorb
        /// </summary>
        /// <param name="Datei_oder_Pfad">Name der Datei oder des Ordners</param>
        /// <returns>Bool ob "true" die Datei oder der Ordner nicht mehr existiert </returns>
        public static Boolean Recycle(this String Datei_oder_Pfad, Boolean bOhneMsg = false)
        {
            // FO_DELETE with FOF_ALLOWUNDO sends the item to the recycle bin instead of deleting
            // it outright. FOF_NOCONFIRMATION skips the prompt, and FOF_NOERRORUI, set only with
            // bOhneMsg, also hides error dialogs.
            const int FO_DELETE = 3;
            const int FOF_ALLOWUNDO = 0x40;
            const int FOF_NOERRORUI = 0x0400;
            const int FOF_NOCONFIRMATION = 0x0010;
            SHFILEOPSTRUCT fileop = new SHFILEOPSTRUCT();
            fileop.wFunc = FO_DELETE;
            // pFrom is a list of names closed by an extra null character, hence the two appended
            // terminators.
            fileop.pFrom = Datei_oder_Pfad + '\0' + '\0';
            if (bOhneMsg)
                fileop.fFlags = (Int16)(FOF_ALLOWUNDO | FOF_NOERRORUI | FOF_NOCONFIRMATION);
            else
                fileop.fFlags = (Int16)(FOF_ALLOWUNDO | FOF_NOCONFIRMATION);
            // The return code is not examined; success is judged only by whether the path still
            // exists afterwards.
            SHFileOperation(ref fileop);
            return !Datei_oder_Pfad.Exists();
        }
        #endregion
        
         #region "RTF -> Text; Info ... // Benötigt für -> clNachricht"

        /// <summary>
        /// A temporary RichTextBox parses the RTF and supplies the plain text; it is disposed right
        /// after Text is read.
        /// </summary>
        public static string RTFtoText(this string RTFText)
        {
            System.Windows.Forms.RichTextBox rb = new System.Windows.Forms.RichTextBox();
            rb.Rtf = RTFText;
            string Ergebnis = rb.Text;
            rb.Dispose();
            return Ergebnis;
        }

        #endregion
        #endregion
    }
}
