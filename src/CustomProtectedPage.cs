/*
 * Lets the user edit the custom protected database through kernel.localDB. Every change is made on
 * localDB first, and then the private showSenWords redraws the word list, the link list of the
 * kept selection and the visited-count label. Renaming a word and adding a link open separate
 * non-modal forms whose events call back here. The word list and link list are filled by static
 * helpers that AutoProtectedPage also uses.
 */
namespace SiteWatcher {
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Window of the user's own sensitive words and the links protected under each, with the
    /// similarity at which a page counts as a copy.
    /// </summary>
    public class CustomProtectedPage : Form {
        private ListBox senWordListBox;
        private ListView linkListView;
        private ColumnHeader linkColumnHeader;
        private ColumnHeader similarityColumnHeader;
        private TextBox newSenWordTextBox;
        private Button addSenWordButton;
        private Button editSenWordButton;
        private Button deleteSenWordButton;
        private Button addLinkButton;
        private Button deleteLinkButton;
        private Label label1;
        private Label label2;
        private Label statusLabel;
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
            this.newSenWordTextBox = new TextBox();
            this.addSenWordButton = new Button();
            this.editSenWordButton = new Button();
            this.deleteSenWordButton = new Button();
            this.addLinkButton = new Button();
            this.deleteLinkButton = new Button();
            this.label1 = new Label();
            this.label2 = new Label();
            this.statusLabel = new Label();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Text = "Sensitive words:";
            this.senWordListBox.Location = new System.Drawing.Point(12, 27);
            this.senWordListBox.Name = "senWordListBox";
            this.senWordListBox.Size = new System.Drawing.Size(160, 200);
            this.senWordListBox.TabIndex = 0;
            this.senWordListBox.SelectedIndexChanged += new System.EventHandler(this.senWordListBox_SelectedIndexChanged);
            this.newSenWordTextBox.Location = new System.Drawing.Point(12, 238);
            this.newSenWordTextBox.Name = "newSenWordTextBox";
            this.newSenWordTextBox.Size = new System.Drawing.Size(160, 22);
            this.newSenWordTextBox.TabIndex = 1;
            this.addSenWordButton.Location = new System.Drawing.Point(12, 266);
            this.addSenWordButton.Name = "addSenWordButton";
            this.addSenWordButton.Size = new System.Drawing.Size(50, 23);
            this.addSenWordButton.TabIndex = 2;
            this.addSenWordButton.Text = "Add";
            this.addSenWordButton.UseVisualStyleBackColor = true;
            this.addSenWordButton.Click += new System.EventHandler(this.addSenWordButton_Click);
            this.editSenWordButton.Location = new System.Drawing.Point(67, 266);
            this.editSenWordButton.Name = "editSenWordButton";
            this.editSenWordButton.Size = new System.Drawing.Size(55, 23);
            this.editSenWordButton.TabIndex = 3;
            this.editSenWordButton.Text = "Rename";
            this.editSenWordButton.UseVisualStyleBackColor = true;
            this.editSenWordButton.Click += new System.EventHandler(this.editSenWordButton_Click);
            this.deleteSenWordButton.Location = new System.Drawing.Point(127, 266);
            this.deleteSenWordButton.Name = "deleteSenWordButton";
            this.deleteSenWordButton.Size = new System.Drawing.Size(50, 23);
            this.deleteSenWordButton.TabIndex = 4;
            this.deleteSenWordButton.Text = "Delete";
            this.deleteSenWordButton.UseVisualStyleBackColor = true;
            this.deleteSenWordButton.Click += new System.EventHandler(this.deleteSenWordButton_Click);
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
            this.linkListView.HideSelection = false;
            this.linkListView.Location = new System.Drawing.Point(190, 27);
            this.linkListView.MultiSelect = false;
            this.linkListView.Name = "linkListView";
            this.linkListView.Size = new System.Drawing.Size(330, 233);
            this.linkListView.TabIndex = 5;
            this.linkListView.View = View.Details;
            this.addLinkButton.Location = new System.Drawing.Point(340, 266);
            this.addLinkButton.Name = "addLinkButton";
            this.addLinkButton.Size = new System.Drawing.Size(85, 23);
            this.addLinkButton.TabIndex = 6;
            this.addLinkButton.Text = "Add link";
            this.addLinkButton.UseVisualStyleBackColor = true;
            this.addLinkButton.Click += new System.EventHandler(this.addLinkButton_Click);
            this.deleteLinkButton.Location = new System.Drawing.Point(435, 266);
            this.deleteLinkButton.Name = "deleteLinkButton";
            this.deleteLinkButton.Size = new System.Drawing.Size(85, 23);
            this.deleteLinkButton.TabIndex = 7;
            this.deleteLinkButton.Text = "Delete link";
            this.deleteLinkButton.UseVisualStyleBackColor = true;
            this.deleteLinkButton.Click += new System.EventHandler(this.deleteLinkButton_Click);
            this.statusLabel.AutoSize = true;
            this.statusLabel.Location = new System.Drawing.Point(12, 300);
            this.statusLabel.Name = "statusLabel";
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(535, 322);
            base.Controls.Add(this.statusLabel);
            base.Controls.Add(this.deleteLinkButton);
            base.Controls.Add(this.addLinkButton);
            base.Controls.Add(this.linkListView);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.deleteSenWordButton);
            base.Controls.Add(this.editSenWordButton);
            base.Controls.Add(this.addSenWordButton);
            base.Controls.Add(this.newSenWordTextBox);
            base.Controls.Add(this.senWordListBox);
            base.Controls.Add(this.label1);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "CustomProtectedPage";
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Reasonable Antiphishing - My protected URLs";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        public CustomProtectedPage(Kernel kernel) {
            this.InitializeComponent();
            this.kernel = kernel;
            this.showSenWords();
        }

        /// <summary>
        /// Lists the senwords of the database, keeping the selection.
        /// </summary>
        internal static void showSenWords(ListBox senWordListBox, DataBase dataBase) {
            // Saved because Clear drops the selection; it is put back only if the word is still
            // listed, so a word no longer in the database ends with no selection.
            object selected = senWordListBox.SelectedItem;
            senWordListBox.Items.Clear();
            foreach (string senWord in dataBase.sen_word_url_list.Keys) {
                senWordListBox.Items.Add(senWord);
            }
            if (selected != null && senWordListBox.Items.Contains(selected)) {
                senWordListBox.SelectedItem = selected;
            }
        }

        /// <summary>
        /// Lists the links of the senword with their similarity (100 less the distance), less the
        /// "unassigned" placeholder.
        /// </summary>
        internal static void showLinks(ListView linkListView, DataBase dataBase, object senWord) {
            // Cleared first, so a null or unknown word leaves the list empty; the null check also
            // keeps a null key away from the SortedList indexer.
            linkListView.Items.Clear();
            ProtectedURLSet purlSet = senWord == null ? null : dataBase.sen_word_url_list[senWord] as ProtectedURLSet;
            if (purlSet != null) {
                foreach (ProtectedURL purl in purlSet.Values) {
                    // Skips the row that DataBase stores for a word with no links, in any letter
                    // case.
                    if (!purl.URL.ToLower().Equals("unassigned")) {
                        // A distance of 20, for example, shows as 80%.
                        linkListView.Items.Add(new ListViewItem(new string[] { purl.URL, (100 - purl.distance) + "%" }));
                    }
                }
            }
        }

        private void showSenWords() {
            // Reads getLatestCustomProtectedDataBase, while the selection handler below reads
            // getCustomProtectedDataBase.
            DataBase dataBase = this.kernel.localDB.getLatestCustomProtectedDataBase();
            showSenWords(this.senWordListBox, dataBase);
            showLinks(this.linkListView, dataBase, this.senWordListBox.SelectedItem);
            this.statusLabel.Text = "Protected URLs visited: " + this.kernel.localDB.urlMon;
        }

        private void senWordListBox_SelectedIndexChanged(object sender, EventArgs e) {
            showLinks(this.linkListView, this.kernel.localDB.getCustomProtectedDataBase(), this.senWordListBox.SelectedItem);
        }

        /// <summary>
        /// The selected senword, or null after asking the user to select one.
        /// </summary>
        private string selectedSenWord() {
            if (this.senWordListBox.SelectedItem == null) {
                MessageBox.Show("Please select a sensitive word");
                return null;
            }
            return (string) this.senWordListBox.SelectedItem;
        }

        private void addSenWordButton_Click(object sender, EventArgs e) {
            // Trimmed and lower-cased before the checks, so " Bank " is added as "bank" and
            // whitespace alone counts as empty.
            string newSenWord = this.newSenWordTextBox.Text.Trim().ToLower();
            if (newSenWord.Equals(string.Empty)) {
                MessageBox.Show("Please enter a sensitive word");
            } else if (!this.kernel.localDB.addCustomizedSenword(newSenWord)) {
                MessageBox.Show(newSenWord + " is already existed");
            } else {
                // The text box is cleared only on success, so a rejected word stays in it for
                // editing.
                this.newSenWordTextBox.Text = string.Empty;
                this.showSenWords();
                // Selecting after the redraw fires the selection handler, which lists the new
                // word's links.
                this.senWordListBox.SelectedItem = newSenWord;
            }
        }

        private void editSenWordButton_Click(object sender, EventArgs e) {
            string senWord = this.selectedSenWord();
            if (senWord != null) {
                EditSenWordForm form = new EditSenWordForm(this.kernel, senWord, this.senWordListBox);
                // Subscribed before Show. The form is non-modal, and the handler renames the word
                // the event names, not whatever is selected here when it fires.
                form.onUpdateSenWord += new EditSenWordForm.onUpdateSenWordEventHandler(this.editSenWordForm_onUpdateSenWord);
                form.Show();
            }
        }

        private void editSenWordForm_onUpdateSenWord(string oriSenWord, string newSenWord) {
            // The list is redrawn and the new name selected only when localDB accepts the rename.
            if (this.kernel.localDB.updateCustomizedSendword(oriSenWord, newSenWord)) {
                this.showSenWords();
                this.senWordListBox.SelectedItem = newSenWord;
            }
        }

        private void deleteSenWordButton_Click(object sender, EventArgs e) {
            string senWord = this.selectedSenWord();
            if (senWord != null) {
                this.kernel.localDB.deleteCustomizedSenword(senWord);
                // If the word is no longer in the database, the redraw leaves nothing selected and
                // the link list empty.
                this.showSenWords();
            }
        }

        private void addLinkButton_Click(object sender, EventArgs e) {
            string senWord = this.selectedSenWord();
            if (senWord != null) {
                AddProtectedLinkForm form = new AddProtectedLinkForm(senWord, this.kernel);
                form.onAddPURLEvent += new AddProtectedLinkForm.onAddPURLEventHandler(this.addProtectedLinkForm_onAddPURLEvent);
                form.Show();
            }
        }

        private void addProtectedLinkForm_onAddPURLEvent(string senWord, string newPURL, int threshold) {
            // The protocol is removed before storing, as Kernel does when it calls
            // isLinkProtectedAlready.
            this.kernel.localDB.addCustomizedProtectedLink(senWord, NativeCallUtilities.RemoveProtocol(newPURL), threshold);
            // The redraw keeps the selected word, so its link list is read again after the
            // addition.
            this.showSenWords();
        }

        private void deleteLinkButton_Click(object sender, EventArgs e) {
            string senWord = this.selectedSenWord();
            if (senWord == null) {
                return;
            }
            if (this.linkListView.SelectedItems.Count == 0) {
                MessageBox.Show("Please select a protected link");
            } else {
                // MultiSelect is off, so the first selected item is the only one; its Text is the
                // Link column as stored.
                this.kernel.localDB.deleteCustomizedProtectedLink(senWord, this.linkListView.SelectedItems[0].Text);
                this.showSenWords();
            }
        }
    }
}
