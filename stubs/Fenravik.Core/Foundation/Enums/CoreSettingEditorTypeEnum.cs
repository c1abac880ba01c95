// Stand-in for the maker's framework enum Fenravik.Core.Foundation.Enums.CoreSettingEditorTypeEnum:
// the editor a settings row uses.
namespace Fenravik.Core.Foundation.Enums;

public enum CoreSettingEditorTypeEnum
{
    /// <summary>
    /// Not given: the property's type decides (bool: check box, enum: combo box, CoreHotkeyModel: hotkey box).
    /// </summary>
    Default,
    Language,
    FilePicker,
    Color,
    Thickness,
    Slider,
    ComboBox,
    Custom,
}
