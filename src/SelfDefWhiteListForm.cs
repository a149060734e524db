/*
 * Lists the do-not-warn entries from kernel.localDB in two boxes, links and domain names, and lets
 * the user add or remove entries in each. Every add or remove writes straight to localDB and then
 * calls showWhiteList, which rebuilds both boxes from the stored rows. Links are stripped before
 * saving, while domain names are saved as typed after trimming.
 */
namespace SiteWatcher {
    using System;
    using System.Data;
    using System.Windows.Forms;

    /// <summary>
    /// Window of the links and domain names that are never warned about.
    /// </summary>
    public class SelfDefWhiteListForm : Form {
        private ListBox linkListBox;
        private ListBox domainListBox;
        private TextBox newLinkTextBox;
        private TextBox newDomainTextBox;
        private Button addLinkButton;
        private Button removeLinkButton;
        private Button addDomainButton;
        private Button removeDomainButton;
        private Button closeButton;
        private Label label1;
        private Label label2;
        private Kernel kernel;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            // This is the same as disposing && components != null.
            if (!(!disposing || (this.components == null))) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.linkListBox = new ListBox();
            this.domainListBox = new ListBox();
            this.newLinkTextBox = new TextBox();
            this.newDomainTextBox = new TextBox();
            this.addLinkButton = new Button();
            this.removeLinkButton = new Button();
            this.addDomainButton = new Button();
            this.removeDomainButton = new Button();
            this.closeButton = new Button();
            this.label1 = new Label();
            this.label2 = new Label();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Text = "Links:";
            this.linkListBox.Location = new System.Drawing.Point(12, 27);
            this.linkListBox.Name = "linkListBox";
            this.linkListBox.Size = new System.Drawing.Size(250, 200);
            this.linkListBox.TabIndex = 0;
            this.newLinkTextBox.Location = new System.Drawing.Point(12, 236);
            this.newLinkTextBox.Name = "newLinkTextBox";
            this.newLinkTextBox.Size = new System.Drawing.Size(250, 22);
            this.newLinkTextBox.TabIndex = 1;
            this.addLinkButton.Location = new System.Drawing.Point(106, 264);
            this.addLinkButton.Name = "addLinkButton";
            this.addLinkButton.Size = new System.Drawing.Size(75, 23);
            this.addLinkButton.TabIndex = 2;
            this.addLinkButton.Text = "Add";
            this.addLinkButton.UseVisualStyleBackColor = true;
            this.addLinkButton.Click += new System.EventHandler(this.addLinkButton_Click);
            this.removeLinkButton.Location = new System.Drawing.Point(187, 264);
            this.removeLinkButton.Name = "removeLinkButton";
            this.removeLinkButton.Size = new System.Drawing.Size(75, 23);
            this.removeLinkButton.TabIndex = 3;
            this.removeLinkButton.Text = "Remove";
            this.removeLinkButton.UseVisualStyleBackColor = true;
            this.removeLinkButton.Click += new System.EventHandler(this.removeLinkButton_Click);
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(280, 9);
            this.label2.Name = "label2";
            this.label2.Text = "Domain names:";
            this.domainListBox.Location = new System.Drawing.Point(280, 27);
            this.domainListBox.Name = "domainListBox";
            this.domainListBox.Size = new System.Drawing.Size(250, 200);
            this.domainListBox.TabIndex = 4;
            this.newDomainTextBox.Location = new System.Drawing.Point(280, 236);
            this.newDomainTextBox.Name = "newDomainTextBox";
            this.newDomainTextBox.Size = new System.Drawing.Size(250, 22);
            this.newDomainTextBox.TabIndex = 5;
            this.addDomainButton.Location = new System.Drawing.Point(374, 264);
            this.addDomainButton.Name = "addDomainButton";
            this.addDomainButton.Size = new System.Drawing.Size(75, 23);
            this.addDomainButton.TabIndex = 6;
            this.addDomainButton.Text = "Add";
            this.addDomainButton.UseVisualStyleBackColor = true;
            this.addDomainButton.Click += new System.EventHandler(this.addDomainButton_Click);
            this.removeDomainButton.Location = new System.Drawing.Point(455, 264);
            this.removeDomainButton.Name = "removeDomainButton";
            this.removeDomainButton.Size = new System.Drawing.Size(75, 23);
            this.removeDomainButton.TabIndex = 7;
            this.removeDomainButton.Text = "Remove";
            this.removeDomainButton.UseVisualStyleBackColor = true;
            this.removeDomainButton.Click += new System.EventHandler(this.removeDomainButton_Click);
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(455, 300);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 8;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.CancelButton = this.closeButton;
            base.ClientSize = new System.Drawing.Size(545, 335);
            base.Controls.Add(this.closeButton);
            base.Controls.Add(this.removeDomainButton);
            base.Controls.Add(this.addDomainButton);
            base.Controls.Add(this.newDomainTextBox);
            base.Controls.Add(this.domainListBox);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.removeLinkButton);
            base.Controls.Add(this.addLinkButton);
            base.Controls.Add(this.newLinkTextBox);
            base.Controls.Add(this.linkListBox);
            base.Controls.Add(this.label1);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "SelfDefWhiteListForm";
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Reasonable Antiphishing - Do not warn list";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        public SelfDefWhiteListForm(Kernel kernel) {
            this.InitializeComponent();
            this.kernel = kernel;
            this.showWhiteList();
        }

        /// <summary>
        /// LDFlag 1 rows hold a link, 3 a domain name, 2 both.
        /// </summary>
        private void showWhiteList() {
            // Both boxes are cleared first so that a rebuild after an edit does not list rows
            // twice.
            this.linkListBox.Items.Clear();
            this.domainListBox.Items.Clear();
            foreach (DataRow row in this.kernel.localDB.getLatestSelfWhiteListData().Tables[0].Rows) {
                // The flag is compared as text, so any column type whose ToString gives the digit
                // works. A row with any other flag appears in neither list, and a flag-2 row adds
                // one entry to each list.
                string flag = row["LDFlag"].ToString();
                if (flag == "1" || flag == "2") {
                    this.linkListBox.Items.Add(row["selfWLink"].ToString());
                }
                if (flag == "2" || flag == "3") {
                    this.domainListBox.Items.Add(row["selfWDomain"].ToString());
                }
            }
        }

        private void addLinkButton_Click(object sender, EventArgs e) {
            string newLink = this.newLinkTextBox.Text.Trim();
            if (newLink.Equals(string.Empty)) {
                MessageBox.Show("Please enter a link");
            } else {
                this.kernel.localDB.addSelfWhiteLink(NativeCallUtilities.RemoveHTTPS(NativeCallUtilities.RemoveProtocol(newLink)));
                this.newLinkTextBox.Text = string.Empty;
                this.showWhiteList();
            }
        }

        private void removeLinkButton_Click(object sender, EventArgs e) {
            if (this.linkListBox.SelectedItem == null) {
                MessageBox.Show("Please select a link");
            } else {
                // The shown text is the stored selfWLink value, so it is passed back unchanged.
                this.kernel.localDB.removeSelfWhiteLink((string) this.linkListBox.SelectedItem);
                this.showWhiteList();
            }
        }

        private void addDomainButton_Click(object sender, EventArgs e) {
            string newDomain = this.newDomainTextBox.Text.Trim();
            if (newDomain.Equals(string.Empty)) {
                MessageBox.Show("Please enter a domain name");
            } else {
                this.kernel.localDB.addSelfWhiteDomainName(newDomain);
                this.newDomainTextBox.Text = string.Empty;
                this.showWhiteList();
            }
        }

        private void removeDomainButton_Click(object sender, EventArgs e) {
            if (this.domainListBox.SelectedItem == null) {
                MessageBox.Show("Please select a domain name");
            } else {
                this.kernel.localDB.removeSelfWhiteDomainName((string) this.domainListBox.SelectedItem);
                this.showWhiteList();
            }
        }

        private void closeButton_Click(object sender, EventArgs e) {
            base.Close();
        }
    }
}
