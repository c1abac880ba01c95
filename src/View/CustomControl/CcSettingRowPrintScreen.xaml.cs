using System.Windows.Controls;

namespace ezCapture.View.CustomControl
{
    /// <summary>
    /// 설정창의 Print Screen 행: UsePrintScreenHotKey 체크와, 체크된 동안 Print Screen 이 실행할 캡처 종류
    /// (SelectedUsePrintScreenHotKey). The settings window creates it with the edited SettingModel as DataContext.
    /// </summary>
    public partial class CcSettingRowPrintScreen : UserControl
    {
        public CcSettingRowPrintScreen()
        {
            InitializeComponent();
        }
    }
}
