using System;
using Infragistics.Win.UltraWinStatusBar;


namespace Dorririo.VelreNor.FrameWork.Komponenten
{
    /// <summary>
    /// Statusleiste, die an die Formulare angepasst ist.
    /// Sie bietet die Möglichkeit, einen Fortschritt anzuzeigen. Außerdem können mehrer Felder verwendet werden.
    /// </summary>
    public class ctrlStatusBar : Infragistics.Win.UltraWinStatusBar.UltraStatusBar
    {

        #region Konstruktoren
        /// <summary>
        /// Statusleiste, die an die Formulare angepasst ist. 
        /// Sie bietet die Möglichkeit, einen Fortschritt anzuzeigen. Außerdem können mehrer Felder verwendet werden.
        /// </summary>
        public ctrlStatusBar()
            : base()
        {
            // Both constructors apply the same style, visibility and 20 pixel height, so changes
            // here must be made in both.
            this.ViewStyle = Infragistics.Win.UltraWinStatusBar.ViewStyle.Office2007;
            this.Visible = true;
            this.Size = new System.Drawing.Size(1, 20);
        }

        /// <summary>
        /// Statusleiste, die an die Formulare angepasst ist. 
        /// Sie bietet die Möglichkeit, einen Fortschritt anzuzeigen. Außerdem können mehrer Felder verwendet werden.
        /// </summary>
        /// <param name="pId">Name der Statusleiste</param>
        /// <param name="ownerForm">Das Formular, dem die Statusleiste hinzugefügt wird</param>
        public ctrlStatusBar(string pId, System.Windows.Forms.Form ownerForm)
            : base()
        {
            // Style
            this.ViewStyle = Infragistics.Win.UltraWinStatusBar.ViewStyle.Office2007;

            // Id
            this.Name = pId;
            this.Visible = true;

            // Höhe
            this.Size = new System.Drawing.Size(1, 20);

            // Eigentümer setzen
            ownerForm.Controls.Add(this);
        }
        #endregion



        /// <summary>
        /// Enthält ein Objekt, das die Daten der einzelnen Felder verwaltet. Damit kann mittels Array auf die Panels referenziert werden.
        /// </summary>
        public clLabelText LabelText
        {
            // Each read creates a new wrapper around the live Panels collection. Writes through
            // its indexer therefore reach the panels directly, and no state is kept in the
            // wrapper.
            get { return new clLabelText(this.Panels); }
            set { new clLabelText(this.Panels); }
        }

        /// <summary>
        /// Enthält ein Objekt, das die Daten der einzelnen Fortschrittsanzeigen verwaltet. Damit kann mittels Array auf die Panels referenziert werden.
        /// </summary>
        public clProgressBarValue ProgressBarValue
        {
            // Like LabelText, each read creates a fresh wrapper over the same Panels collection.
            get { return new clProgressBarValue(this.Panels); }
            set { new clProgressBarValue(this.Panels); }
        }

        /// <summary>
        /// Erstellt ein Feld für Text in der ctrlStatusBar.
        /// </summary>
        /// <param name="pName">Name des Panels. Kann mittels Indexer angesprochen werden.</param>
        /// <param name="pText">Text, der angezeigt werden soll. Kann entweder vor oder nach Erstellung geändert werden</param>
        /// <param name="pToolTipText">Tooltip, der angezeigt werden soll. Kann entweder vor oder nach Erstellung geändert werden</param>
        /// <returns></returns>
        public UltraStatusPanel AddLabel(string pName, string pText = "", string pToolTipText = "")
        {
            UltraStatusPanel myPanel = this.Panels.Add();
            // The LabelText and ProgressBarValue indexers look panels up by this key, so each
            // panel needs its own name.
            myPanel.Key = pName;
            // Spring panels share whatever width the other panels leave over.
            myPanel.SizingMode = PanelSizingMode.Spring; //Das Feld nimmt den gesamten verbleibenden Platz in Anspruch - Spring.
            myPanel.Text = pText;
            myPanel.ToolTipText = pToolTipText;
            myPanel.Style = PanelStyle.TextOnly;
            return myPanel;
        }

        /// <summary>
        /// Erstellt einen Fortschrittsanzeiger in der ctrlStatusBar.
        /// </summary>
        /// <param name="pName">Name des Panels. Kann mittels Indexer angesprochen werden.</param>
        /// <param name="pText">Text, der angezeigt werden soll. Kann entweder vor oder nach Erstellung geändert werden</param>
        /// <param name="pToolTipText">Tooltip, der angezeigt werden soll. Kann entweder vor oder nach Erstellung geändert werden</param>
        /// <param name="pMinimum">Erster Wert für den Fortschritt. Bei Bedarf wird die Fortschrittsanzeiger an diesen Wert angepasst. 
        /// Anschließend muss der Wert nach nicht mehr neu gesetzt werden. Kann entweder vor oder nach Erstellung geändert werden. </param>
        /// <param name="pMaximum">Letzter Wert für den Fortschritt. Bei Bedarf wird die Fortschrittsanzeiger an diesen Wert angepasst.
        /// Anschließend muss der Wert nach nicht mehr neu gesetzt werden. Kann entweder vor oder nach Erstellung geändert werden.</param>
        /// <param name="sizingMode">Bestimmt wie das Panel angezeigt wird.</param>
        /// <returns></returns>
        public UltraStatusPanel AddProgressBar(string pName, string pText = "", string pToolTipText = "", int pMinimum = 0, int pMaximum = 100, PanelSizingMode sizingMode = PanelSizingMode.Automatic)
        {
            UltraStatusPanel myPanel = this.Panels.Add();
            myPanel.Key = pName;
            myPanel.SizingMode = PanelSizingMode.Adjustable;
            myPanel.Text = "dssdfs!";
            // Example: with the defaults 0..100, a value of 25 written through ProgressBarValue
            // fills a quarter of the bar.
            myPanel.ProgressBarInfo.Minimum = pMinimum;
            myPanel.ProgressBarInfo.Maximum = pMaximum;
            myPanel.ToolTipText = pToolTipText;
            myPanel.Style = PanelStyle.ProgressBar;
            myPanel.ProgressBarInfo.Style = Infragistics.Win.UltraWinProgressBar.ProgressBarStyle.ContinuousBlocks;
            return myPanel;
        }

        /// <summary>
        /// Hilfsroutine, die versucht, den Fokus für die Statusleiste zu setzen 
        /// </summary>
        public new bool Focus()
        {
            // Declared with new, so calls through a Control or UltraStatusBar reference bypass
            // this method.
            this.CheckTabControl();

            return base.Focus();
        }



        /// <summary>
        /// Enthält Methoden, um auf den Indexer der <c>UltraStatusPanelsCollection</c>-Objekt der ctrlStatusBar zugrifen zu können.
        /// Damit wird der Text angesprochen
        /// </summary>
        public class clLabelText
        {
            /// <summary>
            /// Die Panelsammlung der zugehörigen ctrlStatusBar
            /// </summary>
            private UltraStatusPanelsCollection _Panels;

            /// <summary>
            /// Hilfsklasse, die den Zugriff auf <c>Text</c> von <c>UltraStatusPanelsCollection</c> ermöglicht. 
            /// </summary>
            /// <param name="pPanels"><c>ctrlStatusBar.Panels</c></param>
            public clLabelText(UltraStatusPanelsCollection pPanels)
            {
                // Keeps a reference to the collection, not a copy, so panels added after the
                // wrapper was created are reachable too.
                _Panels = pPanels;
            }

            /// <summary>
            /// Bezug auf den Text eines einzelnes Panel nach beim Erstellen vergebenen Namen.
            /// </summary>
            /// <param name="pPanel">Name des Panels. Vergeben bei AddLabel(...)</param>
            /// <returns>Bezug auf den Text des Panels.</returns>
            public string this[string pPanel]
            {
                // Looks the panel up by the key given in AddLabel or AddProgressBar.
                get { return _Panels[pPanel].Text; }
                set { _Panels[pPanel].Text = value; }
            }
        }

        /// <summary>
        /// Enthält Methoden, um auf den Indexer der <c>UltraStatusPanelsCollection</c>-Objekt der ctrlStatusBar zugrifen zu können.
        /// Damit wird der Wert der Panelbar angesprochen
        /// </summary>
        public class clProgressBarValue
        {
            /// <summary>
            /// Die Panelsammlung der zugehörigen ctrlStatusBar
            /// </summary>
            private UltraStatusPanelsCollection _Panels;

            /// <summary>
            /// Hilfsklasse, die den Zugriff auf <c>Value</c> von <c>UltraStatusPanelsCollection</c> ermöglicht. 
            /// </summary>
            /// <param name="pPanels"><c>ctrlStatusBar.Panels</c></param>
            public clProgressBarValue(UltraStatusPanelsCollection pPanels)
            {
                _Panels = pPanels;
            }

            /// <summary>
            /// Bezug auf den Wert eines einzelnes Panel nach beim Erstellen vergebenen Namen.
            /// </summary>
            /// <param name="pPanel">Name des Panels. Vergeben bei AddLabel(...)</param>
            /// <returns>Bezug auf den Wert des Panels.</returns>
            public int this[string pPanel]
            {
                // Reads and writes ProgressBarInfo.Value of the panel with this key, which only
                // matters for panels created by AddProgressBar.
                get { return _Panels[pPanel].ProgressBarInfo.Value; }
                set { _Panels[pPanel].ProgressBarInfo.Value = value; }
            }
        }
    }

}
