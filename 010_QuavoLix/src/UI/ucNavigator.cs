using System.Windows.Forms;

namespace QuavoLix.UI
{
    /// <summary>
    /// Navigator für das Blättern durch die Datensätze einer Liste
    /// </summary>
    public class ucNavigator : UserControl
    {
        /// <summary>
        /// Ziel des Blätterns
        /// </summary>
        public enum enMoveTo
        {
            First,
            Previous,
            Next,
            Last
        }
    }
}
