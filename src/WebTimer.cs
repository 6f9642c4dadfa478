/*
 * Measures how long one URL takes to download and keeps the recent results. Each Tick sends an
 * asynchronous GET, and the completion callback times the full download and stores it in Last. A
 * thread-pool wait aborts the request after five minutes and stores -1. Every assignment to Last
 * raises a change that this object handles itself, pushing the value into bounded queues of the
 * last 10, 100 and 1000 results and announcing those queues as changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;

namespace SpeedMonitor
{
    public class WebTimer : INotifyPropertyChanged
    {
        private Uri _url;
        private int _last;
        private Queue<int> _last10;
        private Queue<int> _last100;
        private Queue<int> _last1000;

        public Uri URL
        {
            get { return _url; }
            set { _url = value; OnPropertyChanged("URL"); }
        }

        public int Last
        {
            get { return _last; }
            set { _last = value; OnPropertyChanged("Last"); }
        }

        public Queue<int> Last10
        {
            get { return _last10; }
            set { _last10 = value; OnPropertyChanged("Last10");}
        }

        public Queue<int> Last100
        {
            get { return _last100; }
            set { _last100 = value; OnPropertyChanged("Last100"); }
        }

        public Queue<int> Last1000
        {
            get { return _last1000; }
            set { _last1000 = value; OnPropertyChanged("Last1000"); }
        }

        public void Tick()
        {
            // Rows without a URL are skipped, and a URL that WebRequest cannot handle makes this
            // tick do nothing.
            if (URL == null) return;
            WebRequest req;
            try
            {

                req = WebRequest.Create(URL);
            }
            catch
            {
                return;
            }
            req.Method = "GET";
            // The start time travels with the request in PassData, so the measured time covers
            // request setup, the response and the whole body.
            var result = req.BeginGetResponse(new AsyncCallback(ResponseCompleted), new PassData() { Req = req, Time = DateTime.Now });
            // 5 * 60 * 1000 ms is five minutes, and the wait runs only once. If the request
            // completes first, the callback runs with timedOut false and does nothing.
            ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, new WaitOrTimerCallback(TimeoutCallback), req, 5 * 60 * 1000, true);
        }

        class PassData
        {
            public WebRequest Req;
            public DateTime Time;
        }

        private void ResponseCompleted(IAsyncResult r)
        {
            var passData = (PassData)r.AsyncState;
            var req = passData.Req;
            var startTime = passData.Time;
            try
            {
                using (var response = req.EndGetResponse(r))
                using (var stream = response.GetResponseStream())
                using (var sr = new StreamReader(stream))
                {
                    // The body is read to the end so that the time includes the download, not only
                    // the headers.
                    sr.ReadToEnd();
                }
                Last = (int)Math.Round((DateTime.Now - startTime).TotalMilliseconds);
            }
            catch (System.Net.WebException webEx)
            {
                // A failed request records -1, which enters the histories like a real time. The
                // response of an error status is closed to free its connection. A request aborted
                // on timeout was already recorded by TimeoutCallback.
                if (webEx.Response != null)
                    webEx.Response.Close();
                if (webEx.Status != WebExceptionStatus.RequestCanceled)
                    Last = -1;
            }
            catch (IOException)
            {
                // A connection that drops while the body is read is a failed request too.
                Last = -1;
            }
        }

        private void TimeoutCallback(object state, bool timedOut)
        {
            if (timedOut)
            {
                WebRequest request = (WebRequest)state;
                if (request != null)
                    request.Abort();
                Last = -1;
            }
        }

        public WebTimer(Uri url): this()
        {
            URL = url;
        }

        public WebTimer()
        {
            // ClearData runs before Changed is subscribed. The queues are still null when it sets
            // Last, so handling that change would throw.
            ClearData();
            PropertyChanged += Changed;
        }

        private void Changed(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Last")
            {
                AddToQueue(Last, Last10, 10);
                AddToQueue(Last, Last100, 100);
                AddToQueue(Last, Last1000, 1000);

                // The queues change in place, so these notifications let bindings that read them
                // refresh.
                OnPropertyChanged("Last10");
                OnPropertyChanged("Last100");
                OnPropertyChanged("Last1000");
            }
            else if (e.PropertyName == "URL" && !URL.IsAbsoluteUri)
            {
                // Assigning URL again raises another change, but the new URI is absolute, so the
                // handler stops there.
                URL = new Uri("http://" + URL.OriginalString);
            }
        }

        private void AddToQueue(int num, Queue<int> q, int max)
        {
            // Keeps a sliding window: with max 10 and 10 items, the oldest is removed before the
            // 11th is added.
            if (q.Count >= max)
                q.Dequeue();
            q.Enqueue(num);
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

        internal void ClearData()
        {
            // Setting Last to 0 first pushes a 0 into the old queues, which are then replaced by
            // empty ones.
            Last = 0;
            Last10 = new Queue<int>();
            Last100 = new Queue<int>();
            Last1000 = new Queue<int>();
        }
    }
}
