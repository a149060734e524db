/*
 * Collects a link and a similarity threshold for one sensitive word and hands them to the
 * subscriber of onAddPURLEvent. The Add handler trims the text and rejects empty input. It also
 * rejects links the kernel reports as already protected for that word. Otherwise it raises the
 * event with the word, the link and the track bar value, then closes. The track bar and the
 * numeric box mirror each other, and both handlers pull any value under
 * kernel.localDB.thresholdMinValue back up to that minimum.
 */
namespace SiteWatcher {
    using System;
    using System.Windows.Forms;

    public class AddProtectedLinkForm : Form {
        private TextBox newPURLTextBox;
        private Button addPURLButton;
        private Button cancelButton;
        private TrackBar thresholdTrackBar;
        private NumericUpDown numericUpDown1;
        private Label label1;
        private Label label2;
        /// <summary>
        /// Invoked directly when Add succeeds, so a handler must be subscribed through
        /// onAddPURLEvent before the user can click Add.
        /// </summary>
        private onAddPURLEventHandler addPURLHandler;
        private string senWord;
        private Kernel kernel;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (!(!disposing || (this.components == null))) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager manager = new System.ComponentModel.ComponentResourceManager(typeof(AddProtectedLinkForm));
            this.newPURLTextBox = new TextBox();
            this.addPURLButton = new Button();
            this.cancelButton = new Button();
            this.thresholdTrackBar = new TrackBar();
            this.numericUpDown1 = new NumericUpDown();
            this.label1 = new Label();
            this.label2 = new Label();
            this.thresholdTrackBar.BeginInit();
            this.numericUpDown1.BeginInit();
            base.SuspendLayout();
            this.newPURLTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.newPURLTextBox.Location = new System.Drawing.Point(0x1d, 0x18);
            this.newPURLTextBox.Name = "newPURLTextBox";
            this.newPURLTextBox.Size = new System.Drawing.Size(0x1c0, 0x16);
            this.newPURLTextBox.TabIndex = 1;
            this.addPURLButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.addPURLButton.Location = new System.Drawing.Point(0x152, 0x73);
            this.addPURLButton.Name = "addPURLButton";
            this.addPURLButton.Size = new System.Drawing.Size(0x4b, 0x17);
            this.addPURLButton.TabIndex = 2;
            this.addPURLButton.Text = "Add";
            this.addPURLButton.UseVisualStyleBackColor = true;
            this.addPURLButton.Click += new System.EventHandler(this.addPURLButton_Click);
            this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(0x1a3, 0x73);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(0x4b, 0x17);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            this.thresholdTrackBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.thresholdTrackBar.Location = new System.Drawing.Point(0x19, 0x45);
            this.thresholdTrackBar.Maximum = 100;
            this.thresholdTrackBar.Minimum = 20;
            this.thresholdTrackBar.Name = "thresholdTrackBar";
            this.thresholdTrackBar.Size = new System.Drawing.Size(0x184, 0x2d);
            this.thresholdTrackBar.TabIndex = 4;
            this.thresholdTrackBar.Value = 40;
            this.thresholdTrackBar.Scroll += new System.EventHandler(this.thresholdTrackBar_Scroll);
            this.numericUpDown1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.numericUpDown1.Location = new System.Drawing.Point(0x1ac, 0x45);
            this.numericUpDown1.Minimum = new decimal(new int[] { 20, 0, 0, 0 });
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new System.Drawing.Size(0x31, 0x16);
            this.numericUpDown1.TabIndex = 5;
            this.numericUpDown1.Value = new decimal(new int[] { 40, 0, 0, 0 });
            this.numericUpDown1.ValueChanged += new System.EventHandler(this.numericUpDown1_ValueChanged);
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 0x36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0x35, 12);
            this.label1.TabIndex = 15;
            this.label1.Text = "Similarity:";
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0x15, 12);
            this.label2.TabIndex = 0x10;
            this.label2.Text = "url:";
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(0x1f7, 150);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.numericUpDown1);
            base.Controls.Add(this.thresholdTrackBar);
            base.Controls.Add(this.cancelButton);
            base.Controls.Add(this.addPURLButton);
            base.Controls.Add(this.newPURLTextBox);
            this.Icon = (System.Drawing.Icon) manager.GetObject("$this.Icon");
            base.Name = "AddProtectedLinkForm";
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Reasonable Antiphishing - Add a new protected link";
            this.thresholdTrackBar.EndInit();
            this.numericUpDown1.EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        public event onAddPURLEventHandler onAddPURLEvent {
            add {
                this.addPURLHandler += value;
            }
            remove {
                this.addPURLHandler -= value;
            }
        }

        public AddProtectedLinkForm(string senWord, Kernel kernel) {
            this.InitializeComponent();
            this.senWord = senWord;
            this.kernel = kernel;
        }

        private void addPURLButton_Click(object sender, EventArgs e) {
            bool b = this.newPURLTextBox.Text.Trim().Equals(string.Empty);
            if (!b) {
                string newPURL = this.newPURLTextBox.Text.Trim();
                // The check is per sensitive word, so the same link can still be added under a
                // different word.
                b = !this.kernel.isLinkProtectedAlready(this.senWord, newPURL);
                if (!b) {
                    MessageBox.Show("This link is protected already.");
                } else {
                    // The threshold sent is the track bar value, which the two sync handlers keep
                    // equal to the numeric box.
                    this.addPURLHandler(this.senWord, newPURL, this.thresholdTrackBar.Value);
                    base.Close();
                }
            } else {
                MessageBox.Show("Please enter a protected link");
            }
        }

        private void cancelButton_Click(object sender, EventArgs e) {
            base.Close();
        }

        private void thresholdTrackBar_Scroll(object sender, EventArgs e) {
            // Setting numericUpDown1.Value here raises its ValueChanged, which writes the same
            // value back to the track bar. For example, with a minimum of 30, dragging to 25
            // leaves both controls at 30.
            if (this.thresholdTrackBar.Value < this.kernel.localDB.thresholdMinValue) {
                this.numericUpDown1.Value = this.kernel.localDB.thresholdMinValue;
                this.thresholdTrackBar.Value = this.kernel.localDB.thresholdMinValue;
            } else {
                this.numericUpDown1.Value = this.thresholdTrackBar.Value;
            }
        }

        private void numericUpDown1_ValueChanged(object sender, EventArgs e) {
            // Assigning the clamped value raises this handler once more, and that second pass
            // takes the else branch.
            if (this.numericUpDown1.Value < this.kernel.localDB.thresholdMinValue) {
                this.numericUpDown1.Value = this.kernel.localDB.thresholdMinValue;
                this.thresholdTrackBar.Value = this.kernel.localDB.thresholdMinValue;
            } else {
                this.thresholdTrackBar.Value = (int) this.numericUpDown1.Value;
            }
        }

        public delegate void onAddPURLEventHandler(string senWord, string newPURL, int threshold);
    }
}
