// Replacement for the GoogleChartSharp library, which NuGet does not serve here: only the members
// that SpeedMonitor's ChartWindow calls. It builds a Google Chart API image URL; the image itself
// is drawn by the Google Chart API server.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GoogleChartSharp
{
    public enum ChartAxisType
    {
        Left
    }

    public class ChartAxisLabel
    {
        internal string Text;
        internal float Position;

        public ChartAxisLabel(string text, float position)
        {
            Text = text;
            Position = position;
        }
    }

    public class ChartAxis
    {
        internal int[] Range;
        internal List<ChartAxisLabel> Labels = new List<ChartAxisLabel>();

        // Left is the only type, and a Left axis is "y" in chxt.
        public ChartAxis(ChartAxisType type)
        {
        }

        public void SetRange(int start, int end)
        {
            Range = new int[] { start, end };
        }

        public void AddLabel(ChartAxisLabel label)
        {
            Labels.Add(label);
        }
    }

    public class LineChart
    {
        private int _width;
        private int _height;
        private string _title;
        private string _titleColor;
        private int _titleSize;
        private float[] _data;
        private string[] _colors;
        private List<ChartAxis> _axes = new List<ChartAxis>();

        public LineChart(int width, int height)
        {
            _width = width;
            _height = height;
        }

        public void SetTitle(string title, string color, int fontSize)
        {
            _title = title;
            _titleColor = color;
            _titleSize = fontSize;
        }

        public void SetData(float[] data)
        {
            _data = data;
        }

        public void AddAxis(ChartAxis axis)
        {
            _axes.Add(axis);
        }

        public void SetDatasetColors(string[] colors)
        {
            _colors = colors;
        }

        public string GetUrl()
        {
            var parts = new List<string> { "cht=lc", "chs=" + _width + "x" + _height };
            if (_data != null)
                parts.Add("chd=t:" + string.Join(",", _data.Select(Number)));
            if (_title != null)
            {
                parts.Add("chtt=" + _title);
                parts.Add("chts=" + _titleColor + "," + _titleSize);
            }
            if (_colors != null)
                parts.Add("chco=" + string.Join(",", _colors));
            if (_axes.Count > 0)
                parts.Add("chxt=" + string.Join(",", _axes.Select(a => "y")));
            AddAxisEntries(parts, "chxr=", a => a.Range == null ? null : "," + string.Join(",", a.Range));
            AddAxisEntries(parts, "chxl=", a => a.Labels.Count == 0 ? null : ":|" + string.Join("|", a.Labels.Select(l => l.Text)));
            AddAxisEntries(parts, "chxp=", a => a.Labels.Count == 0 ? null : "," + string.Join(",", a.Labels.Select(l => Number(l.Position))));
            return "http://chart.apis.google.com/chart?" + string.Join("&", parts);
        }

        /// <summary>
        /// Adds one parameter holding, for each axis that has an entry, its index and the entry,
        /// joined with "|".
        /// </summary>
        private void AddAxisEntries(List<string> parts, string name, System.Func<ChartAxis, string> entry)
        {
            var entries = _axes.Select((a, i) => new { Index = i, Entry = entry(a) }).Where(x => x.Entry != null).Select(x => x.Index + x.Entry).ToArray();
            if (entries.Length > 0)
                parts.Add(name + string.Join("|", entries));
        }

        private static string Number(float f)
        {
            return f.ToString(CultureInfo.InvariantCulture);
        }
    }
}
