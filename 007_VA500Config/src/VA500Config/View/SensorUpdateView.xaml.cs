using System.Windows;
using VA500Config.ViewModel;

namespace VA500Config.View
{
  /// <summary>
  /// Interaction logic for SensorUpdateView.xaml
  /// </summary>
  public partial class SensorUpdateView : Window
  {
    /// <summary>
    /// The reference object goes to SensorUpdateVM unchecked and untyped.
    /// </summary>
    public SensorUpdateView(object reference)
    {
      InitializeComponent();

      // Set view model
      DataContext = new SensorUpdateVM(reference);
    }
  }
}
