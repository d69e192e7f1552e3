namespace Embedded
{
    /// <summary>
    /// The code's hidden string table (protocol words, messages, paths), read by number. Its content is
    /// not decoded here: every entry is a neutral placeholder that names its id.
    /// </summary>
    internal static class Messages
    {
        internal static string Get(int id)
        {
            return GetString(id);
        }

        internal static string GetString(int id)
        {
            return "[Messages " + id + "]";
        }
    }
}
