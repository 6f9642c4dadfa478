/*
 * Holds the monitored rows and drives them. A DispatcherTimer calls Tick on every row once per
 * interval on the UI thread. Changes to Frequency (in seconds) and Enabled reach the timer through
 * this object's own PropertyChanged handler. The URL list is persisted as plain lines of text.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace SpeedMonitor
{
    public class WebTimers : INotifyPropertyChanged
    {
        private ObservableCollection<WebTimer> _timers;
        private int _frequency;
        private bool _enabled;
        private DispatcherTimer _timer;

        public ObservableCollection<WebTimer> Timers
        {
            get { return _timers; }
            set { _timers = value; OnPropertyChanged("Timers"); }
        }

        public int Frequency
        {
            get { return _frequency; }
            set { _frequency = value; OnPropertyChanged("Frequency"); }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; OnPropertyChanged("Enabled"); }
        }

        public WebTimers()
        {
            // Frequency and Enabled are set before _timer exists and before Changed is subscribed,
            // so the timer gets its interval and state explicitly below.
            Frequency = 60;
            Enabled = false;
            Timers = new ObservableCollection<WebTimer>();
            _timer = new DispatcherTimer();
            _timer.Tick += Tick;
            _timer.Interval = new TimeSpan(0, 0, Frequency);
            _timer.IsEnabled = Enabled;
            PropertyChanged += Changed;
        }

        private void Tick(object sender, System.EventArgs e)
        {
            foreach(var t in Timers)
            {
                t.Tick();
            }
        }

        private void Changed(object sender, PropertyChangedEventArgs e)
        {
            // A Frequency of 60 gives a one-minute interval. Enabling starts the timer, and its
            // first round of requests follows one interval later, not at once.
            if (e.PropertyName == "Frequency")
                _timer.Interval = new TimeSpan(0, 0, Frequency);
            else if (e.PropertyName == "Enabled")
                _timer.IsEnabled = Enabled;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        internal void SaveURLs(string file)
        {
            // One URL per line, in grid order; LoadURLs reads the same format. A row committed
            // without a URL has none to save.
            File.WriteAllLines(file, Timers.Where(t => t.URL != null).Select(t => t.URL.OriginalString));
        }

        internal void LoadURLs(string file)
        {
            // Without a saved file the list starts with a single default row.
            if (!File.Exists(file))
            {
                Timers.Add(new WebTimer(new Uri("http://www.google.com/")));
                return;
            }
            var urls = File.ReadAllLines(file);
            foreach(var url in urls)
            {
                try
                {
                    // new Uri throws for blank lines and for text that is not an absolute URI, so
                    // such lines are skipped.
                    Timers.Add(new WebTimer(new Uri(url)));
                }
                catch { }
            }
        }

        internal void ClearData()
        {
            // Resets each row's last time and histories; the URLs stay.
            foreach (var t in Timers)
            {
                t.ClearData();
            }
        }
    }
}
