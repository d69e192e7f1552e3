using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinExplorerBar;
using Infragistics.Win;

namespace Dorririo.VelreNor.FrameWork.Komponenten
{
    /// <summary>
    /// Steuerelement: ExplorerBar (Strukturansicht)
    /// <para></para>
    /// Die UltraExplorerBar dient der übersichtlichen Darstellung von beliebigen Inhalten. Sie kann zur Steuerung für alle möglichen Anwender-Aufgaben verwendet werden: E-Mail-Posteingang, Inhalte in Dokumentenverwaltungssystemen, Navigationsleisten für Intranet und Web-Inhalte oder den Windows Explorer.
    /// </summary>
   public class ctrlExplorerBar : UltraExplorerBar
    {
        public ctrlExplorerBar()
        {
            // The shared standard font is applied first, so the appearance settings below build on
            // it.
            Font font = cKonst.StandardSchrift;
            this.Font = font;
            base.BorderStyle = UIElementBorderStyle.None;
            base.ShowDefaultContextMenu = false;
            base.ViewStyle = UltraExplorerBarViewStyle.Office2007;
            base.Appearance.BackColor = Color.White;
            base.GroupSettings.BorderStyleItemArea = UIElementBorderStyle.Solid;
            base.GroupSettings.AppearancesLarge.HeaderAppearance.BackGradientStyle = Infragistics.Win.GradientStyle.Vertical;
            base.GroupSettings.AppearancesSmall.HeaderAppearance.BackGradientStyle = Infragistics.Win.GradientStyle.Vertical;
            base.GroupSettings.ShowExpansionIndicator = DefaultableBoolean.False;
            // Both the large and small appearance sets are changed, so active items are underlined
            // whichever set the view style uses.
            base.ItemSettings.AppearancesLarge.ActiveAppearance.FontData.Underline = DefaultableBoolean.True;
            base.ItemSettings.AppearancesSmall.ActiveAppearance.FontData.Underline = DefaultableBoolean.True;
        }
        /// <summary>
        /// Setzt den Fokus auf das gesamte Control
        /// </summary>
        public new bool Focus()
        {
            // Focus is hidden with new, not overridden: CheckTabControl only runs when called
            // through this type, a call through a Control reference goes straight to
            // Control.Focus.
            cControlExtensions.CheckTabControl(this);
            return base.Focus();
        }
    }
}
