/*
 * Combines a text label and a picture box into one control that shows an optional image beside,
 * above or below its text. Setting Image, ImageAlignment, ImagePadding or ImageAutoSize calls
 * Control_Resize directly. A size change of the auto-sizing label reaches Control_Resize through
 * the Resize event, which repositions both children and sizes the control to enclose them. Mouse
 * enter, leave and click on either child are forwarded as this control's own events, raised only
 * while it is enabled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;

namespace Dorririo.VelreNor.FrameWork.Komponenten.Label
{
    /// <summary>
    /// Steuerelement: BildLabel (untersützt Font, Text und Image)
    /// </summary>
    public class ctrlBildLabel : UserControl
    {
        #region Variablendefinition

        /// <summary>
        /// Holds the image as assigned. It is kept apart from _PictureBox.Image because the Enabled
        /// setter replaces that image with a converted copy and needs this one to restore it.
        /// </summary>
        Image _Image;
        Padding _ImagePadding;
        cltrlBild _PictureBox = new cltrlBild();
        ctrlLabel _Label = new ctrlLabel();
        ContentAlignment _ImageAlignment = ContentAlignment.MiddleLeft;
        bool _ImageAutoSize = true;

        #endregion

        #region Konstruktor
        public ctrlBildLabel()
        {
            _Label.Text = "Text";
            _Label.Visible = true;
            _Label.AutoSize = true;
            // With AutoSize on, the label grows with its text but never shrinks below 16 by 16
            // pixels, and each of its size changes runs Control_LabelResize.
            _Label.MinimumSize = new Size(16, 16);
            _Label.Parent = this;
            _Label.Parent.Controls.Add(_Label);
            _Label.TextAlign = ContentAlignment.MiddleCenter;
            _Label.Location = new Point(0, 0);
            // Child events are rerouted to this control. Without the Resize hookup, a new text or
            // font would not re-run the layout.
            _Label.Resize += new System.EventHandler(Control_LabelResize);
            _Label.MouseEnter += new System.EventHandler(Control_MouseEnter);
            _Label.MouseLeave += new System.EventHandler(Control_MouseLeave);
            _Label.Click += new System.EventHandler(Control_Click);


            _PictureBox.Image = null;
            _PictureBox.Parent = this;
            _PictureBox.Parent.Controls.Add(_PictureBox);
            _PictureBox.BackColor = Color.Transparent;
            _PictureBox.Visible = false;
            _PictureBox.MouseEnter += new System.EventHandler(Control_MouseEnter);
            _PictureBox.MouseLeave += new System.EventHandler(Control_MouseLeave);
            _PictureBox.Click += new System.EventHandler(Control_Click);

            this.BackColor = Color.Transparent;
            // The control starts as large as the label, which matches the layout Control_Resize
            // gives when there is no image.
            this.Size = _Label.Size;
            this.Font = _Label.Font;
            this.TabStop = false;
            this.Enabled = true;
            this.Resize += new System.EventHandler(this.Control_Resize);
            // These handlers are hooked up last, so the Font assignment above does not copy the
            // font back to the label; later font changes do.
            this.FontChanged += new System.EventHandler(this.Control_FontChanged);
        }
        #endregion

        #region Properties

        #region Text
        public override string Text
        {
            get
            {
                return _Label.Text;
            }
            set
            {
                // The text goes straight to the label. Because the label auto-sizes, a new text
                // changes its size and so triggers a new layout.
                _Label.Text = value;
            }
        }

        #endregion

        #region Image
        public Image Image
        {
            get
            {
                return _Image;
            }
            set
            {
                _Image = value;
                // The picture box shows the same image. A null value hides it, and Control_Resize
                // then sizes the control to the label alone.
                _PictureBox.Image = this._Image;
                _PictureBox.Visible = _Image != null;
                Control_Resize(null, null);
            }
        }

        #endregion

        #region ImageAlignment
        public ContentAlignment ImageAlignment
        {
            get
            {
                return _ImageAlignment;
            }
            set
            {
                _ImageAlignment = value;
                Control_Resize(null, null);
            }
        }

        #endregion

        #region ImagePadding
        public Padding ImagePadding
        {
            get
            {
                return this._ImagePadding;
            }
            set
            {
                _ImagePadding = value;
                // Control_Resize reads the picture box padding when it computes the stretched
                // image size.
                _PictureBox.Padding = value;
                Control_Resize(null, null);
            }
        }

        #endregion

        #region Enabled
        public new bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
                // Disabling shows the image returned by cImageExtensions.In_Graustufen_umwandeln
                // for _Image, and enabling puts the original _Image back. The label follows the
                // new state in both cases.
                if (value == false)
                {
                    if (_PictureBox != null)
                    {
                        _PictureBox.Enabled = value;
                        _PictureBox.Image = cImageExtensions.In_Graustufen_umwandeln(_Image);
                    }
                }
                else
                {
                    if (_PictureBox != null)
                    {
                        _PictureBox.Enabled = value;
                        _PictureBox.Image = _Image;
                    }
                }
                _Label.Enabled = value;
            }
        }

        #endregion

        #region Visible
        public new bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
                if (_PictureBox != null)
                {
                    _PictureBox.Visible = value;
                }
                _Label.Visible = value;
            }
        }

        #endregion

        #region ImageAutoSize
        public bool ImageAutoSize
        {
            get
            {
                return _ImageAutoSize;
            }
            set
            {
                _ImageAutoSize = value;
                // AutoSize lets the picture box take the image's own size, while StretchImage lets
                // Control_Resize size it from the label height and padding.
                if (value == true)
                {
                    _PictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
                }
                else
                {
                    _PictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
                }
                Control_Resize(null, null);
            }
        }

        #endregion

        #endregion

        #region Methoden
        public new bool Focus()
        {
            cControlExtensions.CheckTabControl(this);
            return base.Focus();
        }

        #region Control_Resize
        /// <summary>
        /// BildLabel - Control_Resize () 
        /// </summary>
        private void Control_Resize(object sender, EventArgs e)
        {
            // Without an image only the label counts, so the control takes exactly the label's
            // size.
            if (_Image == null)
            {

                this.Size = _Label.Size;
            }
            else
            {
                if (_PictureBox.SizeMode != PictureBoxSizeMode.AutoSize)
                {
                    // The stretched picture is as tall as the label plus padding. With a 16-pixel
                    // label and padding 2 on each side, the picture box becomes 20 by 20.
                    _PictureBox.Size = new System.Drawing.Size(_Label.Height + _PictureBox.Padding.Left + _PictureBox.Padding.Right, _Label.Height + _PictureBox.Padding.Top + _PictureBox.Padding.Bottom);
                }
                int lblX = 0;
                int lblY = 0;
                int pctX = 0;
                int pctY = 0;
                int pWidth = 0;
                int pHeight = 0;

                // This switch sets the columns. Left puts the picture at x 0 with the label right
                // after it, right does the reverse, and centre makes the width the larger of the
                // two and centres both within it.
                switch (_ImageAlignment)
                {
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.BottomLeft:
                        pctX = 0;
                        lblX = _PictureBox.Width;
                        pWidth = _PictureBox.Width + _Label.Width; ;
                        break;
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.BottomCenter:
                        pWidth = _PictureBox.Width;
                        if (_Label.Width > pWidth)
                        {
                            pWidth = _Label.Width;
                        }
                        // Integer division rounds an odd difference down: with width 45 and a
                        // 40-wide label, the label sits at x 2.
                        lblX = System.Convert.ToInt32((pWidth - _Label.Width) / 2);
                        pctX = System.Convert.ToInt32((pWidth - _PictureBox.Width) / 2);
                        break;
                    case ContentAlignment.TopRight:
                    case ContentAlignment.MiddleRight:
                    case ContentAlignment.BottomRight:
                        pWidth = _Label.Width + _PictureBox.Width;
                        pctX = pWidth - _PictureBox.Width;
                        lblX = 0;
                        break;
                }

                // This switch does the same for rows: top puts the picture above the label, bottom
                // puts it below, and middle centres both in the taller height. For MiddleLeft with
                // a 20 by 20 picture and a 50 by 16 label, the width is 70, the label sits at (20,
                // 2), the picture at (0, 0), and the control is 70 by 20.
                switch (_ImageAlignment)
                {
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.TopRight:
                        pctY = 0;
                        lblY = _PictureBox.Height;
                        pHeight = _PictureBox.Height + _Label.Height;
                        break;
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.MiddleRight:
                        pHeight = _PictureBox.Height;
                        if (_Label.Height > pHeight)
                        {
                            pHeight = _Label.Height;
                        }
                        lblY = System.Convert.ToInt32((pHeight - _Label.Height) / 2);
                        pctY = System.Convert.ToInt32((pHeight - _PictureBox.Height) / 2);
                        break;
                    case ContentAlignment.BottomLeft:
                    case ContentAlignment.BottomCenter:
                    case ContentAlignment.BottomRight:
                        pHeight = _Label.Height + _PictureBox.Height;
                        pctY = pHeight - _PictureBox.Height;
                        lblY = 0;
                        break;
                }

                _Label.Location = new Point(lblX, lblY);
                _PictureBox.Location = new System.Drawing.Point(pctX, pctY);
                // With MiddleCenter the two overlap, and bringing the picture box to the front
                // draws the image over the text.
                _PictureBox.BringToFront();
                // Setting the size raises Resize and runs this method again. The children are
                // unchanged by then, so it computes the same size and the repeat changes nothing.
                this.Size = new Size(pWidth, pHeight);
            }
        }
        #endregion

        #region Control_FontChanged
        /// <summary>
        /// BildLabel - Control_FontChanged () 
        /// </summary>
        private void Control_FontChanged(object sender, EventArgs e)
        {
            // The label takes over the control's font. Because the label auto-sizes, the new font
            // size leads to a new layout through Control_LabelResize.
            _Label.Font = this.Font;
        }
        #endregion

        #region Control_LabelResize
        /// <summary>
        /// BildLabel - Control_LabelResize () 
        /// </summary>
        public void Control_LabelResize(object sender, EventArgs e)
        {
            // OnResize raises this control's Resize event, whose handler Control_Resize recomputes
            // the layout from the label's new size; other Resize subscribers are notified as well.
            this.OnResize(e);
        }
        #endregion

        #region Control_MouseEnter
        /// <summary>
        /// BildLabel - Control_MouseEnter () 
        /// </summary>
        public void Control_MouseEnter(object sender, EventArgs e)
        {
            // Forwarding through OnMouseEnter means the Enabled check in that override also
            // applies to the children.
            this.OnMouseEnter(e);
        }
        #endregion

        #region Control_MouseLeave
        /// <summary>
        /// BildLabel - Control_MouseLeave () 
        /// </summary>
        public void Control_MouseLeave(object sender, EventArgs e)
        {

            this.OnMouseLeave(e);
        }
        #endregion

        #region Control_Click
        /// <summary>
        /// BildLabel - Control_Click () 
        /// </summary>
        public void Control_Click(object sender, EventArgs e)
        {
            this.OnClick(e);
        }
        #endregion

        #region OnMouseEnter
        /// <summary>
        /// BildLabel - OnMouseEnter () 
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            // While the control is disabled the event is dropped, both for its own input and for
            // input forwarded from the label or picture box. OnMouseLeave and OnClick below follow
            // the same rule.
            if (Enabled)
            {
                base.OnMouseEnter(e);
            }
        }
        #endregion

        #region OnMouseLeave
        /// <summary>
        /// BildLabel - OnMouseLeave () 
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            if (Enabled)
            {
                base.OnMouseLeave(e);
            }
        }
        #endregion

        #region OnClick
        /// <summary>
        /// BildLabel - OnClick () 
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            if (Enabled)
            {
                base.OnClick(e);
            }
        }
        #endregion

        #endregion
    }
}
