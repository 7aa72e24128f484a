using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace RenveDex.Helpers
{
    /// <summary>
    /// A monitor of the desktop, for logging the display layout.
    /// </summary>
    public class WpfScreen
    {
        private readonly System.Windows.Forms.Screen _screen;

        private WpfScreen(System.Windows.Forms.Screen screen)
        {
            _screen = screen;
        }

        public static IEnumerable<WpfScreen> AllScreens()
        {
            return System.Windows.Forms.Screen.AllScreens.Select(s => new WpfScreen(s));
        }

        /// <summary>
        /// The monitor that holds the larger part of the window.
        /// </summary>
        public static WpfScreen GetScreenFrom(Window window)
        {
            return new WpfScreen(System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle));
        }

        public override string ToString()
        {
            return string.Format("Screen {0}: Primary={1}, Bounds={2}, WorkingArea={3}",
                _screen.DeviceName, _screen.Primary, _screen.Bounds, _screen.WorkingArea);
        }
    }
}
