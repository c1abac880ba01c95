/*
 * Registers system-wide Win32 hotkeys against the main window's handle and turns the resulting
 * WM_HOTKEY messages into capture or recording actions. InitHotKeyService must run first, because
 * it stores the handle that every registration uses and hooks the window's message loop. For each
 * setting, the property name is looked up in the first map to get a hotkey id. When a message
 * arrives, the hook looks that id up in the second map to get a capture type, then passes it to
 * CaptureService. PrintScreen and the recording toggle use their own ids and are handled
 * separately; the PrintScreen capture type is kept in a field that is set at registration and read
 * in the hook.
 */
using ezCapture.Common;
using ezCapture.DataContext;
using ezCapture.Enums;
using ezCapture.View;
using Fenravik.Core.Foundation.Models;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Interop;

namespace ezCapture.Service;

/// <summary>
/// 글로벌 단축키(Hotkey) 등록과 해제를 관리하는 서비스
/// </summary>
public class HotKeyService
{
    private ezCapture.View.MainWindow mainWindow;  // 부모 윈도우
    /// <summary>
    /// Zero until InitHotKeyService runs, so any registration made before then goes to a zero
    /// window handle.
    /// </summary>
    private nint mainWindowHwnd;                     // 메인 윈도우 핸들
    private HwndSource? hwndSource;

    /// <summary>
    /// Lazy creates one shared instance on first access, and that creation is thread-safe by
    /// default.
    /// </summary>
    public static HotKeyService Instance => instance.Value;
    private static readonly Lazy<HotKeyService> instance = new Lazy<HotKeyService>(() =>
    {
        return new HotKeyService();
    });

    /// <summary>
    /// First half of a two-step lookup: property name to id, then id to capture type in the next
    /// map; for example, HotkeyCaptureCustomSize maps to HotKeyCaptureIdCustomSize, which maps to
    /// Drag_Rect.
    /// </summary>
    private static readonly Dictionary<string, int> _hotkeyIdMap = new()
    {
        { nameof(SettingModel.HotkeyCaptureFullScreen), Global.HotKeyCaptureIdFullScreen },
        { nameof(SettingModel.HotkeyCaptureWindow), Global.HotKeyCaptureIdWindow },
        { nameof(SettingModel.HotkeyCaptureUnitArea), Global.HotKeyCaptureIdUnitArea },
        { nameof(SettingModel.HotkeyCaptureCustomSize), Global.HotKeyCaptureIdCustomSize },
        { nameof(SettingModel.HotkeyCaptureSpecifiedSize), Global.HotKeyCaptureIdSizeSpecified },
        { nameof(SettingModel.HotkeyCaptureScroll), Global.HotKeyCaptureIdScroll },
        { nameof(SettingModel.HotkeyCaptureVideo), Global.HotKeyCaptureIdVideo },
        { nameof(SettingModel.HotkeyCaptureCircle), Global.HotKeyCaptureIdDrag_Circle },
        { nameof(SettingModel.HotkeyCaptureRound), Global.HotKeyCaptureIdDrag_Round },
    };

    /// <summary>
    /// Read only by HwndHook; an id missing from this map falls through to the PrintScreen and
    /// recording checks there.
    /// </summary>
    private static readonly Dictionary<int, EnumCaptureType> _hotkeyActionMap = new()
    {
        { Global.HotKeyCaptureIdFullScreen, EnumCaptureType.FullScreen },
        { Global.HotKeyCaptureIdWindow, EnumCaptureType.Window },
        { Global.HotKeyCaptureIdUnitArea, EnumCaptureType.UnitArea },
        { Global.HotKeyCaptureIdCustomSize, EnumCaptureType.Drag_Rect },
        { Global.HotKeyCaptureIdSizeSpecified, EnumCaptureType.SizeSpecified },
        { Global.HotKeyCaptureIdScroll, EnumCaptureType.Scroll },
        { Global.HotKeyCaptureIdVideo, EnumCaptureType.Video },
        { Global.HotKeyCaptureIdDrag_Circle, EnumCaptureType.Drag_Circle },
        { Global.HotKeyCaptureIdDrag_Round, EnumCaptureType.Drag_Round }
    };

    #region 초기화 및 정리

    /// <summary>
    /// 핫키 서비스 초기화
    /// </summary>
    /// <param name="_mainWindow">메인 윈도우</param>
    public void InitHotKeyService(MainWindow _mainWindow)
    {
        mainWindow = _mainWindow;
        var helper = new WindowInteropHelper(mainWindow);
        // The window must already have its native handle, otherwise the handle is zero and no
        // HwndSource is found for it.
        hwndSource = HwndSource.FromHwnd(helper.Handle);
        mainWindowHwnd = helper.Handle;
        // From here on, HwndHook sees every message sent to the main window.
        hwndSource.AddHook(HwndHook);
    }

    /// <summary>
    /// 핫키 서비스 정리 (Hook 제거)
    /// </summary>
    public void UnInitHotKeyService()
    {
        // Both calls are null-conditional, so this is a no-op if InitHotKeyService never ran.
        hwndSource?.RemoveHook(HwndHook);
        hwndSource?.Dispose();
    }

    #endregion

    #region 단축키 등록/해제

    /// <summary>
    /// 등록된 단축키 설정을 기반으로 핫키를 등록
    /// </summary>
    /// <param name="id">단축키 식별자</param>
    public bool RegistrerHotKey(int id, CoreHotkeyModel model)
    {
        // Clearing the id first lets a new key combination replace the old one; a disabled or
        // key-less model then leaves the id unregistered and returns false.
        UnRegisterHotKey(id);

        if (!model.UseHotkey || model.KeyCode == Key.None)
        {
            return false;
        }

        // Modifier flags are ORed together, so Ctrl+Shift yields MOD_CONTROL | MOD_SHIFT and no
        // ticked modifiers yields zero.
        uint fsModifiers = 0;

        // Alt Modifier 처리
        if (model.IsAlt)
        {
            fsModifiers |= Win32Api.MOD_ALT;
        }

        // Ctrl Modifier 처리
        if (model.IsCtrl)
        {
            fsModifiers |= Win32Api.MOD_CONTROL;
        }

        // Shift Modifier 처리
        if (model.IsShift)
        {
            fsModifiers |= Win32Api.MOD_SHIFT;
        }

        // Win Modifier 처리
        if (model.IsWin)
        {
            fsModifiers |= Win32Api.MOD_WIN;
        }

        // WPF Key => Virtual Key 변환
        uint vk = (uint)KeyInterop.VirtualKeyFromKey(model.KeyCode);

        // False here usually means another registration already owns this key combination.
        return Win32Api.RegisterHotKey(mainWindowHwnd, id, fsModifiers, vk);
    }

    /// <summary>
    /// 특정 ID에 등록된 핫키 해제
    /// </summary>
    public bool UnRegisterHotKey(int id)
    {
        // A zero window handle also clears a registration of this id that was made without a
        // window.
        Win32Api.UnregisterHotKey(0, id); // 혹시 모를 전역 핫키 해제
        // The returned value reflects only the window-bound registration.
        return Win32Api.UnregisterHotKey(mainWindowHwnd, id);
    }

    /// <summary>
    /// SettingModel의 모든 HK 프로퍼티에 대해 핫키를 일괄 등록/해제한다.
    /// 각 CoreHotkeyModel 프로퍼티를 이름과 함께 넘기고, 캐싱된 Dictionary로 키 이름→ID를 조회한다.
    /// UsePrintScreenHotKey는 별도 프로퍼티이므로 하드코딩으로 처리한다.
    /// </summary>
    /// <param name="setting">단축키 설정이 담긴 SettingModel</param>
    public void RegisterAllHotkeys(SettingModel setting)
    {
        // 모든 CoreHotkeyModel 형식의 HK 프로퍼티를 순서대로 등록
        RegisterHotkeyByName(nameof(SettingModel.HotkeyCaptureFullScreen), setting.HotkeyCaptureFullScreen);
        // Each call is independent, so one failed combination does not stop the rest.
        RegisterHotkeyByName(nameof(SettingModel.HotkeyCaptureWindow), setting.HotkeyCaptureWindow);
        RegisterHotkeyByName(nameof(SettingModel.HotkeyCaptureUnitArea), setting.HotkeyCaptureUnitArea);
        RegisterHotkeyByName(nameof(SettingModel.HotkeyCaptureCustomSize), setting.HotkeyCaptureCustomSize);
        RegisterHotkeyByName(nameof(SettingModel.HotkeyCaptureSpecifiedSize), setting.HotkeyCaptureSpecifiedSize);
        RegisterHotkeyByName(nameof(SettingModel.HotkeyCaptureScroll), setting.HotkeyCaptureScroll);
        RegisterHotkeyByName(nameof(SettingModel.HotkeyCaptureVideo), setting.HotkeyCaptureVideo);
        RegisterHotkeyByName(nameof(SettingModel.HotkeyCaptureCircle), setting.HotkeyCaptureCircle);
        RegisterHotkeyByName(nameof(SettingModel.HotkeyCaptureRound), setting.HotkeyCaptureRound);

        // PrintScreen 단축키는 CoreHotkeyModel이 아닌 별도 프로퍼티들로 관리됨
        RegisterPrintScreenHotkey(setting.UsePrintScreenHotKey, setting.SelectedUsePrintScreenHotKey);
    }

    #endregion

    private EnumCaptureType _printScreenCaptureType = EnumCaptureType.FullScreen;

    #region 녹화 핫키 (SettingView 통합)

    /// <summary>
    /// 녹화 핫키를 등록한다. model의 추가 프로퍼티(IsRegFailed 등)를 설정한다.
    /// </summary>
    public bool RegisterRecordingHotkey(CoreHotkeyModel model)
    {
        // Uses the same fixed id each time, so a new recording hotkey replaces the previous one.
        bool success = RegistrerHotKey(Global.HotKey_VideoRecordingStartEnd, model);
        // Counts as a failure only when the user enabled a real key and the OS refused it; a
        // disabled or empty hotkey is not flagged even though success is false.
        model.IsRegFailed = model.UseHotkey && model.KeyCode != Key.None && !success;
        return success;
    }

    /// <summary>
    /// 녹화 핫키를 해제한다.
    /// </summary>
    public void UnregisterRecordingHotkey()
    {
        UnRegisterHotKey(Global.HotKey_VideoRecordingStartEnd);
    }

    /// <summary>
    /// 단축키 유효성 검증: 등록 시도 후 결과를 반환하고 즉시 해제한다.
    /// </summary>
    public void ValidateRecordingHotkey(CoreHotkeyModel model)
    {
        // As a side effect, any recording hotkey already registered under this id is released by
        // RegistrerHotKey's first step.
        bool success = RegistrerHotKey(Global.HotKey_VideoRecordingStartEnd, model);
        model.IsRegFailed = model.UseHotkey && model.KeyCode != Key.None && !success;
        if (success)
        {
            // Freed only on success, because a failed attempt holds nothing; either way the
            // recording hotkey ends up unregistered after validation.
            UnRegisterHotKey(Global.HotKey_VideoRecordingStartEnd);
        }
    }

    #endregion

    #region 일괄 등록 헬퍼

    /// <summary>
    /// 프로퍼티 이름으로 ID를 조회하여 핫키를 등록하고, IsRegFailed를 설정한다.
    /// </summary>
    private void RegisterHotkeyByName(string propertyName, CoreHotkeyModel model)
    {
        // Names missing from the map are skipped silently, and their IsRegFailed value is left
        // unchanged.
        if (_hotkeyIdMap.TryGetValue(propertyName, out int id))
        {
            bool success = RegistrerHotKey(id, model);
            model.IsRegFailed = model.UseHotkey && model.KeyCode != Key.None && !success;
        }
    }

    /// <summary>
    /// PrintScreen 핫키 전용 등록 로직
    /// </summary>
    private void RegisterPrintScreenHotkey(bool usePrintScreen, EnumCaptureType captureType)
    {
        UnRegisterHotKey(Global.HotKey_PrintScreenKeyCaprue);
        // Stored even when PrintScreen is disabled, because HwndHook reads this field whenever
        // that id fires.
        _printScreenCaptureType = captureType;

        if (usePrintScreen)
        {
            uint vk = (uint)KeyInterop.VirtualKeyFromKey(Key.PrintScreen);
            // Registered with no modifiers; the result is ignored, so a refused PrintScreen is not
            // reported.
            Win32Api.RegisterHotKey(mainWindowHwnd, Global.HotKey_PrintScreenKeyCaprue, 0, vk);
        }
    }

    #endregion

    #region WndProc Hook

    /// <summary>
    /// Always returns zero and never sets handled, so WPF keeps processing every message, including
    /// WM_HOTKEY.
    /// </summary>
    private nint HwndHook(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        if (msg == Global.WM_HOTKEY)
        {
            // For WM_HOTKEY, wParam carries the id passed to RegisterHotKey.
            int id = wParam.ToInt32();

            // Ids in the action map are checked before the PrintScreen and recording ids.
            if (_hotkeyActionMap.TryGetValue(id, out var captureType))
            {
                CaptureService.Instance.ExecuteCapture(captureType, Fenravik.Core.Enums.TriggerSourceEnum.Hotkey);
            }
            else if (id == Global.HotKey_PrintScreenKeyCaprue)
            {
                CaptureService.Instance.ExecuteCapture(_printScreenCaptureType, Fenravik.Core.Enums.TriggerSourceEnum.Hotkey);
            }
            else if (id == Global.HotKey_VideoRecordingStartEnd && CaptureService.Instance.VideoViewModel != null)
            {
                // Flips the recording state; the key press is ignored while no VideoViewModel
                // exists.
                CaptureService.Instance.VideoViewModel.IsRecording = !CaptureService.Instance.VideoViewModel.IsRecording;
            }
        }

        return IntPtr.Zero;
    }

    #endregion
}
