/*
 * Carries the outcome of a cash register action: a success flag, a result message and two
 * identifier strings.
 */
using System;

namespace WelnoVex
{
    public class cCashRegisterReturnValue
    {
        #region "properties"

        public Boolean ActionSuccess { get; set; }
        public String ActionResultMessage { get; set; }
        public String SatzNr { get; set; }
        public String PaketNr { get; set; }

        #endregion

    }
}
