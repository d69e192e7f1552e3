/*
 * Combo box editor that adds keyboard navigation between form controls, a mandatory-input check
 * that shows a message box, a ControlChanged notification and per-button tooltips supplied by
 * subscribers. Key handling is split: OnKeyDown moves the selection or the focus, and OnKeyUp
 * opens the list while the user types. OnMouseWheel fills a counter that makes OnKeyDown skip that
 * many later calls. For tooltips, the creation filter attaches one shared ButtonToolTipItem to the
 * editor button elements, and that item asks GetButtonToolTip, which raises GetButtonToolTipText,
 * for the text.
 */
using Infragistics.Win;
using Infragistics.Win.UltraWinEditors;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork.Komponenten
{
  public class ctrlAuswahl : UltraComboEditor
  {
    private bool _DatenFeld_SaveText;
    /// <summary>
    /// Number of upcoming OnKeyDown calls to skip, set from the size of the last wheel movement.
    /// </summary>
    private int _bMouseWheel;
    private bool _bKeyDown = true;
    private bool _bTextChangeEvent = true;
    /// <summary>
    /// Created with the control and read by the ItemNotInList handler for bPflichtfeld; the Content
    /// serialization setting on the property makes the designer write this object's members into
    /// the form code.
    /// </summary>
    private clDatenFeld_Text _Datenfeld = new clDatenFeld_Text();

    public ctrlAuswahl()
    {
      this.Font = cKonst.StandardSchrift;
      // Gives editor buttons their tooltips through ToolTipItemCreationFilter.
      this.CreationFilter = (Infragistics.Win.IUIElementCreationFilter) new ctrlAuswahl.ToolTipItemCreationFilter(this);
      this.ItemNotInList += new UltraComboEditor.ItemNotInListEventHandler(this.SMSComboBox_ItemNotInList);
    }

    [Description("Bestimmt ob mit Return, Key-Up und Key-Down das Control verlassen werden soll.")]
    public bool bKeyDown
    {
      get
      {
        return this._bKeyDown;
      }
      set
      {
        this._bKeyDown = value;
      }
    }

    [Description("Bestimmt, ob das TextChange-Ereignis ausgeworfen werden soll.")]
    public bool bTextChangeEvent
    {
      get
      {
        return this._bTextChangeEvent;
      }
      set
      {
        this._bTextChangeEvent = value;
      }
    }

    [Description("Bestimmt die Anbindung an ein Datenfeld.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public clDatenFeld_Text Datenfeld
    {
      get
      {
        return this._Datenfeld;
      }
      set
      {
        this._Datenfeld = value;
      }
    }

    [Description("Bestimmt ob der SelectedIndex oder der Combo-Text gespeichert wird.")]
    public bool DatenFeld_SaveText
    {
      get
      {
        return this._DatenFeld_SaveText;
      }
      set
      {
        this._DatenFeld_SaveText = value;
      }
    }

    /// <summary>
    /// Hides the base Focus rather than overriding it, so CheckTabControl runs only when the call
    /// is made through a ctrlAuswahl reference.
    /// </summary>
    public bool Focus()
    {
      this.CheckTabControl();
      return base.Focus();
    }

    /// <summary>
    /// With DropDownList style, a selected entry (index 0 or higher) is required; with any other
    /// style, non-empty text is required. On failure it shows pMsgText, or a default text when that
    /// is empty, optionally refocuses, and returns false.
    /// </summary>
    public bool Prüfe_Inhalt(string pMsgText = "", bool pFocus = true)
    {
      if (this.DropDownStyle == DropDownStyle.DropDownList)
      {
        if (this.SelectedIndex < 0)
        {
          if (string.IsNullOrEmpty(pMsgText))
            MsgBox.Info_anzeigen("Wählen sie einen gültigen Eintrag aus!", "");
          else
            MsgBox.Info_anzeigen(pMsgText, "");
          if (pFocus)
            this.Focus();
          return false;
        }
      }
      else if (string.IsNullOrEmpty(this.Text))
      {
        if (string.IsNullOrEmpty(pMsgText))
          MsgBox.Info_anzeigen("Geben Sie einen gültigen Text ein!", "");
        else
          MsgBox.Info_anzeigen(pMsgText, "");
        if (pFocus)
          this.Focus();
        return false;
      }
      return true;
    }

    public event ctrlAuswahl.ControlChangedEventHandler ControlChanged;

    /// <summary>
    /// Subscribers get ControlChanged before the base class raises ValueChanged.
    /// </summary>
    protected override void OnValueChanged(EventArgs e)
    {
      if (this.ControlChanged != null)
        this.ControlChanged((Control) this);
      base.OnValueChanged(e);
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
      // One wheel notch is a delta of 120, so a delta of 240 gives 2 and a delta of 60 gives 0,
      // because integer division happens before Convert.
      this._bMouseWheel = Convert.ToInt32(Math.Abs(e.Delta) / 120);
      base.OnMouseWheel(e);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      // While the counter is positive, the key is dropped entirely, including the base handling.
      if (this._bMouseWheel > 0)
      {
        --this._bMouseWheel;
      }
      else
      {
        // Shift or Ctrl with Up or Down steps the selection by one with the list closed and stops
        // at the first and last entry. The key press is suppressed even at the ends.
        if (e.Shift || e.Control)
        {
          if (e.KeyCode == Keys.Down)
          {
            if (!this.DroppedDown && this.SelectedIndex < this.Items.Count - 1)
            {
              this.SelectedIndex = this.SelectedIndex + 1;
              this.SelectAll();
            }
            e.SuppressKeyPress = true;
          }
          else if (e.KeyCode == Keys.Up)
          {
            if (!this.DroppedDown && this.SelectedIndex > 0)
            {
              this.SelectedIndex = this.SelectedIndex - 1;
              this.SelectAll();
            }
            e.SuppressKeyPress = true;
          }
        }
        else if (e.KeyCode == Keys.Down)
        {
          if (!this.DroppedDown)
          {
            Form.ActiveForm.SelectNextControl((Control) this, true, true, true, true);
            e.SuppressKeyPress = true;
          }
        }
        else if (e.KeyCode == Keys.Up && !this.DroppedDown)
        {
          Form.ActiveForm.SelectNextControl((Control) this, false, true, true, true);
          e.SuppressKeyPress = true;
        }
        // This is a separate chain from the arrow handling, so Return and F4 are handled whether
        // or not Shift or Ctrl is held.
        if (e.KeyCode == Keys.Return)
        {
          if (!this.DroppedDown)
          {
            Form.ActiveForm.SelectNextControl((Control) this, true, true, true, true);
            e.SuppressKeyPress = true;
          }
        }
        else if (e.KeyCode == Keys.F4)
        {
          this.DroppedDown = !this.DroppedDown;
          e.SuppressKeyPress = true;
        }
        base.OnKeyDown(e);
      }
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
      try
      {
        // A KeyValue of 48 or more covers digits, letters and other printable keys; Keys codes 112
        // to 135 are F1 to F24 and are excluded. Backspace and Delete count as editing.
        if (e.KeyValue >= 48 && ((int) e.KeyCode < 112 || (int) e.KeyCode > 135) || (e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete))
        {
          // The caret and selection are saved and written back around the DroppedDown change, so
          // typing continues at the same position once the list opens.
          int selectionStart = this.SelectionStart;
          int selectionLength = this.SelectionLength;
          // The list opens only if it has entries; with an empty list it is closed.
          this.DroppedDown = Convert.ToBoolean(this.Items.Count > 0);
          this.SelectionStart = selectionStart;
          this.SelectionLength = selectionLength;
        }
      }
      catch (Exception)
      {
      }
      // Exceptions from reopening the list are swallowed, so the base key-up always runs.
      base.OnKeyUp(e);
    }

    /// <summary>
    /// Acts only when LimitToList is set. Empty text in a mandatory field clears RetainFocus so the
    /// user can leave; any other text not in the list shows a message.
    /// </summary>
    private void SMSComboBox_ItemNotInList(object sender, ValidationErrorEventArgs e)
    {
      if (!this.LimitToList)
        return;
      if (this.Text.Length <= 0 && this._Datenfeld.bPflichtfeld)
      {
        e.RetainFocus = false;
      }
      else
      {
        MsgBox.Info_anzeigen("Wählen sie einen gültigen Eintrag aus!", "");
      }
    }

    public event ctrlAuswahl.GetButtonToolTipTextEventHandler GetButtonToolTipText;

    /// <summary>
    /// Starts from an empty string, so a button has no tooltip text when nobody subscribes.
    /// </summary>
    private string GetButtonToolTip(EditorButton pButton)
    {
      string pText = string.Empty;
      if (this.GetButtonToolTipText != null)
        this.GetButtonToolTipText(pButton, ref pText);
      return pText;
    }

    /// <summary>
    /// Returning false from BeforeCreateChildElements keeps the default child creation. Afterwards,
    /// every EditorButtonUIElement receives the same tooltip item.
    /// </summary>
    public class ToolTipItemCreationFilter : IUIElementCreationFilter
    {
      private ctrlAuswahl _ComboBox;
      private IToolTipItem _ToolTipItem;

      public ToolTipItemCreationFilter(ctrlAuswahl pComboBox)
      {
        this._ComboBox = pComboBox;
      }

      public void AfterCreateChildElements(UIElement parent)
      {
        if (!(parent is EditorButtonUIElement))
          return;
        parent.ToolTipItem = this.ToolTipItem;
      }

      public bool BeforeCreateChildElements(UIElement parent)
      {
        return false;
      }

      /// <summary>
      /// Created on first use and then reused for all buttons of this combo.
      /// </summary>
      private IToolTipItem ToolTipItem
      {
        get
        {
          if (this._ToolTipItem == null)
            this._ToolTipItem = (IToolTipItem) new ctrlAuswahl.ButtonToolTipItem(this._ComboBox);
          return this._ToolTipItem;
        }
      }
    }

    public class ButtonToolTipItem : IToolTipItem
    {
      private ctrlAuswahl _ComboBox;

      public ButtonToolTipItem(ctrlAuswahl üComboBox)
      {
        this._ComboBox = üComboBox;
      }

      /// <summary>
      /// Elements without an EditorButton context keep the default tooltip unchanged.
      /// </summary>
      public ToolTipInfo GetToolTipInfo(System.Drawing.Point mousePosition, UIElement element, UIElement previousToolTipElement, ToolTipInfo toolTipInfoDefault)
      {
        EditorButton context = (EditorButton) element.GetContext(typeof (EditorButton));
        if (context != null)
        {
          toolTipInfoDefault.ToolTipText = this._ComboBox.GetButtonToolTip(context);
        }
        return toolTipInfoDefault;
      }
    }

    public delegate void ControlChangedEventHandler(Control ctrl);

    /// <summary>
    /// pText is passed by reference, so with several subscribers each one sees the previous
    /// handler's value and the last write wins.
    /// </summary>
    public delegate void GetButtonToolTipTextEventHandler(EditorButton pButton, ref string pText);
  }
}
