namespace DorsaTor
{
	partial class ErrorBox
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.bigText = new System.Windows.Forms.Label();
			this.headerText = new System.Windows.Forms.Label();
			this.messageText = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.detailsText = new System.Windows.Forms.TextBox();
			this.reportButton = new System.Windows.Forms.Button();
			this.spacer = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// bigText
			// 
			this.bigText.Dock = System.Windows.Forms.DockStyle.Left;
			this.bigText.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bigText.ForeColor = System.Drawing.Color.Red;
			this.bigText.Location = new System.Drawing.Point(8, 8);
			this.bigText.Name = "bigText";
			this.bigText.Size = new System.Drawing.Size(88, 301);
			this.bigText.TabIndex = 0;
			this.bigText.Text = "ERROR!";
			// 
			// headerText
			// 
			this.headerText.AutoSize = true;
			this.headerText.Dock = System.Windows.Forms.DockStyle.Top;
			this.headerText.Location = new System.Drawing.Point(96, 8);
			this.headerText.Name = "headerText";
			this.headerText.Size = new System.Drawing.Size(192, 13);
			this.headerText.TabIndex = 1;
			this.headerText.Text = "An error has occured in the application.";
			// 
			// messageText
			// 
			this.messageText.AutoSize = true;
			this.messageText.Dock = System.Windows.Forms.DockStyle.Top;
			this.messageText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.messageText.Location = new System.Drawing.Point(96, 21);
			this.messageText.Name = "messageText";
			this.messageText.Size = new System.Drawing.Size(151, 13);
			this.messageText.TabIndex = 2;
			this.messageText.Text = "Error message goes here.";
			this.messageText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// okButton
			// 
			this.okButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(128)))));
			this.okButton.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.okButton.Location = new System.Drawing.Point(96, 277);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(388, 32);
			this.okButton.TabIndex = 3;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = false;
			this.okButton.Click += new System.EventHandler(this.onOkClicked);
			// 
			// detailsText
			// 
			this.detailsText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.detailsText.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.detailsText.Location = new System.Drawing.Point(96, 40);
			this.detailsText.Multiline = true;
			this.detailsText.Name = "detailsText";
			this.detailsText.ReadOnly = true;
			this.detailsText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.detailsText.Size = new System.Drawing.Size(388, 199);
			this.detailsText.TabIndex = 5;
			this.detailsText.Text = "Error details go here.";
			this.detailsText.WordWrap = false;
			// 
			// reportButton
			// 
			this.reportButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
			this.reportButton.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.reportButton.Location = new System.Drawing.Point(96, 239);
			this.reportButton.Name = "reportButton";
			this.reportButton.Size = new System.Drawing.Size(388, 32);
			this.reportButton.TabIndex = 7;
			this.reportButton.Text = "Report error.";
			this.reportButton.UseVisualStyleBackColor = false;
			this.reportButton.Click += new System.EventHandler(this.onReportClicked);
			// 
			// spacer
			// 
			this.spacer.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.spacer.Location = new System.Drawing.Point(96, 271);
			this.spacer.Name = "spacer";
			this.spacer.Size = new System.Drawing.Size(388, 6);
			this.spacer.TabIndex = 8;
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.label1.Location = new System.Drawing.Point(96, 233);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(388, 6);
			this.label1.TabIndex = 9;
			// 
			// label2
			// 
			this.label2.Dock = System.Windows.Forms.DockStyle.Top;
			this.label2.Location = new System.Drawing.Point(96, 34);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(388, 6);
			this.label2.TabIndex = 10;
			// 
			// ErrorBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(492, 317);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.detailsText);
			this.Controls.Add(this.reportButton);
			this.Controls.Add(this.spacer);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.messageText);
			this.Controls.Add(this.headerText);
			this.Controls.Add(this.bigText);
			this.Name = "ErrorBox";
			this.Padding = new System.Windows.Forms.Padding(8);
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ErrorBox";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private System.Windows.Forms.Label bigText;
		private System.Windows.Forms.Label headerText;
		private System.Windows.Forms.Label messageText;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.TextBox detailsText;
		private System.Windows.Forms.Button reportButton;
		private System.Windows.Forms.Label spacer;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
	}
}
