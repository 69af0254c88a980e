/*
 * Chart window bound to a ChartVM built from the reference and sensor objects. Releasing the left
 * button over a plotted point broadcasts that point's argument to App.Messenger colleagues under
 * "chart_MouseLeftButtonUp". Toggling a legend entry shows its caption in a message box.
 */
using System.Windows;
using System.Windows.Input;
using VA500Config.ViewModel;

namespace VA500Config.View
{
  /// <summary>
  /// Interaction logic for DevChartView.xaml
  /// </summary>
  public partial class DevChartView : Window
  {
    public DevChartView(object reference, object sensor)
    {
      InitializeComponent();

      // Set view model
      this.DataContext = new ChartVM(reference, sensor);
    }

    private void chart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // Hit-tests the release position relative to the chart itself, so the result describes
      // whatever chart element lies under the cursor.
      DevExpress.Xpf.Charts.ChartHitInfo hitInfo = chart.CalcHitInfo(e.GetPosition(chart));

      // Releases over the axes, legend or background carry no series point and are ignored.
      if (hitInfo.InSeriesPoint)
      {
        App.Messenger.NotifyColleagues("chart_MouseLeftButtonUp", hitInfo.SeriesPoint.Argument);
      }

    }

    private void Legend_Checked(object sender, RoutedEventArgs e)
    {
      // The direct cast assumes the handler is wired only to legend check boxes and throws for any
      // other sender.
      DevExpress.Xpf.Charts.LegendCheckBox box = (DevExpress.Xpf.Charts.LegendCheckBox)sender;
      MessageBox.Show(box.Content.ToString());
    }

    private void Legend_Unchecked(object sender, RoutedEventArgs e)
    {
      DevExpress.Xpf.Charts.LegendCheckBox box = (DevExpress.Xpf.Charts.LegendCheckBox)sender;
      MessageBox.Show(box.Content.ToString());
    }
  }
}
