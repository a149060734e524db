/*
 * Shows the auto-protected database read-only. The constructor fills the word list, and each
 * selection change reads the database from kernel.localDB again and lists that word's links, both
 * through CustomProtectedPage's static helpers.
 */
namespace SiteWatcher {
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Read-only window of the sensitive words and links that the product's server protects.
    /// </summary>
    public class AutoProtectedPage : Form {
        private ListBox senWordListBox;
        private ListView linkListView;
        private ColumnHeader linkColumnHeader;
        private ColumnHeader similarityColumnHeader;
        private Button closeButton;
        private Label label1;
        private Label label2;
        private Kernel kernel;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (!(!disposing || (this.components == null))) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.senWordListBox = new ListBox();
            this.linkListView = new ListView();
            this.linkColumnHeader = new ColumnHeader();
            this.similarityColumnHeader = new ColumnHeader();
            this.closeButton = new Button();
            this.label1 = new Label();
            this.label2 = new Label();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Text = "Sensitive words:";
            this.senWordListBox.Location = new System.Drawing.Point(12, 27);
            this.senWordListBox.Name = "senWordListBox";
            this.senWordListBox.Size = new System.Drawing.Size(160, 233);
            this.senWordListBox.TabIndex = 0;
            this.senWordListBox.SelectedIndexChanged += new System.EventHandler(this.senWordListBox_SelectedIndexChanged);
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(190, 9);
            this.label2.Name = "label2";
            this.label2.Text = "Protected links:";
            this.linkColumnHeader.Text = "Link";
            this.linkColumnHeader.Width = 250;
            this.similarityColumnHeader.Text = "Similarity";
            this.similarityColumnHeader.Width = 70;
            this.linkListView.Columns.AddRange(new ColumnHeader[] { this.linkColumnHeader, this.similarityColumnHeader });
            this.linkListView.FullRowSelect = true;
            this.linkListView.Location = new System.Drawing.Point(190, 27);
            this.linkListView.Name = "linkListView";
            this.linkListView.Size = new System.Drawing.Size(330, 233);
            this.linkListView.TabIndex = 1;
            this.linkListView.View = View.Details;
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(445, 270);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 2;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.CancelButton = this.closeButton;
            base.ClientSize = new System.Drawing.Size(535, 305);
            base.Controls.Add(this.closeButton);
            base.Controls.Add(this.linkListView);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.senWordListBox);
            base.Controls.Add(this.label1);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "AutoProtectedPage";
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Reasonable Antiphishing - Auto-protected URLs";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        public AutoProtectedPage(Kernel kernel) {
            this.InitializeComponent();
            // Stored before the lists are filled, because the next line and the selection handler
            // both read it.
            this.kernel = kernel;
            CustomProtectedPage.showSenWords(this.senWordListBox, this.kernel.localDB.getAutoProtectedDataBase());
        }

        private void senWordListBox_SelectedIndexChanged(object sender, EventArgs e) {
            // With nothing selected, SelectedItem is null and showLinks only empties the list.
            CustomProtectedPage.showLinks(this.linkListView, this.kernel.localDB.getAutoProtectedDataBase(), this.senWordListBox.SelectedItem);
        }

        private void closeButton_Click(object sender, EventArgs e) {
            base.Close();
        }
    }
}
