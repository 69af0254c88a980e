// Stand-in for OxyPlot.Wpf.PlotView (OxyPlot.Wpf is not served here): a plain control that attaches to
// its PlotModel as the model's IPlotView and draws the visible line series as polylines on a Canvas,
// each scaled to its own axes.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : ContentControl, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            "Model", typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, (d, e) => ((PlotView)d).OnModelChanged()));

        private readonly Canvas canvas = new Canvas { ClipToBounds = true };
        private PlotModel currentModel;

        public PlotView()
        {
            Content = canvas;
            SizeChanged += (s, e) => InvalidatePlot(false);
        }

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public PlotModel ActualModel
        {
            get { return currentModel; }
        }

        Model IView.ActualModel
        {
            get { return currentModel; }
        }

        public IController ActualController
        {
            get { return null; }
        }

        public OxyRect ClientArea
        {
            get { return new OxyRect(0, 0, ActualWidth, ActualHeight); }
        }

        private void OnModelChanged()
        {
            if (currentModel != null)
                ((IPlotModel)currentModel).AttachPlotView(null);
            currentModel = Model;
            if (currentModel != null)
                ((IPlotModel)currentModel).AttachPlotView(this);
            InvalidatePlot(true);
        }

        /// <summary>
        /// Updates the model and redraws; called by PlotModel.InvalidatePlot, from any thread.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => InvalidatePlot(updateData)));
                return;
            }
            canvas.Children.Clear();
            PlotModel model = currentModel;
            if (model == null)
                return;
            lock (model.SyncRoot)
            {
                try
                {
                    ((IPlotModel)model).Update(updateData);
                    // Only visible LineSeries are drawn, as bare polylines. OxyPlot also renders
                    // axes, titles, legends and the other series types.
                    foreach (LineSeries series in model.Series.OfType<LineSeries>().Where(s => s.IsVisible && s.XAxis != null && s.YAxis != null))
                    {
                        OxyColor c = series.ActualColor;
                        Polyline line = new Polyline
                        {
                            Stroke = new SolidColorBrush(Color.FromArgb(c.A, c.R, c.G, c.B)),
                            StrokeThickness = series.StrokeThickness
                        };
                        foreach (DataPoint p in series.Points.ToArray())
                            line.Points.Add(new Point(Scale(p.X, series.XAxis, 0, ActualWidth), Scale(p.Y, series.YAxis, ActualHeight, 0)));
                        canvas.Children.Add(line);
                    }
                }
                catch (Exception)
                {
                    // As the original draws a failed update as an error text: this frame is skipped, the next one draws.
                }
            }
        }

        private static double Scale(double value, Axis axis, double from, double to)
        {
            double range = axis.ActualMaximum - axis.ActualMinimum;
            if (!(range > 0))
                return (from + to) / 2;
            return from + (value - axis.ActualMinimum) / range * (to - from);
        }

        public void SetClipboardText(string text)
        {
            Clipboard.SetText(text);
        }

        public void SetCursorType(CursorType cursorType)
        {
        }

        /// <summary>
        /// The tracker, zoom rectangle and cursor calls do nothing here, while OxyPlot's PlotView
        /// shows them.
        /// </summary>
        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        public void HideTracker()
        {
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }

        public void HideZoomRectangle()
        {
        }
    }
}
