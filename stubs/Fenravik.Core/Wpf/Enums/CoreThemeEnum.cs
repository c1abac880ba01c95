// Stand-in for the maker's framework enum Fenravik.Core.Wpf.Enums.CoreThemeEnum.
namespace Fenravik.Core.Wpf.Enums;

public enum CoreThemeEnum
{
    Light
}
