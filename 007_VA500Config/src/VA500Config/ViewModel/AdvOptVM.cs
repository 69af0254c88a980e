using MvvmFoundation.Wpf;

namespace VA500Config.ViewModel
{
  /// <summary>
  /// Service password and the choice of service window. Each button sends the password under the
  /// name of its window; the main view model sends the password to the device and opens the window.
  /// </summary>
  public class AdvOptVM : ObservableObject
  {
    public AdvOptVM()
    {
      AdvancedServiceCommand = ChoiceCommand("AdvancedService");
      ProductionServiceCommand = ChoiceCommand("ProductionService");
      EvratoServiceCommand = ChoiceCommand("EvratoService");
      KeyPadCalibrationCommand = ChoiceCommand("KeyPadCalibration");
    }

    public string Password { get; set; }

    public RelayCommand AdvancedServiceCommand { get; private set; }
    public RelayCommand ProductionServiceCommand { get; private set; }
    public RelayCommand EvratoServiceCommand { get; private set; }
    public RelayCommand KeyPadCalibrationCommand { get; private set; }

    private RelayCommand ChoiceCommand(string window)
    {
      return new RelayCommand(() => App.Messenger.NotifyColleagues(window, Password ?? ""));
    }
  }
}
