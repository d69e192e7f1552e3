using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork
{
    /// <summary>
    /// The framework's standard window: standard font, centred on its owner. ctrlToolBar resizes only a
    /// window of this kind when its dock areas grow or shrink.
    /// </summary>
    public class frmStandardForm : Form
    {
        public frmStandardForm()
        {
            this.Font = cKonst.StandardSchrift;
            this.StartPosition = FormStartPosition.CenterParent;
        }
    }
}
