/*
 * A dialog that asks the user to describe an error: a header prompt above a multiline text box,
 * with a green OK button at the bottom that closes the form. The control box is turned off, so OK
 * is the only button on the form, and callers read DescriptionText after it closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DorsaTor
{
    public class ErrorDescribeBox : Form
    {
        public static string CaptionString = "Describe the Error";
        public static string HeaderString = "Please describe as best you can the circumstances of the error:";
        public static string OkString = "OK";

        private IContainer components = null;
        private Label headerText;
        private TextBox description;
        private Button okButton;

        public ErrorDescribeBox()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the static strings replace the designer's
            // placeholder texts for each new instance.
            this.Text = CaptionString;
            headerText.Text = HeaderString;
            okButton.Text = OkString;
        }
        public string DescriptionText
        {
            get { return description.Text; }
        }

        private void onOkClicked(object sender, EventArgs e)
        {
            Close();
        }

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
            this.headerText = new Label();
            this.description = new TextBox();
            this.okButton = new Button();
            this.SuspendLayout();
            // 
            // headerText
            // 
            this.headerText.AutoSize = true;
            this.headerText.Dock = DockStyle.Top;
            this.headerText.Location = new Point(8, 8);
            this.headerText.Name = "headerText";
            this.headerText.Size = new Size(127, 13);
            this.headerText.TabIndex = 2;
            this.headerText.Text = "Please describe the error:";
            // 
            // description
            // 
            this.description.AcceptsReturn = true;
            this.description.Dock = DockStyle.Fill;
            this.description.Font = new Font("Courier New", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.description.Location = new Point(8, 21);
            this.description.Multiline = true;
            this.description.Name = "description";
            this.description.ScrollBars = ScrollBars.Vertical;
            this.description.Size = new Size(464, 211);
            this.description.TabIndex = 6;
            // 
            // okButton
            // 
            this.okButton.BackColor = Color.FromArgb(192, 255, 192);
            this.okButton.Dock = DockStyle.Bottom;
            this.okButton.Location = new Point(8, 232);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(464, 32);
            this.okButton.TabIndex = 7;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = false;
            this.okButton.Click += new EventHandler(this.onOkClicked);
            // 
            // ErrorDescribeBox
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(480, 272);
            this.ControlBox = false;
            this.Controls.Add(this.description);
            this.Controls.Add(this.headerText);
            this.Controls.Add(this.okButton);
            this.Name = "ErrorDescribeBox";
            this.Padding = new Padding(8);
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "ErrorDescribeBox";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
