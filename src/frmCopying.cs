/*
 * Shows a copying notice, installs the newest whole upgrade package into the application folder,
 * and reboots. On any failure it logs the error and closes with Cancel for the caller.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Upgrader2;

namespace BootLauncher
{
	public class frmCopying
		: Form
	{
		private Label lblCopying;
		private readonly Logging.Logger _log = Logging.LogManager.GetLogger(typeof(frmCopying));

		public frmCopying()
		{
			InitializeComponent();
		}

		private void frmCopying_Shown(object sender, EventArgs e)
		{
			Refresh();
			try
			{
				new UpgraderUtils(UpgraderFolders.ForTM1()).GetUpgradeListAvailableForInstallation().Install();
			}
			catch (Exception ex)
			{
				_log.Error(ex);
				// Setting DialogResult closes the modal form, and the caller sees Cancel.
				DialogResult = DialogResult.Cancel;
				return;
			}
			Program.Reboot();
		}

		private void InitializeComponent()
		{
			this.lblCopying = new Label();
			this.SuspendLayout();
			this.lblCopying.Font = new Font("Tahoma", 20F, FontStyle.Regular);
			this.lblCopying.Location = new Point(20, 20);
			this.lblCopying.Size = new Size(300, 40);
			this.lblCopying.Text = "Copying...";
			this.ClientSize = new Size(340, 80);
			this.Controls.Add(this.lblCopying);
			this.Text = "Copying";
			this.Shown += new EventHandler(this.frmCopying_Shown);
			this.ResumeLayout(false);
		}
	}
}
