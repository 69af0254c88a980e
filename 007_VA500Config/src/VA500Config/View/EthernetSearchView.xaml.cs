using System.Windows;
using VA500Config.ViewModel;

namespace VA500Config.View
{
    /// <summary>
    /// Interaction logic for EthernetSearchView.xaml
    /// </summary>
    public partial class EthernetSearchView : Window
    {
        public EthernetSearchView()
        {
            InitializeComponent();
            DataContext = new EthernetSearchVM();
        }

        /// <summary>
        /// The main view model connects to the host and port given here; this window closes.
        /// </summary>
        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            ((EthernetSearchVM)DataContext).Connect();
            Close();
        }
    }
}
