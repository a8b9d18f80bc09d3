/*
 * A borderless, topmost window with no taskbar entry shows the product name centred on screen.
 * Each new instance stores itself in a static field. The static EndDisplay closes whichever
 * instance is stored there.
 */
using System.Windows;
using System.Windows.Controls;

namespace USBMehrfachAusleseSoftware
{
    /// <summary>
    /// Shows the product name while the main window loads.
    /// </summary>
    public class wpfStatusSpashScreen : Window
    {
        private static wpfStatusSpashScreen privSplashScreen;

        public wpfStatusSpashScreen()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Content = new Label { Content = System.Windows.Forms.Application.ProductName, FontSize = 28, Margin = new Thickness(40) };
            privSplashScreen = this;
        }

        public static void EndDisplay()
        {
            if (null != privSplashScreen)
            {
                privSplashScreen.Close();
                // Clearing the field turns any later EndDisplay call into a no-op instead of a
                // second Close on the same window.
                privSplashScreen = null;
            }
        }
    }
}
