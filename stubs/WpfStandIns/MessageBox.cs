// Stand-in for Xceed.Wpf.Toolkit.MessageBox (Xceed's WPF toolkit is not served here): shows a plain WPF MessageBox.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText)
        {
            return System.Windows.MessageBox.Show(messageText);
        }
    }
}
