/*
 * Lets the user replace one sensitive word with a new one and reports the pair to the subscriber
 * of onUpdateSenWord. The new word is trimmed and must not be empty. Once lowercased, it must also
 * be absent from the caller's list box, which this form only reads. If both checks pass, the event
 * is raised with the original word and the lowercased new word, and the form closes.
 */
namespace SiteWatcher {
    using System;
    using System.Windows.Forms;

    public class EditSenWordForm : Form {
        private TextBox oriSenWordTextBox;
        private TextBox newSenWordTextBox;
        private Button updateButton;
        private Button cancelButton;
        private Label label1;
        private Label label2;
        /// <summary>
        /// Invoked directly when Change succeeds, so it must be subscribed through onUpdateSenWord
        /// before the form is used.
        /// </summary>
        private onUpdateSenWordEventHandler updateSenWordHandler;
        private Kernel kernel;
        private string oriSenWord;
        private ListBox senWordListBox;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (!(!disposing || (this.components == null))) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager manager = new System.ComponentModel.ComponentResourceManager(typeof(EditSenWordForm));
            this.oriSenWordTextBox = new TextBox();
            this.newSenWordTextBox = new TextBox();
            this.updateButton = new Button();
            this.cancelButton = new Button();
            this.label1 = new Label();
            this.label2 = new Label();
            base.SuspendLayout();
            this.oriSenWordTextBox.Location = new System.Drawing.Point(0x9b, 0x1c);
            this.oriSenWordTextBox.Name = "oriSenWordTextBox";
            this.oriSenWordTextBox.ReadOnly = true;
            this.oriSenWordTextBox.Size = new System.Drawing.Size(0xf2, 0x16);
            this.oriSenWordTextBox.TabIndex = 0;
            this.newSenWordTextBox.Location = new System.Drawing.Point(0x9b, 70);
            this.newSenWordTextBox.Name = "newSenWordTextBox";
            this.newSenWordTextBox.Size = new System.Drawing.Size(0xf2, 0x16);
            this.newSenWordTextBox.TabIndex = 1;
            this.updateButton.Location = new System.Drawing.Point(0xe7, 0x74);
            this.updateButton.Name = "updateButton";
            this.updateButton.Size = new System.Drawing.Size(0x4b, 0x17);
            this.updateButton.TabIndex = 2;
            this.updateButton.Text = "Change";
            this.updateButton.UseVisualStyleBackColor = true;
            this.updateButton.Click += new System.EventHandler(this.updateButton_Click);
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(0x142, 0x74);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(0x4b, 0x17);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(0x17, 0x1f);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0x76, 12);
            this.label1.TabIndex = 4;
            this.label1.Text = "Original sensitive word :";
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(0x2a, 0x49);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0x65, 12);
            this.label2.TabIndex = 5;
            this.label2.Text = "New sensitive word :";
            base.AcceptButton = this.updateButton;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.CancelButton = this.cancelButton;
            base.ClientSize = new System.Drawing.Size(0x1af, 0x97);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.cancelButton);
            base.Controls.Add(this.updateButton);
            base.Controls.Add(this.newSenWordTextBox);
            base.Controls.Add(this.oriSenWordTextBox);
            this.Icon = (System.Drawing.Icon) manager.GetObject("$this.Icon");
            base.Name = "EditSenWordForm";
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Reasonable Antiphishing - Edit Sensitive Word";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        public event onUpdateSenWordEventHandler onUpdateSenWord {
            add {
                this.updateSenWordHandler += value;
            }
            remove {
                this.updateSenWordHandler -= value;
            }
        }

        public EditSenWordForm(Kernel kernel, string oriSenWord, ListBox senWordListBox) {
            this.InitializeComponent();
            this.kernel = kernel;
            this.oriSenWordTextBox.Text = oriSenWord;
            this.oriSenWord = oriSenWord;
            this.senWordListBox = senWordListBox;
        }

        private void cancelButton_Click(object sender, EventArgs e) {
            base.Close();
        }

        private void updateButton_Click(object sender, EventArgs e) {
            string newSenWord = this.newSenWordTextBox.Text.Trim();
            bool b = newSenWord.Equals(string.Empty);
            if (!b) {
                // Items.Contains compares by string equality, so the word is checked in the lower
                // case in which it is stored.
                b = !this.senWordListBox.Items.Contains(newSenWord.ToLower());
                if (!b) {
                    // Typing the original word again is rejected too, since it is still in the
                    // list. For example, " Bank " is checked as "bank", and the message shows
                    // "Bank" in the case typed.
                    MessageBox.Show(newSenWord + " is already existed");
                } else {
                    newSenWord = newSenWord.ToLower();
                    this.updateSenWordHandler(this.oriSenWord, newSenWord);
                    base.Close();
                }
            } else {
                MessageBox.Show("Please enter a new sensitive word");
            }
        }

        public delegate void onUpdateSenWordEventHandler(string oriSenWord, string newSenWord);
    }
}
