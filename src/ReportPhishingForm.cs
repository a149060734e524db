/*
 * Takes one trimmed link and passes it to kernel.reportPhishing. The dialog closes only when that
 * call returns true; on failure it stays open with the text kept, so the user can retry. Enter
 * triggers Report and Escape triggers Cancel.
 */
namespace SiteWatcher {
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Dialog that reports a phishing link to the product's server.
    /// </summary>
    public class ReportPhishingForm : Form {
        private TextBox phishingLinkTextBox;
        private Button reportButton;
        private Button cancelButton;
        private Label label1;
        private Kernel kernel;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            // This is true only when disposing and components is non-null.
            if (!(!disposing || (this.components == null))) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.phishingLinkTextBox = new TextBox();
            this.reportButton = new Button();
            this.cancelButton = new Button();
            this.label1 = new Label();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Text = "Phishing link:";
            this.phishingLinkTextBox.Location = new System.Drawing.Point(14, 27);
            this.phishingLinkTextBox.Name = "phishingLinkTextBox";
            this.phishingLinkTextBox.Size = new System.Drawing.Size(440, 22);
            this.phishingLinkTextBox.TabIndex = 0;
            this.reportButton.Location = new System.Drawing.Point(298, 60);
            this.reportButton.Name = "reportButton";
            this.reportButton.Size = new System.Drawing.Size(75, 23);
            this.reportButton.TabIndex = 1;
            this.reportButton.Text = "Report";
            this.reportButton.UseVisualStyleBackColor = true;
            this.reportButton.Click += new System.EventHandler(this.reportButton_Click);
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(379, 60);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            base.AcceptButton = this.reportButton;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.CancelButton = this.cancelButton;
            base.ClientSize = new System.Drawing.Size(468, 95);
            base.Controls.Add(this.cancelButton);
            base.Controls.Add(this.reportButton);
            base.Controls.Add(this.phishingLinkTextBox);
            base.Controls.Add(this.label1);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "ReportPhishingForm";
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Reasonable Antiphishing - Report Phishing";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        public ReportPhishingForm(Kernel kernel) {
            this.InitializeComponent();
            this.kernel = kernel;
        }

        private void reportButton_Click(object sender, EventArgs e) {
            string link = this.phishingLinkTextBox.Text.Trim();
            // A blank or whitespace-only entry is rejected before the kernel is called.
            if (link.Equals(string.Empty)) {
                MessageBox.Show("Please enter a phishing link");
            } else if (this.kernel.reportPhishing(link)) {
                MessageBox.Show("Thank you, your report was sent.");
                base.Close();
            } else {
                MessageBox.Show("The report could not be sent, please try again later.");
            }
        }

        private void cancelButton_Click(object sender, EventArgs e) {
            base.Close();
        }
    }
}
