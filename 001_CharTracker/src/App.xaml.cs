/*
 * Starts the WPF application. Main shows a splash image that closes on its own, then builds the
 * App. The App constructor shows a second splash that must be closed by hand, and
 * InitializeComponent wires App_Startup and sets CharTrackerWindow.xaml as the first window before
 * Run. App_Startup sorts the command-line arguments into switches starting with '/' and file
 * names. File names are kept in order for StartupFilenames, and the "/tmp" switch sets
 * StartupFilenamesAreTemp.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using D20RulesEngine;

namespace CharTracker
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public SplashScreen splashScreen;

        private List<string> m_startupFilenames;
        public List<string> StartupFilenames
        {
            get { return m_startupFilenames; }
        }

        private bool m_startupFilenamesAreTemp;
        public bool StartupFilenamesAreTemp
        {
            get { return m_startupFilenamesAreTemp; }
        }

        App()
        {
            // Set application specific initialization parameters
            splashScreen = new SplashScreen("images/ddi_cb%20splash%20tracker.png");
            // Show(false) turns off automatic closing, so this splash stays up until code holding
            // the public splashScreen field closes it.
            this.splashScreen.Show(false);
            m_startupFilenames = new List<string>();
        }

        private void App_Startup(object sender, StartupEventArgs e)
        {
            foreach (string arg in e.Args)
            {
                if (arg[0] == '/')
                {
                    var flag = arg.Substring(1);
                    // Switches other than "tmp" match no case and are ignored.
                    switch(flag)
                    {
                        case "tmp":
                            m_startupFilenamesAreTemp = true;
                            break;
                    }
                }
                else
                {
                    m_startupFilenames.Add(arg);
                }
            }
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            this.Startup += new System.Windows.StartupEventHandler(this.App_Startup);

            this.StartupUri = new System.Uri("CharTrackerWindow.xaml", System.UriKind.Relative);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.STAThreadAttribute()]
        public static void Main()
        {
            // need lowercase
            var splashScreen = new SplashScreen("images/ddi_cb%20splash%20tracker.png");
            splashScreen.Show(true);

            CharTracker.App app = new CharTracker.App();
            // This must run before Run, so the Startup handler is attached and StartupUri is set
            // before the Startup event fires.
            app.InitializeComponent();
            app.Run();
        }
    }
}
