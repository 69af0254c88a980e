using System.Windows;
using System.Windows.Controls;
using VA500Config.ViewModel;

namespace VA500Config.View
{
	/// <summary>
	/// Interaction logic for UpdateLanguageView.xaml
	/// </summary>
	public partial class UpdateLanguageView : Window
	{
		public UpdateLanguageView(object reference)
		{
			InitializeComponent();
            // The reference argument must be a VA500ConfigVM, or the view model constructor throws.
            this.DataContext = new UpdateLanguageVM(reference);
		}
	}
}
