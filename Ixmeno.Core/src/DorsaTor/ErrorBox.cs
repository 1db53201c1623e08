using System;
using System.Net;
using System.Windows.Forms;
using System.IO;

namespace DorsaTor
{
	/// <summary>
	/// Displays an error box that is capable of displaying exception info, and submitting error reports to a server.
	/// </summary>
	public partial class ErrorBox : Form
	{
		public static string CaptionString = "Error!";
		public static string BigString = "ERROR!";
		public static string HeaderString = "An error has occured in the application:";
		public static string ReportString = "Report this problem to the application manufacturer.";
		public static string OkString = "OK";
		/// <summary>
		/// When null the report button is hidden. It must be set before a box is constructed,
		/// because visibility is decided once, in the constructor.
		/// </summary>
		public static string ReportURL = null;
		
		private string reportText;
		
		/// <summary>
		/// Creates a new ErrorBox to display the specified exception.
		/// </summary>
		public ErrorBox(Exception e) {
			InitializeComponent();

			// display strings
			Text = CaptionString;
			bigText.Text = BigString;
			headerText.Text = HeaderString;
			reportButton.Text = ReportString;
			okButton.Text = OkString;
			
			// show error info
			messageText.Text = e.Message;
			reportText = e.ToString();
			// Exception text breaks lines with "\n", but a multiline TextBox breaks only on
			// "\r\n", so bare line feeds are widened for display.
			detailsText.Text = reportText.Replace("\n", "\r\n");
			
			// is reporting enabled?
			reportButton.Visible = ReportURL != null;
		}
		
		/// <summary>
		/// Displays an exception in an ErrorBox.
		/// </summary>
		public static void Show(Exception e) {
			ErrorBox box = new ErrorBox(e);
			// Shows the cursor so the modal box can be used even when the application has hidden
			// it.
			Cursor.Show();
			box.ShowDialog();
		}

		/// <summary>
		/// Displays an error in an ErrorBox.
		/// </summary>
		public static void Show(string message) {
			Show(new Exception(message));
		}
		
		private void onOkClicked(object sender, EventArgs e)
		{
			Close();
		}

		private void onReportClicked(object sender, EventArgs e)
		{
			ErrorDescribeBox edb = new ErrorDescribeBox();
			edb.ShowDialog(this);
			// The user's description goes ahead of the exception text. "\r" is stripped so the
			// report uses "\n" throughout.
			reportText = edb.DescriptionText.Replace("\r", "") + "\n\n" + reportText;

			try {
				// make a request
				WebRequest request = WebRequest.Create(ReportURL);
				request.Method = "POST";

				// send the data
				using (Stream s = request.GetRequestStream()) {
					// Disposing the writer flushes and closes the request stream, which has to
					// happen before GetResponse is called.
					using (StreamWriter writer = new StreamWriter(s)) {
						writer.Write(reportText);
					}
				}
				// wait for and read the response
				WebResponse response = request.GetResponse();
				using (Stream s = response.GetResponseStream()) {
					using (StreamReader reader = new StreamReader(s)) {
						string succText = reader.ReadToEnd();
						MessageBox.Show(succText, CaptionString, MessageBoxButtons.OK);
					}
				}
				// Closes only after the server answered. On failure the box stays open and the
				// user can retry or press OK.
				Close();
			}
			catch(Exception ex) {
				// don't try to report any more errors if we failed to report this one
				MessageBox.Show(ex.Message, CaptionString, MessageBoxButtons.OK);
			}
		}
	}
}
