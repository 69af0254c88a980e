/*
 * Holds the single Messenger that views and view models share to exchange messages by string key.
 */
using System.Windows;
using VA500Config.ViewModel;
using VA500Config.View;

namespace VA500Config
{
    public partial class App : System.Windows.Application
    {
        internal static MvvmFoundation.Wpf.Messenger Messenger { get { return _messenger; } }
        private static readonly MvvmFoundation.Wpf.Messenger _messenger = new MvvmFoundation.Wpf.Messenger();
    }
}
