/*
 * Checks an IBAN with the ISO 13616 mod-97 test. It uppercases the input, removes spaces and moves
 * the first four characters to the end. It then replaces each letter with a two-digit number and
 * reduces the resulting digit string modulo 97, one digit at a time. Any exception returns false
 * instead of being thrown.
 */
using System;
using System.Text.RegularExpressions;

namespace PribeRel
{
    public class cIBANPruefenAktion
    {
        public static bool Pruefen(string iban)
        {
            try
            {
                // A null argument throws here, and the catch turns that into false.
                iban = iban.ToUpper();
                if (string.IsNullOrEmpty(iban))
                {
                    return false;
                }

                // Only the first character is tested; any later character that is not a letter or
                // digit makes int.Parse below throw, which ends in false.
                if (Regex.IsMatch(iban, @"^[A-Z0-9]"))
                {
                    // prüfen
                    iban = iban.Replace(" ", string.Empty);
                    // Fewer than four characters after removing spaces makes Substring throw,
                    // which returns false.
                    string tausch = iban.Substring(4, iban.Length - 4) + iban.Substring(0,4);
                    // The offset maps 'A' (65) to 10 and 'Z' (90) to 35, so every ASCII letter
                    // becomes two digits.
                    int ascii_offset = 55;
                    System.Text.StringBuilder strgzumpruefen = new System.Text.StringBuilder();
                    foreach (char buchstabe in tausch)
                    {
                        int buchstabevalue;
                        if (Char.IsLetter(buchstabe))
                        {
                            buchstabevalue = (int)buchstabe - ascii_offset;
                        }
                        else
                        {
                            buchstabevalue = int.Parse(buchstabe.ToString());
                        }
                        strgzumpruefen.Append(buchstabevalue);
                    }
                    string strgzus = strgzumpruefen.ToString();
                    int pz = int.Parse(strgzus.Substring(0, 1));
                    // Reducing after each digit keeps pz below 97, so pz * 10 + 9 never overflows
                    // int; for example, pz 50 followed by digit 3 gives 503 % 97 = 18.
                    for (int i = 1; i < strgzus.Length; i++)
                    {
                        int caint = int.Parse(strgzus.Substring(i,1));
                        pz = (pz * 10) + caint;
                        pz = pz % 97;
                    }
                    // A valid IBAN leaves a remainder of exactly 1.
                    return pz == 1;
                }
                else return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
