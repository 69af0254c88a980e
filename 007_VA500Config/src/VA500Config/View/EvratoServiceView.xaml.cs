/*
 * Service window bound to an EvratoServiceVM built from the reference and sensor objects, with a
 * handler that rejects typed text that is not digits.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VA500Config.ViewModel;

namespace VA500Config.View
{
  /// <summary>
  /// Interaction logic for EvratoServiceView.xaml
  /// </summary>
  public partial class EvratoServiceView : Window
  {
    public EvratoServiceView(object reference, object sensor)
    {
      InitializeComponent();
      DataContext = new EvratoServiceVM(reference, sensor);
    }

    private void InputText(object sender, TextCompositionEventArgs e)
    {
      // Marking the event handled drops the input when any character is outside 0-9, so "7" passes
      // but "1a" is dropped.
      e.Handled = Regex.IsMatch(e.Text, "[^0-9]+");
    }
  }
}
