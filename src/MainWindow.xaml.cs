/*
 * Hosts the grid of monitored URLs and its commands. The constructor loads the saved URL list into
 * a WebTimers object that becomes the data context, and closing the window writes the list back to
 * the same file. Minimizing hides the window to a tray icon whose double-click restores it. Row
 * buttons open chart windows, and the clear-data control asks for confirmation before resetting
 * every row's history. Text dropped on the grid becomes a new row.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;

namespace SpeedMonitor
{
    public partial class MainWindow : Window
    {
        private WebTimers _timers;
        private string _fName;

        public MainWindow()
        {
            InitializeComponent();
            // The icon is read from the application's packed resources, and the tray icon stays
            // visible while the window is hidden.
            System.Windows.Forms.NotifyIcon ni = new System.Windows.Forms.NotifyIcon()
            {
                Icon = new Icon(System.Windows.Application.GetResourceStream(new System.Uri("pack://application:,,,/res/speed.ico")).Stream),
                Visible = true
            };

            ni.DoubleClick += (sender, args) =>
            {
                // Undoes both parts of minimizing: the Hide done in OnStateChanged and the
                // minimized state itself.
                this.Show();
                this.WindowState = System.Windows.WindowState.Normal;
            };
            // Disposing the icon on close removes it from the tray when the program exits.
            this.Closed += (sender, args) => ni.Dispose();

            // For an executable named SpeedMonitor.exe this gives SpeedMonitor.smu in the
            // program's folder. Replace removes every ".exe" in the name, not only the suffix.
            _fName = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, System.AppDomain.CurrentDomain.FriendlyName.Replace(".exe","") + ".smu");
            _timers = new WebTimers();
            _timers.LoadURLs(_fName);
            // Bindings in the window resolve against this WebTimers object.
            this.DataContext = _timers;
        }

        protected override void OnStateChanged(EventArgs e)
        {
            // Hiding leaves the program reachable only through the tray icon.
            if (WindowState == System.Windows.WindowState.Minimized)
                this.Hide();
            base.OnStateChanged(e);
        }

        private void MenuExit_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        private void MenuExplain_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("Speed Monitor\r\n"
                + "\r\n"
                + "Use this tool to monitor the average length of time it takes to load a webpage or file.\r\n"
                + "\r\n"
                + "Enter a URL into a row, then click \"Enable Fetching\" to start gathering data.\r\n"
                + "\r\n"
                + "The last duration (in milliseconds) will appear in the \"Last (ms)\" column, the average duration over the last 10 tries will appear in the \"Last 10\" column, and so on.\r\n" 
                + "\r\n"
                + "Click the \"Chart\" button to see a line graph of the last 100 measured times.\r\n"
                + "\r\n"
                + "You can change the frequency of tries (in seconds) by editing the value in the \"Frequency\" text box and clicking \"Set\".\r\n"
                + "\r\n"
                + "Each time you add a new URL, a new blank row will appear.\r\n"
                + "\r\n"
                + "To delete a row, select it and press the [DELETE] button on your keyboard.\r\n"
                + "\r\n"
                + "You can also add a URL to the list by dragging it and dropping it onto the list.\r\n"
                + "\r\n"
                + "To clear all time data for the URLs, click \"Clear Data\".\r\n"
                + "\r\n" 
                + "If you minimize the program, it will disappear to the small icon in the system tray.  Double click the icon to restore the window.\r\n"
                + "\r\n"
                + "URLs are persisted between program runs.\r\n", 
                "Help", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void MenuAbout_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("Speed Monitor v" + Assembly.GetExecutingAssembly().GetName().Version.ToString(2) + " \r\n"
                + "By Northwind Tools\r\n"
                + "\r\n"
                + "Icon from Aha-Soft (http://www.aha-soft.com/)\r\n"
                + "\r\n"
                + "Charts created with Google Charts (via GoogleChartSharp)\r\n", 
                "About", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // URLs are saved first. Chart windows and any other windows are then closed along with
            // the main window.
            _timers.SaveURLs(_fName);
            // Counting down keeps the indexes valid while closed windows drop out of the
            // collection.
            for (int i = System.Windows.Application.Current.Windows.Count - 1; i >= 0; i--)
            {
                if (System.Windows.Application.Current.Windows[i] != this)
                    System.Windows.Application.Current.Windows[i].Close();
            }
        }

        private void ChartButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is its row's WebTimer. For anything else the cast yields
            // null, which ShowWindow ignores.
            ChartWindow.ShowWindow(((FrameworkElement)sender).DataContext as WebTimer);
        }

        private void uxClearDataButton_Click(object sender, RoutedEventArgs e)
        {
            // Swaps the button for the yes/no confirmation panel; ClearDataConfirm swaps them
            // back.
            uxClearDataButton.Visibility = System.Windows.Visibility.Hidden;
            uxClearDataConfirm.Visibility = System.Windows.Visibility.Visible;
        }

        private void uxClearDataConfirmYes_Click(object sender, RoutedEventArgs e)
        {
            ClearDataConfirm(true);
        }

        private void uxClearDataConfirmNo_Click(object sender, RoutedEventArgs e)
        {
            ClearDataConfirm(false);
        }

        private void ClearDataConfirm(bool yes)
        {
            uxClearDataButton.Visibility = System.Windows.Visibility.Visible;
            uxClearDataConfirm.Visibility = System.Windows.Visibility.Hidden;
            // Both answers restore the button, but only yes clears the data.
            if (!yes) return;
            _timers.ClearData();
        }

        private void uxMainGrid_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            // Only text drags are accepted, and they are shown with the link cursor.
            if (e.Data.GetDataPresent(System.Windows.DataFormats.Text)) 
                 e.Effects = System.Windows.DragDropEffects.Link;
            else e.Effects = System.Windows.DragDropEffects.None;
        }

        private void uxMainGrid_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.Text))
            {
                var url = e.Data.GetData(System.Windows.DataFormats.Text).ToString();
                try
                {
                    if (!url.StartsWith("http"))
                        url = "http://" + url;
                    // Adding to the observable collection makes the grid show the new row at once.
                    // Text that still isn't a valid URI throws, and the drop is ignored.
                    _timers.Timers.Add(new WebTimer(new System.Uri(url)));
                }
                catch { return; }
            }
        }

    }
}
