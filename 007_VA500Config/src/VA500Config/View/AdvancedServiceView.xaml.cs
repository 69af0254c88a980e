/*
 * Window whose data context is an AdvancedServiceVM built from the reference given to the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace VA500Config.View
{
    /// <summary>
    /// Interaction logic for AdvancedServiceView.xaml
    /// </summary>
    public partial class AdvancedServiceView : Window
    {
        public AdvancedServiceView(object reference)
        {
            InitializeComponent();
            this.DataContext = new ViewModel.AdvancedServiceVM(reference);
        }
    }
}
