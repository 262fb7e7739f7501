/*
 * Shows a shutting-down notice for the given number of seconds and then cuts the power, with a
 * timed wake for TurnOffWithTimedWake. Any other kind only closes the form.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Hardware;
using Ticketer.SystemInit;

namespace BootLauncher
{
	public class frmShuttingDown
		: Form
	{
		private readonly ShutDownKind _kind;
		private readonly int _onTime;
		private readonly ushort _hibernateOnTime;
		private Label lblShuttingDown;

		public frmShuttingDown(ShutDownKind kind, int onTime, ushort hibernateOnTime)
		{
			InitializeComponent();
			_kind = kind;
			_onTime = onTime;
			_hibernateOnTime = hibernateOnTime;
		}

		private void frmShuttingDown_Shown(object sender, EventArgs e)
		{
			Program.Log.Info("Shutting down: " + _kind);
			Refresh();
			// The on time is in seconds, so zero shows the notice with no wait. Refresh above
			// paints the notice before this blocking sleep.
			Thread.Sleep(_onTime * 1000);
			if (_kind == ShutDownKind.TurnOff)
			{
				PowerMicro.TurnOff();
			}
			else if (_kind == ShutDownKind.TurnOffWithTimedWake)
			{
				// In the tests, the arguments "SHUTDOWN turnoffwithtimedwake 1 5 true" arrive here
				// as 5.
				PowerMicro.TurnOffWithTimedWake(_hibernateOnTime);
			}
			// Kinds that cut no power, such as JustExit, end here.
			Close();
		}

		private void InitializeComponent()
		{
			this.lblShuttingDown = new Label();
			this.SuspendLayout();
			this.lblShuttingDown.Font = new Font("Tahoma", 20F, FontStyle.Regular);
			this.lblShuttingDown.Location = new Point(20, 20);
			this.lblShuttingDown.Size = new Size(300, 40);
			this.lblShuttingDown.Text = "Shutting down";
			this.ClientSize = new Size(340, 80);
			this.Controls.Add(this.lblShuttingDown);
			this.Text = "Shutting down";
			this.Shown += new EventHandler(this.frmShuttingDown_Shown);
			this.ResumeLayout(false);
		}
	}
}
