using Infragistics.Win;
using Infragistics.Win.UltraWinTree;
using System.Drawing;

namespace Dorririo.VelreNor.FrameWork.Komponenten
{
  public partial class ctrlTreeView
  {
    public partial class DragDropDrawFilterClass
    {
      /// <summary>
      /// Draws the drop indicator on the highlight node: before drawing, OnNode paints the node in the
      /// highlight colours; after drawing, AboveNode and BelowNode draw a line at the node's top or bottom.
      /// The tree is asked first which positions the node allows; other positions draw nothing.
      /// </summary>
      public bool DrawElement(DrawPhase drawPhase, ref UIElementDrawParams drawParams)
      {
        if (this._DropHighLightNode == null || !(drawParams.Element is TreeNodeUIElement))
          return false;
        UltraTreeNode node = (UltraTreeNode) drawParams.Element.GetContext(typeof (UltraTreeNode));
        if (node == null || !node.Equals((object) this._DropHighLightNode))
          return false;

        ctrlTreeView.DragDropDrawFilterClass.QueryStateAllowedForNodeEventArgs e = new ctrlTreeView.DragDropDrawFilterClass.QueryStateAllowedForNodeEventArgs();
        e.Node = node;
        e.DropLinePosition = this._DropLinePosition;
        e.StatesAllowed = ctrlTreeView.DropLinePositionEnum.All;
        if (this.QueryStateAllowedForNode != null)
          this.QueryStateAllowedForNode((object) this, e);
        if ((e.StatesAllowed & this._DropLinePosition) != this._DropLinePosition)
          return false;

        if (drawPhase == DrawPhase.BeforeDrawElement && this._DropLinePosition == ctrlTreeView.DropLinePositionEnum.OnNode)
        {
          drawParams.AppearanceData.BackColor = this._DropHighLightBackColor;
          drawParams.AppearanceData.ForeColor = this._DropHighLightForeColor;
        }
        else if (drawPhase == DrawPhase.AfterDrawElement && this._DropLinePosition != ctrlTreeView.DropLinePositionEnum.OnNode)
        {
          Rectangle rect = drawParams.Element.Rect;
          int y = this._DropLinePosition == ctrlTreeView.DropLinePositionEnum.AboveNode ? rect.Top + this._DropLineWidth / 2 : rect.Bottom - (this._DropLineWidth + 1) / 2;
          using (Pen pen = new Pen(this._DropLineColor, (float) this._DropLineWidth))
            drawParams.Graphics.DrawLine(pen, rect.Left, y, rect.Right, y);
        }
        return false;
      }
    }
  }
}
