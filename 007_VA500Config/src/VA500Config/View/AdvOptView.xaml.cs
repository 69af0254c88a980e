/*
 * Window that binds to a new AdvOptVM and closes itself when the "PwClose" message is broadcast
 * through App.Messenger.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using VA500Config.ViewModel;

namespace VA500Config.View
{
  /// <summary>
  /// Interaction logic for AdvOptView.xaml
  /// </summary>
  public partial class AdvOptView : Window
  {
    public AdvOptView()
    {
      InitializeComponent();

      App.Messenger.Register("PwClose", CloseView);

      // Set view model
      this.DataContext = new AdvOptVM();
    }

    private void CloseView()
    {
      this.Close();
    }
  }
}
