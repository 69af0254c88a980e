using System.Windows;
using VA500Config.ViewModel;
using VA500_ModbusLib;

namespace VA500Config.View
{
  /// <summary>
  /// Interaction logic for KeyPadCalibrationView.xaml
  /// </summary>
  public partial class KeyPadCalibrationView : Window
  {
    public KeyPadCalibrationView(object mb)
    {
      InitializeComponent();
      // mb reaches KeyPadCalibrationVM as given; this window keeps no state of its own.
      DataContext = new KeyPadCalibrationVM(mb);
    }

    /// <summary>
    /// However the window closes (Close button, Esc or its frame), CloseCommand stops the polling
    /// and leaves factory mode.
    /// </summary>
    private void Window_Closed(object sender, System.EventArgs e)
    {
      ((KeyPadCalibrationVM)DataContext).CloseCommand.Execute(null);
    }
  }
}
