/*
 * Lists the rows of the detected-phishing table, which Kernel fills through
 * localDB.addDetectedPhishLink when a page comes close enough to a protected one, and empties that
 * table on Clear. The list is read once when the form opens and again after each Clear.
 */
namespace SiteWatcher {
    using System;
    using System.Data;
    using System.Windows.Forms;

    /// <summary>
    /// Read-only window of the pages found to copy a protected site, with a button that clears them.
    /// </summary>
    public class DetectedPhishingForm : Form {
        private ListView phishingListView;
        private ColumnHeader protectedColumnHeader;
        private ColumnHeader phishingColumnHeader;
        private ColumnHeader dateColumnHeader;
        private Button clearButton;
        private Button closeButton;
        private Kernel kernel;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (!(!disposing || (this.components == null))) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.phishingListView = new ListView();
            this.protectedColumnHeader = new ColumnHeader();
            this.phishingColumnHeader = new ColumnHeader();
            this.dateColumnHeader = new ColumnHeader();
            this.clearButton = new Button();
            this.closeButton = new Button();
            base.SuspendLayout();
            this.protectedColumnHeader.Text = "Protected Link";
            this.protectedColumnHeader.Width = 180;
            this.phishingColumnHeader.Text = "Phishing Link";
            this.phishingColumnHeader.Width = 220;
            this.dateColumnHeader.Text = "Date";
            this.dateColumnHeader.Width = 130;
            this.phishingListView.Columns.AddRange(new ColumnHeader[] { this.protectedColumnHeader, this.phishingColumnHeader, this.dateColumnHeader });
            this.phishingListView.FullRowSelect = true;
            this.phishingListView.Location = new System.Drawing.Point(12, 12);
            this.phishingListView.Name = "phishingListView";
            this.phishingListView.Size = new System.Drawing.Size(560, 240);
            this.phishingListView.TabIndex = 0;
            this.phishingListView.View = View.Details;
            this.clearButton.Location = new System.Drawing.Point(416, 262);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(75, 23);
            this.clearButton.TabIndex = 1;
            this.clearButton.Text = "Clear";
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(497, 262);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 2;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.CancelButton = this.closeButton;
            base.ClientSize = new System.Drawing.Size(584, 297);
            base.Controls.Add(this.closeButton);
            base.Controls.Add(this.clearButton);
            base.Controls.Add(this.phishingListView);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "DetectedPhishingForm";
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Reasonable Antiphishing - Detected Phishing";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        public DetectedPhishingForm(Kernel kernel) {
            this.InitializeComponent();
            this.kernel = kernel;
            this.showDetectedPhishing();
        }

        private void showDetectedPhishing() {
            this.phishingListView.Items.Clear();
            // Reads the first table by the same column names Kernel uses when it checks a URL
            // against past detections.
            foreach (DataRow row in this.kernel.localDB.getDetectedPhishingDataSet().Tables[0].Rows) {
                this.phishingListView.Items.Add(new ListViewItem(new string[] {
                    row["Protected Link"].ToString(), row["Phishing Link"].ToString(), row["Date"].ToString() }));
            }
        }

        private void clearButton_Click(object sender, EventArgs e) {
            this.kernel.localDB.clearDetectPhishLink();
            // Reloaded from localDB instead of just emptying the view, so the list shows whatever
            // clearDetectPhishLink left.
            this.showDetectedPhishing();
        }

        private void closeButton_Click(object sender, EventArgs e) {
            base.Close();
        }
    }
}
