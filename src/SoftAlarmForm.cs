/*
 * Topmost warning window that shows a suspected URL read-only and offers to trust it. Trusting
 * stores the stripped URL as a do-not-warn link in kernel.localDB, then invokes any
 * onAddTrustedEvent subscribers, then closes. Close or Escape only closes the window and stores
 * nothing.
 */
namespace SiteWatcher {
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Warns that a page may be a phishing copy of a protected site. Trusting the site puts it in
    /// the do-not-warn list and raises onAddTrustedEvent.
    /// </summary>
    public class SoftAlarmForm : Form {
        private Label warningLabel;
        private TextBox suspectedURLTextBox;
        private Button trustButton;
        private Button closeButton;
        private onAddTrustedEventHandler addTrustedHandler;
        private Kernel kernel;
        private string suspectedURL;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (!(!disposing || (this.components == null))) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.warningLabel = new Label();
            this.suspectedURLTextBox = new TextBox();
            this.trustButton = new Button();
            this.closeButton = new Button();
            base.SuspendLayout();
            this.warningLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold);
            this.warningLabel.ForeColor = System.Drawing.Color.Red;
            this.warningLabel.Location = new System.Drawing.Point(12, 9);
            this.warningLabel.Name = "warningLabel";
            this.warningLabel.Size = new System.Drawing.Size(440, 36);
            this.warningLabel.Text = "Warning: this page may be a phishing copy of a site you protect. Do not enter your password here.";
            this.suspectedURLTextBox.Location = new System.Drawing.Point(14, 50);
            this.suspectedURLTextBox.Name = "suspectedURLTextBox";
            this.suspectedURLTextBox.ReadOnly = true;
            this.suspectedURLTextBox.Size = new System.Drawing.Size(438, 22);
            this.suspectedURLTextBox.TabIndex = 0;
            this.trustButton.Location = new System.Drawing.Point(246, 84);
            this.trustButton.Name = "trustButton";
            this.trustButton.Size = new System.Drawing.Size(125, 23);
            this.trustButton.TabIndex = 1;
            this.trustButton.Text = "I trust this site";
            this.trustButton.UseVisualStyleBackColor = true;
            this.trustButton.Click += new System.EventHandler(this.trustButton_Click);
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(377, 84);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 2;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.CancelButton = this.closeButton;
            base.ClientSize = new System.Drawing.Size(466, 119);
            base.Controls.Add(this.closeButton);
            base.Controls.Add(this.trustButton);
            base.Controls.Add(this.suspectedURLTextBox);
            base.Controls.Add(this.warningLabel);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "SoftAlarmForm";
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            base.TopMost = true;
            this.Text = "Reasonable Antiphishing - Phishing Warning";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// The explicit accessors keep subscribers in the private addTrustedHandler field, so
        /// trustButton_Click can null-check that field and invoke it.
        /// </summary>
        public event onAddTrustedEventHandler onAddTrustedEvent {
            add {
                this.addTrustedHandler += value;
            }
            remove {
                this.addTrustedHandler -= value;
            }
        }

        public SoftAlarmForm(Kernel kernel, string suspectedURL) {
            this.InitializeComponent();
            this.kernel = kernel;
            // The raw URL is kept for saving, and the text box copy is only for display.
            this.suspectedURL = suspectedURL;
            this.suspectedURLTextBox.Text = suspectedURL;
        }

        private void trustButton_Click(object sender, EventArgs e) {
            this.kernel.localDB.addSelfWhiteLink(NativeCallUtilities.RemoveHTTPS(NativeCallUtilities.RemoveProtocol(this.suspectedURL)));
            if (this.addTrustedHandler != null) {
                this.addTrustedHandler();
            }
            base.Close();
        }

        private void closeButton_Click(object sender, EventArgs e) {
            base.Close();
        }

        public delegate void onAddTrustedEventHandler();
    }
}
