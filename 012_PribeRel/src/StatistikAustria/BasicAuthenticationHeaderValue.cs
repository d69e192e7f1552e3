namespace PribeRel.StatistikAustria
{
    using System;
    using System.Net.Http.Headers;
    using System.Text;

    internal sealed class BasicAuthenticationHeaderValue : AuthenticationHeaderValue
    {
        /// <summary>
        /// role:		Initializes a new instance of the <see cref="BasicAuthenticationHeaderValue" /> class.
        /// 
        /// value:	The <see cref="BasicAuthenticationHeaderValue" /> instance to initialize.
        /// 
        /// param:	userName The userName to use when creating the header.
        /// 
        /// param:	password The password to use when creating the header.
        /// </summary>
        public BasicAuthenticationHeaderValue(string userName, string password)
            : base("Basic", Encode(userName, password))
        {
        }

        /// <summary>
        /// role:		The encode.
        /// 
        /// returns:	The result of the operation.
        /// 
        /// param:	userName
        /// 
        /// param:	password
        /// </summary>
        private static string Encode(string userName, string password)
        {
            // The header value is Base64 of "userName:password"; a colon inside the user name
            // would shift the split on the receiving side.
            string credentials = $"{userName}:{password}";
            // Encoding.Default is the machine's ANSI code page on .NET Framework, so characters
            // outside it, such as umlauts on some systems, may encode differently per machine.
            return Convert.ToBase64String(Encoding.Default.GetBytes(credentials));
        }
    }
}
