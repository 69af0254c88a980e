/*
 * Sets up the main window with VA500ConfigVM as its data context and opens the sensor update
 * dialog when an "UpdateSensor" message arrives. Menu and button clicks open the about, advanced
 * and Ethernet search dialogs. Typed text is filtered to decimal or hexadecimal digits.
 */
using System.Windows;
using VA500Config.ViewModel;
using System.Text.RegularExpressions;
using System.Windows.Input;
using VA500Config.View;
using System;

namespace VA500Config
{
    /// <summary>
    /// Interaction logic for VA500ConfigV.xaml
    /// </summary>
    public partial class VA500ConfigV : Window
    {
        public VA500ConfigV()
        {
            InitializeComponent();
            //DataContext
            this.DataContext = new VA500ConfigVM();
            //Register
            App.Messenger.Register<object>("UpdateSensor", OpenSensorUpdateView);
        }
        #region Update View
        /// <summary>
        /// Passes the message payload unchanged to the dialog, which blocks until it is closed.
        /// </summary>
        private void OpenSensorUpdateView(object reference)
        {
            SensorUpdateView view = new SensorUpdateView(reference);
            view.ShowDialog();
        }
        #endregion
        #region Controls Events
        private void miAboutBox_Click(object sender, RoutedEventArgs e)
        {
            AboutView view = new AboutView();
            try
            {
                view.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void miAdvanced_Click(object sender, RoutedEventArgs e)
        {
            AdvOptView view = new AdvOptView();
            // Owning the dialog keeps it above this window while it is open.
            view.Owner = this;
            view.ShowDialog();
        }
        private void NumericOnly(object sender, TextCompositionEventArgs e)
        {
            // Marking the input handled drops it, so any character other than 0-9 is refused: "5"
            // passes, "a" does not.
            e.Handled = ContainsNonDigit(e.Text);
        }
        private void HexadecimalOnly(object sender, TextCompositionEventArgs e)
        {
            int number;
            // Accepts only text that parses as a hex number: "a" and "F" pass, "g" is dropped.
            e.Handled = !int.TryParse(e.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out number);
        }

        private static bool ContainsNonDigit(string str)
        {
            Regex reg = new Regex("[^0-9]");
            return reg.IsMatch(str);
        }
        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            EthernetSearchView view = new EthernetSearchView();
            try
            {
                // Errors from this dialog are discarded, unlike the About dialog, which shows
                // them.
                view.ShowDialog();
            }
            catch (Exception)
            { }
        }
        #endregion
    }


}
