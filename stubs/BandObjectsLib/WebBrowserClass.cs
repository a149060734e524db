// Stand-in for the browser's band-object host library: the browser object that the host hands
// to a band. It loads and shows nothing; Navigate only records the address and tells that the
// page is complete, as a browser does once a page is loaded.
namespace SHDocVw
{
    public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object pDisp, ref object URL);

    public class WebBrowserClass
    {
        public string LocationURL { get; private set; }

        public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;

        public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            LocationURL = URL;
            object url = URL;
            DocumentComplete?.Invoke(this, ref url);
        }
    }
}
