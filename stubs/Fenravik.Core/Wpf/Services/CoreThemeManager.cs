// Stand-in for the maker's framework service Fenravik.Core.Wpf.Services.CoreThemeManager.
// Plain stand-in: the maker's theme dictionaries are not part of this program, which only calls
// ChangeTheme(Light) at start-up; its own styles live in Themes/Generic.xaml and in its windows'
// resources (the capture overlays share View/CaptureOverlayStyles.xaml), so there is nothing to load.
using Fenravik.Core.Wpf.Enums;

namespace Fenravik.Core.Wpf.Services;

public class CoreThemeManager
{
    private static readonly Lazy<CoreThemeManager> _instance = new(() => new CoreThemeManager());
    public static CoreThemeManager Instance => _instance.Value;

    public void ChangeTheme(CoreThemeEnum theme)
    {
        // The program has only the Light look, which its own resources already give.
    }
}
