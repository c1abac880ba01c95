using ezCapture.Enums;
using Fenravik.Core.Wpf.Services;
using System.Windows;

namespace ezCapture.View.CustomControl
{
    /// <summary>
    /// 메시지와 확인 버튼만 있는 메시지 창.
    /// </summary>
    public partial class CustomMessageBoxWindow : Window
    {
        public enum MessageBoxMode
        {
            Ok,
        }

        public CustomMessageBoxWindow(string message, MessageBoxMode mode)
        {
            InitializeComponent();
            tbMessage.Text = message;
        }

        /// <summary>
        /// The window named by EnumWindow owns the box, which then opens centred on it; with no
        /// such window it stays centred on the screen.
        /// </summary>
        public CustomMessageBoxWindow(string message, MessageBoxMode mode, EnumWindow window) : this(message, mode)
        {
            Owner = App.Instance.GetAppWindow(window);
            if (Owner is not null)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
        }

        /// <summary>
        /// 오류 메시지 아래에 고객지원 문의 안내를 덧붙인다.
        /// </summary>
        public void ShowError_ContactSupport_Message()
        {
            tbMessage.Text += "\n\n" + CoreLanguageManager.Instance.GetLocalizedString("MessageBox_ContactSupport");
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
