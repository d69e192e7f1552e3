/*
 * Holds a Mandant number together with a Bearbeiten flag, as plain settable properties.
 */
namespace PribeRel {
    public class cSystembenutzer_Mandanten {

        #region Properties

        public int Mandant { get; set; }

        public bool Bearbeiten { get; set; }

        #endregion

        #region Methods

        public cSystembenutzer_Mandanten() {
        }

        #endregion

    }
}
