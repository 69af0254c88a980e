using System;
using System.Windows;
using VA500Config.View;

namespace VA500Config.ViewModel
{
  /// <summary>
  /// Service windows: AdvOptVM sends the service password under the name of the chosen window.
  /// </summary>
  public partial class VA500ConfigVM
  {
    partial void RegisterServiceWindows()
    {
      // The messenger holds its receivers weakly: these lambdas capture only this view model.
      App.Messenger.Register<string>("AdvancedService", pw => OpenServiceWindow(pw, () => new AdvancedServiceView(this)));
      App.Messenger.Register<string>("ProductionService", pw => OpenServiceWindow(pw, () => new ProductionServiceView(this)));
      App.Messenger.Register<string>("EvratoService", pw => OpenServiceWindow(pw, () => new EvratoServiceView(this, getSensor())));
      App.Messenger.Register<string>("KeyPadCalibration", pw => OpenServiceWindow(pw, () => new KeyPadCalibrationView(getSensor())));
    }

    /// <summary>
    /// The device judges the password; SetPassword sends its first four characters and refuses a
    /// shorter one, which is shown like any other error. The options window closes once it is
    /// sent, and the real-time task is stopped while the service window is open.
    /// </summary>
    private void OpenServiceWindow(string password, Func<Window> createWindow)
    {
      StopRealTimeTask();
      try
      {
        getSensor().SetPassword(password);
        App.Messenger.NotifyColleagues("PwClose");
        createWindow().ShowDialog();
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
      }
      StartRealTimeTask();
    }
  }
}
