// Stand-in for the Infragistics editors (namespaces Infragistics.Win.UltraWinEditors, UltraWinMaskedEdit,
// UltraWinSchedule): a combo editor, a date editor, a numeric editor and a drop-down calendar combo, built on
// the Windows Forms ComboBox, TextBox and MonthCalendar. Only what part 003 uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinMaskedEdit
{
    public enum AutoFillDate { None, Month, MonthAndYear }
    public enum MaskedEditTabNavigation { NextSection, NextControl }
}

namespace Infragistics.Win.UltraWinEditors
{
    using Infragistics.Win.UltraWinMaskedEdit;

    public class EditorButton
    {
        public string Key = "";
    }

    /// <summary>A combo box whose drop-down button asks the creation filter's tooltip item for its tooltip.</summary>
    public class UltraComboEditor : ComboBox
    {
        public delegate void ItemNotInListEventHandler(object sender, ValidationErrorEventArgs e);
        public event ItemNotInListEventHandler ItemNotInList;
        public event EventHandler ValueChanged;
        public IUIElementCreationFilter CreationFilter;
        public bool LimitToList;
        private readonly EditorButton _DropDownButton = new EditorButton { Key = "DropDown" };
        private readonly ElementToolTip _ToolTip = new ElementToolTip();

        public new DropDownStyle DropDownStyle
        {
            get { return base.DropDownStyle == ComboBoxStyle.DropDownList ? DropDownStyle.DropDownList : DropDownStyle.DropDown; }
            set { base.DropDownStyle = value == DropDownStyle.DropDownList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown; }
        }

        /// <summary>The data value of the chosen item (an item's DataValue, or the item itself), else the text.</summary>
        public object Value
        {
            get
            {
                if (SelectedItem is ValueListItem) return ((ValueListItem)SelectedItem).DataValue;
                return SelectedItem ?? (object)Text;
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            OnValueChanged(e);
        }

        protected virtual void OnValueChanged(EventArgs e)
        {
            if (ValueChanged != null) ValueChanged(this, e);
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            if (ItemNotInList != null && FindStringExact(Text) < 0)
            {
                var args = new ValidationErrorEventArgs { InvalidValue = Text };
                ItemNotInList(this, args);
                e.Cancel = args.RetainFocus && LimitToList;
            }
            base.OnValidating(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int breite = SystemInformation.VerticalScrollBarWidth;
            UIElement element = null;
            if (CreationFilter != null && e.X >= Width - breite)
            {
                element = new EditorButtonUIElement(this, new Rectangle(Width - breite, 0, breite, Height), _DropDownButton);
                CreationFilter.AfterCreateChildElements(element);
            }
            _ToolTip.Zeigen(this, element, e.Location);
        }
    }

    /// <summary>A text box for a date: Value is null (showing NullText) or a DateTime; Alt+Down or F4 asks for the drop-down.</summary>
    public class UltraDateTimeEditor : TextBox
    {
        public event EventHandler ValueChanged;
        public event CancelEventHandler BeforeDropDown;
        public bool Nullable = true;
        public char PromptChar = '_';
        public AutoFillDate AutoFillDate;
        public MaskedEditTabNavigation TabNavigation;
        public ButtonDisplayStyle SpinButtonDisplayStyle;
        public Appearance Appearance = new Appearance();
        public DateTime MinDate = new DateTime(1753, 1, 1);
        public DateTime MaxDate = new DateTime(9998, 12, 31);
        public string FormatString = "dd.MM.yyyy";
        private object _Value;
        private string _NullText = "";

        public string NullText
        {
            get { return _NullText; }
            set { _NullText = value; if (_Value == null) base.Text = value; }
        }

        public object Value
        {
            get { return _Value; }
            set
            {
                object neu = value is DateTime ? (object)((DateTime)value).Date : null;
                if (neu == null && !Nullable) return;
                base.Text = neu == null ? _NullText : ((DateTime)neu).ToString(FormatString);
                if (Equals(neu, _Value)) return;
                _Value = neu;
                if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>The date, or DateTime.MinValue while empty.</summary>
        public DateTime DateTime
        {
            get { return _Value == null ? DateTime.MinValue : (DateTime)_Value; }
            set { Value = value; }
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            TextAlign = Appearance.TextHAlign == HAlign.Center ? HorizontalAlignment.Center : Appearance.TextHAlign == HAlign.Right ? HorizontalAlignment.Right : HorizontalAlignment.Left;
        }

        /// <summary>Reads the typed text: day.month.year, missing month and year taken from today.</summary>
        protected override void OnValidated(EventArgs e)
        {
            string text = Text.Replace(PromptChar.ToString(), "").Trim();
            if (text.Length == 0 || text == _NullText) { Value = null; base.OnValidated(e); return; }
            string[] teile = text.Split('.', ',', '/', '-');
            int tag, monat = DateTime.Today.Month, jahr = DateTime.Today.Year;
            if (int.TryParse(teile[0], out tag)
                && (teile.Length < 2 || teile[1].Length == 0 || int.TryParse(teile[1], out monat))
                && (teile.Length < 3 || teile[2].Length == 0 || int.TryParse(teile[2], out jahr)))
            {
                if (jahr < 100) jahr += 2000;
                try { Value = new DateTime(jahr, monat, tag); } catch (ArgumentOutOfRangeException) { Value = _Value; }
            }
            else
                Value = _Value;
            base.OnValidated(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F4 || (e.Alt && e.KeyCode == Keys.Down))
            {
                var args = new CancelEventArgs();
                if (BeforeDropDown != null) BeforeDropDown(this, args);
                e.SuppressKeyPress = true;
            }
            base.OnKeyDown(e);
        }
    }

    public enum NumericType { Integer, Double, Decimal }

    /// <summary>A text box for a number within the range its input mask ({double:-18.2}) allows, shown with FormatString.</summary>
    public class UltraNumericEditor : TextBox
    {
        public event EventHandler ValueChanged;
        public bool Nullable;
        public NumericType NumericType;
        public char PromptChar;
        public ButtonDisplayStyle SpinButtonDisplayStyle;
        public MaskedEditTabNavigation TabNavigation;
        public string FormatString = "";
        private string _MaskInput = "{double:-9.2}";
        private object _Value;

        public UltraNumericEditor()
        {
            TextAlign = HorizontalAlignment.Right;
        }

        public string MaskInput
        {
            get { return _MaskInput; }
            set { _MaskInput = value; Value = _Value; }
        }

        /// <summary>Digits before and after the point, and whether a sign is allowed, read from MaskInput.</summary>
        private void Maske(out int vor, out int nach, out bool negativ)
        {
            string inhalt = _MaskInput.Trim('{', '}');
            inhalt = inhalt.Substring(inhalt.IndexOf(':') + 1);
            negativ = inhalt.StartsWith("-");
            string[] teile = inhalt.TrimStart('-', '+').Split('.');
            vor = int.Parse(teile[0]);
            nach = teile.Length > 1 ? int.Parse(teile[1]) : 0;
        }

        public object MaxValue
        {
            get { int vor, nach; bool neg; Maske(out vor, out nach, out neg); return Math.Pow(10, vor) - Math.Pow(10, -nach); }
        }

        public object MinValue
        {
            get { int vor, nach; bool neg; Maske(out vor, out nach, out neg); return neg ? -(double)MaxValue : 0d; }
        }

        public object Value
        {
            get { return _Value; }
            set
            {
                object neu = value == null || value is DBNull ? null : (object)Math.Round(Convert.ToDouble(value), Nachkommastellen);
                if (neu == null && !Nullable) neu = 0d;
                base.Text = neu == null ? "" : ((double)neu).ToString(FormatString);
                if (Equals(neu, _Value)) return;
                _Value = neu;
                OnValueChanged(EventArgs.Empty);
            }
        }

        private int Nachkommastellen
        {
            get { int vor, nach; bool neg; Maske(out vor, out nach, out neg); return NumericType == NumericType.Integer ? 0 : nach; }
        }

        protected virtual void OnValueChanged(EventArgs e)
        {
            if (ValueChanged != null) ValueChanged(this, e);
        }

        protected override void OnValidated(EventArgs e)
        {
            double zahl;
            if (Text.Trim().Length == 0) Value = null;
            else if (double.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out zahl)) Value = zahl;
            else Value = _Value;
            base.OnValidated(e);
        }
    }
}

namespace Infragistics.Win.UltraWinSchedule
{
    [Flags]
    public enum TipStyleDay { None = 0, Day = 1, Month = 2, Year = 4 }
    public enum ViewStyle { Standard, Office2007 }
    public enum DayOfWeekEnum { Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday }

    public class DayLook { public Appearance Appearance = new Appearance(); }

    /// <summary>Looks of days, kept per key (weekday, or month and day).</summary>
    public class DayLooks<T>
    {
        private readonly Dictionary<T, DayLook> _Looks = new Dictionary<T, DayLook>();
        protected DayLook Look(T key)
        {
            if (!_Looks.ContainsKey(key)) _Looks.Add(key, new DayLook());
            return _Looks[key];
        }
        public void Reset() { _Looks.Clear(); }
    }

    public class DaysOfWeekLook : DayLooks<DayOfWeekEnum>
    {
        public DayLook this[DayOfWeekEnum tag] { get { return Look(tag); } }
    }

    public class DaysOfYearLook : DayLooks<int>
    {
        public DayLook this[int monat, int tag] { get { return Look(monat * 100 + tag); } }
    }

    public class CalendarLook
    {
        public ViewStyle ViewStyle;
        public DaysOfWeekLook DaysOfWeekLook = new DaysOfWeekLook();
        public DaysOfYearLook DaysOfYearLook = new DaysOfYearLook();
    }

    public class DataBindings { public Control BindingContextControl; }

    public class HolidaysCollection : List<KeyValuePair<DateTime, string>>
    {
        public void Add(DateTime datum, string name) { Add(new KeyValuePair<DateTime, string>(datum, name)); }
    }

    public class CalendarInfo
    {
        public DataBindings DataBindingsForAppointments = new DataBindings();
        public DataBindings DataBindingsForOwners = new DataBindings();
        public HolidaysCollection Holidays = new HolidaysCollection();
    }

    public class DateButton { public string Caption = ""; }

    public class YearInfo { public int YearNumber; }
    public class MonthInfo
    {
        public YearInfo Year;
        public int MonthNumber;
        public MonthInfo(DateTime tag) { Year = new YearInfo { YearNumber = tag.Year }; MonthNumber = tag.Month; }
    }

    public class BeforeMonthScrollEventArgs : CancelEventArgs
    {
        public MonthInfo NewFirstMonth;
    }
    public delegate void BeforeMonthScrollEventHandler(object sender, BeforeMonthScrollEventArgs e);

    /// <summary>A box showing a date that drops down a month calendar (holidays in bold, one button per date button).</summary>
    public class UltraCalendarCombo : Control
    {
        public event EventHandler ValueChanged;
        public event EventHandler AfterCloseUp;
        public event CancelEventHandler BeforeDropDown;
        public event BeforeMonthScrollEventHandler BeforeMonthScroll;
        public Appearance Appearance = new Appearance();
        public Appearance DateButtonAppearance = new Appearance();
        public Appearance DropDownAppearance = new Appearance();
        public TipStyleDay TipStyle;
        public DefaultableBoolean UseFlatMode;
        public CalendarLook CalendarLook = new CalendarLook();
        public CalendarInfo CalendarInfo = new CalendarInfo();
        public List<DateButton> DateButtons = new List<DateButton> { new DateButton { Caption = "Today" } };
        private readonly MonthCalendar _Kalender = new MonthCalendar { MaxSelectionCount = 1 };
        private readonly ToolStripDropDown _DropDown = new ToolStripDropDown();
        private readonly FlowLayoutPanel _Inhalt = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
        private object _Value;
        private DateTime _ErsterMonat = DateTime.Today;

        public UltraCalendarCombo()
        {
            _Inhalt.Controls.Add(_Kalender);
            _DropDown.Items.Add(new ToolStripControlHost(_Inhalt) { AutoSize = true });
            _DropDown.Closed += (s, e) => { if (AfterCloseUp != null) AfterCloseUp(this, EventArgs.Empty); };
            _Kalender.DateSelected += (s, e) => { Value = e.Start; DroppedDown = false; };
            _Kalender.DateChanged += (s, e) => Monat_prüfen();
        }

        public object Value
        {
            get { return _Value; }
            set
            {
                object neu = value is DateTime ? value : null;
                if (Equals(neu, _Value)) return;
                _Value = neu;
                Invalidate();
                if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
            }
        }

        public MonthInfo FirstMonth { get { return new MonthInfo(_ErsterMonat); } }

        public bool DroppedDown
        {
            get { return _DropDown.Visible; }
            set
            {
                if (value == _DropDown.Visible) return;
                if (!value) { _DropDown.Close(); return; }
                var args = new CancelEventArgs();
                if (BeforeDropDown != null) BeforeDropDown(this, args);
                if (args.Cancel) return;
                Kalender_vorbereiten();
                _DropDown.Show(this, new Point(0, Height));
            }
        }

        /// <summary>Shows the value's month, holidays in bold, and one button per date button (the first gives today).</summary>
        private void Kalender_vorbereiten()
        {
            if (_Value != null) _Kalender.SetDate((DateTime)_Value);
            _ErsterMonat = _Kalender.GetDisplayRange(true).Start;
            _Kalender.RemoveAllBoldedDates();
            foreach (var feiertag in CalendarInfo.Holidays) _Kalender.AddBoldedDate(feiertag.Key);
            _Kalender.UpdateBoldedDates();
            while (_Inhalt.Controls.Count > 1) _Inhalt.Controls.RemoveAt(1);
            foreach (DateButton knopf in DateButtons)
            {
                var button = new Button { Text = knopf.Caption, AutoSize = true };
                button.Click += (s, e) => { Value = DateTime.Today; DroppedDown = false; };
                _Inhalt.Controls.Add(button);
            }
        }

        private void Monat_prüfen()
        {
            DateTime erster = _Kalender.GetDisplayRange(true).Start;
            if (erster == _ErsterMonat) return;
            if (BeforeMonthScroll != null) BeforeMonthScroll(this, new BeforeMonthScrollEventArgs { NewFirstMonth = new MonthInfo(erster) });
            _ErsterMonat = erster;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_Value != null) TextRenderer.DrawText(e.Graphics, ((DateTime)_Value).ToString("dd.MM.yyyy"), Font, ClientRectangle, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            DroppedDown = !DroppedDown;
        }
    }
}
