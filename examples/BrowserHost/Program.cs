// Does the browser's part for the SiteWatcher toolbar, which a browser can't load here: a window
// with an address box and a Go button, the toolbar across its top, and a WebBrowserClass (the
// browser's stand-in from stubs/BandObjectsLib) handed to the toolbar through SetSite.
using System;
using System.Drawing;
using System.Windows.Forms;
using SHDocVw;

namespace BrowserHost
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            // As a browser does, a failing toolbar command is reported and the window stays.
            Application.ThreadException += (sender, e) => MessageBox.Show(e.Exception.Message, "Browser - SiteWatcher");
            var browser = new WebBrowserClass();
            var toolbar = new global::SiteWatcher.SiteWatcher { Dock = DockStyle.Top };
            var address = new TextBox { Dock = DockStyle.Fill };
            var go = new Button { Text = "Go", Dock = DockStyle.Right, Width = 60 };
            var addressBar = new Panel { Dock = DockStyle.Top, Height = 26 };
            addressBar.Controls.Add(address);
            addressBar.Controls.Add(go);
            var window = new Form { Text = "Browser - SiteWatcher", ClientSize = new Size(640, 120), AcceptButton = go };
            window.Controls.Add(addressBar);
            window.Controls.Add(toolbar);

            toolbar.SetSite(browser);
            browser.DocumentComplete += (object pDisp, ref object URL) => address.Text = browser.LocationURL;
            go.Click += (sender, e) =>
            {
                object none = null;
                browser.Navigate(address.Text, ref none, ref none, ref none, ref none);
            };
            Application.Run(window);
        }
    }
}
