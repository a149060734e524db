// Stand-in for the browser's band-object host library: the base class of a toolbar that the
// browser loads. The browser hands the band its browser object through SetSite.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SHDocVw;

namespace BandObjectsLib
{
    public class BandObject : UserControl
    {
        public string Title { get; set; }

        public Size MinSize { get; set; }

        public Size MaxSize { get; set; }

        public Size IntegralSize { get; set; }

        /// <summary>The browser that the host handed in through SetSite.</summary>
        public WebBrowserClass Explorer { get; private set; }

        public virtual void SetSite(object pUnkSite)
        {
            Explorer = pUnkSite as WebBrowserClass;
        }

        /// <summary>The host passes keyboard messages to the band; 1 means not handled.</summary>
        public virtual int TranslateAcceleratorIO(ref MSG msg)
        {
            return 1;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MSG
    {
        public IntPtr hwnd;
        public uint message;
        public IntPtr wParam;
        public IntPtr lParam;
        public uint time;
        public int pt_x;
        public int pt_y;
    }

    [Flags]
    public enum BandObjectStyle : uint
    {
        Horizontal = 2,
        ExplorerToolbar = 4,
        TaskbarToolBar = 8
    }

    /// <summary>The name and style under which the host lists the band.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class BandObjectAttribute : Attribute
    {
        public BandObjectAttribute(string name, BandObjectStyle style)
        {
            Name = name;
            Style = style;
        }

        public string Name { get; private set; }

        public BandObjectStyle Style { get; private set; }

        public string HelpText { get; set; }
    }
}
