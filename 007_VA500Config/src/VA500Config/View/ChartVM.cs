/*
 * Plots live flow and temperature readings from a sensor against elapsed time. The constructor
 * builds the plot model, then starts a background task. That task polls the sensor, appends one
 * point per series under the model's SyncRoot and asks the UI dispatcher to redraw. Closing
 * cancels the task by swapping in a cancelled token, waits for it to finish, then restarts the
 * real-time task of the config view model it was given. Each series keeps at most 500 points.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using VA500_ModbusLib;
using MvvmFoundation.Wpf;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using VA500Config.ViewModel;

namespace VA500Config.View
{
    public class ChartVM : ObservableObject
    {
        #region Definitions
        /// <summary>
        /// Captured in the constructor, so the view model must be created on the UI thread for
        /// redraws to reach the plot.
        /// </summary>
        protected readonly Dispatcher _dispatcher;
        private VA500ConfigVM ConfigVM;
        private VA500_Modbus _VA500Sens;
        #endregion Definitions
        #region Variables
        /// <summary>
        /// Comes from a source that is never cancelled. StopChartTask ends the loop by replacing
        /// this field, which the loop reads on every pass.
        /// </summary>
        private CancellationToken ChartCancelToken = new CancellationTokenSource().Token;
        private LineSeries Series1, Series2;
        private TimeSpanAxis xaxis;
        private LinearAxis yaxis1, yaxis2;
        private double Min1 = Double.MaxValue, Max1 = Double.MinValue, Min2 = Double.MaxValue, Max2 = Double.MinValue;
        #endregion
        #region Constructor
        /// <summary>
        /// The reference must be a VA500ConfigVM and the sensor a VA500_Modbus, or the casts throw.
        /// InitChart must run before StartChartTask, because StartChartTask clears the series
        /// InitChart creates.
        /// </summary>
        public ChartVM(object reference, object sensor)
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            ConfigVM = (VA500ConfigVM)reference;
            _VA500Sens = (VA500_Modbus)sensor;
            InitChart();
            StartChartTask();
        }
        #endregion Constructor
        #region Chart
        private MvvmFoundation.Wpf.RelayCommand _ChartResetAxisCommand;
        public PlotModel ChartModel { get; private set; }
        //Reset Axis
        public MvvmFoundation.Wpf.RelayCommand ChartResetAxisCommand
        {
            get
            {
                if (_ChartResetAxisCommand == null)
                    _ChartResetAxisCommand = new MvvmFoundation.Wpf.RelayCommand(
                        () => ResetAxis());
                return _ChartResetAxisCommand;
            }
        }
        /// <summary>
        /// Resets each axis's zoom and pan so the next redraw fits the data again, and restores the
        /// tracked extremes to their starting values.
        /// </summary>
        private void ResetAxis()
        {
            xaxis.Reset();
            yaxis1.Reset();
            yaxis2.Reset();
            Min1 = Double.MaxValue; Max1 = Double.MinValue;
            Min2 = Double.MaxValue; Max2 = Double.MinValue;
        }
        #endregion Chart
        #region Close
        private MvvmFoundation.Wpf.RelayCommand _CloseCommand;
        public MvvmFoundation.Wpf.RelayCommand CloseCommand
        {
            get
            {
                if (_CloseCommand == null)
                    _CloseCommand = new MvvmFoundation.Wpf.RelayCommand(() => Close());
                return _CloseCommand;
            }
        }
        private void Close()
        {
            // Blocks until the chart loop has ended, then hands polling back to the config view
            // model.
            StopChartTask();
            ConfigVM.StartRealTimeTask();
        }
        #endregion Close
        #region Chart Init
        public void InitChart()
        {
            PlotModel mdl = new PlotModel { Title = "Actual Values", Subtitle = "" };
            Series1 = new LineSeries
            {
                Title = "Flow (" + ConfigVM.SensorSet.UnitFlow + ")",
                MarkerType = MarkerType.Star,
                Color = OxyColor.FromRgb(0xFF, 0x00, 0x00)
            };
            Series2 = new LineSeries
            {
                Title = "Temp (" + ConfigVM.SensorSet.UnitTemp + ")",
                MarkerType = MarkerType.Star,
                Color = OxyColor.FromRgb(0x00, 0x00, 0xFF)
            };
            mdl.Series.Add(Series1);
            mdl.Series.Add(Series2);

            xaxis = new TimeSpanAxis
            {
                Title = "Time",
                Unit = "hh:mm:ss",
                Position = AxisPosition.Bottom,
            };
            // The flow axis starts at zero. It has no Key, so Series1, which sets no YAxisKey,
            // uses it as the default vertical axis.
            yaxis1 = new LinearAxis
            {
                Position = AxisPosition.Left,
                Unit = ConfigVM.SensorSet.UnitFlow,
                Minimum = 0
            };
            // Keyed by the temperature unit string; Series2.YAxisKey below uses the same string to
            // plot temperature against this right-hand axis.
            yaxis2 = new LinearAxis
            {
                Position = AxisPosition.Right,
                Unit = ConfigVM.SensorSet.UnitTemp,
                Key = ConfigVM.SensorSet.UnitTemp
            };
            mdl.Axes.Add(xaxis);
            mdl.Axes.Add(yaxis1);
            mdl.Axes.Add(yaxis2);
            Series2.YAxisKey = ConfigVM.SensorSet.UnitTemp;
            // In these placeholders, {0} is the series title, {1} the x-axis title, {2} the elapsed
            // time, {3} the y-axis title and {4} the reading.
            Series1.TrackerFormatString = "{0}\n{1}: {2:mm\\:ss\\:fff}\n{3}: {4:0.###}";
            Series2.TrackerFormatString = "{0}\n{1}: {2:mm\\:ss\\:fff}\n{3}: {4:0.###}";

            this.ChartModel = mdl;
        }
        #endregion Chart Init
        #region Chart Task
        Task ChartT;
        void ChartTask()
        {
            // Elapsed time is measured from the start of the task, so the x axis begins near zero
            // after each restart.
            DateTime start = DateTime.Now;
            try
            {
                while (true)
                {
                    ChartCancelToken.ThrowIfCancellationRequested();
                    // The sampling interval is this pause plus the time taken by the two sensor
                    // reads.
                    Thread.Sleep(5);
                    //Add Data to the Chart
                    TimeSpan t = DateTime.Now - start;
                    double flow = _VA500Sens.getFlow(), temp = _VA500Sens.getTemp();
                    // The plot renders under the model's SyncRoot, so the points change under it too.
                    lock (ChartModel.SyncRoot)
                    {
                        Series1.Points.Add(new DataPoint(TimeSpanAxis.ToDouble(t), flow));
                        Series2.Points.Add(new DataPoint(TimeSpanAxis.ToDouble(t), temp));
                        // Once the count passes 500, one oldest point is trimmed per new point, so
                        // after the 501st sample each series holds 500 points.
                        if (Series1.Points.Count > 500)
                        {
                            Series1.Points.RemoveRange(0, 1);
                            Series2.Points.RemoveRange(0, 1);
                        }
                    }
                    // The redraw is queued on the UI thread without waiting, so the loop keeps
                    // sampling; passing true makes the plot re-read the series data.
                    _dispatcher.InvokeAsync(() => {
                        ChartModel.InvalidatePlot(true);
                    });
                }
            }
            catch (OperationCanceledException)
            { }
            catch (Exception ex)
            {
                // Any other failure ends the loop and is shown in a message box; cancellation ends
                // it silently.
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region Task Control Methods
        private void StartChartTask()
        {
            // Clears earlier points so a new run starts with an empty chart.
            Series1.Points.Clear();
            Series2.Points.Clear();
            ChartT = Task.Factory.StartNew(() => ChartTask());
        }
        private void StopChartTask()
        {
            if (ChartT != null)
            {
                if (!ChartT.IsCompleted)
                {
                    if (!ChartT.IsCanceled)
                    {
                        // A token made with true is already cancelled, so the loop's next check
                        // throws and ends the task, and Wait blocks until then. The field is then
                        // set back to an uncancelled token so a task started afterwards is not
                        // stopped at once.
                        ChartCancelToken = new CancellationToken(true);
                        ChartT.Wait();
                        ChartCancelToken = new CancellationToken(false);
                    }
                }
            }
        }
        #endregion
    }
}
