/*
 * Shows a form that asks the user to describe an error and optionally give contact details. The
 * constructor builds the controls, then swaps the designer's placeholder texts for the static
 * strings. The caller reads what was typed through the two read-only properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Halfling.Errors {
    public class ErrorDescribeBox : Form {

        #region Static Config

        /// <summary>
        /// These static strings are read only in the constructor. Changing them affects forms
        /// created afterwards, not forms already open.
        /// </summary>
        public static string CaptionString = "Describe the Error";
        public static string ContactString = "If you are willing, please provide your email so that we can contact you for additional info or to inform you of a fix:";
        public static string DescriptionString = "Please describe as best you can the circumstances of the error:";
        public static string OkString = "OK";

        #endregion

        #region Constructors

        public ErrorDescribeBox() {
            InitializeComponent();
            // This has to run after InitializeComponent, which sets its own placeholder texts that
            // would otherwise remain.
            Text = CaptionString;
            contactHeader.Text = ContactString;
            descriptionHeader.Text = DescriptionString;
            okButton.Text = OkString;
        }

        #endregion

        #region Public Properties

        public string ContactText {
            get {
                return contact.Text;
            }
        }

        public string DescriptionText {
            get {
                return description.Text;
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// This button is the form's own way to close, because InitializeComponent sets ControlBox
        /// to false and so there is no title-bar close box.
        /// </summary>
        void onOkClicked(object sender, EventArgs e) {
            this.Close();
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.descriptionHeader = new System.Windows.Forms.Label();
            this.description = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.contactHeader = new System.Windows.Forms.Label();
            this.contact = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // descriptionHeader
            // 
            this.descriptionHeader.AutoSize = true;
            this.descriptionHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.descriptionHeader.Location = new System.Drawing.Point(8, 41);
            this.descriptionHeader.Name = "descriptionHeader";
            this.descriptionHeader.Size = new System.Drawing.Size(136, 13);
            this.descriptionHeader.TabIndex = 2;
            this.descriptionHeader.Text = "Please describe the error:";
            // 
            // description
            // 
            this.description.AcceptsReturn = true;
            this.description.Dock = System.Windows.Forms.DockStyle.Fill;
            this.description.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.description.Location = new System.Drawing.Point(8, 54);
            this.description.Multiline = true;
            this.description.Name = "description";
            this.description.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.description.Size = new System.Drawing.Size(464, 178);
            this.description.TabIndex = 6;
            // 
            // okButton
            // 
            this.okButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.okButton.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.okButton.Location = new System.Drawing.Point(8, 232);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(464, 32);
            this.okButton.TabIndex = 7;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = false;
            this.okButton.Click += new System.EventHandler(this.onOkClicked);
            // 
            // contactHeader
            // 
            this.contactHeader.AutoSize = true;
            this.contactHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.contactHeader.Location = new System.Drawing.Point(8, 8);
            this.contactHeader.Name = "contactHeader";
            this.contactHeader.Size = new System.Drawing.Size(98, 13);
            this.contactHeader.TabIndex = 8;
            this.contactHeader.Text = "Your contact info:";
            // 
            // contact
            // 
            this.contact.AcceptsReturn = true;
            this.contact.Dock = System.Windows.Forms.DockStyle.Top;
            this.contact.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.contact.Location = new System.Drawing.Point(8, 21);
            this.contact.Name = "contact";
            this.contact.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.contact.Size = new System.Drawing.Size(464, 20);
            this.contact.TabIndex = 9;
            // 
            // ErrorDescribeBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(480, 272);
            this.ControlBox = false;
            this.Controls.Add(this.description);
            this.Controls.Add(this.descriptionHeader);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.contact);
            this.Controls.Add(this.contactHeader);
            this.Name = "ErrorDescribeBox";
            this.Padding = new System.Windows.Forms.Padding(8);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ErrorDescribeBox";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #region Generated Data

        /// <summary> 
        /// Required designer variable.
        /// </summary>      
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label descriptionHeader;
        private System.Windows.Forms.TextBox description;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Label contactHeader;
        private System.Windows.Forms.TextBox contact;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>      
        protected override void Dispose(bool disposing) {
            // The five controls are in Controls, so base.Dispose disposes them. Only components
            // needs this explicit null check.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
