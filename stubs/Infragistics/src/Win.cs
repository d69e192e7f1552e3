// Stand-in for the Infragistics Windows Forms suite, namespaces Infragistics.Win and Infragistics.Win.Misc:
// appearances, value lists, UI elements with creation/draw filters, tooltips, the Office 2007 colour table
// and the group box. Only what part 003 uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win
{
    public enum DefaultableBoolean { Default, True, False }
    public enum HAlign { Default, Left, Center, Right }
    public enum VAlign { Default, Top, Middle, Bottom }
    public enum GradientStyle { Default, None, Vertical, Horizontal }
    public enum DropDownStyle { Default, DropDown, DropDownList }
    public enum ButtonDisplayStyle { Always, Never, OnMouseEnter, OnMouseHover, OnFocus }
    public enum UIElementBorderStyle { Default, None, Solid, Inset, Raised, Rounded1 }
    public enum ToolTipDisplayStyle { Default, Standard, BalloonTip }

    [Flags]
    public enum DrawPhase { None = 0, BeforeDrawElement = 1, AfterDrawElement = 2 }

    /// <summary>Font settings of an appearance.</summary>
    public class FontData
    {
        public string Name;
        public float SizeInPoints;
        public DefaultableBoolean Underline = DefaultableBoolean.Default;

        /// <summary>The font these settings make of a base font.</summary>
        public Font Anwenden(Font basis)
        {
            FontStyle stil = Underline == DefaultableBoolean.True ? basis.Style | FontStyle.Underline : basis.Style;
            return new Font(Name ?? basis.Name, SizeInPoints > 0 ? SizeInPoints : basis.SizeInPoints, stil);
        }
    }

    /// <summary>How an element looks: colours, image, text alignment, font.</summary>
    public class Appearance
    {
        public Color BackColor = Color.Empty;
        public Color ForeColor = Color.Empty;
        public Color BorderColor = Color.Empty;
        public Color BorderColor2 = Color.Empty;
        /// <summary>An Image or an Icon.</summary>
        public object Image;

        /// <summary>The image as a bitmap (an icon converted), or null.</summary>
        public Image Bild
        {
            get { return Image is Icon ? ((Icon)Image).ToBitmap() : Image as Image; }
        }
        public HAlign TextHAlign;
        public VAlign TextVAlign;
        public GradientStyle BackGradientStyle;
        public FontData FontData = new FontData();

        public ContentAlignment Ausrichtung
        {
            get
            {
                int h = TextHAlign == HAlign.Center ? 1 : TextHAlign == HAlign.Right ? 2 : 0;
                int v = TextVAlign == VAlign.Middle ? 1 : TextVAlign == VAlign.Bottom ? 2 : 0;
                return (ContentAlignment)(1 << (h + 4 * v));
            }
        }
    }

    public class ValueListItem
    {
        public string DisplayText;
        public object DataValue;
        public Appearance Appearance = new Appearance();
        public override string ToString() { return DisplayText; }
    }

    public class ValueListItemsCollection : List<ValueListItem> { }

    /// <summary>The items a combo offers: a shown text and the value behind it.</summary>
    public class ValueList
    {
        public ValueListItemsCollection ValueListItems = new ValueListItemsCollection();
    }

    /// <summary>A drawn part of a control (a node, a button), with the object it shows.</summary>
    public class UIElement
    {
        public Rectangle Rect;
        public IToolTipItem ToolTipItem;
        public Control Control;
        private object _Context;

        public UIElement(Control control, Rectangle rect, object context)
        {
            Control = control;
            Rect = rect;
            _Context = context;
        }

        /// <summary>The object shown by this element if it is of the given type, else null.</summary>
        public object GetContext(Type type)
        {
            return type.IsInstanceOfType(_Context) ? _Context : null;
        }
    }

    public class EditorButtonUIElement : UIElement
    {
        public EditorButtonUIElement(Control control, Rectangle rect, object button) : base(control, rect, button) { }
    }

    /// <summary>What a draw filter gets: the element, the graphics and the appearance it is drawn with.</summary>
    public struct UIElementDrawParams
    {
        public UIElement Element;
        public Graphics Graphics;
        public Appearance AppearanceData;
        public Rectangle ElementRect { get { return Element.Rect; } }
    }

    public interface IUIElementCreationFilter
    {
        void AfterCreateChildElements(UIElement parent);
        bool BeforeCreateChildElements(UIElement parent);
    }

    public interface IUIElementDrawFilter
    {
        DrawPhase GetPhasesToFilter(ref UIElementDrawParams drawParams);
        bool DrawElement(DrawPhase drawPhase, ref UIElementDrawParams drawParams);
    }

    public class ToolTipInfo
    {
        public string ToolTipText;
        public Point Location;
        public ToolTipDisplayStyle DisplayStyle;
    }

    public interface IToolTipItem
    {
        ToolTipInfo GetToolTipInfo(Point mousePosition, UIElement element, UIElement previousToolTipElement, ToolTipInfo toolTipInfoDefault);
    }

    /// <summary>Shows the tooltip that a control's elements ask their tooltip items for, as the mouse moves.</summary>
    public class ElementToolTip
    {
        private readonly ToolTip _ToolTip = new ToolTip();
        private UIElement _Letztes;

        public void Zeigen(Control control, UIElement element, Point maus)
        {
            if (element == null || element.ToolTipItem == null)
            {
                if (_Letztes != null) _ToolTip.Hide(control);
                _Letztes = null;
                return;
            }
            if (_Letztes != null && _Letztes.Rect == element.Rect) return;
            ToolTipInfo info = element.ToolTipItem.GetToolTipInfo(control.PointToScreen(maus), element, _Letztes, new ToolTipInfo { Location = control.PointToScreen(new Point(maus.X, maus.Y + 20)) });
            _Letztes = element;
            _ToolTip.IsBalloon = info.DisplayStyle == ToolTipDisplayStyle.BalloonTip;
            if (!string.IsNullOrEmpty(info.ToolTipText))
            {
                Point p = control.PointToClient(info.Location);
                _ToolTip.Show(info.ToolTipText, control, p.X, p.Y + 20, 5000);
            }
        }
    }

    /// <summary>The colours of the Office 2007 look (the blue scheme).</summary>
    public static class Office2007ColorTable
    {
        public static event EventHandler ColorSchemeChanged;

        public static class Colors
        {
            public static Color EditorBorder = Color.FromArgb(171, 193, 222);
            public static Color GroupBoxBorderColorDark = Color.FromArgb(101, 147, 207);
        }

    }

    public class ValidationErrorEventArgs : EventArgs
    {
        public bool RetainFocus = true;
        public object InvalidValue;
    }
}

namespace Infragistics.Win.Misc
{
    /// <summary>A group box; draws nothing more than the Windows Forms one.</summary>
    public class UltraGroupBox : GroupBox
    {
    }
}
