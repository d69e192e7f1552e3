using System.Data;
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork
{
    /// <summary>
    /// Shows the log entries (table tblProtokoll, newest first) in a grid.
    /// </summary>
    public class frmProtokoll : Form
    {
        private DataGridView grdProtokoll = new DataGridView();

        public frmProtokoll()
        {
            this.Text = "Protokoll";
            this.Width = 900;
            this.Height = 500;
            grdProtokoll.Dock = DockStyle.Fill;
            grdProtokoll.ReadOnly = true;
            grdProtokoll.AllowUserToAddRows = false;
            grdProtokoll.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
            this.Controls.Add(grdProtokoll);
        }

        public void Anzeigen(DataSet pProtokoll)
        {
            DataView dvProtokoll = pProtokoll.Tables["tblProtokoll"].DefaultView;
            dvProtokoll.Sort = "Datum DESC";
            grdProtokoll.DataSource = dvProtokoll;
            this.ShowDialog();
        }
    }
}
