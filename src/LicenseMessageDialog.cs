/*
 * Small topmost dialog with a bold message and one Close button that both Enter and Esc trigger;
 * the constructor overwrites the designer placeholder text after InitializeComponent has built the
 * controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

internal class LicenseMessageDialog : Form
	{
		private Button btnClose;

		private Label msgLabel;

		private IContainer components = null;

		internal LicenseMessageDialog(string title, string message)
		{
			this.InitializeComponent();
			this.Text = title;
			this.msgLabel.Text = message;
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
			this.btnClose = new Button();
			this.msgLabel = new Label();
			base.SuspendLayout();
			this.btnClose.DialogResult = DialogResult.Cancel;
			this.btnClose.Font = new Font("Calibri", 11.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.btnClose.Location = new Point(157, 98);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new Size(75, 34);
			this.btnClose.TabIndex = 0;
			this.btnClose.Text = "&Close";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new EventHandler(this.btnClose_Click);
			this.msgLabel.Font = new Font("Calibri", 11.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.msgLabel.Location = new Point(19, 21);
			this.msgLabel.Name = "msgLabel";
			this.msgLabel.Size = new Size(357, 74);
			this.msgLabel.TabIndex = 1;
			this.msgLabel.Text = "label1";
			base.AcceptButton = this.btnClose;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.CancelButton = this.btnClose;
			base.ClientSize = new Size(388, 143);
			base.Controls.Add(this.msgLabel);
			base.Controls.Add(this.btnClose);
			base.FormBorderStyle = FormBorderStyle.FixedSingle;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "LicenseMessageDialog";
			base.ShowIcon = false;
			base.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "LicenseMessageDialog";
			base.TopMost = true;
			base.ResumeLayout(false);
		}
	}
