/*
 * Settings window view model. It loads the setting model, initializes the base settings view model
 * with it, and inserts the menu settings page at position 1. Save registers the hotkeys, applies
 * the settings and culture, refreshes the application's window menu, and then lets the base class
 * finish. Cancel closes this view by its Id. A language change is detected by comparing locale
 * codes.
 */
using ezCapture.DataContext;
using ezCapture.Enums;
using ezCapture.Enums.Extensions;
using ezCapture.Pages.Setting;
using ezCapture.Service;
using ezCapture.View.CustomControl;
using Fenravik.Core.Foundation;
using Fenravik.Core.Foundation.UIComponents;
using Fenravik.Core.Foundation.ViewModels;
using Fenravik.Core.Wpf.Services;
using System.Windows;

namespace ezCapture.ViewModel
{
    class SettingViewModel : CoreBaseSettingViewModel
    {
        public SettingViewModel()
        {
            Setting = SettingMng.GetSetting();
            Initialize(Setting);

            InsertCustomPage(1, new CoreSettingPageComponent(this, "SettingWindow_MenuSetting", "SettingWindow_MenuSetting_OuterCaption", typeof(UcMenuSettingPage)));
        }

        protected override void Save()
        {
            // Setting is cast directly, so it must hold a SettingModel.
            SettingModel? setting = (SettingModel?)Setting;

            // 단축키 등록
            HotKeyService.Instance.RegisterAllHotkeys(setting);

            // The recording hotkey is registered only while a video view model exists; otherwise
            // it is only validated.
            if (CaptureService.Instance.VideoViewModel != null)
            {
                HotKeyService.Instance.RegisterRecordingHotkey(setting.HotkeyRecordingStartEnd);
            }
            else
            {
                HotKeyService.Instance.ValidateRecordingHotkey(setting.HotkeyRecordingStartEnd);
            }

            // 설정 적용
            SettingMng.Instance.ApplySetting(setting);

            Common.UtilMng.Instance.SetCulture(setting.Language);
            ((App)Application.Current).AppRefreashWindowMenu();

            // The base save runs last, after the hotkeys, settings and culture have been applied.
            base.Save();
        }

        protected override void Cancel()
        {
            CoreViewManager.Instance.Close(Id);
        }

        protected override bool IsLanguageChanged()
        {
            // Reports a change when the selected language's locale code differs from the language
            // manager's current code.
            return ((SettingModel)Setting).Language.ToLocaleCode() != CoreLanguageManager.Instance.LanguageCode;
        }
    }
}
