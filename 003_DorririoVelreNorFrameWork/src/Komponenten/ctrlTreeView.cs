/*
 * Tree control that lets the user drag selected nodes to move them onto, above or below another
 * node, and that shows tooltips for nodes and expander buttons. DragDropDrawFilterClass holds the
 * current drop target and line position. OnDragOver writes that state, OnDragDrop reads it to
 * reposition the nodes, and the filter's Invalidate event repaints the tree whenever it changes.
 * After a drop, the moved nodes are reported through NodeDragDrop. Node tooltip text comes from
 * subscribers of GetNodeToolTipText.
 */
using Infragistics.Win;
using Infragistics.Win.UltraWinTree;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork.Komponenten
{
  public partial class ctrlTreeView : UltraTree
  {
    /// <summary>
    /// One filter per tree; it is both the draw filter and the store for the drop target between
    /// OnDragOver and OnDragDrop.
    /// </summary>
    private ctrlTreeView.DragDropDrawFilterClass DragDropDrawFilter = new ctrlTreeView.DragDropDrawFilterClass();
    private bool _AllowDragDropChildNodes = true;

    public ctrlTreeView()
    {
      this.Font = new Font("Tahoma", 8.25f);
      this.DrawFilter = (Infragistics.Win.IUIElementDrawFilter) this.DragDropDrawFilter;
      this.CreationFilter = (Infragistics.Win.IUIElementCreationFilter) new ctrlTreeView.ToolTipItemCreationFilter(this);
      this.AllowDrop = true;
      this.AllowAutoDragScrolling = true;
      // Extended selection allows several nodes to be dragged together.
      this.Override.SelectionType = SelectType.Extended;
      this.DragDropDrawFilter.Invalidate += new ctrlTreeView.DragDropDrawFilterClass.InvalidateEventHandler(this.DragDropDrawFilter_Invalidate);
      this.DragDropDrawFilter.QueryStateAllowedForNode += new ctrlTreeView.DragDropDrawFilterClass.QueryStateAllowedForNodeEventHandler(this.DragDropDrawFilter_QueryStateAllowedForNode);
    }

    public bool Focus()
    {
      this.CheckTabControl();
      return base.Focus();
    }

    /// <summary>
    /// When false, non-root nodes cannot be dragged, and nodes can only be dropped beside a target,
    /// never inside it.
    /// </summary>
    public bool AllowDragDropChildNodes
    {
      get
      {
        return this._AllowDragDropChildNodes;
      }
      set
      {
        this._AllowDragDropChildNodes = value;
      }
    }

    public event ctrlTreeView.GetNodeToolTipTextEventHandler GetNodeToolTipText;

    /// <summary>
    /// Returns an empty string unless a GetNodeToolTipText subscriber fills pText.
    /// </summary>
    private string GetNodeToolTip(UltraTreeNode pNode)
    {
      string pText = string.Empty;
      if (this.GetNodeToolTipText != null)
        this.GetNodeToolTipText(pNode, ref pText);
      return pText;
    }

    public event ctrlTreeView.NodeDragDropEventHandler NodeDragDrop;

    /// <summary>
    /// A drag starts when every selected node is at root level, or when child dragging is allowed.
    /// The selection collection itself is the drag data, and OnDragDrop looks it up by type.
    /// </summary>
    protected override void OnSelectionDragStart()
    {
      bool flag = true;
      foreach (UltraTreeNode selectedNode in this.SelectedNodes)
      {
        if (!selectedNode.IsRootLevelNode)
        {
          flag = this.AllowDragDropChildNodes;
          break;
        }
      }
      if (flag)
        this.DoDragDrop((object) this.SelectedNodes, DragDropEffects.Move);
      base.OnSelectionDragStart();
    }

    /// <summary>
    /// The target node and position were left in the draw filter by the last OnDragOver. A sorted
    /// clone is moved, so the nodes keep their tree order.
    /// </summary>
    protected override void OnDragDrop(DragEventArgs e)
    {
      UltraTreeNode dropHightLightNode = this.DragDropDrawFilter.DropHightLightNode;
      SelectedNodesCollection objA = (SelectedNodesCollection) e.Data.GetData(typeof (SelectedNodesCollection));
      SelectedNodesCollection selectedNodesCollection = (SelectedNodesCollection) objA.Clone();
      selectedNodesCollection.SortByPosition();
      switch (this.DragDropDrawFilter.DropLinePosition)
      {
        // Each node is appended in turn to the target's children.
        case ctrlTreeView.DropLinePositionEnum.OnNode:
          int index1 = 0;
          while (index1 <= selectedNodesCollection.Count - 1)
          {
            selectedNodesCollection[index1].Reposition(dropHightLightNode.Nodes);
            ++index1;
          }
          break;
        // Each node goes after the previously placed one: dropping A and B below X gives X, A, B.
        case ctrlTreeView.DropLinePositionEnum.BelowNode:
          int index2 = 0;
          while (index2 <= selectedNodesCollection.Count - 1)
          {
            UltraTreeNode node = selectedNodesCollection[index2];
            node.Reposition(dropHightLightNode, NodePosition.Next);
            dropHightLightNode = node;
            ++index2;
          }
          break;
        // Each node goes directly before the target: dropping A and B above X places A, then B,
        // giving A, B, X.
        case ctrlTreeView.DropLinePositionEnum.AboveNode:
          int index3 = 0;
          while (index3 <= selectedNodesCollection.Count - 1)
          {
            selectedNodesCollection[index3].Reposition(dropHightLightNode, NodePosition.Previous);
            ++index3;
          }
          break;
      }
      this.DragDropDrawFilter.ClearDropHighlight();
      // Handlers receive the sorted clone, not the drag data.
      if (this.NodeDragDrop != null)
        this.NodeDragDrop(selectedNodesCollection);
      base.OnDragDrop(e);
    }

    protected override void OnDragOver(DragEventArgs e)
    {
      // Drag event coordinates are in screen space and are converted to tree client coordinates
      // before hit testing.
      Point clientPos = this.PointToClient(new Point(e.X, e.Y));
      UltraTreeNode nodeFromPoint = this.GetNodeFromPoint(clientPos);
      if (nodeFromPoint == null)
      {
        e.Effect = DragDropEffects.None;
        this.DragDropDrawFilter.ClearDropHighlight();
      }
      else if (!this.AllowDragDropChildNodes && (clientPos.Y > nodeFromPoint.Bounds.Top + 2 && clientPos.Y < nodeFromPoint.Bounds.Bottom - 2))
      {
        e.Effect = DragDropEffects.None;
        this.DragDropDrawFilter.ClearDropHighlight();
      }
      else if (this.IsAnyParentSelected(nodeFromPoint))
      {
        e.Effect = DragDropEffects.None;
        this.DragDropDrawFilter.ClearDropHighlight();
      }
      else
      {
        this.DragDropDrawFilter.SetDropHighlightNode(nodeFromPoint, clientPos);
        e.Effect = DragDropEffects.Move;
        base.OnDragOver(e);
      }
    }

    /// <summary>
    /// Pressing Escape cancels the drag and removes the drop marker.
    /// </summary>
    protected override void OnQueryContinueDrag(QueryContinueDragEventArgs e)
    {
      if (e.EscapePressed)
      {
        e.Action = DragAction.Cancel;
        this.DragDropDrawFilter.ClearDropHighlight();
      }
      base.OnQueryContinueDrag(e);
    }

    private void DragDropDrawFilter_Invalidate(object sender, EventArgs e)
    {
      this.Invalidate();
    }

    /// <summary>
    /// With child drops disabled, or over a selected node, the edge zone becomes half the node
    /// height. For a height of 18, Y below Top+9 is Above and Y above Top+8 is Below, so OnNode
    /// never occurs. Otherwise a third applies: with 6, Top+6 to Top+11 is OnNode. The value stays
    /// in the filter for later SetDropHighlightNode calls.
    /// </summary>
    private void DragDropDrawFilter_QueryStateAllowedForNode(object sender, ctrlTreeView.DragDropDrawFilterClass.QueryStateAllowedForNodeEventArgs e)
    {
      if (!this.AllowDragDropChildNodes)
      {
        e.StatesAllowed = ctrlTreeView.DropLinePositionEnum.AboveNode | ctrlTreeView.DropLinePositionEnum.BelowNode;
        this.DragDropDrawFilter.EdgeSensitivity = Convert.ToInt32(e.Node.Bounds.Height / 2);
      }
      else if (e.Node.Selected)
      {
        e.StatesAllowed = ctrlTreeView.DropLinePositionEnum.AboveNode | ctrlTreeView.DropLinePositionEnum.BelowNode;
        this.DragDropDrawFilter.EdgeSensitivity = Convert.ToInt32(e.Node.Bounds.Height / 2);
      }
      else
        this.DragDropDrawFilter.EdgeSensitivity = Convert.ToInt32(e.Node.Bounds.Height / 3);
    }

    /// <summary>
    /// Checks the ancestors only, from the direct parent up to the root; the node itself is not
    /// checked.
    /// </summary>
    private bool IsAnyParentSelected(UltraTreeNode Node)
    {
      bool flag = false;
      for (UltraTreeNode parent = Node.Parent; parent != null; parent = parent.Parent)
      {
        if (parent.Selected)
        {
          flag = true;
          break;
        }
      }
      return flag;
    }

    protected override void OnDragLeave(EventArgs e)
    {
      this.DragDropDrawFilter.ClearDropHighlight();
      base.OnDragLeave(e);
    }

    /// <summary>
    /// Node elements and expansion indicators share one lazily created TreeToolTipItem.
    /// </summary>
    public class ToolTipItemCreationFilter : IUIElementCreationFilter
    {
      private ctrlTreeView _TreeView;
      private IToolTipItem _ToolTipItem;

      public ToolTipItemCreationFilter(ctrlTreeView pTreeView)
      {
        this._TreeView = pTreeView;
      }

      public void AfterCreateChildElements(UIElement parent)
      {
        if (parent is TreeNodeUIElement || parent is ExpansionIndicatorUIElement)
          parent.ToolTipItem = this.ToolTipItem;
      }

      public bool BeforeCreateChildElements(UIElement parent)
      {
        return false;
      }

      private IToolTipItem ToolTipItem
      {
        get
        {
          if (this._ToolTipItem == null)
            this._ToolTipItem = (IToolTipItem) new ctrlTreeView.TreeToolTipItem(this._TreeView);
          return this._ToolTipItem;
        }
      }
    }

    public class TreeToolTipItem : IToolTipItem
    {
      private ctrlTreeView myTreeView;

      public TreeToolTipItem(ctrlTreeView pTreeView)
      {
        this.myTreeView = pTreeView;
      }

      /// <summary>
      /// Node tooltips are placed at the node element's top-left corner in screen coordinates.
      /// Expander tooltips use fixed texts, and only the collapsed case is a balloon at the mouse.
      /// </summary>
      public ToolTipInfo GetToolTipInfo(Point mousePosition, UIElement element, UIElement previousToolTipElement, ToolTipInfo toolTipInfoDefault)
      {
        if (element is TreeNodeUIElement)
        {
          UltraTreeNode context = (UltraTreeNode) element.GetContext(typeof (UltraTreeNode));
          if (context == null)
            return toolTipInfoDefault;
          toolTipInfoDefault.ToolTipText = this.myTreeView.GetNodeToolTip(context);
          toolTipInfoDefault.Location = context.Control.PointToScreen(element.Rect.Location);
        }
        else if (element is ExpansionIndicatorUIElement)
        {
          UltraTreeNode context = (UltraTreeNode) element.GetContext(typeof (UltraTreeNode));
          if (context == null)
            return toolTipInfoDefault;
          if (context.Expanded)
          {
            toolTipInfoDefault.ToolTipText = "Klicken Sie hier um den Knoten zu schließen";
          }
          else
          {
            toolTipInfoDefault.ToolTipText = "Klicken Sie hier um den Knoten zu erweitern";
            toolTipInfoDefault.DisplayStyle = ToolTipDisplayStyle.BalloonTip;
            toolTipInfoDefault.Location = mousePosition;
          }
        }
        return toolTipInfoDefault;
      }
    }

    public partial class DragDropDrawFilterClass : IUIElementDrawFilter
    {
      /// <summary>
      /// Current drop target and position, read by OnDragDrop; both are replaced together by
      /// SetDropHighlightNode.
      /// </summary>
      private UltraTreeNode _DropHighLightNode;
      private ctrlTreeView.DropLinePositionEnum _DropLinePosition;
      private int _DropLineWidth;
      private Color _DropHighLightBackColor;
      private Color _DropHighLightForeColor;
      private Color _DropLineColor;
      private int _EdgeSensitivity;

      public event ctrlTreeView.DragDropDrawFilterClass.InvalidateEventHandler Invalidate;

      public event ctrlTreeView.DragDropDrawFilterClass.QueryStateAllowedForNodeEventHandler QueryStateAllowedForNode;

      public DragDropDrawFilterClass()
      {
        this.InitProperties();
      }

      /// <summary>
      /// An EdgeSensitivity of 0 means SetDropHighlightNode falls back to a third of the node
      /// height.
      /// </summary>
      private void InitProperties()
      {
        this._DropHighLightNode = (UltraTreeNode) null;
        this._DropLinePosition = ctrlTreeView.DropLinePositionEnum.None;
        this._DropHighLightBackColor = SystemColors.Highlight;
        this._DropHighLightForeColor = SystemColors.HighlightText;
        this._DropLineColor = SystemColors.ControlText;
        this._EdgeSensitivity = 0;
        this._DropLineWidth = 2;
      }

      /// <summary>
      /// Only releases the node reference; colours and settings keep their values.
      /// </summary>
      public void Dispose()
      {
        this._DropHighLightNode = (UltraTreeNode) null;
      }

      /// <summary>
      /// Assigning a node equal to the current one does nothing; a different node is stored and
      /// Invalidate is raised.
      /// </summary>
      public UltraTreeNode DropHightLightNode
      {
        get
        {
          return this._DropHighLightNode;
        }
        set
        {
          if (this._DropHighLightNode.Equals((object) value))
            return;
          this._DropHighLightNode = value;
          this.PositionChanged();
        }
      }

      public ctrlTreeView.DropLinePositionEnum DropLinePosition
      {
        get
        {
          return this._DropLinePosition;
        }
        set
        {
          if (this._DropLinePosition == value)
            return;
          this._DropLinePosition = value;
          this.PositionChanged();
        }
      }

      public int DropLineWidth
      {
        get
        {
          return this._DropLineWidth;
        }
        set
        {
          this._DropLineWidth = value;
        }
      }

      public Color DropHighLightBackColor
      {
        get
        {
          return this._DropHighLightBackColor;
        }
        set
        {
          this._DropHighLightBackColor = value;
        }
      }

      public Color DropHighLightForeColor
      {
        get
        {
          return this._DropHighLightForeColor;
        }
        set
        {
          this._DropHighLightForeColor = value;
        }
      }

      public Color DropLineColor
      {
        get
        {
          return this._DropLineColor;
        }
        set
        {
          this._DropLineColor = value;
        }
      }

      public int EdgeSensitivity
      {
        get
        {
          return this._EdgeSensitivity;
        }
        set
        {
          this._EdgeSensitivity = value;
        }
      }

      /// <summary>
      /// The tree handles Invalidate by repainting itself, so the drop marker is redrawn at its new
      /// place.
      /// </summary>
      private void PositionChanged()
      {
        EventArgs e = EventArgs.Empty;
        if (this.Invalidate == null)
          return;
        this.Invalidate((object) this, e);
      }

      public void ClearDropHighlight()
      {
        this.SetDropHighlightNode((UltraTreeNode) null, ctrlTreeView.DropLinePositionEnum.None);
      }

      /// <summary>
      /// With height 18 and sensitivity 0, the edge is 6: a Y below Top+6 is Above, a Y above
      /// Bottom-7 is Below, and the rest is OnNode.
      /// </summary>
      public void SetDropHighlightNode(UltraTreeNode Node, Point PointInTreeCoords)
      {
        int edgeDistance = this._EdgeSensitivity;
        if (edgeDistance == 0)
          edgeDistance = Convert.ToInt32(Node.Bounds.Height / 3);
        ctrlTreeView.DropLinePositionEnum dropLinePosition;
        if (PointInTreeCoords.Y < Node.Bounds.Top + edgeDistance)
          dropLinePosition = ctrlTreeView.DropLinePositionEnum.AboveNode;
        else if (PointInTreeCoords.Y > Node.Bounds.Bottom - edgeDistance - 1)
          dropLinePosition = ctrlTreeView.DropLinePositionEnum.BelowNode;
        else
          dropLinePosition = ctrlTreeView.DropLinePositionEnum.OnNode;
        this.SetDropHighlightNode(Node, dropLinePosition);
      }

      /// <summary>
      /// When a previous node exists, a repaint is requested only if the node or the position
      /// differs. Both fields are overwritten either way.
      /// </summary>
      private void SetDropHighlightNode(UltraTreeNode Node, ctrlTreeView.DropLinePositionEnum DropLinePosition)
      {
        bool flag = false;
        try
        {
          if (this._DropHighLightNode != null)
            flag = this._DropHighLightNode.Equals((object) Node) && this._DropLinePosition == DropLinePosition ? false : true;
        }
        catch (Exception)
        {
          if (this._DropHighLightNode == null)
            flag = Node != null;
        }
        this._DropHighLightNode = Node;
        this._DropLinePosition = DropLinePosition;
        if (!flag)
          return;
        this.PositionChanged();
      }

      /// <summary>
      /// Asks to be called both before and after each element is drawn.
      /// </summary>
      public DrawPhase GetPhasesToFilter(ref UIElementDrawParams drawParams)
      {
        return DrawPhase.BeforeDrawElement | DrawPhase.AfterDrawElement;
      }

      public delegate void InvalidateEventHandler(object sender, EventArgs e);

      public delegate void QueryStateAllowedForNodeEventHandler(object sender, ctrlTreeView.DragDropDrawFilterClass.QueryStateAllowedForNodeEventArgs e);

      /// <summary>
      /// Node and DropLinePosition describe the candidate; handlers write the permitted positions
      /// into StatesAllowed.
      /// </summary>
      public class QueryStateAllowedForNodeEventArgs : EventArgs
      {
        public UltraTreeNode Node;
        public ctrlTreeView.DropLinePositionEnum DropLinePosition;
        public ctrlTreeView.DropLinePositionEnum StatesAllowed;
      }
    }

    /// <summary>
    /// Flag values combine: AboveNode | BelowNode is 6, and All is 7.
    /// </summary>
    [Flags]
    public enum DropLinePositionEnum
    {
      None = 0,
      OnNode = 1,
      AboveNode = 2,
      BelowNode = 4,
      All = BelowNode | AboveNode | OnNode,
    }

    public delegate void GetNodeToolTipTextEventHandler(UltraTreeNode pNode, ref string pText);

    public delegate void NodeDragDropEventHandler(SelectedNodesCollection üDragNodes);
  }
}
