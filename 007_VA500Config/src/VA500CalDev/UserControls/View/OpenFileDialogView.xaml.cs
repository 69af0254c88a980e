/*
 * Hosts the file-picker user control and gives it its own new OpenFileDialogVM as data context.
 */
using System.Windows;
using System.Windows.Controls;

namespace VA500CalDev.UserControls.View
{
    /// <summary>
    /// Interaction logic for OpenFileDialogView.xaml
    /// </summary>
    public partial class OpenFileDialogView : UserControl
    {
        public OpenFileDialogView()
        {
            InitializeComponent();
            // DataContext
            this.DataContext = new ViewModel.OpenFileDialogVM();
        }
    }
}
