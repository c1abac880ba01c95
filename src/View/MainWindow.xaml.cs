using ezCapture.ViewModel;
using System.Windows;
using System.Windows.Input;

namespace ezCapture.View
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리. The XAML creates the MainViewModel as DataContext.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ((MainViewModel)DataContext).OnLoadedCommand.Execute(null);
        }

        /// <summary>
        /// The window has no system title bar, so dragging the top bar moves it.
        /// </summary>
        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
