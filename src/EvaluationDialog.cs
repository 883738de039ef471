using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Shows the state of an evaluation licence (status, message, expiry). Enter a Key opens the
/// licence key form for the same request; Close closes.
/// </summary>
internal class EvaluationDialog : Form
	{
		private LicenseClient client;

		private LicenseRequest request;

		private Button btnKey;

		private Button btnClose;

		private Label msgLabel;

		private IContainer components = null;

		internal EvaluationDialog(LicenseClient licenseClient, LicenseRequest licenseRequest)
		{
			this.client = licenseClient;
			this.request = licenseRequest;
			this.InitializeComponent();
			this.Text = string.Format("{0} Evaluation", licenseRequest.ProductName);
			this.msgLabel.Text = string.Format("Status: {0}\n{1}\nExpires: {2:d}", licenseRequest.Status, licenseRequest.Message, licenseRequest.ExpiryDate);
		}

		private void btnKey_Click(object sender, EventArgs e)
		{
			new LicenseKeyForm(this.client, this.request).Show();
			base.Close();
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			base.Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.btnKey = new Button();
			this.btnClose = new Button();
			this.msgLabel = new Label();
			base.SuspendLayout();
			this.btnKey.Location = new Point(196, 98);
			this.btnKey.Name = "btnKey";
			this.btnKey.Size = new Size(95, 34);
			this.btnKey.TabIndex = 0;
			this.btnKey.Text = "&Enter a Key";
			this.btnKey.Click += new EventHandler(this.btnKey_Click);
			this.btnClose.DialogResult = DialogResult.Cancel;
			this.btnClose.Location = new Point(301, 98);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new Size(75, 34);
			this.btnClose.TabIndex = 1;
			this.btnClose.Text = "&Close";
			this.btnClose.Click += new EventHandler(this.btnClose_Click);
			this.msgLabel.Location = new Point(19, 21);
			this.msgLabel.Name = "msgLabel";
			this.msgLabel.Size = new Size(357, 74);
			this.msgLabel.TabIndex = 2;
			base.AcceptButton = this.btnKey;
			base.CancelButton = this.btnClose;
			base.ClientSize = new Size(388, 143);
			base.Controls.Add(this.msgLabel);
			base.Controls.Add(this.btnKey);
			base.Controls.Add(this.btnClose);
			base.FormBorderStyle = FormBorderStyle.FixedSingle;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "EvaluationDialog";
			base.ShowIcon = false;
			base.StartPosition = FormStartPosition.CenterScreen;
			base.TopMost = true;
			base.ResumeLayout(false);
		}
	}
