/*
 * Holds the statements read from one camt.053 file as an array of SepaCMT53Message, exposed to
 * COM.
 */
namespace ZaldeVel.SepaObjects
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SepaAccountStatement
    {
        /// <summary>
        /// Null until set; the reader sizes it to the Stmt count.
        /// </summary>
        private SepaCMT53Message[] m_Messages;

        public SepaAccountStatement()
        {
        }

        [System.Runtime.InteropServices.DispId(50)]
        public SepaCMT53Message[] Messages
        {
            get
            {
                return m_Messages;
            }
            set
            {
                m_Messages = value;
            }
        }
    }
}
