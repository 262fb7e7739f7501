/*
 * Warns that the battery is critical and keeps the warning on screen for five seconds. It then
 * turns the device off through the power micro.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Hardware;

namespace BootLauncher
{
	public class frmBattteryCritical
		: Form
	{
		private Label lblBatteryCritical;

		public frmBattteryCritical()
		{
			InitializeComponent();
		}

		private void frmBattteryCritical_Shown(object sender, EventArgs e)
		{
			// Paints the label now, because the sleep below blocks the UI thread.
			Refresh();
			Thread.Sleep(5000);
			PowerMicro.TurnOff();
		}

		private void InitializeComponent()
		{
			this.lblBatteryCritical = new Label();
			this.SuspendLayout();
			this.lblBatteryCritical.Font = new Font("Tahoma", 20F, FontStyle.Regular);
			this.lblBatteryCritical.Location = new Point(20, 20);
			this.lblBatteryCritical.Size = new Size(300, 80);
			this.lblBatteryCritical.Text = "Battery critical: turning off";
			this.ClientSize = new Size(340, 120);
			this.Controls.Add(this.lblBatteryCritical);
			this.Text = "Battery critical";
			this.Shown += new EventHandler(this.frmBattteryCritical_Shown);
			this.ResumeLayout(false);
		}
	}
}
