/*
 * Provides WinForms controls styled for the framework: a group frame, a panel, a line, a tab
 * control, a picture box and a button. Every control hides Focus with a version that first passes
 * itself to cControlExtensions.CheckTabControl. The group frame and the line each own a
 * ColorScheme, which forwards the Office 2007 color table's scheme-change event so they take the
 * current dark group-box border color. The tab control and the button move focus through the
 * active form on arrow or Return keys while bKeyDown is true.
 */
using System;
using System.Collections.Generic;


using System.Windows.Forms;
using System.Drawing;
using Infragistics.Win.Misc;
using Infragistics.Win;



namespace Dorririo.VelreNor.FrameWork.Komponenten
{


  /* Events */
  public class ColorScheme
  {
    /// <summary>
    /// Raised each time the static Office2007ColorTable.ColorSchemeChanged fires; owners attach to
    /// it after constructing the ColorScheme.
    /// </summary>
    public event OnColorSchemeChangedEventHandler OnColorSchemeChanged;

    public delegate void OnColorSchemeChangedEventHandler();

    public ColorScheme()
    {
      Office2007ColorTable.ColorSchemeChanged += new EventHandler(this.ColorSchemeChanged);
      if (this.OnColorSchemeChanged != null)
        this.OnColorSchemeChanged();
    }    
    private void ColorSchemeChanged(object sender, EventArgs e)
		{
      if (this.OnColorSchemeChanged != null)
        this.OnColorSchemeChanged();
		}
  }

  public class cltrlBild : PictureBox
  {    
    
    public cltrlBild()
    {      
      this.BackColor = Color.Transparent;    
    }



    /// <summary>
    /// new hides Control.Focus instead of overriding it, so the CheckTabControl step runs only when
    /// Focus is called through a reference of this class.
    /// </summary>
    new public bool Focus()
    {

      cControlExtensions.CheckTabControl(this);
      return base.Focus();
    }
  }

    /// <summary>
    /// Stellt eine Variante des Gruppierungsrahmens der VelreNor-Projekten zur Verfügung.
    /// </summary>
    public class ctrlGruppe : UltraGroupBox
    {
    /// <summary>
    /// Written only through SetBorderColor and read by the Paint handler.
    /// </summary>
    private Color _BorderColor;
    public delegate void SetBorderColorCallback(Color _Color);
    private ColorScheme _ColorScheme = new ColorScheme();

    public ctrlGruppe()
    {

      this.Font = cKonst.StandardSchrift;
      this.BackColor = Color.Transparent;
      this.Paint += new PaintEventHandler(this.SMSGroupBox_Paint);
      // No window handle exists yet during construction, so InvokeRequired is false and the color
      // is assigned directly.
      SetBorderColor(Office2007ColorTable.Colors.GroupBoxBorderColorDark);
      _ColorScheme.OnColorSchemeChanged += new ColorScheme.OnColorSchemeChangedEventHandler(OnColorSchemeChanged);
    }
    

    /// <summary>
    /// Ermittelt für den Control des Gruppierungsrahmen in Abhängigkeit vom Vorhanden sein des <see cref="Text" />-Eigenschaft, die das Rechteck des Rahmens.
    /// </summary>
    public Rectangle Rahmen
    {
      // Top moves below the caption: the full font height when Text is set, half of it otherwise.
      // With Padding.Top 3 and font height 13, that gives 16 with text and 3 + 6 = 9 without it,
      // because of integer division.
      get { return Rectangle.FromLTRB(this.Padding.Left, this.Padding.Top + Convert.ToInt32((string.IsNullOrEmpty(this.Text) ? this.Font.Height / 2 : this.Font.Height)), this.Padding.Right, this.Padding.Bottom); }      
    }

    /// <summary>
    /// Liefert die Ausmaße des Inhaltsbereiches von dem Control <see cref="ctrlGruppe" />
    /// </summary>
    public Size Größe
    {
      // Subtracts Rahmen.Top instead of Padding.Top so the caption band is excluded; with
      // ClientSize 200x100, Padding 3 and Rahmen.Top 16, the result is 194x81.
      get { return new Size(this.ClientSize.Width - this.Padding.Left - this.Padding.Right, this.ClientSize.Height - this.Rahmen.Top - this.Padding.Bottom); }      
    }


    new public bool Focus()
    {

      cControlExtensions.CheckTabControl(this);
      return base.Focus();
    }

    /// <summary>
    /// Setzt sich darauf befindend Controls auf enabled/disabled
    /// </summary>
    /// <param name="value">
    /// Bestimmt ob enabled oder disabled aller auf dem Panel befindenden Controls.
    /// </param>    
    public void InhaltEnabled(bool value, params Control[] Ausnahmen)
		{
			// Only direct children are changed, so nested controls follow their container's
			// Enabled state. With no Ausnahmen passed, params gives an empty array and every child
			// is changed.
			foreach (Control ctl in this.Controls)
			{
        if (Array.IndexOf(Ausnahmen, ctl) < 0) ctl.Enabled = value;
			}
		}
    /// <summary>
    /// Erstellt den Gruppierungsrahmen.
    /// </summary>
    /// <param name="sender">
    /// Referenz auf das Übergeordnete Control.
    /// </param>
    /// <param name="e">
    /// Die vom Control gesendeten Events
    /// </param>
    private void SMSGroupBox_Paint(object sender, PaintEventArgs e)
    {
				// The caption width is capped at Width - 16 so the gap in the top line stays
				// inside the frame; a 100-pixel-wide frame caps it at 84.
				int num = Convert.ToInt32(e.Graphics.MeasureString(this.Text, this.Font).Width);
				if (num > this.Width - 16)
				{
					num = this.Width - 16;
				}
				// num2 is the y of the top edge. It is 1 without text. With text it is 1 +
				// Font.Height/2 + 1, so the line runs through the middle of the caption; font
				// height 13 gives 8.
				int num2 = 1;
				if (this.Text != string.Empty)
				{
					num2 += Convert.ToInt32(this.Font.Height / 2) + 1;
				}
        // The points run clockwise from just right of the caption, around the frame with two-pixel
        // diagonal corners, and end at x=6, leaving the stretch from 6 to 7 + num open for the
        // caption.
        List<Point> pts = new List<Point>();
        pts.Add(new Point(7 + num, num2)); 
        pts.Add(new Point(this.Width - 4, num2));
        pts.Add(new Point(this.Width - 2, num2 + 2)); 
        pts.Add(new Point(this.Width - 2, this.Height - 4));
        pts.Add(new Point(this.Width - 4, this.Height - 2)); 
        pts.Add(new Point(3, this.Height - 2));
        pts.Add(new Point(1, this.Height - 4)); 
        pts.Add(new Point(1, num2 + 2));
        pts.Add(new Point(3, num2)); 
        pts.Add(new Point(6, num2));
        e.Graphics.DrawLines( new Pen(this._BorderColor), pts.ToArray());
    }

    private void OnColorSchemeChanged()
    {
      SetBorderColor(Office2007ColorTable.Colors.GroupBoxBorderColorDark);
      
    }

    private void SetBorderColor(Color _Color)
    {
      // The color-table event can arrive on another thread, so the call is marshalled to the UI
      // thread; Invoke waits until the repaint has finished.
      if (this.InvokeRequired)
      {
        SetBorderColorCallback d = new SetBorderColorCallback(this.SetBorderColor);
        this.Invoke(d, new object[] { _Color });
      }
      else
      {
         _BorderColor = _Color; 
        // Refresh repaints at once so the new border color shows without waiting for another
        // invalidation.
        this.Refresh();
      }
    }

    
    
    }

    public class ctrlPanel : Panel
    {

      public ctrlPanel()
      {

        this.Font = cKonst.StandardSchrift;
        this.BackColor = Color.Transparent;

        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
             ControlStyles.DoubleBuffer, true); //Diese Zeile entfernt hatte die Auswirkung dass die außerhalb sichtbare Area des Panels nicht gezeichnet wurde
        // Applies the changed style bits to a window handle that already exists.
        UpdateStyles();
      }



      new public bool Focus()
      {

        cControlExtensions.CheckTabControl(this);
        return base.Focus();
      }



      /// <summary>
      /// Setzt sich darauf befindend Controls auf enabled/disabled
      /// </summary>
      /// <param name="value">
      /// Bestimmt ob enabled oder disabled aller auf dem Panel befindenden Controls.
      /// </param>    
      public void InhaltEnabled(bool value, params Control[] Ausnahmen)
      {
        foreach (Control ctl in this.Controls)
        {
          if (Array.IndexOf(Ausnahmen, ctl) < 0) ctl.Enabled = value;
        }
      }
    }

    public class ctrlRegister : Infragistics.Win.UltraWinTabControl.UltraTabControl
    {

      private bool _bKeyDown = true;

      public ctrlRegister()
      {
        this.Font = cKonst.StandardSchrift;

        ViewStyle = Infragistics.Win.UltraWinTabControl.ViewStyle.Office2007;        
      }

      /// <summary>
      /// Gibt an bestimmt ob mit Return Cursor Up Cursor Down das Control verlassen werden soll
      /// </summary>
      [System.ComponentModel.Description("Bestimmt ob mit Return, Key-Up und Key-Down das Control verlassen werden soll.")]      
      public bool bKeyDown
      {
        get { return _bKeyDown; }
        set { _bKeyDown = value; }
      }

      new public bool Focus()
      {

        cControlExtensions.CheckTabControl(this);
        return base.Focus();
      }


      protected override void OnKeyDown(KeyEventArgs e)
      {
        // Only unmodified keys are handled, so combinations with Ctrl, Shift or Alt keep their
        // usual meaning. Left and Right are not caught here and still switch tabs.
        if (_bKeyDown && !e.Control && !e.Shift && !e.Alt)
        {
          switch (e.KeyCode)
          {
            case Keys.Return:                            
            case Keys.Down:              
                e.SuppressKeyPress = true;
                // Return and Down move forward, Up moves backward through the active form's
                // tab-stop controls, including nested ones and wrapping at the end.
                Form.ActiveForm.SelectNextControl(this, true, true, true, true);              
              break;
            case Keys.Up:
              e.SuppressKeyPress = true;
              Form.ActiveForm.SelectNextControl(this, false, true, true, true);              
              break;
          }
        }
          // The base handler still runs after focus has moved, so KeyDown subscribers see the key
          // as well.
          base.OnKeyDown(e);

      }

    }



    public class ctrlLinie : System.Windows.Forms.Panel
    {

      /// <summary>
      /// _bNoResize blocks re-entry: setting Width or Height raises OnSizeChanged, which would
      /// otherwise work out orientation and thickness again in the middle of a change.
      /// </summary>
      private bool _bNoResize;
      private bool _Vertikal;
      private int _Stärke = 1;
      private ColorScheme _ColorScheme = new ColorScheme();
      /// <summary>
      /// Konstruktor der ctrlLinie.
      /// </summary>
      public ctrlLinie()
    {
				// Starting horizontal with thickness 1 collapses the height to one pixel; since
				// the orientation does not change, no swap happens.
				this.Stärke = 1;
				this.Vertikal = false;
				SetBackColor(Office2007ColorTable.Colors.GroupBoxBorderColorDark);

        _ColorScheme.OnColorSchemeChanged += new ColorScheme.OnColorSchemeChangedEventHandler(OnColorSchemeChanged);
    }

      /// <summary>
      /// Bestimmt ob die Linie vertikal oder horizontal wird
      /// </summary>
    public bool Vertikal
		{
			get
			{
				return this._Vertikal;
			}
			set
			{
				// When the orientation really changes, width and height are swapped first so the
				// length carries over; a 200x1 horizontal line becomes 1x200.
				if (!this._bNoResize && value != this._Vertikal)
				{
					this._bNoResize = true;
					Size size = this.Size;
					this.Width = size.Height;
					this.Height = size.Width;
					this._bNoResize = false;
				}
				// Then the cross dimension is forced to the thickness, even when the orientation
				// stays the same.
				this._bNoResize = true;
				if (value)
				{
					this.Width = this._Stärke;
				}
				else
				{
					this.Height = this._Stärke;
				}
				this._bNoResize = false;
				this._Vertikal = value;
			}
    }

      /// <summary>
      /// Bestimmt die Stärke der Linie
      /// </summary>
      public int Stärke
		{
			get
			{
				return this._Stärke;
			}
			set
			{
				// Only the cross dimension changes; the line's length is kept.
				this._Stärke = value;
				this._bNoResize = true;
				if (this._Vertikal)
				{
					this.Width = value;
				}
				else
				{
					this.Height = value;
				}
				this._bNoResize = false;
			}
		}
      new public bool Focus()
    {

      cControlExtensions.CheckTabControl(this);
      return base.Focus();
    }

      public delegate void SetBackColorCallback(Color pColor);
    /// <summary>
    /// Marshalled to the UI thread in the same way as the group frame's border color, because the
    /// scheme event may come from another thread.
    /// </summary>
    private void SetBackColor(Color pColor)
    {
      if (this.InvokeRequired)
      {
        SetBackColorCallback d = new SetBackColorCallback(this.SetBackColor);
        this.Invoke(d, new object[] { pColor });
      }
      else
      {
        this.BackColor = pColor;
      }
    }

    private void OnColorSchemeChanged()
    {
      SetBackColor(Office2007ColorTable.Colors.GroupBoxBorderColorDark);

    }

    /// <summary>
      /// Referenz auf das <see cref="ctrlLinie" />  Control wird aktualisiert.
      /// </summary>
      /// <param name="e">
      /// Events die von dem Control gesendet werden.
      /// </param>
    protected override void OnSizeChanged(EventArgs e)
		{
			// A resize from outside the setters works out the orientation again from the shape,
			// taller than wide meaning vertical, and then reapplies the thickness; resizing to
			// 5x80 with Stärke 1 gives a vertical 1x80 line.
			if (!this._bNoResize)
			{
				this._bNoResize = true;
				this.Vertikal = (this.Height > this.Width);
				this.Stärke = this._Stärke;
				this._bNoResize = false;
			}
			base.OnSizeChanged(e);
		}
    }



    public class ctrlSchaltfläche : System.Windows.Forms.Button
    {

      private bool _bKeyDown = true;

      public ctrlSchaltfläche()
      {
        this.Font = cKonst.StandardSchrift;
        this.BackColor = Color.Transparent;
        this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.Control_PreviewKeyDown);
      }

      /// <summary>
      /// Gibt an bestimmt ob mit Return Cursor Up Cursor Down das Control verlassen werden soll
      /// </summary>
      [System.ComponentModel.Description("Bestimmt ob mit Return, Key-Up und Key-Down das Control verlassen werden soll.")]      
      public bool bKeyDown
      {
        get { return _bKeyDown; }
        set { _bKeyDown = value; }
      }

      new public bool Focus()
        {

        cControlExtensions.CheckTabControl(this);
        return base.Focus();
      }

      /// <summary>
      /// Marks the arrow keys as input keys so they reach OnKeyDown instead of being used by the
      /// form's own focus navigation.
      /// </summary>
      private void Control_PreviewKeyDown(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e)
      {
        switch (e.KeyCode)
        {
          case Keys.Left:
          case Keys.Right:            
          case Keys.Down:
          case Keys.Up:
            e.IsInputKey = true;
            break;
        }
      }



      protected override void OnKeyDown(KeyEventArgs e)
      {
        // Up and Left move focus backward, Down and Right forward, through the active form's
        // tab-stop controls with wrapping; Return is not among the keys handled here.
        if (_bKeyDown && !e.Control && !e.Shift && !e.Alt)
        {
          switch (e.KeyCode)
          {
            case Keys.Up:
            case Keys.Left:
              e.SuppressKeyPress = true;
              e.Handled = true;
              Form.ActiveForm.SelectNextControl(this, false, true, true, true);
              break;
            case Keys.Down:
            case Keys.Right:
              e.SuppressKeyPress = true;
              Form.ActiveForm.SelectNextControl(this, true, true, true, true);
              break;

          }
        }

        base.OnKeyDown(e);
      }

    }

  }
