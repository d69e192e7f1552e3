using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Drawing.Configuration;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using Infragistics.Win;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinSchedule;
using Infragistics.Win.UltraWinMaskedEdit;



namespace Dorririo.VelreNor.FrameWork.Komponenten
{
    /// <summary>
    /// Ein UserControl zur Eingabe eines Datums.
    /// </summary>
    public class ctrlDatum : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Delegat für das ControlChanged-Ereignis.
        /// </summary>
        /// <param name="ctrl">Ein Verweis auf das übergebene Steuerelement</param>
        public delegate void ControlChangedEventHandler(Control ctrl);

        /// <summary>
        /// das übeprüft für jedes Jahr des ausgewählten Tages, ob im bereits Feiertage zugewiesen wurden
        /// </summary>
        static int static_Feiertage_einrichten_prJahr = 0;
        /// <summary>
        /// das speichert alle Jahre, für die bereits die Feiertage gesetzt wurden
        /// </summary>
        static List<int> static_Feiertage_einrichten_Jahre = new List<int>();
        
        /// <summary>
        /// When true, an empty editor reads back as cKonst.cDatum.Laufend and shows "laufend". When
        /// false, an empty field stays a plain empty value.
        /// </summary>
        bool _bLaufend = false; // Variable zur Speicherung des Wertes aus bLaufend
        bool _bKeyDown = true;  // Variable zur Speicherung des Wertes aus bKeyDown
        bool _bTextChangeEvent = true; // Variable zur Speicherung des Wertes aus bTextChangeEvent
        /// <summary>
        /// Guards the two-way sync between DateTimeEditor and CalendarCombo. Each ValueChanged
        /// handler copies its value to the other control, and without this flag that copy would
        /// fire the other handler and bounce straight back.
        /// </summary>
        bool bAutochange = false; // Schaltet TextChanged-Ereignisse aus, wenn Datum durch Steuerelement gesetzt wird

        // Variable zur Speicherung der jeweiligen Eigenschaftswerte
        private clDatenFeld_Datum _Datenfeld = new clDatenFeld_Datum();
        // Befüllen der Eigenschaften
        #region

        /// <summary>
        /// Bestimmt ob mit Return, Key-Up und Key-Down das Control verlassen werden soll.
        /// </summary>
        [
        Description("Bestimmt ob mit Return, Key-Up und Key-Down das Control verlassen werden soll."),
        Category("Quaviro")
        ]
        public bool bKeyDown
        {
            get { return _bKeyDown; }
            set { _bKeyDown = value; }
        }

        /// <summary>
        /// Bestimmt, ob das TextChange-Ereignis ausgeworfen werden soll.
        /// </summary>
        [
        Description("Bestimmt, ob das TextChange-Ereignis ausgeworfen werden soll."),
        Category("Quaviro")
        ]
        public bool bTextChangeEvent
        {
            get { return _bTextChangeEvent; }
            set { _bTextChangeEvent = value; }
        }

        /// <summary>
        /// Bestimmt, ob anstelle eines Datums auch "laufend" ermgölicht wird.
        /// </summary>
        [
        Description("Bestimmt, ob anstelle eines Datums auch \"laufend\" ermgölicht wird."),
        Category("Quaviro")
        ]
        public bool bLaufend
        {
            get { return _bLaufend; }
            set
            {
                // NullText is what the editor shows while its Value is null, so switching off also
                // blanks the display of an empty field.
                if (value)
                    DateTimeEditor.NullText = "laufend";
                else
                    DateTimeEditor.NullText = "";
                _bLaufend = value;
            }
        }

        /// <summary>
        /// Setzt das Datum oder gibt das eingetragene Datum bzw. das Esatzdatum (31.12.2100) für "laufend" zurück.
        /// </summary>
        [
        Description("Setzt das Datum oder gibt das eingetragene Datum bzw. das Esatzdatum (31.12.2100) für \"laufend\" zurück."),
        Category("Quaviro")
        ]
        public DateTime Datum
        {
            get
            {
                // An empty editor maps to the Laufend sentinel only when bLaufend is on. Otherwise
                // the editor's own DateTime is returned, and Prüfe_Inhalt compares that against
                // cKonst.cDatum.Null.
                if (DateTimeEditor.Value == null && _bLaufend)
                    return cKonst.cDatum.Laufend;
                else
                    return DateTimeEditor.DateTime;
            }
            set
            {
                // Dates outside MinDate..MaxDate are silently ignored. So is Laufend while
                // bLaufend is off, because the constructor sets MaxDate one day before Laufend.
                if (value == cKonst.cDatum.Laufend && _bLaufend == true)
                {
                    DateTimeEditor.Value = null;
                    CalendarCombo.Value = null;
                }
                else if (!(value < DateTimeEditor.MinDate || value > DateTimeEditor.MaxDate))
                {
                    // Both controls are written here. The bAutochange guard in their ValueChanged
                    // handlers stops the resulting events from copying back and forth.
                    DateTimeEditor.DateTime = value;
                    CalendarCombo.Value = value;
                }
            }
        }

        /// <summary>
        /// Bestimmt mit welchem Datenfeld das Steuerelement befüllt wird.
        /// </summary>
        [
        Description("Bestimmt mit welchem Datenfeld das Steuerelement befüllt wird."),
        Category("Quaviro"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
        ]
        public clDatenFeld_Datum Datenfeld
        {
            get { return _Datenfeld; }
            set { _Datenfeld = value; }
        }

        #endregion


        /// <summary>
        /// Ein Steuerlement das zum Eingeben eines Datums ausgelegt ist. Es können auch Steuerbuchstaben eingegeben werden.
        /// </summary>
        public Infragistics.Win.UltraWinSchedule.UltraCalendarCombo CalendarCombo = new Infragistics.Win.UltraWinSchedule.UltraCalendarCombo();
        public Infragistics.Win.UltraWinEditors.UltraDateTimeEditor DateTimeEditor = new Infragistics.Win.UltraWinEditors.UltraDateTimeEditor();
        public ctrlDatum()
        {
            //
            // DateTimeEditor
            //
            DateTimeEditor.Font = cKonst.StandardSchrift;
            // Nullable must stay on, because both the "laufend" state and an empty field are
            // represented by a null Value.
            DateTimeEditor.Nullable = true;
            DateTimeEditor.PromptChar = Convert.ToChar("_");
            DateTimeEditor.Name = "DateTimeEditor";
            DateTimeEditor.AutoFillDate = Infragistics.Win.UltraWinMaskedEdit.AutoFillDate.MonthAndYear;
            // The last enterable date is one day before the Laufend sentinel, so the sentinel can
            // never be stored as a real date. Example: a sentinel of 31.12.2100 allows dates up to
            // 30.12.2100.
            DateTimeEditor.MaxDate = cKonst.cDatum.Laufend.Subtract(new TimeSpan(1, 0, 0, 0));

            // Einstellungen
            DateTimeEditor.TabNavigation = Infragistics.Win.UltraWinMaskedEdit.MaskedEditTabNavigation.NextControl;
            DateTimeEditor.Appearance.TextHAlign = Infragistics.Win.HAlign.Center;
            DateTimeEditor.Appearance.TextVAlign = Infragistics.Win.VAlign.Middle;
            // Both inner controls fill the UserControl. CalendarCombo is sent to the back at the
            // end of the constructor, so only the editor is visible and the combo serves as its
            // drop-down calendar.
            DateTimeEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            DateTimeEditor.SpinButtonDisplayStyle = Infragistics.Win.ButtonDisplayStyle.Never;

            // Eventhandler
            DateTimeEditor.Enter += new EventHandler(DateTimeEditor_Enter);
            // The editor's own drop-down is replaced by CalendarCombo's; see
            // DateTimeEditor_BeforeDropDown.
            DateTimeEditor.BeforeDropDown += new System.ComponentModel.CancelEventHandler(DateTimeEditor_BeforeDropDown);
            DateTimeEditor.KeyDown += new System.Windows.Forms.KeyEventHandler(DateTimeEditor_KeyDown);
            DateTimeEditor.KeyPress += new KeyPressEventHandler(DateTimeEditor_KeyPress);
            DateTimeEditor.ValueChanged += new System.EventHandler(DateTimeEditor_ControlChanged);


            // UltraDateTimeEditor am Steuerlement positionieren
            DateTimeEditor.Parent = this;
            this.Controls.Add(DateTimeEditor);

            // 
            // ctrlDatum
            // 
            CalendarCombo.Appearance.FontData.Name = cKonst.StandardSchrift.Name;
            CalendarCombo.Appearance.FontData.SizeInPoints = cKonst.StandardSchrift.Size;
            CalendarCombo.DateButtonAppearance.TextHAlign = Infragistics.Win.HAlign.Center;
            CalendarCombo.DateButtonAppearance.TextVAlign = Infragistics.Win.VAlign.Middle;
            CalendarCombo.DropDownAppearance.BorderColor = Infragistics.Win.Office2007ColorTable.Colors.EditorBorder;
            CalendarCombo.DropDownAppearance.BorderColor2 = Infragistics.Win.Office2007ColorTable.Colors.EditorBorder;
            CalendarCombo.Name = "CalendarCombo";
            CalendarCombo.TipStyle = ((Infragistics.Win.UltraWinSchedule.TipStyleDay)(Infragistics.Win.UltraWinSchedule.TipStyleDay.Month | Infragistics.Win.UltraWinSchedule.TipStyleDay.Year));
            CalendarCombo.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
            CalendarCombo.Dock = System.Windows.Forms.DockStyle.Fill;
            CalendarCombo.CalendarLook.ViewStyle = Infragistics.Win.UltraWinSchedule.ViewStyle.Office2007;
            CalendarCombo.CalendarInfo.DataBindingsForAppointments.BindingContextControl = this;
            CalendarCombo.CalendarInfo.DataBindingsForOwners.BindingContextControl = this;
            // The hidden combo must not be a tab stop, otherwise Tab would land on a control the
            // user cannot see.
            CalendarCombo.TabStop = false;

            // Eventhandler
            CalendarCombo.HandleCreated += new System.EventHandler(this.CalendarCombo_HandleCreated);
            CalendarCombo.AfterCloseUp += new System.EventHandler(this.CalendarCombo_AfterCloseUp);
            CalendarCombo.ValueChanged += new System.EventHandler(this.CalendarCombo_ValueChanged);
            CalendarCombo.BeforeDropDown += new System.ComponentModel.CancelEventHandler(this.CalendarCombo_BeforeDropDown);
            CalendarCombo.BeforeMonthScroll += new Infragistics.Win.UltraWinSchedule.BeforeMonthScrollEventHandler(this.CalendarCombo_BeforeMonthScroll);

            // UltraCalendarCombo am Steuerlement positionieren
            CalendarCombo.Parent = this;
            this.Controls.Add(CalendarCombo);

            // Größe des Steuerelements anpassen
            this.SizeFromClientSize(DateTimeEditor.Size);
            // Height is pinned to the editor's height. Width may shrink to zero but is capped at
            // the editor's width at this point.
            this.MaximumSize = DateTimeEditor.Size;
            this.MinimumSize = new Size(0, DateTimeEditor.Height);

            // This is set after MinimumSize and MaximumSize, so the 105 pixel width is clamped to
            // those bounds.
            this.Size = new Size(105, DateTimeEditor.Height);

            // UltraCalendarCombo in den Hintergrund setzen
            CalendarCombo.SendToBack();
        }

        /// <summary>
        /// Hilfsroutine, die versucht, den Fokus für das Datumsfeld zu setzen 
        /// </summary>
        public new bool Focus()
        {
            // Declared with new, so only calls through a ctrlDatum reference reach this method.
            // Focus goes to the inner editor, which is where typing happens.
            this.CheckTabControl();

            return DateTimeEditor.Focus();
        }

        /// <summary>
        /// Prüft, ob ein gültiges Datum im Steuerelement angegeben ist.
        /// </summary>
        /// <param name="pMsgText">Eine alternative Meldung, die beim Prüfungsfehlschlag angezeigt wird.</param>
        /// <param name="pFocus">Bestimmt, ob sich der Cursor bei falschen Angaben ins Steuerelement bewegt.</param>
        /// <returns>Gibt zurück, ob die eingegebenen Daten korrekt sind.</returns>
        public bool Prüfe_Inhalt(string pMsgText = "", bool pFocus = true)
        {
            // With bLaufend on, an empty field reads as Laufend, so this empty check only applies
            // when bLaufend is off. pMsgText replaces only this message.
            if (Datum == cKonst.cDatum.Null && !_bLaufend)
            {
                if (string.IsNullOrEmpty(pMsgText))
                {
                    MsgBox.Info_anzeigen("Geben Sie ein gültiges Datum an!");
                }
                else
                    MsgBox.Info_anzeigen(pMsgText);

                // Cursor in Steuerelement positionieren
                if (pFocus) Focus();

                // Rückgabewert
                return false;
            }
            else if (Datum < DateTimeEditor.MinDate || Datum > DateTimeEditor.MaxDate)
            {
                // This range message is fixed and ignores pMsgText. Both bounds are formatted with
                // the editor's FormatString.
                MsgBox.Info_anzeigen("Das angegebene Datum befindet sich außerhalb des gültigen Bereiches (" + string.Format(DateTimeEditor.FormatString, DateTimeEditor.MinDate) + " - " + string.Format(DateTimeEditor.FormatString, DateTimeEditor.MaxDate) + ")!");
                
                // Cursor in Steuerelement positionieren
                if (pFocus) Focus();

                // Rückgabewert
                return false;
            }

            return true;
        }

        /// <summary>
        /// Bei Focus im Steuerelement wird der Inhalt selektiert.
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">System.EventArgs</param>
        private void DateTimeEditor_Enter(object sender, System.EventArgs e)
        {
            DateTimeEditor.SelectAll();
        }

        /// <summary>
        /// Der auszuklappende Teil des UltraCalendarComboBoxen wird ausgeklappt.
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">System.ComponentModel.CancelEventArgs</param>
        private void DateTimeEditor_BeforeDropDown(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling stops the editor's own drop-down and opens the combo's calendar instead.
            // CalendarCombo_ValueChanged then writes the picked date back into the editor.
            e.Cancel = true;
            CalendarCombo.DroppedDown = true;
        }

        /// <summary>
        /// Ereignis, das ausgelöst wird, sobald im Steuerelement eine Änderung vorgenommen wird.
        /// </summary>
        public event ControlChangedEventHandler ControlChanged;

        /// <summary>
        /// Ereignis, das ausgelöst wird, sobald im Steuerelement eine Änderung vorgenommen wird.
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">System.EventArgs</param>
        private void DateTimeEditor_ControlChanged(object sender, System.EventArgs e)
        {
            // This runs for user edits and for calendar picks alike. Only the copy to the combo is
            // guarded; ControlChanged is raised in both cases.
            if (!bAutochange)
            {
                bAutochange = true;
                CalendarCombo.Value = DateTimeEditor.Value;
                bAutochange = false;
            }
            // Zugewieseene Ereignisse Auswerfen
            if (ControlChanged != null)
                this.ControlChanged(this);
        }

        // Eventhandler für Tastatureingaben. Bei Return wird der Cursor gesetzt...
        /// <summary>
        /// Ereignis, das beim Eingeben über die Tastatur ausgelöst wird. Bei Return wird der Cursor in das nächste Steuerelement gesetzt.
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">System.Windows.Forms.KeyEventArgs</param>
        private void DateTimeEditor_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Navigation is skipped while the calendar is open, so arrow keys and Return act
            // inside the calendar. It is also skipped whenever Ctrl, Shift or Alt is held.
            if (_bKeyDown && !(CalendarCombo.DroppedDown) && !e.Control && !e.Shift && !e.Alt)
            {
                switch (e.KeyCode)
                {
                    case Keys.Up:
                    case Keys.Return:
                        // SuppressKeyPress keeps the editor from handling the key as well. Up
                        // moves to the previous control; Return and Down move to the next.
                        e.SuppressKeyPress = true;
                        Form.ActiveForm.SelectNextControl(this, (e.KeyCode == Keys.Up ? false : true), true, true, true);
                        break;
                    case Keys.Down:
                        e.SuppressKeyPress = true;
                        Form.ActiveForm.SelectNextControl(this, true, true, true, true);
                        break;
                }
            }
        }

        /// <summary>
        /// Ereignis, das beim Eingeben von Buchstaben zu programmierten Datumseingaben verwendet wird.
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">System.Windows.Forms.KeyPressEventArgs</param>
        private void DateTimeEditor_KeyPress(object sender, KeyPressEventArgs e)
        {
            Boolean bDroppedDown = true;

            // ToLower makes the shortcuts case-insensitive. Shift turns "e" into "E", so the Shift
            // variants still match here and read the Shift state from cTastatur.
            switch (e.KeyChar.ToString().ToLower())
            {
                case "v":         // Vorgestern
                    // All shortcuts assign through Datum, so any result outside MinDate..MaxDate
                    // is ignored. DateTime.Now.Date carries no time part.
                    Datum = DateTime.Now.Date.Subtract(new TimeSpan(2, 0, 0, 0));
                    break;
                case "g":         // Gestern
                    Datum = DateTime.Now.Date.Subtract(new TimeSpan(1, 0, 0, 0));
                    break;
                case "h":         // Heute
                    Datum = DateTime.Now.Date; // Aktuelles Datum Eintragen
                    break;
                case "m":         // Morgen
                    Datum = DateTime.Now.Date.Add(new TimeSpan(1, 0, 0, 0));
                    break;
                case "ü":         // Übermorgen
                    Datum = DateTime.Now.Date.Add(new TimeSpan(2, 0, 0, 0));
                    break;
                case "e":         // Ersten Tag im Monat || Ershten Tag im Jahr, wenn Shift gedrückt ist
                    if (cTastatur.Shift_gedrückt)
                        Datum = new DateTime(DateTime.Now.Year, 1, 1);
                    else
                        Datum = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    break;
                // Example: on 15.02.2024, "l" gives 29.02.2024, and with Shift it gives
                // 31.12.2024.
                case "l":         // Letzter Tag im Monat || Letzter Tag im Jahr, wenn Shift gedrückt ist
                    if (cTastatur.Shift_gedrückt)
                        Datum = new DateTime(DateTime.Now.Year, 12, 31);
                    else
                        Datum = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                    break;
                default:
                    // Unrecognised keys leave the calendar alone and go on to the editor's normal
                    // input.
                    bDroppedDown = false;
                    break;
            }

            // Zur Aktualisierung den Kalender laufend neu ausklappen.
            if (bDroppedDown && CalendarCombo.DroppedDown)
            {
                // Closing and reopening redraws the open calendar with the newly set date. This
                // only happens when a shortcut matched and the calendar was already open.
                CalendarCombo.DroppedDown = false;
                CalendarCombo.DroppedDown = true;
            }
        }

        /// <summary>
        /// Die Beschriftung der ersten Datumsschaltfläche des Kalenders wird auf "Heute" gesetzt.
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">System.EventArgs</param>
        private void CalendarCombo_HandleCreated(object sender, EventArgs e)
        {
            CalendarCombo.DateButtons[0].Caption = "Heute";
        }

        /// <summary>
        /// Ereignis wird nach dem Schließen des Ausklappenden Kalenders ausgeführt. Der Fokus wird vom Kalender entfernt.
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">System.EventArgs</param>
        private void CalendarCombo_AfterCloseUp(object sender, System.EventArgs e)
        {
            // Returns focus to the visible editor after the calendar closes, so typing and the key
            // handlers continue there.
            if (CalendarCombo.Focused)
                DateTimeEditor.Focus();
        }

        /// <summary>
        /// Ereignis wird ausgeführt, nachdem das Datum ausgewählt wurde. Der Wert wird im Editor festgelegt.
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">System.EventArgs</param>
        private void CalendarCombo_ValueChanged(object sender, System.EventArgs e)
        {
            if (!bAutochange)
            {
                bAutochange = true;
                // The flag is set before copying so that DateTimeEditor_ControlChanged does not
                // copy the value straight back. ControlChanged is still raised from that handler.
                DateTimeEditor.Value = CalendarCombo.Value;
                bAutochange = false;
            }
        }

        /// <summary>
        /// Erfüllt die anstehenden Jahr im Kalender mit den Feiertagen
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">System.EventArgs</param>
        private void CalendarCombo_BeforeDropDown(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Holiday setup runs for the year of the first shown month when the calendar opens. It
            // runs again whenever scrolling changes that month.
            Feiertage_einrichten(CalendarCombo.FirstMonth.Year.YearNumber);
        }
        private void CalendarCombo_BeforeMonthScroll(object sender, Infragistics.Win.UltraWinSchedule.BeforeMonthScrollEventArgs e)
        {
            Feiertage_einrichten(e.NewFirstMonth.Year.YearNumber);
        }
        private void Feiertage_einrichten(int Jahr)
        {
            // The year list is static and shared by all ctrlDatum instances for the life of the
            // process. A year is recorded once and never removed.
            if (static_Feiertage_einrichten_Jahre.IndexOf(Jahr) < 0)
            {
                static_Feiertage_einrichten_Jahre.Add(Jahr);
                CalendarCombo.CalendarInfo.Holidays.Add(new DateTime(Jahr, 1, Jahr - 2000), "Test1");
                CalendarCombo.CalendarInfo.Holidays.Add(new DateTime(Jahr, 2, Jahr - 2000), "Test2");
            }
            // The day looks are reset and rebuilt only when the year differs from the one last
            // processed. Reset also clears the Sunday colour, so that colour is reapplied each
            // time.
            if (static_Feiertage_einrichten_prJahr != Jahr)
            {
                static_Feiertage_einrichten_prJahr = Jahr;
                CalendarCombo.CalendarLook.DaysOfWeekLook.Reset();
                CalendarCombo.CalendarLook.DaysOfWeekLook[DayOfWeekEnum.Sunday].Appearance.ForeColor = Color.LightCoral;
                CalendarCombo.CalendarLook.DaysOfYearLook.Reset();
                CalendarCombo.CalendarLook.DaysOfYearLook[1, Jahr - 2000].Appearance.ForeColor = Color.Red;
                CalendarCombo.CalendarLook.DaysOfYearLook[2, Jahr - 2000].Appearance.ForeColor = Color.Red;
            }
        }
    }

    /// <summary>
    /// Definiert das Erscheingsbild von Datenfeldern, die Daten aus einer SQL-Abfrage beinhalten.
    /// </summary>
    #region Datenfeld_Datum - spezielles Datenfeld für ctrlDatum_prüfen
    [TypeConverter(typeof(clDatenFeld_DatumConverter))]
    public class clDatenFeld_Datum : clDatenFeld
    {
        DateTime _Standardwert;

        /// <summary>
        /// Standardwert für das ctrlDatum_prüfen
        /// </summary>
        [Description("Bestimmt den Standardwert, der im Datumsfeld angezeigt wird.\r\nDieser Wert wird bei EingabeFelder_leeren verwendet!"), DefaultValue("")]
        public DateTime Standardwert
        {
            get { return _Standardwert; }
            set { _Standardwert = value; }
        }
    }
    /// <summary>
    /// Definiert das Erscheingsbild von Datenfeldern, die Daten aus einer SQL-Abfrage beinhalten.
    /// </summary>
    public class clDatenFeld_DatumConverter : TypeConverter
    {
        public override Boolean GetPropertiesSupported(ITypeDescriptorContext context)
        {
            // Returning true lets the property grid expand Datenfeld into its sub-properties.
            // Together with DesignerSerializationVisibility.Content, the designer writes those
            // sub-properties rather than creating a new object.
            return true;
        }
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, Object value, Attribute[] attributes)
        {
            // Always lists every property of clDatenFeld_Datum; the passed value and attribute
            // filter are not used.
            return TypeDescriptor.GetProperties(typeof(clDatenFeld_Datum));
        }
    }
    #endregion  // Datenfeld_Datum
}
