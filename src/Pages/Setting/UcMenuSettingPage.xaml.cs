using ezCapture.DataContext;
using ezCapture.Enums;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ezCapture.Pages.Setting
{
    /// <summary>
    /// 메뉴 설정 페이지: 메인 메뉴 항목을 ListShowingMenu 순서대로 보여주고 위/아래로 옮긴다.
    /// The order is written to the edited setting; Save applies it and AppRefreashWindowMenu rebuilds the menu.
    /// </summary>
    public partial class UcMenuSettingPage : UserControl
    {
        public UcMenuSettingPage()
        {
            InitializeComponent();
            DataContextChanged += (s, e) => ShowMenu();
        }

        private SettingModel Setting => (SettingModel)DataContext;

        private void ShowMenu()
        {
            icMenu.ItemsSource = Setting.ListShowingMenu.Select(menu => new CaptureMenu((EnumUiMenuCaptureType)menu)).ToList();
        }

        private void BtnUp_Click(object sender, RoutedEventArgs e)
        {
            Move((CaptureMenu)((FrameworkElement)sender).DataContext, -1);
        }

        private void BtnDown_Click(object sender, RoutedEventArgs e)
        {
            Move((CaptureMenu)((FrameworkElement)sender).DataContext, 1);
        }

        /// <summary>
        /// Swaps the entry with its neighbour; the first entry can't go up nor the last down.
        /// </summary>
        private void Move(CaptureMenu menu, int offset)
        {
            var list = new List<int>(Setting.ListShowingMenu);
            int index = list.IndexOf((int)menu.Type);
            int target = index + offset;
            if (target < 0 || target >= list.Count)
                return;

            (list[index], list[target]) = (list[target], list[index]);
            Setting.ListShowingMenu = list;
            ShowMenu();
        }
    }
}
