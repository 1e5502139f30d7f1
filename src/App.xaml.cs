using System.Windows;

namespace IXVEVO.BRCU
{
    /// <summary>
    /// Starts the program: the logger and the translated messages are made before the main window,
    /// whose field initializers read both, and the command line switches are read.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// -s: write the XML and RTF reports and exit, with no window.
        /// </summary>
        public bool SilentModeOn { get; private set; }

        /// <summary>
        /// -offline: the web service is never called.
        /// </summary>
        public bool OfflineModeOn { get; private set; }

        /// <summary>
        /// -o folder: where the silent-mode reports are written.
        /// </summary>
        public string OutputPath { get; private set; }

        public Logger ErrorLogger { get; private set; }

        public LocaleMessages TranslatedMessages { get; private set; }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            ErrorLogger = new Logger();
            TranslatedMessages = new LocaleMessages(ErrorLogger);

            // Switches are case-insensitive; unknown ones are ignored.
            for (int i = 0; i < e.Args.Length; i++)
            {
                switch (e.Args[i].ToLowerInvariant())
                {
                    case "-s":
                        SilentModeOn = true;
                        break;
                    case "-offline":
                        OfflineModeOn = true;
                        break;
                    case "-o":
                        if (i + 1 < e.Args.Length)
                        {
                            OutputPath = e.Args[++i];
                        }
                        break;
                }
            }
        }
    }
}
