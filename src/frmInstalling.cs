/*
 * Offers the given version for install. Install closes the dialog with OK and Cancel closes it
 * with Cancel, for the caller to act on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BootLauncher
{
	public class frmInstalling
		: Form
	{
		private Label lblVersion;
		private Button btnInstall;
		private Button btnCancel;

		public frmInstalling(Version version)
		{
			InitializeComponent();
			lblVersion.Text = "Version " + version + " is ready to install.";
		}

		private void InitializeComponent()
		{
			this.lblVersion = new Label();
			this.btnInstall = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();
			this.lblVersion.Location = new Point(20, 20);
			this.lblVersion.Size = new Size(260, 40);
			this.btnInstall.DialogResult = DialogResult.OK;
			this.btnInstall.Location = new Point(20, 70);
			this.btnInstall.Size = new Size(110, 30);
			this.btnInstall.Text = "Install";
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(170, 70);
			this.btnCancel.Size = new Size(110, 30);
			this.btnCancel.Text = "Cancel";
			this.ClientSize = new Size(300, 120);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.btnInstall);
			this.Controls.Add(this.btnCancel);
			this.Text = "New version";
			this.ResumeLayout(false);
		}
	}
}
