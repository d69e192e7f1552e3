/*
 * Carries the outcome of cFonWSV2.CheckUID back to a COM caller: the service code, an error
 * message and, after a successful second-level query, a company name and six address lines.
 */
using System;
using System.Runtime.InteropServices;


namespace WelnoVex
{
    [ComVisible(true)]
    public class cUIDCheckReturnValue
    {
        [ComVisible(true)]
        public String errorMessage { get; set; }

        [ComVisible(true)]
        public cFonWSV2.enUIDServiceReturnCodes returnCode { get; set; }

        /// <summary>
        /// Stays null unless CheckUID succeeded with level 2.
        /// </summary>
        [ComVisible(true)]
        public string companyName { get; set; }

        [ComVisible(true)]
        public string adressLine1 { get; set; }

        [ComVisible(true)]
        public string adressLine2 { get; set; }

        [ComVisible(true)]
        public string adressLine3 { get; set; }

        [ComVisible(true)]
        public string adressLine4 { get; set; }

        [ComVisible(true)]
        public string adressLine5 { get; set; }

        [ComVisible(true)]
        public string adressLine6 { get; set; }

    }
}
