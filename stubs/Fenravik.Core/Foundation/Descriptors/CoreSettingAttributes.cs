// Stand-in for the maker's framework descriptors Fenravik.Core.Foundation.Descriptors: the attributes that
// put a setting's property on a page and group of the settings window and choose its editor.
using Fenravik.Core.Foundation.Enums;

namespace Fenravik.Core.Foundation.Descriptors;

/// <summary>The page of the row. Properties naming the same page key share one page, in declaration order.</summary>
[AttributeUsage(AttributeTargets.Property)]
public class CoreSettingPageAttribute : Attribute
{
    public string PageNameResourceKey { get; set; }
    public string PageCaptionResourceKey { get; set; }
}

/// <summary>The group of the row within its page. The first property naming a group key sets its options.</summary>
[AttributeUsage(AttributeTargets.Property)]
public class CoreSettingGroupAttribute : Attribute
{
    public string GroupNameResourceKey { get; set; }
    public bool GroupNameVisible { get; set; } = true;

    /// <summary>The group caption becomes one check box that turns all of the group's hotkeys on or off.</summary>
    public bool ShowAllCheck { get; set; }
}

/// <summary>Makes the property a row of the settings window.</summary>
[AttributeUsage(AttributeTargets.Property)]
public class CoreSettingAttribute : Attribute
{
    public string SettingNameResourceKey { get; set; }
    public string SettingOutterCaptionResourceKey { get; set; }
    public CoreSettingEditorTypeEnum EditorType { get; set; }

    /// <summary>The row is shown only while this property of the setting equals ShowIfValue.</summary>
    public string ShowIfPropertyName { get; set; }
    public object ShowIfValue { get; set; }

    /// <summary>For EditorType Custom: a FrameworkElement created with the setting as its DataContext.</summary>
    public Type CustomEditorType { get; set; }
}

[AttributeUsage(AttributeTargets.Property)]
public class CoreSettingOptionFilePickerAttribute : Attribute
{
    public bool SelectFolder { get; set; }
}

[AttributeUsage(AttributeTargets.Property)]
public class CoreSettingOptionThicknessPickerAttribute : Attribute
{
    public int[] ItemsSource { get; set; }
}

[AttributeUsage(AttributeTargets.Property)]
public class CoreSettingOptionSliderAttribute : Attribute
{
    public double Minimum { get; set; }
    public double Maximum { get; set; }
    public bool ShowTextBox { get; set; }
}
