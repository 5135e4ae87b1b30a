/*
 * Shows a startup prompt that either runs the bundled WinPcap installer silently and then opens
 * MainWindow, or goes straight to MainWindow. When the saved HintOrNot setting is true, the
 * constructor skips the prompt and opens MainWindow at once. The OK button starts the installer
 * with redirected streams and no window, and its Exited handler opens MainWindow and closes this
 * window. The checkbox writes HintOrNot, which is persisted when this window closes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using EEPROM_Write_Tool_For_M4.Properties;

namespace EEPROM_Write_Tool_For_M4
{
    /// <summary>
    /// Window1.xaml 的互動邏輯
    /// </summary>
    public partial class Window1
    {
        //載入安裝程式02091530
        private static string InstallPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SYS", "WinPcap_4_1_2.exe");
        /// <summary>
        /// The installer is started with no command-line arguments.
        /// </summary>
        private static string InstallArguments = "";

        // Create an instance of a Process object and specify its settings.
        private Process Installprocess = new Process();
        //Create an instance of a ProcessStartInfo object ,and specify its settings
        private ProcessStartInfo InstallprocessInfo = new ProcessStartInfo(InstallPath, InstallArguments);
        public Window1()
        {
            InitializeComponent();
            if (Settings.Default.HintOrNot)
            {                
                OpenMainWin();
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            //wincap install process
            // One install at a time: a second click would add another handler and restart it.
            btnOK.IsEnabled = false;
            MainWindow main = new MainWindow();

            // This handler is raised only because EnableRaisingEvents is set to true before Start
            // below.
            Installprocess.Exited += new EventHandler((s, er) =>
            {
                // The new thread only queues work on this window's Dispatcher, so ShowDialog
                // itself runs on the UI thread, not on this STA thread.
                Thread OpenMainWindowThread = new Thread(new ThreadStart(delegate
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        main.ShowDialog();
                    }));
                }));

                OpenMainWindowThread.IsBackground = true;
                OpenMainWindowThread.SetApartmentState(ApartmentState.STA);
                OpenMainWindowThread.Start();

                // Exited is raised off the UI thread, so Close has to be marshalled through the
                // Dispatcher.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (main.ShowActivated)
                    {
                        Close();
                    }
                }));
            });

            //start install process
            InstallprocessInfo.UseShellExecute = false; //Get Installation Message
            InstallprocessInfo.ErrorDialog = false;
            InstallprocessInfo.RedirectStandardError = true; //Get Installation Message
            InstallprocessInfo.RedirectStandardInput = true; //Get Installation Message
            InstallprocessInfo.RedirectStandardOutput = true; //Get Installation Message
            InstallprocessInfo.CreateNoWindow = true;
            Installprocess.StartInfo = InstallprocessInfo;
            Installprocess.EnableRaisingEvents = true;
            // Start throws if the installer is not present in the SYS folder under the
            // application's base directory.
            Installprocess.Start();
        }

        private void OpenMainWin()
        {
            MainWindow main = new MainWindow();

            Thread OpenMainWindowThread = new Thread(new ThreadStart(delegate
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    main.ShowDialog();
                }));
            }));

            OpenMainWindowThread.IsBackground = true;
            OpenMainWindowThread.SetApartmentState(ApartmentState.STA);
            OpenMainWindowThread.Start();
            // This is checked right away, before the queued ShowDialog has run, so it reads
            // MainWindow's ShowActivated property rather than whether the dialog is open yet.
            if (main.ShowActivated)
            {
                Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {

            OpenMainWin();
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Persists HintOrNot so that a true value makes the next launch skip this prompt.
            Settings.Default.Save();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void InstallSetting_Checked(object sender, RoutedEventArgs e)
        {
            // The bool cast throws if IsChecked is null, which happens in a three-state checkbox.
            Settings.Default.HintOrNot = (bool)InstallSetting.IsChecked;
        }
    }
}
