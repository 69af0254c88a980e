// Stand-in for DevExpress.Xpf.Charts (not served here): the plain ChartControl, ChartHitInfo, SeriesPoint
// and LegendCheckBox that the other-version DevChartView names. This chart holds no series points, so a
// hit test never lands in one.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/charts", "DevExpress.Xpf.Charts")]

namespace DevExpress.Xpf.Charts
{
    public class ChartControl : ContentControl
    {
        public ChartHitInfo CalcHitInfo(Point point)
        {
            return new ChartHitInfo(null);
        }
    }

    public class ChartHitInfo
    {
        internal ChartHitInfo(SeriesPoint seriesPoint)
        {
            SeriesPoint = seriesPoint;
        }

        public SeriesPoint SeriesPoint { get; private set; }

        public bool InSeriesPoint
        {
            get { return SeriesPoint != null; }
        }
    }

    public class SeriesPoint
    {
        public string Argument { get; set; }
    }

    public class LegendCheckBox : CheckBox
    {
    }
}
