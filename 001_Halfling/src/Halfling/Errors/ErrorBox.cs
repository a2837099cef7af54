/*
 * Shows an exception in a modal Windows Forms dialog and can post a report of it to a configured
 * URL. The constructor copies the static caption strings onto the controls, so they must be set
 * before a box is built. Each Show overload builds a box, makes the mouse pointer visible and
 * shows it modally. The report button is visible only when ReportURL is non-null. Clicking it
 * gathers contact and description text from another dialog, adds them to the stored report text,
 * POSTs the result and displays the server's reply.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Net;

namespace Halfling.Errors {
    public class ErrorBox : Form {

        #region Static Config

        /// <summary>
        /// These strings are read only in the constructor, so changing them has no effect on a box
        /// that is already open.
        /// </summary>
        public static string CaptionString = "Error!";
        public static string BigString = "ERROR!";
        public static string HeaderString = "An error has occured in the application:";
        public static string ReportString = "Report this problem to the application manufacturer.";
        public static String OkString = "OK";
        /// <summary>
        /// Appended as the last block of every posted report.
        /// </summary>
        public static string AdditionalInfo = "No additional info.";

        /// <summary>
        /// If set, report errors.
        /// </summary>
        public static string ReportURL = null;

        #endregion

        #region Constructors

        public ErrorBox(Exception e) {
            InitializeComponent();
            Text = CaptionString;
            bigText.Text = BigString;
            headerText.Text = HeaderString;
            reportButton.Text = ReportString;
            okButton.Text = OkString;
            messageText.Text = e.Message;
            // reportText keeps the raw "\n" line ends for posting, while the multiline TextBox
            // needs "\r\n" to break lines.
            reportText = e.ToString();
            detailsText.Text = reportText.Replace("\n", "\r\n");
            // With no URL configured the report path cannot be reached at all.
            reportButton.Visible = ReportURL != null;
        }

        #endregion

        #region Methods

        public static void Show(Exception e) {
            ErrorBox box = new ErrorBox(e);
            // Shows the pointer in case the application had hidden it, so the dialog's buttons can
            // be clicked.
            Cursor.Show();
            box.ShowDialog();
        }

        public static void Show(String message) {
            Show(new Exception(message));
        }

        public static void Show(String message, String details, Halfling.IO.AbsolutePath logFile) {
            ErrorBox box = new ErrorBox(new Exception(message));
            // This replaces the exception text set by the constructor; for example, details "x"
            // with log file p gives "x\n\nLog file: p".
            box.reportText = logFile != null ? String.Format("{0}\n\nLog file: {1}", details, logFile) : details;
            box.detailsText.Text = box.reportText.Replace("\n", "\r\n");
            Cursor.Show();
            box.ShowDialog();
        }

        void onOkClicked(object sender, EventArgs e) {
            this.Close();
        }

        void onReportClicked(object sender, EventArgs e) {

            ErrorDescribeBox b = new ErrorDescribeBox();
            b.ShowDialog(this);
            // Blocks are joined by blank lines: contact, then the description with "\r" stripped
            // so it uses "\n" like the rest, then the existing report, then AdditionalInfo.
            reportText = String.Format("{0}\n\n{1}\n\n{2}\n\n{3}", b.ContactText, b.DescriptionText.Replace("\r", ""), reportText, AdditionalInfo);
            try {
                WebRequest request = WebRequest.Create(ReportURL);
                request.Method = "POST";
                // Disposing the writer flushes the body before GetResponse sends the request.
                using (Stream stream = request.GetRequestStream())
                using (StreamWriter writer = new StreamWriter(stream))
                    writer.Write(reportText);
                      
                using (Stream stream = request.GetResponse().GetResponseStream())
                using (StreamReader reader = new StreamReader(stream)) {                    
                    String responseText = reader.ReadToEnd();
                    MessageBox.Show(responseText, CaptionString, MessageBoxButtons.OK);
                }

                // The box closes only after a reply is read; on any exception the box stays open,
                // so the user can press OK or report again.
                Close();
            }
            catch (Exception e2) {
                MessageBox.Show(e2.Message, CaptionString, MessageBoxButtons.OK);
            }
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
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
            this.headerText.Size = new System.Drawing.Size(211, 13);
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
            this.messageText.Size = new System.Drawing.Size(137, 13);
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

        #endregion

        #region Private Data

        /// <summary>
        /// Holds the text to post; each report click prefixes it again.
        /// </summary>
        private String reportText;

        #endregion

        #region Generated Data

        /// <summary> 
        /// Required designer variable.
        /// </summary>      
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label bigText;
        private System.Windows.Forms.Label headerText;
        private System.Windows.Forms.Label messageText;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.TextBox detailsText;
        private System.Windows.Forms.Button reportButton;
        private System.Windows.Forms.Label spacer;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>      
        protected override void Dispose(bool disposing) {
            // Only components is disposed here; the base class handles the child controls.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
