using System.Windows;
using System.Security.Cryptography;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using VA500_ModbusLib;

namespace VA500Config.View
{
  /// <summary>
  /// Interaction logic for ChartView.xaml
  /// </summary>
  public partial class ChartView : Window
  {
    public ChartView(object reference, object sensor)
    {
      InitializeComponent();
      // The reference and sensor reach ChartVM untyped, exactly as the caller passed them.
      DataContext = new ChartVM(reference, sensor);
    }

    /// <summary>
    /// However the window closes (Close button, Esc or its frame), ChartVM's CloseCommand stops the
    /// chart and hands the sensor back to the main view model.
    /// </summary>
    private void Window_Closed(object sender, System.EventArgs e)
    {
      ((ChartVM)DataContext).CloseCommand.Execute(null);
    }
  }
}
