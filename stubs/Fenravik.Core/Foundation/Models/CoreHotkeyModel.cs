// Stand-in for the maker's framework model Fenravik.Core.Foundation.Models.CoreHotkeyModel:
// one hotkey of the settings (on/off, modifiers, key), saved in the settings JSON.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Fenravik.Core.Foundation.Models;

public class CoreHotkeyModel : INotifyPropertyChanged
{
    private bool _useHotkey;
    private bool _isCtrl;
    private bool _isAlt;
    private bool _isShift;
    private bool _isWin;
    private Key _keyCode;
    private bool _isRegFailed;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>Used by System.Text.Json when the settings file is read.</summary>
    public CoreHotkeyModel()
    {
    }

    /// <summary>
    /// The modifiers come in the order Ctrl, Alt, Shift, Win, so the settings defaults
    /// (true, true, false, true, false, key) are Ctrl+Shift+key.
    /// </summary>
    public CoreHotkeyModel(bool useHotkey, bool isCtrl, bool isAlt, bool isShift, bool isWin, Key keyCode)
    {
        _useHotkey = useHotkey;
        _isCtrl = isCtrl;
        _isAlt = isAlt;
        _isShift = isShift;
        _isWin = isWin;
        _keyCode = keyCode;
    }

    public bool UseHotkey { get => _useHotkey; set => Set(ref _useHotkey, value); }
    public bool IsCtrl { get => _isCtrl; set => Set(ref _isCtrl, value); }
    public bool IsAlt { get => _isAlt; set => Set(ref _isAlt, value); }
    public bool IsShift { get => _isShift; set => Set(ref _isShift, value); }
    public bool IsWin { get => _isWin; set => Set(ref _isWin, value); }
    public Key KeyCode { get => _keyCode; set => Set(ref _keyCode, value); }

    /// <summary>
    /// Set by the program when it registers the hotkey: true when the key was wanted but another
    /// program holds it. Saved with the settings so the settings window shows it when opened again.
    /// </summary>
    public bool IsRegFailed { get => _isRegFailed; set => Set(ref _isRegFailed, value); }

    /// <summary>
    /// Text appended to tooltips, e.g. " (Ctrl+Shift+D)"; empty while the hotkey is off.
    /// </summary>
    public string ToDisplayString()
    {
        return UseHotkey && KeyCode != Key.None ? $" ({ToKeyString()})" : string.Empty;
    }

    /// <summary>
    /// The combination alone, e.g. "Ctrl+Shift+D", as the hotkey box shows it.
    /// </summary>
    internal string ToKeyString()
    {
        string key = KeyCode == Key.None ? null
            : KeyCode >= Key.D0 && KeyCode <= Key.D9 ? (KeyCode - Key.D0).ToString()
            : KeyCode.ToString();
        return string.Join("+", new[] { IsCtrl ? "Ctrl" : null, IsAlt ? "Alt" : null, IsShift ? "Shift" : null, IsWin ? "Win" : null, key }.Where(part => part != null));
    }

    private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
