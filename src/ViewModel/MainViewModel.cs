/*
 * Drives the main window. It builds the capture menu from the saved list of menu entries to show
 * and turns a menu pick into a capture type. Assigning SelectedCaptureType starts a capture
 * through CaptureService. The shape-capture entry reuses the last shape saved in settings.
 * Localized tips rotate on a four-second DispatcherTimer and are reloaded when the language
 * changes, and each newly stored capture becomes the selected item.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ezCapture.Common;
using ezCapture.DataContext;
using ezCapture.Enums;
using ezCapture.Service;
using ezCapture.View.CustomControl;
using Fenravik.Core.Enums;
using Fenravik.Core.Wpf.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace ezCapture.ViewModel
{
    public class MainViewModel : ObservableObject
    {
        #region Properties

        public event EventHandler OpenSettingWindowClick;

        /// <summary>
        /// OnLanguageChanged rebuilds these same five keys in the same order.
        /// </summary>
        public ObservableCollection<string> Tips { get; } = new()
        {
            CoreLanguageManager.Instance.GetLocalizedString("Tip_1"),
            CoreLanguageManager.Instance.GetLocalizedString("Tip_2"),
            CoreLanguageManager.Instance.GetLocalizedString("Tip_3"),
            CoreLanguageManager.Instance.GetLocalizedString("Tip_4"),
            CoreLanguageManager.Instance.GetLocalizedString("Tip_5"),
        };

        /// <summary>
        /// The setter calls ExecuteScrinshot even when the value is unchanged, so picking the same
        /// type again starts another capture.
        /// </summary>
        public EnumCaptureType SelectedCaptureType { get => selectedCaptureType; set { SetProperty(ref selectedCaptureType, value);
                ExecuteScrinshot(value); } }

        /// <summary>
        /// Monitor, Round, Circle 타입중 하나.
        /// </summary>
        public EnumUiMenuCaptureType SelectedShapeType { get => selectedShapeType; set => SetProperty(ref selectedShapeType, value); }

        /// <summary>
        /// The starting shape is converted from the capture type saved in settings.
        /// </summary>
        private EnumUiMenuCaptureType selectedShapeType = UtilMng.Instance.ToEnumUiMenuCaptureType(SettingMng.Instance.Setting.SelectedShapeCaptureType);
        public CaptureResultContext SelectedCaptureItem { get => selectedCaptureItem; set => SetProperty(ref selectedCaptureItem, value); }

        public List<CaptureMenu> ListCaptureMenu
        {
            get => listCaptureMenu;
            set
            {
                // The cached shape entry is taken from each new list; it is null when the list has
                // no ShapeCapture entry.
                shapeCaptureMenu = value.Where(c => c.Type == EnumUiMenuCaptureType.ShapeCapture).FirstOrDefault();
                SetProperty(ref listCaptureMenu, value);
            }
        }

        /// <summary>
        /// Rect, Circle
        /// </summary>
        public List<CaptureMenu> ListShapeCaptureDetail { get => listShapeCaptureDetail; set => SetProperty(ref listShapeCaptureDetail, value); }
        public string CurrentTip { get => currentTip; set => SetProperty(ref currentTip, value); }

        private EnumCaptureType selectedCaptureType;
        private CaptureResultContext selectedCaptureItem;
        private List<CaptureMenu> listCaptureMenu;
        private CaptureMenu shapeCaptureMenu;
        private List<CaptureMenu> listShapeCaptureDetail;
        private string currentTip;
        private readonly DispatcherTimer timer;
        private int currentIndex = 0;
        #endregion

        public MainViewModel()
        {
            OnLoadedCommand = new RelayCommand(Loaded);
            CaptureTypeSelectedCommand = new RelayCommand<object>(CaptureTypeSelected);
            BtnOpenFolderClickCommand = new RelayCommand(BtnOpenFolderClick);
            BtnCloseClickCommand = new RelayCommand(BtnCloseClick);
            BtnMenuClickCommand = new RelayCommand(BtnMenuClick);

            // Shows the first tip before the timer's first tick.
            CurrentTip = Tips[currentIndex];

            timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(4) // 롤링 주기 설정
            };
            timer.Tick += (s, e) => RollNextTip();
            timer.Start();

            SetEzCaptureMenu();

            CaptureService.Instance.StoreCapture.CollectionChanged += StoreCapture_CollectionChanged;

            PropertyChangedEventManager.AddHandler(CoreLanguageManager.Instance, OnLanguageChanged, "LocalizedChanged");
        }

        private void OnLanguageChanged(object? sender, PropertyChangedEventArgs e)
        {
            Tips.Clear();
            Tips.Add(CoreLanguageManager.Instance.GetLocalizedString("Tip_1"));
            Tips.Add(CoreLanguageManager.Instance.GetLocalizedString("Tip_2"));
            Tips.Add(CoreLanguageManager.Instance.GetLocalizedString("Tip_3"));
            Tips.Add(CoreLanguageManager.Instance.GetLocalizedString("Tip_4"));
            Tips.Add(CoreLanguageManager.Instance.GetLocalizedString("Tip_5"));
            // The rotation restarts at the first tip after the list is rebuilt.
            currentIndex = 0;
            CurrentTip = Tips[0];
        }

        #region Commands
        public ICommand OnLoadedCommand { get; }
        private void Loaded()
        {

        }

        public ICommand CaptureTypeSelectedCommand { get; }
        private void CaptureTypeSelected(object e)
        {
            // The command parameter must be a boxed EnumUiMenuCaptureType; any other type makes
            // the cast throw.
            EnumUiMenuCaptureType type = (EnumUiMenuCaptureType)e;

            // The shape entry re-runs the saved shape type. A round or circle pick first saves
            // itself as the new shape type. The direct casts keep the numeric value, so these menu
            // members must share values with their EnumCaptureType counterparts.
            if (type == EnumUiMenuCaptureType.ShapeCapture)
            {
                SelectedCaptureType = SettingMng.Instance.Setting.SelectedShapeCaptureType;
            }
            else if (type == EnumUiMenuCaptureType.Drag_Round || type == EnumUiMenuCaptureType.Drag_Circle)
            {
                SettingMng.Instance.Setting.SelectedShapeCaptureType = UtilMng.Instance.ToEnumCaptureType(type);
                SettingMng.Instance.Save();
                // 썸네일 수정
                this.shapeCaptureMenu.SetCaptureType(EnumUiMenuCaptureType.ShapeCapture);

                SelectedCaptureType = (EnumCaptureType)type;
            }
            else
            {
                SelectedCaptureType = (EnumCaptureType)type;
            }
        }

        /// <summary>
        /// Creates one CaptureMenu per saved int, in the saved order, cast to
        /// EnumUiMenuCaptureType. Each call replaces both lists with new CaptureMenu objects, and
        /// the ListCaptureMenu setter refreshes the cached shape entry.
        /// </summary>
        public void SetEzCaptureMenu()
        {
            // 해당 리스트대로 UI 커스텀
            List<int> listMenu = SettingMng.Instance.Setting.ListShowingMenu;
            List<CaptureMenu> currentMenu = new List<CaptureMenu>();
            foreach (int menu in listMenu)
            {
                CaptureMenu captureMenu = new CaptureMenu((EnumUiMenuCaptureType)menu);
                currentMenu.Add(captureMenu);
            }
            // 해당 리스트 XAML 화면에서 보여줌
            ListCaptureMenu = currentMenu;

            ListShapeCaptureDetail = new List<CaptureMenu> {
                new CaptureMenu(EnumUiMenuCaptureType.Drag_Circle),
                new CaptureMenu(EnumUiMenuCaptureType.Drag_Round)
            };


        }

        private void RollNextTip() // 롤링되는 문구들 (Tips)
        {
            // The modulo wraps the index: with five tips, index 4 goes back to 0.
            currentIndex = (currentIndex + 1) % Tips.Count;
            CurrentTip = Tips[currentIndex];
        }

        private void StoreCapture_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Only Add actions are handled, and only the first new item is used. The as cast
                // yields null for other item types, and any exception is swallowed.
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    SelectedCaptureItem = e.NewItems[0] as CaptureResultContext;
                }
            }
            catch { }
        }

        public ICommand BtnCloseClickCommand { get; }
        private void BtnCloseClick()
        {
            // The main window is hidden, not closed.
            Application.Current.MainWindow.Hide();
        }

        public ICommand BtnOpenFolderClickCommand { get; }
        private void BtnOpenFolderClick()
        {
            var folder = SettingMng.Instance.Setting.DownloadPath;
            // Shell execution opens the folder path itself. Failures to start it are ignored.
            if (Directory.Exists(folder))
            {
                try
                {
                    ProcessStartInfo processStartInfo = new ProcessStartInfo();
                    processStartInfo.FileName = folder;
                    processStartInfo.UseShellExecute = true;
                    Process.Start(processStartInfo);
                }
                catch (Exception) { }
            }
            else
            {
                // When the folder is missing, a modal 450-wide message box reports it, with an
                // empty string used if the message key has no text.
                new CustomMessageBoxWindow(
                    CoreLanguageManager.Instance.GetLocalizedString("Message_SavePath_NotFound") ?? "", 
                    CustomMessageBoxWindow.MessageBoxMode.Ok, EnumWindow.MainWindow) { Width = 450 }.ShowDialog();
            }
        }

        public ICommand BtnMenuClickCommand { get; }
        private void BtnMenuClick()
        {
            // The None value still passes through the setter, but ExecuteScrinshot returns early
            // for it, so no capture starts.
            SelectedCaptureType = EnumCaptureType.None;
            OpenSettingWindowClick?.Invoke(this, new EventArgs());
        }
        #endregion

        #region Method
        private void ExecuteScrinshot(EnumCaptureType type)
        {
            if (type == EnumCaptureType.None)
            {
                return;
            }
            // Captures started from this window are marked as manually triggered.
            CaptureService.Instance.ExecuteCapture(type, TriggerSourceEnum.Manual);
        }
        #endregion


    }
}
