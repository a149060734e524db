/*
 * Shows the stored licence and the trial state in two labels, and lets the user register a new
 * owner and code. The constructor builds the controls, keeps the kernel and then calls
 * showLicense, which reads everything from kernel.localDB. registerButton_Click checks both fields
 * before passing them to kernel.registerLicense, and on success it calls showLicense again so the
 * labels show the new licence. Enter triggers Register and Escape triggers Close.
 */
namespace SiteWatcher {
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Window of the stored licence, and of a trial's state, where a new licence is registered
    /// with the product's server.
    /// </summary>
    public class LicenseForm : Form {
        private Label licenseLabel;
        private Label trialLabel;
        private TextBox ownerTextBox;
        private TextBox codeTextBox;
        private Button registerButton;
        private Button closeButton;
        private Label label1;
        private Label label2;
        private Kernel kernel;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            // This is the same as disposing && components != null, so the container is disposed
            // only on an explicit Dispose and is skipped when null.
            if (!(!disposing || (this.components == null))) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.licenseLabel = new Label();
            this.trialLabel = new Label();
            this.ownerTextBox = new TextBox();
            this.codeTextBox = new TextBox();
            this.registerButton = new Button();
            this.closeButton = new Button();
            this.label1 = new Label();
            this.label2 = new Label();
            base.SuspendLayout();
            this.licenseLabel.AutoSize = true;
            this.licenseLabel.Location = new System.Drawing.Point(12, 12);
            this.licenseLabel.Name = "licenseLabel";
            this.trialLabel.AutoSize = true;
            this.trialLabel.Location = new System.Drawing.Point(12, 34);
            this.trialLabel.Name = "trialLabel";
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 69);
            this.label1.Name = "label1";
            this.label1.Text = "Owner :";
            this.ownerTextBox.Location = new System.Drawing.Point(100, 66);
            this.ownerTextBox.Name = "ownerTextBox";
            this.ownerTextBox.Size = new System.Drawing.Size(260, 22);
            this.ownerTextBox.TabIndex = 0;
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 99);
            this.label2.Name = "label2";
            this.label2.Text = "License code :";
            this.codeTextBox.Location = new System.Drawing.Point(100, 96);
            this.codeTextBox.Name = "codeTextBox";
            this.codeTextBox.Size = new System.Drawing.Size(260, 22);
            this.codeTextBox.TabIndex = 1;
            this.registerButton.Location = new System.Drawing.Point(204, 132);
            this.registerButton.Name = "registerButton";
            this.registerButton.Size = new System.Drawing.Size(75, 23);
            this.registerButton.TabIndex = 2;
            this.registerButton.Text = "Register";
            this.registerButton.UseVisualStyleBackColor = true;
            this.registerButton.Click += new System.EventHandler(this.registerButton_Click);
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(285, 132);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 3;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            base.AcceptButton = this.registerButton;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.CancelButton = this.closeButton;
            base.ClientSize = new System.Drawing.Size(375, 167);
            base.Controls.Add(this.closeButton);
            base.Controls.Add(this.registerButton);
            base.Controls.Add(this.codeTextBox);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.ownerTextBox);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.trialLabel);
            base.Controls.Add(this.licenseLabel);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "LicenseForm";
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Reasonable Antiphishing - License";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        public LicenseForm(Kernel kernel) {
            // InitializeComponent must run first because showLicense writes to the labels it
            // creates.
            this.InitializeComponent();
            this.kernel = kernel;
            this.showLicense();
        }

        private void showLicense() {
            LocalDB localDB = this.kernel.localDB;
            // The licensed text needs both a true LoadLicense and a non-empty owner; otherwise the
            // no-licence text is shown, even if a code is stored.
            if (localDB.LoadLicense() && !string.IsNullOrEmpty(localDB.LicenseOwner)) {
                this.licenseLabel.Text = "Licensed to " + localDB.LicenseOwner + " (" + localDB.LicenseCode + ")";
            } else {
                this.licenseLabel.Text = "No license is registered.";
            }
            // A non-trial install leaves the trial label blank, and an expired trial is reported
            // before any end date is formatted.
            if (!localDB.isTrialVersion()) {
                this.trialLabel.Text = string.Empty;
            } else if (localDB.checkExpired()) {
                this.trialLabel.Text = "The trial has expired.";
            } else {
                // The DateTime(long) constructor reads expiredDay as a tick count, and the date is
                // shown in the current culture's short format.
                this.trialLabel.Text = "The trial ends on " + new DateTime(localDB.expiredDay).ToShortDateString() + ".";
            }
        }

        private void registerButton_Click(object sender, EventArgs e) {
            // Both inputs are trimmed, so a field of only spaces counts as empty, and the owner is
            // checked before the code.
            string owner = this.ownerTextBox.Text.Trim();
            string code = this.codeTextBox.Text.Trim();
            if (owner.Equals(string.Empty)) {
                MessageBox.Show("Please enter the license owner");
            } else if (code.Equals(string.Empty)) {
                MessageBox.Show("Please enter the license code");
            } else if (this.kernel.registerLicense(owner, code)) {
                this.showLicense();
                MessageBox.Show("Your license is registered. Thank you!");
            } else {
                MessageBox.Show("The license is not valid.");
            }
        }

        private void closeButton_Click(object sender, EventArgs e) {
            base.Close();
        }
    }
}
