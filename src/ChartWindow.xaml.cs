/*
 * Shows a line chart of one row's last 100 times in a window of its own. The chart is an image
 * loaded from a URL that GoogleChartSharp builds.
 */
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using GoogleChartSharp;

namespace SpeedMonitor
{
    public partial class ChartWindow : Window
    {
        public ChartWindow(string website, string url)
        {
            InitializeComponent();
            this.Title = website;
            this.uxMainImage.Source = BitmapFrame.Create(new System.Uri(url));
        }

        public static void ShowWindow(WebTimer wt)
        {

            // Nothing is shown for a null row or for one without measurements.
            if (wt == null || wt.Last100.Count < 1) return;

            var site = wt.URL.OriginalString;
            var last = wt.Last100.ToArray();
            var max = last.Max();

            // Times above 1 ms are scaled so that the maximum plots at 100, e.g. with a max of 400
            // a time of 200 becomes 50. Values of 1 or less, including the -1 failure marker, pass
            // unscaled, so the ratio is never applied when the maximum is 0 or below.
            double ratio = 100.0 / max;
            var data = last.Select(i => (float)(i > 1 ? i * ratio : i)).ToArray();

            ChartAxis yAxis = new ChartAxis(ChartAxisType.Left);
            yAxis.SetRange(0, max);

            ChartAxis unitAxis = new ChartAxis(ChartAxisType.Left);
            unitAxis.AddLabel(new ChartAxisLabel("ms", 50.0f));

            LineChart line = new LineChart(700, 350);
            line.SetTitle(HttpUtility.UrlEncode(site), "000000", 14);
            line.SetData(data);
            line.AddAxis(yAxis);
            line.AddAxis(unitAxis);
            line.SetDatasetColors(new string[] { "000000" });
            new ChartWindow(site, line.GetUrl()).Show();
        }
    }
}
