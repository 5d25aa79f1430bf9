// Stand-in for WPF's System.Windows.SystemParameters (PresentationFramework), which Mono does not
// have. It holds only the two members the library reads, and gives the primary screen's size from
// Windows Forms (under Xvfb, the size of Xvfb's screen).
using System.Windows.Forms;

namespace System.Windows
{
    public static class SystemParameters
    {
        public static double PrimaryScreenWidth
        {
            get { return Screen.PrimaryScreen.Bounds.Width; }
        }

        public static double PrimaryScreenHeight
        {
            get { return Screen.PrimaryScreen.Bounds.Height; }
        }
    }
}
