/*
 * Builds a fixed About dialog showing the product name and a version line. OK is both the accept
 * and the cancel button, so Enter and Escape close it as a click does.
 */
namespace SiteWatcher {
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Shows the product's name and version.
    /// </summary>
    public class AboutUsForm : Form {
        private Label nameLabel;
        private Label versionLabel;
        private Button okButton;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (!(!disposing || (this.components == null))) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.nameLabel = new Label();
            this.versionLabel = new Label();
            this.okButton = new Button();
            base.SuspendLayout();
            this.nameLabel.AutoSize = true;
            this.nameLabel.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.nameLabel.Location = new System.Drawing.Point(20, 20);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Text = "Reasonable Antiphishing";
            this.versionLabel.AutoSize = true;
            this.versionLabel.Location = new System.Drawing.Point(22, 50);
            this.versionLabel.Name = "versionLabel";
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(197, 80);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            base.AcceptButton = this.okButton;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.CancelButton = this.okButton;
            base.ClientSize = new System.Drawing.Size(284, 115);
            base.Controls.Add(this.okButton);
            base.Controls.Add(this.versionLabel);
            base.Controls.Add(this.nameLabel);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "AboutUsForm";
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Reasonable Antiphishing - About";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        public AboutUsForm(string version) {
            // Runs first, because the next line needs the label it creates.
            this.InitializeComponent();
            this.versionLabel.Text = "Version " + version;
        }

        private void okButton_Click(object sender, EventArgs e) {
            base.Close();
        }
    }
}
