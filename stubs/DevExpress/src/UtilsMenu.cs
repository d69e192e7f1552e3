// Stand-in for DevExpress.Utils.Menu (DevExpress WinForms suite): the menu items of a grid's
// context menu.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Utils.Menu
{
    public class DXMenuItem
    {
        public DXMenuItem(string caption, EventHandler click = null)
        {
            Caption = caption;
            if (click != null)
                Click += click;
        }

        public string Caption { get; set; }
        public bool Visible { get; set; } = true;
        public event EventHandler Click;

        public void PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DXMenuItemCollection : List<DXMenuItem>
    {
        /// <summary>The item with this caption, or null.</summary>
        public DXMenuItem this[string caption]
        {
            get { return this.FirstOrDefault(x => x.Caption == caption); }
        }
    }

    public class DXSubMenuItem : DXMenuItem
    {
        public DXSubMenuItem(string caption) : base(caption) { }

        public DXMenuItemCollection Items { get; } = new DXMenuItemCollection();
    }

    public class DXPopupMenu : DXSubMenuItem
    {
        public DXPopupMenu() : base(string.Empty) { }
    }
}
