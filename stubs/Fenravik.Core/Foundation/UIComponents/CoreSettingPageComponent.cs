// Stand-in for the maker's framework component Fenravik.Core.Foundation.UIComponents.CoreSettingPageComponent:
// one page of the settings window, either built from the setting's attributes or a page type of the program.
using System.Reflection;
using Fenravik.Core.Foundation.Descriptors;
using Fenravik.Core.Foundation.ViewModels;

namespace Fenravik.Core.Foundation.UIComponents;

public class CoreSettingPageComponent
{
    /// <summary>
    /// A page of the program: pageType is a FrameworkElement created with the owner's Setting as its DataContext.
    /// </summary>
    public CoreSettingPageComponent(CoreBaseSettingViewModel owner, string pageNameResourceKey, string captionResourceKey, Type pageType)
    {
        Owner = owner;
        PageNameResourceKey = pageNameResourceKey;
        PageCaptionResourceKey = captionResourceKey;
        PageType = pageType;
    }

    internal CoreBaseSettingViewModel Owner { get; }
    internal string PageNameResourceKey { get; }
    internal string PageCaptionResourceKey { get; set; }

    /// <summary>Null for a page built from attributes.</summary>
    internal Type PageType { get; }

    internal List<CoreSettingGroup> Groups { get; } = new();
}

/// <summary>A group of rows; Info is the group attribute of its first property.</summary>
internal class CoreSettingGroup
{
    internal CoreSettingGroupAttribute Info { get; init; }
    internal List<PropertyInfo> Rows { get; } = new();
}
