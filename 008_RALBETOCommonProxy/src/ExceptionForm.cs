using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RALBETO.Common.Proxy
{
	/// <summary>
	/// Fixed-size dialog with one label filling the client area; the label does not scroll.
	/// </summary>
	public class ExceptionForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblException;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region public methods
		public ExceptionForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Chains to the parameterless constructor so the label exists before its text is set.
		/// </summary>
		public ExceptionForm(string exceptionText)
			: this()
		{
			lblException.Text = exceptionText;
		}
		#endregion

		#region private methods
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblException = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblException
			// 
			this.lblException.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblException.Location = new System.Drawing.Point(0, 0);
			this.lblException.Name = "lblException";
			this.lblException.Size = new System.Drawing.Size(434, 181);
			this.lblException.TabIndex = 0;
			this.lblException.Text = "lblException";
			// 
			// ExceptionForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(434, 181);
			this.Controls.Add(this.lblException);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "ExceptionForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "RALBETO.Common";
			this.ResumeLayout(false);
		}
		#endregion
		#endregion

	}

}
