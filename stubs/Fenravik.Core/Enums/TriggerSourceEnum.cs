// Stand-in for the maker's framework enum Fenravik.Core.Enums.TriggerSourceEnum (which way a capture was started).
namespace Fenravik.Core.Enums;

public enum TriggerSourceEnum
{
    Tray,
    Hotkey,
    Manual
}
