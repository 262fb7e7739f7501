/*
 * A modal password prompt whose OK and Cancel buttons close it with their result. The caller reads
 * the masked entry through ChosenPassword.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BootLauncher
{
	public class frmEnterPassword
		: Form
	{
		private TextBox txtPassword;
		private Button btnOk;
		private Button btnCancel;

		public frmEnterPassword()
		{
			InitializeComponent();
		}

		public string ChosenPassword
		{
			get { return txtPassword.Text; }
		}

		private void InitializeComponent()
		{
			this.txtPassword = new TextBox();
			this.btnOk = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();
			this.txtPassword.Location = new Point(20, 20);
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new Size(200, 24);
			this.btnOk.DialogResult = DialogResult.OK;
			this.btnOk.Location = new Point(20, 60);
			this.btnOk.Size = new Size(90, 30);
			this.btnOk.Text = "OK";
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(130, 60);
			this.btnCancel.Size = new Size(90, 30);
			this.btnCancel.Text = "Cancel";
			this.ClientSize = new Size(240, 110);
			this.Controls.Add(this.txtPassword);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.Text = "Enter password";
			this.ResumeLayout(false);
		}
	}
}
