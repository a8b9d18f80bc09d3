using System;
using System.Windows;
using System.Windows.Threading;

namespace USBMehrfachAusleseSoftware
{
    /// <summary>
    /// Interaktionslogik für App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            new wpfStatusSpashScreen().Show();
            // The main window is built at a lower priority, so the splash screen is drawn while it loads;
            // MainWindow_Loaded closes the splash screen.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate ()
            {
                MainWindow = new MainWindow();
                MainWindow.Show();
            }));
        }
    }
}
