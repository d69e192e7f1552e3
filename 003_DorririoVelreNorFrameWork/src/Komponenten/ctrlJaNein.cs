/*
 * Check box that raises ControlChanged when its state changes and, when bKeyDown is set, uses
 * arrow keys and Return to move the focus between controls on the active form. PreviewKeyDown
 * marks these keys as input keys so that they reach OnKeyDown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork.Komponenten
{
  internal class ctrlJaNein : CheckBox
  {
    private bool _bKeyDown = true;
    private bool _bTextChangeEvent = true;
    /// <summary>
    /// Created with the control; the designer writes its members into the form code because of the
    /// Content serialization setting on Datenfeld.
    /// </summary>
    private clDatenFeld_Boolean _Datenfeld = new clDatenFeld_Boolean();

    public ctrlJaNein()
    {
      this.Font = cKonst.StandardSchrift;
      this.BackColor = Color.Transparent;
      this.PreviewKeyDown += new PreviewKeyDownEventHandler(this.Control_PreviewKeyDown);
    }

    [Description("Bestimmt ob mit Return, Key-Up und Key-Down das Control verlassen werden soll.")]
    [Category("Quaviro")]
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
    [Category("Quaviro")]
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

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("Quaviro")]
    [Description("Bestimmt die Anbindung an ein Datenfeld.")]
    public clDatenFeld_Boolean Datenfeld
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

    /// <summary>
    /// Hides the base Focus, so CheckTabControl runs only for calls made through a ctrlJaNein
    /// reference.
    /// </summary>
    public bool Focus()
    {
      this.CheckTabControl();
      return base.Focus();
    }

    public event ctrlJaNein.ControlChangedEventHandler ControlChanged;

    /// <summary>
    /// Subscribers are notified before the base raises CheckedChanged.
    /// </summary>
    protected override void OnCheckedChanged(EventArgs e)
    {
      if (this.ControlChanged != null)
        this.ControlChanged((Control) this);
      base.OnCheckedChanged(e);
    }

    /// <summary>
    /// Without IsInputKey, Windows Forms treats arrows and Return as dialog navigation keys and
    /// OnKeyDown would not receive them.
    /// </summary>
    private void Control_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {
      switch (e.KeyCode)
      {
        case Keys.Left:
        case Keys.Up:
        case Keys.Right:
        case Keys.Down:
        case Keys.Return:
          e.IsInputKey = true;
          break;
      }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      // Applies only with bKeyDown set and no Ctrl, Shift or Alt. Left and Up go to the previous
      // tab stop; Return, Right and Down go to the next. The base handler always runs afterwards.
      if (this._bKeyDown && !e.Control && (!e.Shift && !e.Alt))
      {
        switch (e.KeyCode)
        {
          case Keys.Left:
          case Keys.Up:
            e.SuppressKeyPress = true;
            e.Handled = true;
            Form.ActiveForm.SelectNextControl((Control) this, false, true, true, true);
            break;
          case Keys.Return:
            e.SuppressKeyPress = true;
            Form.ActiveForm.SelectNextControl((Control) this, true, true, true, true);
            break;
          case Keys.Right:
          case Keys.Down:
            e.SuppressKeyPress = true;
            Form.ActiveForm.SelectNextControl((Control) this, true, true, true, true);
            break;
        }
      }
      base.OnKeyDown(e);
    }

    public delegate void ControlChangedEventHandler(Control ctrl);
  }
}
