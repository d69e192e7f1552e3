using System;
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork.Komponenten
{
    /// <summary>
    /// Diese Klasse orientiert sich am Label, um das darstellen von Daten zu erleichtern.
    /// </summary>
    public class ctrlLabel : System.Windows.Forms.Label
    {
        /// <summary>
        /// Die Label-Komponente wird überarbeitet, sodass die Schriftart, die Hintergrundfarbe dem Standard entspricht.
        /// </summary>
        public ctrlLabel()
        {
            this.Font = cKonst.StandardSchrift;
            this.BackColor = System.Drawing.Color.Transparent;
        }

        /// <summary>
        /// Hilfsroutine, die versucht, den Fokus für das Label zu setzen 
        /// </summary>
        public new bool Focus()
        {
            this.CheckTabControl();

            return base.Focus();
        }


        /// <summary>
        /// Kürzt einen Text, der angezeigt werden soll ab.
        /// </summary>
        /// <param name="pMaxBreite">Die maximale Breite, bei der gekürzt werden soll.</param>
        public void Textgröße_anpassen(int pMaxBreite)
        {
            String pStr;
            int i, j;

            // wenn ein Zeilenumbruch eingegiben ist, wird jeder Abschnitt einzeln beschnitten
            String[] pSP = System.Text.RegularExpressions.Regex.Split(this.Text, "\r\n");


            // Only "\r\n" separates sections. Each section is trimmed on its own, and the results
            // are joined with "\r\n" again.
            for (i = 0; i < pSP.Length; i++)
            {
                // Width is read back after each Text change, so trimming only takes effect when
                // the label resizes with its text.
                pStr = this.Text = pSP[i];

                // Brock für Brock die Letzen Buchstaben abschneiden und ... dran hängen, bis der Text schmal genug ist.
                for (j = pStr.Length; j >= 1; j--)
                {
                    if (this.Width <= pMaxBreite)
                        break;

                    // One character is removed per pass. Example: "Abcdef" becomes "Abcde...",
                    // then "Abcd...", and so on down to "..." if nothing narrower fits.
                    this.Text = pSP[i].Substring(0, j - 1) + "...";
                }

                pSP[i] = this.Text;
            }

            this.Text = String.Join("\r\n", pSP);
        }
    }
}
