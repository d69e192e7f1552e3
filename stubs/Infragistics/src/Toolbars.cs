// Stand-in for the Infragistics toolbars manager (namespace Infragistics.Win.UltraWinToolbars): tools kept by
// key, placed on toolbars, popup menus and ribbon groups, and shown as Windows Forms ToolStrips in the four
// dock areas of a form. Only what part 003 uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinToolbars
{
    public enum DockedPosition { Floating, Top, Bottom, Left, Right }
    public enum ToolDisplayStyle { DefaultForToolType, ImageOnlyOnToolbars, ImageAndText, TextOnlyAlways, TextOnlyInMenus }
    public enum PopupStyle { Menu, Toolbar }
    public enum DropDownArrowStyle { Standard, Segmented, None }
    public enum VerticalDisplayStyle { Default, Hide, ImageOnly }
    public enum FormDisplayStyle { Standard, RoundedSizable, RoundedFixed }
    public enum ToolbarStyle { Default, Office2003, Office2007 }

    public class AppearancesSmall
    {
        public Appearance Appearance = new Appearance();
        public Appearance PressedAppearance = new Appearance();
    }

    /// <summary>The properties every copy of a tool shares; a change shows on each copy.</summary>
    public class SharedProps
    {
        internal event Action Geändert;
        private string _Caption = "", _ToolTipText = "";
        private bool _Visible = true, _Spring;
        private ToolDisplayStyle _DisplayStyle;
        private Shortcut _Shortcut;
        public AppearancesSmall AppearancesSmall = new AppearancesSmall();

        private void Melden() { if (Geändert != null) Geändert(); }
        public string Caption { get { return _Caption; } set { _Caption = value; Melden(); } }
        public string ToolTipText { get { return _ToolTipText; } set { _ToolTipText = value; Melden(); } }
        public bool Visible { get { return _Visible; } set { _Visible = value; Melden(); } }
        public bool Spring { get { return _Spring; } set { _Spring = value; Melden(); } }
        public ToolDisplayStyle DisplayStyle { get { return _DisplayStyle; } set { _DisplayStyle = value; Melden(); } }
        public Shortcut Shortcut { get { return _Shortcut; } set { _Shortcut = value; Melden(); } }
    }

    /// <summary>What a tool's copies hold in common besides the shared props: text, value, control, state.</summary>
    internal class ToolState
    {
        public string Text = "";
        public int SelectedIndex = -1;
        public Control Control;
        public bool Checked;
        public event Action Geändert;
        public void Melden() { if (Geändert != null) Geändert(); }
    }

    public class ToolClickEventArgs : EventArgs
    {
        public ToolBase Tool { get; private set; }
        public object ListToolItem { get; private set; }
        public ToolClickEventArgs(ToolBase tool, object listToolItem) { Tool = tool; ListToolItem = listToolItem; }
    }
    public delegate void ToolClickEventHandler(object sender, ToolClickEventArgs e);

    public class ToolbarModifiedEventArgs : EventArgs
    {
        public UltraToolbar Toolbar { get; private set; }
        public ToolbarModifiedEventArgs(UltraToolbar toolbar) { Toolbar = toolbar; }
    }

    public class BeforeToolbarListDropdownEventArgs : CancelEventArgs
    {
        public bool ShowCustomizeMenuItem = true;
        public bool ShowLockToolbarsMenuItem = true;
    }

    /// <summary>
    /// A tool. The one in the manager's Tools is the original; AddTool on a toolbar, popup or ribbon group
    /// places a copy there that shares its props and state.
    /// </summary>
    public abstract class ToolBase
    {
        public event ToolClickEventHandler ToolClick;
        public string Key { get; private set; }
        public SharedProps SharedProps { get; private set; }
        public object Tag;
        public object Owner { get; internal set; }
        internal ToolState State = new ToolState();
        internal UltraToolbarsManager Manager;
        internal ToolStripItem Element;

        protected ToolBase(string key) { Key = key; SharedProps = new SharedProps(); }

        public UltraToolbar OwningToolbar
        {
            get
            {
                object owner = Owner;
                while (owner is ToolBase) owner = ((ToolBase)owner).Owner;
                return owner as UltraToolbar;
            }
        }

        public Control Control { get { return State.Control; } set { State.Control = value; State.Melden(); } }

        /// <summary>The width the tool takes on its toolbar; a spring tool shares the room the others leave.</summary>
        public int WidthResolved
        {
            get
            {
                ToolStrip leiste = Element == null ? null : Element.Owner;
                if (leiste == null) return 0;
                if (!SharedProps.Spring) return Element.Width;
                var items = leiste.Items.Cast<ToolStripItem>().Where(i => i.Visible || !leiste.Visible).ToList();
                int feste = items.Where(i => !(i.Tag is ToolBase && ((ToolBase)i.Tag).SharedProps.Spring)).Sum(i => i.Width + i.Margin.Horizontal);
                int federn = items.Count(i => i.Tag is ToolBase && ((ToolBase)i.Tag).SharedProps.Spring);
                return Math.Max(0, (leiste.DisplayRectangle.Width - feste) / Math.Max(1, federn));
            }
        }

        internal ToolBase Kopie(object owner)
        {
            var kopie = (ToolBase)MemberwiseClone();
            kopie.ToolClick = null;
            kopie.Owner = owner;
            kopie.Element = null;
            return kopie;
        }

        internal void Klick()
        {
            var e = new ToolClickEventArgs(this, null);
            if (ToolClick != null) ToolClick(this, e);
            if (Manager != null) Manager.Klick(e);
        }

        public override string ToString() { return SharedProps.Caption; }
    }

    public class ButtonTool : ToolBase { public ButtonTool(string key) : base(key) { } }
    public class StateButtonTool : ToolBase
    {
        public StateButtonTool(string key) : base(key) { }
        public bool Checked { get { return State.Checked; } set { State.Checked = value; State.Melden(); } }
    }
    public class LabelTool : ToolBase { public LabelTool(string key) : base(key) { } }

    public class TextBoxTool : ToolBase
    {
        public TextBoxTool(string key) : base(key) { }
        public string Text { get { return State.Text; } set { State.Text = value; State.Melden(); } }
    }

    public class ComboBoxTool : ToolBase
    {
        public ComboBoxTool(string key) : base(key) { }
        public ValueList ValueList = new ValueList();
        public VerticalDisplayStyle VerticalDisplayStyle;
        public bool AutoComplete;
        public DropDownStyle DropDownStyle;

        public int SelectedIndex
        {
            get { return State.SelectedIndex < ValueList.ValueListItems.Count ? State.SelectedIndex : -1; }
            set
            {
                State.SelectedIndex = value;
                State.Text = value >= 0 && value < ValueList.ValueListItems.Count ? ValueList.ValueListItems[value].DisplayText : "";
                State.Melden();
            }
        }

        /// <summary>The chosen item's data value; setting it chooses the item with that value.</summary>
        public object Value
        {
            get { return SelectedIndex >= 0 ? ValueList.ValueListItems[SelectedIndex].DataValue : (object)(State.Text.Length > 0 ? State.Text : null); }
            set { SelectedIndex = ValueList.ValueListItems.FindIndex(i => Equals(i.DataValue, value)); }
        }

        /// <summary>The shown text; an item with that text becomes the chosen one.</summary>
        public string Text
        {
            get { return State.Text; }
            set
            {
                int index = ValueList.ValueListItems.FindIndex(i => i.DisplayText == value);
                if (index >= 0) { SelectedIndex = index; return; }
                State.SelectedIndex = -1;
                State.Text = value ?? "";
                State.Melden();
            }
        }
    }

    public class PopupMenuSettings { public PopupStyle PopupStyle; }

    public class PopupMenuTool : ToolBase
    {
        public PopupMenuTool(string key) : base(key) { Tools = new ToolsCollection(this); }
        public ToolsCollection Tools { get; private set; }
        public PopupMenuSettings Settings = new PopupMenuSettings();
        public DropDownArrowStyle DropDownArrowStyle;

        /// <summary>Opens the menu's tools at the mouse position.</summary>
        public void ShowPopup()
        {
            var menü = new ContextMenuStrip();
            foreach (ToolBase tool in Tools) menü.Items.Add(Manager.Element(tool, true));
            menü.Show(Cursor.Position);
        }
    }

    public class ControlContainerTool : ToolBase
    {
        public ControlContainerTool(string key) : base(key) { }
        public VerticalDisplayStyle VerticalDisplayStyle;
    }

    public class PopupControlContainerTool : ToolBase
    {
        public PopupControlContainerTool(string key) : base(key) { }
        public DropDownArrowStyle DropDownArrowStyle;
    }

    /// <summary>The tools placed on a toolbar, popup menu or ribbon group (copies of the manager's tools).</summary>
    public class ToolsCollection : List<ToolBase>
    {
        private readonly object _Owner;
        internal UltraToolbarsManager Manager;
        internal ToolsCollection(object owner) { _Owner = owner; }

        public ToolBase AddTool(string key)
        {
            UltraToolbarsManager manager = Manager ?? (_Owner is ToolBase ? ((ToolBase)_Owner).Manager : null);
            ToolBase kopie = manager.Tools[key].Kopie(_Owner);
            Add(kopie);
            manager.Aufbauen();
            return kopie;
        }

        public int IndexOf(string key) { return FindIndex(t => t.Key == key); }
        public ToolBase this[string key] { get { return this.First(t => t.Key == key); } }
        public new void Clear() { base.Clear(); }
    }

    /// <summary>The manager's own tools, by key.</summary>
    public class RootToolsCollection : List<ToolBase>
    {
        private readonly UltraToolbarsManager _Manager;
        internal RootToolsCollection(UltraToolbarsManager manager) { _Manager = manager; }

        public bool Exists(string key) { return IndexOf(key) >= 0; }
        public int IndexOf(string key) { return FindIndex(t => t.Key == key); }
        public ToolBase this[string key] { get { return this.First(t => t.Key == key); } }

        public new void Add(ToolBase tool)
        {
            tool.Manager = _Manager;
            base.Add(tool);
        }

        /// <summary>Removes the tool and every copy of it on toolbars, menus and ribbon groups.</summary>
        public new void Remove(ToolBase tool)
        {
            base.Remove(tool);
            foreach (ToolsCollection tools in _Manager.Alle_Werkzeugsammlungen()) tools.RemoveAll(t => t.Key == tool.Key);
            _Manager.Aufbauen();
        }
    }

    public class ToolbarSettings
    {
        public DefaultableBoolean AllowHiding, AllowCustomize, FillEntireRow;
    }

    public class UltraToolbar
    {
        private readonly UltraToolbarsManager _Manager;
        private DockedPosition _DockedPosition = DockedPosition.Top;
        private bool _Visible = true;
        public string Key { get; private set; }
        public ToolsCollection Tools { get; private set; }
        public ToolbarSettings Settings = new ToolbarSettings();
        public int DockedRow;
        public bool IsMainMenuBar;

        internal UltraToolbar(UltraToolbarsManager manager, string key)
        {
            _Manager = manager;
            Key = key;
            Tools = new ToolsCollection(this) { Manager = manager };
        }

        /// <summary>Moving the toolbar to another side counts as a modification of it.</summary>
        public DockedPosition DockedPosition
        {
            get { return _DockedPosition; }
            set
            {
                bool anders = value != _DockedPosition;
                _DockedPosition = value;
                _Manager.Aufbauen();
                if (anders) _Manager.Geändert(this);
            }
        }

        public bool Visible { get { return _Visible; } set { _Visible = value; _Manager.Aufbauen(); } }
    }

    public class UltraToolbarsCollection : List<UltraToolbar>
    {
        private readonly UltraToolbarsManager _Manager;
        internal UltraToolbarsCollection(UltraToolbarsManager manager) { _Manager = manager; }

        public bool Exists(string key) { return this.Any(t => t.Key == key); }
        public UltraToolbar this[string key] { get { return this.First(t => t.Key == key); } }

        public UltraToolbar AddToolbar(string key)
        {
            var leiste = new UltraToolbar(_Manager, key);
            Add(leiste);
            _Manager.Aufbauen();
            return leiste;
        }
    }

    public class RibbonGroup
    {
        public string Key { get; private set; }
        public string Caption;
        public ToolsCollection Tools { get; private set; }
        public RibbonGroup(string key, string caption) { Key = key; Caption = caption; Tools = new ToolsCollection(this); }
    }

    public class RibbonGroupCollection : List<RibbonGroup>
    {
        private readonly RibbonTab _Tab;
        internal RibbonGroupCollection(RibbonTab tab) { _Tab = tab; }
        public RibbonGroup this[string key] { get { return this.First(g => g.Key == key); } }
        public new void Add(RibbonGroup gruppe) { gruppe.Tools.Manager = _Tab.Manager; base.Add(gruppe); }
    }

    public class RibbonTab
    {
        internal UltraToolbarsManager Manager;
        private bool _Visible = true;
        public string Key { get; private set; }
        public string Caption;
        public RibbonGroupCollection Groups { get; private set; }
        public RibbonTab(string key, string caption) { Key = key; Caption = caption; Groups = new RibbonGroupCollection(this); }
        public bool Visible { get { return _Visible; } set { _Visible = value; if (Manager != null) Manager.Aufbauen(); } }
    }

    public class RibbonTabCollection : List<RibbonTab>
    {
        private readonly UltraToolbarsManager _Manager;
        internal RibbonTabCollection(UltraToolbarsManager manager) { _Manager = manager; }
        public RibbonTab this[string key] { get { return this.First(t => t.Key == key); } }
        public new void Add(RibbonTab tab)
        {
            tab.Manager = _Manager;
            foreach (RibbonGroup gruppe in tab.Groups) gruppe.Tools.Manager = _Manager;
            base.Add(tab);
            _Manager.Aufbauen();
        }
    }

    public class RibbonPart { public bool Visible; }

    public class Ribbon
    {
        public bool Visible;
        public RibbonPart ApplicationMenu = new RibbonPart();
        public RibbonPart QuickAccessToolbar = new RibbonPart();
        public RibbonTabCollection Tabs { get; internal set; }
    }

    public class PopupMenusView
    {
        private readonly UltraToolbarsManager _Manager;
        internal PopupMenusView(UltraToolbarsManager manager) { _Manager = manager; }
        public PopupMenuTool this[string key] { get { return (PopupMenuTool)_Manager.Tools[key]; } }
    }

    /// <summary>One side of the form where the manager shows its toolbars docked there.</summary>
    public class UltraToolbarsDockArea : Panel
    {
        private UltraToolbarsManager _Manager;
        private DockedPosition _DockedPosition;

        public UltraToolbarsDockArea() { AutoSize = true; AutoSizeMode = AutoSizeMode.GrowAndShrink; }

        public DockedPosition DockedPosition
        {
            get { return _DockedPosition; }
            set
            {
                _DockedPosition = value;
                Dock = value == DockedPosition.Top ? DockStyle.Top : value == DockedPosition.Bottom ? DockStyle.Bottom : value == DockedPosition.Left ? DockStyle.Left : DockStyle.Right;
            }
        }

        public UltraToolbarsManager ToolbarsManager
        {
            get { return _Manager; }
            set { _Manager = value; if (!value.DockAreas.Contains(this)) value.DockAreas.Add(this); value.Aufbauen(); }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Right && _Manager != null) _Manager.Symbolleistenliste(this, e.Location);
        }
    }

    /// <summary>
    /// Holds the tools, toolbars and ribbon of a form and shows them as ToolStrips in its dock areas;
    /// a click on a tool raises the tool's and the manager's ToolClick.
    /// </summary>
    public class UltraToolbarsManager : Component, ISupportInitialize
    {
        public event ToolClickEventHandler ToolClick;
        public event EventHandler<ToolbarModifiedEventArgs> ToolbarModified;
        public event EventHandler<BeforeToolbarListDropdownEventArgs> BeforeToolbarListDropdown;
        public RootToolsCollection Tools { get; private set; }
        public UltraToolbarsCollection Toolbars { get; private set; }
        public Ribbon Ribbon { get; private set; }
        public PopupMenusView PopupMenus { get; private set; }
        public ToolbarSettings ToolbarSettings = new ToolbarSettings();
        public int DesignerFlags;
        public Control DockWithinContainer;
        public FormDisplayStyle FormDisplayStyle;
        public ToolbarStyle Style;
        public bool Office2007UICompatibility;
        public bool ShowShortcutsInToolTips;
        internal readonly List<UltraToolbarsDockArea> DockAreas = new List<UltraToolbarsDockArea>();
        private bool _LockToolbars, _ShowToolTips = true, _Visible = true;
        private int _Init;

        public UltraToolbarsManager()
        {
            Tools = new RootToolsCollection(this);
            Toolbars = new UltraToolbarsCollection(this);
            Ribbon = new Ribbon();
            Ribbon.Tabs = new RibbonTabCollection(this);
            PopupMenus = new PopupMenusView(this);
        }

        public bool LockToolbars { get { return _LockToolbars; } set { _LockToolbars = value; Aufbauen(); } }
        public bool ShowToolTips { get { return _ShowToolTips; } set { _ShowToolTips = value; Aufbauen(); } }
        public bool Visible { get { return _Visible; } set { _Visible = value; Aufbauen(); } }

        public void BeginInit() { _Init++; }
        public void EndInit() { _Init--; Aufbauen(); }

        protected virtual void OnToolClick(ToolClickEventArgs e) { if (ToolClick != null) ToolClick(this, e); }
        protected virtual void OnToolbarModified(ToolbarModifiedEventArgs e) { if (ToolbarModified != null) ToolbarModified(this, e); }
        protected virtual void OnBeforeToolbarListDropdown(BeforeToolbarListDropdownEventArgs e) { if (BeforeToolbarListDropdown != null) BeforeToolbarListDropdown(this, e); }

        internal void Klick(ToolClickEventArgs e) { OnToolClick(e); }
        internal void Geändert(UltraToolbar leiste) { OnToolbarModified(new ToolbarModifiedEventArgs(leiste)); }

        /// <summary>Writes the toolbars' layout (key, side, row, visibility) to the stream.</summary>
        public void SaveAsBinary(Stream stream, bool saveUserCustomizations)
        {
            var writer = new BinaryWriter(stream);
            writer.Write(Toolbars.Count);
            foreach (UltraToolbar leiste in Toolbars)
            {
                writer.Write(leiste.Key);
                writer.Write((int)leiste.DockedPosition);
                writer.Write(leiste.DockedRow);
                writer.Write(leiste.Visible);
            }
            writer.Flush();
        }

        internal IEnumerable<ToolsCollection> Alle_Werkzeugsammlungen()
        {
            foreach (UltraToolbar leiste in Toolbars) yield return leiste.Tools;
            foreach (PopupMenuTool menü in Tools.OfType<PopupMenuTool>()) yield return menü.Tools;
            foreach (RibbonTab tab in Ribbon.Tabs) foreach (RibbonGroup gruppe in tab.Groups) yield return gruppe.Tools;
        }

        /// <summary>Builds the ToolStrips of every dock area anew from the toolbars (and the ribbon's visible tabs on top).</summary>
        internal void Aufbauen()
        {
            if (_Init > 0) return;
            foreach (UltraToolbarsDockArea bereich in DockAreas)
            {
                bereich.SuspendLayout();
                foreach (Control alt in bereich.Controls.Cast<Control>().ToList()) { bereich.Controls.Remove(alt); alt.Dispose(); }
                bool vertikal = bereich.DockedPosition == DockedPosition.Left || bereich.DockedPosition == DockedPosition.Right;
                var leisten = new List<ToolStrip>();
                if (bereich.DockedPosition == DockedPosition.Top && Ribbon.Visible)
                    foreach (RibbonTab tab in Ribbon.Tabs.Where(t => t.Visible))
                    {
                        var leiste = new ToolStrip();
                        leiste.Items.Add(new ToolStripLabel(tab.Caption) { Font = new Font(leiste.Font, FontStyle.Bold) });
                        foreach (RibbonGroup gruppe in tab.Groups)
                        {
                            leiste.Items.Add(new ToolStripSeparator());
                            foreach (ToolBase tool in gruppe.Tools) leiste.Items.Add(Element(tool, false));
                        }
                        leisten.Add(leiste);
                    }
                foreach (UltraToolbar toolbar in Toolbars.Where(t => t.Visible && t.DockedPosition == bereich.DockedPosition).OrderBy(t => t.DockedRow))
                {
                    ToolStrip leiste = toolbar.IsMainMenuBar ? new MenuStrip() : new ToolStrip();
                    leiste.Name = toolbar.Key;
                    foreach (ToolBase tool in toolbar.Tools)
                    {
                        ToolStripItem item = Element(tool, false);
                        if (vertikal && (tool as ControlContainerTool)?.VerticalDisplayStyle == VerticalDisplayStyle.Hide) item.Visible = false;
                        leiste.Items.Add(item);
                    }
                    leisten.Add(leiste);
                }
                foreach (ToolStrip leiste in Enumerable.Reverse(leisten))
                {
                    leiste.GripStyle = _LockToolbars ? ToolStripGripStyle.Hidden : ToolStripGripStyle.Visible;
                    leiste.ShowItemToolTips = _ShowToolTips;
                    leiste.Dock = bereich.Dock;
                    if (vertikal) leiste.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
                    leiste.MouseUp += (s, e) => { if (e.Button == MouseButtons.Right) Symbolleistenliste(bereich, bereich.PointToClient(Cursor.Position)); };
                    bereich.Controls.Add(leiste);
                }
                bereich.Visible = _Visible;
                bereich.ResumeLayout(true);
            }
        }

        /// <summary>The Windows Forms item that shows a tool: button, label, text box, combo, menu or hosted control.</summary>
        internal ToolStripItem Element(ToolBase tool, bool imMenü)
        {
            ToolStripItem item;
            if (tool is LabelTool) item = new ToolStripLabel();
            else if (tool is TextBoxTool)
            {
                var box = new ToolStripTextBox();
                box.TextChanged += (s, e) => tool.State.Text = box.Text;
                item = box;
            }
            else if (tool is ComboBoxTool)
            {
                var combo = (ComboBoxTool)tool;
                var box = new ToolStripComboBox { DropDownStyle = combo.DropDownStyle == DropDownStyle.DropDownList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown };
                box.DropDown += (s, e) => Einträge_übernehmen(combo, box);
                box.SelectedIndexChanged += (s, e) => { if (box.SelectedIndex != combo.SelectedIndex) { combo.SelectedIndex = box.SelectedIndex; tool.Klick(); } };
                item = box;
            }
            else if (tool is PopupMenuTool)
            {
                var menü = (PopupMenuTool)tool;
                ToolStripDropDownItem knopf = imMenü ? new ToolStripMenuItem()
                    : menü.DropDownArrowStyle == DropDownArrowStyle.Segmented ? new ToolStripSplitButton() : (ToolStripDropDownItem)new ToolStripDropDownButton();
                foreach (ToolBase unter in menü.Tools) knopf.DropDownItems.Add(Element(unter, true));
                if (knopf is ToolStripSplitButton) ((ToolStripSplitButton)knopf).ButtonClick += (s, e) => tool.Klick();
                item = knopf;
            }
            else if (tool is ControlContainerTool && tool.Control != null) item = new ToolStripControlHost(tool.Control);
            else if (tool is PopupControlContainerTool)
            {
                var knopf = new ToolStripDropDownButton { ShowDropDownArrow = ((PopupControlContainerTool)tool).DropDownArrowStyle != DropDownArrowStyle.None };
                knopf.Click += (s, e) =>
                {
                    if (tool.Control == null) return;
                    var dropDown = new ToolStripDropDown();
                    dropDown.Items.Add(new ToolStripControlHost(tool.Control));
                    dropDown.Show(knopf.Owner, knopf.Bounds.Location + new Size(knopf.Width, 0));
                };
                item = knopf;
            }
            else if (imMenü)
            {
                var eintrag = new ToolStripMenuItem { CheckOnClick = tool is StateButtonTool };
                eintrag.Click += (s, e) => { if (tool is StateButtonTool) tool.State.Checked = eintrag.Checked; tool.Klick(); };
                item = eintrag;
            }
            else
            {
                var knopf = new ToolStripButton { CheckOnClick = tool is StateButtonTool };
                knopf.Click += (s, e) => { if (tool is StateButtonTool) tool.State.Checked = knopf.Checked; tool.Klick(); };
                item = knopf;
            }
            item.Tag = tool;
            tool.Element = item;
            Action anwenden = () => Anwenden(tool, item);
            tool.SharedProps.Geändert += anwenden;
            tool.State.Geändert += anwenden;
            item.Disposed += (s, e) => { tool.SharedProps.Geändert -= anwenden; tool.State.Geändert -= anwenden; };
            Anwenden(tool, item);
            return item;
        }

        private void Anwenden(ToolBase tool, ToolStripItem item)
        {
            SharedProps props = tool.SharedProps;
            bool gedrückt = tool.State.Checked && props.AppearancesSmall.PressedAppearance.Image != null;
            item.Image = gedrückt ? props.AppearancesSmall.PressedAppearance.Bild : props.AppearancesSmall.Appearance.Bild;
            item.ToolTipText = props.ToolTipText + (ShowShortcutsInToolTips && props.Shortcut != Shortcut.None ? " (" + props.Shortcut + ")" : "");
            item.Visible = props.Visible && !(tool is ControlContainerTool && tool.Control == null);
            if (item is ToolStripTextBox) item.Text = tool.State.Text;
            else if (item is ToolStripComboBox)
            {
                Einträge_übernehmen((ComboBoxTool)tool, (ToolStripComboBox)item);
                ((ToolStripComboBox)item).SelectedIndex = ((ComboBoxTool)tool).SelectedIndex;
                if (((ComboBoxTool)tool).SelectedIndex < 0) item.Text = tool.State.Text;
            }
            else if (!(item is ToolStripControlHost)) item.Text = props.Caption;
            if (item is ToolStripButton) ((ToolStripButton)item).Checked = tool.State.Checked;
            if (item is ToolStripMenuItem) { ((ToolStripMenuItem)item).Checked = tool.State.Checked; ((ToolStripMenuItem)item).ShortcutKeys = (Keys)props.Shortcut; }
            item.DisplayStyle = props.DisplayStyle == ToolDisplayStyle.ImageOnlyOnToolbars ? ToolStripItemDisplayStyle.Image
                : props.DisplayStyle == ToolDisplayStyle.TextOnlyAlways ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.ImageAndText;
        }

        /// <summary>Gives the shown combo the items of the tool's value list.</summary>
        private static void Einträge_übernehmen(ComboBoxTool combo, ToolStripComboBox box)
        {
            if (box.Items.Cast<object>().SequenceEqual(combo.ValueList.ValueListItems)) return;
            box.Items.Clear();
            box.Items.AddRange(combo.ValueList.ValueListItems.ToArray());
        }

        /// <summary>The context menu of a dock area: one entry per toolbar to show or hide it, and the lock entry.</summary>
        internal void Symbolleistenliste(Control bereich, Point ort)
        {
            var e = new BeforeToolbarListDropdownEventArgs();
            OnBeforeToolbarListDropdown(e);
            if (e.Cancel) return;
            var menü = new ContextMenuStrip();
            foreach (UltraToolbar leiste in Toolbars)
            {
                UltraToolbar diese = leiste;
                var eintrag = new ToolStripMenuItem(leiste.Key) { Checked = leiste.Visible, Enabled = leiste.Settings.AllowHiding != DefaultableBoolean.False };
                eintrag.Click += (s, a) => diese.Visible = !diese.Visible;
                menü.Items.Add(eintrag);
            }
            if (e.ShowLockToolbarsMenuItem)
            {
                var sperren = new ToolStripMenuItem("Symbolleisten sperren") { Checked = _LockToolbars };
                sperren.Click += (s, a) => LockToolbars = !LockToolbars;
                menü.Items.Add(sperren);
            }
            menü.Show(bereich, ort);
        }
    }
}
