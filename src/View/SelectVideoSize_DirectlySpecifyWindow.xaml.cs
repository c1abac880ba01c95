using System.Windows;
using System.Windows.Controls;

namespace ezCapture.View
{
    /// <summary>
    /// 녹화 영역 크기 직접 입력 (물리 픽셀). 호출한 쪽이 tbAreaWidth/tbAreaHeight 의 Text 를 채우고 읽는다.
    /// Cancel 은 IsCancel 로 DialogResult=false 가 되어 닫힌다.
    /// </summary>
    public partial class SelectVideoSize_DirectlySpecifyWindow : Window
    {
        public SelectVideoSize_DirectlySpecifyWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 두 값이 모두 양의 정수일 때만 닫는다. 호출한 쪽이 int.Parse 로 다시 읽는다.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            foreach (TextBox tb in new[] { tbAreaWidth, tbAreaHeight })
            {
                if (!int.TryParse(tb.Text, out int value) || value <= 0)
                {
                    tb.Focus();
                    tb.SelectAll();
                    return;
                }
            }

            DialogResult = true;
        }
    }
}
