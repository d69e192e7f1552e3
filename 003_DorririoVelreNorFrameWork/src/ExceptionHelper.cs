/*
 * Adds an extension that reads an exception's line number from its stack trace text, returning 0
 * when no number can be parsed from it.
 */
using System;

namespace Dorririo.VelreNor.FrameWork
{
    static public class ExceptionHelper
    {
        static public int LineNumber(this Exception e)
        {
            int linenum = 0;
            try
            {
                linenum = Convert.ToInt32(e.StackTrace.Substring(e.StackTrace.LastIndexOf(":line") + 5));
            }
            catch
            {
                //Stack trace is not available!
            }
            return linenum;
        }
    }
}
