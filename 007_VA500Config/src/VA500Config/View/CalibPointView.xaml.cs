/*
 * Calibration-point window that hands the sensor, point, point list, gas index and flow unit
 * unchanged to CalibPointVM. It closes itself when the "CalibClose" message arrives through
 * App.Messenger.
 */
using System.Windows;
using VA500Config.ViewModel;

namespace VA500Config.View
{
  /// <summary>
  /// Interaction logic for CalibPointView.xaml
  /// </summary>
  public partial class CalibPointView : Window
  {
    public CalibPointView(object sensor, object calPoint, object calPointList, object gasIndex, string FlowUnit)
    {
      InitializeComponent();
      App.Messenger.Register("CalibClose", CalibClose);

      DataContext = new CalibPointVM(sensor, calPoint, calPointList, gasIndex, FlowUnit);
    }

    private void CalibClose()
    {
      this.Close();
    }
  }
}
