/*
 * Asks for a server address, fetches tm1.exe.config and sd.exe.config from it into the
 * configuration folder, then reboots. If anything fails, the form shows the error message and
 * stays open for another try.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using SharedConfiguration;

namespace BootLauncher
{
	public class frmConfigDownload
		: Form
	{
		private TextBox txtAddress;
		private Button btnDownload;
		private Label lblStatus;

		public frmConfigDownload()
		{
			InitializeComponent();
		}

		private void btnDownload_Click(object sender, EventArgs e)
		{
			try
			{
				using (var client = new WebClient())
				{
					foreach (var exeName in new[] { Constants.AppExeNameTm1, Constants.AppExeNameSd })
					{
						File.WriteAllBytes(Program.CONFIG_FOLDER + exeName + ".config", client.DownloadData(txtAddress.Text + "/" + exeName + ".config"));
					}
				}
			}
			catch (Exception ex)
			{
				lblStatus.Text = ex.Message;
				return;
			}
			Program.Reboot();
		}

		private void InitializeComponent()
		{
			this.txtAddress = new TextBox();
			this.btnDownload = new Button();
			this.lblStatus = new Label();
			this.SuspendLayout();
			this.txtAddress.Location = new Point(20, 20);
			this.txtAddress.Size = new Size(300, 24);
			this.btnDownload.Location = new Point(20, 60);
			this.btnDownload.Size = new Size(110, 30);
			this.btnDownload.Text = "Download";
			this.btnDownload.Click += new EventHandler(this.btnDownload_Click);
			this.lblStatus.Location = new Point(20, 100);
			this.lblStatus.Size = new Size(300, 60);
			this.lblStatus.Text = "Enter the configuration server's address.";
			this.ClientSize = new Size(340, 170);
			this.Controls.Add(this.txtAddress);
			this.Controls.Add(this.btnDownload);
			this.Controls.Add(this.lblStatus);
			this.Text = "Configuration download";
			this.ResumeLayout(false);
		}
	}
}
