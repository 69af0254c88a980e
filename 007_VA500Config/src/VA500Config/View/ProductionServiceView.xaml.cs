/*
 * Production service window bound to a ProductionServiceVM built from the reference object. Its
 * text-input handler rejects typed text containing anything other than the digits 0-9.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VA500Config.ViewModel;

namespace VA500Config.View
{
  /// <summary>
  /// Interaction logic for ProductionServiceView.xaml
  /// </summary>
  public partial class ProductionServiceView : Window
  {
    public ProductionServiceView(object reference)
    {
      InitializeComponent();
      DataContext = new ProductionServiceVM(reference);
    }

    private void InputText(object sender, TextCompositionEventArgs e)
    {
      // The pattern matches any run of non-digits, so "42" is kept while "4-2" or "x" marks the
      // event handled and is dropped.
      e.Handled = Regex.IsMatch(e.Text, "[^0-9]+");
    }

    private void CheckBox_Checked(object sender, RoutedEventArgs e)
    {

    }

    private void RadioButton_Checked(object sender, RoutedEventArgs e)
    {

    }

    private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {

    }

    private void TextBox_TextChanged_1(object sender, TextChangedEventArgs e)
    {

    }
  }
}
