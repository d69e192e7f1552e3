// Stand-in for the Infragistics tree, tab control, status bar, progress bar and explorer bar (namespaces
// Infragistics.Win.UltraWinTree, UltraWinTabControl, UltraWinStatusBar, UltraWinProgressBar,
// UltraWinExplorerBar), built on TreeView, TabControl, StatusStrip and Panel. Only what part 003 uses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinTree
{
    public enum SelectType { Default, None, Single, Extended }
    public enum NodePosition { First, Last, Previous, Next }

    public class Override { public SelectType SelectionType = SelectType.Single; }

    public class TreeNodeUIElement : UIElement
    {
        public TreeNodeUIElement(Control control, Rectangle rect, UltraTreeNode node) : base(control, rect, node) { }
    }

    public class ExpansionIndicatorUIElement : UIElement
    {
        public ExpansionIndicatorUIElement(Control control, Rectangle rect, UltraTreeNode node) : base(control, rect, node) { }
    }

    /// <summary>A tree node that can be one of several selected nodes and be moved elsewhere in the tree.</summary>
    public class UltraTreeNode : TreeNode
    {
        private bool _Selected;

        public UltraTreeNode() { }
        public UltraTreeNode(string key, string text) : base(text) { Name = key; }

        public string Key { get { return Name; } set { Name = value; } }
        public new UltraTreeNode Parent { get { return base.Parent as UltraTreeNode; } }
        public bool IsRootLevelNode { get { return base.Parent == null; } }
        public bool Expanded { get { return IsExpanded; } }
        public UltraTree Control { get { return TreeView as UltraTree; } }

        public bool Selected
        {
            get { return _Selected; }
            set
            {
                _Selected = value;
                BackColor = value ? SystemColors.Highlight : Color.Empty;
                ForeColor = value ? SystemColors.HighlightText : Color.Empty;
                if (Control != null) Control.Auswahl_geändert(this);
            }
        }

        /// <summary>Moves the node to the end of the given node collection.</summary>
        public void Reposition(TreeNodeCollection nodes)
        {
            Remove();
            nodes.Add(this);
        }

        /// <summary>Moves the node before or after a sibling, or to the first or last place among its siblings.</summary>
        public void Reposition(UltraTreeNode node, NodePosition position)
        {
            if (node == this) return;
            Remove();
            TreeNodeCollection ziel = node.base_Parent == null ? node.TreeView.Nodes : node.base_Parent.Nodes;
            switch (position)
            {
                case NodePosition.First: ziel.Insert(0, this); break;
                case NodePosition.Last: ziel.Add(this); break;
                case NodePosition.Previous: ziel.Insert(node.Index, this); break;
                case NodePosition.Next: ziel.Insert(node.Index + 1, this); break;
            }
        }

        private TreeNode base_Parent { get { return base.Parent; } }
    }

    /// <summary>The selected nodes of a tree.</summary>
    public class SelectedNodesCollection : List<UltraTreeNode>, ICloneable
    {
        public object Clone()
        {
            var kopie = new SelectedNodesCollection();
            kopie.AddRange(this);
            return kopie;
        }

        /// <summary>Sorts the nodes as they stand in the tree, top to bottom.</summary>
        public void SortByPosition()
        {
            Sort((a, b) =>
            {
                List<int> pa = Pfad(a), pb = Pfad(b);
                for (int i = 0; i < Math.Min(pa.Count, pb.Count); i++)
                    if (pa[i] != pb[i]) return pa[i] - pb[i];
                return pa.Count - pb.Count;
            });
        }

        private static List<int> Pfad(TreeNode node)
        {
            var pfad = new List<int>();
            for (; node != null; node = node.Parent) pfad.Insert(0, node.Index);
            return pfad;
        }
    }

    /// <summary>
    /// A tree view with multi-selection (Ctrl/Shift click when SelectionType is Extended), a drag start of the
    /// selected nodes, a draw filter called for each node, and tooltips from the creation filter's items.
    /// </summary>
    public class UltraTree : TreeView
    {
        public IUIElementCreationFilter CreationFilter;
        public bool AllowAutoDragScrolling;
        public Override Override = new Override();
        public SelectedNodesCollection SelectedNodes = new SelectedNodesCollection();
        private IUIElementDrawFilter _DrawFilter;
        private readonly ElementToolTip _ToolTip = new ElementToolTip();

        public IUIElementDrawFilter DrawFilter
        {
            get { return _DrawFilter; }
            set { _DrawFilter = value; DrawMode = value == null ? TreeViewDrawMode.Normal : TreeViewDrawMode.OwnerDrawText; }
        }

        public UltraTreeNode GetNodeFromPoint(Point point)
        {
            return GetNodeAt(point) as UltraTreeNode;
        }

        internal void Auswahl_geändert(UltraTreeNode node)
        {
            if (node.Selected && !SelectedNodes.Contains(node)) SelectedNodes.Add(node);
            if (!node.Selected) SelectedNodes.Remove(node);
        }

        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            var node = e.Node as UltraTreeNode;
            if (node != null && e.Button == MouseButtons.Left)
            {
                bool mehrfach = Override.SelectionType == SelectType.Extended && (ModifierKeys & (Keys.Control | Keys.Shift)) != 0;
                if (!mehrfach)
                    foreach (UltraTreeNode alt in SelectedNodes.ToArray()) alt.Selected = false;
                node.Selected = !mehrfach || !node.Selected;
            }
            base.OnNodeMouseClick(e);
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            var node = e.Item as UltraTreeNode;
            if (node != null && !node.Selected)
            {
                foreach (UltraTreeNode alt in SelectedNodes.ToArray()) alt.Selected = false;
                node.Selected = true;
            }
            OnSelectionDragStart();
            base.OnItemDrag(e);
        }

        protected virtual void OnSelectionDragStart() { }

        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            var node = e.Node as UltraTreeNode;
            if (_DrawFilter == null || node == null || e.Bounds.IsEmpty) { e.DrawDefault = true; base.OnDrawNode(e); return; }
            var param = new UIElementDrawParams
            {
                Element = new TreeNodeUIElement(this, e.Bounds, node),
                Graphics = e.Graphics,
                AppearanceData = new Appearance { BackColor = node.Selected ? SystemColors.Highlight : BackColor, ForeColor = node.Selected ? SystemColors.HighlightText : ForeColor }
            };
            DrawPhase phasen = _DrawFilter.GetPhasesToFilter(ref param);
            if ((phasen & DrawPhase.BeforeDrawElement) == 0 || !_DrawFilter.DrawElement(DrawPhase.BeforeDrawElement, ref param))
            {
                using (var pinsel = new SolidBrush(param.AppearanceData.BackColor)) e.Graphics.FillRectangle(pinsel, e.Bounds);
                TextRenderer.DrawText(e.Graphics, node.Text, node.NodeFont ?? Font, e.Bounds, param.AppearanceData.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
            }
            if ((phasen & DrawPhase.AfterDrawElement) != 0)
                _DrawFilter.DrawElement(DrawPhase.AfterDrawElement, ref param);
            base.OnDrawNode(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            UIElement element = null;
            var info = HitTest(e.Location);
            var node = info.Node as UltraTreeNode;
            if (CreationFilter != null && node != null)
            {
                if (info.Location == TreeViewHitTestLocations.PlusMinus)
                    element = new ExpansionIndicatorUIElement(this, new Rectangle(node.Bounds.Left - Indent, node.Bounds.Top, Indent, node.Bounds.Height), node);
                else if (info.Location == TreeViewHitTestLocations.Label)
                    element = new TreeNodeUIElement(this, node.Bounds, node);
                if (element != null) CreationFilter.AfterCreateChildElements(element);
            }
            _ToolTip.Zeigen(this, element, e.Location);
        }
    }
}

namespace Infragistics.Win.UltraWinTabControl
{
    public enum ViewStyle { Standard, Office2007 }

    public class UltraTab
    {
        private readonly UltraTabPageControl _Seite;
        public UltraTab(UltraTabPageControl seite) { _Seite = seite; }

        /// <summary>Selecting the tab brings its page to the front of its tab control.</summary>
        public bool Selected
        {
            get { return _Seite.Parent is TabControl && ((TabControl)_Seite.Parent).SelectedTab == _Seite; }
            set { if (value && _Seite.Parent is TabControl) ((TabControl)_Seite.Parent).SelectedTab = _Seite; }
        }
    }

    public class UltraTabPageControl : TabPage
    {
        public UltraTab Tab { get; private set; }
        public UltraTabPageControl() { Tab = new UltraTab(this); }
    }

    public class UltraTabControl : TabControl
    {
        public ViewStyle ViewStyle;
    }
}

namespace Infragistics.Win.UltraWinProgressBar
{
    public enum ProgressBarStyle { Default, Continuous, ContinuousBlocks, Segmented }
}

namespace Infragistics.Win.UltraWinStatusBar
{
    public enum ViewStyle { Standard, Office2007 }
    public enum PanelSizingMode { Default, Fixed, Automatic, Adjustable, Spring }
    public enum PanelStyle { TextOnly, ProgressBar }

    public class ProgressBarInfo
    {
        private readonly UltraStatusPanel _Panel;
        internal ProgressBarInfo(UltraStatusPanel panel) { _Panel = panel; }
        public UltraWinProgressBar.ProgressBarStyle Style;
        public int Minimum { get { return _Panel.Balken.Minimum; } set { _Panel.Balken.Minimum = value; } }
        public int Maximum { get { return _Panel.Balken.Maximum; } set { _Panel.Balken.Maximum = value; } }
        public int Value { get { return _Panel.Balken.Value; } set { _Panel.Balken.Value = value; } }
    }

    /// <summary>A panel of the status bar: a text label, or a progress bar by its Style.</summary>
    public class UltraStatusPanel
    {
        internal readonly ToolStripStatusLabel Label = new ToolStripStatusLabel();
        internal readonly ToolStripProgressBar Balken = new ToolStripProgressBar { Visible = false };
        private PanelStyle _Style;
        private PanelSizingMode _SizingMode;

        public UltraStatusPanel() { ProgressBarInfo = new ProgressBarInfo(this); }

        public string Key { get { return Label.Name; } set { Label.Name = value; } }
        public string Text { get { return Label.Text; } set { Label.Text = value; } }
        public string ToolTipText { get { return Label.ToolTipText; } set { Label.ToolTipText = Balken.ToolTipText = value; } }
        public ProgressBarInfo ProgressBarInfo { get; private set; }

        public PanelSizingMode SizingMode
        {
            get { return _SizingMode; }
            set { _SizingMode = value; Label.Spring = value == PanelSizingMode.Spring; }
        }

        public PanelStyle Style
        {
            get { return _Style; }
            set { _Style = value; Label.Visible = value == PanelStyle.TextOnly; Balken.Visible = value == PanelStyle.ProgressBar; }
        }
    }

    public class UltraStatusPanelsCollection : List<UltraStatusPanel>
    {
        private readonly StatusStrip _Leiste;
        internal UltraStatusPanelsCollection(StatusStrip leiste) { _Leiste = leiste; }

        public UltraStatusPanel Add()
        {
            var panel = new UltraStatusPanel();
            Add(panel);
            _Leiste.Items.Add(panel.Label);
            _Leiste.Items.Add(panel.Balken);
            return panel;
        }

        public UltraStatusPanel this[string key] { get { return this.First(p => p.Key == key); } }
    }

    public class UltraStatusBar : StatusStrip
    {
        public ViewStyle ViewStyle;
        public UltraStatusPanelsCollection Panels { get; private set; }
        public UltraStatusBar() { Panels = new UltraStatusPanelsCollection(this); }
    }
}

namespace Infragistics.Win.UltraWinExplorerBar
{
    public enum UltraExplorerBarViewStyle { Default, Standard, Office2007 }

    public class AppearancesHolder
    {
        public Appearance Appearance = new Appearance();
        public Appearance HeaderAppearance = new Appearance();
        public Appearance ActiveAppearance = new Appearance();
    }

    public class GroupSettings
    {
        public UIElementBorderStyle BorderStyleItemArea;
        public AppearancesHolder AppearancesLarge = new AppearancesHolder();
        public AppearancesHolder AppearancesSmall = new AppearancesHolder();
        public DefaultableBoolean ShowExpansionIndicator;
    }

    public class ItemSettings
    {
        public AppearancesHolder AppearancesLarge = new AppearancesHolder();
        public AppearancesHolder AppearancesSmall = new AppearancesHolder();
    }

    /// <summary>A scrolling panel for the bar's groups, painted in its appearance's back colour, with or without a border.</summary>
    public class UltraExplorerBar : Panel
    {
        public bool ShowDefaultContextMenu = true;
        public UltraExplorerBarViewStyle ViewStyle;
        public Appearance Appearance = new Appearance();
        public GroupSettings GroupSettings = new GroupSettings();
        public ItemSettings ItemSettings = new ItemSettings();

        public UltraExplorerBar() { AutoScroll = true; }

        public new UIElementBorderStyle BorderStyle
        {
            get { return base.BorderStyle == System.Windows.Forms.BorderStyle.None ? UIElementBorderStyle.None : UIElementBorderStyle.Solid; }
            set { base.BorderStyle = value == UIElementBorderStyle.None ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (!Appearance.BackColor.IsEmpty) BackColor = Appearance.BackColor;
            base.OnPaintBackground(e);
        }
    }
}
