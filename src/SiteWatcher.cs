/*
 * Implements a horizontal browser and taskbar toolbar band built around an anti-phishing Kernel.
 * Once the band is sited in the browser, the URL of every completed document is handed to the
 * Kernel for validation. The Kernel reports progress and verdicts through events, which the
 * constructor marshals onto the band's thread. Their handlers recolour one drop-down status button
 * (green tick for safe, yellow exclamation while validating, red cross on an alarm, black when
 * disabled) and drive a progress bar. The drop-down menu either opens management windows that
 * share the Kernel, replacing any copy already open, or navigates the browser to site pages, and a
 * search box sends the browser to a query URL after logging the term through the Kernel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using BandObjectsLib;
using System.Diagnostics;


namespace SiteWatcher
{
    /// <summary>
    /// The fixed Guid is the COM class identity the band is registered under, so changing it makes
    /// the host see a different band; the BandObject attribute supplies the title and the places
    /// the band may appear.
    /// </summary>
    [Guid("AE07101B-46D4-4a98-AF68-0333EA26E113")]
    [BandObject("Reasonable Antiphishing 2.0", BandObjectStyle.Horizontal | BandObjectStyle.ExplorerToolbar | BandObjectStyle.TaskbarToolBar, HelpText = "Reasonable SiteWatcher 2.0 Beta")]
    public class SiteWatcher : BandObject
    {
        private ToolStrip toolStrip1;
        private ToolStripDropDownButton toolStripDropDownButton1;
        private ToolStripMenuItem customProtectionToolStripMenuItem;
        private ToolStripMenuItem autoProtectionToolStripMenuItem;
        private ToolStripMenuItem detectedPhishingToolStripMenuItem;
        private ToolStripMenuItem reportPhishingToolStripMenuItem;
        private ToolStripMenuItem upgradeToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem selfWListToolStripMenuItem;
        private ToolStripMenuItem disableToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem getLastVerToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem tellFDToolStripMenuItem;
        private ToolStripMenuItem sendFeedBackToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private BackgroundWorker backgroundWorker;
        private ToolStripMenuItem licenseToolStripMenuItem1;
        private ProgressBar compareProgressBar;

        /// <summary>
        /// Wraps the two handlers that take a single URL string, so they can be passed to Invoke.
        /// </summary>
        public delegate void OutDelegateForOneText(string text);

        /// <summary>
        /// Created once in the constructor and passed to every window this band opens, so all of
        /// them read and change the same protection state.
        /// </summary>
        public Kernel swKernel;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Each window field holds the most recent instance of its window, so a menu click can
        /// close that instance before opening a fresh one; at most one of each kind stays open
        /// through these handlers.
        /// </summary>
        private CustomProtectedPage cpForm;

        private AutoProtectedPage apForm;

        private DetectedPhishingForm dpForm;

        private SelfDefWhiteListForm sdwForm;

        private LicenseForm liForm;

        private ReportPhishingForm rpForm;

        private SoftAlarmForm saForm;

        private AboutUsForm auForm;

        private ToolStripMenuItem homepageToolStripMenuItem;

        private ToolStripSeparator toolStripSeparator5;

        private ToolStripButton searchButton;

        private ToolStripTextBox searchTextBox;

        /// <summary>
        /// Holds the status button's text colour while its drop-down is open, written on opening
        /// and read back on closing.
        /// </summary>
        private Color foreColorRam;

        private ToolStripButton toolStripButton1;

        /// <summary>
        /// True only between a mouse-down and the next mouse-up or mouse-leave on the resize
        /// button; mouse moves change the search box only while it is set.
        /// </summary>
        public bool resize = false;

        /// <summary>
        /// X position of the mouse-down, the origin from which each mouse move measures its
        /// horizontal drag.
        /// </summary>
        public int mouseOriX;

        public SiteWatcher() : base()
        {
            // Must run first, because the subscriptions below and the disabled-state branch both
            // use controls that InitializeComponent creates.
            InitializeComponent();
            swKernel = new Kernel();
            // The Kernel raises its events on its worker thread; the handlers run on the toolbar's.
            swKernel.onShowStrictAlarmEvent += (protectURL, suspectedURL) => this.Invoke(new Kernel.onShowStrictAlarmEventHandler(this.swKernel_onShowStrictAlarmEvent), protectURL, suspectedURL);
            swKernel.onShowSoftAlarmEvent += (protectedURL, suspectedURL, distance) => this.Invoke(new Kernel.onShowSoftAlarmEventHandler(this.swKernel_onShowSoftAlarmEvent), protectedURL, suspectedURL, distance);
            swKernel.onValidatedSafeEvent += suspectedURL => this.Invoke(new OutDelegateForOneText(this.swKernel_onValidatedSafeEvent), suspectedURL);
            swKernel.onValidatingEvent += suspectedURL => this.Invoke(new OutDelegateForOneText(this.swKernel_onValidatingEvent), suspectedURL);
            swKernel.onValidatingPercentageEvent += percentage => this.Invoke(new Kernel.onValidatingPercentageEventHandler(this.swKernel_onValidatingPercentageEvent), percentage);
            // Starts the button in the same black, gray, "Enable System" look that the disable
            // handler sets, so a Kernel that is already disabled shows it on load; otherwise the
            // designer's green tick stays.
            if (!swKernel.isEnabled())
            {
                disableToolStripMenuItem.Text = "Enable System";
                this.toolStripDropDownButton1.Image = global::SiteWatcher.ImageResources.disable2;
                this.toolStripDropDownButton1.BackColor = Color.Black;
                this.toolStripDropDownButton1.ForeColor = Color.Gray;
            }
        }

        public override void SetSite(object pUnkSite)
        {
            // Explorer is only available after the base class has taken the site, so the
            // subscription below has to come after this call.
            base.SetSite(pUnkSite);
            if (Explorer != null)
            {
                // Each completed document sends its URL to the Kernel, which starts validation and
                // later raises the status events that are marshalled in the constructor.
                Explorer.DocumentComplete += (object pDisp, ref object URL) => swKernel.validateURL(URL.ToString());
            }
        }

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, uint Msg, uint wParam, int lParam);

        /// <summary>
        /// TranslateMessage and DispatchMessage are the pair TranslateAcceleratorIO uses to hand
        /// keyboard messages on.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int TranslateMessage(ref MSG lpMsg);

        [DllImport("user32")]
        private static extern bool DispatchMessage(ref MSG msg);

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SiteWatcher));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
            this.customProtectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.autoProtectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selfWListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.detectedPhishingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.reportPhishingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.getLastVerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.licenseToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.upgradeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tellFDToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sendFeedBackToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.homepageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.searchTextBox = new System.Windows.Forms.ToolStripTextBox();
            this.searchButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.compareProgressBar = new System.Windows.Forms.ProgressBar();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.AccessibleRole = AccessibleRole.ToolBar;
            this.toolStrip1.Dock = DockStyle.None;
            this.toolStrip1.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.ImageScalingSize = new Size(20, 20);
            this.toolStrip1.Items.AddRange(new ToolStripItem[] { this.toolStripDropDownButton1, this.toolStripSeparator5, this.searchTextBox, this.searchButton, this.toolStripButton1 }); this.toolStrip1.Location = new Point(0, 0); this.toolStrip1.Name = "toolStrip1"; this.toolStrip1.Size = new Size(375, 27); this.toolStrip1.TabIndex = 0; this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripDropDownButton1
            // 
            this.toolStripDropDownButton1.BackColor = Color.ForestGreen;
            this.toolStripDropDownButton1.DropDownItems.AddRange(new ToolStripItem[] {
            this.customProtectionToolStripMenuItem,
            this.autoProtectionToolStripMenuItem,
            this.selfWListToolStripMenuItem, this.toolStripSeparator1, this.detectedPhishingToolStripMenuItem, this.disableToolStripMenuItem, this.reportPhishingToolStripMenuItem, this.toolStripSeparator2, this.getLastVerToolStripMenuItem, this.licenseToolStripMenuItem1, this.upgradeToolStripMenuItem, this.toolStripSeparator3, this.tellFDToolStripMenuItem, this.sendFeedBackToolStripMenuItem, this.toolStripSeparator4, this.helpToolStripMenuItem, this.homepageToolStripMenuItem, this.aboutToolStripMenuItem }); this.toolStripDropDownButton1.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0))); this.toolStripDropDownButton1.Image = global::SiteWatcher.ImageResources.tick2; this.toolStripDropDownButton1.ImageTransparentColor = Color.Magenta; this.toolStripDropDownButton1.Name = "toolStripDropDownButton1"; this.toolStripDropDownButton1.Overflow = ToolStripItemOverflow.Never; this.toolStripDropDownButton1.RightToLeft = RightToLeft.No; this.toolStripDropDownButton1.Size = new Size(163, 24); this.toolStripDropDownButton1.Text = "Reasonable Anti-phishing";
            this.toolStripDropDownButton1.ToolTipText = "Reasonable Anti-phishing";
            this.toolStripDropDownButton1.DropDownClosed += new System.EventHandler(this.toolStripDropDownButton1_DropDownClosed);
            this.toolStripDropDownButton1.DropDownOpening += new System.EventHandler(this.toolStripDropDownButton1_DropDownOpening);
            // 
            // customProtectionToolStripMenuItem
            // 
            this.customProtectionToolStripMenuItem.BackColor = System.Drawing.SystemColors.Control;
            this.customProtectionToolStripMenuItem.Name = "customProtectionToolStripMenuItem";
            this.customProtectionToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.customProtectionToolStripMenuItem.Text = "My protected URLs";
            this.customProtectionToolStripMenuItem.Click += new System.EventHandler(this.customProtectionToolStripMenuItem_Click);
            // 
            // autoProtectionToolStripMenuItem
            // 
            this.autoProtectionToolStripMenuItem.Name = "autoProtectionToolStripMenuItem";
            this.autoProtectionToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.autoProtectionToolStripMenuItem.Text = "Auto-protected URLs";
            this.autoProtectionToolStripMenuItem.Click += new System.EventHandler(this.autoProtectionToolStripMenuItem_Click);
            // 
            // selfWListToolStripMenuItem
            // 
            this.selfWListToolStripMenuItem.Name = "selfWListToolStripMenuItem";
            this.selfWListToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.selfWListToolStripMenuItem.Text = "Do not warn list";
            this.selfWListToolStripMenuItem.Click += new System.EventHandler(this.selfWListToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(173, 6);
            // 
            // detectedPhishingToolStripMenuItem
            // 
            this.detectedPhishingToolStripMenuItem.Name = "detectedPhishingToolStripMenuItem";
            this.detectedPhishingToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.detectedPhishingToolStripMenuItem.Text = "Detected Phishing";
            this.detectedPhishingToolStripMenuItem.Click += new System.EventHandler(this.detectedPhishingToolStripMenuItem_Click);
            // 
            // disableToolStripMenuItem
            // 
            this.disableToolStripMenuItem.Name = "disableToolStripMenuItem";
            this.disableToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.disableToolStripMenuItem.Text = "Disable System";
            this.disableToolStripMenuItem.Click += new System.EventHandler(this.disableToolStripMenuItem_Click);
            // 
            // reportPhishingToolStripMenuItem
            // 
            this.reportPhishingToolStripMenuItem.Name = "reportPhishingToolStripMenuItem";
            this.reportPhishingToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.reportPhishingToolStripMenuItem.Text = "Report Phishing";
            this.reportPhishingToolStripMenuItem.Click += new System.EventHandler(this.reportPhishingToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(173, 6);
            // 
            // getLastVerToolStripMenuItem
            // 
            this.getLastVerToolStripMenuItem.Name = "getLastVerToolStripMenuItem";
            this.getLastVerToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.getLastVerToolStripMenuItem.Text = "Get Latest Version";
            this.getLastVerToolStripMenuItem.Click += new System.EventHandler(this.getLastVerToolStripMenuItem_Click);
            // 
            // licenseToolStripMenuItem1
            // 
            this.licenseToolStripMenuItem1.Name = "licenseToolStripMenuItem1";
            this.licenseToolStripMenuItem1.Size = new System.Drawing.Size(176, 22);
            this.licenseToolStripMenuItem1.Text = "License";
            this.licenseToolStripMenuItem1.Click += new System.EventHandler(this.licenseToolStripMenuItem1_Click);
            // 
            // upgradeToolStripMenuItem
            // 
            this.upgradeToolStripMenuItem.Name = "upgradeToolStripMenuItem";
            this.upgradeToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.upgradeToolStripMenuItem.Text = "Donate, get license";
            this.upgradeToolStripMenuItem.Click += new System.EventHandler(this.upgradeToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(173, 6);
            this.toolStripSeparator3.Visible = false;
            // 
            // tellFDToolStripMenuItem
            // 
            this.tellFDToolStripMenuItem.Name = "tellFDToolStripMenuItem";
            this.tellFDToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.tellFDToolStripMenuItem.Text = "Tell my Friends";
            this.tellFDToolStripMenuItem.Click += new System.EventHandler(this.tellFDToolStripMenuItem_Click);
            // 
            // sendFeedBackToolStripMenuItem
            // 
            this.sendFeedBackToolStripMenuItem.Name = "sendFeedBackToolStripMenuItem";
            this.sendFeedBackToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.sendFeedBackToolStripMenuItem.Text = "Send Feedback";
            this.sendFeedBackToolStripMenuItem.Visible = false;
            this.sendFeedBackToolStripMenuItem.Click += new System.EventHandler(this.sendFeedBackToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(173, 6);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.helpToolStripMenuItem.Text = "Help";
            this.helpToolStripMenuItem.Click += new System.EventHandler(this.helpToolStripMenuItem_Click);
            // 
            // homepageToolStripMenuItem
            // 
            this.homepageToolStripMenuItem.Name = "homepageToolStripMenuItem";
            this.homepageToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.homepageToolStripMenuItem.Text = "Homepage";
            this.homepageToolStripMenuItem.Click += new System.EventHandler(this.homepageToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Overflow = ToolStripItemOverflow.Never;
            this.toolStripSeparator5.Size = new Size(6, 27);
            // 
            // searchTextBox
            // 
            this.searchTextBox.BackColor = System.Drawing.SystemColors.InactiveBorder;
            this.searchTextBox.BorderStyle = BorderStyle.FixedSingle;
            this.searchTextBox.Name = "searchTextBox";
            this.searchTextBox.Overflow = ToolStripItemOverflow.Never;
            this.searchTextBox.TextBox.MinimumSize = new Size(150, 0); // Mono lays a ToolStripTextBox out at its text's width
            this.searchTextBox.Size = new Size(150, 27);
            this.searchTextBox.KeyDown += new KeyEventHandler(this.searchTextBox_KeyDown);
            this.searchTextBox.KeyPress += new KeyPressEventHandler(this.textBoxSearch_KeyPress);
            // 
            // searchButton
            // 
            this.searchButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.searchButton.Font = new Font("Arial Unicode MS", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(136)));
            this.searchButton.ForeColor = Color.Black;
            this.searchButton.Image = (Image)resources.GetObject("searchButton.Image");
            this.searchButton.ImageScaling = ToolStripItemImageScaling.None;
            this.searchButton.ImageTransparentColor = Color.Magenta;
            this.searchButton.Name = "searchButton";
            this.searchButton.Overflow = ToolStripItemOverflow.Never;
            this.searchButton.Size = new Size(51, 24);
            this.searchButton.Text = "Search";
            this.searchButton.TextImageRelation = TextImageRelation.TextAboveImage;
            this.searchButton.Click += new System.EventHandler(this.searchButton_Click);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButton1.Image = (Image)resources.GetObject("toolStripButton1.Image");
            this.toolStripButton1.ImageTransparentColor = Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new Size(24, 24);
            this.toolStripButton1.Text = "toolStripButton1";
            this.toolStripButton1.Visible = false;
            this.toolStripButton1.MouseUp += new MouseEventHandler(this.resizeToolStripSeparator_MouseUp);
            this.toolStripButton1.MouseDown += new MouseEventHandler(this.resizeToolStripSeparator_MouseDown);
            this.toolStripButton1.MouseMove += new MouseEventHandler(this.resizeToolStripSeparator_MouseMove);
            this.toolStripButton1.MouseLeave += new EventHandler(this.resizeToolStripSeparator_MouseLeave);
            this.toolStripButton1.MouseEnter += new EventHandler(this.resizeToolStripSeparator_MouseEnter);
            //
            // compareProgressBar
            //
            this.compareProgressBar.Location = new System.Drawing.Point(-3, 11);
            this.compareProgressBar.Name = "compareProgressBar";
            this.compareProgressBar.Size = new System.Drawing.Size(158, 23);
            this.compareProgressBar.Step = 5;
            this.compareProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.compareProgressBar.TabIndex = 1;
            //
            // SiteWatcher
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.InactiveBorder;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.compareProgressBar);
            this.ForeColor = System.Drawing.Color.White;
            this.IntegralSize = new Size(375, 31);
            this.MaxSize = new Size(375, 31);
            this.MinSize = new Size(375, 31);
            this.Name = "SiteWatcher";
            this.Size = new Size(375, 31);
            this.Title = "";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Closes the previous copy if there is one, then opens a new window bound to the shared
        /// Kernel; the other window handlers follow the same close-then-recreate order.
        /// </summary>
        private void customProtectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (cpForm != null)
            {
                cpForm.Close();
            }
            cpForm = new CustomProtectedPage(swKernel);
            cpForm.Visible = true;
        }

        private void autoProtectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (apForm != null)
            {
                apForm.Close();
            }
            apForm = new AutoProtectedPage(swKernel);
            apForm.Visible = true;
        }

        private void detectedPhishingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (dpForm != null)
            {
                dpForm.Close();
            }
            dpForm = new DetectedPhishingForm(swKernel);
            dpForm.Visible = true;
        }

        /// <summary>
        /// Toggles the Kernel and keeps the menu text and button look in step with it; the menu
        /// text always names the action that the next click will take.
        /// </summary>
        private void disableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (swKernel.isEnabled())
            {
                swKernel.disableSystem();
                disableToolStripMenuItem.Text = "Enable System";
                this.toolStripDropDownButton1.Image = global::SiteWatcher.ImageResources.disable2;
                this.toolStripDropDownButton1.BackColor = Color.Black;
                this.toolStripDropDownButton1.ForeColor = Color.Gray;
            }
            else
            {
                swKernel.enableSystem();
                disableToolStripMenuItem.Text = "Disable System";
                // Re-enabling shows the yellow validating look rather than the green tick; it
                // stays until the Kernel raises its next verdict event.
                this.toolStripDropDownButton1.Image = global::SiteWatcher.ImageResources.exclamation2;
                this.toolStripDropDownButton1.BackColor = Color.Yellow;
                this.toolStripDropDownButton1.ForeColor = Color.Black;
            }
        }

        private void selfWListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sdwForm != null)
            {
                sdwForm.Close();
            }
            sdwForm = new SelfDefWhiteListForm(swKernel);
            sdwForm.Visible = true;
        }

        private void reportPhishingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (rpForm != null)
            {
                rpForm.Close();
            }
            rpForm = new ReportPhishingForm(swKernel);
            rpForm.Visible = true;
        }

        private void getLastVerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // When the Kernel reports a newer version, the user is asked, and only a Yes answer
            // leads to navigation or a download.
            if (swKernel.isLatestVersion())
            {
                MessageBox.Show("You have already installed the latest version.");
            }
            else
            {
                if (MessageBox.Show("New version of Reasonable Antiphishing is released, do you want to install it now?", "Reasonable Antiphishing - new version released", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // Navigate takes its optional arguments by reference, so Null fills the frame,
                    // post-data and header positions and target goes in the flags position.
                    object Null = null;
                    object target = 32;
                    if (Explorer != null)
                    {
                        Explorer.Navigate("http://antiphishing.example/Download.aspx", ref target, ref Null, ref Null, ref Null);
                    }
                    // Started through the shell whether or not Explorer is available, so the
                    // installer address opens even when the browser navigation above is skipped.
                    Process.Start("http://antiphishing.example/uploads/reasonableantiphishing.exe");
                }
            }
        }

        /// <summary>
        /// Unlike help and homepage, this handler does nothing at all when Explorer is null.
        /// </summary>
        private void upgradeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            object Null = null;
            object target = 32;
            if (Explorer != null)
            {
                Explorer.Navigate("http://antiphishing.example/donate.aspx", ref target, ref Null, ref Null, ref Null);
            }
        }

        private void licenseToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (liForm != null)
            {
                liForm.Close();
            }
            liForm = new LicenseForm(swKernel);
            liForm.Show();
        }

        private void tellFDToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Process.Start("http://antiphishing.example/TellFriends.aspx");
        }

        private void sendFeedBackToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void helpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            object Null = null;
            object target = 32;
            if (Explorer != null)
            {
                Explorer.Navigate("http://antiphishing.example/Help/help.htm", ref target, ref Null, ref Null, ref Null);
            }
            else
            {
                MessageBox.Show("Explorer = null");
            }
        }

        /// <summary>
        /// The About window receives only the version string from the Kernel's local database, not
        /// the Kernel.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (auForm != null)
            {
                auForm.Close();
            }
            auForm = new AboutUsForm(swKernel.localDB.systemVersion);
            auForm.Show();
        }

        /// <summary>
        /// A strict alarm only turns the button red with a cross; it opens no window.
        /// </summary>
        private void swKernel_onShowStrictAlarmEvent(string protectURL, string suspectedURL)
        {
            this.toolStripDropDownButton1.Image = global::SiteWatcher.ImageResources.cross2;
            this.toolStripDropDownButton1.BackColor = Color.Red;
            this.toolStripDropDownButton1.ForeColor = Color.White;
            this.Refresh();
        }

        private void swKernel_onShowSoftAlarmEvent(string protectedURL, string suspectedURL, int distance)
        {
            this.toolStripDropDownButton1.Image = global::SiteWatcher.ImageResources.cross2;
            this.toolStripDropDownButton1.BackColor = Color.Red;
            this.toolStripDropDownButton1.ForeColor = Color.White;
            // Refresh repaints at once, before the synchronous Invoke returns control to the
            // Kernel's thread.
            this.Refresh();
            if (saForm != null)
            {
                saForm.Close();
            }
            // A soft alarm also opens a window about the suspected URL, closing any earlier one
            // first.
            saForm = new SoftAlarmForm(swKernel, suspectedURL);
            // If the user marks the site as trusted in that window, the handler below resets the
            // button to green.
            saForm.onAddTrustedEvent += new SoftAlarmForm.onAddTrustedEventHandler(this.saForm_onAddTrustedEvent);
            saForm.Show();
        }

        /// <summary>
        /// Restores the same safe look as a safe verdict from the Kernel.
        /// </summary>
        private void saForm_onAddTrustedEvent()
        {
            toolStripDropDownButton1.Image = global::SiteWatcher.ImageResources.tick2;
            this.toolStripDropDownButton1.BackColor = Color.ForestGreen;
            this.toolStripDropDownButton1.ForeColor = Color.White;
            this.Refresh();
        }

        private void swKernel_onValidatedSafeEvent(string suspectedURL)
        {
            toolStripDropDownButton1.Image = global::SiteWatcher.ImageResources.tick2;
            this.toolStripDropDownButton1.BackColor = Color.ForestGreen;
            this.toolStripDropDownButton1.ForeColor = Color.White;
            this.Refresh();
        }

        private void swKernel_onValidatingEvent(string suspectedURL)
        {
            toolStripDropDownButton1.Image = global::SiteWatcher.ImageResources.exclamation2;
            this.toolStripDropDownButton1.BackColor = Color.Yellow;
            this.toolStripDropDownButton1.ForeColor = Color.Black;
            this.Refresh();
        }

        private void swKernel_onValidatingPercentageEvent(int percentage)
        {
            // The value must lie between the bar's Minimum and Maximum, which keep their defaults
            // of 0 and 100; a percentage outside that range makes the setter throw.
            compareProgressBar.Value = percentage;
        }

        private void toolStripDropDownButton1_DropDownOpening(object sender, EventArgs e)
        {
            // Saves the current colour and switches to black while the menu is open; the colour is
            // saved here so that the closing handler can put back whatever status colour was
            // showing.
            foreColorRam = toolStripDropDownButton1.ForeColor;
            toolStripDropDownButton1.ForeColor = Color.Black;
        }

        private void toolStripDropDownButton1_DropDownClosed(object sender, EventArgs e)
        {
            // If this ran without a prior opening event, foreColorRam would still hold
            // Color.Empty.
            toolStripDropDownButton1.ForeColor = foreColorRam;
        }

        private void homepageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            object Null = null;
            object target = 32;
            if (Explorer != null)
            {
                Explorer.Navigate("http://antiphishing.example", ref target, ref Null, ref Null, ref Null);
            }
            else
            {
                MessageBox.Show("Explorer = null");
            }
        }

        private void searchButton_Click(object sender, EventArgs e)
        {
            object Null = null;
            object target = 32;
            // Encodes the raw text so that spaces and '&' do not break the query string, for
            // example "a&b c" becomes "a%26b+c".
            string searchStr = System.Web.HttpUtility.UrlEncode(searchTextBox.Text);
            string url = "http://www.google.com/custom?q=" + searchStr + "&client=pub-XXXXXXXXXXXXXXXX&forid=1&channel=XXXXXXXXXX&ie=UTF-8&oe=ISO-8859-1&cof=GALT%3A%23008000%3BGL%3A1%3BDIV%3A%23336699%3BVLC%3A663399%3BAH%3Acenter%3BBGC%3AFFFFFF%3BLBGC%3A336699%3BALC%3A0000FF%3BLC%3A0000FF%3BT%3A000000%3BGFNT%3A0000FF%3BGIMP%3A0000FF%3BLH%3A43%3BLW%3A40%3BL%3Ahttp%3A%2F%2Fantiphishing.example%2FImages%2FLogo.gif%3BS%3Ahttp%3A%2F%2Fantiphishing.example%3BLP%3A1%3BFORID%3A1&hl=en ";
            if (Explorer != null)
            {
                // The term is logged only when navigation can happen, and before it.
                swKernel.logSearchKeyWord(searchTextBox.Text);
                Explorer.Navigate(url, ref target, ref Null, ref Null, ref Null);
            }
            else
            {
                MessageBox.Show("Explorer = null");
            }

        }

        private void searchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyData has to equal Return exactly, so Enter with Shift or Ctrl held does not
            // search; this branch repeats the search button's steps.
            if (e.KeyData == Keys.Return)
            {
                object Null = null;
                object target = 32;
                string searchStr = System.Web.HttpUtility.UrlEncode(searchTextBox.Text);
                string url = "http://www.google.com/custom?q=" + searchStr + "&client=pub-XXXXXXXXXXXXXXXX&forid=1&channel=XXXXXXXXXX&ie=UTF-8&oe=ISO-8859-1&cof=GALT%3A%23008000%3BGL%3A1%3BDIV%3A%23336699%3BVLC%3A663399%3BAH%3Acenter%3BBGC%3AFFFFFF%3BLBGC%3A336699%3BALC%3A0000FF%3BLC%3A0000FF%3BT%3A000000%3BGFNT%3A0000FF%3BGIMP%3A0000FF%3BLH%3A43%3BLW%3A40%3BL%3Ahttp%3A%2F%2Fantiphishing.example%2FImages%2FLogo.gif%3BS%3Ahttp%3A%2F%2Fantiphishing.example%3BLP%3A1%3BFORID%3A1&hl=en ";
                if (Explorer != null)
                {
                    swKernel.logSearchKeyWord(searchTextBox.Text);
                    Explorer.Navigate(url, ref target, ref Null, ref Null, ref Null);
                }
                else
                {
                    MessageBox.Show("Explorer = null");
                }
            }
        }

        private void textBoxSearch_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Every key press in the search box is passed on to the band's own OnGotFocus, with
            // the key arguments as its EventArgs.
            OnGotFocus(e);
        }

        /// <summary>
        /// Passes every message, keys included, through TranslateMessage, which makes character
        /// messages from key strokes, and DispatchMessage, so typing reaches the focused search
        /// box; returning 0 (S_OK) reports the message as handled.
        /// </summary>
        public override int TranslateAcceleratorIO(ref MSG msg)
        {
            TranslateMessage(ref msg);
            DispatchMessage(ref msg);
            return 0;
        }

        private void resizeToolStripSeparator_MouseEnter(object sender, EventArgs e)
        {
            this.Cursor = System.Windows.Forms.Cursors.SizeWE;
        }

        private void resizeToolStripSeparator_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = System.Windows.Forms.Cursors.Arrow;
            resize = false;
        }

        private void resizeToolStripSeparator_MouseDown(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Forms.Cursors.Cross;
            resize = true;
            mouseOriX = e.X;
        }

        private void resizeToolStripSeparator_MouseMove(object sender, MouseEventArgs e)
        {
            if (resize)
            {
                int searchSize = searchTextBox.Size.Width;
                // Adds the drag distance to the current width, for example width 150, origin 10
                // and mouse at 40 give 180.
                int newSize = searchSize + e.X - mouseOriX;
                // Because the difference is an integer, this holds only when it is exactly 0, and
                // then the box still grows by one pixel.
                if((e.X - mouseOriX) < 1 && (e.X - mouseOriX) >= 0)
                {
                    newSize=searchSize+1;
                }
                // The search box is never narrowed below 100 pixels.
                if(newSize<100){
                    newSize=100;
                }

                // Refuses any width that would leave less than 250 pixels of the band for the
                // other items, keeping the old width; a band 600 wide allows at most 350.
                if(this.Size.Width-250 < newSize)
                {
                    newSize=searchSize;
                }
                // Height is fixed at 22 whatever the drag.
                searchTextBox.Size=new System.Drawing.Size(newSize,22);
                this.Refresh();
            }
        }

        private void resizeToolStripSeparator_MouseUp(object sender, MouseEventArgs e)
        {
            resize = false;
        }

        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            if (searchTextBox.Size.Width < 200 && this.Size.Width > 520)
            {
                searchTextBox.Size = new System.Drawing.Size(searchTextBox.Size.Width + 200, 22);
            }
            else if (searchTextBox.Size.Width > 200)
            {
                searchTextBox.Size = new System.Drawing.Size(searchTextBox.Size.Width - 200, 22);
            }
        }

        private void toolStrip1_MouseEnter(object sender, EventArgs e)
        {
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
        }

        private void SiteWatcher_SizeChanged(object sender, EventArgs e)
        {
            searchTextBox.Size = new System.Drawing.Size(this.Size.Width - (this.MinSize.Width - 150), 22);
            this.Refresh();
        }

    }
}
