/*
 * Activation dialog that takes a license key, sends it through LicenseClient.ActivateMachine on a
 * BackgroundWorker and shows the resulting status. OnLoad fills the format placeholders in the
 * title and message from the LicenseRequest, then UpdateStatusText turns the request's Status into
 * label text. ActivateLicense locks the buttons and starts a one-second timer that flips the
 * status text while the worker runs. RunWorkerCompleted stops the timer, adopts the returned
 * request, reports the outcome and unlocks the buttons.
 */
using NinjaTrader.Cbi;
using NinjaTrader.Indicator;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Timers;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

internal class LicenseKeyForm : Form
	{
		private LicenseRequest request;

		private LicenseClient client;

		private string comment;

		private Type targetType;

		private Button btnActivate;

		private Button btnCancel;

		private Button btnSend;

		private IContainer components;

		private string requestMailUrl;

		private TextBox keyText;

		private Label label1;

		private Button btnWebSite;

		private TextBox licenseStatus;

		private Label label2;

		protected BackgroundWorker ActivationWorker;

		protected Timer ActivationTimer;

		private RichTextBox msgLabel;

		/// <summary>
		/// After each activation the request field is replaced by whatever the client returns, so
		/// it may no longer be the object the caller passed in.
		/// </summary>
		internal LicenseKeyForm(LicenseClient licenseClient, LicenseRequest licenseRequest)
		{
			this.client = licenseClient;
			this.request = licenseRequest;
			this.InitializeComponent();
		}

		private void btnActivate_Click(object sender, EventArgs e)
		{
			this.ActivateLicense(this.keyText.Text);
		}

		private void btnSend_Click(object sender, EventArgs e)
		{
			Process.Start(this.requestMailUrl);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The title and msgLabel text stay as format templates for OnLoad to fill; Activate is the
		/// AcceptButton, so Enter triggers it.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.msgLabel = new RichTextBox();
			this.btnSend = new Button();
			this.btnActivate = new Button();
			this.btnCancel = new Button();
			this.label1 = new Label();
			this.keyText = new TextBox();
			this.btnWebSite = new Button();
			this.licenseStatus = new TextBox();
			this.label2 = new Label();
			this.ActivationWorker = new BackgroundWorker();
			this.ActivationTimer = new Timer(this.components);
			base.SuspendLayout();
			this.msgLabel.BackColor = SystemColors.Control;
			this.msgLabel.BorderStyle = BorderStyle.None;
			this.msgLabel.Location = new Point(12, 12);
			this.msgLabel.Name = "msgLabel";
			this.msgLabel.ReadOnly = true;
			this.msgLabel.ScrollBars = RichTextBoxScrollBars.None;
			this.msgLabel.Size = new Size(505, 119);
			this.msgLabel.TabIndex = 0;
			this.msgLabel.Text = "To activate {0}, enter the license key you received on purchasing the product and click the Activate button.\n\nIf you dont have a license key you can request one by sending a request.\nIn your request please copy & Paste the information bellow:\nTo: {1}\nVendor Code: {2}\nModule Name: {3}";
			this.btnSend.Location = new Point(13, 236);
			this.btnSend.Name = "btnSend";
			this.btnSend.Size = new Size(101, 23);
			this.btnSend.TabIndex = 5;
			this.btnSend.Text = "&Send Request";
			this.btnSend.Click += new EventHandler(this.btnSend_Click);
			this.btnActivate.Location = new Point(441, 151);
			this.btnActivate.Name = "btnActivate";
			this.btnActivate.Size = new Size(72, 23);
			this.btnActivate.TabIndex = 3;
			this.btnActivate.Text = "&Activate";
			this.btnActivate.Click += new EventHandler(this.btnActivate_Click);
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(417, 236);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(101, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "&Close";
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			this.label1.AutoSize = true;
			this.label1.Location = new Point(12, 156);
			this.label1.Name = "label1";
			this.label1.Size = new Size(68, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "&License Key:";
			this.keyText.Location = new Point(105, 153);
			this.keyText.Name = "keyText";
			this.keyText.Size = new Size(333, 20);
			this.keyText.TabIndex = 2;
			this.btnWebSite.Location = new Point(120, 236);
			this.btnWebSite.Name = "btnWebSite";
			this.btnWebSite.Size = new Size(101, 23);
			this.btnWebSite.TabIndex = 6;
			this.btnWebSite.Text = "&Visit Web Site";
			this.btnWebSite.Click += new EventHandler(this.btnWebSite_Click);
			this.licenseStatus.BackColor = SystemColors.Control;
			this.licenseStatus.Location = new Point(105, 186);
			this.licenseStatus.Name = "licenseStatus";
			this.licenseStatus.ReadOnly = true;
			this.licenseStatus.Size = new Size(333, 20);
			this.licenseStatus.TabIndex = 8;
			this.label2.AutoSize = true;
			this.label2.Location = new Point(12, 189);
			this.label2.Name = "label2";
			this.label2.Size = new Size(87, 13);
			this.label2.TabIndex = 7;
			this.label2.Text = "Activation Status";
			this.ActivationWorker.DoWork += new DoWorkEventHandler(this.ActivationWorker_DoWork);
			this.ActivationWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.ActivationWorker_RunWorkerCompleted);
			this.ActivationTimer.Interval = 1000;
			this.ActivationTimer.Tick += new EventHandler(this.ActivationTimer_Tick);
			base.AcceptButton = this.btnActivate;
			base.CancelButton = this.btnCancel;
			base.ClientSize = new Size(528, 272);
			base.Controls.Add(this.licenseStatus);
			base.Controls.Add(this.label2);
			base.Controls.Add(this.btnWebSite);
			base.Controls.Add(this.keyText);
			base.Controls.Add(this.label1);
			base.Controls.Add(this.btnCancel);
			base.Controls.Add(this.btnActivate);
			base.Controls.Add(this.btnSend);
			base.Controls.Add(this.msgLabel);
			base.Name = "LicenseKeyForm";
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "{0} Activate";
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		internal bool KeyMultiline
		{
			get
			{
				return this.keyText.Multiline;
			}
			set
			{
				this.keyText.Multiline = value;
			}
		}

		internal string Comment
		{
			get
			{
				return this.comment;
			}
			set
			{
				this.comment = value;
			}
		}

		internal Type TargetType
		{
			get
			{
				return this.targetType;
			}
			set
			{
				this.targetType = value;
			}
		}

		/// <summary>
		/// msgLabel gets ProductName, then ExtraCode (shown after To:), VendorCode and ModuleName,
		/// and the mailto link uses ExtraCode as its recipient; once filled, no placeholders are
		/// left for a second pass.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.Text = string.Format(this.Text, this.request.ProductName);
			this.msgLabel.Text = string.Format(this.msgLabel.Text, this.request.ProductName, this.request.ExtraCode, this.request.VendorCode, this.request.ModuleName);
			string mailtoFormat = "mailto:{0}?subject=License code request&body=Vendor Code: {1} Module Name: {2}%0d";
			this.requestMailUrl = string.Format(mailtoFormat, this.request.ExtraCode, this.request.VendorCode, this.request.ModuleName);
			this.UpdateStatusText();
		}

		/// <summary>
		/// Invalid splits on the message MaxAuthenticationsExceeded, Error shows the request's
		/// Message verbatim, and a status outside these seven leaves the text as it was.
		/// </summary>
		private void UpdateStatusText()
		{
			if (this.request.Status == LicenseStatus.Licensed)
			{
				this.licenseStatus.Text = "Licensed!";
				return;
			}
			if (this.request.Status == LicenseStatus.Expired)
			{
				this.licenseStatus.Text = "License Expired!";
				return;
			}
			if (this.request.Status == LicenseStatus.Trial)
			{
				this.licenseStatus.Text = "Trial";
				return;
			}
			if (this.request.Status == LicenseStatus.TrialExpired)
			{
				this.licenseStatus.Text = "Trial Expired";
				return;
			}
			if (this.request.Status == LicenseStatus.Invalid)
			{
				if (this.request.Message == "MaxAuthenticationsExceeded")
				{
					this.licenseStatus.Text = "Max Activation Exceed";
					return;
				}
				this.licenseStatus.Text = "Invalid License Key";
				return;
			}
			if (this.request.Status == LicenseStatus.Error)
			{
				this.licenseStatus.Text = this.request.Message;
				return;
			}
			if (this.request.Status == LicenseStatus.Unknown)
			{
				this.licenseStatus.Text = "Unknown";
			}
		}

		private void btnWebSite_Click(object sender, EventArgs e)
		{
			string url = this.request.ExtraInfo;
			if (!url.StartsWith("http"))
			{
				url = "http://" + url;
			}
			Process.Start(url);
		}

		/// <summary>
		/// A null or empty key does nothing. Every button, Close included, is disabled and the
		/// trimmed key is stored before the worker starts, so the user cannot resubmit or dismiss
		/// the form mid-request.
		/// </summary>
		protected virtual void ActivateLicense(string key)
		{
			if (key != null && key.Length > 0)
			{
				this.licenseStatus.Text = "Authenticating";
				base.Refresh();
				base.Cursor = Cursors.WaitCursor;
				this.btnActivate.Enabled = false;
				this.btnSend.Enabled = false;
				this.btnWebSite.Enabled = false;
				this.btnCancel.Enabled = false;
				this.ActivationTimer.Start();
				this.request.ProductKey = key.Trim();
				this.ActivationWorker.RunWorkerAsync(this.request);
			}
		}

		/// <summary>
		/// Alternates between Authenticating and Please Wait... on each one-second tick.
		/// </summary>
		private void ActivationTimer_Tick(object sender, EventArgs e)
		{
			base.Cursor = Cursors.WaitCursor;
			if (this.licenseStatus.Text == "Authenticating")
			{
				this.licenseStatus.Text = "Please Wait...";
			}
			else
			{
				this.licenseStatus.Text = "Authenticating";
			}
			base.Refresh();
			base.Cursor = Cursors.WaitCursor;
		}

		/// <summary>
		/// Blocks every close, the window's close box included, while the worker is busy, because
		/// the completion handler still updates this form.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			if (this.ActivationWorker.IsBusy)
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Runs off the UI thread; exceptions are caught and stored as the result, so the
		/// completion handler finds failures in e.Result, not e.Error.
		/// </summary>
		private void ActivationWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			LicenseRequest licenseRequest = e.Argument as LicenseRequest;
			try
			{
				licenseRequest = this.client.ActivateMachine(licenseRequest);
				e.Result = licenseRequest;
			}
			catch (Exception ex)
			{
				e.Result = ex;
			}
		}

		/// <summary>
		/// A returned LicenseRequest shows a box for Invalid and calls Completed on Licensed, while
		/// Expired, Trial and the other statuses only update the status text. An Exception gets a
		/// network message if it is a WebException, and anything else, such as a null return, gets
		/// a generic invalid-key box. The buttons are re-enabled on every path.
		/// </summary>
		private void ActivationWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			this.ActivationTimer.Stop();
			base.Cursor = Cursors.Default;
			if (e.Result is LicenseRequest)
			{
				LicenseRequest result = e.Result as LicenseRequest;
				this.request = result;
				this.UpdateStatusText();
				if (this.request.Status == LicenseStatus.Invalid && this.request.Message == "MaxAuthenticationsExceeded")
				{
					MessageBox.Show("The number of activation allowed for this license key has been exceeded.   ", "Authentication Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else if (this.request.Status == LicenseStatus.Invalid)
				{
					string text = string.Format("The key ({0}) is not a valid license key for this product.\r\n\r\n{1}", this.keyText.Text, result.Message);
					MessageBox.Show(text, "Invalid License Key", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else if (this.request.Status == LicenseStatus.Licensed)
				{
					if (this.request.Completed != null)
					{
						this.request.Completed(null, null);
					}
					this.keyText.Text = null;
				}
			}
			else if (e.Result is Exception)
			{
				Exception ex = e.Result as Exception;
				string text;
				if (ex is WebException)
				{
					text = string.Format("Unable to connect to the License Authentication Server via the internet to authenticate your license on this computer. Please fix your internet or firewall settings and then click the \"Activate\" button to try again.\n\nError: {0}", ex.Message);
				}
				else
				{
					text = string.Format("An unexpected error occurred while authenticating your license key.\n\nError: {0}", ex.Message);
				}
				MessageBox.Show(text, "Authentication Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			else
			{
				string text = string.Format("The key ({0}) is not a valid license key for this product (Or a different problem happaned).", this.keyText.Text);
				MessageBox.Show(text, "Invalid License Key", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			this.btnActivate.Enabled = true;
			this.btnSend.Enabled = true;
			this.btnWebSite.Enabled = true;
			this.btnCancel.Enabled = true;
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			base.Close();
		}
	}
