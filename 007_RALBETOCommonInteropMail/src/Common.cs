/*
 * Splits a semicolon-separated string into a list of its non-empty parts; the session uses it to
 * turn recipient and attachment strings into lists.
 */
using System;

using System.Collections.Generic;


using System.Runtime.InteropServices;




namespace RALBETO.Common.Interop.Mail

{
    [ComVisible(false)]

    public static class Common

    {

        public static List<string> SplitSeperatedString(string data)

        {

            List<string> result = null;



            // Not null or empty

            if (!string.IsNullOrEmpty(data))

            {

                // Split almost all

                string[] captions = data.Split(new char[] { ';' });



                // Create list

                foreach (var currentCaption in captions)

                {

                    // The list is made on the first part, so input made only of separators, e.g.
                    // ";;", gives an empty list rather than null.
                    if (result == null)

                    {

                        result = new List<string>();
                    }

                    // Save to list

                    if (!string.IsNullOrEmpty(currentCaption)) result.Add(currentCaption);
                }

            }

            // Null only when data is null or empty; "a;;b" gives ["a","b"].
            return result;

        }

    }



}
