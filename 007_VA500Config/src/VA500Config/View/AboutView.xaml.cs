/*
 * Code-behind of the about window, which loads its markup and then binds the window to a new
 * AboutVM.
 */
using System.Windows;
using VA500Config.ViewModel;

namespace VA500Config.View
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : Window
    {
        public AboutView()
        {
            InitializeComponent();
            DataContext = new AboutVM();
        }
    }
}
